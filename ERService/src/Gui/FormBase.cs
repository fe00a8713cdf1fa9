using System;
using System.Diagnostics;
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

        private DialogResult pendingResult;

        /// <summary>
        /// Mono closes a modal form as soon as a button hands it its DialogResult, before the button's
        /// Click handlers run; .NET closes it after them, so that they can save first (or keep the form
        /// open while saving). Here such a close waits until the handlers are done.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (pendingResult == DialogResult.None && Modal && ClosedByButtonResult())
            {
                pendingResult = DialogResult;
                e.Cancel = true;
                BeginInvoke(new MethodInvoker(delegate
                {
                    DialogResult result = pendingResult;
                    pendingResult = DialogResult.None;
                    if (Visible)
                        DialogResult = result;
                }));
                return;
            }
            if (pendingResult != DialogResult.None && DialogResult == DialogResult.None)
                DialogResult = pendingResult;   // a handler's own Close() keeps the button's result
            base.OnFormClosing(e);
        }

        private static bool ClosedByButtonResult()
        {
            StackFrame[] frames = new StackTrace().GetFrames();
            for (int i = 0; i + 1 < frames.Length; i++)
                if (frames[i].GetMethod().Name == "set_DialogResult" && frames[i + 1].GetMethod().DeclaringType == typeof(Button))
                    return true;
            return false;
        }

        /// <summary>Enables or disables every control of the form, e.g. while it saves in the background.</summary>
        protected void SetControlsEnabled(bool enabled)
        {
            foreach (Control control in Controls)
                control.Enabled = enabled;
        }
    }
}
