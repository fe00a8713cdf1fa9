using System;
using FendeLio;

namespace ERService
{
    /// <summary>
    /// The template-mail half of WizardPageEditTemplate: opens the template mail that the add-in
    /// named (entry and store ID) through Redemption and watches it, so that the preview follows
    /// the user's edits of the template in Outlook.
    /// </summary>
    internal partial class WizardPageEditTemplate
    {
        private void ActiveTemplate_OpenMail()
        {
            try
            {
                if (string.IsNullOrEmpty(m_oRdoTemplate_EntryID))
                    return;
                if (m_oRdoSession == null)
                {
                    m_oRdoSession = new Redemption.RDOSession();
                    m_oRdoSession.Logon(Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                }
                m_oRdoTemplate = m_oRdoSession.GetMessageFromID(m_oRdoTemplate_EntryID,
                    string.IsNullOrEmpty(m_oRdoTemplate_StoreID) ? ERUtils.COMMissingArg : m_oRdoTemplate_StoreID, Type.Missing);
                m_oRdoTemplate_OnModifiedHandler = new Redemption.IRDOMailEvents_OnModifiedEventHandler(ActiveTemplate_OnModified_STA);
                m_oRdoTemplate.OnModified += m_oRdoTemplate_OnModifiedHandler;
            }
            catch (Exception e)
            {
                Globals.logError("WizardPageEditTemplate.ActiveTemplate_OpenMail", e);
            }
        }

        /// <summary>The mail's events may come on another thread: the preview is refreshed on the UI thread.</summary>
        private void ActiveTemplate_OnModified_STA()
        {
            STAInvoker.Instance.BeginInvoke(new STAInvoker.SimpleDelegate(ActiveTemplate_OnModified));
        }
    }
}
