/*
 * Builds the e-mail address of a mobile phone or pager that receives forwarded mail: the digits of
 * a typed phone number, then "@", then the domain of a provider chosen from a list. On each
 * display, the page reads the recipient type chosen on wizard page 1 and picks either the mobile
 * or the pager provider store. It refills the provider list only when that type has changed. Users
 * can add custom providers to the active store and remove them again; standard providers cannot be
 * removed. Validation accepts the page only when Email yields a valid address.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using FendeLio;
using FendeLio.Contacts;
using FendeLio.PagerMobile;

namespace ERService.Gui.Internal
{
    public class AutofwdWizardPage2 : AutofwdWizardPageBase
    {
        /// <summary>
        /// Tracks which provider store is active. RefreshPage compares it with its previous value
        /// to decide whether the combo box must be refilled.
        /// </summary>
        private ProviderType provType = 0;

        private IContainer components = null;
        private StepLabel stepPhoneNo;
        private Label lblPhoneNo;
        private TextBox txtPhoneNo;
        private Label lblProvider;
        private ComboBox cbProviders;
        private Button btnAdd;
        private Button btnRemove;
        private ERLangControl ctlLang;

        #region Constructor
        public AutofwdWizardPage2()
            : base(null)
        {
        }

        public AutofwdWizardPage2(FormAutofwdWizard wizard)
            : base(wizard)
        {
            // The combo box is still empty here. Only the phone text is restored; the provider is
            // selected later in RefreshPage once the provider type is known.
            InitializeComponent();

            if (Rule != null && Rule.Recipient != null)
                FillFieldsByEmail(Rule.Recipient.EAddress, true);
        }
        #endregion

        public override int CurrentPageID
        {
            get { return 2; }
        }

        public override void RefreshPage(WizardPageBase previousPage)
        {
            AutofwdWizardPage1 page1 = GetPage(1) as AutofwdWizardPage1;

            ProviderType old = provType;
            // Recipient types other than mobile and pager leave the previous provider type in
            // place.
            switch (page1.SelectedRecipientType)
            {
                case AutofwdWizardPage1.RecipientType.Mobile:
                    provType = ProviderType.Mobile;
                    break;
                case AutofwdWizardPage1.RecipientType.Pager:
                    provType = ProviderType.Pager;
                    break;
                default:
                    break;
            }

            if (old != provType)
            {
                cbProviders.Items.Clear();
                foreach (Provider provider in ActiveProviders)
                    cbProviders.Items.Add(provider);

                // The phone text is kept (false) so a refresh does not overwrite what the user
                // typed; only the provider is re-matched to the rule's domain.
                if (Rule != null && Rule.Recipient != null)
                    FillFieldsByEmail(Rule.Recipient.EAddress, false);
                else
                    cbProviders.SelectedIndex = 0;
            }

            txtPhoneNo.Focus();
            base.RefreshPage(previousPage);
        }


        /// <summary>
        /// The split parts are used as the local part and the domain. When the address is empty or
        /// cannot be split, the first provider is selected if the list has any.
        /// </summary>
        private void FillFieldsByEmail(string email, bool fillPhoneNo)
        {
            if (!string.IsNullOrEmpty(email))
            {
                string[] parts = FendeLio.Contacts.Contact.SplitEmailAddress(email);
                if (parts != null)
                {
                    if (fillPhoneNo)
                        txtPhoneNo.Text = parts[0];
                    SelectProviderByDomain(parts[1]);
                    return;
                }
            }
            if (cbProviders.Items.Count > 0)
                cbProviders.SelectedIndex = 0;
        }

        /// <summary>
        /// Falls back to the first provider when no provider in the active store has this domain.
        /// </summary>
        private void SelectProviderByDomain(string domain)
        {
            if (provType != ProviderType.Undefined)
            {
                Provider provider = ActiveProviders.GetByDomain(domain);
                if (provider != null)
                    cbProviders.SelectedItem = provider;
                else
                    cbProviders.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Keeps only digit characters, so "+1 (555) 010-0100" becomes "15550100100". Returns an
        /// empty string for empty input or input with no digits.
        /// </summary>
        private string Phone2EmailLocalPart(string phone)
        {
            if (!string.IsNullOrEmpty(phone))
            {
                StringBuilder sb = new StringBuilder(phone.Length);
                foreach (char c in phone)
                {
                    if (char.IsDigit(c))
                        sb.Append(c);
                }
                return sb.ToString();
            }
            return string.Empty;
        }

        public string Email
        {
            get
            {
                string account = txtPhoneNo.Text;
                Provider provider = cbProviders.SelectedItem as Provider;
                string atPart = Phone2EmailLocalPart(account);

                if (string.IsNullOrEmpty(atPart))
                    return string.Empty;

                atPart = string.Format("{0}@{1}", atPart, provider.Domain);
                if (Contact.IsEmailValid(atPart))
                    return atPart;
                else
                    return null;
            }
        }

        /// <summary>
        /// Returns null for any provider type other than mobile or pager.
        /// </summary>
        public ProviderStore ActiveProviders
        {
            get
            {
                switch (provType)
                {
                    case ProviderType.Mobile:
                        return MobileProviders;
                    case ProviderType.Pager:
                        return PagerProviders;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Null is checked first, so an invalid address and a missing number get separate messages.
        /// </summary>
        private void txtPhoneNo_Validating(object sender, CancelEventArgs e)
        {
            if (Visible)
            {
                string phone = Email;
                if (phone == null)
                {
                    e.Cancel = true;
                    errorProv.SetError(txtPhoneNo, ctlLang["Error_InvalidPhoneNo"]);
                }
                else if (phone == string.Empty)
                {
                    e.Cancel = true;
                    errorProv.SetError(txtPhoneNo, ctlLang["Error_NoPhoneNo"]);
                }
                else
                {
                    e.Cancel = false;
                    errorProv.Clear();
                }
            }
        }

        /// <summary>
        /// The new provider is added to both the store and the sorted combo box, then selected by
        /// reference.
        /// </summary>
        private void btnAdd_Click(object sender, System.EventArgs e)
        {
            FormAddProvider form = new FormAddProvider(ActiveProviders);
            if (form.ShowDialog() == DialogResult.OK)
            {
                ActiveProviders.Add(form.Result);
                cbProviders.Items.Add(form.Result);
                cbProviders.SelectedItem = form.Result;
            }
        }

        /// <summary>
        /// Standard providers stay, and after a removal the first remaining entry is selected.
        /// </summary>
        private void btnRemove_Click(object sender, System.EventArgs e)
        {
            Provider provider = (Provider)cbProviders.SelectedItem;
            if (provider != null && !provider.IsStandard())
            {
                ActiveProviders.Remove(provider);
                cbProviders.Items.Remove(provider);
                cbProviders.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Remove is enabled only for a selected provider that is not standard.
        /// </summary>
        private void cbProviders_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            btnRemove.Enabled = cbProviders.SelectedItem != null && !(cbProviders.SelectedItem as Provider).IsStandard();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AutofwdWizardPage2));
            stepPhoneNo = new StepLabel();
            lblPhoneNo = new Label();
            txtPhoneNo = new TextBox();
            lblProvider = new Label();
            cbProviders = new ComboBox();
            btnAdd = new Button();
            btnRemove = new Button();
            ctlLang = new ERLangControl();
            ((ISupportInitialize)errorProv).BeginInit();
            SuspendLayout();
            // 
            // stepPhoneNo
            // 
            resources.ApplyResources(stepPhoneNo, "stepPhoneNo");
            stepPhoneNo.BackColor = Color.Transparent;
            stepPhoneNo.Name = "stepPhoneNo";
            stepPhoneNo.StepText = "Specify recipient phone (pager) details";
            // 
            // lblPhoneNo
            // 
            resources.ApplyResources(lblPhoneNo, "lblPhoneNo");
            lblPhoneNo.Name = "lblPhoneNo";
            // 
            // txtPhoneNo
            // 
            resources.ApplyResources(txtPhoneNo, "txtPhoneNo");
            txtPhoneNo.Name = "txtPhoneNo";
            txtPhoneNo.Validating += new CancelEventHandler(txtPhoneNo_Validating);
            // 
            // lblProvider
            // 
            resources.ApplyResources(lblProvider, "lblProvider");
            lblProvider.Name = "lblProvider";
            // 
            // cbProviders
            // 
            cbProviders.CausesValidation = false;
            cbProviders.DropDownStyle = ComboBoxStyle.DropDownList;
            cbProviders.FormattingEnabled = true;
            resources.ApplyResources(cbProviders, "cbProviders");
            cbProviders.Name = "cbProviders";
            cbProviders.Sorted = true;
            cbProviders.SelectedIndexChanged += new System.EventHandler(cbProviders_SelectedIndexChanged);
            // 
            // btnAdd
            // 
            btnAdd.BackColor = SystemColors.Control;
            btnAdd.CausesValidation = false;
            resources.ApplyResources(btnAdd, "btnAdd");
            btnAdd.Name = "btnAdd";
            btnAdd.UseVisualStyleBackColor = false;
            btnAdd.Click += new System.EventHandler(btnAdd_Click);
            // 
            // btnRemove
            // 
            btnRemove.BackColor = SystemColors.Control;
            btnRemove.CausesValidation = false;
            resources.ApplyResources(btnRemove, "btnRemove");
            btnRemove.Name = "btnRemove";
            btnRemove.UseVisualStyleBackColor = false;
            btnRemove.Click += new System.EventHandler(btnRemove_Click);
            // 
            // ctlLang
            // 
            ctlLang.BackColor = Color.White;
            resources.ApplyResources(ctlLang, "ctlLang");
            ctlLang.Name = "ctlLang";
            ctlLang.TextOffset = new Point(0, 0);
            ctlLang.UnparsedTexts = (List<string>)resources.GetObject("ctlLang.UnparsedTexts");
            // 
            // AutofwdWizardPage2
            // 
            resources.ApplyResources(this, "$this");
            Controls.Add(ctlLang);
            Controls.Add(btnRemove);
            Controls.Add(btnAdd);
            Controls.Add(cbProviders);
            Controls.Add(lblProvider);
            Controls.Add(txtPhoneNo);
            Controls.Add(lblPhoneNo);
            Controls.Add(stepPhoneNo);
            Name = "AutofwdWizardPage2";
            Controls.SetChildIndex(stepPhoneNo, 0);
            Controls.SetChildIndex(lblPhoneNo, 0);
            Controls.SetChildIndex(txtPhoneNo, 0);
            Controls.SetChildIndex(lblProvider, 0);
            Controls.SetChildIndex(cbProviders, 0);
            Controls.SetChildIndex(btnAdd, 0);
            Controls.SetChildIndex(btnRemove, 0);
            Controls.SetChildIndex(ctlLang, 0);
            ((ISupportInitialize)errorProv).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
