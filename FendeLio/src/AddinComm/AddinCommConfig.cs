using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security;
using System.Threading;
using FendeLio.Logging;
using FendeLio.Statuses;

namespace FendeLio.AddinComm
{
    /// <summary>
    /// The channel between the tray program (server) and the add-ins (clients): a .NET Remoting IPC channel
    /// (a named pipe on Windows, a Unix socket in the temp folder under Mono) on the port named by the
    /// environment variable ER_ADDINCOMM_PORT (default "EmailResponder.AddinComm"). The server publishes an
    /// AddinCommCmds there; an add-in registers its IClientHooks with it and is called back on a port of its own.
    /// While no tray program runs, the add-in holds the port as the "waiter" (and starts the tray program), until
    /// the tray program asks it to give the port up.
    /// </summary>
    public static class AddinCommConfig
    {
        public const string PortVariable = "ER_ADDINCOMM_PORT";
        public const string DefaultPortName = "EmailResponder.AddinComm";
        const string ObjectUri = "AddinCommCmds";
        /// <summary>How long an add-in whose waiter gave the port up waits for the tray program before it holds the port again.</summary>
        const int WaiterQuitSecs = 60;

        static readonly object sync = new object();
        static readonly ERLogger log = new ERLogger(typeof(AddinCommConfig));
        static volatile AddinCommMode mode = AddinCommMode.NONE;
        static AddinCommMode terminatedBy = AddinCommMode.NONE;
        // Mono names every IPC server channel alike, so a process listens on one at a time: the port (server,
        // waiter) or, in a client, its own port for the server's calls.
        static IChannel clientChannel, serverChannel;
        static AddinCommCmds server;        // CLIENT: the server's command object (a proxy)
        static IClientHooks hooks;          // CLIENT: our hooks, as registered with the server
        static DateTime waiterQuitUntil = DateTime.MinValue;

        public static string PortName
        {
            get
            {
                string port = Environment.GetEnvironmentVariable(PortVariable);
                return string.IsNullOrEmpty(port) ? DefaultPortName : port;
            }
        }

        public static AddinCommMode CurrentMode { get { return mode; } }

        /// <summary>The command object the messages call: the published one in the server, the server's (a proxy) in a client.</summary>
        public static AddinCommCmds CmdsObj
        {
            get
            {
                switch (mode)
                {
                    case AddinCommMode.SERVER: return AddinCommCmds.Instance;
                    case AddinCommMode.CLIENT: return server;
                    case AddinCommMode.NONE: throw new ConnTerminatedException(terminatedBy);
                    default: throw new ExecCmdModeException("No command can be run in " + mode + " mode", AddinCommCmds.Instance);
                }
            }
        }

        /// <summary>OK if a tray program serves the port, WAITER_SERVER if an add-in's waiter holds it, SERVICE_UNAVAILABLE if nobody.</summary>
        public static AddinCommStatus TestConnection()
        {
            AddinCommCmds remote;
            Exception exception;
            lock (sync) return Probe(false, out remote, out exception);
        }

        /// <summary>As TestConnection, but an add-in's waiter is asked to give the port up (WAITER_CLIENT: wait for it).</summary>
        public static AddinCommStatus TestConnectionAndTermWaiter(out Exception exception)
        {
            AddinCommCmds remote;
            lock (sync)
            {
                AddinCommStatus result = Probe(true, out remote, out exception);
                if (result != AddinCommStatus.WAITER_SERVER) return result;
                mode = AddinCommMode.WAITER_CLIENT;
                return AddinCommStatus.WAITER_CLIENT;
            }
        }

        /// <summary>Publishes the tray program's command object; PortIsBusyException when the port is taken.</summary>
        public static void StartServer(IServerHooks serverHooks)
        {
            lock (sync)
            {
                Serve(new AddinCommCmds(serverHooks, null));
                mode = AddinCommMode.SERVER;
            }
        }

