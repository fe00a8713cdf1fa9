using System;
using System.Drawing;
using System.Windows.Forms;
using FendeLio;
using FendeLio.Application;

namespace ERService
{
    /// <summary>
    /// The hint shown when Skype does not let Email Responder read the user's status: access must
    /// be granted in Skype. One at a time; "do not show again" is kept in Settings.ShowSkypeNoAccess.
    /// </summary>
    internal class FormSkypeNoAccess : Form
    {
        private static FormSkypeNoAccess instance;

        private readonly CheckBox chkDontShow;

        public static void ShowInstance()
        {
            ShowInstance(null, false, false);
        }

        /// <param name="force">show it even when the user asked not to see it again</param>
        /// <param name="modal">return only when it is closed</param>
        public static void ShowInstance(IWin32Window owner, bool force, bool modal)
        {
            if (!force && FendeLioApp.Instance.Settings != null && !FendeLioApp.Instance.Settings.ShowSkypeNoAccess.Value)
                return;
            if (instance != null)
            {
                instance.Activate();
                return;
            }
            instance = new FormSkypeNoAccess();
            if (modal)
                instance.ShowDialog(owner);
            else
                instance.Show(owner);
        }

        public static void CloseInstance()
        {
            if (instance != null)
                instance.Close();
        }

        private FormSkypeNoAccess()
        {
            Label lblInfo = new Label { Location = new Point(12, 12), Size = new Size(396, 64), Text = Globals.Lang["LID_SKYPESTATUSPROVIDER_NOACCESS_TT"] };
            chkDontShow = new CheckBox { Location = new Point(12, 84), Size = new Size(300, 24), Name = "chkDontShow", Text = "Do not show this again" };
            Button btnOK = new Button { Location = new Point(328, 112), Size = new Size(80, 25), Name = "btnOK", Text = "OK", DialogResult = DialogResult.OK };
            Controls.AddRange(new Control[] { lblInfo, chkDontShow, btnOK });
            AcceptButton = btnOK;
            ClientSize = new Size(420, 149);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            Name = "FormSkypeNoAccess";
            StartPosition = FormStartPosition.CenterScreen;
            Text = Globals.Lang["LID_SKYPESTATUSPROVIDER_NOACCESS_LBL"];
            Icon = Globals.MainIcon16x16;
            Globals.Lang.LocalizeForm(this);
            btnOK.Click += delegate { Close(); };
            FormClosed += delegate
            {
                if (chkDontShow.Checked && FendeLioApp.Instance.Settings != null)
                    FendeLioApp.Instance.Settings.ShowSkypeNoAccess.Value = false;
                instance = null;
            };
        }
    }
}
