/*
 * Declares the shared vocabulary between the add-in and the tray program: the states a message
 * passes through, a completion callback, and the hook interfaces each side implements. The client
 * side implements IClientHooks to receive notifications and answer calls. The server side
 * implements IServerHooks, which extends IServerNotifications with functions that hand over
 * settings, statuses and templates. Two small interfaces cover running a command on a client and
 * asking a waiter to release the connection.
 */
using System.Collections;
using System.Collections.Generic;
using FendeLio.Settings;

namespace FendeLio.AddinComm
{
    public enum ACMessageState
    {
        /// <summary>
        /// These six are the base states, numbered 0 to 5; the aliases below only rename COMPLETED
        /// or FAILED, so Executed == COMPLETED compares true and a switch cannot list both as
        /// cases.
        /// </summary>
        NEW, QUEUED, PROCESSING, NOT_RUN, COMPLETED, FAILED,
        /// <summary>A result arrived that reports an error (the add-in's mail command accepts it like COMPLETED).</summary>
        ReceiveError,

        // The add-in's and the tray program's spellings of the two end states.
        Completed = COMPLETED, Executed = COMPLETED, Finalized = COMPLETED, Failed = FAILED,
        Succeeded = COMPLETED, Processed = COMPLETED, acsResponded = COMPLETED,
    }
    /// <summary>
    /// Callback signature that receives the manager together with the message it concerns.
    /// </summary>
    public delegate void CmdCompleted(AddinCommManager manager, ACMessage cmd);

    public interface IClientHooks
    {
        // notifications

        void CH_Connected();
        void CH_ServerDisconnects();
        void CH_Disconnected();

        void CH_ActiveStatusItemChanged(string Name, string OwnerName, string RootOwnerName, string GuiLabel, string GuiTooltip);
        void CH_MenuItemClicked(int entry, object value);
        void CH_TemplateModified(string name, object[] template);
        void CH_SettingsChanged(IList<int> settingIds, IList<object> storage);
        void CH_Reload();
        void CH_StatusItemsModified(ICollection<object[]> statuses);
        void CH_CalendarFoldersModified();
        void CH_OpenTemplateFolder();
        /// <summary>
        /// Returns a flag and passes text back through error, which the implementation must assign
        /// on every path; IServerHooks.SH_OpenTemplate has the identical signature.
        /// </summary>
        bool CH_OpenTemplate(object[] templStorage, bool temporary, out string error);
        IList<string> CH_GetTemplateSubjectAndBodyAndID(object[] templStorage, bool temporary);

        string CH_GetOutlookProfileName();
        void CH_ResetStandardTemplates();
        void CH_TerminateHostApplication();

        string CH_OldVBstoreID { get; }

        bool CH_CreateNewMail(string to, string subject, string body, string[] attachnames, byte[][] attachdata, int action);
        /// <summary>
        /// to, subject and body are passed by ref, so the implementation can read the caller's
        /// values and replace them; the returned object is untyped.
        /// </summary>
        object CH_GetMailInfo(int action, ref string to, ref string subject, ref string body);

        /// <summary>
        /// Returns a list of untyped object arrays, whose layout is set by the implementation.
        /// </summary>
        IList<object[]> CH_OpenAddressBook(string title, bool multiSelect, string toLabel, string ccLabel, string bccLabel);

		// functions

		int CH_Ping();
    }

    public interface IServerNotifications
    {
        void SH_DisablingStatus();
        void SH_ActiveStatusItemChanging(string Name, bool CurrentlyChecked);
        void SH_ActiveStatusItemChanged(string Name, string OwnerName, string RootOwnerName, string GuiLabel, string GuiTooltip, Statuses.ESetStatusBy nSetBy, string DebugInfo);
        void SH_MenuItemClicked(ERMenuEntry entry, object value);
        void SH_ClientConnected(IClientHooks hooks);
        void SH_ClientDisconnected(IClientHooks hooks, bool clean);
        void SH_ActivationStateChanged(FendeLio.FendeLioAppState newState);
        void SH_SettingsChanged(IList<int> settingIds, IList<object> storage);
        void SH_TerminateHostApplication();
    }

    /// <summary>
    /// Extends IServerNotifications, so any IServerHooks object must handle every notification as
    /// well as answer the functions below.
    /// </summary>
    public interface IServerHooks : IServerNotifications
    {
        // functions

        object[] SH_GetSettings();
        ICollection<object[]> SH_GetStatuses();
        ICollection<object[]> SH_GetDefaultTemplates();
        ICollection<object[]> SH_GetTemplates();
        void SH_SetTemplates(ICollection<object[]> templates, bool replace);
        bool SH_OpenTemplate(object[] templStorage, bool temporary, out string error);
        void SH_ResetStandardTemplates();
        void SH_StatusItemsModified(ICollection<object[]> statuses);

        void SH_DisconnectClient(IClientHooks hooks, bool notifyPeer);

        string SH_ProcessMailCommand(string command);
    }

    public interface IExecCmdServerHooks
    {
        void SH_ExecCmdOnClient(IClientHooks hooks);
    }

    public interface IWaiterServerHooks
    {
        void WH_WaiterPleaseDisconnect();
    }
}