        /// <summary>
        /// The add-in's side, called on each pass of its manager. Connected: OK while the tray program knows us,
        /// ABNORMAL_DISCONNECT when it is lost or has forgotten us (PeerDoesntKnowAboutUsException). Else: OK once
        /// registered with a tray program; WAITER_SERVER when nobody serves the port and we hold it as the waiter;
        /// WAITER_CLIENT while another waiter holds it or ours gave it up to a tray program that is starting;
        /// PORT_IS_BUSY, SECURITY, or OTHER (also when the tray program rejects us).
        /// </summary>
        public static AddinCommStatus TestOrInitClientConnection(IClientHooks addin, out Exception exception)
        {
            exception = null;
            lock (sync)
            {
                try
                {
                    if (mode == AddinCommMode.CLIENT)
                    {
                        if (!server.IsClientRegistered(hooks))
                            throw new PeerDoesntKnowAboutUsException("The tray program does not know this add-in");
                        return AddinCommStatus.OK;
                    }
                    if (mode == AddinCommMode.WAITER_SERVER) return AddinCommStatus.WAITER_SERVER;

                    AddinCommCmds remote;
                    AddinCommStatus result = Probe(false, out remote, out exception);
                    if (result == AddinCommStatus.OK)
                    {
                        serverChannel = ServerChannel(PortName + "." + Process.GetCurrentProcess().Id);
                        if (!remote.RegisterClientHooks(addin, AddinCommCmds.Version))
                            throw new ServerRejectsRequestsException("The tray program rejected this add-in (version " + AddinCommCmds.Version + ")");
                        server = remote;
                        hooks = addin;
                        mode = AddinCommMode.CLIENT;
                        exception = null;
                        return AddinCommStatus.OK;
                    }
                    if (result == AddinCommStatus.WAITER_SERVER || (result == AddinCommStatus.SERVICE_UNAVAILABLE && DateTime.UtcNow < waiterQuitUntil))
                        return AddinCommStatus.WAITER_CLIENT;
                    if (result != AddinCommStatus.SERVICE_UNAVAILABLE) return result;

                    Serve(new AddinCommCmds(null, addin as IWaiterServerHooks));
                    mode = AddinCommMode.WAITER_SERVER;
                    exception = null;
                    return AddinCommStatus.WAITER_SERVER;
                }
                catch (Exception e)
                {
                    exception = e;
                    if (mode == AddinCommMode.CLIENT) return AddinCommStatus.ABNORMAL_DISCONNECT;
                    StopListening();
                    if (e is PortIsBusyException) return AddinCommStatus.PORT_IS_BUSY;
                    if (e is SecurityException) return AddinCommStatus.SECURITY;
                    // a tray program that vanished while we registered: try again soon (one that rejects us: OTHER)
                    return (e is RemotingException && !(e is ServerRejectsRequestsException)) ? AddinCommStatus.WAITER_CLIENT : AddinCommStatus.OTHER;
                }
            }
        }

        /// <summary>Leaves the current mode; notifyPeer: the server tells its add-ins, an add-in unregisters itself.</summary>
        public static void Disconnect(bool notifyPeer)
        {
            IClientHooks ourHooks = null;
            lock (sync)
            {
                AddinCommMode was = mode;
                if (was == AddinCommMode.NONE) return;
                mode = AddinCommMode.NONE;
                terminatedBy = was;
                try
                {
                    if (notifyPeer && was == AddinCommMode.SERVER)
                        AddinCommCmds.Instance.ToClients(delegate(IClientHooks c) { c.CH_ServerDisconnects(); });
                    if (notifyPeer && was == AddinCommMode.CLIENT)
                    {
                        server.UnregisterClientHooks(hooks);
                        server.NotifyServer_ClientDisconnecting(hooks, true);
                    }
                }
                catch (Exception e)
                {
                    log.Warn("Unable to tell the peer about the disconnect", e);
                }
                StopListening();
                if (was == AddinCommMode.CLIENT) ourHooks = hooks;
                server = null;
                hooks = null;
            }
            if (ourHooks != null)
            {
                try { ourHooks.CH_Disconnected(); }
                catch (Exception e) { log.Warn("CH_Disconnected failed", e); }
            }
        }

