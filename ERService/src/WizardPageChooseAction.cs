/*
 * Wizard page where the user chooses whether the auto-response status is enabled when the wizard
 * finishes and whether to go on to schedule it. It also holds the option to auto-respond only to
 * senders in My Contacts, and a button that opens the Filters dialog. The two choices live in
 * fields that the wizard reads and sets through properties, and OnPageEnter copies them into the
 * check boxes. The My Contacts option is read from and written to the application's shared
 * SettingStore through LoadSettings and SaveSettings, which Back, Next and the Filters button
 * call. The Next button's caption reads Next or Finish depending on the schedule check box.
 */
using System;
using System.Windows.Forms;
using FendeLio;

namespace ERService
{
    internal class WizardPageChooseAction : WizardPage_
    {
        /// <summary>
        /// False by default, so the Next button is labelled Finish on first entry unless the wizard
        /// sets ConfigureSchedule beforehand.
        /// </summary>
        private bool m_bConfigureSchedule;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.CheckBox chkManualEnable;
        private System.Windows.Forms.CheckBox chkConfigureSchedule;
        private System.Windows.Forms.Label lblHintEnable;
        private System.Windows.Forms.Label lblHintSchedule;
        private System.Windows.Forms.Label lblOptions;
        private System.Windows.Forms.CheckBox chkAutoReFromMyContacts;
        private System.Windows.Forms.Label lblFilters;
        private System.Windows.Forms.Button btnFilters;
        /// <summary>
        /// Defaults to true, so the enable check box starts checked unless the wizard sets
        /// StatusManualEnable before the page is entered.
        /// </summary>
        private bool m_bStatusManualEnable = true;

        public WizardPageChooseAction(FormWizard_ wizard, string key) : base(wizard, key)
        {
            // Controls must exist before localization and before LoadSettings writes to
            // chkAutoReFromMyContacts.
            InitializeComponent();
            Globals.Lang.LocalizeForm(this);
            LoadSettings();
        }

        public bool StatusManualEnable
        {
            get { return m_bStatusManualEnable; }
            set { m_bStatusManualEnable = value; }
        }
        
        public bool ConfigureSchedule
        {
            get { return m_bConfigureSchedule; }
            set { m_bConfigureSchedule = value; }
        }

        /// <summary>
        /// Pushes the stored flags into the check boxes. CheckedChanged then writes the same values
        /// back, so the fields and controls stay in step. The Next caption is refreshed because an
        /// unchanged Checked value raises no event.
        /// </summary>
        private void InitPage()
        {
            chkManualEnable.Checked = m_bStatusManualEnable;
            chkConfigureSchedule.Checked = m_bConfigureSchedule;
            btnNext_Refresh();
        }

        private void chkManualEnable_CheckedChanged(object sender, EventArgs e)
        {
            m_bStatusManualEnable = chkManualEnable.Checked;
        }
        
        /// <summary>
        /// The caption depends only on this box. Checked shows LID_WIZARD_BTN_NEXT; unchecked shows
        /// LID_WIZARD_BTN_FINISH.
        /// </summary>
        private void chkConfigureSchedule_CheckedChanged(object sender, EventArgs e)
        {
            m_bConfigureSchedule = chkConfigureSchedule.Checked;
            btnNext_Refresh();
        }

        private void btnNext_Refresh()
        {
            m_wizard.GetWizardButton(EWizardButton.wbNext).Text = Globals.Lang[chkConfigureSchedule.Checked ? "LID_WIZARD_BTN_NEXT" : "LID_WIZARD_BTN_FINISH"];
        }

        /// <summary>
        /// Saves the My Contacts option and always reports success, so Next is never held back by
        /// this page.
        /// </summary>
        private bool Apply(bool bShowError)
        {
            SaveSettings();
            return true;
        }

        public override void OnPageEnter()
        {
            InitPage();
        }
        
        public override void OnPageLeave(EWizardPageLeave nReason)
        {
        }
        
