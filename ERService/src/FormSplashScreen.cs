/*
 * Shows a modal one-page splash wizard for a status and keeps at most one open through a static
 * reference. ShowEx builds the form only when none is open, blocks in ShowDialog, and clears the
 * reference afterwards; a second call while one is open just activates the existing window and
 * returns Cancel. The constructor chooses the schedule list to use and fills the page with the
 * status names and the stored ShowSplash setting. When OK is pressed, OnWizardButtonClick inserts
 * any recurrence the page produced into that list and saves a changed ShowSplash value.
 */
using System;
using System.Windows.Forms;

namespace ERService
{
    internal class FormSplashScreen : FormWizard_
    {
        private const string dbgMODULENAME = "FormSplashScreen";

        /// <summary>
        /// Key of the only page, added in the constructor and shown by the Load handler.
        /// </summary>
        private const string keyPage = "SplashScreen";

        #region Private data members
        /// <summary>
        /// Stores an FormSplashScreen reference for the singeltone instance of the class.
        /// </summary>
        private static FormSplashScreen m_form;
        #endregion Private data members

        #region Public methods using the above
        /// <summary>
        /// Returns the FormSplashScreen instance currently being shown,
        /// or null if no splash screen is shown.
        /// </summary>
        public static FormSplashScreen Instance
        {
            get { return m_form; }
        }

        /// <summary>
        /// Passes an empty sub-name and no schedule list, so the constructor falls back to the
        /// app's list.
        /// </summary>
        public static DialogResult Show(string sStatusName)
        {
            return ShowEx(sStatusName, "", null);
        }

        public static DialogResult Show(string sStatusName,
            string sStatusSubName)
        {
            return ShowEx(sStatusName, sStatusSubName, null);
        }

        /// <summary>
        /// If construction or display throws, the error is logged, any open form is closed and the
        /// reference reset, and the result set so far is returned, which is still OK when the
        /// constructor itself fails.
        /// </summary>
        public static DialogResult ShowEx(
                string sStatusName,
                string sStatusSubName,
                FendeLio.Schedules.StatusScheduleList lstSchedules)
        {
            DialogResult nReturn = DialogResult.OK;
            try
            {
                // m_form is non-null only while a dialog opened here is showing, which makes this
                // the re-entry guard.
                if (m_form != null)
                {
                    nReturn = DialogResult.Cancel;//never shown, only activated
                    m_form.Activate();
                }
                else
                {
                    m_form = new FormSplashScreen(sStatusName, sStatusSubName, lstSchedules);
                    nReturn = m_form.ShowDialog();
                    // Cleared after ShowDialog returns so the next call builds a fresh form.
                    m_form = null;
                }
            }
            catch (Exception ex)
            {
                FendeLio.Globals.logError("FormSplashScreen.Show", ex);
                // Closing is best effort; its own errors are swallowed so the reference is reset
                // whatever happens.
                try
                {
                    if (m_form != null)
                    {
                        m_form.Close();
                    }
                }
                catch { }
                m_form = null;
            }
            return nReturn;
        }
        #endregion Public methods using the above

        #region Private methods
        /// <summary>
        /// The single page, whose properties carry the status names in and the user's choices out
        /// on OK.
        /// </summary>
        private WizardPageSplashScreen m_page;
        /// <summary>
        /// The list OK inserts into: the caller's list if one was given, otherwise whatever
        /// FendeLioApp.Instance.Schedules returned at construction.
        /// </summary>
        private FendeLio.Schedules.StatusScheduleList m_lstSchedules;
        private System.ComponentModel.IContainer components;

