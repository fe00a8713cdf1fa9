using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit.Sdk;

namespace Tests.Mail
{
    /// <summary>
    /// The tray program and Outlook with the add-in, as two MailPeer processes in a home of their own
    /// (registry, logs, the mail store in home/mail, a comm port of their own); the add-in is Ready.
    /// ER_KEEP_MAILSTORE=1 keeps the home for inspection.
    /// </summary>
    public sealed class MailRig : IDisposable
    {
        public readonly string Home = Path.Combine(Path.GetTempPath(), "mail-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        public readonly Peer Tray, Addin;

        public MailRig() : this(true) { }

        /// <summary>withTray false: Outlook with the add-in alone, which launches ERService.exe itself.</summary>
        internal MailRig(bool withTray)
        {
            // the settings of a user who has turned replies on and set a command password
            string settings = Path.Combine(Home, ".mono", "registry", "CurrentUser", "software", "bravebex", "emailresponder", "settings");
            Directory.CreateDirectory(settings);
            File.WriteAllText(Path.Combine(settings, "values.xml"),
                "<values><value name=\"Enabled\" type=\"int\">1</value><value name=\"CmdPasswd\" type=\"string\">secret</value></values>");
            if (withTray)
            {
                Tray = Start("tray");
                Tray.Expect("notif OnAddinCommStateChanged INITIAL OK");
            }
            Addin = Start("addin");
            for (int i = 0; !Addin.Call("State").StartsWith("True"); i++, Thread.Sleep(200))
                if (i > 300) throw new XunitException("The add-in did not become ready:\n" + Addin.Output);
        }

        /// <summary>Outlook's user: name and address.</summary>
        public string[] Me { get { return Addin.Call("Me").Split('\n'); } }

        public string Deliver(string from, string subject, string body = "", string headers = "", string attachment = "")
        {
            return Addin.Call("Deliver", from, subject, body, headers, attachment);
        }

        /// <summary>The mails that reached Sent Items since the last call (waits for at least count of them).</summary>
        public string[] Sent(int count = 0)
        {
            List<string> mails = new List<string>();
            for (int i = 0; i < 50; i++, Thread.Sleep(200))
            {
                string s = Addin.Call("Sent");
                if (s.Length > 0) mails.AddRange(s.Split(new[] { "\n=====\n" }, StringSplitOptions.None));
                if (mails.Count >= count) break;
            }
            return mails.ToArray();
        }

        /// <summary>A sent mail's first lines: "To: ...\nSubject: ...".</summary>
        public static string Head(string mail) { return string.Join("\n", mail.Split('\n').Take(2)); }

        public void Dispose()
        {
            // an ERService.exe that the add-in launched for this home
            foreach (Process p in Process.GetProcesses())
                try
                {
                    if (File.ReadAllText("/proc/" + p.Id + "/cmdline").Contains("ERService.exe")
                        && File.ReadAllText("/proc/" + p.Id + "/environ").Split('\0').Contains("HOME=" + Home)) p.Kill();
                }
                catch (Exception) { }
            Tray?.Dispose();
            Addin.Dispose();
            if (Environment.GetEnvironmentVariable("ER_KEEP_MAILSTORE") != "1")
                try { Directory.Delete(Home, true); } catch (IOException) { }
            foreach (string socket in Directory.GetFiles(Path.GetTempPath(), "ERMail." + Path.GetFileName(Home) + "*")) File.Delete(socket);
        }

        /// <summary>A MailPeer process in this home (registry, logs, the mail store in home/mail, a comm port of its own).</summary>
        Peer Start(string role)
        {
            return new Peer(typeof(MailPeer), role, new Dictionary<string, string> {
                { "HOME", Home }, { "XDG_CONFIG_HOME", null }, { "MONO_REGISTRY_PATH", Path.Combine(Home, "registry") },
                { "ER_MAILSTORE", Path.Combine(Home, "mail") }, { "ER_ADDINCOMM_PORT", "ERMail." + Path.GetFileName(Home) }, { "MONO_IOMAP", "all" } });
        }
    }
}
