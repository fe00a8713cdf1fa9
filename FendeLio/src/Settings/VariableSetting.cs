using System;

namespace FendeLio.Settings
{
    /// <summary>Setting which stores its value in a variable that is visible</summary>
    public class VariableSetting<T> : BaseSetting<T>
    {

    #region Public, protected & private attributes The instance value variable

        /// <summary>Object which stores value of this setting</summary>
        public object val;

    #endregion

    #region CONSTRUCTORS

        /// <summary>
        /// Constructor, setup real setting value and enables to specify default
        /// value of this setting
        /// </summary>
        /// <param name="value">Real value of this setting</param>
        /// <param name="defaultValue">Default value for this setting</param>
        public VariableSetting(T value, T defaultValue) : base(defaultValue) {
            // The value-only constructor leaves val null, so Value returns the default until
            // something is set.
            this.val = value;
        }

        public VariableSetting(T defaultValue) : base(defaultValue) {
        }

    #endregion

    #region Methods - Overrides

        /// <summary>
        /// Value of this setting. Stores its value in a variable that is visible, opposite
        /// to the others which values aren't visible
        /// </summary>
        protected override object _value {
            get { return val; }
            set { val = value; }
        }

    #endregion

    }

}
