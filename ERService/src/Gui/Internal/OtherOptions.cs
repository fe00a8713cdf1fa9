/*
 * Implements an options page that copies the command password and three warning flags from the
 * application's settings singleton into controls, tracks edits through Modified, and writes them
 * back in SaveOptions while advancing the shared progress form. Its buttons send commands through
 * the add-in communication manager: a test mail carrying a status-change command, a backup mail
 * with the settings XML attached, and a request that returns mail data to restore from. These
 * commands finish asynchronously, so their callbacks post back to the UI thread before touching
 * the progress form or showing dialogs. The test and backup controls follow the application's
 * readiness, which is read on load, when the page's visibility changes, and on state changes while
 * the page is subscribed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using FendeLio;
using FendeLio.Gui;
using FendeLio.Statuses;
using FendeLio.Application;
using FendeLio.Logging;
using FendeLio.Settings;
using Redemption;
using FendeLio.AddinComm.Messages;
using FendeLio.AddinComm;
using System.Xml;
namespace ERService.Gui.Internal
{
    /// <summary>
    /// Options page for the remote command password, the confirmation warnings and the settings
    /// backup and restore, which go through messages in the mail client.
    /// </summary>
    public class OtherOptions : BaseOptionsPanel
    {
        /// <summary>
        /// Holds the subscribed handler so the same instance can be removed later; null means the
        /// page is not subscribed.
        /// </summary>
        private FendeLioAppStateChanged stateChangedDelegate;
        private bool addinUp;
        /// <summary>
        /// Used both for error dialogs and for the yes/no questions asked through Question.
        /// </summary>
        private ERLogger log;

        /// <summary>
        /// Disposed in Dispose when not null.
        /// </summary>
        private IContainer components;
        private GroupBox gbRemote;
        private Label lblRemoteDesc;
        private Label lblRemotePasswd;
        private TextBox txtRemotePasswd;
        private Button btnRemoteTest;
        private GroupBox gbBackup;
        private Button btnBackupRetrieve;
        private Button btnBackupSave;
        private GroupBox gbServicePasswd;
        private Button btnServicePasswd;
        private Label lblServiceDesc;
        private GroupBox gbOther;
        private CheckBox cbWarnEnableAutoresp;
        private JustifiedTextLabel lblBackupDesc;
        private CheckBox cbWarnDisableAutofwd;
        private CheckBox cbWarnEnableAutofwd;
        /// <summary>
        /// Supplies localized strings by key through its indexer for progress captions, dialogs and
        /// the test mail subject.
        /// </summary>
        private ERLangControl ctlLang;

        public OtherOptions()
        {
            log = new ERLogger(typeof(OtherOptions));
            InitializeComponent();
        }

        /***** PUBLIC *****/
        public void LoadOptions()
        {
            // Assigning the controls below fires their change handlers, which set Modified;
            // IsLoaded brackets the load.
            IsLoaded = false;

            // Sets the enabled state of the test and backup controls from the current readiness.
            AddinUp = FendeLioApp.Instance.IsFullyReady();
            // With no stored password the text box is cleared.
            if (!String.IsNullOrEmpty(FendeLioApp.Instance.Settings.CmdPasswd.Value))
            {
                txtRemotePasswd.Text = FendeLioApp.Instance.Settings.CmdPasswd.Value;
            }
            else txtRemotePasswd.Text = String.Empty;
            // Each checkbox mirrors one boolean setting; these are the same three that SaveOptions
            // writes back.
            cbWarnEnableAutoresp.Checked = FendeLioApp.Instance.Settings.WarnOnEnableAutoresp.Value;
            cbWarnEnableAutofwd.Checked = FendeLioApp.Instance.Settings.WarnOnEnableAutofwd.Value;
            cbWarnDisableAutofwd.Checked = FendeLioApp.Instance.Settings.WarnOnDisableAutofwd.Value;

            IsLoaded = true;
        }

        /***** PRIVATE *****/
        private void AttachEvents()
        {
            // The null check keeps a repeated show from subscribing twice.
            if (stateChangedDelegate == null)
            {
                stateChangedDelegate = new FendeLioAppStateChanged(this.AppStateChanged);
                FendeLioApp.Instance.StateChangedEvent += stateChangedDelegate;
            }
        }

        /// <summary>
        /// Calling this twice is harmless, because the field is cleared after the first removal.
        /// </summary>
        private void DeatchEvents()
        {
            if (stateChangedDelegate != null)
            {
                // The singleton event keeps this page reachable while subscribed, so the handler
                // is dropped whenever the page hides.
                FendeLioApp.Instance.StateChangedEvent -= stateChangedDelegate;
                // Clearing the field lets AttachEvents subscribe again the next time the page is
                // shown.
                stateChangedDelegate = null;
            }
        }

        /// <summary>
        /// The getter returns the field, while the setter drives the remote test button and the
        /// backup group with its buttons and label.
        /// </summary>
        private bool AddinUp
        {
            get { return this.addinUp; }
            // Only the control states change; the value is not stored in addinUp.
            set
            {
                this.btnRemoteTest.Enabled = value;
                this.gbBackup.Enabled = value;
                this.btnBackupSave.Enabled = value;
                this.btnBackupRetrieve.Enabled = value;
                this.lblBackupDesc.Enabled = value;
            }
        }
        /***** EVENTS *****/
        private void txtRemotePasswd_TextChanged(object sender, EventArgs e)
        {
            // Each edit of the password text, like each checkbox toggle below, flags the page as
            // changed.
            Modified = true;
        }

        private void cbWarnEnableAutoresp_CheckedChanged(object sender, EventArgs e)
        {
            Modified = true;
        }

        private void cbWarnEnableAutofwd_CheckedChanged(object sender, EventArgs e)
        {
            Modified = true;
        }

        private void cbWarnDisableAutofwd_CheckedChanged(object sender, EventArgs e)
        {
            Modified = true;
        }

        /// <summary>
        /// Both state arguments are ignored; readiness is queried again from the singleton.
        /// </summary>
        private void AppStateChanged(FendeLioAppState prevSt, FendeLioAppState st)
        {
            // State changes may be raised off the UI thread, so the update is posted to it.
            // BeginInvoke needs a window handle, so without one the page unsubscribes instead.
            if (this.Created)
            {
                this.BeginInvoke((STAInvoker.SimpleDelegate)delegate
                {
                    // Runs on the UI thread, so the controls can be changed here.
                    AddinUp = FendeLioApp.Instance.IsFullyReady();
                });
            }
            else DeatchEvents();
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            // When the singleton is null, neither the controls nor the subscription change.
            if (FendeLioApp.Instance != null)
            {
                AddinUp = FendeLioApp.Instance.IsFullyReady();

                // Events are only wanted while the page is on screen.
                if (this.Visible) AttachEvents();
                else DeatchEvents();
            }

            // The base handler runs after the subscription has been updated.
            base.OnVisibleChanged(e);
        }
        /// <summary>
        /// Counts the four settings written by SaveOptions.
        /// </summary>
        public override int CountChanges()
        {
            // The count is fixed and does not depend on which controls were edited.
            return 4;
        }

        public void SaveOptions()
        {
            // Five steps are taken here: one step with a caption, then one after each setting is
            // written.
            FormProgress.Instance.PerformStep(ctlLang["Progress_SavingOtherOptions"]);
            FendeLioApp.Instance.Settings.CmdPasswd.Value = txtRemotePasswd.Text;
            FormProgress.Instance.PerformStep();
            FendeLioApp.Instance.Settings.WarnOnEnableAutoresp.Value = cbWarnEnableAutoresp.Checked;
            FormProgress.Instance.PerformStep();
            FendeLioApp.Instance.Settings.WarnOnEnableAutofwd.Value = cbWarnEnableAutofwd.Checked;
            FormProgress.Instance.PerformStep();
            FendeLioApp.Instance.Settings.WarnOnDisableAutofwd.Value = cbWarnDisableAutofwd.Checked;
            FormProgress.Instance.PerformStep();
            // Reset after writing so the page no longer reports pending changes.
            Modified = false;
        }

        /// <summary>
        /// Sends the target status and the password as a new mail so the remote command path can be
        /// tried.
        /// </summary>
        private void btnRemoteTest_Click(object sender, EventArgs e)
        {
            // The saved password is tested, not the text box, so an edit must be saved first.
            if (String.IsNullOrEmpty(FendeLioApp.Instance.Settings.CmdPasswd.Value))
            {
                // The missing password is reported, and focus moves to the text box so one can be
                // entered.
                log.Error(ctlLang["RemoteTestNoPassword"]);
                txtRemotePasswd.Focus();
                return;
            }

            // Returns silently when the application is not ready.
            if (!FendeLioApp.Instance.IsFullyReady()) return;

            // The password goes into the mail body as plain text, so the user must agree first.
            if (log.Question(ERLogger.QuestionType.YesNo, ctlLang["RemoteTestShowingPassword"]) != ERLogger.Answer.Yes) return;

            // A one-step progress that FormProgress's own StopOnCmdCompletedDelegate, passed
            // below, ends when the command completes.
            FormProgress.Instance.Start(ctlLang["Progress_RemoteTestStart"], 1);

            StatusStore statuses = FendeLioApp.Instance.Statuses;
            // Free is the default target status of the command.
            StatusItem status = statuses.FindItem("Free");
            string sBody = "ChangeStatus \"{0}\" \"{1}\"";
            // Free is chosen unless it is already active, then Tentative, so the command names a
            // status other than the active one.
            if (statuses.ActiveStatus != null && statuses.ActiveStatus == status)
            {
                status = statuses.FindItem("Tentative");
            }
            // With caption Busy and password abc the body is: ChangeStatus "Busy" "abc".
            sBody = String.Format(sBody, status.Caption, FendeLioApp.Instance.Settings.CmdPasswd.Value);

            // The subject is built from a localized format with the application name and the
            // chosen status caption.
            String sSubject = String.Format(ctlLang["RemoteTestBody"], ERUtils.AppName, status.Caption);

            // Actions.None requests neither SaveMail nor Send, unlike the backup mail.
            ACClient_CreateNewMail msg = new ACClient_CreateNewMail(String.Empty, sBody, sSubject, ACClient_CreateNewMail.Actions.None);
            // ExecCmdNonBlock returns at once; the click handler does not wait for the result.
            FendeLioApp.Instance.ACommManager.ExecCmdNonBlock(msg, FormProgress.Instance.StopOnCmdCompletedDelegate);
        }

        private void SuccessMsgBox(string text)
        {
            // Shared success dialog for backup and restore, titled from ctlLang.
            MessageBox.Show(text, ctlLang["Msgbox_Success_Title"], MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void btnBackupSave_Click(object sender, EventArgs evt)
        {
            string message;
            Byte[] xmlData = null;

            // Three steps: sync, build the backup, save the mail.
            FormProgress.Instance.Start(3);
            // The first of the three steps runs before UpdateSettings.
            FormProgress.Instance.PerformStep(ctlLang["Progress_Sync"]);
            // The settings are brought up to date before the backup is built from them.
            FendeLioApp.Instance.UpdateSettings();

            FormProgress.Instance.PerformStep(ctlLang["Progress_Backup"]);
            // CreateXmlBackup returns the XML bytes and fills message through the out parameter.
            xmlData = FendeLioApp.Instance.Settings.CreateXmlBackup(out message);
            // Null means the backup failed. On success, message becomes the mail body.
            if (xmlData == null)
            {
                FormProgress.Instance.Stop();
                // The progress is stopped first, then one box joins the global backup error text
                // with the local save-failed text.
                MessageBox.Show(Globals.Lang["ERR_SETTINGS_BACKUP_ERROR"] + ". " + ctlLang["Msgbox_SaveFailed_Text"],
                                ctlLang["Msgbox_SaveFailed_Title"], MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The XML travels as the attachment settings.xml, and the mail is both saved and sent.
            ACClient_CreateNewMail msg = new ACClient_CreateNewMail(null, message, null, "settings.xml", xmlData, ACClient_CreateNewMail.Actions.SaveMail | ACClient_CreateNewMail.Actions.Send);
            // The third step is shown before sending; OnBackupSaved stops the progress once the
            // command completes.
            FormProgress.Instance.PerformStep(ctlLang["Progress_SaveBackup"]);
            FendeLioApp.Instance.ACommManager.ExecCmdNonBlock(msg, OnBackupSaved);
        }

        private void OnBackupSaved(AddinCommManager manager, ACMessage msg)
        {
            // The completion callback is posted to the UI thread, and the progress is stopped
            // before any dialog shows.
            STAInvoker.Instance.BeginInvoke((STAInvoker.SimpleDelegate)delegate
            {
                FormProgress.Instance.Stop();
                // Any state other than Processed counts as failure; the exception message is
                // appended when present, and the exception itself is passed to the log.
                if (msg.State != ACMessageState.Processed)
                {
                    log.Error(Globals.Lang["ERR_SETTINGS_BACKUP_ERROR"] + (msg.Exception != null ? "\n\n" + msg.Exception.Message : String.Empty), msg.Exception);
                }
                else
                {
                    SuccessMsgBox(ctlLang["SettingsBackupOK"]);
                }
            });
        }

        private void btnBackupRetrieve_Click(object sender, EventArgs evt)
        {
            // Two steps: fetch the mail data, then validate it.
            FormProgress.Instance.Start(2);
            // The first step covers the request; OnBackupRetrieved performs the second.
            FormProgress.Instance.PerformStep(ctlLang["Progress_Load"]);

            // Asks the mail client for mail data with the ShowNativeFileSaveDialog action and the
            // three other arguments null.
            ACClient_GetMailInfo msg = new ACClient_GetMailInfo(ACClient_GetMailInfo.Actions.ShowNativeFileSaveDialog, null, null, null);
            FendeLioApp.Instance.ACommManager.ExecCmdNonBlock(msg, OnBackupRetrieved);
        }

        private void OnBackupRetrieved(AddinCommManager manager, ACMessage cmd)
        {
            STAInvoker.Instance.BeginInvoke((STAInvoker.SimpleDelegate)delegate
            {
                // The callback receives a general ACMessage and casts it back to the request type
                // to read Body, Subject and Result.
                ACClient_GetMailInfo msg = cmd as ACClient_GetMailInfo;
                FormProgress.Instance.PerformStep(ctlLang["Progress_LoadValidate"]);
                if (msg.State != ACMessageState.Processed)
                {
                    FormProgress.Instance.Stop();
                    log.Error(Globals.Lang["ERR_SETTINGS_RESTORE_INTERNAL"] + (msg.Exception != null ? "\n\n" + msg.Exception.Message : ""));
                    return;
                }

                // A non-empty body carries an error text from the mail client and is shown as is.
                if (!String.IsNullOrEmpty(msg.Body))
                {
                    FormProgress.Instance.Stop();
                    log.Error(msg.Body);
                    return;
                }

                // On success Result holds the raw backup bytes handed to the verification below.
                Byte[] xmlData = (Byte[])msg.Result;

                // The subject is passed along with the data for verification; null means the data
                // is unusable.
                XmlReader xrd = SettingStore.VerifySettingsBackupData(xmlData, msg.Subject);
                if (xrd == null)
                {
                    FormProgress.Instance.Stop();
                    log.Error(Globals.Lang["ERR_SETTINGS_RESTORE_CORRUPT_DATA"]);
                    return;
                }

                try
                {
                    // Moves the reader to the first content node so LoadFromXml starts at the root
                    // element.
                    xrd.MoveToContent();
                    // Loaded into a separate store, so the live settings stay untouched until the
                    // user confirms.
                    SettingStore oSettings = new SettingStore();
                    if (!oSettings.LoadFromXml(xrd))
                    {
                        // Thrown so the catch below reports it as corrupt data.
                        throw new ERException("<ersettings> tag was not found");
                    }

                    // Progress is stopped before the question; if the user declines, the method
                    // returns with nothing changed, and the finally block still runs.
                    FormProgress.Instance.Stop();

                    string sConfirmMessage = ctlLang["SettingsRestoreQuestion"];
                    // A creation date of DateTime.MinValue means the backup holds none, so a
                    // placeholder text is shown.
                    if (log.Question(ERLogger.QuestionType.YesNo, String.Format(sConfirmMessage, (oSettings.CreationDate == DateTime.MinValue ? ctlLang["UnspecifiedDate"] : oSettings.CreationDate.ToString()))) != ERLogger.Answer.Yes) return;

                    // A new one-step progress covers the reload.
                    FormProgress.Instance.Start(ctlLang["Progress_Reload"], 1);

                    // The live settings are replaced only after the user confirms.
                    if (!FendeLioApp.Instance.ReloadSettings(oSettings))
                    {
                        FormProgress.Instance.Stop();
                        log.Error(Globals.Lang["ERR_SETTINGS_RESTORE_INTERNAL"] + "\n\nUnable to load new settings");
                        return;
                    }

                    // The as cast yields null for any other parent form type.
                    FormOptions options = this.ParentForm as FormOptions;
                    if (options != null)
                    {
                        // Reloads every page of the options form so they show the restored values;
                        // skipped when the parent is not a FormOptions.
                        options.OptionsForm_Load(this, null);
                    }

                    FormProgress.Instance.Stop();
                    SuccessMsgBox(ctlLang["SettingsRestoreOK"]);
                }
                catch (Exception e)
                {
                    // Any exception in the block, the one thrown for a missing root tag included,
                    // is reported as corrupt data with its message.
                    FormProgress.Instance.Stop();
                    log.Error(Globals.Lang["ERR_SETTINGS_RESTORE_CORRUPT_DATA"] + "\n\n" + e.Message, e);
                }
                finally
                {
                    // Stops the progress on every exit path, the returns inside the try included.
                    FormProgress.Instance.Stop();
                }
            });

        }

        protected override void Dispose(bool disposing)
        {
            // The designer container is released only when disposing explicitly.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls, applies the localized layout from resources, and wires the handlers
        /// that set Modified or start the commands; btnServicePasswd gets no click handler here.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(OtherOptions));
            this.gbRemote = new GroupBox();
            this.btnRemoteTest = new Button();
            this.txtRemotePasswd = new TextBox();
            this.lblRemotePasswd = new Label();
            this.lblRemoteDesc = new Label();
            this.gbBackup = new GroupBox();
            this.ctlLang = new ERLangControl();
            this.lblBackupDesc = new JustifiedTextLabel();
            this.btnBackupRetrieve = new Button();
            this.btnBackupSave = new Button();
            this.gbServicePasswd = new GroupBox();
            this.lblServiceDesc = new Label();
            this.btnServicePasswd = new Button();
            this.gbOther = new GroupBox();
            this.cbWarnEnableAutofwd = new CheckBox();
            this.cbWarnEnableAutoresp = new CheckBox();
            this.cbWarnDisableAutofwd = new CheckBox();
            this.gbRemote.SuspendLayout();
            this.gbBackup.SuspendLayout();
            this.gbServicePasswd.SuspendLayout();
            this.gbOther.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbRemote
            // 
            this.gbRemote.Controls.Add(this.btnRemoteTest);
            this.gbRemote.Controls.Add(this.txtRemotePasswd);
            this.gbRemote.Controls.Add(this.lblRemotePasswd);
            this.gbRemote.Controls.Add(this.lblRemoteDesc);
            resources.ApplyResources(this.gbRemote, "gbRemote");
            this.gbRemote.Name = "gbRemote";
            this.gbRemote.TabStop = false;
            // 
            // btnRemoteTest
            // 
            resources.ApplyResources(this.btnRemoteTest, "btnRemoteTest");
            this.btnRemoteTest.Name = "btnRemoteTest";
            this.btnRemoteTest.UseVisualStyleBackColor = true;
            this.btnRemoteTest.Click += new EventHandler(this.btnRemoteTest_Click);
            // 
            // txtRemotePasswd
            // 
            resources.ApplyResources(this.txtRemotePasswd, "txtRemotePasswd");
            this.txtRemotePasswd.Name = "txtRemotePasswd";
            this.txtRemotePasswd.TextChanged += new EventHandler(this.txtRemotePasswd_TextChanged);
            // 
            // lblRemotePasswd
            // 
            resources.ApplyResources(this.lblRemotePasswd, "lblRemotePasswd");
            this.lblRemotePasswd.Name = "lblRemotePasswd";
            // 
            // lblRemoteDesc
            // 
            resources.ApplyResources(this.lblRemoteDesc, "lblRemoteDesc");
            this.lblRemoteDesc.Name = "lblRemoteDesc";
            // 
            // gbBackup
            // 
            this.gbBackup.Controls.Add(this.ctlLang);
            this.gbBackup.Controls.Add(this.lblBackupDesc);
            this.gbBackup.Controls.Add(this.btnBackupRetrieve);
            this.gbBackup.Controls.Add(this.btnBackupSave);
            resources.ApplyResources(this.gbBackup, "gbBackup");
            this.gbBackup.Name = "gbBackup";
            this.gbBackup.TabStop = false;
            // 
            // ctlLang
            // 
            this.ctlLang.BackColor = Color.White;
            resources.ApplyResources(this.ctlLang, "ctlLang");
            this.ctlLang.Name = "ctlLang";
            this.ctlLang.TextOffset = new Point(0, 14);
            this.ctlLang.UnparsedTexts = (List<string>)resources.GetObject("ctlLang.UnparsedTexts");
            // 
            // lblBackupDesc
            // 
            resources.ApplyResources(this.lblBackupDesc, "lblBackupDesc");
            this.lblBackupDesc.Name = "lblBackupDesc";
            // 
            // btnBackupRetrieve
            // 
            resources.ApplyResources(this.btnBackupRetrieve, "btnBackupRetrieve");
            this.btnBackupRetrieve.Name = "btnBackupRetrieve";
            this.btnBackupRetrieve.UseVisualStyleBackColor = true;
            this.btnBackupRetrieve.Click += new EventHandler(this.btnBackupRetrieve_Click);
            // 
            // btnBackupSave
            // 
            resources.ApplyResources(this.btnBackupSave, "btnBackupSave");
            this.btnBackupSave.Name = "btnBackupSave";
            this.btnBackupSave.UseVisualStyleBackColor = true;
            this.btnBackupSave.Click += new EventHandler(this.btnBackupSave_Click);
            // 
            // gbServicePasswd
            // 
            this.gbServicePasswd.Controls.Add(this.lblServiceDesc);
            this.gbServicePasswd.Controls.Add(this.btnServicePasswd);
            resources.ApplyResources(this.gbServicePasswd, "gbServicePasswd");
            this.gbServicePasswd.Name = "gbServicePasswd";
            this.gbServicePasswd.TabStop = false;
            // 
            // lblServiceDesc
            // 
            resources.ApplyResources(this.lblServiceDesc, "lblServiceDesc");
            this.lblServiceDesc.Name = "lblServiceDesc";
            // 
            // btnServicePasswd
            // 
            resources.ApplyResources(this.btnServicePasswd, "btnServicePasswd");
            this.btnServicePasswd.Name = "btnServicePasswd";
            this.btnServicePasswd.UseVisualStyleBackColor = true;
            // 
            // gbOther
            // 
            this.gbOther.Controls.Add(this.cbWarnEnableAutofwd);
            this.gbOther.Controls.Add(this.cbWarnEnableAutoresp);
            this.gbOther.Controls.Add(this.cbWarnDisableAutofwd);
            resources.ApplyResources(this.gbOther, "gbOther");
            this.gbOther.Name = "gbOther";
            this.gbOther.TabStop = false;
            // 
            // cbWarnEnableAutofwd
            // 
            resources.ApplyResources(this.cbWarnEnableAutofwd, "cbWarnEnableAutofwd");
            this.cbWarnEnableAutofwd.Name = "cbWarnEnableAutofwd";
            this.cbWarnEnableAutofwd.UseVisualStyleBackColor = true;
            this.cbWarnEnableAutofwd.CheckedChanged += new EventHandler(this.cbWarnEnableAutofwd_CheckedChanged);
            // 
            // cbWarnEnableAutoresp
            // 
            resources.ApplyResources(this.cbWarnEnableAutoresp, "cbWarnEnableAutoresp");
            this.cbWarnEnableAutoresp.Name = "cbWarnEnableAutoresp";
            this.cbWarnEnableAutoresp.UseVisualStyleBackColor = true;
            this.cbWarnEnableAutoresp.CheckedChanged += new EventHandler(this.cbWarnEnableAutoresp_CheckedChanged);
            // 
            // cbWarnDisableAutofwd
            // 
            resources.ApplyResources(this.cbWarnDisableAutofwd, "cbWarnDisableAutofwd");
            this.cbWarnDisableAutofwd.Name = "cbWarnDisableAutofwd";
            this.cbWarnDisableAutofwd.UseVisualStyleBackColor = true;
            this.cbWarnDisableAutofwd.CheckedChanged += new EventHandler(this.cbWarnDisableAutofwd_CheckedChanged);
            // 
            // OtherOptions
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.gbOther);
            this.Controls.Add(this.gbServicePasswd);
            this.Controls.Add(this.gbBackup);
            this.Controls.Add(this.gbRemote);
            this.Name = "OtherOptions";
            this.gbRemote.ResumeLayout(false);
            this.gbRemote.PerformLayout();
            this.gbBackup.ResumeLayout(false);
            this.gbServicePasswd.ResumeLayout(false);
            this.gbServicePasswd.PerformLayout();
            this.gbOther.ResumeLayout(false);
            this.gbOther.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
