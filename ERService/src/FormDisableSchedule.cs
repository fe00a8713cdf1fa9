/*
 * A modal yes/no confirmation dialog that shows one of two messages depending on its mode. A
 * static field keeps it to a single open instance. ShowInstance creates the dialog and shows it
 * modally, or activates the open one and returns No. Closing clears the field so a later call can
 * open a new dialog.
 */
namespace ERService
{
    using FendeLio;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    public class FormDisableSchedule : Form
    {
        private IContainer components;
        private const string dbgMODULENAME = "FormDisableSchedule";
        private static FormDisableSchedule m_frmInstance;
        private EMode m_eMode;
        private Button btnNo;
        private Button btnYes;
        private Label lblInfo;
        private Label lblInfo2;
        private PictureBox pictureBox1;

        /// <summary>
        /// Private: only ShowInstance creates the dialog. The mode makes one label visible; any
        /// other value falls through to the assertion.
        /// </summary>
        private FormDisableSchedule(EMode eMode)
        {
            this.InitializeComponent();
            Globals.Lang.LocalizeForm(this);
            base.Icon = Globals.MainIcon16x16;
            this.m_eMode = eMode;
            switch (this.m_eMode)
            {
                case EMode.DisableAutoRules:
                    this.lblInfo.Visible = true;
                    return;

                case EMode.DisableStatuses:
                    this.lblInfo2.Visible = true;
                    return;
            }
            Globals.logAssert(false, "FormDisableSchedule.FormDisableSchedule", "m_eMode");
        }

        /// <summary>
        /// Setting DialogResult on a modal form closes it, and ShowInstance returns that value.
        /// </summary>
        private void btnNo_Click(object sender, EventArgs e)
        {
            base.DialogResult = System.Windows.Forms.DialogResult.No;
        }

        private void btnYes_Click(object sender, EventArgs e)
        {
            base.DialogResult = System.Windows.Forms.DialogResult.Yes;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void FormDisableSchedule_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Cleared on close so the next ShowInstance builds a new dialog.
            m_frmInstance = null;
        }

        private void FormDisableSchedule_Load(object sender, EventArgs e)
        {
            WinApi.SetWindowIcon(base.Handle, Globals.MainIcon32x32.Handle, true);
        }

        /// <summary>
        /// btnNo returns Cancel and is the CancelButton, so Esc closes the dialog.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormDisableSchedule));
            this.pictureBox1 = new PictureBox();
            this.btnNo = new Button();
            this.btnYes = new Button();
            this.lblInfo = new Label();
            this.lblInfo2 = new Label();
            ((ISupportInitialize)this.pictureBox1).BeginInit();
            base.SuspendLayout();
            this.pictureBox1.Image = (Image)resources.GetObject("pictureBox1.Image");
            this.pictureBox1.Location = new Point(0x15, 0x17);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(0x30, 0x30);
            this.pictureBox1.TabIndex = 9;
            this.pictureBox1.TabStop = false;
            this.btnNo.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnNo.Location = new Point(310, 0x5b);
            this.btnNo.Name = "btnNo";
            this.btnNo.Size = new Size(100, 0x1c);
            this.btnNo.TabIndex = 8;
            this.btnNo.Text = "No";
            this.btnNo.UseVisualStyleBackColor = true;
            this.btnNo.Click += new EventHandler(this.btnNo_Click);
            this.btnYes.Location = new Point(0xcc, 0x5b);
            this.btnYes.Name = "btnYes";
            this.btnYes.Size = new Size(100, 0x1c);
            this.btnYes.TabIndex = 7;
            this.btnYes.Text = "Yes";
            this.btnYes.UseVisualStyleBackColor = true;
            this.btnYes.Click += new EventHandler(this.btnYes_Click);
            this.lblInfo.Location = new Point(0x53, 0x17);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new Size(0x1fd, 0x41);
            this.lblInfo.TabIndex = 5;
            this.lblInfo.Text = resources.GetString("lblInfo.Text");
            this.lblInfo.Visible = false;
            this.lblInfo2.Location = new Point(0x4b, 0x17);
            this.lblInfo2.Name = "lblInfo2";
            this.lblInfo2.Size = new Size(0x1fd, 0x41);
            this.lblInfo2.TabIndex = 10;
            this.lblInfo2.Text = "Are you sure you want to disable Email Responder? Scheduled auto-responses will not \nbe available until you enable Email Responder.";
            this.lblInfo2.Visible = false;
            base.AutoScaleDimensions = new SizeF(7f, 16f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnNo;
            base.ClientSize = new Size(0x267, 0x89);
            base.Controls.Add(this.lblInfo2);
            base.Controls.Add(this.pictureBox1);
            base.Controls.Add(this.btnNo);
            base.Controls.Add(this.btnYes);
            base.Controls.Add(this.lblInfo);
            this.Font = new Font("Tahoma", 9.75f);
            base.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Margin = new Padding(3, 4, 3, 4);
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "FormDisableSchedule";
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Email Responder";
            base.Load += new EventHandler(this.FormDisableSchedule_Load);
            base.FormClosed += new FormClosedEventHandler(this.FormDisableSchedule_FormClosed);
            ((ISupportInitialize)this.pictureBox1).EndInit();
            base.ResumeLayout(false);
        }

        public static DialogResult ShowInstance(EMode eMode)
        {
            return ShowInstance(eMode, null);
        }

        public static DialogResult ShowInstance(EMode eMode, IWin32Window owner)
        {
            // A second request while the dialog is open only brings it forward and reports No.
            if (m_frmInstance != null)
            {
                m_frmInstance.Activate();
                return System.Windows.Forms.DialogResult.No;
            }
            m_frmInstance = new FormDisableSchedule(eMode);
            if (owner == null)
            {
                return m_frmInstance.ShowDialog();
            }
            return m_frmInstance.ShowDialog(owner);
        }

        public static FormDisableSchedule Instance
        {
            get
            {
                return m_frmInstance;
            }
        }

        /// <summary>
        /// Only 1 and 2 are handled by the constructor; any other value triggers its assertion.
        /// </summary>
        public enum EMode
        {
            DisableAutoRules = 1,
            DisableStatuses = 2
        }
    }
}
