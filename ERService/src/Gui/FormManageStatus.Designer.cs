using System.Windows.Forms;

namespace ERService.Gui
{
    partial class FormManageStatus
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormManageStatus));
            this.tabs = new System.Windows.Forms.TabControl();
            this.tabCalendar = new System.Windows.Forms.TabPage();
            this.ctlLang = new FendeLio.ERLangControl();
            this.msCalendar = new ERService.Gui.Internal.CtlManageStatusCal();
            this.tabSkype = new System.Windows.Forms.TabPage();
            this.msSkype = new ERService.Gui.Internal.CtlManageStatusStd();
            this.tabStd = new System.Windows.Forms.TabPage();
            this.msStd = new ERService.Gui.Internal.CtlManageStatusStd();
            this.tabUsr = new System.Windows.Forms.TabPage();
            this.msUsr = new ERService.Gui.Internal.CtlManageStatusUsr();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnHelp = new System.Windows.Forms.Button();
            this.tabs.SuspendLayout();
            this.tabCalendar.SuspendLayout();
            this.tabSkype.SuspendLayout();
            this.tabStd.SuspendLayout();
            this.tabUsr.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabs
            // 
            this.tabs.Controls.Add(this.tabCalendar);
            this.tabs.Controls.Add(this.tabSkype);
            this.tabs.Controls.Add(this.tabStd);
            this.tabs.Controls.Add(this.tabUsr);
            resources.ApplyResources(this.tabs, "tabs");
            this.tabs.Name = "tabs";
            this.tabs.SelectedIndex = 0;
            // 
            // tabCalendar
            // 
            this.tabCalendar.Controls.Add(this.ctlLang);
            this.tabCalendar.Controls.Add(this.msCalendar);
            resources.ApplyResources(this.tabCalendar, "tabCalendar");
            this.tabCalendar.Name = "tabCalendar";
            this.tabCalendar.UseVisualStyleBackColor = true;
            // 
            // ctlLang
            // 
            this.ctlLang.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.ctlLang, "ctlLang");
            this.ctlLang.Name = "ctlLang";
            this.ctlLang.TextOffset = new System.Drawing.Point(0, 15);
            this.ctlLang.UnparsedTexts = ((System.Collections.Generic.List<string>)(resources.GetObject("ctlLang.UnparsedTexts")));
            // 
            // msCalendar
            // 
            this.msCalendar.ActiveColumnVisible = false;
            resources.ApplyResources(this.msCalendar, "msCalendar");
            this.msCalendar.Name = "msCalendar";
            this.msCalendar.ShowInfoLabel = false;
            // 
            // tabSkype
            // 
            this.tabSkype.Controls.Add(this.msSkype);
            resources.ApplyResources(this.tabSkype, "tabSkype");
            this.tabSkype.Name = "tabSkype";
            this.tabSkype.UseVisualStyleBackColor = true;
            // 
            // msSkype
            // 
            this.msSkype.ActiveColumnVisible = false;
            resources.ApplyResources(this.msSkype, "msSkype");
            this.msSkype.Name = "msSkype";
            this.msSkype.ShowInfoLabel = false;
            // 
            // tabStd
            // 
            this.tabStd.Controls.Add(this.msStd);
            resources.ApplyResources(this.tabStd, "tabStd");
            this.tabStd.Name = "tabStd";
            this.tabStd.UseVisualStyleBackColor = true;
            // 
            // msStd
            // 
            this.msStd.ActiveColumnVisible = true;
            resources.ApplyResources(this.msStd, "msStd");
            this.msStd.Name = "msStd";
            this.msStd.ShowInfoLabel = true;
            // 
            // tabUsr
            // 
            this.tabUsr.Controls.Add(this.msUsr);
            resources.ApplyResources(this.tabUsr, "tabUsr");
            this.tabUsr.Name = "tabUsr";
            this.tabUsr.UseVisualStyleBackColor = true;
            // 
            // msUsr
            // 
            this.msUsr.ActiveColumnVisible = true;
            resources.ApplyResources(this.msUsr, "msUsr");
            this.msUsr.Name = "msUsr";
            this.msUsr.ShowInfoLabel = true;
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
            // btnHelp
            // 
            resources.ApplyResources(this.btnHelp, "btnHelp");
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.UseVisualStyleBackColor = true;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // ManageStatusForm
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.tabs);
            this.Name = "FormManageStatus";
            this.Shown += new System.EventHandler(this.ManageStatusForm_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ManageStatusForm_FormClosing);
            this.tabs.ResumeLayout(false);
            this.tabCalendar.ResumeLayout(false);
            this.tabCalendar.PerformLayout();
            this.tabSkype.ResumeLayout(false);
            this.tabStd.ResumeLayout(false);
            this.tabUsr.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TabControl tabs;
        private System.Windows.Forms.TabPage tabCalendar;
        private System.Windows.Forms.TabPage tabSkype;
        private ERService.Gui.Internal.CtlManageStatusCal msCalendar;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnHelp;
        private System.Windows.Forms.TabPage tabStd;
        private System.Windows.Forms.TabPage tabUsr;
        private Internal.CtlManageStatusStd msSkype;
        private Internal.CtlManageStatusStd msStd;
        private ERService.Gui.Internal.CtlManageStatusUsr msUsr;
        private FendeLio.ERLangControl ctlLang;
    }
}
