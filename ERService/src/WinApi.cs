using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ERService
{
    /// <summary>
    /// The window calls ERService makes, done through WinForms, so they work where user32 does not
    /// exist (Mono on Linux) as well as on Windows.
    /// </summary>
    internal static class WinApi
    {
        /// <summary>Closes the visible top-level windows of the calling thread (the open dialogs).</summary>
        public static void CurrentThread_CloseVisibleWindows()
        {
            List<Form> forms = new List<Form>();
            foreach (Form form in Application.OpenForms)
                if (form.Visible && !form.InvokeRequired)
                    forms.Add(form);
            // The owned and modal forms come after their owners: close them first.
            for (int i = forms.Count - 1; i >= 0; i--)
                forms[i].Close();
        }

        /// <summary>Brings the window to the front; false when it is not one of this program's forms.</summary>
        public static bool SetForegroundWindow(IntPtr hWnd)
        {
            Form form = Control.FromHandle(hWnd) as Form;
            if (form == null)
                return false;
            form.Activate();
            return true;
        }

        /// <summary>Sets the icon of one of this program's windows (the big one, or the small one).</summary>
        public static void SetWindowIcon(IntPtr hWnd, IntPtr hIcon, bool big)
        {
            Form form = Control.FromHandle(hWnd) as Form;
            if (form != null && hIcon != IntPtr.Zero)
                form.Icon = Icon.FromHandle(hIcon);
        }
    }
}
