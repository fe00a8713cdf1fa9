using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using Microsoft.Office.Interop.Outlook;

using Office = Microsoft.Office.Core;
using Microsoft.Office.Core;
using Microsoft.Win32;
using FendeLio;
using FendeLio.AddinComm;
using FendeLio.AddinComm.Messages;
using FendeLio.Contacts;
using FendeLio.Launcher;
using FendeLio.Settings;
using FendeLio.Statuses;
using FendeLio.Templates;

using EROLAddin.Messages;
using EROLAddin.Templates;
using FendeLio.Logging;
using EROLAddin.Gui;
using System.Runtime.InteropServices;

using Exception = System.Exception;

namespace EROLAddin
{
	internal sealed partial class AddinApp : MarshalByRefObject, IClientHooks, IWaiterServerHooks
	{
		private const string dbgMODULENAME = "AddinApp";
		
		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		static extern IntPtr GetModuleHandle(string lpModuleName);
		[DllImport("kernel32.dll", SetLastError = true)]
		static extern uint GetModuleFileName([In] IntPtr hModule, [Out] StringBuilder lpFilename, [In][MarshalAs(UnmanagedType.U4)] int nSize);
		[DllImport("user32.dll")]
		static extern IntPtr GetActiveWindow();
		[DllImport("user32.dll")]
		static extern bool SetForegroundWindow(IntPtr hWnd);

		private static AddinApp inst = null;
		
		public static AddinApp Instance { get { return inst; } }

		private static ERLogger log;

		// NewMailProcessor
		private NewMailProcessor newMailProc;

		private FendeLioAppState appState;
		private object appStateLock;
		private FendeLioAppState activationState;

		private bool openTemplateFolderWhenReady = false;

		// Access to AddinCommManager (the backend)
		public readonly OLCommManager ACommManager;

