/*
 * Client-mode application. Its constructor records the static `instance` and then runs
 * `Initialize`, which creates the `ERCommManager` wired to `OnAddinCommStateChanged` and
 * `SetAppState`, loads settings and builds the stores. Settings loading tries the registry store,
 * then a migrated "EmailResponder" VB store, then a migrated "Freebusy" VB store, and finally
 * creates a new registry store. If settings are still missing when a client connects, loading is
 * retried with that client's old VB store id. Activation notices from the addin are filtered and
 * mapped onto `AppState`.
 */
namespace FendeLio.Application
{
    using FendeLio.AddinComm;
    using FendeLio.Logging;
    using FendeLio.Schedules;
    using FendeLio.Settings;
    using FendeLio.Statuses;
    using FendeLio.Templates;
    using System;

    /// <summary>
    /// Created only if otlook and addin are running in a same desktop (either on a side of
    /// gateway or the client workstation) in the normal Windows situation.
    /// </summary>
    internal class FendeLioAppClient : FendeLioApp
    {
#region Singlenton instance
        static FendeLioAppClient instance;
        static ERLogger log;
        public static FendeLioAppClient Instance
        {
            get
            {
                return instance;
            }
        }
#endregion

        public override OperatingMode Mode
        {
            get
            {
                return OperatingMode.Client;
            }
        }

#region Constructors/Destructor
        /// <summary>
        /// The app starts as `AddinCommNotConnected`. `instance` is assigned before `Initialize`,
        /// so it is set even if initialization throws.
        /// </summary>
        internal FendeLioAppClient( IERCoreAppNotifications notif )
            : base( notif, FendeLioAppState.AddinCommNotConnected )
        {
            instance = this;

            if( null == log )
                log = new ERLogger( typeof( FendeLioApp ) );

            Initialize();
        }

        protected override void Initialize()
        {
            /* *
             * Incoming event calls are thread-safe because we're actuall a client on the IPC channel.
             * So the events are generally initialized from some separate thread and never from the Out-
             * look's UI (main) thread.
             * */
            try
            {
                // The manager must exist before `ACStatusStore` is built, because the status store
                // receives it.
                addinCommManager = new ERCommManager( new AddinCommManager.ConnectionStateChanged( OnAddinCommStateChanged ), 
                                                      new AddinCommManager.ReportUnrecoverableFailure( SetAppState ) );

                // A failed load leaves `settings` null. The statuses and schedules below then stay
                // null as well, until `SH_ClientConnected` loads settings.
                if( !LoadSettings( null ) )
                {
                    settings = null;
                }
                templates = new TemplateStore();
                m_statuses = ( null != settings ? new ACStatusStore( addinCommManager, settings ) : null );
                m_lstSchedules = ( null != settings ? new StatusScheduleList( settings.StatusSchedules.Value ) : null );
                accounts = null;
            }
            catch( UnrecoverableFailureException )
            {
                // An `UnrecoverableFailureException` passes through unchanged. Any other exception
                // clears every field and is wrapped in one.
                throw;
            }
            catch( Exception e )
            {
                addinCommManager = null;
                settings = null;
                templates = null;
                m_statuses = null;
                accounts = null;
                m_lstSchedules = null;

                throw new UnrecoverableFailureException( string.Format( Globals.Lang["ERR_ERSERVICE_UNABLE_TO_INITIALIZE"], e.GetType().Name, e.Message ), e );
            }

            // Runs only after the fields are set, since the base version throws when `notif`, the
            // manager or the templates are null.
            base.Initialize();
        }
        #endregion

        public override bool ReloadSettings( SettingStore oOtherSettings )
        {
            // The manager is suspended before the not-ready check. On the early-return path it is
            // woken again.
            ACommManager.Suspend();

            if( !IsFullyReady() )
            {
                ACommManager.WakeupManager();
                log.WarnFormat( "Reloading settings are not supported in not FullyReady state" );
                return false;
            }

            // Sync is turned off while the stores are overwritten, so the individual changes are
            // not each pushed to the addin. It is turned back on before the full commit. Here
            // `oOtherSettings` is dereferenced, so it must not be null.
            SyncSettingsWithAddin = false;

            Settings.LoadFromOtherSettings( oOtherSettings );
            Statuses.Initialize( oOtherSettings.StatusItems.Value, oOtherSettings.ActiveStatusName.Value, 
                                 oOtherSettings.DisabledStatusName.Value, oOtherSettings.LastUsrStatusName.Value,
                                 oOtherSettings.LastUnscheduledStatus.Value);
            Schedules.CopyFrom( oOtherSettings.StatusSchedules.Value );
            // Templates are not handled (this isn't supported feature)
            // accounts are not handled either

            SyncSettingsWithAddin = true;

            CommitSettings( /* onlyAltered */false );

            // Announces the newly loaded active status through the same synchronized hook the
            // addin uses.
            SH_ActiveStatusItemChanged( oOtherSettings.ActiveStatusName.Value, null, null, "", "", ESetStatusBy.InnerCode, "FendeLioAppClient.ReloadSettings" );


            return base.ReloadSettings( oOtherSettings );
        }

