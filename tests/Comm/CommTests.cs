/*
 * Runs the add-in and tray channel between real processes. Each test starts "server" and "client"
 * peers on a port name unique to that test, then waits on each peer's output for lines in the
 * expected order. Start records every peer, so Dispose can stop them all and delete the
 * temp-directory files whose names begin with the port. The tests cover the normal handshake with
 * status and request traffic, a second server on a port already taken, a client that dies, and a
 * client that keeps the port while waiting and reconnects after a server restart.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using FendeLio.AddinComm;
using Xunit;

namespace Tests.Comm
{
    /// <summary>The add-in ↔ tray program channel between real processes (CommPeer), each test on a port of its own.</summary>
    public class CommTests : IDisposable
    {
        /// <summary>
        /// Eight hex digits of a fresh GUID give each test its own port, because xUnit builds a new
        /// class instance per test. Peers from other tests, or left over from earlier runs,
        /// therefore never meet these ones.
        /// </summary>
        readonly string port = "ERTest." + Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// Kept in start order, so peers[0] and peers[1] are the first and second peers a test
        /// started.
        /// </summary>
        readonly List<Peer> peers = new List<Peer>();

        /// <summary>
        /// Builds the line a peer prints on a channel state change. For example, State(INITIAL, OK)
        /// gives "OnAddinCommStateChanged INITIAL OK", because enum values print as their member
        /// names.
        /// </summary>
        static string State(AddinCommStatus from, AddinCommStatus to) { return "OnAddinCommStateChanged " + from + " " + to; }

        Peer Start(string role)
        {
            Peer peer = NewPeer(role, port);
            peers.Add(peer);
            return peer;
        }

        public void Dispose()
        {
            peers.ForEach(p => p.Dispose());
            // Runs after the peers are stopped. It deletes every temp file whose name starts with
            // this test's port, whatever suffix the peers added.
            foreach (string socket in Directory.GetFiles(Path.GetTempPath(), port + "*")) File.Delete(socket);
        }

        [Fact]
        public void ClientConnects_HearsStatusChange_RequestsGoBothWays()
        {
            Peer server = Start("server");
            // Expect returns the whole matched line, so the settings line the server printed can
            // be compared with the one the client receives.
            string settings = server.Expect("settings ");
            server.Expect(State(AddinCommStatus.INITIAL, AddinCommStatus.OK));
            Peer client = Start("client");
            server.Expect("SH_ClientConnected client");
            client.Expect("CH_Connected");
            client.Expect("CH_ActiveStatusItemChanged Busy");
            Assert.Equal(settings, client.Expect("settings "));
            // The server must report the client's mail request with state Processed, the text
            // "hash" and 3.
            server.Expect("mailinfo " + ACMessageState.Processed + " hash 3");
        }

        [Fact]
        public void SecondServerFindsPortBusy()
        {
            Start("server").Expect(State(AddinCommStatus.INITIAL, AddinCommStatus.OK));
            // Both servers use the same port, so the second one must end in PORT_IS_BUSY instead
            // of OK.
            Start("server").Expect(State(AddinCommStatus.INITIAL, AddinCommStatus.PORT_IS_BUSY));
        }

        [Fact]
        public void DeadClientIsPruned()
        {
            Peer server = Start("server");
            server.Expect(State(AddinCommStatus.INITIAL, AddinCommStatus.OK));
            Start("client");
            server.Expect("SH_ClientConnected client");
            // Stops the client started just above, without any orderly goodbye. The server must
            // notice this by itself and report the disconnect with False.
            peers[1].Dispose();
            server.Expect("SH_ClientDisconnected client False");
        }

        [Fact]
        public void ClientHoldsPortAsWaiterAndReconnectsAfterServerRestart()
        {
            Start("server").Expect(State(AddinCommStatus.INITIAL, AddinCommStatus.OK));
            Peer client = Start("client");
            client.Expect("settings ");
            // Stops the only server. The client is then expected to report the disconnect and move
            // to WAITER_SERVER, holding the port while it waits.
            peers[0].Dispose();
            client.Expect("CH_Disconnected");
            client.Expect("state " + AddinCommStatus.WAITER_SERVER);
            Peer server = Start("server");
            // A server started while a client waits on the port comes up in WAITER_CLIENT, not OK,
            // and the waiting client then connects to it.
            server.Expect(State(AddinCommStatus.INITIAL, AddinCommStatus.WAITER_CLIENT));
            server.Expect("SH_ClientConnected client");
            client.Expect("CH_Connected");
        }

        /// <summary>A CommPeer process on that port.</summary>
        internal static Peer NewPeer(string role, string port)
        {
            // The peer runs CommPeer and gets the port in a dictionary under the key
            // AddinCommConfig.PortVariable.
            return new Peer(typeof(CommPeer), role, new Dictionary<string, string> { { AddinCommConfig.PortVariable, port } });
        }
    }
}
