/*
 * Shows a dialog that edits a start date and time, an end date and time, an all-day flag and a
 * no-end flag, and writes the result back into a DateTimeInterval. The form keeps one working
 * duration, m_tsDuration, as its source of truth. Changing the start moves the end so that the
 * duration stays the same, while changing the end recomputes the duration. Every time the code
 * sets a control itself, it first clears m_bHandleChangeEvents so that the control's change
 * handlers do not run again. The OK button checks the duration and the end date before it copies
 * start, duration and no-end into the interval.
 */
using System;
using System.Windows.Forms;
using FendeLio;
using FendeLio.Schedules;

namespace ERService
{
	///<summary>
	///This class implements a form for editing of a custom schedule
	///</summary>
	internal partial class FormEditScheduleCustomInterval : Form
	{
		/// <summary>
		/// Used as the prefix of every log and assert tag here, and also as the form's Name.
		/// </summary>
		private const string dbgMODULENAME = "FormEditScheduleCustomInterval";

		public FormEditScheduleCustomInterval() : this(null) { }

		/// <summary>
		/// The interval passed in is edited in place: the constructor may reset its duration, and
		/// OK overwrites its start, duration and no-end fields.
		/// </summary>
		private DateTimeInterval m_oInterval = null;
		/// <summary>
		/// In timed mode this is end minus start. In all-day mode it counts whole days inclusively:
		/// for the 3rd through the 5th it is 5-3+1 = 3 days.
		/// </summary>
		private TimeSpan m_tsDuration;
		/// <summary>
		/// Set when the start or end date picker value changes. The recalculation is delayed until
		/// that picker's DropDown, CloseUp or Validating event, and the flags are cleared after
		/// each apply.
		/// </summary>
		private bool m_bStartDateChanged;
		private bool m_bEndDateChanged;
		/// <summary>
		/// This is -1 when entering all-day mode pulled the shown end date back one day, because
		/// the end fell at midnight of a later day. Leaving all-day mode adds that day back.
		/// </summary>
		private int m_EndDateAllDayOffset;

		/// <summary>
		/// Tells the apply and validate methods which control triggered them. Date makes them force
		/// a fallback time into the combo, while Time and Other read the combo without forcing.
		/// </summary>
		private enum DTControl
		{
			Date,
			Time,
			Other
		}

		/// <summary>
		/// When false, the change handlers ignore events caused by the code's own writes to
		/// controls. Every block that clears it sets it back to true afterwards.
		/// </summary>
		private bool m_bHandleChangeEvents = true;

