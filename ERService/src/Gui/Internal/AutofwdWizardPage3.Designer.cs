namespace ERService.Gui.Internal
{
    partial class AutofwdWizardPage3
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AutofwdWizardPage3));
            this.step3 = new ERService.Gui.Internal.StepLabel();
            this.txtRecipient = new System.Windows.Forms.TextBox();
            this.lblRecipient = new System.Windows.Forms.Label();
            this.stepLabel1 = new ERService.Gui.Internal.StepLabel();
            this.sliderComp = new System.Windows.Forms.TrackBar();
            this.lblNoComp = new System.Windows.Forms.Label();
            this.lblExtraSpace = new System.Windows.Forms.Label();
            this.lblVowels = new System.Windows.Forms.Label();
            this.lblPunct = new System.Windows.Forms.Label();
            this.stepAttachments = new ERService.Gui.Internal.StepLabel();
            this.cbAttachments = new System.Windows.Forms.CheckBox();
            this.cbEnable = new System.Windows.Forms.CheckBox();
            this.lblFinish = new System.Windows.Forms.Label();
            this.btnAddrBook = new AddressBookButton();
            this.ctlLang = new FendeLio.ERLangControl();
            ((System.ComponentModel.ISupportInitialize)(this.errorProv)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sliderComp)).BeginInit();
            this.SuspendLayout();
            // 
            // step3
            // 
            resources.ApplyResources(this.step3, "step3");
            this.step3.BackColor = System.Drawing.Color.Transparent;
            this.step3.Name = "step3";
            this.step3.StepNo = 3;
            this.step3.StepText = "Specify forward recipient information";
            // 
            // txtRecipient
            // 
            resources.ApplyResources(this.txtRecipient, "txtRecipient");
            this.txtRecipient.Name = "txtRecipient";
            this.txtRecipient.Validating += new System.ComponentModel.CancelEventHandler(this.txtRecipient_Validating);
            // 
            // lblRecipient
            // 
            resources.ApplyResources(this.lblRecipient, "lblRecipient");
            this.lblRecipient.Name = "lblRecipient";
            // 
            // stepLabel1
            // 
            resources.ApplyResources(this.stepLabel1, "stepLabel1");
            this.stepLabel1.BackColor = System.Drawing.Color.Transparent;
            this.stepLabel1.Name = "stepLabel1";
            this.stepLabel1.StepNo = 4;
            this.stepLabel1.StepText = "Specify compression for forwarded message(s)";
            // 
            // sliderComp
            // 
            this.sliderComp.CausesValidation = false;
            this.sliderComp.LargeChange = 1;
            resources.ApplyResources(this.sliderComp, "sliderComp");
            this.sliderComp.Maximum = 3;
            this.sliderComp.Name = "sliderComp";
            this.sliderComp.Value = 3;
            // 
            // lblNoComp
            // 
            resources.ApplyResources(this.lblNoComp, "lblNoComp");
            this.lblNoComp.Name = "lblNoComp";
            // 
            // lblExtraSpace
            // 
            resources.ApplyResources(this.lblExtraSpace, "lblExtraSpace");
            this.lblExtraSpace.Name = "lblExtraSpace";
            // 
            // lblVowels
            // 
            resources.ApplyResources(this.lblVowels, "lblVowels");
            this.lblVowels.Name = "lblVowels";
            // 
            // lblPunct
            // 
            resources.ApplyResources(this.lblPunct, "lblPunct");
            this.lblPunct.Name = "lblPunct";
            // 
            // stepAttachments
            // 
            resources.ApplyResources(this.stepAttachments, "stepAttachments");
            this.stepAttachments.BackColor = System.Drawing.Color.Transparent;
            this.stepAttachments.Name = "stepAttachments";
            this.stepAttachments.StepText = "Attachments";
            // 
            // cbAttachments
            // 
            resources.ApplyResources(this.cbAttachments, "cbAttachments");
            this.cbAttachments.CausesValidation = false;
            this.cbAttachments.Checked = true;
            this.cbAttachments.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbAttachments.Name = "cbAttachments";
            this.cbAttachments.UseVisualStyleBackColor = true;
            // 
            // cbEnable
            // 
            resources.ApplyResources(this.cbEnable, "cbEnable");
            this.cbEnable.CausesValidation = false;
            this.cbEnable.Checked = true;
            this.cbEnable.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbEnable.Name = "cbEnable";
            this.cbEnable.UseVisualStyleBackColor = true;
            // 
            // lblFinish
            // 
            resources.ApplyResources(this.lblFinish, "lblFinish");
            this.lblFinish.Name = "lblFinish";
            // 
            // btnAddrBook
            // 
            this.btnAddrBook.AddrBookMultiSelect = false;
            this.btnAddrBook.AddrBookToLabel = "Choose";
            this.btnAddrBook.Available = false;
            this.btnAddrBook.CausesValidation = false;
            this.btnAddrBook.EnabledIfAvailable = true;
            resources.ApplyResources(this.btnAddrBook, "btnAddrBook");
            this.btnAddrBook.Name = "btnAddrBook";
            this.btnAddrBook.UseVisualStyleBackColor = true;
            this.btnAddrBook.GotContactsEvent += new AddressBookButton.GotContacts(this.btnAddrBook_GotContactsEvent);
            // 
            // ctlLang
            // 
            this.ctlLang.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.ctlLang, "ctlLang");
            this.ctlLang.Name = "ctlLang";
            this.ctlLang.TextOffset = new System.Drawing.Point(0, 0);
            this.ctlLang.UnparsedTexts = ((System.Collections.Generic.List<string>)(resources.GetObject("ctlLang.UnparsedTexts")));
            // 
            // AutofwdWizardPage3
            // 
            resources.ApplyResources(this, "$this");
            this.ContinueLabelVisible = false;
            this.Controls.Add(this.ctlLang);
            this.Controls.Add(this.btnAddrBook);
            this.Controls.Add(this.stepAttachments);
            this.Controls.Add(this.cbAttachments);
            this.Controls.Add(this.cbEnable);
            this.Controls.Add(this.lblFinish);
            this.Controls.Add(this.lblVowels);
            this.Controls.Add(this.lblPunct);
            this.Controls.Add(this.lblExtraSpace);
            this.Controls.Add(this.lblNoComp);
            this.Controls.Add(this.sliderComp);
            this.Controls.Add(this.stepLabel1);
            this.Controls.Add(this.lblRecipient);
            this.Controls.Add(this.txtRecipient);
            this.Controls.Add(this.step3);
            this.Name = "AutofwdWizardPage3";
            this.Controls.SetChildIndex(this.step3, 0);
            this.Controls.SetChildIndex(this.txtRecipient, 0);
            this.Controls.SetChildIndex(this.lblRecipient, 0);
            this.Controls.SetChildIndex(this.stepLabel1, 0);
            this.Controls.SetChildIndex(this.sliderComp, 0);
            this.Controls.SetChildIndex(this.lblNoComp, 0);
            this.Controls.SetChildIndex(this.lblExtraSpace, 0);
            this.Controls.SetChildIndex(this.lblPunct, 0);
            this.Controls.SetChildIndex(this.lblVowels, 0);
            this.Controls.SetChildIndex(this.lblFinish, 0);
            this.Controls.SetChildIndex(this.cbEnable, 0);
            this.Controls.SetChildIndex(this.cbAttachments, 0);
            this.Controls.SetChildIndex(this.stepAttachments, 0);
            this.Controls.SetChildIndex(this.btnAddrBook, 0);
            this.Controls.SetChildIndex(this.ctlLang, 0);
            ((System.ComponentModel.ISupportInitialize)(this.errorProv)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sliderComp)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private StepLabel step3;
        private System.Windows.Forms.TextBox txtRecipient;
        private System.Windows.Forms.Label lblRecipient;
        private StepLabel stepLabel1;
        private System.Windows.Forms.TrackBar sliderComp;
        private System.Windows.Forms.Label lblNoComp;
        private System.Windows.Forms.Label lblExtraSpace;
        private System.Windows.Forms.Label lblVowels;
        private System.Windows.Forms.Label lblPunct;
        private StepLabel stepAttachments;
        private System.Windows.Forms.CheckBox cbAttachments;
        private System.Windows.Forms.CheckBox cbEnable;
        private System.Windows.Forms.Label lblFinish;
        private AddressBookButton btnAddrBook;
        private FendeLio.ERLangControl ctlLang;
    }
}
