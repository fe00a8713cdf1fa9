/*
 * Wraps an autoresponder template whose content lives in an Outlook mail item in the store's
 * template folder. The template's name and version are kept in that item's BillingInformation
 * field, and its title and text in the subject and body. The constructor parses the item and marks
 * the template valid only if a name is found. Reset finds the smallest reset the current state
 * needs, raises the requested action to at least that, and then re-reads, rewrites or recreates
 * the item. Respond copies the item to an outbox, fills in the sender account, subject and
 * expanded body, and sends it. Most operations release the cached MailWrapper afterwards, and the
 * Mail property looks it up again by name.
 */
using System;
using Outlook = Microsoft.Office.Interop.Outlook;
using Redemption;
using FendeLio;
using FendeLio.Templates;
using FendeLio.Statuses;
using EROLAddin.Messages;
using FendeLio.Logging;
using FendeLio.Messages;
using System.Windows.Forms;
using FendeLio.PerUser.Registry;
using FendeLio.PerUser.Persist;
using ForTeam.Licensing.Wrapper;

namespace EROLAddin.Templates
{
	/// <summary>
	/// Represents an Autoresponder template. Holds the template title and text; also holds the static/dynamic
	/// emailitem, which contains the same information. Functions Reset() and Respond() allow to reset the text and title,
	/// obtained from the template mailitem and to send a response, respectively.
	/// 
	/// When created, a template tries to locate its underlying mailitem. If it succeeds, the properties are obtained
	/// from it and the template becomes valid.
	/// </summary>
	internal class OLTemplate : Template
	{
		#region Public static readonly fields/consts
		/// <summary>
		/// Reset writes the name, then this pair, then the version. For example, "Thanks\r\n2"
		/// splits into "Thanks" and "\n2", and Int64.Parse accepts "\n2" as 2 because it allows
		/// leading white space.
		/// </summary>
		public static readonly char[] DELIMITER = { '\r', '\n' };
		/// <summary>
		/// Holds the template name in a custom header. ParseOLMail compares it with the name from
		/// BillingInformation to detect an item that needs a soft reset.
		/// </summary>
		private const string X_TEMPLATE_NAME_HEADER = "X-ER-Template-Name";
		#endregion

		#region Private fields
		private OLTemplateStore store = null;
		
		/// <summary>
		/// Cached wrapper of the template item. A null value means it was never found or has been
		/// disposed, and the Mail getter will search for it again.
		/// </summary>
		private EROLAddin.Messages.MailWrapper mail = null;
		private bool valid = false;
		/// <summary>
		/// This is the set of defaults. The only thing that can be changed is body and the signature.
		/// It will be needed in case the template mailitem gets deleted. Will be used in such case to re-create the mailitem.
		/// THIS IS NOT A DEFAULTTEMPLATE (as in ER3+), since its values can be manually synchronized with those of OLMail.
		/// Instead, this is the gui-certified set of values we would prefer the template to hold.
		/// </summary>
		private Template defaults;

		/// <summary>
		/// Set when the header name and the billing name disagree. It is cleared only at the end of
		/// a successful Reset.
		/// </summary>
		private bool needsSoftReset = false;

		private static ERLogger log;
		#endregion

		#region Initialization
		/// <summary>
		/// Attempts to obtain the template title and body from the specified template mailitem.
		/// </summary>
		/// <param name="store"></param>
		/// <param name="mailitem"></param>
		/// <param name="defaults"></param>
		public OLTemplate(OLTemplateStore store, Outlook.MailItem mailitem, Template defaults)
		{
			MailWrapper olMail = new MailWrapper(mailitem);
			if (log == null)
			{
				log = new ERLogger(typeof(OLTemplate));
			}
			// This must be assigned before ParseOLMail runs, because parsing falls back to
			// defaults.Version.
			this.defaults = defaults;

			this.store = store;
			Template t = ParseOLMail(olMail);
			// If parsing fails, the wrapper is released and the template stays invalid with no
			// cached mail. A later Reset then picks DEFAULTS and creates a new item.
			if(t == null)
			{
				olMail.Dispose();
				valid = false;
				this.mail = null;
				return;
			}
			this.mail = olMail;
			valid = true;
			CopyFrom(t);
			StatusItem = null;
		}

		/// <summary>
		/// </summary>
		/// <param name="store"></param>
		/// <param name="mail"></param>
		/// <param name="name"></param>
		/// <param name="defTitle"></param>
		/// <param name="defText"></param>
		public OLTemplate(OLTemplateStore store, Outlook.MailItem mail, string name, string defTitle, string defText)
			: this(store, mail, new Template(name, defTitle, defText))
		{
		}

