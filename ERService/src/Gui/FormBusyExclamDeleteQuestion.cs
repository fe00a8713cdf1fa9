/*
 * Asks the user, at most once per process, whether to delete the status named "Busy!". Start posts
 * to the STA invoker thread, which arms a three-second timer only when the flag is clear and the
 * status exists. The tick disposes the timer, checks the status again and shows the form. Delete
 * removes the status from its store and Keep leaves it; both close the form, and the static inst
 * field holds the open form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using FendeLio;
using FendeLio.Application;
using FendeLio.Settings;
using FendeLio.Statuses;

namespace ERService.Gui
{
	public class FormBusyExclamDeleteQuestion : FormBase
	{
        private System.ComponentModel.IContainer components;
        private static Timer timer = null;
        private static FormBusyExclamDeleteQuestion inst = null;
        private Button btnDelete;
        private Button btnKeep;
        private Label lblIcon;
        private Label lblText;
        private Label lblText2;

        /// <summary>
        /// Set before the timer starts, so later Start calls do nothing even if the form ends up
        /// not being shown.
        /// </summary>
        public static bool FormWasShown = false;
        public static FormBusyExclamDeleteQuestion Instance
        {
            get { return inst; }
        }

        private FormBusyExclamDeleteQuestion()
        {
            this.InitializeComponent();
            this.lblIcon.Image = SystemIcons.Question.ToBitmap();
            Globals.Lang.LocalizeForm(this);
        }

        /// <summary>
        /// Shows the form at once, skipping both the once-only flag and the status check.
        /// </summary>
        public static void DebugShow()
        {
            inst = new FormBusyExclamDeleteQuestion();
            inst.Show();
        }

        public static void Start()
        {
            STAInvoker.Instance.BeginInvoke(new STAInvoker.SimpleDelegate(StartInternal));
        }

        private static void StartInternal()
        {
            if (!FormWasShown && AffectedStatus != null)
            {
                FormWasShown = true;
                timer = new Timer();
                timer.Interval = 3000;
                timer.Tick += new EventHandler(timer_Tick);
                timer.Start();
            }
        }

        /// <summary>
        /// Null unless the application is fully ready, the settings loaded successfully and a
        /// status named "Busy!" is found.
        /// </summary>
        public static StatusItem AffectedStatus
        {
            get
            {
                FendeLioApp app = FendeLioApp.Instance;
                SettingStore settings = app.Settings;
                StatusItem st = null;

                if (app.IsFullyReady() &&
                    settings != null &&
                    settings.Flag == SettingStoreFlags.LoadedSuccessfuly)
                {
                    // Find the status named "Busy!" if it exists
                    st = app.Statuses.FindItem("Busy!");
                    if (st != null)
                    {
                        return st;
                    }
                }
                return null;
            }
        }

        private static void timer_Tick(object sender, EventArgs e)
        {
            // The timer fires once: it is stopped and disposed, and then the status is checked
            // again, because it may have been removed during the three seconds.
            timer.Stop();
            timer.Dispose();
            timer = null;
            if (AffectedStatus != null)
            {
                inst = new FormBusyExclamDeleteQuestion();
                inst.Show();
            }
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            // Looks the status up again rather than keeping the one from the tick, and closes with
            // Yes even if the status is already gone.
            StatusItem st = FormBusyExclamDeleteQuestion.AffectedStatus;
            if (st != null)
            {
                st.RemoveFromStore();
            }
            this.DialogResult = DialogResult.Yes;
            this.Close();
        }

        private void btnKeep_Click(object sender, EventArgs e)
        {
            // Clicking first sets the form's result to the designer's Cancel, and then this
            // handler overrides it with No before closing.
            this.DialogResult = DialogResult.No;
            this.Close();
        }

        private void BusyExclamDeleteQuestion_VisibleChanged(object sender, EventArgs e)
        {
            if (!this.Visible)
            {
                this.Dispose();
                inst = null;
            }
        }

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormBusyExclamDeleteQuestion));
            this.btnDelete = new System.Windows.Forms.Button();
            this.btnKeep = new System.Windows.Forms.Button();
            this.lblIcon = new System.Windows.Forms.Label();
            this.lblText = new System.Windows.Forms.Label();
            this.lblText2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnDelete
            // 
            resources.ApplyResources(this.btnDelete, "btnDelete");
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // btnKeep
            // 
            this.btnKeep.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btnKeep, "btnKeep");
            this.btnKeep.Name = "btnKeep";
            this.btnKeep.UseVisualStyleBackColor = true;
            this.btnKeep.Click += new System.EventHandler(this.btnKeep_Click);
            // 
            // lblIcon
            // 
            resources.ApplyResources(this.lblIcon, "lblIcon");
            this.lblIcon.Name = "lblIcon";
            // 
            // lblText
            // 
            resources.ApplyResources(this.lblText, "lblText");
            this.lblText.Name = "lblText";
            // 
            // lblText2
            // 
            resources.ApplyResources(this.lblText2, "lblText2");
            this.lblText2.Name = "lblText2";
            // 
            // FormBusyExclamDeleteQuestion
            // 
            this.AcceptButton = this.btnDelete;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.btnKeep;
            this.Controls.Add(this.lblText2);
            this.Controls.Add(this.lblText);
            this.Controls.Add(this.lblIcon);
            this.Controls.Add(this.btnKeep);
            this.Controls.Add(this.btnDelete);
            this.Name = "FormBusyExclamDeleteQuestion";
            this.ResumeLayout(false);
		}
	}
}
