using System;
using System.Collections.Generic;

namespace MainData.Classes
{
    /// <summary>
    /// One supported product: what the registry says of its installation, what the service said
    /// of its versions and free upgrades, and the user's notice choices.
    /// </summary>
    public class ProductInfo
    {
        public ProductInfo()
        {
            Notifications = new List<Notification>();
        }

        /// <summary>
        /// Display name from SupportedProductsNames.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The product's key in SupportedProductsNames, also its id at the update service.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Registration id; Guid.Empty when unregistered.
        /// </summary>
        public Guid UserCLSID { get; set; }

        public string CurrentVersion { get; set; }
        public bool Installed { get; set; }
        public bool IgnoreNotifications { get; set; }
        public bool IgnoreUpgrades { get; set; }
        public bool AutoUpdate { get; set; }
        public bool HasUpdate { get; set; }
        public DateTime IgnoreDate { get; set; }
        public DateTime ReminderDate { get; set; }

        /// <summary>
        /// End of the free-upgrade period.
        /// </summary>
        public DateTime LicenseExpires { get; set; }

        public List<Notification> Notifications { get; set; }

        /// <summary>
        /// True when an upgrade notice is due and not yet shown.
        /// </summary>
        public bool ShowUpgradeNotification()
        {
            return Notifications.Exists(n => !n.Shown && n.Date <= DateTime.Now.Date);
        }
    }
}
