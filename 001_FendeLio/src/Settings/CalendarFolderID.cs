using System;
using System.Xml;

namespace FendeLio.Settings
{
    /// <summary>One Outlook calendar folder watched for the FromCalendar status.</summary>
    public class CalendarFolderID : IXmlSerializable
    {
        public CalendarFolderID(string profileName, bool isDefault, string folderPath, string entryID, string storeID) { throw new NotImplementedException(); }
        public CalendarFolderID(XmlReader reader) { throw new NotImplementedException(); }

        public string ProfileName { get { throw new NotImplementedException(); } }
        public bool IsDefault { get { throw new NotImplementedException(); } }
        public string FolderPath { get { throw new NotImplementedException(); } }
        public string EntryID { get { throw new NotImplementedException(); } }
        public string StoreID { get { throw new NotImplementedException(); } }
        public bool IsEqual(CalendarFolderID other) { throw new NotImplementedException(); }
        public void WriteToXml(XmlWriter writer) { throw new NotImplementedException(); }
    }
}
