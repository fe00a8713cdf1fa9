namespace Auto_Updater
{
    partial class FormUpgrade
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblUpgrade;
        private System.Windows.Forms.CheckBox cbDoNotCheck;
        private System.Windows.Forms.Button btnPurchase;
        private System.Windows.Forms.Button btnClose;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormUpgrade));
            this.lblUpgrade = new System.Windows.Forms.Label();
            this.cbDoNotCheck = new System.Windows.Forms.CheckBox();
            this.btnPurchase = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblUpgrade
            // 
            this.lblUpgrade.Location = new System.Drawing.Point(13, 13);
            this.lblUpgrade.Name = "lblUpgrade";
            this.lblUpgrade.Size = new System.Drawing.Size(436, 42);
            this.lblUpgrade.TabIndex = 0;
            this.lblUpgrade.Text = "Your 1 year of free upgrades and support for {0} will expire in {1} days. To exte" +
                "nd this period for 1 year, please purchase product upgrade.";
            // 
            // cbDoNotCheck
            // 
            this.cbDoNotCheck.AutoSize = true;
            this.cbDoNotCheck.Location = new System.Drawing.Point(128, 91);
            this.cbDoNotCheck.Name = "cbDoNotCheck";
            this.cbDoNotCheck.Size = new System.Drawing.Size(223, 17);
            this.cbDoNotCheck.TabIndex = 1;
            this.cbDoNotCheck.Text = "Do not notify me about upgrade expiration";
            this.cbDoNotCheck.UseVisualStyleBackColor = true;
            // 
            // btnPurchase
            // 
            this.btnPurchase.Location = new System.Drawing.Point(142, 58);
            this.btnPurchase.Name = "btnPurchase";
            this.btnPurchase.Size = new System.Drawing.Size(111, 23);
            this.btnPurchase.TabIndex = 2;
            this.btnPurchase.Text = "Purchase upgrade...";
            this.btnPurchase.UseVisualStyleBackColor = true;
            this.btnPurchase.Click += new System.EventHandler(this.BtnPurchaseClick);
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(259, 58);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(59, 23);
            this.btnClose.TabIndex = 3;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.BtnCloseClick);
            // 
            // FormUpgrade
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoValidate = System.Windows.Forms.AutoValidate.EnablePreventFocusChange;
            this.ClientSize = new System.Drawing.Size(461, 116);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnPurchase);
            this.Controls.Add(this.cbDoNotCheck);
            this.Controls.Add(this.lblUpgrade);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormUpgrade";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Free upgrades period for {0} is expired";
            this.Shown += new System.EventHandler(this.FormUpgradeShown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
