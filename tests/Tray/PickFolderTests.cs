using System;
using System.Collections.Generic;
using System.Linq;
using PickFolder4Team;
using Redemption;
using Xunit;

namespace Tests.Tray
{
    /// <summary>"Select Calendars...": the native picker stand-in, confirmed unchanged, gives back the preselected folders.</summary>
    public class PickFolderTests
    {
        [Fact]
        public void PickerReturnsThePreselectedFolders()
        {
            RDOSession session = new RDOSession();
            session.Logon(Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            RDOFolder cal = session.GetDefaultFolder(rdoDefaultFolders.olFolderCalendar);
            RDOFolder other = cal.Folders.Add("Team " + Guid.NewGuid().ToString("N"), rdoDefaultFolders.olFolderCalendar);
            RDOFolder third = cal.Folders.Add("Rooms " + Guid.NewGuid().ToString("N"), rdoDefaultFolders.olFolderCalendar);
            var flags = EPickFolderFlags.pffAllowAppointments | EPickFolderFlags.pffRestrictAppointments | EPickFolderFlags.pffMultiSelect;

            PickFolderLibER lib = new PickFolderLibER("EmailResponder", "EN", "*_PickFolder4Team.ini", true);
            try
            {
                List<FolderID> picked = lib.PickFolders(session, new List<FolderID> { new FolderID(other.EntryID, other.StoreID), new FolderID(cal.EntryID, cal.StoreID), new FolderID(third.EntryID, third.StoreID) }, IntPtr.Zero, flags);
                Assert.Equal(new[] { other.EntryID, cal.EntryID, third.EntryID }, picked.Select(f => f.EntryID));
                Assert.All(picked, f => Assert.Equal(cal.StoreID, f.StoreID));
                Assert.Empty(lib.PickFolders(session, new List<FolderID>(), IntPtr.Zero, flags));

                Assert.Equal(other.EntryID, lib.PickFolder(session, other, IntPtr.Zero, flags).EntryID);
                other.Delete();
                Assert.Equal(new[] { cal.EntryID }, lib.PickFolders(session, new List<RDOFolder> { cal, other }, IntPtr.Zero, flags).Select(f => f.EntryID));
            }
            finally { lib.DoneLib(); }
        }
    }
}
