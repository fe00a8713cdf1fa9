/*
 * Dialog that asks for one filter value. In Accounts mode it offers, in a combo box, the SMTP
 * addresses of the mail accounts in the current Outlook profile; in any other mode it shows a free
 * text box. The optional validator delegate checks whichever control is shown as that control
 * loses focus. The OK handler copies that control's text into Result before closing.
 */
using System;
using System.Windows.Forms;
using FendeLio;

namespace ERService.Gui.Internal
{
	public partial class FormInputFilter : FormBase
	{
		private const string dbgMODULENAME = "FormInputFilter";
		#region Constructors
		
		/// <summary>
		/// Defaults to Accounts mode with no validator, so any input is accepted.
		/// </summary>
		public FormInputFilter()
                :this(CtlFilter.Mode.Accounts, null)
		{
		}

        public FormInputFilter(CtlFilter.Mode nMode, ERService.Gui.FilterNewValueValidator oValidator)
		{

			InitializeComponent();
            Globals.Lang.LocalizeForm(this);

			// Set after InitializeComponent and localization, because the setter fills the
			// captions and, in Accounts mode, loads the combo box.
			FilterMode = nMode;	
		    m_oValidator = oValidator;
		}

		#endregion

		#region Properties

        private CtlFilter.Mode m_nMode;
        public CtlFilter.Mode FilterMode
		{
		  get{ return m_nMode;}
		  set
		  {
				m_nMode = value;
				if(m_nMode == CtlFilter.Mode.Accounts)
				{
					Text = ctlLang["Account_Caption"];
					lblDesc.Text = ctlLang["Account_Desc"];

                    txtInput.Visible = false;
                    cboInput.Visible = true;

                    // Loading may switch back to the text box when no account yields an address.
                    cboInput_LoadAccounts();
				}
				else // assume other modes requires Text input
				{
					Text = ctlLang["Word_Caption"];
					lblDesc.Text = ctlLang["Word_Desc"];

                    txtInput.Visible = true;
                    cboInput.Visible = false;
				}
		    }
		}