		/// <summary>
		/// Builds a template without an item. It starts out invalid until a reset creates its mail.
		/// </summary>
		public OLTemplate(OLTemplateStore store, string name, string defTitle, string defText)
			: this(store, null, new Template(name, defTitle, defText))
		{
		}
		#endregion

		/// <summary>
		/// Returns the name part of BillingInformation and its version. The version is -1 when
		/// there is no second part, when it does not parse, or when the field is empty; in the
		/// empty case the name is null too.
		/// </summary>
		static public string TemplateInfoFromMailItem(Outlook.MailItem item, out long version)
		{
			string info = null;
			if(item != null)
			{

				string raw = item.BillingInformation;
				if (!String.IsNullOrEmpty(raw))
				{
					string[] inf = raw.Split(DELIMITER, 2);
					if (inf.Length >= 1)
					{
						info = inf[0];
						if (inf.Length == 2)
						{
							try
							{
								version = Int64.Parse(inf[1]);
								return info;
							}
							catch
							{
								// A version that fails to parse keeps the name and falls through
								// to version -1.
								log.WarnFormat("Invalid format of the BillingInformation field for the template \"{0}\". Assuming default version.", info != null ? info : "UNKNOWN_NAME" );
							}
						}
					}
				}
			}
			version = -1;
			return info;
		}
		static public string TemplateInfoFromMailItem(Outlook.MailItem item)
		{
			long version;
			return TemplateInfoFromMailItem(item, out version);
		}

		/// <summary>
		/// Fields of the template item to fill
		/// </summary>
		/// <param name="mail">Template mailitem</param>
		private Template ParseOLMail(EROLAddin.Messages.MailWrapper mail)
		{
			if (mail != null && mail.OOM != null)
			{
				string name = null;
				string header = null;

				long version = defaults.Version;

				name = OLTemplate.TemplateInfoFromMailItem(mail.OOM, out version);
				// A value of -1 means the item carries no usable version, so the default version
				// applies.
				if (version == -1)
				{
					version = defaults.Version;
				}

				try
				{
					header = mail.GetXCustomHeader(X_TEMPLATE_NAME_HEADER);
				}
				catch
				{
					header = null;
				}
				// A missing header with a present name also counts as a mismatch. For example,
				// billing "Thanks" with no header sets needsSoftReset.
				if (!String.Equals(name, header))
				{
					needsSoftReset = true;
				}

				// The soft-reset flag may already be set here, but a missing name still makes the
				// template invalid.
				if (name == null)
				{
					log.Warn("Unable to parse the Outlook mailitem item as Emailitem Responder template. Template name unavailable");
					return null;
				}

				string title = mail.OOM.Subject;
				string body = mail.Body;

				return new Template(name, title, version, body);
			}
			return null;
		}

		/// <summary>
		/// Each call returns a new wrapper around the item found by name, and the caller owns that
		/// wrapper. Invalid templates are never searched for.
		/// </summary>
		public MailWrapper FindTemplateOLMail()
		{
			if (IsValid())
			{
				Outlook.MailItem mail = store.FindTemplateMailItem(Name);
				if (mail == null)
					return null;
				return new MailWrapper(mail);
			}
			return null;
		}

		internal Outlook.MailItem MailItem
		{
			get
			{
				// Reading Mail may trigger the lookup that fills the mail field returned here.
				if (Mail != null)
					return mail.OOM;
				return null;
			}
		}

		internal RDOMail RdoMail
		{
			get
			{
				if (Mail != null)
					return mail.RDO;
				return null;
			}
		}

		#region Public members
		/// <summary>
		/// Indicates whether the template is in valid state i.e. has both OLMail ande MOLMail
		/// mailitems as well as all the fields
		/// </summary>
		/// <returns>true, if the above condition holds; false otherwise</returns>
		public bool IsValid()
		{
			return valid;
		}

		public bool IsMailDisposed()
		{
			return mail == null;
		}

		/// <summary>
		/// Locates and saves the OUTLOOK MailItem template associated with this object,
		/// if we have not found it before (which is the normal situation)
		/// </summary>
		internal MailWrapper Mail 
		{
			get
			{
				// Only valid templates are searched for lazily, so an invalid template keeps
				// returning null without touching the store.
				if (mail == null && IsValid())
				{	
					mail = FindTemplateOLMail();
					if (mail == null)
					{
						log.WarnFormat("Mail property searched for the OLMail of the template \"{0}\", but could not find it.", Name);
					}
				}
				return mail;
			}
			set
			{
				// Replacing the cached wrapper disposes the previous one.
				if (mail != value)
				{
					if (mail != null)
						mail.Dispose();
					mail = value;
				}
			}
		}

