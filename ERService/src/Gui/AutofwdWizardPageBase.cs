/*
 * Base page for the autofwd wizard. It keeps the owning wizard and passes Rule and the mobile and
 * pager provider stores through to it, giving null when there is no wizard. It also sets up a
 * continue label and an error provider that derived pages can use.
 */
using System.ComponentModel;
using System.Windows.Forms;
using FendeLio.Messages;
using FendeLio.PagerMobile;
using ERService.Gui.Internal;
namespace ERService.Gui
{
	public class AutofwdWizardPageBase : WizardPageBase
	{
		private FormAutofwdWizard wizard;
		private IContainer components;
		private Label lblContinue;
		protected ErrorProvider errorProv;

		/// <summary>
		/// The designer attribute only affects serialization; the label's real visibility comes
		/// from the applied resources.
		/// </summary>
		[DefaultValue(true)]
		public bool ContinueLabelVisible
		{
			get { return lblContinue.Visible; }
			set { lblContinue.Visible = value; }
		}

		/// <summary>
		/// Pages built with the parameterless constructor have no wizard, so Rule reads null and
		/// writes are ignored.
		/// </summary>
		public AutofwdRule Rule
		{
			get
			{
				if (wizard == null)
					return null;

				return wizard.Rule;
			}
			set
			{
				if (wizard != null)
					wizard.Rule = value;
			}
		}

		public ProviderStore MobileProviders
		{
			get
			{
				if (wizard == null)
					return null;
				return wizard.MobileProviders;
			}
		}

		public ProviderStore PagerProviders
		{
			get
			{
				if (wizard == null)
					return null;
				return wizard.PagerProviders;
			}
		}

		public AutofwdWizardPageBase(FormAutofwdWizard wizard)
			: base((BaseWizardForm)wizard)
		{
			this.wizard = wizard;
			InitializeComponent();
		}

		/// <summary>
		/// Parameterless constructor for the forms designer; passes a null wizard to the base.
		/// </summary>
		public AutofwdWizardPageBase()
			: this(null)
		{
		}

		protected override void Dispose(bool disposing)
		{
			// The container owns errorProv, so disposing it also disposes the error provider.
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(AutofwdWizardPageBase));
			this.lblContinue = new Label();
			this.errorProv = new ErrorProvider(this.components);
			((ISupportInitialize)this.errorProv).BeginInit();
			this.SuspendLayout();
			// 
			// lblContinue
			// 
			resources.ApplyResources(this.lblContinue, "lblContinue");
			this.lblContinue.Name = "lblContinue";
			// 
			// errorProv
			// 
			this.errorProv.ContainerControl = this;
			// 
			// AutofwdWizardPageBase
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.lblContinue);
			this.Name = "AutofwdWizardPageBase";
			this.Controls.SetChildIndex(this.lblContinue, 0);
			((ISupportInitialize)this.errorProv).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