		public FormEditScheduleCustomInterval(DateTimeInterval oInterval)
		{
			DateTime Time0 = new DateTime(1, 1, 1);	//DateTime of 00:00:00 h	

			InitializeComponent();
			Globals.Lang.LocalizeForm(this);

			if (oInterval != null)
				m_oInterval = oInterval;
			else
				m_oInterval = new DateTimeInterval();
			m_tsDuration = m_oInterval.Duration;
			m_bStartDateChanged = false;
			m_bEndDateChanged = false;
			// A negative stored duration is logged and replaced with 30 minutes, so the form
			// always starts from a non-negative span.
			if (m_tsDuration < new TimeSpan(0 ,0 , 0))
			{
				Globals.logAssert(false, dbgMODULENAME + ".FormEditScheduleCustomInterval", "49");
				m_oInterval.Duration = new TimeSpan(0, 30, 0);
				m_tsDuration = m_oInterval.Duration;
			}

			//Do not let local control handlers react on change, so the time controls are not switched to all-day mode
			m_bHandleChangeEvents = false;

			dtpStartDate.Value = m_oInterval.Start.Date;
			cboStartTime.TimeCbo_Init(CtlTimeCombobox.ETimeComboboxType.StartTime,
							m_oInterval.Start.TimeOfDay,
							m_oInterval.Start.TimeOfDay);
			cboStartTimeAD.Items.Clear();
			cboStartTimeAD.Items.Add(Time0.ToShortTimeString());
			cboStartTimeAD.SelectedIndex = 0;
			cboStartTimeAD.Enabled = false;

			dtpEndDate.Value = m_oInterval.End.Date;
			cboEndTime.TimeCbo_Init(CtlTimeCombobox.ETimeComboboxType.StartTime,
							m_oInterval.End.TimeOfDay,
							m_oInterval.End.TimeOfDay);
			cboEndTimeAD.Items.Clear();
			cboEndTimeAD.Items.Add(Time0.ToShortTimeString());
			cboEndTimeAD.SelectedIndex = 0;
			cboEndTimeAD.Enabled = false;

			// The no-end handler does not check the suppress flag, so if this value changes it
			// still enables or disables the end controls.
			chkNoEndDateTime.Checked = m_oInterval.NoEnd;

			chkAllDay.Checked = m_oInterval.AllDay;

			//Do let local control handlers react on change
			m_bHandleChangeEvents = true;

			// Setting chkAllDay.Checked above ran its handler while events were suppressed, so the
			// handler returned early. It is called here directly to hide the time combos and
			// convert the duration to whole days.
			if (chkAllDay.Checked)
			{
				chkAllDay_CheckedChanged(chkAllDay, new EventArgs());
			}
		}

		
		/// <summary>
		/// Returns the same object given to the constructor, or a new one if null was passed. OK
		/// updates it, and Cancel leaves OK's changes out.
		/// </summary>
		public DateTimeInterval Value
		{
			get
			{
				return m_oInterval;
			}
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			TimeSpan z = new TimeSpan(); //Timespan for zero trhreshold
			DateTime dtStart;
			DateTime dtEnd;

			// A negative duration makes the code rebuild the end from the controls without
			// confirming. DialogResult None keeps the dialog open.
			if (m_tsDuration < z)
			{
				Globals.logAssert(false, dbgMODULENAME + ".btnOK_Click", "m_tsDuration >= 0");
				
				ApplyEndDateTime(DTControl.Other, false);
				this.DialogResult = DialogResult.None;
				return;
			}
			
			// A zero-length interval is refused only when an end is required.
			if (m_tsDuration == z && chkNoEndDateTime.Checked == false)
			{
				MessageBox.Show(Globals.Lang["LID_MSGBOX_DURATION_IS_ZERO"],
								ERUtils.AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				dtpEndDate.Focus();
				this.DialogResult = DialogResult.None;
				return;
			}

			// In all-day mode the start is midnight of the start date, and the end is start plus
			// the whole-day duration. For example, 3 days from the 3rd at 00:00 gives the 6th at
			// 00:00.
			dtStart = dtpStartDate.Value.Date + ((!chkAllDay.Checked) ? GetStartTime(true, false).Value : TimeSpan.Zero);
			dtEnd = dtStart + m_tsDuration;

			//Validate whether interval ends in past
			if (dtEnd.Date < DateTime.Now.Date)
			{
				MessageBox.Show(Globals.Lang["LID_MSGBOX_END_DATE_IN_PAST"],
								ERUtils.AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				dtpEndDate.Focus();
				this.DialogResult = DialogResult.None;
				return;
			}

			m_oInterval.Start = dtStart;
			m_oInterval.Duration = m_tsDuration;
			m_oInterval.NoEnd = chkNoEndDateTime.Checked;

			this.DialogResult = DialogResult.OK;
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// Keeps m_tsDuration fixed and moves the end controls to start plus duration. In all-day
		/// mode the shown end date is one day less, because the duration counts the last day
		/// inclusively.
		/// </summary>
		private bool ApplyStartDateTime(DTControl nControl)
		{
			DateTime dtStart;
			TimeSpan tsStart;
			DateTime dtEnd;

			if (chkAllDay.Checked)
			{
				dtStart = dtpStartDate.Value.Date;

				//Do not let local control handlers react on change
				m_bHandleChangeEvents = false;

				dtpEndDate.Value = dtStart + m_tsDuration - new TimeSpan(1, 0, 0, 0);

				//Do let local control handlers react on change
				m_bHandleChangeEvents = true;
			}
			else
			{
				dtStart = dtpStartDate.Value.Date;

				if (nControl == DTControl.Date)
				{
					tsStart = GetStartTime(true, true).Value;
				}
				else
				{
					// Time-triggered calls do not force a fallback. If the combo holds no readable
					// time, the method returns false and changes nothing.
					TimeSpan? tsStartTmp = GetStartTime(false, false);	
					if (!tsStartTmp.HasValue)
					{
						Globals.logAssert(false, dbgMODULENAME + ".ApplyStartDate", "GetStartTime != null");
						return false;
					}
					tsStart = tsStartTmp.Value;
				}

				//Do not let local control handlers react on change
				m_bHandleChangeEvents = false;

				dtEnd = dtStart + tsStart + m_tsDuration;

				dtpEndDate.Value = dtEnd;
				cboEndTime.TimeCbo_SetValue(dtEnd.Hour, dtEnd.Minute);

				//Do let local control handlers react on change
				m_bHandleChangeEvents = true;

				m_bStartDateChanged = false;
				m_bEndDateChanged = false;
			}

			return true;
		}

		/// <summary>
		/// Recomputes m_tsDuration from the end controls. If the end is before the start, it warns,
		/// unless bSilent is set in timed mode, and puts the end back at start plus the previous
		/// duration.
		/// </summary>
		private bool ApplyEndDateTime(DTControl nControl, bool bSilent)
		{
			DateTime dtStart;
			DateTime dtEnd;
			TimeSpan tsEnd;
			bool bValid = false;

			dtStart = dtpStartDate.Value.Date;

			if (chkAllDay.Checked)
			{
				dtEnd = dtpEndDate.Value.Date;

				bValid = (dtEnd >= dtStart);
				if (!bValid)
				{
					//Report error message
					MessageBox.Show(Globals.Lang["LID_MSGBOX_END_DATE_AFTER_START_DATE"],
							Globals.Lang["LID_TITLE"], MessageBoxButtons.OK, MessageBoxIcon.Warning);
					//Select date control
					dtpEndDate.Focus();

					// Restores the shown end date from the previous whole-day duration. For
					// example, the 3rd with 3 days gives the 5th.
					dtEnd = dtStart + m_tsDuration - new TimeSpan(1, 0, 0, 0);
				}

				m_tsDuration = dtEnd.Date - dtStart.Date + new TimeSpan(1, 0, 0, 0);

				//Do not let local control handlers react on change
				m_bHandleChangeEvents = false;

				if (!bValid)
				{
					dtpEndDate.Value = dtEnd.Date;
				}

				//Do let local control handlers react on change
				m_bHandleChangeEvents = true;

				m_bStartDateChanged = false;
				m_bEndDateChanged = false;
			}
			else
			{
				bValid = ValidateEndDateTime(nControl, out dtEnd, out tsEnd, bSilent);
				if (!bValid)
				{
					// Moves the end by the gap between the old duration and the invalid one. With
					// a start of 10:00, a duration of 2h and an end of 09:00, tsEnd is -1h, so the
					// end moves +3h to 12:00.
					dtEnd += m_tsDuration - tsEnd;
					tsEnd = m_tsDuration;
				}

				m_tsDuration = tsEnd; 

				//Do not let local control handlers react on change
				m_bHandleChangeEvents = false;

				dtpEndDate.Value = dtEnd.Date;
				cboEndTime.TimeCbo_SetValue(dtEnd.Hour, dtEnd.Minute);

				//Do let local control handlers react on change
				m_bHandleChangeEvents = true;

				m_bStartDateChanged = false;
				m_bEndDateChanged = false;
			}

			return true;
		}

		/// <summary>
		/// Combines the picker dates with the combo times and returns end minus start in
		/// tsDuration, with true when that span is zero or more. The out values are set first
		/// because there is an early return.
		/// </summary>
		private bool ValidateEndDateTime(DTControl nControl,
							out DateTime dtEnd, out TimeSpan tsDuration, bool bSilent)
		{
			DateTime dtStart;
			TimeSpan tsStart;
			DateTime dtEndDate;
			TimeSpan tsEnd;
			DateTime dtStartDateTime;

			bool bOkOrCancel = false;

			//Initialize out params		
			dtEnd = new DateTime(1, 1, 1);
			tsDuration = new TimeSpan();

			dtStart = dtpStartDate.Value.Date;
			// The start time is always forced here, so a start combo that cannot be read falls
			// back to its last value.
			tsStart = GetStartTime(true, true).Value;
			dtEndDate = dtpEndDate.Value.Date;

			TimeSpan? tsEndTemp;
			if (nControl == DTControl.Date)
			{
				tsEnd = GetEndTime(true, true).Value;
			}
			else
			{
				tsEndTemp = GetEndTime(false, false);
				if (!tsEndTemp.HasValue)
					return false;
				tsEnd = tsEndTemp.Value;
			}

			dtStartDateTime = dtStart + tsStart;
			dtEnd = dtEndDate + tsEnd;

			tsDuration = dtEnd - dtStartDateTime;

			bOkOrCancel = (tsDuration >= new TimeSpan(0, 0, 0, 0));

			if (!bOkOrCancel && !bSilent)
			{
				//Report error message
				MessageBox.Show(Globals.Lang["LID_MSGBOX_END_DATE_AFTER_START_DATE"],
							Globals.Lang["LID_TITLE"], MessageBoxButtons.OK, MessageBoxIcon.Warning);

				//Select time or date control
				if (nControl == DTControl.Date)
				{
					dtpEndDate.Focus();
				}
				else
				{
					cboEndTime.Focus();
				}
			}

			return bOkOrCancel;
		}

		/// <summary>
		/// Without bForce this returns null when the combo holds no readable time. With bForce it
		/// falls back to the combo's last value, then to the interval's own start time.
		/// bForceCorrect also writes the chosen time back into the combo.
		/// </summary>
		private TimeSpan? GetStartTime(bool bForce, bool bForceCorrect)
		{
			TimeSpan? tsStart = cboStartTime.TimeCbo_GetValue();
			if (tsStart == null)
			{
				if (bForce)
				{
					tsStart = cboStartTime.TimeCbo_GetLastValue();
					if (tsStart == null)
					{
						Globals.logAssert(false, dbgMODULENAME + ".GetStartTime", "cboStartTime.TimeCbo_GetLastValue() != null");
						tsStart = m_oInterval.Start.TimeOfDay;
					}

					if (bForceCorrect)
					{
						//Do not let local control handlers react on change
						m_bHandleChangeEvents = false;

						cboStartTime.TimeCbo_SetValue(((TimeSpan)tsStart).Hours, ((TimeSpan)tsStart).Minutes);

						//Do let local control handlers react on change
						m_bHandleChangeEvents = true;
					}
				}
			}

			return tsStart;
		}

		/// <summary>
		/// Works the same way as GetStartTime for the end combo, with the interval's end time as
		/// the final fallback.
		/// </summary>
		private TimeSpan? GetEndTime(bool bForce, bool bForceCorrect)
		{
			TimeSpan? tsEnd = cboEndTime.TimeCbo_GetValue();
			if (tsEnd == null)
			{
				if (bForce)
				{
					tsEnd = cboEndTime.TimeCbo_GetLastValue();
					if (tsEnd == null)
					{
						Globals.logAssert(false, dbgMODULENAME + ".GetEndTime", "cboEndTime.TimeCbo_GetLastValue() != null");
						tsEnd = m_oInterval.End.TimeOfDay;
					}

					if (bForceCorrect)
					{
						//Do not let local control handlers react on change
						m_bHandleChangeEvents = false;

						cboEndTime.TimeCbo_SetValue(((TimeSpan)tsEnd).Hours, ((TimeSpan)tsEnd).Minutes);

						//Do let local control handlers react on change
						m_bHandleChangeEvents = true;
					}
				}
			}

			return tsEnd;
		}

		/// <summary>
		/// Only marks the start date as changed. The move of the end is done later by the DropDown,
		/// CloseUp or Validating handlers.
		/// </summary>
		private void dtpStartDate_ValueChanged(object sender, EventArgs e)
		{
			if (m_bHandleChangeEvents)
			{
				m_bStartDateChanged = true;
			}
		}

		private void dtpStartDate_DropDown(object sender, EventArgs e)
		{
			if (m_bStartDateChanged)
			{
				ApplyStartDateTime(DTControl.Date);
			}
		}

		private void dtpStartDate_CloseUp(object sender, EventArgs e)
		{
			if (m_bStartDateChanged)
			{
				ApplyStartDateTime(DTControl.Date);
			}
		}

		private void dtpStartDate_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (m_bStartDateChanged)
			{
				ApplyStartDateTime(DTControl.Date);
			}
		}

		private void cboStartTime_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (m_bHandleChangeEvents)
			{
				ApplyStartDateTime(DTControl.Time);
			}
		}

		private void cboStartTime_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Acts only when validation was already cancelled, and replaces the combo text with
			// the last valid start time.
			if (e.Cancel)
			{
				//Do not let local control handlers react on change
				m_bHandleChangeEvents = false;

				GetStartTime(true, true);
				
				//Do let local control handlers react on change
				m_bHandleChangeEvents = true;
			}
		}