		/// <summary>
		/// Re-reads the fields of the template from the template mailitem.
		/// </summary>
		public ResetAction Reset(ResetAction action)
		{
			// The ordering logic relies on the enum's order: a larger value means a stronger
			// reset. For example, a valid template whose item cannot be found gets a minimum of
			// RESTORE, and an AUTO request is raised to RESTORE.
			ResetAction minimum = ResetAction.AUTO;

			if (needsSoftReset)
				minimum = ResetAction.SOFT;
			// Reading Mail here may search the store. An invalid template has no trustworthy
			// fields, so it needs DEFAULTS.
			if (Mail == null)
				minimum = IsValid() ? ResetAction.RESTORE : ResetAction.DEFAULTS;

			// Only an AUTO request with nothing pending returns early. An explicit SOFT request
			// still re-reads the item.
			if (action == ResetAction.AUTO && minimum == ResetAction.AUTO)
			{
				log.DebugFormat("Reset for the template \"{0}\" is not needed", Name);
				return action;
			}

			if (minimum > action)
			{
				if (action != ResetAction.AUTO)
					log.DebugFormat("\"Promoting\" ResetAction to {0} from {1}", minimum.ToString(), action.ToString());
				action = minimum;
			}

			// Store events stay off while the item is being changed and are switched back on in
			// the finally block.
			store.EventsEnabled = false;
			try
			{
				if (action == ResetAction.DEFAULTS)
				{
					// While the template is invalid, the Mail getter does not search by name, so
					// only the item created below can be used.
					valid = false;
				}

				log.DebugFormat("Attempting {0} reset for the template {1}", action.ToString(), defaults.Name);

				if (action == ResetAction.RESTORE || action == ResetAction.DEFAULTS)
				{
					if (mail != null)
					{
						log.DebugFormat("RESTORE/DEFAULTS reset requested for the template {0}, deleting the existing mail...", defaults.Name);
						// The Redemption delete is preferred, with the Outlook object model as the
						// fallback.
						if (RdoMail != null)
							RdoMail.Delete(0);
						else if (MailItem != null)
							MailItem.Delete();

						// This drops the wrapper of the deleted item so it is not written to
						// below.
						DisposeMail();
					}

					RDOItems olTemplateItems = null;
					RDOMail newRdoMail = null;
					try
					{
						olTemplateItems = store.RdoTemplateFolder.Items;
						// The new item becomes the cached mail. If creation throws, the partly
						// created item is released and the exception is passed on, and the Items
						// collection is always released.
						newRdoMail = olTemplateItems.Add("IPM.Note");
						if (newRdoMail != null)
						{
							mail = new MailWrapper(newRdoMail);
						}
					}
					catch
					{
						ERUtils.ReleaseCOM(newRdoMail);
						newRdoMail = null;
						throw;
					}
					finally
					{
						ERUtils.ReleaseCOM(olTemplateItems);
						olTemplateItems = null;
					}
				}


				// SOFT and SYNC_WITH_OL copy the item into this template. RESTORE writes this
				// template's current title and text into the new item. DEFAULTS writes the
				// defaults into the item and also into this template.
				switch (action)
				{
					case ResetAction.SYNC_WITH_OL:
					case ResetAction.SOFT:
						Title = Mail.Subject;
						Text = Mail.Body;
						break;
					case ResetAction.RESTORE:
						Mail.SetBody(Text);
						RdoMail.Subject = Title;
						RdoMail.UnRead = false;
						RdoMail.ConversationTopic = RdoMail.Subject;
						break;
					case ResetAction.DEFAULTS:
						RdoMail.Body = defaults.Text;
						RdoMail.Subject = defaults.Title;
						RdoMail.UnRead = false;
						RdoMail.ConversationTopic = RdoMail.Subject;
						CopyFrom(defaults);
						break;
				}
				
				// SYNC_WITH_OL only reads, so it does not save. Every other action rewrites the
				// name fields. For example, a standard template "Thanks" with version 2 stores
				// "Thanks\r\n2", while a non-standard one stores only "Thanks", which later parses
				// as version -1 and falls back to the default version.
				if (action != ResetAction.SYNC_WITH_OL)
				{
					string billing_info = defaults.Name;

					if (defaults.IsStandard())
					{
						billing_info += new string(OLTemplate.DELIMITER) + defaults.Version;
					}

					RdoMail.BillingInformation = billing_info;
					mail.SetXCustomHeader(X_TEMPLATE_NAME_HEADER, defaults.Name);
					RdoMail.Save();
					// Only the newly created items are moved into the template folder after
					// saving.
					if (action == ResetAction.RESTORE || action == ResetAction.DEFAULTS)
						RdoMail.Move(store.RdoTemplateFolder);
				}
				// The name and version always come from defaults, which corrects an item that
				// carried a different name.
				Name = defaults.Name;
				Version = defaults.Version;
				needsSoftReset = false;
				valid = true;

				log.DebugFormat("{0} reset for template {1} succeeded", action.ToString(), defaults.Name);

				return action;
			}
			catch (Exception ex)
			{
				// The error message names the current title when the template was valid, and the
				// default title otherwise.
				string name = IsValid() ? Title : defaults.Title;
				string message = String.Format(Globals.Lang["ERR_TEMPLATE_UNABLE_TO_SAVE"], name);
				DisposeMail();
				valid = false;
				throw new TemplateErrorException(message, ex);
			}
			finally
			{
				// Wrappers of items created by RESTORE or DEFAULTS are released, so the next Mail
				// access finds the item by name.
				if (action == ResetAction.RESTORE || action == ResetAction.DEFAULTS)
					DisposeMail();
				store.EventsEnabled = true;
			}
		}

