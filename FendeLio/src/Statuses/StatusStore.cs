using System;
using System.Collections.Generic;
using System.Linq;
using FendeLio.Logging;
using FendeLio.Settings;

namespace FendeLio.Statuses
{
    /// <summary>
    /// The statuses and which one is active. The active status is kept as its full name
    /// [root owner, owner, name]: "Free" is ["", "", "Free"], the calendar's "Busy" is
    /// ["", "FromCalendar", "Busy"], the schedule's "Busy" ["FromSchedule", "", "Busy"]; a virtual
    /// status whose provider has not reported yet has an empty name (["", "FromCalendar", ""],
    /// ["FromSchedule", "", ""]). Virtual active statuses are VirtualStatusItems.
    /// </summary>
    public class StatusStore : IDisposable
    {
        public const string STATUS_ITEM_FREE_NAME = "Free";
        public const string STATUS_ITEM_OFFLINE_NAME = "Offline";
        public const string STATUS_ITEM_FROMCALENDAR = "FromCalendar";
        public const string STATUS_ITEM_FROMSCHEDULE = "FromSchedule";
        public const string STATUS_ITEM_FROMSKYPE = "FromSkype";

        /// <summary>A status that exists by default: its type, default reply (and forward) and image.</summary>
        internal class DefaultStatus
        {
            public readonly string Name, Caption;
            public readonly StatusItemType Type;
            public readonly bool Reply;
            public readonly ERImageID Image;
            public DefaultStatus(string name, string caption, StatusItemType type, bool reply, ERImageID image)
            { Name = name; Caption = caption; Type = type; Reply = reply; Image = image; }
        }

        private const StatusItemType STD = StatusItemType.Standard_Menu, CAL = StatusItemType.FromCalendar, SKY = StatusItemType.FromSkype;

        /// <summary>In menu order; the virtual roots first, then the standard and the Skype statuses.</summary>
        private static readonly DefaultStatus[] defaults =
        {
            new DefaultStatus(STATUS_ITEM_FROMCALENDAR, "Use My Calendar Status", StatusItemType.Virtual | CAL, false, ERImageID.Status_FromCalendar),
            new DefaultStatus(STATUS_ITEM_FROMSKYPE, "Use My Skype Status", StatusItemType.Virtual | SKY, false, ERImageID.Status_FromSkype),
            new DefaultStatus(STATUS_ITEM_FROMSCHEDULE, "Use My Scheduled Status", StatusItemType.Virtual | StatusItemType.FromSchedule, false, ERImageID.Status_FromSchedule),
            new DefaultStatus(STATUS_ITEM_FREE_NAME, "Free", STD | CAL, false, ERImageID.Status_Free),
            new DefaultStatus("Working Elsewhere", "Working Elsewhere", STD | CAL, true, ERImageID.Status_WorkingElsewhere),
            new DefaultStatus("Tentative", "Tentative", STD | CAL, true, ERImageID.Status_Tentative),
            new DefaultStatus("Busy", "Busy", STD | CAL | SKY, true, ERImageID.Status_Busy),
            new DefaultStatus("Out Of Office", "Out Of Office", STD | CAL, true, ERImageID.Status_OutOfOffice),
            new DefaultStatus("Vacation", "Vacation", STD, true, ERImageID.Status_Vacation),
            new DefaultStatus("Meeting", "Meeting", STD, true, ERImageID.Status_Meeting),
            new DefaultStatus("Online", "Online", SKY, false, ERImageID.Status_UsrDef),
            new DefaultStatus("Away", "Away", SKY, true, ERImageID.Status_UsrDef),
            new DefaultStatus(STATUS_ITEM_OFFLINE_NAME, "Offline", SKY, true, ERImageID.Status_UsrDef),
        };

        /// <summary>The catalogue position of a name; names outside it come last.</summary>
        private static int IndexOfDefault(string name)
        {
            int i = Array.FindIndex(defaults, d => d.Name == name);
            return i < 0 ? 99 : i;
        }

        internal static DefaultStatus DefaultOf(string name)
        {
            return Array.Find(defaults, d => d.Name == name);
        }

