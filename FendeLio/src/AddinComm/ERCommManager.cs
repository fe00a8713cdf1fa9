namespace FendeLio.AddinComm
{
    using Application;
    using FendeLio.Logging;
    using System;
    using System.Runtime.Remoting;

    /// <summary>
    /// Connection watchdog for the add-in IPC channel. The base class runs ManageConnection
    /// repeatedly and sleeps for the number of milliseconds it returns.
    /// </summary>
    public class ERCommManager : AddinCommManager
    {
        /// <summary>
        /// Used when port is busy, to give it other chances
        /// </summary>
        int portIsBusyTry;
        /// <summary>
        /// Static, so every construction replaces the logger shared by all instances.
        /// </summary>
        static ERLogger log;

        /// <summary>
        /// Constructor
        /// </summary>
        public ERCommManager(AddinCommManager.ConnectionStateChanged stateChangedCallback, AddinCommManager.ReportUnrecoverableFailure failureProc)
            : base(60, stateChangedCallback, failureProc)
        {
            log = new ERLogger(typeof(ERCommManager)); 
        }

        /// <summary>
        /// An overloadable method where specific managers/appp. can take appropriate action
        /// based on changing connectivity state.
        /// 
        /// New connectivity state can be either read from ACommState, or passed as an argument.
        /// The function is called from a locked thread, so we don't need to do any locking here.
        /// n.b. This function is expected to take care of all unrecoverable errors through the app.
        /// reporting callback.
        /// </summary>
        /// <param name="inputException">Exception, which was generated last, and if this is the
        /// first time that is being handled, make a note about it</param>
        /// <returns>Number of milliseconds to sleep, explicitly specifying this could have effect if the state
        /// hasn't changed</returns>
        protected override int ManageConnection(RemotingException inputException)
        {
            // Don't dim this one! It's an output parameter for TestConnectionAndTermWaiter() call
            Exception exception = null;
            // Captured before any test, so that repeated failures can be told apart from new ones
            // (Warn for a repeat, Fatal for the first).
            AddinCommStatus previousState = ACommState;
            AddinCommStatus nextState;
            string msg;
            // In seconds; the value is converted to milliseconds on return, e.g. 5 becomes 5000.
            int nextDelay = 5; // by default five seconds
            IClientHooks client;
            
            // In server mode, dead clients are pruned instead of the channel being tested.
            if (AddinCommConfig.CurrentMode == AddinCommMode.SERVER)
            {
                AddinCommStatus testInternalResult;

                /* *
                 * Test each of the active clients in the server if they are dead, and unregister them
                 * */
                nextState = testInternalResult = 
                            AddinCommCmdsBase.Clients.TestAllClients( out client, out exception );
                // TestAllClients reports one failing client per call, so it is called again after
                // each removal until every remaining client answers OK.
                while (testInternalResult != AddinCommStatus.OK)
                {
                    // One of clients was dead, so next time we must try from the beginning 
                    nextState = testInternalResult;
                    
                    log.WarnFormat("A dead client was detected (test status={0}). Unregistering it...", 
                                   nextState.ToString());

                    // Unregister first and then notify, so that the notification does not reach
                    // the dead client through the registered hooks.
                    AddinCommCmds.Instance.UnregisterClientHooks( client );
                    AddinCommCmds.Instance.NotifyServer_ClientDisconnecting( client, false );

                    testInternalResult = AddinCommCmdsBase.Clients.TestAllClients( out client, out exception );
                }
                // The server only checks its clients once a minute.
                nextDelay = 60;
            }
            else 
            {
                // we're a client
                AddinCommStatus testResult;

                /* *
                 * Test connection and call waiter
                 * */
                nextState = testResult = AddinCommConfig.TestConnectionAndTermWaiter( out exception );

                // The retry counter only carries over while we stay in SERVICE_UNAVAILABLE, which
                // is the state a busy port leads to. Any other previous state starts a fresh
                // count.
                if(previousState != AddinCommStatus.SERVICE_UNAVAILABLE)
                {
                    // we were not in SERVICE_UNAVAILABLE state before
                    // which means that port being busy is new situation
                    portIsBusyTry = 0;    // for the Port is busy problem
                }

                switch(testResult)
                {
                    // A client test that succeeds means another process already serves the
                    // channel. Reporting PORT_IS_BUSY makes OnAddinCommStateChanged shut this
                    // instance down.
                    case AddinCommStatus.OK:
                        nextState = AddinCommStatus.PORT_IS_BUSY;
                        // Set next interval little bit longer, since we want to avoid burning CPU 
                        // for nothing.
                        nextDelay = 120;
                        break;

                    // A server that is being told to terminate still holds the port. Countdown
                    // values of 0 or below are pinned to -1, and the channel is polled every 2
                    // seconds.
                    case AddinCommStatus.WAITER_CLIENT:
                    {
                        if (Countdown <= 0) Countdown = -1;
                        nextDelay = 2;    // by default two seconds

                        break;
                    }

                    // Nobody serves the channel, so this process tries to become the server
                    // itself.
                    case AddinCommStatus.SERVICE_UNAVAILABLE:
                        try
                        {
                            AddinCommConfig.StartServer(FendeLio.Application.FendeLioApp.Instance);
                            nextState = AddinCommStatus.OK;

                            // Set next interval a little bit longer, since we want to avoid burning CPU
                            // for nothing.
                            nextDelay = 60;
                        }
                        catch (System.Security.SecurityException e)
                        {
                            msg = string.Format(Globals.Lang["ERR_ADDINCOMM_CONNECTION_SECURITY"], e.Message);
                            nextState = AddinCommStatus.SECURITY;

                            // Only the first security failure in a row is logged as Fatal. Repeats
                            // are logged as Warn, so a retry every 300 seconds does not flood the
                            // log.
                            if (previousState == AddinCommStatus.SECURITY)
                            {
                                log.Warn(msg, e);
                            }
                            else
                            {
                                log.Fatal(msg, e);
                            }

                            nextDelay = 300;
                        }
                        catch (PortIsBusyException e)
                        {
                            // Quite obviously this should not happen, because we were unable to create
                            // the channel during test connect! Still... it has happened
                            if( ( AddinCommStatus.WAITER_CLIENT == previousState ) && ( 0 < Countdown ) )
                            {
                                // OK. We are waiting for the server that will hopefully soon terminate. So ignore the port in use problem.

                                msg = string.Format( "Unable to start AddinComm server due to port in use problem. But we are waiting for the waiter server to terminate, so ignore the problem. Countdown till deadline: {0} second(s)", Countdown );
                                // While a waiter server is still counting down, a busy port is
                                // expected. The WAITER_CLIENT state is kept instead of counting a
                                // retry.
                                log.Debug( msg, e );
                                nextState = AddinCommStatus.WAITER_CLIENT;
                                nextDelay = 2;
                            }
                            else
                            {
                                // The error is logged only when the counter is exactly 3, which is
                                // after three warnings. The counter still advances, so that branch
                                // is not taken again in the same run of busy results.
                                if (portIsBusyTry != 3)
                                {
                                    ++portIsBusyTry;
                                    log.WarnFormat("Got port is busy while starting a server but TestConnection() reported otherwise. Strange... Retrying {0}", portIsBusyTry);
                                    // give lets try this port busy attempt again
                                }
                                else
                                {
                                    // we finally declare that this is the err!
                                    log.Error(string.Format(Globals.Lang["ERR_ADDINCOMM_CONNECTION_IN_USE"], e.Message),
                                              e);
                                    ++portIsBusyTry;
                                }

                                // nextState is left as SERVICE_UNAVAILABLE, so the next pass tries
                                // to start the server again after 5 seconds.
                                nextDelay = 5;
                                // remain SERVICE_UNAVAILABLE state
                            }
                        }
                        catch (Exception e)
                        {
                            msg = Globals.Lang["ERR_ADDINCOMM_UNRECOVERABLE"];

                            log.Debug("Unknown error while starting a server", e);
                            log.Fatal(msg);

                            // OTHER is handled by the application as an unrecoverable failure.
                            nextState = AddinCommStatus.OTHER;
                        }
                        break;

                    case AddinCommStatus.PORT_IS_BUSY:
                        // Same retry counting as the start-server branch: warnings for attempts 1
                        // to 3, and one error on the attempt where the counter is 3.
                        if (portIsBusyTry != 3)
                        {
                            ++portIsBusyTry;
                            log.WarnFormat("IPC Port for TestConnection() is busy. This was supposed to be highly unlikely to happen.  This was retry no. {0}", portIsBusyTry);
                            // give lets try this port busy attempt again
                        }
                        else
                        {
                            // we finally declare that this is the err!
                            log.Error(string.Format(Globals.Lang["ERR_ADDINCOMM_CONNECTION_IN_USE"], exception.Message),
                                      exception);
                            ++portIsBusyTry;
                        }

                        // The state is mapped to SERVICE_UNAVAILABLE so that the retry counter is
                        // kept on the next pass (see the reset above).
                        nextState = AddinCommStatus.SERVICE_UNAVAILABLE;
                        nextDelay = 5;

                        break;

                    case AddinCommStatus.SECURITY:
                        msg = string.Format(Globals.Lang["ERR_ADDINCOMM_CONNECTION_SECURITY"], exception.Message);

                        // nextState still equals testResult here, so this compares against the
                        // previous state to log Fatal only once.
                        if (previousState == nextState)
                        {
                            log.Warn(msg, exception);
                        }
                        else
                        {
                            log.Fatal(msg, exception);
                        }

                        nextDelay = 300;
                        break;

                    case AddinCommStatus.OTHER:
                        msg = Globals.Lang["ERR_ADDINCOMM_UNRECOVERABLE"];

                        if (previousState == nextState)
                        {
                            log.Warn(msg, exception);
                        }
                        else
                        {
                            log.Fatal(msg, exception);
                        }

                        nextDelay = 300;
                        break;

                    default:
                        // Any status the client test is not expected to return stops the watchdog
                        // pass instead of being ignored.
                        throw new NotSupportedException("Not supported result from TestConnection()!");
                }
            }

            // Snapshot of the sleep duration, taken so that a change made by SetACommState can be
            // detected below.
            int mDelay = sleepDuration;

            // Every state except ABNORMAL_DISCONNECT is passed with the flag set.
            SetACommState(nextState, (nextState != AddinCommStatus.ABNORMAL_DISCONNECT));
            
            // if delay wasn't set explicitly buy SetACommState()
            // (e.g. because abnormal disconnect was detected)
            // we will return our suggestion.
            return (mDelay == sleepDuration? nextDelay*1000: sleepDuration);
        }
    }
}
