using System;

namespace FendeLio.Settings
{
    /// <summary>
    /// The settings of the older (Visual Basic) releases, read once to migrate them. Those kept
    /// them where VB's SaveSetting puts them: HKCU\Software\VB and VBA Program
    /// Settings\&lt;product&gt;\&lt;section&gt;, the section being the add-in's old store ID (or
    /// "Settings"), under the value names the registry store still uses.
    /// </summary>
    public class VBCompatSettingStore : SettingStore
    {
        public const string BasePath = @"Software\VB and VBA Program Settings";

        private readonly RegistryFrontend reg;

        /// <exception cref="ArgumentException">product is neither "EmailResponder" nor "Freebusy"</exception>
        /// <exception cref="NoSettingStoreException">no such old store</exception>
        public VBCompatSettingStore(string product, string oldVBstoreID, bool createIfNotExists)
        {
            if (product != "EmailResponder" && product != "Freebusy")
                throw new ArgumentException("Unknown product of the old settings: " + product, "product");
            try
            {
                reg = new RegistryFrontend(RegSettingStore.BaseKey,
                    BasePath + @"\" + product + @"\" + (string.IsNullOrEmpty(oldVBstoreID) ? "Settings" : oldVBstoreID),
                    false, createIfNotExists);
            }
            catch (InvalidRegKeyException)
            {
                throw new NoSettingStoreException();
            }
            try { RetrieveSettings(); }
            finally { reg.Close(); }
        }

        protected override void RetrieveSettings()
        {
            Enabled.InitValue(reg.GetBool("Enabled"));
            FolderID.InitValue(reg.GetString("FolderID"));
            StoreID.InitValue(reg.GetString("StoreID"));
            CmdPasswd.InitValue(reg.GetString("CmdPasswd"));
            ActiveStatusName.InitValue(reg.GetString("ActiveStatusName"));
            AutofwdEnabled.InitValue(reg.GetBool("AutofwdEnabled"));
            base.RetrieveSettings();
        }
    }
}
