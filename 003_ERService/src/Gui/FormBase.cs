using System;
using System.Windows.Forms;

namespace ERService.Gui
{
    /// <summary>
    /// Base of ERService's dialogs. A dialog opened from the tray has no active window of this
    /// program under it, so by default it brings itself to the front when shown.
    /// </summary>
    public class FormBase : Form
    {
        private bool ensureShow = true;

        /// <summary>Brings the form to the front when it is shown.</summary>
        public bool EnsureShow
        {
            get { return ensureShow; }
            set { ensureShow = value; }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (ensureShow)
            {
                BringToFront();
                Activate();
            }
        }

        /// <summary>Enables or disables every control of the form, e.g. while it saves in the background.</summary>
        protected void SetControlsEnabled(bool enabled)
        {
            foreach (Control control in Controls)
                control.Enabled = enabled;
        }
    }
}
