/*
 * Reports an Outlook calendar busy state as a virtual status, evaluated by a timer every minute.
 * The constructor builds the folder list from the configured calendar folder IDs that match the
 * current Outlook profile, and falls back to the default calendar when none resolve. Starting the
 * timer attaches the folders, stopping it detaches them, and the item add, change and remove
 * handlers request an immediate run while the provider is enabled. Each run collects the
 * appointments that overlap the current minute in every folder and keeps the highest-ranked busy
 * status, or reports "error" when no folder can be read.
 */
using System;
using System.Collections.Generic;

using FendeLio;
using FendeLio.Statuses;
using FendeLio.AddinComm;
using FendeLio.Settings;

using COApp = Microsoft.Office.Interop.Outlook.Application;

namespace EROLAddin
{
	partial class CalendarStatusProvider : VirtualStatusProvider
	{
		/// <summary>
		/// The "g" format is the general date pattern with short time for the current culture,
		/// which is used in the Items filter text.
		/// </summary>
		private const string DATE_FORMAT = "g";

		#region Calendar support

		/// <summary>
		/// Keeps the IDs that identify a folder, plus its live folder and items objects and whether
		/// handlers are attached while the timer runs.
		/// </summary>
		private class CalendarFolder
		{
            public String EntryID;
            public String StoreID;
            public Microsoft.Office.Interop.Outlook.MAPIFolder oFolder;
            public Microsoft.Office.Interop.Outlook.Items oItems;
			public bool bHandlersAttached;

			public CalendarFolder(String EntryID, String StoreID)
			{
				this.EntryID = EntryID;
				this.StoreID = StoreID;
				this.oFolder = null;
				this.oItems = null;
				this.bHandlersAttached = false ;
			}
		}

		/// <summary>
		/// Entries are unique by EntryID and StoreID, and Folders_Add enforces this.
		/// </summary>
		List<CalendarFolder> m_lstFolder;

		public CalendarStatusProvider(AddinCommManager manager)
			: this(manager, null)
		{

		}

		/// <summary>
		/// The folders are resolved in the constructor, so the Outlook session and settings must
		/// already be available.
		/// </summary>
		protected CalendarStatusProvider(AddinCommManager manager, StatusStore statusStore)
			: base(EProviderType.Provider_TimerBased, 60000 /* 1 минута */, manager, statusStore)
		{
			InitFolders();
		}

		public override string UserFriendlyName
		{
			get { return "Calendar"; }
		}

		public override string VirtualStatusName
		{
			get { return "FromCalendar"; }
		}

		public override string Key
		{
			get { return "FromCalendar"; }
		}
		#endregion

		#region Calendar folder managment

		/// <summary>
		/// Shared by every folder; DetachFolders releases them and sets them to null.
		/// </summary>
		Microsoft.Office.Interop.Outlook.ItemsEvents_ItemAddEventHandler m_handlerAdd;
		Microsoft.Office.Interop.Outlook.ItemsEvents_ItemRemoveEventHandler m_handlerRemove;
		Microsoft.Office.Interop.Outlook.ItemsEvents_ItemChangeEventHandler m_handlerChange;

		/// <summary>
		/// Replaces m_lstFolder with a new list, so existing entries must be released before this
		/// is called again.
		/// </summary>
		private void InitFolders()
		{
			List<CalendarFolderID> ids = AddinApp.Instance.Settings.CalendarFoldersID.Value;
			string profileName = AddinApp.Instance.GetOutlookProfileName();

			m_lstFolder = new List<CalendarFolder>();

			if (!String.IsNullOrEmpty(profileName))
			{
				// The comparison is case-sensitive; when the profile name is empty no configured
				// folder is used.
				foreach (CalendarFolderID id in ids)
				{
					// skip if from other profile
					if (String.Compare(id.ProfileName, profileName) != 0)
						continue;

                    Microsoft.Office.Interop.Outlook.MAPIFolder folder = null;
					try
					{
						// The IDs of the folder that was resolved are stored, which can differ
						// from the configured ones after a default or path fallback.
						folder = GetCalendarFolderFromID(id);
						if (folder != null)
							Folders_Add(folder.EntryID, folder.StoreID);
					}
					catch { }
					finally
					{
						if (folder != null)
							ERUtils.ReleaseCOM(folder);
					}
				}
			}
			

			// Covers an empty profile name, an empty configuration, and configured folders that
			// all failed to resolve.
			if (m_lstFolder.Count == 0)
			{
				Folders_AddDefault();
			}
		}

		/// <summary>
		/// When enabled, the timer is stopped, the list is rebuilt, and the timer is restarted with
		/// an immediate run; when disabled, the folders are released directly before the rebuild.
		/// </summary>
		public void ReloadFolders()
		{
			bool isEnabled = this.Enabled;

			if (isEnabled)
				StopTimer();
			else
				Folders_DisposeAll();

			InitFolders();

			if (isEnabled)
			{
				StartTimer();
				ExecNow();
			}
		}

