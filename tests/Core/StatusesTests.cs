/*
 * Tests ACStatusStore, the status catalogue shared by the tray program and the add-in, without a
 * real channel. SentMessages keeps every message the store hands to ExecCmdNonBlock. Tests read
 * those messages back and can feed the rows of the last status sync into another store through
 * ResyncStore. The checks cover catalogue lookup, active-status bookkeeping, user-status sync and
 * batched sync, temporary items, once-per-receiver replies, the settings round trip through XML, a
 * hand-polled VirtualStatusProvider subclass, and the menu tag table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FendeLio;
using FendeLio.AddinComm;
using FendeLio.AddinComm.Messages;
using FendeLio.Settings;
using FendeLio.Statuses;
using Xunit;

namespace Tests.Core
{
    /// <summary>Keeps what would go over the channel.</summary>
    class SentMessages : AddinCommManager
    {
        public readonly List<ACMessage> Sent = new List<ACMessage>();
        /// <summary>
        /// ManageConnection answers 0 and ExecCmdNonBlock only records the message, so nothing
        /// leaves the process.
        /// </summary>
        public SentMessages() : base(60, null, null) { }
        protected override int ManageConnection(System.Runtime.Remoting.RemotingException e) { return 0; }
        public override void ExecCmdNonBlock(ACMessage cmd, CmdCompleted callback) { Sent.Add(cmd); }

        /// <summary>The rows of the last status sync, copied as the channel would.</summary>
        public ICollection<object[]> LastRows()
        {
            // Reads the non-public "statuses" field of the last recorded message. The cast throws
            // if that message is not an ACNotifyAll_StatusItemsModified or if no message was sent.
            var rows = (ICollection<object[]>)typeof(ACNotifyAll_StatusItemsModified)
                .GetField("statuses", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Sent.Last());
            // Each row array is copied (shallowly), so the receiving store does not share row
            // arrays with the store that sent them.
            return rows.Select(r => (object[])r.Clone()).ToList();
        }
    }

    /// <summary>
    /// xUnit runs tests in the same collection one after another, so these never run alongside
    /// others in "STAInvoker".
    /// </summary>
    [Collection("STAInvoker")]
    public class StatusesTests
    {
        /// <summary>
        /// Stores built by TrayStore send through tray. The addin recorder belongs to the receiving
        /// store in the sync test, which is expected to send nothing.
        /// </summary>
        readonly SentMessages tray = new SentMessages(), addin = new SentMessages();

        /// <summary>
        /// Each call builds a store from a new SettingStore, so every test starts from the default
        /// catalogue.
        /// </summary>
        ACStatusStore TrayStore() { return new ACStatusStore(tray, new SettingStore()); }

        [Fact]
        public void DefaultCatalogue_IsFoundByNameCaptionAndRoot()
        {
            ACStatusStore store = TrayStore();

            // Caption lookup ignores case, and FindItem also accepts a caption. With true it
            // returns the VirtualStatusItem itself.
            Assert.Equal("FromSchedule", store.FindItemByNameOrCaption("use my scheduled status").Name);
            Assert.Equal("FromCalendar", store.FindItem("Use My Calendar Status").Name);
            Assert.IsType<VirtualStatusItem>(store.FindItem("FromSkype", true));
            Assert.Equal(new[] { "FromCalendar", "FromSkype", "FromSchedule" }, store.GetVirtualItems().Select(v => v.RootStatus.Name));
            Assert.Equal(new[] { "Free", "Working Elsewhere", "Tentative", "Busy", "Out Of Office", "Vacation", "Meeting", "Online", "Away", "Offline" },
                         store.GetStandardItems().Select(i => i.Name));
            // Each virtual root lists its own sub-items, in catalogue order.
            Assert.Equal(new[] { "Free", "Working Elsewhere", "Tentative", "Busy", "Out Of Office" },
                         store.FindVirtualSubItems("FromCalendar", true).Select(i => i.Name));
            Assert.Equal(new[] { "Busy", "Online", "Away", "Offline" }, store.FindVirtualSubItems("FromSkype", true).Select(i => i.Name));
            Assert.Null(store.FindRootItem("Online"));
            // Free has auto-reply off by default and Busy has it on.
            Assert.False(store.FindItem("Free").Reply);
            Assert.True(store.FindItem("Busy").Reply);
        }

        [Fact]
        public void SetActiveStatus_KeepsFullNameAndPreviousRoot()
        {
            ACStatusStore store = TrayStore();
            store.SetActiveStatus("Free", ESetStatusBy.User);
            store.SetActiveStatus(StatusStore.STATUS_ITEM_FROMCALENDAR, ESetStatusBy.User);

            // The array is root owner, owner, name. A bare virtual root sits in the middle slot
            // and has no sub-status until a provider sets one.
            Assert.Equal(new[] { "", "FromCalendar", "" }, store.GetActiveStatusFullNameAsArray3(false));
            Assert.Null(((VirtualStatusItem)store.ActiveStatus).SubStatus);
            Assert.False(store.ActiveStatus.Reply);
            // Switching roots keeps the old root in PrevActiveRootName and clears
            // PrevActiveRootNameHandled.
            Assert.Equal("Free", store.PrevActiveRootName);
            Assert.False(store.PrevActiveRootNameHandled);

            store.PrevActiveRootNameHandled = true;
            // A provider setting a sub-status under the same root leaves the handled flag alone.
            // The unique ID joins owner and name with a backslash.
            store.SetActiveStatus("Busy", "FromCalendar", null, "", "", ESetStatusBy.StatusProvider);
            Assert.True(store.PrevActiveRootNameHandled);
            Assert.True(store.ActiveStatus.Reply);
            Assert.Equal("FromCalendar\\Busy", store.ActiveStatus.UniqueID);

            // This root change comes from the polling service. The root it replaces (FromCalendar)
            // and who made the change are both recorded.
            store.SetActiveStatus(StatusStore.STATUS_ITEM_FROMSCHEDULE, ESetStatusBy.PollingService);
            store.SetActiveStatus("Tentative", "", "FromSchedule", "", "", ESetStatusBy.StatusProvider);
            Assert.Equal(new[] { "FromSchedule", "", "Tentative" }, store.GetActiveStatusFullNameAsArray3(false));
            Assert.Equal("FromCalendar", store.PrevActiveRootName);
            Assert.Equal(ESetStatusBy.PollingService, store.PrevActiveRootChangedBy);
            // LastUnscheduledStatusName still holds FromCalendar, the last root that was active
            // outside the schedule.
            Assert.Equal("FromCalendar", store.LastUnscheduledStatusName);
            Assert.True(store.FindItem("Tentative").IsActiveFromSchedule());

            // An unknown name leaves the active status as it was.
            store.SetActiveStatus("no such status", ESetStatusBy.User);
            Assert.Equal("FromSchedule", store.ActiveStatus.RootName);
            // Null clears the active status and keeps the last root in DisabledStatusName.
            store.SetActiveStatus(null, ESetStatusBy.User);
            Assert.Null(store.ActiveStatus);
            Assert.Equal("FromSchedule", store.DisabledStatusName);
        }

        [Fact]
        public void UserStatus_AddModifyRemove_ReachesTheOtherStore()
        {
            ACStatusStore server = TrayStore();
            // The receiving store starts from copies of the sending store's rows and sends through
            // addin. Its other four arguments are passed as null.
            var client = new ACStatusStore(addin, server.CommonStorage.Select(r => (object[])r.Clone()).ToList(), null, null, null, null);
            var events = new List<string>();
            client.StatusAddedEvent += (i, pos) => events.Add("add " + pos);
            client.StatusModifiedEvent += i => events.Add("mod " + ((StatusItem)i).Caption);
            client.StatusRemovedEvent += (i, pos) => events.Add("rem " + pos);

            var item = new StatusItem("Lunch", true, true);
            server.AddTemporary(item);
            // Adding an item that was added temporarily takes it off the temporary list.
            server.Add(item);
            Assert.Empty(server.GetTempUserItems());
            // The client applies the sync and returns 1. The sender applying its own rows returns
            // 0, since nothing differs.
            Assert.Equal(1, client.ResyncStore(tray.LastRows(), false));
            Assert.Equal(0, server.ResyncStore(tray.LastRows(), false));   // its own echo

            // Changing the caption of an item in the store sends a fresh sync by itself, and
            // LastRows reads that newer message.
            item.Caption = "Lunch break";
            client.ResyncStore(tray.LastRows(), false);
            Assert.Equal("Lunch break", client.FindItem(item.Name).Caption);

            item.RemoveFromStore();
            client.ResyncStore(tray.LastRows(), false);
            Assert.False(client.ContainsItem(item.Name));
            // Add and remove events report the item's position, here 0 each time.
            Assert.Equal(new[] { "add 0", "mod Lunch break", "rem 0" }, events);
            // Applying received rows does not send anything back.
            Assert.Empty(addin.Sent);
        }

        [Fact]
        public void MultiSync_SendsEachChangedStatusOnce()
        {
            ACStatusStore store = TrayStore();
            // Changes made between BeginMultiSync and DoMultiSync are held. Busy changed twice yet
            // gives one row, and all changes leave in one message.
            store.BeginMultiSync();
            store.FindItem("Busy").Reply = false;
            store.FindItem("Busy").Forward = false;
            store.FindItem("Meeting").Enabled = false;
            Assert.Empty(tray.Sent);

            store.DoMultiSync(true, null);
            // Only the names are compared, sorted, so row order does not matter.
            Assert.Equal(new[] { "Busy", "Meeting" }, tray.LastRows().Select(r => (string)r[0]).OrderBy(n => n));
            Assert.Single(tray.Sent);
        }

        [Fact]
        public void TemporaryStatus_IsNamedAtOnceAndPurgedWithoutSync()
        {
            ACStatusStore store = TrayStore();
            var kept = new StatusItem("Kept", true, true);
            var dropped = new StatusItem("Dropped", true, true);
            store.AddTemporary(kept);
            store.AddTemporary(dropped);
            Assert.True(dropped.IsTemporary() && dropped.IsInStore());
            // AddTemporary gives the item its name right away, so it can be found by that name.
            Assert.Same(kept, store.FindRootItem(kept.Name, true));

            dropped.RemoveFromStore();
            // Purging also drops the temporary item that was never removed (kept). Nothing is
            // sent, for adding or removing.
            store.PurgeTemporary();
            Assert.Empty(store.GetTempUserItems());
            Assert.False(kept.IsInStore());
            Assert.Empty(store.GetUserItems());
            Assert.Empty(tray.Sent);
        }

        [Fact]
        public void RespondOnceToReceiver_OncePerActiveStatus()
        {
            ACStatusStore store = TrayStore();
            store.SetActiveStatus("Busy", ESetStatusBy.User);
            // A receiver is answered once per active status, and addresses are compared ignoring
            // case.
            Assert.True(store.RespondOnceToReceiver("ann@example.com"));
            Assert.False(store.RespondOnceToReceiver("ANN@example.com"));
            // A new active status starts a fresh record, so the same receiver is answered again.
            store.SetActiveStatus("Vacation", ESetStatusBy.User);
            Assert.True(store.RespondOnceToReceiver("ann@example.com"));
        }

        [Fact]
        public void Statuses_SurviveUpdateSettingsAndTheSettingsXml()
        {
            var settings = new SettingStore();
            var store = new ACStatusStore(tray, settings);
            store.Add(new StatusItem("Lunch", false, true));
            store.FindItem("Busy").Reply = false;
            store.SetActiveStatus(StatusStore.STATUS_ITEM_FROMSKYPE, ESetStatusBy.User);
            // UpdateSettings writes the store into the SettingStore. That is then written to XML
            // and loaded into a new SettingStore, and a second store built from it must match the
            // first.
            store.UpdateSettings();
            var text = new System.IO.StringWriter();
            using (var w = System.Xml.XmlWriter.Create(text))
                settings.WriteToXml(w);

            var copy = new SettingStore();
            using (var r = System.Xml.XmlReader.Create(new System.IO.StringReader(text.ToString())))
            {
                // Places the reader on the root element before LoadFromXml reads it.
                r.MoveToContent();
                Assert.True(copy.LoadFromXml(r));
            }
            var again = new ACStatusStore(tray, copy);
            Assert.Equal(new[] { "", "FromSkype", "" }, again.GetActiveStatusFullNameAsArray3(false));
            Assert.False(again.FindItem("Busy").Reply);
            Assert.True(again.FindItem("Lunch").IsOfType(StatusItemType.UserDefined));
            Assert.Equal(store.Count, again.Count);
        }

        /// <summary>
        /// Each poll reports whatever Name holds at that moment. The private name is the provider's
        /// own virtual status (FromCalendar or FromSchedule).
        /// </summary>
        class TestProvider : VirtualStatusProvider
        {
            public string Name = "Busy";
            readonly string name;
            public TestProvider(EProviderType type, string name, AddinCommManager m, StatusStore s) : base(type, 60000, m, s) { this.name = name; }
            public override string Key { get { return "TestProvider"; } }
            public override string VirtualStatusName { get { return name; } }
            public override string UserFriendlyName { get { return name; } }
            protected override CurrentStatusInfo GetCurrentStatusInfoSTA()
            {
                return new CurrentStatusInfo { Name = Name, StateLabel = "label" };
            }
        }

        /// <summary>Runs the provider once and applies what it sent, as the server would.</summary>
        ACNotifyAll_ActiveStatusItemChanged Poll(TestProvider p, StatusStore store)
        {
            // If no new message was recorded, the provider saw no change and Poll returns null.
            // Otherwise the reported status is applied to the store, keeping its active status in
            // step for the assertions that follow.
            int before = tray.Sent.Count;
            p.ExecNow();
            if (tray.Sent.Count == before)
                return null;
            var msg = (ACNotifyAll_ActiveStatusItemChanged)tray.Sent.Last();
            store.SetActiveStatus(msg.Name, msg.OwnerName, msg.RootOwnerName, msg.GuiLabel, msg.GuiTooltip, msg.SetBy);
            return msg;
        }

        [Fact]
        public void Provider_ReportsChangesOnly_AndNestsUnderTheSchedule()
        {
            STAInvoker.Initialize();
            ACStatusStore store = TrayStore();
            var calendar = new TestProvider(VirtualStatusProvider.EProviderType.Provider_TimerBased, "FromCalendar", tray, store);
            var schedule = new TestProvider(VirtualStatusProvider.EProviderType.V1S1, "FromSchedule", tray, store);
            try
            {
                store.SetActiveStatus("FromCalendar", ESetStatusBy.User);
                // Under FromCalendar, the first poll reports Busy with FromCalendar as owner, no
                // root owner, and StatusProvider as the source.
                var msg = Poll(calendar, store);
                Assert.Equal(new[] { "Busy", "FromCalendar", null, "label" }, new[] { msg.Name, msg.OwnerName, msg.RootOwnerName, msg.GuiLabel });
                Assert.Equal(ESetStatusBy.StatusProvider, msg.SetBy);
                // Polling again with the same Name sends nothing.
                Assert.Null(Poll(calendar, store));
                calendar.Name = "error";
                // A name that is not in the catalogue also sends nothing.
                Assert.Null(Poll(calendar, store));

                // The schedule provider reports FromCalendar as its sub-status.
                schedule.Name = "FromCalendar";
                store.SetActiveStatus("FromSchedule", ESetStatusBy.User);
                msg = Poll(schedule, store);
                // Giving the calendar provider the owner from the schedule's message makes its
                // Tentative nest under FromSchedule, which gives the three-part name checked
                // below.
                calendar.VirtualStatusOwnerName = msg.OwnerName;
                calendar.Name = "Tentative";
                Poll(calendar, store);
                Assert.Equal(new[] { "FromSchedule", "FromCalendar", "Tentative" }, store.GetActiveStatusFullNameAsArray3(false));
                Assert.Null(Poll(schedule, store));
            }
            finally
            {
                // Runs in finally, so both providers are released even when an assertion fails.
                calendar.Dispose();
                schedule.Dispose();
            }
        }

        [Fact]
        public void MenuDB_TagsParseInAnySpelling_OnlyAutoForwardIsACheckbox()
        {
            // Every menu entry parses back from its own name, parsing ignores case, and unknown
            // text gives None.
            foreach (ERMenuEntry e in Enum.GetValues(typeof(ERMenuEntry)))
                Assert.Equal(e, ERMenuDB.ToERMenuEntry(e.ToString()));
            Assert.Equal(ERMenuEntry.Menu_Disabled, ERMenuDB.ToERMenuEntry("MENU_DISABLED"));
            Assert.Equal(ERMenuEntry.None, ERMenuDB.ToERMenuEntry("no entry"));
            Assert.Equal(Globals.Lang["LID_MENU_FILTER"], ERMenuDB.GetMenuText(ERMenuEntry.Filters));
            // Distinct folds together any enum members that share a value. Menu_AutoFwd must be
            // the only checkbox entry.
            Assert.Equal(new[] { ERMenuEntry.Menu_AutoFwd },
                         Enum.GetValues(typeof(ERMenuEntry)).Cast<ERMenuEntry>().Where(ERMenuDB.IsCheckbox).Distinct().ToArray());
        }
    }
}
