using System;
using Logging = FendeLio.Logging;

namespace FendeLio.Settings
{
    /// <summary>
    /// Setting kept in the common storage of a setting store, able to
    /// distinguish if it's default and remember altering
    /// </summary>
    public class Setting<T> : BaseSetting<T>, ISetting
        
    {

    #region Instance variables

        /// <summary>
        /// Setting store that owns actual settings and that will be notified about
        /// value change
        /// </summary>
        protected SettingStore store;

        /// <summary>Which setting we're storing when this value is altered.</summary>
        protected AppSetting id;

    #endregion

    #region Constructor

        /// <summary>Setup setting store and setting ID</summary>
        public Setting(SettingStore store, AppSetting settingId,
            T defaultValue) : base(defaultValue) 
        {
            this.store = store;
            id = settingId;
        }

    #endregion

    #region Property override

        /// <summary>
        /// Value of this setting, kept in the common storage of the setting
        /// store
        /// </summary>
        protected sealed override object _value {
            // The value lives in the store's shared array at index id, so settings with the same
            // id share one slot.
            get { return store.CommonStorage[(int)id]; }
            set { store.CommonStorage[(int)id] = value; }
        }

    #endregion

    #region Provider

        /// <summary>Notify setting store that setting's value has been altered</summary>
        public override void AlterValue(object value)
        {
            base.AlterValue(value);
            // The store is notified after the value is stored, so listeners already see the new
            // value.
            store.FireSettingAlteredEvent(id);
        }

        /// <summary>
        /// Get object which stores this setting - used when committing settings,
        /// objects share content
        /// </summary>
        public object CommonStorage {
            get { return store.CommonStorage[(int)id]; }
        }

        /// <summary>
        /// Special method for initializing a setting from registry with an
        /// arbitrary object. Nullable bool (bool?) serves this issue
        /// </summary>
        public void InitValue(bool? value) {
            // A missing registry value (null) keeps whatever value was there, for example the
            // default, instead of storing null.
            if (value.HasValue) {
                base.InitValue(value.Value);
            }
        }
	
        /// <summary>
        /// Same rule as the bool? overload: only a present integer overwrites the value.
        /// </summary>
        internal void InitValue(int? value) {
            if (value.HasValue) {
                base.InitValue(value.Value);
            }
        }

    #endregion

    }

}
