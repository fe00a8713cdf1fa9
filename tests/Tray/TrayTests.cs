/*
 * Tests the tray service end to end, running its executable under Mono as separate processes.
 * TrayHome gives each test a temporary HOME with a pre-seeded registry file and a comm port name
 * derived from that folder. It starts processes in the build output directory with that
 * environment, polls the service log, and on disposal kills what it started and deletes the
 * folder. The tests drive the service with command-line switches and with comm peers from
 * CommTests. They judge it by the "Tray menu mode" and comm-state lines it logs, by exit codes,
 * and by which processes remain.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using ERService;
using ERService.Gui;
using Xunit;
using static Tests.Dialogs.TrayProgram;

namespace Tests.Tray
{
    // These tests start ERService.exe (and kill "Outlook" and ERService processes by name), so
    // they run alone, after the parallel tests.
    [CollectionDefinition("Tray", DisableParallelization = true)]
    public class TrayCollection { }

    /// <summary>ERService.exe run by Mono as the README starts it, in a home folder of its own (registry, log).</summary>
    sealed class TrayHome : IDisposable
    {
        /// <summary>
        /// A full GUID keeps each home unique; the port name is built from the folder name, so only
        /// processes started from this home share an endpoint.
        /// </summary>
        public readonly string Home = Path.Combine(Path.GetTempPath(), "tray-" + Guid.NewGuid().ToString("N"));
        readonly System.Collections.Generic.List<Process> started = new System.Collections.Generic.List<Process>();

        public string Port { get { return "ERTray." + Path.GetFileName(Home); } }

        public static string BinDir
        {
            get
            {
                // Walks up from the test output folder until one contains an ERService folder,
                // then takes its bin/Debug. TrimEnd matters because GetDirectoryName("/a/b/")
                // gives "/a/b" but "/a/b" gives "/a". With no such ancestor, the walk reaches null
                // and Path.Combine throws.
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!Directory.Exists(Path.Combine(dir, "ERService")))
                    dir = Path.GetDirectoryName(dir.TrimEnd('/'));
                return Path.Combine(dir, "bin", "Debug");
            }
        }

        public string Log
        {
            get
            {
                string file = Path.Combine(Home, ".config", "braveBex", "EmailResponder", "ERService.log");
                // A missing log reads as empty, so waits keep polling until the service creates
                // it.
                if (!File.Exists(file))
                    return "";
                // The service may still hold the log open for writing; sharing ReadWrite lets the
                // test read it anyway.
                using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    return reader.ReadToEnd();
            }
        }

        public bool WaitForLog(string text, int seconds, int times = 1)
        {
            // Polls every 100 ms for seconds × 10 tries. Splitting on text yields occurrences + 1
            // pieces, so Length > times means at least times occurrences; e.g. times 2 with text
            // logged twice gives 3 pieces.
            for (int i = 0; i < seconds * 10; i++, Thread.Sleep(100))
                if (Log.Split(new[] { text }, StringSplitOptions.None).Length > times)
                    return true;
            return false;
        }

        public Process Run(string file, string args)
        {
            // BinDir as working directory lets "ERService.exe" and "OUTLOOK.exe" resolve as
            // relative names.
            var info = new ProcessStartInfo(file, args) { UseShellExecute = false, WorkingDirectory = BinDir };
            info.EnvironmentVariables["HOME"] = Home;
            info.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["ER_ADDINCOMM_PORT"] = Port;
            Process p = Process.Start(info);
            // Every started process is kept so that Dispose can kill it.
            started.Add(p);
            return p;
        }

        public Process Start(string args = "")
        {
            return Run("mono", "ERService.exe " + args);
        }

        /// <summary>A process that any process list shows as OUTLOOK.EXE.</summary>
        public Process StartFakeOutlook()
        {
            string exe = Path.Combine(Home, "OUTLOOK.EXE");
            // A copy of /bin/sleep named OUTLOOK.EXE is made executable and runs for 600 seconds,
            // so a process list shows that name.
            File.Copy("/bin/sleep", exe);
            Process.Start("chmod", "+x " + exe).WaitForExit();
            return Run(exe, "600");
        }

        public TrayHome()
        {
            // A status is switched at once: no setup wizard, no splash screen.
            string settings = Path.Combine(Home, ".mono/registry/CurrentUser/software/bravebex/emailresponder/settings");
            Directory.CreateDirectory(settings);
            File.WriteAllText(Path.Combine(settings, "values.xml"), "<values><value name=\"ShowSplash\" type=\"int\">0</value>" +
                "<value name=\"ShowWizardAtStatusChanging\" type=\"int\">0</value></values>");
        }

        public void Dispose()
        {
            foreach (Process p in started)
                try { if (!p.HasExited) p.Kill(); } catch (InvalidOperationException) { }
            try { Directory.Delete(Home, true); } catch (IOException) { }
        }
    }

    [Collection("Tray")]
    public class TrayTests
    {
        /// <summary>
        /// Seconds allowed for log lines that come while no add-in is connected, and for the
        /// service's self-restart.
        /// </summary>
        const int NoAddinTimeout = 90;

        [Fact]
        public void Start_SettlesWithoutAddin_AndTheKillerEndsWhatItIsAskedFor()
        {
            using (var home = new TrayHome())
            {
                Process er = home.Start();
                Assert.True(home.WaitForLog("OnAddinCommStateChanged", NoAddinTimeout), home.Log);
                Assert.True(home.WaitForLog("Tray menu mode: LaunchOutlook", NoAddinTimeout), home.Log);
                Process outlook = home.StartFakeOutlook();

                // /killERService must end the service and exit 0 while leaving the OUTLOOK.EXE
                // process running; /killOutlook then ends that one.
                Process killer = home.Start("/killERService");
                Assert.True(killer.WaitForExit(60000));
                Assert.Equal(0, killer.ExitCode);
                Assert.True(er.WaitForExit(10000));
                Assert.False(outlook.HasExited);

                killer = home.Start("/killOutlook");
                Assert.True(killer.WaitForExit(60000));
                Assert.Equal(0, killer.ExitCode);
                Assert.True(outlook.WaitForExit(10000));
            }
        }

        [Fact]
        public void Tray_FollowsTheAddinsState_AndAStatusAskedForReachesEveryClient()
        {
            using (var home = new TrayHome())
            {
                home.Run("trayer", "");  // a system tray: the icon is shown, and hidden again at the restart
                Thread.Sleep(1000);
                home.Start();
                Assert.True(home.WaitForLog("Tray menu mode: LaunchOutlook", NoAddinTimeout), home.Log);
                // Both peers report Ready, and the second also asks for Busy; the service must
                // relay Busy to both.
                using (var first = Comm.CommTests.NewPeer("client Ready", home.Port))
                using (var second = Comm.CommTests.NewPeer("client Ready Busy", home.Port))
                {
                    Assert.True(home.WaitForLog("Tray menu mode: Normal", 30), home.Log);
                    first.Expect("CH_ActiveStatusItemChanged Busy");
                    second.Expect("CH_ActiveStatusItemChanged Busy");
                    // Each peer is disposed right after its log line: TrailIsOver leads to
                    // HelpAboutExit, and ActivationInitFailed to HelpExit.
                    using (Comm.CommTests.NewPeer("client TrailIsOver", home.Port))
                        Assert.True(home.WaitForLog("Tray menu mode: HelpAboutExit", 30), home.Log);
                    using (Comm.CommTests.NewPeer("client ActivationInitFailed", home.Port))
                        Assert.True(home.WaitForLog("Tray menu mode: HelpExit", 30), home.Log);
                }
                // The add-ins are gone: within a minute ERService restarts itself, and the new one waits for the old one.
                Assert.True(home.WaitForLog("restarting ERService.exe", NoAddinTimeout), home.Log);
                // times 2: the second comm-state line can only come from the restarted instance.
                Assert.True(home.WaitForLog("OnAddinCommStateChanged: INITIAL->OK", NoAddinTimeout, 2), home.Log);
                // This checks only that the killer exits within 60 seconds, not its exit code.
                Assert.Equal(0, home.Start("/killERService").WaitForExit(60000) ? 0 : 1);
            }
        }

        [Fact]
        public void CleanDisconnect_SavesAndRestarts_AndTheNextClientConnects()
        {
            using (var home = new TrayHome())
            {
                Process er = home.Start();
                Assert.True(home.WaitForLog("Tray menu mode: LaunchOutlook", NoAddinTimeout), home.Log);
                string settings = Path.Combine(home.Home, ".mono/registry/CurrentUser/software/bravebex/emailresponder/settings/values.xml");
                // The constructor wrote values.xml, so a different content afterwards shows that
                // the disconnect made the service save its settings.
                string before = File.ReadAllText(settings);
                using (var client = Comm.CommTests.NewPeer("client Ready", home.Port))
                {
                    Assert.True(home.WaitForLog("Tray menu mode: Normal", 30), home.Log);
                    client.Send("disconnect");
                    // The restart line carries the old process id, which the new instance waits
                    // on.
                    Assert.True(home.WaitForLog("restarting ERService.exe /RestartedFrom " + er.Id, 30), home.Log);
                    Assert.True(er.WaitForExit(30000), home.Log);
                }
                Assert.NotEqual(before, File.ReadAllText(settings));
                using (Comm.CommTests.NewPeer("client Ready", home.Port))
                    Assert.True(home.WaitForLog("Tray menu mode: Normal", NoAddinTimeout, 2), home.Log);
                Assert.Equal(0, home.Start("/killERService").WaitForExit(60000) ? 0 : 1);
            }
        }

        [Fact]
        public void LaunchOutlook_StartsTheRegisteredHost_WhoseAddinConnects()
        {
            // Outlook's installation: the host example, run once, registers itself
            var install = new ProcessStartInfo("mono", "OUTLOOK.exe") { UseShellExecute = false, RedirectStandardInput = true, WorkingDirectory = TrayHome.BinDir };
            // A random port of its own keeps this registration run apart from any other service.
            // "quit" on stdin ends it, and the registry keys it leaves are removed in finally,
            // where false ignores keys that are absent.
            install.EnvironmentVariables["ER_ADDINCOMM_PORT"] = "ERInstall." + Guid.NewGuid().ToString("N");
            using (Process host = Process.Start(install))
            {
                host.StandardInput.WriteLine("quit");
                Assert.True(host.WaitForExit(60000));
            }
            try
            {
                using (var tray = new Dialogs.TrayProgram(false))
                {
                    // The private systray field and its mode are read through TrayProgram's Field
                    // helper; Wait polls until the condition holds or the named step fails.
                    var systray = Field<SystrayComponent>(ServiceApp.Instance, "systrayComp");
                    Func<MenuMode> mode = () => Field<MenuMode>(systray, "mode");
                    Wait(() => mode() == MenuMode.LaunchOutlook, "no Outlook");
                    // The click runs on the UI thread through Ui.
                    Ui(() => systray.GetNormalMenu().Items.Cast<System.Windows.Forms.ToolStripItem>()
                        .Single(i => i.Text == FendeLio.Globals.Lang["LID_MENU_LAUNCH_OUTLOOK"]).PerformClick());
                    // the host's add-in connects and reports the licence's answer: the trial is over
                    Wait(() => mode() == MenuMode.HelpAboutExit, "the add-in", 60);
                }
                // A fresh home serves only to run /killOutlook, which ends the host that the menu
                // launched.
                using (var home = new TrayHome())
                {
                    Process killer = home.Start("/killOutlook");
                    Assert.True(killer.WaitForExit(60000));
                    Assert.Equal(0, killer.ExitCode);
                }
            }
            finally
            {
                Microsoft.Win32.Registry.ClassesRoot.DeleteSubKeyTree("Outlook.Application", false);
                Microsoft.Win32.Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\{0006F03A-0000-0000-C000-000000000046}", false);
            }
        }

        [Fact]
        public void SecondStart_IsRefused()
        {
            using (var home = new TrayHome())
            {
                Process first = home.Start();
                Assert.True(home.WaitForLog("Tray menu mode: LaunchOutlook", NoAddinTimeout), home.Log);

                Process second = home.Start();
                Assert.True(second.WaitForExit(120000));
                // An exit status is kept to 0–255, so -3 arrives as 253 (-3 & 0xFF).
                Assert.Equal(253, second.ExitCode); // -3: another instance answers
                Assert.False(first.HasExited);
            }
        }

        [Fact]
        public void RestartedInstance_WaitsUntilTheOldOneIsGone()
        {
            using (var home = new TrayHome())
            {
                // A sleep process stands as the old instance: after 2 seconds the new one must not
                // have logged its comm state yet. Once it does, the sleep must have exited.
                Process old = home.Run("sleep", "4");
                home.Start("/RestartedFrom " + old.Id);
                Thread.Sleep(2000);
                Assert.DoesNotContain("OnAddinCommStateChanged", home.Log);
                Assert.True(home.WaitForLog("OnAddinCommStateChanged", NoAddinTimeout));
                Assert.True(old.HasExited);
            }
        }
    }
}
