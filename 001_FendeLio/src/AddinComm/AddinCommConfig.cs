using System;
using System.Collections.Generic;
using FendeLio.Statuses;

namespace FendeLio.AddinComm
{
    /// <summary>The channel between the tray program (server) and the add-ins (clients).</summary>
    public static class AddinCommConfig
    {
        public static AddinCommMode CurrentMode { get { throw new NotImplementedException(); } }
        public static AddinCommCmds CmdsObj { get { throw new NotImplementedException(); } }

        public static AddinCommStatus TestConnection() { throw new NotImplementedException(); }
        public static AddinCommStatus TestConnectionAndTermWaiter(out Exception exception) { throw new NotImplementedException(); }
        public static void StartServer(IServerHooks server) { throw new NotImplementedException(); }
        public static AddinCommStatus TestOrInitClientConnection(IClientHooks addin, out Exception exception) { throw new NotImplementedException(); }
        public static void Disconnect(bool notifyPeer) { throw new NotImplementedException(); }
    }

    /// <summary>The clients known to the server.</summary>
    public class AddinCommClientList
    {
        public int Count { get { throw new NotImplementedException(); } }
        public AddinCommStatus TestAllClients(out IClientHooks failed, out Exception exception) { throw new NotImplementedException(); }
    }

    public class AddinCommCmdsBase : MarshalByRefObject
    {
        public static AddinCommClientList Clients { get { throw new NotImplementedException(); } }
    }

    /// <summary>The command object the channel publishes: each command goes to the server's or the clients' hooks.</summary>
    public class AddinCommCmds : AddinCommCmdsBase
    {
        public static AddinCommCmds Instance { get { throw new NotImplementedException(); } }

        public void UnregisterClientHooks(IClientHooks hooks) { throw new NotImplementedException(); }
        public void NotifyServer_ClientDisconnecting(IClientHooks hooks, bool clean) { throw new NotImplementedException(); }

        public void All_ResetStandardTemplates() { throw new NotImplementedException(); }
        public void All_OpenTemplateFolder() { throw new NotImplementedException(); }
        public bool All_OpenTemplate(object[] template, bool temporary, out string error) { throw new NotImplementedException(); }
        public void Client_CalendarFoldersModified() { throw new NotImplementedException(); }
        public void Client_CreateNewMail(string to, string subject, string body, string[] names, byte[][] data, int action) { throw new NotImplementedException(); }
        public bool Client_GetMailInfo(int action, ref string to, ref string subject, ref string body) { throw new NotImplementedException(); }
        public IList<object[]> Client_OpenAddressBook(string title, bool multi, string toLabel, string ccLabel, string bccLabel) { throw new NotImplementedException(); }
        public IList<string> Client_GetTemplateSubjectAndBodyAndID(object[] template, bool temporary) { throw new NotImplementedException(); }
        public string Client_GetOutlookProfileName() { throw new NotImplementedException(); }
        public void NotifyAll_ActiveStatusItemChanged(string name, string owner, string rootOwner, string label, string tooltip, ESetStatusBy setBy, string debugInfo) { throw new NotImplementedException(); }
        public void NotifyAll_MenuItemClicked(ERMenuEntry entry, object value) { throw new NotImplementedException(); }
        public void NotifyAll_StatusItemsModified(ICollection<object[]> statuses) { throw new NotImplementedException(); }
        public void NotifyAll_TemplateModified(string name, object[] template) { throw new NotImplementedException(); }
        public void NotifyClients_Reload() { throw new NotImplementedException(); }
        public void NotifyServer_ActivationStateChanged(FendeLioAppState state) { throw new NotImplementedException(); }
        public void Notify_SettingsChanged(IList<int> ids, IList<object> storage, bool notifyServer) { throw new NotImplementedException(); }
        public ICollection<object[]> Server_GetDefaultTemplates() { throw new NotImplementedException(); }
        public ICollection<object[]> Server_GetTemplates() { throw new NotImplementedException(); }
        public ICollection<object[]> Server_GetStatuses() { throw new NotImplementedException(); }
        public object[] Server_GetSettings() { throw new NotImplementedException(); }
        public string Server_ProcessMailCommand(string command) { throw new NotImplementedException(); }
        public void Server_SetTemplates(ICollection<object[]> templates, bool replace) { throw new NotImplementedException(); }
        public void Server_TerminateAllClients() { throw new NotImplementedException(); }
        public void Server_ActiveStatusItemChanging(string name, bool currentlyChecked) { throw new NotImplementedException(); }
        public void Server_DisablingStatus() { throw new NotImplementedException(); }
    }
}