        /// <summary>An add-in's waiter gives the port up on the tray program's request, then tells the add-in.</summary>
        internal static void WaiterQuit(AddinCommCmds waiter)
        {
            lock (sync)
            {
                if (mode != AddinCommMode.WAITER_SERVER || AddinCommCmds.Instance != waiter) return;
                StopListening();
                mode = AddinCommMode.NONE;
                terminatedBy = AddinCommMode.WAITER_SERVER;
                waiterQuitUntil = DateTime.UtcNow.AddSeconds(WaiterQuitSecs);
            }
            try { if (waiter.WaiterHooks != null) waiter.WaiterHooks.WH_WaiterPleaseDisconnect(); }
            catch (Exception e) { log.Warn("WH_WaiterPleaseDisconnect failed", e); }
        }

        /// <summary>OK: a tray program answers; WAITER_SERVER: an add-in's waiter does (asked to quit if termWaiter); SERVICE_UNAVAILABLE: nobody.</summary>
        static AddinCommStatus Probe(bool termWaiter, out AddinCommCmds remote, out Exception exception)
        {
            remote = null;
            exception = null;
            try
            {
                if (clientChannel == null)
                    clientChannel = Register(new IpcClientChannel(Props("AddinComm.client", null), null));
                remote = (AddinCommCmds)Activator.GetObject(typeof(AddinCommCmds), "ipc://" + PortName + "/" + ObjectUri);
                if (remote.Mode == AddinCommMode.SERVER) return AddinCommStatus.OK;
                if (termWaiter) remote.WaiterPleaseDisconnect();
                return AddinCommStatus.WAITER_SERVER;
            }
            catch (RemotingException e) { exception = e; return AddinCommStatus.SERVICE_UNAVAILABLE; }
            catch (System.Net.Sockets.SocketException e) { exception = e; return AddinCommStatus.SERVICE_UNAVAILABLE; }
            catch (SecurityException e) { exception = e; return AddinCommStatus.SECURITY; }
            catch (Exception e) { exception = e; return AddinCommStatus.OTHER; }
        }

        static void Serve(AddinCommCmds cmds)
        {
            serverChannel = ServerChannel(PortName);
            AddinCommCmds.Instance = cmds;
            RemotingServices.Marshal(cmds, ObjectUri);
        }

        static void StopListening()
        {
            if (AddinCommCmds.Instance != null) RemotingServices.Disconnect(AddinCommCmds.Instance);
            AddinCommCmds.Instance = null;
            if (serverChannel != null) ChannelServices.UnregisterChannel(serverChannel);
            serverChannel = null;
            AddinCommCmdsBase.Clients.Clear();
        }

        /// <summary>A listening channel; hooks handed in by the peer need the full formatter level.</summary>
        static IChannel ServerChannel(string port)
        {
            BinaryServerFormatterSinkProvider sinks = new BinaryServerFormatterSinkProvider();
            sinks.TypeFilterLevel = TypeFilterLevel.Full;
            try
            {
                return Register(new IpcServerChannel(Props("AddinComm.server", port), sinks));
            }
            catch (Exception e)
            {
                Exception inner = (e is TargetInvocationException && e.InnerException != null) ? e.InnerException : e;
                if (inner is SecurityException) throw inner;
                throw new PortIsBusyException(port, inner);
            }
        }

        static IChannel Register(IChannel channel)
        {
            ChannelServices.RegisterChannel(channel, false);
            return channel;
        }

        static IDictionary Props(string name, string port)
        {
            Hashtable props = new Hashtable();
            props["name"] = name;
            if (port != null) props["portName"] = port;
            return props;
        }
    }

    /// <summary>The add-ins registered with the tray program (proxies to their hooks).</summary>
    public class AddinCommClientList
    {
        readonly List<IClientHooks> list = new List<IClientHooks>();

        public int Count { get { lock (list) return list.Count; } }

        // Proxies are compared by reference: Equals would be a call to the (maybe dead) add-in.
        internal bool Contains(IClientHooks hooks) { lock (list) return list.Exists(h => ReferenceEquals(h, hooks)); }
        internal void Add(IClientHooks hooks) { lock (list) if (!list.Exists(h => ReferenceEquals(h, hooks))) list.Add(hooks); }
        internal void Remove(IClientHooks hooks) { lock (list) list.RemoveAll(h => ReferenceEquals(h, hooks)); }
        internal void Clear() { lock (list) list.Clear(); }
        internal IClientHooks[] ToArray() { lock (list) return list.ToArray(); }

