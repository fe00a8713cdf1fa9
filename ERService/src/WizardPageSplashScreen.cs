/*
 * Wizard page, built on the inherited template editor, that shows which status is being enabled
 * and offers a "do not show again" option and an optional recurrence schedule. The constructor
 * keeps the localized label text as a format. OnPageEnter fills in the status caption, mirrors
 * ShowAgain into the checkbox and shows the schedule button only where allowed. Apply only records
 * the checkbox, and the schedule dialog is the only place that sets RecurrencePattern.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using FendeLio;
using FendeLio.Schedules;
using ERService;
using FendeLio.Templates;

namespace ERService
{
    class WizardPageSplashScreen : WizardPageEditTemplate
    {
        private string m_lblEnablingStatusFormat;
        
        public WizardPageSplashScreen(FormWizard_ wizard, string key)
            : base(wizard, key)
        {
            InitializeComponent();

            Globals.Lang.LocalizeForm(this);

            SaveContolPosition();
            // The localized label text is kept as a template with a {0} slot so each page entry
            // rebuilds the message; a null text becomes empty so that Replace cannot throw.
            m_lblEnablingStatusFormat = lblEnablingStatus.Text;
            if (m_lblEnablingStatusFormat == null)
            {
                m_lblEnablingStatusFormat = "";
            }
        }

        private bool m_bShowAgain;
        public bool ShowAgain
        {
            get { return m_bShowAgain; }
            set { m_bShowAgain = value; }
        }

        /// <summary>
        /// Null until the schedule dialog returns OK; it is handed back to the dialog as the
        /// starting pattern.
        /// </summary>
        private RecurrencePattern m_rp;
        public RecurrencePattern RecurrencePattern
        {
            get { return m_rp; }
        }

        public override void OnPageEnter()
        {
            base.OnPageEnter();

            // Replace, unlike string.Format, leaves any other braces in the localized text
            // untouched.
            lblEnablingStatus.Text = m_lblEnablingStatusFormat.Replace("{0}", StatusCaption);
            // The checkbox shows the inverse of ShowAgain, and Apply inverts it back.
            chkDontShowAgain.Checked = !m_bShowAgain;
            btnSchedule.Visible = IsScheduleAvailable();
        }

        #region OnWizardButtonClick()
        public override bool OnWizardButtonClick(EWizardButton nBtn)
        {
            bool bRes = false;

            switch (nBtn)
            {
                case EWizardButton.wbHelp:
                    {
                        Globals.ShowContextHelp(@"Setting_up_scheduling_an_auto-response_status.htm");
                        bRes = true;
                    }
                    break;
            }

            // The || short-circuits, so the base handler never sees Help; every other button goes
            // to it.
            return bRes || base.OnWizardButtonClick(nBtn);
        }
        #endregion OnWizardButtonClick()

        #region Template Save (Apply)
        /// <summary>
        /// Returns true in every state; only ShowAgain is updated here.
        /// </summary>
        protected override bool Apply(bool bShowError)
        {
            m_bShowAgain = !chkDontShowAgain.Checked;

            return true;
        }
        #endregion Template Save (Apply)

        #region Schedule

        /// <summary>
        /// A schedule is offered for every status name except "FromSchedule" and "Free", and a null
        /// name counts as available.
        /// </summary>
        private bool IsScheduleAvailable()
        {
            return m_sStatusName != "FromSchedule"
                && m_sStatusName != "Free";
        }

        private void btnSchedule_Click(object sender, EventArgs e)
        {
            FormEditSchedule form = null;

            // Repeats the visibility test, so a click does nothing for those two statuses.
            if (!IsScheduleAvailable())
            {
                return;
            }

            form = new FormEditSchedule(m_rp);
            form.ShowInTaskbar = false;
            // A cancelled dialog leaves the previous pattern in place, including null.
            if (form.ShowDialog(m_wizard) == DialogResult.OK)
            {
                m_rp = form.RecurrencePattern;
            }
        }

        #endregion Schedule

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.btnSchedule = new System.Windows.Forms.Button();
            this.lblEnablingStatus = new System.Windows.Forms.Label();
            this.chkDontShowAgain = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // lblHint
            this.lblHint.Location = new System.Drawing.Point(14, 39);
            // lblSubject
            this.lblSubject.Location = new System.Drawing.Point(30, 103);
            // txtSubject
            this.txtSubject.Location = new System.Drawing.Point(92, 100);
            // txtBody
            this.txtBody.Location = new System.Drawing.Point(92, 129);
            this.txtBody.Size = new System.Drawing.Size(480, 178);
            // lblBody
            this.lblBody.Location = new System.Drawing.Point(30, 132);
            // btnOpenTemplate
            this.btnOpenTemplate.Location = new System.Drawing.Point(92, 313);
            // lblStatus
            this.lblStatus.Location = new System.Drawing.Point(30, 73);
            // cboStatus
            this.cboStatus.Location = new System.Drawing.Point(92, 70);
            this.cboStatus.Size = new System.Drawing.Size(480, 24);
            // txtStatus
            this.txtStatus.Location = new System.Drawing.Point(92, 70);
            // btnSchedule
            this.btnSchedule.Location = new System.Drawing.Point(275, 313);
            this.btnSchedule.Name = "btnSchedule";
            this.btnSchedule.Size = new System.Drawing.Size(177, 28);
            this.btnSchedule.TabIndex = 14;
            this.btnSchedule.Text = "Schedule auto-response";
            this.btnSchedule.UseVisualStyleBackColor = true;
            this.btnSchedule.Click += new System.EventHandler(this.btnSchedule_Click);
            // lblEnablingStatus
            this.lblEnablingStatus.AutoSize = true;
            this.lblEnablingStatus.Location = new System.Drawing.Point(14, 16);
            this.lblEnablingStatus.Name = "lblEnablingStatus";
            this.lblEnablingStatus.Size = new System.Drawing.Size(265, 16);
            this.lblEnablingStatus.TabIndex = 15;
            this.lblEnablingStatus.Text = "You are enabling auto-response status \"{0}\".";
            // chkDontShowAgain
            this.chkDontShowAgain.AutoSize = true;
            this.chkDontShowAgain.Location = new System.Drawing.Point(92, 347);
            this.chkDontShowAgain.Name = "chkDontShowAgain";
            this.chkDontShowAgain.Size = new System.Drawing.Size(157, 20);
            this.chkDontShowAgain.TabIndex = 16;
            this.chkDontShowAgain.Text = "Do not show this again";
            this.chkDontShowAgain.UseVisualStyleBackColor = true;
            // WizardPageSplashScreen
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.lblEnablingStatus);
            this.Controls.Add(this.chkDontShowAgain);
            this.Controls.Add(this.btnSchedule);
            this.Name = "WizardPageSplashScreen";
            this.PageCaption = "Enable Auto-Response";
            this.Size = new System.Drawing.Size(616, 386);
            this.Controls.SetChildIndex(this.btnSchedule, 0);
            this.Controls.SetChildIndex(this.chkDontShowAgain, 0);
            this.Controls.SetChildIndex(this.btnOpenTemplate, 0);
            this.Controls.SetChildIndex(this.lblEnablingStatus, 0);
            this.Controls.SetChildIndex(this.txtStatus, 0);
            this.Controls.SetChildIndex(this.cboStatus, 0);
            this.Controls.SetChildIndex(this.lblHint, 0);
            this.Controls.SetChildIndex(this.lblSubject, 0);
            this.Controls.SetChildIndex(this.txtSubject, 0);
            this.Controls.SetChildIndex(this.lblBody, 0);
            this.Controls.SetChildIndex(this.txtBody, 0);
            this.Controls.SetChildIndex(this.lblStatus, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion Component Designer generated code

        private System.ComponentModel.IContainer components = null;
        private Button btnSchedule;
        private Label lblEnablingStatus;
        private CheckBox chkDontShowAgain;
    }
}