		public ResetAction Reset()
		{
			return Reset(ResetAction.AUTO);
		}
		/// <summary>
		/// Opens the Mail in Outlook
		/// </summary>
		public override void Open()
		{
			// If the item exists, it is opened and released. Otherwise it is restored from the
			// current fields and looked up again, and an exception is thrown if it still cannot be
			// found.
			MailWrapper mail = Mail;
			if (mail != null)
			{
				mail.OpenOOM(false);
				DisposeMail();
				return;
			}
			Reset(ResetAction.RESTORE);
			mail = Mail;
			if (mail == null)
			{
				DisposeMail();
				throw new TemplateErrorException("Could not find template mail item to open");
			}
			mail.OpenOOM(false);
			DisposeMail();
		}

		/// <summary>
		/// Every out value starts as an empty string. Any exception while reading is swallowed and
		/// results in false, and the cached mail is released in every case.
		/// </summary>
		public bool GetMailSubjectAndBodyAndID(out string sSubject, out string sBody, out string sEntryID, out string sStoreID)
		{
			bool bRet = false;
			sSubject = "";
			sBody = "";
			sEntryID = "";
			sStoreID = "";
			MailWrapper mail = Mail;
			if (mail == null)
			{
				Reset(ResetAction.RESTORE);
				mail = Mail;
				if (mail == null)
				{
					DisposeMail();
					return false;
				}
			}
			try
			{
				RDOMail rdo = mail.RDO;
				if (rdo != null)
				{
					sSubject = rdo.Subject;
					sBody = rdo.Body;
					sEntryID = rdo.EntryID;
					// The store ID comes from the template folder, not from the item itself.
					sStoreID = store.OlTemplateFolder.StoreID;
					bRet = true;
					log.Info("Template\nSubject = " + sSubject + "\nBody =  " + sBody);
				}
			}
			catch { }
			DisposeMail();
			return bRet;
		}
		public override void Delete()
		{
			store.DeleteTemplate(Name);
		}