        /// <summary>The plain image of a status name; user-defined statuses share one.</summary>
        internal static ERImageID ImageOf(string name)
        {
            DefaultStatus def = DefaultOf(name);
            return def == null ? ERImageID.Status_UsrDef : def.Image;
        }

        private static ERLogger log;

        private List<StatusItem> items = new List<StatusItem>();
        private Dictionary<string, StatusItem> tempItems;
        private readonly SettingStore settings;
        private bool dirty;
        private readonly ERCommonStorageModified onItemModified;

        private StatusItem active;
        private string activeRoot = "", activeOwner = "", activeName = "";
        private string disabledName, lastUsrName, lastUnscheduledName;
        private string prevRootName;
        private bool prevRootHandled;
        private ESetStatusBy prevRootChangedBy = ESetStatusBy.Unknown;
        private readonly HashSet<string> respondedTo = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>A copy of another process's store (its CommonStorage rows).</summary>
        public StatusStore(ICollection<object[]> storage, string activeName, string disabledName, string lastUsrName, string lastUnscheduledName)
        {
            if (log == null)
                log = new ERLogger(typeof(StatusStore));
            onItemModified = new ERCommonStorageModified(StatusItem_Modified);
            List<StatusItem> list = new List<StatusItem>();
            if (storage != null)
                foreach (object[] stor in storage)
                    list.Add(new StatusItem(stor));
            Initialize(list, activeName, disabledName, lastUsrName, lastUnscheduledName);
        }

        /// <summary>The store of the settings; default statuses the settings lack are created.</summary>
        public StatusStore(SettingStore settings)
        {
            if (log == null)
                log = new ERLogger(typeof(StatusStore));
            onItemModified = new ERCommonStorageModified(StatusItem_Modified);
            this.settings = settings;
            Initialize(settings.StatusItems.Value, settings.ActiveStatusName.Value, settings.DisabledStatusName.Value,
                       settings.LastUsrStatusName.Value, settings.LastUnscheduledStatus.Value);
        }

        public event StatusItemAdded StatusAddedEvent;
        public event StatusItemRemoved StatusRemovedEvent;
        public event ERCommonStorageModified StatusModifiedEvent;

        /// <summary>Adds a status, also one that was temporary, and raises StatusAddedEvent.</summary>
        public virtual void Add(StatusItem item)
        {
            if (item.temporary)
            {
                tempItems.Remove(item.Name);
                item.temporary = false;
            }
            Attach(item);
            dirty = true;
            if (StatusAddedEvent != null)
                StatusAddedEvent(item, PositionOf(item));
        }

        /// <summary>
        /// Removes a status and raises StatusRemovedEvent; the item keeps only its name. Removing the
        /// active status disables.
        /// </summary>
        public virtual void Remove(StatusItem item)
        {
            int pos = PositionOf(item);
            bool wasActive = item.IsActive() || item.IsActiveFromSchedule();
            if (!items.Remove(item))
                return;
            item.ModifiedEvent -= onItemModified;
            item.store = null;
            if (wasActive)
                SetActive(null, "", "", "");
            dirty = true;
            if (StatusRemovedEvent != null)
                StatusRemovedEvent(item, pos);
            item.Clear();
        }

        protected virtual void StatusItem_Modified(ERCommonStorage item)
        {
            dirty = true;
            if (StatusModifiedEvent != null)
                StatusModifiedEvent(item);
        }

        private void Attach(StatusItem item)
        {
            items.Add(item);
            item.store = this;
            item.ModifiedEvent += onItemModified;
        }

        /// <summary>The index among the user statuses for a user status, else among all.</summary>
        private int PositionOf(StatusItem item)
        {
            return item.IsOfType(StatusItemType.UserDefined) ? GetUserItems().IndexOf(item) : items.IndexOf(item);
        }

        public int Count { get { return items.Count; } }
        /// <summary>Null when disabled.</summary>
        public StatusItem ActiveStatus { get { return active; } }

        /// <summary>The storage rows of all statuses (temporary ones aside), for the other process.</summary>
        public ICollection<object[]> CommonStorage
        {
            get { return items.ConvertAll(i => i.CommonStorage); }
        }

