using System.Diagnostics;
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
        const string Changed = "CH_ActiveStatusItemChanged ";

        /// <summary>ERService with the stand-in's state file and a registry of its own, registered as the README says or not at all.</summary>
        static Process StartTray(TrayHome home, string state, bool registered)
        {
            string registry = Path.Combine(home.Home, "registry"), dll = Path.Combine(TrayHome.BinDir, "Interop.SKYPE4COMLib.dll");
            Directory.CreateDirectory(registry);
            if (registered)
            {
                SetValue(registry, "LocalMachine/software/skype/phone", "SkypePath", dll);
                SetValue(registry, "ClassesRoot/skype4com.application/clsid", "", SkypeClass.CLSID);
                SetValue(registry, "ClassesRoot/clsid/" + SkypeClass.CLSID.ToLowerInvariant() + "/inprocserver32", "", dll);
            }
            Process er = home.Run("env", "MONO_REGISTRY_PATH=" + registry + " SKYPE4COM_STATE=" + state + " mono ERService.exe");
            Assert.True(home.WaitForLog("Tray menu mode: LaunchOutlook", 90), home.Log);
            return er;
        }

        static void SetValue(string registry, string key, string name, string value)
        {
            string dir = Path.Combine(registry, key);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "values.xml"), "<values><value name=\"" + name + "\" type=\"string\">" + value + "</value></values>");
        }

        [Fact]
        public void FromSkype_FollowsSkypesStatus_AndReportsNoAccess()
        {
            using (var home = new TrayHome())
            {
                string state = Path.Combine(home.Home, "skype");
                File.WriteAllText(state, "Online\n");
                StartTray(home, state, true);
                using (var client = new Comm.CommTests.Peer("client Ready FromSkype", home.Port))
                {
                    client.Expect(Changed + "FromSkype");
                    Assert.Equal(Changed + "Online", client.Expect(Changed));
                    string[][] steps =
                    {
                        new[] { "Away", "Away" }, new[] { "DoNotDisturb", "Busy" }, new[] { "NotAvailable", "Offline" },
                        new[] { "SkypeMe", "Online" }, new[] { "Offline", "Offline" }, new[] { "SkypeOut", "Online" },
                        new[] { "Unknown", "Offline" }, new[] { "Online\nRefused", "Offline (Skype: no access)" },
                        new[] { "Away\nSuccess", "Away" }, new[] { "Away\nPendingAuthorization", "Offline (Skype: no access)" },
                    };
                    foreach (string[] step in steps)
                    {
                        File.WriteAllText(state, step[0] + "\n");
                        Assert.Equal(Changed + step[1], client.Expect(Changed));
                    }
                    File.Delete(state);  // Skype is not running
                    Assert.Equal(Changed + "Offline", client.Expect(Changed));
                }
            }
        }

        [Fact]
        public void FromSkype_WithoutSkype_IsOfflineNotInstalled()
        {
            using (var home = new TrayHome())
            {
                StartTray(home, Path.Combine(home.Home, "skype"), false);
                using (var client = new Comm.CommTests.Peer("client Ready FromSkype", home.Port))
                {
                    client.Expect(Changed + "FromSkype");
                    Assert.Equal(Changed + "Offline (Skype is not installed)", client.Expect(Changed));
                }
            }
        }
    }
}
