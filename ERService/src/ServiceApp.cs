/*
 * Runs the tray-resident service process. The constructor creates the core application with this
 * object as its notification sink, builds the tray icon and three status providers on one shared
 * polling timer, starts the add-in communication manager, then blocks in the WinForms message
 * loop. Notifications from the core and from the connected client arrive on other threads and are
 * queued onto the UI thread through STAInvoker before they touch forms or the tray. Modal dialogs
 * open one at a time and are tracked in m_nActiveForm and m_oActiveForm; a request for another
 * form activates the open one instead. Terminate tears everything down and ends the process,
 * optionally starting a new copy of the executable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Timers;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using ERService.Gui;

using FendeLio;
using FendeLio.Logging;
using FendeLio.Launcher;
using FendeLio.Settings;
using FendeLio.Statuses;
using FendeLio.Schedules;
using FendeLio.Gui;
using FendeLio.AddinComm;
using FendeLio.AddinComm.Messages;
using FendeLio.Application;
using FendeLio.RegDb;


namespace ERService
{
    class ServiceApp : IERCoreAppNotifications, IServerNotifications
    {
        private const string dbgMODULENAME = "ServiceApp";

        /// <summary>
        /// Any (-1) is only passed as a wildcard to ShowServiceAppForm_CanShow when no specific
        /// form is wanted. None (0) in m_nActiveForm means no modal form is being tracked.
        /// </summary>
        internal enum EServiceAppForm { Any = -1, None = 0, Filters, ManageStatus, Options, Accounts, FormWizardSetup, FormEditSchedules }

        public enum ExitReasonEnum { Normal, AlreadyRunning }

        public ExitReasonEnum ExitReason = ExitReasonEnum.Normal; 

        const string KEY_RULE_AUTOSTATUS_ON = "AutoStatus.ON";
        /// <summary>
        /// Set in the constructor before anything else, so callbacks that go through Instance, such
        /// as the restart queued in SH_ClientDisconnected, find this object.
        /// </summary>
        static ServiceApp m_instance;
        public static ServiceApp Instance { get { return m_instance;} }
        private SystrayComponent systrayComp;
        private ERLogger log;
        /// <summary>
        /// This field and m_nActiveForm describe the single modal form opened through
        /// ShowServiceAppForm_ShowDialog. They are set just before ShowDialog and cleared after it
        /// returns, so they are non-None only while that dialog is open.
        /// </summary>
        private Form m_oActiveForm;
        private EServiceAppForm m_nActiveForm;
        /// <summary>
        /// Non-null only while a launch started by LaunchOutlook is pending. It is cleared on
        /// failure, by LaunchCompleted, or by SH_ClientConnected, and LaunchOutlook starts nothing
        /// while it is set.
        /// </summary>
        private FendeLio.Launcher.Launcher launcher;
        private PollingServiceTimer m_timer;
        private SkypeStatusProvider m_SkypeStatus;
        private ScheduleStatusProvider m_ScheduleStatus;
        private RuleStatusSwitcher m_RuleStatusSwitcher;
        /// <summary>
        /// The handler delegate is created once in the constructor, and that one instance is used
        /// for both += and -= on SettingsAlteredEvent in OnAppStateChanged.
        /// </summary>
        private SettingsAltered delSettingsAltered;
        /// <summary>
        /// Ensures the free/busy migration question is started at most once per process, even if
        /// the state returns to Normal several times.
        /// </summary>
        private bool freebusyMigrationQuestion = false;
        private PickFolder4Team.PickFolderLibER m_libPickFolder = null;


        internal ServiceApp()
        {
            // Published first so that notifications raised during the rest of construction can
            // already reach this object through Instance.
            m_instance = this;
            log = new ERLogger(typeof(ServiceApp));

            // The core application is created before anything else reads FendeLioApp.Instance
            // (settings, statuses, the comm manager) below.
            FendeLioApp.CreateClientApplication(this);
            delSettingsAltered = SettingsAltered;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);


            // Must run before any STAInvoker.Instance.BeginInvoke call. Every notification handler
            // below relies on it to get back onto this thread.
            STAInvoker.Initialize();
            systrayComp = new SystrayComponent(FendeLioApp.Instance.Settings, FendeLioApp.Instance.Statuses);
            // Subscribing to the menu's end-session event lets SessionEnding save settings when
            // Windows logs off or shuts down.
            ContextMenuStripWithEndSession contextMenu = systrayComp.GetNormalMenu();
            contextMenu.EndSessionEvent += SessionEnding;

            // One timer with a 60 000 ms period (60 * 1000) drives all three providers. The
            // priority argument given to each provider ranks them on that shared timer.
            m_timer = new PollingServiceTimer(60 * 1000);
            m_SkypeStatus = new SkypeStatusProvider(FendeLioApp.Instance.ACommManager, m_timer, EPollingServicePriority.NORMAL);
            m_ScheduleStatus = new ScheduleStatusProvider(FendeLioApp.Instance.ACommManager, m_timer, EPollingServicePriority.LOW);
            // The rule switcher also receives the schedule provider and the tray component, so its
            // runs can involve schedule-based statuses and the tray display.
            m_RuleStatusSwitcher = new RuleStatusSwitcher(m_timer, EPollingServicePriority.LOWEST, m_ScheduleStatus, systrayComp);

            // Only the wait cursor is shown here. ConfigureUserInterface later calls
            // FormProgress.Instance.Stop once it has decided which tray mode to use.
            FormProgress.Instance.StartWaitCursorOnly();
            FendeLioApp.Instance.StartAddinCommManager();

            m_libPickFolder = new PickFolder4Team.PickFolderLibER("EmailResponder", "EN", "*_PickFolder4Team.ini", true);

            // With no main form, Application.Run keeps processing messages on this thread until
            // Application.Exit is called, so this constructor does not return before then.
            Application.Run();
        }

        internal PickFolder4Team.PickFolderLibER PickFolderLib
        {
            get { return m_libPickFolder; }
        }
        


        /// <summary>
        /// Synchronized locks this instance for the call. The call only logs and queues the real
        /// work, so the lock covers just that queueing, not the UI changes.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        void ConfigureUserInterface()
        {
            log.DebugFormat("Configuring user interface (AppState={0}, ACommState={1})...", FendeLioApp.Instance.AppState.ToString(), FendeLioApp.Instance.ACommState.ToString());

            // The branches run on the UI thread and are tested in order, so the first matching
            // state wins. A fully ready application gets the normal menu. Known fatal states
            // disable the tray with a matching tooltip and a reduced menu. Terminating returns
            // early and leaves the progress indicator as it is. Add-in loading is tested before
            // the generic "server up but not Normal" case, and anything else falls to the
            // unknown-problem tooltip.
            STAInvoker.Instance.BeginInvoke(new STAInvoker.SimpleDelegate(delegate {
                if (FendeLioApp.Instance.IsFullyReady()) {
                    systrayComp.SetMenuMode(Gui.MenuMode.Normal);
                    systrayComp.ChangeCurrentStatus(FendeLioApp.Instance.Statuses.ActiveStatus);
                }
                else if (FendeLioApp.Instance.AppState == FendeLioAppState.FatalError_Init1) {
                    systrayComp.Disable(FendeLio.Globals.Lang["LID_DISABLED_TT_LIB4TEAM_ERROR"]);
                    systrayComp.SetMenuMode(MenuMode.HelpExit);
                }
                else if (FendeLioApp.Instance.AppState == FendeLioAppState.FatalError) {
                    systrayComp.Disable(FendeLio.Globals.Lang["LID_DISABLED_TT_TRIAL_OVER"]);
                    systrayComp.SetMenuMode(MenuMode.HelpAboutExit);
                }
                else if (FendeLioApp.Instance.AppState == FendeLioAppState.UnrecoverableFailure) {
                    systrayComp.Disable(FendeLio.Globals.Lang["LID_DISABLED_TT_FATAL_ERROR"]);
                    systrayComp.SetMenuMode(MenuMode.HelpExit);
                }
                else if (FendeLioApp.Instance.AppState == FendeLioAppState.Terminating) {
                    return;
                }
                else if (FendeLioApp.Instance.ACommState == AddinCommStatus.WaitingforClient && FendeLioApp.Instance.AppState == FendeLioAppState.NotConfigured)
                {
                    systrayComp.Disable(FendeLio.Globals.Lang["LID_DISABLED_TT_ADDIN_LOADING"]);
                    systrayComp.SetMenuMode(MenuMode.HelpExit);
                }
                else if (FendeLioApp.Instance.IsAddinCommServerUp() && FendeLioApp.Instance.AppState != FendeLioAppState.Normal)
                {
                    systrayComp.Disable(FendeLio.Globals.Lang["LID_DISABLED_TT_NO_ADDIN"]);
                    systrayComp.SetMenuMode(MenuMode.LaunchOutlook);
                    WinApi.CurrentThread_CloseVisibleWindows();
                }
                else {
                    systrayComp.Disable(FendeLio.Globals.Lang["LID_DISABLED_TT_UNKNOWN_PROBLEM"]);
                    systrayComp.SetMenuMode(MenuMode.HelpExit);
                }

                FormProgress.Instance.Stop();
            }));
        }


        /// <summary>
        /// Passes page -1, which means the Options form opens without a specific page being
        /// selected.
        /// </summary>
        internal void ShowServiceAppForm( EServiceAppForm nForm) {
            ShowServiceAppForm(nForm, -1);
        }

        internal void ShowServiceAppForm( EServiceAppForm nForm, int page) {
            string sLoadingDialogText = null;

            // CanShow runs with bSilent false and bActivate true, so a refused request still
            // brings the blocking window to the front.
            if (!ShowServiceAppForm_CanShow(nForm, page, false, true))
                return;


            // The first switch only chooses the progress text. FormWizardSetup and
            // FormEditSchedules leave it null, so the progress indicator is stopped rather than
            // started for them.
            switch(nForm) {
            case EServiceAppForm.Filters:
                sLoadingDialogText = FendeLio.Globals.Lang["LID_ServiceRes_LoadingDialog_Filters"];
                break;
            case EServiceAppForm.ManageStatus:
                sLoadingDialogText = FendeLio.Globals.Lang["LID_ServiceRes_LoadingDialog_Statuses"];
                break;
            case EServiceAppForm.Options:
                sLoadingDialogText = FendeLio.Globals.Lang["LID_ServiceRes_LoadingDialog_Options"];
                break;
            case EServiceAppForm.Accounts:
                sLoadingDialogText = FendeLio.Globals.Lang["LID_ServiceRes_LoadingDialog_Accounts"];

                throw new NotSupportedException("Accounts form is not supported in this release");

            case EServiceAppForm.FormWizardSetup:
            case EServiceAppForm.FormEditSchedules:
                break;

            default:
                Globals.logAssert(false, "ServiceApp.ShowServiceAppForm", "201");
                return;
            }

            if(sLoadingDialogText != null)
                FormProgress.Instance.Start(sLoadingDialogText);
            else
                FormProgress.Instance.Stop();

            switch(nForm) {
            case EServiceAppForm.Filters:
                m_oActiveForm = new FormFilters(FendeLioApp.Instance.Settings);
                break;

            case EServiceAppForm.ManageStatus:
                m_oActiveForm = new FormManageStatus();
                break;

            case EServiceAppForm.Options:
                m_oActiveForm = new FormOptions(FendeLioApp.Instance.Settings);
                // Only a page index of 0 or more is applied. For example, SH_MenuItemClicked
                // passes 0 to open the first page.
                if(page >= 0) ((FormOptions)m_oActiveForm).ShowPage(page);
                break;

            case EServiceAppForm.Accounts:
                throw new NotSupportedException("Accounts form is not supported in this release");

            case EServiceAppForm.FormWizardSetup:
                m_oActiveForm = new FormWizardSetup(FormWizardSetup.Mode.Startup, null);
                break;

            case EServiceAppForm.FormEditSchedules:
                m_oActiveForm = new FormEditSchedules();
                break;

            default:
                Globals.logAssert(false, "ServiceApp.ShowServiceAppForm", "201");
                return;
            }

            // This call blocks until the dialog closes, so code after a ShowServiceAppForm call
            // runs only once the user is done with the form.
            ShowServiceAppForm_ShowDialog(m_oActiveForm, nForm);
        }




        /// <summary>
        /// проверяет возможность открыть форму (вызывающий надеется на положительный отве)
        /// отвечает отрицательно если 
        ///     открыта FormSplashScreen или
        ///     открыта форма другого типа
        /// вызывает ShowServiceAppForm_CanShow_OnAnotherFormVisible для отрицательных ответов
        /// еслли форма nForm уже открыта, то активирует её (или дочернюю)
        /// </summary>
        bool ShowServiceAppForm_CanShow( EServiceAppForm nForm, int page, bool bSilent, bool bActivate) {
            // None is not a form that can be shown, so asking for it is logged as an assertion and
            // refused.
            if (nForm == EServiceAppForm.None) {
                Globals.logAssert(false, "ServiceApp.ShowServiceAppForm_CanShow", "164");
                return false;
            }

            // The splash screen and the disable-schedule prompt are separate modal windows not
            // tracked in m_nActiveForm. While either exists, every request is refused and that
            // window is activated instead.
            if(FormSplashScreen.Instance != null) {
                if(bActivate) ShowServiceAppForm_ActivateForm(FormSplashScreen.Instance);
                if(!bSilent) ShowServiceAppForm_CanShow_OnAnotherFormVisible(FormSplashScreen.Instance);
                return false;
            }
            if(FormDisableSchedule.Instance != null) {
                if(bActivate) ShowServiceAppForm_ActivateForm(FormDisableSchedule.Instance);
                if(!bSilent) ShowServiceAppForm_CanShow_OnAnotherFormVisible(FormDisableSchedule.Instance);
                return false;
            }

            // This is the only path that returns true: no splash, no disable prompt and no tracked
            // form.
            if(m_nActiveForm == EServiceAppForm.None) {
                return true;
            }

            // When the tracked form is refused, it is activated. If the same Options form is
            // requested again with page 2, it switches to page 2 and is activated, and no second
            // activation follows because the types match. A request of a different type, including
            // Any, activates it again through OnAnotherFormVisible.
            if(bActivate) {
                if (m_nActiveForm == nForm && m_nActiveForm == EServiceAppForm.Options && page >= 0) {
                    FormOptions frm = m_oActiveForm as FormOptions;
                    if (frm != null) frm.ShowPage(page);
                }
                ShowServiceAppForm_ActivateForm(m_oActiveForm);
            }
            if(!bSilent && m_nActiveForm != nForm)
                ShowServiceAppForm_CanShow_OnAnotherFormVisible(m_oActiveForm);

            return false;
        }

        void ShowServiceAppForm_CanShow_OnAnotherFormVisible(Form frmAnother) {
            ShowServiceAppForm_ActivateForm(frmAnother);
        }

        /// <summary>
        /// Activation goes down the ownership chain to the first modal owned form at each level, so
        /// the user lands on the innermost dialog. If a form has owned forms but none of them is
        /// modal, the form itself is activated.
        /// </summary>
        void ShowServiceAppForm_ActivateForm(Form frm) {
            if(frm.OwnedForms.GetLength(0) == 0) {
                frm.Activate();
                return;
            }
            foreach (Form frmOwned in frm.OwnedForms) {
                if (frmOwned.Modal) {
                    ShowServiceAppForm_ActivateForm(frmOwned);
                    return;
                }
            }
            frm.Activate();
        }



        /// <summary>
        /// Запускает для формы ShowDialog(); (с перехватом системы, управляющей
        /// разблокировкой менеджера расписаний)
        /// </summary>
        DialogResult ShowServiceAppForm_ShowDialog(Form oForm, EServiceAppForm nFormType) {
            DialogResult dr = DialogResult.None;

            // A schedule snapshot is taken only when the rule switcher is blocked and the form can
            // edit schedules. A null snapshot later means nothing is compared.
            StatusScheduleList scheduleList = null;
            if(m_RuleStatusSwitcher.Blocked) {
                if(nFormType == EServiceAppForm.FormEditSchedules || nFormType == EServiceAppForm.FormWizardSetup) {
                    scheduleList = new StatusScheduleList(FendeLioApp.Instance.Schedules);
                }
            }

            // The tracking fields are set around ShowDialog, so while the dialog is open,
            // ShowServiceAppForm_CanShow sees this form as active and refuses others.
            m_oActiveForm = oForm;
            m_nActiveForm = nFormType;
            dr = m_oActiveForm.ShowDialog();
            m_nActiveForm = EServiceAppForm.None;
            m_oActiveForm = null;

            // After the Options dialog, auto-forward is switched off if no forwarding rules exist
            // (null or empty list). This covers the user enabling forwarding and then removing
            // every rule.
            if (nFormType == EServiceAppForm.Options) {
                SettingStore settings = FendeLioApp.Instance.Settings;
                if (settings.AutofwdRules == null || settings.AutofwdRules.Count == 0) {
                    if (settings.AutofwdEnabled.Value) {
                        settings.AutofwdEnabled.Value = false;
                    }
                }
            }

            // если во время ShowDialog менеджер расписаний был блокирован
            // а теперь форма закрылась и в расписаниях произошли изменения
            // то менеждер расписаний будет разблокирован
            // если расписания после закрытия формы остались неизменными, то
            // блокировка менеджера будет вернута в прежнее состояние
            if (m_RuleStatusSwitcher.Blocked) {
                if (scheduleList != null) {
                    int created, modified, deleted;
                    FendeLioApp.Instance.Schedules.DetectChanges(scheduleList, out created, out modified, out deleted);

                    // Only created or modified schedules unblock the switcher. For example,
                    // created 0, modified 1, deleted 3 unblocks it, while created 0, modified 0,
                    // deleted 3 leaves it blocked. ExecNow then runs only if the switcher's timer
                    // is enabled.
                    if(created > 0 || modified > 0) {
                        m_RuleStatusSwitcher.Blocked = false;
                        Globals.logInfoEx3("ServiceApp.ShowServiceAppForm_ShowDialog", "\n\tRuleStatusSwitcher is unblocked, coz Schedules is changed( Created = {0}; Modified = {1} )", created, modified);

                        if(m_RuleStatusSwitcher.Enabled) {
                            m_RuleStatusSwitcher.ExecNow();
                        }
                    }
                }
            }


            return dr;
        }




        public void Terminate() {
            Terminate(false);
        }
        public void Terminate(bool leaveGui) {
            Terminate(leaveGui, false);
        }
        /// <summary>
        /// Each overload fills in false for the missing flags. The order matters: the core
        /// application is stopped first, and an error there is only logged so the remaining cleanup
        /// still runs. The providers are disposed before the timer they share.
        /// </summary>
        public void Terminate(bool leaveGui, bool restartExe) {
            log.InfoFormat("{0}", "Terminate{");

            try {
                FendeLioApp.Instance.Terminate();
            }
            catch (Exception exc) {
                Globals.logError("ServiceApp.Terminate", exc);
            }

            m_SkypeStatus.Dispose();
            m_ScheduleStatus.Dispose();
            m_RuleStatusSwitcher.Dispose();

            m_timer.Dispose();

            // With leaveGui true, the tray icon and the progress form are left in place, and only
            // the background parts are shut down.
            if (!leaveGui) {
                systrayComp.Visible = false;
                FormProgress.Deinit();
            }

            if (m_libPickFolder != null) {
                m_libPickFolder.DoneLib();
                m_libPickFolder = null;
            }

            // The new copy is started from this assembly's own path with "/RestartedFrom <pid>"
            // and the current process id, before this process exits.
            if (restartExe) {
                int processId = Process.GetCurrentProcess().Id;
                string args = string.Format("/RestartedFrom {0}", processId);
                log.InfoFormat("{0}", "restarting ERService.exe " + args);
                Process proc = new Process();
                proc.StartInfo.FileName = Assembly.GetExecutingAssembly().Location;
                proc.StartInfo.Arguments = args;
                proc.Start();
            }

            log.InfoFormat("{0}", "Application.Exit");
            // Application.Exit ends the message loop started in the constructor.
            // Environment.Exit(0) then ends the whole process with exit code 0, including any
            // foreground threads still running.
            Application.Exit();

            log.InfoFormat("{0}", "Terminate}");

            log.InfoFormat("{0}", "System.Environment.Exit");
            Environment.Exit(0);
        }




        /// <summary>
        /// Returns true when the launch succeeded or ended as UNKNOWN, and false otherwise,
        /// including when a launch is already pending (launcher not null). The launch waits up to
        /// 45 000 ms.
        /// </summary>
        public bool LaunchOutlook() {
            if (launcher == null) {
                FendeLio.Launcher.Launcher.IsRunningTester isRunning = () => {
                    return ERUtils.IsProcessRunning("OUTLOOK.EXE");
                };
                launcher = new FendeLio.Launcher.Launcher(null, null, isRunning, Globals.Lang["ERR_OUTLOOK_UNABLE_TO_START"],
                                        systrayComp.sysTray, Globals.Lang["ERR_OUTLOOK_STARTED_TEMPLATE_FOLDER"]);
                launcher.LaunchedEvent += new FendeLio.Launcher.Launcher.LaunchCompleted(LaunchCompleted);
                LauncherResult lr = launcher.LaunchOL(true, 45000);

                string message = null;
                // A timeout shortly after a client disconnect is reported as the application
                // closing. For example, a disconnect 50 seconds before the timeout gives 50 ≤ 60
                // and the closing message. Before any disconnect, lastDisconnectTime is
                // DateTime.MinValue, so the gap is huge and the not-responding message is used.
                if(lr == LauncherResult.TimedOut) {
                    if (DateTime.UtcNow.Subtract(lastDisconnectTime).TotalSeconds <= 60.0) {
                        message = FendeLio.Globals.Lang["ERR_OUTLOOK_IS_CLOSING"];
                    }
                    else {
                        message = FendeLio.Globals.Lang["ERR_OUTLOOK_NOT_RESPONDING"];
                    }
                }
                else if (lr != LauncherResult.Successful && lr != LauncherResult.UNKNOWN) { // UNKNOWN: started, the add-in not yet connected
                    message = FendeLio.Globals.Lang["ERR_OUTLOOK_UNABLE_TO_START"];
                }
                else {
                    return true;
                }

                log.Warn(message);
                log.DebugFormat("LauncherResult was {0}", launcher.Result.ToString());
                systrayComp.ShowBallon(ToolTipIcon.Error, message, 6000);
                // Clearing the launcher after a failure lets the next call try a fresh launch.
                launcher = null;
            }
            return false;
        }

        /// <summary>
        /// Raised by the launcher when it finishes. Clearing the field lets a later LaunchOutlook
        /// call start a new launch.
        /// </summary>
        void LaunchCompleted(FendeLio.Launcher.Launcher l) {
            if (launcher != null) {
                log.Debug("Outlook launcher completed its job");
                launcher = null;
            }
        }




        /// <summary>
        /// Null means the answer is still pending. The completion handler never stores null (it
        /// converts it to ""), which is what ends the wait loop below.
        /// </summary>
        string m_GetOutlookProfileName_sValue;
        internal string GetOutlookProfileName()
        {
            try
            {
                m_GetOutlookProfileName_sValue = null;
                FormProgress.Instance.Start(Globals.Lang["LID_PLEASE_WAIT_LBL"], 1);
                // The command is sent without blocking, and its completion is queued back onto
                // this UI thread. The loop therefore pumps messages with Application.DoEvents
                // until that queued delegate runs and sets the value.
                FendeLioApp.Instance.ACommManager.ExecCmdNonBlock(new ACClient_GetOutlookProfileName(), GetOutlookProfileName_Completed);
                while (m_GetOutlookProfileName_sValue == null)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(0);
                }

                return m_GetOutlookProfileName_sValue;
            }
            catch(Exception exc)
            {
                Globals.logError("ServiceApp.GetOutlookProfileName", exc);
                // Any exception while sending or waiting is logged, and the caller gets an empty
                // string, the same value as a missing profile name.
                return "";
            }
        }

        void GetOutlookProfileName_Completed(AddinCommManager manager, ACMessage cmd)
        {
            // The result is written on the UI thread, the same thread that polls it in
            // GetOutlookProfileName, and the progress indicator started there is stopped here.
            STAInvoker.Instance.BeginInvoke(new STAInvoker.SimpleDelegate(delegate
            {
                FormProgress.Instance.Stop();
                m_GetOutlookProfileName_sValue = ((ACClient_GetOutlookProfileName)cmd).OutlookProfileName;
                if (m_GetOutlookProfileName_sValue == null)
                    m_GetOutlookProfileName_sValue = "";
            }));
        }




        public void OnAppStateChanged(FendeLioAppState prevState, FendeLioAppState newState) {
            // Leaving Normal stops all three providers that are running and clears the
            // rule-switcher block, so a later return to Normal starts from an unblocked switcher.
            if (newState != FendeLioAppState.Normal) {
                if(m_SkypeStatus.Enabled) m_SkypeStatus.StopTimer();
                if(m_ScheduleStatus.Enabled) m_ScheduleStatus.StopTimer();
                if(m_RuleStatusSwitcher.Enabled) m_RuleStatusSwitcher.StopTimer();

                if(m_RuleStatusSwitcher.Blocked) m_RuleStatusSwitcher.Blocked = false;
            }

            // The settings handler is removed whenever the previous state was Normal and added
            // back when the new state is Normal. A Normal-to-Normal change therefore removes and
            // re-adds it instead of subscribing twice.
            if(prevState == FendeLioAppState.Normal && FendeLioApp.Instance.Settings != null)
                FendeLioApp.Instance.Settings.SettingsAlteredEvent -= delSettingsAltered;


            switch(newState) {
            case FendeLioAppState.Normal: // перешли в нормальное состояние
                FendeLioApp.Instance.Settings.SettingsAlteredEvent += delSettingsAltered;

                if(!freebusyMigrationQuestion && FendeLioApp.Instance.Settings.Flag == SettingStoreFlags.FREEBUSY_MIGRATION) {
                    freebusyMigrationQuestion = true;
                    Gui.FormBusyExclamDeleteQuestion.Start();
                }
                break;

            case FendeLioAppState.UnrecoverableFailure:
                log.Warn("Application status has been changed to UnrecoverableFailure. Disabling Email Responder...");
                // The failure exception is read before Terminate(true). That overload keeps the
                // tray GUI, so the tray can still be switched to its disabled mode.
                Exception exc = FendeLioApp.Instance.FailureException;
                Terminate(true);
                if (exc != null) {
                    log.Warn(string.Format("{0} exception occured", exc.GetType().Name), exc);
                    if (exc.InnerException != null) {
                        log.Warn(string.Format("InnerException - {0}", exc.InnerException.GetType().Name), exc.InnerException);
                    }
                    if (exc is UnrecoverableFailureException) {
                        log.Fatal(exc.Message);
                    }
                }
                ConfigureUserInterface();
                break;
            }            
        }
        public void OnAddinCommStateChanged(AddinCommStatus oldState, AddinCommStatus newState) {
            log.InfoFormat("OnAddinCommStateChanged: {0}->{1}", oldState.ToString(), newState.ToString());

            // This communication state is handled as another instance already running: the user is
            // told, ExitReason is set to AlreadyRunning, and the process terminates.
            if(newState == AddinCommStatus.Terminal_TmpFileMissing) {
                log.Warn(FendeLio.Globals.Lang["ERR_ERSERVICE_IS_ALREADY_RUNNING"]);
                MessageBox.Show(FendeLio.Globals.Lang["ERR_ERSERVICE_IS_ALREADY_RUNNING"],
                    ERUtils.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);

                ExitReason = ExitReasonEnum.AlreadyRunning;
                Terminate();
            }
            else if (FendeLioApp.Instance.AppState != FendeLioAppState.Terminating)
            {
                ConfigureUserInterface();
            }
        }

        public void OnReloadSettings(SettingStore settings) {
            // The tray menu is rebuilt from the reloaded status list before the UI mode is chosen
            // again.
            systrayComp.Reload(FendeLioApp.Instance.Statuses);
            ConfigureUserInterface();
        }


        public void OnSettingsCommited() {
            // After a commit, only one provider is refreshed. The schedule provider takes
            // precedence and gets the current status store before running. Otherwise, the rule
            // switcher runs if its timer is enabled.
            if(FendeLioApp.Instance.IsFullyReady()) {
                STAInvoker.Instance.BeginInvoke(delegate {
                    if(m_ScheduleStatus.Enabled) {
                        m_ScheduleStatus.StatusStore = FendeLioApp.Instance.Statuses;
                        m_ScheduleStatus.ExecNow();
                    }

                    else if(m_RuleStatusSwitcher.Enabled) {
                        m_RuleStatusSwitcher.ExecNow();
                    }
                });
            }
        }




        /// <summary>
        /// The hook may be called from the communication thread. The actual work is queued to the
        /// UI thread because it may show a dialog.
        /// </summary>
        public void SH_DisablingStatus()
        {
            STAInvoker.Instance.BeginInvoke(new STAInvoker.SimpleDelegate(delegate {
                SH_DisablingStatus_();
            }));
        }

        private void SH_DisablingStatus_()
        {
            // When the active status comes from the schedule and a schedule interval starts after
            // now, the user must confirm first. In every other case, the disable command is
            // broadcast straight away.
            if(FendeLioApp.Instance.Statuses.GetActiveStatusRootOwnerName() == "FromSchedule")
            {
                ScheduleDateTimeIntervalList list = FendeLioApp.Instance.Schedules.BuildedIntervals;
                DateTimeInterval di = list.FindScheduleIntervalAfter(DateTime.Now);
                if(di != null)
                {
                    // Any is passed so the check only fails when some other window is open, and
                    // that window is then brought to the front.
                    if(!ShowServiceAppForm_CanShow(EServiceAppForm.Any, 0, false, true)) return;

                    if(FormDisableSchedule.ShowInstance(FormDisableSchedule.EMode.DisableStatuses) != DialogResult.Yes)
                        return;
                }
            }
            FendeLioApp.Instance.ACommManager.ExecCmdNonBlock(new ACNotifyAll_MenuItemClicked(ERMenuEntry.DISABLE_MENUITEM, null));
        }


        public void SH_ActiveStatusItemChanging(string Name, bool CurrentlyChecked)
        {
            STAInvoker.Instance.BeginInvoke(new STAInvoker.SimpleDelegate(delegate {
                SH_ActiveStatusItemChanging_(Name, CurrentlyChecked);
            }));
        }

        /// <summary>
        /// An empty name or the free status skips every check below and is broadcast at once at the
        /// end of the method.
        /// </summary>
        private void SH_ActiveStatusItemChanging_(string sStatusName, bool bCurrentlyChecked)
        {
            if(!String.IsNullOrEmpty(sStatusName) && sStatusName != StatusStore.STATUS_ITEM_FREE_NAME) {
                SettingStore settingStore = FendeLioApp.Instance.Settings;
                StatusStore statusStore = FendeLioApp.Instance.Statuses;
                StatusItem statusItem = statusStore.FindItem(sStatusName);
                if (statusItem == null) {
                    Globals.logWarningEx("ServiceApp.SH_ActiveStatusItemChanging_", "The client send us non-exists status name (={0})! Ignoring...", sStatusName);
                    return;
                }

                if (sStatusName == StatusStore.STATUS_ITEM_FROMSCHEDULE) // пытаются выйти из StatusScheduleManager
                {
                    // Reached when the user switches off the schedule-driven status that is
                    // currently selected. After confirmation, the rule switcher is blocked so it
                    // does not re-apply the schedule right away.
                    if (bCurrentlyChecked) {
                        if(!ShowServiceAppForm_CanShow(EServiceAppForm.Any, 0, false, true)) return;

                        if(FormDisableSchedule.ShowInstance(FormDisableSchedule.EMode.DisableAutoRules) != DialogResult.Yes)
                            return;


                        m_RuleStatusSwitcher.Blocked = true;
                        Globals.logInfo3("ServiceApp.SH_ActiveStatusItemChanging_", "\n\tRuleStatusSwitcher is blocked");

                        // The status in effect before scheduling is restored, or the free status
                        // if none was recorded.
                        string sNewStatusName = String.IsNullOrEmpty(statusStore.LastUnscheduledStatusName) ? StatusStore.STATUS_ITEM_FREE_NAME : statusStore.LastUnscheduledStatusName;

                        // If the restored status is free, or neither the wizard nor the splash is
                        // enabled, it is broadcast directly. Otherwise free is broadcast first,
                        // and a changing request for the old status is sent back. For example,
                        // with an earlier status "Vacation" and ShowSplash on, free is set now and
                        // "Vacation" then goes through the wizard or splash path.
                        if(sNewStatusName == StatusStore.STATUS_ITEM_FREE_NAME ||
                          (!settingStore.ShowWizardAtStatusChanging.Value && !settingStore.ShowSplash.Value)) {
                            FendeLioApp.Instance.ACommManager.ExecCmdNonBlock(new ACNotifyAll_ActiveStatusItemChanged(sNewStatusName).SetInfo(ESetStatusBy.Client, "SH_ActiveStatusItemChanging.FromSchedule.Unpress"));
                            return;
                        }
                        else {
                            // ставим свободен
                            FendeLioApp.Instance.ACommManager.ExecCmdNonBlock(new ACNotifyAll_ActiveStatusItemChanged(StatusStore.STATUS_ITEM_FREE_NAME).SetInfo(ESetStatusBy.Client, "SH_ActiveStatusItemChanging.FromSchedule.Unpress"));

                            // возвращаем состояние, предшествующее включению авто-расписания
                            FendeLioApp.Instance.ACommManager.ExecCmdNonBlock(new ACServer_ActiveStatusItemChanging(sNewStatusName, false));
                            return;
                        }
                    }
                }

                // The wizard takes precedence over the splash. When it is enabled, this method
                // broadcasts nothing itself and returns after the dialog closes.
                if(settingStore.ShowWizardAtStatusChanging.Value) {
                    if(!ShowServiceAppForm_CanShow(EServiceAppForm.FormWizardSetup, -1, false, true)) return;

                    ShowServiceAppForm_ShowDialog( new FormWizardSetup(FormWizardSetup.Mode.Startup, sStatusName), EServiceAppForm.FormWizardSetup);
                    return;
                }

                // A splash that is closed with anything other than OK cancels the change. With no
                // wizard and no splash, the code falls through to the broadcast.
                if(settingStore.ShowSplash.Value &&
                   FormSplashScreen.Show(sStatusName, String.Empty) != DialogResult.OK) 
                                return;
            }
            
            FendeLioApp.Instance.ACommManager.ExecCmdNonBlock(new ACNotifyAll_ActiveStatusItemChanged(sStatusName).SetInfo(ESetStatusBy.Client, "SH_ActiveStatusItemChanging"));

        }


        public void SH_ActiveStatusItemChanged(string sName, string sOwnerName, string sRootOwnerName,
                                              string sGuiLabel, string sGuiTooltip, ESetStatusBy nSetBy, string sDebugInfo)
        {
            // The change is handled inline when already on the UI thread, which keeps it in order
            // with the caller. Otherwise it is queued.
            if(STAInvoker.Instance.IsSTAThread())
                SH_ActiveStatusItemChanged_(sName, sOwnerName, sRootOwnerName, sGuiLabel, sGuiTooltip, nSetBy, sDebugInfo);
            else
                STAInvoker.Instance.BeginInvoke(new STAInvoker.SimpleDelegate(delegate {
                    SH_ActiveStatusItemChanged_(sName, sOwnerName, sRootOwnerName,
                                                sGuiLabel, sGuiTooltip, nSetBy, sDebugInfo);
                }));
        }

        private void SH_ActiveStatusItemChanged_(string sName, string sOwnerName, string sRootOwnerName,
                                                string sGuiLabel, string sGuiTooltip, ESetStatusBy nSetBy, string sDebugInfo)
        {
            string sFullStatusName = StatusStore.Fullname2String(sRootOwnerName, sOwnerName, sName);
            RuleStatusSwitcher.ExecResult srs = RuleStatusSwitcher.ExecResult.None;

            StatusStore statusStore = FendeLioApp.Instance.Statuses;
            
            Globals.logInfoEx3("ServiceApp.SH_ActiveStatusItemChanged_", "\n\t->\"{0}\"\t// {1}:{2}", sFullStatusName, nSetBy.ToString(), sDebugInfo);

            // The rule switcher's timer is always stopped here and restarted below only for
            // ordinary statuses. The Skype and schedule providers keep running only if the new
            // status involves them by name, owner, or (for the schedule) root owner.
            if(m_RuleStatusSwitcher.Enabled) m_RuleStatusSwitcher.StopTimer();

            // останавлиеваем менеджеры статусов, кроме задействованного, если есть
            if(sName != StatusStore.STATUS_ITEM_FROMSKYPE && sOwnerName != StatusStore.STATUS_ITEM_FROMSKYPE)
                if(m_SkypeStatus.Enabled) m_SkypeStatus.StopTimer();

            if(sName != StatusStore.STATUS_ITEM_FROMSCHEDULE && sOwnerName != StatusStore.STATUS_ITEM_FROMSCHEDULE && sRootOwnerName != StatusStore.STATUS_ITEM_FROMSCHEDULE)
                if(m_ScheduleStatus.Enabled) m_ScheduleStatus.StopTimer();

            // Provider-driven statuses hand control to their provider, which is started if needed
            // and run once. The method returns before the tray update, so the provider's own
            // result sets the display.
            if(sName == StatusStore.STATUS_ITEM_FROMSKYPE)
            {
                m_SkypeStatus.VirtualStatusOwnerName = sOwnerName;
                m_SkypeStatus.StatusStore = statusStore;

                if(!m_SkypeStatus.Enabled)
                    m_SkypeStatus.StartTimer();

                m_SkypeStatus.ExecNow();
                return;
            }
            else if(sName == StatusStore.STATUS_ITEM_FROMSCHEDULE)
            {
                m_ScheduleStatus.StatusStore = statusStore;

                if(!m_ScheduleStatus.Enabled)
                    m_ScheduleStatus.StartTimer();

                m_ScheduleStatus.ExecNow();
                return;
            }
            else if (sName == StatusStore.STATUS_ITEM_FROMCALENDAR)
            {
                // Calendar statuses also return before the tray update, and the rule switcher
                // stays stopped.
                return;
            }
            else
            {
                // A blocked switcher is released when the active status is schedule-owned or there
                // is no active status at all. In any other case the block remains.
                if(m_RuleStatusSwitcher.Blocked)
                    if(statusStore.GetActiveStatusRootOwnerName() == StatusStore.STATUS_ITEM_FROMSCHEDULE)
                    {
                        m_RuleStatusSwitcher.Blocked = false;
                        Globals.logInfo3("ServiceApp.SH_ActiveStatusItemChanged_", "\n\tRuleStatusSwitcher is unblocked, coz ActiveStatus = FromSchedule");
                    }
                    else if(null == statusStore.ActiveStatus)
                    {
                        m_RuleStatusSwitcher.Blocked = false;
                        Globals.logInfo3("ServiceApp.SH_ActiveStatusItemChanged_", "\n\tRuleStatusSwitcher is unblocked, coz ActiveStatus = NULL");
                    }


                if(!m_RuleStatusSwitcher.Enabled)
                    m_RuleStatusSwitcher.StartTimer();

                srs = m_RuleStatusSwitcher.ExecNowEx();

                // If the run reports any FromSchedule result, the tray is not updated here.
                if((srs & RuleStatusSwitcher.ExecResult.FromScheduleANY) != 0) return;
            }

            if(statusStore.ActiveStatus == null)
                systrayComp.Disable();
            else
                systrayComp.ChangeCurrentStatus(statusStore.ActiveStatus, false, sGuiLabel, sGuiTooltip);

            // если кажет, что нет доступа к скайпу - показываем на нем
            if(sOwnerName == StatusStore.STATUS_ITEM_FROMSKYPE && sName == StatusStore.STATUS_ITEM_OFFLINE_NAME
                && !String.IsNullOrEmpty(sGuiLabel) && sGuiLabel == FendeLio.Globals.Lang["LID_SKYPESTATUSPROVIDER_NOACCESS_LBL"])
            {
                // The no-access window is shown only once per run of such updates. The flag is
                // reset by any other status update, so it can appear again after a different
                // status has been set.
                if(m_bShowSkypeNoAccess)
                {
                    m_bShowSkypeNoAccess = false;
                    FormSkypeNoAccess.ShowInstance();
                }
            }
            else {
                m_bShowSkypeNoAccess = true;
                if(sOwnerName == StatusStore.STATUS_ITEM_FROMSKYPE && sName != StatusStore.STATUS_ITEM_OFFLINE_NAME)
                    FormSkypeNoAccess.CloseInstance();
            }

        }
        /// <summary>
        /// True while the no-access window may be shown. It is cleared when that window opens and
        /// set again by any other status update.
        /// </summary>
        bool m_bShowSkypeNoAccess = true;




        public void SH_MenuItemClicked(ERMenuEntry entry, object value)
        {
            // The whole reaction runs on the UI thread through BeginInvoke, so the caller is never
            // blocked by the dialogs opened here.
            STAInvoker.SimpleDelegate func = () =>
            {
                if (ERMenuDB.IsCheckbox(entry))
                {
                    // For checkbox entries, the value is expected to be non-null, because ToString
                    // is called on it.
                    log.DebugFormat("ERService is about to react to the 'click' event of the menu entry {0}. Value = {1}", entry.ToString(), value.ToString());
                }
                else
                {
                    log.DebugFormat("ERService is about to react to the 'click' event of the menu entry {0}.", entry.ToString());
                }

                switch (entry)
                {
                    case ERMenuEntry.DISABLE_MENUITEM:
                        if (value != null) {
                            systrayComp.Disable((string)value);
                        }
                    break;

                    case ERMenuEntry.AUTOFWD_MENUITEM:
                        // The value is cast to bool. When the user turns forwarding on but
                        // settings forbid it, and no other form is open (Options itself is
                        // allowed), the Options dialog opens at page 0. Because ShowServiceAppForm
                        // blocks until the dialog closes, the check below then sees the edited
                        // settings and turns forwarding on only if it is now allowed.
                        bool menuvalue_chk = (bool)value;
                        if (menuvalue_chk  && FendeLioApp.Instance.Settings != null  &&
                            !FendeLioApp.Instance.Settings.CanAutoFwdBeEnabled       &&
                            (m_nActiveForm == EServiceAppForm.None || m_nActiveForm == EServiceAppForm.Options))
                        {
                            ShowServiceAppForm(EServiceAppForm.Options, 0);
                            if(FendeLioApp.Instance.Settings != null && FendeLioApp.Instance.Settings.CanAutoFwdBeEnabled) {
                                FendeLioApp.Instance.Settings.AutofwdEnabled.Value = true;
                            }
                        }
                    break;

                    // main menu Advanced
                    case ERMenuEntry.MANAGE_FILTERS_MENUITEM:
                        ShowServiceAppForm(EServiceAppForm.Filters);
                        break;
                    case ERMenuEntry.MANAGE_STATUSES_MENUITEM:
                        ShowServiceAppForm(EServiceAppForm.ManageStatus);
                        break;
                    case ERMenuEntry.MANAGE_CONFIGURATION_MENUITEM:
                        ShowServiceAppForm(EServiceAppForm.Options);
                        break;
                    case ERMenuEntry.HELP_MENUITEM:
                        ShowMainHelp();
                        break;

                    // main menu Statuses
                    case ERMenuEntry.START_WIZARD_MENUITEM:
                        ShowServiceAppForm(EServiceAppForm.FormWizardSetup);
                        break;

                    case ERMenuEntry.MANAGE_SCHEDULES_MENUITEM:
                        ShowServiceAppForm(EServiceAppForm.FormEditSchedules);
                        break;

                    case ERMenuEntry.TEST_MENUITEM:
                        // This form is shown modally but is not recorded in m_nActiveForm, so
                        // ShowServiceAppForm_CanShow does not see it.
                        FormDebug frm = new FormDebug();
                        frm.ShowDialog();
                        break;
                }
            };

            STAInvoker.Instance.BeginInvoke(func);
        }



        /// <summary>
        /// Settings events can come from any thread. They are handled inline on the UI thread and
        /// otherwise queued there with the same arguments.
        /// </summary>
        private void SettingsAltered(SettingStore settings, IList<int> settingIds) {
            if (STAInvoker.Instance.IsSTAThread())
                SettingsAlteredInternal(settings, settingIds);
            else
                STAInvoker.Instance.BeginInvoke(new SettingsAltered(SettingsAlteredInternal), settings, settingIds);
        }

        private void SettingsAlteredInternal(SettingStore settings, IList<int> settingIds)
        {
            // Each changed setting id is handled on its own. Ids without a case are ignored.
            foreach (int settingId in settingIds)
            {
                switch (settingId)
                {
                    case SettingStore.YES_AUTOFWD:
                        systrayComp.AutoFwd = settings.AutofwdEnabled.Value;
                        break;
                    case SettingStore.RESTART_WHEN_OUTLOOK_IS_RESTARTED:
                        systrayComp.DisableIfEnabled();
                        break;
                }
            }
        }
        



        /// <summary>
        /// Settings are saved without the true flag during logoff or shutdown, and only if the core
        /// application exists.
        /// </summary>
        private void SessionEnding(ref Message m)
        {
            if (FendeLioApp.Instance != null)
            {
                log.Debug("Processing End Session (shutdown, log off etc.) event. Saving all settings");
                FendeLioApp.Instance.UpdateAndCommitSettings(false);
            }
        }




        public void SH_ActivationStateChanged(FendeLioAppState newState) {
            ConfigureUserInterface();
        }


        /// <summary>
        /// If a launch was waiting for the client, the launcher is released and dropped. The newly
        /// connected client is then asked to open its template folder.
        /// </summary>
        public void SH_ClientConnected(IClientHooks hooks) {
            log.Info("SH_ClientConnected");
            ConfigureUserInterface();

            if (launcher != null && launcher.IsBlocked)
            {
                launcher.Unblock();
                launcher = null;
                hooks.CH_OpenTemplateFolder();
            }
        }


        DateTime lastDisconnectTime = DateTime.MinValue;

        public void SH_ClientDisconnected(IClientHooks hooks, bool clean)
        {
            log.InfoFormat("{0}", "SH_ClientDisconnected");
            // Recorded in UTC because LaunchOutlook compares it with DateTime.UtcNow to choose its
            // timeout message.
            lastDisconnectTime = DateTime.UtcNow;
            if (clean) {
                ConfigureUserInterface();
            }
            // Every disconnect, clean or not, ends this process and starts a new one, on the UI
            // thread: the channel's own thread is aborted when Terminate closes the channel.
            STAInvoker.Instance.BeginInvoke(new STAInvoker.SimpleDelegate(delegate {
                Instance.Terminate(false, true);    // Restart
            }));
        }


        public void SH_TerminateHostApplication()
        {
            Terminate();
        }



        public void SH_SettingsChanged(IList<int> settingIds, IList<object> storage)
        {
            // do nothing
        }



        /// <summary>
        /// Without a core application there is no state to pass, so a fixed help topic is opened
        /// instead.
        /// </summary>
        public void ShowMainHelp() {
            if (FendeLioApp.Instance != null) {
                ERUtils.ShowMainHelp(FendeLioApp.Instance.AppState);
            }
            else {
                ERUtils.ShowHelp(null, "About_Outlook_e-Mail_Responder.htm"); 
            }
        }


        public static int Lib4Team_Activate()
        {
            // Only logs an error and returns -1. No other work is done.
            Globals.logError("ServiceApp.Lib4Team_Activate", 0, "Not implemented");
            return -1;
        }


        public static int Lib4Team_GetRest()
        {
            // Only logs an error and returns the fixed value 14.
            Globals.logError("ServiceApp.Lib4Team_GetRest", 0, "Not implemented");
            return 14;
        }


        /// <summary>
        /// Exposes the same provider instance that this class starts, stops and disposes.
        /// </summary>
        internal SkypeStatusProvider SkypeStatusProvider { get { return m_SkypeStatus; } }
    }
}
