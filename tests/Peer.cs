/*
 * Runs the static Main of a peer class as a child process with its own environment, and talks to
 * it over standard input and output. Host emits a small executable whose entry point forwards to
 * that Main, and caches its path per type. The constructor starts that executable (through the
 * mono launcher when the tests run on Mono) and gathers each output line into a shared list. Send
 * writes one command line, and Expect removes and returns the first gathered line with a given
 * prefix, waiting at most 30 seconds. Call pairs the two and returns the "=> " reply.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using Xunit.Sdk;

namespace Tests
{
    /// <summary>
    /// A process of the tests: the Main of a peer class (CommPeer, MailPeer) with environment variables of its own
    /// (a null value removes one). Expect takes its first line (in any order) that starts as given.
    /// </summary>
    public sealed class Peer : IDisposable
    {
        /// <summary>
        /// Maps each peer type to the path of its generated executable, so it is emitted and saved
        /// only once; locked so that concurrent callers don't emit the same file twice.
        /// </summary>
        static readonly Dictionary<Type, string> hosts = new Dictionary<Type, string>();
        readonly string role;
        readonly Process process;
        /// <summary>
        /// lines holds the output that Expect has not yet taken, with each literal "\n" turned into
        /// a newline; all keeps every raw line for error messages. Both are guarded by locking
        /// lines, which is also the monitor Expect waits on.
        /// </summary>
        readonly List<string> lines = new List<string>(), all = new List<string>();

        public Peer(Type main, string role, IDictionary<string, string> environment)
        {
            this.role = role;
            string host = Host(main);
            // On Mono the generated exe is passed to the launcher, e.g. mono "/dir/MailPeer.exe"
            // tray; elsewhere it runs directly, with the role as its only argument.
            bool mono = Type.GetType("Mono.Runtime") != null;
            ProcessStartInfo info = new ProcessStartInfo(mono ? "mono" : host, (mono ? "\"" + host + "\" " : "") + role);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = info.RedirectStandardInput = true;
            // A null value removes a variable inherited from the test process rather than setting
            // it to empty.
            foreach (KeyValuePair<string, string> variable in environment)
                if (variable.Value == null) info.EnvironmentVariables.Remove(variable.Key);
                else info.EnvironmentVariables[variable.Key] = variable.Value;
            process = Process.Start(info);
            process.OutputDataReceived += (s, e) =>
            {
                // The handler runs off the test thread; a null Data marks the end of the stream.
                if (e.Data == null) return;
                // PulseAll wakes every waiting Expect, and each one rechecks its own prefix.
                lock (lines) { lines.Add(e.Data.Replace("\\n", "\n")); all.Add(e.Data); Monitor.PulseAll(lines); }
            };
            // Reading starts only after the handler is attached, so no early line is lost.
            process.BeginOutputReadLine();
        }

        public string Output { get { lock (lines) return string.Join("\n", all); } }

        public void Send(params string[] parts) { process.StandardInput.WriteLine(string.Join("|", parts)); }

        /// <summary>Runs a peer method there; its result.</summary>
        public string Call(params string[] parts)
        {
            Send(parts);
            // The reply line begins with "=> ", which Substring(3) strips, e.g. "=> True" gives
            // "True".
            return Expect("=> ").Substring(3);
        }

        public string Expect(string prefix)
        {
            // The deadline is fixed once, so wakeups for lines that don't match don't extend the
            // 30 seconds.
            DateTime end = DateTime.UtcNow.AddSeconds(30);
            lock (lines)
            {
                while (true)
                {
                    // Find scans from the oldest line. A matching line is removed, so the next
                    // Expect for the same prefix needs a newer line, while other lines stay for
                    // later Expects.
                    string line = lines.Find(l => l.StartsWith(prefix));
                    if (line != null) { lines.Remove(line); return line; }
                    TimeSpan left = end - DateTime.UtcNow;
                    // Wait releases the lock while it waits and returns false on timeout; the
                    // exception carries everything the peer printed.
                    if (left <= TimeSpan.Zero || !Monitor.Wait(lines, left))
                        throw new XunitException("The " + role + " did not say \"" + prefix + "\"; it said:\n" + Output);
                }
            }
        }

        public void Dispose()
        {
            if (!process.HasExited) { process.Kill(); process.WaitForExit(); }
        }

        /// <summary>
        /// &lt;peer&gt;.exe beside Tests.dll: an entry point that calls the peer's Main (in the STA if that Main asks for it),
        /// so that it takes the configuration file of that name.
        /// </summary>
        static string Host(Type peer)
        {
            lock (hosts)
            {
                string host;
                if (hosts.TryGetValue(peer, out host)) return host;
                // The exe is saved beside the peer's assembly; CodeBase is a URI, and LocalPath
                // turns it into a file path.
                string dir = Path.GetDirectoryName(new Uri(peer.Assembly.CodeBase).LocalPath);
                MethodInfo target = peer.GetMethod("Main");
                AssemblyBuilder asm = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(peer.Name), AssemblyBuilderAccess.Save, dir);
                TypeBuilder type = asm.DefineDynamicModule(peer.Name, peer.Name + ".exe").DefineType(peer.Name + "Host", TypeAttributes.Public);
                MethodBuilder main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, null, new[] { typeof(string[]) });
                // STAThread is copied so that the runtime starts the host's main thread in the STA
                // when the peer's Main asks for it.
                if (target.IsDefined(typeof(STAThreadAttribute), false))
                    main.SetCustomAttribute(new CustomAttributeBuilder(typeof(STAThreadAttribute).GetConstructor(Type.EmptyTypes), new object[0]));
                ILGenerator il = main.GetILGenerator();
                // The body passes the args array to the target and returns, which needs target to
                // be a static Main that takes string[].
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Call, target);
                il.Emit(OpCodes.Ret);
                type.CreateType();
                // The entry point is set after the type is created and before Save writes
                // peer.Name + ".exe" into dir.
                asm.SetEntryPoint(main, PEFileKinds.ConsoleApplication);
                asm.Save(peer.Name + ".exe");
                return hosts[peer] = Path.Combine(dir, peer.Name + ".exe");
            }
        }
    }
}
