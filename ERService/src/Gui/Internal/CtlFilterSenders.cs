/*
 * Holds a senders filter as a read-only grid of address and full name. Each row's Tag carries its
 * Contact, and the emails map indexes the same contacts by EAddress so that duplicates are
 * skipped. Contacts come in from the address-book button's GotContactsEvent or through Add, and
 * leave through the Remove button after ConfirmRemove. RefreshControls syncs the filter checkbox
 * with whether any rows exist. It also disables the grid and buttons while the my-contacts box is
 * checked. Most changes call SetModifiedFlag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using FendeLio.Contacts;

namespace ERService.Gui.Internal
{
    public class CtlFilterSenders : CtlFilter
    {
        #region Member data

        /// <summary>
        /// Keyed by EAddress and kept in step with the grid rows. Add looks only here for
        /// duplicates, and the remove handler deletes entries by each removed row's contact
        /// address.
        /// </summary>
        private Dictionary<string, Contact> emails;

        #endregion

        #region Constructors

        public CtlFilterSenders() : base(CtlFilter.Mode.Senders)
        {
            InitializeComponent();
            emails = new Dictionary<string, Contact>(5);
        }
        
        #endregion

        #region Properties

        public bool CheckedMyContacts
        {
            get { return (chkMyContactsFilter.Checked); }
            set { chkMyContactsFilter.Checked = value; }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Always reads true and ignores assignments; enabling of the grid and buttons is decided
        /// by RefreshControls instead.
        /// </summary>
        public override bool ValuesEnabled
        {
            get { return (true); }
            set { }
        }

        #endregion

        #region Service methods

        /// <summary>
        /// With bUpdateChkFilter set, the filter checkbox is forced to match whether any rows
        /// exist, and the control is marked modified only if the box actually changed. For example,
        /// clearing all rows while the box is checked unchecks it. While CheckedMyContacts is true,
        /// the checkbox, grid, address-book button and Remove are all disabled regardless of the
        /// rows.
        /// </summary>
        public void RefreshControls(bool bUpdateChkFilter)
        {
            bool allow = CheckedMyContacts;
            int rows = table.Rows.Count;
            bool isAnyRow = (rows > 0);
            // A missing selection collection counts as no selection.
            int selected = ((table.Rows.Count == 0) || (table.SelectedRows == null)) ? 0 : table.SelectedRows.Count;

            if (bUpdateChkFilter && (chkFilter.Checked != isAnyRow))
            {
                chkFilter.Checked = isAnyRow;
                SetModifiedFlag();
            }
            chkFilter.Enabled = !allow;
            table.Enabled = (rows > 0) && !allow;
            btnAddrBook.EnabledIfAvailable = !allow;
            btnRemove.Enabled = (selected > 0) && (!allow);
        }

        /// <summary>
        /// Applies the same Remove rule as the last step of RefreshControls without touching the
        /// other controls.
        /// </summary>
        public override void RefreshRemoveButton()
        {
            bool allow = CheckedMyContacts;
            int selected = ((table.Rows.Count == 0) || (table.SelectedRows == null)) ? 0 : table.SelectedRows.Count;
            btnRemove.Enabled = (selected > 0)  && (!allow);
        }

        public void Add(Contact contact)
        {
            // A contact whose EAddress is already present is skipped silently, so adding the same
            // address twice leaves one row. Cells are filled in column order: address, then full
            // name.
            if (!emails.ContainsKey(contact.EAddress))
            {
                DataGridViewRow dgvRow = new DataGridViewRow();
                dgvRow.CreateCells(table, contact.EAddress, contact.Fullname);
                dgvRow.Tag = contact;
                table.Rows.Add(dgvRow);
                emails.Add(contact.EAddress, contact);
                // Passing true checks the filter box as soon as the first row exists.
                RefreshControls(true);
                SetModifiedFlag();
            }
        }

        /// <summary>
        /// Each contact goes through the single Add, so duplicates inside the collection are
        /// skipped too and RefreshControls runs once per new contact.
        /// </summary>
        public void Add(ICollection<Contact> contacts)
        {
            foreach (Contact contact in contacts)
            {
                Add(contact);
            }
        }

        public void Clear()
        {
            // Clears the grid and the map together; RefreshControls(true) then unchecks the filter
            // box.
            table.Rows.Clear();
            emails.Clear();
            RefreshControls(true);
            SetModifiedFlag();
        }

        #endregion
        
        #region Access

        public DataGridViewRowCollection Rows
        {
            get { return (table.Rows); }
        }

        /// <summary>
        /// Returns the Contact stored in the row's Tag; the as cast yields null when the Tag holds
        /// anything else.
        /// </summary>
        public Contact this[int i]
        {
            get { return (this.Rows[i].Tag as Contact); }
        }

        public int Count
        {
            get { return (this.Rows.Count); }
        }

        #endregion
        
        #region Event handlers

        /// <summary>
        /// Layout is suspended around the bulk add; the final RefreshControls(true) syncs the
        /// controls once more after all contacts are in.
        /// </summary>
        private void btnAddrBook_GotContactsEvent()
        {
            table.SuspendLayout();
            Add(btnAddrBook.Contacts);
            table.ResumeLayout();
            RefreshControls(true);
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            if (table.SelectedRows == null) return;
            if (!ConfirmRemove()) return;
            
            // Selected rows are copied first because removing rows changes SelectedRows while it
            // would still be enumerated.
            List<DataGridViewRow> rowsToRemove = new List<DataGridViewRow>(table.SelectedRows.Count);
            foreach (DataGridViewRow row in table.SelectedRows)
            {
                rowsToRemove.Add(row);
            }
            table.SuspendLayout();
            foreach (DataGridViewRow row in rowsToRemove)
            {
                Rows.Remove(row);
                emails.Remove((row.Tag as Contact).EAddress);
            }
            table.ResumeLayout();
            // Passes true only once the grid is empty, so the filter box is unchecked then but
            // left as the user set it while rows remain.
            RefreshControls(table.Rows.Count == 0);
            SetModifiedFlag();
        }

        private void table_SelectionChanged(object sender, EventArgs e)
        {
            // false keeps the filter box untouched; only the enabled states follow the selection.
            RefreshControls(false);
        }

        private void chkMyContactsFilter_CheckedChanged(object sender, EventArgs e)
        {
            RefreshControls(false);
            SetModifiedFlag();
        }
        
        protected override void chkFilter_CheckedChanged(object sender, EventArgs e)
        {
            base.chkFilter_CheckedChanged(sender, e);
            if (chkFilter.Checked && (table.Rows.Count == 0))
            {
                // User enabled filtering (both Inclusive and Exclusive) without selected addresses.
                // Force user to add contacts.
                
                chkFilter.Checked = false;
                // The box is unchecked before the address book opens. If contacts then arrive
                // through GotContactsEvent, Add's RefreshControls(true) checks it again.
                btnAddrBook.ClickHandler();
            }
        }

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
        private DataGridView table;
        private DataGridViewTextBoxColumn colEmail;
        private DataGridViewTextBoxColumn colName;
        private CheckBox chkMyContactsFilter;

        /// <summary>
        /// Gives the two read-only text columns equal fill weights of 50, so each takes half the
        /// grid width. The grid uses full-row selection, so SelectedRows always holds whole rows.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CtlFilterSenders));
            this.table = new DataGridView();
            this.colEmail = new DataGridViewTextBoxColumn();
            this.colName = new DataGridViewTextBoxColumn();
            this.chkMyContactsFilter = new CheckBox();
            ((ISupportInitialize)(this.table)).BeginInit();
            this.SuspendLayout();
            // 
            // chkFilter
            // 
            resources.ApplyResources(this.chkFilter, "chkFilter");
            // 
            // btnAdd
            // 
            resources.ApplyResources(this.btnAdd, "btnAdd");
            // 
            // btnRemove
            // 
            resources.ApplyResources(this.btnRemove, "btnRemove");
            this.btnRemove.Click += new EventHandler(this.btnRemove_Click);
            // 
            // btnAddrBook
            // 
            this.btnAddrBook.AddrBookToLabel = "Add";
            this.btnAddrBook.Image = null;
            resources.ApplyResources(this.btnAddrBook, "btnAddrBook");
            this.btnAddrBook.GotContactsEvent += new AddressBookButton.GotContacts(this.btnAddrBook_GotContactsEvent);
            // 
            // table
            // 
            this.table.AllowUserToAddRows = false;
            this.table.AllowUserToDeleteRows = false;
            this.table.BackgroundColor = Color.White;
            this.table.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.table.Columns.AddRange(new DataGridViewColumn[] { this.colEmail, this.colName });
            resources.ApplyResources(this.table, "table");
            this.table.Name = "table";
            this.table.ReadOnly = true;
            this.table.RowHeadersVisible = false;
            this.table.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.table.SelectionChanged += new EventHandler(this.table_SelectionChanged);
            // 
            // colEmail
            // 
            this.colEmail.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.colEmail.FillWeight = 50F;
            resources.ApplyResources(this.colEmail, "colEmail");
            this.colEmail.Name = "colEmail";
            this.colEmail.ReadOnly = true;
            // 
            // colName
            // 
            this.colName.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.colName.FillWeight = 50F;
            resources.ApplyResources(this.colName, "colName");
            this.colName.Name = "colName";
            this.colName.ReadOnly = true;
            // 
            // chkMyContactsFilter
            // 
            resources.ApplyResources(this.chkMyContactsFilter, "chkMyContactsFilter");
            this.chkMyContactsFilter.Name = "chkMyContactsFilter";
            this.chkMyContactsFilter.UseVisualStyleBackColor = true;
            this.chkMyContactsFilter.CheckedChanged += new EventHandler(this.chkMyContactsFilter_CheckedChanged);
            // 
            // CtlFilterSenders
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.chkMyContactsFilter);
            this.Controls.Add(this.table);
            this.Name = "CtlFilterSenders";
            this.Controls.SetChildIndex(this.chkFilter, 0);
            this.Controls.SetChildIndex(this.btnAdd, 0);
            this.Controls.SetChildIndex(this.btnRemove, 0);
            this.Controls.SetChildIndex(this.table, 0);
            this.Controls.SetChildIndex(this.btnAddrBook, 0);
            this.Controls.SetChildIndex(this.chkMyContactsFilter, 0);
            ((ISupportInitialize)(this.table)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