        /// <summary>
        /// Returning true intercepts the button. Next yields !Apply(true), which is false, so the
        /// wizard moves on after saving.
        /// </summary>
        public override bool OnWizardButtonClick(EWizardButton nBtn)
        {
            bool bRes = false;

            switch (nBtn)
            {
                case EWizardButton.wbBack:
                    Apply(false);
                    break;

                case EWizardButton.wbHelp:
                    FendeLio.Globals.ShowContextHelp("Setting_up_scheduling_an_auto-response_status.htm");
                    bRes = true;  // Intercept. Make sure the contextual help dialog is not closed, and context help window is not invisible.
                    break;

                case EWizardButton.wbNext:
                    bRes = !Apply(true);
                    break;
                
                case EWizardButton.wbBackClassic:
                    break;

                case EWizardButton.wbBackVista:
                    break;

                case EWizardButton.wbCancel:
                    break;

                case EWizardButton.wbActivate:
                    break;
            }

            return bRes;
        }

        /// <summary>
        /// Saves first so the dialog opens on the current check box value. It reloads after the
        /// modal dialog closes so the box shows the setting as the dialog left it.
        /// </summary>
        private void btnFilters_Click(object sender, EventArgs e)
        {
            ERService.Gui.FormFilters frmFilters = null;
            SaveSettings();
            frmFilters = new ERService.Gui.FormFilters(FendeLio.Application.FendeLioApp.Instance.Settings);
            frmFilters.ShowInTaskbar = false;
            frmFilters.ShowDialog(this);
            LoadSettings();
        }

        private void LoadSettings()
        {
            chkAutoReFromMyContacts.Checked = FendeLio.Application.FendeLioApp.Instance.Settings.AutorespUseSendersFromMyContacts.Value;
        }

