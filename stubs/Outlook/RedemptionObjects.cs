// Stand-in for Redemption (the MAPI library; its COM server does not exist here): the working
// objects behind the interfaces of Redemption.cs, over the mail store of MailStore.cs (folder:
// ER_MAILSTORE, default $HOME/.er-mailstore), which the Outlook stand-in and other processes share.
// The one store has one account (store.ini AccountType, UserName, UserAddress). RDOMail.OnModified
// watches the item's file, so it also fires when another process saves the item.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using MailStoreStandIn;
using Microsoft.Office.Interop.Outlook;
using MStore = MailStoreStandIn.Store;
using Message = MailStoreStandIn.Message;

namespace Redemption
{
    [ClassInterface(ClassInterfaceType.None)]
    public class RDOSessionClass : RDOSession, IStoreListener
    {
        MStore store;
        IRDOSessionEvents_OnNewMailEventHandler onNewMail;
        bool listening;

        MStore S
        {
            get
            {
                if (store == null) throw new COMException("The session is not logged on: call Logon or set MAPIOBJECT", unchecked((int)0x80040605));
                return store;
            }
        }

        /// <summary>
        /// Only ProfileName is checked, against the store's profile name; Password, ShowDialog,
        /// NewSession, ParentWindowHandle and NoMail are ignored and no logon dialog appears,
        /// unlike Redemption's logon to a real MAPI profile.
        /// </summary>
        public void Logon(object ProfileName = null, object Password = null, object ShowDialog = null, object NewSession = null, object ParentWindowHandle = null, object NoMail = null)
        {
            MStore s = MStore.Get();
            if (Arg.Given(ProfileName) && !string.Equals((string)ProfileName, s.ProfileName, StringComparison.OrdinalIgnoreCase))
                throw new COMException("There is no profile \"" + ProfileName + "\"", unchecked((int)0x80040111)); // MAPI_E_LOGON_FAILED
            store = s;
        }

        public object MAPIOBJECT
        {
            get { return S; }
            set
            {
                MStore s = value as MStore;
                if (s == null) throw new ArgumentException("Not a MAPI session of the Outlook stand-in (NameSpace.MAPIOBJECT)");
                store = s;
            }
        }

        public string ProfileName { get { return S.ProfileName; } }
        public RDOStores Stores { get { return new RDOStoresClass(S); } }
        public RDOAccounts Accounts { get { return new AccountsClass(S); } }
        public RDOAddressBook AddressBook { get { return new AddressBookClass(S); } }
        public RDOFolder GetDefaultFolder(rdoDefaultFolders FolderType) { return new RDOStoreClass(S).GetDefaultFolder(FolderType); }

        public RDOFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore = null, object Flags = null)
        {
            S.CheckStoreId(EntryIDStore);
            if (!S.FolderExists(EntryIDFolder)) throw Arg.NotFound("Folder " + EntryIDFolder);
            return new RDOFolderClass(S, EntryIDFolder);
        }

        public RDOFolder GetFolderFromPath(string FolderPath)
        {
            string id = S.FolderFromPath(FolderPath);
            if (id == null) throw Arg.NotFound("Folder " + FolderPath);
            return new RDOFolderClass(S, id);
        }

        public RDOMail GetMessageFromID(string EntryIDMsg, object EntryIDStore = null, object Flags = null)
        {
            S.CheckStoreId(EntryIDStore);
            Message m = S.Load(EntryIDMsg);
            if (m == null) throw Arg.NotFound("Message " + EntryIDMsg);
            return new RDOMailClass(S, m);
        }

        public RDOStore GetStoreFromID(string EntryID, object Flags = null)
        {
            if (EntryID != S.StoreId) throw Arg.NotFound("Store " + EntryID);
            return new RDOStoreClass(S);
        }

        public RDOAddressEntry GetAddressEntryFromID(string EntryID, object Flags = null)
        {
            string[] e = MStore.FromAddressEntryId(EntryID);
            if (e == null) throw Arg.NotFound("Address entry " + EntryID);
            return new AddressEntryClass(e[0], e[1]);
        }

