/*
 * Wraps a Skype API object and turns its online status and authorization state into one of four
 * status names, plus an optional localized label and tooltip. EnsureInitialized creates the API
 * object lazily and subscribes to its attach and online-status events; both of them only raise
 * OnStatusChanged so that the owner can query again. GetCurrentStatusInfo is the query path: it
 * initializes if needed, maps the status, overrides it with no-access text when authorization is
 * denied or pending, and falls back to GetCurrentStatusInfo_OnError on failure. Errors and text
 * lookups leave through the OnError and OnLang events.
 */
using System;
using FendeLio;
using SKYPE4COMLib;

namespace ERService
{
    internal class SkypeStatusProviderImp
    {
        private const string dbgMODULENAME = "SkypeStatusProviderImp";
        #region constants
        /// <summary>
        /// GetCurrentStatusInfo only ever hands out these four names as sName.
        /// </summary>
        public const string STATUS_BUSY = "Busy";
        public const string STATUS_ONLINE = "Online";
        public const string STATUS_OFFLINE = "Offline";
        public const string STATUS_AWAY = "Away";

        /// <summary>
        /// Language keys passed to OnLang; when nothing subscribes, they are returned unchanged as
        /// the display text.
        /// </summary>
        public const string LID_NOACCESS_LBL = "LID_SKYPESTATUSPROVIDER_NOACCESS_LBL";
        public const string LID_NOACCESS_TT = "LID_SKYPESTATUSPROVIDER_NOACCESS_TT";

        public const string LID_NOTINSTALLED_LBL = "LID_SKYPESTATUSPROVIDER_NOTINSTALLED_LBL";
        public const string LID_NOTINSTALLED_TT = "LID_SKYPESTATUSPROVIDER_NOTINSTALLED_TT";

        public const string LID_NOTINSTALLED4COM_LBL = "LID_SKYPESTATUSPROVIDER_NOTINSTALLED4COM_LBL";
        public const string LID_NOTINSTALLED4COM_TT = "LID_SKYPESTATUSPROVIDER_NOTINSTALLED4COM_TT";

        public const string LID_UNKNOWNERROR_LBL = "LID_STATUSPROVIDER_UNKNOWNERROR_LBL";
        public const string LID_UNKNOWNERROR_TT = "LID_STATUSPROVIDER_UNKNOWNERROR_TT";
       
        #endregion
        #region Events
        public delegate void StatusChangedHandler();
        public event StatusChangedHandler OnStatusChanged;
        public delegate void ErrorHandler(string sWhere, string sDesc);
        public event ErrorHandler OnError;
        public delegate string Lang(string sLID);
        public event Lang OnLang;
        #endregion

        private SkypeAPI m_skype;
        public SkypeAPI API
        {
            get { return m_skype; }
        }

        /// <summary>
        /// Creates and subscribes the API object only on the first successful call; later calls
        /// just report that it exists. If construction or subscription throws, the error goes to
        /// OnError and any partly built object is disposed and cleared, so the next call retries
        /// from scratch.
        /// </summary>
        public bool EnsureInitialized()
        {
            try
            {
                if (m_skype == null)
                {
                    m_skype = new SkypeAPI();

                    m_skype.AttachStatusChanged += new SkypeAPI.AttachStatusChangedHandler(m_skype_AttachStatusChanged);
                    m_skype.OnlineStatusChanged += new SkypeAPI.OnlineStatusChangedHandler(m_skype_OnlineStatusChanged);
                }
            }
            catch (Exception ex)
            {
                if (OnError != null)
                    OnError("SkypeStatusProviderImp.EnsureInitialized", ex.ToString());

                if (m_skype != null)
                {
                    m_skype.Dispose();
                    m_skype = null;
                }
            }

            return (m_skype != null);
        }

        public void EnsureAttached()
        {
            // Does nothing before EnsureInitialized has succeeded, and attaches only when not
            // already attached.
            if (m_skype != null && !m_skype.IsAttached())
                m_skype.Attach();
        }
        public void Dispose()
        {
            if (m_skype != null)
            {
                m_skype.Dispose();
                // Clearing the field lets a later EnsureInitialized build a fresh API object.
                m_skype = null;
            }
        }

