using System;
using FendeLio.AddinComm;

namespace FendeLio.Statuses
{
    /// <summary>
    /// A provider of the sub-status of a virtual status (FromCalendar, FromSkype, FromSchedule):
    /// polls its source on the STA thread and reports the current sub-status to the add-ins.
    /// </summary>
    public abstract class VirtualStatusProvider : PollingService2
    {
        public enum EProviderType { PrecedeAll, V1S1, Provider_TimerBased }

        /// <summary>What the provider reports: the sub-status name and the label and tooltip shown with it.</summary>
        public class CurrentStatusInfo
        {
            public string Name;
            public string StateLabel;
            public string StateTooltip;
            public bool Valid() { throw new NotImplementedException(); }
        }

        protected VirtualStatusProvider(EProviderType type, int intervalMs, AddinCommManager manager, StatusStore store)
            : base(intervalMs) { throw new NotImplementedException(); }
        protected VirtualStatusProvider(EProviderType type, PollingServiceTimer timer, EPollingServicePriority priority, AddinCommManager manager, StatusStore store)
            : base(timer, priority) { throw new NotImplementedException(); }

        public abstract string VirtualStatusName { get; }
        public abstract string UserFriendlyName { get; }
        protected abstract CurrentStatusInfo GetCurrentStatusInfoSTA();

        public CurrentStatusInfo GetCurrentStatusInfo() { throw new NotImplementedException(); }
        public StatusStore StatusStore { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public string VirtualStatusOwnerName { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }

        protected override void Exec(EExecFrom nFrom) { throw new NotImplementedException(); }
    }
}
