/*
 * Adds a calendar selection button to the status grid control and keeps the user's calendar choice
 * for the current Outlook profile. The first click seeds a pending list from the saved settings
 * entries of this profile, then opens a folder picker through a Redemption session preselected
 * with that list, or with the default calendar when the list is empty. A non-empty pick replaces
 * the pending list. CalendarFoldersID_IsDirty compares the pending list with the saved entries of
 * this profile, and CalendarFoldersID_UpdateSettings writes the pending list together with the
 * other profiles' entries back to the settings. Nothing is compared or saved until the picker has
 * been opened.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;

using FendeLio;
using FendeLio.Application;
using FendeLio.Gui;
using FendeLio.Statuses;
using FendeLio.Settings;

using Redemption;
using System.Diagnostics.CodeAnalysis;

using CoreGlobals = FendeLio.Globals;
using CoreUtils = FendeLio.ERUtils;

namespace ERService.Gui.Internal
{
	public class CtlManageStatusCal : CtlManageStatusStd
	{
		private const string dbgMODULENAME = "CtlManageStatusCal";

		/// <summary>
		/// Cached profile name; an empty string stands for no profile.
		/// </summary>
		private string m_sOutlookProfileName;
		/// <summary>
		/// Pending calendar choice for this profile; it stays null until the picker is first
		/// opened.
		/// </summary>
		private List<FendeLio.Settings.CalendarFolderID> m_lstCalendarFolderID;

		private System.ComponentModel.IContainer components;
		private Button btnSelectCalendars;

		public CtlManageStatusCal()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
		}

		/// <summary>
		/// Asked once; a null answer is cached as an empty string, so the lookup is not retried.
		/// </summary>
		private string OutlookProfileName
		{
			get
			{
				if (this.m_sOutlookProfileName == null)
				{
					this.m_sOutlookProfileName = ServiceApp.Instance.GetOutlookProfileName();
					if (this.m_sOutlookProfileName == null)
						this.m_sOutlookProfileName = "";
				}

				return this.m_sOutlookProfileName;
			}
		}

		private void btnSelectCalendars_Click(object sender, EventArgs ea)
		{
			// The picker may select several folders, allows appointment folders only and hides
			// deleted items.
			PickFolder4Team.EPickFolderFlags ePickFolderFlags = PickFolder4Team.EPickFolderFlags.pffAllowAppointments | PickFolder4Team.EPickFolderFlags.pffRestrictAppointments | PickFolder4Team.EPickFolderFlags.pffMultiSelect | PickFolder4Team.EPickFolderFlags.pffDontAllowDeletedItems;

			RDOSession rdoSession = null;

			try
			{
				// For Outlook version 14 and earlier, IMAP stores are also unwrapped in the
				// picker.
				if (CoreUtils.OutlookVersion <= 14)
					ePickFolderFlags |= PickFolder4Team.EPickFolderFlags.pffUnwrapIMAPStores;
				
				// With no profile the picker is not shown; the finally block still runs, with no
				// session to release.
				if (string.IsNullOrEmpty(this.OutlookProfileName))
					return;

				// Build m_lstCalendarFolderID in case it does not exist
				if (this.m_lstCalendarFolderID == null)
				{					
					// Only entries whose profile name matches this profile are copied into the
					// pending list.
					List<CalendarFolderID> lstDefaultCalendarFolderID = FendeLioApp.Instance.Settings.CalendarFoldersID.Value;
					this.m_lstCalendarFolderID = new List<CalendarFolderID>();
					foreach (CalendarFolderID calendarFolderID in lstDefaultCalendarFolderID)
						if (string.Compare(calendarFolderID.ProfileName, this.OutlookProfileName) == 0)
							this.m_lstCalendarFolderID.Add(new CalendarFolderID(this.OutlookProfileName, calendarFolderID.IsDefault, calendarFolderID.FolderPath, calendarFolderID.EntryID, calendarFolderID.StoreID));
				}

				rdoSession = new RDOSession();
				rdoSession.Logon(string.IsNullOrEmpty(this.OutlookProfileName) ? Type.Missing : (object) this.OutlookProfileName, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

				PickFolder4Team.FolderID defaultFolderID = null;
				try
				{
					// If the default calendar cannot be read, defaultFolderID stays null, so no
					// default is preselected and no picked folder is flagged as default.
					RDOFolder rdoFolderDefault = rdoSession.GetDefaultFolder(rdoDefaultFolders.olFolderCalendar);
					defaultFolderID = new PickFolder4Team.FolderID(rdoFolderDefault.EntryID, rdoFolderDefault.StoreID);
					CoreUtils.ReleaseCOM(rdoFolderDefault);
				}
				catch {}
				
				List<PickFolder4Team.FolderID> lstFolderID = new List<PickFolder4Team.FolderID>();
				foreach (CalendarFolderID calendarFolderID in this.m_lstCalendarFolderID)
					lstFolderID.Add(new PickFolder4Team.FolderID(calendarFolderID.EntryID, calendarFolderID.StoreID));
				
				// An empty saved choice makes the picker open with the default calendar selected.
				if (lstFolderID.Count == 0 && defaultFolderID != null)
					lstFolderID.Add(defaultFolderID);
				
				List<PickFolder4Team.FolderID> lstPickedFolderID = ServiceApp.Instance.PickFolderLib.PickFolders(rdoSession, lstFolderID, MSForm.Handle, ePickFolderFlags);
				
				// A null or empty result, such as from a cancelled picker, leaves the pending list
				// as it was.
				if (lstPickedFolderID != null)
					if (lstPickedFolderID.Count > 0)
					{
						List<CalendarFolderID> lstNewCalendarFolderID = new List<CalendarFolderID>();
						for (int i = 0; i < lstPickedFolderID.Count; i++)
						{
							PickFolder4Team.FolderID pickedFolderID = lstPickedFolderID[i];
							// A picked folder is the default only when both its EntryID and
							// StoreID match those of the default calendar.
							bool blIsDefault = defaultFolderID != null && defaultFolderID.EntryID == pickedFolderID.EntryID && defaultFolderID.StoreID == pickedFolderID.StoreID;
							lstNewCalendarFolderID.Add(new CalendarFolderID(this.OutlookProfileName, blIsDefault, pickedFolderID.FolderPath, pickedFolderID.EntryID, pickedFolderID.StoreID));
						}
						this.m_lstCalendarFolderID = lstNewCalendarFolderID;
					}
			}
			catch (Exception ex)
			{
				// Errors from the session, picker or settings are logged; the pending list keeps
				// whatever it held before.
				CoreGlobals.logError("DEBUG", ex);
			}
			finally
			{
				if (rdoSession != null) CoreUtils.ReleaseCOM(rdoSession);
			}

		}

		public bool CalendarFoldersID_IsDirty()
		{
			List<CalendarFolderID> lstCalendarFolderIDAllProfiles = null;
			return this.CalendarFoldersID_IsDirty(out lstCalendarFolderIDAllProfiles);
		}

		/// <summary>
		/// Also hands back the full saved list for all profiles so that
		/// CalendarFoldersID_UpdateSettings can rebuild it without reading the settings again.
		/// </summary>
		private bool CalendarFoldersID_IsDirty(out List<CalendarFolderID> lstCalendarFolderIDAllProfiles)
		{
			bool blIsDirty = false;
			
			lstCalendarFolderIDAllProfiles = null;
			// The picker was never opened, so there is nothing to save.
			if (this.m_lstCalendarFolderID == null) return false;
			
			//\\ Bug, for user select default calendar, then the list contains only default calendar, and will not update settings, and due to the root cause of the notification count be incorrect
			if (this.m_lstCalendarFolderID.Count == 1 && this.m_lstCalendarFolderID[0].IsDefault)
				this.m_lstCalendarFolderID.Clear();
			
			try
			{
				List<CalendarFolderID> lstCalendarFolderIDForThisProfile = new List<CalendarFolderID>();
				lstCalendarFolderIDAllProfiles = FendeLioApp.Instance.Settings.CalendarFoldersID.Value;
				foreach (CalendarFolderID calendarFolderID in lstCalendarFolderIDAllProfiles)
					if (string.Compare(this.OutlookProfileName, calendarFolderID.ProfileName) == 0)
						lstCalendarFolderIDForThisProfile.Add(calendarFolderID);

				// A different count is dirty at once; with equal counts every saved entry must
				// find an IsEqual match in the pending list, e.g. saved {A,B} and pending {B,C} is
				// dirty because A has no match.
				if (this.m_lstCalendarFolderID.Count != lstCalendarFolderIDForThisProfile.Count)
					blIsDirty = true;
				else
				{
					blIsDirty = false;
					foreach (CalendarFolderID i in lstCalendarFolderIDForThisProfile)
					{
						bool blFound = false;
						foreach (CalendarFolderID j in this.m_lstCalendarFolderID)
						{
							if (i.IsEqual(j))
							{
								blFound = true;
								break;
							}
						}
						if (!blFound)
						{
							blIsDirty = true;
							break;
						}						
					}
				}
				return blIsDirty;
			}
			catch (Exception ex)
			{
				CoreGlobals.logError("CtlManageStatusCal.CalendarFoldersID_IsDirty", ex);
				// On failure the out list may already hold the settings value, but false stops the
				// caller from writing.
				return false;
			}
		}

		public void CalendarFoldersID_UpdateSettings()
		{
			List<CalendarFolderID> lstCalendarFolderIDAllProfiles = null;
			if (this.CalendarFoldersID_IsDirty(out lstCalendarFolderIDAllProfiles))
			{
				try
				{
					// The pending entries go first, followed by every entry belonging to other
					// profiles unchanged, so only this profile's entries are replaced.
					List<CalendarFolderID> lstCalendarFolderIDNew = new List<CalendarFolderID>();                       
					foreach (CalendarFolderID calendarFolderID in this.m_lstCalendarFolderID)
						lstCalendarFolderIDNew.Add(calendarFolderID);

					foreach (CalendarFolderID calendarFolderID in lstCalendarFolderIDAllProfiles)
						if (string.Compare(this.OutlookProfileName, calendarFolderID.ProfileName) != 0)
							lstCalendarFolderIDNew.Add(calendarFolderID);

					// Assigning a new list to Value stores the change; any failure is logged and
					// the settings keep their old value.
					FendeLioApp.Instance.Settings.CalendarFoldersID.Value = lstCalendarFolderIDNew;                        
				}
				catch (Exception ex)
				{
					CoreGlobals.logError("CtlManageStatusCal.CalendarFoldersID_UpdateSettings", ex);
				}
			}
		}
		
		#region Windows Forms Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion

		/// <summary>
		/// Puts the button into the inherited button panel at child index 0 and wires its Click
		/// handler.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnSelectCalendars = new System.Windows.Forms.Button();
			this.pnlButtons.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlButtons
			// 
			this.pnlButtons.Controls.Add(this.btnSelectCalendars);
			this.pnlButtons.Controls.SetChildIndex(this.btnSelectCalendars, 0);
			// 
			// btnSelectCalendars
			// 
			this.btnSelectCalendars.Location = new System.Drawing.Point(253, 0);
			this.btnSelectCalendars.Name = "btnSelectCalendars";
			this.btnSelectCalendars.Size = new System.Drawing.Size(108, 26);
			this.btnSelectCalendars.TabIndex = 7;
			this.btnSelectCalendars.Text = "Select Calendars...";
			this.btnSelectCalendars.UseVisualStyleBackColor = true;
			this.btnSelectCalendars.Click += new System.EventHandler(this.btnSelectCalendars_Click);
			// 
			// CtlManageStatusCal
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.Name = "CtlManageStatusCal";
			this.pnlButtons.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