        /// <summary>
        /// Both Skype handlers ignore their argument: the owner re-reads the state through
        /// GetCurrentStatusInfo.
        /// </summary>
        void m_skype_AttachStatusChanged(SKYPE4COMLib.TAttachmentStatus nStatus)
        {
            if (OnStatusChanged != null)
                OnStatusChanged();
        }

        void m_skype_OnlineStatusChanged(SKYPE4COMLib.TOnlineStatus nStatus)
        {
            if (OnStatusChanged != null)
                OnStatusChanged();
        }

        public void GetCurrentStatusInfo(out string sName, out string sStateLabel, out string sStateTooltip)
        {
            // Label and tooltip stay null on the normal path unless access is denied or pending;
            // for example, Online with access granted yields (Online, null, null).
            sName = null;
            sStateLabel = null;
            sStateTooltip = null;

            try
            {
                if (!EnsureInitialized())
                {
                    GetCurrentStatusInfo_OnError(out sName, out sStateLabel, out sStateTooltip);
                    return;
                }

                TOnlineStatus nOnlineStatus = m_skype.OnlineStatus;
                SkypeAPIAuthorization nAuthorization = m_skype.Authorization;

                // Do-not-disturb maps to Busy, SkypeMe and SkypeOut map to Online, and
                // not-available, unknown and any unlisted value map to Offline.
                switch (nOnlineStatus)
                {
                    case TOnlineStatus.olsAway: sName = STATUS_AWAY; break;
                    case TOnlineStatus.olsDoNotDisturb: sName = STATUS_BUSY; break;
                    case TOnlineStatus.olsNotAvailable: sName = STATUS_OFFLINE; break;
                    case TOnlineStatus.olsOffline: sName = STATUS_OFFLINE; break;
                    case TOnlineStatus.olsOnline: sName = STATUS_ONLINE; break;
                    case TOnlineStatus.olsSkypeMe: sName = STATUS_ONLINE; break;
                    case TOnlineStatus.olsSkypeOut: sName = STATUS_ONLINE; break;
                    case TOnlineStatus.olsUnknown: sName = STATUS_OFFLINE; break;
                    default: sName = STATUS_OFFLINE; break;
                }

                // Runs after the status mapping and overrides it, so denied or pending access
                // reports Offline with the no-access text whatever status was read.
                switch (m_skype.Authorization)
                {
                    case SkypeAPIAuthorization.Denied:
                        sName = STATUS_OFFLINE;
                        sStateLabel = GetLangText(LID_NOACCESS_LBL);
                        sStateTooltip = GetLangText(LID_NOACCESS_TT);
                        break;

                    case SkypeAPIAuthorization.PendingAuthorization:
                        sName = STATUS_OFFLINE;
                        sStateLabel = GetLangText(LID_NOACCESS_LBL);
                        sStateTooltip = GetLangText(LID_NOACCESS_TT);
                        break;                    
                }

            }
            catch (Exception ex)
            {
                // Any exception while reading Skype's properties is reported and then replaced
                // with the fallback description.
                if (OnError != null)
                    OnError("SkypeStatusProviderImp.GetCurrentStatusInfo", ex.ToString());

                GetCurrentStatusInfo_OnError(out sName, out sStateLabel, out sStateTooltip);
            }
        }

        /// <summary>
        /// Always reports Offline and picks the label by the first failing check: Skype missing,
        /// then Skype4COM missing, otherwise a generic unknown error. Each call repeats the
        /// registry and file lookups.
        /// </summary>
        void GetCurrentStatusInfo_OnError(out string sName, out string sStateLabel, out string sStateTooltip)
        {
            sName = STATUS_OFFLINE;
            if (!SkypeTools.IsSkypeInstalled())
            {
                sStateLabel = GetLangText(LID_NOTINSTALLED_LBL);
                sStateTooltip = GetLangText(LID_NOTINSTALLED_TT);
            }
            else if (!SkypeTools.IsSkype4COMInstalled())
            {
                sStateLabel = GetLangText(LID_NOTINSTALLED4COM_LBL);
                sStateTooltip = GetLangText(LID_NOTINSTALLED4COM_TT);
            }
            else
            {
                sStateLabel = GetLangText(LID_UNKNOWNERROR_LBL);
                sStateTooltip = GetLangText(LID_UNKNOWNERROR_TT);              
            }
        }

        private string GetLangText(string sLID)
        {
            if (OnLang != null)
                return OnLang(sLID);
            else
                return sLID;
        }
    }
}