        /// <summary>
        /// Load the names of all the accounts that are available for the active outlook profile
        /// </summary>
        private void cboInput_LoadAccounts()
        {
            string sProfile = null;
            Redemption.RDOSession oSession = null;
            Redemption.RDOAccounts oAccounts = null;
            Redemption.RDOAccountOrderList oAccountOrderList = null;
            Redemption.RDOAccount oAccount = null;
            Redemption.RDOPOP3Account oPOP3Account = null;
            Redemption.RDOIMAPAccount oIMAPAccount = null;
            Redemption.RDOExchangeAccount oExchangeAccount = null;
            Redemption.RDOAddressEntry oMailbox = null;

            cboInput.Items.Clear();

            try
            {
                sProfile = ServiceApp.Instance.GetOutlookProfileName();
                // An empty profile name returns here, after the finally block runs, without
                // reaching the fallback at the end of the method, so the empty combo box stays
                // shown.
                if (string.IsNullOrEmpty(sProfile))
                    return;

                oSession = new Redemption.RDOSessionClass();
                // Only the profile name is passed; every other Logon argument is Missing, so those
                // optional parameters are omitted.
                oSession.Logon(
                        string.IsNullOrEmpty(sProfile)
                            ? (object)System.Reflection.Missing.Value
                            : sProfile
                    , System.Reflection.Missing.Value
                    , System.Reflection.Missing.Value
                    , System.Reflection.Missing.Value
                    , System.Reflection.Missing.Value
                    , System.Reflection.Missing.Value
                    );

                oAccounts = oSession.Accounts;
                oAccountOrderList = oAccounts.GetOrder(Redemption.rdoAccountCategory.acMail);
                // The order list is indexed from 1 through Count inclusive.
                for (int i=1;i<=oAccountOrderList.Count; i++)
                {
                    string sMailbox = null;

                    oAccount = oAccountOrderList.Item(i);
                    // POP3 and IMAP accounts give their SMTP address directly. Exchange accounts
                    // give it through the User address entry, which is released at once. Other
                    // account types leave sMailbox null and add nothing.
                    switch (oAccount.AccountType)
                    {
                        case Redemption.rdoAccountType.atPOP3:
                            oPOP3Account = oAccount as Redemption.RDOPOP3Account;
                            sMailbox = oPOP3Account.SMTPAddress;
                            oPOP3Account = null;
                            break;
                        case Redemption.rdoAccountType.atIMAP:
                            oIMAPAccount = oAccount as Redemption.RDOIMAPAccount;
                            sMailbox = oIMAPAccount.SMTPAddress;
                            oIMAPAccount = null;
                            break;
                        case Redemption.rdoAccountType.atExchange:
                            oExchangeAccount = oAccount as Redemption.RDOExchangeAccount;
                            oMailbox = oExchangeAccount.User;
                            if (oMailbox != null)
                            {
                                sMailbox = oMailbox.SMTPAddress;
                                ERUtils.ReleaseCOM(oMailbox);
                                oMailbox = null;
                            }
                            oExchangeAccount = null;
                            break;
                    }

                    // Each account is released and nulled inside the loop, so the finally block
                    // only releases one that is still held when an exception interrupts an
                    // iteration.
                    ERUtils.ReleaseCOM(oAccount); oAccount = null;

                    if (!string.IsNullOrEmpty(sMailbox))
                        this.cboInput.Items.Add(sMailbox);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown, and any addresses added before the failure stay
                // in the list.
                Globals.logError(FormInputFilter.dbgMODULENAME + ".cboInput_LoadAccounts", ex);
            }
            finally
            {
                if (oMailbox != null)
                    ERUtils.ReleaseCOM(oMailbox);
                if (oAccount != null)
                    ERUtils.ReleaseCOM(oAccount);
                if (oAccountOrderList != null)
                    ERUtils.ReleaseCOM(oAccountOrderList);
                if (oAccounts != null)
                    ERUtils.ReleaseCOM(oAccounts);
                if (oSession != null)
                    ERUtils.ReleaseCOM(oSession);
            }

            // With at least one address, the first is preselected; with none, the dialog falls
            // back to the text box for typed input.
            if (cboInput.Items.Count > 0)
            {
                cboInput.SelectedIndex = 0;
            }
            else
            {
                cboInput.Visible = false;
                txtInput.Visible = true;
            }
        }

		public string Result
		{
			// Null until OK is clicked; Cancel leaves it unset.
			get{return m_sResult;}
		}

		#endregion		

		#region Event handlers

		private string m_sResult;
	    private ERService.Gui.FilterNewValueValidator m_oValidator;

		//validation
		private void txtInput_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
            ctlInput_Validating(txtInput, e);
		}

		private void cboInput_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
            ctlInput_Validating(cboInput, e);
		}

        private void ctlInput_Validating(Control ctlInput, System.ComponentModel.CancelEventArgs e)
        {
            // Without a validator, every value passes.
            if (m_oValidator == null)
            {
                e.Cancel = false;
                return;
            }

            // The validator returns an error message, or null or empty to accept. A non-empty
            // message cancels validation and marks the control with that message.
            string sError = m_oValidator(ctlInput.Text);

            if (string.IsNullOrEmpty(sError)) //OK
            {
                errorProv.Clear();
                e.Cancel = false;
                return;
            }

            //not ok
            e.Cancel = true;
            errorProv.SetError(ctlInput, sError);
        }

		//cancel btn handler
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			Close();
		}

        //Ok btn exit handler
		private void bntOk_Click(object sender, System.EventArgs e)
		{
		    // Reads whichever input control is visible, matching the mode and any fallback made
		    // while loading accounts.
		    m_sResult = cboInput.Visible ? cboInput.Text : txtInput.Text;
            Close();
        }

		private void btnHelp_Click(object sender, System.EventArgs e)
		{
            ERUtils.ShowHelp(this, "Change_Filter_Settings.htm");
		}


		#endregion

	}
}
