/*
 * A small fixed-size dialog that shows one centred line of text. It can open modal, modeless on
 * the caller's thread, or modeless on a thread of its own, and CloseForm closes it.
 */
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace FendeLio.Launcher
{
    /// <summary>The "starting ..." window shown while a program is launched.</summary>
    public class FormLauncher : Form
    {
        private readonly Label lblText;

        public FormLauncher(string title, string text)
        {
            Text = title;
            Icon = Globals.MainIcon16x16;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(360, 90);
            lblText = new Label { Text = text, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Padding = new Padding(12) };
            Controls.Add(lblText);
        }

        public void ShowForm(bool modal)
        {
            if (modal)
                ShowDialog();
            else
                Show();
        }

        /// <summary>Shows the window with its own message loop on a new thread.</summary>
        public void ShowNonModalNewThread()
        {
            Thread thread = new Thread(() => System.Windows.Forms.Application.Run(this));
            thread.IsBackground = true;
            // Windows Forms needs a single-threaded apartment on the thread that owns the window.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Waits until the window handle exists, so the form is usable once this returns; a
            // thread that ends first also stops the wait.
            while (!IsHandleCreated && thread.IsAlive)
                Thread.Sleep(10);
        }

        public void CloseForm()
        {
            Close();
        }
    }
}