		/// <summary>
		/// Returns false instead of throwing on any failure, including a template item that is
		/// still missing after the restore, which fails when Mail.StoreID is read.
		/// </summary>
		public bool Respond(MailWrapper oOriginal)
		{
			MailWrapper oRespond = null;
			string sAccountCurrentUserName = null;
			try
			{
				string storeID = null;
				string defaultStoreID = AddinApp.Instance.DefaultStoreID;

				store.EventsEnabled = false;

				// A template mail that has gone missing from the store is restored before it is read.
				if (Mail == null)
				{
					store.RestoreRemovedTemplates();
					// Releasing the cached wrapper here makes the next Mail access search for the
					// restored item by name.
					DisposeMail();
				}

				string responderStoreID = Mail.StoreID;
				string originalStoreID = oOriginal.StoreID;

				string to = oOriginal.SenderName; string toEmail = oOriginal.SenderSmtpOrAnyEmail;
				string subj = oOriginal.Subject;

				string strMsgHeader = oOriginal.GenerateOrigMsgHeader(Mail.IsBodyHtml());

				log.DebugFormat("Sending a \"{0}\" response to {1} <{2}>", Name, to, toEmail);

				// The copy is tried in the original message's store first, then in the default
				// store, then in the template's own store. If all of them fail, the first
				// exception is rethrown.
				try
				{
					oRespond = Mail.RdoCopyToOutbox(originalStoreID);
					storeID = originalStoreID;
				}
				catch
				{
					if (oRespond == null && originalStoreID != defaultStoreID)
					{
						try
						{
							oRespond = Mail.RdoCopyToOutbox(defaultStoreID);
							storeID = defaultStoreID;
						}
						catch { }
					}
					if (oRespond == null && originalStoreID != responderStoreID)
					{
						try
						{
							oRespond = Mail.RdoCopyToOutbox(responderStoreID);
							storeID = responderStoreID;
						}
						catch { }
					}
					if (oRespond == null)
						throw;
				}
				oRespond.RDO.Save();
				Respond_SetAccountFrom(oRespond, oOriginal, out sAccountCurrentUserName);
				// A subject of "Hello" becomes "Auto-Re: Hello", and an empty subject gives
				// "Auto-Re:".
				oRespond.RDO.Subject = String.Format("Auto-Re:{0}", (String.IsNullOrEmpty(subj) ? "" : " " + subj));
				oRespond.RDO.Categories = ERUtils.AppName;

				MailBody body = new MailBody(Mail.Body);
				
				// The macros use the sending account's user name when Respond_SetAccountFrom found
				// one, and the current user name otherwise.
				body.ReplaceMacros(!String.IsNullOrEmpty(sAccountCurrentUserName) ? sAccountCurrentUserName : AddinUtils.GetCurrentUserName()
					, to, toEmail);
				body.AppendNewLine();
				body.AppendNewLine();

				body.AppendLine(strMsgHeader);

				if (AddinApp.Instance.Lib4Team.GetRest() != 0)
					body.AppendLine(body.IsHtml() ? Globals.Lang["MAIL_TRIAL_BODY_HTML"] : Globals.Lang["MAIL_TRIAL_BODY_PLAIN"]);

				oRespond.SetBody(body);
				

				oRespond.RDO.To = toEmail;
				oRespond.MailType = MailWrapper.ERMailType.Autoresponse;
				// The response store's kind is checked only when ERUtils.OutlookVersion is 15 or
				// higher.
				if (ERUtils.OutlookVersion >= 15)
				{
					if (NewMailProcessor.GetStoreKind(storeID) == TxStoreKind.skIMAP)
					{
						oRespond.RDO.DeleteAfterSubmit = true;
					}
				}

				oRespond.Send();

				return true;
			}
			catch(Exception ex)
			{
				Globals.logError("OLTemplate.Respond", ex, "Unable to send a response");
				return false;
			}
			finally
			{
				// The response wrapper is disposed and store events are re-enabled whether sending
				// succeeded or not.
				if(oRespond != null)
					oRespond.Dispose();
				store.EventsEnabled = true;
			}
		}

