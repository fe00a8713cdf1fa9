/*
 * Holds the identity of one calendar folder: its profile, default flag, path, entry ID and store
 * ID, none of which change after construction. It is read from and written to a "calendarfolder"
 * XML element whose attributes mirror the fields.
 */
using System;
using System.Xml;

namespace FendeLio.Settings
{
    /// <summary>One Outlook calendar folder watched for the FromCalendar status.</summary>
    public class CalendarFolderID : IXmlSerializable
    {
        private readonly string profileName, folderPath, entryID, storeID;
        private readonly bool isDefault;

        public CalendarFolderID(string profileName, bool isDefault, string folderPath, string entryID, string storeID)
        {
            this.profileName = profileName;
            this.isDefault = isDefault;
            this.folderPath = folderPath;
            this.entryID = entryID;
            this.storeID = storeID;
        }

        public CalendarFolderID(XmlReader reader)
        {
            ERUtils.XmlVerifyCurrentElement(reader, "calendarfolder");
            profileName = reader.GetAttribute("profile");
            // Only the exact text "1" counts as true; a missing attribute or any other value reads
            // as false, matching the "1"/"0" that WriteToXml writes.
            isDefault = reader.GetAttribute("default") == "1";
            folderPath = reader.GetAttribute("path");
            entryID = reader.GetAttribute("entryid");
            storeID = reader.GetAttribute("storeid");
            ERUtils.XmlSkipElement(reader);
        }

        public string ProfileName { get { return profileName; } }
        public bool IsDefault { get { return isDefault; } }
        public string FolderPath { get { return folderPath; } }
        public string EntryID { get { return entryID; } }
        public string StoreID { get { return storeID; } }

        /// <summary>The same folder of the same profile.</summary>
        public bool IsEqual(CalendarFolderID other)
        {
            // The folder path is not compared, so two entries with the same profile, default flag
            // and IDs match even when their paths differ; a null other gives false.
            return other != null && profileName == other.profileName
                && isDefault == other.isDefault && entryID == other.entryID && storeID == other.storeID;
        }

        public void WriteToXml(XmlWriter writer)
        {
            writer.WriteStartElement("calendarfolder");
            // Null strings get no attribute, and GetAttribute then returns null for them, so nulls
            // survive a round trip.
            if (profileName != null) writer.WriteAttributeString("profile", profileName);
            writer.WriteAttributeString("default", isDefault ? "1" : "0");
            if (folderPath != null) writer.WriteAttributeString("path", folderPath);
            if (entryID != null) writer.WriteAttributeString("entryid", entryID);
            if (storeID != null) writer.WriteAttributeString("storeid", storeID);
            writer.WriteEndElement();
        }
    }
}
