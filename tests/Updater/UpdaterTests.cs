/*
 * Runs the updater end to end: Main starts through the harness's Run or as a separate mono
 * process, and the test then works the tray, its balloon and its dialogs through reflection.
 * Results are checked in the registry, the saved product list, the stub task table and the file
 * where the fake xdg-open records each page it opens. The harness's catalogue offers 1.2.0 against
 * the installed 1.0.0, so an update notice is due unless a test rewrites the catalogue.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Auto_Updater;
using Logger;
using MainData.Classes;
using MainData.Enums;
using Microsoft.Win32;
using Xunit;

namespace Tests.Updater
{
    /// <summary>
    /// The updater's jobs, run through MainApplication.Main and the tray it opens.
    /// </summary>
    [Collection("Updater")]
    public class UpdaterTests : UpdaterHarness
    {
        /// <summary>
        /// Single throws unless exactly one product was saved.
        /// </summary>
        static ProductInfo Saved()
        {
            return Products.LoadFromXml(MainApplication.ProductXmlPath).FoundProducts.Single();
        }

        [Fact]
        public void FalseDisablesTheUpdaterAndTrueEnablesIt()
        {
            // With the product registration removed, no installed product is found.
            Product(null, null);
            foreach (string args in new[] {"False", "", "True"})
                using (Process run = Process.Start(new ProcessStartInfo("mono", "\"" + new Uri(typeof(MainApplication).Assembly.CodeBase).LocalPath + "\" " + args) {UseShellExecute = false}))
                {
                    Assert.True(run.WaitForExit(60000));
                    // The log file builds up over the three runs, so it stays empty after "False"
                    // and after the run with no argument, and only "True" writes to it.
                    Assert.Equal(args != "True", Log() == "");
                }
            Assert.Contains("Did not find any installed products", Log());
        }

        [Fact]
        public void ARunAsksTheServiceWritesTheCheckDateAndSchedulesTheNextStart()
        {
            DateTime next = DateTime.Today.AddMonths(1);
            Run(tray =>
            {
                Assert.Contains("Added product ID: EmailResponder and CLSID: " + Clsid, Log());
                // While the tray is up, CheckDate and the scheduled task point one month ahead, in
                // en-US short date form and yyyy-MM-dd in the task table.
                Assert.Equal(Short(next), Setting(Key, "CheckDate"));
                Assert.Contains("braveBex updater\t" + next.ToString("yyyy-MM-dd"), Read(Tasks));
                Assert.True(Saved().HasUpdate);
                MenuItem(tray, "Close").PerformClick();
            });
            // Closing the tray with the update still pending moves both the check date and the
            // task to tomorrow.
            Assert.Equal(Short(DateTime.Today.AddDays(1)), Setting(Key, "CheckDate"));
            Assert.Contains("braveBex updater\t" + DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"), Read(Tasks));
        }

        [Fact]
        public void UpdateOpensTheProductPageTurnsTheAutoCheckOffAndClosesTheTray()
        {
            Run(tray => ClickBalloon<FormUpdate>(tray, dialog =>
            {
                ((CheckBox)dialog.Controls["cbDoNotCheck"]).Checked = true;
                Click(dialog, "btnUpdate");
            }));
            // Until waits because the opener runs as its own process; the page address carries the
            // product id, the CLSID, the installed version 1.0.0 and the language EN.
            Until(() => Read(Opened).Contains("check_update.asp?prid=EmailResponder&CLSID=" + Clsid + "&vers=1.0.0&lang=EN"));
            // The harness deleted AutoUpdateCheck, so the "0" here was written by the run because
            // the box was checked.
            Assert.Equal("0", Setting(ProductKey, "AutoUpdateCheck"));
        }

        [Fact]
        public void LaterKeepsTheNoticeAndDoNotUpdateHidesTheUpdateForAMonth()
        {
            Run(tray =>
            {
                ClickBalloon<FormUpdate>(tray, dialog => Click(dialog, "btnLater"));
                Assert.Contains(tray, Application.OpenForms.Cast<Form>());
                // A left mouse-up on the icon reopens the update dialog. Run returns only after
                // Main ends, so "Do not update" also ends the program here.
                Handle<FormUpdate>(tray, "NtfIconMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0), dialog => Click(dialog, "btnNotUpdate"));
            });
            Assert.False(Saved().HasUpdate);
            // The update is hidden through one month less a day: run on 10 March, IgnoreDate is 9
            // April.
            Assert.Equal(DateTime.Today.AddMonths(1).AddDays(-1), Saved().IgnoreDate);
            Assert.Equal("1", Setting(ProductKey, "AutoUpdateCheck"));
        }

        [Fact]
        public void AnExpiredFreeUpgradePeriodGivesTheUpgradeNotice()
        {
            // No newer version is offered, and the registration is 100 days old, so the upgrade
            // notice replaces the update notice.
            Catalogue("product EmailResponder 1.0.0", "registration " + Clsid + " " + DateTime.Today.AddDays(-100).ToString("yyyy-MM-dd"));
            string text = null;
            Run(tray =>
            {
                ClickBalloon<FormUpgrade>(tray, dialog =>
                {
                    text = dialog.Controls["lblUpgrade"].Text;
                    ((CheckBox)dialog.Controls["cbDoNotCheck"]).Checked = true;
                    Click(dialog, "btnClose");
                });
                MenuItem(tray, "Close").PerformClick();
            });
            Assert.Contains(Name + " expired more than 3 months ago", text);
            Assert.True(Saved().IgnoreUpgrades);
            // Every notice dated up to today is marked shown once the dialog closes.
            Assert.All(Saved().Notifications.Where(n => n.Date <= DateTime.Today), n => Assert.True(n.Shown));
        }

        [Fact]
        public void ADueReminderIsShownThenPostponedByTheReminderInterval()
        {
            Catalogue("product EmailResponder 1.0.0");
            // The first run must not show the tray, yet it arms the reminder 90 days ahead.
            Run(tray => { throw new InvalidOperationException("no notice is due on the first run"); });
            Assert.Equal(DateTime.Today.AddDays(90), Saved().ReminderDate);
            Products products = Products.LoadFromXml(MainApplication.ProductXmlPath);
            products.FoundProducts[0].ReminderDate = DateTime.Today;
            products.SaveToXml(MainApplication.ProductXmlPath);
            Run(tray =>
            {
                Assert.NotNull(MenuItem(tray, "Check Email Responder for updates"));
                // Clicking the reminder balloon opens no dialog but opens the product page, and
                // Main then ends without Close.
                ClickBalloon<Form>(tray, null);
            });
            Until(() => Read(Opened).Contains("prid=EmailResponder"));
            Assert.Equal(DateTime.Today.AddDays(90), Saved().ReminderDate);
        }

        [Fact]
        public void TheMenuSwitchesTheLanguageOpensTheProductPageAndNotifiesLater()
        {
            Run(tray =>
            {
                var language = (ToolStripMenuItem)MenuItem(tray, "Language");
                language.DropDownItems.Cast<ToolStripItem>().Single(i => "fr".Equals(i.Tag)).PerformClick();
                MenuItem(tray, Name).PerformClick();
                MenuItem(tray, "NotifyLater").PerformClick();
            });
            Assert.Equal("fr", Setting(Key, "UpdaterLanguage"));
            // The page opened after the switch already uses FR, so the new language is applied at
            // once.
            Until(() => Read(Opened).Contains("lang=FR"));
            Assert.Equal(DateTime.Today.AddDays(14), Products.LoadFromXml(MainApplication.ProductXmlPath).NotifyAfter);
            // Notices are held for 14 days, and the task is scheduled for the day after, +15.
            Assert.Contains("braveBex updater\t" + DateTime.Today.AddDays(15).ToString("yyyy-MM-dd"), Read(Tasks));
        }

        [Fact]
        public void WithTheLanguageSetToFrenchTheMenuAndTheUpdateDialogAreInFrench()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Key)) key.SetValue("UpdaterLanguage", "fr");
            string[] dialogTexts = null;
            Run(tray =>
            {
                var language = (ToolStripMenuItem)MenuItem(tray, "Langue");
                // The texts are sorted ordinally, so only the set of languages is checked and not
                // their order in the menu.
                Assert.Equal(new[] {"English", "Español", "Français", "Български"}, language.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text).OrderBy(t => t, StringComparer.Ordinal));
                Assert.Equal("fr", language.DropDownItems.Cast<ToolStripMenuItem>().Single(i => i.Checked).Tag);
                Assert.Equal("Me le rappeler plus tard", MenuItem(tray, "NotifyLater").Text);
                ClickBalloon<FormUpdate>(tray, dialog =>
                {
                    dialogTexts = new[] {"lblUpdate", "btnLater", "btnNotUpdate", "btnUpdate"}.Select(c => dialog.Controls[c].Text).ToArray();
                    Click(dialog, "btnLater");
                });
                // MenuItem also matches by text, so the French "Fermer" finds the item that
                // "Close" finds in English.
                MenuItem(tray, "Fermer").PerformClick();
            });
            Assert.Equal(new[] {"Une nouvelle version de " + Name + " est disponible", "Plus tard", "Ne pas mettre à jour", "Mettre à jour..."}, dialogTexts);
        }

        [Fact]
        public void TheLoggerWritesExceptionChainsToItsDatedFile()
        {
            // The folder "logs" does not exist yet, so the logger also creates it; the file name
            // gets the month and day inserted before the extension.
            new FTLogger("test", Path.Combine(Tmp, "logs", "test.log")).Log(new InvalidOperationException("outer", new ArgumentException("inner")), LogErrorTypes.Crash);
            string file = Path.Combine(Tmp, "logs", DateTime.Now.ToString("'test_'MM_dd'.log'"));
            // Outer and inner exceptions appear in that order, each with its type and message,
            // after a bracketed timestamp and the log type, and before the stack trace.
            Assert.Matches(@"^\[\d\d/\d\d/\d{4} \d\d:\d\d:\d\d\] Log type ""Crash"": \s+Err Type: System.InvalidOperationException\s+Description: outer\s+" +
                           @"Err Type: System.ArgumentException\s+Description: inner\s+Stack trace:", Read(file));
        }
    }
}
