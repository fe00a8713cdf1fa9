/*
 * Drives the add-in's side of the connection with the service process. OLCommManager extends
 * AddinCommManager: ManageConnection tests or initializes the client connection, maps the test
 * result to a state and a wait before the next call, and hands that state to SetACommState.
 * Outgoing non-blocking commands first let the service process take the foreground window.
 * TerminateWaiter sends an ACInternal_TerminateWaiter message, whose Run does nothing but mark it
 * Finalized, and does so only while the state is Waiting.
 */
using System;
using FendeLio.AddinComm;
using FendeLio.Logging;
using FendeLio;
using System.Runtime.Remoting;

namespace EROLAddin
{
    class ACInternal_TerminateWaiter : ACVoidMessage
    {
        OLCommManager manager;
        ERLogger log = new ERLogger(typeof(ACInternal_TerminateWaiter));

        public ACInternal_TerminateWaiter(OLCommManager manager)
        {
            this.manager = manager;
        }

        /// <summary>
        /// Does no other work than moving the message to the Finalized state.
        /// </summary>
        public override void Run()
        {
            SetState(ACMessageState.Finalized);
        }
    }

    class OLCommManager : AddinCommManager
    {
        private static ERLogger log;

        /// <summary>
        /// Passes 60 and both callbacks to the base constructor; the logger is static, so each new
        /// instance replaces the one all instances share.
        /// </summary>
        public OLCommManager(ConnectionStateChanged stateChangedCallback,
            ReportUnrecoverableFailure failureProc)
            : base(60, stateChangedCallback, failureProc)
        {
            log = new ERLogger(typeof(OLCommManager));
        }

        public bool TerminateWaiter()
        {
            // Returns false without sending anything unless the state is Waiting; otherwise the
            // result is that of the blocking call, which is given 500 and false.
            return (ACommState == AddinCommStatus.Waiting) &&
                base.ExecCmdBlock(new ACInternal_TerminateWaiter(this), 500, false);
        }


        /// <summary>
        /// Allows another process to set the foreground window. 
        /// </summary>
        /// <remarks>
        /// The ERSvc.exe is launched by another process, so we need to allow 
        /// it to control the foreground window
        ///</remarks>
        public override void ExecCmdNonBlock(ACMessage cmd, CmdCompleted callback)
        {
            // A process ID of 0 means the service process is not known, so no permission is
            // granted; the command is forwarded in either case.
            if (AddinApp.Instance != null && AddinApp.Instance.ERServiceProcessID != 0)
            {
                ERUtils.AllowSetForegroundWindow(AddinApp.Instance.ERServiceProcessID);
            }
            base.ExecCmdNonBlock(cmd, callback);
        }

        /// <summary>
        /// Counts consecutive WaiterClientPortBusy results; it is reset when a test made while the
        /// state was port-busy returns anything else.
        /// </summary>
        int portIsBusyTry = 0;

