using System;

namespace FendeLio.Settings
{
    /// <summary>The settings of the older releases, read once to migrate them.</summary>
    public class VBCompatSettingStore : SettingStore
    {
        public VBCompatSettingStore(string product, string oldVBstoreID, bool createIfNotExists) { throw new NotImplementedException(); }
    }
}