        /// <summary>
        /// Writes only when the check box differs from the stored value. An unchanged value leaves
        /// the store untouched, and the write is wrapped in SuspendEvents/ResumeEvents.
        /// </summary>
        private void SaveSettings()
        {
            FendeLio.Settings.SettingStore oSettings = FendeLio.Application.FendeLioApp.Instance.Settings;
            bool bModified = oSettings.AutorespUseSendersFromMyContacts.Value != chkAutoReFromMyContacts.Checked;
            if (bModified)
            {
                oSettings.SuspendEvents();
                oSettings.AutorespUseSendersFromMyContacts.Value = chkAutoReFromMyContacts.Checked;
                oSettings.ResumeEvents();
            }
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
        /// Designer layout. The literal texts set here are what Globals.Lang.LocalizeForm receives
        /// in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.chkManualEnable = new System.Windows.Forms.CheckBox();
            this.chkConfigureSchedule = new System.Windows.Forms.CheckBox();
            this.lblHintEnable = new System.Windows.Forms.Label();
            this.lblHintSchedule = new System.Windows.Forms.Label();
            this.lblOptions = new System.Windows.Forms.Label();
            this.chkAutoReFromMyContacts = new System.Windows.Forms.CheckBox();
            this.lblFilters = new System.Windows.Forms.Label();
            this.btnFilters = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // chkManualEnable
            // 
            this.chkManualEnable.AutoSize = true;
            this.chkManualEnable.Location = new System.Drawing.Point(42, 64);
            this.chkManualEnable.Name = "chkManualEnable";
            this.chkManualEnable.Size = new System.Drawing.Size(326, 20);
            this.chkManualEnable.TabIndex = 12;
            this.chkManualEnable.Text = "Enable this auto-response status after i click \"Finish\"";
            this.chkManualEnable.UseVisualStyleBackColor = true;
            this.chkManualEnable.CheckedChanged += new System.EventHandler(this.chkManualEnable_CheckedChanged);
            // 
            // chkConfigureSchedule
            // 
            this.chkConfigureSchedule.AutoSize = true;
            this.chkConfigureSchedule.Location = new System.Drawing.Point(42, 140);
            this.chkConfigureSchedule.Name = "chkConfigureSchedule";
            this.chkConfigureSchedule.Size = new System.Drawing.Size(169, 20);
            this.chkConfigureSchedule.TabIndex = 19;
            this.chkConfigureSchedule.Text = "Schedule Auto-Response";
            this.chkConfigureSchedule.UseVisualStyleBackColor = true;
            this.chkConfigureSchedule.CheckedChanged += new System.EventHandler(this.chkConfigureSchedule_CheckedChanged);
            // 
            // lblHintEnable
            // 
            this.lblHintEnable.AutoSize = true;
            this.lblHintEnable.Location = new System.Drawing.Point(14, 28);
            this.lblHintEnable.Name = "lblHintEnable";
            this.lblHintEnable.Size = new System.Drawing.Size(193, 16);
            this.lblHintEnable.TabIndex = 20;
            this.lblHintEnable.Text = "Select to enable the status now:";
            // 
            // lblHintSchedule
            // 
            this.lblHintSchedule.AutoSize = true;
            this.lblHintSchedule.Location = new System.Drawing.Point(14, 104);
            this.lblHintSchedule.Name = "lblHintSchedule";
            this.lblHintSchedule.Size = new System.Drawing.Size(203, 16);
            this.lblHintSchedule.TabIndex = 21;
            this.lblHintSchedule.Text = "Continue and schedule it for later:";
            // 
            // lblOptions
            // 
            this.lblOptions.AutoSize = true;
            this.lblOptions.Location = new System.Drawing.Point(14, 213);
            this.lblOptions.Name = "lblOptions";
            this.lblOptions.Size = new System.Drawing.Size(56, 16);
            this.lblOptions.TabIndex = 22;
            this.lblOptions.Text = "Options:";
            // 
            // chkAutoReFromMyContacts
            // 
            this.chkAutoReFromMyContacts.AutoSize = true;
            this.chkAutoReFromMyContacts.Location = new System.Drawing.Point(42, 249);
            this.chkAutoReFromMyContacts.Name = "chkAutoReFromMyContacts";
            this.chkAutoReFromMyContacts.Size = new System.Drawing.Size(343, 20);
            this.chkAutoReFromMyContacts.TabIndex = 23;
            this.chkAutoReFromMyContacts.Text = "Auto-respond only to emails received from My Contacts";
            this.chkAutoReFromMyContacts.UseVisualStyleBackColor = true;
            // 
            // lblFilters
            // 
            this.lblFilters.AutoSize = true;
            this.lblFilters.Location = new System.Drawing.Point(14, 289);
            this.lblFilters.Name = "lblFilters";
            this.lblFilters.Size = new System.Drawing.Size(311, 16);
            this.lblFilters.TabIndex = 24;
            this.lblFilters.Text = "Filter emails that should be responded automatically:";
            // 
            // btnFilters
            // 
            this.btnFilters.Location = new System.Drawing.Point(42, 325);
            this.btnFilters.Name = "btnFilters";
            this.btnFilters.Size = new System.Drawing.Size(120, 28);
            this.btnFilters.TabIndex = 25;
            this.btnFilters.Text = "Filters...";
            this.btnFilters.UseVisualStyleBackColor = true;
            this.btnFilters.Click += new System.EventHandler(this.btnFilters_Click);
            // 
            // WizardPageChooseAction
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnFilters);
            this.Controls.Add(this.lblFilters);
            this.Controls.Add(this.chkAutoReFromMyContacts);
            this.Controls.Add(this.lblOptions);
            this.Controls.Add(this.lblHintSchedule);
            this.Controls.Add(this.lblHintEnable);
            this.Controls.Add(this.chkConfigureSchedule);
            this.Controls.Add(this.chkManualEnable);
            this.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Name = "WizardPageChooseAction";
            this.PageCaption = "Enable and Schedule";
            this.Size = new System.Drawing.Size(618, 386);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