		/// <summary>
		/// Tries the stored IDs, then the default calendar if the entry is marked default, then the
		/// folder path, and swallows errors at each step; a folder is rejected unless its default
		/// item type is appointment.
		/// </summary>
		private static Microsoft.Office.Interop.Outlook.MAPIFolder GetCalendarFolderFromID(CalendarFolderID id)
		{
			Microsoft.Office.Interop.Outlook.MAPIFolder folder = null;

			try
			{
			    folder = AddinApp.Instance.OSession.GetFolderFromID(id.EntryID, id.StoreID);
			}
			catch { }

			if (folder == null && id.IsDefault)
			{
				try
				{
                    folder = AddinApp.Instance.OSession.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderCalendar);
				}
				catch { }
			}

			if (folder == null && !String.IsNullOrEmpty(id.FolderPath))
			{
				try
				{
					folder = GetFolderFromPath(id.FolderPath);
				}
				catch { }
			}

			if (folder != null)
			{
				try
				{
					if (folder.DefaultItemType != Microsoft.Office.Interop.Outlook.OlItemType.olAppointmentItem)
					{
						ERUtils.ReleaseCOM(folder);
						folder = null;
					}
				}
				catch { }
			}

			return folder;
		}

		/// <summary>
		/// Resolves the path through the Redemption session, then reopens the folder by its IDs so
		/// the caller gets an Outlook MAPIFolder; the Redemption folder is always released.
		/// </summary>
		private static Microsoft.Office.Interop.Outlook.MAPIFolder GetFolderFromPath(string sPath)
		{
            Microsoft.Office.Interop.Outlook.MAPIFolder folder = null;

			Redemption.RDOFolder rdoFolder = null;
			try
			{
				rdoFolder = AddinApp.Instance.RdoSession.GetFolderFromPath(sPath);
				if(rdoFolder != null)
					folder = AddinApp.Instance.OSession.GetFolderFromID(rdoFolder.EntryID, rdoFolder.StoreID);
			}
			catch { }
			finally 
			{
				if (rdoFolder != null)
					ERUtils.ReleaseCOM(rdoFolder);
			}

			return folder;
		}

		private int Folders_Count
		{
			get { return this.m_lstFolder.Count; }
		}

		/// <summary>
		/// Returns -1 for an empty ID, or the existing index for a duplicate, or else the index of
		/// the new entry.
		/// </summary>
		private int Folders_Add(String sEntryID, String sStoreID)
		{
			if (String.IsNullOrEmpty(sEntryID) || String.IsNullOrEmpty(sStoreID))
			{
				m_log.Assert(false, "EntryID && StoreID");
				return -1;
			}

			int i = Folders_Find(sEntryID, sStoreID);
			if (i != -1)
				return i;

			m_lstFolder.Add( new CalendarFolder(sEntryID, sStoreID) );

			return this.m_lstFolder.Count - 1;
		}

		/// <summary>
		/// Returns the index of the default calendar entry, or -1 if it could not be read.
		/// </summary>
		private int Folders_AddDefault()
		{
			int i = -1;

            Microsoft.Office.Interop.Outlook.MAPIFolder oInboxFolder = null;
            Microsoft.Office.Interop.Outlook.Folders oInboxFolders = null;
            Microsoft.Office.Interop.Outlook.MAPIFolder oRootFolder = null;

			try
			{
                oInboxFolder = AddinApp.Instance.OSession.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderCalendar);
				i = Folders_Add(oInboxFolder.EntryID, oInboxFolder.StoreID);
			}
			catch (Exception e)
			{
				this.m_log.Warn("Exception while reading default folder", e);
			}
			finally
			{
				ERUtils.ReleaseCOM(oInboxFolder);
				ERUtils.ReleaseCOM(oRootFolder);
				ERUtils.ReleaseCOM(oInboxFolders);
			}

