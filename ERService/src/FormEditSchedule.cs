/*
 * Shows a dialog for editing a recurrence pattern, hosting one WizardPageEditSchedule inside the
 * wizard frame supplied by the base class. The constructor hides the debug and activate buttons,
 * relabels Next as OK, localizes the form, and adds the page under keyPage. On load that page is
 * displayed, and pressing OK sets the dialog result. The caller then reads RecurrencePattern,
 * which comes from the page.
 */
using System;
using System.Windows.Forms;
using FendeLio.Schedules;
using System.Drawing;

namespace ERService {
    class FormEditSchedule : FormWizard_ {
        const string dbgMODULENAME = "FormEditSchedule";

        /// <summary>
        /// Edit schedule page name
        /// </summary>
        const string keyPage = "EditSchedule";

        #region Constructors

        public FormEditSchedule()
            : this(null) {

        }

        public FormEditSchedule(RecurrencePattern oPattern)
            : this(oPattern, false, true) {
        }
        public FormEditSchedule(RecurrencePattern oPattern, bool ShowInTaskbar, bool ShowSchedulesBtn)
            : base() {
            // Theme updates stay locked while the controls and the page are built, so the single
            // UpdateTheme(true) call at the end applies to the finished layout.
            UpdateThemeLocked = true;
            InitializeComponent();

            this.GetWizardButton(EWizardButton.wbDebug).Visible = false;
            this.GetWizardButton(EWizardButton.wbActivate).Visible = false;

            this.GetWizardButton(EWizardButton.wbNext).Text = FendeLio.Globals.Lang["LID_WIZARD_BTN_OK"];

            // Grows the client area so the content panel is at least 307 pixels high; a 300-pixel
            // panel makes the form 7 taller, while a taller panel leaves the size unchanged.
            int szHeight = 307 - this.panContent.Height;

            if (szHeight > 0) {
                this.ClientSize = new System.Drawing.Size(this.ClientSize.Width, this.ClientSize.Height + szHeight);
            }

            FendeLio.Globals.Lang.LocalizeForm(this);

            WizardPage_ oPage = new WizardPageEditSchedule(this, keyPage, oPattern, ShowSchedulesBtn);

            oPage.Name = "pageEditSchedule";
            oPage.BorderStyle = System.Windows.Forms.BorderStyle.None;
            AddWizardPage(oPage);

            UpdateThemeLocked = false;
            UpdateTheme(true);

            // Microsoft Windows Vista or Later
            if (Environment.OSVersion.Version.Major >= 6) {
                this.StartPosition = FormStartPosition.CenterScreen;
            }

        }

        private void FormEditSchedule_Load(object sender, EventArgs e) {
            WinApi.SetWindowIcon(Handle, FendeLio.Globals.MainIcon32x32.Handle, true);

            // Uses the same key the constructor registered the page under.
            this.ShowNextPage(keyPage, false);
        }

        #endregion

        protected override bool OnWizardButtonClick(EWizardButton nBtn) {
            if (nBtn == EWizardButton.wbNext) {
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
                // Returning true skips the base handling for Next; setting DialogResult closes the
                // form when it is shown modally.
                return true;
            }

            return base.OnWizardButtonClick(nBtn);
        }


        public RecurrencePattern RecurrencePattern {
            get {
                RecurrencePattern oPattern = null;
                WizardPageEditSchedule oPage = (WizardPageEditSchedule)this[keyPage];
                if (oPage != null) {
                    oPattern = oPage.RecurrencePattern;
                }
                // Never returns null: a missing page or pattern is logged as an assertion and
                // replaced by a new default RecurrencePattern.
                if (oPattern == null) {
                    FendeLio.Globals.logAssert(false, dbgMODULENAME + ".RecurrencePattern", "117");
                    oPattern = new RecurrencePattern();
                }
                return oPattern;
            }
        }

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.SuspendLayout();
            // 
            // panContent
            // 
            this.panContent.Size = new System.Drawing.Size(616, 382);
            // 
            // panBottom
            // 
            this.panBottom.Location = new System.Drawing.Point(0, 416);
            this.panBottom.Size = new System.Drawing.Size(616, 49);
            // 
            // ctlBorder
            // 
            this.ctlBorder.Location = new System.Drawing.Point(0, 414);
            this.ctlBorder.Size = new System.Drawing.Size(616, 2);
            // 
            // FormEditSchedule
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(616, 465);
            this.ForceClassicTheme = true;
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "FormEditSchedule";
            this.Text = "Email Responder";
            this.Load += new System.EventHandler(this.FormEditSchedule_Load);
            this.ResumeLayout(false);

        }
    }
}
