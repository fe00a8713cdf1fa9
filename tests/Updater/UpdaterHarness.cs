using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Auto_Updater;
using Microsoft.Win32;
using Xunit;

namespace Tests.Updater
{
    [CollectionDefinition("Updater", DisableParallelization = true)]
    public class UpdaterCollection
    {
    }

    /// <summary>
    /// Each test starts from no updater settings and the product 1.0.0 registered, with the
    /// updater's files, the task table, the catalogue and a recording xdg-open in a temporary folder.
    /// </summary>
    public abstract class UpdaterHarness : IDisposable
    {
        protected const string Key = @"SOFTWARE\braveBex\braveBex-Updater", ProductKey = @"SOFTWARE\braveBex\EmailResponder";
        protected const string Clsid = "0f8fad5b-d9cb-469f-a165-70867728950e", Name = "braveBex Email Responder";
        protected static readonly string Tmp = Path.Combine(Path.GetTempPath(), "updater-tests-" + Process.GetCurrentProcess().Id);
        protected static readonly string Tasks = Path.Combine(Tmp, "tasks"), Opened = Path.Combine(Tmp, "opened");
        protected static readonly string Data = Path.Combine(Tmp, "config", "braveBex", "braveBex-Updater");
        static readonly string BasePath = Environment.GetEnvironmentVariable("PATH");

        protected UpdaterHarness()
        {
            // Each tray's notice thread then sleeps an hour in the pool: keep threads free for the next.
            ThreadPool.SetMinThreads(50, 50);
            if (Directory.Exists(Tmp)) Directory.Delete(Tmp, true);
            Directory.CreateDirectory(Path.Combine(Tmp, "bin"));
            string opener = Path.Combine(Tmp, "bin", "xdg-open");
            File.WriteAllText(opener, "#!/bin/sh\necho \"$1\" >> " + Opened + "\n");
            Process.Start("chmod", "+x " + opener).WaitForExit();
            string root = Path.GetDirectoryName(new Uri(typeof(UpdaterHarness).Assembly.CodeBase).LocalPath);
            while (!Directory.Exists(Path.Combine(root, "stubs", "schtasks"))) root = Path.GetDirectoryName(root);
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Tmp, "bin") + ":" + Path.Combine(root, "stubs", "schtasks") + ":" + BasePath);
            Environment.SetEnvironmentVariable("SCHTASKS_TABLE", Tasks);
            Environment.SetEnvironmentVariable("AUTOUPDATE_CATALOGUE", Path.Combine(Tmp, "catalogue"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Tmp, "config"));
            foreach (TextWriterTraceListener listener in Trace.Listeners.OfType<TextWriterTraceListener>().ToList())
            {
                Trace.Listeners.Remove(listener);
                listener.Dispose();
            }
            Registry.CurrentUser.DeleteSubKeyTree(Key, false);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Key))
            {
                key.SetValue("StartDelay", 0);
                key.Flush();
            }
            Product("1.0.0", Clsid);
            Catalogue("product EmailResponder 1.2.0");
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(Key, false);
            Product(null, null);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            Directory.Delete(Tmp, true);
        }

        protected static void Product(string version, string clsid)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ProductKey))
            {
                foreach (string name in new[] {"Version", "CLSID", "AutoUpdateCheck"}) key.DeleteValue(name, false);
                if (version != null) key.SetValue("Version", version);
                if (clsid != null) key.SetValue("CLSID", clsid);
                key.Flush();
            }
        }

        protected static void Catalogue(params string[] lines)
        {
            File.WriteAllLines(Path.Combine(Tmp, "catalogue"), lines);
        }

        protected static string Setting(string key, string name)
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(key)) return Convert.ToString(k.GetValue(name));
        }

        protected static string Short(DateTime date)
        {
            return date.ToString("d", CultureInfo.GetCultureInfo("en-US"));
        }

        protected static string Log()
        {
            return Read(Path.Combine(Data, "Logs", DateTime.Now.ToString("'braveBex-Updater_'MM_dd'.log'")));
        }

        /// <summary>
        /// The file's text, "" when there is none; the logger may hold it open.
        /// </summary>
        protected static string Read(string file)
        {
            if (!File.Exists(file)) return "";
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return new StreamReader(stream).ReadToEnd();
        }

        /// <summary>
        /// Runs MainApplication.Main on a UI thread; act gets the tray once it is up.
        /// </summary>
        protected static void Run(Action<FormTray> act)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("en-US");
                System.Windows.Forms.Timer timer = OnForm<FormTray>(tray =>
                {
                    try { act(tray); }
                    catch (Exception ex) { error = ex; tray.Close(); }
                });
                // Run as a program, so that Main finds its entry assembly.
                try { AppDomain.CurrentDomain.ExecuteAssemblyByName(typeof(MainApplication).Assembly.FullName); }
                catch (Exception ex) { error = error ?? ex; }
                timer.Dispose();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(60000), "the updater did not end");
            if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// Runs act on the first open form of type T, once the message loop shows it.
        /// </summary>
        protected static System.Windows.Forms.Timer OnForm<T>(Action<T> act) where T : Form
        {
            var timer = new System.Windows.Forms.Timer {Interval = 300};
            timer.Tick += delegate
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault();
                if (form == null) return;
                timer.Dispose();
                act(form);
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Clicks the balloon once it is shown, and acts in the dialog it opens.
        /// </summary>
        protected static void ClickBalloon<T>(FormTray tray, Action<T> dialog) where T : Form
        {
            Until(() => (bool)Private(tray, "balloonIsShowing"));
            Handle(tray, "NtfIconBalloonTipClicked", EventArgs.Empty, dialog);
        }

        /// <summary>
        /// Raises one of the tray's event handlers; dialog acts in the dialog it opens.
        /// </summary>
        protected static void Handle<T>(FormTray tray, string handler, EventArgs args, Action<T> dialog) where T : Form
        {
            if (dialog != null) OnForm(dialog);
            typeof(FormTray).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tray, new object[] {null, args});
        }

        /// <summary>
        /// The tray menu's item of this tag, name or text.
        /// </summary>
        protected static ToolStripItem MenuItem(FormTray tray, string key)
        {
            var menu = (ContextMenuStrip)Private(tray, "ctxMenuTray");
            return menu.Items.Cast<ToolStripItem>().First(i => key.Equals(i.Tag) || key == i.Name || key == i.Text);
        }

        protected static object Private(object owner, string field)
        {
            return owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>
        /// Keeps the messages flowing until the condition holds (10 s at most).
        /// </summary>
        protected static void Until(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            Assert.True(condition());
        }

        protected static void Click(Form form, string button)
        {
            ((Button)form.Controls[button]).PerformClick();
        }
    }
}
