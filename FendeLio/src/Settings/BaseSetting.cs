using System;

namespace FendeLio.Settings
{
    /// <summary>
    /// A setting that can be stored in the registry, remembers its initial
    /// state and knows if it was altered
    /// </summary>
    public abstract class BaseSetting<T> :  IBaseSetting
        
    {

    #region Private variables

        /// <summary>Stores value of this setting</summary>
        protected abstract object _value { get; set; }

        /// <summary>Stores default value of this setting</summary>
        private T def;

        /// <summary>This setting's value was changed after its last Retrieve()</summary>
        protected bool altered;

    #endregion

    #region Properties

        /// <summary>
        /// This setting's value was changed after its last
        /// <see cref="InitValue" />
        /// </summary>
        public bool WasAltered {
            // Set by AlterValue and cleared by InitValue; SetValue sets it only when the value
            // actually differs.
            get { return altered; }
            set { altered = value; }
        }


        /// <summary>Returns default value of this setting</summary>
        public T Default {
            get { return def; }
        }


    #endregion

    #region Constructor

        /// <summary>
        /// Sets the default value of this setting.
        /// </summary>
        public BaseSetting(T defaultValue)
            
        {
            def = defaultValue;
        }

    #endregion

    #region Methods

        /// <summary>
        /// Compares value of this setting with default value
        /// </summary>
        /// <returns>True when the value is default</returns>
        public bool IsDefault() {
            // The value counts as default when it equals def either way round. A null value with a
            // non-null def is not default.
            return object.Equals(_value, def) || ((object)def != null && def.Equals(_value));
        }

        /// <summary>
        /// Change (alter) the value of this setting.
        /// </summary>
        /// <remarks>Note: It is a different stuff than
        /// <seealso cref="InitValue" />. If the new value is different from
        /// value of this object then this setting will start indicate its
        /// altered (changed) state when it is asked via
        /// <see cref="WasAltered" /></remarks>
        public virtual void AlterValue(object value) {
            // Always marks the setting as altered, even when the new value equals the old one;
            // SetValue is the method that checks for equality.
            _value = value;
            altered = true;
        }

        /// <summary>
        /// Returns current or default value of this setting depending if it's
        /// currently valid
        /// </summary>
        public T Value {
            // A null stored value reads as the default, so a value can never be made to read as
            // null while def is non-null.
            get { return (T)(_value ?? def); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Get current or default value of this setting depending if it is
        /// currently valid
        /// </summary>
        public object GetValue() {
            return Value;
        }

        /// <summary>
        /// Set value of this setting
        /// </summary>
        /// <remarks>If the new value is different from value of this object
        /// then this setting will start indicate its altered (changed) state
        /// when it is asked via <see cref="WasAltered" /></remarks>
        public virtual void SetValue(object value) {
            // Compares the stored value, not Value, so setting the default over a null stored
            // value still counts as altered.
            if (!object.Equals(_value, value)) {
                AlterValue(value);
            }
        }

        /// <summary>
        /// Initialize value of this object, set its altered state to false.<br />
        /// Typically used when settings are retrieved from setting store.
        /// </summary>
        /// <remarks>IMPORTANT! It is a transparent method which do not indicate
        /// if this setting's value was altered or not (if it was different from
        /// current value of this setting. The setting indicate that it was altered
        /// (attribute 'WasAltered = true') only after its
        /// <see cref="AlterValue" /> was started explicitely.</remarks>
        public virtual void InitValue(object value) {
            // Leaves the setting unaltered, so a value loaded from the registry is not written
            // back by a commit of only altered values.
            _value = value;
            altered = false;
        }

        /// <summary>
        /// Returns string description of the current value of the Setting
        /// </summary>
        /// <returns>String with value of the Setting, typically for debugging
        /// purposes</returns>
        public override string ToString() {
            return string.Format("Setting - type: {0}; value: {1}; default: {2}",
                typeof(T).Name,
                Value == null ? "null" : Value.ToString(),
                Default == null ? "null" : Default.ToString()
            );
        }

    #endregion

    }

}
