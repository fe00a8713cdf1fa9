using System.Collections.Generic;
using System.Timers;
using log4net;

namespace FendeLio
{
    /// <summary>
    /// Contains some "global" stuff that should be available for both processes:
    /// <br/> - AccountStates Dictionary
    /// <br/> - Settings Dictionary
    /// </summary>
	public static partial class Globals
    {
        /// <summary>
        /// Both tables are static and never initialized here, so they are null until some other
        /// code assigns them; reading them before that throws NullReferenceException.
        /// </summary>
        internal static Dictionary<string, int> AccountStates;
        internal static Dictionary<string, int> Settings;
    }

	/// <summary>
	/// FendeLio application states
	/// </summary>
	public enum FendeLioAppState
    {
        /// <summary>
        /// status of the activation is not known
        /// </summary>
		ActivationStatusUnknown = 0,
        /// <summary>
        /// we explicitly recorded that we have problems with the activation
        /// </summary>
        ActivationInitFailed,
        /// <summary>
        /// Trial period is over
        /// </summary>
		TrailIsOver,
        /// <summary>
        /// Could not communicate with Outlook, because connection to it failed
        /// </summary>
		AddinCommNotConnected,
        /// <summary>
        /// FendeLio started and it is ready to communicate with Outlook and do the requested job
        /// </summary>
		Ready,
        /// <summary>
        /// Unrecoverable failure of some type - COM comm, filter lib, etc.
        /// </summary>
		UnrecoverableFailure,
        /// <summary>
        /// FendeLio is in the process of terminating
        /// </summary>
		Terminating,

        // The tray program's spellings.
        Normal = Ready,
        NotConfigured = AddinCommNotConnected,
        FatalError_Init1 = ActivationInitFailed,
        FatalError = TrailIsOver,

        // The add-in's spellings (AddinApp, ribbon, command bar). HasSettings: activated, not yet
        // connected to the tray program or initialized from it (the tray takes it as Ready).
        New = ActivationStatusUnknown,
        HasSettings = AddinCommNotConnected, ServiceNotRunning = AddinCommNotConnected, Uninitialized = AddinCommNotConnected,
        LibError = ActivationInitFailed, Ready_NotActualizedLib4Team = ActivationInitFailed,
        TrialOver = TrailIsOver, Ready_TrialOver = TrailIsOver,
        Running = Ready,
        CriticalFailureOccured = UnrecoverableFailure,
        Terminated = Terminating, ShuttingDown = Terminating,
    };

    /// <summary>
    /// Logging levels
    ///<br/> Note: below numeric values are important, as they are interpreted in registry settings for logging level!
    /// </summary>
	public enum ERLogLevel
    {
		/// <summary>
		/// loglNone must stay 0, the default an int takes when no level has been read.
		/// </summary>
		loglNone = 0,
        /// <summary>
        /// Levels rise with detail, so "level &gt;= loglMin" style comparisons depend on this
        /// order.
        /// </summary>
        loglMin = 1,
        loglAverage = 2,
        loglFull = 3,
    }

    /// <summary>
    /// Enumeration of all possible images
    /// </summary>
	public enum ERImageID
    {
        /// <summary>
        /// None is 0 so a default or uninitialized ERImageID means no image.
        /// </summary>
        None = 0,

        /// <summary>
        /// Values after None are implicit, so inserting or reordering entries shifts every later
        /// number; anything that stores or indexes by the numeric value changes with it.
        /// </summary>
        AddRemStatus,
        EditSchedules,
        EmailResponder,
        Filter,
        Options,

