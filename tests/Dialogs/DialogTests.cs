/*
 * Drives the tray program's dialogs end to end inside a TrayProgram fixture shared by every test
 * in the class. tray.Open opens a dialog through its menu entry, and the helpers read and change
 * controls on the UI thread through Ui. Wait, Shown and Closed hold the test until forms appear or
 * close. After a dialog is confirmed, most tests check what was saved with Reloaded, and what the
 * add-in was sent with tray.Addin.Heard. Dispose calls CloseAll after every test, so no dialog
 * carries over into the next one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ERService;
using ERService.Gui;
using ERService.Gui.Internal;
using FendeLio;
using FendeLio.AddinComm.Messages;
using FendeLio.Contacts;
using FendeLio.Messages;
using FendeLio.Schedules;
using FendeLio.Settings;
using FendeLio.Statuses;
using Redemption;
using Xunit;
using static Tests.Dialogs.TrayProgram;

namespace Tests.Dialogs
{
    /// <summary>Each dialog opened as the tray program opens it, driven through its controls, its settings read back as a restarted program reads them.</summary>
    [Collection("Tray")]
    public class DialogTests : IClassFixture<TrayProgram>, IDisposable
    {
        readonly TrayProgram tray;
        /// <summary>
        /// xUnit builds the fixture once and passes the same tray program to every test in this
        /// class.
        /// </summary>
        public DialogTests(TrayProgram tray) { this.tray = tray; }
        public void Dispose() { CloseAll(); }

        /// <summary>A mouse click on a grid cell, through the grid's own mouse handling.</summary>
        static void ClickCell(DataGridView grid, int col, int row)
        {
            // The grid is focused first, then its protected mouse handlers are called through
            // reflection in the order a real click raises them. The click lands at the centre of
            // the cell: a 100 by 20 cell at (10, 40) is clicked at (60, 50).
            Ui(() =>
            {
                grid.Focus();
                Rectangle r = grid.GetCellDisplayRectangle(col, row, false);
                MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, r.X + r.Width / 2, r.Y + r.Height / 2, 0);
                foreach (string on in new[] { "OnMouseDown", "OnMouseUp", "OnClick", "OnMouseClick" })
                    typeof(Control).GetMethod(on, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, new object[] { e });
            });
        }

        static int Row(DataGridView grid, string caption)
        {
            // Gives the index of the first row whose StatusItem tag has that caption. First throws
            // if there is none.
            return Ui(() => grid.Rows.Cast<DataGridViewRow>().First(r => ((StatusItem)r.Tag).Caption == caption).Index);
        }

        /// <summary>Types a caption into the grid's caption cell being edited, and leaves it (Enter).</summary>
        static void TypeCaption(DataGridView grid, string text)
        {
            // A cell must already be in edit mode, or EditingControl is null. EndEdit commits the
            // typed text.
            Ui(() => { grid.EditingControl.Text = text; grid.EndEdit(); });
        }

        /// <summary>
        /// Radio buttons are only ever selected, but check boxes toggle. Checking the same box
        /// twice therefore returns it to its first state.
        /// </summary>
        static void Check(ButtonBase box) { Ui(() => { if (box is RadioButton) ((RadioButton)box).Checked = true; else ((CheckBox)box).Checked = !((CheckBox)box).Checked; }); }
        static void Enter(Control box, string text) { Ui(() => box.Text = text); }
        /// <summary>
        /// Calls the protected OnValidating, so the control's validation handlers run as if focus
        /// had left it.
        /// </summary>
        static void Leave(Control box) { Ui(() => typeof(Control).GetMethod("OnValidating", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box, new object[] { new System.ComponentModel.CancelEventArgs() })); }
        static Button Next(FormWizard_ wizard) { return Ui(() => wizard.GetWizardButton(EWizardButton.wbNext)); }

        /// <summary>Answers the message box that is open with its button of that text.</summary>
        static void Answer(string button)
        {
            Form box = null;
            // Waits for the newest visible form whose type is named MessageBoxForm.
            Wait(() => (box = Ui(() => Application.OpenForms.Cast<Form>().LastOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible))) != null, "a message box");
            // Button captions are compared with the "&" mnemonic marks removed, so "&Yes" matches
            // "Yes".
            Ui(() => box.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick());
            Closed(box);
        }

        /// <summary>Every control shown lies inside its parent and every button has a caption: the dialog shows laid out and readable.</summary>
        static void AssertLaidOut(Control parent)
        {
            Ui(() =>
            {
                foreach (Control c in parent.Controls.Cast<Control>().Where(c => c.Visible))
                {
                    // The parent's client area is grown by 2 pixels on each side. A 300 by 200
                    // client area therefore accepts child bounds from -2 to 302 across and -2 to
                    // 202 down.
                    Rectangle room = parent.ClientRectangle;
                    room.Inflate(2, 2);
                    Assert.True(room.Contains(c.Bounds), c.Name + " " + c.Bounds + " outside " + parent.Name + " " + parent.ClientRectangle);
                    // A button passes if it has non-blank text or an image.
                    Assert.True(!(c is Button) || c.Text.Trim() != "" || ((Button)c).Image != null, c.Name + " of " + parent.Name + " has no caption");
                    // Recurses into containers, panels, group boxes and tab controls.
                    if (c is ContainerControl || c is Panel || c is GroupBox || c is TabControl)
                        AssertLaidOut(c);
                }
            });
        }

        [Fact]
        public void DebugWindow_ShowsEveryDialogLaidOut()
        {
            FormDebug debug = tray.Open<FormDebug>(ERMenuEntry.TEST_MENUITEM);
            ComboBox forms = Field<ComboBox>(debug, "cboForm");
            // Every form the debug window lists, except the splash screen, is shown in turn,
            // checked for layout and closed again.
            foreach (string name in Ui(() => forms.Items.Cast<string>().ToList()).Where(n => n != "FormSplashScreen"))
            {
                Ui(() => forms.SelectedItem = name);
                Click(Field<Button>(debug, "btnShowForm"));
                Form shown = null;
                // FormProgress is left out of the open-forms search. When it is the chosen form,
                // the wait succeeds on its single Instance becoming visible, and that Instance is
                // then the form checked.
                Wait(() => (shown = Ui(() => Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f != debug && !(f is FendeLio.Gui.FormProgress)))) != null
                           || (name == "FormProgress" && Ui(() => FendeLio.Gui.FormProgress.Instance.Visible)), name);
                shown = shown ?? FendeLio.Gui.FormProgress.Instance;
                AssertLaidOut(shown);
                // A form is closed with its CancelButton, or a control named btnCancel found
                // anywhere inside it, or else with Close.
                Button cancel = Ui(() => (shown.CancelButton as Button) ?? shown.Controls.Find("btnCancel", true).FirstOrDefault() as Button);
                if (cancel != null) Click(cancel); else Ui(shown.Close);
                Closed(shown);
            }
        }

        [Fact]
        public void SetupWizard_CreatesTheStatusAndItsSchedule()
        {
            FormWizardSetup w = tray.Open<FormWizardSetup>(ERMenuEntry.START_WIZARD_MENUITEM);
            WizardPage_ select = w[FormWizardSetup.keySelectStatusPage];
            Check(Field<RadioButton>(select, "optUserDefined"));
            // Types into whichever of the combo box or the text box is visible.
            Enter(Ui(() => Field<Control>(select, Field<ComboBox>(select, "cboUserDefined").Visible ? "cboUserDefined" : "txtUserDefined")), "Night owl");
            Press(Next(w));
            WizardPage_ template = w[FormWizardSetup.keyEditTemplatePage];
            // The template page fills its subject preview asynchronously, so the test waits for
            // the text before laying out and moving on.
            Wait(() => Ui(() => Field<TextBox>(template, "txtSubject").Text) != "", "the template preview");
            AssertLaidOut(w);
            Press(Next(w));
            Check(Field<CheckBox>(w[FormWizardSetup.keyChooseActionPage], "chkConfigureSchedule"));
            Press(Next(w));
            WizardPage_ schedule = w[FormWizardSetup.keyEditSchedulePage];
            Check(Field<RadioButton>(schedule, "optWeekly"));
            // Day boxes count from Sunday as 0 (Monday is 1 elsewhere in these tests), so 3 is
            // Wednesday, the day checked in the saved pattern.
            Check(Field<CheckBox>(schedule, "chkWeeklyDay3"));
            AssertLaidOut(w);
            Press(Next(w));
            AssertLaidOut(w);
            Click(Next(w));
            Closed(w);

            RegSettingStore saved = Reloaded();
            // The new status is found by caption, and its generated Name is what both the template
            // subject and the schedule refer to.
            StatusItem owl = new ACStatusStore(null, saved).GetUserItems().Single(i => i.Caption == "Night owl");
            Assert.StartsWith("Re: " + owl.Name, Ui(() => Field<TextBox>(template, "txtSubject").Text));
            RecurrencePattern rp = saved.StatusSchedules.Value.Single(s => s.StatusName == owl.Name).RecurrencePattern;
            Assert.Equal(ERecurrenceType.Weekly, rp.RecurrenceType);
            Assert.True(rp.DayMask_GetItem(DayOfWeek.Wednesday));
            Assert.True(saved.WizardCompleted);
            // Finishing the wizard also switches the new status on in the add-in.
            Wait(() => tray.Addin.Heard("status " + owl.Name), "the status switched on");
        }

        [Fact]
        public void SchedulesEditor_AddsEditsMovesAndRemoves()
        {
            // Starts from exactly two schedules, Busy then Meeting. A schedule added through the
            // wizard is listed first, as the row check shows.
            RecurrencePattern daily = new RecurrencePattern();
            Ui(() =>
            {
                while (App.Schedules.Count > 0) App.Schedules.Remove(0);
                App.Schedules.Insert("Busy", null, daily);
                App.Schedules.Insert("Meeting", null, daily);
            });
            FormEditSchedules form = tray.Open<FormEditSchedules>(ERMenuEntry.MANAGE_SCHEDULES_MENUITEM);
            WizardPage_ page = form["EditSchedules"];
            ListView list = Field<ListView>(page, "lvSchedules");

            Click(Field<Button>(page, "btnAdd"));   // the setup wizard, for a schedule only
            FormWizardSetup add = Shown<FormWizardSetup>();
            Check(Field<RadioButton>(add[FormWizardSetup.keySelectStatusPage], "optVacation"));
            Press(Next(add));
            Press(Next(add));
            WizardPage_ schedule = add[FormWizardSetup.keyEditSchedulePage];
            Check(Field<RadioButton>(schedule, "optCustom"));
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                // the calls to the UI thread carry this thread's culture
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                Click(Field<Button>(schedule, "btnCustomAdd"));
                FormEditScheduleCustomInterval interval = Shown<FormEditScheduleCustomInterval>();
                // Start 1 May 2031 with all-day toggled and 13:00 to 14:00 typed. The saved start
                // of 13:00 on that day shows the 24-hour entry was read under en-US.
                Ui(() => Field<DateTimePicker>(interval, "dtpStartDate").Value = new DateTime(2031, 5, 1));
                Check(Field<CheckBox>(interval, "chkAllDay"));
                Enter(Field<ComboBox>(interval, "cboStartTime"), "13:00");   // a 24-hour time, typed in an AM/PM culture
                Leave(Field<ComboBox>(interval, "cboStartTime"));
                Enter(Field<ComboBox>(interval, "cboEndTime"), "14:00");
                Leave(Field<ComboBox>(interval, "cboEndTime"));
                Click(Field<Button>(interval, "btnOK"));
                Closed(interval);
            }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
            Click(Next(add));
            Closed(add);

            // Column 1 of each list item holds the status name.
            Func<string[]> rows = () => Ui(() => list.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToArray());
            Assert.Equal(new[] { "Vacation", "Meeting", "Busy" }, rows());
            Ui(() => list.Items[0].Selected = true);
            // Moving the first row down swaps Vacation and Meeting.
            Press(Field<Button>(page, "btnMoveDown"));
            Assert.Equal(new[] { "Meeting", "Vacation", "Busy" }, rows());
            Ui(() => { list.SelectedItems.Clear(); list.Items[2].Selected = true; });
            // Busy, now third, is removed after an OK confirmation. Meeting, now first, is then
            // edited to Monthly.
            Click(Field<Button>(page, "btnRemove"));
            Answer("OK");
            Ui(() => { list.SelectedItems.Clear(); list.Items[0].Selected = true; });
            Click(Field<Button>(page, "btnEdit"));
            FormEditSchedule edit = Shown<FormEditSchedule>();
            Check(Field<RadioButton>(edit["EditSchedule"], "optMonthly"));
            Click(Next(edit));
            Closed(edit);
            Click(Next(form));
            Closed(form);

            List<StatusSchedule> saved = Reloaded().StatusSchedules.Value;
            Assert.Equal(new[] { "Meeting", "Vacation" }, saved.Select(s => s.StatusName));
            Assert.Equal(ERecurrenceType.Monthly, saved[0].RecurrencePattern.RecurrenceType);
            Assert.Equal(new DateTime(2031, 5, 1, 13, 0, 0), saved[1].RecurrencePattern.CustomIntervals[0].Start);
        }

        [Fact]
        public void ManageStatuses_NewRenameDeleteAndFlags_AreSaved()
        {
            // Ren and Del exist before the dialog opens, so they can be renamed and deleted
            // through its grid.
            Ui(() => { App.Statuses.Add(new StatusItem("Ren", true, true)); App.Statuses.Add(new StatusItem("Del", true, true)); });
            FormManageStatus form = tray.Open<FormManageStatus>(ERMenuEntry.MANAGE_STATUSES_MENUITEM);
            TabControl tabs = Field<TabControl>(form, "tabs");
            DataGridView std = Field<DataGridView>(Field<CtlManageStatusStd>(form, "msStd"), "tblStatuses");
            // Tab 2 shows the standard statuses and tab 3 the user statuses.
            Ui(() => { tabs.Focus(); tabs.SelectedIndex = 2; });
            ClickCell(std, 2, Row(std, "Vacation"));   // its auto-reply box
            Click(Field<Button>(Field<CtlManageStatusStd>(form, "msStd"), "btnReset"));
            // The reset asks first. After Yes the add-in must be told to reset the templates.
            Answer("Yes");
            Wait(() => tray.Addin.Heard("reset templates"), "the standard templates reset");

            CtlManageStatusUsr usr = Field<CtlManageStatusUsr>(form, "msUsr");
            DataGridView grid = Field<DataGridView>(usr, "tblStatuses");
            Ui(() => { tabs.Focus(); tabs.SelectedIndex = 3; });
            Press(Field<Button>(usr, "btnNew"));
            TypeCaption(grid, "Night shift");
            // Selects a status by clicking its caption column before Rename or Delete.
            ClickCell(grid, 1, Row(grid, "Ren"));
            Press(Field<Button>(usr, "btnRename"));
            TypeCaption(grid, "Renamed");
            ClickCell(grid, 1, Row(grid, "Del"));
            Press(Field<Button>(usr, "btnDelete"));
            Button ok = Field<Button>(form, "btnOk");
            // OK gets focus before the click, so any cell still in edit is left first.
            Ui(() => ok.Focus());
            Click(ok);
            Closed(form);

            // The form closes once the add-in has the statuses; its worker thread commits the settings after that.
            Wait(() =>
            {
                try
                {
                    StatusStore saved = new ACStatusStore(null, Reloaded());
                    string[] captions = saved.GetUserItems().Select(i => i.Caption).ToArray();
                    // All four changes must appear in one read, so a settings file caught halfway
                    // through being written does not pass.
                    return !saved.FindItem("Vacation").Reply && captions.Contains("Night shift") && captions.Contains("Renamed") && !captions.Contains("Del");
                }
                catch (Exception) { return false; }   // read while it is being written
            }, "the statuses saved");
            Assert.True(tray.Addin.Heard("statuses "));
        }

        [Fact]
        public void SelectCalendars_SavesThePickedFoldersForTheProfile()
        {
            RDOSession session = new RDOSession();
            // Logs on to the default MAPI profile through Redemption and makes two uniquely named
            // calendar subfolders under the default calendar.
            session.Logon(Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            RDOFolder cal = session.GetDefaultFolder(rdoDefaultFolders.olFolderCalendar);
            RDOFolder team = cal.Folders.Add("Team " + Guid.NewGuid().ToString("N"), rdoDefaultFolders.olFolderCalendar);
            RDOFolder gone = cal.Folders.Add("Gone " + Guid.NewGuid().ToString("N"), rdoDefaultFolders.olFolderCalendar);
            CalendarFolderID work = new CalendarFolderID("Work", true, "\\\\Work\\Calendar", "W1", "S1");
            Ui(() =>
            {
                // The list holds one entry from a different profile, the Team folder, and the
                // folder about to be deleted.
                App.Settings.CalendarFoldersID.Value = new List<CalendarFolderID> { work,
                    new CalendarFolderID("Outlook", false, "", team.EntryID, team.StoreID), new CalendarFolderID("Outlook", false, "", gone.EntryID, gone.StoreID) };
                App.CommitSettings(true);
            });
            gone.Delete();   // a calendar deleted in Outlook since it was chosen
            lock (tray.Addin.Calls) tray.Addin.Calls.Clear();

            FormManageStatus form = tray.Open<FormManageStatus>(ERMenuEntry.MANAGE_STATUSES_MENUITEM);
            Press(Field<Button>(Field<CtlManageStatusCal>(form, "msCalendar"), "btnSelectCalendars"));
            Click(Field<Button>(form, "btnOk"));
            Closed(form);

            // The form closes once the add-in has the statuses; the settings are committed, and the add-in told, after that.
            Wait(() => tray.Addin.Heard("calendars"), "the calendars sent to the add-in");
            // The deleted folder is dropped, while the Team folder is kept with its folder path
            // and the Work entry is kept as it was.
            Assert.Equal(new[] { "Outlook " + team.EntryID + " " + team.FolderPath, "Work W1 \\\\Work\\Calendar" },
                         Reloaded().CalendarFoldersID.Value.Select(f => f.ProfileName + " " + f.EntryID + " " + f.FolderPath));
        }

        [Fact]
        public void Filters_AccountsSendersSubjects_AreSaved()
        {
            // The add-in's address book holds one contact, which the address book button brings
            // into the sender list.
            tray.Addin.AddressBook = new List<object[]> { new Contact("Ann Lee", "ann@example.org").CommonStorage };
            FormFilters form = tray.Open<FormFilters>(ERMenuEntry.MANAGE_FILTERS_MENUITEM);
            CtlFilterList accounts = Field<CtlFilterList>(form, "fAccounts"), subjects = Field<CtlFilterList>(form, "fSubjects");
            foreach (var add in new[] { Tuple.Create(accounts, "me@example.com"), Tuple.Create(subjects, "Weekly report") })
            {
                Click(Field<Button>(add.Item1, "btnAdd"));
                FormInputFilter input = Shown<FormInputFilter>();
                // Types into whichever of the combo box or the text box the input form shows. Its
                // OK button is named bntOk.
                Enter(Ui(() => Field<ComboBox>(input, "cboInput").Visible ? (Control)Field<ComboBox>(input, "cboInput") : Field<TextBox>(input, "txtInput")), add.Item2);
                Click(Field<Button>(input, "bntOk"));
                Closed(input);
            }
            CtlFilterSenders senders = Field<CtlFilterSenders>(form, "fSenders");
            Press(Field<AddressBookButton>(senders, "btnAddrBook"));
            Wait(() => Ui(() => senders.Count) == 1, "the address book's contact");
            // Check toggles, and the saved value is false, so the box was checked when the dialog
            // opened.
            Check(Field<CheckBox>(form, "cbOnceForStatus"));
            Click(Field<Button>(form, "btnOk"));
            Closed(form);

            RegSettingStore saved = Reloaded();
            Assert.Equal(new[] { "me@example.com" }, saved.Accounts.Select(a => a.Email));
            // Adding an account also saves AutorespUseAccounts as true.
            Assert.True(saved.AutorespUseAccounts.Value);
            Assert.Equal(new[] { "ann@example.org" }, saved.AutorespSenders.Select(c => c.EAddress));
            Assert.Contains("Weekly report", saved.AutorespSubjects.Value);
            Assert.False(saved.AutorespOnceForStatus.Value);
        }

        [Fact]
        public void FilterValidation_RejectsBadAndRepeatedValues()
        {
            FormFilters form = tray.Open<FormFilters>(ERMenuEntry.MANAGE_FILTERS_MENUITEM);
            CtlFilterList accounts = Field<CtlFilterList>(form, "fAccounts"), subjects = Field<CtlFilterList>(form, "fSubjects");
            // Validators return null for an accepted value and a message otherwise. Here that
            // means a malformed address, a duplicate account, and the subject "Auto-Re:".
            Ui(() =>
            {
                accounts.Add("me@example.com");
                Assert.NotNull(accounts.NewValueValidator("not an address"));
                Assert.NotNull(accounts.NewValueValidator("me@example.com"));
                Assert.Null(accounts.NewValueValidator("you@example.com"));
                Assert.NotNull(subjects.NewValueValidator("Auto-Re:"));
                Assert.Null(subjects.NewValueValidator("Quarterly report"));
            });
            Click(Field<Button>(form, "btnCancel"));
            Closed(form);
        }

        [Fact]
        public void Options_ForwardRuleByWizardWithNewCarrier_AndPassword_AreSaved()
        {
            Ui(() => App.Settings.AutofwdRules.Clear());
            FormOptions form = tray.Open<FormOptions>(ERMenuEntry.MANAGE_CONFIGURATION_MENUITEM);
            AutofwdOptions fwd = Field<AutofwdOptions>(form, "autofwdOptions");
            Click(Field<Button>(fwd, "btnNew"));
            FormAutofwdWizard wizard = Shown<FormAutofwdWizard>();
            Button next = Field<Button>(wizard, "btnNext");
            // Senders entered as a comma list are saved without the space after the comma.
            Enter(Field<TextBox>(wizard[0], "txtSenders"), "boss@corp.com, example.org");
            Press(next);
            Check(Field<RadioButton>(wizard[1], "rbMobile"));
            Press(next);
            Click(Field<Button>(wizard[2], "btnAdd"));
            FormAddProvider carrier = Shown<FormAddProvider>();
            Enter(Field<TextBox>(carrier, "txtName"), "TestCell");
            // Press, unlike Click, leaves the form open. Result stays null because the domain is
            // still missing.
            Press(Field<Button>(carrier, "btnOk"));   // no domain yet: the carrier is refused
            Assert.Null(Ui(() => carrier.Result));
            Enter(Field<TextBox>(carrier, "txtDomain"), "sms.testcell.com");
            Click(Field<Button>(carrier, "btnOk"));
            Closed(carrier);
            Enter(Field<TextBox>(wizard[2], "txtPhoneNo"), "5551234567");
            Press(next);
            // The slider runs opposite to the compression level: 0 is NoVowels, 1 is
            // NoPunctuations, 2 is NoExtraSpace.
            Ui(() => Field<TrackBar>(wizard[3], "sliderComp").Value = 1);
            Click(next);
            Closed(wizard);
            Enter(Field<TextBox>(Field<OtherOptions>(form, "otherOptions"), "txtRemotePasswd"), "s3cret");
            Click(Field<Button>(form, "btnOk"));
            Closed(form);

            RegSettingStore saved = Reloaded();
            AutofwdRule rule = saved.AutofwdRules.Single();
            Assert.Equal("5551234567@sms.testcell.com", rule.Recipient.EAddress);
            Assert.Equal("boss@corp.com,example.org", rule.SendersString(",", false));
            Assert.Equal(MailCompressionLevel.NoPunctuations, rule.Compression.Level);
            Assert.Contains("TestCell", saved.MobileProviders.Select(p => p.Name));
            Assert.Equal("s3cret", saved.CmdPasswd.Value);
        }

        [Fact]
        public void Options_CommandTestMail_BackupAndRestoreByMail()
        {
            Ui(() => App.Settings.CmdPasswd.Value = "pw1");
            FormOptions form = tray.Open<FormOptions>(ERMenuEntry.MANAGE_CONFIGURATION_MENUITEM);
            OtherOptions other = Field<OtherOptions>(form, "otherOptions");
            Click(Field<Button>(other, "btnRemoteTest"));
            Answer("Yes");
            // The test mail is a ChangeStatus "Free" command carrying the current password.
            Wait(() => tray.Addin.Heard("mail ChangeStatus \"Free\" \"pw1\""), "the command test mail");

            Click(Field<Button>(other, "btnBackupSave"));
            Answer("OK");
            // The backup was saved with pw1. The password is changed to pw2 before restoring.
            Ui(() => App.Settings.CmdPasswd.Value = "pw2");
            Click(Field<Button>(other, "btnBackupRetrieve"));
            Answer("Yes");
            Answer("OK");
            // The restore applies at once, both in memory and in the saved settings, before the
            // dialog is cancelled.
            Assert.Equal("pw1", Ui(() => App.Settings.CmdPasswd.Value));
            Assert.Equal("pw1", Reloaded().CmdPasswd.Value);
            Click(Field<Button>(form, "btnCancel"));
            Closed(form);
        }

        [Fact]
        public void StatusChange_ShowsTheSplash_AndLeavingTheScheduleAsksFirst()
        {
            // The splash is turned on and a schedule is inserted, so the later schedule steps have
            // one to work with.
            Ui(() => { App.Settings.ShowSplash.Value = true; App.Schedules.Insert("Busy", null, new RecurrencePattern()); });
            App.ACommManager.ExecCmdNonBlock(new ACServer_ActiveStatusItemChanging("Vacation", false));
            FormSplashScreen splash = Shown<FormSplashScreen>();
            AssertLaidOut(splash);
            Check(Field<CheckBox>(splash["SplashScreen"], "chkDontShowAgain"));
            Click(Next(splash));
            Closed(splash);
            Wait(() => tray.Addin.Heard("status Vacation"), "the status switched on");
            // Ticking "don't show again" saves ShowSplash as false.
            Assert.False(Reloaded().ShowSplash.Value);

            App.ACommManager.ExecCmdNonBlock(new ACNotifyAll_ActiveStatusItemChanged("FromSchedule"));
            // Either sign is accepted: the store's root owner becoming FromSchedule, or the add-in
            // hearing the switch.
            Wait(() => Ui(() => App.Statuses.GetActiveStatusRootOwnerName()) == "FromSchedule" || tray.Addin.Heard("status FromSchedule"), "the schedule on");
            App.ACommManager.ExecCmdNonBlock(new ACServer_ActiveStatusItemChanging("FromSchedule", true));
            FormDisableSchedule question = Shown<FormDisableSchedule>();
            Click(Field<Button>(question, "btnYes"));
            Closed(question);
            // Answering Yes to leaving the schedule must block the tray program's rule switcher.
            // The test reads this through its private field.
            Wait(() => Field<RuleStatusSwitcher>(ServiceApp.Instance, "m_RuleStatusSwitcher").Blocked, "the rule switcher blocked");
        }

        [Fact]
        public void WizardAtStatusChange_ScheduleSwitchedOffBeforeFinish_IsNotKept()
        {
            // With ShowWizardAtStatusChanging on, a status change request opens the setup wizard
            // already set to Tentative.
            int before = Ui(() => { App.Settings.ShowWizardAtStatusChanging.Value = true; return App.Schedules.Count; });
            App.ACommManager.ExecCmdNonBlock(new ACServer_ActiveStatusItemChanging("Tentative", false));
            FormWizardSetup w = Shown<FormWizardSetup>();
            Assert.True(Ui(() => Field<RadioButton>(w[FormWizardSetup.keySelectStatusPage], "optTentative").Checked));
            Press(Next(w));
            Press(Next(w));
            WizardPage_ action = w[FormWizardSetup.keyChooseActionPage];
            Check(Field<CheckBox>(action, "chkConfigureSchedule"));
            Press(Next(w));
            // Choosing a schedule adds it at once, so the schedules page lists one more entry than
            // before.
            Press(Next(w));   // the schedules page: the new schedule is listed
            Assert.Equal(before + 1, Ui(() => Field<ListView>(w[FormWizardSetup.keyEditSchedulesPage], "lvSchedules").Items.Count));
            Button back = Ui(() => w.GetWizardButton(EWizardButton.wbBack));
            Press(back);
            Press(back);
            // Going back two pages and toggling the box turns the schedule off. Manual enable is
            // toggled in the same step.
            Check(Field<CheckBox>(action, "chkConfigureSchedule"));
            Check(Field<CheckBox>(action, "chkManualEnable"));
            Click(Next(w));
            Closed(w);

            // The schedule added earlier must not be kept, neither in memory nor in the saved
            // settings. The wizard flag is saved off, and Tentative is never sent.
            Assert.Equal(before, Ui(() => App.Schedules.Count));
            Assert.Equal(before, Reloaded().StatusSchedules.Value.Count);
            Assert.False(Reloaded().ShowWizardAtStatusChanging.Value);
            Assert.False(tray.Addin.Heard("status Tentative"));
        }

        [Fact]
        public void ScheduleEditor_RejectsBadRecurrences_AndStartsOnTheFirstOccurrence()
        {
            // Leaves exactly one schedule, Busy, so Single can find it after saving.
            Ui(() => { while (App.Schedules.Count > 0) App.Schedules.Remove(0); App.Schedules.Insert("Busy", null, new RecurrencePattern()); });
            FormEditSchedules list = tray.Open<FormEditSchedules>(ERMenuEntry.MANAGE_SCHEDULES_MENUITEM);
            WizardPage_ page = list["EditSchedules"];
            Ui(() => Field<ListView>(page, "lvSchedules").Items[0].Selected = true);
            Click(Field<Button>(page, "btnEdit"));
            FormEditSchedule edit = Shown<FormEditSchedule>();
            WizardPage_ rp = edit["EditSchedule"];
            Check(Field<RadioButton>(rp, "optWeekly"));
            for (int i = 0; i < 7; i++)
                Ui(() => Field<CheckBox>(rp, "chkWeeklyDay" + i).Checked = false);
            Click(Next(edit));
            // A weekly pattern with no day, then one with a non-numeric interval, each draw a
            // message box, and the editor stays open.
            Answer("OK");   // no day: not a valid recurrence
            Ui(() => Field<CheckBox>(rp, "chkWeeklyDay1").Checked = true);   // Monday
            Enter(Field<TextBox>(rp, "txtWeeklyInterval"), "two");
            Click(Next(edit));
            Answer("OK");   // not a number
            Enter(Field<TextBox>(rp, "txtWeeklyInterval"), "2");
            Ui(() => Field<DateTimePicker>(rp, "dtpStartDate").Value = new DateTime(2031, 1, 1));   // a Wednesday
            Click(Next(edit));
            Closed(edit);
            Click(Next(list));
            Closed(list);

            RecurrencePattern saved = Reloaded().StatusSchedules.Value.Single().RecurrencePattern;
            Assert.Equal(ERecurrenceType.Weekly, saved.RecurrenceType);
            Assert.Equal(2, saved.Interval_Weekly);
            // The Monday of the start's week is 30 Dec 2030, before the start. Two weeks on from
            // that is 13 Jan.
            Assert.Equal(new DateTime(2031, 1, 13), saved.StartDate);   // the Monday of the second week from the start's
        }

        [Fact]
        public void Options_EditedRuleTakesTheSlidersCompression_RemovedRuleGoes()
        {
            // Two rules, both for any sender with NoVowels compression, so the edited rule and the
            // kept rule can be told apart by recipient and level.
            Ui(() =>
            {
                App.Settings.AutofwdRules.Clear();
                foreach (string to in new[] { "a@example.com", "b@example.com" })
                {
                    AutofwdRule r = new AutofwdRule(new Contact[0], new Contact(to));
                    r.AnySender = true;
                    r.Compression = MailCompression.ConvertFrom(MailCompressionLevel.NoVowels);
                    App.Settings.AutofwdRules.Add(r);
                }
            });
            FormOptions form = tray.Open<FormOptions>(ERMenuEntry.MANAGE_CONFIGURATION_MENUITEM);
            AutofwdOptions fwd = Field<AutofwdOptions>(form, "autofwdOptions");
            DataGridView rules = Field<DataGridView>(fwd, "tblRules");
            Ui(() => { rules.ClearSelection(); rules.Rows[0].Selected = true; });
            Click(Field<Button>(fwd, "btnEdit"));
            FormAutofwdWizard wizard = Shown<FormAutofwdWizard>();
            Button next = Field<Button>(wizard, "btnNext");
            Press(next);
            Press(next);
            TrackBar slider = Field<TrackBar>(wizard[3], "sliderComp");
            // An existing rule opens with the slider on its saved level: NoVowels shows as 0.
            Assert.Equal(0, Ui(() => slider.Value));   // "Remove vowels"
            Ui(() => slider.Value = 2);                 // "Remove extra spaces"
            Click(next);
            Closed(wizard);
            Ui(() => { rules.ClearSelection(); rules.Rows[1].Selected = true; });
            Press(Field<Button>(fwd, "btnRemove"));
            Click(Field<Button>(form, "btnOk"));
            Closed(form);

            // Only the edited rule is kept, with the compression its slider gave.
            AutofwdRule rule = Reloaded().AutofwdRules.Single();
            Assert.Equal("a@example.com", rule.Recipient.EAddress);
            Assert.Equal(MailCompressionLevel.NoExtraSpace, rule.Compression.Level);
        }

        [Fact]
        public void OutlookProfileName_ComesFromTheAddin_AndIsEmptyWithoutOne()
        {
            // The add-in supplies the profile name, here Outlook.
            Assert.Equal("Outlook", Ui(() => ServiceApp.Instance.GetOutlookProfileName()));
            tray.Disconnect();
            try
            {
                // Runs on a task with a 20-second limit, so a call that never returns fails the
                // test instead of hanging it. Without the add-in, the answer must be an empty
                // string.
                var asked = System.Threading.Tasks.Task.Run(() => Ui(() => ServiceApp.Instance.GetOutlookProfileName()));
                Assert.True(asked.Wait(20000), "GetOutlookProfileName still waits");
                Assert.Equal("", asked.Result);
            }
            finally { tray.Connect(); }
        }
    }
}
