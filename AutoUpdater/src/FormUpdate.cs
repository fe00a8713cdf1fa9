/*
 * Shows a dialog saying a newer version of one product is available and reports the user's choice
 * through DialogResult and DoNotCheck. The second constructor fills every visible text from
 * UpdateTexts, putting the product name from the NotifyObject into the {0} placeholder, and sets
 * the checkbox to the caller's stored preference. The three buttons map to OK (update, after
 * opening the product link in a browser), Retry (later) and Ignore (do not update). The caller
 * reads DoNotCheck after the dialog closes, whichever button was pressed.
 */
using System;
using System.Windows.Forms;
using Auto_Updater.Texts.UpdateTexts;
using MainData.Classes;

namespace Auto_Updater
{
    public partial class FormUpdate : Form
    {
        /// <summary>
        /// Supplies the product name and link; only the second constructor assigns it.
        /// </summary>
        private readonly NotifyObject notifyObject;
        /// <summary>
        /// Leaves the designer texts in place, so the label and title still show the raw {0}
        /// placeholder.
        /// </summary>
        public FormUpdate()
        {
            InitializeComponent();
        }
        public FormUpdate(NotifyObject notifyObject, bool doNotCheck)
        {
            InitializeComponent();
            this.notifyObject = notifyObject;
            // The label and the window title use the same format string, so a product name such as
            // "X" appears in both.
            lblUpdate.Text = string.Format(UpdateTexts.UpdateAvailable, this.notifyObject.Name);
            // Starts from the caller's saved value, so closing the dialog without touching the box
            // hands the same value back through DoNotCheck.
            cbDoNotCheck.Checked = doNotCheck;
            cbDoNotCheck.Text = UpdateTexts.CheckBoxText;
            btnLater.Text = UpdateTexts.BtnLater;
            btnNotUpdate.Text = UpdateTexts.BtnNotUpdate;
            btnUpdate.Text = UpdateTexts.BtnUpdate;
            Text = string.Format(UpdateTexts.UpdateAvailable, this.notifyObject.Name);
        }

        internal bool DoNotCheck
        {
            get { return cbDoNotCheck.Checked; }
        }

        private void BtnUpdateClick(object sender, EventArgs e)
        {
            Uri link;
            // The link is opened only if it is an absolute http or https URI; otherwise nothing is
            // launched, but the dialog still ends with OK.
            if (TryGetWebLink(notifyObject.Link, out link))
                // Mono 6's Process.Start(url) fails on Linux, so there the link goes to xdg-open itself.
                if (Environment.OSVersion.Platform == PlatformID.Unix) System.Diagnostics.Process.Start("xdg-open", "\"" + link.AbsoluteUri + "\""); else System.Diagnostics.Process.Start(link.AbsoluteUri);
            // On a dialog shown modally, setting DialogResult also closes it.
            DialogResult = DialogResult.OK;
        }

        private static bool TryGetWebLink(string value, out Uri link)
        {
            return Uri.TryCreate(value, UriKind.Absolute, out link) &&
                   (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps);
        }

        private void BtnLaterClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Retry;
        }

        private void BtnNotUpdateClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Ignore;
        }

        /// <summary>
        /// Setting TopMost briefly lifts the window above other applications once, then clearing it
        /// lets the window behave like a normal one.
        /// </summary>
        private void FormUpdateShown(object sender, EventArgs e)
        {
            TopMost = true;
            Focus();
            BringToFront();
            TopMost = false;
        }
    }
}