        private bool LoadSettings( string oldVBstoreID )
        {
            RegSettingStore newSettings = null;
            VBCompatSettingStore oldSettings = null;

            // First try with the HKLM & HKCU registry
            try
            {
                // `false` means no store is created when none exists. The catch below treats that
                // case as "not found".
                newSettings = new RegSettingStore( /* create new if not exists */ false );
            }
            catch( NoSettingStoreException )
            {
                newSettings = null;
            }

            // If we didn't load settings, fetch from VB settings
            if( null == newSettings )
            {
                try
                {
                    // An `ArgumentException` from a VB store makes the whole load fail at once,
                    // without trying the next fallback.
                    oldSettings = new VBCompatSettingStore( "EmailResponder", oldVBstoreID, false );
                }
                catch( NoSettingStoreException )
                {
                    oldSettings = null;
                }
                catch( ArgumentException )
                {
                    return false;
                }

                newSettings = MigrateSettings( oldSettings );
            }

            // If we didn't load settings, fetch from old Freebusy settings
            if( null == newSettings )
            {
                try
                {
                    oldSettings = new VBCompatSettingStore( "Freebusy", oldVBstoreID, false );
                }
                catch( NoSettingStoreException )
                {
                    oldSettings = null;
                }
                catch( ArgumentException )
                {
                    return false;
                }

                newSettings = MigrateSettings( oldSettings );
                // This overwrites the `MigratedFromOldVB` flag that `MigrateSettings` set.
                if( null != newSettings )
                    newSettings.Flag = SettingStoreFlags.FREEBUSY_MIGRATION;
            }

            // If we still didn't load settings, we will load from registry to load system settings, new settings are loaded when some client opens
            if( null == newSettings )
            {
                // `true` creates a new store. In normal flow, later steps therefore find
                // `newSettings` set.
                newSettings = new RegSettingStore( true );
            }

            if( null != newSettings )
            {
                // The field must be assigned first, because both setters below do nothing while
                // `Settings` is null.
                settings = newSettings;
            
                SyncSettingsWithAddin = true;
                SettingsAutoCommit = true;

                return true;
            }

            return false;
        }

        /// <summary>
        /// A null source gives null. Otherwise the settings are copied into a registry store,
        /// marked as copied by the server, and fully committed before the store is returned.
        /// </summary>
        private static RegSettingStore MigrateSettings( SettingStore from )
        {
            RegSettingStore result = null;
            if( null != from )
            {
                result = new RegSettingStore( from );

                result.SettingsCopied.Value = (int)SettingsCopied.Yes_Server;
                result.CommitSettings( false );

                log.Debug( "Successfully MIGRATED settings from VBCompatSettingStore to the new one: RegSettingStore" );

                result.Flag = SettingStoreFlags.MigratedFromOldVB;
            }

            return result;
        }

        public override void SH_ClientConnected( IClientHooks hooks )
        {
            // Only the first connection while settings are missing triggers a load. It uses that
            // client's old VB store id instead of the null used at startup.
            if( null == settings )
            {
                // First time I hit Outlook, so load settings
                string oldVBstoreID = hooks.CH_OldVBstoreID;
                if( LoadSettings(oldVBstoreID) )
                {
                    m_statuses = new ACStatusStore(addinCommManager, settings);
                }
            }

            base.SH_ClientConnected(hooks);
        }

        public override void SH_ActivationStateChanged(FendeLioAppState newState)
        {
            bool isOK = true;

            log.DebugFormat( "Got ActivationStateChanged({0}). Processing...", newState.ToString() );

            // Only acts while the app is in one of these five states. In any other current state
            // the event is logged, ignored, and not forwarded.
            switch( AppState )
            {
                case FendeLioAppState.ActivationStatusUnknown:
                case FendeLioAppState.ActivationInitFailed:
                case FendeLioAppState.TrailIsOver:
                case FendeLioAppState.AddinCommNotConnected:
                case FendeLioAppState.Ready:
                    // Continue with processing
                    switch( newState )
                    {
                        case FendeLioAppState.ActivationInitFailed:
                        case FendeLioAppState.TrailIsOver:
                            AppState = newState;
                            break;

                        // Both values map to `Ready`. For example, a current state of
                        // `AddinCommNotConnected` plus a new state of `AddinCommNotConnected`
                        // yields `Ready`.
                        case FendeLioAppState.AddinCommNotConnected:
                        case FendeLioAppState.Ready:
                            AppState = FendeLioAppState.Ready;
                            break;

                        default:
                            log.WarnFormat( "Invalid Addin AppState={0} when ActivationStateChanged was sent", newState.ToString() );
                            isOK = false;
                            break;
                    }
                    break;

                default:
                    log.WarnFormat( "Received ActivationStateChanged() event when the state of itself is invalid ={0}. Ignoring event...", AppState.ToString() );
                    isOK = false;
                    break;
            }

            // `notif` receives the addin's original value, not the state that was stored.
            if( isOK )
            {
                notif.SH_ActivationStateChanged( newState );
            }
        }
    }
}
