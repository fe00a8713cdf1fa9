/*
 * Keeps a multi-select list of string filter values. Values are added one at a time through a
 * FormInputFilter dialog and removed in bulk after the base class's ConfirmRemove. Add, Clear and
 * the remove handler call SetModifiedFlag. After each add or remove, the handlers either toggle
 * ValuesEnabled or call RefreshRemoveButton, so Remove is enabled only while something is
 * selected. Checking the filter box on an empty list opens the add dialog at once, and the box is
 * unchecked again if nothing was added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace ERService.Gui.Internal
{
    public delegate bool FilterNewValueValidator(CtlFilter.Mode theMode, string theNewValue, out string errMessage);

    public class CtlFilterList : CtlFilter
    {
        #region Member data

        /// <summary>
        /// Handed unchanged to each FormInputFilter that the Add button opens; this control never
        /// calls it itself.
        /// </summary>
        public ERService.Gui.FilterNewValueValidator NewValueValidator;

        #endregion

        #region Constructor(s)

        /// <summary>
        /// InitializeComponent must run first because RefreshRemoveButton reads list and btnRemove;
        /// with the list still empty, Remove starts disabled.
        /// </summary>
        public CtlFilterList(CtlFilter.Mode mode): base(mode)
        {
            InitializeComponent();
            RefreshRemoveButton();
        }

        /// <summary>
        /// Defaults to Accounts mode.
        /// </summary>
        public CtlFilterList(): this(CtlFilter.Mode.Accounts)
        {
        }

        #endregion

        #region Properties
        
        /// <summary>
        /// Returns the live ListBox item collection rather than a snapshot, so its Count follows
        /// every Add, Remove or Clear.
        /// </summary>
        public ICollection Values
        {
            get { return (list.Items); }
        }
        
        #endregion

        #region Service methods

        public override void RefreshRemoveButton()
        {
            // Needs at least one item and at least one selected item; the null check comes before
            // SelectedItems.Count is read.
            btnRemove.Enabled = (list.Items.Count > 0) && (list.SelectedItems != null) && (list.SelectedItems.Count > 0);
        }

        public void Add(string value)
        {
            list.Items.Add(value);
            SetModifiedFlag();
        }

        /// <summary>
        /// Removes the first matching item; a value that is not in the list leaves the list
        /// unchanged.
        /// </summary>
        public void Remove(string value)
        {
            list.Items.Remove(value);
        }

        public bool ContainsItem(string value)
        {
            return (list.Items.Contains(value));
        }

        /// <summary>
        /// No selection can survive an empty list, so Remove is disabled directly instead of
        /// through RefreshRemoveButton.
        /// </summary>
        public void Clear()
        {
            list.Items.Clear();
            btnRemove.Enabled = false;
            SetModifiedFlag();
        }

        #endregion
        
        #region Overrides

        /// <summary>
        /// Keeps the ListBox's own Enabled in step with the base flag, so disabling the values also
        /// greys out the list.
        /// </summary>
        public override bool ValuesEnabled
        {
            get { return (base.ValuesEnabled); }
            set
            {
                base.ValuesEnabled = value;
                list.Enabled = value;
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Opens the input dialog modally over the parent form and adds its Result on OK. After the
        /// first value (Count 1, less than 2) the values are switched on. From the second value on
        /// they are already on, so only the Remove button is refreshed.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            FormInputFilter form = new FormInputFilter(FilterMode, NewValueValidator);
            form.ShowInTaskbar = false;
            form.EnsureShow = true;
            if(form.ShowDialog(this.ParentForm) == DialogResult.OK)
            {
                Add(form.Result);
                if(Values.Count < 2)
                {
                    ValuesEnabled = true;
                }
                else
                {
                    RefreshRemoveButton();
                }
            }
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            // Returns before anything changes when there is no selection collection or the user
            // declines the confirmation.
            if ((list.SelectedItems == null) || (!ConfirmRemove())) return;
            
            // For some reason it's impossible to call .Remove() method on the Items collection,
            // after enumeration. Therefore we copy selected items to array,
            // then remove the items from the multiselect list.
            
            object[] n = new object[list.SelectedItems.Count];
            int i = 0;
            foreach (object removedItem in list.SelectedItems)
            {
                n[i++] = removedItem;
            }
            foreach (object removedItem in n)
            {
                list.Items.Remove(removedItem);
            }
            
            // Removing the last value switches the values off. Otherwise Remove follows what is
            // still selected; e.g. with 3 items and 2 selected and removed, 1 item remains and
            // Remove is refreshed.
            if(Values.Count == 0)
            {
                ValuesEnabled = false;
            }
            else
            {
                RefreshRemoveButton();
            }
            SetModifiedFlag();
        }

        /// <summary>
        /// Every selection change re-decides whether Remove is usable.
        /// </summary>
        private void list_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshRemoveButton();
        }

        protected override void chkFilter_CheckedChanged(object sender, EventArgs e)
        {
            base.chkFilter_CheckedChanged(sender, e);

            // If user enables filtering in an empty filter list,
            // we will initiate "Add" action. If user cancels, set checkbox back to "unchecked".

            if (chkFilter.Checked && list.Items.Count == 0)
            {
                btnAdd_Click(sender, e);
                // btnAdd_Click adds only when the dialog returns OK, so a list that is still empty
                // here means the dialog was cancelled.
                if (list.Items.Count == 0)
                {
                    chkFilter.Checked = false;
                }
            }
        }

        #endregion

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit dispose and only if it was created.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated code

        private IContainer components;
        /// <summary>
        /// Protected so that derived controls can reach the ListBox directly.
        /// </summary>
        protected ListBox list;

        /// <summary>
        /// Wires the inherited btnAdd and btnRemove to this class's handlers and sets extended
        /// multi-selection. It then moves each child to index 0 in turn, so the control moved last,
        /// the list, ends up frontmost in z-order.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CtlFilterList));
            this.list = new ListBox();
            this.SuspendLayout();
            // 
            // btnAdd
            // 
            this.btnAdd.Click += new EventHandler(this.btnAdd_Click);
            // 
            // btnRemove
            // 
            this.btnRemove.Click += new EventHandler(this.btnRemove_Click);
            // 
            // list
            // 
            this.list.FormattingEnabled = true;
            resources.ApplyResources(this.list, "list");
            this.list.Name = "list";
            this.list.SelectionMode = SelectionMode.MultiExtended;
            this.list.SelectedIndexChanged += new EventHandler(this.list_SelectedIndexChanged);
            // 
            // CtlFilterList
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.list);
            this.Name = "FilterListCtrl";
            this.Controls.SetChildIndex(this.chkFilter, 0);
            this.Controls.SetChildIndex(this.btnAddrBook, 0);
            this.Controls.SetChildIndex(this.btnAdd, 0);
            this.Controls.SetChildIndex(this.btnRemove, 0);
            this.Controls.SetChildIndex(this.list, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