        /// <summary>Writes the statuses and the status names back into the settings (if any).</summary>
        public void UpdateSettings()
        {
            if (settings == null)
                return;
            if (dirty)
            {
                settings.StatusItems.AlterValue(new List<StatusItem>(items));
                dirty = false;
            }
            settings.ActiveStatusName.Value = active == null ? "" : active.RootName;
            settings.DisabledStatusName.Value = disabledName ?? "";
            settings.LastUsrStatusName.Value = lastUsrName ?? "";
            settings.LastUnscheduledStatus.Value = lastUnscheduledName ?? "";
        }

        public void Dispose()
        {
            foreach (StatusItem item in items)
                item.ModifiedEvent -= onItemModified;
            PurgeTemporary();
        }

        /// <summary>Replaces all statuses and the status names; raises no events.</summary>
        public void Initialize(List<StatusItem> items, string active, string disabled, string lastUsr, string lastUnscheduled)
        {
            foreach (StatusItem item in this.items)
                item.ModifiedEvent -= onItemModified;
            this.items = new List<StatusItem>();
            foreach (StatusItem item in items)
                Attach(item);
            if (settings != null)
                foreach (DefaultStatus def in defaults)
                    if (FindByName(def.Name) == null)
                        Attach(new StatusItem(def.Name, null, null, null, null));
            dirty = true;
            disabledName = disabled;
            lastUsrName = lastUsr;
            lastUnscheduledName = lastUnscheduled;

            StatusItem activeItem;
            string r = null, o = null, n = active;
            if (!Resolve(ref r, ref o, ref n, out activeItem))
                activeItem = null;
            SetActive(activeItem, r, o, n);
        }

        /// <summary>
        /// Sets the active status from its full name; a null or empty name disables. Keeps the
        /// disabled, last user-defined and last unscheduled names and the previous root (the
        /// outermost part of the full name) up to date. Unknown names are ignored.
        /// </summary>
        public void SetActiveStatus(string name, string owner, string rootOwner, string guiLabel, string guiTooltip, ESetStatusBy setBy)
        {
            StatusItem item;
            if (!Resolve(ref rootOwner, ref owner, ref name, out item))
            {
                log.WarnFormat("Unknown status \"{0}\" cannot become active", Fullname2String(rootOwner, owner, name));
                return;
            }
            string oldRoot = active == null ? null : active.RootName;
            string newRoot = item == null ? null : item.RootName;
            if (active != null && item == null)
                disabledName = oldRoot;
            if (newRoot != oldRoot)
            {
                prevRootName = oldRoot;
                prevRootChangedBy = setBy;
                prevRootHandled = false;
            }
            if (newRoot != null && newRoot != STATUS_ITEM_FROMSCHEDULE)
                lastUnscheduledName = newRoot;
            VirtualStatusItem v = item as VirtualStatusItem;
            StatusItem effective = v != null ? v.SubStatus : item;
            if (effective != null && effective.IsOfType(StatusItemType.UserDefined))
                lastUsrName = effective.Name;
            SetActive(item, rootOwner, owner, name);
        }

        public void SetActiveStatus(string name, ESetStatusBy setBy)
        {
            SetActiveStatus(name, null, null, null, null, setBy);
        }

        private void SetActive(StatusItem item, string r, string o, string n)
        {
            if (active == null || item == null || active.UniqueID != item.UniqueID)
                lock (respondedTo)
                    respondedTo.Clear();
            active = item;
            activeRoot = item == null ? "" : r;
            activeOwner = item == null ? "" : o;
            activeName = item == null ? "" : n;
        }

        /// <summary>
        /// Brings a full name to the stored form: nulls become "", and a virtual name moves into
        /// the owner slot (FromSchedule into the root slot), keeping an outer owner as the root.
        /// </summary>
        private static void Normalize(ref string root, ref string owner, ref string name)
        {
            root = root ?? ""; owner = owner ?? ""; name = name ?? "";
            if (!IsVirtualName(name))
                return;
            string outer = root != "" ? root : owner;
            if (name == STATUS_ITEM_FROMSCHEDULE || outer == name)
                outer = "";
            root = name == STATUS_ITEM_FROMSCHEDULE ? name : outer;
            owner = name == STATUS_ITEM_FROMSCHEDULE ? "" : name;
            name = "";
        }

