/*
 * Edits one RecurrencePattern on a wizard page: Init copies every field of m_rp into the time
 * combos, the daily, weekly, monthly and custom panels and the date range, and Apply_ reads all of
 * these back into a new pattern that Apply copies into m_rp only when it is valid. OnPageEnter
 * runs Init each time the page is shown, and OnWizardButtonClick runs Apply silently on Back and
 * with message boxes on Next. The start time, end time and duration combos keep one another
 * consistent through their SelectedIndexChanged handlers, which code detaches while it sets a
 * combo so the updates don't cascade. The shared m_bInitializing flag stops the text and combo
 * handlers from switching sub-options or marking fields dirty while code changes controls. Custom
 * intervals live in a ListView whose item Tags hold DateTimeInterval objects; CLVCustomComparer
 * sorts them, and they are merged after each add or edit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using FendeLio;
using FendeLio.Schedules;

namespace ERService
{
	/// <summary>
	/// Edit the schedule for a specific auto-response status.
	/// </summary>
	class WizardPageEditSchedule : WizardPage_
	{
		/// <summary>
		/// Prefix for the source names passed to Globals.logAssert and Globals.logError, for
		/// example "FormEditSchedule_Page.Init".
		/// </summary>
		const string dbgMODULENAME = "FormEditSchedule_Page";
		/// <summary>
		/// These keys are used as the ListView column names in Init, and lvCustom_ColumnClick
		/// passes a clicked column's Name to the comparer, so the column names and these constants
		/// must stay equal.
		/// </summary>
		const string COLKEY_START = "start";
		const string COLKEY_END = "end";
		const string COLKEY_DURATION = "duration";

		/// <summary>
		/// These setters detach and reattach the change handlers. This lets code fill a combo
		/// without firing the cross-updates between start time, end time and duration.
		/// </summary>
		bool cboStartTime_SelectedIndexChanged_Handler { set { if (value) cboStartTime.SelectedIndexChanged += new System.EventHandler(cboStartTime_SelectedIndexChanged); else cboStartTime.SelectedIndexChanged -= new System.EventHandler(cboStartTime_SelectedIndexChanged); } }
		/// <summary>
		/// Every use in this class sets false before the change and true after it. That keeps the
		/// single subscription made in InitializeComponent, because a true without a false before
		/// it would add a second subscription and the handler would run twice.
		/// </summary>
		bool cboDuration_SelectedIndexChanged_Handler { set { if (value) cboDuration.SelectedIndexChanged += new System.EventHandler(cboDuration_SelectedIndexChanged); else cboDuration.SelectedIndexChanged -= new System.EventHandler(cboDuration_SelectedIndexChanged); } }
		bool cboEndTime_SelectedIndexChanged_Handler { set { if (value) cboEndTime.SelectedIndexChanged += new System.EventHandler(cboEndTime_SelectedIndexChanged); else cboEndTime.SelectedIndexChanged -= new System.EventHandler(cboEndTime_SelectedIndexChanged); } }
		/// <summary>
		/// Combo entry that pairs an ERecurrenceInstance with its localized caption. ToString
		/// returns the caption, so the combo displays it, and Apply_ reads Value back from
		/// SelectedItem.
		/// </summary>
		private class CCboInstanceItem
		{
			public string Caption;

			public ERecurrenceInstance Value;

			/// <summary>
			/// Without a caption, the enum member's name is shown.
			/// </summary>
			public CCboInstanceItem(ERecurrenceInstance nValue) : this(nValue, nValue.ToString())
			{;}

			public CCboInstanceItem(ERecurrenceInstance nValue, string sCaption)
			{
				Value = nValue;
				Caption = sCaption;
			}

			public override string ToString()
			{
				return Caption;
			}
		}

		/// <summary>
		/// Combo entry for a DayOfWeekMask. Init and ResetPanelMonthly pick an entry by exact == on
		/// Value, so a combined mask only matches one of the three combined entries and never a
		/// single day.
		/// </summary>
		private class CCboDayMaskItem
		{
			public string Caption;

			public DayOfWeekMask Value;

			public CCboDayMaskItem(DayOfWeekMask nValue) : this(nValue, nValue.ToString())
			{;}

			public CCboDayMaskItem(DayOfWeekMask nValue, string sCaption)
			{
				Value = nValue;
				Caption = sCaption;
			}

			public override string ToString()
			{
				return Caption;
			}
		}

		/// <summary>
		/// Compares the list view items.
		/// </summary>
		private class CLVCustomComparer : System.Collections.IComparer
		{
			/// <summary>
			/// Separate source name, so asserts raised during sorting can be told apart from those
			/// raised by the page.
			/// </summary>
			private const string dbgMODULENAME = "FormEditSchedule_Page.CLVCustomComparer";

			/// <summary>
			/// Start-time comparison. It is also the tie-breaker for the end and duration keys, so
			/// equal ends or durations still come out in start order.
			/// </summary>
			private System.Collections.Generic.IComparer<DateTimeInterval> m_cmp;

			private SortOrder m_nSortOrder;

			private string m_sColKey;

			/// <summary>
			/// The defaults match the start-ascending sort that Init requests on every page entry.
			/// </summary>
			public CLVCustomComparer()
			{
				m_cmp = new DateTimeIntervalComparer();

				m_nSortOrder = SortOrder.Ascending;
				m_sColKey = COLKEY_START;
			}

			/// <summary>
			/// lvCustom_ColumnClick reads this back to decide whether a second click on the same
			/// column reverses the direction.
			/// </summary>
			public SortOrder SortOrder
			{
				get
				{
					return m_nSortOrder;
				}
				set
				{
					m_nSortOrder = value;
				}
			}			

			/// <summary>
			/// Holds one of the COLKEY_ constants and chooses the branch in Compare.
			/// </summary>
			public string SortColKey
			{
				get
				{
					return m_sColKey;
				}
				set
				{
					m_sColKey = value;
				}
			}

			/// <summary>
			/// Both items must carry a DateTimeInterval in Tag, or the casts throw. The result is
			/// negated for a descending sort.
			/// </summary>
			public int Compare(object x, object y)
			{
				int nCompare;

				DateTimeInterval di1 = (DateTimeInterval)((ListViewItem)x).Tag;
				DateTimeInterval di2 = (DateTimeInterval)((ListViewItem)y).Tag;

				if (m_sColKey == COLKEY_START)
				{
					// For the start key the result is whatever DateTimeIntervalComparer returns,
					// with no bounded-versus-open-ended rule.
					nCompare = m_cmp.Compare(di1, di2);
				}
				else if (m_sColKey == COLKEY_END)
				{
					// This value is overwritten before it is read. The real end comparison is the
					// End difference further down.
					TimeSpan ts = di1.End - di2.Start;

					// Open-ended intervals sort after bounded ones. Ties, and pairs that are both
					// open-ended, fall back to the start comparison so the order stays stable.
					if (di1.NoEnd != di2.NoEnd)
						nCompare = di1.NoEnd ? 1 : -1;
					else if (di1.NoEnd)
						nCompare = m_cmp.Compare(di1, di2);
					else
					{
						// Only the sign of the difference is used. For example, ends of 10:00 and
						// 11:30 give -1:30, so nCompare is -1 and the earlier end sorts first when
						// ascending.
						ts = di1.End - di2.End;
						if (ts == TimeSpan.Zero)
							nCompare = m_cmp.Compare(di1, di2);
						else
							nCompare = ts > TimeSpan.Zero ? 1 : -1;
					}
				}
				else
				{
					// Any key other than start or end is treated as duration. The assert flags an
					// unexpected key but does not stop the comparison.
					Globals.logAssert(m_sColKey == COLKEY_DURATION, dbgMODULENAME + ".Compare", "m_sColKey");

					// Same open-ended rule as the end branch: an interval with no end counts as
					// longer than any bounded one.
					if (di1.NoEnd != di2.NoEnd)
						nCompare = di1.NoEnd ? 1 : -1;
					else if (di1.NoEnd)
						nCompare = m_cmp.Compare(di1, di2);
					else
					{
						// For example, durations of 2:00 and 0:45 give +1:15, so nCompare is 1 and
						// the longer interval sorts after the shorter one when ascending.
						TimeSpan ts = di1.Duration - di2.Duration;
						if (ts == TimeSpan.Zero)
							nCompare = m_cmp.Compare(di1, di2);
						else
							nCompare = ts > TimeSpan.Zero ? 1 : -1;
					}
				}

				// FlipFlop
				if (m_nSortOrder == SortOrder.Ascending)
					return nCompare;
				else
					return -nCompare;
			}
		}



		/// <summary>
		/// Pattern being edited. Apply writes a valid result into this same object with CopyFrom
		/// and does not replace the reference, so a caller holding the object passed in sees the
		/// result.
		/// </summary>
		RecurrencePattern m_rp;

		readonly bool m_bShowSchedulesBtn;

		/// <summary>
		/// Zero means not yet measured. ActivatePanel records the designer height on its first
		/// call, before custom mode has stretched the group box.
		/// </summary>
		int m_panRecurType_OriginalHeight;

		/// <summary>
		/// True while code, not the user, changes controls. It is a plain bool and not a counter,
		/// so each method that sets it clears it again when done.
		/// </summary>
		bool m_bInitializing;

		/// <summary>
		/// Kept for the life of the page, so the last sort key and direction survive between column
		/// clicks, adds and edits.
		/// </summary>
		CLVCustomComparer lvCustomCmp;

		/// <summary>
		/// Set by the TextChanged handlers only for user typing. SyncInterval reads and clears them
		/// on Validating, and Init and the panel resets clear them so that loaded values are never
		/// copied as edits.
		/// </summary>
		bool txtDaily1Interval_Dirty;
		bool txtDaily2Interval_Dirty;
		bool txtMonthly1Interval_Dirty;
		bool txtMonthly2Interval_Dirty;
		/// <summary>
		/// Set by dtpStartDate_ValueChanged for user changes and consumed by
		/// dtpStartDate_Validating, which then resets the panels that are not selected.
		/// </summary>
		bool dtpStartDate_Dirty;



		/// <summary>
		/// InitializeComponent must run first so the controls exist before they are localized. The
		/// controls are not filled here; that happens in Init when the wizard enters the page.
		/// </summary>
		public WizardPageEditSchedule(FormWizard_ wizard, string key, RecurrencePattern oPattern, bool ShowSchedulesBtn = false)
			: base(wizard, key)
		{
			this.InitializeComponent();
			Globals.Lang.LocalizeForm(this);

			m_bShowSchedulesBtn = ShowSchedulesBtn;

			lvCustomCmp = new CLVCustomComparer();

			// A null pattern is replaced by a new default one, so m_rp is not null after
			// construction.
			this.RecurrencePattern = oPattern != null ? oPattern : new RecurrencePattern();
		}


		/// <summary>
		/// The setter only swaps the reference. The controls show the new pattern only after the
		/// next Init.
		/// </summary>
		public FendeLio.Schedules.RecurrencePattern RecurrencePattern
		{
			get
			{
				return m_rp;
			}
			set
			{
				m_rp = value;
			}
		}


		/// <summary>
		/// Fills every panel from m_rp, not only the active one, so that switching recurrence type
		/// shows sensible values. Exceptions are logged, and the dirty flags are cleared afterwards
		/// in any case, so edits made while loading never count as user changes.
		/// </summary>
		private void Init()
		{
			// EVENTS -------------------------------------
			// Remove event handlers, because we want to receive time selection only AFTER initialzed
			m_bInitializing = true;
			try
			{
				// Force first VISIBLE PAGE to resize maintaining some space between ActiveX and default caption
				m_wizard.UpdateLayout();

				// START TIME ----------------------------
				cboStartTime_SelectedIndexChanged_Handler = false;
				// With the duration handler still attached from construction, a start time change
				// would already run OnStartTimeChanged. Detaching here stops it from reading the
				// duration combo before that combo is filled.
				cboStartTime.TimeCbo_Init(CtlTimeCombobox.ETimeComboboxType.StartTime, m_rp.StartTime, m_rp.EndTime);
				cboStartTime_SelectedIndexChanged_Handler = true;
				// ---------------------------- START TIME


				// END TIME  ----------------------------
				cboEndTime_SelectedIndexChanged_Handler = false;
				cboEndTime.TimeCbo_Init(CtlTimeCombobox.ETimeComboboxType.EndTime, m_rp.StartTime, m_rp.EndTime);
				cboEndTime_SelectedIndexChanged_Handler = true;
				// ---------------------------- END TIME


				// DURATION  -----------------------------
				cboDuration_SelectedIndexChanged_Handler = false;
				// The duration combo starts from the stored times. For example, 09:00 to 10:30
				// gives 1:30.
				cboDuration.DurationCbo_Init(m_rp.EndTime - m_rp.StartTime);
				cboDuration_SelectedIndexChanged_Handler = true;
				// ----------------------------- DURATION



				// INIT RECURRENCE TYPE



				// Select default sub-option
				optDaily1.Checked = true;
				// The defaults are set first so that each sub-option pair has a checked button
				// even when the pattern's type belongs to another panel.
				optMonthly1.Checked = true;



				// Initialize option buttons
				switch (m_rp.RecurrenceType)
				{
					// Each case sets both the main option and its sub-option, replacing the
					// defaults chosen just above.
					case ERecurrenceType.DailyInterval1:
						optDaily.Checked = true;
						optDaily1.Checked = true;
						break;

					case ERecurrenceType.DailyInterval2:
						optDaily.Checked = true;
						optDaily2.Checked = true;
						break;

					case ERecurrenceType.Weekly:
						optWeekly.Checked = true;
						break;

					case ERecurrenceType.MonthlyDayOfMonth:
						optMonthly.Checked = true;
						optMonthly1.Checked = true;
						break;

					case ERecurrenceType.MonthlyDayOfWeekMaskOfNth:
						optMonthly.Checked = true;
						optMonthly2.Checked = true;
						break;

					case ERecurrenceType.Custom:
						optCustom.Checked = true;
						break;

					// For an unknown type no main option is checked. ActivatePanel then hides all
					// four pattern panels and leaves the range panel visible.
					default:
						Globals.logAssert(false, dbgMODULENAME + ".Init", "50");
						break;
				}




				
				// Init DAILY
				panDaily.Tag = m_rp.StartDate;
				// Guards the pair in case neither daily sub-option ended up checked.
				if (!optDaily1.Checked && !optDaily2.Checked)
					optDaily1.Checked = true;

				txtDaily1Interval.Text = m_rp.Interval_Daily1.ToString();
				// The box is checked only when the stored mask is exactly WorkDay. Any other mask,
				// EveryDay included, leaves it clear.
				chkDaily1ExcludeWeekends.Checked = (int)m_rp.DayMask_Daily1 == (int)DayOfWeekMask.WorkDay;
				txtDaily2Interval.Text = m_rp.Interval_Daily2.ToString();




				// Init WEEKLY
				panWeekly.Tag = m_rp.StartDate;

				txtWeeklyInterval.Text = m_rp.Interval_Weekly.ToString();
				// Day on which the row of weekly checkboxes begins.
				DayOfWeek nStartOfWeek = OutlookSettings.FirstDOW;
				for (int i = 0; i < chkWeeklyDay_Count; i++)
				{
					CheckBox chkWeeklyDay = chkWeeklyDay_Item(i);

					// The checkboxes begin at the configured first day of the week. For example,
					// with Monday first (1), box 6 maps to (1+6)%7 = 0, Sunday. The mask bit is 1
					// << DayOfWeek.
					DayOfWeek nDayOfWeek = (DayOfWeek)(((int)nStartOfWeek + i) % chkWeeklyDay_Count);

					DayOfWeekMask nDayOfWeekMask = (DayOfWeekMask)(1 << (int)nDayOfWeek);

					chkWeeklyDay.Text = lblWeekdays_Item(nDayOfWeek);
					chkWeeklyDay.Tag = nDayOfWeekMask;
					// The stored weekly mask may have several bits set. Each box is checked when
					// its own bit is in the mask.
					chkWeeklyDay.Checked = (m_rp.DayMask_Weekly & nDayOfWeekMask) > 0;
				}



				
				// Init MONTHLY
				panMonthly.Tag = m_rp.StartDate;

				// Day-of-month and interval text are filled even when monthly is not the active
				// type, so switching to it later shows stored values.
				txtMonthly1Day.Text = m_rp.DayOfMonth.ToString();
				txtMonthly1Interval.Text = m_rp.Interval_Monthly.ToString();

				cboMonthly2Instance.Items.Clear();

				// The values 1..5 are cast to ERecurrenceInstance. The caption for value i is
				// taken from the (i-1)th comma-separated entry of lblInstace_.
				for (int i = 1; i <= 5; i++)
				{
					ERecurrenceInstance nInstace = (ERecurrenceInstance)i;

					// Items.Add returns the new entry's index, which is selected when the instance
					// matches the stored one.
					int idx = this.cboMonthly2Instance.Items.Add(new CCboInstanceItem(nInstace, lblInstance_Item(nInstace)));
					if (nInstace == m_rp.Instance)
						cboMonthly2Instance.SelectedIndex = idx;
				}
				// No entry matched the stored instance, so the first entry is used instead and the
				// combo is never left without a selection that Apply_ would cast.
				if (cboMonthly2Instance.SelectedIndex == -1)
				{
					Globals.logAssert(false, dbgMODULENAME + ".Init", "234");
					cboMonthly2Instance.SelectedIndex = 0;
				}

				cboMonthly2DayMask.Items.Clear();

				// The three combined masks come first, then the single days. An unmatched
				// DayMask_MonthNth falls back to the first entry.
				cboMonthly2DayMask.Items.Add(new CCboDayMaskItem(DayOfWeekMask.EveryDay, lblDayOfWeekMask_Days_.Text));
				cboMonthly2DayMask.Items.Add(new CCboDayMaskItem(DayOfWeekMask.WorkDay, lblDayOfWeekMask_WeekDays_.Text));
				cboMonthly2DayMask.Items.Add(new CCboDayMaskItem(DayOfWeekMask.WeekEndDay, lblDayOfWeekMask_WeekendDays_.Text));

				for (int i = 0; i < chkWeeklyDay_Count; i++)
				{
					DayOfWeek nDayOfWeek = (DayOfWeek)(((int)nStartOfWeek + i) % chkWeeklyDay_Count);
					// Precedence makes this 1 << ((start+i)%7), the same bit that is computed for
					// the weekly checkboxes.
					DayOfWeekMask nDayOfWeekMask = (DayOfWeekMask)(1 << ((int)nStartOfWeek + i) % chkWeeklyDay_Count);
					string sDayOfWeek = lblWeekdays_Item(nDayOfWeek);
					cboMonthly2DayMask.Items.Add(new CCboDayMaskItem(nDayOfWeekMask, sDayOfWeek));
				}
				// Linear search by exact mask value over all ten entries: the three combined masks
				// plus seven single days.
				for (int idx = 0; idx < cboMonthly2DayMask.Items.Count; idx++)
				{
					CCboDayMaskItem item = (CCboDayMaskItem)cboMonthly2DayMask.Items[idx];
					if (item.Value == m_rp.DayMask_MonthNth)
					{
						cboMonthly2DayMask.SelectedIndex = idx;
						break;
					}
				}
				if (cboMonthly2DayMask.SelectedIndex == -1)
				{
					Globals.logAssert(false, dbgMODULENAME + ".Init", "260");
					cboMonthly2DayMask.SelectedIndex = 0;
				}
				txtMonthly2Interval.Text = m_rp.Interval_MonthNth.ToString();



				// Init CUSTOM
				panCustom.Tag = m_rp.StartDate;

				// Stays disabled until btnCustom_Refresh at the end sees a selection.
				btnCustomRemove.Enabled = false;

				this.lvCustom.Items.Clear();
				this.lvCustom.Columns.Clear();
				// Integer division. For a client width of 440 the first two columns get 146 each
				// and the last gets 148.
				this.lvCustom.Columns.Add(COLKEY_START, lblCustomHeader_Item(0), lvCustom.ClientRectangle.Width / 3);
				this.lvCustom.Columns.Add(COLKEY_END, lblCustomHeader_Item(1), lvCustom.ClientRectangle.Width / 3);
				// The last column takes the rounding remainder, so the three widths add up to the
				// full client width.
				this.lvCustom.Columns.Add(COLKEY_DURATION, lblCustomHeader_Item(2), lvCustom.ClientRectangle.Width - 2 * (lvCustom.ClientRectangle.Width / 3));
				// With Sorting off, the ListView does not reorder rows by their text. Row order
				// comes only from lvCustom_Sort.
				this.lvCustom.Sorting = SortOrder.None;
				for (int i = 0; i < m_rp.CustomIntervals.Count; i++)
				{
					// Each row wraps a new DateTimeInterval built from the stored one, and that
					// Tag object is what sorting, merging and Apply_ read later.
					lvCustom_Add(new DateTimeInterval(m_rp.CustomIntervals[i]));
				}
				// The columns are sorted by start ascending on every entry, whatever order the
				// user last chose.
				lvCustom_Sort(COLKEY_START, SortOrder.Ascending);
				// Selecting the first row lets btnCustom_Refresh enable Edit and Remove right
				// away.
				if (lvCustom.Items.Count > 0)
					lvCustom.Items[0].Selected = true;

				btnCustom_Refresh();



				// INIT TIME RANGE
				dtpStartDate.Value = m_rp.StartDate;
				optNoEndDate.Checked = m_rp.NoEndDate;
				optEndDate.Checked = !m_rp.NoEndDate;
				dtpEndDate.Value = m_rp.EndDate;

				// Runs last so that panel visibility and the custom-mode layout match the type
				// selected above.
				ActivatePanel(m_rp.RecurrenceType);
			}
			catch (Exception ex)
			{
				Globals.logError(dbgMODULENAME + ".Init", ex);
			}
			// Cleared outside the try, so an exception during loading cannot leave the handlers
			// suppressed.
			m_bInitializing = false;

			txtDaily1Interval_Dirty = false;
			txtDaily2Interval_Dirty = false;
			txtMonthly1Interval_Dirty = false;
			txtMonthly2Interval_Dirty = false;
			dtpStartDate_Dirty = false;

		}


		/// <summary>
		/// Instances 1 to 5 map to list entries 0 to 4. With the designer text
		/// "first,second,third,fourth,last", instance 5 gives "last".
		/// </summary>
		private string lblInstance_Item(ERecurrenceInstance nInstance)
		{
			return GetSubString(lblInstace_.Text, (int)nInstance - 1, nInstance.ToString());
		}


		/// <summary>
		/// The DayOfWeek number is the list index and Sunday is 0, so the localized list must begin
		/// with Sunday, as the designer text does.
		/// </summary>
		private string lblWeekdays_Item(DayOfWeek nDay)
		{
			return GetSubString(lblWeekdays_.Text, (int)nDay, nDay.ToString());
		}


		/// <summary>
		/// Column captions 0 to 2. If an entry is missing, the index number itself becomes the
		/// caption.
		/// </summary>
		private string lblCustomHeader_Item(int i)
		{
			return GetSubString(lblCustomHeader.Text, i, i.ToString());
		}


		/// <summary>
		/// Returns the entry after cDelims commas, trimmed. If the entry is missing or empty, it
		/// asserts and returns sNameDefault. For example, "a,b,c" with 1 gives "b", and with 5 it
		/// gives the default.
		/// </summary>
		private string GetSubString(string sNames, int cDelims, string sNameDefault)
		{
			string sSubstring = null;

			int nCommaStart = 0;

			// Each pass moves past one more comma. For example, "a,b,c" with cDelims 2 stops at
			// index 4, the start of "c".
			while (cDelims > 0)
			{
				// The search starts just after the previous comma, so each pass finds the next
				// comma.
				nCommaStart = sNames.IndexOf(',', nCommaStart);
				// When too few commas are found, nCommaStart becomes -1 and the default is used.
				if (nCommaStart == -1)
					break;
				nCommaStart++;

				cDelims--;
			}

			// With cDelims 0 the loop never runs and nCommaStart stays 0, so the first entry is
			// returned.
			if (nCommaStart >= 0)
			{
				int nNextComma = sNames.IndexOf(',', nCommaStart);
				// The last entry has no comma after it and runs to the end of the string.
				if (nNextComma == -1)
					nNextComma = sNames.Length;

				int nLength = nNextComma - nCommaStart;

				// An empty entry, as in "a,,c" with index 1, gives length 0. An entry of only
				// spaces trims to an empty string. Both fall through to the default.
				if (nLength > 0)
					sSubstring = sNames.Substring(nCommaStart, nLength).Trim();
			}

			if (!String.IsNullOrEmpty(sSubstring))
				return sSubstring;

			Globals.logAssert(false, dbgMODULENAME + ".GetSubString", sNameDefault);
			return sNameDefault;
		}


		/// <summary>
		/// Maps indexes 0 to 6 to the seven checkboxes in layout order. These are positions in the
		/// row and not DayOfWeek values; Init assigns the day to each box.
		/// </summary>
		private CheckBox chkWeeklyDay_Item(int iDay)
		{
			switch (iDay)
			{
				case 0: return this.chkWeeklyDay0; // must omit break
				case 1: return this.chkWeeklyDay1; // must omit break
				case 2: return this.chkWeeklyDay2; // must omit break
				case 3: return this.chkWeeklyDay3; // must omit break
				case 4: return this.chkWeeklyDay4; // must omit break
				case 5: return this.chkWeeklyDay5; // must omit break
				case 6: return this.chkWeeklyDay6;
				// Out of range, the first box is returned so callers still get a control.
				default:
					Globals.logAssert(false, dbgMODULENAME + ".chkWeeklyDay_Item", "156");
					return chkWeeklyDay0;
			}			
		}


		/// <summary>
		/// Also the modulus that wraps the day numbering from Saturday back to Sunday in Init.
		/// </summary>
		private int chkWeeklyDay_Count
		{
			get
			{
				return 7;
			}
		}


		/// <summary>
		/// Copies into m_rp only when validation succeeds, so a rejected page leaves the caller's
		/// pattern unchanged.
		/// </summary>
		private bool Apply(bool bShowMsgbox)
		{
			// The pattern is built on a new object first, so a half-read set of controls never
			// reaches m_rp.
			RecurrencePattern rpChanged = Apply_(bShowMsgbox);
			if (rpChanged == null)
				return false;

			// Writes into the existing object rather than replacing it, so other holders of m_rp
			// see the change.
			m_rp.CopyFrom(rpChanged);
			return true;
		}


		/// <summary>
		/// Builds a new pattern from the controls. It returns null after a message, or after a log
		/// when bShowMsgbox is false. Fields of types that are not selected are still read, but bad
		/// values there fall back quietly.
		/// </summary>
		private RecurrencePattern Apply_(bool bShowMsgbox)
		{
			RecurrencePattern rp = null;
			bool bStartDateChanged = false;

			try
			{
				rp = new RecurrencePattern();

				// The main option picks the family and the checked sub-option picks the type. In
				// the Daily family, for example, optDaily2 gives DailyInterval2.
				if (optDaily.Checked)
				{
					if (optDaily1.Checked)
						rp.RecurrenceType = ERecurrenceType.DailyInterval1;
					else
						rp.RecurrenceType = ERecurrenceType.DailyInterval2;
				}
				else if (optWeekly.Checked)
				{
					rp.RecurrenceType = ERecurrenceType.Weekly;
				}
				else if (optMonthly.Checked)
				{
					if (optMonthly1.Checked)
						rp.RecurrenceType = ERecurrenceType.MonthlyDayOfMonth;
					else
						rp.RecurrenceType = ERecurrenceType.MonthlyDayOfWeekMaskOfNth;
				}
				else if (optCustom.Checked)
				{
					rp.RecurrenceType = ERecurrenceType.Custom;
				}
				else
				{
					// No main option was checked. Daily is selected and the build stops without a
					// message.
					Globals.logAssert(false, dbgMODULENAME + ".Apply_", "528");
					optDaily.Checked = true;
					return null;
				}



				// Nullable because the combos report unreadable text as null. The two flags record
				// whether the end time and duration combos gave real values.
				TimeSpan? tsStartTime = null;
				TimeSpan? tsEndTime = null;
				bool bForcedToRefresh_EndTime = false;
				TimeSpan? tsDuration = null;
				bool bForcedToRefresh_Duration = false;

				// In custom mode the time controls are disabled, so invalid text falls back to the
				// last valid value instead of blocking.
				bool bResetTimeToDefault_InCaseOfInvalidInput = optCustom.Checked;

				// START TIME
				tsStartTime = this.cboStartTime.TimeCbo_GetValue();
				// Invalid start text blocks in the time-based modes. In custom mode the last valid
				// start is used, or the stored one if there is none.
				if (!tsStartTime.HasValue)
				{
					if (!bResetTimeToDefault_InCaseOfInvalidInput)
					{
						if (bShowMsgbox)
						{
							MessageBox.Show(this.lblMsgboxInvalidTime.Text, ERUtils.AppName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
							this.cboStartTime.Focus();
						}
						return null;
					}
					else
					{
						tsStartTime = this.cboStartTime.TimeCbo_GetLastValue();
						if (!tsStartTime.HasValue)
						{
							Globals.logAssert(false, dbgMODULENAME + ".Apply_", "405");
							tsStartTime = m_rp.StartTime;
						}
					}
				}

				// END TIME
				tsEndTime = this.cboEndTime.TimeCbo_GetValue();
				if (tsEndTime.HasValue)
				{
					// The end time was read directly, so it wins over the duration combo below.
					bForcedToRefresh_EndTime = true;
				}
				else
				{
					if (!bResetTimeToDefault_InCaseOfInvalidInput)
					{
						if (bShowMsgbox)
						{
							MessageBox.Show(this.lblMsgboxInvalidTime.Text, ERUtils.AppName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
							this.cboEndTime.Focus();
						}
						return null;
					}
					else
					{
						tsEndTime = this.cboEndTime.TimeCbo_GetLastValue();
						if (!tsEndTime.HasValue)
						{
							Globals.logAssert(false, dbgMODULENAME + ".Apply_", "426");
							tsEndTime = m_rp.EndTime;
						}
					}
				}


				// DURATION
				tsDuration = this.cboDuration.DurationCbo_GetValue();
				if (tsDuration.HasValue)
				{
					bForcedToRefresh_Duration = true;
				}
				else
				{
					if (!bResetTimeToDefault_InCaseOfInvalidInput)
					{
						if (bShowMsgbox)
						{
							MessageBox.Show(this.lblMsgboxInvalidDuration.Text, ERUtils.AppName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
							this.cboDuration.Focus();
						}
						return null;
					}
					else
					{
						tsDuration = this.cboDuration.DurationCbo_GetLastValue();
						if (!tsDuration.HasValue)
						{
							Globals.logAssert(false, dbgMODULENAME + ".Apply_", "447");
							// Stored Duration is taken as a count of minutes here, so 90 becomes
							// 1:30.
							tsDuration = new TimeSpan(0, m_rp.Duration, 0);
						}
					}
				}


				// If only the duration was read, the end time is derived from it. For example, a
				// 09:00 start with a 90-minute duration gives 10:30.
				if (!bForcedToRefresh_EndTime && bForcedToRefresh_Duration)
				{
					// This branch is reached only in custom mode, because outside it an unreadable
					// end time has already returned null. For example, a 09:00 start and a 1:30
					// duration give 10:30.
					tsEndTime = tsStartTime + tsDuration;

					// The end combo is rebuilt with its handler detached, so OnEndTimeChanged does
					// not rewrite the duration in turn.
					cboEndTime_SelectedIndexChanged_Handler = false;
					this.cboEndTime.TimeCbo_Init(CtlTimeCombobox.ETimeComboboxType.EndTime, tsStartTime.Value, tsEndTime.Value);
					cboEndTime_SelectedIndexChanged_Handler = true;
				}


				// An end time before the start is clamped to the start. The zero-duration check
				// that follows then rejects it.
				if (tsEndTime.Value < tsStartTime.Value)
				{
					Globals.logAssert(false, dbgMODULENAME + ".Apply_", "tsStartTime >= tsEndTime");
					tsEndTime = tsStartTime;
				}

				// Duration is recomputed from the final start and end, so a disagreeing duration
				// combo is dropped. For example, 09:00 to 10:00 with 2:00 in the duration combo
				// stores one hour.
				tsDuration = tsEndTime.Value - tsStartTime.Value;

				// A zero duration also covers the clamped case above. In custom mode it returns
				// null without any message.
				if (tsDuration.Value == TimeSpan.Zero)
				{
					if (!bResetTimeToDefault_InCaseOfInvalidInput)
					{
						// This message ignores bShowMsgbox, so it can appear even when the Back
						// button was pressed.
						System.Windows.Forms.MessageBox.Show(this.lblMsgboxDurationIsZero.Text, ERUtils.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
						this.cboDuration.Focus();
					}
					return null;
				}

				rp.StartTime = tsStartTime.Value;
				rp.EndTime = tsEndTime.Value;



				// The start date is taken from the picker as it stands, while the end date is cut
				// to its Date part.
				rp.StartDate = dtpStartDate.Value;
				rp.EndDate = dtpEndDate.Value.Date;
				rp.NoEndDate = optNoEndDate.Checked;
				if (rp.StartDate > rp.EndDate)
				{
					// With no end date, or in custom mode, an end before the start does not block.
					// A new end is derived instead, because custom mode overwrites both dates from
					// the intervals further down.
					if (optCustom.Checked || rp.NoEndDate)
					{
						// A copy of the old range length is reused. A negative old length becomes
						// 7 days. For example, an old span of 3 days with a new start on the 10th
						// gives an end on the 13th.
						TimeSpan ts = m_rp.EndDate - m_rp.StartDate;
						// Only whole days of the old span are kept, so a span of 3 days and 5
						// hours gives 3 days.
						ts = new TimeSpan(ts < TimeSpan.Zero ? 7 : ts.Days, 0, 0, 0);
						rp.EndDate = rp.StartDate + ts;
					}
					else
					{
						if (bShowMsgbox)
						{
							MessageBox.Show(this.lblMsgboxEndBeforeStart.Text, ERUtils.AppName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
							this.dtpEndDate.Focus();
						}
						return null;
					}
				}


				// Daily
				int nValue;
				nValue = m_rp.Interval_Daily1;
				// The parse is strict only for the selected type. Other types keep the value from
				// TryParseNumber, which is 0 on failure and not the m_rp default assigned just
				// before it.
				if (!TryParseNumber(this.txtDaily1Interval, out nValue, rp.RecurrenceType != ERecurrenceType.DailyInterval1 ? false : bShowMsgbox) && rp.RecurrenceType == ERecurrenceType.DailyInterval1)
					return null;
				rp.Interval_Daily1 = nValue;

				// The Exclude weekends box gives WorkDay when checked and EveryDay when clear.
				rp.DayMask_Daily1 = this.chkDaily1ExcludeWeekends.Checked ? DayOfWeekMask.WorkDay : DayOfWeekMask.EveryDay;

				nValue = m_rp.Interval_Daily2;
				if (!TryParseNumber(this.txtDaily2Interval, out nValue, rp.RecurrenceType != ERecurrenceType.DailyInterval2 ? false : bShowMsgbox) && rp.RecurrenceType == ERecurrenceType.DailyInterval2)
					return null;
				rp.Interval_Daily2 = nValue;

				// The second daily form always uses the WorkDay mask.
				rp.DayMask_Daily2 = DayOfWeekMask.WorkDay;

				// Weekly
				nValue = m_rp.Interval_Weekly;
				if (!TryParseNumber(this.txtWeeklyInterval, out nValue, rp.RecurrenceType != ERecurrenceType.Weekly ? false : bShowMsgbox) && rp.RecurrenceType == ERecurrenceType.Weekly)
					return null;
				rp.Interval_Weekly = nValue;

				// Each checkbox Tag holds its single-day bit from Init. With Monday and Wednesday
				// checked, for example, the mask is (1 << 1) | (1 << 3) = 10.
				DayOfWeekMask nDayMask = 0;
				for (int i = 0; i < chkWeeklyDay_Count; i++)
				{
					if (chkWeeklyDay_Item(i).Checked)
						nDayMask |= (DayOfWeekMask)(chkWeeklyDay_Item(i).Tag);
				}
				// An empty mask is an error only for the weekly type. Other types keep the stored
				// mask instead.
				if (nDayMask == 0)
				{
					if (rp.RecurrenceType != ERecurrenceType.Weekly)
						nDayMask = m_rp.DayMask_Weekly;
					else
					{
						if (bShowMsgbox)
						{
							System.Windows.Forms.MessageBox.Show(this.lblMsgboxInvalidRP.Text, ERUtils.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
						}
						return null;
					}
				}
				rp.DayMask_Weekly = nDayMask;

				// Monthly
				nValue = rp.StartDate.Day;
				// The day of the month is limited to 1..31. Invalid text for other types leaves
				// nValue at 0, not the start day.
				if (!TryParseNumber(this.txtMonthly1Day, out nValue, rp.RecurrenceType != ERecurrenceType.MonthlyDayOfMonth ? false : bShowMsgbox, 1, 31) && rp.RecurrenceType == ERecurrenceType.MonthlyDayOfMonth)
					return null;
				rp.DayOfMonth = nValue;

				nValue = m_rp.Interval_Monthly;
				if (!TryParseNumber(this.txtMonthly1Interval, out nValue, rp.RecurrenceType != ERecurrenceType.MonthlyDayOfMonth ? false : bShowMsgbox) && rp.RecurrenceType == ERecurrenceType.MonthlyDayOfMonth)
					return null;
				rp.Interval_Monthly = nValue;

				// Init always leaves both monthly combos with a selection, so these casts do not
				// see null after Init.
				rp.Instance = ((CCboInstanceItem)this.cboMonthly2Instance.SelectedItem).Value;

				rp.DayMask_MonthNth = ((CCboDayMaskItem)this.cboMonthly2DayMask.SelectedItem).Value;

				nValue = m_rp.Interval_MonthNth;
				if (!TryParseNumber(this.txtMonthly2Interval, out nValue, rp.RecurrenceType != ERecurrenceType.MonthlyDayOfWeekMaskOfNth ? false : bShowMsgbox) && rp.RecurrenceType == ERecurrenceType.MonthlyDayOfWeekMaskOfNth)
					return null;
				rp.Interval_MonthNth = nValue;


				// Custom				
				rp.CustomIntervals.Clear();
				for (int i = 0; i < this.lvCustom.Items.Count; i++)
				{
					DateTimeInterval di = (DateTimeInterval)this.lvCustom.Items[i].Tag;
					// Intervals are inserted in sorted order and then merged. The first and last
					// starts then define the date range in custom mode.
					rp.CustomIntervals.SortedInsert(di);
				}
				// An empty list is an error only when custom is selected.
				if (rp.CustomIntervals.Count == 0 && rp.RecurrenceType == ERecurrenceType.Custom)
				{
					if (bShowMsgbox)
					{
						MessageBox.Show(this.lblMsgboxNoCustomIntervals.Text, ERUtils.AppName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					}
					return null;
				}

				// Merging runs for every type, so overlapping rows are combined before the checks
				// below.
				rp.CustomIntervals.Merge();
				if (rp.RecurrenceType == ERecurrenceType.Custom)
				{
					if (rp.CustomIntervals.Count == 0)
						Globals.logAssert(false, dbgMODULENAME + ".Apply_", "636");
					else
					{
						// Recorded so that the fields of the other types are rebuilt for the new
						// start date at the end.
						if (rp.StartDate != rp.CustomIntervals[0].Start)
							bStartDateChanged = true;

						rp.StartDate = rp.CustomIntervals[0].Start;
						// The end date is the start of the last interval, not its end.
						rp.EndDate = rp.CustomIntervals[rp.CustomIntervals.Count - 1].Start;
					}
				}
				else
				{
					// For non-custom types the start date moves to the first real occurrence. For
					// example, a weekly Monday pattern that starts on a Wednesday moves to the
					// following Monday, and the end date is pushed forward if needed.
					DateTime? dt = rp.GetFirstOccurrenceDate();
					if (dt == null)
					{
						if (bShowMsgbox)
						{
							System.Windows.Forms.MessageBox.Show(this.lblMsgboxInvalidRP.Text, ERUtils.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
						}
						return null;
					}

					if (rp.StartDate != dt)
					{
						rp.StartDate = (DateTime)dt;
						// The end date is pushed forward to the moved start only when it would
						// otherwise fall before it.
						if (rp.StartDate > rp.EndDate)
							rp.EndDate = rp.StartDate;
						bStartDateChanged = true;
					}
				}


				// Check for occurences overlaps
				if (rp.IsOccurrencesOverlaps())
				{
					if (rp.RecurrenceType == ERecurrenceType.Custom)
					{
						Globals.logAssert(false, dbgMODULENAME + ".Apply_", "775");
					}
					else
					{
						if (bShowMsgbox)
						{
							MessageBox.Show(this.lblMsgboxOccurOverlaps.Text, ERUtils.AppName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
							this.cboDuration.Focus();
						}
						return null;
					}
				}

				// prevent x/31 recurrences
				string sMsgboxDayOfMonth29;
				// Day 29 or later asks for confirmation and Cancel rejects. Without message boxes,
				// as on Back, the value is accepted without asking.
				if (rp.RecurrenceType == ERecurrenceType.MonthlyDayOfMonth && rp.DayOfMonth >= 29)
				{
					if (bShowMsgbox)
					{
						// The {0} placeholder in the localized text receives the chosen day.
						sMsgboxDayOfMonth29 = this.lblMsgboxDayOfMonth29.Text.Replace("{0}", rp.DayOfMonth.ToString());
						if (MessageBox.Show(sMsgboxDayOfMonth29, ERUtils.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.Cancel)
						{
							this.txtMonthly1Day.Focus();
							return null;
						}
					}
				}


				// After the start date moves, the fields of the types that are not selected are
				// rebuilt from the new date. The two daily intervals, and the two monthly
				// intervals, copy each other.
				if (bStartDateChanged)
				{
					// For example, a weekly pattern whose start moved to the 14th keeps its weekly
					// settings, resets the daily and monthly intervals to 1, and sets DayOfMonth
					// to 14.
					rp.Interval_Daily1       = rp.RecurrenceType == ERecurrenceType.DailyInterval1       ? rp.Interval_Daily1       : rp.RecurrenceType == ERecurrenceType.DailyInterval2 ? rp.Interval_Daily2       : 1;
					rp.Interval_Daily2       = rp.RecurrenceType == ERecurrenceType.DailyInterval2       ? rp.Interval_Daily2       : rp.RecurrenceType == ERecurrenceType.DailyInterval1 ? rp.Interval_Daily1       : 1;
					rp.Interval_Weekly       = rp.RecurrenceType == ERecurrenceType.Weekly               ? rp.Interval_Weekly       : 1;
					rp.Interval_Monthly      = rp.RecurrenceType == ERecurrenceType.MonthlyDayOfMonth    ? rp.Interval_Monthly      : rp.RecurrenceType == ERecurrenceType.MonthlyDayOfWeekMaskOfNth ? rp.Interval_MonthNth : 1;
					rp.Interval_MonthNth     = rp.RecurrenceType == ERecurrenceType.MonthlyDayOfWeekMaskOfNth ? rp.Interval_MonthNth     : rp.RecurrenceType == ERecurrenceType.MonthlyDayOfMonth    ? rp.Interval_Monthly : 1;
					rp.DayMask_Daily1        = rp.RecurrenceType == ERecurrenceType.DailyInterval1       ? rp.DayMask_Daily1        : DayOfWeekMask.EveryDay;
					// This keeps DayMask_Daily2 only for DailyInterval1. For any other type,
					// including DailyInterval2, it resets to WorkDay, which was already its value.
					rp.DayMask_Daily2        = rp.RecurrenceType == ERecurrenceType.DailyInterval1       ? rp.DayMask_Daily2        : DayOfWeekMask.WorkDay;
					rp.DayMask_Weekly        = rp.RecurrenceType == ERecurrenceType.Weekly               ? rp.DayMask_Weekly        : DateTools.DayOfWeekMask(rp.StartDate);
					rp.DayMask_MonthNth      = rp.RecurrenceType == ERecurrenceType.MonthlyDayOfWeekMaskOfNth ? rp.DayMask_MonthNth      : DateTools.DayOfWeekMask(rp.StartDate);
					rp.DayOfMonth            = rp.RecurrenceType == ERecurrenceType.MonthlyDayOfMonth    ? rp.DayOfMonth            : rp.StartDate.Day;
					rp.Instance              = rp.RecurrenceType == ERecurrenceType.MonthlyDayOfWeekMaskOfNth ? rp.Instance              : DateTools.DayOfMonthInstance(rp.StartDate);
				}
			}
			catch (Exception ex)
			{
				// Any exception is logged and gives null, so Apply returns false and m_rp keeps
				// its values.
				Globals.logError(dbgMODULENAME + ".Apply_", ex);
				return null;
			}

			return rp;
		}


		/// <summary>
		/// Overload chain with defaults: the message is shown, and the minimum is 1.
		/// </summary>
		private bool TryParseNumber(System.Windows.Forms.Control ctl, out int nValue)
		{
			return this.TryParseNumber(ctl, out nValue, true);
		}


		private bool TryParseNumber(System.Windows.Forms.Control ctl, out int nValue, bool bShowMsgBox)
		{
			return this.TryParseNumber(ctl, out nValue, bShowMsgBox, 1);
		}


		private bool TryParseNumber(System.Windows.Forms.Control ctl, out int nValue, bool bShowMsgBox, int nMin)
		{
			// The default maximum is one below Int32.MaxValue.
			return this.TryParseNumber(ctl, out nValue, bShowMsgBox, nMin, Int32.MaxValue-1);
		}


		/// <summary>
		/// Both bounds are inclusive. With 1 to 31, "0" and "32" fail and "31" passes.
		/// Int32.TryParse accepts surrounding spaces and sets nValue to 0 when the text is not a
		/// number.
		/// </summary>
		private bool TryParseNumber(System.Windows.Forms.Control ctl, out int nValue, bool bShowMsgBox, int nMin, int nMax)
		{
			bool bSuccess;

			if (!Int32.TryParse(ctl.Text, out nValue))
				bSuccess = false;
			else if (nValue < nMin)
				bSuccess = false;
			else if (nValue > nMax)
				bSuccess = false;
			else
				bSuccess = true;

			// An out-of-range number still leaves the parsed value in nValue, so callers rely on
			// the return value and not on nValue.
			if (!bSuccess)
			{
				if (bShowMsgBox)
				{
					System.Windows.Forms.MessageBox.Show(this.lblMsgboxInvalidNumber.Text, ERUtils.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
					ctl.Focus();
				}
			}

			return bSuccess;
		}


		/// <summary>
		/// Each entry reloads the controls from m_rp, so edits that were never applied are
		/// replaced. Back applies first, so valid edits survive going back and forth.
		/// </summary>
		public override void OnPageEnter()
		{
			this.Init();
		}


		public override void OnPageLeave(EWizardPageLeave nReason)
		{
		}


		/// <summary>
		/// Returns true to cancel the wizard's default handling. Back saves silently and never
		/// blocks. Next blocks on invalid input.
		/// </summary>
		public override bool OnWizardButtonClick(EWizardButton nBtn)
		{
			// False lets the wizard go on with its default action for the button.
			bool bCancel = false;

			switch (nBtn)
			{
				case EWizardButton.wbBack:
					// The result is ignored, so Back always leaves the page. An invalid page just
					// leaves m_rp unchanged.
					Apply(false);
					break;

				case EWizardButton.wbDebug:
					// The page stays where it is and shows the test render.
					bCancel = true;
					DebugRenderRP();
					break;

				case EWizardButton.wbHelp:
					Globals.ShowContextHelp("Setting_up_scheduling_an_auto-response_status.htm");
					bCancel = true;
					break;

				case EWizardButton.wbNext:
					// Next is cancelled when validation fails, so the user stays on the page with
					// the message shown.
					bCancel = !Apply(true);
					break;

				case EWizardButton.wbCancel:
					break;

				case EWizardButton.wbActivate:
					break;

				default:
					Globals.logAssert(false, dbgMODULENAME + ".OnWizardButtonClick", "875");
					break;
			}

			return bCancel;
		}


		/// <summary>
		/// Determines whether to initialze a panel by its value
		/// </summary>
		private bool Need2ResetPanel(Panel p)
		{
			// The panel Tag holds the start date the panel was last filled for. If the Tag is not
			// a DateTime the cast throws, and the stored pattern's start is used instead.
			DateTime dt;
			try
			{
				dt = (DateTime)p.Tag;
			}
			catch
			{
				dt = m_rp.StartDate;
			}

			// For example, a panel filled for the 3rd with the picker now on the 5th returns true
			// and stores the 5th, so a second call for the same date returns false.
			if (dt == dtpStartDate.Value.Date)
				return false;

			p.Tag = dtpStartDate.Value.Date;
			return true;
		}


		/// <summary>
		/// Refills the daily panel for a new start date: first form, interval 1, weekends included.
		/// The flag keeps these writes from counting as user edits.
		/// </summary>
		private void ResetPanelDaily()
		{
			m_bInitializing = true;
			optDaily1.Checked = true;
			txtDaily1Interval.Text = "1";
			txtDaily1Interval_Dirty = false; 
			chkDaily1ExcludeWeekends.Checked = false;
			optDaily2.Checked = false;
			txtDaily2Interval.Text = "1";
			txtDaily2Interval_Dirty = false;
			panDaily.Tag = dtpStartDate.Value.Date;
			m_bInitializing = false;
		}


		private void ResetPanelWeekly()
		{
			m_bInitializing = true;
			// The weekly interval has no dirty flag, so it is not cleared here.
			this.txtWeeklyInterval.Text = "1";
			// Only the checkbox for the start date's weekday stays checked.
			DayOfWeekMask nStartDayOfWeekMask;

			DateTime dateStart = this.dtpStartDate.Value;
			nStartDayOfWeekMask = DateTools.DayOfWeekMask(dateStart.Date);

			for (int i = 0; i < chkWeeklyDay_Count; i++)
			{
				CheckBox chkWeekDay = chkWeeklyDay_Item(i);
				// A box is checked when its own day bit is in the start date's mask.
				chkWeekDay.Checked = !((nStartDayOfWeekMask & (DayOfWeekMask)chkWeekDay.Tag) == 0);
			}
			panWeekly.Tag = dtpStartDate.Value.Date;
			m_bInitializing = false;
		}


		/// <summary>
		/// Refills the monthly panel from the start date: day of month, the instance within the
		/// month and the weekday, with interval 1. The dates are read before the flag is set, since
		/// they only come from the picker.
		/// </summary>
		private void ResetPanelMonthly()
		{
			DateTime dateStart = this.dtpStartDate.Value;
			ERecurrenceInstance nDayInstance = DateTools.DayOfMonthInstance(dateStart);
			DayOfWeekMask nDayMask = DateTools.DayOfWeekMask(dateStart);

			m_bInitializing = true;

			// Monthly 1
			this.optMonthly1.Checked = true;

			this.txtMonthly1Day.Text = dateStart.Day.ToString();
			this.txtMonthly1Interval.Text = "1";
			this.txtMonthly1Interval_Dirty = false;

			// Monthly 2
			this.optMonthly2.Checked = false;
			int idx;
			for (idx = 0; idx < this.cboMonthly2Instance.Items.Count; idx++)
			{
				CCboInstanceItem item = (CCboInstanceItem)this.cboMonthly2Instance.Items[idx];
				if (nDayInstance == item.Value)
				{
					this.cboMonthly2Instance.SelectedIndex = idx;
					break;
				}
			}
			// When no entry matched, the loop ends with idx equal to Count and the assert reports
			// it. The previous selection then stays.
			Globals.logAssert(idx < this.cboMonthly2Instance.Items.Count, dbgMODULENAME + ".ResetPanelMonthl", "i < cboMonthly2Instance.Items.Count");
			for (idx = 0; idx < this.cboMonthly2DayMask.Items.Count; idx++)
			{
				CCboDayMaskItem item = (CCboDayMaskItem)this.cboMonthly2DayMask.Items[idx];
				if (nDayMask == item.Value)
				{
					this.cboMonthly2DayMask.SelectedIndex = idx;
					break;
				}
			}
			Globals.logAssert(idx < this.cboMonthly2DayMask.Items.Count, dbgMODULENAME + ".ResetPanelMonthl", "i < cboMonthly2DayMask.Items.Count");
			this.txtMonthly2Interval.Text = "1";
			this.txtMonthly2Interval_Dirty = false;

			panMonthly.Tag = dtpStartDate.Value.Date;
			m_bInitializing = false;

		}


		/// <summary>
		/// Only acts when the panel is hidden, so clicking the active option again keeps the user's
		/// edits. The panel is refilled only if the start date changed since it was last filled.
		/// </summary>
		private void optDaily_Click(object sender, EventArgs e)
		{
			if (!panDaily.Visible)
			{
				if (Need2ResetPanel(panDaily))
					ResetPanelDaily();

				// The sub-option already checked in the panel decides which daily type is shown.
				ActivatePanel(optDaily1.Checked ? ERecurrenceType.DailyInterval1 : ERecurrenceType.DailyInterval2);
			}
		}


		private void optWeekly_Click(object sender, EventArgs e)
		{
			if (!panWeekly.Visible)
			{
				if (Need2ResetPanel(panWeekly))
					ResetPanelWeekly();

				ActivatePanel(ERecurrenceType.Weekly);
			}
		}


		private void optMonthly_Click(object sender, EventArgs e)
		{
			if (!panMonthly.Visible)
			{
				if (Need2ResetPanel(panMonthly))
					ResetPanelMonthly();

				ActivatePanel(optMonthly1.Checked ? ERecurrenceType.MonthlyDayOfMonth : ERecurrenceType.MonthlyDayOfWeekMaskOfNth);
			}
		}


		/// <summary>
		/// Custom is not refilled from the start date. Its list keeps its rows whatever the date.
		/// </summary>
		private void optCustom_Click(object sender, EventArgs e)
		{
			ActivatePanel(ERecurrenceType.Custom);
		}


		/// <summary>
		/// Shows the panel for nType and hides the rest, and in custom mode it disables the time
		/// group and stretches the pattern group over the range group.
		/// </summary>
		private void ActivatePanel(ERecurrenceType nType)
		{
			// PANEL DAILY
			panTime.Enabled = nType != ERecurrenceType.Custom;

			// The height is captured once, on the first call, because custom mode stretches the
			// group box down over the range panel.
			if (m_panRecurType_OriginalHeight == 0)
				m_panRecurType_OriginalHeight = panRecurType.Height;
			// With the designer sizes, custom mode gives panRange bottom 275 + 95 = 370 minus top
			// 132, a height of 238, while other types go back to 137.
			panRecurType.Height = nType != ERecurrenceType.Custom ? m_panRecurType_OriginalHeight : panRange.Bottom - panRecurType.Top;

			panDaily.Visible = nType == ERecurrenceType.DailyInterval1 || nType == ERecurrenceType.DailyInterval2;

			// PANEL WEEKLY
			panWeekly.Visible = nType == ERecurrenceType.Weekly;

			// PANEL MONTHLY
			panMonthly.Visible = nType == ERecurrenceType.MonthlyDayOfMonth || nType == ERecurrenceType.MonthlyDayOfWeekMaskOfNth;

			// PANEL CUSTOM
			panCustom.Visible = nType == ERecurrenceType.Custom;

			// PANEL RANGE
			panRange.Visible = nType != ERecurrenceType.Custom;

			// PANEL RECUR TYPE LINES
			panLine1.Height = nType != ERecurrenceType.Custom ? m_panRecurType_OriginalHeight - panLine1.Top - 12 : panCustom.Top + lvCustom.Bottom - panLine1.Top;
			// The second line is drawn next to the first in a lighter colour and always matches
			// its height.
			panLine2.Height = panLine1.Height;
		}


		/// <summary>
		/// Keeps the duration and moves the end time. If the duration is unreadable or negative,
		/// the last valid value is used, or 30 minutes if there is none.
		/// </summary>
		private void OnStartTimeChanged()
		{
			// An unreadable start time changes nothing. The other combos keep their values.
			TimeSpan? tsStart = this.cboStartTime.TimeCbo_GetValue();
			if (!tsStart.HasValue)
			{
				Globals.logAssert(false, dbgMODULENAME + ".OnStartTimeChanged", "357");
				return;
			}

			TimeSpan? tsDuration = this.cboDuration.DurationCbo_GetValue();
			TimeSpan? tsEnd;
			if (tsDuration.HasValue)
			{
				// A negative duration is discarded and handled as if unreadable.
				if (tsDuration.Value.TotalMinutes < 0)
				{
					Globals.logAssert(false, dbgMODULENAME + ".OnStartTimeChanged", "379");
					tsDuration = null;
				}
			}

			if (!tsDuration.HasValue)
			{
				tsDuration = this.cboDuration.DurationCbo_GetLastValue();
				if (!tsDuration.HasValue || tsDuration.Value.TotalMinutes < 0)
					tsDuration = new TimeSpan(0, 30, 0);

				cboDuration_SelectedIndexChanged_Handler = false;
				// The fallback is written back into the duration combo, with its handler detached,
				// so the combo shows the duration actually used.
				this.cboDuration.DurationCbo_SetValue(tsDuration.Value);
				cboDuration_SelectedIndexChanged_Handler = true;
			}

			// For example, a start of 09:00 with a 0:45 duration gives an end of 09:45.
			tsEnd = tsStart + tsDuration;

			cboEndTime_SelectedIndexChanged_Handler = false;
			this.cboEndTime.TimeCbo_Init(CtlTimeCombobox.ETimeComboboxType.EndTime, tsStart.Value, tsEnd.Value);
			cboEndTime_SelectedIndexChanged_Handler = true;
		}

	
		/// <summary>
		/// Keeps the start time and moves the end time. If the start text is invalid, the combo is
		/// restored to the last valid start first.
		/// </summary>
		private void OnDurationChanged()
		{
			// An unreadable or negative duration changes nothing.
			TimeSpan? tsDuration = this.cboDuration.DurationCbo_GetValue();
			if (!tsDuration.HasValue)
			{
				Globals.logAssert(false, dbgMODULENAME + ".OnDurationChanged", "405");
				return;
			}
			if (tsDuration.Value.TotalMinutes < 0)
			{
				Globals.logAssert(false, dbgMODULENAME + ".OnDurationChanged", "415");
				return;
			}

			TimeSpan? tsStart = this.cboStartTime.TimeCbo_GetValue();
			if (!tsStart.HasValue)
			{
				tsStart = cboStartTime.TimeCbo_GetLastValue();
				if (!tsStart.HasValue)
				{
					Globals.logAssert(false, dbgMODULENAME + ".OnDurationChanged", "426");
					tsStart = m_rp.StartTime;
				}

				cboStartTime_SelectedIndexChanged_Handler = false;
				// The start combo is reset to the fallback time so the combo and the new end
				// agree.
				this.cboStartTime.TimeCbo_SetValue(tsStart.Value.Hours, tsStart.Value.Minutes);
				cboStartTime_SelectedIndexChanged_Handler = true;
			}

			cboEndTime_SelectedIndexChanged_Handler = false;
			// For example, a 10:00 start with a 2:30 duration rebuilds the end combo around 12:30.
			this.cboEndTime.TimeCbo_Init(CtlTimeCombobox.ETimeComboboxType.EndTime, tsStart.Value, tsStart.Value + tsDuration.Value);
			cboEndTime_SelectedIndexChanged_Handler = true;
		}


		/// <summary>
		/// Recomputes the duration from end minus start. A negative result is only logged and
		/// leaves the other combos unchanged.
		/// </summary>
		private void OnEndTimeChanged()
		{
			TimeSpan? tsEnd = cboEndTime.TimeCbo_GetValue();
			if (!tsEnd.HasValue)
			{
				Globals.logAssert(false, dbgMODULENAME + ".OnEndTimeChanged", "442");
				return;
			}

			TimeSpan? tsStart = this.cboStartTime.TimeCbo_GetValue();
			if (!tsStart.HasValue)
			{
				tsStart = this.cboStartTime.TimeCbo_GetLastValue();
				if (!tsStart.HasValue)
				{
					Globals.logAssert(false, dbgMODULENAME + ".OnEndTimeChanged", "453");
					tsStart = m_rp.StartTime;
				}

				cboStartTime_SelectedIndexChanged_Handler = false;
				this.cboStartTime.TimeCbo_SetValue(tsStart.Value.Hours, tsStart.Value.Minutes);
				cboStartTime_SelectedIndexChanged_Handler = true;
			}

			// For example, a 09:00 start and an 11:15 end give 2:15.
			TimeSpan tsD = tsEnd.Value - tsStart.Value;
			if (tsD.TotalMinutes < 0)
			{
				Globals.logAssert(false, dbgMODULENAME + ".OnEndTimeChanged", "465");
				return;
			}

			cboDuration_SelectedIndexChanged_Handler = false;
			cboDuration.DurationCbo_SetValue(tsD);
			cboDuration_SelectedIndexChanged_Handler = true;

			// When a shorter than current duration time is selected force re-init of end time and select the nearest available possible to user
			if (this.cboEndTime.TimeCbo_EndTime_ReInitIsRequired(tsD))
			{
				cboEndTime_SelectedIndexChanged_Handler = false;
				this.cboEndTime.TimeCbo_Init(CtlTimeCombobox.ETimeComboboxType.EndTime, tsStart.Value, tsStart.Value + tsD);
				cboEndTime_SelectedIndexChanged_Handler = true;
			}
		}


		/// <summary>
		/// The three SelectedIndexChanged handlers forward to the On...Changed methods. Code
		/// detaches them with the setters while it sets a combo.
		/// </summary>
		private void cboStartTime_SelectedIndexChanged(object sender, EventArgs e)
		{
			OnStartTimeChanged();
		}


		private void cboDuration_SelectedIndexChanged(object sender, EventArgs e)
		{
			OnDurationChanged();
		}


		private void cboEndTime_SelectedIndexChanged(object sender, EventArgs e)
		{
			OnEndTimeChanged();
		}


		private void cboStartTime_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// We don't want to warn user here.
			// User is still able to input invalid time and be auto-rectified (to nearest last available) on "see schedule"
			// See:  Apply_ ...
			if (e.Cancel)
				e.Cancel = false;
		}


		private void cboEndTime_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// We don't want to warn user here.
			// User is still able to input invalid time and be auto-rectified (to nearest last available) on "see schedule"
			// See:  Apply_ ...
			if (e.Cancel)
				e.Cancel = false;
		}


		private void cboDuration_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// We don't want to warn user here.
			// User is still able to input invalid time and be auto-rectified (to nearest last available) on "see schedule"
			// See:  Apply_ ...
			if (e.Cancel)
				e.Cancel = false;
		}



		/// <summary>
		/// The Refresh at the end runs even when the dialog is cancelled, so the button states
		/// always match the selection.
		/// </summary>
		private void btnCustomAdd_Click(object sender, EventArgs e)
		{
			FormEditScheduleCustomInterval frmDateTimeInterval = new FormEditScheduleCustomInterval();

			if (frmDateTimeInterval.ShowDialog(m_wizard) == DialogResult.OK)
			{
				DateTimeInterval di = frmDateTimeInterval.Value;

				// The new row is selected alone before sorting, so the merge below can keep the
				// selection on the interval that absorbed it.
				ListViewItem lvItem = lvCustom_Add(di);
				lvCustom.SelectedItems.Clear();
				lvItem.Selected = true;

				// Sorts by the current key, since lvCustom_Sort removes the comparer after each
				// sort and the ListView does not reorder by itself.
				lvCustom_Sort();
				lvItem.EnsureVisible();
				lvCustom_Merge();
			}

			btnCustom_Refresh();
		}


		/// <summary>
		/// Edit acts only on a single selected row. After OK the row text is rebuilt from the
		/// item's Tag, and the list is sorted and merged again.
		/// </summary>
		private void btnCustomEdit_Click(object sender, EventArgs e)
		{
			if (lvCustom.SelectedItems != null)
			{
				if (lvCustom.SelectedItems.Count == 1)
				{
					ListViewItem lvItem = lvCustom.SelectedItems[0];
					DateTimeInterval di = (DateTimeInterval)lvItem.Tag;
					FormEditScheduleCustomInterval frmDateTimeInterval = new FormEditScheduleCustomInterval(di);

					if (frmDateTimeInterval.ShowDialog(m_wizard) == DialogResult.OK)
					{
						this.lvCustomItem_Refresh(lvItem);
						lvCustom_Sort();
						lvItem.EnsureVisible();

						lvCustom_Merge();
					}
				}
			}

			btnCustom_Refresh();
		}


		private void btnCustomRemove_Click(object sender, EventArgs e)
		{
			// All selected rows are removed. The Tags go with them, so Apply_ no longer sees those
			// intervals.
			ListView.SelectedListViewItemCollection lvis = lvCustom.SelectedItems;
			// Removing items while iterating SelectedItems depends on how the ListView collection
			// behaves during removal.
			foreach (ListViewItem lvi in lvis)
			{
				lvi.Remove();
			}
			btnCustom_Refresh();
		}


		/// <summary>
		/// Remove is enabled for one or more selected rows, and Edit for exactly one.
		/// </summary>
		private void btnCustom_Refresh()
		{
			int nCount = lvCustom.SelectedItems.Count;

			btnCustomRemove.Enabled = nCount > 0;
			btnCustomEdit.Enabled = nCount == 1;
		}


		/// <summary>
		/// Rebuilds the list only when merging changed something. The selection is kept on the
		/// merged interval that contains the previously selected one, which is compared by a copy
		/// because the list is cleared first.
		/// </summary>
		private bool lvCustom_Merge()
		{
			DateTimeIntervalList ol = null;
			DateTimeInterval diSelected = null;

			// With zero or one item there is nothing to merge, so the list is left as it is and
			// false is returned.
			if (lvCustom.Items.Count <= 1)
				return false;

			// The rows are inserted in sorted order first, so Merge works on a sorted list.
			ol = new DateTimeIntervalList();
			for (int i = 0; i < lvCustom.Items.Count; i++)
			{
				ol.SortedInsert((DateTimeInterval)lvCustom.Items[i].Tag);
			}

			if (lvCustom.SelectedItems.Count >= 1)
				diSelected = new DateTimeInterval((DateTimeInterval)lvCustom.SelectedItems[0].Tag);

			if (ol.Merge())
			{
				DateTimeInterval o = null;
				ListViewItem lvItem = null;

				ListViewItem lviSelected = null;

				// The whole list is rebuilt from the merged result, so every row gets a fresh
				// ListViewItem.
				lvCustom.Items.Clear();

				for (int i = 0; i < ol.Count; i++)
				{
					o = ol[i];

					lvItem = lvCustom_Add(o);

					// A merged interval contains the old selection when it starts no later and
					// either never ends or ends no earlier than the old interval does.
					if (diSelected != null && diSelected.Start >= o.Start)
					{
						if ((o.NoEnd) ||
								((!diSelected.NoEnd && !o.NoEnd) && (diSelected.End <= o.End)))
							lviSelected = lvItem;
					}
				}

				// The rebuilt rows come in merge order and are sorted again by the current key.
				lvCustom_Sort();

				if (lviSelected != null)
				{
					lviSelected.Selected = true;
					lviSelected.EnsureVisible();
				}

				return true;
			}

			return false;
		}


		/// <summary>
		/// Creates a row with three cells, one per column. The Tag holds the interval that sorting,
		/// merging and Apply_ read; the cell text is only for display.
		/// </summary>
		ListViewItem lvCustom_Add(DateTimeInterval oInterval)
		{
			ListViewItem lvItem = lvCustom.Items.Add("");
			lvItem.SubItems.Add("");
			lvItem.SubItems.Add("");
			lvItem.Tag = oInterval;

			lvCustomItem_Refresh(lvItem);

			return lvItem;
		}


		void lvCustomItem_Refresh(ListViewItem lvItem)
		{
			DateTimeInterval di = (DateTimeInterval)lvItem.Tag;

			bool bAllDay = di.AllDay;
			// "d" is the short date and "g" the short date with time, both in the current culture,
			// so all-day intervals show no time.
			string s0 = string.Format(bAllDay ? "{0:d}" : "{0:g}", di.Start);
			// All-day intervals show an inclusive last day, so the exclusive End is shown one day
			// earlier.
			string s1 = di.NoEnd ? this.optNoEndDate.Text : string.Format(bAllDay ? "{0:d}" : "{0:g}", bAllDay ? di.End.AddDays(-1) : di.End);
			// An open-ended interval shows the localized "Infinite" text instead of a duration.
			string s2 = di.NoEnd ? this.lblDurationInfinite.Text : CtlDurationCombobox.DurationToString(di.Duration, false);

			lvItem.SubItems[0].Text = s0;
			lvItem.SubItems[1].Text = s1;
			lvItem.SubItems[2].Text = s2;
		}


		private void lvCustom_Sort()
		{
			// Re-applies the stored key and direction, used after adds, edits and merges.
			lvCustom_Sort(this.lvCustomCmp.SortColKey, this.lvCustomCmp.SortOrder);
		}


		private void lvCustom_Sort(string sColKey, SortOrder nSortOrder)
		{
			this.lvCustomCmp.SortOrder = nSortOrder;
			this.lvCustomCmp.SortColKey = sColKey;

			// Assigning the comparer makes the ListView sort once; clearing it straight after
			// stops later inserts from re-sorting on their own, so callers must sort explicitly
			// after adding or editing items.
			this.lvCustom.ListViewItemSorter = this.lvCustomCmp;
			this.lvCustom.ListViewItemSorter = null;
		}


		private void lvCustom_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			// The column Name is one of the COLKEY_ constants set in Init, and the comparer
			// branches on it.
			string sColKey = this.lvCustom.Columns[e.Column].Name;

			SortOrder nSortOrderNew;
			// A new column starts ascending. Clicking the same column again toggles the direction.
			if (sColKey != this.lvCustomCmp.SortColKey)
				nSortOrderNew = SortOrder.Ascending;
			else
				nSortOrderNew = this.lvCustomCmp.SortOrder == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;

			lvCustom_Sort(sColKey, nSortOrderNew);
		}


		private void lvCustom_SelectedIndexChanged(object sender, EventArgs e)
		{
			btnCustom_Refresh();
		}


		/// <summary>
		/// Clicking Exclude weekends selects the first daily form, but not while code is filling
		/// the panel.
		/// </summary>
		private void chkDaily1ExcludeWeekends_Click(object sender, EventArgs e)
		{
			if (!m_bInitializing)
				optDaily1.Checked = true;
		}


		/// <summary>
		/// User typing selects the matching sub-option and marks the box dirty, so SyncInterval
		/// copies the value when the box loses focus.
		/// </summary>
		private void txtDaily1Interval_TextChanged(object sender, EventArgs e)
		{
			if (!m_bInitializing)
			{
				optDaily1.Checked = true;
				txtDaily1Interval_Dirty = true;
			}
		}


		private void txtDaily2Interval_TextChanged(object sender, EventArgs e)
		{
			if (!m_bInitializing)
			{
				optDaily2.Checked = true;
				txtDaily2Interval_Dirty = true;
			}
		}




		/// <summary>
		/// The day-of-month box only selects its sub-option. It has no dirty flag and is never
		/// copied to another box.
		/// </summary>
		private void txtMonthly1Day_TextChanged(object sender, EventArgs e)
		{
			if (!m_bInitializing)
				optMonthly1.Checked = true;
		}


		private void txtMonthly1Interval_TextChanged(object sender, EventArgs e)
		{
			if (!m_bInitializing)
			{
				optMonthly1.Checked = true;
				txtMonthly1Interval_Dirty = true;
			}
		}


		/// <summary>
		/// Picking an instance or day mask selects the second monthly form.
		/// </summary>
		private void cboMonthly2Instance_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!m_bInitializing)
				optMonthly2.Checked = true;
		}


		private void cboMonthly2DayMask_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!m_bInitializing)
				optMonthly2.Checked = true;
		}


		private void txtMonthly2Interval_TextChanged(object sender, EventArgs e)
		{
			if (!m_bInitializing)
			{
				optMonthly2.Checked = true;
				txtMonthly2Interval_Dirty = true;
			}
		}


		/// <summary>
		/// Validating runs when focus leaves the box.
		/// </summary>
		private void txtDaily1Interval_Validating(object sender, CancelEventArgs e)
		{
			// Offer the entered interval as an approximate default for the other interval
			SyncInterval(txtDaily1Interval, ref txtDaily1Interval_Dirty, txtDaily2Interval, ref txtDaily2Interval_Dirty);
		}


		private void txtDaily2Interval_Validating(object sender, CancelEventArgs e)
		{
			// Offer the entered interval as an approximate default for the other interval
			SyncInterval(txtDaily2Interval, ref txtDaily2Interval_Dirty, txtDaily1Interval, ref txtDaily1Interval_Dirty);
		}


		private void txtMonthly1Interval_Validating(object sender, CancelEventArgs e)
		{
			// Offer the entered interval as an approximate default for the other interval
			SyncInterval(txtMonthly1Interval, ref txtMonthly1Interval_Dirty, txtMonthly2Interval, ref txtMonthly2Interval_Dirty);
		}


		private void txtMonthly2Interval_Validating(object sender, CancelEventArgs e)
		{
			// Offer the entered interval as an approximate default for the other interval
			SyncInterval(txtMonthly2Interval, ref txtMonthly2Interval_Dirty, txtMonthly1Interval, ref txtMonthly1Interval_Dirty);
		}


		/// <summary>
		/// Copies a valid edited interval into its sibling box and clears both dirty flags, so the
		/// copy itself does not count as a user edit. Invalid or unedited text copies nothing.
		/// </summary>
		private void SyncInterval(TextBox txtInterval1, ref bool bDirty1, TextBox txtInterval2, ref bool bDirty2)
		{
			int nInterval;

			// The parse shows no message and uses a minimum of 1. Unedited text, zero or a
			// non-number copies nothing and leaves the flags set.
			if (bDirty1 && TryParseNumber(txtInterval1, out nInterval, false))
			{
				bDirty1 = false;
				bDirty2 = false;

				// The flag stops the sibling's TextChanged from switching the selected option or
				// marking it dirty.
				m_bInitializing = true;
				// For example, typing 3 in the first daily box and tabbing away shows 3 in the
				// second daily box too, without selecting the second form.
				txtInterval2.Text = nInterval.ToString();
				m_bInitializing = false;
			}
		}


		/// <summary>
		/// Only user changes count. Init sets the picker while the flag is on.
		/// </summary>
		private void dtpStartDate_ValueChanged(object sender, EventArgs e)
		{
			if (!m_bInitializing)
				dtpStartDate_Dirty = true;
		}


		/// <summary>
		/// A changed start date rebuilds only the panels that are not selected, so the settings the
		/// user is editing are kept.
		/// </summary>
		private void dtpStartDate_Validating(object sender, CancelEventArgs e)
		{
			// The flag is cleared first, so leaving the picker again without a change resets
			// nothing.
			if (dtpStartDate_Dirty)
			{
				dtpStartDate_Dirty = false;

				// The reset methods also store the new date in each panel's Tag, so a later option
				// click for the same date does not reset the panel again.
				if (!optDaily.Checked)
					ResetPanelDaily();

				if (!optWeekly.Checked)
					ResetPanelWeekly();

				if (!optMonthly.Checked)
					ResetPanelMonthly();
			}
		}


		/// <summary>
		/// Shows at most 32 occurrences from the start of the current month through the next 12
		/// months, limited to 999 results.
		/// </summary>
		private void DebugRenderRP()
		{
			// Builds a pattern with messages on invalid input but never copies it into m_rp.
			RecurrencePattern rp = Apply_(true);
			if (rp == null)
				return;

			DateTime dateStart = System.DateTime.Now.Date;
			// For example, on the 17th this subtracts 16 days, giving the 1st.
			dateStart = dateStart.AddDays(-(dateStart.Day - 1)); // start of current month

			// The occurrences are asked for over twelve months starting at the first of the
			// current month.
			DateTimeIntervalList months = rp.GetOccurrencesEx(dateStart, dateStart.AddMonths(1 * 12), RecurrencePattern.MAX_OCCURRENCES, false, true);
			string sDump = "";
			for (int i = 0; i < months.Count; i++)
			{
				// "R" is the RFC 1123 date pattern, one line per occurrence.
				string s = String.Format("{0:R}", months[i].Start);
				if (i < 32)
					sDump += (i == 0 ? "" : "\n") + s;
			}

			MessageBox.Show(sDump, "Debug Render RP");
		}


		/// <summary>
		/// Picking an end date selects End by, except while Init is filling the page.
		/// </summary>
		private void dtpEndDate_ValueChanged(object sender, EventArgs e)
		{
			if (!m_bInitializing)
				optEndDate.Checked = true;
		}


		private void dtpEndDate_CloseUp(object sender, EventArgs e)
		{
		}


		/// <summary>
		/// Disposes the designer container before the base class disposes the controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}


		/// <summary>
		/// Designer layout. panDaily, panWeekly, panMonthly and panCustom share the location (111,
		/// 15) and overlap, and ActivatePanel decides which one is visible. The event handlers are
		/// wired here once, which the handler setters rely on.
		/// </summary>
		private void InitializeComponent()
		{
			this.panRange = new System.Windows.Forms.GroupBox();
			this.optEndDate = new System.Windows.Forms.RadioButton();
			this.optNoEndDate = new System.Windows.Forms.RadioButton();
			this.dtpEndDate = new System.Windows.Forms.DateTimePicker();
			this.dtpStartDate = new System.Windows.Forms.DateTimePicker();
			this.lblStartDate = new System.Windows.Forms.Label();
			this.panTime = new System.Windows.Forms.GroupBox();
			this.lblDurationInfinite = new System.Windows.Forms.Label();
			this.panLang = new System.Windows.Forms.Panel();
			this.lblMsgboxOccurOverlaps = new System.Windows.Forms.Label();
			this.lblMsgboxEndBeforeStart = new System.Windows.Forms.Label();
			this.lblMsgboxNoCustomIntervals = new System.Windows.Forms.Label();
			this.lblMsgboxDayOfMonth29 = new System.Windows.Forms.Label();
			this.lblMsgboxInvalidRP = new System.Windows.Forms.Label();
			this.lblMsgboxInvalidNumber = new System.Windows.Forms.Label();
			this.lblMsgboxDurationIsZero = new System.Windows.Forms.Label();
			this.lblMsgboxInvalidDuration = new System.Windows.Forms.Label();
			this.lblMsgboxInvalidTime = new System.Windows.Forms.Label();
			this.lblInstace_ = new System.Windows.Forms.Label();
			this.lblDayOfWeekMask_WeekendDays_ = new System.Windows.Forms.Label();
			this.lblDayOfWeekMask_WeekDays_ = new System.Windows.Forms.Label();
			this.lblDayOfWeekMask_Days_ = new System.Windows.Forms.Label();
			this.lblBtnSchedules = new System.Windows.Forms.Label();
			this.lblWizardNext = new System.Windows.Forms.Label();
			this.lblCustomHeader = new System.Windows.Forms.Label();
			this.lblWeekdays_ = new System.Windows.Forms.Label();
			this.cboDuration = new CtlDurationCombobox();
			this.lblDuration = new System.Windows.Forms.Label();
			this.cboEndTime = new CtlTimeCombobox();
			this.lblEndTime = new System.Windows.Forms.Label();
			this.cboStartTime = new CtlTimeCombobox();
			this.lblStartTime = new System.Windows.Forms.Label();
			this.panRecurType = new System.Windows.Forms.GroupBox();
			this.optMonthly = new System.Windows.Forms.RadioButton();
			this.panLine2 = new System.Windows.Forms.Panel();
			this.panLine1 = new System.Windows.Forms.Panel();
			this.optCustom = new System.Windows.Forms.RadioButton();
			this.optWeekly = new System.Windows.Forms.RadioButton();
			this.optDaily = new System.Windows.Forms.RadioButton();
			this.panCustom = new System.Windows.Forms.Panel();
			this.btnCustomEdit = new System.Windows.Forms.Button();
			this.lvCustom = new System.Windows.Forms.ListView();
			this.btnCustomRemove = new System.Windows.Forms.Button();
			this.btnCustomAdd = new System.Windows.Forms.Button();
			this.panMonthly = new System.Windows.Forms.Panel();
			this.lblMonthly2b = new System.Windows.Forms.Label();
			this.txtMonthly2Interval = new System.Windows.Forms.TextBox();
			this.lblMonthly2a = new System.Windows.Forms.Label();
			this.cboMonthly2DayMask = new System.Windows.Forms.ComboBox();
			this.cboMonthly2Instance = new System.Windows.Forms.ComboBox();
			this.lblMonthly1b = new System.Windows.Forms.Label();
			this.txtMonthly1Interval = new System.Windows.Forms.TextBox();
			this.optMonthly2 = new System.Windows.Forms.RadioButton();
			this.lblMonthly1a = new System.Windows.Forms.Label();
			this.txtMonthly1Day = new System.Windows.Forms.TextBox();
			this.optMonthly1 = new System.Windows.Forms.RadioButton();
			this.panWeekly = new System.Windows.Forms.Panel();
			this.chkWeeklyDay6 = new System.Windows.Forms.CheckBox();
			this.chkWeeklyDay5 = new System.Windows.Forms.CheckBox();
			this.chkWeeklyDay4 = new System.Windows.Forms.CheckBox();
			this.chkWeeklyDay3 = new System.Windows.Forms.CheckBox();
			this.chkWeeklyDay2 = new System.Windows.Forms.CheckBox();
			this.chkWeeklyDay1 = new System.Windows.Forms.CheckBox();
			this.chkWeeklyDay0 = new System.Windows.Forms.CheckBox();
			this.lblWeekly2 = new System.Windows.Forms.Label();
			this.txtWeeklyInterval = new System.Windows.Forms.TextBox();
			this.lblWeekly = new System.Windows.Forms.Label();
			this.panDaily = new System.Windows.Forms.Panel();
			this.chkDaily1ExcludeWeekends = new System.Windows.Forms.CheckBox();
			this.lblDaily2 = new System.Windows.Forms.Label();
			this.txtDaily2Interval = new System.Windows.Forms.TextBox();
			this.optDaily2 = new System.Windows.Forms.RadioButton();
			this.lblDaily1 = new System.Windows.Forms.Label();
			this.txtDaily1Interval = new System.Windows.Forms.TextBox();
			this.optDaily1 = new System.Windows.Forms.RadioButton();
			this.panRange.SuspendLayout();
			this.panTime.SuspendLayout();
			this.panLang.SuspendLayout();
			this.panRecurType.SuspendLayout();
			this.panCustom.SuspendLayout();
			this.panMonthly.SuspendLayout();
			this.panWeekly.SuspendLayout();
			this.panDaily.SuspendLayout();
			this.SuspendLayout();
			// 
			// panRange
			// 
			this.panRange.Controls.Add(this.optEndDate);
			this.panRange.Controls.Add(this.optNoEndDate);
			this.panRange.Controls.Add(this.dtpEndDate);
			this.panRange.Controls.Add(this.dtpStartDate);
			this.panRange.Controls.Add(this.lblStartDate);
			this.panRange.Location = new System.Drawing.Point(12, 275);
			this.panRange.Name = "panRange";
			this.panRange.Size = new System.Drawing.Size(593, 95);
			this.panRange.TabIndex = 16;
			this.panRange.TabStop = false;
			this.panRange.Text = "Specify recurrence range:";
			// 
			// optEndDate
			// 
			this.optEndDate.AutoSize = true;
			this.optEndDate.Location = new System.Drawing.Point(218, 59);
			this.optEndDate.Name = "optEndDate";
			this.optEndDate.Size = new System.Drawing.Size(69, 20);
			this.optEndDate.TabIndex = 25;
			this.optEndDate.TabStop = true;
			this.optEndDate.Text = "End by:";
			this.optEndDate.UseVisualStyleBackColor = true;
			// 
			// optNoEndDate
			// 
			this.optNoEndDate.AutoSize = true;
			this.optNoEndDate.Location = new System.Drawing.Point(218, 32);
			this.optNoEndDate.Name = "optNoEndDate";
			this.optNoEndDate.Size = new System.Drawing.Size(95, 20);
			this.optNoEndDate.TabIndex = 24;
			this.optNoEndDate.TabStop = true;
			this.optNoEndDate.Text = "No end date";
			this.optNoEndDate.UseVisualStyleBackColor = true;
			// 
			// dtpEndDate
			// 
			this.dtpEndDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dtpEndDate.Location = new System.Drawing.Point(313, 58);
			this.dtpEndDate.Name = "dtpEndDate";
			this.dtpEndDate.Size = new System.Drawing.Size(117, 23);
			this.dtpEndDate.TabIndex = 21;
			this.dtpEndDate.ValueChanged += new System.EventHandler(this.dtpEndDate_ValueChanged);
			this.dtpEndDate.CloseUp += new System.EventHandler(this.dtpEndDate_CloseUp);
			// 
			// dtpStartDate
			// 
			this.dtpStartDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dtpStartDate.Location = new System.Drawing.Point(92, 28);
			this.dtpStartDate.Name = "dtpStartDate";
			this.dtpStartDate.Size = new System.Drawing.Size(117, 23);
			this.dtpStartDate.TabIndex = 18;
			this.dtpStartDate.ValueChanged += new System.EventHandler(this.dtpStartDate_ValueChanged);
			this.dtpStartDate.Validating += new System.ComponentModel.CancelEventHandler(this.dtpStartDate_Validating);
			// 
			// lblStartDate
			// 
			this.lblStartDate.AutoSize = true;
			this.lblStartDate.Location = new System.Drawing.Point(16, 32);
			this.lblStartDate.Name = "lblStartDate";
			this.lblStartDate.Size = new System.Drawing.Size(41, 16);
			this.lblStartDate.TabIndex = 17;
			this.lblStartDate.Text = "Start:";
			// 
			// panTime
			// 
			this.panTime.Controls.Add(this.lblDurationInfinite);
			this.panTime.Controls.Add(this.cboDuration);
			this.panTime.Controls.Add(this.lblDuration);
			this.panTime.Controls.Add(this.cboEndTime);
			this.panTime.Controls.Add(this.lblEndTime);
			this.panTime.Controls.Add(this.cboStartTime);
			this.panTime.Controls.Add(this.lblStartTime);
			this.panTime.Location = new System.Drawing.Point(12, 12);
			this.panTime.Name = "panTime";
			this.panTime.Size = new System.Drawing.Size(593, 114);
			this.panTime.TabIndex = 18;
			this.panTime.TabStop = false;
			this.panTime.Text = "Specify time:";
			// 
			// lblDurationInfinite
			// 
			this.lblDurationInfinite.AutoSize = true;
			this.lblDurationInfinite.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.lblDurationInfinite.Location = new System.Drawing.Point(291, 98);
			this.lblDurationInfinite.Name = "lblDurationInfinite";
			this.lblDurationInfinite.Size = new System.Drawing.Size(38, 13);
			this.lblDurationInfinite.TabIndex = 29;
			this.lblDurationInfinite.Text = "Infinite";
			this.lblDurationInfinite.Visible = false;
			// 
			// panLang
			// 
			this.panLang.Controls.Add(this.lblMsgboxOccurOverlaps);
			this.panLang.Controls.Add(this.lblMsgboxEndBeforeStart);
			this.panLang.Controls.Add(this.lblMsgboxNoCustomIntervals);
			this.panLang.Controls.Add(this.lblMsgboxDayOfMonth29);
			this.panLang.Controls.Add(this.lblMsgboxInvalidRP);
			this.panLang.Controls.Add(this.lblMsgboxInvalidNumber);
			this.panLang.Controls.Add(this.lblMsgboxDurationIsZero);
			this.panLang.Controls.Add(this.lblMsgboxInvalidDuration);
			this.panLang.Controls.Add(this.lblMsgboxInvalidTime);
			this.panLang.Controls.Add(this.lblInstace_);
			this.panLang.Controls.Add(this.lblDayOfWeekMask_WeekendDays_);
			this.panLang.Controls.Add(this.lblDayOfWeekMask_WeekDays_);
			this.panLang.Controls.Add(this.lblDayOfWeekMask_Days_);
			this.panLang.Controls.Add(this.lblBtnSchedules);
			this.panLang.Controls.Add(this.lblWizardNext);
			this.panLang.Controls.Add(this.lblCustomHeader);
			this.panLang.Controls.Add(this.lblWeekdays_);
			this.panLang.Location = new System.Drawing.Point(300, 3);
			this.panLang.Name = "panLang";
			this.panLang.Size = new System.Drawing.Size(290, 225);
			this.panLang.TabIndex = 20;
			this.panLang.Visible = false;
			// 
			// lblMsgboxOccurOverlaps
			// 
			this.lblMsgboxOccurOverlaps.AutoSize = true;
			this.lblMsgboxOccurOverlaps.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.lblMsgboxOccurOverlaps.Location = new System.Drawing.Point(3, 195);
			this.lblMsgboxOccurOverlaps.Name = "lblMsgboxOccurOverlaps";
			this.lblMsgboxOccurOverlaps.Size = new System.Drawing.Size(668, 13);
			this.lblMsgboxOccurOverlaps.TabIndex = 28;
			this.lblMsgboxOccurOverlaps.Text = "The duration of the recurrence pattern must be shorter than how frequently it occurs. Shorten the duration, or change the recurrence pattern.";
			this.lblMsgboxOccurOverlaps.Visible = false;
			// 
			// lblMsgboxEndBeforeStart
			// 
			this.lblMsgboxEndBeforeStart.AutoSize = true;
			this.lblMsgboxEndBeforeStart.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.lblMsgboxEndBeforeStart.Location = new System.Drawing.Point(1, 182);
			this.lblMsgboxEndBeforeStart.Name = "lblMsgboxEndBeforeStart";
			this.lblMsgboxEndBeforeStart.Size = new System.Drawing.Size(266, 13);
			this.lblMsgboxEndBeforeStart.TabIndex = 27;
			this.lblMsgboxEndBeforeStart.Text = "The end date you entered occurs before the start date.";
			this.lblMsgboxEndBeforeStart.Visible = false;
			// 
			// lblMsgboxNoCustomIntervals
			// 
			this.lblMsgboxNoCustomIntervals.AutoSize = true;
			this.lblMsgboxNoCustomIntervals.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.lblMsgboxNoCustomIntervals.Location = new System.Drawing.Point(1, 169);
			this.lblMsgboxNoCustomIntervals.Name = "lblMsgboxNoCustomIntervals";
			this.lblMsgboxNoCustomIntervals.Size = new System.Drawing.Size(134, 13);
			this.lblMsgboxNoCustomIntervals.TabIndex = 26;
			this.lblMsgboxNoCustomIntervals.Text = "Please add custom interval";
			this.lblMsgboxNoCustomIntervals.Visible = false;
			// 
			// lblMsgboxDayOfMonth29
			// 
			this.lblMsgboxDayOfMonth29.AutoSize = true;
			this.lblMsgboxDayOfMonth29.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.lblMsgboxDayOfMonth29.Location = new System.Drawing.Point(3, 143);
			this.lblMsgboxDayOfMonth29.Name = "lblMsgboxDayOfMonth29";
			this.lblMsgboxDayOfMonth29.Size = new System.Drawing.Size(278, 26);
			this.lblMsgboxDayOfMonth29.TabIndex = 25;
			this.lblMsgboxDayOfMonth29.Text = "Some month have fewer than {0} days. For these months,\r\nthe occurrence will fall on the last day of the month.";
			this.lblMsgboxDayOfMonth29.Visible = false;
			// 
			// lblMsgboxInvalidRP
			// 
			this.lblMsgboxInvalidRP.AutoSize = true;
			this.lblMsgboxInvalidRP.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.lblMsgboxInvalidRP.Location = new System.Drawing.Point(3, 130);
			this.lblMsgboxInvalidRP.Name = "lblMsgboxInvalidRP";
			this.lblMsgboxInvalidRP.Size = new System.Drawing.Size(152, 13);
			this.lblMsgboxInvalidRP.TabIndex = 24;
			this.lblMsgboxInvalidRP.Text = "Recurrence pattern is not valid";
			this.lblMsgboxInvalidRP.Visible = false;
			// 
			// lblMsgboxInvalidNumber
			// 
			this.lblMsgboxInvalidNumber.AutoSize = true;
			this.lblMsgboxInvalidNumber.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.lblMsgboxInvalidNumber.Location = new System.Drawing.Point(3, 119);
			this.lblMsgboxInvalidNumber.Name = "lblMsgboxInvalidNumber";
			this.lblMsgboxInvalidNumber.Size = new System.Drawing.Size(120, 13);
			this.lblMsgboxInvalidNumber.TabIndex = 23;
			this.lblMsgboxInvalidNumber.Text = "The number is not valid.";
			this.lblMsgboxInvalidNumber.Visible = false;
			// 
			// lblMsgboxDurationIsZero
			// 
			this.lblMsgboxDurationIsZero.AutoSize = true;
			this.lblMsgboxDurationIsZero.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.lblMsgboxDurationIsZero.Location = new System.Drawing.Point(3, 106);
			this.lblMsgboxDurationIsZero.Name = "lblMsgboxDurationIsZero";
			this.lblMsgboxDurationIsZero.Size = new System.Drawing.Size(150, 13);
			this.lblMsgboxDurationIsZero.TabIndex = 22;
			this.lblMsgboxDurationIsZero.Text = "Please specify a valid duration";
			this.lblMsgboxDurationIsZero.Visible = false;
			// 
			// lblMsgboxInvalidDuration
			// 
			this.lblMsgboxInvalidDuration.AutoSize = true;
			this.lblMsgboxInvalidDuration.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.lblMsgboxInvalidDuration.Location = new System.Drawing.Point(3, 94);
			this.lblMsgboxInvalidDuration.Name = "lblMsgboxInvalidDuration";
			this.lblMsgboxInvalidDuration.Size = new System.Drawing.Size(150, 13);
			this.lblMsgboxInvalidDuration.TabIndex = 21;
			this.lblMsgboxInvalidDuration.Text = "Please specify a valid duration";
			this.lblMsgboxInvalidDuration.Visible = false;
			// 
			// lblMsgboxInvalidTime
			// 
			this.lblMsgboxInvalidTime.AutoSize = true;
			this.lblMsgboxInvalidTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.lblMsgboxInvalidTime.Location = new System.Drawing.Point(3, 81);
			this.lblMsgboxInvalidTime.Name = "lblMsgboxInvalidTime";
			this.lblMsgboxInvalidTime.Size = new System.Drawing.Size(131, 13);
			this.lblMsgboxInvalidTime.TabIndex = 20;
			this.lblMsgboxInvalidTime.Text = "Please specify a valid time";
			this.lblMsgboxInvalidTime.Visible = false;
			// 
			// lblInstace_
			// 
			this.lblInstace_.AutoSize = true;
			this.lblInstace_.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.lblInstace_.Location = new System.Drawing.Point(3, 68);
			this.lblInstace_.Name = "lblInstace_";
			this.lblInstace_.Size = new System.Drawing.Size(133, 13);
			this.lblInstace_.TabIndex = 19;
			this.lblInstace_.Text = "first,second,third,fourth,last";
			this.lblInstace_.Visible = false;
			// 
			// lblDayOfWeekMask_WeekendDays_
			// 
			this.lblDayOfWeekMask_WeekendDays_.AutoSize = true;
			this.lblDayOfWeekMask_WeekendDays_.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.lblDayOfWeekMask_WeekendDays_.Location = new System.Drawing.Point(86, 55);
			this.lblDayOfWeekMask_WeekendDays_.Name = "lblDayOfWeekMask_WeekendDays_";
			this.lblDayOfWeekMask_WeekendDays_.Size = new System.Drawing.Size(71, 13);
			this.lblDayOfWeekMask_WeekendDays_.TabIndex = 18;
			this.lblDayOfWeekMask_WeekendDays_.Text = "weekend day";
			this.lblDayOfWeekMask_WeekendDays_.Visible = false;
			// 
			// lblDayOfWeekMask_WeekDays_
			// 
			this.lblDayOfWeekMask_WeekDays_.AutoSize = true;
			this.lblDayOfWeekMask_WeekDays_.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.lblDayOfWeekMask_WeekDays_.Location = new System.Drawing.Point(27, 55);
			this.lblDayOfWeekMask_WeekDays_.Name = "lblDayOfWeekMask_WeekDays_";
			this.lblDayOfWeekMask_WeekDays_.Size = new System.Drawing.Size(50, 13);
			this.lblDayOfWeekMask_WeekDays_.TabIndex = 17;
			this.lblDayOfWeekMask_WeekDays_.Text = "weekday";
			this.lblDayOfWeekMask_WeekDays_.Visible = false;
			// 
			// lblDayOfWeekMask_Days_
			// 
			this.lblDayOfWeekMask_Days_.AutoSize = true;
			this.lblDayOfWeekMask_Days_.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.lblDayOfWeekMask_Days_.Location = new System.Drawing.Point(3, 55);
			this.lblDayOfWeekMask_Days_.Name = "lblDayOfWeekMask_Days_";
			this.lblDayOfWeekMask_Days_.Size = new System.Drawing.Size(24, 13);
			this.lblDayOfWeekMask_Days_.TabIndex = 16;
			this.lblDayOfWeekMask_Days_.Text = "day";
			this.lblDayOfWeekMask_Days_.Visible = false;
			// 
			// lblBtnSchedules
			// 
			this.lblBtnSchedules.AutoSize = true;
			this.lblBtnSchedules.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.lblBtnSchedules.Location = new System.Drawing.Point(3, 29);
			this.lblBtnSchedules.Name = "lblBtnSchedules";
			this.lblBtnSchedules.Size = new System.Drawing.Size(78, 13);
			this.lblBtnSchedules.TabIndex = 14;
			this.lblBtnSchedules.Text = "View Schedule";
			this.lblBtnSchedules.Visible = false;
			// 
			// lblWizardNext
			// 
			this.lblWizardNext.AutoSize = true;
			this.lblWizardNext.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.lblWizardNext.Location = new System.Drawing.Point(3, 42);
			this.lblWizardNext.Name = "lblWizardNext";
			this.lblWizardNext.Size = new System.Drawing.Size(22, 13);
			this.lblWizardNext.TabIndex = 15;
			this.lblWizardNext.Text = "OK";
			this.lblWizardNext.Visible = false;
			// 
			// lblCustomHeader
			// 
			this.lblCustomHeader.AutoSize = true;
			this.lblCustomHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.lblCustomHeader.Location = new System.Drawing.Point(3, 16);
			this.lblCustomHeader.Name = "lblCustomHeader";
			this.lblCustomHeader.Size = new System.Drawing.Size(94, 13);
			this.lblCustomHeader.TabIndex = 13;
			this.lblCustomHeader.Text = "Start,End,Duration";
			this.lblCustomHeader.Visible = false;
			// 
			// lblWeekdays_
			// 
			this.lblWeekdays_.AutoSize = true;
			this.lblWeekdays_.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.lblWeekdays_.Location = new System.Drawing.Point(3, 3);
			this.lblWeekdays_.Name = "lblWeekdays_";
			this.lblWeekdays_.Size = new System.Drawing.Size(311, 13);
			this.lblWeekdays_.TabIndex = 12;
			this.lblWeekdays_.Text = "Sunday,Monday,Tuesday,Wednesday,Thursday,Friday,Saturday";
			this.lblWeekdays_.Visible = false;
			// 
			// cboDuration
			// 
			this.cboDuration.FormattingEnabled = true;
			this.cboDuration.Location = new System.Drawing.Point(92, 76);
			this.cboDuration.Name = "cboDuration";
			this.cboDuration.Size = new System.Drawing.Size(157, 24);
			this.cboDuration.TabIndex = 28;
			this.cboDuration.Validating += new System.ComponentModel.CancelEventHandler(this.cboDuration_Validating);
			this.cboDuration.SelectedIndexChanged += new System.EventHandler(this.cboDuration_SelectedIndexChanged);
			// 
			// lblDuration
			// 
			this.lblDuration.AutoSize = true;
			this.lblDuration.Location = new System.Drawing.Point(16, 79);
			this.lblDuration.Name = "lblDuration";
			this.lblDuration.Size = new System.Drawing.Size(61, 16);
			this.lblDuration.TabIndex = 27;
			this.lblDuration.Text = "Duration:";
			// 
			// cboEndTime
			// 
			this.cboEndTime.FormattingEnabled = true;
			this.cboEndTime.Location = new System.Drawing.Point(92, 49);
			this.cboEndTime.Name = "cboEndTime";
			this.cboEndTime.Size = new System.Drawing.Size(157, 24);
			this.cboEndTime.TabIndex = 26;
			this.cboEndTime.Validating += new System.ComponentModel.CancelEventHandler(this.cboEndTime_Validating);
			this.cboEndTime.SelectedIndexChanged += new System.EventHandler(this.cboEndTime_SelectedIndexChanged);
			// 
			// lblEndTime
			// 
			this.lblEndTime.AutoSize = true;
			this.lblEndTime.Location = new System.Drawing.Point(16, 52);
			this.lblEndTime.Name = "lblEndTime";
			this.lblEndTime.Size = new System.Drawing.Size(63, 16);
			this.lblEndTime.TabIndex = 25;
			this.lblEndTime.Text = "End time:";
			// 
			// cboStartTime
			// 
			this.cboStartTime.FormattingEnabled = true;
			this.cboStartTime.Location = new System.Drawing.Point(92, 22);
			this.cboStartTime.Name = "cboStartTime";
			this.cboStartTime.Size = new System.Drawing.Size(157, 24);
			this.cboStartTime.TabIndex = 24;
			this.cboStartTime.Validating += new System.ComponentModel.CancelEventHandler(this.cboStartTime_Validating);
			this.cboStartTime.SelectedIndexChanged += new System.EventHandler(this.cboStartTime_SelectedIndexChanged);
			// 
			// lblStartTime
			// 
			this.lblStartTime.AutoSize = true;
			this.lblStartTime.Location = new System.Drawing.Point(16, 25);
			this.lblStartTime.Name = "lblStartTime";
			this.lblStartTime.Size = new System.Drawing.Size(70, 16);
			this.lblStartTime.TabIndex = 23;
			this.lblStartTime.Text = "Start time:";
			// 
			// panRecurType
			// 
			this.panRecurType.Controls.Add(this.optMonthly);
			this.panRecurType.Controls.Add(this.panLine2);
			this.panRecurType.Controls.Add(this.panLine1);
			this.panRecurType.Controls.Add(this.optCustom);
			this.panRecurType.Controls.Add(this.optWeekly);
			this.panRecurType.Controls.Add(this.optDaily);
			this.panRecurType.Controls.Add(this.panWeekly);
			this.panRecurType.Controls.Add(this.panDaily);
			this.panRecurType.Controls.Add(this.panCustom);
			this.panRecurType.Controls.Add(this.panMonthly);
			this.panRecurType.Location = new System.Drawing.Point(12, 132);
			this.panRecurType.Name = "panRecurType";
			this.panRecurType.Size = new System.Drawing.Size(593, 137);
			this.panRecurType.TabIndex = 21;
			this.panRecurType.TabStop = false;
			this.panRecurType.Text = "Select recurrence pattern:";
			// 
			// optMonthly
			// 
			this.optMonthly.AutoSize = true;
			this.optMonthly.Location = new System.Drawing.Point(21, 78);
			this.optMonthly.Name = "optMonthly";
			this.optMonthly.Size = new System.Drawing.Size(70, 20);
			this.optMonthly.TabIndex = 27;
			this.optMonthly.TabStop = true;
			this.optMonthly.Text = "Monthly";
			this.optMonthly.UseVisualStyleBackColor = true;
			this.optMonthly.Click += new System.EventHandler(this.optMonthly_Click);
			// 
			// panLine2
			// 
			this.panLine2.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.panLine2.Location = new System.Drawing.Point(104, 26);
			this.panLine2.Name = "panLine2";
			this.panLine2.Size = new System.Drawing.Size(1, 72);
			this.panLine2.TabIndex = 22;
			// 
			// panLine1
			// 
			this.panLine1.BackColor = System.Drawing.SystemColors.ControlDark;
			this.panLine1.Location = new System.Drawing.Point(103, 26);
			this.panLine1.Name = "panLine1";
			this.panLine1.Size = new System.Drawing.Size(1, 72);
			this.panLine1.TabIndex = 21;
			// 
			// optCustom
			// 
			this.optCustom.AutoSize = true;
			this.optCustom.Location = new System.Drawing.Point(21, 104);
			this.optCustom.Name = "optCustom";
			this.optCustom.Size = new System.Drawing.Size(69, 20);
			this.optCustom.TabIndex = 20;
			this.optCustom.TabStop = true;
			this.optCustom.Text = "Custom";
			this.optCustom.UseVisualStyleBackColor = true;
			this.optCustom.Click += new System.EventHandler(this.optCustom_Click);
			// 
			// optWeekly
			// 
			this.optWeekly.AutoSize = true;
			this.optWeekly.Location = new System.Drawing.Point(21, 52);
			this.optWeekly.Name = "optWeekly";
			this.optWeekly.Size = new System.Drawing.Size(67, 20);
			this.optWeekly.TabIndex = 19;
			this.optWeekly.TabStop = true;
			this.optWeekly.Text = "Weekly";
			this.optWeekly.UseVisualStyleBackColor = true;
			this.optWeekly.Click += new System.EventHandler(this.optWeekly_Click);
			// 
			// optDaily
			// 
			this.optDaily.AutoSize = true;
			this.optDaily.Location = new System.Drawing.Point(21, 26);
			this.optDaily.Name = "optDaily";
			this.optDaily.Size = new System.Drawing.Size(53, 20);
			this.optDaily.TabIndex = 18;
			this.optDaily.TabStop = true;
			this.optDaily.Text = "Daily";
			this.optDaily.UseVisualStyleBackColor = true;
			this.optDaily.Click += new System.EventHandler(this.optDaily_Click);
			// 
			// panCustom
			// 
			this.panCustom.Controls.Add(this.btnCustomEdit);
			this.panCustom.Controls.Add(this.lvCustom);
			this.panCustom.Controls.Add(this.btnCustomRemove);
			this.panCustom.Controls.Add(this.btnCustomAdd);
			this.panCustom.Location = new System.Drawing.Point(111, 15);
			this.panCustom.Name = "panCustom";
			this.panCustom.Size = new System.Drawing.Size(467, 212);
			this.panCustom.TabIndex = 25;
			// 
			// btnCustomEdit
			// 
			this.btnCustomEdit.Location = new System.Drawing.Point(97, 6);
			this.btnCustomEdit.Name = "btnCustomEdit";
			this.btnCustomEdit.Size = new System.Drawing.Size(80, 28);
			this.btnCustomEdit.TabIndex = 3;
			this.btnCustomEdit.Text = "Edit";
			this.btnCustomEdit.UseVisualStyleBackColor = true;
			this.btnCustomEdit.Click += new System.EventHandler(this.btnCustomEdit_Click);
			// 
			// lvCustom
			// 
			this.lvCustom.FullRowSelect = true;
			this.lvCustom.HideSelection = false;
			this.lvCustom.Location = new System.Drawing.Point(11, 40);
			this.lvCustom.Name = "lvCustom";
			this.lvCustom.Size = new System.Drawing.Size(456, 169);
			this.lvCustom.TabIndex = 2;
			this.lvCustom.UseCompatibleStateImageBehavior = false;
			this.lvCustom.View = System.Windows.Forms.View.Details;
			this.lvCustom.SelectedIndexChanged += new System.EventHandler(this.lvCustom_SelectedIndexChanged);
			this.lvCustom.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvCustom_ColumnClick);
			// 
			// btnCustomRemove
			// 
			this.btnCustomRemove.Location = new System.Drawing.Point(183, 6);
			this.btnCustomRemove.Name = "btnCustomRemove";
			this.btnCustomRemove.Size = new System.Drawing.Size(80, 28);
			this.btnCustomRemove.TabIndex = 1;
			this.btnCustomRemove.Text = "Remove";
			this.btnCustomRemove.UseVisualStyleBackColor = true;
			this.btnCustomRemove.Click += new System.EventHandler(this.btnCustomRemove_Click);
			// 
			// btnCustomAdd
			// 
			this.btnCustomAdd.Location = new System.Drawing.Point(11, 6);
			this.btnCustomAdd.Name = "btnCustomAdd";
			this.btnCustomAdd.Size = new System.Drawing.Size(80, 28);
			this.btnCustomAdd.TabIndex = 0;
			this.btnCustomAdd.Text = "Add";
			this.btnCustomAdd.UseVisualStyleBackColor = true;
			this.btnCustomAdd.Click += new System.EventHandler(this.btnCustomAdd_Click);
			// 
			// panMonthly
			// 
			this.panMonthly.Controls.Add(this.lblMonthly2b);
			this.panMonthly.Controls.Add(this.txtMonthly2Interval);
			this.panMonthly.Controls.Add(this.lblMonthly2a);
			this.panMonthly.Controls.Add(this.cboMonthly2DayMask);
			this.panMonthly.Controls.Add(this.cboMonthly2Instance);
			this.panMonthly.Controls.Add(this.lblMonthly1b);
			this.panMonthly.Controls.Add(this.txtMonthly1Interval);
			this.panMonthly.Controls.Add(this.optMonthly2);
			this.panMonthly.Controls.Add(this.lblMonthly1a);
			this.panMonthly.Controls.Add(this.txtMonthly1Day);
			this.panMonthly.Controls.Add(this.optMonthly1);
			this.panMonthly.Location = new System.Drawing.Point(111, 15);
			this.panMonthly.Name = "panMonthly";
			this.panMonthly.Size = new System.Drawing.Size(467, 95);
			this.panMonthly.TabIndex = 26;
			this.panMonthly.Visible = false;
			// 
			// lblMonthly2b
			// 
			this.lblMonthly2b.AutoSize = true;
			this.lblMonthly2b.Location = new System.Drawing.Point(380, 42);
			this.lblMonthly2b.Name = "lblMonthly2b";
			this.lblMonthly2b.Size = new System.Drawing.Size(60, 16);
			this.lblMonthly2b.TabIndex = 13;
			this.lblMonthly2b.Text = "month(s)";
			// 
			// txtMonthly2Interval
			// 
			this.txtMonthly2Interval.Location = new System.Drawing.Point(337, 39);
			this.txtMonthly2Interval.MaxLength = 2;
			this.txtMonthly2Interval.Name = "txtMonthly2Interval";
			this.txtMonthly2Interval.Size = new System.Drawing.Size(37, 23);
			this.txtMonthly2Interval.TabIndex = 12;
			this.txtMonthly2Interval.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.txtMonthly2Interval.TextChanged += new System.EventHandler(this.txtMonthly2Interval_TextChanged);
			this.txtMonthly2Interval.Validating += new System.ComponentModel.CancelEventHandler(this.txtMonthly2Interval_Validating);
			// 
			// lblMonthly2a
			// 
			this.lblMonthly2a.AutoSize = true;
			this.lblMonthly2a.Location = new System.Drawing.Point(277, 42);
			this.lblMonthly2a.Name = "lblMonthly2a";
			this.lblMonthly2a.Size = new System.Drawing.Size(54, 16);
			this.lblMonthly2a.TabIndex = 11;
			this.lblMonthly2a.Text = "of every";
			// 
			// cboMonthly2DayMask
			// 
			this.cboMonthly2DayMask.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboMonthly2DayMask.FormattingEnabled = true;
			this.cboMonthly2DayMask.Location = new System.Drawing.Point(152, 39);
			this.cboMonthly2DayMask.Name = "cboMonthly2DayMask";
			this.cboMonthly2DayMask.Size = new System.Drawing.Size(119, 24);
			this.cboMonthly2DayMask.TabIndex = 10;
			this.cboMonthly2DayMask.SelectedIndexChanged += new System.EventHandler(this.cboMonthly2DayMask_SelectedIndexChanged);
			// 
			// cboMonthly2Instance
			// 
			this.cboMonthly2Instance.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboMonthly2Instance.FormattingEnabled = true;
			this.cboMonthly2Instance.Location = new System.Drawing.Point(74, 39);
			this.cboMonthly2Instance.Name = "cboMonthly2Instance";
			this.cboMonthly2Instance.Size = new System.Drawing.Size(72, 24);
			this.cboMonthly2Instance.TabIndex = 9;
			this.cboMonthly2Instance.SelectedIndexChanged += new System.EventHandler(this.cboMonthly2Instance_SelectedIndexChanged);
			// 
			// lblMonthly1b
			// 
			this.lblMonthly1b.AutoSize = true;
			this.lblMonthly1b.Location = new System.Drawing.Point(220, 13);
			this.lblMonthly1b.Name = "lblMonthly1b";
			this.lblMonthly1b.Size = new System.Drawing.Size(60, 16);
			this.lblMonthly1b.TabIndex = 8;
			this.lblMonthly1b.Text = "month(s)";
			// 
			// txtMonthly1Interval
			// 
			this.txtMonthly1Interval.Location = new System.Drawing.Point(177, 10);
			this.txtMonthly1Interval.MaxLength = 2;
			this.txtMonthly1Interval.Name = "txtMonthly1Interval";
			this.txtMonthly1Interval.Size = new System.Drawing.Size(37, 23);
			this.txtMonthly1Interval.TabIndex = 7;
			this.txtMonthly1Interval.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.txtMonthly1Interval.TextChanged += new System.EventHandler(this.txtMonthly1Interval_TextChanged);
			this.txtMonthly1Interval.Validating += new System.ComponentModel.CancelEventHandler(this.txtMonthly1Interval_Validating);
			// 
			// optMonthly2
			// 
			this.optMonthly2.AutoSize = true;
			this.optMonthly2.Location = new System.Drawing.Point(11, 40);
			this.optMonthly2.Name = "optMonthly2";
			this.optMonthly2.Size = new System.Drawing.Size(48, 20);
			this.optMonthly2.TabIndex = 3;
			this.optMonthly2.TabStop = true;
			this.optMonthly2.Text = "The";
			this.optMonthly2.UseVisualStyleBackColor = true;
			// 
			// lblMonthly1a
			// 
			this.lblMonthly1a.AutoSize = true;
			this.lblMonthly1a.Location = new System.Drawing.Point(117, 13);
			this.lblMonthly1a.Name = "lblMonthly1a";
			this.lblMonthly1a.Size = new System.Drawing.Size(54, 16);
			this.lblMonthly1a.TabIndex = 2;
			this.lblMonthly1a.Text = "of every";
			// 
			// txtMonthly1Day
			// 
			this.txtMonthly1Day.Location = new System.Drawing.Point(74, 10);
			this.txtMonthly1Day.MaxLength = 2;
			this.txtMonthly1Day.Name = "txtMonthly1Day";
			this.txtMonthly1Day.Size = new System.Drawing.Size(37, 23);
			this.txtMonthly1Day.TabIndex = 1;
			this.txtMonthly1Day.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.txtMonthly1Day.TextChanged += new System.EventHandler(this.txtMonthly1Day_TextChanged);
			// 
			// optMonthly1
			// 
			this.optMonthly1.AutoSize = true;
			this.optMonthly1.Location = new System.Drawing.Point(11, 11);
			this.optMonthly1.Name = "optMonthly1";
			this.optMonthly1.Size = new System.Drawing.Size(47, 20);
			this.optMonthly1.TabIndex = 0;
			this.optMonthly1.TabStop = true;
			this.optMonthly1.Text = "Day";
			this.optMonthly1.UseVisualStyleBackColor = true;
			// 
			// panWeekly
			// 
			this.panWeekly.Controls.Add(this.chkWeeklyDay6);
			this.panWeekly.Controls.Add(this.chkWeeklyDay5);
			this.panWeekly.Controls.Add(this.chkWeeklyDay4);
			this.panWeekly.Controls.Add(this.chkWeeklyDay3);
			this.panWeekly.Controls.Add(this.chkWeeklyDay2);
			this.panWeekly.Controls.Add(this.chkWeeklyDay1);
			this.panWeekly.Controls.Add(this.chkWeeklyDay0);
			this.panWeekly.Controls.Add(this.lblWeekly2);
			this.panWeekly.Controls.Add(this.txtWeeklyInterval);
			this.panWeekly.Controls.Add(this.lblWeekly);
			this.panWeekly.Location = new System.Drawing.Point(111, 15);
			this.panWeekly.Name = "panWeekly";
			this.panWeekly.Size = new System.Drawing.Size(467, 95);
			this.panWeekly.TabIndex = 24;
			this.panWeekly.Visible = false;
			// 
			// chkWeeklyDay6
			// 
			this.chkWeeklyDay6.AutoSize = true;
			this.chkWeeklyDay6.Location = new System.Drawing.Point(238, 64);
			this.chkWeeklyDay6.Name = "chkWeeklyDay6";
			this.chkWeeklyDay6.Size = new System.Drawing.Size(102, 20);
			this.chkWeeklyDay6.TabIndex = 10;
			this.chkWeeklyDay6.Text = "<weekday7>";
			this.chkWeeklyDay6.UseVisualStyleBackColor = true;
			// 
			// chkWeeklyDay5
			// 
			this.chkWeeklyDay5.AutoSize = true;
			this.chkWeeklyDay5.Location = new System.Drawing.Point(129, 64);
			this.chkWeeklyDay5.Name = "chkWeeklyDay5";
			this.chkWeeklyDay5.Size = new System.Drawing.Size(102, 20);
			this.chkWeeklyDay5.TabIndex = 9;
			this.chkWeeklyDay5.Text = "<weekday6>";
			this.chkWeeklyDay5.UseVisualStyleBackColor = true;
			// 
			// chkWeeklyDay4
			// 
			this.chkWeeklyDay4.AutoSize = true;
			this.chkWeeklyDay4.Location = new System.Drawing.Point(20, 64);
			this.chkWeeklyDay4.Name = "chkWeeklyDay4";
			this.chkWeeklyDay4.Size = new System.Drawing.Size(102, 20);
			this.chkWeeklyDay4.TabIndex = 8;
			this.chkWeeklyDay4.Text = "<weekday5>";
			this.chkWeeklyDay4.UseVisualStyleBackColor = true;
			// 
			// chkWeeklyDay3
			// 
			this.chkWeeklyDay3.AutoSize = true;
			this.chkWeeklyDay3.Location = new System.Drawing.Point(347, 38);
			this.chkWeeklyDay3.Name = "chkWeeklyDay3";
			this.chkWeeklyDay3.Size = new System.Drawing.Size(102, 20);
			this.chkWeeklyDay3.TabIndex = 7;
			this.chkWeeklyDay3.Text = "<weekday4>";
			this.chkWeeklyDay3.UseVisualStyleBackColor = true;
			// 
			// chkWeeklyDay2
			// 
			this.chkWeeklyDay2.AutoSize = true;
			this.chkWeeklyDay2.Location = new System.Drawing.Point(238, 38);
			this.chkWeeklyDay2.Name = "chkWeeklyDay2";
			this.chkWeeklyDay2.Size = new System.Drawing.Size(102, 20);
			this.chkWeeklyDay2.TabIndex = 6;
			this.chkWeeklyDay2.Text = "<weekday3>";
			this.chkWeeklyDay2.UseVisualStyleBackColor = true;
			// 
			// chkWeeklyDay1
			// 
			this.chkWeeklyDay1.AutoSize = true;
			this.chkWeeklyDay1.Location = new System.Drawing.Point(129, 38);
			this.chkWeeklyDay1.Name = "chkWeeklyDay1";
			this.chkWeeklyDay1.Size = new System.Drawing.Size(102, 20);
			this.chkWeeklyDay1.TabIndex = 5;
			this.chkWeeklyDay1.Text = "<weekday2>";
			this.chkWeeklyDay1.UseVisualStyleBackColor = true;
			// 
			// chkWeeklyDay0
			// 
			this.chkWeeklyDay0.AutoSize = true;
			this.chkWeeklyDay0.Location = new System.Drawing.Point(20, 38);
			this.chkWeeklyDay0.Name = "chkWeeklyDay0";
			this.chkWeeklyDay0.Size = new System.Drawing.Size(102, 20);
			this.chkWeeklyDay0.TabIndex = 4;
			this.chkWeeklyDay0.Text = "<weekday1>";
			this.chkWeeklyDay0.UseVisualStyleBackColor = true;
			// 
			// lblWeekly2
			// 
			this.lblWeekly2.AutoSize = true;
			this.lblWeekly2.Location = new System.Drawing.Point(133, 12);
			this.lblWeekly2.Name = "lblWeekly2";
			this.lblWeekly2.Size = new System.Drawing.Size(77, 16);
			this.lblWeekly2.TabIndex = 3;
			this.lblWeekly2.Text = "week(s) on:";
			// 
			// txtWeeklyInterval
			// 
			this.txtWeeklyInterval.Location = new System.Drawing.Point(90, 9);
			this.txtWeeklyInterval.MaxLength = 2;
			this.txtWeeklyInterval.Name = "txtWeeklyInterval";
			this.txtWeeklyInterval.Size = new System.Drawing.Size(37, 23);
			this.txtWeeklyInterval.TabIndex = 2;
			this.txtWeeklyInterval.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// lblWeekly
			// 
			this.lblWeekly.AutoSize = true;
			this.lblWeekly.Location = new System.Drawing.Point(8, 12);
			this.lblWeekly.Name = "lblWeekly";
			this.lblWeekly.Size = new System.Drawing.Size(76, 16);
			this.lblWeekly.TabIndex = 0;
			this.lblWeekly.Text = "Recur every";
			// 
			// panDaily
			// 
			this.panDaily.Controls.Add(this.chkDaily1ExcludeWeekends);
			this.panDaily.Controls.Add(this.lblDaily2);
			this.panDaily.Controls.Add(this.txtDaily2Interval);
			this.panDaily.Controls.Add(this.optDaily2);
			this.panDaily.Controls.Add(this.lblDaily1);
			this.panDaily.Controls.Add(this.txtDaily1Interval);
			this.panDaily.Controls.Add(this.optDaily1);
			this.panDaily.Location = new System.Drawing.Point(111, 15);
			this.panDaily.Name = "panDaily";
			this.panDaily.Size = new System.Drawing.Size(241, 95);
			this.panDaily.TabIndex = 23;
			this.panDaily.Visible = false;
			// 
			// chkDaily1ExcludeWeekends
			// 
			this.chkDaily1ExcludeWeekends.AutoSize = true;
			this.chkDaily1ExcludeWeekends.Location = new System.Drawing.Point(34, 38);
			this.chkDaily1ExcludeWeekends.Name = "chkDaily1ExcludeWeekends";
			this.chkDaily1ExcludeWeekends.Size = new System.Drawing.Size(131, 20);
			this.chkDaily1ExcludeWeekends.TabIndex = 6;
			this.chkDaily1ExcludeWeekends.Text = "Exclude weekends";
			this.chkDaily1ExcludeWeekends.UseVisualStyleBackColor = true;
			this.chkDaily1ExcludeWeekends.Click += new System.EventHandler(this.chkDaily1ExcludeWeekends_Click);
			// 
			// lblDaily2
			// 
			this.lblDaily2.AutoSize = true;
			this.lblDaily2.Location = new System.Drawing.Point(117, 65);
			this.lblDaily2.Name = "lblDaily2";
			this.lblDaily2.Size = new System.Drawing.Size(74, 16);
			this.lblDaily2.TabIndex = 5;
			this.lblDaily2.Text = "weekday(s)";
			// 
			// txtDaily2Interval
			// 
			this.txtDaily2Interval.Location = new System.Drawing.Point(74, 62);
			this.txtDaily2Interval.MaxLength = 3;
			this.txtDaily2Interval.Name = "txtDaily2Interval";
			this.txtDaily2Interval.Size = new System.Drawing.Size(37, 23);
			this.txtDaily2Interval.TabIndex = 4;
			this.txtDaily2Interval.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.txtDaily2Interval.TextChanged += new System.EventHandler(this.txtDaily2Interval_TextChanged);
			this.txtDaily2Interval.Validating += new System.ComponentModel.CancelEventHandler(this.txtDaily2Interval_Validating);
			// 
			// optDaily2
			// 
			this.optDaily2.AutoSize = true;
			this.optDaily2.Location = new System.Drawing.Point(11, 63);
			this.optDaily2.Name = "optDaily2";
			this.optDaily2.Size = new System.Drawing.Size(57, 20);
			this.optDaily2.TabIndex = 3;
			this.optDaily2.TabStop = true;
			this.optDaily2.Text = "Every";
			this.optDaily2.UseVisualStyleBackColor = true;
			// 
			// lblDaily1
			// 
			this.lblDaily1.AutoSize = true;
			this.lblDaily1.Location = new System.Drawing.Point(117, 13);
			this.lblDaily1.Name = "lblDaily1";
			this.lblDaily1.Size = new System.Drawing.Size(44, 16);
			this.lblDaily1.TabIndex = 2;
			this.lblDaily1.Text = "day(s)";
			// 
			// txtDaily1Interval
			// 
			this.txtDaily1Interval.Location = new System.Drawing.Point(74, 10);
			this.txtDaily1Interval.MaxLength = 3;
			this.txtDaily1Interval.Name = "txtDaily1Interval";
			this.txtDaily1Interval.Size = new System.Drawing.Size(37, 23);
			this.txtDaily1Interval.TabIndex = 1;
			this.txtDaily1Interval.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.txtDaily1Interval.TextChanged += new System.EventHandler(this.txtDaily1Interval_TextChanged);
			this.txtDaily1Interval.Validating += new System.ComponentModel.CancelEventHandler(this.txtDaily1Interval_Validating);
			// 
			// optDaily1
			// 
			this.optDaily1.AutoSize = true;
			this.optDaily1.Location = new System.Drawing.Point(11, 11);
			this.optDaily1.Name = "optDaily1";
			this.optDaily1.Size = new System.Drawing.Size(57, 20);
			this.optDaily1.TabIndex = 0;
			this.optDaily1.TabStop = true;
			this.optDaily1.Text = "Every";
			this.optDaily1.UseVisualStyleBackColor = true;
			// 
			// WizardPageEditSchedule
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.panRecurType);
			this.Controls.Add(this.panLang);
			this.Controls.Add(this.panTime);
			this.Controls.Add(this.panRange);
			this.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.Name = "WizardPageEditSchedule";
			this.PageCaption = "Edit Schedule";
			this.Size = new System.Drawing.Size(618, 386);
			this.panRange.ResumeLayout(false);
			this.panRange.PerformLayout();
			this.panTime.ResumeLayout(false);
			this.panTime.PerformLayout();
			this.panLang.ResumeLayout(false);
			this.panLang.PerformLayout();
			this.panRecurType.ResumeLayout(false);
			this.panRecurType.PerformLayout();
			this.panCustom.ResumeLayout(false);
			this.panMonthly.ResumeLayout(false);
			this.panMonthly.PerformLayout();
			this.panWeekly.ResumeLayout(false);
			this.panWeekly.PerformLayout();
			this.panDaily.ResumeLayout(false);
			this.panDaily.PerformLayout();
			this.ResumeLayout(false);
		}


		/// <summary>
		/// Disposed in Dispose when it is set.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.GroupBox panRange;
		private System.Windows.Forms.DateTimePicker dtpEndDate;
		private System.Windows.Forms.DateTimePicker dtpStartDate;
		private System.Windows.Forms.Label lblStartDate;
		private System.Windows.Forms.GroupBox panTime;
		private CtlTimeCombobox cboEndTime;
		private System.Windows.Forms.Label lblEndTime;
		private CtlTimeCombobox cboStartTime;
		private System.Windows.Forms.Label lblStartTime;
		private CtlDurationCombobox cboDuration;
		private System.Windows.Forms.Label lblDuration;
		private System.Windows.Forms.RadioButton optEndDate;
		private System.Windows.Forms.RadioButton optNoEndDate;
		/// <summary>
		/// Hidden container. Its labels are never shown; their localized Text is read as message
		/// and caption strings.
		/// </summary>
		private System.Windows.Forms.Panel panLang;
		private System.Windows.Forms.Label lblWizardNext;
		private System.Windows.Forms.Label lblBtnSchedules;
		private System.Windows.Forms.Label lblCustomHeader;
		/// <summary>
		/// Comma-separated weekday names indexed by DayOfWeek, so Sunday must come first.
		/// </summary>
		private System.Windows.Forms.Label lblWeekdays_;
		private System.Windows.Forms.GroupBox panRecurType;
		private System.Windows.Forms.Panel panLine2;
		private System.Windows.Forms.Panel panLine1;
		private System.Windows.Forms.RadioButton optCustom;
		private System.Windows.Forms.RadioButton optWeekly;
		private System.Windows.Forms.RadioButton optDaily;
		/// <summary>
		/// The Tag of each pattern panel holds the start date it was last filled for, which
		/// Need2ResetPanel compares with the picker.
		/// </summary>
		private System.Windows.Forms.Panel panDaily;
		private System.Windows.Forms.CheckBox chkDaily1ExcludeWeekends;
		private System.Windows.Forms.Label lblDaily2;
		private System.Windows.Forms.TextBox txtDaily2Interval;
		private System.Windows.Forms.RadioButton optDaily2;
		private System.Windows.Forms.Label lblDaily1;
		private System.Windows.Forms.TextBox txtDaily1Interval;
		private System.Windows.Forms.RadioButton optDaily1;
		private System.Windows.Forms.Panel panWeekly;
		private System.Windows.Forms.CheckBox chkWeeklyDay6;
		private System.Windows.Forms.CheckBox chkWeeklyDay5;
		private System.Windows.Forms.CheckBox chkWeeklyDay4;
		private System.Windows.Forms.CheckBox chkWeeklyDay3;
		private System.Windows.Forms.CheckBox chkWeeklyDay2;
		private System.Windows.Forms.CheckBox chkWeeklyDay1;
		private System.Windows.Forms.CheckBox chkWeeklyDay0;
		private System.Windows.Forms.Label lblWeekly2;
		private System.Windows.Forms.TextBox txtWeeklyInterval;
		private System.Windows.Forms.Label lblWeekly;
		private System.Windows.Forms.Panel panCustom;
		/// <summary>
		/// Rows carry DateTimeInterval objects in their Tags, and these are the list that Apply_
		/// saves.
		/// </summary>
		private System.Windows.Forms.ListView lvCustom;
		private System.Windows.Forms.Button btnCustomRemove;
		private System.Windows.Forms.Button btnCustomAdd;
		private System.Windows.Forms.Button btnCustomEdit;
		private System.Windows.Forms.RadioButton optMonthly;
		private System.Windows.Forms.Panel panMonthly;
		private System.Windows.Forms.RadioButton optMonthly2;
		private System.Windows.Forms.Label lblMonthly1a;
		private System.Windows.Forms.TextBox txtMonthly1Day;
		private System.Windows.Forms.RadioButton optMonthly1;
		private System.Windows.Forms.Label lblMonthly1b;
		private System.Windows.Forms.TextBox txtMonthly1Interval;
		private System.Windows.Forms.ComboBox cboMonthly2DayMask;
		private System.Windows.Forms.ComboBox cboMonthly2Instance;
		private System.Windows.Forms.Label lblMonthly2b;
		private System.Windows.Forms.TextBox txtMonthly2Interval;
		private System.Windows.Forms.Label lblMonthly2a;
		private System.Windows.Forms.Label lblDayOfWeekMask_WeekendDays_;
		private System.Windows.Forms.Label lblDayOfWeekMask_WeekDays_;
		private System.Windows.Forms.Label lblDayOfWeekMask_Days_;
		/// <summary>
		/// Comma-separated instance captions read by lblInstance_Item. Entry i - 1 labels instance
		/// i.
		/// </summary>
		private System.Windows.Forms.Label lblInstace_;
		private System.Windows.Forms.Label lblMsgboxInvalidTime;
		private System.Windows.Forms.Label lblMsgboxInvalidDuration;
		private System.Windows.Forms.Label lblMsgboxDurationIsZero;
		private System.Windows.Forms.Label lblMsgboxInvalidNumber;
		private System.Windows.Forms.Label lblMsgboxInvalidRP;
		/// <summary>
		/// The text holds a {0} placeholder that Apply_ replaces with the chosen day of the month.
		/// </summary>
		private System.Windows.Forms.Label lblMsgboxDayOfMonth29;
		private System.Windows.Forms.Label lblMsgboxNoCustomIntervals;
		private System.Windows.Forms.Label lblMsgboxEndBeforeStart;
		private System.Windows.Forms.Label lblMsgboxOccurOverlaps;
		private System.Windows.Forms.Label lblDurationInfinite;
	}
}