        protected override int ManageConnection(RemotingException inputException)
        {
            // Wait in seconds before the next call, turned into the return value by a factor of
            // 1000, so the default 5 becomes 5000.
            int sleep = 5;

            // With the add-in disabled no connection test is made: the state is reported as
            // Connected and 300000 is returned.
            if (AddinCommConfig.CurrentMode == AddinCommMode.Disconnected_DisabledAddin)
            {
                SetACommState(AddinCommStatus.Connected);
                return 300000;
            }

            // Testing for the client
            System.Exception testFailEx = null;
            AddinCommStatus prevState = ACommState;
            AddinApp addin = AddinApp.Instance;
            AddinCommStatus result = AddinCommConfig.TestOrInitClientConnection(addin, out testFailEx);
            if (prevState == AddinCommStatus.WaiterClientPortBusy
                && result != AddinCommStatus.WaiterClientPortBusy)
            {
                portIsBusyTry = 0;
            }

            switch (result)
            {
                case AddinCommStatus.WaiterListening:
                case AddinCommStatus.WaiterServerConnected:
                    sleep = 60;
                    break;
                case AddinCommStatus.WaiterClient:
                case AddinCommStatus.Disconnected:
                    if (result == AddinCommStatus.Disconnected)
                    {
                        // A Disconnected result during a disconnect already in progress is treated
                        // as WaiterClient and keeps the default wait of 5.
                        if (Disconnecting)
                        {
                            result = AddinCommStatus.WaiterClient;
                        }
                        else
                        {
                            CmdCompleted disconnectComplete = null;

                            // When the peer does not know this add-in, the state becomes
                            // WaiterClient with a 1-second wait; any other abnormal disconnect
                            // keeps Disconnected with a 3-second wait. Both start
                            // Disconnect(false, ...), whose callback only logs.
                            if (testFailEx is PeerDoesntKnowAboutUsException)
                            {
                                result = AddinCommStatus.WaiterClient;
                                sleep = 1;
                                disconnectComplete = delegate
                                {
                                    log.InfoFormat("Disconnecting due to \"peer does not know about us\". Reconnect in {0} seconds",
                                        sleep);
                                };
                            }
                            else
                            {
                                disconnectComplete = delegate
                                {
                                    log.Info("Disconnect() initiated due to ABNORMAL_DISCONNECT completed successfully");
                                };
                                sleep = 3;
                            }
                            Disconnect(false, disconnectComplete);
                            
                        }
                    }
                    else
                    {
                        sleep = 2;
                    }
                    // Once the previous state was Disconnected it stays Disconnected, even when
                    // the test gave WaiterClient or a peer-unknown case was mapped to WaiterClient
                    // above.
                    if (prevState == AddinCommStatus.Disconnected)
                    {
                        result = AddinCommStatus.Disconnected;
                    }

                    if (Countdown > 0)
                    {
                        log.InfoFormat("EROLAddin is in WaiterServerDown mode. Do not attempting to start a waiter server");
                    }

                    break;
                case AddinCommStatus.WaiterClientPortBusy:
                    // Trace: busy results 1 to 3 log warnings numbered 1 to 3, the fourth logs the
                    // error and sets the counter to 4, later ones warn again numbered from 5;
                    // every one waits 5 seconds.
                    if (portIsBusyTry != 3)
                    {
                        portIsBusyTry++;
                        log.WarnFormat("IPC Port for TestConnection() is busy. This was supposed to be highly unlikely to happen.  This was retry no. {0}", portIsBusyTry);
                    }
                    else
                    {
                        log.Error(string.Format(
                            Globals.Lang["ERR_ADDINCOMM_CONNECTION_IN_USE"],
                            testFailEx.Message), testFailEx);
                        portIsBusyTry++;
                    }
                    sleep = 5;
                    break;
                case AddinCommStatus.WaiterClientSecurityException:
                    string errmsg1 = string.Format(
                        Globals.Lang["ERR_ADDINCOMM_CONNECTION_SECURITY"],
                        testFailEx.Message);
                    // The first security failure in a row is logged as fatal and repeats only as
                    // warnings, with 300 seconds between tests.
                    if (prevState == AddinCommStatus.WaiterClientSecurityException)
                    {
                        log.Warn(errmsg1, testFailEx);
                    }
                    else
                    {
                        log.Fatal(errmsg1, testFailEx);
                    }
                    sleep = 300;
                    break;
                case AddinCommStatus.NotYetInitialized:
                    // unrecoverable problem in registering (cannot initialize communication objects)
                    string errmsg2 = Globals.Lang["ERR_ADDINCOMM_UNRECOVERABLE"];
                    // Same pattern as the security case: fatal on the first failure to initialize,
                    // warnings while it repeats, 300-second wait.
                    if (prevState == AddinCommStatus.NotYetInitialized)
                    {
                        log.Warn(errmsg2, testFailEx);
                    }
                    else
                    {
                        log.Fatal(errmsg2, testFailEx);
                    }
                    sleep = 300;
                    break;
                default:
                    // Any other status from the test is rejected with an exception.
                    throw new NotSupportedException("Not supported result from TestConnection()!");
            }

            // SetACommState may change sleepDuration; if it did, that value is returned unchanged,
            // otherwise the wait chosen above, e.g. WaiterClient gives 2 × 1000 = 2000.
            int prevSleepDuration = this.sleepDuration;
            SetACommState(result);
            if (prevSleepDuration == this.sleepDuration)
            {
                return sleep * 1000;
            }
            else
            {
                return this.sleepDuration;
            }
        }
    }
}
