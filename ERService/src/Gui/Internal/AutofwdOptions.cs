/*
 * Shows a list of auto-forward rules in a grid and collects edits until they are saved.
 * LoadOptions fills the grid from the caller's list. New, Edit, Remove, double clicks and in-grid
 * cell edits then record pending changes without touching that list. Each row's Tag holds its
 * current rule, and each rule's Tag marks it as unchanged (null), newly added (the modRules list)
 * or an edited clone (the original rule). SaveOptions applies the pending removals and then the
 * modifications to the loaded list, and clears them.
 */
namespace ERService.Gui.Internal
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using ERService.Properties;
	using FendeLio.Messages;
	using FendeLio.Gui;

	public class AutofwdOptions : BaseOptionsPanel
	{
		#region Designer controls

		/// <summary>
		/// The wizard opened most recently by New or Edit; each of them creates a fresh one.
		/// </summary>
		private FormAutofwdWizard wizard;

		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Label lblRules;
		private System.Windows.Forms.DataGridView tblRules;
		private System.Windows.Forms.Button btnNew;
		private System.Windows.Forms.Button btnRemove;
		private System.Windows.Forms.Button btnEdit;

		private System.Windows.Forms.DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn1;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
		private System.Windows.Forms.DataGridViewComboBoxColumn dataGridViewComboBoxColumn1;
		private System.Windows.Forms.DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn2;

		private FendeLio.ERLangControl ctlLang;
		private System.Windows.Forms.DataGridViewCheckBoxColumn colEnabled;
		private System.Windows.Forms.DataGridViewTextBoxColumn colFrom;
		private System.Windows.Forms.DataGridViewTextBoxColumn colTo;
		private System.Windows.Forms.DataGridViewComboBoxColumn colComp;
		private System.Windows.Forms.DataGridViewCheckBoxColumn colAttach;

		#endregion

		/// <summary>
		/// The list passed to LoadOptions; only SaveOptions changes it, so it must be non-null
		/// whenever there are changes to save.
		/// </summary>
		private IList<AutofwdRule> rules;
		/// <summary>
		/// Pending new rules and edited clones, each held once, to be written into rules on save.
		/// </summary>
		private List<AutofwdRule> modRules;
		/// <summary>
		/// Original rules from rules that are to be taken out on save.
		/// </summary>
		private List<AutofwdRule> remRules;
		/// <summary>
		/// Set while SetRule writes cells itself, so tblRules_CellValueChanged ignores those writes
		/// instead of treating them as user edits.
		/// </summary>
		private bool programmicalCellValueChange;

		public AutofwdOptions()
		{
			InitializeComponent();
			modRules = new List<AutofwdRule>();
			remRules = new List<AutofwdRule>();

			HeaderCellWithIcon cell;
			
			cell = new HeaderCellWithIcon(Resources.Autofwd_Enable_Icon);
			colEnabled.HeaderCell = cell;

			cell = new HeaderCellWithIcon(Resources.Autofwd_Attachment_Icon);
			colAttach.HeaderCell = cell;

			// Compression cells hold a compression level, the value Add and SetRule write to
			// column 3, and show its String text.
			colComp.DisplayMember = "String";
			colComp.ValueMember = "Level";
			colComp.DataSource = MailCompression.Compressions;
		}

		public void OnLocalized()
		{
			colEnabled.HeaderText = ctlLang["colEnabled.HeaderText"];
			colEnabled.ToolTipText = ctlLang["colEnabled.ToolTipText"];
			colFrom.HeaderText = ctlLang["colFrom.HeaderText"];
			colFrom.ToolTipText = ctlLang["colFrom.ToolTipText"];
			colTo.HeaderText = ctlLang["colTo.HeaderText"];
			colTo.ToolTipText = ctlLang["colTo.ToolTipText"];
			colComp.HeaderText = ctlLang["colComp.HeaderText"];
			colComp.ToolTipText = ctlLang["colComp.ToolTipText"];
			colAttach.HeaderText = ctlLang["colAttach.HeaderText"];
			colAttach.ToolTipText = ctlLang["colAttach.ToolTipText"];
		}

		public void LoadOptions(IList<AutofwdRule> rules)
		{
			IsLoaded = false;

			tblRules.Rows.Clear();
			modRules.Clear();
			remRules.Clear();
			this.rules = rules;

			if (rules != null)
			{
				foreach (AutofwdRule rule in rules)
				{
					// Clearing Tag marks every loaded rule as unchanged, so GetRule clones it
					// before any edit.
					rule.Tag = null;
					Add(rule);
				}
			}

			IsLoaded = true;

			// Enables Edit and Remove only if the refilled grid has a selection.
			IfRulesSelected();
		}

		public void Add(AutofwdRule rule)
		{
			DataGridViewRow newRow = new DataGridViewRow();
			// Values follow the column order enabled, senders, recipient, compression level,
			// attachments; SetRule and tblRules_CellValueChanged use the same indices 0 to 4.
			newRow.CreateCells(
				tblRules,
				rule.Enabled,
				rule.SendersString(",", false),
				rule.Recipient.FullNameAndEAddress,
				rule.Compression.Level,
				rule.Attachments
			);
			newRow.Tag = rule;
			tblRules.Rows.Add(newRow);
		}

		/// <summary>
		/// Returns the row's rule ready to edit. An unchanged rule (Tag null) is always cloned, so
		/// the loaded list keeps its object. A rule that is already a clone or newly added is
		/// returned as is unless alwaysClone asks for a copy. The wizard path asks for one, so a
		/// cancelled dialog leaves the row intact.
		/// </summary>
		AutofwdRule GetRule(DataGridViewRow row, bool alwaysClone)
		{
			AutofwdRule rule = row.Tag as AutofwdRule;
			if (rule.Tag == null || alwaysClone)
			{
				rule = (AutofwdRule) rule.Clone();
				rule.StartPropertyInit();
			}
			return rule;
		}

		/// <summary>
		/// When rule is not the row's current rule, it takes that rule's place in the row and in
		/// modRules. For example, editing loaded rule A gives clone A1 with Tag A. Editing again
		/// gives A2, which replaces A1 in modRules and inherits Tag A, so saving swaps A for A2 in
		/// one step. syncRow rewrites the cells from the rule.
		/// </summary>
		void SetRule(DataGridViewRow row, AutofwdRule rule, bool syncRow)
		{
			if (!rule.Equals(row.Tag))
			{
				AutofwdRule origRule = row.Tag as AutofwdRule;
				if (origRule.Tag != null)
				{
					//rules have not been added or removed yet, and their rule has already been changed once
					modRules.Remove(origRule);
					rule.Tag = origRule.Tag;
				}
				else
				{
					rule.Tag = origRule;
				}

				row.Tag = rule;
				modRules.Add(rule);

				Modified = true;
			}

			if (syncRow)
			{
				programmicalCellValueChange = true;
				row.Cells[0].Value = rule.Enabled;
				row.Cells[1].Value = rule.SendersString(",", false);
				row.Cells[2].Value = rule.Recipient.FullNameAndEAddress;
				row.Cells[3].Value = rule.Compression.Level;
				row.Cells[4].Value = rule.Attachments;
				programmicalCellValueChange = false;
			}
		}

		AutofwdRule GetOriginalRule(AutofwdRule rule)
		{
			if (rule.Tag != null && rule.Tag != modRules)
			{
				//rules have not been added or removed yet, and their rule has already been changed once
				rule = rule.Tag as AutofwdRule;
				return rule;
			}
			return null;
		}

		/// <summary>
		/// Edits exactly one selected row through the wizard; zero or several selected rows only
		/// show an error.
		/// </summary>
		void EditSelectedRow()
		{
			DataGridViewSelectedRowCollection rows = this.tblRules.SelectedRows;
			if (rows != null && rows.Count > 0)
			{
				if (rows.Count == 1)
				{
					wizard = new FormAutofwdWizard(GetRule(rows[0], true));
					if (wizard.ShowDialog() == DialogResult.OK)
					{
						SetRule(rows[0], wizard.Rule, true);
					}
				}
				else
				{
					this.DisplayError(ctlLang["Error_EditingMultiple"]);
				}
			}
			else
			{
				this.DisplayError(ctlLang["Error_EditingNone"]);
			}
		}

		/// <summary>
		/// Enables Edit and Remove exactly when at least one row is selected, and returns that
		/// state.
		/// </summary>
		bool IfRulesSelected()
		{
			DataGridViewSelectedRowCollection rows = this.tblRules.SelectedRows;

			bool flag = (rows != null && rows.Count > 0);

			this.btnEdit.Enabled = this.btnRemove.Enabled = flag;

			return flag;
		}

		private void btnNew_Click(object sender, System.EventArgs e)
		{
			wizard = new FormAutofwdWizard();
			if (wizard.ShowDialog(this) == DialogResult.OK)
			{
				AutofwdRule rule = wizard.Rule;
				// Tagging the rule with modRules marks it as new, so SaveOptions appends it and
				// removing it only drops it from modRules.
				rule.Tag = modRules;
				Add(rule);
				modRules.Add(rule);
				Modified = true;
			}
			IfRulesSelected();
		}

		private void btnRemove_Click(object sender, System.EventArgs e)
		{
			DataGridViewSelectedRowCollection rows = this.tblRules.SelectedRows;
			if (rows != null || rows.Count > 0)
			{
				// Rows are copied out first because removing them from the grid changes
				// SelectedRows during the loop.
				DataGridViewRow[] selectedRows = new DataGridViewRow[rows.Count];
				int i = 0;
				foreach (DataGridViewRow row in rows)
				{
					selectedRows[i] = row;
					i++;
				}

				foreach (DataGridViewRow row in selectedRows)
				{
					tblRules.Rows.Remove(row);

					AutofwdRule rule = row.Tag as AutofwdRule;
					AutofwdRule origRule = GetOriginalRule(rule);
					if (rule.Tag == modRules)
					{
						//rules have not been added or removed yet, so we're undoing the update
						modRules.Remove(rule);
						if (origRule != null)
							remRules.Add(origRule);
					}
					else
					{
						// A loaded rule that is still unchanged is queued for removal itself. An
						// edited clone is dropped from modRules and its original is queued
						// instead.
						if (origRule == null)
							remRules.Add(rule);
						else
						{
							modRules.Remove(rule);
							remRules.Add(origRule);
						}
					}
				}
				Modified = true;
			}
			IfRulesSelected();
		}

		private void btnEdit_Click(object sender, System.EventArgs e)
		{
			EditSelectedRow();
		}

		private void tblRules_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
		{
			DataGridViewSelectedRowCollection rows = this.tblRules.SelectedRows;
			if (rows != null && rows.Count > 0)
			{
				EditSelectedRow();
			}
		}

		public void DisplayError(string error)
		{
			MessageBox.Show(ParentForm, error, ParentForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);			
		}

		/// <summary>
		/// A rule edited several times counts once, since SetRule replaces its earlier clone in
		/// modRules.
		/// </summary>
		public override int CountChanges()
		{
			return remRules.Count + modRules.Count;
		}

		public void SaveOptions()
		{
			// Removals are applied first, with one progress step per rule, then updates.
			if (remRules.Count > 0)
			{
				FormProgress.Instance.SetProgress(ctlLang["FwdRules_Deleting"]);
				foreach (AutofwdRule rule in remRules)
				{
					rules.Remove(rule);
					FormProgress.Instance.PerformStep();
				}
				remRules.Clear();
			}

			if (modRules.Count > 0)
			{
				FormProgress.Instance.SetProgress(ctlLang["FwdRules_Updating"]);
				foreach (AutofwdRule rule in modRules)
				{
					// An edited clone replaces its original at the same index, so the order of
					// rules is kept. A new rule, or a clone whose original is no longer in the
					// list, is appended.
					AutofwdRule origRule = rule.Tag as AutofwdRule;
					int pos = -1;
					if (origRule != null)
					{
						pos = rules.IndexOf(origRule);
						if (pos >= 0)
						{
							rules.RemoveAt(pos);
						}
					}

					if (pos >= 0)
						rules.Insert(pos, rule);
					else
						rules.Add(rule);

					// Clearing Tag makes the saved rule count as unchanged, so a later edit clones
					// it again.
					rule.Tag = null;
					rule.EndPropertyInit();

					FormProgress.Instance.PerformStep();
				}
				modRules.Clear();
			}

			Modified = false;
		}

		private void tblRules_CellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
			// Skips writes made by SetRule and events for the header row (RowIndex -1).
			if (!programmicalCellValueChange && tblRules.Rows.Count > 0 && e.RowIndex >= 0)
			{
				DataGridViewCell cell = tblRules[e.ColumnIndex, e.RowIndex];
				// Without alwaysClone, the first edit of an unchanged row clones it and later
				// edits change that clone directly. SetRule records it in modRules only when it is
				// a new object.
				AutofwdRule rule = GetRule(cell.OwningRow, false);
				bool setRule = true;
				
				switch (e.ColumnIndex)
				{
					case 0: //enable/disable
						rule.Enabled = (bool) cell.Value;
						break;

					case 1: //senders
					case 2: //recipient
						// Senders and recipient are read-only columns, so nothing is written to
						// the rule and Modified is not forced.
						setRule = false;
						break;

					case 3: //compression
						// The cell holds a level, which is turned back into a compression object
						// for the rule.
						rule.Compression = MailCompression.ConvertFrom((MailCompressionLevel) cell.Value);
						break;

					case 4: //attachments
						rule.Attachments = (bool) cell.Value;
						break;
				}

				SetRule(cell.OwningRow, rule, false);

				if (setRule)
					Modified = true;
			}
		}

		private void tblRules_SelectionChanged(object sender, System.EventArgs e)
		{
			IfRulesSelected();
		}

		private void tblRules_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
		{
			// In the compression column, a click on a cell that is not yet current first makes it
			// current. Clicks on the current cell, or on a header (index -1), are left to the
			// grid.
			if (e.ColumnIndex == colComp.Index)
			{
				DataGridViewCell currCell = tblRules.CurrentCell;
				if (currCell != null && currCell.RowIndex == e.RowIndex && currCell.ColumnIndex == e.ColumnIndex)
					return;

				if (e.RowIndex != -1 && e.ColumnIndex != -1)
				{
					tblRules.CurrentCell = tblRules.Rows[e.RowIndex].Cells[e.ColumnIndex];
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AutofwdOptions));
			this.lblRules = new System.Windows.Forms.Label();
			this.tblRules = new System.Windows.Forms.DataGridView();
			this.colEnabled = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.colFrom = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.colTo = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.colComp = new System.Windows.Forms.DataGridViewComboBoxColumn();
			this.colAttach = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.btnNew = new System.Windows.Forms.Button();
			this.btnRemove = new System.Windows.Forms.Button();
			this.btnEdit = new System.Windows.Forms.Button();
			this.dataGridViewCheckBoxColumn1 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewComboBoxColumn1 = new System.Windows.Forms.DataGridViewComboBoxColumn();
			this.dataGridViewCheckBoxColumn2 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.ctlLang = new FendeLio.ERLangControl();
			((System.ComponentModel.ISupportInitialize)(this.tblRules)).BeginInit();
			this.SuspendLayout();
			// 
			// lblRules
			// 
			resources.ApplyResources(this.lblRules, "lblRules");
			this.lblRules.Name = "lblRules";
			// 
			// tblRules
			// 
			this.tblRules.AllowUserToAddRows = false;
			this.tblRules.AllowUserToDeleteRows = false;
			this.tblRules.AllowUserToResizeRows = false;
			resources.ApplyResources(this.tblRules, "tblRules");
			this.tblRules.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.tblRules.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
				this.colEnabled,
				this.colFrom,
				this.colTo,
				this.colComp,
				this.colAttach});
			this.tblRules.Name = "tblRules";
			this.tblRules.RowHeadersVisible = false;
			this.tblRules.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.tblRules.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.tblRules_CellValueChanged);
			this.tblRules.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.tblRules_CellDoubleClick);
			this.tblRules.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.tblRules_CellMouseDown);
			this.tblRules.SelectionChanged += new System.EventHandler(this.tblRules_SelectionChanged);
			this.tblRules.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.tblRules_CellValueChanged);
			// 
			// colEnabled
			// 
			this.colEnabled.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			resources.ApplyResources(this.colEnabled, "colEnabled");
			this.colEnabled.Name = "colEnabled";
			this.colEnabled.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			// 
			// colFrom
			// 
			this.colFrom.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.colFrom.FillWeight = 50F;
			resources.ApplyResources(this.colFrom, "colFrom");
			this.colFrom.Name = "colFrom";
			this.colFrom.ReadOnly = true;
			// 
			// colTo
			// 
			this.colTo.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.colTo.FillWeight = 50F;
			resources.ApplyResources(this.colTo, "colTo");
			this.colTo.Name = "colTo";
			this.colTo.ReadOnly = true;
			// 
			// colComp
			// 
			this.colComp.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
			this.colComp.DropDownWidth = 4;
			resources.ApplyResources(this.colComp, "colComp");
			this.colComp.Name = "colComp";
			this.colComp.Resizable = System.Windows.Forms.DataGridViewTriState.True;
			this.colComp.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
			// 
			// colAttach
			// 
			this.colAttach.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			resources.ApplyResources(this.colAttach, "colAttach");
			this.colAttach.Name = "colAttach";
			this.colAttach.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.colAttach.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
			// 
			// btnNew
			// 
			resources.ApplyResources(this.btnNew, "btnNew");
			this.btnNew.Name = "btnNew";
			this.btnNew.UseVisualStyleBackColor = true;
			this.btnNew.Click += new System.EventHandler(this.btnNew_Click);
			// 
			// btnRemove
			// 
			resources.ApplyResources(this.btnRemove, "btnRemove");
			this.btnRemove.Name = "btnRemove";
			this.btnRemove.UseVisualStyleBackColor = true;
			this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
			// 
			// btnEdit
			// 
			resources.ApplyResources(this.btnEdit, "btnEdit");
			this.btnEdit.Name = "btnEdit";
			this.btnEdit.UseVisualStyleBackColor = true;
			this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
			// 
			// dataGridViewCheckBoxColumn1
			// 
			this.dataGridViewCheckBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			resources.ApplyResources(this.dataGridViewCheckBoxColumn1, "dataGridViewCheckBoxColumn1");
			this.dataGridViewCheckBoxColumn1.Name = "dataGridViewCheckBoxColumn1";
			this.dataGridViewCheckBoxColumn1.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			// 
			// dataGridViewTextBoxColumn1
			// 
			this.dataGridViewTextBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.dataGridViewTextBoxColumn1.FillWeight = 50F;
			resources.ApplyResources(this.dataGridViewTextBoxColumn1, "dataGridViewTextBoxColumn1");
			this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
			this.dataGridViewTextBoxColumn1.ReadOnly = true;
			// 
			// dataGridViewTextBoxColumn2
			// 
			this.dataGridViewTextBoxColumn2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.dataGridViewTextBoxColumn2.FillWeight = 50F;
			resources.ApplyResources(this.dataGridViewTextBoxColumn2, "dataGridViewTextBoxColumn2");
			this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
			this.dataGridViewTextBoxColumn2.ReadOnly = true;
			// 
			// dataGridViewComboBoxColumn1
			// 
			this.dataGridViewComboBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
			this.dataGridViewComboBoxColumn1.DropDownWidth = 4;
			resources.ApplyResources(this.dataGridViewComboBoxColumn1, "dataGridViewComboBoxColumn1");
			this.dataGridViewComboBoxColumn1.Name = "dataGridViewComboBoxColumn1";
			this.dataGridViewComboBoxColumn1.Resizable = System.Windows.Forms.DataGridViewTriState.True;
			this.dataGridViewComboBoxColumn1.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
			// 
			// dataGridViewCheckBoxColumn2
			// 
			this.dataGridViewCheckBoxColumn2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			resources.ApplyResources(this.dataGridViewCheckBoxColumn2, "dataGridViewCheckBoxColumn2");
			this.dataGridViewCheckBoxColumn2.Name = "dataGridViewCheckBoxColumn2";
			this.dataGridViewCheckBoxColumn2.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.dataGridViewCheckBoxColumn2.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
			// 
			// ctlLang
			// 
			this.ctlLang.BackColor = System.Drawing.Color.White;
			resources.ApplyResources(this.ctlLang, "ctlLang");
			this.ctlLang.Name = "ctlLang";
			this.ctlLang.TextOffset = new System.Drawing.Point(0, 0);
			this.ctlLang.UnparsedTexts = ((System.Collections.Generic.List<string>)(resources.GetObject("ctlLang.UnparsedTexts")));
			// 
			// AutofwdOptions
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.ctlLang);
			this.Controls.Add(this.btnEdit);
			this.Controls.Add(this.btnRemove);
			this.Controls.Add(this.btnNew);
			this.Controls.Add(this.tblRules);
			this.Controls.Add(this.lblRules);
			this.Name = "AutofwdOptions";
			((System.ComponentModel.ISupportInitialize)(this.tblRules)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
