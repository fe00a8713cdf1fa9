// Stand-in for Outlook itself (not available here): the working objects behind the interfaces of
// Outlook.cs, over the mail store of MailStore.cs (folder: ER_MAILSTORE, default $HOME/.er-mailstore).
//
// The host program creates an ApplicationClass and does Outlook's part through it:
//   Version            the Outlook version the add-in sees (default "12.0.0.0")
//   DeliverMail(...)   a new mail in the Inbox: ItemAdd, NewMailEx (connection point), RDOSession.OnNewMail
//   OpenExplorer()     a new explorer on the Inbox: NewExplorer, then Activate
//   AddAppointment(...) an appointment in the Calendar: ItemAdd
//   Quit()             closes the explorers (Close), then Quit
//   ItemDisplayed      raised by an item's Display(): what Outlook would open in a window
// Command bars: Explorer.CommandBars; a button's Execute() raises its Click.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using MailStoreStandIn;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Imitates the Outlook object model over the shared mail store. ApplicationClass owns the
    /// store, one NameSpaceClass and the explorer list, and the folder, items and item wrappers it
    /// hands out each hold the application plus a folder ID or a Message, reading and writing
    /// through the store on each call. An ItemsClass registers with Hub as a store listener once an
    /// ItemAdd, ItemChange or ItemRemove handler is added; NewMailEx goes to the sinks advised on
    /// the one connection point. Host calls such as DeliverMail, OpenExplorer and AddAppointment
    /// stand for what Outlook itself would do.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class ApplicationClass : Application, IConnectionPointContainer
    {
        static readonly Guid ApplicationEvents_11 = new Guid("0006302C-0000-0000-C000-000000000046");

        internal readonly Store store;
        readonly NameSpaceClass session;
        readonly ExplorersClass explorers;
        readonly ConnectionPoint events11;
        ApplicationEvents_QuitEventHandler quit;

        public ApplicationClass()
        {
            store = Store.Get();
            session = new NameSpaceClass(this);
            explorers = new ExplorersClass(this);
            events11 = new ConnectionPoint(this, ApplicationEvents_11);
            Version = "12.0.0.0";
        }

        /// <summary>The Outlook version, e.g. "12.0.0.0" (command bars) or "14.0.0.0" (ribbon).</summary>
        public string Version { get; set; }
        public NameSpace Session { get { return session; } }
        public Explorers Explorers { get { return explorers; } }
        public NameSpace GetNamespace(string Type) { return session; }
        public Explorer ActiveExplorer() { return explorers.active; }

        public object CreateItem(OlItemType ItemType)
        {
            if (ItemType == OlItemType.olMailItem) return new MailItemClass(this, new Message(store.DefaultFolderId(Store.Drafts), "IPM.Note"));
            if (ItemType == OlItemType.olAppointmentItem) return new AppointmentItemClass(this, new Message(store.DefaultFolderId(Store.Calendar), "IPM.Appointment"));
            // Outlook's CreateItem also makes contact, task, note and other items; this stub makes
            // only mail and appointment items and throws a COMException for any other type.
            throw new COMException("Only mail and appointment items can be created here", unchecked((int)0x80004001));
        }

        /// <summary>Closes every explorer (Close events), then raises Quit.</summary>
        public void Quit()
        {
            foreach (ExplorerClass e in explorers.list.ToArray()) e.Close();
            ApplicationEvents_QuitEventHandler h = quit;
            if (h != null) Hub.Call(() => h());
        }

        event ApplicationEvents_QuitEventHandler ApplicationEvents_Event.Quit
        {
            add { quit += value; }
            remove { quit -= value; }
        }

        /// <summary>A new mail from outside (from: "Name &lt;address&gt;" or an address) into the Inbox;
        /// headers: extra transport header lines ("Auto-Submitted: auto-replied"). Raises ItemAdd,
        /// NewMailEx and RDOSession.OnNewMail; attachments: files attached by value. Returns its EntryID.</summary>
        public string DeliverMail(string from, string subject, string body, string headers = null, params string[] attachments)
        {
            string id = store.Deliver(from, subject, body, headers, attachments).EntryId;
            events11.Raise("NewMailEx", id);
            Hub.NewMail(id);
            return id;
        }

        /// <summary>Opens a new explorer on the Inbox (NewExplorer, then Activate).</summary>
        public Explorer OpenExplorer()
        {
            Explorer e = explorers.Add(session.GetDefaultFolder(OlDefaultFolders.olFolderInbox));
            e.Display();
            return e;
        }

        /// <summary>A new appointment in the Calendar (ItemAdd). Returns its EntryID.</summary>
        public string AddAppointment(string subject, DateTime start, DateTime end, OlBusyStatus busyStatus)
        {
            AppointmentItem a = (AppointmentItem)CreateItem(OlItemType.olAppointmentItem);
            a.Subject = subject;
            a.Start = start;
            a.End = end;
            a.BusyStatus = busyStatus;
            a.Save();
            return a.EntryID;
        }

        /// <summary>Raised by an item's Display(): the item Outlook would open in a window.</summary>
        public event Action<object> ItemDisplayed;

        internal void Displayed(object item)
        {
            Action<object> h = ItemDisplayed;
            if (h != null) h(item);
        }

        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
        {
            // Outlook enumerates its connection points here; this stub throws
            // NotImplementedException, so callers can only reach events through
            // FindConnectionPoint.
            throw new NotImplementedException();
        }

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            // Outlook also offers its older ApplicationEvents interfaces; this stub finds only
            // this one IID and throws for any other.
            if (riid != ApplicationEvents_11) throw new COMException("No such connection point", unchecked((int)0x80040200));
            ppCP = events11;
        }

        internal static object Wrap(ApplicationClass app, Message m)
        {
            if (m.Get("MessageClass").StartsWith("IPM.Appointment", StringComparison.OrdinalIgnoreCase)) return new AppointmentItemClass(app, m);
            return new MailItemClass(app, m);
        }
    }

    /// <summary>A connection point: the sinks get the event as a call of their method of that name.</summary>
    sealed class ConnectionPoint : IConnectionPoint
    {
        readonly IConnectionPointContainer owner;
        readonly Guid iid;
        readonly Dictionary<int, object> sinks = new Dictionary<int, object>();
        int next = 1;

        public ConnectionPoint(IConnectionPointContainer owner, Guid iid) { this.owner = owner; this.iid = iid; }

        public void GetConnectionInterface(out Guid pIID) { pIID = iid; }
        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) { ppCPC = owner; }
        /// <summary>
        /// Outlook lists the advised sinks here; this stub throws NotImplementedException.
        /// </summary>
        public void EnumConnections(out IEnumConnections ppEnum) { throw new NotImplementedException(); }

        public void Advise(object pUnkSink, out int pdwCookie)
        {
            lock (sinks) { pdwCookie = next++; sinks[pdwCookie] = pUnkSink; }
        }

        public void Unadvise(int dwCookie)
        {
            lock (sinks)
                if (!sinks.Remove(dwCookie)) throw new COMException("Not advised", unchecked((int)0x80040200));
        }

        public void Raise(string method, params object[] args)
        {
            object[] all;
            lock (sinks) all = sinks.Values.ToArray();
            foreach (object sink in all)
            {
                MethodInfo mi = sink.GetType().GetMethod(method);
                // A sink gets an event only if its class has a public method of exactly that name,
                // invoked by reflection with the raw arguments; Outlook instead calls the sink
                // through its event interface, and sinks without such a method get nothing here.
                if (mi != null) Hub.Call(() => mi.Invoke(sink, args));
            }
        }
    }

    sealed class NameSpaceClass : NameSpace
    {
        readonly ApplicationClass app;
        public NameSpaceClass(ApplicationClass app) { this.app = app; }

        public object MAPIOBJECT { get { return app.store; } }
        public SyncObjects SyncObjects { get { return new SyncObjectsClass(this); } }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            string id = app.store.DefaultFolderId((int)FolderType);
            if (id == null) throw Arg.NotFound("The default folder " + FolderType);
            return new MAPIFolderClass(app, id);
        }

        public MAPIFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore)
        {
            app.store.CheckStoreId(EntryIDStore);
            if (!app.store.FolderExists(EntryIDFolder)) throw Arg.NotFound("Folder " + EntryIDFolder);
            return new MAPIFolderClass(app, EntryIDFolder);
        }

        public object GetItemFromID(string EntryIDItem, object EntryIDStore)
        {
            app.store.CheckStoreId(EntryIDStore);
            Message m = app.store.Load(EntryIDItem);
            if (m == null) throw Arg.NotFound("Item " + EntryIDItem);
            return ApplicationClass.Wrap(app, m);
        }

        /// <summary>Send() delivers at once and mail comes in only by DeliverMail, so nothing waits here.</summary>
        public void SendAndReceive(bool showProgressDialog) { }
    }

    sealed class SyncObjectsClass : SyncObjects, SyncObject
    {
        readonly NameSpace session;
        public SyncObjectsClass(NameSpace session) { this.session = session; }

        /// <summary>
        /// Outlook has one SyncObject per Send/Receive group; this stub always reports one, and any
        /// string index returns it without looking at the name.
        /// </summary>
        public int Count { get { return 1; } }
        public SyncObject this[object Index]
        {
            get
            {
                if (!(Index is string) && Convert.ToInt32(Index) != 1) throw new IndexOutOfRangeException();
                return this;
            }
        }
        public IEnumerator GetEnumerator() { return new object[] { this }.GetEnumerator(); }
        public void Start() { session.SendAndReceive(false); }
    }

    sealed class ExplorersClass : Explorers
    {
        readonly ApplicationClass app;
        internal readonly List<ExplorerClass> list = new List<ExplorerClass>();
        internal ExplorerClass active;

        public ExplorersClass(ApplicationClass app) { this.app = app; }

        public IEnumerator GetEnumerator() { return list.ToArray().GetEnumerator(); }
        public event ExplorersEvents_NewExplorerEventHandler NewExplorer;

        public Explorer Add(object Folder, object DisplayMode = null)
        {
            ExplorerClass e = new ExplorerClass(app, this, (MAPIFolder)Folder);
            list.Add(e);
            ExplorersEvents_NewExplorerEventHandler h = NewExplorer;
            if (h != null) Hub.Call(() => h(e));
            return e;
        }
    }

    sealed class ExplorerClass : Explorer
    {
        readonly ApplicationClass app;
        readonly ExplorersClass owner;
        MAPIFolder current;
        CommandBars bars;
        ExplorerEvents_ActivateEventHandler activate;
        ExplorerEvents_CloseEventHandler close;
        ExplorerEvents_FolderSwitchEventHandler folderSwitch;
        ExplorerEvents_SelectionChangeEventHandler selectionChange;

        public ExplorerClass(ApplicationClass app, ExplorersClass owner, MAPIFolder folder)
        {
            this.app = app;
            this.owner = owner;
            current = folder;
        }

        /// <summary>The window handle (SafeExplorer.HWnd): this explorer has no window.</summary>
        internal int HWnd { get { return 0; } }

        public string Caption { get { return (current == null ? "" : current.Name + " - ") + "Outlook"; } }

        /// <summary>The menu bar (with a Help menu) and the Standard bar (with the built-in
        /// Send/Receive button, Id 5488); the add-in adds its own.</summary>
        public CommandBars CommandBars
        {
            get { return bars ?? (bars = new CommandBarsImpl(id => { if (id == 5488) app.Session.SendAndReceive(false); })); }
        }

        /// <summary>Setting it switches the folder: FolderSwitch, then SelectionChange.</summary>
        public MAPIFolder CurrentFolder
        {
            get { return current; }
            set
            {
                current = value;
                Raise(folderSwitch);
                Raise(selectionChange);
            }
        }

        public void Activate()
        {
            owner.active = this;
            Raise(activate);
        }

        /// <summary>
        /// Outlook shows the explorer window here; this stub opens no window and only makes the
        /// explorer active.
        /// </summary>
        public void Display() { Activate(); }

        public void Close()
        {
            owner.list.Remove(this);
            if (owner.active == this) owner.active = owner.list.LastOrDefault();
            Raise(close);
        }

        static void Raise(Delegate d)
        {
            if (d != null) Hub.Call(() => d.DynamicInvoke());
        }

        event ExplorerEvents_ActivateEventHandler ExplorerEvents_Event.Activate { add { activate += value; } remove { activate -= value; } }
        event ExplorerEvents_CloseEventHandler ExplorerEvents_Event.Close { add { close += value; } remove { close -= value; } }
        event ExplorerEvents_FolderSwitchEventHandler ExplorerEvents_Event.FolderSwitch { add { folderSwitch += value; } remove { folderSwitch -= value; } }
        event ExplorerEvents_SelectionChangeEventHandler ExplorerEvents_Event.SelectionChange { add { selectionChange += value; } remove { selectionChange -= value; } }
    }

    sealed class MAPIFolderClass : MAPIFolder
    {
        readonly ApplicationClass app;
        internal readonly string id;

        public MAPIFolderClass(ApplicationClass app, string id) { this.app = app; this.id = id; }

        public Application Application { get { return app; } }
        public string EntryID { get { return id; } }
        public string StoreID { get { return app.store.StoreId; } }
        public string Name { get { return app.store.FolderName(id); } set { app.store.RenameFolder(id, value); } }
        public OlItemType DefaultItemType { get { return (OlItemType)app.store.FolderItemType(id); } }
        public Items Items { get { return new ItemsClass(app, id); } }
        public Folders Folders { get { return new FoldersClass(app, id); } }

        public object Parent
        {
            get
            {
                string p = app.store.ParentId(id);
                return p == null ? (object)app.Session : new MAPIFolderClass(app, p);
            }
        }
    }

    sealed class FoldersClass : Folders
    {
        readonly ApplicationClass app;
        readonly string parent;

        public FoldersClass(ApplicationClass app, string parent) { this.app = app; this.parent = parent; }

        public MAPIFolder this[object Index]
        {
            get
            {
                string id = Index is string ? app.store.ChildByName(parent, (string)Index) : app.store.SubFolderIds(parent)[Convert.ToInt32(Index) - 1];
                if (id == null) throw Arg.NotFound("Folder " + Index);
                return new MAPIFolderClass(app, id);
            }
        }

        public IEnumerator GetEnumerator()
        {
            return app.store.SubFolderIds(parent).Select(f => new MAPIFolderClass(app, f)).ToArray().GetEnumerator();
        }
    }

    sealed class ItemsClass : Items, IStoreListener
    {
        readonly ApplicationClass app;
        readonly string folder;
        string sortField;
        bool sortDescending, listening;
        List<Message> found;
        int foundPos;
        Filter filter;
        ItemsEvents_ItemAddEventHandler itemAdd;
        ItemsEvents_ItemChangeEventHandler itemChange;
        ItemsEvents_ItemRemoveEventHandler itemRemove;

        public ItemsClass(ApplicationClass app, string folder) { this.app = app; this.folder = folder; }

        /// <summary>Accepted; the store holds no recurring appointments to expand.</summary>
        public bool IncludeRecurrences { get; set; }

        List<Message> Items()
        {
            List<Message> all = app.store.LoadFolder(folder);
            if (sortField == null) return all;
            IOrderedEnumerable<Message> s = sortDescending
                ? all.OrderByDescending(m => Filter.Value(m, sortField))
                : all.OrderBy(m => Filter.Value(m, sortField));
            return s.ToList();
        }

        public IEnumerator GetEnumerator() { return Items().Select(m => ApplicationClass.Wrap(app, m)).ToArray().GetEnumerator(); }

        public object Find(string Filter)
        {
            filter = new Filter(Filter);
            found = Items();
            foundPos = 0;
            return FindNext();
        }

        public object FindNext()
        {
            if (filter == null) throw new COMException("Find has not been called", unchecked((int)0x80004005));
            while (foundPos < found.Count)
            {
                Message m = found[foundPos++];
                if (filter.Matches(m)) return ApplicationClass.Wrap(app, m);
            }
            return null;
        }

        public void Sort(string Property, object Descending)
        {
            sortField = Filter.FieldOf(Property);
            sortDescending = Arg.Given(Descending) && Convert.ToBoolean(Descending);
        }

        void Listen()
        {
            if (!listening) { listening = true; Hub.Add(this); }
        }

        public event ItemsEvents_ItemAddEventHandler ItemAdd { add { Listen(); itemAdd += value; } remove { itemAdd -= value; } }
        public event ItemsEvents_ItemChangeEventHandler ItemChange { add { Listen(); itemChange += value; } remove { itemChange -= value; } }
        public event ItemsEvents_ItemRemoveEventHandler ItemRemove { add { Listen(); itemRemove += value; } remove { itemRemove -= value; } }

        void IStoreListener.ItemEvent(int kind, string folderId, Message m)
        {
            if (folderId != folder) return;
            if (kind == Message.Added && itemAdd != null) itemAdd(ApplicationClass.Wrap(app, m.Clone()));
            else if (kind == Message.Changed && itemChange != null) itemChange(ApplicationClass.Wrap(app, m.Clone()));
            else if (kind == Message.Removed && itemRemove != null) itemRemove();
        }

        void IStoreListener.FolderDeleted(string folderId) { }
        void IStoreListener.NewMail(string entryId) { }
    }

    /// <summary>An Outlook item over one message of the store.</summary>
    abstract class ItemClass
    {
        internal readonly ApplicationClass app;
        internal readonly Message msg;

        protected ItemClass(ApplicationClass app, Message msg) { this.app = app; this.msg = msg; }

        public Application Application { get { return app; } }
        public object Parent { get { return new MAPIFolderClass(app, msg.FolderId); } }
        public string EntryID { get { return msg.EntryId ?? ""; } }
        public string Subject { get { return msg.Get("Subject"); } set { msg.Set("Subject", value); } }
        public string Body { get { return msg.Body; } set { msg.Body = value; } }
        public void Save() { app.store.Save(msg); }
        public void Delete() { app.store.SoftDelete(msg); }
        /// <summary>
        /// Modal is ignored and no inspector window opens, unlike Outlook; the host learns of the
        /// item only through ItemDisplayed.
        /// </summary>
        public void Display(object Modal) { app.Displayed(this); }
    }

    sealed class MailItemClass : ItemClass, MailItem
    {
        public MailItemClass(ApplicationClass app, Message msg) : base(app, msg) { }

        public OlBodyFormat BodyFormat { get { return (OlBodyFormat)msg.GetInt("BodyFormat"); } set { msg.SetInt("BodyFormat", (int)value); } }
        public string To { get { return msg.To; } set { msg.To = value; } }
        public string BillingInformation { get { return msg.Get("BillingInformation"); } set { msg.Set("BillingInformation", value); } }
        public string Categories { get { return msg.Get("Categories"); } set { msg.Set("Categories", value); } }
        public bool UnRead { get { return msg.GetBool("UnRead"); } set { msg.SetBool("UnRead", value); } }
        public DateTime SentOn { get { return msg.GetDate("SentOn"); } }
        /// <summary>
        /// Always the full item here, where Outlook can report a header-only item.
        /// </summary>
        public OlDownloadState DownloadState { get { return OlDownloadState.olFullItem; } }
        public MailItem Reply() { return new MailItemClass(app, app.store.Respond(msg, false)); }
        public MailItem Forward() { return new MailItemClass(app, app.store.Respond(msg, true)); }

        public object Move(MAPIFolder DestFldr)
        {
            app.store.Move(msg, ((MAPIFolderClass)DestFldr).id);
            return new MailItemClass(app, msg);
        }
    }

    sealed class AppointmentItemClass : ItemClass, AppointmentItem
    {
        public AppointmentItemClass(ApplicationClass app, Message msg) : base(app, msg) { }

        public DateTime Start { get { return msg.GetDate("Start"); } set { msg.SetDate("Start", value); } }
        public DateTime End { get { return msg.GetDate("End"); } set { msg.SetDate("End", value); } }
        public OlBusyStatus BusyStatus { get { return (OlBusyStatus)msg.GetInt("BusyStatus"); } set { msg.SetInt("BusyStatus", (int)value); } }
    }
}
