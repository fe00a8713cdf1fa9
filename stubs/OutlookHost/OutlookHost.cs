// Stand-in for the Outlook program (not available here): the host that loads the add-in and does
// Outlook's part and no more. It registers itself as Outlook's installer does (HKCR\Outlook.Application:
// CurVer the version, CLSID the class whose LocalServer32 is this program), creates the stand-in
// Application, opens the main explorer,
// loads EROLAddin.Connect (OnConnection, for 14 and later the ribbon: GetCustomUI and
// Ribbon_OnLoad, then OnStartupComplete) and runs the message loop. It takes typed commands on
// stdin and prints what the add-in did: mails that appear in the Outbox or Sent Items, items it
// displays, windows it opens, and its menu.
//
//   OUTLOOK.exe [major version, default 12: below 14 the command bar, from 14 on the ribbon]
//   mail <from> | <subject> | <body>          a new mail in the Inbox
//   menu                                      the add-in's menu: command bars, or the ribbon's
//                                             visible controls (label, [off] disabled, [x] pressed)
//   click <caption, label or ribbon id>       a user's click on that entry
//   appointment <subject> | <minutes> | <busy status 0-4>   from now on, in the Calendar
//   quit                                      open windows are closed (the end of stdin is not a quit)
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Office2007;
using OlApplication = Microsoft.Office.Interop.Outlook.Application;

namespace OutlookHost
{
    static class Program
    {
        static ApplicationClass app;
        static EROLAddin.Connect addin;
        static XElement ribbonXml;
        static readonly List<Form> windows = new List<Form>();
        const string Clsid = "{0006F03A-0000-0000-C000-000000000046}"; // Outlook.Application's class
        static readonly List<Items> watched = new List<Items>(); // Outlook raises events only for Items kept alive