        /// <summary>
        /// Pings each add-in; at the first that fails returns ABNORMAL_DISCONNECT (unreachable) or DISCONNECT
        /// (not connected by its own account) with it in failed, else OK.
        /// </summary>
        public AddinCommStatus TestAllClients(out IClientHooks failed, out Exception exception)
        {
            exception = null;
            foreach (IClientHooks client in ToArray())
            {
                failed = client;
                try
                {
                    if (client.CH_Ping() != 0) return AddinCommStatus.DISCONNECT;
                }
                catch (Exception e)
                {
                    exception = e;
                    return AddinCommStatus.ABNORMAL_DISCONNECT;
                }
            }
            failed = null;
            return AddinCommStatus.OK;
        }
    }

    public class AddinCommCmdsBase : MarshalByRefObject
    {
        static readonly AddinCommClientList clients = new AddinCommClientList();

        public static AddinCommClientList Clients { get { return clients; } }

        /// <summary>Lives until AddinCommConfig unpublishes it.</summary>
        public override object InitializeLifetimeService() { return null; }
    }

    /// <summary>
    /// The command object the channel publishes: Server_ and NotifyServer_ commands go to the tray program's
    /// IServerHooks, Client_ commands to the (first) add-in, NotifyAll_ and All_ to both, NotifyClients_ to every
    /// add-in. An add-in's waiter publishes one without server hooks, which runs no command.
    /// </summary>
    public class AddinCommCmds : AddinCommCmdsBase
    {
        internal static readonly string Version = typeof(AddinCommCmds).Assembly.GetName().Version.ToString();
        static readonly ERLogger log = new ERLogger(typeof(AddinCommCmds));
        readonly IServerHooks server;
        internal readonly IWaiterServerHooks WaiterHooks;

        internal AddinCommCmds(IServerHooks server, IWaiterServerHooks waiterHooks)
        {
            this.server = server;
            this.WaiterHooks = waiterHooks;
        }

        /// <summary>The object this process publishes (the tray program's, or the add-in's waiter), else null.</summary>
        public static AddinCommCmds Instance { get; internal set; }

        public AddinCommMode Mode { get { return server != null ? AddinCommMode.SERVER : AddinCommMode.WAITER_SERVER; } }

        IServerHooks Server
        {
            get
            {
                if (server == null) throw new ExecCmdModeException("An add-in's waiter runs no commands", this);
                return server;
            }
        }

        IClientHooks Client
        {
            get
            {
                IClientHooks[] all = Clients.ToArray();
                if (all.Length == 0) throw new ConnTerminatedException(AddinCommMode.CLIENT);
                return all[0];
            }
        }

        /// <summary>A notification for every add-in; one that fails is logged and pruned by the next TestAllClients.</summary>
        internal void ToClients(Action<IClientHooks> call)
        {
            foreach (IClientHooks client in Clients.ToArray())
            {
                try { call(client); }
                catch (Exception e) { log.Warn("An add-in did not take a notification", e); }
            }
        }

        /// <summary>An add-in introduces itself; false when rejected (no hooks, another FendeLio version).</summary>
        public bool RegisterClientHooks(IClientHooks hooks, string version)
        {
            if (hooks == null || version != Version) return false;
            IServerHooks srv = Server;
            Clients.Add(hooks);
            try
            {
                hooks.CH_Connected();
                srv.SH_ClientConnected(hooks);
            }
            catch
            {
                Clients.Remove(hooks);
                throw;
            }
            return true;
        }

        public bool IsClientRegistered(IClientHooks hooks) { return Clients.Contains(hooks); }
        public void UnregisterClientHooks(IClientHooks hooks) { Clients.Remove(hooks); }
        public void NotifyServer_ClientDisconnecting(IClientHooks hooks, bool clean) { Server.SH_ClientDisconnected(hooks, clean); }

        /// <summary>The tray program asks the add-in's waiter to give the port up; done right after this call returns.</summary>
        public void WaiterPleaseDisconnect()
        {
            ThreadPool.QueueUserWorkItem(delegate { AddinCommConfig.WaiterQuit(this); });
        }

