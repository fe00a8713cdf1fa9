using System;
using MainData.Enums;

namespace MainData.Classes
{
    /// <summary>
    /// A notice the tray shows: the product, its date (expiry or reminder), the page to open.
    /// </summary>
    public class NotifyObject
    {
        public NotifyObject(string name, DateTime date, string link, NotificationType type)
        {
            Name = name;
            Date = date;
            Link = link;
            Type = type;
        }

        public NotifyObject(string name, string link) : this(name, DateTime.MinValue, link, NotificationType.Update)
        {
        }

        public string Name { get; private set; }
        public DateTime Date { get; private set; }
        public string Link { get; private set; }
        public NotificationType Type { get; private set; }
    }
}
