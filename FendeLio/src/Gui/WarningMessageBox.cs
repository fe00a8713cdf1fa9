using System.Windows.Forms;
using FendeLio.Settings;

namespace FendeLio.Gui
{
    /// <summary>The warnings shown before a risky switch, as long as the settings ask for them.</summary>
    public static class WarningMessageBox
    {
        /// <summary>Warns before auto-forwarding is switched on or off; false when the user cancels.</summary>
        public static bool ShowAutofwdWarning(SettingStore settings, bool enable)
        {
            bool warn = enable ? settings.WarnOnEnableAutofwd.Value : settings.WarnOnDisableAutofwd.Value;
            if (!warn)
                return true;
            string text = Globals.Lang[enable ? "LID_WARN_ENABLE_AUTOFWD" : "LID_WARN_DISABLE_AUTOFWD"];
            return MessageBox.Show(text, ERUtils.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK;
        }

        /// <summary>Tells the user that the responder cannot be enabled in its present state.</summary>
        public static void ShowCantEnableER()
        {
            MessageBox.Show(Globals.Lang["LID_WARN_CANT_ENABLE_ER"], ERUtils.AppName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
    }
}
