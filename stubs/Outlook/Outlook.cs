// Stand-in for the Outlook object model (Microsoft.Office.Interop.Outlook), which does not exist
// here: the interfaces, enums and delegates the add-in uses, in the shapes of the interop
// assembly (Application : _Application, ApplicationEvents_Event; Explorer : _Explorer,
// ExplorerEvents_Event; MailItem : _MailItem; ...). The working objects are in OutlookObjects.cs,
// over the mail store of MailStore.cs.
using System;
using System.Collections;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Declares only the types, members and enum values the add-in touches, so these interfaces and
    /// enums carry a subset of the interop assembly's members, and nothing in this file implements
    /// them.
    /// </summary>
    public enum OlItemType { olMailItem = 0, olAppointmentItem = 1, olContactItem = 2, olTaskItem = 3, olJournalItem = 4, olNoteItem = 5, olPostItem = 6 }

    public enum OlDefaultFolders
    {
        olFolderDeletedItems = 3, olFolderOutbox = 4, olFolderSentMail = 5, olFolderInbox = 6, olFolderCalendar = 9,
        olFolderContacts = 10, olFolderJournal = 11, olFolderNotes = 12, olFolderTasks = 13, olFolderDrafts = 16, olFolderJunk = 23
    }

    public enum OlBusyStatus { olFree = 0, olTentative = 1, olBusy = 2, olOutOfOffice = 3, olWorkingElsewhere = 4 }
    public enum OlMailRecipientType { olOriginator = 0, olTo = 1, olCC = 2, olBCC = 3 }
    public enum OlBodyFormat { olFormatUnspecified = 0, olFormatPlain = 1, olFormatHTML = 2, olFormatRichText = 3 }
    public enum OlDownloadState { olHeaderOnly = 0, olFullItem = 1 }

    public delegate void ApplicationEvents_QuitEventHandler();
    public delegate void ExplorersEvents_NewExplorerEventHandler(Explorer Explorer);
    public delegate void ExplorerEvents_ActivateEventHandler();
    public delegate void ExplorerEvents_CloseEventHandler();
    public delegate void ExplorerEvents_FolderSwitchEventHandler();
    public delegate void ExplorerEvents_SelectionChangeEventHandler();
    public delegate void ItemsEvents_ItemAddEventHandler(object Item);
    public delegate void ItemsEvents_ItemChangeEventHandler(object Item);
    public delegate void ItemsEvents_ItemRemoveEventHandler();

    public interface _Application
    {
        NameSpace Session { get; }
        Explorers Explorers { get; }
        NameSpace GetNamespace(string Type);
        Explorer ActiveExplorer();
        object CreateItem(OlItemType ItemType);
        void Quit();
    }

    public interface ApplicationEvents_Event
    {
        event ApplicationEvents_QuitEventHandler Quit;
    }

    /// <summary>NewMailEx comes through IConnectionPointContainer (ApplicationEvents_11), as in Outlook.</summary>
    public interface Application : _Application, ApplicationEvents_Event { }

    public interface NameSpace
    {
        /// <summary>The MAPI session, to be handed to RDOSession.MAPIOBJECT.</summary>
        object MAPIOBJECT { get; }
        SyncObjects SyncObjects { get; }
        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
        MAPIFolder GetFolderFromID(string EntryIDFolder, [Optional] object EntryIDStore);
        object GetItemFromID(string EntryIDItem, [Optional] object EntryIDStore);
        void SendAndReceive(bool showProgressDialog);
    }

    public interface SyncObjects : IEnumerable
    {
        int Count { get; }
        SyncObject this[object Index] { get; }
    }

    public interface SyncObject
    {
        void Start();
    }

    public interface Explorers : IEnumerable
    {
        event ExplorersEvents_NewExplorerEventHandler NewExplorer;
    }

    public interface _Explorer
    {
        string Caption { get; }
        CommandBars CommandBars { get; }
        MAPIFolder CurrentFolder { get; set; }
        void Activate();
        void Display();
    }

    public interface ExplorerEvents_Event
    {
        event ExplorerEvents_ActivateEventHandler Activate;
        event ExplorerEvents_CloseEventHandler Close;
        event ExplorerEvents_FolderSwitchEventHandler FolderSwitch;
        event ExplorerEvents_SelectionChangeEventHandler SelectionChange;
    }

    public interface Explorer : _Explorer, ExplorerEvents_Event { }

    public interface MAPIFolder
    {
        Application Application { get; }
        string EntryID { get; }
        string StoreID { get; }
        string Name { get; set; }
        OlItemType DefaultItemType { get; }
        Items Items { get; }
        Folders Folders { get; }
        object Parent { get; }
    }

    public interface Folders : IEnumerable
    {
        MAPIFolder this[object Index] { get; }
    }

    public interface _Items : IEnumerable
    {
        bool IncludeRecurrences { get; set; }
        object Find(string Filter);
        object FindNext();
        void Sort(string Property, [Optional] object Descending);
    }

    public interface ItemsEvents_Event
    {
        event ItemsEvents_ItemAddEventHandler ItemAdd;
        event ItemsEvents_ItemChangeEventHandler ItemChange;
        event ItemsEvents_ItemRemoveEventHandler ItemRemove;
    }

    public interface Items : _Items, ItemsEvents_Event { }

    /// <summary>The item events (only looked up by name in the add-in).</summary>
    public interface ItemEvents_10_Event { }

    public interface _MailItem
    {
        Application Application { get; }
        object Parent { get; }
        string EntryID { get; }
        string Subject { get; set; }
        string Body { get; set; }
        OlBodyFormat BodyFormat { get; set; }
        string To { get; set; }
        string BillingInformation { get; set; }
        string Categories { get; set; }
        bool UnRead { get; set; }
        DateTime SentOn { get; }
        OlDownloadState DownloadState { get; }
        void Save();
        void Delete();
        void Display([Optional] object Modal);
        object Move(MAPIFolder DestFldr);
        MailItem Reply();
        MailItem Forward();
    }

    public interface MailItem : _MailItem, ItemEvents_10_Event { }

    public interface _AppointmentItem
    {
        string EntryID { get; }
        string Subject { get; set; }
        DateTime Start { get; set; }
        DateTime End { get; set; }
        OlBusyStatus BusyStatus { get; set; }
        void Save();
    }

    public interface AppointmentItem : _AppointmentItem, ItemEvents_10_Event { }
}