		// Outlook Stuff
		public readonly Microsoft.Office.Interop.Outlook.Application OApp;
		public readonly NameSpace OSession;
		public readonly Redemption.RDOSession RdoSession;
		public string DefaultStoreID
		{
			get
			{
				Redemption.RDOStores v_stores = null;
				Redemption.RDOStore v_defaultStore = null;
				string defaultStoreEntryID = null;
				try
				{
					v_stores = RdoSession.Stores;
					v_defaultStore = v_stores.DefaultStore;
					defaultStoreEntryID = v_defaultStore.EntryID;
				}
				catch (Exception e)
				{
					Globals.logError("AddinApp.DefaultStoreID", e);
					return null;
				}
				finally
				{
					FendeLio.ERUtils.ReleaseCOM(v_defaultStore);
					FendeLio.ERUtils.ReleaseCOM(v_stores);
				}
				return defaultStoreEntryID;
			}
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		//
		// L I C E N S I N G   S T U F F
		//
		private ForTeam.Licensing.Wrapper.CLib4TeamEx m_lib4team;
		public ForTeam.Licensing.Wrapper.CLib4TeamEx Lib4Team { get { return m_lib4team; } }
		// To call Licensing stuff, assert that the callflow is the same as from ECP code
		private void Lib4Team_OnQuickStart()
		{
			Instance.ACommManager.ExecCmdNonBlock(
				(new ACNotifyAll_MenuItemClicked(ERMenuEntry.MENU_WIZARD)));
		}
		private void Lib4Team_OnSetLanguage(ForTeam.Licensing.Wrapper.CLib4TeamEx.ResParamsWrp rp)
		{
			rp.Comments = Globals.Lang["LID_VI_COMMENTS"];
			rp.FileDescription = Globals.Lang["LID_VI_FILE_DESCRIPTION"];
			rp.LegalCopyright = Globals.Lang["LID_VI_LEGAL_COPYRIGHT"];
		}
		private void Lib4Team_OnLanguage(ref string sLangID)
		{
			sLangID = "EN"; // No different resources files
		}
		private void Lib4Team_OnReport(ref string sOtherLog)
		{
			m_lib4team.CompressLogs(ref sOtherLog, true, null);
		}
		private void Lib4Team_OnDialogEvent(IntPtr hwndDialog, ForTeam.Licensing.Wrapper.CLib4TeamEx.EDialog eDialog, ForTeam.Licensing.Wrapper.CLib4TeamEx.EDialogEvent eEvent, IntPtr wParam, IntPtr lParam, ref int nResult)
		{
			try
			{
				if (eDialog == ForTeam.Licensing.Wrapper.CLib4TeamEx.EDialog.eCredits)
				{
					if (eEvent == ForTeam.Licensing.Wrapper.CLib4TeamEx.EDialogEvent.eButtonClick)
					{
						if (wParam.ToInt64() == (int)ForTeam.Licensing.Wrapper.CLib4TeamEx.ButtonID.IDCANCEL)
						{
							// Check if we need to call ECP with ForTeam.Licensing.Wrapper.CLib4TeamEx.EventID.eQuickStart
							if (lParam.ToInt64() == (int)ForTeam.Licensing.Wrapper.CLib4TeamEx.WizardPage.eFirst)
							{
								// We need to handle the wizard quick start subscribtion
								if (!Instance.Settings.WizardCompleted)
									Lib4Team_OnQuickStart();
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				Globals.logError("Lib4Team_OnDialogEvent", e);
			}
		}

		internal void OnOutlookStartup()
		{
			try
			{
				if (log != null)
				{
					log.Debug("OnOutlookStartup{");
				}

				InitializeERCommandBar();

				StartAddinCommManager();

				// If Accounts management dll was deployed and Outlook started too quickly
				// then the status will be set when the init info from
				// the backend storage returns.
				// We have to delay UI cosntruction until that time
				if (activationState != FendeLioAppState.Ready)
				{
					AppState = activationState;
					ACommManager.ExecCmdNonBlock(new ACNotifyServer_ActivationStatusChanged(activationState));
				}
				else if (AppState != FendeLioAppState.ActivationStatusUnknown)
				{
					log.WarnFormat("!!! AppState was set to {0} before activation procedure was complete. BUG!!!", AppState.ToString());
				}
				else if (ACommState == AddinCommStatus.Connected)
				{
					// if the channel has come up earlier and event related to that did not handled because AppState was AppState.ActivationStatusUnknown
					// we have to handle this state here
					ACommManager.ExecCmdNonBlock(new ACNotifyServer_ActivationStatusChanged(FendeLioAppState.HasSettings));
					InitializeFromServer(true);
				}
				else
				{
					// Not connected yet; OnCommStateChange starts initialization from the
					// HasSettings state once the channel connects.
					AppState = FendeLioAppState.HasSettings;
				}

				if (log != null)
				{
					log.Debug("OnOutlookStartup}");
				}
			}
			catch (Exception e)
			{
				// Any startup failure shuts the add-in down fully, including the GUI.
				log.Fatal(Globals.Lang["ERR_EROLADDIN_UNRECOVERABLE_ON_STARTUP"] + e.Message, e);
				Terminate();
			}
		}
		
		private void OnOutlookQuit()
		{
			if (Instance != null)
			{
				Instance.Terminate();
			}
		}

		/// <remarks>
		/// We have a race condition here between receiving the
		/// active status name and processing new mails based on that status
		/// implicitly. We cannot ensure that new mails will wait until
		/// we supply the active status name unless it soon, which we obviously
		/// cannot.
		/// 
		/// What I am trying to say is we will just drop new mails when
		/// OnOutlookStartup() has not returned yet and we start dealing
		/// with them in any way.
		/// </remarks>
		public void StartTrackingNewMails()
		{
			// Start tracking new mails
			newMailProc.ClearNewMailQueue();
            newMailProc.AttachEventHandlers();

			log.Debug("Started tracking new mails (but not acting on them)");
		}
		/// <remarks>
		/// Starts <see cref="ACommManager"/> thread.
		/// </remarks>
		public void StartAddinCommManager()
		{
			// Start communications manager
			log.Debug("Starting AddinCommManager thread....");
			ACommManager.StartManager();
		}

		private AddinSettingStore settings = null;
		/// <remarks>
		/// <see cref="SettingStore.SettingsAltered"/> is not handled because 
		/// local application may only <i>read</i> the settings object
		/// </remarks>
		public AddinSettingStore Settings
		{
			get { return settings; }
			set
			{
				if (settings != null) { throw new APIUsageException("\"Settings\" is non-null. Privare variable must to used to change it"); }
				settings = value;
			}
		}

		private ACStatusStore statuses = null;
		public ACStatusStore Statuses
		{
			get { return statuses; }
			set
			{
				if (statuses != null)
				{
					throw new APIUsageException("\"Statuses\" is non-null. Privare variable must to used to change it");
				}
				statuses = value;
			}
		}
		private EROLAddin.Templates.OLTemplateStore m_templates = null;
		public EROLAddin.Templates.OLTemplateStore Templates { get { return m_templates; } }

		/// <summary>
		/// This synchronizaion code has been added for safety - to destruct no longer required objects
		/// in a deterministic fashion
		/// </summary>
		public void InitializeFromServer(bool async)
		{
			// !!! For security reasons it is impossible to command to create a new
			// settings object for the storage: the object must be deserialized only
			if (AppState != FendeLioAppState.Ready)
			{
				log.DebugFormat("InitializeFromServer(async={0}) CALLED. Processing...", async.ToString());

				// Get initial copy of storage
				ACAddinInternal_InitializeStorageFromServer cmd = new ACAddinInternal_InitializeStorageFromServer(ACommManager);
				if (async)
				{ ACommManager.ExecCmdNonBlock(cmd, new CmdCompleted(InitializeFromServer_Finish)); }
				else
				{
					ACommManager.ExecCmdBlock(cmd);
					InitializeFromServer_Finish(ACommManager, cmd);
				}
			}
			else
			{
				log.Debug("Addin is already in state \"Ready\". Not initializing stuff from the server");
			}
		}
		private void InitializeFromServer_Finish(AddinCommManager manager, ACMessage msg)
		{
			// A failed or cancelled storage request cannot be recovered from; the exception
			// carries the service's own exception as the inner one.
			if (msg.State != ACMessageState.Completed)
				throw new UnrecoverableFailureException(Globals.Lang["ERR_EROLADDIN_UNEXCEPTED_ERSERVICE"], msg.Exception);

			try
			{
				// Initialize receive messages handler
				ACAddinInternal_InitializeStorageFromServer cmd = msg as ACAddinInternal_InitializeStorageFromServer;
				// Settings, statuses and templates are built on the STA thread because they touch
				// Outlook objects; this callback may run on the comm thread.
				STAInvoker.Instance.Invoke(delegate
				{
					// Merge settings
					Settings.Merge(cmd.Settings, false);
					// You have to turn on consistency checking for further changes to work
					Settings.SyncSettings = true;
					settingsAlteredDelegate = new SettingsAltered(OnSettingsAltered);
					Settings.SettingsAlteredEvent += settingsAlteredDelegate;

					Statuses = new ACStatusStore(ACommManager, cmd.Statuses, Settings.ActiveStatusName.Value,
											   Settings.DisabledStatusName.Value,
											   Settings.LastUsrStatusName.Value,
											   Settings.LastUnscheduledStatus.Value);

					// Construct the templates object
					m_templates = new OLTemplateStore(Settings, cmd.DefaultTemplates, Statuses);
					m_templates.InitializeTemplates();

					// Ready is set only after statuses and templates exist, because the setter
					// starts mail processing, which relies on them.
					AppState = FendeLioAppState.Ready;
					// Set active status
					string sActiveStatusName = Statuses.ActiveStatus == null ? null : Statuses.ActiveStatus.RootName;
					ACommManager.ExecCmdNonBlock((new ACNotifyAll_ActiveStatusItemChanged(sActiveStatusName)).
						SetInfo(ESetStatusBy.LocalAutomatic, "AddinApp.InitializeFromServer_Finish"));
				});
			}
			catch (Exception ei)
			{
				throw new UnrecoverableFailureException(Globals.Lang["ERR_EROLADDIN_UNEXCEPTED_ERSERVICE"], ei);
			}

			log.Debug("InitializeFromServer_Finish() - Initialized successfully");
		}
		private void OnCommStateChange(AddinCommStatus oldState, AddinCommStatus newState)
		{
			if (newState == AddinCommStatus.Connected)
			{
				// This is a try to initialize from the backend once more
				// if previous try has failed
				// This is a race condition
				// Our job is only to attempt to initialize
				if (AppState == FendeLioAppState.HasSettings)
				{
					ACommManager.ExecCmdBlock(new ACNotifyServer_ActivationStatusChanged(FendeLioAppState.HasSettings));
					InitializeFromServer(true);
				}
				else
				{
					log.DebugFormat("OnCommStateChange() is not initializing stuff from the AddinComm server, because either activation state is unknown (thus delaying initialization) or AppState(={0}) is invalid", AppState.ToString());
				}
			}

			if (AppState != FendeLioAppState.ActivationStatusUnknown && AppState != FendeLioAppState.Terminated)
			{
				ConfigureUI(true);
			}

			// Going from Disconnected to anything but Connected stops mail processing.
			if (oldState == AddinCommStatus.Disconnected
					&& newState != AddinCommStatus.Connected)
			{
				newMailProc.Stop();
			}

			// If we've got disconnected (not Starting)
			// or we've stared Starting (not Connected)
			if ((oldState == AddinCommStatus.Disconnected && newState == AddinCommStatus.Failed)
				|| (oldState != AddinCommStatus.Starting && newState == AddinCommStatus.Starting))
			{
				log.Debug("Previous disconnect was unclean or Addin is starting and ERService couldn't be detected. Launching automatically...");
				// Clean up logging request
				// Launch service request
				authLauncherService.ExecNow();
				log.Debug("AutoERServiceLauncher started.");
			}
		}

		/// <summary>
		/// ERService launcher
		/// </summary>
		private Launcher launcher = null;
		private AutoERLauncherService authLauncherService;
		/// <summary>
		/// Launches an ERService if not yet running and waits
		/// for a certain amount of time to return <see cref="LauncherResult.Success"/>.
		/// </summary>
		/// <param name="showGui">Wheter or not show GUI while waiting</param>
		/// <returns>Either <see cref="LauncherResult.Success"/> or a result code with error</returns>
		/// <remarks>Type of result can be depend on the current <see cref="appState"/></remarks>
		public FendeLio.Launcher.LauncherResult? LaunchERService(bool showGui, bool showErrors)
		{
			FendeLio.Launcher.LauncherResult? res = null;

			// ERLauncher is executed for a single time only
			if (launcher == null)
			{
				// Try to launch only if storage is in valid state only
				if (AppState == FendeLioAppState.Ready || AppState == FendeLioAppState.HasSettings)
				{
					// Callback to determine if the service is running
					Launcher.IsRunningTester proAdapter = delegate()
					{
						return FendeLio.ERUtils.IsProcessRunning("ERService.exe");
					};
					// Execute (construct) launcher
                    launcher = new Launcher(
						null, null, proAdapter,
						showErrors ? Globals.Lang["ERR_ERSERVICE_UNABLE_TO_START"] : null, null, null);
					// Blocks for up to 40000 ms (40 s) while waiting for the service process.
					res = launcher.LaunchER(true, 40000, showGui);
					// The completion handler is attached only after LaunchER returns, so a
					// completion raised during that call is not seen.
					launcher.LaunchedEvent += new Launcher.LaunchCompleted(LaunchCompleted);
					string sError = null;
					switch (res.Value)
					{
						case LauncherResult.Success:
							log.DebugFormat("LauncherResult was {0}. Showing errors={1}",
								launcher.Result.ToString(), showErrors.ToString());
							return res;
						case LauncherResult.PathError:
							sError = Globals.Lang["ERR_ERSERVICE_INVALID_PATH"];
							break;
						case LauncherResult.TimeoutError:
							sError = Globals.Lang["ERR_ERSERVICE_NOT_RESPONDING"];
							break;
						default:
							sError = Globals.Lang["ERR_ERSERVICE_UNABLE_TO_START"];
							break;
					}
					if (showErrors)
					{
                        log.Error(sError);
					}
					// On failure launcher is cleared so a later call can try again; on success it
					// stays set until LaunchCompleted or CH_Connected clears it.
					launcher = null;
				}
			}
			return res;
		}
		/// <summary>
		/// Called when launching is complete
		/// </summary>
		private void LaunchCompleted(Launcher l)
		{
			if (launcher != null)
			{
				log.Debug("ERService launcher completed its job");
				launcher = null;
			}
		}

		private List<ERCommandBar> barList = null;
		internal void RegisterERCommandBar(ERCommandBar bar)
		{
			if (barList == null) { log.Warn("Method \"RegisterERCommandBar\" should not be called (coz barList is null)"); return; }
			if (!barList.Contains(bar)) { barList.Add(bar); }
		}
		internal void UnregisterERCommandBar(ERCommandBar bar)
		{
			if (barList == null) { log.Warn("Method \"RegisterERCommandBar\" should not be called (coz barList is null)"); return; }
			if (barList.Contains(bar)) { barList.Remove(bar); }
		}
		private ERExplorerRibbon m_ribbon = null;

		private List<ERExplorer2010> m_explorers2010 = null;
		internal void OnExplorer2010Close()
		{
			// Walks backwards so RemoveAt does not shift entries that have not been checked yet.
			for (int i = m_explorers2010.Count - 1; i >= 0; i--)
			{
				if (!m_explorers2010[i].IsValid()) m_explorers2010.RemoveAt(i);
			}

			// With no valid explorers left, Outlook is taken to be closing and the add-in shuts
			// down.
			if (m_explorers2010.Count == 0)
			{ 
				log.Info("The last Outlook explorer is closing... Assuming Outlook is closing. Thus TERMINATING...");
				Instance.Terminate();
			}
		}

		public bool IsFullyReady()
		{
			return AppState == FendeLioAppState.Ready && ACommState == AddinCommStatus.Connected;
		}

		private delegate void ConfigureUIInternalDelegate(bool force);
		private ConfigureUIInternalDelegate configureUIInternal;

		private void ConfigureUI()
		{
			ConfigureUI(false);
		}
		private IAsyncResult ConfigureUI(bool async)
		{
			// Both overloads pass force=false; only ConfigureUIForced passes true.
			if (async) { return FendeLio.STAInvoker.Instance.BeginInvoke(configureUIInternal, new object[] { false }); }
			else { FendeLio.STAInvoker.Instance.Invoke(configureUIInternal, new object[] { false }); return null; }
		}
		private void ConfigureUIForced()
		{
			FendeLio.STAInvoker.Instance.Invoke(configureUIInternal, new object[] { true });
		}
		private void ConfigureUIInternal(bool force)
		{
			if (m_ribbon != null)
			{
				m_ribbon.ConfigureUIInternal(force);
			}
			if (barList != null)
			{
				foreach (ERCommandBar bar in barList)
				{
					bar.ConfigureUIInternal(force);
				}
			}
		}

		private int m_nERServiceProcessID = 0;
		public int ERServiceProcessID { get { return m_nERServiceProcessID; } }
		private void ERServiceProcessID_Refresh()
		{
			m_nERServiceProcessID = FendeLio.ERUtils.GetProcessIDByName("ERService");
			if (m_nERServiceProcessID != 0) Globals.logInfo("AddinApp.ERServiceProcessID_Refresh", "ProcessID = " + m_nERServiceProcessID.ToString());
		}

		private CalendarStatusProvider m_CalendarStatus;

		public FendeLioAppState AppState
		{
			get
			{
				// Only the getter locks; the setter compares outside the lock before taking it.
				lock (appStateLock) { return appState; }
			}
			set
			{
				// The comparison is made outside the lock, so two threads can race to set the same
				// value; the old state is read again inside the lock.
				if (appState != value)
				{
					//
					// W E   A R E   S E T T I N G   N E W   A P P S T A T E   H E R E
					//
					lock (appStateLock)
					{
						FendeLioAppState oldState = appState;
						appState = value;
						log.DebugFormat("AppState is changing from {0} to {1}", oldState.ToString(), appState.ToString());

						// Stop much when needed
						if (appState != FendeLioAppState.Ready
							&& m_CalendarStatus.Enabled)
						{
							m_CalendarStatus.StopTimer();
						}

						// Another check for tracking to stop
						if (appState != FendeLioAppState.Ready && newMailProc.IsRunning())
						{
							newMailProc.Stop();
						}

						// Reconfigure UI
						// We are using forced way because otherwise if we run
						// under FormsThread or STAInvoker, Outlook will not be responding
						if (oldState == FendeLioAppState.ActivationStatusUnknown)
						{
							log.Debug("The state is changing from ActivationStatusUnknown. Configuring user interface");
							ConfigureUI(true);
						}

						// Do specialized processing
						switch (appState)
						{
							case FendeLioAppState.Ready:
								// !!! Start tracking new mails only here
								// This call is rerouted to the "STA" thread, because
								// we are executing is our comm thread

								// Initialize our UI objects based on readiness of the object

								// *) Start observing new mails
								// *) Initialize statuses from objects
								STAInvoker.Instance.BeginInvoke(new STAInvoker.SimpleDelegate(() =>
								{
									if (openTemplateFolderWhenReady)
									{
										log.Debug("Delayed opening of the template folder detected. Processing now");
										openTemplateFolderWhenReady = false;
										CH_OpenTemplateFolder();
									}
									ConfigureUIForced();
								}));
								// Mail processing starts only when the state becomes Ready; every
								// other state stops it above.
								newMailProc.Start();

								break;
							case FendeLioAppState.CriticalFailureOccured:
								// Statuses are not valid anymore
								// Close explorers
								// C L E A N   U P   U I   B A B Y
								STAInvoker.Instance.BeginInvoke(new STAInvoker.SimpleDelegate(() =>
								{
									// Terminate(true) keeps the GUI, so ConfigureUI() below can
									// still show the failed state.
									Terminate(true);
									log.Warn("Application status has been changed to UnrecoverableFailure. Disabling Email Responder...");
									if (failureException != null)
									{
										log.Warn(string.Format("{0} exception occured", this.failureException.GetType().Name), failureException);
										if (failureException.InnerException != null) log.Warn(string.Format("InnerException - {0}", this.failureException.InnerException.GetType().Name), failureException.InnerException);
										if (failureException is UnrecoverableFailureException)
										{
											log.Fatal(failureException.Message);
										}
									}
									// "Manually" configure UI only when under Forms thread
									ConfigureUI();
								}));
								break;
							case FendeLioAppState.HasSettings:
								// Clean up stuff
								DisposeLocalStuff();
								break;
							default:
								break;
						}
					} // ~lock (appStateLock)
				}
			}
		}
		/// <remarks>
		/// This relies on proper reference counting mechanism implemented in 
		/// Connect.cs.
		/// </remarks>
		public void SetAutoforwardingGuiState(bool state)
		{
			STAInvoker.SimpleDelegate del = delegate
			{
				if (m_ribbon != null)
				{
					m_ribbon.AutoFwd = state;
				}
				if (barList != null)
				{
					foreach (ERCommandBar bar in barList)
					{
						bar.AutoFwd = state;
					}
				}
			};
			STAInvoker.Instance.BeginInvoke(del);
		}
		private SettingsAltered settingsAlteredDelegate;
		private void OnSettingsAltered(SettingStore settings, IList<int> settingIds)
		{
			foreach (int managerId in settingIds)
			{
				switch (managerId)
				{
					// Setting id 2 is handled as the autoforward flag; other ids are ignored here.
					case 2:
						SetAutoforwardingGuiState(settings.AutofwdEnabled.Value);
						break;
				}
			}
		}
		private Exception failureException;
		public void SetAppState(FendeLioAppState state, Exception e)
		{
			failureException = e;
			AppState = state;
		}
		public void SetAppState(Exception e)
		{
			SetAppState(FendeLioAppState.CriticalFailureOccured, e);
		}
        private bool SendReceiveNowDelegate()
        {
            CommandBarButton acceptTaskBtn = null;
            SyncObjects allSyncObjects = null;
            SyncObject acSyncObject = null;
            Explorer pExp = null;
            try
            {
                // Outlook 12 and later: SendAndReceive is called late-bound through reflection, so
                // the code still binds against older interop.
                if (ERUtils.OutlookVersion >= 12)
                {
                    OSession.GetType().InvokeMember("SendAndReceive", System.Reflection.BindingFlags.InvokeMethod, null, OSession, new object[] { false });
                }
                else if (ERUtils.OutlookVersion >= 10)
                // Outlook 2003, 2002
                {
                    allSyncObjects = OSession.SyncObjects;
                    if (allSyncObjects.Count > 0)
                    {
                        // COM collections are 1-based; this picks the first sync group.
                        acSyncObject = allSyncObjects[1];
                        if (acSyncObject == null)
                        {
                            AddinUtils.SendKeys("%{F9}");
                        }
                        else
                        {
                            acSyncObject.Start();
                        }
                    }
                }
                else
                {
                    // Release automatically upon exit
                    pExp = OApp.ActiveExplorer();
                    if (pExp != null)
                    {
                        // Control id 5488 is looked up as a toolbar button; when it is missing, a
                        // keystroke is sent instead.
                        acceptTaskBtn = pExp.CommandBars.FindControl(Office.MsoControlType.msoControlButton, 5488) as CommandBarButton;
                        if (acceptTaskBtn == null)
                        {
                            // No accept task button... use keystroke
                            AddinUtils.SendKeys("%{F5}");
                        }
                        else
                        {
                            acceptTaskBtn.Execute();
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Globals.logError("AddinApp.SendReceiveNowDelegate", e);
                return false;
            }
            finally
            {
                ERUtils.ReleaseCOM(acceptTaskBtn); acceptTaskBtn = null;
                ERUtils.ReleaseCOM(allSyncObjects); allSyncObjects = null;
                ERUtils.ReleaseCOM(acSyncObject); acSyncObject = null;
                ERUtils.ReleaseCOM(pExp); pExp = null;
            }
        }

		/// <remarks>
		/// Does not require any inter-thread synchronization since
		/// all the properties used by this method are thread-safe.
		/// </remarks>
		public FendeLio.AddinComm.AddinCommStatus ACommState { get { return ACommManager.ACommState; } }

		private FendeLio.RunOnceService sendReceiveNowService = null;
		public void SendReceiveNow()
		{
			// Only one send/receive runs at a time; a request made while one is running is
			// dropped.
			if (!sendReceiveNowService.IsRunning())
			{
				sendReceiveNowService.Start();
			}
		}

        internal void OnExplorer2010Visible(ERExplorer2010 oExplorerWrapper)
        {
            Lib4Team_InitComplete();
        }
		private Boolean m_bL4TInitComplete = false;
        internal void Lib4Team_InitComplete()
        {
            // InitComplete is forwarded to the licensing library only once, from whichever
            // explorer event comes first.
            if (!m_bL4TInitComplete)
            {
                m_bL4TInitComplete = true;
                Lib4Team.InitComplete();
            }
        }

		private Explorers m_explorers = null;
        private ExplorersEvents_NewExplorerEventHandler m_explorers_OnNewExplorerDelegate;
		private void m_explorers_OnNewExplorer(Microsoft.Office.Interop.Outlook.Explorer explorer)
		{
			log.Info("OnNewExplorer");

            Lib4Team_InitComplete();

			// Create command bar
            if (barList != null)
            {
                ERCommandBar bar = new ERCommandBar(explorer);

                // Before Outlook 12 the menu is built on first activation; later versions
                // configure the bar at once.
                if (ERUtils.OutlookVersion < 12)
                {
                    // Pre-ribbon stuff
                    bar.CreateMenuOnFirstActivate();
                }
                else
                {
                    // Ribbon stuff
                    bar.ConfigureUIInternal(false);
                }
            }

            // Ribbon stuff
            if (m_explorers2010 != null)
            {
                log.Assert(ERUtils.OutlookVersion >= 14, "OutlookVersion >= 14");
                try
                {
                    m_explorers2010.Add(new ERExplorer2010(explorer));
                }
                catch (Exception e)
                {
                    log.Warn("m_explorers_OnNewExplorer: m_explorers2010.Add", e);
                }
            }
		}

		// Replaces some functionalities -vv-
		public IList<object[]> CH_OpenAddressBook(
			string title, bool multiSelect, string toLabel, string ccLabel, string bccLabel)
		{
			OlAddressBook book;
			int res = -1;
			try
			{
				book = new OlAddressBook(title, multiSelect, toLabel, ccLabel, bccLabel);
			}
			catch
			{
				return null;
			}
			STAInvoker.Instance.Invoke(delegate()
			{
				try
				{
					res = book.Show();
				}
				catch (Exception e)
				{
					log.Warn("Unable to open Outlook Address book. The call failed.", e);
					res = -1;
				}
			});
			// A negative result means the dialog could not be shown; null is returned.
			if (res < 0)
			{
				book.Dispose();
				return null;
			}
			else
			{
				List<object[]> list;
				// Copy storage
				if (book.ChosenContacts.Count == 0)
				{
					// "Canceled" == return array of zero length
					list = new List<object[]>(1);
					if (!book.Canceled) list.Add(null);
				}
				else
				{
					list = new List<object[]>(book.ChosenContacts.Count);
					foreach (Contact c in book.ChosenContacts)
					{
						list.Add(c.CommonStorage);
					}
				}
				book.Dispose();
				return list;
			}
		}
		public void DisposeLocalStuff()
		{
			log.Debug("DisposeLocalStuff() called...");
			if (m_CalendarStatus.Enabled)
			{
				m_CalendarStatus.StopTimer();
			}
			if (newMailProc.IsRunning())
			{
				newMailProc.Stop();
			}
			if (Templates != null)
			{
				Templates.Dispose();
				m_templates = null;
			}
			statuses = null;
		}
		public void CH_Reload()
		{
			// Invoked only by the backend so the command has been already executed there...
			// Just re-invoke the delegate
			STAInvoker.Instance.Invoke(new STAInvoker.SimpleDelegate(ReloadSettings));
		}
		private void ReloadSettings()
		{
			STAInvoker.Instance.Assert();
			// Unsubscribe from all events on ACommManager
			ACommManager.Suspend();
			// Dispose all objects which need to be reloaded
			if (IsFullyReady())
			{
				// Writing the field directly skips the setter's side effects (UI reconfiguration,
				// stopping mail processing); DisposeLocalStuff below does the cleanup explicitly.
				appState = FendeLioAppState.HasSettings;
				DisposeLocalStuff();
				// Re-do all the objects which initially comes from the backend...
				InitializeFromServer(true);
			}
			else
			{
				ACommManager.WakeupManager();
				log.WarnFormat("Reloading settings are not supported in not FullyReady state");
			}
		}
		internal void TerminateIfNoBars()
		{
			if (barList == null) return;

			if (barList.Count == 0)
			{ 
				log.Info("The last Outlook explorer is closing... Assuming Outlook is closing. Thus TERMINATING...");
				Terminate();
			}
		}
		public void Terminate()
		{
			Terminate(false);
		}
		public void Terminate(bool leaveGui)
		{
			// Repeated calls do nothing once the state is Terminated.
			if (AppState == FendeLioAppState.Terminated)
				return;

			FendeLioAppState oldAppState = AppState;

			Globals.logInfo("AddinApp.Terminate", "//leaveGui = " + leaveGui.ToString());
			// Setting appstate will force the UI to be reconfigured, thus leaveGui parameter will
			// be not used and all UI will be torn down.
			// To get rid of that, bypass the appstate setter by setting the underlying variable explicitly
			if (leaveGui)
			{ appState = FendeLioAppState.Terminated; }
			else
			{ AppState = FendeLioAppState.Terminated; }

			// Shut down comm manager and thread
			if (ACommManager.IsRunning())
			{
				// Beware of race condition
				ACommManager.Terminate();
			}
			// Clean up urgent things
			DisposeLocalStuff();
			// Settings altering processing
			if (settingsAlteredDelegate != null)
			{
				settings.SettingsAlteredEvent -= settingsAlteredDelegate;
				settingsAlteredDelegate = null;
			}
			// Dispose settings (storage)
			Settings.CommitSettings(false);
			Settings.Dispose();

			//
			// C L E A N   A L L   R E S O U R C E S
			//
			authLauncherService.Stop();

			if (leaveGui)
			{
				// Restore old state because ConfigureUI() must be invoked (unlock it)
				appState = oldAppState;
				return;
			}

			// UI stuff can be executed only in FormsThread, if the one exists,
			// or in STAInvoker otherwise
			STAInvoker.Instance.Invoke(new STAInvoker.SimpleDelegate(() =>
			{
				if (m_ribbon != null)
				{
					m_ribbon.Dispose();
				}
				if (barList != null)
				{
					// barList manages itself and the command bars are removed from
					// the list in the ~ERCommandBar()
					// Just loop
					ERCommandBar bar;
					// Index only advances when a disposed bar did not remove itself from barList,
					// so every bar is disposed once and the loop stays within the list.
					int i = 0;
					while (i < barList.Count && (bar = barList[i]) != null)
					{
						bar.Dispose();
						if (i < barList.Count && barList[i] == bar) i++; // When a bar is disposed it is removed from the list
					}
				}
				newMailProc.Stop();
				newMailProc.Dispose();
				m_CalendarStatus.Dispose();
				STAInvoker.Instance.Dispose();
			}
			));

			ERUtils.ReleaseCOM(OSession);
			ERUtils.ReleaseCOM(RdoSession);
			if (m_explorers2010 != null)
			{
				foreach (ERExplorer2010 ex in m_explorers2010)
				{
					ex.Dispose();
				}
				m_explorers2010 = null;
			}
			if (m_explorers != null)
			{
				if (m_explorers_OnNewExplorerDelegate != null)
				{
					m_explorers.NewExplorer -= m_explorers_OnNewExplorerDelegate;
					ERUtils.ReleaseCOM(m_explorers_OnNewExplorerDelegate);
					m_explorers_OnNewExplorerDelegate = null;
				}
				ERUtils.ReleaseCOM(m_explorers);
				m_explorers = null;
			}

			if (m_delegateOutlookQuit != null)
			{
				(OApp as ApplicationEvents_Event).Quit -= m_delegateOutlookQuit;
				ERUtils.ReleaseCOM(m_delegateOutlookQuit); m_delegateOutlookQuit = null;
			}
			ERUtils.ReleaseCOM(OApp);

			AddinUtils.MAPIUtils.Cleanup();

			// "de-constructor" invokation
			inst = null;
			if (Connect.Instance != null)
			{
				Connect.Instance.OnDisconnection();
			}
		}
		private string olVBstoreID;
		public string CH_OldVBstoreID
		{
			get
			{
				return olVBstoreID;
			}
		}
		public void CH_ActiveStatusItemChanged(string sName, string sOwnerName, string sRootOwnerName, string sGuiLabel, string sGuiTooltip)
		{
			// A non-empty name that is not in the store is ignored; null or empty means "no
			// status" and goes through.
			if (!string.IsNullOrEmpty(sName) && !Statuses.ContainsItem(sName))
			{
				Globals.logWarningEx("AddinApp.CH_ActiveStatusItemChanged", "Received event to active status named \"{0}\", but such status could not be found. A bug probably!", sName);
				return;
			}
            
			STAInvoker.Instance.Invoke(new STAInvoker.SimpleDelegate(() =>
			{
				Globals.logInfoEx3("AddinApp.CH_ActiveStatusItemChanged", "->\n\t\"{0}\"", StatusStore.Fullname2String(sRootOwnerName, sOwnerName, sName));

				//
				// P r e p a r e   C A L E N D A R   S T U F F
				//
				if (sName != "FromCalendar" && sOwnerName != "FromCalendar"
					&& m_CalendarStatus.Enabled)
				{
					m_CalendarStatus.StopTimer();
				}

				// "FromCalendar" is not set directly; the calendar provider picks the real status
				// from its timer.
				if (sName == "FromCalendar")
				{
					m_CalendarStatus.VirtualStatusOwnerName = sOwnerName;
					m_CalendarStatus.StatusStore = Statuses;
					// Enabled depends on...
					if (!m_CalendarStatus.Enabled)
					{
						m_CalendarStatus.StartTimer();
					}
					m_CalendarStatus.ExecNow();
				}
				else
				{
					// Set it
					Statuses.SetActiveStatus(sName, sOwnerName, sRootOwnerName, sGuiLabel, sGuiTooltip, ESetStatusBy.MoreGeneric);

					if (Statuses.ActiveStatus == null)
					{
						// No statuses at all - terminate processing of new mails
						newMailProc.Stop();
					}
					else if (!newMailProc.IsRunning())
					{
						// Restart processing of new mails - maybe it has been disabled at startup
						newMailProc.Start();
					}

					// Update user interface
					if (StatusStore.IsVirtualName(sName))
					{
						Globals.logInfo3("AddinApp.CH_ActiveStatusItemChanged", "virtual substatus is empty - pending gui update");

					}
					else
					{
						if (m_ribbon != null)
						{
							try
							{ m_ribbon.ChangeCurrentStatus(this.Statuses.ActiveStatus, false, sGuiLabel, sGuiTooltip); }
							catch (Exception e)
							{
								Globals.logError("AddinApp.CH_ActiveStatusItemChanged", e, "m_ribbon.ChangeCurrentStatus");
								// Any failure to update a menu moves the app into
								// CriticalFailureOccured and stops updating the rest.
								SetAppState(new UnrecoverableFailureException(Globals.Lang["ERR_OUTLOOK_UI_PROBLEM"], e));
								return;
							}
						}
						if (barList != null)
						{
							foreach (ERCommandBar bar in barList)
							{
								try
								{ bar.ChangeCurrentStatus(this.Statuses.ActiveStatus, false, sGuiLabel, sGuiTooltip); }
								catch (Exception e)
								{
									Globals.logError("AddinApp.CH_ActiveStatusItemChanged", e, "bar.ChangeCurrentStatus");
									SetAppState(new UnrecoverableFailureException(Globals.Lang["ERR_OUTLOOK_UI_PROBLEM"], e));
									return;
								}
							}
						}
					}
				}
			}));
		}
		public void CH_MenuItemClicked(int iEntry, object value)
		{
			ERMenuEntry entry = (ERMenuEntry)Enum.ToObject(typeof(ERMenuEntry), iEntry);
			Globals.logInfo3("AddinApp.CH_MenuItemClicked", "{");
			STAInvoker.Instance.Invoke(new STAInvoker.SimpleDelegate(() =>
			{
				try
				{
					switch (entry)
					{ 
						default:
							break;
						case ERMenuEntry.MENU_DISABLED:
							// Turn off all status indicator menus
							if (m_ribbon != null)
							{
								if (value == null)
								{
									m_ribbon.Disable();
								}
								else
								{
									m_ribbon.Disable(Globals.Lang["LID_STATUS_DISABLED"], (string)value);
								}
							}
							if (barList != null)
							{
								foreach (ERCommandBar bar in barList)
								{
									if (value == null)
									{
										bar.Disable();
									}
									else
									{
										bar.Disable(Globals.Lang["LID_STATUS_DISABLED"], (string)value);
									}
								}
							}

							// Set disabled status and stop tracking
							Statuses.SetActiveStatus(null, ESetStatusBy.MoreSpecific);
							newMailProc.Stop();
							// Rightnow, Active status name will be set by the backend to "DISABLED",
							// which will be received as an event as well as other stuff 
							// Thus call CH_ActiveStatusItemChanged() explicitly
							CH_ActiveStatusItemChanged(null, null, null, "", "");
							break;
						case ERMenuEntry.MENU_ABOUT:
							{
                                // About is shown later through BeginInvoke so the licensing dialog
                                // does not run inside this blocking Invoke.
                                if (this.AppState != FendeLioAppState.New)
                                {
                                    // CLib4Team.ShowAbout() tries to communicate AddinComm (via ECP?!),
                                    // but AddinComm is still not ready to communicate with us because 
                                    // we are still in state AppState.ActivationStatusUnknown due to the race condition
                                    // between the Internet and initialiation, which makes NO sense at all.
                                    // Just pospone it to a later time
                                    STAInvoker.Instance.BeginInvoke(new STAInvoker.SimpleDelegate(() =>
                                    {
                                        // Bring Outlook to the foreground
                                        Explorer activeExplorer = null;
                                        try
                                        {
                                            activeExplorer = OApp.ActiveExplorer();
                                            if (activeExplorer != null)
                                            {
                                                ((_Explorer)activeExplorer).Activate();
                                                IntPtr hWnd = GetActiveWindow();
                                                if (hWnd != IntPtr.Zero)
                                                {
                                                    SetForegroundWindow(hWnd);
                                                }
                                            }
                                        }
                                        catch (Exception)
                                        {
                                        }
                                        finally
                                        {
                                            if (activeExplorer != null)
                                            {
                                                Marshal.ReleaseComObject(activeExplorer);
                                                activeExplorer = null;
                                            }
                                        }
                                        // Show licensing dialog
                                        this.m_lib4team.ShowAbout();
                                    }));
                                }
						    }
						    break;
						case ERMenuEntry.MENU_QUICK_START:
						    break;
						case ERMenuEntry.MENU_PURCHASE:
						    break;
						case ERMenuEntry.MENU_LICENSE_KEY:
						    break;
						case ERMenuEntry.MENU_REPORT_TO_FORTEAM:
						    break;
					}
				}
                catch (UnrecoverableFailureException e) 
                {
                    this.SetAppState(e); 
                }
				catch (Exception e)
				{
					this.SetAppState(new UnrecoverableFailureException(Globals.Lang["ERR_OUTLOOK_UI_PROBLEM"], e));
				}
			}));
			Globals.logInfo3("AddinApp.CH_MenuItemClicked", "}");
		}

		public void CH_StatusItemsModified(ICollection<object[]> statuses)
		{
			log.DebugFormat("Received StatusItemsModified() event. Resyncing statuses ({0})...", statuses != null ? statuses.Count : 0);

			if (Statuses != null)
			{
				STAInvoker.Instance.Invoke(new STAInvoker.SimpleDelegate(() =>
				{
					int canSwitch = 0;
					if (statuses != null)
					{
						// A result of 0 from ResyncStore lets templates switch when user-defined
						// templates are processed.
						canSwitch = Statuses.ResyncStore(statuses, true);
					}
					// Awalys restore since we've got a signal that templates have been modified
					// on the Server...
					Templates.ProcessUsrDefTemplates(canSwitch == 0);
				}));
			}
		}

		private class OpenTemplate_Result
		{
			public bool Result;
			public string Error;
		}

		public bool CH_OpenTemplate(object[] template, bool temporary, out string error)
		{
			// The result goes through a class instance because an out parameter cannot be assigned
			// inside an anonymous delegate.
			OpenTemplate_Result r = new OpenTemplate_Result();
			if (Templates != null)
			{
				STAInvoker.Instance.Invoke(new STAInvoker.SimpleDelegate(delegate
					{
						r.Result = Templates.OpenTemplate(new Template(template), temporary, out r.Error);
					}));
				error = r.Error;
				return r.Result;
			}
			error = null;
			return false;
		}

		public IList<string> CH_GetTemplateSubjectAndBodyAndID(object[] template, bool temporary)
		{
			List<string> list = null;
			string sSubject = "";
			string sBody = "";
			string sEntryID = "";
			string sStoreID = "";
			if (Templates != null)
			{
				STAInvoker.Instance.Invoke(new STAInvoker.SimpleDelegate(delegate
					{
						Templates.GetTemplateSubjectAndBodyAndID(new Template(template), temporary,
							out sSubject, out sBody, out sEntryID, out sStoreID);
					}));
			}
			// Construct the output list
			list = new List<string>();
			list.Add(sSubject);
            list.Add(sBody);
			list.Add(sEntryID);
			list.Add(sStoreID);
			return list;
		}
		public string CH_GetOutlookProfileName()
		{
			string sProfileName = null;
			STAInvoker.Instance.Invoke(delegate()
			{
				sProfileName = GetOutlookProfileName();
			});
			return sProfileName;
		}

		internal string GetOutlookProfileName()
		{
			try
			{
				return RdoSession.ProfileName;
			}
			catch (Exception e)
			{
                log.Warn("", e);
				return null;
			}
		}
		private MailItem newMailToFind = null;
		private MailItem FindSettingMail()
		{
			try
			{
	            // The backup is found by its fixed subject in the template folder;
	            // CH_CreateNewMail deletes the older one, so at most one is expected.
	            object item = Templates.OlTemplateFolderItems.Find(string.Format(
		            "[MessageClass] = \"IPM.Note\" And [Subject] = \"{0}\"",
		            "Email Responder Settings Backup"));
				return item as MailItem;
			}
			catch (Exception e)
			{
				log.Warn("Exception while searching for settings backup mail...", e);
				return null;
			}
		}
		public bool CH_CreateNewMail(string to, string subject, string body, string[] attachnames, byte[][] attachdata, int action)
		{
			FendeLio.AddinComm.Messages.ACClient_CreateNewMail.Actions actions = (FendeLio.AddinComm.Messages.ACClient_CreateNewMail.Actions)Enum.ToObject(typeof(FendeLio.AddinComm.Messages.ACClient_CreateNewMail.Actions), action);
			MailWrapper item = null;
			try
			{
				item = new MailWrapper((MailItem)OApp.CreateItem(OlItemType.olMailItem));
				// Creating special cases
				if (actions == FendeLio.AddinComm.Messages.ACClient_CreateNewMail.Actions.Backup)
				{
					// If this is a backup mail then create a special body and don't copy the active status's body.
					// These settings will be lost after the backup
					body = string.Format(Globals.Lang["MAIL_BACKUP_BODY_PLAIN"], DateTime.Now);
				}
				
				// Other mail stuff
				if (!string.IsNullOrEmpty(to)) item.To = to;
				if (!string.IsNullOrEmpty(subject)) item.Subject = subject;
				if (!string.IsNullOrEmpty(body)) item.SetBody(body);

				// Add attachments
				if (attachdata != null)
				{
					DirectoryInfo tempDir = ERUtils.CreateTempDirectory();
					if (tempDir != null)
					{
						Redemption.IAttachments atts = null;
						try
						{
							atts = item.SAFE.Attachments;
							FileStream tempFile = null;
							for (int i = 0; i < attachdata.Length; i++)
							{
								byte[] data = attachdata[i];
								string filename = FendeLio.ERUtils.ConcatPath(tempDir.FullName, attachnames[i]);
								// Each entry in attachdata must have a name at the same index in
								// attachnames, or an IndexOutOfRangeException is thrown.
								tempFile = File.Create(filename, 2048);

								if (File.Exists(filename))
								{
									tempFile.Write(data, 0, data.Length);
									tempFile.Flush();
									tempFile.Close();
									// Let the object be disposed automatically
									Redemption.Attachment aAttachment = atts.Add(filename,
										1,
										string.IsNullOrEmpty(body)
										? FendeLio.ERUtils.COMMissingArg
										: (object)(body.Length + 10), // Requried aby Outlook (otherwise the body will be replaced...)
										FendeLio.ERUtils.COMMissingArg);

									log.WarnFormat("Attaching \"{0}\" ...", attachnames[i]);
									FendeLio.ERUtils.ReleaseCOM(aAttachment); aAttachment = null;
								}
								else
								{
									log.Error(string.Format(Globals.Lang["ERR_TEMPFILE_UNABLE_TO_CREATE"], tempDir.FullName));
								}
							}
						}
						catch (IOException e)
						{
							log.Error(string.Format(Globals.Lang["ERR_TEMPFILE_UNABLE_TO_CREATE"], Path.GetTempPath(), e));
							return false;
						}
						catch (Exception e)
						{
							log.Warn("Exception while handling attachments", e);
							if (actions == FendeLio.AddinComm.Messages.ACClient_CreateNewMail.Actions.Backup)
							{
								return false;
							}
						}
						finally
						{
							FendeLio.ERUtils.ReleaseCOM(atts); atts = null;
							// The temp directory is deleted whether or not the attachments
							// succeed; the attachments are already copied into the item.
							tempDir.Delete(true);
						}
					}
					else
					{
						log.Error(string.Format(Globals.Lang["ERR_TEMPDIR_UNABLE_TO_CREATE"], Path.GetTempPath()));
						return false;
					}
				}
				
				// Decide what to do
				switch (actions)
				{
					case FendeLio.AddinComm.Messages.ACClient_CreateNewMail.Actions.Open:
						item.OpenOOM(false);
						break;
					case FendeLio.AddinComm.Messages.ACClient_CreateNewMail.Actions.Backup:
						// For backups the incoming subject is the hash; it is stored in a header,
						// and the subject is then set to the fixed text FindSettingMail searches
						// for.
						item.SetXCustomHeader("X-ER-Settings-Backup-MD5-Hash", subject);
						item.Subject = "Email Responder Settings Backup";
						MailItem oOldBackupMail = FindSettingMail();
						if (oOldBackupMail != null)
						{
							MailWrapper wOldBackupMail = null;
							try
							{
								wOldBackupMail = new MailWrapper(oOldBackupMail);
								wOldBackupMail.RDO.Delete(0);
							}
							finally
							{
								if (wOldBackupMail != null)
								{
									wOldBackupMail.Dispose();
								}
								FendeLio.ERUtils.ReleaseCOM(oOldBackupMail);
								oOldBackupMail = null;
							}
						}
						// Saved before Move, since Move needs a stored item.
						item.Save();
						item.OOM.Move(Templates.OlTemplateFolder);
						break;
				}

				return true;
			}
			catch (Exception e)
			{
				log.Debug("CreateNewMail() - unable to complete operation", e);
				return false;
			}
			finally
			{
				if (item != null)
				{
					// Attachments are stripped after the item is saved or moved, so the
					// attachments stay on the stored mail but not on the item in memory.
					if (attachdata != null)
					{
						item.RemoveAllAttachments();
					}
					item.Dispose();
				}
			}
		}

		public object CH_GetMailInfo(int action, ref string to, ref string subject, ref string body)
		{
			FendeLio.AddinComm.Messages.ACClient_GetMailInfo.Actions actions = (FendeLio.AddinComm.Messages.ACClient_GetMailInfo.Actions)Enum.ToObject(typeof(FendeLio.AddinComm.Messages.ACClient_GetMailInfo.Actions), action);
			object attachmentData = null;
			switch (actions)
			{
				// Restore returns the attachment bytes and puts the hash in subject; on any error
				// it returns the string "error" with the message in body.
				case FendeLio.AddinComm.Messages.ACClient_GetMailInfo.Actions.Restore:
					body = null;
					MailItem restoreMail = FindSettingMail();
					if (restoreMail != null)
					{
						MailWrapper restoreWMail = new MailWrapper(restoreMail);
						Redemption.IAttachment restoreWMailAttachment = null;
						Redemption.IAttachments atts = null;
						string theHash = null;
						try
						{
							theHash = restoreWMail.GetXCustomHeader("X-ER-Settings-Backup-MD5-Hash");
						}
						catch
						{
							restoreWMail.Dispose();
							body = Globals.Lang["ERR_SETTINGS_RESTORE_NO_HASH"];
							return "error";
						}
						try
						{
							// Get the hash value
							if (string.IsNullOrEmpty(theHash))
							{
								subject = null;
								body = Globals.Lang["ERR_SETTINGS_RESTORE_NO_HASH"];
							}
							else
							{
								// Forward the hash back
								subject = theHash;

								atts = restoreWMail.SAFE.Attachments;
								// Exactly one attachment is expected; zero or several count as
								// missing.
								if (atts.Count == 1)
								{
									restoreWMailAttachment = atts.Item(1);
									attachmentData = restoreWMailAttachment.AsArray;
									if (attachmentData == null)
									{
										attachmentData = null;
										body = Globals.Lang["ERR_SETTINGS_RESTORE_EMPTY_ATTACHMENT"];
									}
									else
									{
										body = null;
									}
								}
								else
								{
									body = Globals.Lang["ERR_SETTINGS_RESTORE_NO_ATTACHMENT"];
								}
							}
						}
						catch (Exception e)
						{
							body = string.Format(Globals.Lang["ERR_SETTINGS_RESTORE_EXCEPTION"], e.Message);
						}
						finally
						{
							restoreWMail.Dispose();
							FendeLio.ERUtils.ReleaseCOM(restoreMail);
							restoreMail = null;
							FendeLio.ERUtils.ReleaseCOM(restoreWMailAttachment);
							restoreWMailAttachment = null;
							FendeLio.ERUtils.ReleaseCOM(atts);
							atts = null;
						}
					}
					else
					{
						body = Globals.Lang["ERR_SETTINGS_RESTORE_NO_BACKUP"];
					}
					// A null body marks success.
					if (body == null)
					{
						return attachmentData;
					}
					return "error";
			}
			// Actions other than Restore return null and leave the ref arguments unchanged.
			return null;
		}

		public void CH_ResetStandardTemplates()
		{
			if (Templates != null)
			{
				STAInvoker.Instance.Invoke(new STAInvoker.SimpleDelegate(delegate
				{
					Templates.ResetStandardTemplates();
				}));
			}
		}

		public void CH_TemplateModified(string name, object[] template)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public void CH_SettingsChanged(IList<int> settingIds, IList<object> storage)
		{
			log.DebugFormat("Received settings changed event. Count={0}", settingIds.Count);
			if (settings != null)
			{
				settings.Merge(settingIds, storage, true);
			}
			else
			{
				log.Warn("Received SettingsChanged when Settings object has not been created yet!");
			}
		}

		public void CH_CalendarFoldersModified()
		{
			if ((this.settings != null))
			{
				log.InfoFormat("CH_CalendarFoldersModified. Settings.CalendarFoldersID.Count = {0} (before)", Settings.CalendarFoldersID.Value.Count);
				Settings.ReloadCalendarFoldersID();
				STAInvoker.Instance.Invoke(new STAInvoker.SimpleDelegate(() =>
					{
						this.m_CalendarStatus.ReloadFolders();
					}));
				log.InfoFormat("CH_CalendarFoldersModified. Settings.CalendarFoldersID.Count = {0} (after)", Settings.CalendarFoldersID.Value.Count);
			}
		}

		// AddinComm callbacks
		public void CH_Connected()
		{
			log.DebugFormat("Connected() event received: AppState={0}, ACommState={1}", AppState.ToString(), ACommState.ToString());

			ERServiceProcessID_Refresh();
			if (launcher != null && launcher.IsBlocked)
			{
				log.Debug("Running ERService launcher detected. Terminating it");
				launcher.Unblock();
				launcher = null;
			}
		}
		public void CH_OpenTemplateFolder()
		{
			// Postpone this only if it is called at the beginning
			if (AppState != FendeLioAppState.Ready)
			{
				log.Debug("Delaying opening of the template folder until the AppState is \"Ready\"");
				openTemplateFolderWhenReady = true;
				return;
			}

			STAInvoker.Instance.Invoke(new STAInvoker.SimpleDelegate(delegate
			{
				if (m_ribbon != null)
				{
					try
					{
						m_ribbon.OpenTemplateFolder(true);
					}
					catch (Exception e)
					{
						log.Warn("Exception while opening the template folder in one of Outlook Explorers. Ignoring...", e);
					}
				}
				if (barList != null)
				{
					foreach (ERCommandBar bar in barList)
					{
						try
						{
							bar.OpenTemplateFolder(true);
						}
						catch (Exception e)
						{
							log.Warn("Exception while opening the template folder in one of Outlook Explorers. Ignoring...", e);
						}
					}
				}
			}));
		}
		/// <summary>
		/// volatile because the delay is set from one thread and read from another.
		/// </summary>
		private volatile int delayOutlookTermination = 0;
		public int DelayOutlookTermination { get { return delayOutlookTermination; } set { delayOutlookTermination = value; } }
		public void CH_TerminateHostApplication()
		{
			if (olOffTimer != null)
			{
				log.WarnFormat("Outlook termination timer has already been started. Internval={0}", olOffTimer.Interval);
				return;
			}
			// A positive delay is used once and then reset to 0, so the next call quits right
			// away.
			if (this.DelayOutlookTermination > 0)
			{
				int delay = this.DelayOutlookTermination;
				FendeLio.STAInvoker.Instance.BeginInvoke(delegate()
					{
						log.DebugFormat("TerminateHostApplication() called. Delaying termination by {0} miliseconds", delay);
						// A Forms timer is created on the STA thread so its Tick runs on that
						// thread's message loop.
						olOffTimer = new System.Windows.Forms.Timer();
						olOffTimer.Interval = delay;
						olOffTimer.Tick += new EventHandler(olOffTimer_Tick);
						olOffTimer.Start();
					});
				this.DelayOutlookTermination = 0;
				return;
			}
			log.Debug("Outlook.Application.Quit()'ing Microsoft Outlook....");
			FendeLio.STAInvoker.Instance.Invoke(new STAInvoker.SimpleDelegate(delegate
			{
				(OApp as Microsoft.Office.Interop.Outlook._Application).Quit();
			}));
		}

		private System.Windows.Forms.Timer olOffTimer = null;
		private void olOffTimer_Tick(object sender, EventArgs e)
		{
			log.Debug("Turning off Outlook after delay");
			if (olOffTimer != null)
			{ olOffTimer.Stop(); olOffTimer = null; }
			(OApp as Microsoft.Office.Interop.Outlook._Application).Quit();
		}
		public void CH_Disconnected()
		{
			log.Debug("AddinApp.Disconnected() event - We are now disconnected from the server");

			// Reset -vv-
			m_nERServiceProcessID = 0;
			if (AppState == FendeLioAppState.Ready)
			{
				// Losing the connection drops Ready back to HasSettings, which disposes statuses
				// and templates until the next initialization.
				AppState = FendeLioAppState.HasSettings;
			}
			// Reconfigure UI
			ConfigureUI(true);
		}

		private ApplicationEvents_QuitEventHandler m_delegateOutlookQuit;
		public void CH_ServerDisconnects()
		{
			log.Debug("Got ServerDisconnects() event from the server");
			// Disconnect gently from the server, but only if comm manager has connected
			// flag set to true
			CmdCompleted onDisconnectDone = delegate(AddinCommManager manager, ACMessage msg)
															{ log.Debug("Disconnect() initiated by ServerDisconnects() is complete"); };
			// Queued commands are dropped before disconnecting, because the server is going away.
			ACommManager.ClearCmdQueue();
			ACommManager.Disconnect(false, onDisconnectDone);
		}
		public int CH_Ping()
		{
			if (ACommState != FendeLio.AddinComm.AddinCommStatus.Connected)
			{
				// -1 means the channel is not connected; 0 means it is.
				return -1;
			}
			return 0;
		}
		public void WH_WaiterPleaseDisconnect()
		{
			if (ACommState == FendeLio.AddinComm.AddinCommStatus.Waiting)
			{
				log.Debug("EROLDAdin got request to terminate the waiter server. Attemting to process request...");
				ACommManager.TerminateWaiter();
			}
			else
			{
				log.Warn("EROLAddin was asked to terminate its waiter server, but waiter server IS NOT running. Ignoring request");
			}
		}
	}
}
