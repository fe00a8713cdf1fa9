using System;
using FendeLio.AddinComm;
using FendeLio.AddinComm.Messages;

namespace FendeLio.Statuses
{
    /// <summary>
    /// A provider of the sub-status of a virtual status (FromCalendar, FromSkype, FromSchedule):
    /// polls its source on the STA thread and reports the current sub-status to the add-ins.
    /// </summary>
    public abstract class VirtualStatusProvider : PollingService2
    {
        /// <summary>
        /// V1S1 providers (the schedule) own the root slot of the full name: [provider, "", sub].
        /// The others report [owner of the provider, provider, sub].
        /// </summary>
        public enum EProviderType { PrecedeAll, V1S1, Provider_TimerBased }

        /// <summary>What the provider reports: the sub-status name and the label and tooltip shown with it.</summary>
        public class CurrentStatusInfo
        {
            public string Name;
            public string StateLabel;
            public string StateTooltip;
            public bool Valid() { return !String.IsNullOrEmpty(Name); }
        }

        private readonly EProviderType m_type;
        private readonly AddinCommManager m_manager;
        private StatusStore m_store;
        private string m_sOwnerName;
        /// <summary>Name, owner, root, label and tooltip last sent.</summary>
        private string[] m_arLastReported;

        protected VirtualStatusProvider(EProviderType type, int intervalMs, AddinCommManager manager, StatusStore store)
            : base(intervalMs)
        {
            m_type = type;
            m_manager = manager;
            m_store = store;
        }

        protected VirtualStatusProvider(EProviderType type, PollingServiceTimer timer, EPollingServicePriority priority, AddinCommManager manager, StatusStore store)
            : base(timer, priority)
        {
            m_type = type;
            m_manager = manager;
            m_store = store;
        }

        public abstract string VirtualStatusName { get; }
        public abstract string UserFriendlyName { get; }
        protected abstract CurrentStatusInfo GetCurrentStatusInfoSTA();

        /// <summary>The object GetCurrentStatusInfoSTA made, run on the STA thread.</summary>
        public CurrentStatusInfo GetCurrentStatusInfo()
        {
            if (STAInvoker.Instance.IsSTAThread())
                return GetCurrentStatusInfoSTA();
            return (CurrentStatusInfo)STAInvoker.Instance.Invoke(new Func<CurrentStatusInfo>(GetCurrentStatusInfoSTA), null);
        }

        /// <summary>The store the reports are compared with.</summary>
        public StatusStore StatusStore { get { return m_store; } set { m_store = value; } }
        /// <summary>The status that activated this provider's virtual status, e.g. FromSchedule; null when the user did.</summary>
        public string VirtualStatusOwnerName { get { return m_sOwnerName; } set { m_sOwnerName = value; } }

        /// <summary>
        /// Sends the current sub-status when it differs from the last report or from the store's
        /// active status. Names the store does not know are not sent.
        /// </summary>
        protected override void Exec(EExecFrom nFrom)
        {
            CurrentStatusInfo info = GetCurrentStatusInfo();
            if (info == null || !info.Valid())
                return;
            bool bVirtual = StatusStore.IsVirtualName(info.Name);
            if (m_store != null && !bVirtual && !m_store.ContainsItem(info.Name))
            {
                m_log.WarnFormat("{0} reports the unknown status \"{1}\"", UserFriendlyName, info.Name);
                return;
            }

            string sOwner = m_type == EProviderType.V1S1 ? (bVirtual ? VirtualStatusName : null) : VirtualStatusName;
            string sRoot = m_type == EProviderType.V1S1 ? VirtualStatusName : m_sOwnerName;
            string[] ar = { info.Name, sOwner, sRoot, info.StateLabel, info.StateTooltip };
            if (m_arLastReported != null && String.Join("\n", ar) == String.Join("\n", m_arLastReported)
                && (m_store == null || m_store.IsActiveFullName(sRoot, sOwner, info.Name)))
                return;

            m_arLastReported = ar;
            m_manager.ExecCmdNonBlock(new ACNotifyAll_ActiveStatusItemChanged(info.Name, sOwner, sRoot, info.StateLabel, info.StateTooltip)
                .SetInfo(ESetStatusBy.StatusProvider, Key + "." + nFrom));
        }
    }
}
