/*
 * Shared core of the application: it owns the settings, template, status, schedule and account
 * stores, the AddinComm manager and the notification sink `notif`. Hooks arriving over the
 * AddinComm channel (the SH_ methods) usually update the local stores first and then forward the
 * same call to `notif`. `AppState` changes reach `notif` first and then `StateChangedEvent`
 * subscribers. A subclass must set `notif`, `addinCommManager` and `templates` before calling the
 * base `Initialize`. Optional handlers on the settings store push altered settings to the addin
 * and commit them automatically.
 */
namespace FendeLio.Application
{
    using FendeLio.AddinComm;
    using FendeLio.AddinComm.Messages;
    using FendeLio.Accounts;
    using FendeLio.Logging;
    using FendeLio.Messages;
    using FendeLio.Schedules;
    using FendeLio.Settings;
    using FendeLio.Statuses;
    using FendeLio.Templates;
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Threading;

    public abstract class FendeLioApp : 
        IServerHooks, IServerNotifications
    {
        /// <summary>
        /// Set only by `CreateApplication`, so `Instance` stays null until a client application has
        /// been created.
        /// </summary>
        private static FendeLioApp currentApp = null;
        private FendeLioAppStateChanged /* *NONVOLATILE* */ m_onStateChanged;
        protected FendeLioAppState appState;

        /// <summary>
        /// The accessors are lock-free. Each one reads the current delegate, builds a new combined
        /// or reduced delegate, and swaps it in with a compare-and-exchange. If another thread
        /// changed the field in between, the loop retries with the value it found.
        /// </summary>
        public event FendeLioAppStateChanged StateChangedEvent
        {
            add
            {
                FendeLioAppStateChanged prevHandler;
                FendeLioAppStateChanged curHandler = m_onStateChanged;
                do
                {
                    prevHandler = curHandler;
                    FendeLioAppStateChanged newHandler = (FendeLioAppStateChanged)Delegate.Combine(prevHandler, value);
                    // `CompareExchange` returns the value it found. If that is still
                    // `prevHandler`, the swap took effect and the loop ends. Otherwise
                    // `curHandler` holds the other thread's delegate for the next try.
                    curHandler = Interlocked.CompareExchange(ref m_onStateChanged, newHandler, prevHandler);
                } while (curHandler != prevHandler);
            }

            remove
            {
                FendeLioAppStateChanged prevHandler;
                FendeLioAppStateChanged curHandler = m_onStateChanged;
                do
                {
                    prevHandler = curHandler;
                    FendeLioAppStateChanged newHandler = (FendeLioAppStateChanged)Delegate.Remove(prevHandler, value);
                    curHandler = Interlocked.CompareExchange(ref m_onStateChanged, newHandler, prevHandler);
                } while (curHandler != prevHandler);
            }
        }

        protected SettingStore settings;                // available if not fatal error or ActivationTrailIsOver
        protected TemplateStore templates;      // always available
        protected ACStatusStore m_statuses;             // aways avaliable
        protected StatusScheduleList m_lstSchedules;    // aways available
        protected AccountStore accounts;
        static ERLogger log;

        #region Constructor/Destructor
        /// <summary>
        /// Does not call `Initialize`. The derived constructor must call it after filling the
        /// required fields.
        /// </summary>
        protected FendeLioApp( IERCoreAppNotifications notif, FendeLioAppState initialState )
        {
            this.notif = notif;
            appState = initialState;
            if( null == log )
                log = new ERLogger( typeof( FendeLioApp ) );
        }

        /// <summary>
        /// Only checks that the three critical fields are set. Settings, statuses, schedules and
        /// accounts may legitimately be null here.
        /// </summary>
        protected virtual void Initialize()
        {
            if( ( null == notif ) ||
                ( null == addinCommManager ) ||
                ( null == templates ) )
            {
                throw new APIUsageException( "A required critical field was not initialized" );
            }
        }
        #endregion

        #region Properties
        public static FendeLioApp Instance
        {
            get
            {
                return currentApp;
            }
        }

        public SettingStore Settings
        {
            get
            {
                return settings;
            }
        }

        public TemplateStore Templates
        {
            get
            {
                return templates;
            }
        }

        public ACStatusStore Statuses
        {
            get
            {
                return m_statuses;
            }
        }

        public StatusScheduleList Schedules
        {
            get
            {
                return m_lstSchedules;
            }
        }

        public abstract OperatingMode Mode
        {
            get;
        }

        public FendeLioAppState AppState
        {
            get
            {
                return appState;
            }
            set
            {
                // Assigning the current value again raises nothing. A change goes first to
                // `notif.OnAppStateChanged` and then to the event subscribers, both with the old
                // and new state.
                if( appState != value )
                {
                    FendeLioAppState oldState = appState;

                    appState = value;

                    notif.OnAppStateChanged( oldState, appState );

                    if( null != m_onStateChanged )
                    {
                        m_onStateChanged.Invoke( oldState, appState );
                    }
                }
            }
        }

        private Exception failureException;
        public Exception FailureException
        {
            get
            {
                return failureException;
            }
        }

        /// <summary>
        /// Sets Application state to \p state and notes the \p e in
        /// a field that can be accessed through FailureException property.
        /// </summary>
        /// <param name="state"></param>
        /// <param name="e"></param>
        public void SetAppState(FendeLioAppState state, Exception e)
        {
            // Stored before the state change, so handlers run by the `AppState` setter already see
            // the new exception through `FailureException`.
            failureException = e;
            AppState = state;
        }

        /// <summary>
        /// Simple helper method for the common case (of unreoverable failure) to take down the 
        /// 
        /// N.b. Passed value is never null!
        /// </summary>
        /// <param name="e"></param>
        public void SetAppState(Exception e)
        {
            // Its signature fits `AddinCommManager.ReportUnrecoverableFailure`. The client passes
            // it to `ERCommManager` as that callback.
            SetAppState(FendeLioAppState.UnrecoverableFailure, e);
        }
        #endregion

        #region AddinComm
        public ERCommManager ACommManager                       // available if not fatal error or ActivationTrailIsOver
        {
            get
            {
                return addinCommManager;
            }
        }

        /// <summary>
        /// Shortcut to ACommManager.ACommState
        /// </summary>
        public AddinCommStatus ACommState
        {
            get
            {
                if (null != addinCommManager)
                {
                    return addinCommManager.ACommState;
                }
                else
                {
                    // reasonable default for all situations we don't
                    // have the object, e.g. during unsuccessfull load 
                    // or something...
                    return AddinCommStatus.INITIAL;
                }
            }
        }

        public bool IsAddinCommServerUp()
        {
            // `ABNORMAL_DISCONNECT` still counts as up, so only the other statuses report the
            // server as down.
            return ((AddinCommStatus.OK == ACommState) || (AddinCommStatus.ABNORMAL_DISCONNECT == ACommState));
        }

        public bool IsFullyReady()
        {
            // Both must hold: the activation state is `Ready` and the AddinComm status is `OK` or
            // `ABNORMAL_DISCONNECT`. Settings sync, command mails and settings reload depend on
            // this.
            return ((FendeLioAppState.Ready == AppState) && (IsAddinCommServerUp()));
        }

        protected IERCoreAppNotifications notif;                // initialized in constructor
        protected ERCommManager addinCommManager;               // available if not fatal error or ActivationTrailIsOver
        #endregion

        #region Creating application context
        public static FendeLioApp CreateClientApplication(IERCoreAppNotifications notif)
        {
            return CreateApplication(notif, OperatingMode.Client);
        }

        private static FendeLioApp CreateApplication(IERCoreAppNotifications notif, OperatingMode mode)
        {
            if (null == log)
                log = new ERLogger(typeof(FendeLioApp));

            if (OperatingMode.Server == mode)
            {
                throw new NotSupportedException("Server operating mode is not supported in this version");
            }

            // Replaces any earlier instance. The FendeLioAppClient constructor also sets its own
            // static instance.
            currentApp = new FendeLioAppClient(notif);       // Interesting; singlenton automagically accessible through this.Instance

            return currentApp;
        }
        #endregion

        /// <summary>
        /// Throws if called while `addinCommManager` is null, for example after a failed client
        /// initialization.
        /// </summary>
        public void StartAddinCommManager()
        {
            addinCommManager.StartManager();
        }

        /// <summary>
        /// Passed to `ERCommManager` as its `ConnectionStateChanged` callback. It maps AddinComm
        /// statuses onto `AppState`, then always forwards the change to `notif`, even after a
        /// termination.
        /// </summary>
        protected virtual void OnAddinCommStateChanged(AddinCommStatus oldState, AddinCommStatus newState)
        {
            switch (newState)
            {
                // In client mode the manager reports `PORT_IS_BUSY` when the connection test
                // returns `OK`, that is when another instance already answers on the port. This
                // instance then shuts itself down.
                case AddinCommStatus.PORT_IS_BUSY:
                    log.Debug("TERMINATING because the other Email Responder instance is running on our AddinComm port.");
                    Dispose(); // settings will flush here, which can cause errors

                    // After `Dispose` the settings field is null, so `Terminate` skips its own
                    // settings disposal.
                    Terminate();
                    break;

                case AddinCommStatus.WAITER_CLIENT:
                    AppState = FendeLioAppState.AddinCommNotConnected;
                    break;

                case AddinCommStatus.SERVICE_UNAVAILABLE:
                    AppState = FendeLioAppState.AddinCommNotConnected;
                    break;

                case AddinCommStatus.SECURITY:
                case AddinCommStatus.OTHER:
                    /* *
                     * Already have logged these error situations!
                     * */
                    AppState = FendeLioAppState.UnrecoverableFailure;
                    break;

                default:
                    /* *
                     * Informational status, transitory state, or normal state... Who cares!
                     * */
                    break;
            }

            notif.OnAddinCommStateChanged(oldState, newState);
        }
        #region Settings
        // Callback delegates kept hold of in order we can unregister it in destructor
        protected SettingsAltered delSettingsAlteredToSync;
        protected SettingsAltered delSettingsAlteredLocal;
        protected SettingsAltered delSettingsAlteredAutoCommit;

        /// <summary>
        /// True exactly while a sync handler is attached. The delegate is kept so that `-=` can
        /// detach the same instance. Assignments are ignored while `Settings` is null, for example
        /// after `Dispose`.
        /// </summary>
        public bool SyncSettingsWithAddin 
        { 
            get
            {
                // Value getter
                return (null != delSettingsAlteredToSync);
            }
            set
            {
                // Value setter
                if( (value != SyncSettingsWithAddin) && (null != Settings) )
                {
                    if(value)
                    {
                        delSettingsAlteredToSync = new SettingsAltered( SettingsAlteredForSync );
                        Settings.SettingsAlteredEvent += delSettingsAlteredToSync;
                    }
                    else
                    {
                        Settings.SettingsAlteredEvent -= delSettingsAlteredToSync;
                        delSettingsAlteredToSync = null;
                    }
                }
            }
        }

        private void SettingsAlteredForSync( SettingStore settings, IList<int> settingIds )
        {
            // Changes made before the app is fully ready are not sent, and nothing queues them for
            // later.
            if( IsFullyReady() )
            {
                log.DebugFormat( "Received Settings Altered event (count={0}). Sending to the addin", settingIds.Count );

                // Builds two parallel arrays from the changed ids. For example, ids [3, 7] give
                // iArr [3, 7] and oArr [storage of 3, storage of 7].
                int[] iArr = new int[settingIds.Count];
                object[] oArr = new object[settingIds.Count];
                for( int ii = 0; ii < settingIds.Count; ii++ )
                {
                    iArr[ii] = settingIds[ii];
                    oArr[ii] = ( settings[settingIds[ii]] as ISetting ).CommonStorage;
                }

                ACVoidMessage request = new ACNotify_SettingsChanged( iArr, oArr );
                // Non-blocking, so the settings event returns without waiting for the addin.
                ACommManager.ExecCmdNonBlock( request );
            }
        }

        /// <summary>
        /// Same attach/detach pattern as `SyncSettingsWithAddin`. Both handlers hang on the same
        /// `SettingsAlteredEvent`.
        /// </summary>
        public bool SettingsAutoCommit 
        { 
            get
            {
                // Value getter
                return (null != delSettingsAlteredAutoCommit);
            }
            set
            {
                // Value setter
                if( value != SettingsAutoCommit && null != Settings )
                {
                    if(value)
                    {
                        delSettingsAlteredAutoCommit = new SettingsAltered( SettingsAlteredAutoCommit );
                        Settings.SettingsAlteredEvent += delSettingsAlteredAutoCommit;
                    }
                    else
                    {
                        Settings.SettingsAlteredEvent -= delSettingsAlteredAutoCommit;
                        delSettingsAlteredAutoCommit = null;
                    }
                }
            }
        }

        private void SettingsAlteredAutoCommit( SettingStore settings, IList<int> settingIds )
        {
            // Commits the store that raised the event, not the `settings` field, and writes only
            // altered values.
            settings.CommitSettings( true );
        }
        #endregion
        #region Data management
        /// <summary>
        /// Disposes the settings and drops all store references. `notif` and `addinCommManager` are
        /// kept. Afterwards the store properties return null, and the two settings switches can no
        /// longer be changed.
        /// </summary>
        protected void Dispose()
        {
            if(null != settings)
            {
                settings.Dispose();
                settings = null;
            }
            templates = null;
            m_statuses = null;
            m_lstSchedules = null;
            accounts = null;
        }

        /// <summary>
        /// Reloads settings (load, initialize, notify about it, whatever...)
        /// </summary>
        /// <param name="oOtherSettings">If null, reload from registry</param>
        /// <returns>False if unable to do this (e.g. if it's not appropriate; for example not allowed on a RDP session)</returns>
        public virtual bool ReloadSettings( SettingStore oOtherSettings )
        {
            // The reload notice goes to the clients without blocking. This base version always
            // reports success.
            ACNotifyClients_Reload request = new ACNotifyClients_Reload();
            ACommManager.ExecCmdNonBlock( request );

            notif.OnReloadSettings( oOtherSettings );

            return true;
        }
        #endregion
        #region Termination
        public virtual void Terminate()
        {
            // The state is set to `Terminating` first, so a nested or repeated call made while
            // terminating returns at once.
            if (AppState != FendeLioAppState.Terminating)
            {
                AppState = FendeLioAppState.Terminating;

                // The manager is stopped before the final settings commit.
                if (ACommManager.IsRunning())
                {
                    ACommManager.Terminate();
                }

                // Commits all settings, not only altered ones, before the stores are released.
                UpdateAndCommitSettings( false );

                if(null != settings)
                {
                    // Detached before disposal, so no further sync messages are built from a store
                    // being torn down.
                    SyncSettingsWithAddin = false;
                    settings.Dispose();
                }

                if ( null != m_statuses )
                {
                    m_statuses.Dispose();
                }

                Dispose();
            }
        }
        #endregion
        #region Ancillary methods
        /// <summary>
        /// `UpdateAndCommitSettings` calls this before `CommitSettings`, so whatever the status
        /// store and schedule list do in their `UpdateSettings` is done before the commit. Null
        /// stores are skipped.
        /// </summary>
        public void UpdateSettings()
        {
            if( null != m_statuses )
            {
                m_statuses.UpdateSettings();
            }

            if( null != m_lstSchedules )
            {
                m_lstSchedules.UpdateSettings();
            }
        }

        public void CommitSettings(bool onlyAltered)
        {
            if( null != settings )
            {
                // `notif` is told only when a settings store exists and has been committed.
                settings.CommitSettings( onlyAltered );

                if( null != notif )
                {
                    notif.OnSettingsCommited();
                }
            }
        }

        public void UpdateAndCommitSettings( bool onlyAltered )
        {
            UpdateSettings();
            CommitSettings(onlyAltered);
        }
        #endregion
        #region Hooks from the output DLL (i.e. IERAddinHooks)
        /// <summary>
        /// `Synchronized` makes each marked instance method lock on this object, so these hooks run
        /// one at a time. Calls between them on the same thread still work, because the monitor is
        /// reentrant.
        /// </summary>
        [MethodImpl( MethodImplOptions.Synchronized )]
        public void SH_DisablingStatus()
        {
            notif.SH_DisablingStatus();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SH_ActiveStatusItemChanging( string Name, bool CurrentlyChecked )
        {
            notif.SH_ActiveStatusItemChanging( Name, CurrentlyChecked );
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SH_ActiveStatusItemChanged( string sName, string sOwnerName, string sRootOwnerName, string sGuiLabel, string sGuiTooltip, ESetStatusBy nSetBy, string sDebugInfo )
        {
            // The local status store is updated before the notification sink hears of the change.
            Statuses.SetActiveStatus( sName, sOwnerName, sRootOwnerName, sGuiLabel, sGuiTooltip, nSetBy );
            notif.SH_ActiveStatusItemChanged( sName, sOwnerName, sRootOwnerName, sGuiLabel, sGuiTooltip, nSetBy, sDebugInfo );
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SH_MenuItemClicked( ERMenuEntry entry, object value )
        {
            // Choosing Disabled clears the active status (null) as a user action.
            if( entry == ERMenuEntry.Menu_Disabled )
            {
                m_statuses.SetActiveStatus( null, ESetStatusBy.User );
            }
            else if( entry == ERMenuEntry.Menu_AutoFwd && null != Settings )
            {
                // The value must be a boxed bool, or this cast throws. If auto-forward cannot be
                // enabled, the setting is forced off whatever was requested.
                bool enabled = ( bool )value;
                if( Settings.CanAutoFwdBeEnabled )
                    Settings.AutofwdEnabled.Value = enabled;
                else
                    Settings.AutofwdEnabled.Value = false;
            }

            notif.SH_MenuItemClicked( entry, value );

            // Runs only after `notif` has seen the click. Null names and empty labels report the
            // cleared status. The call re-enters a synchronized method on the same lock.
            if( entry == ERMenuEntry.Menu_Disabled )
            {
                SH_ActiveStatusItemChanged( null, null, null, "", "", ESetStatusBy.User, "SH_MenuItemClicked( ERMenuEntry.Menu_Disabled )" );
            }
        }
        #endregion
        #region Hooks from the addin DLL (assumption: optoinal implementation)
        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual void SH_ClientConnected(IClientHooks hooks)
        {
            log.Debug("Received event via AddinComm channel - ClientConnected");

            notif.SH_ClientConnected(hooks);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SH_ClientDisconnected(IClientHooks hooks, bool clean)
        {
            log.Debug("Received event via AddinComm channel - ClientDisconnected");

            // Once no registered clients remain, the app drops back to `AddinCommNotConnected`.
            if (AddinCommCmdsBase.Clients.Count == 0)
            {
                AppState = FendeLioAppState.AddinCommNotConnected;
            }

            notif.SH_ClientDisconnected(hooks, clean);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public abstract void SH_ActivationStateChanged(FendeLioAppState newState);

        // Settings
        public object[] SH_GetSettings()
        {
            // Each getter in this region returns null while its store is not loaded, and otherwise
            // returns the store's `CommonStorage` form.
            if( null == settings )
            {
                return null;
            }
            else
            {
                return settings.CommonStorage;
            }
        }

        // Active status items
        public ICollection<object[]> SH_GetStatuses()
        {
            if( null == m_statuses )
            {
                return null;
            }
            else
            {
                return m_statuses.CommonStorage;
            }
        }

        public void SH_SetSettings( object[] stor )
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public object[] FindStatus( string name )
        {
            if( null != m_statuses )
            {
                StatusItem item = m_statuses.FindItem( name );
                if( null != item )
                {
                    return item.CommonStorage;
                }
            }

            return null;
        }

        /// <summary>
        /// Shortcut to Statuses.ActiveStatus == null? null: Statuses.ActiveStatus.Name 
        /// </summary>
        public string ActiveStatusName
        {
            get
            {
                if (null == m_statuses || null == m_statuses.ActiveStatus)
                {
                    return null;
                }
                else
                {
                    return m_statuses.ActiveStatus.Name;
                }
            }
        }

        // Templates
        public ICollection<object[]> SH_GetDefaultTemplates()
        {
            if( null == templates )
            {
                return null;
            }

            return templates.GetDefaultTemplatesStorage();
        }

        public ICollection<object[]> SH_GetTemplates()
        {
            if( null == templates )
            {
                return null;
            }

            return templates.GetTemplatesStorage();
        }

        public object[] GetTemplate( string name )
        {
            if( null != templates )
            {
                Template template = templates.GetTemplate( name );
                if( null != template )
                {
                    return template.CommonStorage;
                }
            }

            return null;
        }

        public void SH_SetTemplates( ICollection<object[]> templates, bool replace )
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void SetTemplate( object[] template )
        {
            throw new Exception( "The method or operation is not implemented." );
        }
        /* *
         * Thess hooks are used to manage Edit Template dlg window
         * */
        public bool SH_OpenTemplate( object[] template, bool temporary, out string error )
        {
            error = null;
            return false;
        }

        public void SH_TerminateHostApplication()
        {
            notif.SH_TerminateHostApplication();
        }

        public void SH_ResetStandardTemplates()
        {
        }

        public void SH_StatusItemsModified( ICollection<object[]> statuses )
        {
            // A null list is logged with a count of 0.
            log.DebugFormat( "Received StatusItemsModified() event. Resyncing statuses ({0})...", null != statuses ? statuses.Count : 0 );

            // NOTE: if our status were modified, && if this messaage is received, this can only happen because
            // both our addin and server are installed and running. This is a different case than the addin interfering
            // with the outlook in some different way, e.g. a folder was deleted - in that case our addin would be stopped
            if( null != statuses && null != Statuses )
                Statuses.ResyncStore( statuses, true );
        }

        public void SH_DisconnectClient( IClientHooks hooks, bool notifyPeer )
        {
            // Only `notifyPeer` is passed on. The manager's `Disconnect` does the work.
            ACommManager.Disconnect( notifyPeer, null );
        }

        /// <summary>
        /// Returns null on success, otherwise a message text. The checks run in order: syntax, then
        /// that `Settings` and `Statuses` are loaded, then the password against `CmdPasswd`, and
        /// only then is the command carried out.
        /// </summary>
        public string SH_ProcessMailCommand( string command )
        {
            log.Debug( "Processing mail command..." );

            MailCommand mailCommand = new MailCommand( command );
            string sErr = mailCommand.ValidateSyntax();
            if( !string.IsNullOrEmpty( sErr ) )
                return sErr;

            if( null == Settings || null == Statuses )
                return Globals.Lang["ERR_CMDMAIL_INTERNAL_ERROR"];

            sErr = mailCommand.CheckPassword( Settings.CmdPasswd.Value );
            if( !string.IsNullOrEmpty( sErr ) )
                return sErr;

            switch( mailCommand.Command )
            {
                case MailCommands.ChangeStatus:
                    // The first command argument may be either the status name or its caption. The
                    // broadcast message then carries the status's real name, marked as set by a
                    // remote user.
                    StatusItem status = Statuses.FindItemByNameOrCaption( mailCommand.CommandArguments[0] );
                    if( null == status )
                        return string.Format( Globals.Lang["ERR_CMDMAIL_CHANGESTATUS_UNRECONGNIZED"], mailCommand.CommandArguments[0] );

                    ACMessage message = new ACNotifyAll_ActiveStatusItemChanged( status.Name ).SetInfo( ESetStatusBy.RemoteUser );
                    ACommManager.ExecCmdNonBlock( message );

                    return null;


                case MailCommands.TurnOffOutlook:
                    /* *
                     * ACNotify_TerminateClients doesn't work because this message is coming through an independent
                     * thread and original client already disconnected!
                     * */
                    if( IsFullyReady() )
                    {
                        ACMessage terminateMessage = new ACServerLocal_TerminateAllClients();
                        ACommManager.ExecCmdNonBlock( terminateMessage );
                    }

                    return null;
            }

            // Reached for any command value other than the two handled above.
            return Globals.Lang["ERR_CMDMAIL_UNRECOGNIZED_COMMAND"];
        }

        public void SH_SettingsChanged( IList<int> settingIds, IList<object> storage )
        {
            // `storage` is read in parallel with `settingIds`, index for index.
            for( int ii = 0; ii < settingIds.Count; ii++ )
            {
                int id = settingIds[ii];
                // Only warning or addin-specific settings are applied locally. The full list,
                // including ids not applied here, is still passed to `notif`.
                if( SettingStore.IsSettingWarning( id ) || SettingStore.IsSettingAddinSpecific( id ) )
                {
                    ( Settings[settingIds[ii]] as ISetting ).SetValue( storage[ii] );
                }
            }

            notif.SH_SettingsChanged( settingIds, storage );
        }
        #endregion        
    }
}