        /// <summary>Raised when a mail is delivered in this process (ApplicationClass.DeliverMail).</summary>
        public event IRDOSessionEvents_OnNewMailEventHandler OnNewMail
        {
            add { if (!listening) { listening = true; Hub.Add(this); } onNewMail += value; }
            remove { onNewMail -= value; }
        }

        void IStoreListener.NewMail(string entryId)
        {
            IRDOSessionEvents_OnNewMailEventHandler h = onNewMail;
            if (store != null && h != null) h(entryId);
        }

        void IStoreListener.ItemEvent(int kind, string folderId, Message m) { }
        void IStoreListener.FolderDeleted(string folderId) { }
    }

    sealed class RDOStoresClass : RDOStores
    {
        readonly MStore store;
        public RDOStoresClass(MStore store) { this.store = store; }

        /// <summary>
        /// Fixed at one because the profile has a single store, where Redemption lists every store
        /// in the profile.
        /// </summary>
        public int Count { get { return 1; } }
        public RDOStore DefaultStore { get { return new RDOStoreClass(store); } }
        public IEnumerator GetEnumerator() { return new object[] { DefaultStore }.GetEnumerator(); }

        public RDOStore Item(object Index, object Flags = null)
        {
            if (Index is string ? !string.Equals((string)Index, store.DisplayName, StringComparison.OrdinalIgnoreCase) : Convert.ToInt32(Index) != 1)
                throw Arg.NotFound("Store " + Index);
            return DefaultStore;
        }
    }

    sealed class RDOStoreClass : RDOStore
    {
        readonly MStore store;
        public RDOStoreClass(MStore store) { this.store = store; }

        public string EntryID { get { return store.StoreId; } }
        /// <summary>
        /// An Exchange account still reports skPstUnicode here, where Redemption would report an
        /// Exchange mailbox kind; only an IMAP account type differs.
        /// </summary>
        public TxStoreKind StoreKind { get { return store.AccountType == "IMAP" ? TxStoreKind.skIMAP : TxStoreKind.skPstUnicode; } }
        public RDOAccount StoreAccount { get { return new AccountClass(store); } }
        public RDOFolder IPMRootFolder { get { return new RDOFolderClass(store, store.RootId); } }

        public RDOFolder GetDefaultFolder(rdoDefaultFolders FolderType)
        {
            string id = store.DefaultFolderId((int)FolderType);
            if (id == null) throw Arg.NotFound("The default folder " + FolderType);
            return new RDOFolderClass(store, id);
        }
    }

    sealed class RDOFolderClass : RDOFolder2, IStoreListener
    {
        readonly MStore store;
        internal readonly string id;
        IRDOFolderEvents_OnDeletedEventHandler onDeleted;
        bool listening;

        public RDOFolderClass(MStore store, string id) { this.store = store; this.id = id; }

        public string EntryID { get { return id; } }
        public string StoreID { get { return store.StoreId; } }
        public string Name { get { return store.FolderName(id); } set { store.RenameFolder(id, value); } }
        public string FolderPath { get { return store.FolderPath(id); } }
        public int DefaultItemType { get { return store.FolderItemType(id); } }
        public RDOFolders Folders { get { return new RDOFoldersClass(store, id); } }
        public RDOItems Items { get { return new RDOItemsClass(store, id); } }

        public RDOFolder Parent
        {
            get
            {
                string p = store.ParentId(id);
                return p == null ? null : new RDOFolderClass(store, p);
            }
        }

        /// <summary>Deletes the folder for good (OnDeleted).</summary>
        public void Delete() { store.DeleteFolder(id, false); }
        public void SetAsDefaultFolder(int FolderType) { store.SetDefaultFolder(FolderType, id); }

        /// <summary>Raised when the folder is deleted for good in this process.</summary>
        public event IRDOFolderEvents_OnDeletedEventHandler OnDeleted
        {
            add { if (!listening) { listening = true; Hub.Add(this); } onDeleted += value; }
            remove { onDeleted -= value; }
        }

        void IStoreListener.FolderDeleted(string folderId)
        {
            IRDOFolderEvents_OnDeletedEventHandler h = onDeleted;
            if (folderId == id && h != null) h();
        }

        void IStoreListener.ItemEvent(int kind, string folderId, Message m) { }
        void IStoreListener.NewMail(string entryId) { }
    }

    sealed class RDOFoldersClass : RDOFolders
    {
        readonly MStore store;
        readonly string parent;

        public RDOFoldersClass(MStore store, string parent) { this.store = store; this.parent = parent; }

        public IEnumerator GetEnumerator() { return store.SubFolderIds(parent).Select(f => new RDOFolderClass(store, f)).ToArray().GetEnumerator(); }

        /// <summary>By name (null when there is none) or by position from 1.</summary>
        public RDOFolder Item(object Index)
        {
            string id = Index is string ? store.ChildByName(parent, (string)Index) : store.SubFolderIds(parent)[Convert.ToInt32(Index) - 1];
            return id == null ? null : new RDOFolderClass(store, id);
        }

        public RDOFolder Add(string Name, object Type = null)
        {
            return new RDOFolderClass(store, store.CreateFolder(parent, Name, Arg.ItemTypeOfFolderKind(Type)));
        }
    }

    sealed class RDOItemsClass : RDOItems
    {
        readonly MStore store;
        readonly string folder;
        List<Message> walk;
        int pos;

        public RDOItemsClass(MStore store, string folder) { this.store = store; this.folder = folder; }

        public int Count { get { return store.LoadFolder(folder).Count; } }
        public IEnumerator GetEnumerator() { return store.LoadFolder(folder).Select(m => new RDOMailClass(store, m)).ToArray().GetEnumerator(); }

        public RDOMail Item(object Index)
        {
            List<Message> all = store.LoadFolder(folder);
            int i = Convert.ToInt32(Index);
            if (i < 1 || i > all.Count) throw new IndexOutOfRangeException("Array index out of bounds.");
            return new RDOMailClass(store, all[i - 1]);
        }

        /// <summary>A new, unsaved item of this folder (Type: a message class or OlItemType).</summary>
        public RDOMail Add(object Type = null)
        {
            return new RDOMailClass(store, new Message(folder, Arg.MessageClassOf(Type, store.FolderItemType(folder))));
        }

        public RDOMail GetFirst() { walk = store.LoadFolder(folder); pos = 0; return GetNext(); }
        public RDOMail GetNext() { return walk == null || pos >= walk.Count ? null : new RDOMailClass(store, walk[pos++]); }
    }

    sealed class RDOMailClass : RDOMail
    {
        readonly MStore store;
        internal readonly Message msg;
        IRDOMailEvents_OnModifiedEventHandler onModified;
        FileSystemWatcher watcher;
        SynchronizationContext context;

        public RDOMailClass(MStore store, Message msg) { this.store = store; this.msg = msg; }

        public string EntryID { get { return msg.EntryId ?? ""; } }
        public string MessageClass { get { return msg.Get("MessageClass"); } set { msg.Set("MessageClass", value); } }
        public string Subject { get { return msg.Get("Subject"); } set { msg.Set("Subject", value); } }
        public string ConversationTopic { get { return msg.Get("ConversationTopic"); } set { msg.Set("ConversationTopic", value); } }
        public string Body { get { return msg.Body; } set { msg.Body = value; } }
        public string HTMLBody { get { return msg.HtmlBody; } set { msg.HtmlBody = value; } }
        public int BodyFormat { get { return msg.GetInt("BodyFormat"); } set { msg.SetInt("BodyFormat", value); } }
        public string To { get { return msg.To; } set { msg.To = value; } }
        public string BillingInformation { get { return msg.Get("BillingInformation"); } set { msg.Set("BillingInformation", value); } }
        public string Categories { get { return msg.Get("Categories"); } set { msg.Set("Categories", value); } }
        public bool UnRead { get { return msg.GetBool("UnRead"); } set { msg.SetBool("UnRead", value); } }
        public bool DeleteAfterSubmit { get { return msg.GetBool("DeleteAfterSubmit"); } set { msg.SetBool("DeleteAfterSubmit", value); } }
        public string SenderEmailAddress { get { return msg.Get("SenderAddress"); } }
        public string SenderEmailType { get { return msg.Get("SenderType"); } }
        public string SentOnBehalfOfName { get { return msg.Get("SentOnBehalfOfName"); } }
        public RDOAddressEntry Sender { get { return AddressEntryClass.Sender(msg); } }
        public RDORecipients Recipients { get { return new RecipientsClass(store, msg); } }
        public RDOAttachments Attachments { get { return new AttachmentsClass(msg); } }
        public Fields Fields { get { return new Fields(store, msg); } }
        public object Parent { get { return new RDOFolderClass(store, msg.FolderId); } }
        public RDOStore Store { get { return new RDOStoreClass(store); } }

        /// <summary>The store's one account (the name of the one set is kept with the item).</summary>
        public RDOAccount Account
        {
            get { return new AccountClass(store); }
            set { msg.Set("Account", value == null ? "" : value.Name); }
        }

        public int GetIDsFromNames(string GUID, object ID) { return store.NamedPropTag(GUID, ID); }
        public void Save() { store.Save(msg); }
        public void Send() { store.Send(msg); }

        public void Delete(object DeleteFlags = null)
        {
            if (Arg.Given(DeleteFlags) && Convert.ToInt32(DeleteFlags) == 1) store.SoftDelete(msg);
            else store.Delete(msg);
        }

        public object Move(RDOFolder DestFolder)
        {
            store.Move(msg, ((RDOFolderClass)DestFolder).id);
            return new RDOMailClass(store, msg);
        }

        /// <summary>Copies this item onto another item (returns it) or into a folder (returns the saved copy).</summary>
        public object CopyTo(object DestObj)
        {
            RDOMailClass mail = DestObj as RDOMailClass;
            if (mail != null) { mail.msg.CopyContentFrom(msg); return mail; }
            Message copy = new Message(((RDOFolderClass)DestObj).id, "");
            copy.CopyContentFrom(msg);
            store.Save(copy);
            return new RDOMailClass(store, copy);
        }

        public RDOMail Forward() { return new RDOMailClass(store, store.Respond(msg, true)); }

        /// <summary>Raised (on the subscriber's synchronization context) when the item's file is
        /// written, by this process or another.</summary>
        public event IRDOMailEvents_OnModifiedEventHandler OnModified
        {
            add
            {
                lock (this)
                {
                    if (watcher == null && msg.EntryId != null)
                    {
                        context = SynchronizationContext.Current;
                        watcher = new FileSystemWatcher(store.FolderDir(msg.FolderId), msg.EntryId + ".item");
                        watcher.Changed += (s, e) => Modified();
                        watcher.Created += (s, e) => Modified();
                        watcher.Renamed += (s, e) => Modified();
                        watcher.EnableRaisingEvents = true;
                    }
                    onModified += value;
                }
            }
            remove
            {
                lock (this)
                {
                    onModified -= value;
                    if (onModified == null && watcher != null) { watcher.Dispose(); watcher = null; }
                }
            }
        }

        void Modified()
        {
            IRDOMailEvents_OnModifiedEventHandler h = onModified;
            if (h == null) return;
            if (context != null) context.Post(_ => Hub.Call(() => h()), null);
            else Hub.Call(() => h());
        }
    }

    /// <summary>The recipients of an item, as SafeRecipients and as RDORecipients.</summary>
    sealed class RecipientsClass : SafeRecipients, RDORecipients
    {
        readonly MStore store;
        readonly Message msg;

        public RecipientsClass(MStore store, Message msg) { this.store = store; this.msg = msg; }

        public int Count { get { return msg.Recips.Count; } }
        public IEnumerator GetEnumerator() { return msg.Recips.Select(r => new RecipientClass(r)).ToArray().GetEnumerator(); }
        public SafeRecipient Item(object Index) { return new RecipientClass(msg.Recips[Convert.ToInt32(Index) - 1]); }
        RDORecipient RDORecipients.Item(object Index) { return new RecipientClass(msg.Recips[Convert.ToInt32(Index) - 1]); }
        public void Remove(object Index) { msg.Recips.RemoveAt(Convert.ToInt32(Index) - 1); }

        /// <summary>Type: OlMailRecipientType (1 To, 2 Cc, 3 Bcc).</summary>
        public object AddEx(string Name, object Address = null, object AddressType = null, object Type = null)
        {
            return new RecipientClass(msg.AddRecip(Name, Arg.Given(Address) ? (string)Address : null, Arg.Given(Type) ? Convert.ToInt32(Type) : 1));
        }

        /// <summary>Gives each recipient without an address the address book's; false if one has none.</summary>
        public bool ResolveAll(object ShowDialog = null, object ParentWndHandle = null)
        {
            List<string[]> book = store.AddressBook();
            bool all = true;
            foreach (Recip r in msg.Recips.Where(r => r.Address.IndexOf('@') < 0))
            {
                string[] e = book.FirstOrDefault(b => string.Equals(b[0], r.Name, StringComparison.OrdinalIgnoreCase));
                if (e == null) all = false;
                else r.Address = e[1];
            }
            return all;
        }

        public bool ResolveAll() { return ResolveAll(null, null); }
    }

    sealed class RecipientClass : SafeRecipient, RDORecipient
    {
        readonly Recip r;
        public RecipientClass(Recip r) { this.r = r; }

        public string Address { get { return r.Address; } }
        public AddressEntry AddressEntry { get { return new AddressEntryClass(r.Name, r.Address); } }
        RDOAddressEntry RDORecipient.AddressEntry { get { return new AddressEntryClass(r.Name, r.Address); } }
    }

    /// <summary>The attachments of an item, as (Safe) Attachments and as RDOAttachments.</summary>
    sealed class AttachmentsClass : Attachments, RDOAttachments
    {
        readonly Message msg;
        public AttachmentsClass(Message msg) { this.msg = msg; }

        public int Count { get { return msg.Atts.Count; } }
        public IEnumerator GetEnumerator() { return msg.Atts.Select(a => new AttachmentClass(a)).ToArray().GetEnumerator(); }
        public Attachment Item(object Index) { return new AttachmentClass(msg.Atts[Convert.ToInt32(Index) - 1]); }
        RDOAttachment RDOAttachments.Item(object Index) { return new AttachmentClass(msg.Atts[Convert.ToInt32(Index) - 1]); }
        public void Remove(object Index) { msg.Atts.RemoveAt(Convert.ToInt32(Index) - 1); }

        /// <summary>Attaches a file (Source: its path) by value.</summary>
        public Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null)
        {
            // Source must be a file path, and Type and Position are ignored; Redemption also
            // accepts an item to embed.
            string path = (string)Source;
            Attach a = new Attach { FileName = Arg.Given(DisplayName) ? (string)DisplayName : Path.GetFileName(path), Data = File.ReadAllBytes(path) };
            msg.Atts.Add(a);
            return new AttachmentClass(a);
        }

        RDOAttachment RDOAttachments.Add(object Source, object Type, object Position, object DisplayName)
        {
            return (AttachmentClass)Add(Source, Type, Position, DisplayName);
        }
    }

    sealed class AttachmentClass : Attachment, RDOAttachment
    {
        readonly Attach a;
        public AttachmentClass(Attach a) { this.a = a; }

        public string FileName { get { return a.FileName; } }
        public object AsArray { get { return a.Data; } }
    }

    sealed class AccountClass : RDOPOP3Account, RDOIMAPAccount, RDOExchangeAccount
    {
        readonly MStore store;
        public AccountClass(MStore store) { this.store = store; }

        public string Name { get { return store.UserAddress; } }
        public string SMTPAddress { get { return store.UserAddress; } }
        public RDOAddressEntry CurrentUser { get { return new AddressEntryClass(store.UserName, store.UserAddress); } }
        public RDOAddressEntry User { get { return CurrentUser; } }

        public rdoAccountType AccountType
        {
            get
            {
                switch (store.AccountType.ToUpperInvariant())
                {
                    case "IMAP": return rdoAccountType.atIMAP;
                    case "EXCHANGE": return rdoAccountType.atExchange;
                    default: return rdoAccountType.atPOP3;
                }
            }
        }
    }

    sealed class AccountsClass : RDOAccounts, RDOAccountOrderList
    {
        readonly MStore store;
        public AccountsClass(MStore store) { this.store = store; }

        public int Count { get { return 1; } }
        public IEnumerator GetEnumerator() { return new object[] { new AccountClass(store) }.GetEnumerator(); }

        public RDOAccount Item(object Index)
        {
            if (Index is string ? (string)Index != store.UserAddress : Convert.ToInt32(Index) != 1) throw Arg.NotFound("Account " + Index);
            return new AccountClass(store);
        }

        /// <summary>The one account is a mail and a store account.</summary>
        public RDOAccountOrderList GetOrder(rdoAccountCategory Category) { return this; }
    }

    sealed class AddressEntryClass : AddressEntry, RDOAddressEntry
    {
        readonly string name, address;
        public AddressEntryClass(string name, string address) { this.name = name; this.address = address; }

        internal static AddressEntryClass Sender(Message m)
        {
            return m.Get("SenderAddress").Length == 0 ? null : new AddressEntryClass(m.Get("SenderName"), m.Get("SenderAddress"));
        }

        public string Name { get { return name; } }
        public string Address { get { return address; } }
        public string SMTPAddress { get { return address; } }
    }

    sealed class AddressBookClass : RDOAddressBook, RDOAddressEntries
    {
        readonly MStore store;
        readonly List<string[]> found;
        int pos;

        public AddressBookClass(MStore store) { this.store = store; }
        AddressBookClass(MStore store, List<string[]> found) { this.store = store; this.found = found; }

        public RDOAddressEntry ResolveName(string Name, object ShowDialog = null)
        {
            // ShowDialog is ignored: no dialog appears to pick among matches, the first match
            // wins, and an unknown name throws.
            string[] e = store.AddressBook().FirstOrDefault(b => Is(b[0], Name) || Is(b[1], Name));
            if (e == null) throw Arg.NotFound("The name \"" + Name + "\"");
            return new AddressEntryClass(e[0], e[1]);
        }

        public RDOAddressEntries ResolveNameEx(string Name)
        {
            return new AddressBookClass(store, store.AddressBook().Where(b => Is(b[0], Name) || Is(b[1], Name)
                || b[0].StartsWith(Name ?? "", StringComparison.OrdinalIgnoreCase) && (Name ?? "").Length > 0).ToList());
        }

        static bool Is(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }

        public int Count { get { return found.Count; } }
        public IEnumerator GetEnumerator() { return found.Select(e => new AddressEntryClass(e[0], e[1])).ToArray().GetEnumerator(); }
        public RDOAddressEntry Item(object Index) { string[] e = found[Convert.ToInt32(Index) - 1]; return new AddressEntryClass(e[0], e[1]); }
        public RDOAddressEntry GetFirst() { pos = 0; return GetNext(); }
        public RDOAddressEntry GetNext() { return pos >= found.Count ? null : Item(++pos); }
    }

    /// <summary>An Outlook MailItem (Item = the stand-in's MailItem), read and written as it is in memory.</summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class SafeMailItemClass : SafeMailItem
    {
        object item;
        RDOMailClass mail;

        public object Item
        {
            get { return item; }
            set { mail = new RDOMailClass(MStore.Get(), ((ItemClass)value).msg); item = value; }
        }

        RDOMailClass M
        {
            get
            {
                if (mail == null) throw new COMException("SafeMailItem.Item is not set", unchecked((int)0x80004005));
                return mail;
            }
        }

        public string Subject { get { return M.Subject; } set { M.Subject = value; } }
        public string Body { get { return M.Body; } set { M.Body = value; } }
        public string HTMLBody { get { return M.HTMLBody; } set { M.HTMLBody = value; } }
        public string To { get { return M.To; } set { M.To = value; } }
        public bool UnRead { get { return M.UnRead; } set { M.UnRead = value; } }
        public string SenderEmailAddress { get { return M.SenderEmailAddress; } }
        public string SentOnBehalfOfName { get { return M.SentOnBehalfOfName; } }
        public AddressEntry Sender { get { return AddressEntryClass.Sender(M.msg); } }
        public SafeRecipients Recipients { get { return (SafeRecipients)M.Recipients; } }
        public Attachments Attachments { get { return (Attachments)M.Attachments; } }
        public Fields Fields { get { return M.Fields; } }
        public int GetIDsFromNames(string GUID, object ID) { return M.GetIDsFromNames(GUID, ID); }
        public void Send() { M.Send(); }
    }

    [ClassInterface(ClassInterfaceType.None)]
    public class SafeCurrentUserClass : SafeCurrentUser
    {
        public string Name { get { return MStore.Get().UserName; } }
        public string Address { get { return MStore.Get().UserAddress; } }
        /// <summary>
        /// Does nothing here.
        /// </summary>
        public void Cleanup() { }
    }

    [ClassInterface(ClassInterfaceType.None)]
    public class SafeExplorerClass : SafeExplorer
    {
        public object Item { get; set; }
        public int HWnd { get { return ((ExplorerClass)Item).HWnd; } }
    }

    /// <summary>MAPI utilities: the address book dialog and entry ID strings.</summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class MAPIUtilsClass
    {
        /// <summary>Shows the address book; returns the chosen entries as To recipients, or null when
        /// the user cancels.</summary>
        public SafeRecipients AddressBook(object Recipients = null, object Title = null, object OneAddress = null, object ForceResolution = null,
            object RecipLists = null, object ToLabel = null, object CcLabel = null, object BccLabel = null, object ParentWindow = null)
        {
            // Recipients, ForceResolution, RecipLists, CcLabel, BccLabel and ParentWindow are
            // ignored: the list offers only one To well, ToLabel becomes the OK button's text, and
            // the chosen entries sit on an unsaved Message with no folder, unlike Redemption's
            // MAPI address book with To, Cc and Bcc wells.
            MStore store = MStore.Get();
            List<string[]> book = store.AddressBook();
            using (Form form = new Form())
            {
                form.Text = Arg.Given(Title) ? (string)Title : "Address Book";
                form.StartPosition = FormStartPosition.CenterScreen;
                ListBox list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
                list.SelectionMode = Arg.Given(OneAddress) && Convert.ToBoolean(OneAddress) ? SelectionMode.One : SelectionMode.MultiExtended;
                foreach (string[] e in book) list.Items.Add(e[0] + " <" + e[1] + ">");
                Button ok = new Button { Text = Arg.Given(ToLabel) && ToLabel is string ? (string)ToLabel : "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
                form.Controls.AddRange(new Control[] { list, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                if (form.ShowDialog() != DialogResult.OK) return null;
                Message chosen = new Message(null, "IPM.Note");
                foreach (int i in list.SelectedIndices) chosen.Recips.Add(new Recip { Type = 1, Name = book[i][0], Address = book[i][1] });
                return new RecipientsClass(store, chosen);
            }
        }

        /// <summary>A binary value (an entry ID) as a hex string.</summary>
        public string HrArrayToString(object Value)
        {
            byte[] b = Value as byte[];
            return b == null ? "" : BitConverter.ToString(b).Replace("-", "");
        }

        /// <summary>
        /// Does nothing here.
        /// </summary>
        public void Cleanup() { }
    }
}
