// Stand-in for Redemption (the MAPI library; its COM server does not exist here): the interfaces,
// enums and delegates the add-in and the tray program use. The working objects are in
// RedemptionObjects.cs, over the same mail store as the Outlook stand-in (MailStore.cs).
using System.Collections;
using System.Runtime.InteropServices;
using MailStoreStandIn;

namespace Redemption
{
    public enum rdoDefaultFolders
    {
        olFolderDeletedItems = 3, olFolderOutbox = 4, olFolderSentMail = 5, olFolderInbox = 6, olFolderCalendar = 9,
        olFolderContacts = 10, olFolderJournal = 11, olFolderNotes = 12, olFolderTasks = 13, olFolderDrafts = 16, olFolderJunk = 23
    }

    /// <summary>Account types; as* are the older names of the store accounts.</summary>
    public enum rdoAccountType { atPOP3 = 0, atIMAP = 1, atExchange = 2, atHTTP = 3, atOther = 4, asMAPI = atOther, asExchange = atExchange, asGroupWise = 100 }
    public enum rdoAccountCategory { acStore = 1, acMail = 2, acAddressBook = 3 }
    public enum TxStoreKind { skUnknown = 0, skPstAnsi = 1, skPstUnicode = 2, skPrimaryExchangeMailbox = 3, skDelegateExchangeMailbox = 4, skPublicFolders = 5, skIMAP = 7 }

    public delegate void IRDOSessionEvents_OnNewMailEventHandler(string EntryID);
    public delegate void IRDOFolderEvents_OnDeletedEventHandler();
    public delegate void IRDOMailEvents_OnModifiedEventHandler();

    /// <summary>A MAPI session: Logon, or MAPIOBJECT = Outlook's NameSpace.MAPIOBJECT.</summary>
    [ComImport, Guid("B7C3E1A2-5D4F-4E8A-9C61-2F0D3A7B5E91"), CoClass(typeof(RDOSessionClass))]
    public interface RDOSession
    {
        string ProfileName { get; }
        object MAPIOBJECT { get; set; }
        RDOStores Stores { get; }
        RDOAccounts Accounts { get; }
        RDOAddressBook AddressBook { get; }
        void Logon([Optional] object ProfileName, [Optional] object Password, [Optional] object ShowDialog, [Optional] object NewSession, [Optional] object ParentWindowHandle, [Optional] object NoMail);
        RDOFolder GetDefaultFolder(rdoDefaultFolders FolderType);
        RDOFolder GetFolderFromID(string EntryIDFolder, [Optional] object EntryIDStore, [Optional] object Flags);
        RDOFolder GetFolderFromPath(string FolderPath);
        RDOMail GetMessageFromID(string EntryIDMsg, [Optional] object EntryIDStore, [Optional] object Flags);
        RDOStore GetStoreFromID(string EntryID, [Optional] object Flags);
        RDOAddressEntry GetAddressEntryFromID(string EntryID, [Optional] object Flags);
        event IRDOSessionEvents_OnNewMailEventHandler OnNewMail;
    }

    public interface RDOStores : IEnumerable
    {
        int Count { get; }
        RDOStore DefaultStore { get; }
        RDOStore Item(object Index, [Optional] object Flags);
    }

    public interface RDOStore
    {
        string EntryID { get; }
        TxStoreKind StoreKind { get; }
        RDOAccount StoreAccount { get; }
        RDOFolder IPMRootFolder { get; }
        RDOFolder GetDefaultFolder(rdoDefaultFolders FolderType);
    }

    public interface RDOFolder
    {
        string EntryID { get; }
        string StoreID { get; }
        string Name { get; set; }
        string FolderPath { get; }
        /// <summary>0 mail, 1 appointments (OlItemType).</summary>
        int DefaultItemType { get; }
        RDOFolders Folders { get; }
        RDOItems Items { get; }
        RDOFolder Parent { get; }
        void Delete();
        event IRDOFolderEvents_OnDeletedEventHandler OnDeleted;
    }

    public interface RDOFolder2 : RDOFolder
    {
        void SetAsDefaultFolder(int FolderType);
    }

    public interface RDOFolders : IEnumerable
    {
        RDOFolder Item(object Index);
        RDOFolder Add(string Name, [Optional] object Type);
    }

    public interface RDOItems : IEnumerable
    {
        int Count { get; }
        RDOMail Item(object Index);
        RDOMail Add([Optional] object Type);
        RDOMail GetFirst();
        RDOMail GetNext();
    }

    /// <summary>A MAPI property by tag: Fields[tag]; a named one's tag comes from GetIDsFromNames.</summary>
    public sealed class Fields
    {
        readonly Store store;
        readonly Message msg;
        internal Fields(Store store, Message msg) { this.store = store; this.msg = msg; }

        public object this[object Tag]
        {
            get { return store.ReadField(msg, Tag); }
            set { store.WriteField(msg, Tag, value); }
        }
    }