		/// <summary>
		/// Copies the original message's sending account to the response. It uses the original's
		/// RDO account when one is available; otherwise it copies four account fields through
		/// SafeMailItem and reads back the account they give. The out name stays null when neither
		/// path succeeds.
		/// </summary>
		private static bool Respond_SetAccountFrom(MailWrapper oRespond, MailWrapper oOriginal, out string sAccountCurrentUserName)
		{
			bool bRet = false;
			RDOMail oRdoMail = oOriginal.GetRDOEx(false);
			RDOAccount currAcc = null;
			sAccountCurrentUserName = null;
			if (oRdoMail != null)
			{
				//We can use RDOMail
				Globals.logInfo("OLTemplate.Respond_SetAccountFrom", "->RDO");
				try
				{
					currAcc = oRdoMail.Account;
					oRespond.RDO.Account = currAcc;
					sAccountCurrentUserName = currAcc.CurrentUser.Name;
				}
				catch (Exception ex)
				{
					Globals.logError("OLTemplate.Respond_SetAccountFromRDO", ex);
				}
			}
			else
			{
				//We must use SafeMailItem
				Globals.logInfo("OLTemplate.Respond_SetAccountFrom", "->SAFE");
				SafeMailItem oSAFE = oOriginal.SAFE;
				if (oSAFE == null)
				{
					Globals.logError("OLTemplate.Respond_SetAccountFrom", "oOriginal.SAFE == null");
				}
				else
				{
					int tagInternetAccountName = 0;
					int tagInternetAccountStamp = 0;
					bool tagsFound = false;
					bool fieldsCopied = false;
					try
					{
						tagInternetAccountName = oSAFE.GetIDsFromNames("{00062008-0000-0000-C000-000000000046}", 0x8580);
						tagInternetAccountStamp = oSAFE.GetIDsFromNames("{00062008-0000-0000-C000-000000000046}", 0x8581);
						// A zero ID means the named property could not be resolved, so no fields
						// are copied.
						if (tagInternetAccountName == 0 || tagInternetAccountStamp == 0)
						{
							Globals.logError("OLTemplate.Respond_SetAccountFrom", "tagInternetAccountName == 0 || tagInternetAccountStamp == 0");
						}
						else
						{
							// Setting the low bits to 0x1F gives these tags the same ending as the
							// two fixed tags below, and all four are read as strings.
							tagInternetAccountName |= 0x1F;
							tagInternetAccountStamp |= 0x1F;
							tagsFound = true;
						}
					}
					catch (Exception ex)
					{
						Globals.logError("OLTemplate.Respond_SetAccountFromSAFE(tag)", ex);
					}
					if (tagsFound)
					{
						try
						{
							string PR_PRIMARY_SEND_ACCT = (string)oSAFE.Fields[0x0E28001F];
							string PR_NEXT_SEND_ACCT    = (string)oSAFE.Fields[0x0E29001F];
							string InternetAccountName  = (string)oSAFE.Fields[tagInternetAccountName];
							string InternetAccountStamp = (string)oSAFE.Fields[tagInternetAccountStamp];
							Globals.logInfo("OLTemplate.Respond_SetAccountFrom", String.Format(
								  "\n\tPR_PRIMARY_SEND_ACCT = {0}" + 
								  "\n\tPR_NEXT_SEND_ACCT    = {1}" +
								  "\n\tInternetAccountName  = {2}" +
								  "\n\tInternetAccountStamp = {3}", 
								  PR_PRIMARY_SEND_ACCT  != null ? '\"' + PR_PRIMARY_SEND_ACCT  + '\"' : "null"
							    , PR_NEXT_SEND_ACCT     != null ? '\"' + PR_NEXT_SEND_ACCT     + '\"' : "null"
							    , InternetAccountName   != null ? '\"' + InternetAccountName   + '\"' : "null"
							    , InternetAccountStamp  != null ? '\"' + InternetAccountStamp  + '\"' : "null"
							    ));
							oRespond.RDO.Fields[0x0E28001F] = PR_PRIMARY_SEND_ACCT;
							oRespond.RDO.Fields[0x0E29001F] = PR_NEXT_SEND_ACCT;

							oRespond.RDO.Fields[tagInternetAccountName] = InternetAccountName;
							oRespond.RDO.Fields[tagInternetAccountStamp] = InternetAccountStamp;
							fieldsCopied = true;
						}
						catch (Exception ex)
						{
							Globals.logError("OLTemplate.Respond_SetAccountFromSAFE(read)", ex);
						}
					}
					if (fieldsCopied)
					{
						try
						{
							// The account that the copied fields produce is read back and assigned
							// explicitly, which also yields the user name for the body macros.
							currAcc = oRespond.RDO.Account;
							oRespond.RDO.Account = currAcc;
							sAccountCurrentUserName = currAcc.CurrentUser.Name;
							Globals.logInfo("OLTemplate.Respond_SetAccountFrom", "AccountCurrentUserName = " + (sAccountCurrentUserName != null ? '\"' + sAccountCurrentUserName + '\"' : "null"));
						}
						catch (Exception ex)
						{
							Globals.logError("OLTemplate.Respond_SetAccountFromSAFE(Rdo.ReRead)", ex);
						}
					}
				}
			}
			// The account object is released on both paths.
			if (currAcc != null)
				ERUtils.ReleaseCOM(currAcc);
			return bRet;
		}

		/// <summary>
		/// After this call, the next Mail access searches the store by name again.
		/// </summary>
		public void DisposeMail()
		{
			if (mail != null)
			{
				log.DebugFormat("Disposing mail for template \"{0}\"", Name);
				mail.Dispose();
				mail = null;
			}
		}
		#endregion
		public override string ToString()
		{
			return "OLMail=" + (mail == null ? "yes; " : "no; ") + base.ToString();
		}
	}	
}
