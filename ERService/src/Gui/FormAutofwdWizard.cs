/*
 * Hosts the four-page autoforward wizard. The base class is sized for four pages, InitializePages
 * gives each slot a page that holds this form, and the first page is shown once the form appears.
 * The pages share the rule through Rule, and can reach the mobile and pager provider stores in the
 * application settings.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using FendeLio;
using FendeLio.AddinComm;
using FendeLio.Application;
using FendeLio.Contacts;
using FendeLio.Messages;
using FendeLio.PagerMobile;
using FendeLio.Settings;
using FendeLio.Statuses;
using ERService.Gui.Internal;

namespace ERService.Gui
{
	public class FormAutofwdWizard : BaseWizardForm
	{
		private AutofwdRule rule;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Chains to the rule constructor with null, so the pages are built before the fresh rule
		/// is assigned here.
		/// </summary>
		public FormAutofwdWizard()
			: this(null)
		{
			this.rule = new AutofwdRule();
		}

		public FormAutofwdWizard(AutofwdRule rule)
			: base(4)
		{
			this.InitializeComponent();
			this.rule = rule;
			this.InitializePages();
			Globals.Lang.LocalizeForm(this);
		}

        public override void InitializePages()
        {
			pages[0] = new AutofwdWizardPage0(this);
			pages[1] = new AutofwdWizardPage1(this);
			pages[2] = new AutofwdWizardPage2(this);
			pages[3] = new AutofwdWizardPage3(this);
			base.InitializePages();
		}

		private void FormAutofwdWizard_Shown(object sender, EventArgs e)
		{
			ShowPage(this[0], true);
		}

		public AutofwdRule Rule
		{
			get
			{
				return this.rule;
			}
			set
			{
				this.rule = value;
			}
		}

		public ProviderStore MobileProviders
		{
			get
			{
				return FendeLioApp.Instance.Settings.MobileProviders;
			}
		}

		public ProviderStore PagerProviders
		{
			get
			{
				return FendeLioApp.Instance.Settings.PagerProviders;
			}
		}

		private void btnHelp_Click(object sender, EventArgs e)
		{
			// Page ids 0 to 3 map to help anchors 3, 4, 8 and 5. Any other id, or no current page,
			// keeps 2; for example, page id 2 opens Autoforward.htm#a8.
			int page = 2;
			if (CurrentPage != null)
			{
				switch (CurrentPage.CurrentPageID)
				{
				case 0:
					page = 3;
					break;
				case 1:
					page = 4;
					break;
				case 2:
					page = 8;
					break;
				case 3:
					page = 5;
					break;
				}
			}
			ERUtils.ShowHelp(this, string.Format("Autoforward.htm#a{0}", page));
		}

        protected override void Dispose(bool disposing)
        {
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormAutofwdWizard));
            this.SuspendLayout();
            // 
            // btnHelp
            // 
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // FormAutofwdWizard
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "FormAutofwdWizard";
            this.Shown += new System.EventHandler(this.FormAutofwdWizard_Shown);
            this.ResumeLayout(false);

		}
	}
}