			return i;
		}

		private int Folders_Find(String sEntryID, String sStoreID)
		{
            for (int i = 0; i < this.m_lstFolder.Count; i++)
			{
				CalendarFolder f = this.m_lstFolder[i];
                if (f.EntryID == sEntryID && f.StoreID == sStoreID)
					return i;
			}

			return -1;
		}

		/// <summary>
		/// Entries stay in the list with their IDs; only the live objects and handlers are
		/// released.
		/// </summary>
		private void Folders_DisposeAll()
		{
			for (int i = 0; i < this.m_lstFolder.Count; i++)
			{
				this.Folders_Dispose(i);
			}
		}

		/// <summary>
		/// Handlers are detached only if they were attached, and items are released before the
		/// folder.
		/// </summary>
		private void Folders_Dispose(int i)
		{
			CalendarFolder f = this.m_lstFolder[i];

			if (f.oItems != null && f.bHandlersAttached)
			{
				try
				{
					if (this.m_handlerAdd != null)
                        f.oItems.ItemAdd -= this.m_handlerAdd;
					if (this.m_handlerRemove != null)
                        f.oItems.ItemChange -= this.m_handlerChange;
					if (this.m_handlerRemove != null)
                        f.oItems.ItemRemove -= m_handlerRemove;
				}
				catch (Exception e)
				{
					this.m_log.Warn("Exception while detaching events from Calendar: " + e.Message, e);
				}

				f.bHandlersAttached = false;
			}

			if (f.oItems != null)
			{
				ERUtils.ReleaseCOM(f.oItems);
				f.oItems = null;
			}

			if (f.oFolder != null)
			{
				ERUtils.ReleaseCOM(f.oFolder);
				f.oFolder = null;
			}
		}

		/// <summary>
		/// Releases every folder's live objects, then the shared handler delegates.
		/// </summary>
		private void DetachFolders()
		{
			this.Folders_DisposeAll();

			if (this.m_handlerAdd != null)
			{
				ERUtils.ReleaseCOM(this.m_handlerAdd);
				this.m_handlerAdd = null;
			}

			if (this.m_handlerChange != null)
			{
				ERUtils.ReleaseCOM(this.m_handlerChange);
				this.m_handlerChange = null;
			}

			if (this.m_handlerRemove != null)
			{
				ERUtils.ReleaseCOM(this.m_handlerRemove);
				this.m_handlerRemove = null;
			}
		}
		#endregion

		/// <summary>
		/// Folder objects and item handlers are live only while the timer runs.
		/// </summary>
		protected override void OnStartTimer()
		{
			this.AttachFolders();
		}

		protected override void OnStopTimer()
		{
			this.DetachFolders();
		}

		/// <summary>
		/// Uses the numeric values of Outlook's busy status, including working elsewhere.
		/// </summary>
		enum OlBusyStatus2013
		{
			olFree = 0,
			olTentative = 1,
			olBusy = 2,
			olOutOfOffice = 3,
			olWorkingElsewhere = 4
		}

		/// <summary>
		/// Ranks Free 0, Working Elsewhere 1, Tentative 2, Busy 3 and Out Of Office 4, and any
		/// other value -1, then returns the difference; for example, Busy against Tentative gives 3
		/// - 2 = 1.
		/// </summary>
		private static int CompareBusyStatus(OlBusyStatus2013 e1, OlBusyStatus2013 e2)
		{
			int p1 = 0;
			int p2 = 0;

			for (int i = 0; i < 2; i++)
			{
				int p = -1;

				switch (i == 0 ? e1 : e2)
				{
					case OlBusyStatus2013.olFree: p = 0; break;
					case OlBusyStatus2013.olWorkingElsewhere: p = 1; break;
					case OlBusyStatus2013.olTentative: p = 2; break;
					case OlBusyStatus2013.olBusy: p = 3; break;
					case OlBusyStatus2013.olOutOfOffice: p = 4; break;
				}

				if (i == 0)
					p1 = p;
				else
					p2 = p;
			}

			return p1 - p2;
		}

		/// <summary>
		/// Returns null only when no folder produced a state, for example when every folder failed.
		/// </summary>
		private OlBusyStatus2013? GetCalendarState()
		{
			OlBusyStatus2013? e;
			e = null;

			DateTime now = DateTime.Now;

			for (int i = 0; i < m_lstFolder.Count; i++)
			{
				CalendarFolder f = m_lstFolder[i];

				OlBusyStatus2013? s = null;

				// An attached folder reuses its live items; otherwise the folder is opened just
				// for this read and released afterwards.
				if (f.oItems != null)
				{
					s = this.GetCalendarState(f.oItems, now);
				}
				else
				{
                    Microsoft.Office.Interop.Outlook.MAPIFolder oFolder = null;
                    Microsoft.Office.Interop.Outlook.Items oItems = null;
					try
					{
						oFolder = AddinApp.Instance.OSession.GetFolderFromID(
							f.EntryID,
							f.StoreID);
						oItems = oFolder.Items;

						s = this.GetCalendarState(oItems, now);
					}
					catch (Exception ex)
					{
						this.m_log.Warn("", ex);
					}
					finally
					{
						ERUtils.ReleaseCOM(oItems);
						ERUtils.ReleaseCOM(oFolder);
					}
				}

				// compare s to e
				if (s.HasValue)
				{
					// Keeps the higher-ranked status across folders, so Busy in one calendar
					// outranks Free in another.
					if (!e.HasValue || CompareBusyStatus(e.Value, s.Value) < 0)
						e = s;
				}
			}

			return e;
		}

		static String m_sFilterFormat;

		/// <summary>
		/// Doubled braces survive formatting, so the stored format becomes [Start] &lt; "{0:g}" And
		/// [End] &gt; "{1:g}".
		/// </summary>
		static CalendarStatusProvider()
		{
			CalendarStatusProvider.m_sFilterFormat = String.Format(
				"[Start] < \"{{0:{0}}}\" And [End] > \"{{1:{0}}}\"", DATE_FORMAT);
		}

		/// <summary>
		/// Returns olFree when no appointment matches, the highest-ranked busy status of the
		/// matches, or null if the search throws.
		/// </summary>
		private OlBusyStatus2013? GetCalendarState(Microsoft.Office.Interop.Outlook.Items oItems, DateTime dtNow)
		{
            Microsoft.Office.Interop.Outlook.AppointmentItem oAppFind = null;

			OlBusyStatus2013? SRet = OlBusyStatus2013.olFree;
			OlBusyStatus2013 S2 = OlBusyStatus2013.olFree;

			// Seconds are dropped: at 14:37:25 the bounds become 14:37 and 14:38, matching
			// appointments that start before 14:38 and end after 14:37.
			DateTime standardRate = dtNow.Date.Add(new TimeSpan(dtNow.Hour, dtNow.Minute, 0));
			DateTime nextRate = standardRate.AddMinutes(1);
			String sFilter = String.Format(
				m_sFilterFormat,
				nextRate, standardRate);

			try
			{
				// The items are sorted by [Start] before IncludeRecurrences is set, so that
				// recurring appointments are expanded into occurrences.
				oItems.Sort("[Start]", false);
				oItems.IncludeRecurrences = true;


				this.m_log.DebugFormat("Searching for appointmets by filter={0}", sFilter);
				oAppFind = oItems.Find(sFilter) as Microsoft.Office.Interop.Outlook.AppointmentItem;
				while (oAppFind != null)
				{
					// process oAppFind
					S2 = (OlBusyStatus2013)oAppFind.BusyStatus;
					if (CompareBusyStatus(SRet.Value, S2) < 0)
						SRet = S2;

					// Each match is released before the next is fetched; the finally block
					// releases whichever item was still held when an exception occurred.
					ERUtils.ReleaseCOM(oAppFind);
					oAppFind = oItems.FindNext() as Microsoft.Office.Interop.Outlook.AppointmentItem;
				}
			}
			catch (Exception ex)
			{
				SRet = null;
				this.m_log.Warn("Exception while filtering calendar items: " + ex.Message, ex);
			}
			finally
			{
				ERUtils.ReleaseCOM(oAppFind);
				oAppFind = null;
			}

			return SRet;
		}

		protected override CurrentStatusInfo GetCurrentStatusInfoSTA()
		{
			CurrentStatusInfo info = new CurrentStatusInfo();

			// QnD: calendar status info
			OlBusyStatus2013? status = this.GetCalendarState();
			// A null state, when no folder could be read, is reported under the name "error".
			if (status == null || !status.HasValue)
			{
				info.Name = "error";
				return info;
			}

			switch (status.Value)
			{
				case OlBusyStatus2013.olFree:
					info.Name = "Free";
					break;

				case OlBusyStatus2013.olWorkingElsewhere:
					info.Name = "Working Elsewhere";
					break;

				case OlBusyStatus2013.olTentative:
					info.Name = "Tentative";
					break;

				case OlBusyStatus2013.olBusy:
					info.Name = "Busy";
					break;

				case OlBusyStatus2013.olOutOfOffice:
					info.Name = "Out Of Office";
					break;

				default:
					info.Name = "error";
					break;
			}

			return info;
		}

		#region Handlers
		/// <summary>
		/// Each handler requests an immediate evaluation, but only while the provider is enabled.
		/// </summary>
		private void OnItemAdd(Object item)
		{
			if (!this.Enabled)
			{
				this.m_log.Debug("OnItemAdd() - Calendar status provider is NOT running");
				return;
			}

			this.m_log.Debug("OnItemAdd() - triggering calendar status refresh");
			this.ExecNow();
		}

		private void OnItemChange(Object item)
		{
			if (!this.Enabled)
			{
				this.m_log.Debug("OnItemChange() - Calendar status provider is NOT running. Might be a bug");
				return;
			}

			this.m_log.Debug("OnItemChange() - triggering calendar status refresh");
			this.ExecNow();
		}

		private void OnItemRemove()
		{
			if (!this.Enabled)
			{
				this.m_log.Debug("OnItemRemove() - Calendar status provider is NOT running");
				return;
			}

			this.m_log.Debug("OnItemRemove() - triggering calendar status refresh");
			this.ExecNow();
		}
		#endregion
	}
}