        /// <summary>The status a full name stands for (null for disabled); false if unknown.</summary>
        private bool Resolve(ref string root, ref string owner, ref string name, out StatusItem item)
        {
            Normalize(ref root, ref owner, ref name);
            string rootName = root != "" ? root : owner;
            item = null;
            if (rootName == "")
                return name == "" || (item = FindByName(name)) != null;
            StatusItem rootItem = FindByName(rootName);
            StatusItem sub = name == "" ? null : FindByName(name);
            if (rootItem == null || (name != "" && sub == null))
                return false;
            item = new VirtualStatusItem(rootItem, sub);
            return true;
        }

        /// <summary>Whether the active status already is this full name (any sub-status when it has no name).</summary>
        internal bool IsActiveFullName(string root, string owner, string name)
        {
            Normalize(ref root, ref owner, ref name);
            return active != null && root == activeRoot && owner == activeOwner && (name == "" || name == activeName);
        }

        private StatusItem FindByName(string name)
        {
            return items.Find(i => i.Name == name);
        }

        /// <summary>By name, else by caption.</summary>
        public StatusItem FindItem(string nameOrCaption)
        {
            return FindByName(nameOrCaption) ?? items.Find(i => i.Caption == nameOrCaption);
        }

        /// <summary>As FindItem, temporary statuses too (the wizard's template page shows theirs); with includeVirtual a virtual root name gives its VirtualStatusItem.</summary>
        public StatusItem FindItem(string name, bool includeVirtual)
        {
            if (includeVirtual && IsVirtualName(name))
                return Array.Find(GetVirtualItems(), v => v.Name == name);
            return FindItem(name) ?? FindRootItem(name, true);
        }

