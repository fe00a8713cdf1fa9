using System;
using System.Collections.Generic;

namespace FendeLio
{
    /// <summary>
    /// The entries of the status menus (the add-in's and the tray's): text, image and whether the
    /// entry is a checkbox that carries a value.
    /// </summary>
    public static class ERMenuDB
    {
        private static readonly Dictionary<ERMenuEntry, ERImageID> images = new Dictionary<ERMenuEntry, ERImageID>
        {
            { ERMenuEntry.Menu_Disabled, ERImageID.Status_Disabled },
            { ERMenuEntry.Menu_Enabled, ERImageID.EmailResponder },
            { ERMenuEntry.Menu_Filter, ERImageID.Filter },
            { ERMenuEntry.Menu_AddRemStatus, ERImageID.AddRemStatus },
            { ERMenuEntry.Menu_Options, ERImageID.Options },
            { ERMenuEntry.Menu_EditSchedules, ERImageID.EditSchedules },
            { ERMenuEntry.Menu_Wizard, ERImageID.Wizard },
            { ERMenuEntry.Menu_LauchERService, ERImageID.EmailResponder },
        };

        public static ERImage GetImage(ERMenuEntry entry)
        {
            ERImageID id;
            return new ERImage(images.TryGetValue(entry, out id) ? id : ERImageID.None);
        }

        private static readonly Dictionary<ERMenuEntry, string> texts = new Dictionary<ERMenuEntry, string>
        {
            { ERMenuEntry.Menu_StdStatuses, "STANDARD_STATUSES" },
            { ERMenuEntry.Menu_UsrStatuses, "USER_STATUSES" },
            { ERMenuEntry.Menu_Disabled, "DISABLE" },
            { ERMenuEntry.Menu_Enabled, "ENABLE" },
            { ERMenuEntry.Menu_AutoFwd, "AUTOFWD" },
            { ERMenuEntry.Menu_Filter, "FILTERS" },
            { ERMenuEntry.Menu_AddRemStatus, "MANAGE_STATUSES" },
            { ERMenuEntry.Menu_Options, "OPTIONS" },
            { ERMenuEntry.Menu_Help, "HELP" },
            { ERMenuEntry.Menu_About, "ABOUT" },
            { ERMenuEntry.Menu_Exit, "EXIT" },
            { ERMenuEntry.Menu_OpenTemplateFolder, "OPEN_TEMPLATE_FOLDER" },
            { ERMenuEntry.Menu_LauchERService, "LAUNCH_ERSERVICE" },
            { ERMenuEntry.Menu_EditSchedules, "SCHEDULES" },
            { ERMenuEntry.Menu_Wizard, "WIZARD" },
            { ERMenuEntry.Menu_Debug, "DEBUG" },
        };

        /// <summary>The entry's text from the language file, key LID_MENU_ and the entry, e.g. LID_MENU_OPTIONS.</summary>
        public static string GetMenuText(ERMenuEntry entry)
        {
            string key;
            return Globals.Lang["LID_MENU_" + (texts.TryGetValue(entry, out key) ? key : entry.ToString().ToUpperInvariant())];
        }

        /// <summary>The entry a menu control's tag (the entry's name) stands for.</summary>
        public static ERMenuEntry ToERMenuEntry(string tag)
        {
            ERMenuEntry entry;
            return Enum.TryParse(tag, out entry) ? entry : ERMenuEntry.None;
        }

        /// <summary>True only for the auto-forward entry, the one checkbox that carries its new value.</summary>
        public static bool IsCheckbox(ERMenuEntry entry)
        {
            return entry == ERMenuEntry.Menu_AutoFwd;
        }
    }
}
