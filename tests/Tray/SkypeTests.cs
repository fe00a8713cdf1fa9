/*
 * Tests that ERService's FromSkype status follows a fake Skype4COM whose state lives in a file.
 * StartTray builds a file-based registry in the test's home and starts ERService under mono,
 * pointing it at that registry and the state file, then waits for its startup log line. Each test
 * connects a client that asks for FromSkype, expects that mode echoed first, and then expects the
 * status it resolves to. The first test rewrites the state file step by step and checks each
 * broadcast label; the theory leaves registry keys out and checks the reason given.
 */
using System.IO;
using SKYPE4COMLib;
using Xunit;

namespace Tests.Tray
{
    /// <summary>
    /// "Use My Skype Status" in the running ERService over the Skype4COM stand-in: a client asks for FromSkype as the
    /// tray menu does, the stand-in's state file changes, and every client is told ERService's new status (and its label).
    /// </summary>
    [Collection("Tray")]
    public class SkypeTests
    {
        /// <summary>
        /// The trailing space ends the prefix, so Changed plus a status is a whole expected line.
        /// </summary>
        const string Changed = "CH_ActiveStatusItemChanged ";

        /// <summary>ERService with the stand-in's state file and a registry of its own, where the README's keys find Skype and Skype4COM or not.</summary>
        static void StartTray(TrayHome home, string state, bool skype, bool skype4com)
        {
            // One interop dll stands both as Skype's path and as the COM in-process server.
            string registry = Path.Combine(home.Home, "registry"), dll = Path.Combine(TrayHome.BinDir, "Interop.SKYPE4COMLib.dll");
            Directory.CreateDirectory(registry);
            if (skype)
                SetValue(registry, "LocalMachine/software/skype/phone", "SkypePath", dll);
            if (skype4com)
            {
                SetValue(registry, "ClassesRoot/skype4com.application/clsid", "", SkypeClass.CLSID);
                SetValue(registry, "ClassesRoot/clsid/" + SkypeClass.CLSID.ToLowerInvariant() + "/inprocserver32", "", dll);
            }
            // env sets both variables for the mono child process only.
            home.Run("env", "MONO_REGISTRY_PATH=" + registry + " SKYPE4COM_STATE=" + state + " mono ERService.exe");
            // The log is the failure message, so a failed start shows what ERService wrote.
            Assert.True(home.WaitForLog("Tray menu mode: LaunchOutlook", 90), home.Log);
        }

        static void SetValue(string registry, string key, string name, string value)
        {
            string dir = Path.Combine(registry, key);
            Directory.CreateDirectory(dir);
            // Each call replaces the key's values.xml, so a key holds one value; the name "" is
            // the key's default value.
            File.WriteAllText(Path.Combine(dir, "values.xml"), "<values><value name=\"" + name + "\" type=\"string\">" + value + "</value></values>");
        }

        [Fact]
        public void FromSkype_FollowsSkypesStatus_AndReportsNoAccess()
        {
            using (var home = new TrayHome())
            {
                string state = Path.Combine(home.Home, "skype");
                // Skype starts Online, so the first resolved status is Online.
                File.WriteAllText(state, "Online\n");
                StartTray(home, state, true, true);
                using (var client = Comm.CommTests.NewPeer("client Ready FromSkype", home.Port))
                {
                    client.Expect(Changed + "FromSkype");
                    string last = client.Expect(Changed);
                    Assert.Equal(Changed + "Online", last);
                    // Each pair is the state file's text and the label it must produce, e.g.
                    // DoNotDisturb gives Busy and SkypeOut gives Online; a second line of Refused
                    // or PendingAuthorization yields the no-access label, while Success keeps the
                    // status.
                    string[][] steps =
                    {
                        new[] { "Away", "Away" }, new[] { "DoNotDisturb", "Busy" }, new[] { "NotAvailable", "Offline" },
                        new[] { "SkypeMe", "Online" }, new[] { "Offline", "Offline" }, new[] { "SkypeOut", "Online" },
                        new[] { "Unknown", "Offline" }, new[] { "Online\nRefused", "Offline (Skype: no access)" },
                        new[] { "Away\nSuccess", "Away" }, new[] { "Away\nPendingAuthorization", "Offline (Skype: no access)" },
                        new[] { "", "Offline" },  // no file: Skype is not running
                    };
                    foreach (string[] step in steps)
                    {
                        if (step[0] == "") File.Delete(state); else File.WriteAllText(state, step[0] + "\n");
                        string line;
                        do line = client.Expect(Changed); while (line == last);  // the attach and status events may both report one change
                        Assert.Equal(Changed + step[1], last = line);
                    }
                }
            }
        }

        [Theory]
        [InlineData(false, "Skype is not installed")]
        [InlineData(true, "Skype4COM is not installed")]
        public void FromSkype_WithoutSkype4COM_IsOfflineWithTheReason(bool skypeInstalled, string reason)
        {
            using (var home = new TrayHome())
            {
                // The state file is never written; with no Skype key neither key exists, and with
                // it only the COM keys are missing.
                StartTray(home, Path.Combine(home.Home, "skype"), skypeInstalled, false);
                using (var client = Comm.CommTests.NewPeer("client Ready FromSkype", home.Port))
                {
                    client.Expect(Changed + "FromSkype");
                    Assert.Equal(Changed + "Offline (" + reason + ")", client.Expect(Changed));
                }
            }
        }
    }
}
