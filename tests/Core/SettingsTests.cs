/*
 * Round-trips a full set of settings through the registry store and through the XML backup, and
 * checks that every field comes back. The constructor moves any existing settings key aside, so
 * each test starts without it. Dispose deletes what the test wrote and moves the saved key back.
 * Fill writes the values and AssertFilled checks them, so a new setting has to be added to both.
 * The Registry collection keeps xUnit from running these tests in parallel with others in that
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using FendeLio.Accounts;
using FendeLio.Contacts;
using FendeLio.Messages;
using FendeLio.PagerMobile;
using FendeLio.Schedules;
using FendeLio.Settings;
using Microsoft.Win32;
using Xunit;

namespace Tests.Core
{
    /// <summary>
    /// The settings saved to and loaded from the registry key the program uses, and the XML backup.
    /// The key's earlier content is put aside for the test and put back afterwards.
    /// </summary>
    [Collection("Registry")]
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// Sibling key under HKCU that holds the existing settings during a test.
        /// </summary>
        const string Backup = RegSettingStore.BasePath + ".testbackup";

        public SettingsTests() { MoveKey(RegSettingStore.BasePath, Backup); }

        public void Dispose()
        {
            // With false, a missing key is no error, so this also works when the test wrote
            // nothing.
            Registry.CurrentUser.DeleteSubKeyTree(RegSettingStore.BasePath, false);
            MoveKey(Backup, RegSettingStore.BasePath);
        }

        /// <summary>
        /// Copies the whole tree at from to to, then deletes from. When from does not exist,
        /// nothing is created or deleted. TrayProgram uses it for the same purpose.
        /// </summary>
        internal static void MoveKey(string from, string to)
        {
            using (RegistryKey src = Registry.CurrentUser.OpenSubKey(from))
            {
                if (src == null) return;
                using (RegistryKey dst = Registry.CurrentUser.CreateSubKey(to))
                    CopyKey(src, dst);
            }
            // Runs only after both keys are disposed, so no handle into the tree stays open while
            // it is deleted.
            Registry.CurrentUser.DeleteSubKeyTree(from);
        }

        /// <summary>
        /// Recursive copy that keeps each value's registry kind, so binary and numeric values do
        /// not turn into strings.
        /// </summary>
        static void CopyKey(RegistryKey src, RegistryKey dst)
        {
            foreach (string name in src.GetValueNames())
                dst.SetValue(name, src.GetValue(name), src.GetValueKind(name));
            foreach (string name in src.GetSubKeyNames())
                using (RegistryKey s = src.OpenSubKey(name))
                using (RegistryKey d = dst.CreateSubKey(name))
                    CopyKey(s, d);
        }

        /// <summary>
        /// Two schedules: a weekly one on Monday and Friday, and a custom one with a 90-minute
        /// interval and an open-ended one. Each call builds them fresh, so AssertFilled compares
        /// against an untouched list.
        /// </summary>
        static StatusScheduleList Schedules()
        {
            StatusScheduleList l = new StatusScheduleList();
            RecurrencePattern weekly = new RecurrencePattern();
            weekly.RecurrenceType = ERecurrenceType.Weekly;
            weekly.DayMask = DayOfWeekMask.Monday | DayOfWeekMask.Friday;
            l.Insert("Busy", null, weekly);
            RecurrencePattern custom = new RecurrencePattern();
            custom.RecurrenceType = ERecurrenceType.Custom;
            custom.CustomIntervals.Add(new DateTimeInterval(new DateTime(2031, 5, 1, 9, 0, 0), 90));
            custom.CustomIntervals.Add(new DateTimeInterval(new DateTime(2031, 6, 1, 9, 0, 0), 60, true));
            l.Insert("User1", "On the road", custom);
            return l;
        }

        /// <summary>
        /// A rule that matches one address and one domain, sends to a named recipient, uses
        /// vowel-stripping compression and has attachments off. The Equal check after loading
        /// relies on the rule's own equality.
        /// </summary>
        static AutofwdRule Rule()
        {
            AutofwdRule rule = new AutofwdRule(new Contact[] { new Contact("a@x.com"), new DomainContact("y.org") }, new Contact("Big Boss", "boss@z.com"));
            rule.Compression = MailCompression.ConvertFrom(MailCompressionLevel.NoVowels);
            rule.Attachments = false;
            return rule;
        }

        /// <summary>
        /// Covers each kind of setting: plain values, accounts with POP and SMTP data, contacts,
        /// string arrays, rules, calendar folders, schedules and mobile providers.
        /// </summary>
        static void Fill(SettingStore s)
        {
            s.CmdPasswd.Value = "pass word";
            s.ShowSplash.Value = false;
            Account acc = new Account("0", "me@x.com");
            acc.AutoresponseEnabled = true;
            s.Accounts.Add(acc);
            Account pop = new Account("1", "pop@x.com");
            pop.AccountType = ERAccountType.NonOutlook;
            pop.Pop.Server = "pop.x.com";
            pop.Pop.Port = 995;
            pop.Pop.Password = "pop secret";
            // Only SSL is set for SMTP, not the port.
            pop.Smtp.SSL = true;
            s.Accounts.Add(pop);
            s.AutorespSenders.Add(new Contact("John Smith", "john@x.com"));
            s.AutorespSubjectsVer.Value = 2;
            s.AutorespSubjects.Value = new string[] { "Out of office", "Undeliverable" };
            s.AutorespUseSubjects.Value = true;
            s.AutofwdRules.Add(Rule());
            s.AutofwdEnabled.Value = true;
            // Both folders share the name "Work" but differ in every other argument except the
            // last, so loading must keep them apart.
            s.CalendarFoldersID.Value = new List<CalendarFolderID> {
                new CalendarFolderID("Work", true, @"\\Mailbox\Calendar", "E1", "S1"),
                new CalendarFolderID("Work", false, @"\\Mailbox\Calendar\Team", "E2", "S1") };
            StatusScheduleList l = Schedules();
            // Stored as a plain list taken from the schedule list. AssertFilled wraps the loaded
            // list back into a StatusScheduleList to compare.
            s.StatusSchedules.Value = new List<StatusSchedule> { l[0], l[1] };
            s.MobileProviders.Add(new Provider("My Operator", "sms.example.com"));
        }

        static void AssertFilled(SettingStore s)
        {
            Assert.Equal("pass word", s.CmdPasswd.Value);
            Assert.False(s.ShowSplash.Value);
            Assert.Equal(2, s.Accounts.Count);
            Assert.Equal("me@x.com", s.Accounts[0].Email);
            Assert.True(s.Accounts[0].AutoresponseEnabled);
            Assert.Equal(ERAccountType.NonOutlook, s.Accounts[1].AccountType);
            Assert.Equal("pop.x.com", s.Accounts[1].Pop.Server);
            Assert.Equal(995, s.Accounts[1].Pop.Port);
            Assert.Equal("pop secret", s.Accounts[1].Pop.Password);
            // Fill never sets this port, so 465 is the value expected once SSL is on.
            Assert.Equal(465, s.Accounts[1].Smtp.Port);
            Assert.Equal(new Contact("John Smith", "john@x.com"), s.AutorespSenders[0]);
            Assert.Equal(new string[] { "Out of office", "Undeliverable" }, s.AutorespSubjects.Value);
            Assert.True(s.AutorespUseSubjects.Value);
            Assert.True(s.AutofwdEnabled.Value);
            Assert.Single(s.AutofwdRules);
            Assert.Equal(Rule(), s.AutofwdRules[0]);
            Assert.Equal(2, s.CalendarFoldersID.Value.Count);
            Assert.True(s.CalendarFoldersID.Value[0].IsEqual(new CalendarFolderID("Work", true, @"\\Mailbox\Calendar", "E1", "S1")));
            Assert.Equal(@"\\Mailbox\Calendar\Team", s.CalendarFoldersID.Value[1].FolderPath);
            // Compares the rebuilt list with a fresh Schedules(), covering both recurrence types
            // and the open-ended interval.
            Assert.True(Schedules().EqualTo(new StatusScheduleList(s.StatusSchedules.Value)));
            Assert.NotNull(s.MobileProviders.GetByDomain("sms.example.com"));
        }

        [Fact]
        public void RegistryStoreLoadsWhatWasCommitted()
        {
            // true because the key is absent here; MissingRegistryStoreIsReported shows that false
            // throws in that case.
            using (RegSettingStore s = new RegSettingStore(true))
            {
                Fill(s);
                s.CommitSettings(false);
            }
            // the mail password is not kept in plain text
            using (RegistryKey acc = Registry.CurrentUser.OpenSubKey(RegSettingStore.BasePath + @"\Accounts\1"))
                Assert.IsType<byte[]>(acc.GetValue("PopPassword"));
            // A new store over the committed key stands for a restarted program reading its
            // settings back.
            using (RegSettingStore s = new RegSettingStore(false))
                AssertFilled(s);
        }

        [Fact]
        public void MissingRegistryStoreIsReported()
        {
            // The constructor has moved the key aside, so there is nothing to open.
            Assert.Throws<NoSettingStoreException>(() => new RegSettingStore(false));
        }

        [Fact]
        public void XmlBackupRestoresAndRefusesAlteredData()
        {
            SettingStore s = new SettingStore();
            Fill(s);
            string hash;
            // The hash comes back alongside the data and has to be passed back to verification.
            byte[] data = s.CreateXmlBackup(out hash);

            // Verification returns a reader only when data and hash match. The reader must be
            // moved to its content before LoadFromXml.
            XmlReader reader = SettingStore.VerifySettingsBackupData(data, hash);
            reader.MoveToContent();
            SettingStore restored = new SettingStore();
            Assert.True(restored.LoadFromXml(reader));
            AssertFilled(restored);

            // Changes one byte, the first '@' of an e-mail address Fill wrote; that alone must
            // fail verification. The clone leaves data intact for the next check.
            byte[] altered = (byte[])data.Clone();
            int at = Array.IndexOf(altered, (byte)'@');
            altered[at] = (byte)'#';
            Assert.Null(SettingStore.VerifySettingsBackupData(altered, hash));
            // The unchanged data with a different hash of the same length also fails.
            Assert.Null(SettingStore.VerifySettingsBackupData(data, hash.Substring(2) + "00"));
        }
    }
}
