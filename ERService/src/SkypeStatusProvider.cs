/*
 * Exposes Skype's presence as a virtual status by wrapping a SkypeStatusProviderImp. Each
 * constructor chain ends in Init, which creates the imp and routes its status-change, error and
 * language-lookup events back to this class. Starting the timer creates the Skype API object.
 * Every Exec makes sure Skype is attached before the base run. GetCurrentStatusInfoSTA reads name,
 * label and tooltip from the imp, and a change reported by Skype triggers an immediate ExecNow
 * while the provider is enabled.
 */
using FendeLio.AddinComm;
using FendeLio.Statuses;
using FendeLio;

namespace ERService
{
    public class SkypeStatusProvider : VirtualStatusProvider
    {
        private const string dbgMODULENAME = "SkypeStatusProvider";

        private SkypeStatusProviderImp m_imp;
        #region constructors

        public SkypeStatusProvider(AddinCommManager manager)
            : this(manager, null)
        {
        }
        protected SkypeStatusProvider(AddinCommManager manager, StatusStore statusStore)
            : base(VirtualStatusProvider.EProviderType.PrecedeAll, 60 * 1000, manager, statusStore)
        {
            Init();
        }

        public SkypeStatusProvider(AddinCommManager manager, PollingServiceTimer tmr, EPollingServicePriority nPriority)
            : this(manager, null, tmr, nPriority)
        {
        }

        protected SkypeStatusProvider(AddinCommManager manager, StatusStore statusStore, PollingServiceTimer tmr, EPollingServicePriority nPriority)
            : base(VirtualStatusProvider.EProviderType.PrecedeAll, tmr, nPriority, manager, statusStore)
        {
            Init();
        }

        private void Init()
        {
            m_imp = new SkypeStatusProviderImp();

            m_imp.OnStatusChanged += new SkypeStatusProviderImp.StatusChangedHandler(m_imp_OnStatusChanged);
            m_imp.OnError += new SkypeStatusProviderImp.ErrorHandler(m_imp_OnError);
            // Without this subscription, GetLangText in the imp would hand back the raw LID keys
            // instead of Globals.Lang text.
            m_imp.OnLang += new SkypeStatusProviderImp.Lang(m_imp_OnLang); 
        }
        #endregion
        public override string Key
        {
            get { return "FromSkype"; }
        }

        public override string UserFriendlyName
        {
            get { return "Skype"; }
        }

        public override string VirtualStatusName
        {
            get { return "FromSkype";  }
        }

        private void m_imp_OnStatusChanged()
        {
            // A disabled provider drops the event here rather than refreshing.
            if (Enabled)
                ExecNow();
        }
        private void m_imp_OnError(string sWhere, string sDesc)
        {
            Globals.logError(sWhere, sDesc);
        }
        private string m_imp_OnLang(string sLID)
        {
            return Globals.Lang[sLID];
        }

        protected override CurrentStatusInfo GetCurrentStatusInfoSTA()
        {
            CurrentStatusInfo info = new CurrentStatusInfo();

            // The imp fills the three fields directly; when Skype can't be reached it reports
            // Offline with a diagnostic label rather than leaving them empty.
            m_imp.GetCurrentStatusInfo(out info.Name, out info.StateLabel, out info.StateTooltip);

            return info;
        }

        protected override void Exec(PollingService2.EExecFrom nFrom)
        {
            // This is a no-op until OnStartTimer or a status query has created the API object.
            m_imp.EnsureAttached();
            base.Exec(nFrom);
        }

        protected override void OnStartTimer()
        {
            m_imp.EnsureInitialized();
        }        
        public override void Dispose()
        {
            base.Dispose();        
            m_imp.Dispose();
        }
    }
}
