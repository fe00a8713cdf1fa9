/*
 * Shows status items in a grid, with one row per item and the item kept in the row's Tag, and
 * writes the user's edits back to the items when asked. Editing a cell marks it by setting its Tag
 * to a non-null value, which CountChanges and DoStatusItemUpdates read to find edited rows;
 * DoStatusItemUpdates also clears those marks. Rows of temporary items are always treated as
 * changes, and DoStatusItemUpdates adds their items to the parent form's status list. Two controls
 * can be linked with ConnectToOtherMSTab, so that edits in one grid are copied into the row with
 * the same status name in the other. The control must sit in a FormManageStatus, because several
 * methods reach it through MSForm.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;

using FendeLio;
using FendeLio.AddinComm;
using FendeLio.AddinComm.Messages;
using CoreGlobals = FendeLio.Globals;
using CoreUtils = FendeLio.ERUtils;

namespace ERService.Gui.Internal
{
	public class CtlManageStatus : UserControl
	{
		/// <summary>
		/// Cell indexes that follow the order in which the four columns are added to the grid and
		/// in which AddStatusItem fills a row's cells.
		/// </summary>
		protected enum ColumnID { ACTIVE=0, STATUS_NAME/*=1*/, RPL/*=2*/, FWD/*=3*/ };
		
		/// <summary>
		/// Grid location and height captured after the designer layout is applied; ShowInfoLabel
		/// always computes from these, so toggling it repeatedly never shifts the grid further.
		/// </summary>
		private Point origTblLoc;
		private int origTblHeight;
		private bool infoLblShown;
		
		/// <summary>
		/// Rows of non-temporary items keyed by item Name, used to find the row that should receive
		/// values mirrored from a linked control.
		/// </summary>
		private Dictionary<string, DataGridViewRow> rowsByStatus;
		private FormManageStatus form;
		
		protected FendeLio.ERLangControl ctlLang;
		
		public CtlManageStatus()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
			// Captured here because only after InitializeComponent has applied the resources do
			// these values hold the designed layout.
			origTblLoc = tblStatuses.Location;
			infoLblShown = lblInfo.Visible;
			origTblHeight = tblStatuses.Height;
			rowsByStatus = new Dictionary<string, DataGridViewRow>(10);
			// Initial order is by status name, ascending.
			tblStatuses.Sort(colName, System.ComponentModel.ListSortDirection.Ascending);
		}
		#region Localization		
		/// <summary>
		/// Keeps the language table for later messages and progress texts, so DoStatusItemUpdates
		/// and unchecking an active status rely on this having been called first.
		/// </summary>
		public virtual void OnLocalized(FendeLio.ERLangControl ctlLang)
		{
			this.ctlLang = ctlLang;
			colActive.HeaderText = ctlLang["colActive.HeaderText"];
			colActive.ToolTipText = ctlLang["colActive.ToolTipText"];
			colName.HeaderText = ctlLang["colName.HeaderText"];
			colName.ToolTipText = ctlLang["colName.ToolTipText"];
			colAutoResp.HeaderText = ctlLang["colAutoResp.HeaderText"];
			colAutoResp.ToolTipText = ctlLang["colAutoResp.ToolTipText"];
			colAutoFwd.HeaderText = ctlLang["colAutoFwd.HeaderText"];
			colAutoFwd.ToolTipText = ctlLang["colAutoFwd.ToolTipText"];
		}
		#endregion
		
		#region Shortcuts to ManageStatus's properties & methods
		
		/// <summary>
		/// Cached on first use; throws NotSupportedException if the control is not hosted directly
		/// in a FormManageStatus.
		/// </summary>
		protected FormManageStatus MSForm
		{
			get
			{
				if (form == null)
				{
					if (ParentForm is FormManageStatus)
						form = (FormManageStatus) ParentForm;
					else
						throw new NotSupportedException(string.Format("This control must be placed in {0}", typeof(FormManageStatus).Name));
				}
				return form;
			}
		}		
		#endregion
		#region Controlling form element
		
		public bool ShowInfoLabel
		{
			get { return infoLblShown; }
			set
			{
				infoLblShown = lblInfo.Visible =  value;
				// When the label is hidden the grid moves up to the label's Y and grows by the
				// freed space, e.g. grid Y 40 and label Y 10 put the grid at Y 10 and make it 30
				// pixels taller.
				tblStatuses.Location = value ? origTblLoc : new Point(origTblLoc.X, lblInfo.Location.Y);
				tblStatuses.Height = origTblHeight + (value ? 0 : origTblLoc.Y - lblInfo.Location.Y);
			}
		}
		
		public bool ActiveColumnVisible
		{
			get { return colActive.Visible; }
			set { colActive.Visible = value; }
		}		
		#endregion
		#region manage entries in 'tblStatus
		public DataGridViewRow AddStatusItem(FendeLio.Statuses.StatusItem item)
		{
			DataGridViewRow row = new DataGridViewRow();
			row.CreateCells(tblStatuses,item.Enabled,item.Caption,item.Reply,item.Forward);
			row.Tag = item;
			tblStatuses.Rows.Add(row);
			// Temporary items are not indexed, so values are never mirrored into their rows; a
			// duplicate Name among stored items makes Dictionary.Add throw after the row is
			// already in the grid.
			if (!item.IsTemporary())
				rowsByStatus.Add(item.Name, row);
			return row;
		}
		public DataGridViewRow CreateNewStatusItem() 
		{
			// The new item gets a caption suggested by the parent form.
			FendeLio.Statuses.StatusItem item = new FendeLio.Statuses.StatusItem(MSForm.SuggestCaption4NewStatus(),true,true);
			return AddStatusItem(item);
		}
		public void Sort() 
		{
			// Re-applies the current sort column and direction, for example after rows were added;
			// with no sort active it does nothing.
			if (tblStatuses.SortOrder != SortOrder.None)
			{
				tblStatuses.Sort(tblStatuses.SortedColumn, tblStatuses.SortOrder == SortOrder.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending);
				CheckIfAnyStatusSelected();
			}
		}
		public void ConnectToOtherMSTab(CtlManageStatus other) 
		{
			// Subscribes this control to the other grid's edits, so changes flow from the other
			// control into this one only; linking both ways needs a call on each control.
			other.StatusGridView.CellValueChanged += SyncProc_StatusItemChanged;
		}		
		public FendeLio.Statuses.StatusItem this[int index]
		{
			// Throws if the index is out of range or the row's Tag holds something other than a
			// StatusItem.
			get { return (FendeLio.Statuses.StatusItem) tblStatuses.Rows[index].Tag; }
		}		
		internal DataGridView StatusGridView
		{
			get { return tblStatuses; }
		}		
		private void UpdateStatusItemFromRow(DataGridViewRow row, FendeLio.Statuses.StatusItem item)
		{
			item.Enabled = (bool) row.Cells[(int) ColumnID.ACTIVE].Value;
			item.Caption = (string) row.Cells[(int) ColumnID.STATUS_NAME].Value;
			item.Reply = (bool) row.Cells[(int) ColumnID.RPL].Value;
			item.Forward = (bool) row.Cells[(int) ColumnID.FWD].Value;
		}
		/// <summary>
		/// A cell counts as modified when its Tag is non-null. Without reset the scan stops at the
		/// first marked cell; with reset it visits every cell and clears every mark.
		/// </summary>
		private bool IsGridRowModified(DataGridViewRow row, bool resetToUnmodState)
		{
			bool rv = false;
			foreach (DataGridViewCell cell in row.Cells)
			{
				if (cell.Tag != null)
				{
					rv = true;
					if (!resetToUnmodState) break;
					cell.Tag = null;
				}
			}
			return rv;
		}
		private bool IsGridRowModified(int rowIdex, int colIndex)
		{
			// The column index is not used; the whole row is checked.
			return IsGridRowModified(tblStatuses.Rows[rowIdex], false);
		}
		private bool IsGridRowModified(DataGridViewRow row)
		{
			return IsGridRowModified(row, false);
		}		
		public virtual void DoStatusItemUpdates()
		{
			FendeLio.Statuses.StatusItem item;
			foreach (DataGridViewRow row in tblStatuses.Rows)
			{
				item = (FendeLio.Statuses.StatusItem) row.Tag;
				// Temporary rows are added to the form's status list and filled from the grid
				// whether or not any cell was marked, and their cell marks are left as they are.
				if (item.IsTemporary())
				{
					FendeLio.Gui.FormProgress.Instance.PerformStep(CoreGlobals.Lang["LID_ServiceRes_ManageStatus_New"], item.Caption);
					MSForm.Statuses.Add(item);
					UpdateStatusItemFromRow(row, item);
				}
				else if (IsGridRowModified(row, true))
				{
					FendeLio.Gui.FormProgress.Instance.PerformStep(ctlLang["Progress_Update"], item.Caption);
					UpdateStatusItemFromRow(row, item);
				}
			}
		}
		
		public virtual int CountChanges()
		{
			// Counts one per row, however many cells changed, e.g. two new rows and one row with
			// three edited cells give 3; marks are not cleared, so this can run before
			// DoStatusItemUpdates.
			int rv = 0;
			FendeLio.Statuses.StatusItem item;
			foreach (DataGridViewRow row in tblStatuses.Rows)
			{
				item = (FendeLio.Statuses.StatusItem) row.Tag;
				if (item.IsTemporary())
				{
					rv++;
				}
				else if (IsGridRowModified(row, false))
				{
					rv++;
					continue;
				}
			}
			return rv;
		}				
		#endregion
		#region open auto-response template
		public void OpenTemplate()
		{
			// do not call 'tblStatuses.EndEdit()' if this statusitem is already in store.
			// if we do so, the caption change will be enused in MailItem open by MM templates.cpp
			if (tblStatuses.SelectedRows == null || tblStatuses.SelectedRows.Count == 0) return;
			DataGridViewRow row = tblStatuses.SelectedRows[0];
			FendeLio.Statuses.StatusItem item = row.Tag as FendeLio.Statuses.StatusItem;
			// For a status not yet in the store, a pending name edit is committed first so the
			// template opens with the new caption; if EndEdit returns false the template is not
			// opened, while an exception from it is ignored and opening goes on.
			if (!item.IsInStore() || item.IsTemporary())
			{
				if (row.Cells[(int) ColumnID.STATUS_NAME].IsInEditMode)
				{
					try
					{
						if (!tblStatuses.EndEdit()) return;
					}
					catch {}
				}
			}
			WizardPageEditTemplate.OpenTemplate(item, OpenTemplateCompleted, true);
		}
		
		private void OpenTemplateCompleted(AddinCommManager manager, ACMessage cmd) 
		{
			// The completion callback is marshalled onto the STA thread before it touches the
			// progress form or shows a message box.
			STAInvoker.Instance.BeginInvoke(
				() =>
				{
					FendeLio.Gui.FormProgress.Instance.Stop();
					ACAll_OpenTemplate c = cmd as ACAll_OpenTemplate;
					string err;
					if (c != null && (err = c.OutError) != null)
					{
						
						// Only these two English error texts, meaning another dialog is open in
						// the host, produce a message; any other error is dropped silently.
						if (err.IndexOf("A dialog box is open. Close it and try again.", StringComparison.OrdinalIgnoreCase) > -1
						    || err.IndexOf("Outlook can't do this because a dialog box is open. Please close it and try again.", StringComparison.OrdinalIgnoreCase) > -1)
							System.Windows.Forms.MessageBox.Show(CoreGlobals.Lang["LID_MSGBOX_OTHER_MODAL_DIALOG"],CoreGlobals.Lang["LID_TITLE"],MessageBoxButtons.OK);
						return;
					}
				}
			);
		}		
		#endregion		
		#region selection logic
		/// <summary>
		/// The setter is empty here; CheckIfAnyStatusSelected assigns the getter's result to it so
		/// that an override can react to the current selection state.
		/// </summary>
		protected virtual bool AnyStatusSelected
		{
			get { return tblStatuses.Rows.Count > 0 && tblStatuses.SelectedRows != null && tblStatuses.SelectedRows.Count > 0; }
			set { }
		}
		
		public void CheckIfAnyStatusSelected()
		{
			AnyStatusSelected = AnyStatusSelected;
		}
		#endregion
		
		private void SyncProc_StatusItemChanged(object sender, DataGridViewCellEventArgs e) 
		{
			DataGridView me = (DataGridView) sender;
			DataGridViewRow rowSrc = me.Rows[e.RowIndex];
			FendeLio.Statuses.StatusItem item = (FendeLio.Statuses.StatusItem) rowSrc.Tag;
			DataGridViewRow rowDst = null;
			// Items that are null, temporary or unknown by name here are ignored.
			if (item != null && rowsByStatus.TryGetValue(item.Name, out rowDst))
			{
				DataGridViewCellCollection cellsDst = rowDst.Cells;
				DataGridViewCellCollection cellsSrc = rowSrc.Cells;
				for (int i=0; i<cellsDst.Count; i++)
				{
					// Only differing values are written, so unchanged cells stay unmarked; each
					// write raises this grid's CellValueChanged, which marks the cell as modified
					// here too.
					if (!cellsDst[i].Value.Equals(cellsSrc[i].Value))
						cellsDst[i].Value = cellsSrc[i].Value;
				}
			}
		}
		
		#region event handling
		void tblStatuses_CellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
			// Events raised while the grid has no cells are ignored (counted by rows: Mono's
			// GetCellCount(None) counts no cell at all).
			if (tblStatuses.RowCount > 0)
			{
				DataGridViewCell dgvCell = tblStatuses[e.ColumnIndex, e.RowIndex];
				if (e.ColumnIndex == (int) ColumnID.ACTIVE)
				{
					FendeLio.Statuses.StatusItem item = tblStatuses.Rows[e.RowIndex].Tag as FendeLio.Statuses.StatusItem;
					// Unchecking Active is refused for a status that is active now or by schedule:
					// the user sees an error and the box is set back to true.
					if (item != null && object.Equals(dgvCell.Value, false))
					{
						if (item.IsActive() || item.IsActiveFromSchedule())
						{
							// A scheduled status is named with a "Scheduled\" prefix in the
							// message.
							string statusName = (item.IsActiveFromSchedule() ? "Scheduled\\" : "") + tblStatuses[(int) ColumnID.STATUS_NAME,e.RowIndex].FormattedValue.ToString();
							MessageBox.Show(MSForm,
							                string.Format(ctlLang["Error_Active_Status"], statusName),
							                ERUtils.AppName,
							                MessageBoxButtons.OK, MessageBoxIcon.Error);
							dgvCell.Value = true;
						}
					}
				}
				// Marks the cell as modified for CountChanges and DoStatusItemUpdates; this also
				// happens when the value was just reset to true above.
				dgvCell.Tag = sender;
			}
		}
		
		void tblStatuses_SelectionChanged(object sender, EventArgs e)
		{
			CheckIfAnyStatusSelected();
		}		
		#endregion
		
		#region Windows Forms Designer generated code
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label lblInfo;
		protected System.Windows.Forms.DataGridView tblStatuses;
		protected System.Windows.Forms.ToolTip toolTip;
		protected System.Windows.Forms.Panel pnlButtons;
		private System.Windows.Forms.DataGridViewCheckBoxColumn colActive;
		private System.Windows.Forms.DataGridViewTextBoxColumn colName;
		private System.Windows.Forms.DataGridViewCheckBoxColumn colAutoResp;
		private System.Windows.Forms.DataGridViewCheckBoxColumn colAutoFwd;
		private System.Windows.Forms.DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn1;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
		private System.Windows.Forms.DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn2;
		private System.Windows.Forms.DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn3;
		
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
		
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CtlManageStatus));
			this.tblStatuses = new System.Windows.Forms.DataGridView();
			this.colActive = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.colName = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.colAutoResp = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.colAutoFwd = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.lblInfo = new System.Windows.Forms.Label();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.pnlButtons = new System.Windows.Forms.Panel();
			this.dataGridViewCheckBoxColumn1 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewCheckBoxColumn2 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.dataGridViewCheckBoxColumn3 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			((System.ComponentModel.ISupportInitialize)(this.tblStatuses)).BeginInit();
			this.SuspendLayout();
			// 
			// tblStatuses
			// 
			this.tblStatuses.AllowUserToAddRows = false;
			this.tblStatuses.AllowUserToDeleteRows = false;
			this.tblStatuses.AllowUserToResizeRows = false;
			this.tblStatuses.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.tblStatuses.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
			                                  	this.colActive,
			                                  	this.colName,
			                                  	this.colAutoResp,
			                                  	this.colAutoFwd});
			resources.ApplyResources(this.tblStatuses, "tblStatuses");
			this.tblStatuses.Name = "tblStatuses";
			this.tblStatuses.RowHeadersVisible = false;
			this.tblStatuses.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.tblStatuses.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.tblStatuses_CellValueChanged);
			this.tblStatuses.SelectionChanged += new System.EventHandler(this.tblStatuses_SelectionChanged);
			// 
			// colActive
			// 
			this.colActive.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
			resources.ApplyResources(this.colActive, "colActive");
			this.colActive.Name = "colActive";
			this.colActive.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.colActive.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
			// 
			// colName
			// 
			this.colName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.colName.FillWeight = 50F;
			resources.ApplyResources(this.colName, "colName");
			this.colName.Name = "colName";
			this.colName.ReadOnly = true;
			// 
			// colAutoResp
			// 
			this.colAutoResp.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.colAutoResp.FillWeight = 50F;
			resources.ApplyResources(this.colAutoResp, "colAutoResp");
			this.colAutoResp.Name = "colAutoResp";
			this.colAutoResp.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
			// 
			// colAutoFwd
			// 
			this.colAutoFwd.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.colAutoFwd.FillWeight = 50F;
			resources.ApplyResources(this.colAutoFwd, "colAutoFwd");
			this.colAutoFwd.Name = "colAutoFwd";
			this.colAutoFwd.Resizable = System.Windows.Forms.DataGridViewTriState.True;
			this.colAutoFwd.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
			// 
			// lblInfo
			// 
			resources.ApplyResources(this.lblInfo, "lblInfo");
			this.lblInfo.Name = "lblInfo";
			// 
			// pnlButtons
			// 
			resources.ApplyResources(this.pnlButtons, "pnlButtons");
			this.pnlButtons.Name = "pnlButtons";
			// 
			// dataGridViewCheckBoxColumn1
			// 
			this.dataGridViewCheckBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
			resources.ApplyResources(this.dataGridViewCheckBoxColumn1, "dataGridViewCheckBoxColumn1");
			this.dataGridViewCheckBoxColumn1.Name = "dataGridViewCheckBoxColumn1";
			this.dataGridViewCheckBoxColumn1.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.dataGridViewCheckBoxColumn1.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
			// 
			// dataGridViewTextBoxColumn1
			// 
			this.dataGridViewTextBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.dataGridViewTextBoxColumn1.FillWeight = 50F;
			resources.ApplyResources(this.dataGridViewTextBoxColumn1, "dataGridViewTextBoxColumn1");
			this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
			this.dataGridViewTextBoxColumn1.ReadOnly = true;
			// 
			// dataGridViewCheckBoxColumn2
			// 
			this.dataGridViewCheckBoxColumn2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.dataGridViewCheckBoxColumn2.FillWeight = 50F;
			resources.ApplyResources(this.dataGridViewCheckBoxColumn2, "dataGridViewCheckBoxColumn2");
			this.dataGridViewCheckBoxColumn2.Name = "dataGridViewCheckBoxColumn2";
			this.dataGridViewCheckBoxColumn2.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
			// 
			// dataGridViewCheckBoxColumn3
			// 
			this.dataGridViewCheckBoxColumn3.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.dataGridViewCheckBoxColumn3.FillWeight = 50F;
			resources.ApplyResources(this.dataGridViewCheckBoxColumn3, "dataGridViewCheckBoxColumn3");
			this.dataGridViewCheckBoxColumn3.Name = "dataGridViewCheckBoxColumn3";
			this.dataGridViewCheckBoxColumn3.Resizable = System.Windows.Forms.DataGridViewTriState.True;
			this.dataGridViewCheckBoxColumn3.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
			// 
			// CtlManageStatus
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.pnlButtons);
			this.Controls.Add(this.tblStatuses);
			this.Controls.Add(this.lblInfo);
			this.Name = "CtlManageStatus";
			((System.ComponentModel.ISupportInitialize)(this.tblStatuses)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