    public interface RDOMail
    {
        string EntryID { get; }
        string MessageClass { get; set; }
        string Subject { get; set; }
        string ConversationTopic { get; set; }
        string Body { get; set; }
        string HTMLBody { get; set; }
        /// <summary>1 plain text, 2 HTML.</summary>
        int BodyFormat { get; set; }
        string To { get; set; }
        string BillingInformation { get; set; }
        string Categories { get; set; }
        bool UnRead { get; set; }
        bool DeleteAfterSubmit { get; set; }
        string SenderEmailAddress { get; }
        string SenderEmailType { get; }
        string SentOnBehalfOfName { get; }
        RDOAddressEntry Sender { get; }
        RDOAccount Account { get; set; }
        RDORecipients Recipients { get; }
        RDOAttachments Attachments { get; }
        Fields Fields { get; }
        object Parent { get; }
        RDOStore Store { get; }
        int GetIDsFromNames(string GUID, object ID);
        void Save();
        void Send();
        /// <summary>DeleteFlags: 0 for good (default), 1 into Deleted Items.</summary>
        void Delete([Optional] object DeleteFlags);
        object Move(RDOFolder DestFolder);
        object CopyTo(object DestObj);
        RDOMail Forward();
        event IRDOMailEvents_OnModifiedEventHandler OnModified;
    }

    public interface RDORecipients : IEnumerable
    {
        int Count { get; }
        RDORecipient Item(object Index);
        object AddEx(string Name, [Optional] object Address, [Optional] object AddressType, [Optional] object Type);
        void Remove(object Index);
        bool ResolveAll([Optional] object ShowDialog, [Optional] object ParentWndHandle);
    }

    public interface RDORecipient
    {
        RDOAddressEntry AddressEntry { get; }
    }

    public interface RDOAttachments : IEnumerable
    {
        int Count { get; }
        RDOAttachment Item(object Index);
        RDOAttachment Add(object Source, [Optional] object Type, [Optional] object Position, [Optional] object DisplayName);
        void Remove(object Index);
    }

    /// <summary>
    /// This interface has no members here, unlike Redemption's RDOAttachment, which exposes the
    /// file name, the content and ways to save it.
    /// </summary>
    public interface RDOAttachment { }

    public interface RDOAccount
    {
        string Name { get; }
        rdoAccountType AccountType { get; }
        RDOAddressEntry CurrentUser { get; }
    }

    public interface RDOPOP3Account : RDOAccount { string SMTPAddress { get; } }
    public interface RDOIMAPAccount : RDOAccount { string SMTPAddress { get; } }
    public interface RDOExchangeAccount : RDOAccount { RDOAddressEntry User { get; } }

    public interface RDOAccounts : IEnumerable
    {
        RDOAccountOrderList GetOrder(rdoAccountCategory Category);
    }

    public interface RDOAccountOrderList : IEnumerable
    {
        int Count { get; }
        RDOAccount Item(object Index);
    }

    public interface RDOAddressEntry
    {
        string Name { get; }
        string SMTPAddress { get; }
    }

    public interface RDOAddressEntries : IEnumerable
    {
        int Count { get; }
        RDOAddressEntry GetFirst();
    }

    public interface RDOAddressBook
    {
        /// <summary>The entry of this name or address; throws when there is none.</summary>
        RDOAddressEntry ResolveName(string Name, [Optional] object ShowDialog);
        /// <summary>All entries whose name or address is, or whose name starts with, Name.</summary>
        RDOAddressEntries ResolveNameEx(string Name);
    }

    // ---- the "Safe" objects: an Outlook item, read and written without Outlook's security prompts

    public interface SafeMailItem
    {
        /// <summary>The Outlook MailItem wrapped.</summary>
        object Item { get; set; }
        string Subject { get; set; }
        string Body { get; set; }
        string HTMLBody { get; set; }
        string To { get; set; }
        bool UnRead { get; set; }
        string SenderEmailAddress { get; }
        string SentOnBehalfOfName { get; }
        AddressEntry Sender { get; }
        SafeRecipients Recipients { get; }
        Attachments Attachments { get; }
        Fields Fields { get; }
        int GetIDsFromNames(string GUID, object ID);
        void Send();
    }

    public interface SafeRecipients : IEnumerable
    {
        int Count { get; }
        SafeRecipient Item(object Index);
        object AddEx(string Name, [Optional] object Address, [Optional] object AddressType, [Optional] object Type);
        void Remove(object Index);
        bool ResolveAll();
    }

    public interface SafeRecipient
    {
        string Address { get; }
        AddressEntry AddressEntry { get; }
    }

    public interface AddressEntry
    {
        string Name { get; }
        string Address { get; }
        string SMTPAddress { get; }
    }

    public interface IAttachments : IEnumerable
    {
        int Count { get; }
        Attachment Item(object Index);
        Attachment Add(object Source, [Optional] object Type, [Optional] object Position, [Optional] object DisplayName);
        void Remove(object Index);
    }

    public interface Attachments : IAttachments { }

    public interface IAttachment
    {
        string FileName { get; }
        /// <summary>The content, byte[].</summary>
        object AsArray { get; }
    }

    public interface Attachment : IAttachment { }

    public interface SafeCurrentUser
    {
        string Name { get; }
        string Address { get; }
        void Cleanup();
    }

    /// <summary>An Outlook explorer's window.</summary>
    [ComImport, Guid("1D6E2F47-8A3B-4C05-B9E2-7A4F0C3D1E68"), CoClass(typeof(SafeExplorerClass))]
    public interface SafeExplorer
    {
        object Item { get; set; }
        int HWnd { get; }
    }
}
