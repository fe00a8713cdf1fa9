using System;

namespace FendeLio
{
    /// <summary>
    /// The menu entries' texts, images and kinds. Texts are the language keys LID_MENU_ followed
    /// by the entry's Menu_ name in capitals (Menu_Filter: LID_MENU_FILTER).
    /// </summary>
    public static class ERMenuDB
    {
        /// <summary>The entry's image; null for entries without one.</summary>
        public static ERImage GetImage(ERMenuEntry entry)
        {
            switch (entry)
            {
                case ERMenuEntry.Menu_Disabled: return new ERImage(ERImageID.Status_Disabled);
                case ERMenuEntry.Menu_Enabled:
                case ERMenuEntry.Menu_About:
                case ERMenuEntry.Menu_OpenTemplateFolder:
                case ERMenuEntry.Menu_OpenTemplateFolder2:
                case ERMenuEntry.Menu_LauchERService: return new ERImage(ERImageID.EmailResponder);
                case ERMenuEntry.Menu_Filter: return new ERImage(ERImageID.Filter);
                case ERMenuEntry.Menu_AddRemStatus: return new ERImage(ERImageID.AddRemStatus);
                case ERMenuEntry.Menu_Options:
                case ERMenuEntry.Menu_SettingsMenu:
                case ERMenuEntry.Menu_Debug: return new ERImage(ERImageID.Options);
                case ERMenuEntry.Menu_EditSchedules: return new ERImage(ERImageID.EditSchedules);
                case ERMenuEntry.Menu_Wizard: return new ERImage(ERImageID.Wizard);
                default: return null;
            }
        }

        public static string GetMenuText(ERMenuEntry entry)
        {
            foreach (string name in Enum.GetNames(typeof(ERMenuEntry)))
                if (name.StartsWith("Menu_") && Enum.Parse(typeof(ERMenuEntry), name).Equals(entry))
                    return Globals.Lang["LID_MENU_" + name.Substring(5).ToUpperInvariant()];
            return "";
        }

        /// <summary>The entry a control's tag names, in any spelling; None when it names none.</summary>
        public static ERMenuEntry ToERMenuEntry(string tag)
        {
            try
            {
                return String.IsNullOrEmpty(tag) ? ERMenuEntry.None : (ERMenuEntry)Enum.Parse(typeof(ERMenuEntry), tag);
            }
            catch (ArgumentException)
            {
                return ERMenuEntry.None;
            }
        }

        /// <summary>Only auto-forwarding is a checkbox: its click carries the new value.</summary>
        public static bool IsCheckbox(ERMenuEntry entry)
        {
            return entry == ERMenuEntry.Menu_AutoFwd;
        }
    }
}
