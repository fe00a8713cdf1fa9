/*
 * Drives an Outlook ribbon for the add-in: a custom tab, plus a group that is added to the
 * built-in mail tab. The ribbon's callbacks (getLabel, getImage, getVisible, getEnabled,
 * getPressed, onAction and getContent) are answered from control objects that are looked up by id
 * in m_mapRibbonCtls. The constructor builds the fixed controls and their ".HM" clones.
 * Ribbon_GetCustomUI emits XML that names those ids, and Ribbon_OnLoad keeps the IRibbonUI that
 * every later invalidation needs. ConfigureUIInternal picks a menu mode from application state and
 * calls CreateMenu. In Normal mode, CreateMenu mirrors the store's user-defined statuses into
 * toggle buttons, and store events marshalled to the STA thread keep those buttons in step. Clicks
 * do not change state locally: they are sent as non-blocking commands through ACommManager.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;
using Office2007;
using FendeLio;
using FendeLio.AddinComm;
using FendeLio.Filtering;
using FendeLio.Filtering.Data;
using FendeLio.Gui;
using FendeLio.Help;
using FendeLio.Logging;
using FendeLio.Settings;
using FendeLio.Statuses;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Drawing;
using EROLAddin.Properties;
using FendeLio.AddinComm.Messages;
using stdole;        // IPicture, IPictureDisp
using ForTeam.Licensing.Wrapper;

namespace EROLAddin.Gui
{
	#region ERExplorerRibbon
	/// <summary>
	/// Summary description for ERRibbon.
	/// </summary>
	[ComVisible(true)]
	class ERExplorerRibbon

	{
		/// <summary>
		/// Shared by all instances. The first constructor call creates it, and later instances
		/// reuse it.
		/// </summary>
		private static ERLogger log = null;

        // Ribbon controls
        private ERRibbonTab m_tabEmailResponder;
        private ERRibbonGrp m_grpCurrentStatus;
        /// <summary>
        /// Shows the active status, or the reason the add-in is disabled. Its tag holds the active
        /// root status name, and m_tbtnsStatuses_RefreshIcons compares that tag with status button
        /// tags to copy refreshed faces onto it. An empty tag matches no status button.
        /// </summary>
        private ERRibbonBtn m_btnCurrentStatus;
        private ERRibbonGrp m_grpSetStatus;
        /// <summary>
        /// Disable() and ChangeCurrentStatus make exactly one of these two buttons visible.
        /// Disable() shows Enable, and ChangeCurrentStatus shows Disable.
        /// </summary>
        private ERRibbonBtn m_btnEnable;
        private ERRibbonBtn m_btnDisable;
        /// <summary>
        /// Virtual-status toggles. Their tags are the store names FromCalendar, FromSkype and
        /// FromSchedule, and m_tbtnsVirStatuses collects them.
        /// </summary>
        private ERRibbonTBtn m_tbtnFromCalendar;
        private ERRibbonTBtn m_tbtnFromSkype;
        private ERRibbonTBtn m_tbtnFromSchedule;
        /// <summary>
        /// Standard-status toggles. Their tags are store names that can contain spaces, such as
        /// "Out Of Office", and StatusItem_Icon switches on exactly these strings.
        /// </summary>
        private ERRibbonTBtn m_tbtnFree;
        private ERRibbonTBtn m_tbtnWorkingElsewhere;
        private ERRibbonTBtn m_tbtnTentative;
        private ERRibbonTBtn m_tbtnBusy;
        private ERRibbonTBtn m_tbtnOutOfOffice;
        private ERRibbonTBtn m_tbtnVacation;
        private ERRibbonTBtn m_tbtnMeeting;
        /// <summary>
        /// Split button for user-defined statuses. UpdateUserStatusControls makes it visible only
        /// while at least one user status button is visible.
        /// </summary>
        private ERRibbonStbtn  m_sbtnUsrStatus;
        /// <summary>
        /// The split button's own face. It copies tag, caption, tooltip, faces and pressed state
        /// from one user status button. Its id also serves as the prefix of the ten reserved slot
        /// ids, tbtnUsrStatus0 to tbtnUsrStatus9.
        /// </summary>
        private ERRibbonTBtn   m_tbtnUsrStatus;
        private ERRibbonCtl    m_mnuUsrStatus;
        private ERRibbonCtl    m_sepUsrStatusMore;
        /// <summary>
        /// Dynamic menu that lists the visible user statuses beyond the ten fixed slots.
        /// UpdateUserStatusControls shows it only when more than ten are visible.
        /// </summary>
        private ERRibbonDmenu  m_dmnuUsrStatusMore;
        private ERRibbonGrp m_grpSettings;
        private ERRibbonBtn m_btnLauchERService;
        /// <summary>
        /// The pressed state mirrors m_bAutoFwd. Clicking it sends a command and does not flip the
        /// flag here.
        /// </summary>
        private ERRibbonTBtn m_tbtnAutoForwarding;
        private ERRibbonBtn m_btnWizard;
        private ERRibbonBtn m_btnEditSchedules;
        private ERRibbonBtn m_btnOpenFolder;
        private ERRibbonBtn m_btnAddRemove;
        private ERRibbonBtn m_btnFilters;
        private ERRibbonBtn m_btnOptions;
        /// <summary>
        /// The control always exists in the map, but Ribbon_GetCustomUI puts it into the markup
        /// only when Globals.DebugButton is set.
        /// </summary>
        private ERRibbonBtn m_btnDebug;
        private ERRibbonGrp m_grpAbout;
        private ERRibbonBtn m_btnHelp;
        private ERRibbonBtn m_btnAbout;
        //
        private ERRibbonGrp m_grpHM;
        /// <summary>
        /// Holds the controls of the Home mail tab group, which are mostly clones that share state
        /// with the custom tab's controls.
        /// </summary>
        private ERRibbonSeparate m_ctlHM;
        //
        private IRibbonUI m_ribbonUI;
        //
        private FendeLio.Statuses.StatusItemAdded m_onStatusAddedToStore;
        /// <summary>
        /// The three handler delegates are kept so that DestroyMenu can detach the same instances
        /// that CreateMenu attached. They are null outside Normal mode.
        /// </summary>
        private FendeLio.ERCommonStorageModified m_onStatusModifiedOnStore;
        private FendeLio.Statuses.StatusItemRemoved m_onStatusRemovedFromStore;
        //
        private volatile ERExplorerMenuMode m_curMode = ERExplorerMenuMode.None;
        /// <summary>
        /// UniqueID of the active status, or null while the add-in shows as disabled. The
        /// current-status shortcut and the store event handlers use null to decide that Enable
        /// applies.
        /// </summary>
        private string m_curStatusID;
        //
        private string m_curRootStatusID;
        
        /// <summary>
        /// Last known auto-forwarding setting. The AutoFwd property reports it only in Normal mode.
        /// </summary>
        private bool m_bAutoFwd;

        // Status button lists
        private List<ERRibbonTBtn> m_tbtnsVirStatuses;
        /// <summary>
        /// Standard toggles in display order. ToggleStatus, RefreshIcons and FindByTag walk the
        /// virtual list, then this list, then the user list.
        /// </summary>
        private List<ERRibbonTBtn> m_tbtnsStdStatuses;
        /// <summary>
        /// One toggle per user-defined store item, in store order. Its indices must match the
        /// positions carried by the store's add and remove events, and its ids are renumbered after
        /// every change.
        /// </summary>
        private List<ERRibbonTBtn> m_tbtnsUsrStatuses;

        // Control maps
        private Dictionary<string, ERRibbonCtl> m_mapRibbonCtls;
        /// <summary>
        /// Maps a root original's id to every clone of it. Clones of the user-status buttons are
        /// added here by m_tbtnsUsrStatuses_UpdateIds rather than by the constructor.
        /// </summary>
        private Dictionary<string, List<ERRibbonCtl>> m_mapID2CloneCtls;

        /// <summary>
        /// Builds every fixed control with localized captions and registers each in
        /// m_mapRibbonCtls, where ids must be unique. Originals are created before their clones
        /// because a clone reads all shared state through its original. Store data is not read
        /// here: status faces and the user-status list are filled only when CreateMenu enters
        /// Normal mode.
        /// </summary>
        public ERExplorerRibbon()
        {
            // The logger is static, so later instances keep the first one.
            if (log == null)
            {
                log = new ERLogger(typeof(ERExplorerRibbon));
            }

            // The map must exist before the first m_mapRibbonCtls_Add call below.
            m_mapRibbonCtls = new Dictionary<string, ERRibbonCtl>();

            // Tab
            m_tabEmailResponder = new ERRibbonTab
            {
                id = "tabEmailResponder",
                caption = Globals.Lang["LID_RIBBON_TAB"],
                visibleM = 31,
                visible = true
            };
            m_mapRibbonCtls_Add(m_tabEmailResponder);

            // Current status group
            m_grpCurrentStatus = new ERRibbonGrp
            {
                id = "grpCurrentStatus",
                caption = Globals.Lang["LID_RIBBON_GRP_CURRENT_STATUS"],
                visibleM = 31,
                visible = true
            };
            m_mapRibbonCtls_Add(m_grpCurrentStatus);

            // Starts disabled and showing the disabled caption. CreateMenu enables it only for
            // Normal mode.
            m_btnCurrentStatus = new ERRibbonBtn
            {
                id = "btnCurrentStatus",
                tag = "",
                caption = Globals.Lang["LID_STATUS_DISABLED"],
                tooltip = Globals.Lang["LID_STATUS_DISABLED"],
                visibleM = 31,
                visible = true,
                enabled = false
            };
            m_mapRibbonCtls_Add(m_btnCurrentStatus);

            // Set status group
            m_grpSetStatus = new ERRibbonGrp
            {
                id = "grpSetStatus",
                caption = Globals.Lang["LID_RIBBON_GRP_SET_STATUS"],
                visibleM = 2,
                visible = true,
                faceLarge = PictureConverter.IconToPictureDisp(Properties.Resources.icoStatus_UsrDef, 32, 32)
            };
            m_mapRibbonCtls_Add(m_grpSetStatus);

            // Enable and Disable both start hidden and disabled. The mode chosen later, followed
            // by Disable() or ChangeCurrentStatus, decides which one appears.
            m_btnEnable = new ERRibbonBtn
            {
                id = "btnEnable",
                action = ERMenuEntry.Enable,
                caption = Globals.Lang["LID_RIBBON_BTN_ENABLE"],
                tooltip = Globals.Lang["LID_RIBBON_BTN_ENABLE_TT"],
                visibleM = 2,
                visible = false,
                enabled = false,
                faceLarge = PictureConverter.IconToPictureDisp(Properties.Resources.icoEmailResponder, 32, 32),
                faceSmall = PictureConverter.IconToPictureDisp(Properties.Resources.icoEmailResponder, 16, 16)
            };
            m_mapRibbonCtls_Add(m_btnEnable);

            m_btnDisable = new ERRibbonBtn
            {
                id = "btnDisable",
                action = ERMenuEntry.Disable,
                caption = Globals.Lang["LID_RIBBON_BTN_DISABLE"],
                tooltip = Globals.Lang["LID_RIBBON_BTN_DISABLE_TT"],
                visibleM = 2,
                visible = false,
                enabled = false,
                faceLarge = PictureConverter.IconToPictureDisp(Properties.Resources.icoStatus_Disabled, 32, 32),
                faceSmall = PictureConverter.IconToPictureDisp(Properties.Resources.icoStatus_Disabled, 16, 16)
            };
            m_mapRibbonCtls_Add(m_btnDisable);

            // Status toggle buttons
            m_tbtnFromCalendar = NewStatusToggleButton("tbtnFromCalendar", "FromCalendar", "LID_RIBBON_TBTN_FROM_CALENDAR");
            m_tbtnFromSkype = NewStatusToggleButton("tbtnFromSkype", "FromSkype", "LID_RIBBON_TBTN_FROM_SKYPE");
            m_tbtnFromSchedule = NewStatusToggleButton("tbtnFromSchedule", "FromSchedule", "LID_RIBBON_TBTN_FROM_SCHEDULE");
            m_tbtnFree = NewStatusToggleButton("tbtnFree", "Free", "LID_RIBBON_TBTN_FREE");
            m_tbtnWorkingElsewhere = NewStatusToggleButton("tbtnWorkingElsewhere", "Working Elsewhere", "LID_RIBBON_TBTN_WORKING_ELSEWHERE");
            m_tbtnTentative = NewStatusToggleButton("tbtnTentative", "Tentative", "LID_RIBBON_TBTN_TENTATIVE");
            m_tbtnBusy = NewStatusToggleButton("tbtnBusy", "Busy", "LID_RIBBON_TBTN_BUSY");
            m_tbtnOutOfOffice = NewStatusToggleButton("tbtnOutOfOffice", "Out Of Office", "LID_RIBBON_TBTN_OUT_OF_OFFICE");
            m_tbtnVacation = NewStatusToggleButton("tbtnVacation", "Vacation", "LID_RIBBON_TBTN_VACATION");
            m_tbtnMeeting = NewStatusToggleButton("tbtnMeeting", "Meeting", "LID_RIBBON_TBTN_MEETING");

            // User defined statuses
            m_sbtnUsrStatus = new ERRibbonStbtn
            {
                id = "sbtnUsrStatus",
                visibleM = 2,
                visible = false,
                enabled = true
            };
            m_mapRibbonCtls_Add(m_sbtnUsrStatus);

            // An empty tag means that no user status has been picked for the split button yet.
            // UpdateUserStatusControls then chooses the last used status or the first visible one.
            m_tbtnUsrStatus = new ERRibbonTBtn
            {
                id = "tbtnUsrStatus",
                tag = "",
                action = ERMenuEntry.UsrStatus,
                caption = "",
                tooltip = "",
                visibleM = 2,
                visible = true,
                enabled = true,
                pressed = false
            };
            m_mapRibbonCtls_Add(m_tbtnUsrStatus);

            // The menu under the split button. It has no callbacks of its own in the markup, so
            // only its entries' callbacks matter.
            m_mnuUsrStatus = new ERRibbonCtl
            {
                id = "mnuUsrStatus",
                visibleM = 2,
                visible = true
            };
            m_mapRibbonCtls_Add(m_mnuUsrStatus);

            m_sepUsrStatusMore = new ERRibbonCtl
            {
                id = "sepUsrStatusMore",
                visibleM = 2,
                visible = true
            };
            m_mapRibbonCtls_Add(m_sepUsrStatusMore);

            // Stays hidden until more than ten user statuses are visible.
            m_dmnuUsrStatusMore = new ERRibbonDmenu
            {
                id = "dmnuUsrStatusMore",
                caption = Globals.Lang["LID_RIBBON_MNU_MORE_USER_DEFINED"],
                visibleM = 2,
                visible = false
            };
            m_mapRibbonCtls_Add(m_dmnuUsrStatusMore);

            // Settings group
            m_grpSettings = new ERRibbonGrp
            {
                id = "grpSettings",
                caption = Globals.Lang["LID_RIBBON_GRP_SETTINGS"],
                visibleM = 6,
                visible = true,
                faceLarge = PictureConverter.IconToPictureDisp(Properties.Resources.icoOptions, 32, 32)
            };
            m_mapRibbonCtls_Add(m_grpSettings);

            // NewButton takes the mode mask as a parameter, so this button's mask differs from the
            // other buttons in its group.
            m_btnLauchERService = NewButton("btnLauchERService", ERMenuEntry.LaunchERService, "LID_RIBBON_BTN_LAUNCH_ER_SERVICE", 4, Properties.Resources.icoEmailResponder);

            // Starts unpressed. CreateMenu loads the real value from Settings when it enters
            // Normal mode.
            m_tbtnAutoForwarding = new ERRibbonTBtn
            {
                id = "tbtnAutoForwarding",
                action = ERMenuEntry.EnableAutoForwarding,
                caption = Globals.Lang["LID_RIBBON_TBTN_AUTO_FORWARD"],
                tooltip = Globals.Lang["LID_RIBBON_TBTN_AUTO_FORWARD_TT"],
                visibleM = 2,
                visible = true,
                enabled = true,
                pressed = false
            };
            m_mapRibbonCtls_Add(m_tbtnAutoForwarding);

            m_btnWizard = new ERRibbonBtn
            {
                id = "btnWizard",
                action = ERMenuEntry.Wizard,
                caption = Globals.Lang["LID_RIBBON_BTN_WIZARD"],
                tooltip = Globals.Lang["LID_RIBBON_BTN_WIZARD_TT"],
                visibleM = 2,
                visible = true,
                enabled = true,
                faceLarge = PictureConverter.IconToPictureDisp(Properties.Resources.icoWizard_32x32x32),
                faceSmall = PictureConverter.IconToPictureDisp(Properties.Resources.icoWizard_16x16x32)
            };
            m_mapRibbonCtls_Add(m_btnWizard);

            m_btnEditSchedules = new ERRibbonBtn
            {
                id = "btnEditSchedules",
                action = ERMenuEntry.EditSchedules,
                caption = Globals.Lang["LID_RIBBON_BTN_EDIT_SCHEDULES"],
                tooltip = Globals.Lang["LID_RIBBON_BTN_EDIT_SCHEDULES_TT"],
                visibleM = 2,
                visible = true,
                enabled = true,
                faceLarge = PictureConverter.IconToPictureDisp(Properties.Resources.icoEditSchedules_32x32x32),
                faceSmall = PictureConverter.IconToPictureDisp(Properties.Resources.icoEditSchedules_16x16x32)
            };
            m_mapRibbonCtls_Add(m_btnEditSchedules);

            m_btnOpenFolder = NewButton("btnOpenFolder", ERMenuEntry.OpenTemplateFolder, "LID_RIBBON_BTN_OPEN_TEMPLATE_FOLDER", 2, Properties.Resources.icoEmailResponder);
            m_btnAddRemove = NewButton("btnAddRemove", ERMenuEntry.AddRemoveStatus, "LID_RIBBON_BTN_ADD_REMOVE_STATUS", 2, Properties.Resources.icoAddRemStatus);
            m_btnFilters = NewButton("btnFilters", ERMenuEntry.Filters, "LID_RIBBON_BTN_FILTERS", 2, Properties.Resources.icoFilter);
            m_btnOptions = NewButton("btnOptions", ERMenuEntry.Options, "LID_RIBBON_BTN_OPTIONS", 2, Properties.Resources.icoOptions);

            // The caption is a literal and is not looked up in Globals.Lang.
            m_btnDebug = new ERRibbonBtn
            {
                id = "btnDebug",
                action = ERMenuEntry.ShowDebug,
                caption = "DEBUG",
                tooltip = "",
                visibleM = 2,
                visible = true,
                enabled = true,
                faceLarge = PictureConverter.IconToPictureDisp(Properties.Resources.icoOptions, 32, 32),
                faceSmall = PictureConverter.IconToPictureDisp(Properties.Resources.icoOptions, 16, 16)
            };
            m_mapRibbonCtls_Add(m_btnDebug);

            // About group
            m_grpAbout = new ERRibbonGrp
            {
                id = "grpAbout",
                caption = Globals.Lang["LID_RIBBON_GRP_ABOUT"],
                visibleM = 30,
                visible = true,
                faceLarge = PictureConverter.IconToPictureDisp(Properties.Resources.icoEmailResponder, 32, 32)
            };
            m_mapRibbonCtls_Add(m_grpAbout);

            m_btnHelp = new ERRibbonBtn
            {
                id = "btnHelp",
                action = ERMenuEntry.Help,
                caption = Globals.Lang["LID_RIBBON_BTN_HELP"],
                tooltip = Globals.Lang["LID_RIBBON_BTN_HELP_TT"],
                visibleM = 30,
                visible = true,
                enabled = true
            };
            m_mapRibbonCtls_Add(m_btnHelp);

            // The About button gets its own mode mask, passed to NewButton.
            m_btnAbout = NewButton("btnAbout", ERMenuEntry.About, "LID_RIBBON_BTN_ABOUT", 14, Properties.Resources.icoEmailResponder);

            // Home mail tab group
            m_grpHM = new ERRibbonGrp
            {
                id = "grpHM",
                caption = Globals.Lang["LID_RIBBON_HOMEMAIL_GRP"],
                visibleM = 31,
                visible = true,
                faceLarge = PictureConverter.IconToPictureDisp(Properties.Resources.icoEmailResponder, 32, 32)
            };
            m_mapRibbonCtls_Add(m_grpHM);

            // Container for the Home mail tab group. The split button and its menus are new
            // controls, and the rest are clones made below.
            m_ctlHM = new ERRibbonSeparate();

            // The ".HM" suffix keeps these ids distinct from the custom tab's ids in the shared
            // map.
            m_ctlHM.sbtnCurrentStatus = new ERRibbonStbtn
            {
                id = "sbtnCurrentStatus.HM",
                visibleM = 31,
                visible = true,
                enabled = true
            };
            m_mapRibbonCtls_Add(m_ctlHM.sbtnCurrentStatus);

            // The current-status clone keeps the large size from its original.
            m_ctlHM.btnCurrentStatusCLONE = new ERRibbonBtn(m_btnCurrentStatus, m_btnCurrentStatus.id + ".HM");
            m_mapRibbonCtls_Add(m_ctlHM.btnCurrentStatusCLONE);

            m_ctlHM.mnuCurrentStatus = new ERRibbonCtl
            {
                id = "mnuCurrentStatus.HM",
                visibleM = 31,
                visible = true
            };
            m_mapRibbonCtls_Add(m_ctlHM.mnuCurrentStatus);

            // CloneSmall registers the clone. Because the clone shares state with the original,
            // the Home-tab copy needs no separate updates.
            m_ctlHM.btnLauchERServiceCLONE = CloneSmall(m_btnLauchERService);

            // A plain submenu that groups the standard and virtual status clones in the Home tab.
            m_ctlHM.mnuStdStatus = new ERRibbonMenu
            {
                id = "mnuStdStatus.HM",
                caption = Globals.Lang["LID_RIBBON_HOMEMAIL_MNU_STATUS"],
                tooltip = "",
                visibleM = 2,
                visible = true
            };
            m_mapRibbonCtls_Add(m_ctlHM.mnuStdStatus);

            m_ctlHM.tbtnFromCalendarCLONE = CloneSmall(m_tbtnFromCalendar);
            m_ctlHM.tbtnFromSkypeCLONE = CloneSmall(m_tbtnFromSkype);
            m_ctlHM.tbtnFromScheduleCLONE = CloneSmall(m_tbtnFromSchedule);
            m_ctlHM.tbtnFreeCLONE = CloneSmall(m_tbtnFree);
            m_ctlHM.tbtnWorkingElsewhereCLONE = CloneSmall(m_tbtnWorkingElsewhere);
            m_ctlHM.tbtnTentativeCLONE = CloneSmall(m_tbtnTentative);
            m_ctlHM.tbtnBusyCLONE = CloneSmall(m_tbtnBusy);
            m_ctlHM.tbtnOutOfOfficeCLONE = CloneSmall(m_tbtnOutOfOffice);
            m_ctlHM.tbtnVacationCLONE = CloneSmall(m_tbtnVacation);
            m_ctlHM.tbtnMeetingCLONE = CloneSmall(m_tbtnMeeting);

            // Starts disabled. UpdateUserStatusControls enables it together with the split
            // button's visibility.
            m_ctlHM.dmnuUsrStatus = new ERRibbonDmenu
            {
                id = "dmnuUsrStatus.HM",
                caption = Globals.Lang["LID_RIBBON_HOMEMAIL_MNU_USER_DEFINED"],
                tooltip = "",
                visibleM = 2,
                visible = true,
                enabled = false
            };
            m_mapRibbonCtls_Add(m_ctlHM.dmnuUsrStatus);

            // Enable and Disable clones follow their originals' visibility, so the Home menu also
            // shows only one of them.
            m_ctlHM.btnEnableCLONE = CloneSmall(m_btnEnable);
            m_ctlHM.btnDisableCLONE = CloneSmall(m_btnDisable);
            m_ctlHM.tbtnAutoForwardingCLONE = CloneSmall(m_tbtnAutoForwarding);
            m_ctlHM.btnWizardCLONE = CloneSmall(m_btnWizard);
            m_ctlHM.btnEditSchedulesCLONE = CloneSmall(m_btnEditSchedules);
            m_ctlHM.btnOpenFolderCLONE = CloneSmall(m_btnOpenFolder);
            m_ctlHM.btnAddRemoveCLONE = CloneSmall(m_btnAddRemove);
            m_ctlHM.btnFiltersCLONE = CloneSmall(m_btnFilters);
            m_ctlHM.btnOptionsCLONE = CloneSmall(m_btnOptions);

            // Built directly rather than through CloneSmall, so Large keeps its default of true.
            // The original has no faces assigned.
            m_ctlHM.btnHelpCLONE = new ERRibbonBtn(m_btnHelp, m_btnHelp.id + ".HM");
            m_mapRibbonCtls_Add(m_ctlHM.btnHelpCLONE);

            // The About clone is the last fixed clone, and the clone map below is built only from
            // controls registered by now.
            m_ctlHM.btnAboutCLONE = CloneSmall(m_btnAbout);

            // Status lists
            m_tbtnsVirStatuses = new List<ERRibbonTBtn>(3);
            // Virtual statuses, in display order.
            m_tbtnsVirStatuses.Add(m_tbtnFromCalendar);
            m_tbtnsVirStatuses.Add(m_tbtnFromSkype);
            m_tbtnsVirStatuses.Add(m_tbtnFromSchedule);

            // Standard statuses. The order here sets the order used when toggling and refreshing
            // icons.
            m_tbtnsStdStatuses = new List<ERRibbonTBtn>(6);
            m_tbtnsStdStatuses.Add(m_tbtnFree);
            m_tbtnsStdStatuses.Add(m_tbtnWorkingElsewhere);
            m_tbtnsStdStatuses.Add(m_tbtnTentative);
            m_tbtnsStdStatuses.Add(m_tbtnOutOfOffice);
            m_tbtnsStdStatuses.Add(m_tbtnBusy);
            m_tbtnsStdStatuses.Add(m_tbtnVacation);
            m_tbtnsStdStatuses.Add(m_tbtnMeeting);

            // Empty until CreateMenu fills it in Normal mode.
            m_tbtnsUsrStatuses = new List<ERRibbonTBtn>();

            // Map original controls to their clones
            m_mapID2CloneCtls = new Dictionary<string, List<ERRibbonCtl>>();
            // Builds the map from each root original to all its clones. It follows GetOriginal
            // chains to the root, so a clone of a clone is still grouped under the root id.
            // InvalidateControl depends on this map.
            foreach (ERRibbonCtl ctl in m_mapRibbonCtls.Values)
            {
                // Originals are skipped. Only clones add entries, keyed by their root original's
                // id.
                if (!ctl.IsClone())
                {
                    continue;
                }

                ERRibbonCtl ctlOriginal = ctl.GetOriginal();
                while (ctlOriginal != null && ctlOriginal.IsClone())
                {
                    ctlOriginal = ctlOriginal.GetOriginal();
                }

                if (ctlOriginal == null)
                {
                    log.Error("Cant find original control for control(id = " + ctl.id);
                    continue;
                }

                // The first clone found for a root creates its list. For example, tbtnFree.HM ends
                // up in the list under tbtnFree.
                List<ERRibbonCtl> cloneList = null;
                if (!m_mapID2CloneCtls.TryGetValue(ctlOriginal.id, out cloneList))
                {
                    cloneList = new List<ERRibbonCtl>();
                    m_mapID2CloneCtls.Add(ctlOriginal.id, cloneList);
                }
                cloneList.Add(ctl);
            }
        }

        /// <summary>
        /// Creates a standard or virtual status toggle with action Standard. A click sends the tag
        /// to ExecActiveStatusCmd. The tooltip key is the caption key plus "_TT".
        /// </summary>
        private ERRibbonTBtn NewStatusToggleButton(string sID, string sStatusName, string sLangID)
        {
            ERRibbonTBtn tbtn = new ERRibbonTBtn
            {
                id = sID,
                tag = sStatusName,
                action = ERMenuEntry.Standard,
                caption = Globals.Lang[sLangID],
                tooltip = Globals.Lang[sLangID + "_TT"],
                visibleM = 2,
                visible = true,
                enabled = true,
                pressed = false
            };
            m_mapRibbonCtls_Add(tbtn);
            return tbtn;
        }

        /// <summary>
        /// Creates a push button whose 32x32 and 16x16 faces both come from the same icon, and
        /// registers it. The tooltip key is the caption key plus "_TT".
        /// </summary>
        private ERRibbonBtn NewButton(string sID, ERMenuEntry action, string sLangID, int visibleM, Icon icon)
        {
            ERRibbonBtn btn = new ERRibbonBtn
            {
                id = sID,
                action = action,
                caption = Globals.Lang[sLangID],
                tooltip = Globals.Lang[sLangID + "_TT"],
                visibleM = visibleM,
                visible = true,
                enabled = true,
                faceLarge = PictureConverter.IconToPictureDisp(icon, 32, 32),
                faceSmall = PictureConverter.IconToPictureDisp(icon, 16, 16)
            };
            m_mapRibbonCtls_Add(btn);
            return btn;
        }

        /// <summary>
        /// Makes the Home-tab copy of a button. It has the same state and an ".HM" id, and it shows
        /// the small face.
        /// </summary>
        private ERRibbonBtn CloneSmall(ERRibbonBtn original)
        {
            // For example, btnWizard gets the clone id btnWizard.HM.
            ERRibbonBtn clone = new ERRibbonBtn(original, original.id + ".HM");
            clone.Large = false;
            m_mapRibbonCtls_Add(clone);
            return clone;
        }

        /// <summary>
        /// Toggle variant of CloneSmall. The pressed state is shared with the original, so pressing
        /// either copy presses both.
        /// </summary>
        private ERRibbonTBtn CloneSmall(ERRibbonTBtn original)
        {
            ERRibbonTBtn clone = new ERRibbonTBtn(original, original.id + ".HM");
            clone.Large = false;
            m_mapRibbonCtls_Add(clone);
            return clone;
        }

        /// <summary>
        /// Ids must be unique, because Dictionary.Add throws on a duplicate.
        /// </summary>
        private void m_mapRibbonCtls_Add(ERRibbonCtl ctl)
        {
            m_mapRibbonCtls.Add(ctl.id, ctl);
        }

        /// <summary>
        /// Picks the ribbon mode from the application and connection state. Each branch except
        /// Normal also shows the reason on the current-status button.
        /// </summary>
        internal void ConfigureUIInternal(bool force)
        {
            try
            {
                // AppState and ACommState are read several times below, so the branch that is
                // taken depends on their values at each read.
                AddinApp app = AddinApp.Instance;
                log.DebugFormat("Configuring user interface... (AppState={0}, ACommState={1}, force={2})",
                    app.AppState.ToString(), app.ACommState.ToString(), force.ToString());

                // Normal mode is chosen first. CreateMenu must run before ChangeCurrentStatus
                // because AutoFwd, and with it the icon variant, is honoured only once m_curMode
                // is Normal.
                if (app.IsFullyReady())
                {
                    CreateMenu(ERExplorerMenuMode.Normal, force);
                    // A disabled setting and a missing active status both end in the plain
                    // disabled display.
                    if (!app.Settings.Enabled.Value || app.Statuses.ActiveStatus == null)
                    {
                        Disable();
                    }
                    else
                    {
                        // With an empty label, the caption is the status caption alone.
                        ChangeCurrentStatus(app.Statuses.ActiveStatus, false, "", "");
                    }
                }
                else if (app.AppState == FendeLioAppState.LibError)
                {
                    // Error states are tested before the service connection. A library error
                    // therefore shows its own reason even when the service is not connected.
                    CreateMenu(ERExplorerMenuMode.Help, force);
                    Disable(Globals.Lang["LID_STATUS_DISABLED"], Globals.Lang["LID_DISABLED_TT_LIB4TEAM_ERROR"]);
                }
                else if (app.AppState == FendeLioAppState.TrialOver)
                {
                    // Trial-over and fatal error share the HelpAbout mode and differ only in the
                    // tooltip text.
                    CreateMenu(ERExplorerMenuMode.HelpAbout, force);
                    Disable(Globals.Lang["LID_STATUS_DISABLED"], Globals.Lang["LID_DISABLED_TT_TRIAL_OVER"]);
                }
                else if (app.AppState == FendeLioAppState.FatalError)
                {
                    CreateMenu(ERExplorerMenuMode.HelpAbout, force);
                    Disable(Globals.Lang["LID_STATUS_DISABLED"], Globals.Lang["LID_DISABLED_TT_FATAL_ERROR"]);
                }
                else if (app.AppState == FendeLioAppState.ShuttingDown)
                {
                    // Nothing is touched while the application is shutting down.
                    return;
                }
                else if (app.ACommState != AddinCommStatus.Running || app.AppState == FendeLioAppState.ServiceNotRunning)
                {
                    // Reached when the add-in connection is not running or the service is reported
                    // as not running. The mode then exposes the launch-service button.
                    CreateMenu(ERExplorerMenuMode.LaunchERService, force);
                    Disable(Globals.Lang["LID_STATUS_DISABLED"], Globals.Lang["LID_DISABLED_TT_NO_ERSERVICE"]);
                }
                else
                {
                    // Any other state falls back to Help mode with an "unknown problem" tooltip.
                    CreateMenu(ERExplorerMenuMode.Help, force);
                    Disable(Globals.Lang["LID_STATUS_DISABLED"], Globals.Lang["LID_DISABLED_TT_UNKNOWN_PROBLEM"]);
                }
            }
            catch (Exception e)
            {
                // CreateMenu stores its exception before rethrowing, so later calls cannot rebuild
                // the menu and the ribbon stays in None.
                log.Error(Globals.Lang["ERR_OUTLOOK_UI_SETUP_ERROR"], e);
                // Any failure leaves the ribbon in None mode, which hides every control.
                DestroyMenu(ERExplorerMenuMode.None);
                Invalidate();
            }
        }

        /// <summary>
        /// Once an exception has been stored in m_barException, menu creation is refused for the
        /// rest of the object's life. ChangeCurrentStatus stops in the same way.
        /// </summary>
        private bool CreateMenu(ERExplorerMenuMode targetMode, bool bForce)
        {
            if (m_barException != null)
            {
                log.DebugFormat("!!! Skipping menu (targetMode={0} creation. BarException found !!!", targetMode.ToString());
                return false;
            }

            // Rebuilding in the same mode is skipped unless forced. Rebuilding would re-read the
            // store and re-attach the handlers.
            if (m_curMode == targetMode && !bForce)
            {
                // Returns true as if the menu had been built, so callers cannot tell a skip from a
                // rebuild.
                return true;
            }

            log.Info("->CreateMenu(" + targetMode.ToString() + ", " + bForce.ToString() + ")");

            try
            {
                // Tearing down the current mode first detaches the store handlers and clears the
                // user buttons. Without this step, a rebuild would attach the handlers twice and
                // duplicate the user-status list.
                DestroyMenu(m_curMode);

                // The current-status button is reset to the disabled look for every mode. In
                // Normal mode the caller then sets the real status through Disable() or
                // ChangeCurrentStatus.
                m_btnCurrentStatus.tag = "";
                m_btnCurrentStatus.caption = Globals.Lang["LID_STATUS_DISABLED"];
                m_btnCurrentStatus.tooltip = Globals.Lang["LID_MENU_DISABLE_ENABLE"];
                m_btnCurrentStatus.SetFace(Properties.Resources.icoStatus_Disabled);
                m_btnCurrentStatus.enabled = targetMode == ERExplorerMenuMode.Normal;
                m_btnCurrentStatus.visible = true;

                log.DebugFormat("Creating menu (mode={0})", targetMode.ToString());

                // Normal mode needs the status store. Without it the menu falls back to None,
                // which hides everything, instead of failing later.
                if (targetMode == ERExplorerMenuMode.Normal && AddinApp.Instance.Statuses == null)
                {
                    log.Fatal("Initialization of Normal menu but information about statuses is not available. It's a bug!.  Reverting back to None");
                    targetMode = ERExplorerMenuMode.None;
                }

                switch (targetMode)
                {
                    case ERExplorerMenuMode.Normal:
                        {
                            // The null case was turned into None above, so the store is present
                            // here.
                            StatusStore statusStore = AddinApp.Instance.Statuses;

                            // Both buttons are shown here. The caller's next Disable() or
                            // ChangeCurrentStatus hides the one that does not apply.
                            m_btnEnable.visible = true;
                            m_btnEnable.enabled = true;
                            m_btnDisable.visible = true;
                            m_btnDisable.enabled = true;

                            // Without Settings, m_bAutoFwd keeps its earlier value.
                            if (AddinApp.Instance.Settings != null)
                            {
                                m_bAutoFwd = AddinApp.Instance.Settings.AutofwdEnabled.Value;
                                m_tbtnAutoForwarding.pressed = m_bAutoFwd;
                            }

                            // The store is locked while its items are read and the user buttons
                            // are built, so the list matches a single snapshot of the store.
                            lock (statusStore)
                            {
                                // Virtual buttons get fresh faces and are released, but their
                                // visibility is left as it is.
                                foreach (ERRibbonTBtn tbtn in m_tbtnsVirStatuses)
                                {
                                    StatusItem item = statusStore.FindItem(tbtn.tag);
                                    tbtn.SetFace(StatusItem_Icon(item));
                                    tbtn.pressed = false;
                                }

                                // Standard buttons are hidden when their store item is disabled.
                                foreach (ERRibbonTBtn tbtn in m_tbtnsStdStatuses)
                                {
                                    StatusItem item = statusStore.FindItem(tbtn.tag);
                                    tbtn.SetFace(StatusItem_Icon(item));
                                    tbtn.visible = item.Enabled;
                                    tbtn.pressed = false;
                                }

                                // Each user item is appended with position -1. Every insert
                                // renumbers the ids and rebuilds the map entries and ".HM" clones.
                                IList<StatusItem> userItems = statusStore.GetUserItems();
                                if (userItems != null)
                                {
                                    foreach (StatusItem item in userItems)
                                    {
                                        m_tbtnsUsrStatuses_Insert(item, -1);
                                    }
                                }

                                // Runs while the lock is still held, so the split button reflects
                                // the same snapshot as the list.
                                UpdateUserStatusControls();
                            }

                            // The add, modify and remove handlers are attached only after the list
                            // has been filled from the store. Add and remove events carry
                            // positions into m_tbtnsUsrStatuses, so the list must mirror the store
                            // from this point on.
                            m_onStatusAddedToStore = new StatusItemAdded(OnStatusAddedToStore);
                            m_onStatusModifiedOnStore = new ERCommonStorageModified(OnStatusModifiedOnStore);
                            m_onStatusRemovedFromStore = new StatusItemRemoved(OnStatusRemovedFromStore);
                            statusStore.StatusAddedEvent += m_onStatusAddedToStore;
                            statusStore.StatusModifiedEvent += m_onStatusModifiedOnStore;
                            statusStore.StatusRemovedEvent += m_onStatusRemovedFromStore;
                            log.Info("statusStore.EventsAttached");
                        }
                        break;
                    // Outside Normal mode only the tooltip changes. Which controls appear is
                    // decided by their mode masks in RibbonControl_GetVisible.
                    case ERExplorerMenuMode.LaunchERService:
                        m_btnCurrentStatus.tooltip = ERUtils.AppName;
                        break;
                    case ERExplorerMenuMode.HelpAbout:
                    case ERExplorerMenuMode.Help:
                        m_btnCurrentStatus.tooltip = ERUtils.AppName;
                        break;
                }

                // The mode is set last. Callers that check Mode or AutoFwd during the build still
                // see None.
                m_curMode = targetMode;
                // A full invalidate makes the ribbon query every control again, so every
                // visibility is checked against the new mode.
                Invalidate();
                return true;
            }
            catch (Exception e)
            {
                // The exception is stored before it is rethrown so that later calls stop at the
                // m_barException check.
                m_barException = e;
                throw;
            }
        }

        /// <summary>
        /// Always ends in None mode with the current-status button disabled and untagged. Leaving
        /// Normal mode also detaches the store handlers and empties the user-status list.
        /// CreateMenu calls this before building a mode, and Dispose and the setup error path call
        /// it to hide everything.
        /// </summary>
        private void DestroyMenu(ERExplorerMenuMode targetMode)
        {
            // Ribbon state must be changed on the STA thread only.
            STAInvoker.Instance.Assert();

            // Store handlers and user buttons exist only in Normal mode, so only that mode has
            // anything to detach.
            if (m_curMode == ERExplorerMenuMode.Normal)
            {
                // If the store is gone, the detach step is skipped, but the handler fields are
                // still cleared below.
                StatusStore statusStore = AddinApp.Instance.Statuses;
                if (statusStore != null)
                {
                    if (m_onStatusAddedToStore != null)
                    {
                        statusStore.StatusAddedEvent -= m_onStatusAddedToStore;
                    }
                    if (m_onStatusModifiedOnStore != null)
                    {
                        statusStore.StatusModifiedEvent -= m_onStatusModifiedOnStore;
                    }
                    if (m_onStatusRemovedFromStore != null)
                    {
                        statusStore.StatusRemovedEvent -= m_onStatusRemovedFromStore;
                    }
                    log.Info("statusStore.EventsDetached");
                }

                // Nulling the delegates makes a second teardown detach nothing.
                m_onStatusRemovedFromStore = null;
                m_onStatusModifiedOnStore = null;
                m_onStatusAddedToStore = null;

                // Clearing the split button's tag makes UpdateUserStatusControls pick a status
                // afresh after the next build.
                m_tbtnUsrStatus.tag = "";
                m_tbtnUsrStatus.caption = "";
                m_tbtnUsrStatus.tooltip = "";
                m_tbtnsUsrStatuses.Clear();
            }

            // The current button is disabled in every mode until CreateMenu enables it again for
            // Normal.
            m_btnCurrentStatus.tag = "";
            m_btnCurrentStatus.enabled = false;
            m_curMode = ERExplorerMenuMode.None;
        }

        /// <summary>
        /// Set by CreateMenu, Disable and ChangeCurrentStatus when they fail, and never reset in
        /// this class. Once it is set, CreateMenu and ChangeCurrentStatus return false immediately.
        /// </summary>
        private Exception m_barException = null;
        /// <summary>
        /// Exposes the stored failure to callers outside this class.
        /// </summary>
        public Exception BarException
        {
            get
            {
                return m_barException;
            }
        }
        //
        public bool AutoFwd
        {
            get
            {
                // Outside Normal mode, auto-forwarding always reads as off. The status icons then
                // show no forward variant.
                if (m_curMode != ERExplorerMenuMode.Normal)
                {
                    return false;
                }

                return m_bAutoFwd;
            }

            set
            {
                // Outside Normal mode the value is dropped. CreateMenu later reloads it from
                // Settings.
                if (m_curMode == ERExplorerMenuMode.Normal)
                {
                    m_bAutoFwd = value;

                    m_tbtnAutoForwarding.pressed = m_bAutoFwd;

                    if (m_ribbonUI != null)
                    {
                        InvalidateControl(m_tbtnAutoForwarding);
                    }

                    // Auto-forwarding changes which icon variant every status shows, so all faces
                    // are rebuilt.
                    m_tbtnsStatuses_RefreshIcons();
                }
            }
        }
        
        /// <summary>
        /// Reads the volatile mode field, so other threads see the latest mode.
        /// </summary>
        public ERExplorerMenuMode Mode
        {
            get
            {
                return m_curMode;
            }
        }

        /// <summary>
        /// Shows the disabled state. It clears both status ids, gives the current button the
        /// disabled face and the reason text, shows Enable, hides Disable, disables the
        /// auto-forward toggle and releases every status toggle. On failure it stores the exception
        /// and rethrows.
        /// </summary>
        public void Disable(string sReason, string sTooltip, bool bForce)
        {
            try
            {
                FendeLio.Statuses.StatusStore statuses = AddinApp.Instance.Statuses;
                // A null current status id is what makes the current-status button act as Enable.
                this.m_curStatusID = null;
                // The root id is cleared together with the status id, so no stale root survives a
                // disable.
                this.m_curRootStatusID = null;

                // An empty tag matches no status button, so RefreshIcons leaves the disabled face
                // in place.
                this.m_btnCurrentStatus.tag = "";
                this.m_btnCurrentStatus.SetFace(Properties.Resources.icoStatus_Disabled);
                this.m_btnCurrentStatus.caption = sReason;
                // For example, Disable("Disabled", "") gets the tooltip "Disabled".
                this.m_btnCurrentStatus.tooltip = String.IsNullOrEmpty(sTooltip) ? sReason : sTooltip;
                InvalidateControl(this.m_btnCurrentStatus);

                this.m_btnDisable.visible = false;
                this.m_btnDisable.enabled = false;
                InvalidateControl(this.m_btnDisable);

                this.m_btnEnable.visible = true;
                this.m_btnEnable.enabled = true;
                InvalidateControl(this.m_btnEnable);

                // Auto-forwarding cannot be toggled while disabled. ChangeCurrentStatus enables it
                // again.
                this.m_tbtnAutoForwarding.enabled = false;
                InvalidateControl(this.m_tbtnAutoForwarding);

                // Statuses
                m_tbtnsStatuses_ToggleStatus(null);
            }
            catch (Exception e)
            {
                m_barException = e;
                throw;
            }
        }

        /// <summary>
        /// Convenience overload that passes false for bForce.
        /// </summary>
        public void Disable(string reason, string tooltip)
        {
            Disable(reason, tooltip, false);
        }

        /// <summary>
        /// Uses the disabled caption, and a tooltip built from LID_MENU_STATUS_TOOLTIP filled with
        /// that caption.
        /// </summary>
        public void Disable()
        {
            Disable(Globals.Lang["LID_STATUS_DISABLED"],
                String.Format(Globals.Lang["LID_MENU_STATUS_TOOLTIP"], Globals.Lang["LID_STATUS_DISABLED"]), false);
        }

        /// <summary>
        /// Shows the given status as active. It returns false without doing anything once a failure
        /// is stored, treats a null item as Disable(), and otherwise returns true after updating
        /// the current button, Enable and Disable, auto-forwarding and the toggles.
        /// </summary>
        public bool ChangeCurrentStatus(StatusItem item, bool force, string sStateLabel, string sStateTooltip)
        {
            if (m_barException != null)
            {
                return false;
            }

            if (item == null)
            {
                Disable();
                return true;
            }

            try
            {
                VirtualStatusItem virtualItem = item as VirtualStatusItem;

                // m_curStatusID becomes non-null here, which switches the current-status shortcut
                // from Enable to Disable.
                this.m_curStatusID = item.UniqueID;
                // For a virtual status, m_curRootStatusID holds the root status id. m_curStatusID
                // keeps the virtual item's own id.
                this.m_curRootStatusID = virtualItem != null ? virtualItem.RootStatus.UniqueID : item.UniqueID;

                String rootStatusName = virtualItem != null ? virtualItem.RootStatus.Name : item.Name;
                // The current-status button is tagged with the root name.
                // m_tbtnsStatuses_RefreshIcons and ToggleStatus match buttons by this name.
                this.m_btnCurrentStatus.tag = rootStatusName;
                // The face is chosen from the item itself, so a virtual status's icon follows its
                // root name and the reply or forward settings of its root type.
                this.m_btnCurrentStatus.SetFace(StatusItem_Icon(item));
                // For example, caption "Busy" with state label "x" shows "Busy (x)". An empty
                // label adds nothing.
                this.m_btnCurrentStatus.caption = item.Caption +
                    (String.IsNullOrEmpty(sStateLabel) ? "" : " (" + sStateLabel + ")");
                this.m_btnCurrentStatus.tooltip = String.Format(Globals.Lang["LID_MENU_STATUS_TOOLTIP"], item.Caption);
                InvalidateControl(this.m_btnCurrentStatus);

                // This is the mirror of Disable(): Disable is shown and enabled, and Enable is
                // hidden.
                this.m_btnDisable.enabled = true;
                this.m_btnDisable.visible = true;
                InvalidateControl(this.m_btnDisable);

                this.m_btnEnable.visible = false;
                this.m_btnEnable.enabled = false;
                InvalidateControl(this.m_btnEnable);

                this.m_tbtnAutoForwarding.enabled = true;
                InvalidateControl(this.m_tbtnAutoForwarding);

                // Statuses
                m_tbtnsStatuses_ToggleStatus(rootStatusName);
                return true;
            }
            catch (Exception e)
            {
                m_barException = e;
                throw;
            }
        }

        /// <summary>
        /// Picks the "_Fw" icon variant when the status replies, or when it forwards while
        /// auto-forwarding is on. A virtual status uses its root's icon name and looks at the first
        /// standard item of its root type that replies or forwards.
        /// </summary>
        private System.Drawing.Icon StatusItem_Icon(StatusItem item)
        {
            // Only the "_Fw" flag and the icon name are worked out here. The second overload then
            // picks the resource.
            bool bReplyOrFwd = false;

            string sDfltIconStatusName = item.Name;
            // Example: Reply false, Forward true and AutoFwd off give the plain icon. The same
            // item with AutoFwd on gives the "_Fw" icon.
            if (!item.IsOfType(StatusItemType.Virtual))
            {
                bReplyOrFwd = item.Reply || (item.Forward && this.AutoFwd);
            }
            else
            {
                try
                {
                    VirtualStatusItem item_ = item as VirtualStatusItem;
                    StatusStore storeStats = AddinApp.Instance.Statuses;
                    StatusItemType curUsrStatus_type;

                    // An item of virtual type that is not a VirtualStatusItem gets its root type
                    // from its own name through VirtualName2Type.
                    if (item_ != null)
                    {
                        sDfltIconStatusName = item_.RootStatus.Name;
                        curUsrStatus_type = item_.RootType;
                    }
                    else
                    {
                        sDfltIconStatusName = item.Name;
                        curUsrStatus_type = StatusStore.VirtualName2Type(item.Name);
                    }

                    // CreateMenu calls this while already holding the store lock. Monitor locks
                    // are re-entrant on the same thread, so the nested lock does not block there.
                    lock (storeStats)
                    {
                        foreach (StatusItem standartItemTemplate in storeStats.GetStandardItems())
                        {
                            // Only the first standard item of the root type that replies, or
                            // forwards while auto-forwarding is on, is needed. The loop stops
                            // there.
                            if (standartItemTemplate.IsOfType(curUsrStatus_type))
                            {
                                if (standartItemTemplate.Reply ||
                                    (standartItemTemplate.Forward && this.AutoFwd))
                                {
                                    bReplyOrFwd = true;
                                    break;
                                }

                            } // end if (item for user status by type)
                        } // end foreach (StatusItem item in statusStore.GetStandardItems())

                    }
                 
                }
                catch (Exception e)
                {
                    // A failure is only logged, and bReplyOrFwd stays false, so the plain icon is
                    // used.
                    log.Warn("StatusItem_ReplyOrForward", e);
                }
            }

            return StatusItem_Icon(sDfltIconStatusName, bReplyOrFwd);
        }
        /// <summary>
        /// Names not listed here, such as user-defined statuses, fall back to the generic user
        /// icon.
        /// </summary>
        private System.Drawing.Icon StatusItem_Icon(string sStatusName, bool bFwd)
        {
            // Matching is exact and case-sensitive against the store names used as button tags.
            switch (sStatusName)
            {
                case "FromCalendar":
                    return bFwd ? Properties.Resources.icoStatus_FromCalendar_Fw : Properties.Resources.icoStatus_FromCalendar;
                case "FromSkype":
                    return bFwd ? Properties.Resources.icoStatus_FromSkype_Fw : Properties.Resources.icoStatus_FromSkype;
                case "FromSchedule":
                    return bFwd ? Properties.Resources.icoStatus_FromSchedule_Fw : Properties.Resources.icoStatus_FromSchedule;
                case "Free":
                    return bFwd ? Properties.Resources.icoStatus_Free_Fw : Properties.Resources.icoStatus_Free;
                case "Working Elsewhere":
                    return bFwd ? Properties.Resources.icoStatus_WorkingElsewhere_Fw : Properties.Resources.icoStatus_WorkingElsewhere;
                case "Tentative":
                    return bFwd ? Properties.Resources.icoStatus_Tentative_Fw : Properties.Resources.icoStatus_Tentative;
                case "Busy":
                    return bFwd ? Properties.Resources.icoStatus_Busy_Fw : Properties.Resources.icoStatus_Busy;
                case "Out Of Office":
                    return bFwd ? Properties.Resources.icoStatus_OutOfOffice_Fw : Properties.Resources.icoStatus_OutOfOffice;
                case "Vacation":
                    return bFwd ? Properties.Resources.icoStatus_Vacation_Fw : Properties.Resources.icoStatus_Vacation;
                case "Meeting":
                    // The Meeting forward resource is spelled with a lower-case "_fw", unlike the
                    // others.
                    return bFwd ? Properties.Resources.icoStatus_Meeting_fw : Properties.Resources.icoStatus_Meeting;
                // Default
                default:
                    return bFwd ? Properties.Resources.icoStatus_UsrDef_Fw : Properties.Resources.icoStatus_UsrDef;
            }
        }
        /// <summary>
        /// Recomputes the user-status part of the ribbon from m_tbtnsUsrStatuses: whether the split
        /// button shows, whether the Home user menu is enabled, whether "More" shows, and which
        /// status the split button's face mirrors. It only changes the model. Callers invalidate
        /// afterwards, either with InvalidateUserStatusControls or through the full invalidate at
        /// the end of CreateMenu.
        /// </summary>
        private void UpdateUserStatusControls()
		{
			int iVisIndex = 0;
			ERRibbonTBtn tbtnFirst = null;
			ERRibbonTBtn tbtnLastUsed = null;
			ERRibbonTBtn tbtnCurrent = null;

			try
			{
				FendeLio.Statuses.StatusStore statusStore = AddinApp.Instance.Statuses;
				// The store records the name of the user status used last. A name that is set but
				// has no visible button leaves tbtnLastUsed null.
				if (!String.IsNullOrEmpty(statusStore.LastUsrStatusName))
				{
					tbtnLastUsed = m_tbtnsUsrStatuses_FindByTag(statusStore.LastUsrStatusName);
                    // In case visible && last used контрол не виден, учитываем это, чтоб не делать полоску невидимым контролом
                    if (tbtnLastUsed.visible == false)
                    {
                        tbtnLastUsed = null;
                    }
                }
			}
			catch (Exception e)
			{
                // Any failure here leaves tbtnLastUsed null, so the choice falls back to the first
                // visible status.
                log.Warn("ERRibbon.UpdateUserStatusControls().855", e);
			}

			// iVisIndex - кол-во пользователських статусов
			foreach (ERRibbonTBtn tbtn in m_tbtnsUsrStatuses)
			{
				if (tbtn.visible)
				{
					++iVisIndex;
					if (iVisIndex == 1)
					{
						tbtnFirst = tbtn;
					}
				}
			}

			// Update controls visibility. Visible only if have 1 or more visible status
			m_sbtnUsrStatus.visible = iVisIndex > 0;
            // The Home-tab user menu is enabled exactly when the split button is visible.
            m_ctlHM.dmnuUsrStatus.enabled = m_sbtnUsrStatus.visible;

            // m_dmnuUsrStatusMore == "More in USR"
            m_dmnuUsrStatusMore.visible = iVisIndex > 10;

			// Find control tag in left panel
			if (tbtnFirst != null)
			{
				// Keeps the status already shown on the split button if it still exists and is
				// visible. Otherwise it shows the last used status, or else the first visible one.
				if (String.IsNullOrEmpty(m_tbtnUsrStatus.tag))
				{
					tbtnCurrent = (tbtnLastUsed != null) ? tbtnLastUsed : tbtnFirst;
				}
				else
				{
					tbtnCurrent = m_tbtnsUsrStatuses_FindByTag(m_tbtnUsrStatus.tag);
					if (tbtnCurrent == null || !tbtnCurrent.visible )
					{
						tbtnCurrent = (tbtnLastUsed != null) ? tbtnLastUsed : tbtnFirst;
					}
				}
			}

			// With no visible user status, the split button's tag, texts and faces become null and
			// it is not pressed.
			m_tbtnUsrStatus.tag = tbtnCurrent != null ? tbtnCurrent.tag : null;
			m_tbtnUsrStatus.caption = tbtnCurrent != null ? tbtnCurrent.caption : null;
			m_tbtnUsrStatus.tooltip = tbtnCurrent != null ? tbtnCurrent.tooltip : null;
			m_tbtnUsrStatus.faceLarge = tbtnCurrent != null ? tbtnCurrent.faceLarge : null;
			m_tbtnUsrStatus.faceSmall = tbtnCurrent != null ? tbtnCurrent.faceSmall : null;
			m_tbtnUsrStatus.pressed = tbtnCurrent != null ? tbtnCurrent.pressed : false;
		}
		/// <summary>
		/// InvalidateControl() для контролов пользовательских статусов
		/// </summary>
		private void InvalidateUserStatusControls()
		{
			// Nothing can be refreshed before Ribbon_OnLoad has stored the ribbon.
			if (m_ribbonUI == null)
			{
				return;
			}

			// Update left controls
			InvalidateControl(m_sbtnUsrStatus);
			// The split button and its face are refreshed first, then every real user button.
			InvalidateControl(m_tbtnUsrStatus);

			// Update menu controls
			foreach (ERRibbonTBtn tbtn in m_tbtnsUsrStatuses)
			{
				// InvalidateControl also refreshes each button's ".HM" clone through the clone
				// map.
				InvalidateControl(tbtn);
			}
			// Slots from Count up to 9 have no button object. They are invalidated by raw id so
			// that the ribbon asks again and gets the hidden dummy.
			for (int i = m_tbtnsUsrStatuses.Count; i < 10; ++i)  // 10 - our m_tbtnUsrStatus id count
			{
                // NOTE: Use m_tbtnUsrStatus.id as prefix of unwrapped control id PREVIOUSLY SAVED ID
                InvalidateUnwrappedControl(m_tbtnUsrStatus.id + i); 
			}

            // Both dynamic menus are invalidated so that the ribbon reloads their content.
            InvalidateControl(m_dmnuUsrStatusMore);
            InvalidateControl(m_ctlHM.dmnuUsrStatus);
		}
		/// <summary>
		/// Inserts a button for a user-defined store item at the store's position, then renumbers
		/// all ids and rebuilds their map entries. A null item is ignored.
		/// </summary>
		private void m_tbtnsUsrStatuses_Insert(StatusItem item, int pos)
		{
			if (item == null)
			{
				return;
			}
			// A negative or past-the-end position appends the status. The initial fill passes -1
			// for this reason.
			if (pos < 0 || pos > m_tbtnsUsrStatuses.Count)
			{
				pos = m_tbtnsUsrStatuses.Count;
			}

			// The empty id is a placeholder. m_tbtnsUsrStatuses_UpdateIds assigns the real slot id
			// right after the insert.
			ERRibbonTBtn tbtn = new ERRibbonTBtn();
			tbtn.id = "";
			tbtn.tag = item.Name;
			tbtn.action = ERMenuEntry.UsrStatus;
			tbtn.caption = item.Caption;
			tbtn.tooltip = item.Caption;
			// User-status buttons take the Normal mode value as their mask, so they are visible
			// only in Normal mode.
			tbtn.visibleM = (int)(ERExplorerMenuMode.Normal);
			// A disabled store item gets a hidden button. Hidden buttons are numbered after all
			// visible ones.
			tbtn.visible = item.Enabled;
			tbtn.enabled = true;
			tbtn.SetFace(this.StatusItem_Icon(item));
			tbtn.pressed = false;

			m_tbtnsUsrStatuses.Insert(pos, tbtn);
			m_tbtnsUsrStatuses_UpdateIds();
		}
		/// <summary>
		/// Removes the button at the store's position and renumbers the rest. The name is used only
		/// for the consistency warning.
		/// </summary>
		private void m_tbtnsUsrStatuses_Remove(int pos, string sDbgStatusName)
		{
			// An out-of-range position is ignored. A tag that does not match only logs, and the
			// button at that position is still removed.
			if (pos < 0 || pos >= m_tbtnsUsrStatuses.Count)
			{
                return;
			}
            if (m_tbtnsUsrStatuses[pos].tag != sDbgStatusName)    // Add assert
            {
                log.WarnFormat("m_tbtnsUsrStatuses[{0}].tag({1}) != RemoveStatus.Name{2}",
                    pos, m_tbtnsUsrStatuses[pos].tag, sDbgStatusName);
            }

            // Renumbering after the removal moves the later buttons into the freed slot ids.
            m_tbtnsUsrStatuses.RemoveAt(pos);
            m_tbtnsUsrStatuses_UpdateIds();
		}
		/// <summary>
		/// Renumbers the user-status buttons. Visible buttons get ids tbtnUsrStatus0.. in list
		/// order, and hidden ones are numbered after them. For example, [visible, hidden, visible]
		/// gives the ids 0, 2 and 1. Visible statuses therefore always fill the fixed menu slots
		/// first.
		/// </summary>
		private void m_tbtnsUsrStatuses_UpdateIds()
		{
			// Count visible controls
			int iVisCount = 0, iInvisibleCount = 0;
			foreach (ERRibbonTBtn tbtn in m_tbtnsUsrStatuses)
			{
				if (tbtn.visible)
				{
					++iVisCount;
				}
				else
				{
					++iInvisibleCount;
				}
			}

			// Change ids
			int iVisIdx = 0;
			// Hidden buttons are numbered from the visible count on. For example, 2 visible and 1
			// hidden give the hidden button suffix 2.
			int iInvisIdx = iVisCount;

			for (int i = 0; i < m_tbtnsUsrStatuses.Count; ++i)
			{
				ERRibbonTBtn tbtn = m_tbtnsUsrStatuses[i];
				if (tbtn.visible)
				{
					tbtn.id = m_tbtnUsrStatus.id + iVisIdx.ToString(); ++iVisIdx;
				}
				else
				{
					tbtn.id = m_tbtnUsrStatus.id + iInvisIdx.ToString(); ++iInvisIdx;
				}
			}

			// Update maps
			try
			{
				// Remove invis
				for (int i = 0; ; ++i)
				{
					String sID = m_tbtnUsrStatus.id + i.ToString();
					bool bFound = false;
                    List<ERRibbonCtl> ctl_clone_list = null;

                    if (m_mapRibbonCtls.ContainsKey(sID))
					{
						m_mapRibbonCtls.Remove(sID);
						bFound = true;
					}
					if (m_mapID2CloneCtls.TryGetValue(sID, out ctl_clone_list))
					{
						if (ctl_clone_list != null)
						{
							foreach (ERRibbonCtl ctl_clone in ctl_clone_list)
							{
								if (m_mapRibbonCtls.ContainsKey(ctl_clone.id))
								{
									m_mapRibbonCtls.Remove(ctl_clone.id);
								}
							}
						}
						m_mapID2CloneCtls.Remove(sID);
						bFound = true;
					}
					if (!bFound)
					{
						break;
					}
				}

                // Insert all
                for (int i = 0; i < m_tbtnsUsrStatuses.Count; ++i)
                {
                    var ctlOriginal = m_tbtnsUsrStatuses[i];
                    List<ERRibbonCtl> ctl_clone_list = null;
                    ERRibbonTBtn ctl_clone = null;
                    ctl_clone_list = new List<ERRibbonCtl>();
                    ctl_clone = new ERRibbonTBtn(ctlOriginal, ctlOriginal.id + ".HM");
                    ctl_clone.Large = false;
                    ctl_clone_list.Add(ctl_clone);
                    m_mapRibbonCtls_Add(ctlOriginal);
                    foreach (ERRibbonTBtn clone in ctl_clone_list)
                    {
                        m_mapRibbonCtls_Add(clone);
                    }
                    m_mapID2CloneCtls.Add(ctlOriginal.id, ctl_clone_list);


                }
            }
            catch (Exception e)
			{
				// A failure, such as a duplicate id thrown by Dictionary.Add, is only logged. The
				// maps then hold whatever was added before it.
				log.Warn("Update maps", e);
			}
		}
		/// <summary>
		/// Linear search by current id. Ids change on every renumbering, so a match is valid only
		/// until the next insert, remove or edit.
		/// </summary>
		private ERRibbonTBtn m_tbtnsUsrStatuses_FindByID(String sID)
		{
			foreach (ERRibbonTBtn tbtn in m_tbtnsUsrStatuses)
			{
				if (tbtn.id == sID)
				{
					return tbtn;
				}
			}
			return null;
		}
		/// <summary>
		/// Tags are store names. The first button with an equal tag is returned, or null if none
		/// matches.
		/// </summary>
		private ERRibbonTBtn m_tbtnsUsrStatuses_FindByTag(String sTag)
		{
			foreach (ERRibbonTBtn tbtn in m_tbtnsUsrStatuses)
			{
				if (tbtn.tag == sTag)
				{
					return tbtn;
				}
			}
			return null;
		}
		/// <summary>
		/// Accepts only the prefix plus one character, so only the ids ending in 0 to 9 count as
		/// reserved. These are the ten slots declared in Ribbon_GetCustomUI.
		/// </summary>
		private bool m_tbtnsUsrStatuses_IsReservedID(String sID)
		{
			if (sID.Length == (m_tbtnUsrStatus.id.Length+1) && sID.StartsWith(m_tbtnUsrStatus.id))
			{
				int id = -1;
				String s = sID.Substring(m_tbtnUsrStatus.id.Length);
				try
				{
					// A suffix that does not parse leaves id at -1, so for example
					// "tbtnUsrStatusX" is not reserved.
					id = int.Parse(s);
				}
				catch
				{
				}
				if (id >=0 && id <= 9)
				{
					return true;
				}
			}
			return false;
		}

        /// <summary>
        /// Presses only the buttons whose tag equals the given name and releases all others. A null
        /// or empty name releases everything. Only controls whose state actually changes are
        /// invalidated.
        /// </summary>
        private void m_tbtnsStatuses_ToggleStatus(string sStatusName)
        {
            // Remembers a pressed user button, whose look is then copied onto the split button.
            ERRibbonTBtn tbtnUsrPressed = null;

            foreach (ERRibbonTBtn tbtn in m_tbtnsVirStatuses)
            {
                // Comparison is exact. A null or empty name gives false for every button.
                bool bPressed = !String.IsNullOrEmpty(sStatusName) && sStatusName == tbtn.tag;
                if (bPressed != tbtn.pressed)
                {
                    tbtn.pressed = bPressed;
                    InvalidateControl(tbtn);
                }
            }

            foreach (ERRibbonTBtn tbtn in m_tbtnsStdStatuses)
            {
                bool bPressed = !String.IsNullOrEmpty(sStatusName) && sStatusName == tbtn.tag;
                if (bPressed != tbtn.pressed)
                {
                    tbtn.pressed = bPressed;
                    InvalidateControl(tbtn);
                }
            }

            // If several user buttons carry the name, the last one in the list is remembered.
            foreach (ERRibbonTBtn tbtn in m_tbtnsUsrStatuses)
            {
                bool bPressed = !String.IsNullOrEmpty(sStatusName) && sStatusName == tbtn.tag;
                if (tbtn.pressed != bPressed)
                {
                    tbtn.pressed = bPressed;
                    InvalidateControl(tbtn);
                }
                if (bPressed)
                {
                    tbtnUsrPressed = tbtn;
                }
            }

            // With no user status pressed, the split button is only released. Its text and face
            // are kept.
            if (tbtnUsrPressed == null)
            {
                if (m_tbtnUsrStatus.pressed)
                {
                    m_tbtnUsrStatus.pressed = false;
                    InvalidateControl(m_tbtnUsrStatus);
                }
            }
            else
            {
                // When a user status becomes active, its text and face are copied onto the split
                // button so the pressed status is the one shown.
                m_tbtnUsrStatus.tag = tbtnUsrPressed.tag;
                m_tbtnUsrStatus.caption = tbtnUsrPressed.caption;
                m_tbtnUsrStatus.tooltip = tbtnUsrPressed.tooltip;
                m_tbtnUsrStatus.faceLarge = tbtnUsrPressed.faceLarge;
                m_tbtnUsrStatus.faceSmall = tbtnUsrPressed.faceSmall;
                m_tbtnUsrStatus.pressed = tbtnUsrPressed.pressed;
                InvalidateControl(m_tbtnUsrStatus);
            }
        }

        /// <summary>
        /// Rebuilds the faces of every status button from the current store items, for example
        /// after auto-forwarding changes. Matching faces are copied onto the current-status button
        /// and the split button. Buttons whose tag is not found in the store are skipped.
        /// </summary>
        private void m_tbtnsStatuses_RefreshIcons()
        {
            StatusStore statusStore = AddinApp.Instance.Statuses;

            foreach (ERRibbonTBtn tbtn in m_tbtnsVirStatuses)
            {
                StatusItem item = statusStore.FindItem(tbtn.tag);
                if (item != null)
                {
                    tbtn.SetFace(StatusItem_Icon(item));
                    InvalidateControl(tbtn);
                    // The current button's tag is the active root name, so this copy keeps its
                    // face in step with the refreshed icon variant.
                    if (m_btnCurrentStatus.tag == tbtn.tag)
                    {
                        m_btnCurrentStatus.faceLarge = tbtn.faceLarge;
                        m_btnCurrentStatus.faceSmall = tbtn.faceSmall;
                        InvalidateControl(m_btnCurrentStatus);
                    }
                }
            }

            foreach (ERRibbonTBtn tbtn in m_tbtnsStdStatuses)
            {
                StatusItem item = statusStore.FindItem(tbtn.tag);
                if (item != null)
                {
                    tbtn.SetFace(StatusItem_Icon(item));
                    InvalidateControl(tbtn);
                    if (m_btnCurrentStatus.tag == tbtn.tag)
                    {
                        m_btnCurrentStatus.faceLarge = tbtn.faceLarge;
                        m_btnCurrentStatus.faceSmall = tbtn.faceSmall;
                        InvalidateControl(m_btnCurrentStatus);
                    }
                }
            }

            foreach (ERRibbonTBtn tbtn in m_tbtnsUsrStatuses)
            {
                StatusItem item = statusStore.FindItem(tbtn.tag);
                if (item != null)
                {
                    tbtn.SetFace(StatusItem_Icon(item));
                    InvalidateControl(tbtn);
                    if (m_btnCurrentStatus.tag == tbtn.tag)
                    {
                        m_btnCurrentStatus.faceLarge = tbtn.faceLarge;
                        m_btnCurrentStatus.faceSmall = tbtn.faceSmall;
                        InvalidateControl(m_btnCurrentStatus);
                    }
                    // The split button mirrors one user status, so its face follows that button's
                    // refreshed face.
                    if (m_tbtnUsrStatus.tag == tbtn.tag)
                    {
                        m_tbtnUsrStatus.faceLarge = tbtn.faceLarge;
                        m_tbtnUsrStatus.faceSmall = tbtn.faceSmall;
                        InvalidateControl(m_tbtnUsrStatus);
                    }
                }
            }
        }

        /// <summary>
        /// Searches virtual, then standard, then user buttons, and returns the first tag match or
        /// null.
        /// </summary>
        private ERRibbonTBtn m_tbtnsStatuses_FindByTag(string sTag)
        {
            foreach (ERRibbonTBtn tbtn in m_tbtnsVirStatuses)
            {
                if (tbtn.tag == sTag)
                {
                    return tbtn;
                }
            }
            foreach (ERRibbonTBtn tbtn in m_tbtnsStdStatuses)
            {
                if (tbtn.tag == sTag)
                {
                    return tbtn;
                }
            }
            foreach (ERRibbonTBtn tbtn in m_tbtnsUsrStatuses)
            {
                if (tbtn.tag == sTag)
                {
                    return tbtn;
                }
            }
            return null;
        }

        /// <summary>
        /// Switches the active Outlook explorer to the template folder, and only while AppState is
        /// Ready. The folder is reopened through the session by EntryID and StoreID unless the
        /// explorer already shows it. Failures are logged and not rethrown.
        /// </summary>
        public void OpenTemplateFolder(bool twice)
        {
            log.Debug("Attempting to open template folder...");

            if (AddinApp.Instance.AppState == FendeLioAppState.Ready)
            {
                Outlook.MAPIFolder folderToOpen = null;
                Outlook.MAPIFolder currentFolder = null;
                Outlook.MAPIFolder templateFolder = null;
                Outlook.Explorer explorer = null;

                try
                {
                    templateFolder = AddinApp.Instance.Templates.OlTemplateFolder;
                    // A null folder means that the templates are not set up yet, and nothing is
                    // opened.
                    if (templateFolder == null)
                    {
                        log.Debug("Unable to open template folder because templates are not initialized yet");
                    }
                    else
                    {
                        // The explorer is reached through the folder's own Application object.
                        explorer = templateFolder.Application.ActiveExplorer();
                        if (explorer == null)
                        {
                            log.Debug("Unable to open template folder because no active explorer");
                        }
                        else
                        {
                            currentFolder = explorer.CurrentFolder;
                            // Folders are compared by EntryID and StoreID, because two COM
                            // wrappers for the same folder are different objects.
                            if (currentFolder == null ||
                                (currentFolder != templateFolder &&
                                 (currentFolder.EntryID != templateFolder.EntryID || currentFolder.StoreID != templateFolder.StoreID)))
                            {
                                // A fresh folder object from the session is assigned as the
                                // explorer's current folder.
                                folderToOpen = AddinApp.Instance.OSession.GetFolderFromID(templateFolder.EntryID, templateFolder.StoreID);
                                explorer.CurrentFolder = folderToOpen;
                            }
                            else
                            {
                                log.Debug("Template folder IS ALREADY OPEN. Doing nothing");
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Only logged. The button handler that calls this also catches exceptions.
                    log.Warn("Exception while openning Email Responder template folder: " + e.Message, e);
                }
                finally
                {
                    // templateFolder belongs to the Templates object. Only the wrappers obtained
                    // here are released, and never one that is that same object.
                    if (currentFolder != templateFolder)
                    {
                        ERUtils.ReleaseCOM(currentFolder);
                    }
                    currentFolder = null;

                    if (folderToOpen != templateFolder)
                    {
                        ERUtils.ReleaseCOM(folderToOpen);
                    }
                    folderToOpen = null;

                    if (explorer != null)
                    {
                        ERUtils.ReleaseCOM(explorer);
                    }
                    explorer = null;
                }
            }
            else
            {
                log.Debug("Email Responder is not ready yet");
            }
        }

        /// <summary>
        /// Detaches the store handlers, hides everything and releases the ribbon COM object.
        /// </summary>
        public void Dispose()
        {
            // Teardown touches ribbon state, so it must run on the STA thread.
            STAInvoker.Instance.Assert();
            DestroyMenu(ERExplorerMenuMode.None);
            // Hides every control by invalidating in None mode before the ribbon object is
            // released.
            Invalidate();

            if (m_ribbonUI != null)
            {
                ERUtils.ReleaseCOM(m_ribbonUI);
            }
        }

        /// <summary>
        /// Store callback for a newly added status. The item's insert position must match the index
        /// it gets in m_tbtnsUsrStatuses.
        /// </summary>
        private void OnStatusAddedToStore(StatusItem item, int insertPos)
        {
            log.Info("->OnStatusAddedToStore");

            // Non-user items are dropped here, before any work is marshalled to the STA thread.
            if ((item.Type & StatusItemType.UserDefined) != StatusItemType.UserDefined)
            {
                log.Warn("Non user-defined status item was added. How could it be? Ignoring, but it is a BUG!");
                return;
            }

            // Store events are handled on the STA thread through STAInvoker. Only the user-defined
            // type check runs before the marshal.
            STAInvoker.Instance.Invoke(new STAInvoker.SimpleDelegate(() =>
            {
                // The order matters. The insert renumbers ids first, the split-button state is
                // recomputed, and then the ribbon is refreshed.
                m_tbtnsUsrStatuses_Insert(item, insertPos);
                UpdateUserStatusControls();
                InvalidateUserStatusControls();
            }));
        }

        /// <summary>
        /// Store callback for a removed status. The position indexes the user list, and the item's
        /// name is used only to check that the button there matches.
        /// </summary>
        private void OnStatusRemovedFromStore(StatusItem item, int removePos)
        {
            log.Info("->OnStatusRemovedFromStore");

            if ((item.Type & StatusItemType.UserDefined) != StatusItemType.UserDefined)
            {
                log.Warn("Non user-defined status item was removed. How could it be? Ignoring, but it is BUG!");
                return;
            }

            STAInvoker.Instance.Invoke(new STAInvoker.SimpleDelegate(() =>
            {
                // The name is only compared for the warning. The button at removePos is removed
                // regardless.
                m_tbtnsUsrStatuses_Remove(removePos, item != null ? item.Name : "");
                UpdateUserStatusControls();
                InvalidateUserStatusControls();

                // While no status is active, Enable is turned on again after the list changes.
                if (String.IsNullOrEmpty(m_curStatusID))
                {
                    m_btnEnable.enabled = true;
                    InvalidateControl(m_btnEnable);
                }
            }));
        }

        /// <summary>
        /// Store callback for an edited status. It finds the matching button by name before
        /// marshalling. The button's text, face and visibility are updated, virtual faces of the
        /// same root type are refreshed, and the current-status display is rebuilt when the active
        /// status is affected.
        /// </summary>
        private void OnStatusModifiedOnStore(ERCommonStorage obj)
        {
            StatusItem item = (StatusItem)obj;
            // The lookup runs on the calling thread and searches all three button lists by name.
            ERRibbonTBtn tbtn = m_tbtnsStatuses_FindByTag(item.Name);

            log.Info("->OnStatusModifiedOnStore");

            // Standard and user statuses must have a button. Other types are handled only in
            // Normal mode.
            if (tbtn == null)
            {
                if ((item.Type & StatusItemType.Standard) == StatusItemType.Standard ||
                    (item.Type & StatusItemType.UserDefined) == StatusItemType.UserDefined)
                {
                    log.WarnFormat("Could not find CommandBarButton for standard or userdef status \"{0}\"", item.Name);
                    return;
                }

                // An item with no button, such as one with no toggle of its own, is still handled
                // in Normal mode, so virtual faces and the active display can refresh.
                if (m_curMode != ERExplorerMenuMode.Normal)
                {
                    return;
                }
            }

            STAInvoker.Instance.Invoke(new STAInvoker.SimpleDelegate(() =>
            {
                StatusStore statusStore = AddinApp.Instance.Statuses;

                try
                {
                    if (tbtn != null)
                    {
                        tbtn.caption = item.Caption;
                        // The tooltip is cleared and not taken from the item.
                        tbtn.tooltip = "";
                        tbtn.SetFace(StatusItem_Icon(item));
                        tbtn.visible = item.Enabled;
                        InvalidateControl(tbtn);

                        // An edit can change a user status's visibility, so the slot ids and the
                        // split button are recomputed.
                        if ((item.Type & StatusItemType.UserDefined) == StatusItemType.UserDefined)
                        {
                            m_tbtnsUsrStatuses_UpdateIds();
                            UpdateUserStatusControls();
                            InvalidateUserStatusControls();
                        }
                    }

                    // Virtual statuses take their icon from the root status
                    foreach (ERRibbonTBtn tbtnVir in m_tbtnsVirStatuses)
                    {
                        // Virtual buttons take their face from the root status. Changing any
                        // status of the root's type refreshes them.
                        VirtualStatusItem virItem = (VirtualStatusItem)statusStore.FindItem(tbtnVir.tag);
                        // The cast and IsOfType run for each virtual button, and any failure here
                        // is caught by the handler below.
                        if (item.IsOfType(virItem.RootType))
                        {
                            tbtnVir.SetFace(StatusItem_Icon(virItem.RootStatus));
                            InvalidateControl(tbtnVir);
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Warn("OnStatusModifiedOnStore - error738", e);
                }

                // The same re-enable step as after a removal, for the case where no status is
                // active.
                if (String.IsNullOrEmpty(m_curStatusID))
                {
                    m_btnEnable.enabled = true;
                    InvalidateControl(m_btnEnable);
                }

                if (statusStore.ActiveStatus != null)
                {
                    bool bActiveAffected = false;
                    // The current-status display is rebuilt when the modified item is the active
                    // status, its sub-status, or of the active virtual status's root type.
                    if (statusStore.ActiveStatus == item)
                    {
                        bActiveAffected = true;
                    }
                    else
                    {
                        VirtualStatusItem activeVirItem = statusStore.ActiveStatus as VirtualStatusItem;
                        if (activeVirItem != null)
                        {
                            if (activeVirItem.SubStatus == item)
                            {
                                bActiveAffected = true;
                            }
                            else
                            {
                                bActiveAffected = item.IsOfType(activeVirItem.RootType);
                            }
                        }
                    }

                    if (bActiveAffected)
                    {
                        // force is passed as true, and the active status is shown again with empty
                        // state texts.
                        ChangeCurrentStatus(statusStore.ActiveStatus, true, "", "");
                    }
                }

                log.InfoFormat("OnStatusModifiedOnStore:\n\tModifiedStatus(UniqueID={0})\n\tActiveStatus(UniqueID={1})",
                    item.UniqueID,
                    AddinApp.Instance.Statuses.ActiveStatus != null ? AddinApp.Instance.Statuses.ActiveStatus.UniqueID : "{null}");
            }));
        }

        /// <summary>
        /// Builds the customUI XML once for the ribbon. Every id it names must be in
        /// m_mapRibbonCtls or be a reserved user slot, and every callback name must match a public
        /// method of this class. The templates below differ only in size and in which callbacks
        /// they declare.
        /// </summary>
        public string Ribbon_GetCustomUI()
        {
            // A group template with label, image and visibility callbacks but no enabled callback.
            const string sGroup = "<group id         =\"{0}\" getLabel   =\"RibbonControl_GetLabel\" getImage   =\"RibbonControl_GetImage\" getVisible =\"RibbonControl_GetVisible\" >\n";
            const string sLargeButton = "<button id         =\"{0}\" size       =\"large\" onAction   =\"RibbonButton_OnAction\" getVisible =\"RibbonControl_GetVisible\" getEnabled =\"RibbonControl_GetEnabled\" getScreentip=\"RibbonControl_GetScreentip\" getLabel   =\"RibbonControl_GetLabel\" getImage   =\"RibbonControl_GetImage\" />\n";
            const string sLargeToggle = "<toggleButton id         =\"{0}\" getPressed =\"RibbonToggleButton_GetPressed\" onAction   =\"RibbonToggleButton_OnAction\" getLabel   =\"RibbonControl_GetLabel\" size       =\"large\" getEnabled =\"RibbonControl_GetEnabled\" getScreentip=\"RibbonControl_GetScreentip\" getVisible =\"RibbonControl_GetVisible\" getImage   =\"RibbonControl_GetImage\" />\n";
            // A menu-item toggle. It has no size attribute and no screentip, unlike the large
            // toggle.
            const string sMenuToggle = "<toggleButton id         =\"{0}\" getPressed =\"RibbonToggleButton_GetPressed\" onAction   =\"RibbonToggleButton_OnAction\" getLabel   =\"RibbonControl_GetLabel\" getImage   =\"RibbonControl_GetImage\" getEnabled =\"RibbonControl_GetEnabled\" getVisible =\"RibbonControl_GetVisible\" />\n";
            const string sMenuButton = "<button id         =\"{0}\" onAction   =\"RibbonButton_OnAction\" getVisible =\"RibbonControl_GetVisible\" getEnabled =\"RibbonControl_GetEnabled\" getScreentip=\"RibbonControl_GetScreentip\" getLabel   =\"RibbonControl_GetLabel\" getImage   =\"RibbonControl_GetImage\" />\n";
            // A split button has only enabled and visible callbacks, and its look comes from its
            // first child.
            const string sSplitButton = "<splitButton id=\"{0}\" size       =\"large\" getEnabled =\"RibbonControl_GetEnabled\" getVisible =\"RibbonControl_GetVisible\">\n";
            const string sSeparator = " <menuSeparator id=\"{0}\"/>\n";

            StringBuilder sb = new StringBuilder();

            // The onLoad callback stores the IRibbonUI. Without it, none of the Invalidate calls
            // reach the ribbon.
            sb.Append("<customUI xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\" onLoad=\"Ribbon_OnLoad\">\n<ribbon>\n<tabs>\n");
            // The custom tab gets only a label callback, so it is always shown.
            sb.AppendFormat("<tab id =\"{0}\" getLabel=\"RibbonControl_GetLabel\"\n>", m_tabEmailResponder.id);

            // Current status
            sb.AppendFormat(sGroup, m_grpCurrentStatus.id);
            sb.AppendFormat(sLargeButton, m_btnCurrentStatus.id);
            sb.Append("</group>\n");

            // Set status
            sb.AppendFormat(sGroup, m_grpSetStatus.id);
            sb.AppendFormat(sLargeButton, m_btnEnable.id);
            sb.AppendFormat(sLargeButton, m_btnDisable.id);
            sb.AppendFormat(sLargeToggle, m_tbtnFromCalendar.id);
            sb.AppendFormat(sLargeToggle, m_tbtnFromSkype.id);
            sb.AppendFormat(sLargeToggle, m_tbtnFromSchedule.id);
            sb.AppendFormat(sLargeToggle, m_tbtnFree.id);
            sb.AppendFormat(sLargeToggle, m_tbtnWorkingElsewhere.id);
            sb.AppendFormat(sLargeToggle, m_tbtnTentative.id);
            sb.AppendFormat(sLargeToggle, m_tbtnBusy.id);
            sb.AppendFormat(sLargeToggle, m_tbtnOutOfOffice.id);
            sb.AppendFormat(sLargeToggle, m_tbtnVacation.id);
            sb.AppendFormat(sLargeToggle, m_tbtnMeeting.id);
            sb.AppendFormat(sSplitButton, m_sbtnUsrStatus.id);
            // The split button's face toggle declares no getVisible or getEnabled, so its
            // visibility follows the split button.
            sb.AppendFormat("<toggleButton id         =\"{0}\" getPressed =\"RibbonToggleButton_GetPressed\" onAction   =\"RibbonToggleButton_OnAction\" getLabel   =\"RibbonControl_GetLabel\" getImage   =\"RibbonControl_GetImage\" getScreentip=\"RibbonControl_GetScreentip\" />\n", m_tbtnUsrStatus.id);
            sb.AppendFormat("<menu    id=\"{0}\">\n", m_mnuUsrStatus.id);
            // The custom UI always declares exactly ten toggle slots, tbtnUsrStatus0 to
            // tbtnUsrStatus9. Slots with no matching status are answered by the hidden dummy in
            // GetRibbonCtl, so that is the only way to hide them.
            for (int i = 0; i < 10; ++i)
            {
                sb.AppendFormat(sMenuToggle, m_tbtnUsrStatus.id + i.ToString());
            }
            sb.AppendFormat("<menuSeparator id=\"{0}\"/>", m_sepUsrStatusMore.id);
            // The "More" dynamic menu has no getEnabled. Its visibility follows
            // m_dmnuUsrStatusMore.visible and the mode mask.
            sb.AppendFormat("<dynamicMenu   id=\"{0}\" getLabel  =\"RibbonControl_GetLabel\" getVisible=\"RibbonControl_GetVisible\" getContent=\"RibbonDynamicMenu_GetContent\"/>\n", m_dmnuUsrStatusMore.id);
            sb.Append("</menu>\n</splitButton>\n</group>\n");

            // Settings
            sb.AppendFormat(sGroup, m_grpSettings.id);
            sb.AppendFormat(sLargeButton, m_btnLauchERService.id);
            // Auto-forwarding uses a built-in Office image, so its faces are never read.
            sb.AppendFormat("<toggleButton id         =\"{0}\" getPressed =\"RibbonToggleButton_GetPressed\" onAction   =\"RibbonToggleButton_OnAction\" getLabel   =\"RibbonControl_GetLabel\" size       =\"large\" getEnabled =\"RibbonControl_GetEnabled\" getScreentip=\"RibbonControl_GetScreentip\" getVisible =\"RibbonControl_GetVisible\" imageMso   =\"{1}\" />\n", m_tbtnAutoForwarding.id, "Forward");
            sb.AppendFormat(sLargeButton, m_btnWizard.id);
            sb.AppendFormat(sLargeButton, m_btnEditSchedules.id);
            sb.AppendFormat(sLargeButton, m_btnOpenFolder.id);
            sb.AppendFormat(sLargeButton, m_btnAddRemove.id);
            sb.AppendFormat(sLargeButton, m_btnFilters.id);
            sb.AppendFormat(sLargeButton, m_btnOptions.id);
            // The debug button is added to the markup only when the debug flag is set.
            if (Globals.DebugButton)
            {
                sb.AppendFormat(sLargeButton, m_btnDebug.id);
            }
            sb.Append("</group>\n");

            // About
            sb.AppendFormat(sGroup, m_grpAbout.id);
            // Help uses the built-in "Help" image, so its faces are never read.
            sb.AppendFormat("<button id         =\"{0}\" size       =\"large\" onAction   =\"RibbonButton_OnAction\" getVisible =\"RibbonControl_GetVisible\" getEnabled =\"RibbonControl_GetEnabled\" getScreentip=\"RibbonControl_GetScreentip\" getLabel   =\"RibbonControl_GetLabel\" imageMso   =\"{1}\" />\n", m_btnHelp.id, "Help");
            sb.AppendFormat(sLargeButton, m_btnAbout.id);
            // The Home-tab copy lives in Outlook's built-in mail tab, placed after its Respond
            // group.
            sb.Append("</group>\n</tab>\n<tab idMso =\"TabMail\">\n");

            // Home mail tab
            sb.AppendFormat("<group id         =\"{0}\" getLabel   =\"RibbonControl_GetLabel\" getImage   =\"RibbonControl_GetImage\" getVisible =\"RibbonControl_GetVisible\" insertAfterMso =\"{1}\" >\n", m_grpHM.id, "GroupMailRespond");
            sb.AppendFormat(sSplitButton, m_ctlHM.sbtnCurrentStatus.id);
            // The current-status clone is the face of the Home split button, with Large kept true.
            sb.AppendFormat("<button id         =\"{0}\" onAction   =\"RibbonButton_OnAction\" getEnabled =\"RibbonControl_GetEnabled\" getLabel   =\"RibbonControl_GetLabel\" getImage   =\"RibbonControl_GetImage\" getScreentip=\"RibbonControl_GetScreentip\" />\n", m_ctlHM.btnCurrentStatusCLONE.id);
            sb.AppendFormat("<menu     id=\"{0}\">\n", m_ctlHM.mnuCurrentStatus.id);
            // Standard and virtual status clones sit in a submenu, with a separator between the
            // two kinds.
            sb.AppendFormat("<menu   id         = \"{0}\" getVisible=\"RibbonControl_GetVisible\" getLabel   = \"RibbonControl_GetLabel\">\n", m_ctlHM.mnuStdStatus.id);
            sb.AppendFormat(sMenuToggle, m_ctlHM.tbtnFromCalendarCLONE.id);
            sb.AppendFormat(sMenuToggle, m_ctlHM.tbtnFromSkypeCLONE.id);
            sb.AppendFormat(sMenuToggle, m_ctlHM.tbtnFromScheduleCLONE.id);
            sb.AppendFormat(sSeparator, "sep1");
            sb.AppendFormat(sMenuToggle, m_ctlHM.tbtnFreeCLONE.id);
            sb.AppendFormat(sMenuToggle, m_ctlHM.tbtnWorkingElsewhereCLONE.id);
            sb.AppendFormat(sMenuToggle, m_ctlHM.tbtnTentativeCLONE.id);
            sb.AppendFormat(sMenuToggle, m_ctlHM.tbtnBusyCLONE.id);
            sb.AppendFormat(sMenuToggle, m_ctlHM.tbtnOutOfOfficeCLONE.id);
            sb.AppendFormat(sMenuToggle, m_ctlHM.tbtnVacationCLONE.id);
            sb.AppendFormat(sMenuToggle, m_ctlHM.tbtnMeetingCLONE.id);
            sb.Append("</menu>");
            // The Home user menu's content is built on demand by RibbonDynamicMenu_GetContent,
            // using the ".HM" clone ids.
            sb.AppendFormat("<dynamicMenu   id=\"{0}\" getLabel  =\"RibbonControl_GetLabel\" getVisible=\"RibbonControl_GetVisible\" getEnabled=\"RibbonControl_GetEnabled\" getContent=\"RibbonDynamicMenu_GetContent\"/>\n", m_ctlHM.dmnuUsrStatus.id);
            sb.AppendFormat(sMenuButton, m_ctlHM.btnLauchERServiceCLONE.id);
            sb.AppendFormat(sMenuButton, m_ctlHM.btnEnableCLONE.id);
            sb.AppendFormat(sMenuButton, m_ctlHM.btnDisableCLONE.id);
            sb.AppendFormat(sSeparator, "sep2");
            sb.AppendFormat("<toggleButton id             =\"{0}\" getPressed     =\"RibbonToggleButton_GetPressed\"   onAction       =\"RibbonToggleButton_OnAction\"     getLabel       =\"RibbonControl_GetLabel\"          getEnabled     =\"RibbonControl_GetEnabled\"        getScreentip   =\"RibbonControl_GetScreentip\"      getVisible     =\"RibbonControl_GetVisible\"        imageMso       =\"{1}\"/>\n                        ", m_ctlHM.tbtnAutoForwardingCLONE.id, "Forward");
            sb.AppendFormat(sSeparator, "sep3");
            sb.AppendFormat(sMenuButton, m_ctlHM.btnWizardCLONE.id);
            sb.AppendFormat(sMenuButton, m_ctlHM.btnEditSchedulesCLONE.id);
            sb.AppendFormat(sMenuButton, m_ctlHM.btnOpenFolderCLONE.id);
            sb.AppendFormat(sMenuButton, m_ctlHM.btnAddRemoveCLONE.id);
            sb.AppendFormat(sMenuButton, m_ctlHM.btnFiltersCLONE.id);
            sb.AppendFormat(sMenuButton, m_ctlHM.btnOptionsCLONE.id);
            sb.AppendFormat(sSeparator, "sep4");
            sb.AppendFormat(sMenuButton, m_ctlHM.btnHelpCLONE.id);
            sb.AppendFormat(sMenuButton, m_ctlHM.btnAboutCLONE.id);
            // Closes the menu, split button, group, tab and the customUI root in the order they
            // were opened.
            sb.Append("</menu></splitButton></group></tab>\n</tabs>\n</ribbon>\n</customUI>");

            return sb.ToString();
        }

        /// <summary>
        /// Ribbon callback from onLoad. Every invalidation below does nothing until this has run.
        /// </summary>
        public void Ribbon_OnLoad(IRibbonUI ribbonUI)
        {
            m_ribbonUI = ribbonUI;
        }

		private ERRibbonTBtn m_tbtDummyUserStatus = null;
		/// <summary>
		/// Resolves a ribbon id in three steps: a registered control, then the shared hidden dummy
		/// for an unused reserved slot, and otherwise null with a warning.
		/// </summary>
		ERRibbonCtl GetRibbonCtl(String sID)
		{
			ERRibbonCtl ctl = null;
			ERRibbonTBtn tbtn = null;

			if (String.IsNullOrEmpty(sID))
			{
				// An empty id cannot be resolved to a control, so null is returned.
				log.Warn("control.Id is not empty");
				return null;
			}

			// OnGetX(IRibbonControl) will be called when m_ribbonUI.Invalidate()
			// It can happened, that we already deleted control from map. 
			// Thats why we should't report warning
			if (m_mapRibbonCtls.TryGetValue(sID, out ctl))
			{
				return ctl;
			}

			// A reserved slot with no status behind it gets one shared hidden, disabled dummy. Its
			// id is overwritten on each call, so callers must not keep the returned object.
			if (m_tbtnsUsrStatuses_IsReservedID(sID))
			{
				if (m_tbtDummyUserStatus == null)
				{
					tbtn = new ERRibbonTBtn();
					tbtn.caption = "";
					tbtn.enabled = false;
					tbtn.faceLarge = null;
					tbtn.faceSmall = null;
					tbtn.pressed = false;
					tbtn.tag = null;
					tbtn.tooltip = "";
					tbtn.visible = false;
					tbtn.visibleM = (int)(ERExplorerMenuMode.Normal);
					m_tbtDummyUserStatus = tbtn;
				}
				// The dummy's id is reassigned on each call, so the last slot looked up owns it.
				m_tbtDummyUserStatus.id = sID;
				return m_tbtDummyUserStatus;
			}

			log.Warn(String.Format("unknown control.id({0})", sID));
			return null;
		}
		/// <summary>
		/// Returns the control only if it carries a caption. For example, a split button or plain
		/// ERRibbonCtl logs a warning and gives null, so the label callbacks return "".
		/// </summary>
		ERRibbonLbl GetRibbonCtlAsLbl(String sID)
		{
			ERRibbonCtl ctl = null;
			ERRibbonLbl lbl = null;

			ctl = GetRibbonCtl(sID);
			if (ctl == null)
            {
				return null;
            }

			lbl = ctl as ERRibbonLbl;
			if (lbl == null)
			{
				log.WarnFormat("Control {0} has no caption", sID);
				return null;
			}

			return lbl;
		}
		/// <summary>
		/// Groups and buttons pass this check. Tabs and menus are labels without images and give
		/// null.
		/// </summary>
		ERRibbonLblImg GetRibbonCtlAsLblImg(String sID)
		{
			ERRibbonCtl ctl = null;
			ERRibbonLblImg lblimg = null;

			ctl = GetRibbonCtl(sID);
			if (ctl == null)
			{
				return null;
			}

			lblimg = ctl as ERRibbonLblImg;
			if (lblimg == null)
			{
				log.WarnFormat("Control {0} has no image", sID);
				return null;
			}

			return lblimg;
		}
		/// <summary>
		/// Toggle buttons also pass, because ERRibbonTBtn derives from ERRibbonBtn.
		/// </summary>
		ERRibbonBtn GetRibbonCtlAsBtn(String sID)
		{
			ERRibbonCtl ctl = null;
			ERRibbonBtn btn = null;

			ctl = GetRibbonCtl(sID);
			if (ctl == null)
			{
				return null;
			}
			
			btn = ctl as ERRibbonBtn;
			if (btn == null)
			{
				log.WarnFormat("Control {0} is not button", sID);
				return null;
			}
			return btn;
		}
		/// <summary>
		/// Used by the toggle callbacks, so a plain button id gives null and a warning.
		/// </summary>
		ERRibbonTBtn GetRibbonCtlAsTBtn(String sID)
		{
			ERRibbonCtl ctl = null;
			ERRibbonTBtn tbtn = null;

			ctl = GetRibbonCtl(sID);
			if (ctl == null)
			{
				return null;
			}
			
			tbtn = ctl as ERRibbonTBtn;
			if (tbtn == null)
			{
				log.WarnFormat("Control {0} is not toggle button", sID);
				return null;
			}
			return tbtn;
		}

		/// <summary>
		/// A null id becomes "", which GetRibbonCtl rejects, so the label is "".
		/// </summary>
		public string RibbonControl_GetLabel(IRibbonControl control)
        {
            string controlId = control.Id != null ? control.Id : "";

            ERRibbonLbl lbl = GetRibbonCtlAsLbl(controlId);
			if (lbl != null)
			{
				return lbl.caption;
			}
			return "";
		}
		/// <summary>
		/// Returns the tooltip text, or "" when the id does not resolve to a label.
		/// </summary>
		public string RibbonControl_GetScreentip(IRibbonControl control)
        {
            string controlId = control.Id != null ? control.Id : "";

            ERRibbonLbl lbl = GetRibbonCtlAsLbl(controlId);
			if (lbl != null)
			{
				return lbl.tooltip;
			}
			return "";
		}
		public bool RibbonControl_GetVisible(IRibbonControl control)
        {
            string controlId = control.Id != null ? control.Id : "";

            ERRibbonCtl ctl = GetRibbonCtl(controlId);
			// visibleM is a bit mask that is ANDed with the current mode value. A control shows
			// only when its own visible flag is set and its mask shares a bit with the mode. In
			// None mode, which is a zero mask, every control is hidden.
			return (ctl != null && ctl.visible && ((ctl.visibleM & (int)m_curMode) != 0));
		}
		/// <summary>
		/// The mode is not checked here. Hidden controls are already kept off by
		/// RibbonControl_GetVisible.
		/// </summary>
		public bool RibbonControl_GetEnabled(IRibbonControl control)
        {
            string controlId = control.Id != null ? control.Id : "";

            ERRibbonCtl ctl = GetRibbonCtl(controlId);
			return (ctl != null && ctl.enabled);
		}
		public IPictureDisp RibbonControl_GetImage(IRibbonControl control)
        {
            string controlId = control.Id != null ? control.Id : "";

            ERRibbonLblImg lblimg = GetRibbonCtlAsLblImg(controlId);
			if (lblimg != null)
			{
				// Large controls show the 32x32 face and small ones the 16x16 face.
				return (lblimg.Large) ? lblimg.faceLarge : lblimg.faceSmall;
			}
			return null;
		}

        ////////////////////////////////////////////////////////////////// btnX
        public void RibbonButton_OnAction(IRibbonControl control)
        {
            // Ribbon entry point. The id-based overload below does the work.
            RibbonButton_OnAction(control.Id);
        }

        /// <summary>
        /// Dispatches a button click by the control's action. Most actions become non-blocking
        /// commands through ExecMenuCmd, and a few run locally.
        /// </summary>
        void RibbonButton_OnAction(String sControlID)
		{
			ERRibbonBtn btn = GetRibbonCtlAsBtn(sControlID);
			if (btn == null)
			{
				return;
			}

			switch (btn.action)
			{
				case ERMenuEntry.Current:
					// The current-status button (or its Home-tab clone) acts as a shortcut. It
					// replays Disable when a status is active and Enable otherwise, and only while
					// the target button is enabled and the mode is Normal.
					if (sControlID == m_btnCurrentStatus.id ||
						sControlID == m_ctlHM.btnCurrentStatusCLONE.id) // hm tab clone
					{
						if (m_curMode != ERExplorerMenuMode.Normal)
						{
							break;
						}

						if (m_curStatusID != null)
						{
							// Enabled
							if (!m_btnDisable.enabled)
							{
								// Control is disbaled
								break;
							}
							// Replays the click as if Disable had been pressed, which goes on to
							// ExecMenuCmd.
							this.RibbonButton_OnAction(m_btnDisable.id);
						}
						else
						{
							// DIsabled
							if (!m_btnEnable.enabled)
							{
								// Control is disbaled
								break;
							}
							this.RibbonButton_OnAction(m_btnEnable.id);
						}

						return;
					}
					log.Warn(String.Format("unknown control.id({0})", sControlID));
					break;
				case ERMenuEntry.Enable:
					{
                        // If Statuses is null, nothing is sent and the break below is reached.
                        var stats = AddinApp.Instance.Statuses;
                        if (stats != null)
                        {
                            FendeLio.Statuses.StatusStore statusStore = stats;
                            // Enable reactivates the status that the store recorded as disabled,
                            // if that status still exists. Otherwise the wizard is opened.
                            if (!String.IsNullOrEmpty(statusStore.DisabledStatusName) &&
                                statusStore.FindItem(statusStore.DisabledStatusName) != null)
                            {
                                ExecActiveStatusCmd(statusStore.DisabledStatusName, false);
                            }
                            else
                            {
                                // Error. Switch on "Set Status" tab
                                ExecMenuCmd(ERMenuEntry.Wizard);
                            }

                            return;
                        }
					}
					break;
				case ERMenuEntry.LaunchERService:
                    AddinApp.Instance.LaunchERService(true, true);
					break;
                case ERMenuEntry.OpenTemplateFolder:
                    try
                    {
                        // Failures are swallowed here, because OpenTemplateFolder already logs its
                        // own problems.
                        this.OpenTemplateFolder(false);
                    }
                    catch(Exception e)
                    {
                        log.Debug("An exception occured while opening template folder. Ignoring...", e);
                    }                    
                    break;
				// Without a running service connection, help is shown locally instead of through
				// the service.
				case ERMenuEntry.Help:
					if (AddinApp.Instance.ACommState != AddinCommStatus.Running)
					{
						ERUtils.ShowMainHelp(AddinApp.Instance.AppState);
					}
					else
					{
						ExecMenuCmd(btn.action);
					}
					break;
				case ERMenuEntry.About:
					{
						// About goes through the licensing library, which is skipped when that
						// library failed to load.
						if (AddinApp.Instance.AppState != FendeLioAppState.LibError)
						{
							AddinApp.Instance.Lib4Team.ShowAbout();
						}
						break;
					}
				// These entries need no local handling and are sent as they are.
				case ERMenuEntry.Disable:
				case ERMenuEntry.Filters:
				case ERMenuEntry.AddRemoveStatus:
				case ERMenuEntry.Options:
				case ERMenuEntry.EditSchedules:
				case ERMenuEntry.Wizard:
					ExecMenuCmd(btn.action);
					break;
				case ERMenuEntry.ShowDebug:
					this.OnDebug();
					break;
				default:
					log.Warn(String.Format("unknown action({0})", btn.action));
					break;
			}
		}
		/// <summary>
		/// Dispatches a toggle click. Status toggles send the active-status command,
		/// auto-forwarding sends a menu command, and the control is then invalidated.
		/// </summary>
		public void RibbonToggleButton_OnAction(IRibbonControl control, bool pressed)
		{
			string controlId = control.Id != null ? control.Id : "";
			ERRibbonTBtn tbtn = GetRibbonCtlAsTBtn(controlId);
			if (tbtn == null)
			{
				return;
			}

			switch (tbtn.action)
			{
				case ERMenuEntry.Standard:
				case ERMenuEntry.UsrStatus:
					// A toggle without a tag, such as the split button's face before a status is
					// picked, cannot name a status and is ignored.
					if (String.IsNullOrEmpty(tbtn.tag))
					{
						log.Warn(String.Format("tag is empty for status toggle button({0})", tbtn.id));
						return;
					}
					// This passes the button's stored pressed state, not the pressed argument from
					// the ribbon.
					this.ExecActiveStatusCmd(tbtn.tag, tbtn.pressed);
					break;
				case ERMenuEntry.EnableAutoForwarding:
					// ExecMenuCmd works out the new value itself and may show a warning first.
					ExecMenuCmd(tbtn.action);
					break;
				default:
					log.Warn(String.Format("unknown action({0})", tbtn.action));
					return;
			}

			// Invalidate() - да, какое-то значение вернет обратно, но каждый раз надо дергать коммандер
			InvalidateControl(tbtn);
		}
		/// <summary>
		/// Sends a menu command to the service without blocking. Auto-forwarding carries the
		/// inverted flag as data and may be cancelled by the user, and Disable is sent as its own
		/// server command.
		/// </summary>
		void ExecMenuCmd(ERMenuEntry entry)
		{
			Object data = null;
			if (entry == ERMenuEntry.EnableAutoForwarding)
			{
				// The value sent is the opposite of the current state. The user's cancel in the
				// warning dialog stops the command.
				data = !this.AutoFwd;

                // Showing warning about autoforwarding
                if (AddinApp.Instance.Settings != null
                    && AddinApp.Instance.Settings.CanAutoFwdBeEnabled == true
                    && WarningMessageBox.ShowAutofwdWarning(AddinApp.Instance.Settings, (bool)data) == false)
                {
                    log.DebugFormat("The user canceled enable/disable autoforwarding");
                    return;
                }
			}

			// Disabling is sent to the service as its own command. The ribbon changes only when
			// the resulting status change comes back.
			if (entry == ERMenuEntry.Disable)
			{
				// Disable handled by server not by us
				AddinApp.Instance.ACommManager.ExecCmdNonBlock(new ACServer_DisablingStatus());
				return;
			}

			// Асинхронное действие
			AddinApp.Instance.ACommManager.ExecCmdNonBlock(new ACNotifyAll_MenuItemClicked(entry, data));
		}
		/// <summary>
		/// Sends the clicked status name and whether it was pressed before the click. The service
		/// decides what changes, and the ribbon is updated when the resulting status change is
		/// applied.
		/// </summary>
		void ExecActiveStatusCmd(String sStatusName, bool bCurrentlyChecked)
		{
			log.DebugFormat("+++ Status button ({0}) has been CLICKED", sStatusName);
			AddinApp ad = AddinApp.Instance;

			// ASYNC!
			ad.ACommManager.ExecCmdNonBlock(new ACServer_ActiveStatusItemChanging(sStatusName, bCurrentlyChecked));
		}
		/// <summary>
		/// Unknown or non-toggle ids read as not pressed.
		/// </summary>
		public bool RibbonToggleButton_GetPressed(IRibbonControl control)
        {
            string controlId = control.Id != null ? control.Id : "";

            ERRibbonTBtn tbtn = GetRibbonCtlAsTBtn(controlId);
			return (tbtn != null) ? tbtn.pressed : false;
		}
		/// <summary>
		/// Builds the XML for the two dynamic menus. "More" lists the visible user statuses from
		/// position 10 on, and the Home menu lists all of them under their ".HM" ids. Any other id
		/// gives "".
		/// </summary>
		public string RibbonDynamicMenu_GetContent(IRibbonControl control)
		{
			string controlId = control.Id != null ? control.Id : ""; 
            String sContent = "";
			if (controlId != m_dmnuUsrStatusMore.id
				&&  
				controlId != m_ctlHM.dmnuUsrStatus.id)
			{
				log.WarnFormat("unknown control({0})", controlId);
				return "";
			}

			if (m_tbtnsUsrStatuses.Count > 0)
			{
				// Visible ids are collected in list order. Because visible buttons are numbered
				// first, their ids run tbtnUsrStatus0 upward.
				List<String> visIds = new List<String>(m_tbtnsUsrStatuses.Count);
				for (int i = 0; i < m_tbtnsUsrStatuses.Count; ++i)
				{
					if (m_tbtnsUsrStatuses[i].visible)
					{
						visIds.Add(m_tbtnsUsrStatuses[i].id);
					}
				}
				int startPos = 0;
				string suffix = "";
				if (controlId == m_dmnuUsrStatusMore.id)
				{
					// The "More" menu lists the visible statuses from position 10 on. The
					// split-button menu already shows the first ones in its fixed slots.
					startPos = 10;
				}
				else if (controlId == m_ctlHM.dmnuUsrStatus.id)
                { 
					startPos = 0;
					// The Home-tab menu lists every visible status, using the ".HM" clone ids that
					// m_tbtnsUsrStatuses_UpdateIds registers.
					suffix = ".HM";
                }
                else
                {
					log.Assert(false, "2263");
                }

				// For example, with 13 visible statuses "More" lists positions 10 to 12, and the
				// Home menu lists all 13.
				for (int i = startPos; i < visIds.Count; ++i)
				{
					sContent += String.Format("<toggleButton id         = \"{0}\"                             getPressed = \"RibbonToggleButton_GetPressed\"   onAction   = \"RibbonToggleButton_OnAction\"     getLabel   = \"RibbonControl_GetLabel\"          getImage   = \"RibbonControl_GetImage\"          getEnabled = \"RibbonControl_GetEnabled\"        getVisible = \"RibbonControl_GetVisible\"   />\n",
						visIds[i] + suffix
					);

				}
			}
			// Dynamic menu content has to be a standalone customUI menu element that carries its
			// own namespace.
			return String.Format("<menu xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\">\n{0}</menu>", sContent);
		}

		/// <summary>
		/// Invalidating any control also refreshes its original and every clone, because they share
		/// state. A control with no entry in the clone map is invalidated alone.
		/// </summary>
		private void InvalidateControl(ERRibbonCtl ctl)
		{
			if (m_ribbonUI == null)
			{ 
				return;
			}

            // A control with no original is treated as its own root.
            ERRibbonCtl ctl_Original = ctl.GetOriginal();
            List<ERRibbonCtl> ctl_clone_list = null;

            // Поиск оригинального контрола
            if (ctl_Original == null)
            {
                ctl_Original = ctl;
            }
            else
            {
                // Walks up to the root original, because the clone map is keyed by root ids only.
                while (ctl_Original.GetOriginal() != null)
                {
                    ctl_Original = ctl_Original.GetOriginal();
                }
            }
            // With no clone list, only the control itself is refreshed. The assert expects this
            // only for originals.
            if (!m_mapID2CloneCtls.TryGetValue(ctl_Original.id, out ctl_clone_list) || ctl_clone_list == null || ctl_clone_list.Count == 0)
            {
                log.Assert(ctl.GetOriginal() == null, "ctl.GetOriginal() == null (m_mapID2CloneCtls has no clone list for ctlOriginal.id = " + ctl_Original.id + ")");
                ctl_Original = ctl;
                ctl_clone_list = null;
            }

			// The root is refreshed first, then each clone, so both the tab copy and the Home copy
			// redraw.
			m_ribbonUI.InvalidateControl(ctl_Original.id);
            if (ctl_clone_list != null)
            {
                foreach (ERRibbonCtl clone in ctl_clone_list)
                {
                    m_ribbonUI.InvalidateControl(clone.id);
                }
            }
		}
		/// <summary>
		/// Invalidates an id that may have no control object, such as an empty reserved slot.
		/// </summary>
		private void InvalidateUnwrappedControl(string id)
		{
			if (m_ribbonUI != null)
			{
				m_ribbonUI.InvalidateControl(id);
			}
		}
		/// <summary>
		/// Makes the ribbon call every callback again. It does nothing before Ribbon_OnLoad.
		/// </summary>
		private void Invalidate()
		{
			if (m_ribbonUI != null)
			{
				m_ribbonUI.Invalidate();
				log.Info("Ribbon invalidated");
			}
		}

		/// <summary>
		/// Sends the debug entry through the usual menu command path.
		/// </summary>
		private void OnDebug()
		{
			ExecMenuCmd(ERMenuEntry.ShowDebug);
		}

		/// <summary>
		/// Derives from AxHost only to reach its protected static picture conversion helpers. It is
		/// never instantiated.
		/// </summary>
		internal class PictureConverter : AxHost
		{
			/// <summary>
			/// Private, so the class cannot be created. The base call exists only to satisfy
			/// AxHost.
			/// </summary>
			private PictureConverter() 
				: base(string.Empty)
			{
			}

			/// <summary>
			/// Uses AxHost's protected helper, and falls back to PictureDisp when that helper
			/// throws NotImplementedException.
			/// </summary>
			public static IPictureDisp ImageToPictureDisp(Image image)
			{
				try { return (IPictureDisp)GetIPictureDispFromPicture(image); }
				catch (NotImplementedException) { return new PictureDisp(image); } // Mono
			}
			public static IPictureDisp IconToPictureDisp(Icon icon)
			{
				// The icon is turned into a bitmap before conversion.
				return ImageToPictureDisp(icon.ToBitmap());
			}
            public static IPictureDisp IconToPictureDisp(Icon icon, int width, int height)
            {
                Icon newIcon = icon;
                // The icon is re-sized only when its size differs. For example, a 32x32 icon asked
                // for at 16x16 is rebuilt, and one asked for at 32x32 is used as is.
                if (icon.Width != width || icon.Height != height)
                {
                    newIcon = new Icon(icon, width, height);
                }

                return IconToPictureDisp(newIcon);
            }

			/// <summary>
			/// Reverse conversion through the protected AxHost helper.
			/// </summary>
			public static Image PictureDispToImage(IPictureDisp picture) 
			{ 
				return GetPictureFromIPicture(picture);
			}
		}

		/// <summary>
		/// Kinds of ribbon control. Each model class reports its kind through ControlType.
		/// </summary>
		enum RibbonCtlType
		{
			Control,
			Label,
			Tab,
			Group,
			Button,
			ToggleButton,
			SplitButton,
			Menu,
			DynamicMenu,
		}
		#region Control classes
		/// <summary>
		/// Base model for one ribbon control. The ribbon callbacks look it up by id and read its
		/// state. A control built with an original is a clone: it has its own id and Large flag but
		/// shares all other state with the original.
		/// </summary>
		class ERRibbonCtl
		{
			/// <summary>
			/// Non-null only for clones. Every shared property reads and writes through it.
			/// </summary>
			protected ERRibbonCtl m_original = null;

			public ERRibbonCtl()
			{
			}
			/// <summary>
			/// A clone sets only its id and original. Its own shared fields keep their defaults and
			/// are not read while the original is set.
			/// </summary>
			public ERRibbonCtl(ERRibbonCtl original, string sNewID)
			{
				m_id = sNewID;
				m_original = original;
			}
            /// <summary>
            /// True exactly when an original was passed to the constructor.
            /// </summary>
            public bool IsClone()
            {
                return m_original != null;
            }
            /// <summary>
            /// Returns the direct original only. Callers walk the chain to reach the root.
            /// </summary>
            public ERRibbonCtl GetOriginal()
            {
                return m_original;
            }
			public virtual RibbonCtlType ControlType()
			{
				return RibbonCtlType.Control;
			}

			// Props
			public string id
			{
				// The id is never shared, which lets an original and its clone be registered under
				// different keys.
				get
				{
					return m_id;
				}
				set
				{
					m_id = value;
				}
			}
			/// <summary>
			/// Clones keep no state of their own. Every shared property reads and writes the
			/// original, so setting visible, enabled, tag, caption, faces, action or pressed on an
			/// ".HM" clone changes the tab button too. The same holds the other way round.
			/// </summary>
			public int visibleM
			{
				get
				{
					if (m_original != null)
					{
						// Reads the original's field directly rather than its property.
						return m_original.m_visibleM;
					}
					return m_visibleM;
				}
				set
				{
					if (m_original == null)
					{
						m_visibleM = value;
						return;
					}
					m_original.visibleM = value;
				}
			}
			public bool visible
			{
				get
				{
					if (m_original != null)
					{
						return m_original.m_visible;
					}
					return m_visible;
				}
				set
				{
					if (m_original == null)
					{
						m_visible = value;
						return;
					}
					m_original.visible = value;
				}
			}
			public bool enabled
			{
				get
				{
					if (m_original != null)
					{
						return m_original.m_enabled;
					}
					return m_enabled;
				}
				set
				{
					if (m_original == null)
					{
						m_enabled = value;
						return;
					}
					m_original.enabled = value;
				}
			}
			public string tag
			{
				get
				{
					if (m_original != null)
					{
						// Reads through the original's property, so it also follows a longer clone
						// chain.
						return m_original.tag;
					}
					return m_tag;
				}
				set
				{
					if (m_original == null)
					{
						m_tag = value;
						return;
					}
					m_original.tag = value;
				}
			}

			// Fields
			private string	m_id;
			private int		m_visibleM;
			/// <summary>
			/// Controls start visible and enabled unless set otherwise.
			/// </summary>
			private bool	m_visible = true;
			private bool	m_enabled = true;
			private string	m_tag;
		}
		/// <summary>
		/// A control with a caption and a tooltip, both shared with the original when it is a
		/// clone.
		/// </summary>
		class ERRibbonLbl : ERRibbonCtl
		{
			public ERRibbonLbl()
				: base()
			{
			}
			public ERRibbonLbl(ERRibbonLbl original, string sNewID)
				: base(original, sNewID)
			{
			}
			/// <summary>
			/// Hides the base GetOriginal with a typed result. The constructor only accepts an
			/// ERRibbonLbl original, so the cast holds.
			/// </summary>
			public ERRibbonLbl GetOriginal()
            {
				if (m_original != null)
                {
					return (ERRibbonLbl)m_original;
				}
				return null;
			}

			public override RibbonCtlType ControlType()
			{
				return RibbonCtlType.Label;
			}

			// Props
			public string caption
			{
				get
				{
					if (m_original != null)
					{
						// A clone always returns the original's caption.
						return GetOriginal().caption;
					}
					return m_caption;
				}
				set
				{
					if (m_original == null)
					{
						m_caption = value;
						return;
					}
					GetOriginal().caption = value;
				}
			}
			public string tooltip
			{
				get
				{
					if (m_original != null)
					{
						return GetOriginal().tooltip;
					}
					return m_tooltip;
				}
				set
				{
					if (m_original == null)
					{
						m_tooltip = value;
						return;
					}
					GetOriginal().tooltip = value;
				}
			}

			// Fields
			private string m_caption;
			private string m_tooltip;
		}
		/// <summary>
		/// Adds shared small and large faces and a per-control Large flag.
		/// </summary>
		class ERRibbonLblImg : ERRibbonLbl
		{
			public ERRibbonLblImg()
				: base()
			{
			}
			public ERRibbonLblImg(ERRibbonLblImg original, string sNewID)
				: base(original, sNewID)
			{
			}
			public override RibbonCtlType ControlType()
			{
				return RibbonCtlType.Label;
			}
			/// <summary>
			/// Typed original, matching the constructor's parameter type.
			/// </summary>
			public ERRibbonLblImg GetOriginal()
            {
				if (m_original != null)
				{
					return (ERRibbonLblImg)m_original;
				}
				return null;
			}
			// Props
			public IPictureDisp faceSmall
			{
				get
				{
					if (m_original != null)
					{
						// Shared face, so setting it on either copy changes both.
						return GetOriginal().faceSmall;
					}
					return m_faceSmall;
				}
				set
				{
					if (m_original == null)
					{
						m_faceSmall = value;
						return;
					}
					GetOriginal().faceSmall = value;
				}
			}
			public IPictureDisp faceLarge
			{
				get
				{
					if (m_original != null)
					{
						return GetOriginal().faceLarge;
					}
					return m_faceLarge;
				}
				set
				{
					if (m_original == null)
					{
						m_faceLarge = value;
						return;
					}
					GetOriginal().faceLarge = value;
				}
			}
			public void SetFace(Icon oIcon)
			{
				// Builds both faces from one icon, at 16x16 and 32x32. A null icon clears both
				// faces.
				this.faceSmall = (oIcon == null) ? null : PictureConverter.IconToPictureDisp(oIcon, 16, 16);
				this.faceLarge = (oIcon == null) ? null : PictureConverter.IconToPictureDisp(oIcon, 32, 32);
			}
			/// <summary>
			/// Large is per control, not shared with the original. This lets a Home-tab clone show
			/// the 16x16 face while the tab button shows the 32x32 face.
			/// </summary>
			public bool Large
			{
				get
				{
					return m_large;
				}
				set
				{
					m_large = value;
				}
			}

			// Fields
			private IPictureDisp m_faceSmall;
			private IPictureDisp m_faceLarge;
			private bool m_large = true;
		}
		/// <summary>
		/// The custom tab carries only a caption.
		/// </summary>
		class ERRibbonTab : ERRibbonLbl
		{
			public override RibbonCtlType ControlType()
			{
				return RibbonCtlType.Tab;
			}
		}
		/// <summary>
		/// A group has a caption and faces but no original constructor, so groups are never cloned.
		/// </summary>
		class ERRibbonGrp : ERRibbonLblImg
		{
			public override RibbonCtlType ControlType()
			{
				return RibbonCtlType.Group;
			}
		}
		/// <summary>
		/// A push button whose click action is shared with its clone.
		/// </summary>
		class ERRibbonBtn : ERRibbonLblImg
		{
			public ERRibbonBtn()
				: base()
			{
			}
			public ERRibbonBtn(ERRibbonBtn original, string sNewID)
				: base(original, sNewID)
			{
			}
			public override RibbonCtlType ControlType()
			{
				return RibbonCtlType.Button;
			}
			public ERRibbonBtn GetOriginal()
            {
				if (m_original != null)
				{
					return (ERRibbonBtn)m_original;
				}
				return null;
			}

			// Props
            public ERMenuEntry action
			{
				// A clone's action is its original's, so the ".HM" copy dispatches the same entry.
				get
				{
					if (m_original != null)
					{
						return GetOriginal().action;
					}
					return m_action;
				}
				set
				{
					if (m_original == null)
					{
						m_action = value;
						return;
					}
					GetOriginal().action = value;
				}
			}

			// Fields
			private ERMenuEntry m_action;
		}
		/// <summary>
		/// A toggle button whose pressed state is shared with its clone.
		/// </summary>
		class ERRibbonTBtn : ERRibbonBtn
		{
			public ERRibbonTBtn()
				: base()
			{
			}
			public ERRibbonTBtn(ERRibbonTBtn original, string sNewID)
				: base(original, sNewID)
			{
			}
			public override RibbonCtlType ControlType()
			{
				return RibbonCtlType.ToggleButton;
			}
			public ERRibbonTBtn GetOriginal()
            {
				if (m_original != null)
				{
					return (ERRibbonTBtn)m_original;
				}
				return null;
			}

			// Props
			public bool pressed
			{
				// Reading a clone returns the original's pressed state.
				get
				{
					if (m_original != null)
					{
						return GetOriginal().pressed;
					}
					return m_pressed;
				}
				set
				{
					if (m_original == null)
					{
						m_pressed = value;
						return;
					}
					GetOriginal().pressed = value;
				}
			}

			// Fields
			private bool m_pressed;
		}
		/// <summary>
		/// A split button has no caption or image of its own, so label and image requests for it
		/// give empty results.
		/// </summary>
		class ERRibbonStbtn : ERRibbonCtl
		{
			public override RibbonCtlType ControlType()
			{
				return RibbonCtlType.SplitButton;
			}
		}
		/// <summary>
		/// A static menu with a caption.
		/// </summary>
		class ERRibbonMenu : ERRibbonLbl
		{
			public override RibbonCtlType ControlType()
			{
				return RibbonCtlType.Menu;
			}
		}
		/// <summary>
		/// A dynamic menu whose content comes from RibbonDynamicMenu_GetContent.
		/// </summary>
		class ERRibbonDmenu : ERRibbonLbl
		{
			public override RibbonCtlType ControlType()
			{
				return RibbonCtlType.DynamicMenu;
			}
        }
        /// <summary>
        /// Holds the controls of the Home mail tab group, most of which are clones of the tab's
        /// controls.
        /// </summary>
        class ERRibbonSeparate
        {
            /// <summary>
            /// A new split button for the Home group, not a clone.
            /// </summary>
            public ERRibbonStbtn sbtnCurrentStatus;
            public ERRibbonBtn btnCurrentStatusCLONE;
            public ERRibbonCtl mnuCurrentStatus;
            public ERRibbonBtn btnLauchERServiceCLONE;
            public ERRibbonMenu mnuStdStatus;
            public ERRibbonTBtn tbtnFromCalendarCLONE;
			public ERRibbonTBtn tbtnFromSkypeCLONE;
			public ERRibbonTBtn tbtnFromScheduleCLONE;
			public ERRibbonTBtn tbtnFreeCLONE;
            public ERRibbonTBtn tbtnWorkingElsewhereCLONE;
            public ERRibbonTBtn tbtnTentativeCLONE;
            public ERRibbonTBtn tbtnBusyCLONE;
            public ERRibbonTBtn tbtnOutOfOfficeCLONE;
            public ERRibbonTBtn tbtnVacationCLONE;
            public ERRibbonTBtn tbtnMeetingCLONE;
            /// <summary>
            /// A new dynamic menu, not a clone. Its enabled state follows the user split button's
            /// visibility.
            /// </summary>
            public ERRibbonDmenu dmnuUsrStatus;
            public ERRibbonBtn btnEnableCLONE;
            public ERRibbonBtn btnDisableCLONE;
            public ERRibbonTBtn tbtnAutoForwardingCLONE;
            public ERRibbonBtn btnWizardCLONE;
            public ERRibbonBtn btnEditSchedulesCLONE;
            public ERRibbonBtn btnOpenFolderCLONE;
            public ERRibbonBtn btnAddRemoveCLONE;
            public ERRibbonBtn btnFiltersCLONE;
            public ERRibbonBtn btnOptionsCLONE;
            public ERRibbonBtn btnHelpCLONE;
            public ERRibbonBtn btnAboutCLONE;
        }
		#endregion
	}
	#endregion
}
