using System;
using System.Collections.Specialized;
using FendeLio.Logging;
using FendeLio.Messages;
using FendeLio.Utilities;
using Actions = System.Collections.Specialized.NotifyCollectionChangedAction;

namespace FendeLio.Statuses
{
    /// <summary>
    /// Source of a status change, passed along with change notifications.
    /// </summary>
    public enum ESetStatusBy
    {
        Unknown,
        InnerCode,
        User,
        RemoteUser,
        VirtualProvider,
        AutoRule,
        Wizard,

        // The tray program's spellings.
        Client = User,
        Command = RemoteUser,
        PollingService = AutoRule,
        StatusProvider = VirtualProvider,

        // The add-in's spellings: its own automatic report (InnerCode) and two local changes.
        LocalAutomatic = InnerCode,
        MoreGeneric = Wizard + 1,
        MoreSpecific = Wizard + 2,
    }
    
    /// <summary>
    /// Bit flags; one status can carry several, such as Hidden together with a source type.
    /// </summary>
    [Flags]
    public enum StatusItemType
    {
        Unknown = 0, 

        /// <summary>
        /// Value 2 is unused, so the flags run 1, 4, 8 and onward.
        /// </summary>
        Standard_Menu = 1, 
        FromCalendar = 4, 
        FromSkype = 8, 
        Virtual = 16, 
        UserDefined = 32, 
        Hidden = 64,
        FromSchedule = 128, 

        // types that indicate as root sub-menu
        VirtualRootTypes = FromCalendar | FromSkype | FromSchedule,

        // The tray program's spellings.
        StandardStatus = Standard_Menu,
        CalendarStandard = FromCalendar,
        CalendarRTF = FromCalendar,
        SkypeStandard = FromSkype,
        SkypeRTF = FromSkype,

        // The add-in's spellings; MANUAL_OFFICE is a flag no default status carries.
        Standard = Standard_Menu,
        ERStandard = Standard_Menu,
        VirtualType = Virtual,
        UserDef = UserDefined,
        MANUAL_OFFICE = 256,
    }

    /// <summary>
    /// Position is the list index at which the item was inserted or removed.
    /// </summary>
    public delegate void StatusItemAdded(StatusItem item, int insertPos);
    public delegate void StatusItemRemoved(StatusItem item, int removePos);
    public delegate void ScheduledStatusAutoSwitched(string sFrom, string sTo);
    
}
