using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ERService;
using FendeLio;
using FendeLio.AddinComm;
using FendeLio.AddinComm.Messages;
using FendeLio.Application;
using FendeLio.Settings;
using Microsoft.Win32;
using Xunit.Sdk;

namespace Tests.Dialogs
{
    /// <summary>
    /// The tray program (ServiceApp, as MainClass starts it) run in this process on a UI thread of its own, over
    /// the program's registry settings (the key is put aside for the tests and put back afterwards), with one
    /// add-in (FakeAddin) registered on its channel and reporting Ready, so that the menu is in Normal mode and
    /// the dialogs open from their menu entries.
    /// </summary>
    public sealed class TrayProgram : IDisposable
    {
        const string Key = @"Software\braveBex\EmailResponder", Aside = Key + ".dialogtests";
        public readonly FakeAddin Addin = new FakeAddin();
        readonly Thread ui;

        public TrayProgram() : this(true) { }

        /// <summary>Without the add-in the tray program settles as with no Outlook running.</summary>
        internal TrayProgram(bool addin)
        {
            Core.SettingsTests.MoveKey(Key, Aside);
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(RegSettingStore.BasePath))
            {
                k.SetValue("ShowSplash", 0);
                k.SetValue("ShowWizardAtStatusChanging", 0);
            }
            Environment.SetEnvironmentVariable(AddinCommConfig.PortVariable, "ERDialogs." + Guid.NewGuid().ToString("N"));
            ui = new Thread(() => new ServiceApp()) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Wait(() => AddinCommCmds.Instance != null && FendeLioApp.Instance.ACommState == AddinCommStatus.OK, "the channel");
            if (addin) Connect();
        }

        public static FendeLioApp App { get { return FendeLioApp.Instance; } }

        /// <summary>The add-in connects and reports that it is activated, as a connecting add-in does.</summary>
        public void Connect()
        {
            AddinCommCmds.Instance.RegisterClientHooks(Addin, typeof(AddinCommCmds).Assembly.GetName().Version.ToString());
            AddinCommCmds.Instance.NotifyServer_ActivationStateChanged(FendeLioAppState.Ready);
            Wait(() => App.IsFullyReady(), "Ready");
        }

        public void Disconnect() { AddinCommCmds.Instance.UnregisterClientHooks(Addin); }

        public static void Wait(Func<bool> done, string what, int seconds = 30)
        {
            for (DateTime end = DateTime.UtcNow.AddSeconds(seconds); !done(); Thread.Sleep(50))
                if (DateTime.UtcNow > end)
                    throw new XunitException("Timed out waiting for " + what);
        }

        /// <summary>Runs on the tray program's UI thread (also while one of its dialogs is open).</summary>
        public static void Ui(Action action) { STAInvoker.Instance.Invoke(new STAInvoker.SimpleDelegate(action)); }

        public static R Ui<R>(Func<R> f)
        {
            R r = default(R);
            Ui(() => { r = f(); });
            return r;
        }

        /// <summary>A form of that type once it is shown (the newest, if several).</summary>
        public static T Shown<T>() where T : Form
        {
            T form = null;
            Wait(() => (form = Ui(() => Application.OpenForms.OfType<T>().LastOrDefault(f => f.Visible))) != null, typeof(T).Name);
            Thread.Sleep(200);  // its Load and Shown handlers have run
            return form;
        }

        /// <summary>Clicks the tray menu entry: the menu sends this to the program and to every add-in.</summary>
        public T Open<T>(ERMenuEntry entry) where T : Form
        {
            App.ACommManager.ExecCmdNonBlock(new ACNotifyAll_MenuItemClicked(entry, null));
            return Shown<T>();
        }

        /// <summary>Waits until the form is closed and, if it was shown modally, its ShowDialog has returned.</summary>
        public static void Closed(Form form) { Wait(() => !Ui(() => form.Visible || form.Modal), form.Name + " closed"); }

        /// <summary>Clicks the button, on the UI thread; the click's own modal dialogs are waited for by the caller.</summary>
        public static void Click(Button button) { STAInvoker.Instance.BeginInvoke(new STAInvoker.SimpleDelegate(() => Press(button))); }

