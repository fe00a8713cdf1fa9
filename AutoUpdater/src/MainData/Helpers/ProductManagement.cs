using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Auto_Updater;
using Auto_Updater.AutoUpdateChecker;
using Logger;
using MainData.Classes;
using MainData.Enums;
using Microsoft.Win32;

namespace MainData.Helpers
{
    /// <summary>
    /// Finds the installed supported products and merges the update service's answer into the
    /// product list kept in Products.xml.
    /// </summary>
    public static class ProductManagement
    {
        /// <summary>
        /// Loads Products.xml, then marks each supported product installed when its key under
        /// HKCU\SOFTWARE\braveBex holds a Version; CLSID (registration) and AutoUpdateCheck are read
        /// beside it. A known product that is installed again, or in another version, is reported
        /// as reinstalled.
        /// </summary>
        public static void GetInstalledProducts(ref Products products, string productXmlPath, FTLogger logger, out List<string> reinstalledProducts)
        {
            reinstalledProducts = new List<string>();
            if (File.Exists(productXmlPath))
            {
                try
                {
                    products = Products.LoadFromXml(productXmlPath);
                }
                catch (Exception ex)
                {
                    logger.Log(new Exception("Could not read " + productXmlPath + ", starting a new list.", ex), LogErrorTypes.Warning);
                }
            }
            foreach (DictionaryEntry entry in SupportedProductsNames.ResourceManager.GetResourceSet(CultureInfo.CurrentUICulture, true, true))
            {
                string id = entry.Key.ToString();
                string subKey = Path.Combine("SOFTWARE\\braveBex", SupportedProductsRegistryKeys.ResourceManager.GetString(id));
                string version = RegistryHelper.ReadRegistry(Registry.CurrentUser, subKey, "Version");
                ProductInfo product = products.FoundProducts.Find(p => p.Id == id);
                bool installed = version != RegistryHelper.NoEntry;
                if (product == null)
                {
                    if (!installed) continue;
                    product = new ProductInfo {Id = id};
                    products.FoundProducts.Add(product);
                }
                else if (installed && (!product.Installed || product.CurrentVersion != version))
                    reinstalledProducts.Add(entry.Value.ToString());
                product.Name = entry.Value.ToString();
                product.Installed = installed;
                if (!installed) continue;
                Guid clsid;
                product.CurrentVersion = version;
                product.UserCLSID = Guid.TryParse(RegistryHelper.ReadRegistry(Registry.CurrentUser, subKey, "CLSID"), out clsid) ? clsid : Guid.Empty;
                product.AutoUpdate = RegistryHelper.ReadRegistry(Registry.CurrentUser, subKey, RegistryKeys.AutoUpdateCheck.ToString()) != "0";
                logger.Log(string.Format("Found installed product {0} {1}.", product.Name, version), LogErrorTypes.Blank);
            }
            products.SaveToXml(productXmlPath);
        }

        /// <summary>
        /// Takes each answered product's latest version (HasUpdate when newer than the installed
        /// one), end of free upgrades and notice dates, keeping the Shown marks of known dates. A
        /// reinstalled product starts afresh: no ignored update, its reminder reminderInterval days
        /// ahead.
        /// </summary>
        public static void UpdateProductInfo(ref Products products, ServerProducts server, string productXmlPath, FTLogger logger, int reminderInterval, ref List<string> reinstalledProducts)
        {
            foreach (ServerProduct answer in server.Items ?? new ServerProduct[0])
            {
                ProductInfo product = products.FoundProducts.Find(p => p.Id == answer.Id && p.Installed);
                if (product == null) continue;
                product.HasUpdate = IsNewer(answer.LatestVersion, product.CurrentVersion);
                product.LicenseExpires = answer.UpgradeExpires;
                var notifications = new List<Notification>();
                foreach (DateTime date in answer.NotificationDates ?? new DateTime[0])
                    notifications.Add(new Notification {Date = date, Shown = product.Notifications.Exists(n => n.Date == date && n.Shown)});
                product.Notifications = notifications;
                if (reinstalledProducts != null && reinstalledProducts.Contains(product.Name))
                {
                    product.IgnoreDate = DateTime.MinValue;
                    product.ReminderDate = DateTime.Now.Date.AddDays(reminderInterval);
                }
                logger.Log(string.Format("Service: {0} latest version {1}, free upgrades until {2:d}.", product.Name, answer.LatestVersion, answer.UpgradeExpires), LogErrorTypes.Blank);
            }
            if (reinstalledProducts != null) reinstalledProducts.Clear();
            products.SaveToXml(productXmlPath);
        }

        private static bool IsNewer(string latest, string current)
        {
            Version latestVersion, currentVersion;
            if (Version.TryParse(latest, out latestVersion) && Version.TryParse(current, out currentVersion))
                return latestVersion > currentVersion;
            return !string.IsNullOrEmpty(latest) && latest != current;
        }
    }
}
