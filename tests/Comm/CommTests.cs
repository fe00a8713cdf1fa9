using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using FendeLio.AddinComm;
using Xunit;
using Xunit.Sdk;

namespace Tests.Comm
{
    /// <summary>The add-in ↔ tray program channel between real processes (CommPeer), each test on a port of its own.</summary>
    public class CommTests : IDisposable
    {
        readonly string port = "ERTest." + Guid.NewGuid().ToString("N").Substring(0, 8);
        readonly List<Peer> peers = new List<Peer>();

        static string State(AddinCommStatus from, AddinCommStatus to) { return "OnAddinCommStateChanged " + from + " " + to; }

        Peer Start(string role)
        {
            Peer peer = new Peer(role, port);
            peers.Add(peer);
            return peer;
        }

        public void Dispose()
        {
            peers.ForEach(p => p.Dispose());
            foreach (string socket in Directory.GetFiles(Path.GetTempPath(), port + "*")) File.Delete(socket);
        }

        [Fact]
        public void ClientConnects_HearsStatusChange_RequestsGoBothWays()
        {
            Peer server = Start("server");
            string settings = server.Expect("settings ");
            server.Expect(State(AddinCommStatus.INITIAL, AddinCommStatus.OK));
            Peer client = Start("client");
            server.Expect("SH_ClientConnected client");
            client.Expect("CH_Connected");
            client.Expect("CH_ActiveStatusItemChanged Busy");
            Assert.Equal(settings, client.Expect("settings "));
            server.Expect("mailinfo " + ACMessageState.Processed + " hash 3");
        }

        [Fact]
        public void SecondServerFindsPortBusy()
        {
            Start("server").Expect(State(AddinCommStatus.INITIAL, AddinCommStatus.OK));
            Start("server").Expect(State(AddinCommStatus.INITIAL, AddinCommStatus.PORT_IS_BUSY));
        }

        [Fact]
        public void DeadClientIsPruned()
        {
            Peer server = Start("server");
            server.Expect(State(AddinCommStatus.INITIAL, AddinCommStatus.OK));
            Start("client");
            server.Expect("SH_ClientConnected client");
            peers[1].Dispose();
            server.Expect("SH_ClientDisconnected client False");
        }

        [Fact]
        public void ClientHoldsPortAsWaiterAndReconnectsAfterServerRestart()
        {
            Start("server").Expect(State(AddinCommStatus.INITIAL, AddinCommStatus.OK));
            Peer client = Start("client");
            client.Expect("settings ");
            peers[0].Dispose();
            client.Expect("CH_Disconnected");
            client.Expect("state " + AddinCommStatus.WAITER_SERVER);
            Peer server = Start("server");
            server.Expect(State(AddinCommStatus.INITIAL, AddinCommStatus.WAITER_CLIENT));
            server.Expect("SH_ClientConnected client");
            client.Expect("CH_Connected");
        }

        /// <summary>A CommPeer process; Expect takes its first line (in any order) that starts as given.</summary>
        internal sealed class Peer : IDisposable
        {
            static string host;
            readonly string role;
            readonly Process process;
            readonly List<string> lines = new List<string>();

            public Peer(string role, string port)
            {
                this.role = role;
                bool mono = Type.GetType("Mono.Runtime") != null;
                ProcessStartInfo info = new ProcessStartInfo(mono ? "mono" : Host(), (mono ? "\"" + Host() + "\" " : "") + role);
                info.UseShellExecute = false;
                info.RedirectStandardOutput = info.RedirectStandardInput = true;
                info.EnvironmentVariables[AddinCommConfig.PortVariable] = port;
                process = Process.Start(info);
                process.OutputDataReceived += (s, e) => { lock (lines) { if (e.Data != null) lines.Add(e.Data); Monitor.PulseAll(lines); } };
                process.BeginOutputReadLine();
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
                            throw new XunitException("The " + role + " did not say \"" + prefix + "\"; it said:\n" + string.Join("\n", lines));
                    }
                }
            }

            public void Dispose()
            {
                if (!process.HasExited) { process.Kill(); process.WaitForExit(); }
            }

            /// <summary>CommPeer.exe beside Tests.dll: an entry point that calls CommPeer.Main.</summary>
            static string Host()
            {
                lock (typeof(Peer))
                {
                    if (host != null) return host;
                    string dir = Path.GetDirectoryName(new Uri(typeof(CommPeer).Assembly.CodeBase).LocalPath);
                    AssemblyBuilder asm = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("CommPeer"), AssemblyBuilderAccess.Save, dir);
                    TypeBuilder type = asm.DefineDynamicModule("CommPeer", "CommPeer.exe").DefineType("CommPeerHost", TypeAttributes.Public);
                    MethodBuilder main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, null, new[] { typeof(string[]) });
                    ILGenerator il = main.GetILGenerator();
                    il.Emit(OpCodes.Ldarg_0);
                    il.Emit(OpCodes.Call, typeof(CommPeer).GetMethod("Main"));
                    il.Emit(OpCodes.Ret);
                    type.CreateType();
                    asm.SetEntryPoint(main, PEFileKinds.ConsoleApplication);
                    asm.Save("CommPeer.exe");
                    return host = Path.Combine(dir, "CommPeer.exe");
                }
            }
        }
    }
}
