using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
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
                Tray = new Peer("tray", Home);
                Tray.Expect("notif OnAddinCommStateChanged INITIAL OK");
            }
            Addin = new Peer("addin", Home);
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

        /// <summary>A MailPeer process; Expect takes its first line (in any order) that starts as given.</summary>
        public sealed class Peer : IDisposable
        {
            static string host;
            readonly string role;
            readonly Process process;
            readonly List<string> lines = new List<string>(), all = new List<string>();

            public Peer(string role, string home)
            {
                this.role = role;
                ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Host() + "\" " + role);
                info.UseShellExecute = false;
                info.RedirectStandardOutput = info.RedirectStandardInput = true;
                info.EnvironmentVariables["HOME"] = home;
                info.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
                info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(home, "registry");
                info.EnvironmentVariables["ER_MAILSTORE"] = Path.Combine(home, "mail");
                info.EnvironmentVariables["ER_ADDINCOMM_PORT"] = "ERMail." + Path.GetFileName(home);
                info.EnvironmentVariables["MONO_IOMAP"] = "all";
                process = Process.Start(info);
                process.OutputDataReceived += (s, e) =>
                {
                    if (e.Data == null) return;
                    lock (lines) { lines.Add(e.Data.Replace("\\n", "\n")); all.Add(e.Data); Monitor.PulseAll(lines); }
                };
                process.BeginOutputReadLine();
            }

            public string Output { get { lock (lines) return string.Join("\n", all); } }

            public void Send(params string[] parts) { process.StandardInput.WriteLine(string.Join("|", parts)); }

            /// <summary>Runs a MailPeer method there; its result.</summary>
            public string Call(params string[] parts)
            {
                Send(parts);
                return Expect("=> ").Substring(3);
            }

            public string Expect(string prefix)
            {
                DateTime end = DateTime.UtcNow.AddSeconds(30);
                lock (lines)
                {
                    while (true)
                    {
                        string line = lines.Find(l => l.StartsWith(prefix));
                        if (line != null) { lines.Remove(line); return line; }
                        TimeSpan left = end - DateTime.UtcNow;
                        if (left <= TimeSpan.Zero || !Monitor.Wait(lines, left))
                            throw new XunitException("The " + role + " did not say \"" + prefix + "\"; it said:\n" + Output);
                    }
                }
            }

            public void Dispose()
            {
                if (!process.HasExited) { process.Kill(); process.WaitForExit(); }
                process.Close();
            }

            /// <summary>MailPeer.exe beside Tests.dll: an entry point that calls MailPeer.Main (its config: the tray program's).</summary>
            static string Host()
            {
                lock (typeof(Peer))
                {
                    if (host != null) return host;
                    string dir = Path.GetDirectoryName(new Uri(typeof(MailPeer).Assembly.CodeBase).LocalPath);
                    AssemblyBuilder asm = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("MailPeer"), AssemblyBuilderAccess.Save, dir);
                    TypeBuilder type = asm.DefineDynamicModule("MailPeer", "MailPeer.exe").DefineType("MailPeerHost", TypeAttributes.Public);
                    MethodBuilder main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, null, new[] { typeof(string[]) });
                    main.SetCustomAttribute(new CustomAttributeBuilder(typeof(STAThreadAttribute).GetConstructor(Type.EmptyTypes), new object[0]));
                    ILGenerator il = main.GetILGenerator();
                    il.Emit(OpCodes.Ldarg_0);
                    il.Emit(OpCodes.Call, typeof(MailPeer).GetMethod("Main"));
                    il.Emit(OpCodes.Ret);
                    type.CreateType();
                    asm.SetEntryPoint(main, PEFileKinds.ConsoleApplication);
                    asm.Save("MailPeer.exe");
                    return host = Path.Combine(dir, "MailPeer.exe");
                }
            }
        }
    }
}
