using System;

namespace MainData.Classes
{
    /// <summary>
    /// One date on which an upgrade notice is due, and whether it was shown.
    /// </summary>
    public class Notification
    {
        public DateTime Date { get; set; }
        public bool Shown { get; set; }
    }
}
