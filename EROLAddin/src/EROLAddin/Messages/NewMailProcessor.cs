/*
 * Finds newly arrived mail and applies command handling, autoresponses and autoforwarding to it.
 * There are two feeds. RDO's OnNewMail queues entry IDs, on Outlook 10 and earlier only, and the
 * 2-second polling timer drains that queue through ProcessMails. Outlook 11+'s NewMailEx opens its
 * items and processes them at once. Both feeds end in ProcessMails_. It reads settings and the
 * active status under a lock, then handles each mail: command mails go to MailWrapperCommand, and
 * other mails are checked against the autoresponse filters and the forwarding rules. StartInternal
 * attaches the handlers; StopInternal detaches them and empties the queue.
 */
namespace EROLAddin.Messages
{
    using System;
    using System.Diagnostics;
    using System.Collections.Generic;

    using Redemption;
    using FendeLio;
    using FendeLio.Accounts;
    using FendeLio.Contacts;
    using FendeLio.Messages;
    using Microsoft.Office.Interop.Outlook;
    using FendeLio.Routing;

    using Res = FendeLio.Res;
    using Exception = System.Exception;
    using Account = FendeLio.Accounts.Account;

    internal class NewMailProcessor : PollingService, IDisposable
    {
        /// <summary>
        /// Queue entry for a new mail; StoreID is null when only the entry ID is known, as on the
        /// OnNewMail path.
        /// </summary>
        private class EntryStoreID
        {
            public string       EntryID;
            public string       StoreID;

            public EntryStoreID(string EntryID)
            {
                this.EntryID = EntryID;
                this.StoreID = null;
            }

            public EntryStoreID(string EntryID, string StoreID)
            {
                this.EntryID = EntryID;
                this.StoreID = StoreID;
            }
        }; 

        private const string dbgMODULENAME = "NewMailProcessor";

        private bool m_bHandlersAttached;
        /// <summary>
        /// Set while ProcessMails drains a batch, so a timer tick that arrives during that work
        /// skips instead of re-entering.
        /// </summary>
        private bool m_bProcessingMails;
        /// <summary>
        /// Doubles as the lock object for queue access; ClearNewMailQueue replaces it with a new
        /// list rather than emptying it.
        /// </summary>
        private List<EntryStoreID> m_lstNewMailID;
        private IRDOSessionEvents_OnNewMailEventHandler m_handlerNewMail2002;
        private Outlook2003.ApplicationEvents2003 m_Events2003;
        private Outlook2003.ApplicationEvents_11_NewMailExEventHandler m_handlerNewMail2003;
        /// <summary>
        /// Fields from here to m_lstAFRules hold the filter settings for the current batch.
        /// ProcessMails_ sets them and ProcessMails_MatchAutorespFilters reads them; null means
        /// that filter is off.
        /// </summary>
        private IList<Account> m_lstAccounts;
        private bool m_bSendersFromMyContacts;
        private IList<Contact> m_lstSenders;
        private string[] m_arSubjects;
        private IList<AutofwdRule> m_lstAFRules;

        /// <summary>New mail comes from RDOSession.OnNewMail (queued, drained every 2 s) and, from Outlook 2003 on, NewMailEx.</summary>
        public NewMailProcessor()
            : base(2000)
        {
            // The queue has to exist before any handler can lock it.
            ClearNewMailQueue();
            m_handlerNewMail2002 = OnNewMail2002;
            // NewMailEx exists only from Outlook 11, so its event wrapper and handler are created
            // only there.
            if (ERUtils.OutlookVersion >= 11)
            {
                m_Events2003 = new Outlook2003.ApplicationEvents2003(AddinApp.Instance.OApp);
                m_handlerNewMail2003 = OnNewMail2003;
            }
        }

        public override void Dispose()
        {
            base.Dispose();

            if( m_handlerNewMail2002 != null )
            {
                ERUtils.ReleaseCOM(m_handlerNewMail2002);
                m_handlerNewMail2002 = null;
            }

            if( m_Events2003 != null )
            {
                m_Events2003.Dispose();
                m_Events2003 = null;
            }

            if (m_handlerNewMail2003 != null)
            {
                m_handlerNewMail2003 = null;
            }
        }

