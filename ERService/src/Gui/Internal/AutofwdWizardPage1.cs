/*
 * A wizard page lets the user choose, with three radio buttons, whether forwarded messages go to a
 * plain address, a mobile phone or a pager. When it is built with a wizard, it preselects a button
 * by looking up the current rule's recipient domain, first in the mobile provider store and then
 * in the pager store. The choice is read back through SelectedRecipientType. NextPage uses it to
 * decide whether the phone details page is shown, and the phone details page reads it through
 * GetPage(1) to pick its carrier list.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using FendeLio.Contacts;

namespace ERService.Gui.Internal
{
    /// <summary>
    /// Second page of the wizard. It selects whether the recipient is a plain e-mail address, a
    /// mobile phone, or a pager.
    /// </summary>
    public class AutofwdWizardPage1 : AutofwdWizardPageBase
    {
        /// <summary>
        /// The numeric values match the radio button order on the page.
        /// </summary>
        public enum RecipientType
        {
            Email = 0,
            Mobile = 1,
            Pager = 2,
            /// <summary>
            /// Account shares the value 0 with Email, so the setter treats it as Email and the
            /// getter never returns it as a distinct value.
            /// </summary>
            Account = Email
        }

        private IContainer components = null;
        private StepLabel step2;
        private Label lblForward;
        private RadioButton rbEmail;
        private RadioButton rbPager;
        private RadioButton rbMobile;

        #region Constructor
        /// <summary>
        /// This constructor skips InitializeComponent, so the radio button fields stay null.
        /// </summary>
        public AutofwdWizardPage1()
            : base(null)
        {
        }

        public AutofwdWizardPage1(FormAutofwdWizard wizard)
            : base(wizard)
        {
            // The controls must exist before the preselection below, because the
            // SelectedRecipientType setter writes to the radio buttons.
            InitializeComponent();

            // The type is inferred from the recipient's domain, with mobile gateways checked
            // before pager gateways. An address that cannot be split, or whose domain is unknown,
            // falls back to Email.
            if (Rule != null && Rule.Recipient != null)
            {
                string[] emailParts = Contact.SplitEmailAddress(Rule.Recipient.EAddress);
                if (emailParts == null)
                    SelectedRecipientType = RecipientType.Email;
                else
                {
                    // Index 1 is the part after "@", and the phone details page reads index 0 of
                    // the same split as the phone number.
                    string domain = emailParts[1];
                    if (MobileProviders.GetByDomain(domain) != null)
                        SelectedRecipientType = RecipientType.Mobile;
                    else if (PagerProviders.GetByDomain (domain) != null)
                        SelectedRecipientType = RecipientType.Pager;
                    else
                        SelectedRecipientType = RecipientType.Email;
                }
            }
        }
        #endregion

        public override int CurrentPageID
        {
            get { return 1; }
        }

        /// <summary>
        /// A plain e-mail recipient needs no phone or carrier details, so this skips page 2 and
        /// goes straight to page 3.
        /// </summary>
        public override WizardPageBase NextPage
        {
            get
            {
                if (SelectedRecipientType == RecipientType.Email)
                    return GetPage(3); // BodyPage
                else
                    return base.NextPage;
            }
        }

        /// <summary>
        /// If no button is checked, the getter reports Email.
        /// </summary>
        public RecipientType SelectedRecipientType
        {
            get
            {
                // Mobile is tested before Pager, so if both were checked the result would be
                // Mobile, and rbEmail itself is never read.
                if (rbMobile.Checked)
                    return RecipientType.Mobile;
                else if (rbPager.Checked)
                    return RecipientType.Pager;
                else
                    return RecipientType.Email;
            }
            set
            {
                switch (value)
                {
                    case RecipientType.Email:
                        rbEmail.Checked = true;
                        rbMobile.Checked = false;
                        rbPager.Checked = false;
                        break;
                    case RecipientType.Mobile:
                        rbEmail.Checked = false;
                        rbMobile.Checked = true;
                        rbPager.Checked = false;
                        break;
                    case RecipientType.Pager:
                        rbEmail.Checked = false;
                        rbMobile.Checked = false;
                        rbPager.Checked = true;
                        break;
                    // Any value outside the enum unchecks all three buttons, although the getter
                    // will still read the result as Email.
                    default:
                        rbEmail.Checked = false;
                        rbMobile.Checked = false;
                        rbPager.Checked = false;
                        break;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The components container is disposed only when disposing is true, that is on an
            // explicit Dispose call and not during finalization.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// rbEmail starts checked, so a page whose constructor finds no rule or recipient shows
        /// Email.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AutofwdWizardPage1));
            step2 = new StepLabel();
            lblForward = new Label();
            rbEmail = new RadioButton();
            rbPager = new RadioButton();
            rbMobile = new RadioButton();
            ((ISupportInitialize)errorProv).BeginInit();
            SuspendLayout();
            // 
            // step2
            // 
            resources.ApplyResources(step2, "step2");
            step2.BackColor = Color.Transparent;
            step2.Name = "step2";
            step2.StepNo = 2;
            step2.StepText = "Select the type of the recipient";
            // 
            // lblForward
            // 
            resources.ApplyResources(lblForward, "lblForward");
            lblForward.Name = "lblForward";
            // 
            // rbEmail
            // 
            resources.ApplyResources(rbEmail, "rbEmail");
            rbEmail.Checked = true;
            rbEmail.Name = "rbEmail";
            rbEmail.TabStop = true;
            rbEmail.UseVisualStyleBackColor = true;
            // 
            // rbPager
            // 
            resources.ApplyResources(rbPager, "rbPager");
            rbPager.Name = "rbPager";
            rbPager.UseVisualStyleBackColor = true;
            // 
            // rbMobile
            // 
            resources.ApplyResources(rbMobile, "rbMobile");
            rbMobile.Name = "rbMobile";
            rbMobile.UseVisualStyleBackColor = true;
            // 
            // AutofwdWizardPage1
            // 
            resources.ApplyResources(this, "$this");
            Controls.Add(rbMobile);
            Controls.Add(rbPager);
            Controls.Add(rbEmail);
            Controls.Add(lblForward);
            Controls.Add(step2);
            Name = "AutofwdWizardPage1";
            Controls.SetChildIndex(step2, 0);
            Controls.SetChildIndex(lblForward, 0);
            Controls.SetChildIndex(rbEmail, 0);
            Controls.SetChildIndex(rbPager, 0);
            Controls.SetChildIndex(rbMobile, 0);
            ((ISupportInitialize)errorProv).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
