using System;
using System.Collections.Generic;
using FendeLio.Settings;

namespace FendeLio.Statuses
{
    /// <summary>The statuses and which one is active.</summary>
    public class StatusStore : IDisposable
    {
        public const string STATUS_ITEM_FREE_NAME = "Free";
        public const string STATUS_ITEM_OFFLINE_NAME = "Offline";
        public const string STATUS_ITEM_FROMCALENDAR = "FromCalendar";
        public const string STATUS_ITEM_FROMSCHEDULE = "FromSchedule";
        public const string STATUS_ITEM_FROMSKYPE = "FromSkype";

        public StatusStore(ICollection<object[]> storage, string activeName, string disabledName, string lastUsrName, string lastUnscheduledName) { throw new NotImplementedException(); }
        public StatusStore(SettingStore settings) { throw new NotImplementedException(); }

        public event StatusItemAdded StatusAddedEvent;
        public event StatusItemRemoved StatusRemovedEvent;
        public event ERCommonStorageModified StatusModifiedEvent;

        public virtual void Add(StatusItem item) { throw new NotImplementedException(); }
        public virtual void Remove(StatusItem item) { throw new NotImplementedException(); }
        protected virtual void StatusItem_Modified(ERCommonStorage item) { throw new NotImplementedException(); }

        public int Count { get { throw new NotImplementedException(); } }
        public StatusItem ActiveStatus { get { throw new NotImplementedException(); } }
        public ICollection<object[]> CommonStorage { get { throw new NotImplementedException(); } }
        public void UpdateSettings() { throw new NotImplementedException(); }
        public void Dispose() { throw new NotImplementedException(); }
        public void Initialize(List<StatusItem> items, string active, string disabled, string lastUsr, string lastUnscheduled) { throw new NotImplementedException(); }

        public void SetActiveStatus(string name, string owner, string rootOwner, string guiLabel, string guiTooltip, ESetStatusBy setBy) { throw new NotImplementedException(); }
        public void SetActiveStatus(string name, ESetStatusBy setBy) { throw new NotImplementedException(); }

        public StatusItem FindItem(string nameOrCaption) { throw new NotImplementedException(); }
        public StatusItem FindItem(string name, bool includeVirtual) { throw new NotImplementedException(); }
        public StatusItem FindItemByNameOrCaption(string nameOrCaption) { throw new NotImplementedException(); }
        public StatusItem FindRootItem(string name) { throw new NotImplementedException(); }
        public StatusItem FindRootItem(string name, bool b) { throw new NotImplementedException(); }
        public IList<StatusItem> FindVirtualSubItems(string rootName, bool b) { throw new NotImplementedException(); }
        public bool ContainsItem(string name) { throw new NotImplementedException(); }

        public string DisabledStatusName { get { throw new NotImplementedException(); } }
        public string LastUsrStatusName { get { throw new NotImplementedException(); } }
        public string LastUnscheduledStatusName { get { throw new NotImplementedException(); } }

        public IList<StatusItem> GetStandardItems() { throw new NotImplementedException(); }
        public IList<StatusItem> GetUserItems() { throw new NotImplementedException(); }
        public VirtualStatusItem[] GetVirtualItems() { throw new NotImplementedException(); }
        public Dictionary<string, StatusItem> GetTempUserItems() { throw new NotImplementedException(); }

        public string GetActiveStatusRootOwnerName() { throw new NotImplementedException(); }
        public string GetActiveStatusFullName(bool b) { throw new NotImplementedException(); }
        public string[] GetActiveStatusFullNameAsArray3(bool b) { throw new NotImplementedException(); }

        public void AddTemporary(StatusItem item) { throw new NotImplementedException(); }
        public void PurgeTemporary() { throw new NotImplementedException(); }
        public bool HasEnabledUsrStatuses() { throw new NotImplementedException(); }
        public bool RespondOnceToReceiver(string email) { throw new NotImplementedException(); }

        public string PrevActiveRootName { get { throw new NotImplementedException(); } }
        public bool PrevActiveRootNameHandled { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public ESetStatusBy PrevActiveRootChangedBy { get { throw new NotImplementedException(); } }

        public static string Fullname2String(string root, string owner, string name) { throw new NotImplementedException(); }
        public static bool IsVirtualName(string name) { throw new NotImplementedException(); }
        public static StatusItemType VirtualName2Type(string name) { throw new NotImplementedException(); }
    }
}
