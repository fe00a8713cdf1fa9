/*
 * Shows a dialog about a product's free upgrade period, with a message chosen by comparing the
 * NotifyObject's Date with today's date. There are four cases: expired more than 90 days ago,
 * expired recently (with a day count), expiring later (with a day count), and expiring today. The
 * Close button returns Cancel. The Purchase button opens the product link (http or https only) and
 * closes without setting a result. The caller reads IgnoreUpgrades after the dialog closes, and
 * can change the checkbox later through UpdateCheckBox.
 */
using System;
using System.Windows.Forms;
using Auto_Updater.Texts.UpgradeTexts;
using MainData.Classes;

namespace Auto_Updater
{
    public partial class FormUpgrade : Form
    {
        /// <summary>
        /// Only the second constructor assigns this. BtnPurchaseClick reads its Link.
        /// </summary>
        private readonly NotifyObject notifyObject;
        public FormUpgrade()
        {
            InitializeComponent();
        }

        public FormUpgrade(NotifyObject notifyObject, bool ignoreUpgrades)
        {
            InitializeComponent();
            this.notifyObject = notifyObject;
            // Only today's side is cut to midnight. A Date of today at 10:00 is not earlier and is
            // later than today, so it takes the WillExpire branch with 0 days; only a Date of
            // exactly midnight today reaches NowExpires.
            if (this.notifyObject.Date < DateTime.Now.Date)
            {
                // For example, a Date 100 days back exceeds 90 and shows only the name. A Date 30
                // days back, or exactly 90, shows Expired with that day count.
                if ((DateTime.Now.Date - this.notifyObject.Date).Days > 90)
                    lblUpgrade.Text = string.Format(UpgradeTexts.TrayExpired3Months, this.notifyObject.Name);
                else
                    lblUpgrade.Text = string.Format(UpgradeTexts.Expired, this.notifyObject.Name,
                                                    (DateTime.Now.Date - this.notifyObject.Date).Days);
            }
            else if (this.notifyObject.Date > DateTime.Now.Date)
                lblUpgrade.Text = string.Format(UpgradeTexts.WillExpire, this.notifyObject.Name,
                                                (this.notifyObject.Date - DateTime.Now.Date).Days);
            else
                lblUpgrade.Text = string.Format(UpgradeTexts.NowExpires, this.notifyObject.Name);
            // Starts from the caller's stored preference, so IgnoreUpgrades returns it unchanged
            // if the user never clicks the box.
            cbDoNotCheck.Checked = ignoreUpgrades;
            btnClose.Text = UpgradeTexts.BtnClose;
            btnPurchase.Text = UpgradeTexts.BtnPurchase;
            cbDoNotCheck.Text = UpgradeTexts.CheckBoxText;
            Text = string.Format(UpgradeTexts.TrayUpgradeTitle, this.notifyObject.Name);
        }

        internal bool IgnoreUpgrades
        {
            get { return cbDoNotCheck.Checked; }
        }

        /// <summary>
        /// Lets the caller change the box after construction without rebuilding the form.
        /// </summary>
        public void UpdateCheckBox(bool ignoreUpgrades)
        {
            cbDoNotCheck.Checked = ignoreUpgrades;
        }

        private void BtnCloseClick(object sender, EventArgs e)
        {
            // Sets the result explicitly before closing, so the caller sees Cancel.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void BtnPurchaseClick(object sender, EventArgs e)
        {
            Uri link;
            // A link that is not an absolute http or https URI is skipped silently, and the form
            // still closes.
            if (TryGetWebLink(notifyObject.Link, out link))
                // Mono 6's Process.Start(url) fails on Linux, so there the link goes to xdg-open itself.
                if (Environment.OSVersion.Platform == PlatformID.Unix) System.Diagnostics.Process.Start("xdg-open", "\"" + link.AbsoluteUri + "\""); else System.Diagnostics.Process.Start(link.AbsoluteUri);
            // Unlike BtnCloseClick, this handler sets no DialogResult of its own.
            Close();
        }

        private static bool TryGetWebLink(string value, out Uri link)
        {
            return Uri.TryCreate(value, UriKind.Absolute, out link) &&
                   (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Briefly making the window topmost brings it in front of other applications, then turning
        /// it off restores normal stacking.
        /// </summary>
        private void FormUpgradeShown(object sender, EventArgs e)
        {
            TopMost = true;
            Focus();
            BringToFront();
            TopMost = false;
        }
    }
}
