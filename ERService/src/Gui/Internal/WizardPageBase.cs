/*
 * Base control for the pages of a wizard. It keeps the owning BaseWizardForm, stretches a gradient
 * image behind its content, and finds neighbouring pages by asking the wizard for the page at
 * CurrentPageID plus or minus one. Subclasses override CurrentPageID and the empty hooks
 * RefreshPage, ShowingOtherPage and Finish.
 */
namespace ERService.Gui.Internal
{
	using System;
	using System.Windows.Forms;
	using System.Drawing;

	public class WizardPageBase : System.Windows.Forms.UserControl, IDisposable
	{
		private BaseWizardForm wizard;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label backGradient;

		public WizardPageBase(BaseWizardForm wizard)
		{
			InitializeComponent();

			this.wizard = wizard;

			backGradient.BackgroundImage = Properties.Resources.AutoFwdWizard_BackGradient;
			backGradient.BackgroundImageLayout = ImageLayout.Stretch;
		}

		public WizardPageBase()
			: this(null)
		{
		}

		public BaseWizardForm Wizard
		{
			get
			{				
				return wizard;
			}
		}

		public WizardPageBase GetPage(int id)
		{
			return wizard[id];
		}

		public virtual WizardPageBase NextPage
		{
			// With the default CurrentPageID of 0, this asks the wizard for page 1, and PrevPage
			// asks for page -1.
			get { return GetPage(CurrentPageID + 1); }
		}

		public virtual WizardPageBase PrevPage
		{
			get { return GetPage(CurrentPageID - 1); }
		}

		public virtual int CurrentPageID
		{
			get { return 0; }
		}

		public virtual void RefreshPage(WizardPageBase previousPage)
		{
		}

		public virtual void ShowingOtherPage(WizardPageBase nextPage)
		{
		}

		public virtual void Finish()
		{
		}

		public virtual new void Dispose()
		{
			base.Dispose();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardPageBase));
			this.backGradient = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// backGradient
			// 
			resources.ApplyResources(this.backGradient, "backGradient");
			this.backGradient.Name = "backGradient";
			// 
			// WizardPageBase
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.backGradient);
			this.Name = "WizardPageBase";
			this.ResumeLayout(false);
		}
	}
}
