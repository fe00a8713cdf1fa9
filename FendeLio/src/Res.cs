using System.Collections.Generic;
using System.Drawing;

namespace FendeLio
{
    /// <summary>
    /// Product resources that are not translated: Outlook folder names, marker texts of mails that
    /// Outlook or team tools create, and the transparent colour of the menu bitmaps.
    /// </summary>
    public class Res
    {
        private static readonly Res instance = new Res();
        private readonly Dictionary<string, string> strings = new Dictionary<string, string>
        {
            { "Outlook_ConvertedFromPlainText", "<!-- Converted from text/plain format -->" },
            { "TeamMail_ShareO", "Sharing invitation:" },
            { "TeamMail_ShareCalendar", "Calendar sharing invitation:" },
            { "TeamMail_ShareContacts", "Contacts sharing invitation:" },
            { "TeamMail_4Team", "Team folder sharing:" },
        };

        public static Res Instance
        {
            get { return instance; }
        }

        /// <summary>The text of a resource; the key itself when there is none.</summary>
        public string GetString(string key)
        {
            string value;
            return strings.TryGetValue(key, out value) ? value : key;
        }

        public Color BitmapTransparentColor
        {
            get { return Color.Magenta; }
        }

        public string EmailResponderOutlookTemplateFolderName
        {
            get { return "Email Responder Templates"; }
        }

        public string FreebusyOutlookTemplateFolderName
        {
            get { return "Freebusy Templates"; }
        }
    }
}
