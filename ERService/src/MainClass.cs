using System;
using System.Reflection;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using FendeLio;
using FendeLio.ERProtocol;
using FendeLio.Logging;
using FendeLio.AddinComm;

namespace ERService
{
    static class MainClass
    {
        #region Commandline arguments
        
        /// <summary>
        /// Flags, so the kill switches can be combined; /kill sets both kill bits.
        /// </summary>
        [Flags()]
        private enum CommandLineArgument
        {
            None = 0,
            KillOutlook = 0x01,
            KillERService = 0x02,
            KillERServiceAndOutlook = KillERService | KillOutlook,
            RestartedFrom = 4
        }

        #endregion
        
        #region Logging

        static ERLogger log;

        #endregion
                        
        [STAThread]
        static int Main(string[] args)
        {
            string arg;
            // This stays 0 when no valid PID is given; GetProcessById then throws, and the wait
            // below is skipped.
            int parentProcessId = 0; // When "0" leads to an exception, PID is not valid
            CommandLineArgument sa = CommandLineArgument.None;

            #region Parse commandline arguments
            
            for (int i = 0; i < args.Length; i++)
            {
                arg = args[i];
                if (string.Compare(arg, "/kill", true) == 0)
                {
                    sa |= CommandLineArgument.KillERServiceAndOutlook;
                }
                else if (string.Compare(arg, "/killOutlook", true) == 0)
                {
                    sa |= CommandLineArgument.KillOutlook;
                }
                else if (string.Compare(arg, "/killERService", true) == 0)
                {
                    sa |= CommandLineArgument.KillERService;
                }
                else if ((string.Compare(arg, "/restartedfrom", true) == 0) && (i + 1 < args.Length))
                {
                    // Consumes the next argument as the PID; the RestartedFrom flag is set only if
                    // it parses as an integer.
                    string ppid = args[++i];
                    if (Int32.TryParse(ppid, out parentProcessId))
                    {
                        sa |= CommandLineArgument.RestartedFrom;
                    }
                }
            }
            
            #endregion

            if ((sa & CommandLineArgument.RestartedFrom) == CommandLineArgument.RestartedFrom)
            {
                #region Wait for the process to terminate
                
                Process parentProcess = null;
                try
                {
                    // If the process has already exited, GetProcessById throws, and that is
                    // treated as nothing to wait for.
                    parentProcess = Process.GetProcessById(parentProcessId);
                }
                catch {}
                if (parentProcess != null)
                {
                    parentProcess.WaitForExit();
                    while (!parentProcess.HasExited) Thread.Sleep(100); // Mono returns at once for a process that is not our child
                }
                // The flag is cleared so the switch below sees only the kill bits.
                sa &= ~CommandLineArgument.RestartedFrom;
                
                #endregion
            }

            #region Initialize logging...
            
            try
            {
                ERLogger.InitializeLoggingSubsystem(Assembly.GetExecutingAssembly());
            }
            catch (LoggingInitException ex)
            {
                ERLogger.InformUser(LogLevel.Critical, ex.Message);
                return -1;
            }

            #endregion
            
            #region Check if ER is supported on this OS version

            if (!ERUtils.SysConfig_CheckOSVersion("application"))
            {
                return -2;
            }

            #endregion
            
            #region Log execution and check if it's OK to start ERService

            log = new ERLogger(typeof(MainClass));
            log.DebugFormat("{0} on {1} is starting ...", ERUtils.AppNameAndVersion(), Environment.OSVersion.ToString());
            // Killer mode is not refused: the instances it is asked to end are the ones found here.
            if (sa == CommandLineArgument.None && CheckForAnotherERServiceInstance() == -1)
            {
                return -3;
            }

            #endregion
            
            #region What should the program do? (killer? service?)

            // Any combination not listed, including None, starts the service.
            switch (sa)
            {
                case CommandLineArgument.KillERService:
                    return (StartERKiller(true, false));
                case CommandLineArgument.KillOutlook:
                    return (StartERKiller(false, true));
                case CommandLineArgument.KillERServiceAndOutlook:
                    return (StartERKiller(true, true));
                default:
                    return (StartERService());
            }

            #endregion
        }

        #region Checking for another instance
        
        /// <summary>
        /// Returns 0 when no other instance is found, or when the one found is this process.
        /// Returns the try number (1 to 5) when another instance exists but the connection test did
        /// not report a second running instance. Returns -1 when every try still reports one.
        /// </summary>
        private static int CheckForAnotherERServiceInstance()
        {
            int maxRetryCount = 5;
            Random r = new Random();
            uint currentProcessId = (uint) Process.GetCurrentProcess().Id;
            uint anotherInstanceProcessId = currentProcessId;
            
            // ERService instance MAY fail to connect to another ERService instance
            // right when this ERService instance has been invoked (e.g. by a scheduled task)
            // so we try several times before giving up.
            AddinCommStatus status;
            int i;
            
            for(i = 1; i <= maxRetryCount; i++)
            {
                // Is another instance of ERService running? 
                // If not, we're fine.
                if (!ERUtils.IsAnotherInstanceRunning(out anotherInstanceProcessId)) break;

                // If the process that was detected as another running ERService instance 
                // is this very ERService's process, we're fine.
                if (anotherInstanceProcessId == currentProcessId) break;

                // Otherwise make sure it's really there and not, e.g. a crashed process
                // that's still open in a zombied state.
                // Sending an AddinComm message will see and if the process state is a zombie.
                status = AddinCommConfig.TestConnection();
                // Both of these statuses mean a live second instance answered, so after a wait the
                // check is tried again.
                if ((status != AddinCommStatus.SecondInstanceOfERService) &&
                    (status != AddinCommStatus.SuccessSis))
                {
                    // if we're here it means that we could connect to another instance
                    // and were not told that another instance of ERService is running 
                    // (either because there is actually no other instance running 
                    // or because that other process is in a zombied state), so we can safely bail out.
                    break;
                }
                // A random 5 to 10 second pause, so that instances started together do not keep
                // retrying in step.
                Thread.Sleep(r.Next(5000, 10000));
                continue;
            }
            
            // Is another instance still running? (either running properly or in a zombied state)
            if (anotherInstanceProcessId != currentProcessId)
            {
                // i only goes above maxRetryCount when the loop ran out without a break.
                if (i <= maxRetryCount)
                {
                    // Another instance exists, but it is in a zombied state, so it can be terminated safely.
                    return (i);
                }
                else // All retries are pass-ed, time to give up.
                {
                    return (-1);
                }
            }
            return 0;
        }

        #endregion
        
        #region ERService instance starter

        private static int StartERService()
        {
            try
            {
                ServiceApp app = new ServiceApp();
                // The process exit code is the app's ExitReason cast to an int.
                return (app != null) ? (int)app.ExitReason : -1;
            }
            catch (UnrecoverableFailureException ex)
            {
                log.Log(ex.Level, ex.Message, ex);
                return -1;
            }
            catch (Exception ex)
            {
                log.Fatal(string.Format(Globals.Lang["ERR_ERSERVICE_UNKNOWN_ERROR"], ex.GetType().Name, ex.Message), ex);
                return -1;
            }
        }
        
        #endregion

        #region ERKiller execution
        
        private static int StartERKiller(bool server, bool clients)
        {
            ERKiller ek = new ERKiller();
            ERKiller.LogFormat("Started in \"killer\" mode. Kill ERService = {0}, kill Outlook = {1}",
                server ? "yes" : "no", clients ? "yes" : "no");
            // The killer's return value becomes the process exit code.
            return (ek.Kill(server, clients));
        }

        #endregion
    }
}