        /// <summary>As FindItem, ignoring case (names typed in command mails).</summary>
        public StatusItem FindItemByNameOrCaption(string nameOrCaption)
        {
            return items.Find(i => String.Equals(i.Name, nameOrCaption, StringComparison.OrdinalIgnoreCase))
                ?? items.Find(i => String.Equals(i.Caption, nameOrCaption, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>A status that can be chosen by itself: a virtual root, a menu or a user status.</summary>
        public StatusItem FindRootItem(string name)
        {
            return FindRootItem(name, false);
        }

        public StatusItem FindRootItem(string name, bool includeTemporary)
        {
            StatusItem item = items.Find(i => i.Name == name && (i.IsOfType(StatusItemType.Virtual) || i.IsTypeUserChoosable()));
            if (item == null && includeTemporary && tempItems != null)
                tempItems.TryGetValue(name, out item);
            return item;
        }

        /// <summary>The sub-statuses a virtual root can report, in menu order.</summary>
        public IList<StatusItem> FindVirtualSubItems(string rootName, bool includeDisabled)
        {
            StatusItemType type = VirtualName2Type(rootName);
            if (type == StatusItemType.Unknown)
                return new List<StatusItem>();
            return GetStandardItems().Where(i => i.IsOfType(type) && (includeDisabled || i.Enabled)).ToList();
        }

        public bool ContainsItem(string name)
        {
            return FindByName(name) != null;
        }

        /// <summary>The status that "Enable" brings back: the one active before disabling.</summary>
        public string DisabledStatusName { get { return disabledName; } }
        public string LastUsrStatusName { get { return lastUsrName; } }
        /// <summary>The last root status that the schedule did not set.</summary>
        public string LastUnscheduledStatusName { get { return lastUnscheduledName; } }

        /// <summary>Standard and sub-statuses (no roots, no user statuses): menu statuses first, in catalogue order.</summary>
        public IList<StatusItem> GetStandardItems()
        {
            return items.Where(i => !i.IsOfType(StatusItemType.UserDefined) && !i.IsOfType(StatusItemType.Virtual))
                        .OrderBy(i => (i.IsTypeUserChoosable() ? 0 : 100) + IndexOfDefault(i.Name))
                        .ToList();
        }

        public IList<StatusItem> GetUserItems()
        {
            return items.FindAll(i => i.IsOfType(StatusItemType.UserDefined));
        }

        /// <summary>The virtual roots; the active one with its sub-status.</summary>
        public VirtualStatusItem[] GetVirtualItems()
        {
            List<VirtualStatusItem> list = new List<VirtualStatusItem>();
            VirtualStatusItem v = active as VirtualStatusItem;
            foreach (StatusItem root in items.Where(i => i.IsOfType(StatusItemType.Virtual)))
                list.Add(v != null && v.RootStatus == root ? v : new VirtualStatusItem(root, null));
            return list.ToArray();
        }

        /// <summary>Temporary statuses by name; empty when there are none (the wizard's status page lists them).</summary>
        public Dictionary<string, StatusItem> GetTempUserItems()
        {
            return tempItems ?? (tempItems = new Dictionary<string, StatusItem>());
        }

        public string GetActiveStatusRootOwnerName()
        {
            return activeRoot;
        }

        public string GetActiveStatusFullName(bool captions)
        {
            string[] ar = GetActiveStatusFullNameAsArray3(captions);
            return Fullname2String(ar[0], ar[1], ar[2]);
        }

        /// <summary>[root owner, owner, name] of the active status, "" where empty; names or captions.</summary>
        public string[] GetActiveStatusFullNameAsArray3(bool captions)
        {
            string[] ar = { activeRoot, activeOwner, activeName };
            for (int i = 0; captions && i < 3; i++)
                if (ar[i] != "")
                    ar[i] = FindByName(ar[i])?.Caption ?? ar[i];
            return ar;
        }

        /// <summary>
        /// Keeps a new user status apart until Add; the caller may read its Name at once.
        /// PurgeTemporary drops all that were not added.
        /// </summary>
        public void AddTemporary(StatusItem item)
        {
            if (tempItems == null)
                tempItems = new Dictionary<string, StatusItem>();
            tempItems[item.Name] = item;
            item.store = this;
            item.temporary = true;
        }

        internal void RemoveTemporary(StatusItem item)
        {
            tempItems.Remove(item.Name);
            item.store = null;
            item.temporary = false;
        }

        public void PurgeTemporary()
        {
            if (tempItems != null)
                foreach (StatusItem item in tempItems.Values.ToList())
                    RemoveTemporary(item);
            tempItems = null;
        }

        public bool HasEnabledUsrStatuses()
        {
            return items.Exists(i => i.IsOfType(StatusItemType.UserDefined) && i.Enabled);
        }

        /// <summary>True the first time an address asks while the same status is active.</summary>
        public bool RespondOnceToReceiver(string email)
        {
            if (String.IsNullOrEmpty(email))
                return true;
            lock (respondedTo)
                return respondedTo.Add(email);
        }

        /// <summary>The root (outermost status) active before the last change of the root.</summary>
        public string PrevActiveRootName { get { return prevRootName; } }
        /// <summary>Reset to false at every change of the active root.</summary>
        public bool PrevActiveRootNameHandled { get { return prevRootHandled; } set { prevRootHandled = value; } }
        /// <summary>Who made the last change of the active root.</summary>
        public ESetStatusBy PrevActiveRootChangedBy { get { return prevRootChangedBy; } }

        /// <summary>"root\owner\name" without the empty parts.</summary>
        public static string Fullname2String(string root, string owner, string name)
        {
            return String.Join("\\", new[] { root, owner, name }.Where(s => !String.IsNullOrEmpty(s)));
        }

        public static bool IsVirtualName(string name)
        {
            return VirtualName2Type(name) != StatusItemType.Unknown;
        }

        public static StatusItemType VirtualName2Type(string name)
        {
            switch (name)
            {
                case STATUS_ITEM_FROMCALENDAR: return StatusItemType.FromCalendar;
                case STATUS_ITEM_FROMSKYPE: return StatusItemType.FromSkype;
                case STATUS_ITEM_FROMSCHEDULE: return StatusItemType.FromSchedule;
                default: return StatusItemType.Unknown;
            }
        }
    }
}
