/*
 * A dialog collects a provider name and domain, checks both, and on OK builds a Provider that the
 * caller reads from Result. Each text box's Validating handler checks its own field and sets or
 * clears the shared error marker. btnOk_Click calls both handlers directly, so fields the user
 * never visited are still checked. Duplicate lookups go to the optional ProviderStore given to the
 * constructor, and all messages are read from ctlLang by key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using FendeLio;
using FendeLio.AddinComm.Messages;
using FendeLio.Application;
using FendeLio.AddinComm;
using FendeLio.PagerMobile;
using FendeLio.Contacts;

namespace ERService.Gui.Internal
{
	/// <summary>
	/// Result stays null unless OK is clicked. Duplicate checks run only when a store was passed
	/// in.
	/// </summary>
	public class FormAddProvider : FormBase
	{
		private ProviderStore store;
		private Provider result;
		private System.ComponentModel.IContainer components;
		private Label lblName;
		private TextBox txtName;
		private TextBox txtDomain;
		private Label label1;
		private Button btnHelp;
		private Button btnCancel;
		private Button btnOk;
		private ErrorProvider errorProv;
        
		ERLangControl ctlLang;

		/// <summary>
		/// Passing null leaves only the empty and domain syntax checks active.
		/// </summary>
		public FormAddProvider()
			: this(null)
		{
		}

		public FormAddProvider(ProviderStore provStore)
		{
			InitializeComponent();
			Globals.Lang.LocalizeForm(this);
			this.store = provStore;
		}

		public Provider Result
		{
			get
			{
				return this.result;
			}
		}

		private void btnOk_Click(object sender, EventArgs e)
		{
			// This is the only place Result is set. Closing or cancelling leaves it null. btnOk
			// has no DialogResult of its own, so invalid fields keep the dialog open.
			CancelEventArgs args = new CancelEventArgs();
			txtName_Validating(this.txtName, args);
			// The domain is checked only after the name passes, so at most one error mark is set
			// by a click.
			if (!args.Cancel)
			{
				txtDomain_Validating(this.txtDomain, args);
			}
			if (args.Cancel)
			{
				return;
			}
			// Texts are used as typed, so a name of only spaces passes the empty check.
			this.result = new Provider(this.txtName.Text, this.txtDomain.Text);
			// Setting DialogResult closes a modal dialog and returns OK from ShowDialog.
			this.DialogResult = DialogResult.OK;
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			// Cancel and Help have CausesValidation off, so an invalid field does not keep the
			// user in the dialog.
			this.Close();
		}

		private void txtName_Validating(object sender, CancelEventArgs e)
		{
			string test = this.txtName.Text;
			string error = null;

			// An empty name is rejected before any store lookup.
			if (string.IsNullOrEmpty(test))
			{
				error = this.ctlLang["NoName"];
			}
			else if (store != null)
			{
				Provider fnd = store.GetByName(test);
				if (fnd != null)
				{
					// The message is filled with the domain of the provider that already has this
					// name.
					error = string.Format(this.ctlLang["NameAlreadyExists"], fnd.Domain);
				}
			}

			if (!string.IsNullOrEmpty(error))
			{
				// When the framework raises Validating, Cancel keeps focus in the box.
				e.Cancel = true;
				this.errorProv.SetError(this.txtName, error);
				return;
			}

			e.Cancel = false;
			// Clear removes the error marks from every control, including the domain box.
			this.errorProv.Clear();
		}

		private void txtDomain_Validating(object sender, CancelEventArgs e)
		{
			string test = this.txtDomain.Text;
			string error = null;

			// Checks run in order: empty, then syntax, then duplicate. Only a syntactically valid
			// domain is looked up in the store.
			if (string.IsNullOrEmpty(test))
			{
				error = this.ctlLang["NoDomain"];
			}
			else if (!DomainContact.IsDomainValid(test))
			{
				error = this.ctlLang["InvalidDomain"];
			}
			else if (store != null)
			{
				Provider fnd = store.GetByDomain(test);
				if (fnd != null)
				{
					// A duplicate domain reuses the NameAlreadyExists text, filled with the name
					// of the existing provider.
					error = string.Format(this.ctlLang["NameAlreadyExists"], fnd.Name);
				}
			}

			if (!string.IsNullOrEmpty(error))
			{
				e.Cancel = true;
				this.errorProv.SetError(this.txtDomain, error);
				return;
			}

			e.Cancel = false;
			// As in the name handler, this also clears any name error mark.
			this.errorProv.Clear();
		}

		private void btnHelp_Click(object sender, EventArgs e)
		{
			ERUtils.ShowHelp(this, "Autoforward.htm#a8");
		}

		protected override void Dispose(bool disposing)
		{
			// components owns the ErrorProvider, which is created with it in InitializeComponent.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Enter triggers btnOk through AcceptButton, and Esc triggers btnCancel, whose own
		/// DialogResult of Cancel closes the dialog.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormAddProvider));
            this.lblName = new System.Windows.Forms.Label();
            this.txtName = new System.Windows.Forms.TextBox();
            this.txtDomain = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btnHelp = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.errorProv = new System.Windows.Forms.ErrorProvider(this.components);
            this.ctlLang = new FendeLio.ERLangControl();
            ((System.ComponentModel.ISupportInitialize)(this.errorProv)).BeginInit();
            this.SuspendLayout();
            // 
            // lblName
            // 
            resources.ApplyResources(this.lblName, "lblName");
            this.lblName.Name = "lblName";
            // 
            // txtName
            // 
            resources.ApplyResources(this.txtName, "txtName");
            this.txtName.Name = "txtName";
            this.txtName.Validating += new System.ComponentModel.CancelEventHandler(this.txtName_Validating);
            // 
            // txtDomain
            // 
            resources.ApplyResources(this.txtDomain, "txtDomain");
            this.txtDomain.Name = "txtDomain";
            this.txtDomain.Validating += new System.ComponentModel.CancelEventHandler(this.txtDomain_Validating);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // btnHelp
            // 
            this.btnHelp.CausesValidation = false;
            resources.ApplyResources(this.btnHelp, "btnHelp");
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.UseVisualStyleBackColor = true;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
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
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.Name = "btnOk";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // errorProv
            // 
            this.errorProv.ContainerControl = this;
            // 
            // ctlLang
            // 
            this.ctlLang.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.ctlLang, "ctlLang");
            this.ctlLang.Name = "ctlLang";
            this.ctlLang.TextOffset = new System.Drawing.Point(0, 0);
            this.ctlLang.UnparsedTexts = ((System.Collections.Generic.List<string>)(resources.GetObject("ctlLang.UnparsedTexts")));
            // 
            // FormAddProvider
            // 
            this.AcceptButton = this.btnOk;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.ctlLang);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.txtDomain);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.lblName);
            this.EnsureShow = false;
            this.Name = "FormAddProvider";
            ((System.ComponentModel.ISupportInitialize)(this.errorProv)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
	}
}
