using System;
using System.Diagnostics;
using System.Threading;
using FendeLio;
using FendeLio.Logging;

namespace ERService
{
    /// <summary>
    /// The "killer" mode of ERService.exe (/kill, /killOutlook, /killERService): ends the other
    /// running ERService processes and/or Outlook, e.g. before their files are replaced.
    /// </summary>
    internal class ERKiller
    {
        /// <summary>How long a process is given to go away after it was killed.</summary>
        private const int WaitMs = 10000;

        private static ERLogger log;

        public static void LogFormat(string format, params object[] args)
        {
            if (log == null)
                log = new ERLogger(typeof(ERKiller));
            log.InfoFormat(format, args);
        }

        /// <summary>
        /// Kills what is asked for. Returns 0 when all of it is gone, 1 when a process is left running.
        /// </summary>
        public int Kill(bool server, bool clients)
        {
            bool ok = true;
            uint pid;
            if (server)
                while (ok && ERUtils.IsAnotherInstanceRunning(out pid))
                    ok = Kill((int)pid, "ERService");
            int olPid;
            if (clients)
                while (ok && (olPid = ERUtils.GetProcessIDByName("OUTLOOK.EXE")) != 0)
                    ok = Kill(olPid, "Outlook");
            LogFormat("Killer mode done: {0}", ok ? "nothing left running" : "a process is still running");
            return ok ? 0 : 1;
        }

        private static bool Kill(int pid, string what)
        {
            try
            {
                LogFormat("Killing {0} (process {1})", what, pid);
                Process.GetProcessById(pid).Kill();
            }
            catch (Exception e)
            {
                LogFormat("Unable to kill process {0}: {1}", pid, e.Message);
            }
            // WaitForExit does not wait for a process that is not our child under Mono: poll.
            for (int ms = 0; ms < WaitMs; ms += 100)
            {
                if (!IsRunning(pid))
                    return true;
                Thread.Sleep(100);
            }
            return false;
        }

        internal static bool IsRunning(int pid)
        {
            try
            {
                return !Process.GetProcessById(pid).HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }
    }
}