        public void All_ResetStandardTemplates()
        {
            Server.SH_ResetStandardTemplates();
            ToClients(c => c.CH_ResetStandardTemplates());
        }

        public void All_OpenTemplateFolder() { ToClients(c => c.CH_OpenTemplateFolder()); }

        public bool All_OpenTemplate(object[] template, bool temporary, out string error)
        {
            Server.SH_OpenTemplate(template, temporary, out error);
            return Client.CH_OpenTemplate(template, temporary, out error);
        }

        public void Client_CalendarFoldersModified() { Client.CH_CalendarFoldersModified(); }

        public void Client_CreateNewMail(string to, string subject, string body, string[] names, byte[][] data, int action)
        {
            if (!Client.CH_CreateNewMail(to, subject, body, names, data, action))
                throw new ERException("The add-in could not create the mail");
        }

        /// <summary>The settings backup mail's attachment; null when the add-in answers "error" (the reason is in body).</summary>
        public byte[] Client_GetMailInfo(int action, ref string to, ref string subject, ref string body)
        {
            return Client.CH_GetMailInfo(action, ref to, ref subject, ref body) as byte[];
        }

        public IList<object[]> Client_OpenAddressBook(string title, bool multi, string toLabel, string ccLabel, string bccLabel)
        {
            return Client.CH_OpenAddressBook(title, multi, toLabel, ccLabel, bccLabel);
        }

        public IList<string> Client_GetTemplateSubjectAndBodyAndID(object[] template, bool temporary) { return Client.CH_GetTemplateSubjectAndBodyAndID(template, temporary); }
        public string Client_GetOutlookProfileName() { return Client.CH_GetOutlookProfileName(); }

        public void NotifyAll_ActiveStatusItemChanged(string name, string owner, string rootOwner, string label, string tooltip, ESetStatusBy setBy, string debugInfo)
        {
            Server.SH_ActiveStatusItemChanged(name, owner, rootOwner, label, tooltip, setBy, debugInfo);
            ToClients(c => c.CH_ActiveStatusItemChanged(name, owner, rootOwner, label, tooltip));
        }

        public void NotifyAll_MenuItemClicked(ERMenuEntry entry, object value)
        {
            Server.SH_MenuItemClicked(entry, value);
            ToClients(c => c.CH_MenuItemClicked((int)entry, value));
        }

        public void NotifyAll_StatusItemsModified(ICollection<object[]> statuses)
        {
            Server.SH_StatusItemsModified(statuses);
            ToClients(c => c.CH_StatusItemsModified(statuses));
        }

        public void NotifyAll_TemplateModified(string name, object[] template) { ToClients(c => c.CH_TemplateModified(name, template)); }
        public void NotifyClients_Reload() { ToClients(c => c.CH_Reload()); }
        public void NotifyServer_ActivationStateChanged(FendeLioAppState state) { Server.SH_ActivationStateChanged(state); }

        public void Notify_SettingsChanged(IList<int> ids, IList<object> storage, bool notifyServer)
        {
            if (notifyServer) Server.SH_SettingsChanged(ids, storage);
            ToClients(c => c.CH_SettingsChanged(ids, storage));
        }

        public ICollection<object[]> Server_GetDefaultTemplates() { return Server.SH_GetDefaultTemplates(); }
        public ICollection<object[]> Server_GetTemplates() { return Server.SH_GetTemplates(); }
        public ICollection<object[]> Server_GetStatuses() { return Server.SH_GetStatuses(); }
        public object[] Server_GetSettings() { return Server.SH_GetSettings(); }
        public string Server_ProcessMailCommand(string command) { return Server.SH_ProcessMailCommand(command); }
        public void Server_SetTemplates(ICollection<object[]> templates, bool replace) { Server.SH_SetTemplates(templates, replace); }
        public void Server_TerminateAllClients() { ToClients(c => c.CH_TerminateHostApplication()); }
        public void Server_ActiveStatusItemChanging(string name, bool currentlyChecked) { Server.SH_ActiveStatusItemChanging(name, currentlyChecked); }
        public void Server_DisablingStatus() { Server.SH_DisablingStatus(); }
    }
}
