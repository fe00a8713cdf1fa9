/*
 * Shows the application options in tabs: autoforward rules, other options, and an operating-mode
 * page that is removed from the tab control at construction. Load fills both option controls from
 * the settings, and their OptionsModifiedEvent updates a form-level modified flag and the Apply
 * button. Saving runs on a background thread that writes both controls' options with store events
 * suspended, then queues Save_Done through STAInvoker to stop the progress display and close if OK
 * started the save. The form refuses to close while that thread is running. SelectedIndex maps a
 * logical page number to the remaining tabs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using FendeLio;
using FendeLio.Gui;
using FendeLio.Settings;
using ERService.Gui.Internal;
using System.Threading;
namespace ERService.Gui
{
    public class FormOptions : FormBase
    {
        #region fields
        const bool SHOW_TAB_2 = false;

        SettingStore settings = null;

        /// <summary>
        /// Non-null while a save is running; it blocks both closing and the start of a second save
        /// thread.
        /// </summary>
        Thread saveThread = null;

        // These are data fields for saving.

        bool okPressed = false;

        /// <summary>
        /// True while either option control reports unsaved changes; it decides whether Save does
        /// anything.
        /// </summary>
        bool modified = false;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private TabControl tabs;

        private TabPage tabPage1;

        private TabPage tabPage2;

        private TabPage tabPage3;

        private AutofwdOptions autofwdOptions;

        private GroupBox grbOperatingMode;

        private Label lblOmClient;

        private RadioButton rbOmClient;

        private Label lblOmServer;

        private RadioButton rbOmServer;

        private Button btnOk;

        private Button btnCancel;

        private Button btnApply;

        private Button btnHelp;

        private OtherOptions otherOptions;

        private ERLangControl ctlLang;
        #endregion // fields


        #region constructors/destructors

        public FormOptions()
            : this(null)
        {
        }
        public FormOptions(SettingStore settings)
        {

            // Required for Windows.Forms ClassDesigner support
            //
            this.InitializeComponent();
            // With this page gone, the tab control holds only two pages, which is why
            // SelectedIndex translates indexes.
            this.tabs.TabPages.Remove(this.tabPage2);

            // Localize controls.
            Globals.Lang.LocalizeForm(this);
            this.autofwdOptions.OnLocalized();

            this.settings = settings;


            // Set event handlers for options:
            FormClosing += OptionsForm_FormClosing;
            // One handler serves both option controls, because OptionsModified rechecks both of
            // them anyway.
            OptionsModifiedDelegate optsModified = OptionsModified;
            autofwdOptions.OptionsModifiedEvent += optsModified;
            otherOptions.OptionsModifiedEvent += optsModified;
        }

        #endregion // constructors/destructors


        #region methods

        #region form load
        public void OptionsForm_Load(object sender, EventArgs e)
        {
            // Two steps: loading the autoforward rules, then the other options.
            FormProgress.Instance.Resume(this.ctlLang["Progress_LoadRules"], 2);
            FormProgress.Instance.PerformStep();
            this.autofwdOptions.LoadOptions(settings.AutofwdRules);
            FormProgress.Instance.PerformStep(this.ctlLang["Progress_LoadOther"]);
            this.otherOptions.LoadOptions();
            FormProgress.Instance.Stop();
        }
        #endregion


        #region save/apply/ok/cancel
        private void btnOk_Click(object sender, EventArgs e)
        {
            // This is not Apply. This is Ok.
            this.okPressed = true;
            // Controls are disabled only when a save will actually start; otherwise the form
            // closes right away.
            if (this.modified)
            {
                SetControlsEnabled(false);
            }
            // Save returns false when nothing is modified, so the form closes here; after a real
            // save, Save_Done closes it instead.
            if (!Save())
            {
                Close();
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnApply_Click(object sender, EventArgs e)
        {
            this.okPressed = false; // We were invoked from Apply.
            // okPressed stays false, so Save_Done leaves the form open.
            this.Save();
        }


        #region save handling
        bool Save()
        {
            // Returns true even when a save thread is already running; no second thread is
            // started.
            if (!modified)
                return false;
            
            // Save data in another thread.
            if (saveThread == null)
            {
                // Show progress bar.
                int maxSteps = this.autofwdOptions.CountChanges() + this.otherOptions.CountChanges() + 3;
                // maxSteps is the count of changed items in both controls plus 3. For example, 2
                // autoforward changes and 1 other change give 6.
                FormProgress.Instance.Start(ctlLang["Progress_Saving"], maxSteps);

                saveThread = new Thread(SaveThreadProc);
                saveThread.Start();
            }
            return true;
        }

        void SaveThreadProc()
        {
            // Runs on the worker thread; the two controls write their options while store
            // notifications are held back.
            settings.SuspendEvents();
            autofwdOptions.SaveOptions();
            otherOptions.SaveOptions();

            FormProgress.Instance.PerformStep(ctlLang["Progress_Sync"]);
            settings.ResumeEvents();

            // Cleared before Save_Done is queued, so a Close call there is no longer cancelled by
            // OptionsForm_FormClosing.
            saveThread = null;
            STAInvoker.Instance.BeginInvoke(new STAInvoker.SimpleDelegate(Save_Done));
        }

        void Save_Done()
        {
            FormProgress.Instance.Stop();

            // Close only if Ok button was pressed, not Apply.
            if (okPressed)
                Close();
        }

        #endregion // save handling

        void OptionsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (saveThread != null)
            {
                // Stop closing form while saving is in progress.
                e.Cancel = true;
            }
        }
        #endregion

        /// <summary>
        /// The sender's flag is combined with both controls' own flags, so Apply stays enabled
        /// while either control still has changes. The button update is queued through STAInvoker,
        /// the same way SaveThreadProc queues Save_Done.
        /// </summary>
        void OptionsModified(object sender, bool modified)
        {
            // Enable Apply button.
            this.modified = (modified || autofwdOptions.Modified || otherOptions.Modified);
            STAInvoker.Instance.BeginInvoke(new STAInvoker.SimpleDelegate(delegate{
                btnApply.Enabled = this.modified;
            }));
        }


        #region page control

        /// <summary>
        /// Negative numbers are ignored and leave the current tab selected.
        /// </summary>
        public void ShowPage(int no)
        {
            if (no >= 0)
            {
                this.SelectedIndex = no;
            }
        }

        /// <summary>
        /// Logical pages are 0 autoforward, 1 operating mode and 2 other options. The getter reads
        /// tab 0 as 0 and tab 1 as 1 + 1 + 1 - 1 = 2. The setter ignores 1, maps 2 to 2 + 1 - 1 = 2
        /// and then to tab 1, and logs an assert for anything beyond the remaining tabs.
        /// </summary>
        int SelectedIndex
        {
            get
            {
                int index = this.tabs.SelectedIndex + 1;
                if (index >= 2)
                    index++;
                return index - 1;
            }
            set
            {
                int index = value + 1;
                if (index == 2)
                    return;
                if (index > 2)
                    index--;

                if (index < 1 || index > this.tabs.TabPages.Count)
                {
                    Globals.logAssert(false, "FormOptions.SelectedIndex", "162");
                }
                else
                {
                    this.tabs.SelectedIndex = index - 1;
                }
            }
        }
        #endregion


        #region toolbar buttons
        private void btnHelp_Click(object sender, EventArgs e)
        {
            // Chooses the help topic from the logical page, so it follows the same numbering as
            // SelectedIndex.
            switch (SelectedIndex)
            {
                case 0:
                    ERUtils.ShowHelp(this, "Autoforward.htm#a2");
                    break;
                case 1:
                    ERUtils.ShowHelp(this, "Specify_Outlook_e-Mail_Responder_Operating_Mode.htm");
                    break;
                case 2:
                    ERUtils.ShowHelp(this, "Other_Options.htm");
                    break;
            }
        } 
        #endregion // toolbar buttons
        #endregion // methods

        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormOptions));
            this.tabs = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.ctlLang = new FendeLio.ERLangControl();
            this.autofwdOptions = new ERService.Gui.Internal.AutofwdOptions();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.grbOperatingMode = new System.Windows.Forms.GroupBox();
            this.lblOmClient = new System.Windows.Forms.Label();
            this.rbOmClient = new System.Windows.Forms.RadioButton();
            this.lblOmServer = new System.Windows.Forms.Label();
            this.rbOmServer = new System.Windows.Forms.RadioButton();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.otherOptions = new ERService.Gui.Internal.OtherOptions();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnApply = new System.Windows.Forms.Button();
            this.btnHelp = new System.Windows.Forms.Button();
            this.tabs.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.grbOperatingMode.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabs
            // 
            this.tabs.Controls.Add(this.tabPage1);
            this.tabs.Controls.Add(this.tabPage2);
            this.tabs.Controls.Add(this.tabPage3);
            resources.ApplyResources(this.tabs, "tabs");
            this.tabs.Name = "tabs";
            this.tabs.SelectedIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.ctlLang);
            this.tabPage1.Controls.Add(this.autofwdOptions);
            resources.ApplyResources(this.tabPage1, "tabPage1");
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // ctlLang
            // 
            this.ctlLang.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.ctlLang, "ctlLang");
            this.ctlLang.Name = "ctlLang";
            this.ctlLang.TextOffset = new System.Drawing.Point(0, 0);
            this.ctlLang.UnparsedTexts = ((System.Collections.Generic.List<string>)(resources.GetObject("ctlLang.UnparsedTexts")));
            // 
            // autofwdOptions
            // 
            this.autofwdOptions.IsLoaded = false;
            resources.ApplyResources(this.autofwdOptions, "autofwdOptions");
            this.autofwdOptions.Modified = false;
            this.autofwdOptions.Name = "autofwdOptions";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.grbOperatingMode);
            resources.ApplyResources(this.tabPage2, "tabPage2");
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // grbOperatingMode
            // 
            this.grbOperatingMode.Controls.Add(this.lblOmClient);
            this.grbOperatingMode.Controls.Add(this.rbOmClient);
            this.grbOperatingMode.Controls.Add(this.lblOmServer);
            this.grbOperatingMode.Controls.Add(this.rbOmServer);
            resources.ApplyResources(this.grbOperatingMode, "grbOperatingMode");
            this.grbOperatingMode.Name = "grbOperatingMode";
            this.grbOperatingMode.TabStop = false;
            // 
            // lblOmClient
            // 
            resources.ApplyResources(this.lblOmClient, "lblOmClient");
            this.lblOmClient.Name = "lblOmClient";
            // 
            // rbOmClient
            // 
            resources.ApplyResources(this.rbOmClient, "rbOmClient");
            this.rbOmClient.Checked = true;
            this.rbOmClient.Name = "rbOmClient";
            this.rbOmClient.TabStop = true;
            this.rbOmClient.UseVisualStyleBackColor = true;
            // 
            // lblOmServer
            // 
            resources.ApplyResources(this.lblOmServer, "lblOmServer");
            this.lblOmServer.Name = "lblOmServer";
            // 
            // rbOmServer
            // 
            resources.ApplyResources(this.rbOmServer, "rbOmServer");
            this.rbOmServer.Name = "rbOmServer";
            this.rbOmServer.UseVisualStyleBackColor = true;
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.otherOptions);
            resources.ApplyResources(this.tabPage3, "tabPage3");
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // otherOptions
            // 
            this.otherOptions.IsLoaded = false;
            resources.ApplyResources(this.otherOptions, "otherOptions");
            this.otherOptions.Modified = false;
            this.otherOptions.Name = "otherOptions";
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Name = "btnOk";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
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
            // btnHelp
            // 
            resources.ApplyResources(this.btnHelp, "btnHelp");
            this.btnHelp.CausesValidation = false;
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.UseVisualStyleBackColor = true;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // FormOptions
            // 
            this.AcceptButton = this.btnOk;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.btnApply);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.tabs);
            this.Name = "FormOptions";
            this.Load += new System.EventHandler(this.OptionsForm_Load);
            this.tabs.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.grbOperatingMode.ResumeLayout(false);
            this.grbOperatingMode.PerformLayout();
            this.tabPage3.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
        #endregion
    }
}