        /// <summary>Clicks the button and waits for its handlers.</summary>
        public static void Press(Button button)
        {
            Ui(() => typeof(Button).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(button, new object[] { EventArgs.Empty }));
        }

        /// <summary>Closes the dialogs a test left open, the newest first.</summary>
        public static void CloseAll()
        {
            Ui(() => { foreach (Form f in Application.OpenForms.Cast<Form>().Reverse().ToList()) if (f.Visible) f.Close(); });
        }

        public static T Field<T>(object o, string name)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null)
                    return (T)f.GetValue(o);
            }
            throw new MissingFieldException(o.GetType().Name, name);
        }

        /// <summary>The settings a restarted program loads.</summary>
        public static RegSettingStore Reloaded() { return new RegSettingStore(false); }

        public void Dispose()
        {
            CloseAll();
            Ui(() => App.Terminate());
            Ui(() =>
            {
                object timer = Field<object>(ServiceApp.Instance, "m_timer");
                timer.GetType().GetMethod("Dispose", Type.EmptyTypes).Invoke(timer, null);
                Field<ERService.Gui.SystrayComponent>(ServiceApp.Instance, "systrayComp").sysTray.Dispose();
                Application.ExitThread();
            });
            ui.Join(10000);
            Registry.CurrentUser.DeleteSubKeyTree(Key, false);
            Core.SettingsTests.MoveKey(Aside, Key);
        }
    }

    /// <summary>An add-in on the channel, in this process: it answers the tray program's requests and keeps what it was asked.</summary>
    public class FakeAddin : MarshalByRefObject, IClientHooks
    {
        public readonly List<string> Calls = new List<string>();
        public string Profile = "Outlook";
        public IList<object[]> AddressBook;
        public string MailSubject;
        public byte[] MailAttachment;

        void Say(string call) { lock (Calls) Calls.Add(call); }
        public bool Heard(string call) { lock (Calls) return Calls.Any(c => c.StartsWith(call)); }

        public override object InitializeLifetimeService() { return null; }
        public void CH_Connected() { }
        public void CH_ServerDisconnects() { }
        public void CH_Disconnected() { }
        public void CH_ActiveStatusItemChanged(string name, string owner, string root, string label, string tip) { Say("status " + name); }
        public void CH_MenuItemClicked(int entry, object value) { }
        public void CH_TemplateModified(string name, object[] template) { }
        public void CH_SettingsChanged(IList<int> ids, IList<object> storage) { }
        public void CH_Reload() { Say("reload"); }
        public void CH_StatusItemsModified(ICollection<object[]> statuses) { Say("statuses " + string.Join(",", statuses.Select(s => s[0]))); }
        public void CH_CalendarFoldersModified() { Say("calendars"); }
        public void CH_OpenTemplateFolder() { }
        public bool CH_OpenTemplate(object[] template, bool temporary, out string error) { Say("open " + template[0]); error = null; return true; }
        public IList<string> CH_GetTemplateSubjectAndBodyAndID(object[] template, bool temporary)
        {
            return new List<string> { "Re: " + template[0], "Body of " + template[0], "", "" };
        }
        public string CH_GetOutlookProfileName() { return Profile; }
        public void CH_ResetStandardTemplates() { Say("reset templates"); }
        public void CH_TerminateHostApplication() { }
        public string CH_OldVBstoreID { get { return null; } }
        public bool CH_CreateNewMail(string to, string subject, string body, string[] names, byte[][] data, int action)
        {
            Say("mail " + subject);
            if (data != null) { MailSubject = subject; MailAttachment = data[0]; }
            return true;
        }
        public object CH_GetMailInfo(int action, ref string to, ref string subject, ref string body)
        {
            subject = MailSubject;
            return MailAttachment;
        }
        public IList<object[]> CH_OpenAddressBook(string title, bool multi, string to, string cc, string bcc) { return AddressBook; }
        public int CH_Ping() { return 0; }
    }
}
