/*
 * Wizard page that lets the user pick one of eight named root statuses or enter or select a custom
 * status, and keeps the choice in StatusName and StatusCaption. The constructor labels each radio
 * button from the status store and tags it with its status name. OnPageEnter calls Init, which
 * refills the custom list and checks the button that matches the stored name or caption. Back and
 * Next call Apply, which writes the checked choice back into the two fields; a custom caption not
 * found in the list is registered as a new temporary status so that it gets a name. A root choice
 * leaves StatusCaption null, while a custom choice sets both fields.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FendeLio;
using FendeLio.Application;
using FendeLio.Schedules;
using FendeLio.Statuses;

namespace ERService
{
    class WizardPageSelectStatus : WizardPage_
    {
        /// <summary>
        /// Item stored in the custom-status combo box; ToString gives the caption the combo
        /// displays, which is the same field ctlUserDefined_FindByCaption compares against.
        /// </summary>
        private class CCboItem
        {
            public string StatusName;
            public string StatusCaption;
            public bool Temporary;
            public override string ToString() { return StatusCaption; }
        }

        /// <summary>
        /// Prefix for the source names passed to Globals.logError and Globals.logAssert.
        /// </summary>
        private const string dbgMODULENAME = "FormWizardSetup_Page1SelectStatus";

        #region Constructor and properties
        public WizardPageSelectStatus(FormWizard_ wizard, string key)
            : base(wizard, key)
        {
            InitializeComponent();

            Globals.Lang.LocalizeForm(this);

            // These calls run after localization, so each radio text ends up as the status store
            // caption rather than the designer placeholder; each Tag holds the status name that
            // Init and Apply compare and store, e.g. "Out Of Office" with its spaces.
            optStatus_Init(optFromCalendar, "FromCalendar");
            optStatus_Init(optFromSkype, "FromSkype");
            optStatus_Init(optWorkingElsewhere, "Working Elsewhere");
            optStatus_Init(optTentative, "Tentative");
            optStatus_Init(optOutOfOffice, "Out Of Office");
            optStatus_Init(optBusy, "Busy");
            optStatus_Init(optVacation, "Vacation");
            optStatus_Init(optMeeting, "Meeting");

            // An empty Tag keeps the custom option from matching any non-empty StatusName in
            // Init's loop, which also visits this button as item 8.
            optUserDefined.Tag = "";

            // Default choice until a caller sets the properties: the calendar status with no
            // caption.
            m_sStatusName = (string)optFromCalendar.Tag;
            m_sStatusCaption = null;
            m_ctlUserDefined_IsCombobox = false;
        }

        /// <summary>
        /// Looks up the root status by name; when it is absent, the error is logged and the raw
        /// name is shown instead, so the button still reads e.g. "Busy".
        /// </summary>
        private void optStatus_Init(RadioButton optStatus, string sStatusName)
        {
            string sCaption = sStatusName;
            StatusItem rootItem = FendeLioApp.Instance.Statuses.FindRootItem(sStatusName);
            if (rootItem == null)
            {
                Globals.logError(dbgMODULENAME + ".optStatus_Init", "Status \"" + sStatusName + "\" not exists!");
            }
            else
            {
                sCaption = rootItem.Caption;
            }

            optStatus.Tag = sStatusName;
            optStatus.Text = sCaption;
        }

        private string m_sStatusName;
        /// <summary>
        /// Init reads this on page entry to preselect a button, and Apply overwrites it from the
        /// checked choice.
        /// </summary>
        public string StatusName
        {
            get { return m_sStatusName; }
            set { m_sStatusName = value; }
        }

        private string m_sStatusCaption;
        /// <summary>
        /// Non-null only for a custom choice; a caption with an empty StatusName makes Init select
        /// the custom option.
        /// </summary>
        public string StatusCaption
        {
            get { return m_sStatusCaption; }
            set { m_sStatusCaption = value; }
        }
        #endregion Constructor and properties

        #region OnPageEnter() / OnPageLeave()
        public override void OnPageEnter()
        {
            Init();
        }

        public override void OnPageLeave(EWizardPageLeave nReason)
        {
        }
        #endregion OnPageEnter() / OnPageLeave()

        #region OnWizardButtonClick()
        public override bool OnWizardButtonClick(EWizardButton nBtn)
        {
            bool bRes = false;

            switch (nBtn)
            {
                case EWizardButton.wbBack:
                    {
                        // Back stores the current choice without any message box; Apply's result
                        // is ignored and bRes stays false.
                        Apply(false);
                    }
                    break;

                case EWizardButton.wbHelp:
                    {
                        Globals.ShowContextHelp(@"Setting_up_scheduling_an_auto-response_status.htm");
                        bRes = true;
                    }
                    break;

                case EWizardButton.wbNext:
                    {
                        // True comes back only when Apply rejects the input, e.g. an empty custom
                        // caption after its message box.
                        bRes = !Apply(true);
                    }
                    break;
            }

            return bRes;
        }
        #endregion OnWizardButtonClick()

        #region Init() / Apply() / currently selected status
        /// <summary>
        /// Picks the button to check from the stored fields: an empty name with a caption means
        /// custom; otherwise the root button whose Tag equals the name, then a combo item with that
        /// name; anything else falls back to the first button.
        /// </summary>
        private void Init()
        {
            RadioButton radioButtonToCheck = null;

            // user-statuses
            ctlUserDefined_Init();

            // The refill just before this may already have checked optUserDefined through the
            // combo's change handlers, and assigning ctlUserDefined_Text below does the same, so
            // only the final Checked assignment decides the choice.
            if (String.IsNullOrEmpty(m_sStatusName) && !String.IsNullOrEmpty(m_sStatusCaption))
            {
                radioButtonToCheck = optUserDefined;
                ctlUserDefined_Text = m_sStatusCaption;
            }
            else if (!String.IsNullOrEmpty(m_sStatusName))
            {
                // "root" statuses
                for (int i = 0; i < StatusRadioButtons_Count; i++)
                {
                    if (m_sStatusName == (string)StatusRadioButtons_Item(i).Tag)
                    {
                        radioButtonToCheck = StatusRadioButtons_Item(i);
                        break;
                    }
                }

                if (radioButtonToCheck == null)
                {
                    // A name that is not a root status may belong to a stored custom status; its
                    // caption is then copied into the field and the edit control.
                    CCboItem cboItem = ctlUserDefined_FindByName(m_sStatusName);
                    if (cboItem != null)
                    {
                        radioButtonToCheck = optUserDefined;
                        m_sStatusCaption = cboItem.StatusCaption;
                        ctlUserDefined_Text = m_sStatusCaption;
                    }
                }
            }

            if (radioButtonToCheck == null)
            {
                // The fallback covers an unknown name and the case where both fields are empty.
                radioButtonToCheck = StatusRadioButtons_Item(0);
            }

            // Done last so that it overrides the checks made by the handlers; the radio buttons
            // share this page as their container and uncheck each other.
            radioButtonToCheck.Checked = true;
        }

        /// <summary>
        /// Copies the on-screen choice into StatusName and StatusCaption and returns whether a
        /// choice could be stored; bShowError only controls the message box for an empty custom
        /// caption.
        /// </summary>
        private bool Apply(bool bShowError)
        {
            // root statuses
            if (!optUserDefined.Checked)
            {
                // The loop also visits optUserDefined, which is unchecked in this branch.
                for (int i = 0; i < StatusRadioButtons_Count; i++)
                {
                    RadioButton optStatus = StatusRadioButtons_Item(i);
                    if (optStatus.Checked)
                    {
                        m_sStatusCaption = null;
                        m_sStatusName = (string) optStatus.Tag;

                        return true;
                    }
                }
            }
            else
            {
                // user-defined
                CCboItem cboItem = null;
                string strStatusCaption = ctlUserDefined_Text;

                if (String.IsNullOrEmpty(strStatusCaption))
                {
                    if (bShowError)
                    {
                        MessageBox.Show(lblMsgboxUserStatusEmpty.Text);
                    }

                    return false;
                }

                // Try to find by caption
                cboItem = ctlUserDefined_FindByCaption(strStatusCaption);

                // Caption matching is exact and scans from the end, so if a caption appears in
                // both the persistent and temporary lists, the later temporary item's name is
                // used.
                m_sStatusCaption = strStatusCaption;
                m_sStatusName = cboItem == null ? null : cboItem.StatusName;
                // When there is no match, or the matched item has no name, a new temporary status
                // is built from the caption and added to the store, and its Name becomes
                // StatusName.
                if (m_sStatusName == null)
                {
                    StatusItem statusNew = new StatusItem(m_sStatusCaption, true, true);
                    FendeLioApp.Instance.Statuses.AddTemporary(statusNew);

                    m_sStatusName = statusNew.Name;
                }

                return true;
            }

            // Reached only when no radio button is checked.
            Globals.logAssert(false, dbgMODULENAME + ".Apply", "has checked radiobutton");

            return false;
        }

        /// <summary>
        /// Fixed order 0 to 8 that Init, Apply and the count rely on; index 0 is Init's fallback,
        /// and any other index returns null.
        /// </summary>
        private RadioButton StatusRadioButtons_Item(int i)
        {
            switch (i)
            {
                case 0: return optFromCalendar;
                case 1: return optFromSkype;
                case 2: return optWorkingElsewhere;
                case 3: return optTentative;
                case 4: return optOutOfOffice;
                case 5: return optBusy;
                case 6: return optVacation;
                case 7: return optMeeting;
                case 8: return optUserDefined;
            }
            return null;
        }

        /// <summary>
        /// -1 means not counted yet; the first read probes StatusRadioButtons_Item from 0 until it
        /// returns null, giving 9, and caches that value.
        /// </summary>
        private int m_cStatusRadioButtons = -1;
        private int StatusRadioButtons_Count
        {
            get
            {
                if (m_cStatusRadioButtons == -1)
                {
                    m_cStatusRadioButtons = 0;
                    while (StatusRadioButtons_Item(m_cStatusRadioButtons) != null)
                    {
                        m_cStatusRadioButtons++;
                    }
                }

                return m_cStatusRadioButtons;
            }
        }
        #endregion Init()

        #region User-Defined
        /// <summary>
        /// Clears both custom controls so text from an earlier visit does not carry over. It then
        /// fills the combo with stored user statuses followed by temporary ones and selects the
        /// first item added. With no items at all, only the text box is shown and used.
        /// </summary>
        void ctlUserDefined_Init()
        {
            ACStatusStore statusStore = FendeLioApp.Instance.Statuses;

            IList<StatusItem> persistItems = statusStore.GetUserItems();
            Dictionary<string, StatusItem> tempItems = statusStore.GetTempUserItems();

            cboUserDefined.Text = "";
            cboUserDefined.Items.Clear();
            foreach (StatusItem si in persistItems)
            {
                CCboItem cboItem = new CCboItem();
                cboItem.StatusName = si.Name;
                cboItem.StatusCaption = si.Caption;
                cboItem.Temporary = false;

                int iItem = cboUserDefined.Items.Add(cboItem);
                if (cboUserDefined.SelectedIndex == -1)
                {
                    cboUserDefined.SelectedIndex = iItem;
                }
            }
            foreach (StatusItem si in tempItems.Values)
            {
                CCboItem cboItem = new CCboItem();
                cboItem.StatusName = si.Name;
                cboItem.StatusCaption = si.Caption;
                cboItem.Temporary = false;

                int iItem = cboUserDefined.Items.Add(cboItem);
                if (cboUserDefined.SelectedIndex == -1)
                {
                    cboUserDefined.SelectedIndex = iItem;
                }
            }

            txtUserDefined.Text = "";

            // ctlUserDefined_Text consults this flag, not the Visible properties.
            m_ctlUserDefined_IsCombobox = (cboUserDefined.Items.Count > 0);

            cboUserDefined.Visible = m_ctlUserDefined_IsCombobox;
            txtUserDefined.Visible = !m_ctlUserDefined_IsCombobox;
        }

        private bool m_ctlUserDefined_IsCombobox;
        private bool ctlUserDefined_IsCombobox()
        {
            return m_ctlUserDefined_IsCombobox;
        }

        /// <summary>
        /// Scans from the last item back, so the last match wins; returns null when nothing matches
        /// or the list is empty, as in text-box mode.
        /// </summary>
        private CCboItem ctlUserDefined_FindByName(string StatusName)
        {
            for (int i = (cboUserDefined.Items.Count - 1); i >= 0; --i)
            {
                CCboItem cboItem = (CCboItem) cboUserDefined.Items[i];
                if (cboItem.StatusName == StatusName)
                {
                    return cboItem;
                }
            }

            return null;
        }

        private CCboItem ctlUserDefined_FindByCaption(string StatusCaption)
        {
            for (int i = (cboUserDefined.Items.Count - 1); i >= 0; --i)
            {
                CCboItem cboItem = (CCboItem) cboUserDefined.Items[i];
                if (cboItem.StatusCaption == StatusCaption)
                {
                    return cboItem;
                }
            }

            return null;
        }

        /// <summary>
        /// Routes reads and writes to whichever custom-status control ctlUserDefined_Init made
        /// active.
        /// </summary>
        private string ctlUserDefined_Text
        {
            get
            {
                if (ctlUserDefined_IsCombobox())
                {
                    return cboUserDefined.Text;
                }

                return txtUserDefined.Text;
            }
            set
            {
                if (ctlUserDefined_IsCombobox())
                {
                    cboUserDefined.Text = value;
                }
                else
                {
                    txtUserDefined.Text = value;
                }
            }
        }

        /// <summary>
        /// Typing or choosing a custom status selects the custom option, including when code sets
        /// the text or selected index.
        /// </summary>
        private void cboUserDefined_TextChanged(object sender, EventArgs e)
        {
            optUserDefined.Checked = true;
        }

        private void txtUserDefined_TextChanged(object sender, EventArgs e)
        {
            optUserDefined.Checked = true;
        }

        private void cboUserDefined_SelectedIndexChanged(object sender, EventArgs e)
        {
            optUserDefined.Checked = true;
        }
        #endregion User-Defined

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// The radio texts set here are placeholders that the constructor replaces, and the custom
        /// combo and text box both start hidden until ctlUserDefined_Init shows one.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblHint = new System.Windows.Forms.Label();
            this.optFromCalendar = new System.Windows.Forms.RadioButton();
            this.optFromSkype = new System.Windows.Forms.RadioButton();
            this.optTentative = new System.Windows.Forms.RadioButton();
            this.optOutOfOffice = new System.Windows.Forms.RadioButton();
            this.optBusy = new System.Windows.Forms.RadioButton();
            this.optVacation = new System.Windows.Forms.RadioButton();
            this.optMeeting = new System.Windows.Forms.RadioButton();
            this.optUserDefined = new System.Windows.Forms.RadioButton();
            this.cboUserDefined = new System.Windows.Forms.ComboBox();
            this.txtUserDefined = new System.Windows.Forms.TextBox();
            this.optWorkingElsewhere = new System.Windows.Forms.RadioButton();
            this.lblMsgboxUserStatusEmpty = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // lblHint
            this.lblHint.AutoSize = true;
            this.lblHint.Location = new System.Drawing.Point(14, 28);
            this.lblHint.Name = "lblHint";
            this.lblHint.Size = new System.Drawing.Size(333, 16);
            this.lblHint.TabIndex = 5;
            this.lblHint.Text = "Select status you want setup and turn auto-response on:";
            // optFromCalendar
            this.optFromCalendar.AutoSize = true;
            this.optFromCalendar.Location = new System.Drawing.Point(42, 62);
            this.optFromCalendar.Name = "optFromCalendar";
            this.optFromCalendar.Size = new System.Drawing.Size(125, 20);
            this.optFromCalendar.TabIndex = 6;
            this.optFromCalendar.TabStop = true;
            this.optFromCalendar.Text = "<FromCalendar>";
            this.optFromCalendar.UseVisualStyleBackColor = true;
            // optFromSkype
            this.optFromSkype.AutoSize = true;
            this.optFromSkype.Location = new System.Drawing.Point(42, 94);
            this.optFromSkype.Name = "optFromSkype";
            this.optFromSkype.Size = new System.Drawing.Size(108, 20);
            this.optFromSkype.TabIndex = 7;
            this.optFromSkype.TabStop = true;
            this.optFromSkype.Text = "<FromSkype>";
            this.optFromSkype.UseVisualStyleBackColor = true;
            // optTentative
            this.optTentative.AutoSize = true;
            this.optTentative.Location = new System.Drawing.Point(42, 158);
            this.optTentative.Name = "optTentative";
            this.optTentative.Size = new System.Drawing.Size(97, 20);
            this.optTentative.TabIndex = 8;
            this.optTentative.TabStop = true;
            this.optTentative.Text = "<Tentative>";
            this.optTentative.UseVisualStyleBackColor = true;
            // optOutOfOffice
            this.optOutOfOffice.AutoSize = true;
            this.optOutOfOffice.Location = new System.Drawing.Point(42, 190);
            this.optOutOfOffice.Name = "optOutOfOffice";
            this.optOutOfOffice.Size = new System.Drawing.Size(110, 20);
            this.optOutOfOffice.TabIndex = 9;
            this.optOutOfOffice.TabStop = true;
            this.optOutOfOffice.Text = "<OutOfOffice>";
            this.optOutOfOffice.UseVisualStyleBackColor = true;
            // optBusy
            this.optBusy.AutoSize = true;
            this.optBusy.Location = new System.Drawing.Point(42, 222);
            this.optBusy.Name = "optBusy";
            this.optBusy.Size = new System.Drawing.Size(70, 20);
            this.optBusy.TabIndex = 10;
            this.optBusy.TabStop = true;
            this.optBusy.Text = "<Busy>";
            this.optBusy.UseVisualStyleBackColor = true;
            // optVacation
            this.optVacation.AutoSize = true;
            this.optVacation.Location = new System.Drawing.Point(42, 254);
            this.optVacation.Name = "optVacation";
            this.optVacation.Size = new System.Drawing.Size(93, 20);
            this.optVacation.TabIndex = 11;
            this.optVacation.TabStop = true;
            this.optVacation.Text = "<Vacation>";
            this.optVacation.UseVisualStyleBackColor = true;
            // optMeeting
            this.optMeeting.AutoSize = true;
            this.optMeeting.Location = new System.Drawing.Point(42, 286);
            this.optMeeting.Name = "optMeeting";
            this.optMeeting.Size = new System.Drawing.Size(89, 20);
            this.optMeeting.TabIndex = 12;
            this.optMeeting.TabStop = true;
            this.optMeeting.Text = "<Meeting>";
            this.optMeeting.UseVisualStyleBackColor = true;
            // optUserDefined
            this.optUserDefined.AutoSize = true;
            this.optUserDefined.Location = new System.Drawing.Point(42, 318);
            this.optUserDefined.Name = "optUserDefined";
            this.optUserDefined.Size = new System.Drawing.Size(74, 20);
            this.optUserDefined.TabIndex = 13;
            this.optUserDefined.TabStop = true;
            this.optUserDefined.Text = "Custom:";
            this.optUserDefined.UseVisualStyleBackColor = true;
            // cboUserDefined
            this.cboUserDefined.FormattingEnabled = true;
            this.cboUserDefined.Location = new System.Drawing.Point(122, 317);
            this.cboUserDefined.Name = "cboUserDefined";
            this.cboUserDefined.Size = new System.Drawing.Size(267, 24);
            this.cboUserDefined.TabIndex = 15;
            this.cboUserDefined.Visible = false;
            this.cboUserDefined.SelectedIndexChanged += new System.EventHandler(this.cboUserDefined_SelectedIndexChanged);
            this.cboUserDefined.TextChanged += new System.EventHandler(this.cboUserDefined_TextChanged);
            // txtUserDefined
            this.txtUserDefined.Location = new System.Drawing.Point(122, 320);
            this.txtUserDefined.Name = "txtUserDefined";
            this.txtUserDefined.Size = new System.Drawing.Size(267, 23);
            this.txtUserDefined.TabIndex = 16;
            this.txtUserDefined.Visible = false;
            this.txtUserDefined.TextChanged += new System.EventHandler(this.txtUserDefined_TextChanged);
            // optWorkingElsewhere
            this.optWorkingElsewhere.AutoSize = true;
            this.optWorkingElsewhere.Location = new System.Drawing.Point(42, 126);
            this.optWorkingElsewhere.Name = "optWorkingElsewhere";
            this.optWorkingElsewhere.Size = new System.Drawing.Size(150, 20);
            this.optWorkingElsewhere.TabIndex = 17;
            this.optWorkingElsewhere.TabStop = true;
            this.optWorkingElsewhere.Text = "<WorkingElsewhere>";
            this.optWorkingElsewhere.UseVisualStyleBackColor = true;
            // lblMsgboxUserStatusEmpty
            this.lblMsgboxUserStatusEmpty.AutoSize = true;
            this.lblMsgboxUserStatusEmpty.Location = new System.Drawing.Point(418, 320);
            this.lblMsgboxUserStatusEmpty.Name = "lblMsgboxUserStatusEmpty";
            this.lblMsgboxUserStatusEmpty.Size = new System.Drawing.Size(200, 16);
            this.lblMsgboxUserStatusEmpty.TabIndex = 18;
            this.lblMsgboxUserStatusEmpty.Text = "Please enter/select custom status";
            this.lblMsgboxUserStatusEmpty.Visible = false;
            // WizardPageSelectStatus
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblMsgboxUserStatusEmpty);
            this.Controls.Add(this.optWorkingElsewhere);
            this.Controls.Add(this.cboUserDefined);
            this.Controls.Add(this.optUserDefined);
            this.Controls.Add(this.optMeeting);
            this.Controls.Add(this.optVacation);
            this.Controls.Add(this.optBusy);
            this.Controls.Add(this.optOutOfOffice);
            this.Controls.Add(this.optTentative);
            this.Controls.Add(this.optFromSkype);
            this.Controls.Add(this.optFromCalendar);
            this.Controls.Add(this.lblHint);
            this.Controls.Add(this.txtUserDefined);
            this.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "WizardPageSelectStatus";
            this.PageCaption = "Select Status";
            this.Size = new System.Drawing.Size(618, 386);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion Component Designer generated code

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblHint;
        private System.Windows.Forms.RadioButton optFromCalendar;
        private System.Windows.Forms.RadioButton optFromSkype;
        private System.Windows.Forms.RadioButton optTentative;
        private System.Windows.Forms.RadioButton optOutOfOffice;
        private System.Windows.Forms.RadioButton optBusy;
        private System.Windows.Forms.RadioButton optVacation;
        private System.Windows.Forms.RadioButton optMeeting;
        private System.Windows.Forms.RadioButton optUserDefined;
        private System.Windows.Forms.ComboBox cboUserDefined;
        private System.Windows.Forms.TextBox txtUserDefined;
        private System.Windows.Forms.RadioButton optWorkingElsewhere;
        private System.Windows.Forms.Label lblMsgboxUserStatusEmpty;
    }
}
