/*
 * Tests the updater's rules directly on in-memory Products lists: which products go into the
 * update, upgrade and reminder lists, how the next start date is picked, and how a service answer
 * is merged into saved products. Add builds a product that passes every filter, so each case
 * changes one property to show that this property alone keeps the product out. Only the
 * NotifyAfter test runs Main through the harness, once held and once with an upgrade in the
 * catalogue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Auto_Updater;
using Auto_Updater.AutoUpdateChecker;
using Logger;
using MainData.Classes;
using MainData.Helpers;
using Microsoft.Win32;
using Xunit;

namespace Tests.Updater
{
    /// <summary>
    /// The rules the updater's jobs rest on: which products get notices, when, and what the service answer changes.
    /// </summary>
    [Collection("Updater")]
    public class UpdaterRuleTests : UpdaterHarness
    {
        static readonly DateTime Today = DateTime.Today;

        /// <summary>
        /// Installed, AutoUpdate on and a non-empty CLSID make the product pass every filter by
        /// default; Id equals Name, so the assertions hold whichever of the two the lists return.
        /// </summary>
        static ProductInfo Add(Products products, string name)
        {
            var product = new ProductInfo {Name = name, Id = name, Installed = true, AutoUpdate = true, UserCLSID = Guid.NewGuid()};
            products.FoundProducts.Add(product);
            return product;
        }

        [Fact]
        public void UpdateAndUpgradeListsTakeOnlyInstalledProductsWithNoticesDue()
        {
            var products = new Products();
            Add(products, "due").HasUpdate = true;
            Add(products, "ignored until today").IgnoreDate = Today;
            Add(products, "auto-check off").AutoUpdate = false;
            Add(products, "uninstalled").Installed = false;
            Add(products, "quiet").IgnoreNotifications = true;
            // Every product but "due" also gets an update, so each one can be left out only by the
            // property it changed.
            products.FoundProducts.Skip(1).ToList().ForEach(p => p.HasUpdate = true);
            // An IgnoreDate of today still hides the update, as do AutoUpdate off, Installed false
            // and IgnoreNotifications.
            Assert.Equal(new[] {"due"}, ListCollecting.GetUpdateList(products));

            products = new Products();
            Add(products, "expired").Notifications.Add(new Notification {Date = Today});
            Add(products, "shown").Notifications.Add(new Notification {Date = Today, Shown = true});
            Add(products, "later").Notifications.Add(new Notification {Date = Today.AddDays(1)});
            Add(products, "unregistered").UserCLSID = Guid.Empty;
            Add(products, "refused").IgnoreUpgrades = true;
            // "unregistered" and "refused" get a notice due today, so only Guid.Empty and
            // IgnoreUpgrades can keep them out.
            products.FoundProducts.Skip(3).ToList().ForEach(p => p.Notifications.Add(new Notification {Date = Today}));
            // A notice already shown does not count, and one dated tomorrow is not due yet.
            Assert.Equal(new[] {"expired"}, ListCollecting.GetUpgradeList(products));
        }

        [Fact]
        public void OneDueReminderAtATimeAndUnsetRemindersAreArmed()
        {
            var products = new Products();
            ProductInfo unset = Add(products, "unset"), first = Add(products, "first"), second = Add(products, "second"), ahead = Add(products, "ahead");
            first.ReminderDate = Today.AddDays(-1);
            second.ReminderDate = Today;
            ahead.ReminderDate = Today.AddDays(1);
            string file = Path.Combine(Tmp, "Products.xml");
            // Both "first" (yesterday) and "second" (today) are due, but only the earlier one is
            // returned.
            Assert.Equal(new[] {"first"}, ListCollecting.GetReminderList(ref products, file, 30));
            // With interval 30, the unset reminder is armed for today+30, "first" keeps its date,
            // "second" moves to tomorrow so that it comes up on a later day, and "ahead" is
            // unchanged.
            Assert.Equal(new[] {Today.AddDays(30), Today.AddDays(-1), Today.AddDays(1), Today.AddDays(1)}, products.FoundProducts.Select(p => p.ReminderDate));
            Assert.True(File.Exists(file));
        }

        [Fact]
        public void TheNextStartIsTheEarliestDateDueAfterToday()
        {
            var products = new Products {NotifyAfter = Today.AddDays(20)};
            ProductInfo product = Add(products, "p");
            product.ReminderDate = Today.AddDays(12);
            product.Notifications.Add(new Notification {Date = Today.AddDays(3), Shown = true});
            product.Notifications.Add(new Notification {Date = Today.AddDays(10)});
            product.HasUpdate = true;
            product.IgnoreDate = Today.AddDays(7);
            // The candidate dates are NotifyAfter +20, reminder +12, unshown notice +10, and the
            // update hidden through +7, which becomes due on +8; the shown notice at +3 is
            // skipped, so the result is +8.
            Assert.Equal(Today.AddDays(8), TaskHelper.ScheduleNextStart(products, 1).Date);
            product.HasUpdate = false;
            // Without the update, the unshown notice at +10 is the earliest date.
            Assert.Equal(Today.AddDays(10), TaskHelper.ScheduleNextStart(products, 1).Date);
            // With nothing due, the second argument gives the fallback in months: 2 gives today
            // plus two months.
            Assert.Equal(Today.AddMonths(2), TaskHelper.ScheduleNextStart(new Products(), 2).Date);
        }

        [Fact]
        public void NoticesAreHeldThroughTheNotifyAfterDayUnlessAnUpgradeIsDue()
        {
            new Products {NotifyAfter = Today}.SaveToXml(MainApplication.ProductXmlPath);
            // act throws if the tray ever comes up, so this run passes only if Main ends without
            // showing it.
            Run(tray => { throw new InvalidOperationException("notices are held today"); });
            Assert.Contains("Notifications are currently disabled.", Log());

            Catalogue("product EmailResponder 1.2.0", "registration " + Clsid + " " + Today.ToString("yyyy-MM-dd"));
            // DeleteValue throws when CheckDate is absent, so this line also requires the held run
            // to have written it.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Key, true)) key.DeleteValue("CheckDate");
            Run(tray => MenuItem(tray, "Close").PerformClick());
            // Once the run with the upgrade ends, NotifyAfter is cleared to MinValue.
            Assert.Equal(DateTime.MinValue, Products.LoadFromXml(MainApplication.ProductXmlPath).NotifyAfter);
        }

        [Fact]
        public void TheServiceAnswerSetsUpdatesAndExpiryKeepsShownNoticesAndResetsReinstalledProducts()
        {
            string file = Path.Combine(Tmp, "Products.xml");
            var logger = new FTLogger("test", Path.Combine(Tmp, "test.log"));
            var saved = new Products();
            saved.FoundProducts.Add(new ProductInfo {Id = "EmailResponder", Name = Name, Installed = true, CurrentVersion = "0.9", IgnoreDate = Today.AddDays(5)});
            saved.FoundProducts[0].Notifications.Add(new Notification {Date = Today, Shown = true});
            Add(saved, "current").CurrentVersion = "2.0";
            saved.FoundProducts[1].HasUpdate = true;
            saved.SaveToXml(file);
            Products products = null;
            List<string> reinstalled;
            // The registry holds version 1.0.0 while the file holds 0.9, so the product is
            // reported as reinstalled and takes the registry's CLSID.
            ProductManagement.GetInstalledProducts(ref products, file, logger, out reinstalled);
            Assert.Equal(new[] {Name}, reinstalled);
            Assert.Equal(new Guid(Clsid), products.FoundProducts[0].UserCLSID);

            var answer = new ServerProducts
            {
                Items = new[]
                {
                    new ServerProduct {Id = "EmailResponder", LatestVersion = "1.10", UpgradeExpires = Today, NotificationDates = new[] {Today, Today.AddDays(30)}},
                    new ServerProduct {Id = "current", LatestVersion = "2.0"},
                    new ServerProduct {Id = "unknown", LatestVersion = "9.0"}
                }
            };
            // 1.10 is later than the installed 1.0.0, while "current" is already at 2.0, so its
            // saved HasUpdate is cleared. The "unknown" id adds no product, and 90 is the interval
            // the reinstalled product's reminder is set with.
            ProductManagement.UpdateProductInfo(ref products, answer, file, logger, 90, ref reinstalled);
            // The file is read back to check that UpdateProductInfo also saved the merged list.
            ProductInfo product = Products.LoadFromXml(file).FoundProducts[0];
            Assert.Equal(new[] {true, false}, products.FoundProducts.Select(p => p.HasUpdate));
            Assert.Equal(Today, product.LicenseExpires);
            // The notice for today stays shown and is not added a second time; the new one at +30
            // starts unshown.
            Assert.Equal(new[] {true, false}, product.Notifications.Select(n => n.Shown));
            // For the reinstalled product, the old IgnoreDate of +5 is reset, the reminder is set
            // to today+90, and the product is then removed from the reinstalled list.
            Assert.Equal(new[] {DateTime.MinValue, Today.AddDays(90)}, new[] {product.IgnoreDate, product.ReminderDate});
            Assert.Empty(reinstalled);
        }
    }
}
