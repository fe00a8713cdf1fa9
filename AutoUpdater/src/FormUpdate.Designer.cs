namespace Auto_Updater
{
    partial class FormUpdate
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblUpdate;
        private System.Windows.Forms.Button btnNotUpdate;
        private System.Windows.Forms.Button btnLater;
        private System.Windows.Forms.Button btnUpdate;
        private System.Windows.Forms.CheckBox cbDoNotCheck;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormUpdate));
            this.lblUpdate = new System.Windows.Forms.Label();
            this.btnNotUpdate = new System.Windows.Forms.Button();
            this.btnLater = new System.Windows.Forms.Button();
            this.btnUpdate = new System.Windows.Forms.Button();
            this.cbDoNotCheck = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // lblUpdate
            // 
            this.lblUpdate.Location = new System.Drawing.Point(33, 21);
            this.lblUpdate.Name = "lblUpdate";
            this.lblUpdate.Size = new System.Drawing.Size(357, 42);
            this.lblUpdate.TabIndex = 0;
            this.lblUpdate.Text = "New version of {0} is available";
            // 
            // btnNotUpdate
            // 
            this.btnNotUpdate.Location = new System.Drawing.Point(236, 66);
            this.btnNotUpdate.Name = "btnNotUpdate";
            this.btnNotUpdate.Size = new System.Drawing.Size(93, 23);
            this.btnNotUpdate.TabIndex = 1;
            this.btnNotUpdate.Text = "Do not update";
            this.btnNotUpdate.UseVisualStyleBackColor = true;
            this.btnNotUpdate.Click += new System.EventHandler(this.BtnNotUpdateClick);
            // 
            // btnLater
            // 
            this.btnLater.Location = new System.Drawing.Point(174, 66);
            this.btnLater.Name = "btnLater";
            this.btnLater.Size = new System.Drawing.Size(56, 23);
            this.btnLater.TabIndex = 2;
            this.btnLater.Text = "Later";
            this.btnLater.UseVisualStyleBackColor = true;
            this.btnLater.Click += new System.EventHandler(this.BtnLaterClick);
            // 
            // btnUpdate
            // 
            this.btnUpdate.Location = new System.Drawing.Point(93, 66);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new System.Drawing.Size(75, 23);
            this.btnUpdate.TabIndex = 3;
            this.btnUpdate.Text = "Update...";
            this.btnUpdate.UseVisualStyleBackColor = true;
            this.btnUpdate.Click += new System.EventHandler(this.BtnUpdateClick);
            // 
            // cbDoNotCheck
            // 
            this.cbDoNotCheck.AutoSize = true;
            this.cbDoNotCheck.Location = new System.Drawing.Point(104, 96);
            this.cbDoNotCheck.Name = "cbDoNotCheck";
            this.cbDoNotCheck.Size = new System.Drawing.Size(211, 17);
            this.cbDoNotCheck.TabIndex = 4;
            this.cbDoNotCheck.Text = "Do not check for updates automatically";
            this.cbDoNotCheck.UseVisualStyleBackColor = true;
            // 
            // FormUpdate
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoValidate = System.Windows.Forms.AutoValidate.EnablePreventFocusChange;
            this.ClientSize = new System.Drawing.Size(422, 124);
            this.Controls.Add(this.cbDoNotCheck);
            this.Controls.Add(this.btnUpdate);
            this.Controls.Add(this.btnLater);
            this.Controls.Add(this.btnNotUpdate);
            this.Controls.Add(this.lblUpdate);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormUpdate";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "New version of {0} is available";
            this.Shown += new System.EventHandler(this.FormUpdateShown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
