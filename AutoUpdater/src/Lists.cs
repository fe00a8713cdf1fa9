/*
 * Bundles the product set and the three name lists that MainApplication fills and hands between
 * its steps.
 */
using System.Collections.Generic;
using MainData.Classes;

namespace Auto_Updater
{
    internal class Lists
    {
        public Products ProductList;
        public List<string> UpgradeList;
        public List<string> UpdateList;
        public List<string> ReminderList;
    }
}
