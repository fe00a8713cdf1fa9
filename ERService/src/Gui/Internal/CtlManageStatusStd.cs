/*
 * Adds Open and Reset buttons to the status panel it inherits from CtlManageStatus. The Open
 * button is enabled only while the base class reports a selected status. Reset asks for
 * confirmation, shows the progress form, and sends the reset command without blocking.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;


using FendeLio;
using FendeLio.Gui;
using FendeLio.AddinComm.Messages;
using FendeLio.Application;

namespace ERService.Gui.Internal
{
    public class CtlManageStatusStd : CtlManageStatus
    {
        private IContainer components;
        private Button btnReset;
        private Button btnOpen;

        public CtlManageStatusStd()
        {
            InitializeComponent();
            tblStatuses.Columns[1].ReadOnly = true; // dislabe editing of fileexists column
        }

        public override void OnLocalized(ERLangControl ctlLang)
        {
            base.OnLocalized(ctlLang);
            toolTip.SetToolTip(btnOpen, ctlLang["btnOpenTemplate.Tooltip"]);
            toolTip.SetToolTip(btnReset, ctlLang["btnResetTemplates.Tooltip"]);
        }

        private void btnOpen_Click(object sender, EventArgs e)
        {
            OpenTemplate();
        }

        private void btnReset_Click(object sender, EventArgs e)
        {
            // ask to confirm
            DialogResult ret = MessageBox.Show(this, ctlLang["Msgbox_ResetTemplatesConfirm"], ERUtils.AppName,
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

            // Anything but Yes, including closing the dialog, leaves the templates untouched.
            if (ret != DialogResult.Yes)
                return;


            // send command do delete and pullback std templates
            // inform user to wait
            FormProgress.Instance.Start(ctlLang["Progress_ResettingTemplates"]);
            // The call returns at once, and the progress form started above is stopped by its
            // delegate when the command completes.
            FendeLioApp.Instance.ACommManager.ExecCmdNonBlock(new ACAll_ResetStandardTemplates(), FormProgress.Instance.StopOnCmdCompletedDelegate);
        }

        protected override bool AnyStatusSelected
        {
            set
            {
                // Only a setter exists, so the base class can push selection changes here.
                btnOpen.Enabled = value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout is suspended while both buttons join the inherited pnlButtons, and the resource
        /// manager applies their stored properties.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CtlManageStatusStd));
            this.btnReset = new Button();
            this.btnOpen = new Button();
            this.pnlButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlButtons
            // 
            this.pnlButtons.Controls.Add(this.btnOpen);
            this.pnlButtons.Controls.Add(this.btnReset);
            // 
            // btnReset
            // 
            resources.ApplyResources(this.btnReset, "btnReset");
            this.btnReset.Name = "btnReset";
            this.btnReset.UseVisualStyleBackColor = true;
            this.btnReset.Click += new EventHandler(this.btnReset_Click);
            // 
            // btnOpen
            // 
            resources.ApplyResources(this.btnOpen, "btnOpen");
            this.btnOpen.Name = "btnOpen";
            this.btnOpen.UseVisualStyleBackColor = true;
            this.btnOpen.Click += new EventHandler(this.btnOpen_Click);
            // 
            // CtlManageStatusStd
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "CtlManageStatusStd";
            this.pnlButtons.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
