/*
 * Lets the user edit the application's status schedules in a one-page wizard and saves the result
 * when OK is pressed. The constructor copies the live schedule list and hands that copy to the
 * page, so edits touch only the copy until OnWizardButtonClick calls SaveSettings.
 * SaveSettings_Run writes the copy back only if it differs, adds any temporary user statuses,
 * starts a multi-sync whose completion callback SaveSettings_Done clears the in-progress flag, and
 * commits settings. SaveSettings polls that flag with the form disabled and messages still
 * pumping, so OK finishes only after the sync reports back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Threading;

namespace ERService
{
    internal class FormEditSchedules : FormWizard_
    {
        /// <summary>
        /// Also used as the form's Name in InitializeComponent.
        /// </summary>
        private const string dbgMODULENAME = "FormEditSchedules";

        /// <summary>
        /// Key under which the single page is added and which the Load handler passes to
        /// ShowNextPage.
        /// </summary>
        private const string keyPage = "EditSchedules";
        /// <summary>
        /// Working copy built in the constructor from OriginalList and edited by the page; it is
        /// copied back only on OK, and only when it differs.
        /// </summary>
        private FendeLio.Schedules.StatusScheduleList m_lstSchedules;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Read from the app instance on every access rather than cached, so it reflects whatever
        /// list the app holds at that moment.
        /// </summary>
        private FendeLio.Schedules.StatusScheduleList OriginalList
        {
            get
            {
                return FendeLio.Application.FendeLioApp.Instance.Schedules;
            }
        }

        public FormEditSchedules()
            : this(false)
        { }

        /// <summary>
        /// DisableAddBtn is only passed through to the page.
        /// </summary>
        public FormEditSchedules(bool DisableAddBtn)
        {
            //Make sure the original color of controls won't be changed by UpdateTheme,
            //as when components are being initialized they are cached, so if the
            //cache already exists, the color won't be correct.
            this.UpdateThemeLocked = true;

            InitializeComponent();

            //Make sure the form has proper size (depending on the number of items).
            int nChange = 307 - panContent.Height;
            // InitializeComponent makes panContent 382 high, so nChange is 307 - 382 = -75 and the
            // 616 x 465 client size is kept; only a shorter panel would grow the form.
            if (nChange > 0)
            {
                ClientSize = new System.Drawing.Size(ClientSize.Width,
                    ClientSize.Height + nChange
                );
            }

            GetWizardButton(EWizardButton.wbDebug).Visible = FendeLio.Globals.DebugButton;
            GetWizardButton(EWizardButton.wbActivate).Visible = false;
            GetWizardButton(EWizardButton.wbNext).Text = FendeLio.Globals.Lang["LID_WIZARD_BTN_OK"];

            FendeLio.Globals.Lang.LocalizeForm(this);
            m_lstSchedules = new FendeLio.Schedules.StatusScheduleList(OriginalList);
            m_bSaveSettingsInProgress = false;

            //Add child forms to the wizard.
            WizardPage_ frmChild; 
            frmChild = new WizardPageEditSchedules(this, keyPage, DisableAddBtn, m_lstSchedules);
            frmChild.Name = "pageEditSchedules";
            frmChild.BorderStyle = BorderStyle.None;
            AddWizardPage(frmChild);

            // Theme updates are unlocked only after the page has been added, so UpdateTheme(true)
            // runs once with the page already in place.
            this.UpdateThemeLocked = false;
            UpdateTheme(true);

            if (Environment.OSVersion.Version.Major >= 6)
            {//Windows Vista +
                this.StartPosition = FormStartPosition.CenterScreen;
            }
        }

        private void FormEditSchedules_Load(object sender, EventArgs e)
        {
            WinApi.SetWindowIcon(this.Handle, FendeLio.Globals.MainIcon32x32.Handle, true);

            UpdateLayout();
            // Shows the only page once the window handle exists and the layout has been updated.
            ShowNextPage(keyPage, false);
        }

        protected override bool OnWizardButtonClick(EWizardButton nBtn)
        {
            // Next, relabelled OK in the constructor, saves and closes with OK; every other button
            // goes to the base handler.
            if (nBtn == EWizardButton.wbNext)
            {
                SaveSettings();
                DialogResult = System.Windows.Forms.DialogResult.OK;
                return true;
            }
            return base.OnWizardButtonClick(nBtn);
        }

        /// <summary>
        /// Runs the save and, if a sync was started, waits here until SaveSettings_Done clears the
        /// flag; any exception is logged rather than thrown, so the caller still sets DialogResult
        /// to OK.
        /// </summary>
        private void SaveSettings()
        {
            try
            {
                this.SaveSettings_Run();

                // The flag is true only when SaveSettings_Run started a sync for new statuses.
                if (this.SaveSettings_InProgress)
                {
                    //Disable the form so that the user won't be able to do anything
                    //until all statuses are updated
                    this.Enabled = false;

                    // DoEvents keeps messages flowing so the disabled form still repaints while
                    // waiting, and Sleep(0) gives up the rest of the time slice on each pass.
                    do
                    {
                        Application.DoEvents();
                        Thread.Sleep(0);
                    }
                    while (this.SaveSettings_InProgress);

                    this.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                FendeLio.Globals.logError("FormEditSchedules.SaveSettings", ex);
            }
        }

        private void SaveSettings_Run()
        {
            FendeLio.Application.FendeLioApp app = FendeLio.Application.FendeLioApp.Instance;
            Dictionary<string, FendeLio.Statuses.StatusItem> dctNewStatuses
                = app.Statuses.GetTempUserItems();
            List<FendeLio.Statuses.StatusItem> lstNewStatuses = null;

            bool bSaveSchedules = false;

            // With an unchanged list and no new statuses, neither the copy-back nor the settings
            // commit happens.
            bSaveSchedules = !OriginalList.EqualTo(m_lstSchedules);
            if (bSaveSchedules)
            {
                OriginalList.CopyFrom(m_lstSchedules);
            }

            //No new statuses, but the settings may still need to be saved (for example Schedules).
            if (dctNewStatuses == null || dctNewStatuses.Count == 0)
            {
                if (bSaveSchedules)
                {
                    app.UpdateAndCommitSettings(true);
                }
                // Clearing the flag here makes SaveSettings return at once without waiting.
                SaveSettings_InProgress = false;
                return;
            }

            // Set before the sync starts so that SaveSettings waits for SaveSettings_Done.
            this.SaveSettings_InProgress = true;

            //NOTE: It's ok to directly call Gui functions because we know that the control
            //is already on the UI thread.
            FendeLio.Gui.FormProgress.Instance.Start(
                FendeLio.Globals.Lang["LID_ServiceRes_ManageStatusForm_Saving"],
                dctNewStatuses.Count);
            app.Statuses.BeginMultiSync();

            // The values are copied into a list before any Add call, so the loop below walks a
            // fixed snapshot.
            lstNewStatuses = new List<FendeLio.Statuses.StatusItem>();
            foreach (FendeLio.Statuses.StatusItem cItem in dctNewStatuses.Values)
            {
                lstNewStatuses.Add(cItem);
            }

            //Add new Statuses
            foreach (FendeLio.Statuses.StatusItem cItem in lstNewStatuses)
            {
                // Each new status gets one progress step labelled with its caption before it is
                // added, and one more step follows for the sync.
                FendeLio.Gui.FormProgress.Instance.PerformStep(
                    FendeLio.Globals.Lang["LID_ServiceRes_ManageStatus_New"],
                    cItem.Caption);
                app.Statuses.Add(cItem);
            }

            FendeLio.Gui.FormProgress.Instance.PerformStep(
                FendeLio.Globals.Lang["LID_ServiceRes_ManageStatusForm_SyncAndSaving"]);
            // SaveSettings_Done is the completion callback; the commit on the next line runs right
            // after this call, without waiting for that callback.
            app.Statuses.DoMultiSync(true, SaveSettings_Done);

            app.UpdateAndCommitSettings(true);
        }

        bool m_bSaveSettingsInProgress;
        private bool SaveSettings_InProgress
        {
            get { return m_bSaveSettingsInProgress; }
            set { m_bSaveSettingsInProgress = value; }
        }

        /// <summary>
        /// Completion callback for DoMultiSync; it hands stopping the progress form and clearing
        /// the flag to STAInvoker.BeginInvoke instead of doing them directly, and clearing the flag
        /// ends the wait loop in SaveSettings.
        /// </summary>
        private void SaveSettings_Done(
            FendeLio.AddinComm.AddinCommManager manager,
            FendeLio.AddinComm.ACMessage cmd)
        {
            FendeLio.STAInvoker.Instance.BeginInvoke(
                new FendeLio.STAInvoker.SimpleDelegate(() =>
                    {
                        FendeLio.Gui.FormProgress.Instance.Stop();
                        this.SaveSettings_InProgress = false;
                    }
                )
            );
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The button bar sits at y 416 and is 49 high, ending at 465, which matches the client
        /// height, with the 2-pixel border just above it at 414.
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
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = dbgMODULENAME;
            this.ShowInTaskbar = true;
            this.Text = "Email Responder";
            this.Load += new System.EventHandler(this.FormEditSchedules_Load);
            this.ResumeLayout(false);
        }
    }
}
