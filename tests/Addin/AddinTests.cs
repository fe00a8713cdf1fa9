using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Tests.Addin
{
    /// <summary>
    /// The Outlook host example (stubs/OutlookHost) run by Mono with the add-in, in a home, registry,
    /// mail store and comm port of its own; its output lines and the add-in's log.
    /// </summary>
    sealed class HostRun : IDisposable
    {
        readonly string home = Path.Combine(Path.GetTempPath(), "addin-" + Guid.NewGuid().ToString("N"));
        readonly Process process;
        readonly List<string> lines = new List<string>();

        public HostRun(int outlookVersion)
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up parent directories to the folder holding stubs/OutlookHost. The trailing
            // '/' is trimmed because GetDirectoryName of "a/b/" gives "a/b" back, which would loop
            // forever.
            while (!Directory.Exists(Path.Combine(bin, "stubs", "OutlookHost")))
                bin = Path.GetDirectoryName(bin.TrimEnd('/'));
            var info = new ProcessStartInfo("mono", "OUTLOOK.exe " + outlookVersion)
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true,
                WorkingDirectory = Path.Combine(bin, "bin", "Debug"),
            };
            // HOME is pointed at the run's own directory so the add-in's config and log land under
            // it, where Log reads them.
            info.EnvironmentVariables["HOME"] = home;
            // With XDG_CONFIG_HOME removed, the config folder follows HOME, giving home/.config.
            info.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            // Each run gets its own Mono registry, so no registry state carries over between runs.
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(home, "registry");
            info.EnvironmentVariables["ER_MAILSTORE"] = Path.Combine(home, "mail");
            // Each run gets a unique comm port, so runs at the same time never reach each other's
            // channel.
            info.EnvironmentVariables["ER_ADDINCOMM_PORT"] = "addin-test-" + Guid.NewGuid().ToString("N");
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            process = Process.Start(info);
            // OutputDataReceived fires on another thread, hence the lock. A null Data marks the
            // end of the stream.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            process.BeginOutputReadLine();
        }

        public string Output { get { lock (lines) return string.Join("\n", lines); } }

        public string Log
        {
            get
            {
                string file = Path.Combine(home, ".config", "braveBex", "EmailResponder", "EROLAddin.log");
                // FileShare.ReadWrite lets the log be read while the add-in still holds it open
                // for writing.
                using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    return reader.ReadToEnd();
            }
        }

        public void Send(string command) { process.StandardInput.WriteLine(command); }

        public bool WaitFor(string text)
        {
            // Polls up to 300 times at 100 ms, about 30 s. The sleep sits in the increment, so the
            // first check runs at once.
            for (int i = 0; i < 300; i++, Thread.Sleep(100))
                if (Output.Contains(text))
                    return true;
            return false;
        }

        public int Quit()
        {
            Send("quit");
            Assert.True(process.WaitForExit(30000), "the host did not end:\n" + Output);
            return process.ExitCode;
        }

        public void Dispose()
        {
            if (!process.HasExited) process.Kill();
            // IO failures while deleting the home are swallowed so cleanup never fails the test.
            try { Directory.Delete(home, true); } catch (IOException) { }
        }
    }

    public class AddinTests
    {
        [Fact]
        public void CommandBarAddinReachesTheLicenceRefusalAndShutsDownWithOutlook()
        {
            using (var host = new HostRun(12))
            {
                Assert.True(host.WaitFor("started with the add-in"), host.Output);
                host.Send("menu");
                Assert.True(host.WaitFor("About..."), host.Output);
                // the trial is over: the reason on the main menu, only Help and About in it
                Assert.Contains(string.Join("\n", "Email Responder:",
                    "  (button)  -- Email Responder",
                    "  Disabled  -- Email Responder is off: the trial period is over",
                    "    Help",
                    "    About..."), host.Output);

                host.Send("click About...");
                Assert.True(host.WaitFor("window: About"), host.Output);
                Assert.Contains("Not activated. No trial is running.", host.Output);

                Assert.Equal(0, host.Quit());
                Assert.Contains("Thus TERMINATING", host.Log);
                Assert.Contains("TERMINATE was requested", host.Log);
            }
        }

        [Fact]
        public void RibbonAddinStartsOnceAndReachesTheLicenceRefusal()
        {
            // Outlook 2013: GetCustomUI connects the add-in before OnStartupComplete
            using (var host = new HostRun(15))
            {
                Assert.True(host.WaitFor("started with the add-in"), host.Output);
                host.Send("menu");
                // Waits for the last button of the .HM group so all six lines are printed before
                // they are read.
                Assert.True(host.WaitFor("btnAbout.HM"), host.Output);
                string[] visible = host.Output.Split('\n').Where(l => l.StartsWith("button ")).ToArray();
                Assert.Equal(new[] {
                    "button btnCurrentStatus: [off] Disabled  -- Email Responder is off: the trial period is over",
                    "button btnHelp: Help  -- Show the Email Responder help",
                    "button btnAbout: About  -- About Email Responder",
                    "button btnCurrentStatus.HM: [off] Disabled  -- Email Responder is off: the trial period is over",
                    "button btnHelp.HM: Help  -- Show the Email Responder help",
                    "button btnAbout.HM: About  -- About Email Responder" }, visible);
                Assert.Equal(0, host.Quit());
                // Exactly one activation line shows the add-in started once, even though
                // GetCustomUI connects it before OnStartupComplete.
                Assert.Single(host.Log.Split('\n'), l => l.Contains("Activation state: TrialOver"));
            }
        }
    }
}