		private void dtpEndDate_ValueChanged(object sender, EventArgs e)
		{
			if (m_bHandleChangeEvents)
			{
				m_bEndDateChanged = true;
			}
		}

		private void dtpEndDate_DropDown(object sender, EventArgs e)
		{
			if (m_bEndDateChanged)
			{
				ApplyEndDateTime(DTControl.Date, false);
			}
		}

		private void dtpEndDate_CloseUp(object sender, EventArgs e)
		{
			if (m_bEndDateChanged)
			{
				ApplyEndDateTime(DTControl.Date, false);
			}
		}

		private void dtpEndDate_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (m_bEndDateChanged)
			{
				ApplyEndDateTime(DTControl.Date, false);
			}
		}

		private void cboEndTime_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (m_bHandleChangeEvents)
			{
				ApplyEndDateTime(DTControl.Time, false);
			}
		}

		private void cboEndTime_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (e.Cancel)
			{
				//Do not let local control handlers react on change
				m_bHandleChangeEvents = false;

				GetEndTime(true, true);

				//Do let local control handlers react on change
				m_bHandleChangeEvents = true;

				// Clears the cancel so focus can leave the end combo once its text has been reset.
				e.Cancel = false;
			}
		}

		/// <summary>
		/// Only enables or disables the end controls. The end values are kept, and OK still stores
		/// the duration.
		/// </summary>
		private void chkNoEndDateTime_CheckedChanged(object sender, EventArgs e)
		{
			bool bNoEndDate = chkNoEndDateTime.Checked;

			dtpEndDate.Enabled = !bNoEndDate;
			cboEndTime.Enabled = !bNoEndDate;
		}

		/// <summary>
		/// Switches between timed and all-day display and converts m_tsDuration between an exact
		/// span and an inclusive day count. Any exception is logged and not rethrown.
		/// </summary>
		private void chkAllDay_CheckedChanged(object sender, EventArgs ea)
		{
			if (!m_bHandleChangeEvents)
			{
				return;
			}

			try
			{
				DateTime dtStart, dtEnd;

				if (!chkAllDay.Checked)
				{
					#region Active end-of-day to time-of-day transition
					dtStart = dtpStartDate.Value.Date;
					dtEnd = dtpEndDate.Value.Date;

					// Undoes the one-day pullback from entering all-day mode. For example, an end
					// shown as the 4th goes back to the 5th, so the timed end becomes the 5th at
					// the combo time.
					if (m_EndDateAllDayOffset < 0)
					{
						dtEnd = dtEnd.AddDays(-m_EndDateAllDayOffset);

						m_bHandleChangeEvents = false;
						dtpEndDate.Value = dtEnd.Date;
						m_bEndDateChanged = false;
						m_bHandleChangeEvents = true;
					}
					m_EndDateAllDayOffset = 0;

					//Show time controls
					cboStartTimeAD.Visible = false;
					cboEndTimeAD.Visible = false;

					cboStartTime.Visible = true;
					cboEndTime.Visible = true;

					dtStart += GetStartTime(true, true).Value;
					dtEnd += GetEndTime(true, true).Value;

					m_tsDuration = dtEnd - dtStart;
					// A negative timed span is clamped to zero, and the end controls are set equal
					// to the start.
					if (m_tsDuration < TimeSpan.Zero)
					{
						m_tsDuration = TimeSpan.Zero;
						dtEnd = dtStart + m_tsDuration;

						Globals.logAssert(false, dbgMODULENAME + ".chkAllDay_CheckedChanged", "m_tsDuration < 0");

						m_bHandleChangeEvents = false;
						dtpEndDate.Value = dtEnd.Date;
						cboEndTime.TimeCbo_SetValue(dtEnd.Hour, dtEnd.Minute);
						m_bEndDateChanged = false;
						m_bHandleChangeEvents = true;

					}
					#endregion
				}
				else
				{
					#region Active time-of-day to end-of-day transition
					dtStart = dtpStartDate.Value.Date + GetStartTime(true, true).Value;
					dtEnd = dtpEndDate.Value.Date + GetEndTime(true, true).Value;

					m_tsDuration = dtEnd - dtStart;
					if (m_tsDuration < TimeSpan.Zero)
					{
						Globals.logAssert(false, dbgMODULENAME + ".chkAllDay_CheckedChanged", "m_tsDuration < 0");
						m_tsDuration = TimeSpan.Zero;
						dtEnd = dtStart + m_tsDuration;
						m_bHandleChangeEvents = false;
						dtpEndDate.Value = dtEnd.Date;
						cboEndTime.TimeCbo_SetValue(dtEnd.Hour, dtEnd.Minute); 
						m_bEndDateChanged = false;
						m_bHandleChangeEvents = true;
					}

					m_EndDateAllDayOffset = 0;
					// An end at exactly midnight of a later day means the previous day is the last
					// full day. For example, the 3rd 10:00 to the 5th 00:00 is shown as the 3rd
					// through the 4th, with an offset of -1 and a duration of 4-3+1 = 2 days.
					if ((dtEnd.Date > dtStart.Date) && (dtEnd.TimeOfDay == TimeSpan.Zero))
						m_EndDateAllDayOffset = -1;
					if (m_EndDateAllDayOffset != 0)
					{
						m_bHandleChangeEvents = false;
						dtpEndDate.Value = dtEnd.Date.AddDays(m_EndDateAllDayOffset);
						m_bEndDateChanged = false;
						m_bHandleChangeEvents = true;

						// Re-reads the end from the picker so the day count below uses the shifted
						// date.
						dtEnd = dtpEndDate.Value; 
					}
					m_tsDuration = dtEnd.Date - dtStart.Date + new TimeSpan(1, 0, 0, 0);

					//Hide time controls
					cboStartTime.Visible = false;
					cboEndTime.Visible = false;

					cboStartTimeAD.Visible = true;
					cboEndTimeAD.Visible = true;
					#endregion
				}
			}
			catch (Exception ex)
			{
				Globals.logError(dbgMODULENAME + ".chkAllDay_CheckedChanged", ex);
			}
		}
	}
	#region Designer

	partial class FormEditScheduleCustomInterval
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// Frees the designer component container only on explicit disposal, then lets the base
			// Form release the controls.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private System.Windows.Forms.DateTimePicker dtpEndDate;
		private System.Windows.Forms.DateTimePicker dtpStartDate;
		private CtlTimeCombobox cboEndTime;
		private System.Windows.Forms.Label lblEnd;
		private System.Windows.Forms.Label lblStart;
		private System.Windows.Forms.CheckBox chkNoEndDateTime;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private CtlTimeCombobox cboStartTime;
		private System.Windows.Forms.CheckBox chkAllDay;
		private System.Windows.Forms.ComboBox cboEndTimeAD;
		private System.Windows.Forms.ComboBox cboStartTimeAD;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.dtpEndDate = new System.Windows.Forms.DateTimePicker();
			this.dtpStartDate = new System.Windows.Forms.DateTimePicker();
			this.lblEnd = new System.Windows.Forms.Label();
			this.lblStart = new System.Windows.Forms.Label();
			this.chkNoEndDateTime = new System.Windows.Forms.CheckBox();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.chkAllDay = new System.Windows.Forms.CheckBox();
			this.cboEndTimeAD = new System.Windows.Forms.ComboBox();
			this.cboStartTimeAD = new System.Windows.Forms.ComboBox();
			this.cboEndTime = new CtlTimeCombobox();
			this.cboStartTime = new CtlTimeCombobox();
			this.SuspendLayout();
			// 
			// dtpEndDate
			// 
			this.dtpEndDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dtpEndDate.Location = new System.Drawing.Point(88, 48);
			this.dtpEndDate.Name = "dtpEndDate";
			this.dtpEndDate.Size = new System.Drawing.Size(117, 23);
			this.dtpEndDate.TabIndex = 24;
			this.dtpEndDate.ValueChanged += new System.EventHandler(this.dtpEndDate_ValueChanged);
			this.dtpEndDate.DropDown += new System.EventHandler(this.dtpEndDate_DropDown);
			this.dtpEndDate.CloseUp += new System.EventHandler(this.dtpEndDate_CloseUp);
			this.dtpEndDate.Validating += new System.ComponentModel.CancelEventHandler(this.dtpEndDate_Validating);
			// 
			// dtpStartDate
			// 
			this.dtpStartDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dtpStartDate.Location = new System.Drawing.Point(88, 21);
			this.dtpStartDate.Name = "dtpStartDate";
			this.dtpStartDate.Size = new System.Drawing.Size(117, 23);
			this.dtpStartDate.TabIndex = 23;
			this.dtpStartDate.ValueChanged += new System.EventHandler(this.dtpStartDate_ValueChanged);
			this.dtpStartDate.DropDown += new System.EventHandler(this.dtpStartDate_DropDown);
			this.dtpStartDate.CloseUp += new System.EventHandler(this.dtpStartDate_CloseUp);
			this.dtpStartDate.Validating += new System.ComponentModel.CancelEventHandler(this.dtpStartDate_Validating);
			// 
			// lblEnd
			// 
			this.lblEnd.AutoSize = true;
			this.lblEnd.Location = new System.Drawing.Point(12, 51);
			this.lblEnd.Name = "lblEnd";
			this.lblEnd.Size = new System.Drawing.Size(63, 16);
			this.lblEnd.TabIndex = 29;
			this.lblEnd.Text = "End time:";
			// 
			// lblStart
			// 
			this.lblStart.AutoSize = true;
			this.lblStart.Location = new System.Drawing.Point(12, 24);
			this.lblStart.Name = "lblStart";
			this.lblStart.Size = new System.Drawing.Size(70, 16);
			this.lblStart.TabIndex = 27;
			this.lblStart.Text = "Start time:";
			// 
			// chkNoEndDateTime
			// 
			this.chkNoEndDateTime.AutoSize = true;
			this.chkNoEndDateTime.Location = new System.Drawing.Point(90, 76);
			this.chkNoEndDateTime.Name = "chkNoEndDateTime";
			this.chkNoEndDateTime.Size = new System.Drawing.Size(97, 20);
			this.chkNoEndDateTime.TabIndex = 31;
			this.chkNoEndDateTime.Text = "No End Date";
			this.chkNoEndDateTime.UseVisualStyleBackColor = true;
			this.chkNoEndDateTime.CheckedChanged += new System.EventHandler(this.chkNoEndDateTime_CheckedChanged);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(177, 112);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(80, 28);
			this.btnCancel.TabIndex = 33;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(91, 112);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(80, 28);
			this.btnOK.TabIndex = 32;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// chkAllDay
			// 
			this.chkAllDay.AutoSize = true;
			this.chkAllDay.Location = new System.Drawing.Point(215, 76);
			this.chkAllDay.Name = "chkAllDay";
			this.chkAllDay.Size = new System.Drawing.Size(66, 20);
			this.chkAllDay.TabIndex = 34;
			this.chkAllDay.Text = "All Day";
			this.chkAllDay.UseVisualStyleBackColor = true;
			this.chkAllDay.CheckedChanged += new System.EventHandler(this.chkAllDay_CheckedChanged);
			// 
			// cboEndTimeAD
			// 
			this.cboEndTimeAD.FormattingEnabled = true;
			this.cboEndTimeAD.Location = new System.Drawing.Point(215, 47);
			this.cboEndTimeAD.Name = "cboEndTimeAD";
			this.cboEndTimeAD.Size = new System.Drawing.Size(117, 24);
			this.cboEndTimeAD.TabIndex = 36;
			this.cboEndTimeAD.Visible = false;
			// 
			// cboStartTimeAD
			// 
			this.cboStartTimeAD.FormattingEnabled = true;
			this.cboStartTimeAD.Location = new System.Drawing.Point(215, 20);
			this.cboStartTimeAD.Name = "cboStartTimeAD";
			this.cboStartTimeAD.Size = new System.Drawing.Size(117, 24);
			this.cboStartTimeAD.TabIndex = 35;
			this.cboStartTimeAD.Visible = false;
			// 
			// cboEndTime
			// 
			this.cboEndTime.FormattingEnabled = true;
			this.cboEndTime.Location = new System.Drawing.Point(215, 48);
			this.cboEndTime.Name = "cboEndTime";
			this.cboEndTime.Size = new System.Drawing.Size(117, 24);
			this.cboEndTime.TabIndex = 30;
			this.cboEndTime.SelectedIndexChanged += new System.EventHandler(this.cboEndTime_SelectedIndexChanged);
			this.cboEndTime.Validating += new System.ComponentModel.CancelEventHandler(this.cboEndTime_Validating);
			// 
			// cboStartTime
			// 
			this.cboStartTime.FormattingEnabled = true;
			this.cboStartTime.Location = new System.Drawing.Point(215, 21);
			this.cboStartTime.Name = "cboStartTime";
			this.cboStartTime.Size = new System.Drawing.Size(117, 24);
			this.cboStartTime.TabIndex = 28;
			this.cboStartTime.SelectedIndexChanged += new System.EventHandler(this.cboStartTime_SelectedIndexChanged);
			this.cboStartTime.Validating += new System.ComponentModel.CancelEventHandler(this.cboStartTime_Validating);
			// 
			// FormEditScheduleCustomInterval
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(349, 157);
			this.Controls.Add(this.cboEndTimeAD);
			this.Controls.Add(this.cboStartTimeAD);
			this.Controls.Add(this.chkAllDay);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.chkNoEndDateTime);
			this.Controls.Add(this.cboEndTime);
			this.Controls.Add(this.lblEnd);
			this.Controls.Add(this.cboStartTime);
			this.Controls.Add(this.lblStart);
			this.Controls.Add(this.dtpEndDate);
			this.Controls.Add(this.dtpStartDate);
			this.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = dbgMODULENAME;
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Add/Edit custom schedule";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
	}
}