        /// <summary>
        /// Each status comes in a pair, the plain image followed by its "_Fw" variant.
        /// </summary>
        Status_Busy,
        Status_Busy_Fw,
        Status_Disabled,
        Status_Free,
        Status_Free_Fw,
        Status_FromCalendar,
        Status_FromCalendar_Fw,
        Status_FromSchedule,
        Status_FromSchedule_Fw,
        Status_FromSkype,
        Status_FromSkype_Fw,
        Status_Meeting,
        Status_Meeting_Fw,
        Status_OutOfOffice,
        Status_OutOfOffice_Fw,
        Status_OutToLunch,
        Status_OutToLunch_Fw,
        Status_Tentative,
        Status_Tentative_Fw,
        Status_UsrDef,
        Status_UsrDef_Fw,
        Status_Vacation,
        Status_Vacation_Fw,
        Status_WorkingElsewhere,
        Status_WorkingElsewhere_Fw,

        Wizard,
    };

    /// <summary>
    /// Enumeration of all possible menu entries
    /// </summary>
	public enum ERMenuEntry
    {
        /// <summary>
        /// None is 0 so a default ERMenuEntry means no menu entry.
        /// </summary>
        None = 0,

		/// <summary>
		/// Implicit numbering: adding an entry anywhere but the end renumbers the entries after it.
		/// </summary>
		Menu_StdStatuses,
        Menu_UsrStatuses,
        Menu_Disabled,
        Menu_Enabled,
        Menu_AutoFwd,
        Menu_Accounts,
        Menu_Filter,
        Menu_AddRemStatus,
        Menu_Options,
        Menu_Help,
        Menu_About,
        Menu_Exit,
        Menu_CloseOlAndExit,
        Menu_OpenTemplateFolder,
        Menu_LauchERService,
        Menu_OpenTemplateFolder2,
        Menu_EditSchedules,
		Menu_Wizard,
        Menu_Debug,

        // Entries only the add-in's menus have.
        Menu_Current,
        Menu_SettingsMenu,
        Menu_QuickStart,
        Menu_Purchase,
        Menu_LicenseKey,
        Menu_Report,

        // The other spellings of the entries above, as the add-in and the tray program write them;
        // the values cross the process boundary, so they share one numbering.
        StandardMenu = Menu_StdStatuses, Standard = Menu_StdStatuses,
        UsrDefMenu = Menu_UsrStatuses, UsrStatus = Menu_UsrStatuses,
        DISABLE_MENUITEM = Menu_Disabled, Disable = Menu_Disabled, DisabledSwitch = Menu_Disabled, MENU_DISABLED = Menu_Disabled,
        Enable = Menu_Enabled, EnabledSwitch = Menu_Enabled,
        AUTOFWD_MENUITEM = Menu_AutoFwd, EnableAutoForwarding = Menu_AutoFwd, AutoFwdSwitch = Menu_AutoFwd,
        MANAGE_FILTERS_MENUITEM = Menu_Filter, Filters = Menu_Filter, Filter = Menu_Filter,
        MANAGE_STATUSES_MENUITEM = Menu_AddRemStatus, AddRemoveStatus = Menu_AddRemStatus, EditCatalog = Menu_AddRemStatus,
        MANAGE_CONFIGURATION_MENUITEM = Menu_Options, Options = Menu_Options, Settings = Menu_Options,
        HELP_MENUITEM = Menu_Help, Help = Menu_Help,
        About = Menu_About, MENU_ABOUT = Menu_About,
        OpenTemplateFolder = Menu_OpenTemplateFolder, OpenFolder = Menu_OpenTemplateFolder,
        LaunchERService = Menu_LauchERService, StartERService = Menu_LauchERService,
        MANAGE_SCHEDULES_MENUITEM = Menu_EditSchedules, EditSchedules = Menu_EditSchedules,
        START_WIZARD_MENUITEM = Menu_Wizard, Wizard = Menu_Wizard, MENU_WIZARD = Menu_Wizard,
        TEST_MENUITEM = Menu_Debug, ShowDebug = Menu_Debug,
        Current = Menu_Current, SettingsMenu = Menu_SettingsMenu,
        MENU_QUICK_START = Menu_QuickStart, MENU_PURCHASE = Menu_Purchase, MENU_LICENSE_KEY = Menu_LicenseKey, MENU_REPORT_TO_FORTEAM = Menu_Report,
    };
}
