/*
 * Shows a wizard page that lists the schedules of a shared StatusScheduleList and lets the user
 * add, edit, reorder and remove them or open a status template. The list view mirrors the schedule
 * list row by row: a row's Tag holds only a schedule ID, and its position is expected to equal
 * that schedule's index in the list, which the move and remove handlers check and repair by
 * refilling the whole view. Row icons come from each schedule's next upcoming interval and
 * conflict, and button states are recomputed after every selection change or edit. Init runs on
 * every page entry, and two nested controls keep the move buttons from taking focus and pin the
 * width of the first list column.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;

using FendeLio;
using FendeLio.Schedules;
using FendeLio.Statuses;
using FendeLio.Application;
using FendeLio.Settings;
using FendeLio.AddinComm;
using FendeLio.AddinComm.Messages;
using FendeLio.Gui;

namespace ERService
{
	/// <summary>
	/// Wizard page bound to the StatusScheduleList passed in; add, move and remove act on that list
	/// object itself, not on a copy held by the page.
	/// </summary>
	class WizardPageEditSchedules : WizardPage_
	{
		//
		//	Message codes
		//
		private const string dbgMODULENAME = "FormEditSchedules_Page";

		//
		//  Members
		//
		private readonly int IMAGE_INDEX_SCHEDULE_OK;
		/// <summary>
		/// These indexes are set once in the constructor from the order in which icons are added,
		/// so they match only the image list attached to lvSchedules there.
		/// </summary>
		private readonly int IMAGE_INDEX_SCHEDULE_CONFLICT;
		private readonly int IMAGE_INDEX_SCHEDULE_FULLCONFLICT;
		private readonly int IMAGE_INDEX_SCHEDULE_DONE;

		//
		//  Constructor-Destructor
		//

		// ---------------------------------------------------------------------------
		public WizardPageEditSchedules(FormWizard_ wizard, string key, bool DisableAddBtn, StatusScheduleList lstSchedules)
			: base(wizard, key)
		{
			// Stored by reference, so every change made on this page is visible to the caller's
			// list.
			m_lstSchedules = lstSchedules;
			m_bDisableAddBtn = DisableAddBtn;

			// -1 means no wizard schedule yet; RefreshButtons only protects IDs above zero, so the
			// Remove guard is off until a real ID is set.
			m_nWizardScheduleID = -1;

			// Controls must exist before localization and the image list setup below touch them.
			InitializeComponent();

			//
			//  Language
			//
			FendeLio.Globals.Lang.LocalizeForm(this);

			//
			//  Statuses
			//
			ImageList ils = new ImageList();
			// 24x24 icons with 32-bit color; each index field is captured as Count - 1 right after
			// its Add, so the four values come out as 0, 1, 2 and 3 in this order.
			ils.ImageSize = new Size(24, 24);
			ils.ColorDepth = ColorDepth.Depth32Bit;
			{
				ils.Images.Add(Properties.Resources.icoScheduleOK);
				IMAGE_INDEX_SCHEDULE_OK = ils.Images.Count - 1;

				ils.Images.Add(Properties.Resources.icoScheduleConflict);
				IMAGE_INDEX_SCHEDULE_CONFLICT = ils.Images.Count - 1;

				ils.Images.Add(Properties.Resources.icoScheduleFullConflict);
				IMAGE_INDEX_SCHEDULE_FULLCONFLICT = ils.Images.Count - 1;

				ils.Images.Add(Properties.Resources.icoScheduleDone);
				IMAGE_INDEX_SCHEDULE_DONE = ils.Images.Count - 1;
			}
			// Assigning the list here lets RefreshItemConflicts pick icons by the index fields
			// above.
			lvSchedules.SmallImageList = ils;

			//
			//  List
			//
			lvSchedules.ShowItemToolTips = true;
		}
		// ---------------------------------------------------------------------------
		#region Properties

		// ---------------------------------------------------------------------------
		public int WizardScheduleID
		{
			// Set before the page is entered: the first refill selects this schedule's row, draws
			// it bold, and RefreshButtons disables Remove while it is selected.
			get { return m_nWizardScheduleID; }
			set { m_nWizardScheduleID = value; }
		}
		// ---------------------------------------------------------------------------
		#endregion

		//
		//  UI
		//
		#region UI
		//	---------------------------------------------------------------------------
		private void Init()
		{
			// Runs on every page entry, so rows and columns are cleared first to avoid duplicates
			// from earlier visits.
			lvSchedules.Items.Clear();

			lvSchedules.Columns.Clear();
			// Header texts come from the hidden comma-separated lblColumns text, so localization
			// can change them; part 0 is a single space that trims to empty, giving the icon
			// column no title.
			lvSchedules.Columns.Add(COLKEY_ICON, lblColumns_Item(0), 32);
			lvSchedules.Columns.Add(COLKEY_STATUS, lblColumns_Item(1), 122);
			// The pattern column fills what is left after the 32 and 122 pixel columns and a
			// vertical scrollbar; e.g. a client width of 580 and a 17-pixel scrollbar give 580 -
			// 32 - 122 - 17 = 409 pixels.
			lvSchedules.Columns.Add(COLKEY_RECURRENCE_PATTERN, lblColumns_Item(2), lvSchedules.ClientRectangle.Width - lvSchedules.Columns[0].Width - lvSchedules.Columns[1].Width - SystemInformation.VerticalScrollBarWidth);

			// The refill also calls RefreshButtons, so button states are correct as soon as the
			// page shows.
			lvSchedules_RefillList();

			//
			//  Menu
			//
			mnuEditTemplate.Items.Clear();
		}
		//	---------------------------------------------------------------------------
		private void lvSchedules_RefillList()
		{
			// nScrollToIndex starts at 0, so when no remembered ID is found the first row is
			// selected.
			int nScrollToID = -1;
			int nScrollToIndex = 0;

			//
			//  Keep position (just roughly)
			//
			lvSchedules.Sorting = SortOrder.None;
			// An empty view means the first fill after Init, where the wizard schedule is the
			// target; otherwise the ID of the currently selected row is kept across the refill.
			if (lvSchedules.Items.Count == 0)
			{
				nScrollToID = m_nWizardScheduleID;
			}
			else if (lvSchedules.SelectedItems.Count > 0)
			{
				nScrollToID = lvSchedules_ItemScheduleID(lvSchedules.SelectedItems[0]);
			}

			//
			//  List
			//
			lvSchedules.Items.Clear();

			// Rows are appended in list order, which sets up the rule that a row's position equals
			// its schedule's list index.
			for (int i = 0; i < m_lstSchedules.Count; ++i)
			{
				lvSchedules_AddItem(m_lstSchedules[i]);
			}

			//
			//  Keep position
			//
			if (nScrollToID >= 0)
			{
				// Searching from the end means a duplicated ID would resolve to its last row.
				for (int i = lvSchedules.Items.Count - 1; i >= 0; --i)
				{
					if (nScrollToID == lvSchedules_ItemScheduleID(lvSchedules.Items[i]))
					{
						nScrollToIndex = i;
						break;
					}
				}
			}
			// Guards the empty list, where index 0 is out of range and nothing gets selected.
			if (nScrollToIndex >= 0 && nScrollToIndex < lvSchedules.Items.Count)
			{
				ListViewItem lvItem = lvSchedules.Items[nScrollToIndex];
				lvItem.Selected = true;
				lvItem.EnsureVisible();
			}

			//
			//  Buttons
			//
			RefreshButtons();
		}
		//	---------------------------------------------------------------------------
		private int lvSchedules_ItemScheduleID(ListViewItem lvItem)
		{
			// Returns -1 when the Tag cannot be unboxed as an int, e.g. a null Tag, logging the
			// exception instead of letting it escape.
			int nID = -1;
			try
			{
				nID = (int)(lvItem.Tag);
			}
			catch (Exception e)
			{
				Globals.logError(dbgMODULENAME + ".lvSchedules_ItemScheduleID", e);
			}
			return nID;
		}
		//	---------------------------------------------------------------------------
		private ListViewItem lvSchedules_AddItem(StatusSchedule oSchedule)
		{
			ListViewItem lvItem;

			//
			//  Init
			//
			lvItem = lvSchedules.Items.Add("");
			// Two empty subitems give the row three cells for the three columns, so RefreshItem
			// can write SubItems[1] and [2].
			lvItem.SubItems.Add("");
			lvItem.SubItems.Add("");

			//
			//  Update
			//
			lvItem.Tag = oSchedule.ID;
			lvSchedules_RefreshItem(lvItem);
			return lvItem;
		}
		//	---------------------------------------------------------------------------
		private ListViewItem lvSchedules_InsertItem(StatusSchedule oSchedule)
		{
			ListViewItem lvItem;

			//
			//  Init
			//
			lvItem = lvSchedules.Items.Insert(0, "");
			lvItem.SubItems.Add("");
			lvItem.SubItems.Add("");

			//
			//  Update
			//
			lvItem.Tag = oSchedule.ID;
			// Passing false skips the single-row icon update, since the full conflict refresh
			// below recomputes every row anyway.
			lvSchedules_RefreshItem(lvItem, false);

			lvSchedules_RefreshConflicts(); // This is only necessary, because intervals/conflicts
			//  of other schedules can change too.

			return lvItem;
		}
		//	---------------------------------------------------------------------------
		private void lvSchedules_RefreshItem(ListViewItem lvItem)
		{
			// Default form used for a plain redraw: texts, icon, bold font and color.
			lvSchedules_RefreshItem(lvItem, true);
		}
		//	---------------------------------------------------------------------------
		private void lvSchedules_RefreshItem(ListViewItem lvItem, bool bRefreshConflictIcon)
		{
			string sStatus = null;

			try
			{
				// Any exception in this block, such as one from an ID that no longer resolves, is
				// logged and leaves the rest of the row as it was.
				StatusSchedule oSchedule = m_lstSchedules.FindByID((int)(lvItem.Tag));

				//	Status
				sStatus = oSchedule.StatusCaption;
				// The caption falls back in steps: the schedule's own caption, then a localized
				// short label for the two special status names, then the caption of the root
				// status found by name, and last the raw status name.
				if (string.IsNullOrEmpty(sStatus))
				{
					switch (oSchedule.StatusName)
					{
						case "FromCalendar":
							sStatus = lblFromCalendar_ShortCaption.Text;
							break;
						case "FromSkype":
							sStatus = lblFromSkype_ShortCaption.Text;
							break;
						default:
							StatusItem oStatus = FendeLioApp.Instance.Statuses.FindRootItem(oSchedule.StatusName, true);
							sStatus = oStatus == null ? oSchedule.StatusName : oStatus.Caption;
							break;
					}
				}

				//	lblColumns_Item
				lvItem.SubItems[0].Text = "";
				lvItem.SubItems[1].Text = sStatus;
				lvItem.SubItems[2].Text = oSchedule.RecurrencePattern.ToStringEx(false);

				//	IMAGES
				if (bRefreshConflictIcon)
				{
					lvSchedules_RefreshItemConflicts(lvItem, oSchedule);
				}

				//	BOLD
				if (oSchedule.ID == m_nWizardScheduleID)
				{
					// The bold face is taken from the hidden lblBoldFont label rather than built
					// here.
					lvItem.Font = lblBoldFont.Font;
				}

				//	DONE ITEMS
				if (lvItem.ImageIndex == IMAGE_INDEX_SCHEDULE_DONE)
				{
					// Graying follows the current ImageIndex, so it reflects a fresh Done state
					// only when bRefreshConflictIcon was true; otherwise the row's earlier icon
					// decides.
					lvItem.ForeColor = SystemColors.GrayText;
				}
				else
				{
					lvItem.ForeColor = lvSchedules.ForeColor;
				}
			}
			catch (Exception e)
			{
				Globals.logError(dbgMODULENAME + ".lvSchedules_RefreshItem", e);
			}
		}
		//	---------------------------------------------------------------------------
		private void lvSchedules_RefreshItemConflicts(ListViewItem lvItem)
		{
			// Wrapper for callers holding only a row: a schedule that cannot be found is logged as
			// an assertion and the row is left unchanged.
			StatusSchedule oSchedule = m_lstSchedules.FindByID((int)(lvItem.Tag));
			if (oSchedule == null)
			{
				Globals.logAssert(false, dbgMODULENAME + ".lvSchedules_RefreshItemConflicts", "oSchedule != null");
				return;
			}
			lvSchedules_RefreshItemConflicts(lvItem, oSchedule);
		}
		//	---------------------------------------------------------------------------
		private void lvSchedules_RefreshItemConflicts(ListViewItem lvItem, StatusSchedule oSchedule)
		{
			int i;

			//
			//  First call must be, because it rebuilds lists (if dirty)
			//
			DateTimeIntervalList lstN_Conflicts = oSchedule.BuildedConflicts;
			// Reference time for finding each schedule's next interval and next conflict.
			DateTime dtNow = DateTools.NowNoSeconds;

			DateTimeInterval
				iN_Conflict = null,
				iN_Interval = null;

			//	We depend on the list being rebuilt
			if (m_lstSchedules.Dirty)
			{
				// Brings BuildedIntervals and BuildedConflicts up to date before they are searched
				// below.
				m_lstSchedules.RebuildIntervals();
			}

			// A negative index means nothing was found after the reference time, which becomes
			// null here.
			i = oSchedule.BuildedConflicts.SortedFindAfter(dtNow, true);
			iN_Conflict = i < 0 ? null : oSchedule.BuildedConflicts[i];

			i = oSchedule.BuildedIntervals.SortedFindAfter(dtNow, true);
			iN_Interval = i < 0 ? null : oSchedule.BuildedIntervals[i];


			//
			//  Refresh
			//
			if (iN_Interval != null && iN_Conflict == null)
			{
				//	No conflict
				lvItem.ToolTipText = "";

				// Four states come from the next interval and next conflict: interval only gives
				// OK, both give Conflict, conflict only gives FullConflict, and neither gives
				// Done; e.g. when both lookups return -1 the row gets the Done icon and
				// RefreshItem grays it.
				lvItem.ImageIndex = IMAGE_INDEX_SCHEDULE_OK;
			}
			else if (iN_Interval != null && iN_Conflict != null)
			{
				//	Conflict
				lvItem.ToolTipText = string.Format(lblConflictTTFormat.Text, iN_Conflict.ToString());

				// The tooltip puts the next conflict's text into the localized format, e.g.
				// "Conflict: {0}" with the interval's ToString in place of {0}.
				lvItem.ImageIndex = IMAGE_INDEX_SCHEDULE_CONFLICT;
			}
			else if (iN_Interval == null && iN_Conflict != null)
			{
				//	Fully conflicted
				lvItem.ToolTipText = string.Format(lblConflictTTFormat.Text, iN_Conflict.ToString());

				lvItem.ImageIndex = IMAGE_INDEX_SCHEDULE_FULLCONFLICT;
			}
			else if ((iN_Interval == null) && (iN_Conflict == null))
			{
				//	Done
				lvItem.ToolTipText = "";

				lvItem.ImageIndex = IMAGE_INDEX_SCHEDULE_DONE;
			}
			else
			{
				Globals.logAssert(
					iN_Interval == null && iN_Conflict == null, 
					dbgMODULENAME + ".lvSchedules_RefreshItemConflicts", "156"); // Should not happen
			}
		}
		//	---------------------------------------------------------------------------
		private void lvSchedules_RefreshConflicts()
		{
			// Walks every row and recomputes its icon; if any row's ID has vanished from the list
			// the whole view is refilled instead and the walk stops, since the refill redraws all
			// rows with their icons.
			for (int i = 0; i < lvSchedules.Items.Count; ++i)
			{
				ListViewItem lvItem = lvSchedules.Items[i];
				StatusSchedule oSchedule = m_lstSchedules.FindByID((int)lvItem.Tag);
				if (oSchedule == null)
				{
					lvSchedules_RefillList();
					return;
				}
				lvSchedules_RefreshItemConflicts(lvItem, oSchedule);
			}
		}
		//	---------------------------------------------------------------------------
		private void RefreshButtons()
		{
			try
			{
				ListView.SelectedListViewItemCollection lvItems = lvSchedules.SelectedItems;

				//	Params
				int nCount = lvSchedules.Items.Count;
				int nCountSel = lvItems.Count;
				// -1 when nothing is selected, which keeps both move buttons off.
				int nSelectedIndex = lvItems.Count == 0 ? -1 : lvItems[0].Index;

				//	Def status
				bool bIsDefSelected = false;
				// Only positive IDs are protected, matching the -1 the constructor sets for no
				// wizard schedule.
				if (m_nWizardScheduleID > 0)
				{
					for (int i = 0; i < nCountSel; ++i)
					{
						int nID = (int)lvItems[i].Tag;
						if (m_nWizardScheduleID == nID)
						{
							bIsDefSelected = true;
							break;
						}
					}
				}

				//	Buttons
				btnAdd.Enabled = !m_bDisableAddBtn;
				btnEdit.Enabled = (nCountSel == 1);
				btnRemove.Enabled = (nCountSel >= 1) && !bIsDefSelected;
				btnEditTemplate.Enabled = (nCountSel == 1);
				btnMoveDown.Enabled = (nCountSel == 1) && (nSelectedIndex < nCount - 1);
				btnMoveUp.Enabled = (nCountSel == 1) && (nSelectedIndex > 0);
			}
			catch (Exception e)
			{
				Globals.logError(dbgMODULENAME + ".RefreshButtons", e);
			}
		}
		//	---------------------------------------------------------------------------
		#endregion

		//
		//  Data
		//
		#region Data
		//	---------------------------------------------------------------------------
		private bool Apply(bool bShowError)
		{
			// Reports success without checking anything, so Next is never held on this page by it.
			return true;
		}
		//	---------------------------------------------------------------------------
		#endregion

		//
		//  WizardPage_ Overrides
		//
		#region WizardPage_ Overrides
		//	---------------------------------------------------------------------------
		public override void OnPageEnter()
		{
			// Rebuilds columns, rows and the template menu from the current list each time the
			// page is shown.
			Init();
		}
		//	---------------------------------------------------------------------------
		public override void OnPageLeave(ERService.EWizardPageLeave nReason)
		{
		}
		//	---------------------------------------------------------------------------
		/// <returns>TRUE: do not process elsewhere.
		/// FALSE: process elsewhere.</returns>
		public override bool OnWizardButtonClick(EWizardButton nBtn)
		{
			// false lets the wizard continue its default handling of the button; true tells it the
			// click is handled here.
			bool bRet = false;

			switch (nBtn)
			{
				case EWizardButton.wbBack:
					Apply(false);
					break;

				case EWizardButton.wbDebug:
					// The debug button fills a list of zero or one schedules with test data, and
					// otherwise shows the selected row's upcoming intervals and conflicts.
					if (m_lstSchedules.Count <= 1)
					{
						DebugAddSchedules();
					}
					else
					{
						DebugShowIntervals();
					}
					break;

				case EWizardButton.wbHelp:
					Globals.ShowContextHelp("View_Edit_schedules.htm");
					bRet = true;
					break;

				case EWizardButton.wbNext:
					// A failed Apply keeps the wizard on this page by reporting the click as
					// handled.
					if (!Apply(true))
					{
						bRet = true;
					}
					break;
			}

			return bRet;
		}
		//	---------------------------------------------------------------------------
		#endregion

		//
		//  UI Helpers
		//
		#region UI Helpers
		//	---------------------------------------------------------------------------
		private string lblColumns_Item(int i)
		{
			// Column i's header is the i-th comma-separated part of lblColumns, with "" when that
			// part is missing or blank.
			return GetSubString(lblColumns.Text, i, "");
		}
		//	---------------------------------------------------------------------------
		private string GetSubString(string sNames, int cDelims, string sNameDefault)
		{
			// Skips cDelims commas, then returns the trimmed text up to the next comma or the end,
			// or sNameDefault when that part is missing or blank; e.g. for "a, b ,c" with cDelims
			// 1, nStart becomes 2 and nEnd 5, giving "b", while cDelims 5 runs out of commas and
			// returns the default.
			int nStart = 0;
			string sName = null;

			for (; cDelims > 0; --cDelims)
			{
				nStart = sNames.IndexOf(',', nStart);
				if (nStart == -1)
				{
					break;
				}
				// Steps past the comma so the next search, and the part itself, start after it.
				nStart += 1;
			}

			if (nStart >= 0)
			{
				int nEnd = sNames.IndexOf(',', nStart);
				if (nEnd == -1)
				{
					nEnd = sNames.Length;
				}
				int nCount = nEnd - nStart;
				if (nCount > 0)
				{
					sName = sNames.Substring(nStart, nCount).Trim();
				}
			}

			if (!string.IsNullOrEmpty(sName))
			{
				return sName;
			}

			return sNameDefault;
		}
		//	---------------------------------------------------------------------------
		#endregion

		//
		//  Event Handlers
		//
		#region Event Handlers
		//	---------------------------------------------------------------------------
		private void lvSchedules_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Keeps button states in step with the selection.
			RefreshButtons();
		}
		//	---------------------------------------------------------------------------
		private void btnAdd_Click(object sender, EventArgs ea)
		{
			try
			{
				// The count before the dialog lets the handler check that exactly one schedule was
				// added.
				int nCountOrg = m_lstSchedules.Count;

				//  Edit schedule
				FormWizard_ OwnerWiz = m_wizard;
				// The setup dialog receives the shared list; the count check below detects what it
				// added.
				FormWizardSetup form = new FormWizardSetup(FormWizardSetup.Mode.AddSchedule,
					null, m_lstSchedules, false);
				form.ShowInTaskbar = false;
				if (form.ShowDialog(OwnerWiz) == DialogResult.OK)
				{
					StatusSchedule oSchedule;
					ListViewItem lvItem;

					//	Done
					if (nCountOrg + 1 != m_lstSchedules.Count)
					{
						// Any other count, e.g. two added or none, is logged and repaired by
						// rebuilding the whole view.
						Globals.logAssert(false, dbgMODULENAME + ".btnAdd_Click", "215");
						//	Recover
						lvSchedules_RefillList();
						return;
					}
					else
					{
						//	Add new item
						oSchedule = m_lstSchedules[0];
						// The new schedule is taken from list index 0 and its row goes to the top,
						// keeping row and list positions aligned.
						lvItem = lvSchedules_InsertItem(oSchedule);

						//	Select new item
						lvSchedules.SelectedItems.Clear();
						lvItem.Selected = true;
						lvItem.EnsureVisible();
					}
					RefreshButtons();
				}
			}
			catch (Exception e)
			{
				Globals.logError(dbgMODULENAME + ".btnAdd_Click", e);
			}
			// Focus returns to the list even after a cancel or a logged error.
			lvSchedules.Focus();
		}
		//	---------------------------------------------------------------------------
		private void btnEdit_Click(object sender, EventArgs ea)
		{
			try
			{
				FormEditSchedule form = null;
				ListViewItem lvItem = null;
				int nIndex;
				StatusSchedule oSchedule = null;

				//	Check selected item
				if (lvSchedules.SelectedItems.Count == 0)
				{
					Globals.logAssert(false, dbgMODULENAME + ".btnEdit_Click", "261");
					RefreshButtons();
					return;
				}
				lvItem = lvSchedules.SelectedItems[0];
				// The list index is found by the row's ID rather than by its position.
				nIndex = m_lstSchedules.FindIndexByID((int)(lvItem.Tag));
				if (nIndex == -1)
				{
					Globals.logAssert(false, dbgMODULENAME + ".btnEdit_Click", "271");
					lvSchedules_RefillList();
					return;
				}
				oSchedule = m_lstSchedules[nIndex];

				//	Edit
				form = new FormEditSchedule(oSchedule.RecurrencePattern, false, false);
				// Nothing is read back from the dialog; on OK the row is redrawn from the schedule
				// and every icon is recomputed, because a new pattern can change other schedules'
				// conflicts.
				if (form.ShowDialog(m_wizard) == DialogResult.OK)
				{
					lvSchedules_RefreshItem(lvItem);
					lvSchedules_RefreshConflicts();
				}
			}
			catch (Exception e)
			{
				Globals.logError(dbgMODULENAME + ".btnEdit_Click", e);
			}
			lvSchedules.Focus();
		}
		//	---------------------------------------------------------------------------
		private void btnMoveUp_Click(object sender, EventArgs e)
		{
			// -1 moves the schedule one place toward list index 0.
			lvSchedules_MoveItem(-1);
			lvSchedules.Focus();
		}
		//	---------------------------------------------------------------------------
		private void btnMoveDown_Click(object sender, EventArgs e)
		{
			lvSchedules_MoveItem(+1);
			lvSchedules.Focus();
		}
		//	---------------------------------------------------------------------------
		private void lvSchedules_MoveItem(int nIncrement)
		{
			ListViewItem lvItem = null;
			int nSchedulesIndex1 = -1;
			int nSchedulesIndex2 = -1;
			DateTime dtToday = DateTime.Now.Date;

			//
			//  Check selection
			//
			if (lvSchedules.SelectedItems.Count != 1)
			{
				return;
			}

			//
			//  Move item
			//
			lvItem = lvSchedules.SelectedItems[0];

			nSchedulesIndex1 = m_lstSchedules.FindIndexByID((int)(lvItem.Tag));

			// The move below uses one index for both row and list, so a position mismatch is
			// logged and repaired by a refill.
			if (nSchedulesIndex1 == -1 || lvItem.Index != nSchedulesIndex1)
			{
				Globals.logAssert(false, dbgMODULENAME + ".lvSchedules_MoveItem", "413");
				//	Recover
				lvSchedules_RefillList();
				return;
			}

			nSchedulesIndex2 = nSchedulesIndex1 + nIncrement;

			// The target is clamped to the list bounds; e.g. moving the last of 4 down gives 4,
			// clamped to 3, which equals the start and does nothing.
			if (nSchedulesIndex2 >= m_lstSchedules.Count)
			{
				nSchedulesIndex2 = m_lstSchedules.Count - 1;
			}
			if (nSchedulesIndex2 < 0)
			{
				nSchedulesIndex2 = 0;
			}

			if (nSchedulesIndex1 == nSchedulesIndex2)
			{
				//	Nothing to do
				RefreshButtons();
				return;
			}

			//	Move
			m_lstSchedules.Move(nSchedulesIndex1, nSchedulesIndex2);
			// The row is recreated at the target instead of moved, and its Tag is read from the
			// list's new position so both orders stay in step.
			lvSchedules.Items.RemoveAt(nSchedulesIndex1);
			lvItem = lvSchedules.Items.Insert(nSchedulesIndex2, "");
			lvItem.SubItems.Add("");
			lvItem.SubItems.Add("");
			lvItem.Tag = m_lstSchedules[nSchedulesIndex2].ID;

			//	Refresh item
			lvSchedules_RefreshItem(lvItem);
			// A new position changes the order that conflicts are computed in, so all icons are
			// recomputed.
			lvSchedules_RefreshConflicts();

			//	Select new position
			lvItem.Selected = true;
			// Selected and focused so keyboard moves continue from the same row.
			lvItem.Focused = true;
			lvItem.EnsureVisible();

			RefreshButtons();
		}
		//	---------------------------------------------------------------------------
		private void btnRemove_Click(object sender, EventArgs e)
		{
			ListViewItem lvItem = null;
			int nSchedulesIndex = -1;
			int nSelectedIndex = -1;

			//	Check selected item
			if (lvSchedules.SelectedItems.Count != 1)
			{
				RefreshButtons();
				return;
			}
			lvItem = lvSchedules.SelectedItems[0];
			// The row position is used as the list index and checked against the Tag ID; any
			// mismatch rebuilds the view instead of removing.
			nSchedulesIndex = lvItem.Index;
			if (nSchedulesIndex >= m_lstSchedules.Count || m_lstSchedules[nSchedulesIndex].ID != (int)(lvItem.Tag))
			{
				lvSchedules_RefillList();
				return;
			}

			//	Removing a default item?
			if (m_lstSchedules[nSchedulesIndex].ID == m_nWizardScheduleID)
			{
				// RefreshButtons disables Remove for the wizard schedule, so this is a second
				// guard that logs and does nothing.
				Globals.logAssert(false, dbgMODULENAME + ".btnRemove_Click", "713");
				RefreshButtons();
				return;
			}

			//	Question
			if (MessageBox.Show(lblMsgboxRemove.Text, ERUtils.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Question)
				!= DialogResult.OK)
			{
				return;
			}

			//	Delete
			m_lstSchedules.Remove(nSchedulesIndex);
			// List and view are shortened at the same index, keeping them aligned.
			lvSchedules.Items.RemoveAt(nSchedulesIndex);

			//	New selection
			if (nSchedulesIndex < lvSchedules.Items.Count)
			{
				// The next row takes the removed row's place; removing the last row selects the
				// new last row, and an emptied list selects nothing; e.g. removing index 2 of 3
				// leaves 2 rows, so index 1 is selected.
				nSelectedIndex = nSchedulesIndex;
			}
			else if ((nSchedulesIndex == lvSchedules.Items.Count) && (nSchedulesIndex > 0))
			{
				nSelectedIndex = lvSchedules.Items.Count - 1;
			}
			else
			{
				nSelectedIndex = -1;
			}
			if (nSelectedIndex >= 0)
			{
				lvSchedules.Items[nSelectedIndex].Selected = true;
				lvSchedules.Items[nSelectedIndex].Focused = true;
			}

			//	Refresh conflicts
			lvSchedules_RefreshConflicts();

			lvSchedules.Focus();
			RefreshButtons();
		}
		//	---------------------------------------------------------------------------
		private void btnEditTemplate_Click(object sender, System.EventArgs e)
		{
			StatusSchedule oSchedule = null;

			// Focus moves back to the list first, before any of the early returns.
			lvSchedules.Focus();

			//	Check selected item
			if (lvSchedules.SelectedItems.Count != 1)
			{
				RefreshButtons();
				return;
			}
			// The ID is read through lvSchedules_ItemScheduleID, so a Tag that is not an int is
			// logged rather than thrown from this handler.
			oSchedule = m_lstSchedules.FindByID(lvSchedules_ItemScheduleID(lvSchedules.SelectedItems[0]));
			if ( oSchedule == null )
			{
				Globals.logAssert(false, dbgMODULENAME + ".btnEditTemplate_Click", "800");
				lvSchedules_RefillList();
				return;
			}

			//	Init menu
			mnuEditTemplate_Init(oSchedule.StatusName, oSchedule.StatusCaption);

			//	Single statuses => open immediately   
			if (mnuEditTemplate.Items.Count <= 1)
			{
				// An empty menu opens nothing, a single entry opens its template at once, and two
				// or more show the menu at the cursor.
				if (mnuEditTemplate.Items.Count == 1)
				{
					OpenTemplate(mnuEditTemplate.Items[0].Tag as string);
				}
				return;
			}

			//	Show
			mnuEditTemplate.Show(Cursor.Position);
		}
		//	---------------------------------------------------------------------------
		private void mnuEditTemplate_Init(string sStatusName, string sStatusCaption)
		{
			try
			{
				StatusItemType eType = StatusItemType.Unknown;

				//	Params
				switch (sStatusName)
				{
					// The two special status names map to a status type; any other name gives a
					// one-entry menu for that status itself.
					case "FromCalendar": eType = StatusItemType.CalendarRTF; break;
					case "FromSkype": eType = StatusItemType.SkypeRTF; break;
					default: eType = StatusItemType.Unknown; break;
				}

				//	Clear
				mnuEditTemplate.Items.Clear();

				//	Items
				if (eType == StatusItemType.Unknown)
				{
					mnuEditTemplate_AddItem(sStatusName, sStatusCaption);
				}
				else
				{
					IList<StatusItem> lst = FendeLioApp.Instance.Statuses.GetStandardItems();
					foreach (StatusItem oStatus in lst)
					{
						// Flag test: a standard status is listed when its Type has every bit of
						// eType set.
						if ((oStatus.Type & eType) == eType)
						{
							mnuEditTemplate_AddItem(oStatus.Name, oStatus.Caption);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Globals.logError(dbgMODULENAME + ".mnuEditTemplate_Init", ex);
			}
		}
		//	---------------------------------------------------------------------------
		private void mnuEditTemplate_AddItem(string sStatusName, string sStatusCaption)
		{
			// The caption is shown; the status name is kept in Tag for the click handler.
			ToolStripItem tsItem = mnuEditTemplate.Items.Add(sStatusCaption);

			tsItem.Tag = sStatusName;
			tsItem.Click += new EventHandler(this.mnuEditTemplate_ItemClick);
		}
		//	---------------------------------------------------------------------------
		private void mnuEditTemplate_ItemClick(object sender, EventArgs e)
		{
			ToolStripItem miSender = sender as ToolStripItem;
			// A sender that is not a ToolStripItem or a Tag that is not a non-empty string is
			// logged and ignored.
			string sStatusName = miSender == null ? null : miSender.Tag as string;
			if (string.IsNullOrEmpty(sStatusName))
			{
				Globals.logAssert(false, dbgMODULENAME + ".mnuEditTemplate_ItemClick", "871");
				return;
			}

			OpenTemplate(sStatusName);
		}
		//	---------------------------------------------------------------------------
		#endregion

		//
		//  UI Commands
		//
		#region UI Commands
		//	---------------------------------------------------------------------------
		private void lvSchedules_DoubleClick(object sender, EventArgs e)
		{
			// Double-click does the same as the Edit button.
			btnEdit_Click(sender, e);
		}
		//	---------------------------------------------------------------------------
		private bool OpenTemplate(string sStatusName)
		{
			// Starts opening the template and names OpenTemplateCompleted as its completion
			// callback; the wizard is disabled only when the start succeeds, and that callback
			// enables it again.
			bool bStarted = WizardPageEditTemplate.OpenTemplate(sStatusName, OpenTemplateCompleted, true);
			if (bStarted)
			{
				m_wizard.Enabled = false;
			}
			return bStarted;
		}
		//	---------------------------------------------------------------------------
		private void OpenTemplateCompleted(AddinCommManager manager, ACMessage cmd)
		{
			// The UI work is posted through STAInvoker instead of running directly inside the
			// callback.
			STAInvoker.Instance.BeginInvoke(new STAInvoker.SimpleDelegate(delegate()
			{
				FormProgress.Instance.Stop();

				m_wizard.Enabled = true;

				ACAll_OpenTemplate cmdOpenTemplate = cmd as ACAll_OpenTemplate;
				if (cmdOpenTemplate != null)
				{
					string sErr = cmdOpenTemplate.OutError;
					if (sErr != null)
					{
						// Two known error texts about an already open modal dialog are matched
						// case-insensitively and replaced by a localized message; any other error
						// is not shown here.
						if (sErr.IndexOf("A dialog box is open. Close it and try again.", StringComparison.OrdinalIgnoreCase) != -1
							|| sErr.IndexOf("Outlook can't do this because a dialog box is open. Please close it and try again.", StringComparison.OrdinalIgnoreCase) != -1)
						{
							MessageBox.Show(Globals.Lang["LID_MSGBOX_OTHER_MODAL_DIALOG"], Globals.Lang["LID_TITLE"], MessageBoxButtons.OK);
						}
					}
				}
			}));
		}
		//	---------------------------------------------------------------------------
		#endregion

		//
		//  Debug
		//
		#region Debug
		//	---------------------------------------------------------------------------
		private void DebugAddSchedules()
		{
			// Fills the shared list with test schedules, then rebuilds the view from it.
			FormDebug.DebugAddSchedules(m_lstSchedules);
			lvSchedules_RefillList();
		}
		//	---------------------------------------------------------------------------
		private void DebugShowIntervals()
		{
			ListViewItem lvItem = null;
			StatusSchedule oSchedule = null;
			DateTime dtToday = DateTime.Now.Date;
			string sMsg = "";

			//	Check selection
			if (lvSchedules.SelectedItems.Count != 1)
			{
				return;
			}

			//	Find schedule
			lvItem = lvSchedules.SelectedItems[0];
			oSchedule = m_lstSchedules.FindByID((int)(lvItem.Tag));
			if (oSchedule == null)
			{
				lvSchedules_RefillList();
				return;
			}

			//	Lists
			int nIntervalsIndex = oSchedule.BuildedIntervals.SortedFindAfter(dtToday, true);
			int nConflictsIndex = oSchedule.BuildedConflicts.SortedFindAfter(dtToday, true);
			DateTimeIntervalList lstToday = new DateTimeIntervalList();

			// -1 becomes Int32.MaxValue so the copy loop below runs zero times for that list.
			if (nIntervalsIndex == -1) { nIntervalsIndex = Int32.MaxValue; }
			if (nConflictsIndex == -1) { nConflictsIndex = Int32.MaxValue; }
			for (int i = nIntervalsIndex; i < oSchedule.BuildedIntervals.Count; ++i)
			{
				DateTimeInterval iIterval = new DateTimeInterval(oSchedule.BuildedIntervals[i]);
				iIterval.Tag = "interval";
				lstToday.SortedInsert(iIterval);
			}
			for (int i = nConflictsIndex; i < oSchedule.BuildedConflicts.Count; ++i)
			{
				DateTimeInterval iIterval = new DateTimeInterval(oSchedule.BuildedConflicts[i]);
				iIterval.Tag = "conflict";
				lstToday.SortedInsert(iIterval);
			}

			//	String
			int nLoops = lstToday.Count > 30 ? 30 : lstToday.Count;
			for (int i = 0; i < nLoops; ++i)
			{
				DateTimeInterval iIterval = lstToday[i];
				sMsg += (sMsg.Length == 0 ? "" : "\n") + (iIterval.Tag + "\t" + iIterval.ToString());
			}
			MessageBox.Show(sMsg.Length == 0 ? "No enties" : sMsg, "DEBUG: Intervals & Conflicts");
		}
		//	---------------------------------------------------------------------------
		#endregion

		//
		//  Explorer
		//
		#region Explorer
		//	-------------------------------
		protected override void Dispose(bool disposing)
		{
			// components holds the edit-template context menu created in InitializeComponent.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		//	---------------------------------------------------------------------------
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.lvSchedules = new ERService.WizardPageEditSchedules.ListViewEx();
			this.btnEdit = new System.Windows.Forms.Button();
			this.btnRemove = new System.Windows.Forms.Button();
			this.btnAdd = new System.Windows.Forms.Button();
			this.btnEditTemplate = new System.Windows.Forms.Button();
			this.btnMoveDown = new ButtonNF();
			this.btnMoveUp = new ButtonNF();
			this.lblHint = new System.Windows.Forms.Label();
			this.lblTop = new System.Windows.Forms.Label();
			this.panLang = new System.Windows.Forms.Panel();
			this.lblConflictTTFormat = new System.Windows.Forms.Label();
			this.lblFromSkype_ShortCaption = new System.Windows.Forms.Label();
			this.lblFromCalendar_ShortCaption = new System.Windows.Forms.Label();
			this.lblMsgboxRemove = new System.Windows.Forms.Label();
			this.lblBoldFont = new System.Windows.Forms.Label();
			this.lblColumns = new System.Windows.Forms.Label();
			this.mnuEditTemplate = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.panLang.SuspendLayout();
			this.SuspendLayout();
			// 
			// lvSchedules
			// 
			this.lvSchedules.FullRowSelect = true;
			this.lvSchedules.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lvSchedules.HideSelection = false;
			this.lvSchedules.Location = new System.Drawing.Point(15, 67);
			this.lvSchedules.MultiSelect = false;
			this.lvSchedules.Name = "lvSchedules";
			this.lvSchedules.Size = new System.Drawing.Size(586, 275);
			this.lvSchedules.TabIndex = 19;
			this.lvSchedules.UseCompatibleStateImageBehavior = false;
			this.lvSchedules.View = System.Windows.Forms.View.Details;
			this.lvSchedules.SelectedIndexChanged += new System.EventHandler(this.lvSchedules_SelectedIndexChanged);
			this.lvSchedules.DoubleClick += new System.EventHandler(this.lvSchedules_DoubleClick);
			// 
			// btnEdit
			// 
			this.btnEdit.Location = new System.Drawing.Point(111, 34);
			this.btnEdit.Name = "btnEdit";
			this.btnEdit.Size = new System.Drawing.Size(90, 28);
			this.btnEdit.TabIndex = 22;
			this.btnEdit.Text = "Edit";
			this.btnEdit.UseVisualStyleBackColor = true;
			this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
			// 
			// btnRemove
			// 
			this.btnRemove.Location = new System.Drawing.Point(207, 34);
			this.btnRemove.Name = "btnRemove";
			this.btnRemove.Size = new System.Drawing.Size(90, 28);
			this.btnRemove.TabIndex = 21;
			this.btnRemove.Text = "Remove";
			this.btnRemove.UseVisualStyleBackColor = true;
			this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
			// 
			// btnAdd
			// 
			this.btnAdd.Location = new System.Drawing.Point(15, 34);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Size = new System.Drawing.Size(90, 28);
			this.btnAdd.TabIndex = 20;
			this.btnAdd.Text = "Add";
			this.btnAdd.UseVisualStyleBackColor = true;
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// btnEditTemplate
			// 
			this.btnEditTemplate.Location = new System.Drawing.Point(303, 34);
			this.btnEditTemplate.Name = "btnEditTemplate";
			this.btnEditTemplate.Size = new System.Drawing.Size(107, 28);
			this.btnEditTemplate.TabIndex = 23;
			this.btnEditTemplate.Text = "Edit Template";
			this.btnEditTemplate.UseVisualStyleBackColor = true;
			this.btnEditTemplate.Click += new System.EventHandler(this.btnEditTemplate_Click);
			// 
			// btnMoveDown
			// 
			this.btnMoveDown.Location = new System.Drawing.Point(512, 34);
			this.btnMoveDown.Name = "btnMoveDown";
			this.btnMoveDown.Size = new System.Drawing.Size(90, 28);
			this.btnMoveDown.TabIndex = 25;
			this.btnMoveDown.Text = "Move Down";
			this.btnMoveDown.UseVisualStyleBackColor = true;
			this.btnMoveDown.Click += new System.EventHandler(this.btnMoveDown_Click);
			// 
			// btnMoveUp
			// 
			this.btnMoveUp.Location = new System.Drawing.Point(416, 34);
			this.btnMoveUp.Name = "btnMoveUp";
			this.btnMoveUp.Size = new System.Drawing.Size(90, 28);
			this.btnMoveUp.TabIndex = 24;
			this.btnMoveUp.Text = "Move Up";
			this.btnMoveUp.UseVisualStyleBackColor = true;
			this.btnMoveUp.Click += new System.EventHandler(this.btnMoveUp_Click);
			// 
			// lblHint
			// 
			this.lblHint.AutoSize = true;
			this.lblHint.Location = new System.Drawing.Point(12, 355);
			this.lblHint.Name = "lblHint";
			this.lblHint.Size = new System.Drawing.Size(566, 16);
			this.lblHint.TabIndex = 26;
			this.lblHint.Text = "Scheduled statuses are sorted by priority. Conflicting schedules are marked with " +
				"icons on the left.";
			// 
			// lblTop
			// 
			this.lblTop.AutoSize = true;
			this.lblTop.Location = new System.Drawing.Point(12, 12);
			this.lblTop.Name = "lblTop";
			this.lblTop.Size = new System.Drawing.Size(163, 16);
			this.lblTop.TabIndex = 27;
			this.lblTop.Text = "Scheduled Auto-Responses";
			// 
			// panLang
			// 
			this.panLang.Controls.Add(this.lblConflictTTFormat);
			this.panLang.Controls.Add(this.lblFromSkype_ShortCaption);
			this.panLang.Controls.Add(this.lblFromCalendar_ShortCaption);
			this.panLang.Controls.Add(this.lblMsgboxRemove);
			this.panLang.Controls.Add(this.lblBoldFont);
			this.panLang.Controls.Add(this.lblColumns);
			this.panLang.Location = new System.Drawing.Point(166, 103);
			this.panLang.Name = "panLang";
			this.panLang.Size = new System.Drawing.Size(374, 110);
			this.panLang.TabIndex = 28;
			this.panLang.Visible = false;
			// 
			// lblConflictTTFormat
			// 
			this.lblConflictTTFormat.AutoSize = true;
			this.lblConflictTTFormat.Location = new System.Drawing.Point(5, 69);
			this.lblConflictTTFormat.Name = "lblConflictTTFormat";
			this.lblConflictTTFormat.Size = new System.Drawing.Size(78, 16);
			this.lblConflictTTFormat.TabIndex = 5;
			this.lblConflictTTFormat.Text = "Conflict: {0}";
			this.lblConflictTTFormat.Visible = false;
			// 
			// lblFromSkype_ShortCaption
			// 
			this.lblFromSkype_ShortCaption.AutoSize = true;
			this.lblFromSkype_ShortCaption.Location = new System.Drawing.Point(5, 53);
			this.lblFromSkype_ShortCaption.Name = "lblFromSkype_ShortCaption";
			this.lblFromSkype_ShortCaption.Size = new System.Drawing.Size(88, 16);
			this.lblFromSkype_ShortCaption.TabIndex = 4;
			this.lblFromSkype_ShortCaption.Text = "Use my Skype";
			this.lblFromSkype_ShortCaption.Visible = false;
			// 
			// lblFromCalendar_ShortCaption
			// 
			this.lblFromCalendar_ShortCaption.AutoSize = true;
			this.lblFromCalendar_ShortCaption.Location = new System.Drawing.Point(5, 37);
			this.lblFromCalendar_ShortCaption.Name = "lblFromCalendar_ShortCaption";
			this.lblFromCalendar_ShortCaption.Size = new System.Drawing.Size(105, 16);
			this.lblFromCalendar_ShortCaption.TabIndex = 3;
			this.lblFromCalendar_ShortCaption.Text = "Use my Calendar";
			this.lblFromCalendar_ShortCaption.Visible = false;
			// 
			// lblMsgboxRemove
			// 
			this.lblMsgboxRemove.AutoSize = true;
			this.lblMsgboxRemove.Location = new System.Drawing.Point(5, 21);
			this.lblMsgboxRemove.Name = "lblMsgboxRemove";
			this.lblMsgboxRemove.Size = new System.Drawing.Size(328, 16);
			this.lblMsgboxRemove.TabIndex = 2;
			this.lblMsgboxRemove.Text = "Are you sure you want to remove this scheduled status?";
			this.lblMsgboxRemove.Visible = false;
			// 
			// lblBoldFont
			// 
			this.lblBoldFont.AutoSize = true;
			this.lblBoldFont.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.lblBoldFont.Location = new System.Drawing.Point(5, 83);
			this.lblBoldFont.Name = "lblBoldFont";
			this.lblBoldFont.Size = new System.Drawing.Size(41, 16);
			this.lblBoldFont.TabIndex = 1;
			this.lblBoldFont.Text = "BOLD";
			// 
			// lblColumns
			// 
			this.lblColumns.AutoSize = true;
			this.lblColumns.Location = new System.Drawing.Point(5, 5);
			this.lblColumns.Name = "lblColumns";
			this.lblColumns.Size = new System.Drawing.Size(328, 16);
			this.lblColumns.TabIndex = 0;
			this.lblColumns.Text = " ,Status:,Auto-response will be automatically turned on:";
			this.lblColumns.Visible = false;
			// 
			// mnuEditTemplate
			// 
			this.mnuEditTemplate.Name = "mnuEditTemplate";
			this.mnuEditTemplate.Size = new System.Drawing.Size(61, 4);
			// 
			// WizardPageEditSchedules
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.panLang);
			this.Controls.Add(this.lblTop);
			this.Controls.Add(this.lblHint);
			this.Controls.Add(this.btnMoveDown);
			this.Controls.Add(this.btnMoveUp);
			this.Controls.Add(this.btnEditTemplate);
			this.Controls.Add(this.btnEdit);
			this.Controls.Add(this.btnRemove);
			this.Controls.Add(this.btnAdd);
			this.Controls.Add(this.lvSchedules);
			this.Font = new System.Drawing.Font("Tahoma", 9.75F);
			this.Name = "WizardPageEditSchedules";
			this.PageCaption = "Scheduled Auto-Responses";
			this.Size = new System.Drawing.Size(618, 386);
			this.panLang.ResumeLayout(false);
			this.panLang.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		//	---------------------------------------------------------------------------
		#endregion

		//
		//  Lists
		//
		#region Lists
		//	---------------------------------------------
		private const string COLKEY_ICON = "icon";
		/// <summary>
		/// Column keys used when Init rebuilds the header.
		/// </summary>
		private const string COLKEY_STATUS = "status";
		private const string COLKEY_RECURRENCE_PATTERN = "pattern";
		//	---------------------------------------------------------------------------
		#endregion

		//
		//  Members
		//
		#region Members
		//	---------------------------
		//  Controls
		//	---------------------------
		private System.Windows.Forms.Label lblMsgboxRemove;
		private ButtonNF btnMoveDown;
		/// <summary>
		/// panLang is hidden; its labels carry localizable texts and the bold font that the code
		/// reads at runtime rather than shows.
		/// </summary>
		private System.Windows.Forms.Panel panLang;
		private System.Windows.Forms.Button btnEditTemplate;
		private System.Windows.Forms.Button btnEdit;
		private System.Windows.Forms.Button btnRemove;
		private System.Windows.Forms.Button btnAdd;
		private ButtonNF btnMoveUp;
		private System.Windows.Forms.Label lblHint;
		private System.Windows.Forms.Label lblTop;
		private System.Windows.Forms.Label lblColumns;
		private ListViewEx lvSchedules;
		private System.Windows.Forms.Label lblFromSkype_ShortCaption;
		private System.Windows.Forms.Label lblFromCalendar_ShortCaption;
		private System.Windows.Forms.Label lblBoldFont;
		private System.Windows.Forms.ContextMenuStrip mnuEditTemplate;
		private System.Windows.Forms.Label lblConflictTTFormat;
		//	---------------------------
		//  Design Pattern
		//	---------------------------
		private System.ComponentModel.IContainer components;
		//	---------------------------
		//  Settings
		//	---------------------------
		StatusScheduleList m_lstSchedules;
		private bool m_bDisableAddBtn;
		/// <summary>
		/// ID of the wizard's own schedule: selected first, drawn bold and protected from removal.
		/// </summary>
		int m_nWizardScheduleID;
		#endregion

		//
		//  Subclasses (Listview hdr:remove +-, buttons:remove focus)
		//
		#region Subclasses (Listview hdr:remove +-, buttons:remove focus)
		//	---------------------------------------------------------------------------
		class ButtonNF : Button
		{
			/// <summary>
			/// Turning off Selectable keeps focus in the list when a move button is clicked, so the
			/// selection stays visible.
			/// </summary>
			public ButtonNF()
			{
				// This is to forbid setting focus
				SetStyle(ControlStyles.Selectable, false);
			}
		}
		//	---------------------------------------------------------------------------
		class ListViewEx : ListView
		{
			/// <summary>
			/// ICON_COLUMN_WIDTH matches the 32 pixels Init gives column 0, so the width pinned
			/// here agrees with the initial layout.
			/// </summary>
			private const int HDI_WIDTH = 1;
			private const int ICON_COLUMN_WIDTH = 32;

			private const int WM_NOTIFY = 0x004E;

			/// <summary>
			/// Header notification codes come in ANSI and Unicode forms, and both forms are handled
			/// alike below.
			/// </summary>
			private const int HDN_ITEMCHANGINGA = -300;
			private const int HDN_ITEMCHANGINGW = -320;
			private const int HDN_DIVIDERDBLCLICKA = -305;
			private const int HDN_DIVIDERDBLCLICKW = -325;
			private const int HDN_TRACKA = -308;
			private const int HDN_TRACKW = -328;

			/// <summary>
			/// These layouts mirror the native notification structures so GetLParam and Marshal can
			/// read them from the message's lParam.
			/// </summary>
			[StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto)] private struct NMHDR
			{
				public IntPtr hwndFrom;
				public IntPtr idFrom;
				public int code;
			}
			[StructLayout(LayoutKind.Sequential)] private struct NMHEADER
			{
				public NMHDR nhdr;
				public int iItem;
				public int iButton;
				public IntPtr pHDITEM;
			}
			[StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto)] private struct HDITEM
			{
				public int mask;
				public int cxy;
				public IntPtr pszText;
				public IntPtr hbm;
				public int cchTextMax;
				public int fmt;
				public IntPtr lParam;
				public int iImage;
				public int iOrder;
				public int type;
				public IntPtr pvFilter;
			}

			/// <summary>
			/// While true, HandleNotifyMessage lets every notification through unchanged.
			/// </summary>
			private bool m_bNotifyLocked;

			//  ---------------------------------------------------------------------------------
			protected override void WndProc(ref Message m)
			{
				// Only WM_NOTIFY is intercepted; when HandleNotifyMessage consumes it, base
				// processing is skipped and m.Result carries the answer.
				switch (m.Msg)
				{
					//	Notify messages: sent by descendant/parent element
					case WM_NOTIFY:
						if (!HandleNotifyMessage(ref m))
						{
							base.WndProc(ref m);
						}
						break;
					//	Other messages
					default:
						base.WndProc(ref m);
						break;
				}
			}
			//  ---------------------------------------------------------------------------------
			protected bool HandleNotifyMessage(ref Message m)
			{
				bool bHandled = false;
				// Every WM_NOTIFY lParam is read as NMHEADER; only the header codes below use its
				// extra fields.
				NMHEADER nmh = (NMHEADER)m.GetLParam(typeof(NMHEADER));
				if (m_bNotifyLocked)
				{
					return false;
				}

				switch (nmh.nhdr.code)
				{
					case HDN_DIVIDERDBLCLICKA:
					case HDN_DIVIDERDBLCLICKW:
						// Fix the width of the icon column
						if (nmh.iItem != 0 && Items.Count > 0)
						{
							// A divider double-click is allowed for other columns when rows exist,
							// but blocked for column 0 and for any column while the list is empty.
							break;
						}
						m.Result = (System.IntPtr)1;  //	block the double-click for the first column
						bHandled = true;
						break;
					case HDN_TRACKA:
					case HDN_TRACKW:
						// While column 0's divider is dragged, the tracked width in the shared
						// HDITEM is overwritten with 32 pixels so the column keeps its size.
						if (nmh.iItem >= 0 && nmh.iItem < Columns.Count)
						{
							HDITEM hdi = (HDITEM)Marshal.PtrToStructure(nmh.pHDITEM, typeof(HDITEM));
							if (nmh.iItem == 0)
							{
								// First column => keep its width while dragging
								hdi.cxy = ICON_COLUMN_WIDTH;
								Marshal.StructureToPtr(hdi, nmh.pHDITEM, false);
							}
						}
						break;
					case HDN_ITEMCHANGINGA:
					case HDN_ITEMCHANGINGW:
						if (nmh.iItem >= 0 && nmh.iItem < Columns.Count)
						{
							// This is a column change => block resizing of the first column
							HDITEM hdi = (HDITEM)Marshal.PtrToStructure(nmh.pHDITEM, typeof(HDITEM));
							// A width change on column 0 is rejected by returning 1; changes to
							// other fields or other columns pass to the base handler.
							if (nmh.iItem == 0 && ((hdi.mask & HDI_WIDTH) == HDI_WIDTH))
							{
								m.Result = (System.IntPtr)1;
								bHandled = true;
							}
						}
						break;
				}

				return bHandled;
			}
		}
		//	---------------------------------------------------------------------------
		#endregion
	}
}
