/*
 * Builds the lists of product names for update, upgrade and reminder notifications from
 * Products.FoundProducts. Each list skips products that are not installed or whose notifications
 * are ignored. The update and upgrade lists only filter and change nothing. The reminder list also
 * rewrites ReminderDate values and saves the whole product set to XML.
 */
using System;
using System.Collections.Generic;
using MainData.Classes;

namespace Auto_Updater
{
    internal static class ListCollecting
    {
        public static List<string> GetUpdateList(Products productList)
        {
            var updateList = new List<string>();
            foreach (ProductInfo info in productList.FoundProducts)
            {
                // Every condition must hold. IgnoreDate must fall strictly before today, so a
                // product ignored until today is still left out today.
                if (info.Installed && !info.IgnoreNotifications)
                    if (info.AutoUpdate)
                        if (info.HasUpdate)
                            if (info.IgnoreDate.Date < DateTime.Now.Date)
                            {
                                updateList.Add(info.Name);
                            }
            }
            return updateList;
        }

        public static List<string> GetUpgradeList(Products productList)
        {
            var upgradeList = new List<string>();
            foreach (ProductInfo info in productList.FoundProducts)
            {
                if (info.Installed && !info.IgnoreNotifications && !info.IgnoreUpgrades)
                    if (info.UserCLSID != Guid.Empty)
                        if (info.ShowUpgradeNotification())
                            upgradeList.Add(info.Name);
            }
            return upgradeList;
        }

        public static List<string> GetReminderList(ref Products productList, string productXmlPath, int reminderInterval)
        {
            var reminderList = new List<string>();
            foreach (ProductInfo info in productList.FoundProducts)
            {
                if (info.Installed && !info.IgnoreNotifications)
                {
                    // A MinValue date means unset: it is only scheduled reminderInterval days
                    // ahead and not shown. At most one due product is listed per run, and every
                    // later due product moves to tomorrow. For example, with three due products,
                    // the first is listed and the other two come due again the next day.
                    if (info.ReminderDate <= DateTime.Now.Date)
                        if (info.ReminderDate.Date == DateTime.MinValue.Date)
                            info.ReminderDate = DateTime.Now.Date.AddDays(reminderInterval);
                        else if (reminderList.Count == 0)
                            reminderList.Add(info.Name);
                        else
                            info.ReminderDate = DateTime.Now.Date.AddDays(1);
                }
            }
            // Saves on every call, even when no date changed.
            productList.SaveToXml(productXmlPath);
            return reminderList;
        }
    }
}