        /// <summary>
        /// Idempotent through m_bHandlersAttached. If the RDO subscription throws, the flag stays
        /// false and TimerProc retries on later ticks.
        /// </summary>
        public bool AttachEventHandlers()
        {
            if (m_bHandlersAttached)
                return true;

            // Subscribed on every version, but OnNewMail2002 queues IDs only when OutlookVersion
            // <= 10, so Outlook 11+ handles mail only through NewMailEx.
            AddinApp.Instance.RdoSession.OnNewMail += m_handlerNewMail2002;

            if (ERUtils.OutlookVersion >= 11)
            {
                if( this.m_Events2003 != null && m_handlerNewMail2003 != null)
                {
                    m_Events2003.NewMailEx += m_handlerNewMail2003;
                }
                Globals.logInfo3("NewMailProcessor.AttachEventHandlers", "\n\tNewMailEx handler attached");
            }

            m_bHandlersAttached = true;
            return true;
        }

        /// <summary>
        /// Reverses AttachEventHandlers; returns at once if nothing is attached.
        /// </summary>
        public bool DeatachEventHandlers()
        {
            if (!m_bHandlersAttached)
                return true;

            AddinApp.Instance.RdoSession.OnNewMail -= m_handlerNewMail2002;

            if (ERUtils.OutlookVersion >= 11)
            {
                if (this.m_Events2003 != null && m_handlerNewMail2003 != null)
                {
                    m_Events2003.NewMailEx -= m_handlerNewMail2003;
                }
                Globals.logInfo3("NewMailProcessor.DeatachEventHandlers", "\n\tNewMailEx handler detached");
            }

            m_bHandlersAttached = false;
            return true;
        }

        protected override void StartInternal()
        {
            if (IsRunning())
            {
                m_log.Debug("Attempted to Start() processor when it's running");
                return;
            }

            try
            {
                // An attach failure is only logged; the timer still starts and TimerProc keeps
                // retrying the attach.
                AttachEventHandlers();
            }
            catch (Exception e)
            {
                m_log.Warn("Exception while attaching events to inbox for new mail processing", e);
            }

            base.StartInternal();

            m_log.Debug("NewMailProcessor started.");
        }

        /// <summary>
        /// Handlers are detached and the queue is cleared even when the processor was not running.
        /// </summary>
        protected override void StopInternal()
        {
            if (!IsRunning())
            {
                m_log.Debug("Attempted to Stop() processor that is not running");
            }
            else
            {
                base.StopInternal();
                m_log.Debug( "NewMailProcessor stopped." );
            }

            DeatachEventHandlers() ;
            ClearNewMailQueue();
        }

        protected override void TimerProc(object sender, EventArgs ea)
        {
            // Each tick either retries attaching or drains the queue, never both, so after a late
            // attach queued mail waits one more tick.
            if( !m_bHandlersAttached )
				AttachEventHandlers() ;
			else
				ProcessMails() ;

            base.TimerProc(sender, ea);
        }

        private bool m_lstNewMailID_Add(String sEntryID)
        {
            return m_lstNewMailID_Add(sEntryID, null);
        }

        /// <summary>
        /// Deduplicates by EntryID only; returns false when the ID is already queued. Taking the
        /// lock again inside a caller's lock is allowed because Monitor locks are reentrant.
        /// </summary>
        private bool m_lstNewMailID_Add(String sEntryID, String sStoreID)
        {
            lock (m_lstNewMailID)
            {
                if (m_lstNewMailID_Exists(sEntryID))
                    return false;

                m_lstNewMailID.Add(new EntryStoreID(sEntryID, sStoreID));
                return true;
            }
        }

