/*
 * Tests the tray menu in-process, with no server connection. A comm-manager subclass records each
 * message instead of sending it, and an app subclass fixed in Ready state and Client mode supplies
 * fresh settings and a status store built on that recorder. The test installs this app as the
 * static current app through reflection and restores the previous one afterwards. It then switches
 * menu modes, clicks entries, and compares the recorded messages, rendered by Describe, with the
 * expected sequence.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ERService.Gui;
using FendeLio;
using FendeLio.AddinComm;
using FendeLio.AddinComm.Messages;
using FendeLio.Application;
using FendeLio.Settings;
using FendeLio.Statuses;
using Xunit;

namespace Tests.Tray
{
    /// <summary>The tray's menu over a real status store; what its entries send is kept, not sent.</summary>
    [Collection("Tray")]
    public class SystrayTests
    {
        /// <summary>
        /// Keeps every command in order and drops its callback, so no completion is ever reported.
        /// </summary>
        class Sent : ERCommManager
        {
            public readonly List<ACMessage> Messages = new List<ACMessage>();
            public Sent() : base(null, null) { }
            public override void ExecCmdNonBlock(ACMessage cmd, CmdCompleted callback) { Messages.Add(cmd); }
        }

        class App : FendeLioApp
        {
            /// <summary>
            /// The app starts as Ready, and its protected fields are set directly so that the tray
            /// and the status store share the recorder.
            /// </summary>
            public App(Sent sent) : base(null, FendeLioAppState.Ready)
            {
                settings = new SettingStore();
                addinCommManager = sent;
                m_statuses = new ACStatusStore(sent, settings);
            }
            public override OperatingMode Mode { get { return OperatingMode.Client; } }
            public override void SH_ActivationStateChanged(FendeLioAppState state) { }
        }

        static ToolStripMenuItem Entry(ToolStripItemCollection items, string text)
        {
            return items.OfType<ToolStripMenuItem>().Single(i => i.Text == text);
        }

        /// <summary>
        /// Renders a status change as "Name:CurrentlyChecked", e.g. "Free:False", and a disabling
        /// as "Disabling". Every other message is cast to a menu click and rendered as "entry
        /// number:value"; a message of any other type throws here and fails the test.
        /// </summary>
        static string Describe(ACMessage m)
        {
            ACServer_ActiveStatusItemChanging changing = m as ACServer_ActiveStatusItemChanging;
            if (changing != null)
                return changing.Name + ":" + changing.CurrentlyChecked;
            if (m is ACServer_DisablingStatus)
                return "Disabling";
            ACNotifyAll_MenuItemClicked click = (ACNotifyAll_MenuItemClicked)m;
            return (int)click.Entry + ":" + click.Value;
        }

        [Fact]
        public void MenuEntries_SendWhatTheServerAndTheAddinsExpect_MenuFollowsMode()
        {
            // currentApp is private and static. It is saved and then restored in finally, so a
            // failed assertion doesn't leave this fake app behind for later tests.
            FieldInfo current = typeof(FendeLioApp).GetField("currentApp", BindingFlags.NonPublic | BindingFlags.Static);
            object before = current.GetValue(null);
            Sent sent = new Sent();
            App app = new App(sent);
            current.SetValue(null, app);
            try
            {
                SystrayComponent tray = new SystrayComponent(app.Settings, app.Statuses);
                // The same Items collection is read after each SetMenuMode, and the assertions
                // show that its contents change in place.
                ToolStripItemCollection menu = tray.GetNormalMenu().Items;

                tray.SetMenuMode(MenuMode.LaunchOutlook);
                // LaunchOutlook mode shows four items, with an item of empty text between the
                // launch entry and Help and Exit.
                Assert.Equal(new[] { Globals.Lang["LID_MENU_LAUNCH_OUTLOOK"], "", ERMenuDB.GetMenuText(ERMenuEntry.Menu_Help), ERMenuDB.GetMenuText(ERMenuEntry.Menu_Exit) },
                             menu.Cast<ToolStripItem>().Select(i => i.Text));
                tray.SetMenuMode(MenuMode.HelpAboutExit);
                Assert.Equal(3, menu.Count);
                // Clicking About records a menu click with an empty value, the first expected
                // message.
                Entry(menu, ERMenuDB.GetMenuText(ERMenuEntry.Menu_About)).PerformClick();

                tray.SetMenuMode(MenuMode.Normal);
                ToolStripMenuItem std = Entry(menu, ERMenuDB.GetMenuText(ERMenuEntry.Menu_StdStatuses));
                // Setting the current status from code only moves the check, so no Busy message
                // appears in the expected list.
                tray.ChangeCurrentStatus(app.Statuses.FindItem("Busy"));
                Assert.True(Entry(std.DropDownItems, "Busy").Checked);
                Assert.False(Entry(std.DropDownItems, "Free").Checked);
                // Free records "Free:False" because Free was unchecked when clicked; the schedule
                // entry then records "FromSchedule:False".
                Entry(std.DropDownItems, "Free").PerformClick();
                Entry(std.DropDownItems, "Use My Scheduled Status").PerformClick();
                Entry(menu, ERMenuDB.GetMenuText(ERMenuEntry.Menu_Disabled)).PerformClick();
                Entry(menu, ERMenuDB.GetMenuText(ERMenuEntry.Menu_Filter)).PerformClick();
                Entry(menu, ERMenuDB.GetMenuText(ERMenuEntry.Menu_AutoFwd)).PerformClick();
                // Disable clears every status check and puts the Enabled entry into the menu that
                // is clicked next.
                tray.Disable("reason");
                Assert.False(Entry(std.DropDownItems, "Busy").Checked);
                // The Enabled entry records a click for Menu_Wizard with an empty value, the last
                // expected message.
                Entry(menu, ERMenuDB.GetMenuText(ERMenuEntry.Menu_Enabled)).PerformClick();

                Assert.Equal(new[] { (int)ERMenuEntry.Menu_About + ":", "Free:False", "FromSchedule:False", "Disabling",
                                     (int)ERMenuEntry.Menu_Filter + ":", (int)ERMenuEntry.Menu_AutoFwd + ":True", (int)ERMenuEntry.Menu_Wizard + ":" },
                             sent.Messages.Select(Describe));
                // The tray icon is disposed so that it doesn't outlive the test.
                tray.sysTray.Dispose();
            }
            finally
            {
                current.SetValue(null, before);
            }
        }
    }
}
