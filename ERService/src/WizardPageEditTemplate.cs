/*
 * Wizard page that previews, read-only, the email template used for a status and lets the user
 * open that template for editing. On entry, Init checks whether the status is virtual. A virtual
 * status shows a combo of its sub-statuses, and the template of the selected one is loaded. Any
 * other status hides the status row and moves subject and body up. Templates are fetched without
 * blocking: ActiveTemplate_Init sends a command through ACommManager, shows progress and disables
 * the wizard. ActiveTemplate_OnInit then runs on the STAInvoker, re-enables the wizard, fills the
 * preview and stores the template's entry and store IDs. The RDO template item and its handler are
 * released on page leave, and the RDO session when the wizard closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FendeLio;

namespace ERService
{
    internal partial class WizardPageEditTemplate : WizardPage_
    {
        private const string dbgMODULENAME = "WizardPageEditTemplate";

        /// <summary>
        /// Combo entry pairing a sub-status name with its caption. ToString returns the caption, so
        /// the combo displays captions while code matches on StatusName.
        /// </summary>
        private class CCboItem
        {
            public string StatusName;
            public string StatusCaption;

            public CCboItem(string sStatusName, string sStatusCaption)
            {
                this.StatusName = sStatusName;
                this.StatusCaption = sStatusCaption;
            }

            public override string ToString()
            {
                return StatusCaption;
            }
        }

        #region Designer
        /// <summary>
        /// Designer positions captured once in the constructor. Init restores them or shifts from
        /// them, so each entry lays out correctly whichever mode the previous entry left.
        /// </summary>
        private int lblSubject_SavedTop;
        private int txtSubject_SavedTop;
        private int lblBody_SavedTop;
        private int txtBody_SavedTop;
        private int txtBody_SavedHeight;
        /// <summary>
        /// Released only in Done, when the wizard closes.
        /// </summary>
        private Redemption.RDOSession m_oRdoSession = null;
        /// <summary>
        /// The RDO item and its OnModified handler are released together by
        /// ActiveTemplate_CloseMail. The handler is detached before the item is released.
        /// </summary>
        private Redemption.RDOMail m_oRdoTemplate = null;
        private Redemption.IRDOMailEvents_OnModifiedEventHandler m_oRdoTemplate_OnModifiedHandler = null;
        private System.ComponentModel.IContainer components;
        protected System.Windows.Forms.Label lblHint;
        protected System.Windows.Forms.Label lblSubject;
        protected System.Windows.Forms.TextBox txtSubject;
        protected System.Windows.Forms.TextBox txtBody;
        protected System.Windows.Forms.Label lblBody;
        protected System.Windows.Forms.Button btnOpenTemplate;
        protected System.Windows.Forms.Label lblStatus;
        protected System.Windows.Forms.ComboBox cboStatus;
        protected System.Windows.Forms.TextBox txtStatus;
        #endregion

        /// <summary>
        /// Passes a null wizard and the key "EditTemplate" to the main constructor.
        /// </summary>
        public WizardPageEditTemplate() : this(null, "EditTemplate")
        {
        }

        /// <summary>
        /// Empty means none is set. The sub-name is kept only for virtual statuses, and Init clears
        /// it otherwise.
        /// </summary>
        protected string m_sStatusName = "";
        protected string m_sStatusSubName = "";
        /// <summary>
        /// Filled from the last successful template response in ActiveTemplate_OnInit.
        /// </summary>
        private string m_oRdoTemplate_EntryID = "";
        private string m_oRdoTemplate_StoreID = "";

        public WizardPageEditTemplate(FormWizard_ wizard, string key) : base(wizard, key)
        {
            InitializeComponent();
            Globals.Lang.LocalizeForm(this);
            // Runs after InitializeComponent so the saved values are the designer's positions,
            // before Init moves anything.
            SaveContolPosition();
        }

        protected void SaveContolPosition()
        {
            lblSubject_SavedTop = lblSubject.Top;
            txtSubject_SavedTop = txtSubject.Top;
            lblBody_SavedTop = lblBody.Top;
            txtBody_SavedTop = txtBody.Top;
            txtBody_SavedHeight = txtBody.Height;
        }

        public string StatusName
        {
            get { return m_sStatusName; }
            set { m_sStatusName = value; }
        }

        /// <summary>
        /// A virtual sub-status reports its root status's caption. An unknown name is returned as
        /// is.
        /// </summary>
        public string StatusCaption
        {
            get
            {
                return SafeGetStatusCaption(m_sStatusName);
            }
        }

        public string StatusSubName
        {
            get { return m_sStatusSubName; }
            set { m_sStatusSubName = value; }
        }

        /// <summary>
        /// The sub-name wins when set. For example, name "FromCalendar" with sub-name "Busy" yields
        /// "Busy".
        /// </summary>
        protected string GetCurrentStatusName()
        {
            if (!String.IsNullOrEmpty(m_sStatusSubName))
                return m_sStatusSubName;
            return m_sStatusName;
        }

        private void Init()
        {
            bool bVirtual = FendeLio.Statuses.StatusStore.IsVirtualName(m_sStatusName);
            cboStatus_InitItems(m_sStatusName);

            // Virtual status: the combo replaces the read-only status box and the saved designer
            // positions are restored.
            if (bVirtual)
            {
                lblStatus.Visible = true;
                txtStatus.Text = "";
                txtStatus.Visible = false;
                cboStatus.Visible = true;

                lblSubject.Top = lblSubject_SavedTop;
                txtSubject.Top = txtSubject_SavedTop;
                lblBody.Top = lblBody_SavedTop;
                txtBody.Top = txtBody_SavedTop;
                txtBody.Height = txtBody_SavedHeight;
                // cboStatus_InitItems has just cleared the items, so assigning an index raises
                // SelectedIndexChanged, and that handler loads the template. An empty combo loads
                // nothing.
                cboStatus_InitSelected(m_sStatusSubName);
            }
            else
            {
                lblStatus.Visible = false;
                txtStatus.Visible = false;
                cboStatus.Visible = false;

                // Non-virtual: each row moves up one slot. The body grows so its bottom stays
                // fixed. With designer values, subject top 89 and body top 118 with height 205,
                // the body becomes 323 − 89 = 234 high at top 89 and still ends at 323.
                lblSubject.Top = lblStatus.Top;
                txtSubject.Top = txtStatus.Top;
                lblBody.Top = lblSubject_SavedTop;
                txtBody.Top = txtSubject_SavedTop;
                txtBody.Height = (txtBody_SavedTop + txtBody_SavedHeight) - txtSubject_SavedTop;

                m_sStatusSubName = "";
                txtStatus.Text = SafeGetStatusCaption(m_sStatusName);
                ActiveTemplate_Init(GetCurrentStatusName());
            }
        }

        /// <summary>
        /// Closes the template item before releasing the session. Errors are logged, not thrown,
        /// because this runs while the wizard closes.
        /// </summary>
        private void Done()
        {
            try
            {
                ActiveTemplate_CloseMail();

                if (m_oRdoSession != null)
                {
                    FendeLio.ERUtils.ReleaseCOM(m_oRdoSession);
                    m_oRdoSession = null;
                }
            }
            catch (Exception e)
            {
                Globals.logError("WizardPageEditTemplate.Done", e);
            }
        }
        
        private void cboStatus_InitItems(string sStatusName)
        {
            try
            {
                // Cleared first so a non-virtual status leaves the combo empty.
                cboStatus.Items.Clear();

                if (!FendeLio.Statuses.StatusStore.IsVirtualName(sStatusName))
                    return;
                
                IList<FendeLio.Statuses.StatusItem> collSubItems = FendeLio.Application.FendeLioApp.Instance.Statuses.FindVirtualSubItems(sStatusName, true);
                foreach (FendeLio.Statuses.StatusItem oSubItem in collSubItems)
                {
                    // For "FromCalendar", the "Working Elsewhere" sub-status is left out when
                    // ERUtils.OutlookVersion is below 15.
                    if ((sStatusName == "FromCalendar") && (oSubItem.Name == "Working Elsewhere") && (FendeLio.ERUtils.OutlookVersion < 15))
                        continue;   
                    cboStatus.Items.Add(new CCboItem(oSubItem.Name, oSubItem.Caption));
                }
            }
            catch (Exception e)
            {
                Globals.logError("WizardPageEditTemplate.cboStatus_InitItems", e);
            }
        }

        /// <summary>
        /// Falls back to "Busy" when the requested sub-status is empty or absent, then to the first
        /// item. For example, "Away" not found → "Busy" → index 0 if "Busy" is missing too.
        /// </summary>
        private void cboStatus_InitSelected(string sStatusSubName)
        {
            int nDefaultSelIndex = -1;

            if (!String.IsNullOrEmpty(sStatusSubName))
                nDefaultSelIndex = cboStatus_FindStatus(sStatusSubName);

            if (nDefaultSelIndex == -1)
            {
                sStatusSubName = "Busy";
                nDefaultSelIndex = cboStatus_FindStatus(sStatusSubName);
            }

            if (cboStatus.Items.Count > 0)
                cboStatus.SelectedIndex = nDefaultSelIndex>=0 ? nDefaultSelIndex : 0;
        }

        /// <summary>
        /// Linear search on StatusName with ordinal string equality. Returns -1 when not found or
        /// the combo is empty.
        /// </summary>
        private int cboStatus_FindStatus(string sStatusSubName)
        {
            for (int i = 0; i < cboStatus.Items.Count; i++)
                if (sStatusSubName == ((CCboItem)cboStatus.Items[i]).StatusName)
                    return i;
            return -1;
        }

        private void cboStatus_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The sub-name is stored before loading so GetCurrentStatusName returns the newly
            // selected sub-status.
            m_sStatusSubName = ((CCboItem)cboStatus.SelectedItem).StatusName;
            ActiveTemplate_Init(GetCurrentStatusName());
        }

        /// <summary>
        /// Next proceeds only while this returns true (bRes = !Apply). A derived page can return
        /// false to keep the user on the page.
        /// </summary>
        protected virtual bool Apply(bool bShowError)
        {
            return true;
        }

        public override void OnPageEnter()
        {
            Init();
        }

        public override void OnPageLeave(EWizardPageLeave nReason)
        {
            // Only the template item is released here. The RDO session stays until OnWizardClosed.
            ActiveTemplate_CloseMail();
        }

        public override void OnWizardClosed()
        {
            Done();
        }

        public override bool OnWizardButtonClick(EWizardButton nBtn)
        {
            bool bRes = false;
            
            switch (nBtn)
            {
                case EWizardButton.wbBack:
                    Apply(false);
                    break;

                case EWizardButton.wbDebug:
                    OnDebugButtonClick();
                    break;

                case EWizardButton.wbHelp:
                    FendeLio.Globals.ShowContextHelp("Setting_up_scheduling_an_auto-response_status.htm");
                    // Returning true intercepts the button.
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

        private void btnOpenTemplate_Click(object sender, EventArgs e)
        {
            OpenTemplate(GetCurrentStatusName());
        }

        /// <summary>
        /// Returns the root caption for a virtual sub-status, otherwise the item's caption,
        /// otherwise the name itself (null or empty names included).
        /// </summary>
        private static string SafeGetStatusCaption(string sStatusName)
        {
            FendeLio.Statuses.StatusItem oStatus = GetStatusItem(sStatusName);

            FendeLio.Statuses.VirtualStatusItem oSubItem = oStatus as FendeLio.Statuses.VirtualStatusItem;
            if (oSubItem != null)
                return oSubItem.RootStatus.Caption;
            if (oStatus != null)
                return oStatus.Caption;
            return sStatusName;
        }

        private static FendeLio.Statuses.StatusItem GetStatusItem(string sStatusName)
        {
            // No lookup for empty names. Lookup exceptions are logged and turned into null.
            if (String.IsNullOrEmpty(sStatusName))
                return null;

            try
            {
                return FendeLio.Application.FendeLioApp.Instance.Statuses.FindItem(sStatusName, true);
            }
            catch (Exception e)
            {
                Globals.logError("WizardPageEditTemplate.GetStatusItem", e);
                return null;
            }
        }
        
        /// <summary>
        /// Disables the wizard only when the command was sent. OpenTemplateCompleted re-enables it.
        /// </summary>
        private bool OpenTemplate(string sStatusName)
        {
            bool bRes = OpenTemplate(sStatusName, OpenTemplateCompleted, true);
            if (bRes)
                m_wizard.Enabled = false; // wait for the completion while keeping the progress dialog visible.
            return bRes;
        }

        public static bool OpenTemplate(string sStatusName, FendeLio.AddinComm.CmdCompleted callback, bool bShowProgress)
        {
            return OpenTemplate(GetStatusItem(sStatusName), callback, bShowProgress);
        }

        /// <summary>
        /// Sends a non-blocking open-template command. A status that is temporary or not in the
        /// store is opened as a new Template built from the user-defined default text, with the
        /// flag true. A stored status is opened by name with the flag false. A stored status that
        /// is the active one needs a Yes to the confirmation; No returns false and sends nothing.
        /// If the active-status check throws, it is logged and the open goes ahead.
        /// </summary>
        public static bool OpenTemplate(FendeLio.Statuses.StatusItem oStatus, FendeLio.AddinComm.CmdCompleted callback, bool bShowProgress)
        {
            try
            {
                FendeLio.AddinComm.Messages.ACAll_OpenTemplate cmd = null;
                int nOUTLOOKProcessId = 0;

                if (oStatus == null)
                {
                    Globals.logAssert(false, "WizardPageEditTemplate.OpenTemplate", "145");
                    return false;
                }

                if (!oStatus.IsInStore() || oStatus.IsTemporary())
                {
                    // New temporary
                    cmd = new FendeLio.AddinComm.Messages.ACAll_OpenTemplate(new FendeLio.Templates.Template(oStatus.Name, oStatus.Caption, FendeLio.Application.FendeLioApp.Instance.Templates.UserDefinedDefault.Text), true);
                }
                else
                {
                    try
                    {
                        FendeLio.Statuses.StatusItem oActiveStatus = FendeLio.Application.FendeLioApp.Instance.Statuses.ActiveStatus;
                        if (oActiveStatus != null)
                            if (oActiveStatus.Name == oStatus.Name)
                            {
                                // You are trying to modify the current active status,
                                // this would also change the default template being sent for all emails
                                if (MessageBox.Show("This will change email template for all your emails. Do you want to continue?",
                                      Globals.Lang["LID_TITLE"],
                                      MessageBoxButtons.YesNo) == DialogResult.No)
                                {
                                    return false;
                                }
                            }
                    }
                    catch (Exception e)
                    {
                        Globals.logError("WizardPageEditTemplate.OpenTemplate", e, "check active status");
                    }

                    cmd = new FendeLio.AddinComm.Messages.ACAll_OpenTemplate(oStatus.Name, false);
                }

                if (bShowProgress)
                    FendeLio.Gui.FormProgress.Instance.Start(String.Format(Globals.Lang["LID_ServiceRes_ManageStatus_OpenTemplate"], oStatus.Caption), 1);

                // AllowSetForegroundWindow lets the OUTLOOK process bring its window to the front.
                // It is skipped when no process id is found (0).
                nOUTLOOKProcessId = FendeLio.ERUtils.GetProcessIDByName("OUTLOOK");
                if (nOUTLOOKProcessId != 0)
                    FendeLio.ERUtils.AllowSetForegroundWindow(nOUTLOOKProcessId);

                FendeLio.Application.FendeLioApp.Instance.ACommManager.ExecCmdNonBlock(cmd, callback);
                return true;
            }
            catch (Exception e)
            {
                Globals.logError("WizardPageEditTemplate.OpenTemplate", e);
                return false;
            }
        }
        
        /// <summary>
        /// Queued through STAInvoker before touching controls. Stops the progress started by
        /// OpenTemplate and re-enables the wizard. Either known wording of the "dialog box is open"
        /// error, matched case-insensitively as a substring, shows a localized message. Any other
        /// error shows nothing.
        /// </summary>
        private void OpenTemplateCompleted(FendeLio.AddinComm.AddinCommManager manager, FendeLio.AddinComm.ACMessage cmd)
        {
            FendeLio.STAInvoker.Instance.BeginInvoke(delegate()
            {
                FendeLio.Gui.FormProgress.Instance.Stop();
                m_wizard.Enabled = true;

                FendeLio.AddinComm.Messages.ACAll_OpenTemplate cmdOpenTemplate = cmd as FendeLio.AddinComm.Messages.ACAll_OpenTemplate;
                if (cmdOpenTemplate != null)
                {
                    // Response
                    string sOutError = cmdOpenTemplate.OutError;
                    if (sOutError != null)
                    {
                        if ((sOutError.IndexOf("A dialog box is open. Close it and try again.", StringComparison.OrdinalIgnoreCase) != -1) ||
                            (sOutError.IndexOf("Outlook can't do this because a dialog box is open. Please close it and try again.", StringComparison.OrdinalIgnoreCase) != -1))
                        {
                            MessageBox.Show(Globals.Lang["LID_MSGBOX_OTHER_MODAL_DIALOG"], Globals.Lang["LID_TITLE"], MessageBoxButtons.OK);
                        }
                    }
                }
            });
        }

        private bool ActiveTemplate_Init(string sStatusName)
        {
            return ActiveTemplate_Init(GetStatusItem(sStatusName));
        }

        /// <summary>
        /// Clears the preview and closes any previous template item before requesting the new one.
        /// A null status returns false after an assert. Otherwise the result is true even when
        /// sending throws, in which case the exception is logged.
        /// </summary>
        private bool ActiveTemplate_Init(FendeLio.Statuses.StatusItem oStatus)
        {
            txtSubject.Text = "";
            txtBody.Text = "";

            ActiveTemplate_CloseMail();

            try
            {
                FendeLio.AddinComm.Messages.ACClient_GetTemplateSubjectAndBodyAndID cmd = null;

                if (oStatus == null)
                {
                    Globals.logAssert(false, "WizardPageEditTemplate.ActiveTemplate_Init", "145");
                    return false;
                }

                FendeLio.Gui.FormProgress.Instance.Start(String.Format(Globals.Lang["LID_ServiceRes_ManageStatus_OpenTemplate"], oStatus.Caption), 1);
                // Same temporary-versus-stored choice as OpenTemplate, with a new Template built
                // from the user-defined default text.
                if (!oStatus.IsInStore() || oStatus.IsTemporary())
                    cmd = new FendeLio.AddinComm.Messages.ACClient_GetTemplateSubjectAndBodyAndID(new FendeLio.Templates.Template(oStatus.Name, oStatus.Caption, FendeLio.Application.FendeLioApp.Instance.Templates.UserDefinedDefault.Text), true);  // New temporary
                else
                    cmd = new FendeLio.AddinComm.Messages.ACClient_GetTemplateSubjectAndBodyAndID(oStatus.Name, false);

                FendeLio.Application.FendeLioApp.Instance.ACommManager.ExecCmdNonBlock(cmd,
                    ActiveTemplate_OnInit);

                // Stays disabled until ActiveTemplate_OnInit runs on the STAInvoker.
                m_wizard.Enabled = false; // wait for the completion while keeping the progress dialog visible.
            }
            catch (Exception e)
            {
                Globals.logError("WizardPageEditTemplate.ActiveTemplate_Init", e);
            }
            return true;
        }

        private void ActiveTemplate_OnInit(FendeLio.AddinComm.AddinCommManager manager, FendeLio.AddinComm.ACMessage cmd)
        {
            FendeLio.STAInvoker.Instance.BeginInvoke(delegate()
            {
                FendeLio.Gui.FormProgress.Instance.Stop();
                m_wizard.Enabled = true;

                // Only a responded command fills the preview and IDs. Any other state just
                // re-enables the wizard and leaves the fields empty.
                if (cmd.State == FendeLio.AddinComm.ACMessageState.acsResponded)
                {
                    FendeLio.AddinComm.Messages.ACClient_GetTemplateSubjectAndBodyAndID cmdInit = (FendeLio.AddinComm.Messages.ACClient_GetTemplateSubjectAndBodyAndID)cmd;
                    
                    txtSubject.Text = cmdInit.ResultSubject;
                    txtBody.Text = cmdInit.ResultBody;
                    m_oRdoTemplate_EntryID = cmdInit.ResultEntryID;
                    m_oRdoTemplate_StoreID = cmdInit.ResultStoreID;

                    // Work-around: to make sure that the text became visible
                    ActiveTemplate_OpenMail();
                }
            });
        }

        /// <summary>
        /// Closes and reopens the RDO item, then copies its Subject and Body into the preview. Any
        /// exception, including one from a null item, is logged.
        /// </summary>
        private void ActiveTemplate_OnModified()
        {
            try
            {
                ActiveTemplate_CloseMail();
                ActiveTemplate_OpenMail();

                txtSubject.Text = m_oRdoTemplate.Subject;
                txtBody.Text = m_oRdoTemplate.Body;
            }
            catch (Exception e)
            {
                Globals.logError("WizardPageEditTemplate.ActiveTemplate_OnModified", e);
            }
        }
        
        /// <summary>
        /// Detaches the handler while the item is still held, then releases the handler, then the
        /// item. Each is nulled, so repeated calls do nothing.
        /// </summary>
        private void ActiveTemplate_CloseMail()
        {
            try
            {
                if (m_oRdoTemplate_OnModifiedHandler != null)
                {
                    if (m_oRdoTemplate != null)
                    {
                        try
                        {
                            m_oRdoTemplate.OnModified -= m_oRdoTemplate_OnModifiedHandler;
                        }
                        catch (Exception e)
                        {
                            Globals.logError("WizardPageEditTemplate.ActiveTemplate_CloseMail", e, "Detach OnModified Handler");
                        }
                    }

                    FendeLio.ERUtils.ReleaseCOM(m_oRdoTemplate_OnModifiedHandler);
                    m_oRdoTemplate_OnModifiedHandler = null;
                }
                
                if (m_oRdoTemplate != null)
                {
                    FendeLio.ERUtils.ReleaseCOM(m_oRdoTemplate);
                    m_oRdoTemplate = null;
                }
            }
            catch (Exception e)
            {
                Globals.logError("WizardPageEditTemplate.ActiveTemplate_CloseMail", e);
            }
        }

        private void OnDebugButtonClick()
        {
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
        /// Designer layout. cboStatus and txtStatus share location (92, 59) and both start hidden,
        /// and Init decides which one shows. The page's Name is set to dbgMODULENAME.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblHint = new System.Windows.Forms.Label();
            this.lblSubject = new System.Windows.Forms.Label();
            this.txtSubject = new System.Windows.Forms.TextBox();
            this.txtBody = new System.Windows.Forms.TextBox();
            this.lblBody = new System.Windows.Forms.Label();
            this.btnOpenTemplate = new System.Windows.Forms.Button();
            this.lblStatus = new System.Windows.Forms.Label();
            this.cboStatus = new System.Windows.Forms.ComboBox();
            this.txtStatus = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // lblHint
            // 
            this.lblHint.AutoSize = true;
            this.lblHint.Location = new System.Drawing.Point(14, 28);
            this.lblHint.Name = "lblHint";
            this.lblHint.Size = new System.Drawing.Size(272, 16);
            this.lblHint.TabIndex = 5;
            this.lblHint.Text = "Preview of template to use for auto-response:";
            // 
            // lblSubject
            // 
            this.lblSubject.AutoSize = true;
            this.lblSubject.Location = new System.Drawing.Point(30, 92);
            this.lblSubject.Name = "lblSubject";
            this.lblSubject.Size = new System.Drawing.Size(56, 16);
            this.lblSubject.TabIndex = 6;
            this.lblSubject.Text = "Subject:";
            // 
            // txtSubject
            // 
            this.txtSubject.Location = new System.Drawing.Point(92, 89);
            this.txtSubject.Name = "txtSubject";
            this.txtSubject.ReadOnly = true;
            this.txtSubject.Size = new System.Drawing.Size(480, 23);
            this.txtSubject.TabIndex = 7;
            this.txtSubject.Text = "<subject>";
            // 
            // txtBody
            // 
            this.txtBody.Location = new System.Drawing.Point(92, 118);
            this.txtBody.Multiline = true;
            this.txtBody.Name = "txtBody";
            this.txtBody.ReadOnly = true;
            this.txtBody.Size = new System.Drawing.Size(480, 205);
            this.txtBody.TabIndex = 8;
            this.txtBody.Text = "<body>";
            // 
            // lblBody
            // 
            this.lblBody.AutoSize = true;
            this.lblBody.Location = new System.Drawing.Point(30, 121);
            this.lblBody.Name = "lblBody";
            this.lblBody.Size = new System.Drawing.Size(40, 16);
            this.lblBody.TabIndex = 9;
            this.lblBody.Text = "Body:";
            // 
            // btnOpenTemplate
            // 
            this.btnOpenTemplate.Location = new System.Drawing.Point(92, 329);
            this.btnOpenTemplate.Name = "btnOpenTemplate";
            this.btnOpenTemplate.Size = new System.Drawing.Size(177, 28);
            this.btnOpenTemplate.TabIndex = 10;
            this.btnOpenTemplate.Text = "Open and edit the template";
            this.btnOpenTemplate.UseVisualStyleBackColor = true;
            this.btnOpenTemplate.Click += new System.EventHandler(this.btnOpenTemplate_Click);
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new System.Drawing.Point(30, 62);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(49, 16);
            this.lblStatus.TabIndex = 11;
            this.lblStatus.Text = "Status:";
            // 
            // cboStatus
            // 
            this.cboStatus.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboStatus.FormattingEnabled = true;
            this.cboStatus.Location = new System.Drawing.Point(92, 59);
            this.cboStatus.Name = "cboStatus";
            this.cboStatus.Size = new System.Drawing.Size(480, 24);
            this.cboStatus.TabIndex = 12;
            this.cboStatus.Visible = false;
            this.cboStatus.SelectedIndexChanged += new System.EventHandler(this.cboStatus_SelectedIndexChanged);
            // 
            // txtStatus
            // 
            this.txtStatus.Location = new System.Drawing.Point(92, 59);
            this.txtStatus.Name = "txtStatus";
            this.txtStatus.ReadOnly = true;
            this.txtStatus.Size = new System.Drawing.Size(480, 23);
            this.txtStatus.TabIndex = 13;
            this.txtStatus.Text = "<status>";
            this.txtStatus.Visible = false;
            // 
            // WizardPageEditTemplate
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.btnOpenTemplate);
            this.Controls.Add(this.txtBody);
            this.Controls.Add(this.lblBody);
            this.Controls.Add(this.txtSubject);
            this.Controls.Add(this.lblSubject);
            this.Controls.Add(this.lblHint);
            this.Controls.Add(this.cboStatus);
            this.Controls.Add(this.txtStatus);
            this.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Name = dbgMODULENAME;
            this.PageCaption = "Edit Email Template";
            this.Size = new System.Drawing.Size(618, 386);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
