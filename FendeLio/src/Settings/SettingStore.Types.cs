/*
 * Store flags, where LoadedSuccessfuly equals FREEBUSY_MIGRATION (2), plus a callback that reports
 * changed setting ids.
 */
using System.Collections.Generic;
using FendeLio.Statuses;

namespace FendeLio.Settings
{
    public enum SettingStoreFlags { None, MigratedFromOldVB, FREEBUSY_MIGRATION, LoadedSuccessfuly = FREEBUSY_MIGRATION }
    public delegate void SettingsAltered(SettingStore settings, IList<int> settingIds);
}