        private FormSplashScreen(
                string sStatusName,
                string sStatusSubName,
                FendeLio.Schedules.StatusScheduleList lstSchedules)
        {
            //Make sure the original color of controls won't be changed by UpdateTheme,
            //as when components are being initialized they are cached, so if the
            //cache already exists, the color won't be correct.
            this.UpdateThemeLocked = true;

            InitializeComponent();

            GetWizardButton(EWizardButton.wbNext).Text = FendeLio.Globals.Lang["LID_WIZARD_BTN_OK"];
            GetWizardButton(EWizardButton.wbCancel).Text = FendeLio.Globals.Lang["LID_WIZARD_BTN_CANCEL"];
            GetWizardButton(EWizardButton.wbDebug).Visible = false;
            GetWizardButton(EWizardButton.wbActivate).Visible = false;

            //Make sure the form has proper size (depending on the number of items).
            int nChange = 307 - panContent.Height;
            // InitializeComponent makes panContent 382 high, so nChange is -75 and the 465-pixel
            // client height is kept.
            if (nChange > 0)
            {
                ClientSize = new System.Drawing.Size(ClientSize.Width,
                    ClientSize.Height + nChange
                );
            }

            FendeLio.Globals.Lang.LocalizeForm(this);

            //Set the custom layout.
            if (lstSchedules != null)
            {
                m_lstSchedules = lstSchedules;
            }
            else
            {
                m_lstSchedules = FendeLio.Application.FendeLioApp.Instance.Schedules;
                // A missing app list is logged as an assertion and replaced with a new empty list,
                // so the OK handler still has a list to insert into.
                if (m_lstSchedules == null)
                {
                    FendeLio.Globals.logAssert(false,
                        "FormSplashScreen.FormEditSchedule", "88");
                    m_lstSchedules = new FendeLio.Schedules.StatusScheduleList();
                }
            }
            m_page = new WizardPageSplashScreen(
                this, keyPage);
            m_page.Name = "pageSplashScreen";
            m_page.BorderStyle = System.Windows.Forms.BorderStyle.None;
            AddWizardPage(m_page);
            // Set after AddWizardPage; ShowAgain starts from the stored ShowSplash setting.
            m_page.StatusName = sStatusName;
            m_page.StatusSubName = sStatusSubName;
            m_page.ShowAgain = FendeLio.Application.FendeLioApp.Instance.Settings.ShowSplash.Value;

            this.UpdateThemeLocked = false;
            UpdateTheme(true);

            if (Environment.OSVersion.Version.Major >= 6)
            {//Windows Vista +
                this.StartPosition = FormStartPosition.CenterScreen;
            }
        }

        private void FormSplashScreen_Load(object sender, EventArgs e)
        {
            WinApi.SetWindowIcon(this.Handle,
                FendeLio.Globals.MainIcon32x32.Handle, true);

            UpdateLayout();
            ShowNextPage(keyPage, false);
        }

        protected override bool OnWizardButtonClick(EWizardButton nBtn)
        {
            if (nBtn == EWizardButton.wbNext)
            {
                try
                {
                    // A non-null RecurrencePattern is the signal that the page built a new item;
                    // its name, caption and pattern are inserted together.
                    if (m_page.RecurrencePattern != null)
                    {//a new Splash item was created - insert it
                        m_lstSchedules.Insert(
                            m_page.StatusName,
                            m_page.StatusCaption,
                            m_page.RecurrencePattern);
                    }
                    // The setting is written only when the page's value differs from the stored
                    // one.
                    if (m_page.ShowAgain != FendeLio.Application.FendeLioApp.Instance.Settings.ShowSplash.Value)
                    {
                        FendeLio.Application.FendeLioApp.Instance.Settings.ShowSplash.Value = m_page.ShowAgain;
                    }
                }
                catch (Exception ex)
                {
                    FendeLio.Globals.logError("FormSplashScreen.OnWizardButtonClick", ex);
                }

                // Reached even after a logged failure, so the dialog always closes with OK on
                // Next.
                DialogResult = System.Windows.Forms.DialogResult.OK;
                return true;
            }
            return base.OnWizardButtonClick(nBtn);
        }
        #endregion Private methods

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Same fixed sizes as the schedule editor, but FormBorderStyle is not set here, so the
        /// border style is left as the base form sets it.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();

            panContent.Size = new System.Drawing.Size(616, 382);
            panBottom.Location = new System.Drawing.Point(0, 416);
            panBottom.Size = new System.Drawing.Size(616, 49);
            ctlBorder.Location = new System.Drawing.Point(0, 414);
            ctlBorder.Size = new System.Drawing.Size(616, 2);

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(616, 465);
            this.ForceClassicTheme = true;
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = dbgMODULENAME;
            this.ShowInTaskbar = true;
            this.Text = "Email Responder";
            this.Load += new System.EventHandler(this.FormSplashScreen_Load);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
