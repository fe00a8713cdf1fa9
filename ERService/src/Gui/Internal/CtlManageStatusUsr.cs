/*
 * Lets users create, rename, delete and open user statuses in the inherited tblStatuses grid,
 * whose second column holds each status caption and is made editable here. Caption edits pass
 * through the grid's cell events: editing first releases the old caption on MSForm, then
 * validation rejects empty, standard or taken captions. When editing ends, a valid caption is
 * reserved again and, for a status not yet in store, assigned and registered as temporary.
 * Deleting a stored status only queues it in deletedStatuses. The queue is counted by CountChanges
 * and carried out by DoStatusItemUpdates before the base updates. Active or scheduled statuses are
 * refused.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using FendeLio;
using FendeLio.Gui;
using FendeLio.Statuses;

namespace ERService.Gui.Internal
{
    public class CtlManageStatusUsr : CtlManageStatus
    {
        #region Constructors

        public CtlManageStatusUsr()
        {
            InitializeComponent();
            // Column 1 holds the captions; unlocking it allows in-place renaming, and the
            // validating, begin-edit and end-edit handlers act only on that column.
            tblStatuses.Columns[1].ReadOnly = false;
            tblStatuses.CellValidating += tblStatuses_CellValidating;
            tblStatuses.CellValidated += tblStatuses_CellValidated;
            tblStatuses.CellBeginEdit += tblStatuses_CellBeginEdit;
            tblStatuses.CellEndEdit += tblStatuses_CellEndEdit;
            deletedStatuses = new List<StatusItem>(3);
        }
        
        #endregion

        #region Localization

        /// <summary>
        /// Localizes the base first, then sets the button tooltips from the same ctlLang; btnOpen
        /// uses the btnOpenTemplate key.
        /// </summary>
        public override void OnLocalized(ERLangControl ctlLang)
        {
            base.OnLocalized(ctlLang);
            toolTip.SetToolTip(btnNew, ctlLang["btnNew.Tooltip"]);
            toolTip.SetToolTip(btnRename, ctlLang["btnRename.Tooltip"]);
            toolTip.SetToolTip(btnDelete, ctlLang["btnDelete.Tooltip"]);
            toolTip.SetToolTip(btnOpen, ctlLang["btnOpenTemplate.Tooltip"]);
        }
        
        #endregion
        
        #region Internal service methods
        
        /// <summary>
        /// Does nothing if the caption cell is already being edited. Otherwise it makes that cell
        /// current and opens it for editing with its whole text selected.
        /// </summary>
        private void BeginEditStatusName(DataGridViewRow atRow)
        {
            DataGridViewCell cell = atRow.Cells[1];
            if (cell.IsInEditMode) return;
            tblStatuses.CurrentCell = cell;
            tblStatuses.BeginEdit(true);
        }

        /// <summary>
        /// Checks run in order empty, standard, taken, and the first failure wins; the taken check
        /// and the message box apply only while the cell is in edit mode. On failure the text
        /// becomes e.g. the empty-caption message, then ". ", then the choose-other-name message,
        /// and it is shown as the cell's ErrorText. Returns null when the caption passes.
        /// </summary>
        private string ValidateStatusCaption(string caption, DataGridViewCell cell)
        {
            string errMessage = null;
            if (string.IsNullOrEmpty(caption))
            {
                errMessage = ctlLang["Error_Empty_Caption"];
            }
            else if (MSForm.IsCaptionStandard(caption))
            {
                errMessage = ctlLang["Error_Standard_Caption"];
            }
            else if (MSForm.IsCaptionTaken(caption) && cell.IsInEditMode)
            {
                errMessage = ctlLang["Error_Taken_Caption"];
            }
            if (string.IsNullOrEmpty(errMessage))
            {
                // A passing caption clears any error marker left from an earlier attempt.
                cell.ErrorText = string.Empty;
            }
            else
            {
                errMessage = string.Format("{0}. {1}", errMessage, ctlLang["Error_Choose_Other_Name"]);
                if (cell.IsInEditMode)
                {
                    MessageBox.Show(MSForm, errMessage, ERUtils.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                cell.ErrorText = errMessage;
            }
            return errMessage;
        }
        
        #endregion
        
        #region Overrides

        #region Deleted statuses

        private List<StatusItem> deletedStatuses;

        #endregion

        #region Count changes

        /// <summary>
        /// Each queued deletion counts as one change on top of the base count; e.g. 2 queued
        /// deletions plus 3 base changes gives 5.
        /// </summary>
        public override int CountChanges()
        {
            return (deletedStatuses.Count + base.CountChanges());
        }

        #endregion

        #region Save changes

        /// <summary>
        /// Each queued status is removed from the store with one progress step, and the list
        /// reference is dropped before base.DoStatusItemUpdates runs.
        /// </summary>
        public override void DoStatusItemUpdates()
        {
            if (deletedStatuses.Count > 0)
            {
                foreach (StatusItem status in deletedStatuses)
                {
                    FormProgress.Instance.PerformStep(ctlLang["Progress_Delete"], status.Caption);
                    status.RemoveFromStore();
                }
                deletedStatuses = null; // We will no longer need the list
            }
            base.DoStatusItemUpdates();
        }

        #endregion

        #region Buttons management

        /// <summary>
        /// One flag enables open, delete and rename together; btnNew is not affected.
        /// </summary>
        protected override bool AnyStatusSelected
        {
            set
            {
                // open
                btnOpen.Enabled = value;

                // delete
                btnDelete.Enabled = value;

                // rename
                btnRename.Enabled = value;
            }
        }

        #endregion

        #endregion

        #region Event handlers

        #region Status caption validation

        /// <summary>
        /// Validates the pending text (FormattedValue) rather than the stored value, and cancels on
        /// any non-empty message so the user stays in the cell.
        /// </summary>
        private void tblStatuses_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            if (e.ColumnIndex == 1)
            {
                DataGridViewCell cell = tblStatuses[e.ColumnIndex, e.RowIndex];
                string caption = e.FormattedValue.ToString();
                string errMessage = ValidateStatusCaption(caption, cell);
                e.Cancel = (errMessage != null) && (errMessage.Length > 0);
            }
        }

        /// <summary>
        /// Once a cell in any column passes validation, its error marker is cleared.
        /// </summary>
        private void tblStatuses_CellValidated(object sender, DataGridViewCellEventArgs e)
        {
            DataGridViewCell cell = tblStatuses[e.ColumnIndex, e.RowIndex];
            cell.ErrorText = string.Empty;
        }

        /// <summary>
        /// Releases the caption being edited on MSForm, which ValidateStatusCaption consults for
        /// its taken check.
        /// </summary>
        private void tblStatuses_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            if (e.ColumnIndex == 1)
            {
                DataGridViewCell cell = tblStatuses[e.ColumnIndex, e.RowIndex];
                MSForm.FreeCaption(cell.FormattedValue.ToString());
            }
        }
        
        /// <summary>
        /// Revalidates outside edit mode, so neither the taken check nor the message box runs here.
        /// A valid caption is reserved again. Only a status not yet in store gets the new Caption
        /// and is added as temporary.
        /// </summary>
        private void tblStatuses_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == 1)
            {
                DataGridViewCell cell = tblStatuses[e.ColumnIndex, e.RowIndex];
                StatusItem status = tblStatuses.Rows[cell.RowIndex].Tag as StatusItem;
                string caption = cell.FormattedValue.ToString();
                string errMessage = ValidateStatusCaption(caption, cell);

                if (string.IsNullOrEmpty(errMessage))
                {
                    MSForm.ReserveCaption(caption);
                    if (!status.IsInStore())
                    {
                        status.Caption = caption;
                        MSForm.Statuses.AddTemporary(status);
                    }
                }
            }
        }
        
        #endregion
        
        #region Control buttons

        private void btnNew_Click(object sender, EventArgs e)
        {
            // CreateNewStatusItem returns the new row, which opens straight into caption editing.
            BeginEditStatusName(CreateNewStatusItem());
        }

        private void btnRename_Click(object sender, EventArgs e)
        {
            // Only the first selected row is renamed.
            DataGridViewSelectedRowCollection rows = tblStatuses.SelectedRows;
            if ((rows != null) && (rows.Count > 0))
            {
                DataGridViewRow row = rows[0];
                BeginEditStatusName(row);
            }
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            DataGridViewSelectedRowCollection rows = tblStatuses.SelectedRows;
            if ((rows != null) && (rows.Count > 0))
            {
                List<DataGridViewRow> rowsToRemove = new List<DataGridViewRow>(rows.Count);
                StatusItem status;
                string caption;
                foreach (DataGridViewRow row in rows)
                {
                    status = row.Tag as StatusItem;
                    // An active or schedule-active status is reported and kept; for a scheduled
                    // one, the name in the message is prefixed with Scheduled\.
                    if (status.IsActive() || status.IsActiveFromSchedule())
                    {
                        caption = string.Format("{0}{1}",
                                    (status.IsActiveFromSchedule() ? "Scheduled\\" : ""),
                                    row.Cells[1].FormattedValue.ToString());
                        MessageBox.Show(MSForm, string.Format(ctlLang["Error_Active_Status"], caption), ERUtils.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        // A temporary status was never stored, so it is only dropped from the
                        // grid, while a stored one is queued for DoStatusItemUpdates. In both
                        // cases its caption is freed for reuse.
                        if (!status.IsTemporary()) deletedStatuses.Add(row.Tag as StatusItem);
                        MSForm.FreeCaption(row.Cells[1].FormattedValue.ToString());
                        rowsToRemove.Add(row);
                    }
                }
                // Rows are removed after the loop because removing them inside it would change the
                // SelectedRows collection being enumerated.
                foreach (DataGridViewRow row in rowsToRemove)
                {
                    tblStatuses.Rows.Remove(row);
                }
                // Re-checks the selection after the rows have gone.
                CheckIfAnyStatusSelected();
            }
        }

        private void btnOpen_Click(object sender, EventArgs e)
        {
            OpenTemplate();
        }
        
        #endregion
        
        #endregion

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated code

        private IContainer components;
        private Button btnOpen;
        private Button btnDelete;
        private Button btnNew;
        private Button btnRename;

        /// <summary>
        /// Places the four buttons on the inherited pnlButtons; their text and layout come from the
        /// resources.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CtlManageStatusUsr));
            this.btnOpen = new Button();
            this.btnDelete = new Button();
            this.btnNew = new Button();
            this.btnRename = new Button();
            this.pnlButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlButtons
            // 
            this.pnlButtons.Controls.Add(this.btnRename);
            this.pnlButtons.Controls.Add(this.btnNew);
            this.pnlButtons.Controls.Add(this.btnOpen);
            this.pnlButtons.Controls.Add(this.btnDelete);
            // 
            // btnOpen
            // 
            resources.ApplyResources(this.btnOpen, "btnOpen");
            this.btnOpen.Name = "btnOpen";
            this.btnOpen.UseVisualStyleBackColor = true;
            this.btnOpen.Click += new EventHandler(this.btnOpen_Click);
            // 
            // btnDelete
            // 
            resources.ApplyResources(this.btnDelete, "btnDelete");
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new EventHandler(this.btnDelete_Click);
            // 
            // btnNew
            // 
            resources.ApplyResources(this.btnNew, "btnNew");
            this.btnNew.Name = "btnNew";
            this.btnNew.UseVisualStyleBackColor = true;
            this.btnNew.Click += new EventHandler(this.btnNew_Click);
            // 
            // btnRename
            // 
            resources.ApplyResources(this.btnRename, "btnRename");
            this.btnRename.Name = "btnRename";
            this.btnRename.UseVisualStyleBackColor = true;
            this.btnRename.Click += new EventHandler(this.btnRename_Click);
            // 
            // CtlManageStatusUsr
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "CtlManageStatusUsr";
            this.pnlButtons.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