        /// <summary>
        /// Linear scan; callers hold the lock on m_lstNewMailID.
        /// </summary>
        private bool m_lstNewMailID_Exists(String sEntryID)
        {
            bool bFound = false;
            for (int i = 0; i < m_lstNewMailID.Count && !bFound; i++)
            {
                if (m_lstNewMailID[i].EntryID == sEntryID)
                {
                    bFound = true;
                    break;
                }
            }
            return bFound;
        }

        public void ClearNewMailQueue()
        {
            // Initial capacity 3; the list grows as needed.
            m_lstNewMailID = new List<EntryStoreID>(3);
        }

        private void OnNewMail2002(String sEntryID)
        {
            lock (m_lstNewMailID)
            {
                // On Outlook 11+ this event is ignored because NewMailEx delivers the same mail.
                if (ERUtils.OutlookVersion <= 10)
                {
                    Globals.logInfo("NewMailProcessor.OnNewMail2002", "->" + sEntryID);
                    // Add new mail entry to the queue
                    if (!string.IsNullOrEmpty(sEntryID))
                        m_lstNewMailID_Add(sEntryID);
                }
            }
        }

        /// <summary>
        /// NewMailEx handler. It splits the comma-separated ID list; for example "A, B,,C" yields
        /// A, B and C after trimming and skipping empty parts. Each ID that opens as a MailItem is
        /// wrapped. The batch goes straight to ProcessMails_ on the event thread, bypassing the
        /// queue and the timer.
        /// </summary>
        private void OnNewMail2003(String sEntryIDCollection)
        {
            string[] arrEntryIDs = null;
            string sEntryID;
            object item = null;
            Microsoft.Office.Interop.Outlook.MailItem mailItem = null;
            MAPIFolder oFolder = null;
            List<MailWrapper> lstNewMails = new List<MailWrapper>();

            if (string.IsNullOrEmpty(sEntryIDCollection))
            {
                Globals.logAssert(false, "NewMailProcessor.OnNewMail2003", "!IsNullOrEmpty( sEntryIDCollection )");
                return;
            }

            Globals.logInfo("NewMailProcessor.OnNewMail2003", "->" + sEntryIDCollection);
            arrEntryIDs = sEntryIDCollection.Split(',');
            for (int i = 0; i < arrEntryIDs.GetLength(0); i++)
            {
                sEntryID = arrEntryIDs[i].Trim();
                if (!string.IsNullOrEmpty(sEntryID))
                {
                    try
                    {
                        try
                        {
                            // On failure the error is logged and item stays null, so this ID is
                            // skipped.
                            item = AddinApp.Instance.OSession.GetItemFromID(sEntryID, Type.Missing);
                        }
                        catch (Exception e)
                        {
                            Globals.logError("NewMailProcessor.OnNewMail2003", e, "GetItemFromID(" + sEntryID + ")");
                        }

                        if (item != null)
                        {
                            mailItem = item as Microsoft.Office.Interop.Outlook.MailItem;
                            if (mailItem != null)
                            {
                                string storeID = null;
                                Globals.logInfo("NewMailProcessor.OnNewMail2003", "->" + (mailItem as Microsoft.Office.Interop.Outlook._MailItem).Subject);
                                // The parent folder supplies the store ID of the mail.
                                oFolder = (MAPIFolder)(mailItem as Microsoft.Office.Interop.Outlook._MailItem).Parent;
                                storeID = oFolder.StoreID;
                                if (ERUtils.OutlookVersion >= 15)
                                {
                                    NewMailProcessor.GetStoreKind(storeID);
                                }
                                MailWrapper mailW = new MailWrapper(mailItem);
                                lstNewMails.Add(mailW);
                                // Clearing both references here keeps the release code below from
                                // releasing the COM object the MailWrapper now holds.
                                mailItem = null;
                                item = null;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Globals.logError("NewMailProcessor.OnNewMail2003", e, sEntryID);
                    }

                    mailItem = null;

                    // Still set only for items that were not MailItems or that failed before
                    // wrapping; those are released here.
                    if (item != null)
                    {
                        ERUtils.ReleaseCOM(item);
                        item = null;
                    }

                    if (oFolder != null)
                    {
                        ERUtils.ReleaseCOM(oFolder);
                        oFolder = null;
                    }
                }
            }

            if (lstNewMails != null && lstNewMails.Count > 0)
            {
                ProcessMails_(lstNewMails);
            }
        }

        /// <summary>
        /// Maps a store ID to its RDO store kind and caches the result in a static dictionary. A
        /// null or empty ID, or a failed lookup, returns skUnknown. Failed lookups are not cached,
        /// so they are retried on the next call.
        /// </summary>
        public static TxStoreKind GetStoreKind(string sStoreID)
        {
            TxStoreKind kind = TxStoreKind.skUnknown;
            RDOStore store = null;

            if (string.IsNullOrEmpty(sStoreID))
            {
                Globals.logAssert(false, "NewMailProcessor.GetStoreKind", "sStoreID");
                return kind;
            }

            if (m_mapStoreID2StoreKind == null)
                m_mapStoreID2StoreKind = new Dictionary<string, TxStoreKind>();

            if (!m_mapStoreID2StoreKind.TryGetValue(sStoreID, out kind))
            {
                try
                {
                    store = AddinApp.Instance.RdoSession.GetStoreFromID(sStoreID);
                    kind = store.StoreKind;
                    // Only a successfully read kind is added, so a store ID is cached at most
                    // once.
                    m_mapStoreID2StoreKind.Add(sStoreID, kind);
                }
                catch (Exception e)
                {
                    Globals.logError("NewMailProcessor.GetStoreKind", e);
                }
                finally
                {
                    // The RDO store is released whether or not reading its kind succeeded.
                    if (store != null)
                    {
                        ERUtils.ReleaseCOM(store); store = null;
                    }
                }
            }

            return kind;
        }

        /// <summary>
        /// Drains the queue in one batch. Under the lock it takes the current list and installs an
        /// empty one, so event handlers can keep queueing while this batch is opened and processed
        /// outside the lock.
        /// </summary>
        private void ProcessMails()
        {
            if (m_bProcessingMails)
            {
                Globals.logInfo("NewMailProcessor.ProcessMails", "Mails are still being processed. Skipping this tick");
                return;
            }

            Dictionary<String, MailWrapper> mapMailID2Mail = null;
            List<EntryStoreID> lstNewMailID = null;

            try
            {
                lock (m_lstNewMailID)
                {
                    if (m_lstNewMailID.Count > 0)
                    {
                        // The busy flag is set only when there is work; the finally clears it on
                        // every path, including exceptions.
                        m_bProcessingMails = true;
                        lstNewMailID = m_lstNewMailID;
                        ClearNewMailQueue();
                    }
                }

                if (lstNewMailID != null)
                {
                    // Let's remove duplicate new mail ids
                    mapMailID2Mail = new Dictionary<string, MailWrapper>(lstNewMailID.Count);
                    foreach (EntryStoreID id in lstNewMailID)
                    {
                        // Repeated IDs within a batch are opened once; the dictionary keeps the
                        // first.
                        if (!mapMailID2Mail.ContainsKey(id.EntryID))
                        {
                            try
                            {
                                // Opening the mail can throw, for example for a deleted item; that
                                // ID is logged and dropped, and the rest of the batch continues.
                                mapMailID2Mail.Add(id.EntryID, new MailWrapper(id.EntryID, id.StoreID));
                            }
                            catch (Exception e1)
                            {
                                Globals.logError("NewMailProcessor.ProcessMails", e1, "Open mail");
                            }
                        }
                    }
                }

                if (mapMailID2Mail != null && mapMailID2Mail.Count > 0)
                    ProcessMails_(mapMailID2Mail.Values);
            }
            finally
            {
                m_bProcessingMails = false;
            }
        }

        /// <summary>
        /// Processes a batch of opened mails. First it resets the filter fields and reads the
        /// settings and active status under a lock on the settings store. Then each mail is
        /// checked, turned into a command or an autoresponse, and run through the forwarding rules.
        /// If at least one reply or forward succeeds, a single send/receive is triggered at the end
        /// of the batch.
        /// </summary>
        private void ProcessMails_(ICollection<MailWrapper> mails)
        {
            AddinApp oThis = AddinApp.Instance;
            MailWrapper.ERMailType eERMailType = MailWrapper.ERMailType.Non_Er;
            MailWrapperCommand cmd;
            FendeLio.Settings.SettingStore oSS = oThis.Settings;
            // If the add-in is not fully ready or has no settings, the whole batch is skipped: no
            // commands, replies or forwards.
            bool bEnabled = oThis.IsFullyReady() && oSS != null;
            EROLAddin.Templates.OLTemplate template;
            bool autorespOnlyOnce;
            int successfulProcesses = 0;

            m_lstAccounts = null;
            m_bSendersFromMyContacts = false;
            m_lstSenders = null;
            m_arSubjects = null;
            m_lstAFRules = null;

            if( bEnabled )
            {
                lock (oSS)
                {
                    FendeLio.Statuses.StatusItem si = oThis.Statuses.ActiveStatus;
                    // Forwarding rules depend only on AutofwdEnabled and the active status's
                    // Forward flag, not on whether autoresponse is on.
                    m_lstAFRules = oSS.AutofwdEnabled.Value && si != null && si.Forward ? oSS.AutofwdRules.WrappedObject : null;

                    // From here bEnabled means autoresponse is enabled; command mails and
                    // forwarding still run when it is false.
                    bEnabled = oSS.Enabled.Value && si != null && si.Enabled && si.Reply;
                    if (!bEnabled)
                    {
                        template = null;
                        autorespOnlyOnce = false;
                    }
                    else
                    {
                        template = si.Template as EROLAddin.Templates.OLTemplate;

                        if (template == null)
                            m_log.Error(string.Format(Globals.Lang["ERR_AUTORESP_TEMPLATE_NOTFOUND"], si.Name));

                        autorespOnlyOnce = oSS.AutorespOnceForStatus.Value;
                        m_lstAccounts = oSS.AutorespUseAccounts.Value ? oSS.Accounts.WrappedObject : null;

                        m_bSendersFromMyContacts = oSS.AutorespUseSendersFromMyContacts.Value;
                        // Sender filtering precedence: address book contacts first, then the
                        // explicit sender list, otherwise no sender filter.
                        if (m_bSendersFromMyContacts)
                            m_lstSenders = null;
                        else if (!oSS.AutorespUseSenders.Value)
                            m_lstSenders = null;
                        else
                            m_lstSenders = oSS.AutorespSenders.WrappedObject;

                        // The subject list holds exclusions; ProcessMails_MatchAutorespFilters
                        // rejects mails whose subject contains any of them.
                        m_arSubjects = (oSS.AutorespUseSubjects.Value) ? oSS.AutorespSubjects.Value : null;
                    } // Anyone enabled
                } // lock

                // Shared buffer for the forwarding rules, cleared after every mail.
                List<string> modifiedAttPaths = new List<string>(5);  // buffer used by Autofwd rules
                // we process each new mail
                foreach (MailWrapper mail in mails)
                {
                    // Becomes false only for command mails, whose ownership passes to
                    // MailWrapperCommand, which disposes them after replying.
                    bool disposeMail = true;

                    try
                    {
                        eERMailType = mail.MailType;

                        // let's check possible attack vector
                        if (!ProcessMails_IsTeamMail(mail) &&
                            eERMailType == MailWrapper.ERMailType.Non_Er && !mail.IsBounceMail() && !mail.IsAutoSubmitted()
                            && !ProcessMails_IsJunkMail(mail))
                        {

                            // The subject is tried as a command string; non-command mails are
                            // still disposed by the finally below.
                            cmd = new MailWrapperCommand(mail.Subject, mail, true);
                            if (cmd.AppearsToBeCommandMail())
                            {
                                disposeMail = false;
                                cmd.ExecuteCommand();
                            }
                            else if (bEnabled && template != null && ProcessMails_MatchAutorespFilters(mail))
                            {
                                // RespondOnceToReceiver returning false means this address already
                                // got a reply under the once-per-status setting.
                                if (autorespOnlyOnce && !oThis.Statuses.RespondOnceToReceiver(mail.SenderSmtpOrAnyEmail))
                                    Globals.logInfo("NewMailProcessor.ProcessMails_", 
                                        string.Format("Response mail was not sent to {0} because it has already been sent to this address", mail.SenderSmtpOrAnyEmail));
                                else if (template.Respond(mail))
                                    successfulProcesses++;
                            } // command mail

                            // Perform message autoforwarding
                            if( m_lstAFRules != null)
                            {
                                // Every rule is tried, so one mail can be forwarded several times,
                                // and each successful forward counts.
                                foreach( AutofwdRule rule in m_lstAFRules )
                                {
                                    if (mail.AutoforwardMail(rule, modifiedAttPaths))
                                        successfulProcesses++;
                                }
                            }
                        } // ProcessMessage
                    }
                    catch (Exception e)
                    {
                        m_log.Warn("ProcessMails() - Exception while processing a mail", e);
                    }
                    finally
                    {
                        m_log.DebugFormat("PROCESSED a new email of type {0}", eERMailType.ToString());
                        // Cleared for each mail so forwarding buffers from one mail do not carry
                        // into the next.
                        modifiedAttPaths.Clear();
                        if (disposeMail)
                        {
                            mail.Dispose();
                        }
                    }
                }
                
                // The template's mail is released once per batch, after all replies are built.
                if( template != null )
                {
                    template.DisposeMail();
                    template = null;
                } // if( template != null )

                if (successfulProcesses > 0)
                    oThis.SendReceiveNow();
            } // if( bEnabled ) 
        }

        /// <summary>
        /// Subjects of team feature mails, loaded from resources once for all instances and matched
        /// as case-sensitive substrings.
        /// </summary>
        private static readonly string[] m_arTeamMailSubjects = {
																	Res.Instance.GetString("TeamMail_ShareO"),
																	Res.Instance.GetString("TeamMail_ShareCalendar"),
																	Res.Instance.GetString("TeamMail_ShareContacts"),
																	Res.Instance.GetString("TeamMail_4Team")};

        private bool ProcessMails_IsTeamMail(MailWrapper oMail)
        {
            string subject = (oMail.OOM as Microsoft.Office.Interop.Outlook._MailItem).Subject;

            if (string.IsNullOrEmpty(subject))
                return false;

            foreach (string str in m_arTeamMailSubjects)
            {
                if (subject.IndexOf(str) >= 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Treats a mail as junk when its parent folder has the same EntryID and StoreID as the
        /// default Junk folder. Any COM failure leaves the result false, so such mail counts as not
        /// junk.
        /// </summary>
        private bool ProcessMails_IsJunkMail(MailWrapper oMail)
        {
            Microsoft.Office.Interop.Outlook.MAPIFolder junkFolder = null;
            Microsoft.Office.Interop.Outlook.MAPIFolder parentFolder = null;
            bool bRetval = false;

            try
            {
                junkFolder = (oMail.OOM as Microsoft.Office.Interop.Outlook._MailItem).Application.Session.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderJunk);
                parentFolder = (Microsoft.Office.Interop.Outlook.MAPIFolder)(oMail.OOM as Microsoft.Office.Interop.Outlook._MailItem).Parent;

                bRetval = parentFolder.EntryID == junkFolder.EntryID && parentFolder.StoreID == junkFolder.StoreID;
            }
            catch
            {
            }

            if (junkFolder != null)
                ERUtils.ReleaseCOM(junkFolder);

            if (parentFolder != null)
                ERUtils.ReleaseCOM(parentFolder);

            return bRetval;
        }

        /// <summary>
        /// Applies three filters in order: receiving account, sender, then excluded subjects. A
        /// null filter field skips its check, and the first failing check returns false.
        /// </summary>
        private bool ProcessMails_MatchAutorespFilters(MailWrapper mail)
        {
            bool bMatched;

            // Check for matching accounts
            if (m_lstAccounts != null)
            {
                bMatched = false;
                foreach (Account acc in m_lstAccounts)
                {
                    m_log.Debug("CheckAutorespFilters() - To Account " + acc.ToString());
                    if (acc.AutoresponseEnabled)
                    {
                        // Account emails compare case-insensitively with either the SMTP or the
                        // original receiving address. Only accounts with AutoresponseEnabled can
                        // match.
                        if ((!string.IsNullOrEmpty(mail.AccountSmtpEmail) && string.Compare(acc.Email, mail.AccountSmtpEmail, true) == 0) ||
                            (!string.IsNullOrEmpty(mail.AccountOrigEmail) && string.Compare(acc.Email, mail.AccountOrigEmail, true) == 0))
                        {
                            bMatched = true;
                            break;
                        }
                    }
                }

                if (!bMatched)
                {
                    m_log.DebugFormat("CheckAutorespFilters() - Account ({0}) not matched", mail.AccountSmtpOrAnyEmail);
                    return false;
                }
            }

            // Check for matching senders
            if (m_bSendersFromMyContacts)
            {
                // With both sender addresses empty there is nothing to resolve, so the mail is
                // rejected rather than answered.
                if (string.IsNullOrEmpty(mail.SenderEmail) && string.IsNullOrEmpty(mail.SenderSmtpEmail))
                {
                    m_log.Warn("RULE(SendersFromMyContacts): cant read NewMail{.SenderEmail or/and .SenderSmtpEmail}, ignoring email");
                    return false;
                }
                else if (!ResolveEmail(mail.SenderEmail, mail.SenderSmtpEmail))
                {
                    m_log.DebugFormat("CheckAutorespFilters() - Sender ({0}) is not from my contacts", mail.SenderSmtpEmail);
                    return false;
                }
            }
            else if (m_lstSenders != null)
            {
                bMatched = false;
                foreach (Contact contact in m_lstSenders)
                {
                    m_log.Debug("CheckAutorespFilters() - From Sender " + contact.ToString());
                    if (contact.MatchesEmail(mail.SenderEmail, mail.SenderSmtpEmail))
                    {
                        bMatched = true;
                        break;
                    }
                }

                if (!bMatched)
                {
                    m_log.DebugFormat("CheckAutorespFilters() - Sender ({0}) not matched", mail.SenderSmtpOrAnyEmail);
                    return false;
                }
            }

            // Check exluded subjects
            if (m_arSubjects != null)
            {
                string subject = mail.Subject;
                if (!string.IsNullOrEmpty(subject))
                {
                    foreach (string s in m_arSubjects)
                    {
                        m_log.Debug("CheckAutorespFilters() - Ignore subject '" + s + "'");
                        // A case-insensitive substring match, so the excluded entry "out of
                        // office" matches the subject "RE: Out Of Office".
                        if (subject.IndexOf(s, StringComparison.CurrentCultureIgnoreCase) >= 0)
                        {
                            m_log.DebugFormat("CheckAutorespFilters() - Subject pattern ({0}) matched. Mail ignored", s);
                            return false;
                        }
                    } // foreach                        
                } // if( !IsNullOrEmpty ...
            }

            return true;
        }

        /// <summary>
        /// Shared by all instances; created on first use by GetStoreKind.
        /// </summary>
        private static Dictionary<string, TxStoreKind> m_mapStoreID2StoreKind = null;

        /// <summary>
        /// Checks whether sEmail is present in any addressbook. Used for senders in autoresponse filters
        /// </summary>
        private bool ResolveEmail(string sEmailInOriginalFormat, string sEmailInSmtpFormat)
        {
            // Builds up to two candidate addresses, the original one and the SMTP one. The SMTP
            // address is added only if it differs from the original under a case-sensitive
            // compare, so two identical strings are tried once. The method returns true as soon as
            // either address resolves through ResolveNameEx or ResolveName.
            bool bRetval = false;
            // Resolve
            string[] arrAddresses = new string[2];
            int cEmails = 0;
            RDOAddressBook ab = null;
            RDOAddressEntries lst = null;
            RDOAddressEntry ae = null;

            if (!string.IsNullOrEmpty(sEmailInOriginalFormat))
                arrAddresses[cEmails++] = sEmailInOriginalFormat;
            if (!string.IsNullOrEmpty(sEmailInSmtpFormat))
            {
                if (cEmails == 0 || string.Compare(sEmailInSmtpFormat, sEmailInOriginalFormat) != 0)
                    arrAddresses[cEmails++] = sEmailInSmtpFormat;
            }

            if (cEmails == 0)
            {   // Should never happen
                m_log.Warn("cEmails == 0");
                return false;
            }

            try
            {
                ab = AddinApp.Instance.RdoSession.AddressBook;
                for (int i = 0; i < cEmails; i++)
                {
                    // In Outlook < 2010 function ResolveName always returned the original name into which 
                    // was the resolution attempted when the name was not found :-( This did not allow for reliable checking.
                    // So we need to first check resolution of the ResolveNameEx function - this was introduced in Outlook 2010 and returns
                    // a collection of matching addresses. If the collection is empty we are resolving Outlook 2003-2007.
                    try
                    {
                        lst = ab.ResolveNameEx(arrAddresses[i]);
                        // Any non-empty match list counts as found; the first entry's name is read
                        // only for debug logging.
                        if (lst != null && lst.Count > 0)
                        {
                            bRetval = true;
                            if (Globals.IsDebug)
                            {
                                string name = null;
                                try
                                {
                                    ae = lst.GetFirst();
                                    name = ae.Name;
                                }
                                catch { }
                                if (ae != null) { ERUtils.ReleaseCOM(ae); ae = null; }
                                m_log.InfoFormat("{0}: ResolveNameEx({1})[1].Name = \"{2}\"", "NewMailProcessor.ResolveEmail", arrAddresses[i], name);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // This should happen on Outlook < 2010
                        m_log.Warn("NewMailProcessor.ResolveEmail: AB.ResolveNameEx", e);
                    }

                    // Released on each pass so the next address starts with no leftover list.
                    if (lst != null) { ERUtils.ReleaseCOM(lst); lst = null; }

                    if (bRetval) // resolving using ResolveNameEx succeeded
                        break;

                    // If ResolveNameEx did not succeed we need to check Outlook 2003-2007
                    try
                    {
                        ae = ab.ResolveName(arrAddresses[i], false);
                        if (ae != null)
                        {
                            string n = ae.Name;
                            // ResolveName also returns an entry for an unknown name, so only a
                            // returned name that differs from the input counts as a match.
                            if (n != arrAddresses[i])
                            {
                                bRetval = true;
                                if (FendeLio.Globals.IsDebug)
                                {
                                    m_log.InfoFormat("{0}: ResolveName({1}).Name = \"{2}\"", "NewMailProcessor.ResolveEmail", arrAddresses[i], n);
                                }
                            }
                        }
                    }
                    catch { }
                    if (ae != null) { ERUtils.ReleaseCOM(ae); ae = null; }

                    if (bRetval)
                        break;
                } // for
            }   // try
            catch (Exception e)
            {
                m_log.Warn("NewMailProcessor.ResolveEmail", e);
            }
            finally
            {   // Don't forget to release RDO objects
                // Releases whatever an exception left behind; the address book itself is released
                // last.
                if (lst != null) { ERUtils.ReleaseCOM(lst); lst = null; }
                if (ae != null) { ERUtils.ReleaseCOM(ae); ae = null; }
                if (ab != null) { ERUtils.ReleaseCOM(ab); ab = null; }
            }
            return bRetval;
        }
    }
}
