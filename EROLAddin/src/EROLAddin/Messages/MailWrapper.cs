/*
 * Wraps one mail message that may come in as an Outlook object-model MailItem or as a Redemption
 * RDOMail, and builds the other form on demand by looking up the same EntryID and store ID in the
 * matching session. Whenever an Outlook item is held, a Redemption SafeMailItem is built around
 * it. Most readers and writers prefer that safe wrapper and fall back to the RDOMail when only it
 * exists. Parsed transport headers are cached until Dispose, while sender and account addresses
 * are cached for the wrapper's lifetime. Assigning either item through its property first disposes
 * whatever was held, so a new item never sits beside a stale item of the other kind. Higher-level
 * work such as tagging mail type, detecting bounces and auto-forwarding is built on these
 * accessors.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Office.Interop.Outlook;
using Redemption;
using FendeLio;
using FendeLio.Messages;
using FendeLio.Logging;
using Exception = System.Exception;
namespace EROLAddin.Messages
{
    /// <summary>
    /// Wraps either the Outlook.MailItem or the Redemption.RDOMail
    /// So you could manipulate an Outlook mail without the need to think of MAPI or triggering the oppurtunistic locking
    /// precondition - neither OOM nor RDO instance needs not be created
    /// one common interface for triggering mail events - Attach/Detach
    /// errors conditions - every member throws exception if the needed object is not created
    /// </summary>
    internal class MailWrapper : IDisposable
    {
        private const string dbgMODULENAME = "MailWrapper";        

        // standard headers
        private const string X_ER_MAIL_HEADER = "X-Email-Responder-Mail";
        /// <summary>
        /// The setter stores this name as a named string property through SetXCustomHeader, but the
        /// getter parses it from the transport header text, so the two sides read different
        /// storage.
        /// </summary>
        private const string AUTO_MAIL_HEADER = "Auto-Submitted";
        
        /// <summary>
        /// Shared by every instance and created lazily by the first constructor call, because every
        /// public constructor chains to the protected one.
        /// </summary>
        private static ERLogger m_log;

        /// <summary>
        /// Outlook form of the mail. Whenever it is non-null after an assignment or derivation,
        /// m_SafeMail wraps it.
        /// </summary>
        private MailItem m_OomMail;
        /// <summary>
        /// Built each time m_OomMail is set or derived. Field accessors test it before m_RdoMail,
        /// so an Outlook-backed mail goes through Redemption's safe interface.
        /// </summary>
        private SafeMailItem m_SafeMail;
        /// <summary>
        /// Either assigned directly or derived from m_OomMail by GetRDOEx. It is released together
        /// with the other two COM objects in Dispose.
        /// </summary>
        private RDOMail m_RdoMail;

        /// <summary>
        /// Sender cache filled by GetSenderInfo. Null means not read yet, and an empty string means
        /// it was read but nothing was found.
        /// </summary>
        private string m_sSenderName;
        private string m_sSenderEmail;
        private string m_sSenderSmtpEmail;

        /// <summary>
        /// Account cache. ReadAccountEmail sets both fields to empty before looking anything up, so
        /// only null means not read yet.
        /// </summary>
        private string m_sAccountOrigEmail;
        private string m_sAccountSmtpEmail;

        /// <summary>
        /// Lines of the transport header text, split on CRLF. It stays null when the mail has no
        /// header text, so TransportHeaders tries to read it again on each call. Dispose resets it.
        /// </summary>
        private string[] headers = null;

        protected MailWrapper()
        {
            // All public constructors chain here, so the shared logger exists before any member
            // can log.
            if (m_log == null)
                m_log = new ERLogger(typeof(MailWrapper));
        }

        /// <summary>
        /// Wraps an existing Outlook item. The RDO form is looked up only when RDO or GetRDOEx is
        /// first used.
        /// </summary>
        public MailWrapper(MailItem oMailOOM)
            : this()
        {
            // Assigning through the property, not the field, is what creates the SafeMailItem
            // wrapper.
            OOM = oMailOOM;
        }

        /// <summary>
        /// Wraps an existing RDOMail. The Outlook form and its safe wrapper are derived only when
        /// OOM or SAFE is first read.
        /// </summary>
        public MailWrapper(RDOMail oMailRDO)
            : this()
        {
            // The property setter disposes whatever was held before, which on a fresh instance is
            // nothing.
            RDO = oMailRDO;
        }

        /// <summary>
        /// Looks the item up through the Outlook session with no store ID.
        /// </summary>
        public MailWrapper(string entryid)
            : this(entryid, null, API.OOM)
        {}

        /// <summary>
        /// Looks the item up through the Outlook session. A null or empty store ID means no store
        /// ID is passed.
        /// </summary>
        public MailWrapper(string entryid, string storeid)
            : this(entryid, storeid, API.OOM)
        {}

        /// <summary>
        /// Resolves the entry ID through the chosen API. It throws MailNotFoundException when the
        /// lookup throws, returns null or yields something other than a mail. Any object it rejects
        /// is released before the throw so no COM reference is left behind.
        /// </summary>
        public MailWrapper(string entryid, string storeid, API api)
            : this()
        {
            switch (api)
            {
                case API.OOM:
                    object item = null;
                    try
                    {
                        // An empty store ID is replaced with the COM missing-argument value, so
                        // the session is called as if the argument were omitted.
                        item = AddinApp.Instance.OSession.GetItemFromID(entryid, string.IsNullOrEmpty(storeid) ? ERUtils.COMMissingArg : (object)storeid);
                    }
                    catch(Exception ex)
                    {
                        // The original exception is kept as the inner exception so the cause of
                        // the lookup failure is not lost.
                        throw new MailNotFoundException(string.Format("The Outlook item with the entryId {0} could not be found", entryid), ex);
                    }

                    if (item == null)
                        throw new MailNotFoundException(string.Format("The Outlook item with entryID {0} is null", entryid));

                    // The as-cast yields null for any Outlook item type other than MailItem, which
                    // sends control to the release-and-throw branch.
                    MailItem oomMail = item as MailItem;
                    if (oomMail != null)
                    {
                        OOM = oomMail;
                    }
                    else
                    {
                        // The looked-up object was never stored in a field, so it must be released
                        // here or Dispose would never see it.
                        ERUtils.ReleaseCOM(item);
                        throw new MailNotFoundException(string.Format("The Outlook item with entryID {0} is not a MailItem", entryid));
                    }
                    break;

                case API.RDO:
                    RDOMail rdoMail = null;
                    string sMessageClass = null;
                    try
                    {
                        // Same store ID rule as the Outlook branch: an empty store ID becomes the
                        // COM missing argument.
                        rdoMail = AddinApp.Instance.RdoSession.GetMessageFromID(entryid, string.IsNullOrEmpty(storeid) ? ERUtils.COMMissingArg : (object)storeid);
                        // MessageClass is read inside the try, so a failing property access is
                        // also reported as MailNotFoundException.
                        sMessageClass = rdoMail.MessageClass;
                    }
                    catch (Exception ex)
                    {
                        throw new MailNotFoundException(string.Format("The Redemption item with the entryId {0} could not be found", entryid), ex);
                    }

                    if(rdoMail == null)
                        throw new MailNotFoundException(string.Format("The Redemption item with entryID {0} is null", entryid));

                    // Accepts exactly "IPM.Note" or a class that starts with "IPM.Note.". For
                    // example "IPM.Note.SMIME" passes, while "IPM.Notes" and "IPM.Appointment" are
                    // released and rejected.
                    if (!string.IsNullOrEmpty(sMessageClass) &&
                        (sMessageClass == "IPM.Note" || sMessageClass.StartsWith("IPM.Note.")))
                    {
                        RDO = rdoMail;
                    }
                    else
                    {
                        ERUtils.ReleaseCOM(rdoMail);
                        throw new MailNotFoundException(string.Format("The Redemption item with entryID {0} is not a MailItem", entryid));
                    }
                    break;

                default:
                    // Any other API value is rejected with a plain Exception, not
                    // MailNotFoundException.
                    throw new Exception("Unknown api");
            }
        }

        #region object wrapping methods
        #region object accessing properties
        /// <summary>
        /// Mail represented by Outlook.MailItem
        /// </summary>
        public virtual MailItem OOM
        {
            // When only an RDOMail is held, the getter looks up the Outlook item by the RDOMail's
            // EntryID and store ID and caches it with a fresh safe wrapper. An invalid EntryID, a
            // failed lookup or a non-mail result returns null. A null result is not cached, so the
            // lookup is attempted again on the next read.
            get
            {
                if (m_OomMail == null && m_RdoMail != null)
                {
                    if (IsEntryIDValid() == false)
                    {
                        m_log.Warn("Outlook.MailItem could not be retrieved because RDOMail does not have a valid EntryID)");
                        return null;
                    }

                    try
                    {
                        // StoreIDAsObject reads the RDOMail's parent folder. When that fails,
                        // Missing.Value is passed and the lookup runs without a store ID.
                        m_OomMail = AddinApp.Instance.OSession.GetItemFromID(m_RdoMail.EntryID, StoreIDAsObject) as MailItem;
                        if (m_OomMail != null)
                        {
                            m_SafeMail = new SafeMailItemClass();
                            m_SafeMail.Item = m_OomMail;
                        }
                    }
                    catch (Exception ex)
                    {
                        m_log.Warn("Unable to retrieve Outlook.MailItem with the valid message entry ID. ", ex);
                    }
                }

                return m_OomMail;
            }
            // Assigning the same reference does nothing. Any other value first goes through
            // Dispose, which releases the RDOMail, the safe wrapper, the old Outlook item and the
            // cached headers. Assigning an Outlook item therefore also drops any RDO form.
            set
            {
                //if the value is different clean-up
                if (m_OomMail != value)
                {
                    Dispose();

                    m_OomMail = value;
                    if (m_OomMail != null)
                    {
                        m_SafeMail = new SafeMailItemClass();
                        m_SafeMail.Item = m_OomMail;
                    }
                }
            }
        }

        /// <summary>
        /// Hands the Outlook item back to the caller unreleased. The field is cleared before
        /// Dispose, so only the safe wrapper and the RDOMail are released, and the caller now owns
        /// the returned item and must release it.
        /// </summary>
        public MailItem DetachOOM()
        {
            MailItem mailItem = m_OomMail;

            m_OomMail = null;
            
            this.Dispose();

            return mailItem;
        }

        public SafeMailItem SAFE
        {
            get
            {
                //If the OOM has been initialized it will create the m_SafeMail
                MailItem oomInstance = OOM; //just called for side-effect 
                // Null when no Outlook item exists and none can be derived from the RDOMail.
                return m_SafeMail;
            }
        }
        /// <summary>
        /// Mail represented by Redemption.RDOMail
        /// </summary>
        public virtual RDOMail RDO
        {
            // Derives the RDOMail from the Outlook item on first use and logs failures. Use
            // GetRDOEx(false) to probe without logging.
            get
            {
                return GetRDOEx();
            }
            // Same-reference assignment does nothing. Otherwise Dispose also releases the Outlook
            // item and its safe wrapper, so afterwards only the new RDOMail is held.
            set
            {
                //if the value is different clean-up
                if (m_RdoMail != value)
                {
                    Dispose();

                    m_RdoMail = value;
                }
            }
        }

        /// <summary>
        /// When only an Outlook item is held, looks up the RDOMail through the Redemption session
        /// by the Outlook EntryID and store ID, and caches it. An invalid EntryID or an exception
        /// returns null, logged only when bLogError is true. Nothing is cached then, so the next
        /// call tries again.
        /// </summary>
        public virtual RDOMail GetRDOEx(bool bLogError = true)
        {
            if (m_RdoMail == null && m_OomMail != null)
            {
                if (IsEntryIDValid() == false)
                {
                    if (bLogError)
                        FendeLio.Globals.logError("MailWrapper.GetRDOEx", 0, "invalid EntryID");

                    return null;
                }

                try
                {
                    m_RdoMail = AddinApp.Instance.RdoSession.GetMessageFromID(m_OomMail.EntryID, StoreIDAsObject);
                }
                catch (Exception ex)
                {
                    if (bLogError)
                        FendeLio.Globals.logWarning("MailWrapper.GetRDOEx", ex.ToString() + "\n   ----- StackTrace: -----\n   " + new System.Diagnostics.StackTrace(true).ToString());
                }
            }
            return m_RdoMail;
        }

        /// <summary>
        /// Creates a new IPM.Note in the folder, wraps it, and copies this message's content into
        /// it through RDOMail.CopyTo. The returned wrapper belongs to the caller, who must dispose
        /// it. The folder itself is not released here.
        /// </summary>
        public MailWrapper RdoCopyTo(Redemption.RDOFolder oFolder)
        {
            MailWrapper mwCopy = new MailWrapper(oFolder.Items.Add("IPM.Note"));
            RDO.CopyTo(mwCopy.RDO);
            return mwCopy;
        }

        public MailWrapper RdoCopyToOutbox()
        {
            return RdoCopyToOutbox(null);
        }

        /// <summary>
        /// Copies this mail into the Outbox of the default store when sStoreID is null or empty,
        /// otherwise into the Outbox of the named store. The folder and store references are
        /// released in finally, while the returned copy stays alive for the caller. Failures are
        /// rethrown.
        /// </summary>
        public MailWrapper RdoCopyToOutbox(string sStoreID)
        {
            MailWrapper mwResult = null;
            RDOStore rdoStore = null;
            RDOFolder rdoFolderTarget = null;
            try
            {
                if (string.IsNullOrEmpty(sStoreID))
                {
                    rdoFolderTarget = AddinApp.Instance.RdoSession.GetDefaultFolder(rdoDefaultFolders.olFolderOutbox);
                }
                else
                {
                    rdoStore = AddinApp.Instance.RdoSession.GetStoreFromID(sStoreID);
                    rdoFolderTarget = rdoStore.GetDefaultFolder(rdoDefaultFolders.olFolderOutbox);
                }

                mwResult = RdoCopyTo(rdoFolderTarget);
            }
            catch
            {
                if (mwResult != null)
                    mwResult.Dispose();

                throw;
            }
            finally
            {
                // The target folder and store are only needed during the copy. Releasing them here
                // leaves the new message reachable only through the returned wrapper.
                if (rdoFolderTarget != null)
                {
                    ERUtils.ReleaseCOM(rdoFolderTarget);
                    rdoFolderTarget = null;
                }

                if (rdoStore != null)
                {
                    ERUtils.ReleaseCOM(rdoStore);
                    rdoStore = null;
                }
            }

            return mwResult;
        }

        /// <summary>
        /// Uses the OOM property, so an RDO-only wrapper first derives its Outlook item. With modal
        /// true, Display blocks until the inspector is closed.
        /// </summary>
        public void OpenOOM(bool modal)
        {
            OOM.Display(modal);
        }
        #endregion
        #region object methods & properties

        /// <summary>
        /// if OOM and RDO are both NULL then this is not an valid object for 
        /// any operation
        /// </summary>
        /// <returns></returns>
        public virtual bool IsValid()
        {
            // Checks only the fields already held and does not try any lazy lookup. A wrapper that
            // held an item and was then disposed reports false.
            return (m_OomMail != null || m_RdoMail != null);
        }

        /// <summary>
        /// checks if the tring contains a valid value for EntryID (not null, empty string or long enough)
        /// </summary>
        /// <param name="entryid"></param>
        /// <returns></returns>
        public static bool IsEntryIDValid(string entryid)
        {
            // Only non-empty strings longer than three characters pass. For example "abc" fails
            // and "abcd" passes.
            return (!string.IsNullOrEmpty(entryid) && entryid.Length > 3);
        }

        /// <summary>
        /// checks if the underlying OOM/RDO MailItem has a valid EntryID
        /// EntryID in both APIs is of equal length
        /// </summary>
        /// <returns></returns>
        private bool IsEntryIDValid()
        {
            // Takes the Outlook item's EntryID first and reads the RDOMail's only when no Outlook
            // item is held. With neither, null is checked and the result is false.
            string entryid = null;
            if (m_OomMail != null)
            {
                entryid = m_OomMail.EntryID;
            }
            else if (m_RdoMail != null)
            {
                entryid = m_RdoMail.EntryID;
            }

            return IsEntryIDValid(entryid);
        }

        /// <summary>
        /// Reads a raw MAPI property by full tag. It prefers the safe wrapper, and reads from the
        /// RDOMail only when no safe wrapper exists. It uses the fields directly, so it never
        /// triggers a lazy lookup. With no item it throws ArgumentNullException.
        /// </summary>
        public object GetField(int tag)
        {
            if (m_SafeMail != null)
            {
                return m_SafeMail.Fields[tag];
            }
            else if (m_RdoMail != null)
            {
                return m_RdoMail.Fields[tag];
            }
            throw new ArgumentNullException("Neither RdoMail nor Safemail are available");
        }

        /// <summary>
        /// Resolves a named property from its property-set GUID and numeric ID, then ORs the
        /// property type into the low 16 bits to form the full tag. An unresolved name logs an
        /// error and returns null, not throwing.
        /// </summary>
        public object GetField(string sGUID, int nID, int nType)
        {
            int lTag = 0;
            if (m_SafeMail != null)
            {
                lTag = m_SafeMail.GetIDsFromNames(sGUID, nID);
                if (lTag == 0)
                {
                    Globals.logError("MailWrapper.GetField.3", "Cant resolve id=\"" + sGUID + "\\" + nID + "\"");
                    return null;
                }

                // For example, a resolved tag of 0x80120000 with nType 0x1E becomes 0x8012001E,
                // which is then read from the fields.
                lTag |= nType;
                return m_SafeMail.Fields[lTag];
            }
            else if (m_RdoMail != null)
            {
                lTag = m_RdoMail.GetIDsFromNames(sGUID, nID);
                if (lTag == 0)
                {
                    Globals.logError("MailWrapper.GetField.3", "Cant resolve id=\"" + sGUID + "\\" + nID + "\"");
                    return null;
                }

                lTag |= nType;
                return m_RdoMail.Fields[lTag];
            }
            throw new ArgumentNullException("Neither RdoMail nor Safemail are available");
        }

        /// <summary>
        /// Writes a raw property by full tag with the same item preference as GetField(int). It
        /// throws ArgumentNullException when neither item is held.
        /// </summary>
        public void SetField(int tag, object value)
        {
            if (m_SafeMail != null)
            {
                m_SafeMail.Fields[tag] = value;
            }
            else if (m_RdoMail != null)
            {
                m_RdoMail.Fields[tag] = value;
            }
            else
                throw new ArgumentNullException("Neither RdoMail nor Safemail are available");
        }

        /// <summary>
        /// Resolves the header name as a named property in the fixed property-set GUID and writes
        /// the value as an 8-bit string. It does not check for a zero tag, unlike the
        /// three-argument GetField.
        /// </summary>
        public void SetXCustomHeader(string name, string value)
        {
            int lTag;
            if (m_SafeMail != null)
            {
                lTag = m_SafeMail.GetIDsFromNames(@"{00020386-0000-0000-C000-000000000046}", name);
                lTag |= 0x1E; // PT_STRING8
                m_SafeMail.Fields[lTag] = value;
                m_OomMail.Subject = m_OomMail.Subject; //so the changes are applies
            }
            else if (m_RdoMail != null)
            {
                // Same tag building as the safe-wrapper branch, applied to the RDOMail when no
                // Outlook item is held.
                lTag = m_RdoMail.GetIDsFromNames(@"{00020386-0000-0000-C000-000000000046}", name);
                lTag |= 0x1E; // PT_STRING8
                m_RdoMail.Fields[lTag] = value;
                m_RdoMail.Subject = m_RdoMail.Subject;
            }
            else throw new ArgumentNullException("Neither RdoMail nor Safemail are available");
        }

        /// <summary>
        /// Reads the named string property written by SetXCustomHeader. With the same GUID and type
        /// bits, a header written through either API can be read back through either one.
        /// </summary>
        public string GetXCustomHeader(string name)
        {
            int lTag;
            if (m_SafeMail != null)
            {
                lTag = m_SafeMail.GetIDsFromNames(@"{00020386-0000-0000-C000-000000000046}", name);
                lTag |= 0x1E; // PT_STRING8

                return (string)m_SafeMail.Fields[lTag];
            }
            else if (m_RdoMail != null)
            {
                lTag = m_RdoMail.GetIDsFromNames(@"{00020386-0000-0000-C000-000000000046}", name);
                lTag |= 0x1E; // PT_STRING8

                return (string)m_RdoMail.Fields[lTag];
            }
            else throw new ArgumentNullException("Neither RdoMail nor Safemail are available");
        }



        /// <summary>
        /// Same item preference and same ArgumentNullException as GetField(int).
        /// </summary>
        public object GetTagValue(int tag)
        {
            if (m_SafeMail != null)
            {
                return m_SafeMail.Fields[tag];
            }
            else if (m_RdoMail != null)
            {
                return m_RdoMail.Fields[tag];
            }
            else throw new ArgumentNullException("Neither RdoMail nor Safemail are available");
        }

        /// <summary>
        /// Collection of the mail's transport headers
        /// </summary>
        public string[] TransportHeaders
        {
            // Splits the raw header text into lines and drops empty entries, so "A: 1\r\n\r\nB: 2"
            // yields two lines. Lines that continue a folded header become entries of their own
            // and are not joined to their header.
            get
            {
                if (headers == null)
                {
                    // Goes through GetTagValue, so this getter throws ArgumentNullException when
                    // the wrapper holds no item.
                    string header = (string)GetTagValue(0x007D001E); // PR_TRANSPORT_MESSAGE_HEADERS
                    if (!string.IsNullOrEmpty(header))
                        headers = header.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                }
                return headers;
            }
        }

        /// <summary>
        /// Searches in the transport headers for the specified header name. 
        /// </summary>
        /// <param name="headerName">The header name, case-insensitive e.g. "X-Email-Responder-Mail"</param>
        /// <returns>the value of the header, if found, trimmed. null if header is not found or Transport headers are not available</returns>
        public string GetTransportHeaderValue(string headerName)
        {
            // Returns the first header line whose start matches the name, ignoring case. Because
            // this is a prefix test, "From" would also match a line such as "From-Extra: x". The
            // search stops at the first match even when that line has no usable value.
            if (TransportHeaders != null)
            {
                foreach (string header in TransportHeaders)
                {
                    if (header.StartsWith(headerName, StringComparison.OrdinalIgnoreCase))
                    {
                        // Splitting into at most two parts keeps colons inside the value, so
                        // "Date: 10:30" gives "10:30". For "Return-Path:" with nothing after the
                        // colon, the empty part is removed and the lookup returns null. With a
                        // trailing space the value trims to an empty string.
                        string[] values = header.Split(new char[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries);
                        if (values != null && values.Length == 2)
                            return values[1].Trim();
                        break;
                    }
                }
            }
            return null;
        }

        public ERMailType MailType
        {
            // Maps the stored header value to an enum with exact, case-sensitive comparisons. An
            // empty, missing or unknown value gives Non_Er.
            get
            {
                string value = GetXCustomHeader(X_ER_MAIL_HEADER);
                if (string.IsNullOrEmpty(value))
                    return ERMailType.Non_Er;
                if(value == "Autoresponse")
                    return ERMailType.Autoresponse;
                if (value == "Autoforward")
                    return ERMailType.Autoforward;
                if (value == "Command")
                    return ERMailType.Command;

                return ERMailType.Non_Er;
            }
            set
            {
                string type;
                if (value == ERMailType.Non_Er)
                    type = string.Empty;
                else
                    type = value.ToString();

                string autosub;
                switch (value)
                {
                    case ERMailType.Autoforward:
                    case ERMailType.Autoresponse:
                        autosub = "auto-replied";
                        break;

                    case ERMailType.Command:
                        autosub = "auto-generated";
                        break;

                    default:
                        autosub = String.Empty;
                        break;                        
                }

                SetXCustomHeader(X_ER_MAIL_HEADER, type);
                AutoSubmittedHeader = autosub;                
            }
        }

        /// <summary>
        /// Reads the header from the received transport headers. The setter writes it as a named
        /// property of the item.
        /// </summary>
        public string AutoSubmittedHeader
        {
            get
            {
                return GetTransportHeaderValue(AUTO_MAIL_HEADER);
            }
            set
            {
                SetXCustomHeader(AUTO_MAIL_HEADER, value);
            }
        }
                
        /// <summary>
        /// tries to detect if this is mail item (tries to match On Behalf header) or bounce (non-delivery report)
        /// </summary>
        /// <returns></returns>
        public bool IsBounceMail()
        {
            // Treats a mail as a bounce when Return-Path is present and is empty or "<>", or else
            // when the lowercased From contains "mailer-daemon@". For example, a From of
            // "MAILER-DAEMON@host" matches after lowering. Missing transport headers and any
            // exception both give false.
            if (TransportHeaders == null)
            {
                m_log.Debug("Assuming the mail IS NOT BOUNCE due to unavaibility of the transport headers for the mail item.");
                return false;
            }

            try
            {
                string path = GetTransportHeaderValue("Return-Path");

                // When the Return-Path test already decides the result, From is never read and
                // this value is not used.
                string from = string.Empty; //fallback

                bool bounce = false;
                if (path != null)
                {
                    if (String.Empty.Equals(path) || String.Compare(path, "<>", true) == 0)
                    {
                        m_log.DebugFormat("Mail is BOUNCE mail (by Return-path={0})", String.Empty.Equals(path) ? "[empty]" : path);
                        bounce = true;
                    }
                }

                if (!bounce)
                {
                    from = GetTransportHeaderValue("From");
                    if (!string.IsNullOrEmpty(from))
                    {
                        from = from.ToLower();
                        if (from.Contains("mailer-daemon@"))
                        {
                            m_log.DebugFormat("Mail is BOUNCE mail (by From={0}.Contains(\"mailer-daemon@\"))", from);
                            bounce = true;
                        }
                    }
                }

                if (!bounce)
                {
                    m_log.DebugFormat("Mail IS NOT BOUNCE - Return-Path: {0}; From: {1}", path ?? "[null]", from ?? "[null]");
                }

                return bounce;

            }
            catch (Exception ex)
            {
                m_log.Warn("Exception while checking if mail is bounce mail. Assuming NO", ex);
                return false;
            }
        }

        /// <summary>
        /// Returns true for any non-empty Auto-Submitted value other than "no", compared without
        /// regard to case. For example "auto-replied" gives true and "No" gives false. Missing
        /// transport headers, a missing header and exceptions all give false.
        /// </summary>
        public bool IsAutoSubmitted()
        {
            //Check for the Auto-Submitted header            
            if (TransportHeaders == null)
            {
                m_log.Debug("Assuming the mail IS NOT Auto-Submitted due to unavaibility of the transport headers for this mail item");
                return false;
            }

            try
            {
                string autoSubmit = AutoSubmittedHeader;
                if (!string.IsNullOrEmpty(autoSubmit) && String.Compare(autoSubmit, "no", true) != 0)
                {
                    m_log.DebugFormat("Mail is AUTO-GENERATED (by Auto-Gen header={0})", autoSubmit);
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                m_log.Warn("Exception while checking if mail is autogenerated (by header) mail. Assuming NO", ex);
                return false;
            }
        }

        public void SetSafeMailProperty(string name, object value)
        {
            // Sets a property on the safe wrapper by name through late binding. Reading SAFE
            // derives the Outlook item first when only an RDOMail is held.
            typeof(SafeMailItem).InvokeMember(name, BindingFlags.SetProperty, null, SAFE, new object[] { value });
        }

        public object GetSafeMailProperty(string name)
        {
            // Late-bound counterpart of SetSafeMailProperty, targeting the same SAFE object.
            return typeof(SafeMailItem).InvokeMember(name, BindingFlags.GetProperty, null, SAFE, null);
        }

        /// <summary>
        /// Chooses the HTML or plain body by checking the text with MailBody.IsHtml. The safe
        /// wrapper is preferred and the RDOMail is used only without one. When neither item is
        /// held, nothing is written and no exception is thrown.
        /// </summary>
        public void SetBody(string body)
        {
            //Outlook OOM and RDO behave differently

            if (MailBody.IsHtml(body))
            {
                if (m_SafeMail != null)
                {
                    SetSafeMailProperty("HTMLBody", body.ToString());                    
                }
                else if (m_RdoMail != null)
                {
                    m_RdoMail.HTMLBody = body.ToString();
                }
            }
            else
            {
                if (m_SafeMail != null)
                {
                    m_SafeMail.Body = body.ToString();
                }
                else if (m_RdoMail != null)
                {
                    // The format is switched to plain text before the body is written, so the
                    // RDOMail stores the text as a plain body.
                    m_RdoMail.BodyFormat = 1; // plain text
                    m_RdoMail.Body = body.ToString();
                }
            }
        }

        public void SetBody(MailBody body)
        {
            SetBody(body.ToString());
        }

        /// <summary>
        /// Builds a quoted "Original Message" block with From, Sent, To and Subject lines, in HTML
        /// or plain text. It needs the Outlook item and throws when none can be derived. The To
        /// line shows the receiving account's address, not the mail's recipient list.
        /// </summary>
        public string GenerateOrigMsgHeader(bool html)
        {
            if (OOM == null)
                throw new ArgumentNullException("A valid Outlook.MailItem is required to a generate original message header");

            MailBody sbHeader = new MailBody(html);
            sbHeader.AppendLine("----- Original Message -----");
            if (html)
            {
                // SenderName comes from SentOnBehalfOfName. The address prefers the sender's SMTP
                // form and falls back to the raw address or an empty string.
                sbHeader.AppendLine(String.Format(@"From: {0} <a href=""mailto:{1}"">[mailto: {1}]</a>", SenderName, SenderSmtpOrAnyEmail));
            }
            else
            {
                sbHeader.AppendLine(String.Format(@"From: {0} [mailto: {1}]", SenderName, SenderSmtpOrAnyEmail));
            }

            try
            {
                // The "F" format is the full date and time pattern of the current culture. If
                // reading SentOn throws, the Sent line is left out.
                sbHeader.AppendLine(String.Format("Sent: {0:F}", this.OOM.SentOn));
            }
            catch
            {

            }
            sbHeader.AppendLine(String.Format("To: {0}", this.AccountSmtpOrAnyEmail));
            // If reading the subject throws, the Subject line is left out. An empty subject still
            // produces a bare "Subject:" line.
            try
            {
                if (!String.IsNullOrEmpty(this.OOM.Subject))
                {
                    sbHeader.AppendLine(String.Format(
                        "Subject: {0}", this.OOM.Subject));
                }
                else
                {
                    sbHeader.AppendLine("Subject:");
                }
            }
            catch
            {
            }
            return sbHeader.ToString();
        }

        /// <summary>
        /// Picks HTML or plain text to match this mail's own body, which costs a full body read.
        /// </summary>
        public string GenerateOrigMsgHeader()
        {
            return GenerateOrigMsgHeader(IsBodyHtml());
        }

        public string To
        {
            // Chooses the item by the fields, so an RDO-only wrapper reads the RDOMail and does
            // not derive an Outlook item. With no item it returns null.
            get
            {
                if(m_SafeMail != null)
                {
                   return SAFE.To;
                }
                if(m_RdoMail != null)
                {
                    return RDO.To;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // For an OutlookVersion of 10 or below, the recipient list is rebuilt with one
                // SMTP recipient whose name and address are both the given value. Newer versions
                // set the To property directly.
                if (ERUtils.OutlookVersion <= 10) //Outlook 2002 and below ?
                {
                    RemoveAllRecipients();
                    AddRecipient(value, value, OlMailRecipientType.olTo);
                }
                else
                {
                    if (m_SafeMail != null)
                    {
                        SetSafeMailProperty("To", value);
                    }
                    else if (m_RdoMail != null)
                    {
                        m_RdoMail.To = value;
                    }
                }
            }
        }

        /// <summary>
        /// Adds a recipient with address type SMTP, using an empty name when name is null or empty.
        /// When no item is held, nothing happens.
        /// </summary>
        public void AddRecipient(string name, object address, OlMailRecipientType type)
        {
            if (m_SafeMail != null)
            {
                m_SafeMail.Recipients.AddEx(string.IsNullOrEmpty(name) ? string.Empty : name /* Name */, address /* Address */, "SMTP" /* AddressType */, (int)type);
            }
            else if (m_RdoMail != null)
            {
                m_RdoMail.Recipients.AddEx(string.IsNullOrEmpty(name) ? string.Empty : name /* Name */, address /* Address */, "SMTP" /* AddressType */, (int)type);
            }
        }

        public void RemoveAllRecipients()
        {
            if (m_SafeMail != null)
            {
                Redemption.SafeRecipients rcps = m_SafeMail.Recipients;
                if (rcps != null && rcps.Count > 0)
                {
                    // Removes from the highest index down to 1, so each removal leaves the indexes
                    // still to be removed unchanged. For example, with three recipients it removes
                    // 3, then 2, then 1.
                    for (int i = m_SafeMail.Recipients.Count; i >= 1; i--)
                        m_SafeMail.Recipients.Remove((object)i);
                }

                // The collection fetched at the start is released here. The loop above fetches the
                // collection again on each step.
                ERUtils.ReleaseCOM(rcps);
                rcps = null;
            }
            else if (m_RdoMail != null && m_RdoMail.Recipients != null)
            {
                Redemption.RDORecipients rcps = m_RdoMail.Recipients;
                if (rcps != null && rcps.Count > 0)
                {
                    for (int i = m_RdoMail.Recipients.Count; i >= 1; i--)
                        m_RdoMail.Recipients.Remove((object)i);
                }

                ERUtils.ReleaseCOM(rcps);
                rcps = null;
            }
        }

        /// <summary>
        /// Asks the held item to resolve all of its recipients. When neither item is held, or the
        /// item has no recipient collection, nothing happens.
        /// </summary>
        public void ResolveRecipients()
        {
            if (m_SafeMail != null)
            {
                if (m_SafeMail.Recipients != null)
                    m_SafeMail.Recipients.ResolveAll();
            }
            else if (m_RdoMail != null)
            {
                if (m_RdoMail.Recipients != null)
                    m_RdoMail.Recipients.ResolveAll(false, ERUtils.COMMissingArg);
            }
        }

        /// <summary>
        /// Reads and writes the Outlook item directly, not through the safe wrapper, and falls back
        /// to the RDOMail. With no item the getter returns null and the setter does nothing.
        /// </summary>
        public string Subject
        {
            get
            {
                if (m_OomMail != null)
                {
                    return m_OomMail.Subject;
                }
                if (m_RdoMail != null)
                {
                    return RDO.Subject;
                }
                return null;
            }

            set
            {
                if (m_OomMail != null)
                {
                    m_OomMail.Subject = value;
                }
                else if (m_RdoMail != null)
                {
                    RDO.Subject = value;
                }
            }
        }

        public bool UnRead
        {
            // Reads the Outlook item when one is held. Otherwise it returns false when no RDOMail
            // is held either.
            get
            {
                if (m_OomMail != null)
                {
                    return m_OomMail.UnRead;
                }
                else
                {
                    return m_RdoMail != null && RDO.UnRead;
                }
            }
            set
            {
                // Writes through the late-bound safe wrapper when one exists, otherwise through
                // the RDOMail. With neither, the value is dropped.
                if (m_SafeMail != null)
                    SetSafeMailProperty("UnRead", value);
                else if (m_RdoMail != null)
                    RDO.UnRead = value;
            }
        }

        /// <summary>
        /// Turns an empty store ID into Missing.Value, so a GetItemFromID or GetMessageFromID call
        /// made with it runs without a store ID.
        /// </summary>
        private object StoreIDAsObject
        {
            get
            {
                string storeID = StoreID;
                return string.IsNullOrEmpty(storeID) ? Missing.Value : (object)storeID;
            }
        }

        /// <summary>
        /// Takes the store ID from the item's parent folder. On any exception it logs and returns
        /// an empty string, for example when the Outlook item's parent is not a MAPIFolder and the
        /// cast gives null. Both folder references are released in finally.
        /// </summary>
        public string StoreID
        {
            get
            {
                string sResult = "";
                MAPIFolder folder = null;
                RDOFolder rdoFolder = null;

                try
                {
                    if (m_OomMail != null)
                    {
                        folder = m_OomMail.Parent as MAPIFolder;
                        sResult = folder.StoreID;
                    }
                    else if (m_RdoMail != null)
                    {
                        rdoFolder = (RDOFolder)m_RdoMail.Parent;
                        sResult = rdoFolder.StoreID;
                    }
                }
                catch (Exception ex)
                {
                    FendeLio.Globals.logError("MailWrapper.StoreID", ex);
                }
                finally
                {
                    ERUtils.ReleaseCOM(folder);
                    ERUtils.ReleaseCOM(rdoFolder);
                }
                return sResult;
            }
        }

        public string AccountOrigEmail
        {
            get
            {
                // Both fields are tested, so a cache that is only half filled still triggers a
                // full re-read.
                if (m_sAccountOrigEmail == null || m_sAccountSmtpEmail == null) ReadAccountEmail();
                return m_sAccountOrigEmail;
            }
        }

        public string AccountSmtpEmail
        {
            get
            {
                if (m_sAccountOrigEmail == null || m_sAccountSmtpEmail == null) ReadAccountEmail();
                return m_sAccountSmtpEmail;
            }
        }

        /// <summary>
        /// Prefers the SMTP form, then the original address, then an empty string. ReadAccountEmail
        /// runs first if either field is still null.
        /// </summary>
        public string AccountSmtpOrAnyEmail
        {
            get
            {
                if (m_sAccountOrigEmail == null || m_sAccountSmtpEmail == null) ReadAccountEmail();
                if (!string.IsNullOrEmpty(m_sAccountSmtpEmail))
                    return m_sAccountSmtpEmail;
                else
                {
                    if (!string.IsNullOrEmpty(m_sAccountOrigEmail))
                        return m_sAccountOrigEmail;
                    else
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// First reads the received-by address. If it contains '@', it is taken as both the
        /// original and the SMTP address. Otherwise the SMTP address is looked up from the
        /// received-by entry ID through the Redemption address book. Every failure is swallowed, so
        /// the fields end as empty strings, never null, and later reads do not retry.
        /// </summary>
        private void ReadAccountEmail()
        {
            string sAccount = null;
            RDOAddressEntry rdoAE = null;
            string sEntryID = null;
            string sTemp = null;

            m_sAccountOrigEmail = string.Empty;
            m_sAccountSmtpEmail = string.Empty;

            try
            {
                // GetField throws when no item is held. That exception is swallowed here, so a
                // wrapper with no item ends with both fields empty.
                sAccount = (string)GetField(0x0076001E); // PR_RECEIVED_BY_EMAIL_ADDRESS
                if (sAccount != null)
                    sAccount = sAccount.Trim();
            }
            catch { }

            if (!string.IsNullOrEmpty(sAccount))
            {
                m_sAccountOrigEmail = sAccount;

                int nPos = sAccount.IndexOf('@');
                // Only the presence of '@' is checked. Any such value returns early and skips the
                // address-book lookup.
                if (nPos != -1)
                {
                    m_sAccountSmtpEmail = sAccount;
                    return;
                }
            }

            try
            {
                object objEID = GetField(0x003F0102); // PR_RECEIVED_BY_ENTRYID
                if (AddinUtils.MAPIUtils != null)
                {
                    // Converts the binary entry ID to the string form that GetAddressEntryFromID
                    // accepts. The lookup is skipped when the MAPI helper is unavailable.
                    sEntryID = AddinUtils.MAPIUtils.HrArrayToString(objEID);
                    if (!string.IsNullOrEmpty(sEntryID))
                    {
                        rdoAE = AddinApp.Instance.RdoSession.GetAddressEntryFromID(sEntryID);
                        if (rdoAE != null)
                            sTemp = rdoAE.SMTPAddress;
                    }
                }
            }
            catch { }

            //keep in mind ERUtils.ReleaseCOM BLOCKS while waiting for the ThreadPool Thread to release appropriate RCW
            finally
            {
                // The address entry is released in both the success and the failure case.
                if (rdoAE != null)
                {
                    ERUtils.ReleaseCOM(rdoAE);
                    rdoAE = null;
                }
            }

            // The original address is filled from the SMTP address only when the first lookup
            // found nothing.
            if (!string.IsNullOrEmpty(sTemp))
            {
                m_sAccountSmtpEmail = sTemp;
                if (string.IsNullOrEmpty(m_sAccountOrigEmail))
                    m_sAccountOrigEmail = m_sAccountSmtpEmail;
            }
        }

        public string SenderName
        {
            // Returns the sent-on-behalf-of name, read once by GetSenderInfo, not a separate
            // sender display name.
            get
            {
                if (m_sSenderName == null) GetSenderInfo();
                return m_sSenderName;
            }
        }
        public string SenderEmail
        {
            // Raw sender address as the item reports it. It is not converted to SMTP.
            get
            {
                if (m_sSenderEmail == null) GetSenderInfo();
                return m_sSenderEmail;
            }
        }
        public string SenderSmtpEmail
        {
            // The SMTP address resolved from the sender's address entry, or an empty string when
            // it could not be resolved.
            get
            {
                if (m_sSenderSmtpEmail == null) GetSenderInfo();
                return m_sSenderSmtpEmail;
            }
        }
        public string SenderSmtpOrAnyEmail
        {
            get
            {
                // Prefers the SMTP address, then the raw address, then an empty string.
                if (m_sSenderEmail == null || m_sSenderSmtpEmail == null) GetSenderInfo();
                if (!string.IsNullOrEmpty(m_sSenderSmtpEmail))
                    return m_sSenderSmtpEmail;
                else
                {
                    if (!string.IsNullOrEmpty(m_sSenderEmail))
                        return m_sSenderEmail;
                    else
                        return string.Empty;
                }
            }
        }

        public string Body
        {
            // When OutlookVersion is 11 or higher, the HTML body is used only when the body format
            // says HTML. For lower versions the HTML body is read and thrown away if it contains
            // the localized "converted from plain text" marker. In every case an empty result
            // falls back to the plain Body.
            get
            {
                string sBody = string.Empty;
                if (m_SafeMail != null)
                {
                    if (ERUtils.OutlookVersion >= 11) ////2003 = 11, 2007 = 12
                    {
                        if (OOM.BodyFormat == OlBodyFormat.olFormatHTML)
                            sBody = SAFE.HTMLBody;
                    }
                    else
                    {
                        sBody = SAFE.HTMLBody;

                        // Redemption does not have correct Body Format properties and
                        // converts plain text body to HTML, so we must use this to distinguish HTML from plain text
                        if (!string.IsNullOrEmpty(sBody) && sBody.Length <= 100000)
                        {
                            string sConvertedFromPlain =
                                Res.Instance.GetString("Outlook_ConvertedFromPlainText");
                            if (sBody.IndexOf(sConvertedFromPlain) >= 0)
                            {
                                m_log.DebugFormat("SafeMail.HTMLBody contains \"{0}\". Assuming it's plain text mail", sConvertedFromPlain);
                                sBody = null;
                            }
                        }
                    }

                    // Reached for plain-format mails and for bodies discarded by the marker test,
                    // so the plain text is returned instead.
                    if (string.IsNullOrEmpty(sBody))
                        sBody = SAFE.Body;
                }
                else if (m_RdoMail != null)
                {
                    // Same version split as the safe-wrapper branch, using BodyFormat 2 for HTML.
                    if (ERUtils.OutlookVersion >= 11) ////2003 = 11, 2007 = 12
                    {
                        if(RDO.BodyFormat == 2) // HTML
                            sBody = RDO.HTMLBody;
                    }
                    else
                    {
                        sBody = RDO.HTMLBody;

                        // Redemption does not have correct Body Format properties and
                        // converts plain text body to HTML, so we must use this to distinguish HTML from plain text
                        string sConvertedFromPlain =
                            Res.Instance.GetString("Outlook_ConvertedFromPlainText");
                        if (sBody.IndexOf(sConvertedFromPlain) >= 0)
                        {
                            m_log.DebugFormat("RdoMail.HTMLBody contains \"{0}\". Assuming it's plain text mail", sConvertedFromPlain);
                            sBody = null;
                        }
                    }

                    if (string.IsNullOrEmpty(sBody))
                        sBody = RDO.Body;
                }
                return sBody;
            }
        }

        public void Send()
        {
            // Prefers the safe wrapper, then the RDOMail. With neither, it only logs a warning and
            // does not throw.
            if (m_SafeMail != null)
            {
                SAFE.Send();
            }
            else if (m_RdoMail != null)
            {
                RDO.Send();
            }
            else
                m_log.Warn("Unable to Send(). No Outlook mail object found");
        }

        public void Save()
        {
            // Prefers the Outlook item, then the RDOMail. With neither, it only logs a warning.
            if (m_OomMail != null)
            {
                OOM.Save();
            }
            else if (m_RdoMail != null)
            {
                RDO.Save();
            }
            else
                m_log.Warn("Unable to Save(). No Outlook mail object found");

        }

        /// <summary>
        /// Forwards this mail when the rule is enabled or force is set, the sender matches and the
        /// rule has a valid recipient. Without force, it skips recipients already in the given
        /// collection. The forward gets an "FW:" subject, may have its text compressed and its
        /// attachments removed, is tagged as an Autoforward mail, then saved and sent. It returns
        /// true only after a send. Skips and exceptions return false.
        /// </summary>
        public bool AutoforwardMail(AutofwdRule rule, ICollection<string> alreadySentToRecipients, bool force)
        {
            MailItem oomMailNewFwd = null;
            MailWrapper mwNewFwd = null;
            Redemption.Attachments oomAttachments = null;
            try
            {
                // A null rule returns false without logging. The catch below would otherwise
                // format a null rule.
                if (rule != null && (rule.Enabled || force))
                {
                    //Check the sender
                    if (rule.MatchSender(SenderEmail, SenderSmtpEmail))
                    {
                        if(rule.Recipient == null || rule.Recipient.IsValid() == false)
                        {
                            m_log.WarnFormat("!!! BUG incomplete autofoward rule ({0}) found! Recipient or his e-mail address is invalid!", rule.ToString());
                        }
                        else
                        {
                            //Retrieve the fwd email
                            string forwardAddress = rule.Recipient.EAddress.ToLower();

                            //if not forcibly forwarded and we've already sent a fwd to the recipient, do not sent it again
                            if (force == false && alreadySentToRecipients != null && alreadySentToRecipients.Contains(forwardAddress))
                            {
                                m_log.DebugFormat("This mail has already been autoforwarded to this recipient ({0}). Not sending another autoforward. Matched rule - \"{1}\"", forwardAddress, rule.ToString());
                            }
                            else
                            {
                                m_log.DebugFormat("The mail matched forwarding rule \"{0}\". Attempting to forward the mail", rule.ToString());

                                //Use the Redemption in some cases                                
                                if (this.OOM.DownloadState == OlDownloadState.olHeaderOnly && ERUtils.OutlookVersion == 14)
                                {
                                    RDOMail rdoNewFwd = null;
                                    RDOStore rdoMailStore = null;
                                    RDOAccount rdoAccountLocal = null;

                                    try
                                    {
                                        rdoNewFwd = RDO.Forward();
                                        rdoNewFwd.Save();

                                        rdoMailStore = rdoNewFwd.Store;
                                        // The saved forward's store EntryID is passed as the store
                                        // ID, so the lookup targets the store where the forward
                                        // was saved.
                                        oomMailNewFwd = AddinApp.Instance.OSession.GetItemFromID(rdoNewFwd.EntryID, rdoMailStore.EntryID) as MailItem;
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failure here is only logged. oomMailNewFwd stays null
                                        // and the Outlook Forward call below is used instead.
                                        FendeLio.Globals.logError("MailWrapper.AutoforwardMail", ex, "RDO.Forward");
                                    }
                                    finally
                                    {
                                        if (rdoAccountLocal != null)
                                            ERUtils.ReleaseCOM(rdoAccountLocal);

                                        if (rdoNewFwd != null)
                                            ERUtils.ReleaseCOM(rdoNewFwd);

                                        if (rdoMailStore != null)
                                            ERUtils.ReleaseCOM(rdoMailStore);
                                    }

                                }

                                //otherwise use OOM
                                if (oomMailNewFwd == null)
                                    oomMailNewFwd = this.OOM.Forward();

                                //wrap
                                mwNewFwd = new MailWrapper(oomMailNewFwd);

                                #region "Subject"
                                // Prepend the Subject with FW:
                                string Subject = this.Subject;
                                if (!string.IsNullOrEmpty(Subject))
                                {
                                    // The rule's compression is applied to the subject text before
                                    // "FW: " is prepended. A missing or empty subject gives a bare
                                    // "FW:".
                                    mwNewFwd.Subject = "FW: " + rule.Compression.Compress(Subject);
                                }
                                else
                                {
                                    mwNewFwd.Subject = "FW:";
                                }
                                #endregion

                                #region "Body"
                                if (rule.Compression != MailCompression.None) //compress
                                {
                                    // Replaces the forward's body with this mail's plain body
                                    // after compression. With no compression, the body Outlook
                                    // produced for the forward is left as it is.
                                    mwNewFwd.SAFE.Body = rule.Compression.Compress(SAFE.Body);
                                }
                                #endregion

                                #region "Categories"
                                // The category string is written straight to the Outlook item and
                                // replaces any categories the forward already had.
                                oomMailNewFwd.Categories = ERUtils.AppName;
                                #endregion

                                #region "Attachments"
                                // Delete all attachments of the forwarded message if needed
                                if (rule.Attachments == false)
                                {
                                    mwNewFwd.RemoveAllAttachments();
                                }

                                #endregion

                                #region "Recipients"
                                // The To setter replaces the forward's recipients with the rule
                                // recipient's address.
                                mwNewFwd.To = rule.Recipient.EAddress;
                                #endregion

                                // Writes the Autoforward header and sets Auto-Submitted to
                                // "auto-replied" on the forward.
                                mwNewFwd.MailType = ERMailType.Autoforward;

                                // The forward is saved, so the header and property changes made
                                // above are stored before sending.
                                mwNewFwd.Save();

                                // The address is added only after Send returns. A failed send
                                // leaves the collection unchanged, so a later call can try again.
                                mwNewFwd.Send();

                                // mark that this mail has been autoforwarded
                                if(alreadySentToRecipients != null)
                                    alreadySentToRecipients.Add(forwardAddress);

                                m_log.Debug("The autofowarding rule applied successfully");

                                return true; //rule applied successfully
                            }
                        }
                    }
                }
                return false;

            }
            catch (Exception ex)
            {
                m_log.Warn(string.Format("BUG! FAILED to apply Autoforwarding rule {0} due to exception", rule.ToString()), ex);                
                return false;
            }
            finally
            {
                // Disposing the forward's wrapper also releases the new Outlook item it wraps,
                // whether the forward was sent or the process failed.
                if (mwNewFwd != null)
                {
                    mwNewFwd.Dispose();
                    mwNewFwd = null;
                }

                if(oomAttachments != null)
                {
                    ERUtils.ReleaseCOM(oomAttachments);
                    oomAttachments = null;
                }
            }
        }
        
        /// <summary>
        /// Non-forced form: disabled rules are skipped, and so are recipients already in the
        /// collection.
        /// </summary>
        public bool AutoforwardMail(AutofwdRule rule, ICollection<string> alreadySentToRecipients)
        {
            return AutoforwardMail(rule, alreadySentToRecipients, false);
        }

        public bool IsBodyHtml()
        {
            // Uses the version-dependent body detection of Body, so reading it fetches the whole
            // body.
            return MailBody.IsHtml(Body);
        }

        public System.Reflection.EventInfo AttachToMailEvent(string eventName, MethodInfo method, out Delegate handler)
        {
            // Looks up the event by name on the Outlook item events interface. An unknown name
            // returns null with a null handler and attaches nothing.
            System.Reflection.EventInfo evInfo = typeof(ItemEvents_10_Event).GetEvent(eventName);
            if (evInfo == (EventInfo)null)
            {
                handler = null;
                return null;
            }

            // No target object is passed to CreateDelegate, so the method is bound without an
            // instance. The returned EventInfo and handler are the pair DetachFromMailEvent needs.
            handler = Delegate.CreateDelegate(evInfo.EventHandlerType, method);
            evInfo.AddEventHandler(OOM, handler);

            return evInfo;
        }

        public void DetachFromMailEvent(System.Reflection.EventInfo evInfo, Delegate del)
        {
            // Must get the same EventInfo and delegate that AttachToMailEvent returned. It goes
            // through OOM, so the Outlook item must still be held or derivable.
            evInfo.RemoveEventHandler(OOM, del);
        }

        public int RemoveAllAttachments()
        {
            // Returns how many attachments there were before removal, or 0 when there were none or
            // no item is held. Removal runs from the highest index down, so earlier indexes stay
            // valid.
            int nAttachCount = 0;
            
            if (m_OomMail != null)
            {
                // For an Outlook item, the attachments are removed through the safe wrapper's
                // collection, not through the Outlook object model.
                IAttachments attachments = SAFE.Attachments;
                if (attachments != null && attachments.Count > 0)
                {
                    nAttachCount = attachments.Count;
                    for (int i = nAttachCount; i > 0; i--)
                    {
                        attachments.Remove(i);
                    }
                }
                ERUtils.ReleaseCOM(attachments);
                attachments = null;
            }
            else if (m_RdoMail != null)
            {
                RDOAttachments attachments = RDO.Attachments;
                if (attachments != null && attachments.Count > 0)
                {
                    nAttachCount = attachments.Count;
                    for (int i = nAttachCount; i > 0; i--)
                    {
                        attachments.Remove(i);
                    }

                }

                ERUtils.ReleaseCOM(attachments);
                attachments = null;
            }
            return nAttachCount;
        }

        /// <summary>
        /// Chooses which session the entry-ID constructor uses for the lookup.
        /// </summary>
        public enum API
        {
            OOM,
            RDO
        }

        /// <summary>
        /// Each name except Non_Er is written verbatim into the custom header by MailType. Non_Er
        /// is written as an empty string.
        /// </summary>
        public enum ERMailType
        {
            Non_Er,
            Autoresponse,
            Autoforward,
            Command
        }
        #endregion
        #endregion
        #region IDisposable Members
        public virtual void Dispose()
        {
            // The safe wrapper is released before the Outlook item it wraps. All three fields are
            // then cleared, so the wrapper can take a new item through the OOM or RDO setters.
            ERUtils.ReleaseCOM(m_SafeMail);
            ERUtils.ReleaseCOM(m_RdoMail);
            ERUtils.ReleaseCOM(m_OomMail);
            m_RdoMail = null;
            m_SafeMail = null;
            m_OomMail = null;
            // Only the header cache is reset. Sender and account caches keep their values after
            // Dispose.
            headers = null;
        }
        #endregion
        #region private helper functions
        /// <summary>
        /// Fills the three sender fields once. It uses the safe wrapper when one exists or can be
        /// derived, otherwise the RDOMail. Any failure leaves empty strings, never null for the
        /// SMTP address, so the cache is not read again.
        /// </summary>
        private void GetSenderInfo()
        {
            try
            {
                // Reading SAFE can derive an Outlook item from an RDO-only wrapper, so an RDO mail
                // often takes this branch too.
                if (SAFE != null)
                {
                    m_sSenderName = SAFE.SentOnBehalfOfName;
                    m_sSenderEmail = SAFE.SenderEmailAddress;
                    
                    Redemption.AddressEntry entry = null;
                    try
                    {
                        // The SMTP address comes from the sender's address entry. If reading it
                        // throws, the field is set to null and then turned into an empty string
                        // below.
                        entry = SAFE.Sender;
                        if (entry != null)
                            m_sSenderSmtpEmail = entry.SMTPAddress;
                        
                    }
                    catch
                    {
                        m_sSenderSmtpEmail = null;
                    }

                    finally
                    {
                        FendeLio.ERUtils.ReleaseCOM(entry);
                        entry = null;
                    }

                    // final checks
                    if (m_sSenderSmtpEmail == null)
                    {
                        m_sSenderSmtpEmail = string.Empty;
                    }
                }
                else if (RDO != null)
                {
                    // Same name and address source as the safe branch, read straight from the
                    // RDOMail.
                    m_sSenderName = RDO.SentOnBehalfOfName;
                    m_sSenderEmail = RDO.SenderEmailAddress;

                    string senderEmailType = RDO.SenderEmailType;
                    // When the sender's address type is already SMTP (compared without regard to
                    // case), the raw address is reused and no address entry is fetched.
                    if (!string.IsNullOrEmpty(senderEmailType) && String.Compare(senderEmailType, "SMTP", true) == 0)
                    {
                        m_sSenderSmtpEmail = m_sSenderEmail;
                    }
                    else
                    {
                        RDOAddressEntry rdoEntry = null;
                        try
                        {
                            rdoEntry = RDO.Sender;
                            if (rdoEntry != null)
                                m_sSenderSmtpEmail = rdoEntry.SMTPAddress;
                        }
                        catch
                        {
                            m_sSenderSmtpEmail = null;
                        }
                        finally
                        {
                            FendeLio.ERUtils.ReleaseCOM(rdoEntry);
                            rdoEntry = null;
                        }
                    }

                    // final checks
                    if (m_sSenderSmtpEmail == null)
                    {
                        m_sSenderSmtpEmail = string.Empty;
                    }
                }
                else
                {
                    m_sSenderName = string.Empty;
                    m_sSenderEmail = string.Empty;
                    m_sSenderSmtpEmail = string.Empty;
                }
            }

            catch (Exception ex)
            {
                // All three fields are overwritten with empty strings, including any that were
                // read before the exception.
                m_log.Warn("Exception while getting mail sender info (GetSenderInfo())", ex);

                m_sSenderName = string.Empty;
                m_sSenderEmail = string.Empty;
                m_sSenderSmtpEmail = string.Empty;
            }
        }
        #endregion

    }
}
