namespace ERService.Gui.Internal
{
    partial class FormInputFilter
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormInputFilter));
            this.txtInput = new System.Windows.Forms.TextBox();
            this.bntOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnHelp = new System.Windows.Forms.Button();
            this.lblDesc = new System.Windows.Forms.Label();
            this.errorProv = new System.Windows.Forms.ErrorProvider(this.components);
            this.cboInput = new System.Windows.Forms.ComboBox();
            this.ctlLang = new FendeLio.ERLangControl();
            ((System.ComponentModel.ISupportInitialize)(this.errorProv)).BeginInit();
            this.SuspendLayout();
            // 
            // txtInput
            // 
            resources.ApplyResources(this.txtInput, "txtInput");
            this.txtInput.Name = "txtInput";
            this.txtInput.Validating += new System.ComponentModel.CancelEventHandler(this.txtInput_Validating);
            // 
            // bntOk
            // 
            this.bntOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.bntOk, "bntOk");
            this.bntOk.Name = "bntOk";
            this.bntOk.UseVisualStyleBackColor = true;
            this.bntOk.Click += new System.EventHandler(this.bntOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.CausesValidation = false;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnHelp
            // 
            this.btnHelp.CausesValidation = false;
            resources.ApplyResources(this.btnHelp, "btnHelp");
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.UseVisualStyleBackColor = true;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // lblDesc
            // 
            resources.ApplyResources(this.lblDesc, "lblDesc");
            this.lblDesc.Name = "lblDesc";
            // 
            // errorProv
            // 
            this.errorProv.ContainerControl = this;
            // 
            // cboInput
            // 
            this.cboInput.FormattingEnabled = true;
            resources.ApplyResources(this.cboInput, "cboInput");
            this.cboInput.Name = "cboInput";
            this.cboInput.Validating += new System.ComponentModel.CancelEventHandler(this.cboInput_Validating);
            // 
            // ctlLang
            // 
            this.ctlLang.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.ctlLang, "ctlLang");
            this.ctlLang.Name = "ctlLang";
            this.ctlLang.TextOffset = new System.Drawing.Point(0, 0);
            this.ctlLang.UnparsedTexts = ((System.Collections.Generic.List<string>)(resources.GetObject("ctlLang.UnparsedTexts")));
            // 
            // FormInputFilter
            // 
            this.AcceptButton = this.bntOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.cboInput);
            this.Controls.Add(this.lblDesc);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.bntOk);
            this.Controls.Add(this.txtInput);
            this.Controls.Add(this.ctlLang);
            this.Name = "FormInputFilter";
            ((System.ComponentModel.ISupportInitialize)(this.errorProv)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.TextBox txtInput;
        private System.Windows.Forms.Button bntOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnHelp;
        private System.Windows.Forms.Label lblDesc;
        private System.Windows.Forms.ErrorProvider errorProv;
        private System.Windows.Forms.ComboBox cboInput;
        private FendeLio.ERLangControl ctlLang;
    }
}
