using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using FendeLio;
using FendeLio.AddinComm;
using FendeLio.AddinComm.Messages;
using FendeLio.Application;
using FendeLio.Settings;
using FendeLio.Statuses;

namespace Tests.Comm
{
    /// <summary>
    /// The other process of the comm tests (run through the CommPeer.exe host that CommTests emits): "server" is the
    /// tray program's side (the real ERCommManager over a FendeLioApp), "client" an add-in's hooks over an
    /// AddinCommManager driven like OLCommManager. Each prints what happens, one line per event.
    /// </summary>
    public static class CommPeer
    {
        public static void Main(string[] args)
        {
            // ends with the test process, which holds our stdin; a client told "disconnect" says goodbye, as the add-in does when Outlook quits
            ClientManager manager = null;
            new Thread(() => { while (Console.ReadLine() == "disconnect") manager.Terminate(false, true, null); Environment.Exit(0); }) { IsBackground = true }.Start();
            if (args[0] == "server")
            {
                ServerApp app = new ServerApp();
                app.StartAddinCommManager();
                // the manager prunes dead clients each time it wakes (every minute in the tray program)
                while (true) { Thread.Sleep(300); app.ACommManager.WakeupManager(); }
            }
            ClientHooks hooks = new ClientHooks();
            manager = new ClientManager(hooks, args);
            manager.StartManager();
            Thread.Sleep(Timeout.Infinite);
        }

        static void Say(string line)
        {
            lock (typeof(CommPeer)) { Console.WriteLine(line); Console.Out.Flush(); }
        }

        /// <summary>The tray program's core; its statuses are not this test's matter, so a status change is only reported.</summary>
        class ServerApp : FendeLioApp, IServerHooks
        {
            public ServerApp() : base(null, FendeLioAppState.AddinCommNotConnected)
            {
                notif = (IERCoreAppNotifications)new Printer(this).GetTransparentProxy();
                settings = new SettingStore();
                settings.CmdPasswd.Value = "pw" + Environment.TickCount;
                addinCommManager = new ERCommManager(OnAddinCommStateChanged, SetAppState);
                typeof(FendeLioApp).GetField("currentApp", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, this);
                Say("settings " + settings.CmdPasswd.Value);
            }

            public override OperatingMode Mode { get { return OperatingMode.Client; } }
            public override void SH_ActivationStateChanged(FendeLioAppState state) { AppState = state; }
            public new void SH_ActiveStatusItemChanged(string name, string owner, string root, string label, string tip, ESetStatusBy by, string info) { Say("SH_ActiveStatusItemChanged " + name); }
        }

        /// <summary>The tray program's notifications, printed; a connecting add-in is sent a status change and asked for the settings backup.</summary>
        class Printer : RealProxy
        {
            readonly ServerApp app;
            public Printer(ServerApp app) : base(typeof(IERCoreAppNotifications)) { this.app = app; }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                Say(call.MethodName + " " + string.Join(" ", Array.ConvertAll(call.Args, a => a is MarshalByRefObject ? "client" : "" + a)));
                if (call.MethodName == "SH_ClientConnected")
                {
                    app.ACommManager.ExecCmdNonBlock(new ACNotifyAll_ActiveStatusItemChanged("Busy"));
                    app.ACommManager.ExecCmdNonBlock(new ACClient_GetMailInfo(ACClient_GetMailInfo.Actions.Restore, null, null, null),
                        (m, c) => Say("mailinfo " + c.State + " " + ((ACClient_GetMailInfo)c).Subject + " " + ((byte[])((ACClient_GetMailInfo)c).Result).Length));
                }
                return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>OLCommManager's driving, with short sleeps: once connected, the settings are fetched.</summary>
        class ClientManager : AddinCommManager
        {
            readonly IClientHooks hooks;
            readonly string[] args;  // "client" [licence state to report [status to ask for]], as the add-in does once connected
            public ClientManager(IClientHooks hooks, string[] args) : base(60, (o, n) => Say("state " + n), e => Say("failure " + e)) { this.hooks = hooks; this.args = args; }

            protected override int ManageConnection(RemotingException inputException)
            {
                Exception e;
                AddinCommStatus result = AddinCommConfig.TestOrInitClientConnection(hooks, out e);
                if (result == AddinCommStatus.Disconnected) Disconnect(false, delegate { });
                if (result == AddinCommStatus.Connected && ACommState != result)
                {
                    ExecCmdNonBlock(new ACServer_GetSettings(), (m, c) => Say("settings " + ((object[])((ACResultMessage)c).Result)[(int)AppSetting.CmdPasswd]));
                    if (args.Length > 1) ExecCmdNonBlock(new ACNotifyServer_ActivationStatusChanged((FendeLioAppState)Enum.Parse(typeof(FendeLioAppState), args[1])));
                    if (args.Length > 2) ExecCmdNonBlock(new ACServer_ActiveStatusItemChanging(args[2], false));
                }
                SetACommState(result);
                return 500;
            }
        }

        class ClientHooks : MarshalByRefObject, IClientHooks
        {
            public override object InitializeLifetimeService() { return null; }
            public void CH_Connected() { Say("CH_Connected"); }
            public void CH_ServerDisconnects() { Say("CH_ServerDisconnects"); }
            public void CH_Disconnected() { Say("CH_Disconnected"); }
            public void CH_ActiveStatusItemChanged(string name, string owner, string root, string label, string tip) { Say("CH_ActiveStatusItemChanged " + name + (string.IsNullOrEmpty(label) ? "" : " (" + label + ")")); }
            public void CH_MenuItemClicked(int entry, object value) { }
            public void CH_TemplateModified(string name, object[] template) { }
            public void CH_SettingsChanged(IList<int> ids, IList<object> storage) { }
            public void CH_Reload() { }
            public void CH_StatusItemsModified(ICollection<object[]> statuses) { }
            public void CH_CalendarFoldersModified() { }
            public void CH_OpenTemplateFolder() { }
            public bool CH_OpenTemplate(object[] template, bool temporary, out string error) { error = null; return false; }
            public IList<string> CH_GetTemplateSubjectAndBodyAndID(object[] template, bool temporary) { return null; }
            public string CH_GetOutlookProfileName() { return null; }
            public void CH_ResetStandardTemplates() { }
            public void CH_TerminateHostApplication() { }
            public string CH_OldVBstoreID { get { return null; } }
            public bool CH_CreateNewMail(string to, string subject, string body, string[] names, byte[][] data, int action) { return false; }
            public object CH_GetMailInfo(int action, ref string to, ref string subject, ref string body) { subject = "hash"; return new byte[3]; }
            public IList<object[]> CH_OpenAddressBook(string title, bool multi, string to, string cc, string bcc) { return null; }
            public int CH_Ping() { return 0; }
        }
    }
}