        [STAThread]
        static void Main(string[] args)
        {
            int version = args.Length > 0 ? int.Parse(args[0]) : 12;
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"Outlook.Application\CurVer"))
                key.SetValue("", "Outlook.Application." + version);
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"Outlook.Application\CLSID"))
                key.SetValue("", Clsid);
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"CLSID\" + Clsid + @"\LocalServer32"))
                key.SetValue("", typeof(Program).Assembly.Location);

            Control invoker = new Control();
            invoker.CreateControl();
            app = new ApplicationClass { Version = version + ".0.0.0" };
            app.ItemDisplayed += item => Say("displayed: " + Describe(item));
            NameSpace session = app.GetNamespace("MAPI");
            foreach (OlDefaultFolders f in new[] { OlDefaultFolders.olFolderOutbox, OlDefaultFolders.olFolderSentMail })
            {
                string name = session.GetDefaultFolder(f).Name;
                watched.Add(session.GetDefaultFolder(f).Items);
                watched.Last().ItemAdd += item => Say(name + ": " + Describe(item));
            }

            Array custom = new object[0];
            addin = new EROLAddin.Connect();
            addin.OnConnection(app, Extensibility.ext_ConnectMode.ext_cm_Startup, null, ref custom);
            if (version >= 14)
            {
                ribbonXml = XElement.Parse(addin.GetCustomUI("Microsoft.Outlook.Explorer"));
                addin.Ribbon_OnLoad(new RibbonUI());
            }
            app.OpenExplorer();
            addin.OnStartupComplete(ref custom);
            Say("Outlook " + version + " started with the add-in");

            System.Windows.Forms.Timer watch = new System.Windows.Forms.Timer { Interval = 500, Enabled = true };
            watch.Tick += delegate { ReportWindows(); };
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    string cmd = line.Trim();
                    if (cmd == "quit") invoker.BeginInvoke(new MethodInvoker(Quit));
                    else if (cmd.Length > 0) invoker.BeginInvoke(new MethodInvoker(() => Run(cmd)));
                }
            }) { IsBackground = true }.Start();
            System.Windows.Forms.Application.Run();
        }

        static void Run(string line)
        {
            string verb = line.Split(' ')[0], rest = line.Substring(verb.Length).Trim();
            string[] p = rest.Split('|').Select(s => s.Trim()).ToArray();
            try
            {
                switch (verb)
                {
                    case "mail": Say("delivered: " + app.DeliverMail(p[0], p[1], p.Length > 2 ? p[2] : "")); break;
                    case "appointment":
                        app.AddAppointment(p[0], DateTime.Now, DateTime.Now.AddMinutes(double.Parse(p[1])), (OlBusyStatus)int.Parse(p[2]));
                        Say("appointment added"); break;
                    case "menu": if (ribbonXml != null) RibbonMenu(); else BarMenu(); break;
                    case "click": if (ribbonXml != null) RibbonClick(rest); else BarClick(rest); break;
                    default: Say("commands: mail, menu, click, appointment, quit"); break;
                }
            }
            catch (System.Exception e) { Say("error: " + e.Message); }
        }

        static void Quit()
        {
            Array custom = new object[0];
            foreach (Form f in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToArray()) f.Close(); // the user answers what the add-in asked
            app.Quit();
            addin.OnBeginShutdown(ref custom);
            addin.OnDisconnection(Extensibility.ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            Say("Outlook closed");
            Environment.Exit(0);
        }

        static void Say(string s) { Console.WriteLine(s); }

        static string Describe(object item)
        {
            MailItem m = item as MailItem;
            return m == null ? ((AppointmentItem)item).Subject : "To: " + m.To + "; Subject: " + m.Subject + "; " + m.Body.Replace("\r", "").Replace("\n", " / ");
        }

        /// <summary>Windows the add-in opened (message boxes, dialogs), each told once.</summary>
        static void ReportWindows()
        {
            foreach (Form f in System.Windows.Forms.Application.OpenForms.Cast<Form>().Except(windows).ToArray())
            {
                windows.Add(f);
                System.Reflection.FieldInfo message = f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance); // Mono's MessageBox
                Say("window: " + f.Text + ": " + (message != null ? ((string)message.GetValue(f)).Replace("\n", " / ")
                    : string.Join(" ", f.Controls.Cast<Control>().Select(c => c.Text).Where(t => t.Length > 0))));
            }
            windows.RemoveAll(f => f.IsDisposed || !f.Visible);
        }

        // The command-bar UI (before Outlook 14)

        static IEnumerable<CommandBarControl> Controls(CommandBarControls controls)
        {
            foreach (CommandBarControl c in controls)
            {
                yield return c;
                if (c is CommandBarPopup)
                    foreach (CommandBarControl s in Controls(((CommandBarPopup)c).Controls)) yield return s;
            }
        }

        static void BarMenu()
        {
            foreach (CommandBar bar in app.ActiveExplorer().CommandBars)
            {
                Say(bar.Name + ":");
                PrintControls(bar.Controls, "  ");
            }
        }

        static void PrintControls(CommandBarControls controls, string indent)
        {
            foreach (CommandBarControl c in controls)
            {
                if (!c.Visible) continue;
                CommandBarButton b = c as CommandBarButton;
                Say(indent + (b != null && b.State == MsoButtonState.msoButtonDown ? "[x] " : "") + (c.Enabled ? "" : "[off] ")
                    + (c.Caption.Length > 0 ? c.Caption : "(button)") + (c.TooltipText.Length > 0 && c.TooltipText != c.Caption ? "  -- " + c.TooltipText : ""));
                if (c is CommandBarPopup) PrintControls(((CommandBarPopup)c).Controls, indent + "  ");
            }
        }

        static void BarClick(string caption)
        {
            CommandBarControl c = app.ActiveExplorer().CommandBars.Cast<CommandBar>().SelectMany(b => Controls(b.Controls))
                .FirstOrDefault(x => x.Visible && x.Enabled && x is CommandBarButton && x.Caption.Replace("&", "").TrimEnd('.') == caption.TrimEnd('.'));
            if (c == null) Say("no visible, enabled entry \"" + caption + "\"");
            else { c.Execute(); Say("clicked " + caption); }
        }

        // The ribbon (Outlook 14 and later): Office calls the callbacks named in the XML, by name

        sealed class RibbonUI : IRibbonUI
        {
            public void Invalidate() { }
            public void InvalidateControl(string ControlID) { }
        }

        sealed class RibbonControl : IRibbonControl
        {
            public RibbonControl(string id) { Id = id; }
            public string Id { get; private set; }
            public object Context { get { return app.ActiveExplorer(); } }
            public string Tag { get { return ""; } }
        }

        static object Callback(XElement e, string attribute, params object[] more)
        {
            XAttribute a = e.Attribute(attribute);
            if (a == null) return null;
            return typeof(EROLAddin.Connect).GetMethod(a.Value).Invoke(addin, new object[] { new RibbonControl((string)e.Attribute("id")) }.Concat(more).ToArray());
        }

        static IEnumerable<XElement> Visible(XElement root)
        {
            foreach (XElement e in root.Elements())
            {
                if (e.Attribute("id") != null && false.Equals(Callback(e, "getVisible"))) continue;
                yield return e;
                if (e.Name.LocalName == "dynamicMenu")
                    foreach (XElement d in Visible(XElement.Parse((string)Callback(e, "getContent")))) yield return d;
                else
                    foreach (XElement d in Visible(e)) yield return d;
            }
        }

        static void RibbonMenu()
        {
            foreach (XElement e in Visible(ribbonXml).Where(x => x.Attribute("getLabel") != null))
            {
                string label = (string)Callback(e, "getLabel"), tip = (string)Callback(e, "getScreentip") ?? "";
                Say(e.Name.LocalName + " " + (string)e.Attribute("id") + ": " + (true.Equals(Callback(e, "getPressed")) ? "[x] " : "")
                    + (false.Equals(Callback(e, "getEnabled")) ? "[off] " : "") + label + (tip.Length > 0 && tip != label ? "  -- " + tip : ""));
            }
        }

        static void RibbonClick(string what)
        {
            XElement e = Visible(ribbonXml).FirstOrDefault(x => x.Attribute("onAction") != null && !false.Equals(Callback(x, "getEnabled"))
                && ((string)x.Attribute("id") == what || (string)Callback(x, "getLabel") == what));
            if (e == null) { Say("no visible, enabled control \"" + what + "\""); return; }
            if (e.Name.LocalName == "toggleButton") Callback(e, "onAction", !true.Equals(Callback(e, "getPressed")));
            else Callback(e, "onAction");
            Say("clicked " + (string)e.Attribute("id"));
        }
    }
}
