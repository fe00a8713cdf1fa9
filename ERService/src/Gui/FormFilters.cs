/*
 * Lets the user edit the auto-response filters held in a SettingStore: a list of account
 * addresses, a list of senders, a list of subject texts and a "once for status" checkbox. On Load
 * the current settings are copied into the three filter controls behind a three-step progress
 * display. Apply writes back only the lists whose control reports Modified, with store events
 * suspended, and then clears the flags so a second Apply does not write them again. OK runs Apply
 * and then closes, and Cancel closes without writing. The form-level Modified flag drives whether
 * the Apply button is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using FendeLio;
using FendeLio.Gui;
using FendeLio.Accounts;
using FendeLio.Contacts;
using FendeLio.Settings;
using ERService.Gui.Internal;

namespace ERService.Gui
{
    public class FormFilters : FormBase
    {
        /// <summary>
        /// Store passed in by the caller; it is read in FiltersForm_Load and written in
        /// btnApply_Click.
        /// </summary>
        private SettingStore m_settings;
        /// <summary>
        /// Backing field for Modified; the property setter keeps btnApply.Enabled equal to it.
        /// </summary>
        private bool m_bModified;
        /// <summary>
        /// Becomes true only at the end of FiltersForm_Load, so checkbox changes made while loading
        /// are not counted as user edits.
        /// </summary>
        private bool m_bInitCompleted;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Label lblDesc;
        private CtlFilterList fAccounts;

        private CtlFilterSenders fSenders;

        private CtlFilterList fSubjects;

        private CheckBox cbOnceForStatus;

        private Button btnOk;

        private Button btnCancel;

        private Button btnApply;

        private Button btnHelp;
        private ERLangControl ctlLang;


        #region constructors/destructors

        /// <summary>
        /// Builds the designer controls, localizes them and installs validators that the filter
        /// lists run on each new value the user enters.
        /// </summary>
        public FormFilters(SettingStore settings)
        {
            // Required for Windows.Forms ClassDesigner support
            //
            this.InitializeComponent();

            // Set some control properties.
            this.fAccounts.ctlLang = this.ctlLang;
            // All three filter controls share this form's language control, so their messages come
            // from the same localized string table.
            this.fSenders.ctlLang = this.ctlLang;
            this.fSubjects.ctlLang = this.ctlLang;

            // Localize controls.
            Globals.Lang.LocalizeForm(this);

            m_settings = settings;
            // A validator returns a localized error text to reject the value, or null to accept
            // it. The address check runs first: "abc" fails IsEmailValid and gets
            // Error_InvalidEmailAddress even if it is also in the list, while a valid address
            // already listed gets Error_AccountExists.
            fAccounts.NewValueValidator = delegate(string value)
            {
                // Check for valid account email address.
                if (!Contact.IsEmailValid(value))
                {
                    return this.ctlLang["Error_InvalidEmailAddress"];
                }
                if (fAccounts.ContainsItem(value))
                {
                    return this.ctlLang["Error_AccountExists"];
                }
                return null;
            };
            // Subjects are free text, so the only rejection is a duplicate of an existing entry.
            fSubjects.NewValueValidator = delegate(string value)
            {
                if (fSubjects.ContainsItem(value))
                {
                    return this.ctlLang["Error_SubjectExists"];
                }
                return null;
            };

            // Set through the property, not the field, so the Apply button starts disabled.
            Modified = false;
        }
        #endregion


        #region form load/close

        private void FiltersForm_Load(object sender, EventArgs e)
        {
            // The step count 3 matches the three PerformStep calls below, one each for accounts,
            // senders and subjects.
            FormProgress.Instance.Resume(null, 3); // 3 Steps.

            // Load accounts.
            FormProgress.Instance.PerformStep(this.ctlLang["Load_Accounts"]);
            foreach (Account acc in m_settings.Accounts)
            {
                fAccounts.Add(acc.Email);
            }
            // The value list is enabled only when at least one account was loaded from settings.
            fAccounts.ValuesEnabled = fAccounts.Values.Count > 0;
            fAccounts.Checked = m_settings.AutorespUseAccounts.Value;

            // Load senders
            FormProgress.Instance.PerformStep(this.ctlLang["Load_Senders"]);
            fSenders.Add(m_settings.AutorespSenders);
            fSenders.Checked = m_settings.AutorespUseSenders.Value;
            fSenders.CheckedMyContacts = m_settings.AutorespUseSendersFromMyContacts.Value;
            fSenders.RefreshControls(false);

            // Load subjects.
            FormProgress.Instance.PerformStep(this.ctlLang["Load_Subjects"]);
            // The stored subject array can be null, because Apply stores null when the list has
            // been emptied.
            if (m_settings.AutorespSubjects.Value != null)
                foreach (string item in m_settings.AutorespSubjects.Value)
                {
                    fSubjects.Add(item);
                }
            fSubjects.ValuesEnabled = fSubjects.Values.Count > 0;
            fSubjects.Checked = m_settings.AutorespUseSubjects.Value;

            // Load once option
            cbOnceForStatus.Checked = m_settings.AutorespOnceForStatus.Value;

            // From here on, cbOnceForStatus_CheckedChanged marks the form as modified.
            m_bInitCompleted = true;
            FormProgress.Instance.Stop();
        }

        #endregion // form load/close

        #region properties

        /// <summary>
        /// Setting this also enables or disables Apply, so any path that changes the flag keeps the
        /// button in step.
        /// </summary>
        public bool Modified
        {
            get { return (this.m_bModified); }
            set
            {
                this.m_bModified = value;
                this.btnApply.Enabled = value;
            }
        }

        public bool InitCompleted
        {
            get { return (m_bInitCompleted); }
        }

        #endregion // properties


        #region buttons ok/cancel/apply
        /// <summary>
        /// Apply returns at once when nothing is modified, so OK with no edits just closes.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            btnApply_Click(sender, e);
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Gives the progress maximum as the total item count of the modified lists. For example,
        /// modified accounts with 2 values, unmodified senders with 5 and modified subjects with 3
        /// give 2 + 0 + 3 = 5. A checkbox-only change adds 0.
        /// </summary>
        int CountChanges()
        {
            int changes = 0;
            changes += this.fAccounts.Modified && this.fAccounts.Values != null ? this.fAccounts.Values.Count : 0;
            changes += this.fSenders.Modified ? this.fSenders.Count : 0;
            changes += this.fSubjects.Modified && this.fSubjects.Values != null ? this.fSubjects.Values.Count : 0;
            return changes;
        }

        private void btnApply_Click(object sender, EventArgs e)
        {
            // No progress display is opened and nothing is written when the form-level flag is
            // clear.
            if (!Modified)
                return;

            // Events are suspended so the store is not notified after every single item;
            // ResumeEvents at the end lets them through again.
            m_settings.SuspendEvents();
            FormProgress.Instance.Start(this.ctlLang["Save"], this.CountChanges());

            int i;
            // ACCOUNTS:
            if (fAccounts.Modified)
            {
                // The account list is rebuilt from scratch: it is cleared, then every shown
                // address becomes a new Account with auto-response enabled.
                FormProgress.Instance.SetProgress(this.ctlLang["Save_Accounts"]);
                // Delete previous items.
                m_settings.Accounts.Clear();
                // Add new items (if any).
                if (fAccounts.Values != null)
                {
                    // Keys restart at 0 on every save, so the accounts become "0", "1", "2" in
                    // list order.
                    i = 0;
                    foreach (object obj in fAccounts.Values)
                    {
                        string item = (string)obj;
                        // Note: Key is just an 'item count' since we loaded allready existing items from settings in FiltersForm_Load.
                        Account acc = new Account(i.ToString(), item);
                        acc.AutoresponseEnabled = true;
                        m_settings.Accounts.Add(acc);

                        FormProgress.Instance.PerformStep();
                        i++;
                    }
                }
                // Set checkbox state.
                m_settings.AutorespUseAccounts.Value = fAccounts.Checked;

                fAccounts.Modified = false; // set to false to prevent second saving.
            }

            // SENDERS:
            if (fSenders.Modified)
            {
                FormProgress.Instance.SetProgress(this.ctlLang["Save_Senders"]);
                // Delete previous items.
                m_settings.AutorespSenders.Clear();
                // Add new items.
                if (fSenders.Count > 0)
                {
                    // Senders are copied by index in display order, with one progress step each.
                    for (int j = 0; j < fSenders.Count; j++)
                    {
                        Contact contact = fSenders[j];
                        m_settings.AutorespSenders.Add(contact);
                        FormProgress.Instance.PerformStep();
                    }
                }
                // Set checkbox state.
                m_settings.AutorespUseSenders.Value = fSenders.Checked;
                m_settings.AutorespUseSendersFromMyContacts.Value = fSenders.CheckedMyContacts;

                fSenders.Modified = false; // set to false to prevent second saving.
            }

            // SUBJECTS:
            if (fSubjects.Modified)
            {
                // Delete previous array.
                if (fSubjects.Values != null && fSubjects.Values.Count > 0)
                {
                    FormProgress.Instance.SetProgress(this.ctlLang["Save_Subjects"]);
                    i = 0;
                    // The whole array replaces the stored value rather than editing it in place.
                    string[] newArr = new string[fSubjects.Values.Count];
                    // Fill array with new items (if any present).
                    foreach (object obj in fSubjects.Values)
                    {
                        newArr[i] = (string)obj;
                        FormProgress.Instance.PerformStep();
                        i++;
                    }
                    m_settings.AutorespSubjects.Value = newArr;
                    fSubjects.Modified = false; // set to false to prevent second saving.
                }
                else
                {
                    // An empty subject list is stored as null, which FiltersForm_Load's null check
                    // handles.
                    m_settings.AutorespSubjects.Value = null;
                }
                // Set checkbox state.
                m_settings.AutorespUseSubjects.Value = fSubjects.Checked;
            }

            // ONCE
            m_settings.AutorespOnceForStatus.Value = cbOnceForStatus.Checked;

            // Events resume only after every section and the once option have been written.
            m_settings.ResumeEvents();
            FormProgress.Instance.Stop();

            // Clears the form flag and disables Apply until the next edit.
            Modified = false;
        }

        /// <summary>
        /// Checked assignments made in FiltersForm_Load happen before m_bInitCompleted is set, so
        /// they do not mark the form modified.
        /// </summary>
        private void cbOnceForStatus_CheckedChanged(object sender, EventArgs e)
        {
            if (m_bInitCompleted)
            {
                this.Modified = true;
            }
        } 
        #endregion // buttons ok/cancel/apply

        private void btnHelp_Click(object sender, EventArgs e)
        {
            // Opens the help topic for this dialog.
            ERUtils.ShowHelp(this, "Change_Filter_Settings.htm");
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is only non-null when the designer created container-owned components.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region InitializeComponent()
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormFilters));
            this.lblDesc = new System.Windows.Forms.Label();
            this.cbOnceForStatus = new System.Windows.Forms.CheckBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnApply = new System.Windows.Forms.Button();
            this.fSubjects = new ERService.Gui.Internal.CtlFilterList();
            this.fSenders = new ERService.Gui.Internal.CtlFilterSenders();
            this.fAccounts = new ERService.Gui.Internal.CtlFilterList();
            this.btnHelp = new System.Windows.Forms.Button();
            this.ctlLang = new FendeLio.ERLangControl();
            this.SuspendLayout();
            // 
            // lblDesc
            // 
            resources.ApplyResources(this.lblDesc, "lblDesc");
            this.lblDesc.Name = "lblDesc";
            // 
            // cbOnceForStatus
            // 
            resources.ApplyResources(this.cbOnceForStatus, "cbOnceForStatus");
            this.cbOnceForStatus.Name = "cbOnceForStatus";
            this.cbOnceForStatus.UseVisualStyleBackColor = true;
            this.cbOnceForStatus.CheckedChanged += new System.EventHandler(this.cbOnceForStatus_CheckedChanged);
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.Name = "btnOk";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnApply
            // 
            resources.ApplyResources(this.btnApply, "btnApply");
            this.btnApply.Name = "btnApply";
            this.btnApply.UseVisualStyleBackColor = true;
            this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
            // 
            // fSubjects
            // 
            this.fSubjects.CheckboxText = "Do not auto-respond to emails containing the following in subject";
            this.fSubjects.Checked = false;
            this.fSubjects.FilterMode = ERService.Gui.Internal.CtlFilter.Mode.SubjectFilter;
            resources.ApplyResources(this.fSubjects, "fSubjects");
            this.fSubjects.Modified = false;
            this.fSubjects.Name = "fSubjects";
            // 
            // fSenders
            // 
            this.fSenders.BackColor = System.Drawing.SystemColors.Control;
            this.fSenders.CheckboxText = "Auto-respond to email received from these senders";
            this.fSenders.Checked = false;
            this.fSenders.CheckedMyContacts = false;
            this.fSenders.FilterMode = ERService.Gui.Internal.CtlFilter.Mode.Senders;
            resources.ApplyResources(this.fSenders, "fSenders");
            this.fSenders.Modified = false;
            this.fSenders.Name = "fSenders";
            // 
            // fAccounts
            // 
            this.fAccounts.CheckboxText = "Auto-respond to emails received to these accounts";
            this.fAccounts.Checked = false;
            resources.ApplyResources(this.fAccounts, "fAccounts");
            this.fAccounts.Modified = false;
            this.fAccounts.Name = "fAccounts";
            // 
            // btnHelp
            // 
            this.btnHelp.CausesValidation = false;
            resources.ApplyResources(this.btnHelp, "btnHelp");
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.UseVisualStyleBackColor = true;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // ctlLang
            // 
            this.ctlLang.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.ctlLang, "ctlLang");
            this.ctlLang.Name = "ctlLang";
            this.ctlLang.TextOffset = new System.Drawing.Point(0, 0);
            this.ctlLang.UnparsedTexts = ((System.Collections.Generic.List<string>)(resources.GetObject("ctlLang.UnparsedTexts")));
            // 
            // FormFilters
            // 
            this.AcceptButton = this.btnOk;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.ctlLang);
            this.Controls.Add(this.fSenders);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.btnApply);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.cbOnceForStatus);
            this.Controls.Add(this.fSubjects);
            this.Controls.Add(this.fAccounts);
            this.Controls.Add(this.lblDesc);
            this.Name = "FormFilters";
            this.Load += new System.EventHandler(this.FiltersForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        #endregion

    }
}
