/*
 * Third page of the forward-rule wizard, which collects the recipient, a compression level, the
 * enabled flag and the attachments flag. The constructor copies these values from the existing
 * Rule. RefreshPage pulls in an address typed on page 2, or re-validates one that was kept.
 * txtRecipient_Validating turns the text into the recipient Contact, and Finish writes that
 * Contact back to the Rule along with the other settings.
 */
using System;
using System.Windows.Forms;
using FendeLio;
using FendeLio.Contacts;
using FendeLio.Messages;
using System.ComponentModel;

namespace ERService.Gui.Internal
{
    public partial class AutofwdWizardPage3 : AutofwdWizardPageBase
    {
        #region Constructors

        /// <summary>
        /// Calls the base with a null wizard and does not call InitializeComponent, so instances
        /// built this way have no child controls.
        /// </summary>
        public AutofwdWizardPage3() 
            : base(null) { }

        public AutofwdWizardPage3(FormAutofwdWizard wizard) 
            : base(wizard)
        {
            InitializeComponent();

            if (this.Rule != null)
            {
                this.cbEnable.Checked = this.Rule.Enabled;
                this.cbAttachments.Checked = this.Rule.Attachments;

                // The slider runs 0 to 3, opposite to the compression level: level 0 gives slider
                // 3 and level 3 gives slider 0. Finish applies the same "3 minus value" to convert
                // back.
                this.sliderComp.Value = 3 - (int)this.Rule.Compression.Level;

                if (this.Rule.Recipient != null)
                    this.txtRecipient.Text = this.Rule.Recipient.FullNameAndEAddress;
            }
        }

        #endregion

        #region Properties and methods

        public override int CurrentPageID
        {
            get { return 3; }
        }

        public override WizardPageBase PrevPage
        {
            get
            {
                ERService.Gui.Internal.AutofwdWizardPage1.RecipientType type = (this.GetPage(1) as ERService.Gui.Internal.AutofwdWizardPage1).SelectedRecipientType;
                // When page 1 chose the Account recipient type, Back returns straight to page 1
                // and passes over page 2.
                return (type == ERService.Gui.Internal.AutofwdWizardPage1.RecipientType.Account) ?
                        this.GetPage(1) : base.PrevPage;
            }
        }

        public override void RefreshPage(WizardPageBase previousPage)
        {
            if (previousPage.CurrentPageID == 2)
            {
                AutofwdWizardPage2 page2 = previousPage as AutofwdWizardPage2;
                this.txtRecipient.Text = page2.Email;
            }
            else
            {
                // Coming from any other page, a kept address is re-validated so the error marker
                // and the recipient field reflect it.
                if (String.IsNullOrEmpty(this.txtRecipient.Text) == false)
                    this.ValidateChildren();
            }

            this.txtRecipient.Focus();
            
            base.RefreshPage(previousPage);
        }

        public override void Finish()
        {
            this.Rule.Recipient = this.recipient;
            this.Rule.Compression = MailCompression.ConvertFrom(3 - this.sliderComp.Value);
            this.Rule.Enabled = cbEnable.Checked;
            this.Rule.Attachments = cbAttachments.Checked;
        }

        #endregion

        #region Event handlers

        private Contact recipient;
        private void txtRecipient_Validating(object sender, CancelEventArgs e)
        {
            // No check is made while the page is hidden.
            if (!this.Visible)
                return;

            if (String.IsNullOrEmpty(this.txtRecipient.Text))
            {
                e.Cancel = true;
                this.errorProv.SetError(this.txtRecipient, this.ctlLang["Error_NoRecipient"]);
                return;
            }
            string[] nameAndEmail = Contact.SplitNameAndEmail(this.txtRecipient.Text);
            if (nameAndEmail == null)
            {
                e.Cancel = true;
                this.errorProv.SetError(this.txtRecipient, this.ctlLang["Error_InvalidRecipient"]);
                return;
            }
            e.Cancel = false;
            this.errorProv.Clear();

            if (this.Rule != null)
            {
                // When the first element is empty, the contact is built from the second element
                // alone.
                if (String.IsNullOrEmpty(nameAndEmail[0]))
                    this.recipient = new Contact(nameAndEmail[1]);
                else
                    this.recipient = new Contact(nameAndEmail[0], nameAndEmail[1]);
            }
        }

        private void btnAddrBook_GotContactsEvent()
        {
            // Multi-select is off, so only the first returned contact is used.
            this.txtRecipient.Text = this.btnAddrBook.Contacts[0].FullNameAndEAddress;
        }

        #endregion
    }
}
