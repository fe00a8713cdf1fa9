/*
 * Collects the senders whose mail the auto-forward rule applies to: either any sender, or a
 * comma-separated list of e-mail addresses and domains typed in or picked from the address book.
 * The constructor loads the rule's current senders into the text box only. The senders dictionary
 * is filled later by the Validating handler, which parses that text. Finish then copies the
 * dictionary's contacts into the rule, so the text must have passed validation on a visible page
 * before Finish runs.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using FendeLio;
using FendeLio.Contacts;

namespace ERService.Gui.Internal
{
    public class AutofwdWizardPage0 : AutofwdWizardPageBase
    {
        private static readonly char[] senderSep = new char[] { ',' };

        /// <summary>
        /// Parsed senders keyed by their trimmed address text, so the same address typed twice is
        /// stored once; rebuilt from scratch on every validation.
        /// </summary>
        private Dictionary<string, Contact> senders;

        private IContainer components = null;
        private StepLabel step1;
        private Label lblWelcome;
        private Label lblWelcomeTitle;
        private Label lblSender;
        private RadioButton rbAnySender;
        private RadioButton rbSenderSpecified;
        private TextBox txtSenders;
        private ToolTip toolTip;
        private AddressBookButton btnAddrBook;
        private ERLangControl ctlLang;

        #region Constructor

        /// <summary>
        /// Builds the page with no wizard and without creating any child controls.
        /// </summary>
        public AutofwdWizardPage0()
            : base(null)
        {
        }

        public AutofwdWizardPage0(FormAutofwdWizard wizard)
            : base(wizard)
        {
            InitializeComponent();

            toolTip.SetToolTip(txtSenders, ctlLang["SenderTooltip"]);

            // With no rule, the designer default (specific senders checked) is kept.
            if (Rule != null)
            {
                rbAnySender.Checked = Rule.AnySender;
                rbSenderSpecified.Checked = !Rule.AnySender;
                if (Rule.Senders != null && Rule.Senders.Length > 0)
                {
                    senders = new Dictionary<string, Contact>(Rule.Senders.Length);
                    // Only the text is filled here; the dictionary stays empty until
                    // txtSenders_Validating parses this text.
                    txtSenders.Text = Rule.SendersString(", ", true);
                }
                else
                    senders = new Dictionary<string, Contact>(5);
            }
            else
                senders = new Dictionary<string, Contact>(5);

            btnAddrBook.GotContactsEvent += new AddressBookButton.GotContacts(btnAddrBook_GotContactsEvent);
            // Must run after the radio buttons are set so the text box and address-book button
            // match the chosen mode.
            ResetGuiState();
        }

        #endregion

        public override int CurrentPageID
        {
            get { return 0; }
        }

        private void ResetGuiState()
        {
            txtSenders.Enabled = rbSenderSpecified.Checked;
            btnAddrBook.Enabled = rbSenderSpecified.Checked;
        }


        public override void RefreshPage(WizardPageBase previousPage)
        {
            if (rbSenderSpecified.Checked)
                txtSenders.Focus();
            base.RefreshPage(previousPage);
        }

        #region Control changed events

        /// <summary>
        /// Fires when either radio button changes, since the two form a pair. Switching to any
        /// sender drops a pending error. Switching back re-runs validation only if text exists, so
        /// an empty box gets no error until the user leaves it.
        /// </summary>
        private void rbSenderSpecified_CheckedChanged(object sender, System.EventArgs e)
        {
            ResetGuiState();
            if (rbAnySender.Checked)
                errorProv.Clear();
            else
            {
                if (!string.IsNullOrEmpty(txtSenders.Text))
                    ValidateChildren();
            }
        }

        private void btnAddrBook_GotContactsEvent()
        {
            ERStringList senders = new ERStringList(", ");
            foreach (Contact contact in btnAddrBook.Contacts)
            {
                senders.Append(contact.EAddress);
            }
            txtSenders.Text = senders.ToString();
            rbSenderSpecified.Checked = true;
            rbAnySender.Checked = false;
            ResetGuiState();
        }
        #endregion

        #region Finishing
        /// <summary>
        /// Uses the dictionary from the last validation. Its values are copied in the dictionary's
        /// enumeration order, and the count can be zero when any sender was chosen.
        /// </summary>
        public override void Finish()
        {
            Rule.AnySender = rbAnySender.Checked;
            Contact[] tmpSenders = new Contact[senders.Count];
            int i = 0;
            foreach (Contact contact in senders.Values)
            {
                tmpSenders[i] = contact;
                i++;
            }
            Rule.Senders = tmpSenders;
        }
        #endregion


        private void txtSenders_Validating(object sender, CancelEventArgs e)
        {
            if (Visible)
            {
                string senderStr = txtSenders.Text;
                string error = null;

                senders.Clear();
                if (string.IsNullOrEmpty(senderStr))
                    error = ctlLang["Error_NoSenders"];
                else
                {
                    string[] senders2 = senderStr.Split(senderSep, System.StringSplitOptions.RemoveEmptyEntries);
                    string address;
                    foreach (string sender2 in senders2)
                    {
                        address = sender2.Trim();
                        if (!this.senders.ContainsKey(address))
                        {
                            if (Contact.IsEmailValid(address))
                                this.senders.Add(address, new Contact(address));
                            else if (DomainContact.IsDomainValid(address))
                                this.senders.Add(address, new DomainContact(address));
                            else
                            {
                                error = string.Format(ctlLang["Error_InvalidSender"], address);
                                break;
                            }
                        }
                    }
                }
                if (string.IsNullOrEmpty(error) || rbAnySender.Checked)
                {
                    e.Cancel = false;
                    errorProv.Clear();
                }
                else
                {
                    e.Cancel = true;
                    errorProv.SetError(txtSenders, error);
                }
            }
        }
        /// <summary>
        /// Disposes the address-book button explicitly before the base disposal.
        /// </summary>
        public override void Dispose()
        {
            btnAddrBook.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// The component container holds the tooltip.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AutofwdWizardPage0));
            step1 = new StepLabel();
            lblWelcome = new Label();
            lblWelcomeTitle = new Label();
            lblSender = new Label();
            rbAnySender = new RadioButton();
            rbSenderSpecified = new RadioButton();
            txtSenders = new TextBox();
            btnAddrBook = new AddressBookButton();
            toolTip = new ToolTip(components);
            ctlLang = new ERLangControl();
            ((ISupportInitialize)errorProv).BeginInit();
            SuspendLayout();
            // 
            // step1
            // 
            resources.ApplyResources(step1, "step1");
            step1.BackColor = Color.Transparent;
            step1.Name = "step1";
            step1.StepNo = 1;
            step1.StepText = "Specify sender of forwarding e-mail";
            // 
            // lblWelcome
            // 
            resources.ApplyResources(lblWelcome, "lblWelcome");
            lblWelcome.Name = "lblWelcome";
            // 
            // lblWelcomeTitle
            // 
            resources.ApplyResources(lblWelcomeTitle, "lblWelcomeTitle");
            lblWelcomeTitle.Name = "lblWelcomeTitle";
            // 
            // lblSender
            // 
            resources.ApplyResources(lblSender, "lblSender");
            lblSender.Name = "lblSender";
            // 
            // rbAnySender
            // 
            resources.ApplyResources(rbAnySender, "rbAnySender");
            rbAnySender.CausesValidation = false;
            rbAnySender.Name = "rbAnySender";
            rbAnySender.UseVisualStyleBackColor = true;
            // 
            // rbSenderSpecified
            // 
            resources.ApplyResources(rbSenderSpecified, "rbSenderSpecified");
            rbSenderSpecified.Checked = true;
            rbSenderSpecified.Name = "rbSenderSpecified";
            rbSenderSpecified.TabStop = true;
            rbSenderSpecified.UseVisualStyleBackColor = true;
            rbSenderSpecified.CheckedChanged += new System.EventHandler(rbSenderSpecified_CheckedChanged);
            // 
            // txtSenders
            // 
            resources.ApplyResources(txtSenders, "txtSenders");
            txtSenders.Name = "txtSenders";
            txtSenders.Validating += new CancelEventHandler(txtSenders_Validating);
            // 
            // btnAddrBook
            // 
            btnAddrBook.AddrBookToLabel = "Choose";
            btnAddrBook.Available = false;
            btnAddrBook.CausesValidation = false;
            btnAddrBook.EnabledIfAvailable = true;
            resources.ApplyResources(btnAddrBook, "btnAddrBook");
            btnAddrBook.Name = "btnAddrBook";
            btnAddrBook.UseVisualStyleBackColor = false;
            // 
            // toolTip
            // 
            toolTip.AutoPopDelay = 10000;
            toolTip.InitialDelay = 500;
            toolTip.IsBalloon = true;
            toolTip.ReshowDelay = 100;
            // 
            // ctlLang
            // 
            ctlLang.BackColor = Color.White;
            resources.ApplyResources(ctlLang, "ctlLang");
            ctlLang.Name = "ctlLang";
            ctlLang.TextOffset = new Point(0, 0);
            ctlLang.UnparsedTexts = (List<string>)resources.GetObject("ctlLang.UnparsedTexts");
            // 
            // AutofwdWizardPage0
            // 
            resources.ApplyResources(this, "$this");
            Controls.Add(ctlLang);
            Controls.Add(btnAddrBook);
            Controls.Add(txtSenders);
            Controls.Add(rbSenderSpecified);
            Controls.Add(rbAnySender);
            Controls.Add(lblSender);
            Controls.Add(lblWelcomeTitle);
            Controls.Add(lblWelcome);
            Controls.Add(step1);
            Name = "AutofwdWizardPage0";
            Controls.SetChildIndex(step1, 0);
            Controls.SetChildIndex(lblWelcome, 0);
            Controls.SetChildIndex(lblWelcomeTitle, 0);
            Controls.SetChildIndex(lblSender, 0);
            Controls.SetChildIndex(rbAnySender, 0);
            Controls.SetChildIndex(rbSenderSpecified, 0);
            Controls.SetChildIndex(txtSenders, 0);
            Controls.SetChildIndex(btnAddrBook, 0);
            Controls.SetChildIndex(ctlLang, 0);
            ((ISupportInitialize)errorProv).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
