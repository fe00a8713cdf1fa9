using Outlook = Microsoft.Office.Interop.Outlook;
using FendeLio;
using Redemption;

namespace EROLAddin.Templates
{
    /// <summary>The template folder's events and the last resort of the store choice (the rest is in OLTemplateStore.cs).</summary>
    partial class OLTemplateStore
    {
        /// <summary>
        /// Called when the profile has no store the templates can live in. Redemption could add a
        /// personal folders file to the profile; the mail store here is a single store, so none
        /// is made (null: InitStore fails and the templates stay unavailable).
        /// </summary>
        object InitStore_Create()
        {
            Globals.logWarning("OLTemplateStore.InitStore_Create", "No usable store for the templates, and none can be created");
            return null;
        }

        /// <summary>Templates edited or removed in Outlook, and the template folder deleted.</summary>
        void AttachEvents()
        {
            onTemplateRemove = OnTemplateRemove;
            onTemplateChange = OnTemplateChange;
            onFolderDeleted = OnFolderDeleted;
            olTemplateFolderItems.ItemRemove += onTemplateRemove;
            olTemplateFolderItems.ItemChange += onTemplateChange;
            rdoTemplFolder.OnDeleted += onFolderDeleted;
        }
    }
}
