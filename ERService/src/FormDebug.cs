/*
 * A debug dialog that opens one of the application's forms, picked by name from a combo box, and
 * keeps the chosen index in Globals across instances. The constructor fills and sorts the list,
 * restores the saved index, and starts a test polling service that logs each run. Picking
 * "FormSplashScreen" builds a popup menu of statuses, and clicking an item opens the splash screen
 * for that status name with this form's schedule list. DebugAddSchedules is a static helper that
 * fills a given schedule list with sample entries by pairing status names with recurrence
 * patterns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using FendeLio;
using FendeLio.Application;
using FendeLio.Gui;
using FendeLio.Launcher;
using FendeLio.PagerMobile;
using FendeLio.Schedules;
using FendeLio.Statuses;

using ERService.Gui;
using ERService.Gui.Internal;

namespace ERService
{
	internal class FormDebug : Form
	{
		/// <summary>
		/// Created in the constructor rather than in InitializeComponent; ShowSplashScreen rebuilds
		/// its items every time it is opened.
		/// </summary>
		private ContextMenuStrip mnuPopup;
		/// <summary>
		/// Started in the constructor and kept for the lifetime of the form.
		/// </summary>
		private PollingService2Test m_Polling;
		private IContainer components;
		private Button btnClose;
		private Button btnTest;
		private ComboBox cboForm;
		private Label lblForm;
		private Button btnShowForm;
		/// <summary>
		/// Only read by this class: mnuShowSplashScreen_ItemClick passes it to
		/// FormSplashScreen.ShowEx.
		/// </summary>
		private StatusScheduleList m_lstSchedules = new StatusScheduleList();
		/// <summary>
		/// The same instance is passed to FormEditSchedule every time that entry is shown.
		/// </summary>
		private RecurrencePattern m_rpSchedule = new RecurrencePattern();

		public FormDebug()
		{
			InitializeComponent();

			this.mnuPopup = new ContextMenuStrip();
			this.mnuPopup.Name = "mnuPopup";

			Image testicon = Properties.Resources.testicon;

			// Each string must match a case label in btnShowForm_Click exactly; an entry with no
			// matching case reaches the default branch and shows "ERROR".
			cboForm.Items.Add("FormEditSchedule");
			cboForm.Items.Add("FormEditScheduleCustomInterval");
			cboForm.Items.Add("FormEditSchedules");
			cboForm.Items.Add("FormSplashScreen");
			cboForm.Items.Add("FormWizardSetup(Full,5pages)");
			cboForm.Items.Add("FormWizardSetup(Lite,3pages,AddSchedule)");
			cboForm.Items.Add("FormOptions");
			cboForm.Items.Add("FormManageStatus");
			cboForm.Items.Add("FormInputFilter(Accounts)");
			cboForm.Items.Add("FormInputFilter(Senders)");
			cboForm.Items.Add("FormInputFilter(Subjects)");
			cboForm.Items.Add("FormFilters");
			cboForm.Items.Add("FormBusyExclamDeleteQuestion");
			cboForm.Items.Add("FormAutofwdWizard");
			cboForm.Items.Add("FormAddProvider");
			cboForm.Items.Add("FormProgress");
			cboForm.Items.Add("WarningMessageBox");
			cboForm.Items.Add("FormLauncher");
			cboForm.Items.Add("FormSkypeNoAccess");
			cboForm.Items.Add("FormDisableSchedule(AutoRules)");
			cboForm.Items.Add("FormDisableSchedule(Statuses)");
			// Sorting after the items are added reorders them, so SelectedIndex and the saved
			// Globals value refer to positions in the sorted list.
			cboForm.Sorted = true;
			// The value saved in FormDebug_FormClosed must be -1 or a valid index into this list,
			// or the ComboBox throws ArgumentOutOfRangeException.
			cboForm.SelectedIndex = Globals.FromDebug_cboForm_SelectedIndex;

			// StartTimer starts the periodic runs, and ExecNow is called right after it.
			m_Polling = new PollingService2Test(30000); // every 30 sec
			m_Polling.StartTimer();
			m_Polling.ExecNow();
		}

		private void FormDebug_Load(object sender, EventArgs e)
		{
		}

		private void FormDebug_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Lets the next FormDebug open with the same entry selected.
			Globals.FromDebug_cboForm_SelectedIndex = cboForm.SelectedIndex;
		}

		protected override void OnShown(EventArgs e)
		{
			// Brings the dialog to the foreground before base.OnShown raises the Shown event.
			WinApi.SetForegroundWindow(Handle);

			base.OnShown(e);
		}

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Clears the menu first so repeated picks do not pile up items. Virtual statuses come
		/// first, then a separator and the active standard statuses. A second separator and the
		/// user statuses follow only when at least one user status exists. Each item shows the
		/// caption and stores the status Name in Tag, which the click handler reads.
		/// </summary>
		private void ShowSplashScreen()
		{
			mnuPopup.Items.Clear();
			ToolStripItem item;

			VirtualStatusItem[] virtualItems = FendeLioApp.Instance.Statuses.GetVirtualItems();
			foreach (VirtualStatusItem virtualItem in virtualItems)
			{
				item = mnuPopup.Items.Add(virtualItem.RootStatus.Caption);
				item.Tag = virtualItem.RootStatus.Name;
				item.Click += new EventHandler(mnuShowSplashScreen_ItemClick);
			}

			IList<StatusItem> standardItems = FendeLioApp.Instance.Statuses.GetStandardItems();
			mnuPopup.Items.Add(new ToolStripSeparator());
			foreach (StatusItem standardItem in standardItems)
			{
				// Flag test: keeps a standard status whose Type has the Active bit set, whatever
				// other bits it also carries.
				if ((standardItem.Type & StatusItem.EStatusItemType.Active) == StatusItem.EStatusItemType.Active)
				{
					item = mnuPopup.Items.Add(standardItem.Caption);
					item.Tag = standardItem.Name;
					item.Click += new EventHandler(mnuShowSplashScreen_ItemClick);
				}
			}

			IList<StatusItem> userItems = FendeLioApp.Instance.Statuses.GetUserItems();
			if (userItems.Count > 0)
			{
				mnuPopup.Items.Add(new ToolStripSeparator());
				foreach (StatusItem userItem in userItems)
				{
					item = mnuPopup.Items.Add(userItem.Caption);
					item.Tag = userItem.Name;
					item.Click += new EventHandler(mnuShowSplashScreen_ItemClick);
				}
			}

			mnuPopup.Show(Cursor.Position);
		}

		/// <summary>
		/// Ignores a sender that is not a ToolStripItem, and an item whose Tag is not a non-empty
		/// string.
		/// </summary>
		private void mnuShowSplashScreen_ItemClick(object sender, EventArgs e)
		{
			ToolStripItem item = sender as ToolStripItem;
			string name = (item != null) ? (item.Tag as string) : null;
			if (string.IsNullOrEmpty(name))
				return;

			FormSplashScreen.ShowEx(name, "", m_lstSchedules);
		}

		/// <summary>
		/// Minimal PollingService2 with key "Test" whose Exec only logs the EExecFrom value it was
		/// called with.
		/// </summary>
		private class PollingService2Test : PollingService2
		{
			public override string Key
			{
				get { return "Test"; }
			}

			public PollingService2Test(int nInterval)
				: base(nInterval)
			{
			}

			protected override void Exec(PollingService2.EExecFrom nFrom)
			{
				Globals.logInfo("PollingService.Exec", nFrom.ToString());
			}
		}

		private static FendeLio.Logging.ERLogger m_log = new FendeLio.Logging.ERLogger(typeof(FormDebug));

		/// <summary>
		/// Round-trips a date, two time spans and a day-of-week mask through DateTools'
		/// inner-string conversions and discards the results. The mask joins today and the day two
		/// days later, so a Monday gives Monday | Wednesday.
		/// </summary>
		private void Test_DateTools_InnerConversions()
		{
			DateTime dtNow = DateTime.Now;
			DateTime dtDate = dtNow.Date;
			TimeSpan tsTime = dtNow.TimeOfDay;
			DayOfWeekMask dowm = DateTools.DayOfWeekMask(dtNow) | DateTools.DayOfWeekMask(dtNow.AddDays(2));

			string strDateValue = DateTools.DateToInnerString(dtDate);
			DateTools.DateFromInnerString(strDateValue);

			tsTime = FendeLio.Schedules.DateTools.NowPlus30MinRounded().TimeOfDay;
			string strTimeValue = DateTools.TimeSpanToInnerString(tsTime);
			DateTools.TimeSpanFromInnerString(strTimeValue);

			// Adding one day makes the second time span longer than 24 hours.
			tsTime = tsTime + new TimeSpan(1, 0, 0, 0);
			strTimeValue = DateTools.TimeSpanToInnerString(tsTime);
			DateTools.TimeSpanFromInnerString(strTimeValue);

			string strDOW = DateTools.DayOfWeekMaskToInnerString(dowm);
			DateTools.DayOfWeekMaskFromInnerString(strDOW);

		}

		/// <summary>
		/// Adds one schedule per status, walking from the last status to the first. Each schedule's
		/// start moves 10 minutes later than the previous one. The pattern index is indx % 6. With
		/// the seven built-in statuses and no user statuses, indx 6 pairs "Meeting" with pattern 0
		/// (OnceOnly) at dt, indx 5 pairs "Vacation" with pattern 5 (CustomIntervals) at dt+10
		/// minutes, and so on. indx % statuses.Count always equals indx, because indx stays below
		/// the count.
		/// </summary>
		public static void DebugAddSchedules(StatusScheduleList lstSchedules)
		{
			 List<string> statuses = new List<string>();
			 List<string> captions = new List<string>();
			 List<RecurrencePattern> patterns = new List<RecurrencePattern>();
			 DateTime dt = FendeLio.Schedules.DateTools.NowPlus30MinRounded();

			 // Statuses
			 statuses.Add("FromCalendar");
			 // Built-in statuses get a null caption; only user statuses below carry their own
			 // Caption.
			 captions.Add(null);
			 statuses.Add("FromSkype");
			 captions.Add(null);
			 statuses.Add("Tentative");
			 captions.Add(null);
			 statuses.Add("Out Of Office");
			 captions.Add(null);
			 statuses.Add("Busy");
			 captions.Add(null);
			 statuses.Add("Vacation");
			 captions.Add(null);
			 statuses.Add("Meeting");
			 captions.Add(null);
			 // Every user status is appended after the built-in ones, so their number changes both
			 // the schedule count and the pattern pairing.
			 IList<StatusItem> userStatuses = FendeLioApp.Instance.Statuses.GetUserItems();
			 for (int indx = 0; indx < userStatuses.Count; indx++)
			 {
				 statuses.Add(userStatuses[indx].Name);
				 captions.Add(userStatuses[indx].Caption);
			 }

			 // RecurrencePatterns
			 RecurrencePattern rp = new RecurrencePattern();
			 rp.RecurrenceType = ERecurrenceType.OnceOnly;
			 rp.StartDate = dt.Date;
			 rp.StartTime = dt.TimeOfDay;
			 rp.Duration = 30;
			 patterns.Add(rp);

			 rp = new RecurrencePattern();
			 rp.RecurrenceType = ERecurrenceType.Daily;
			 rp.StartDate = dt.Date;
			 rp.StartTime = dt.TimeOfDay;
			 rp.Duration = 30;
			 patterns.Add(rp);

			 rp = new RecurrencePattern();
			 rp.RecurrenceType = ERecurrenceType.Weekly;
			 rp.StartDate = dt.Date;
			 rp.StartTime = dt.TimeOfDay;
			 rp.Duration = 30;
			 patterns.Add(rp);

			 rp = new RecurrencePattern();
			 rp.RecurrenceType = ERecurrenceType.Monthly;
			 rp.StartDate = dt.Date;
			 rp.StartTime = dt.TimeOfDay;
			 rp.Duration = 30;
			 patterns.Add(rp);

			 rp = new RecurrencePattern();
			 rp.RecurrenceType = ERecurrenceType.Yearly;
			 rp.StartDate = dt.Date;
			 rp.StartTime = dt.TimeOfDay;
			 rp.Duration = 30;
			 patterns.Add(rp);

			 rp = new RecurrencePattern();
			 rp.RecurrenceType = ERecurrenceType.CustomIntervals;
			 rp.StartDate = dt.Date;
			 rp.StartTime = dt.TimeOfDay;
			 rp.Duration = 30;
			 rp.CustomIntervals.Add(new DateTimeInterval(dt, 30, false));
			 patterns.Add(rp);

			 int iCountOfSchedules = statuses.Count;
			 for (int indx = iCountOfSchedules - 1; indx >= 0; indx--)
			 {
				 int iStatusIndex = indx % statuses.Count;
				 int iRecurrencePatternIndex = indx % patterns.Count;

				 RecurrencePattern rpClone = null;
				 // Each schedule gets a new RecurrencePattern built from the template, so the
				 // templates themselves are never inserted.
				 rpClone = new RecurrencePattern(patterns[iRecurrencePatternIndex]);
				 if (rpClone.RecurrenceType == ERecurrenceType.CustomIntervals)
				 {
					 // A custom-interval pattern gets a single interval from the current dt to one
					 // day later. Every other type is reset to start at the current dt with a
					 // 30-minute duration.
					 rpClone.CustomIntervals.Clear();
					 rpClone.CustomIntervals.Add(new DateTimeInterval(dt, dt.AddDays(1)));
				 }
				 else
				 {
					 rpClone.StartDate = dt.Date;
					 rpClone.StartTime = dt.TimeOfDay;
					 rpClone.Duration = 30;
				 }
				 lstSchedules.Insert(statuses[iStatusIndex], captions[iStatusIndex], rpClone);
				 dt = dt.AddMinutes(10);
			 }
		}

		private void btnTest_Click(object sender, EventArgs ea)
		{
			// Looks up a status by name or caption and discards the result.
			FendeLioApp.Instance.Statuses.FindItemByNameOrCaption("use my scheduled status");
		}

		/// <summary>
		/// Dispatches on the combo box text. Some forms are opened here as modal dialogs, others
		/// through ServiceApp.ShowServiceAppForm or a static helper on the form.
		/// </summary>
		private void btnShowForm_Click(object sender, System.EventArgs e)
		{
			FormWizardSetup frmWizardSetup = null;
			string strItemText = cboForm.Text;
			switch (strItemText)
			{
				case "FormEditSchedule":
					FormEditSchedule form = new FormEditSchedule(m_rpSchedule, true, true);
					form.ShowDialog();
					break;
				case "FormEditScheduleCustomInterval":
					new FormEditScheduleCustomInterval().ShowDialog();
					break;
				case "FormEditSchedules":
					ServiceApp.Instance.ShowServiceAppForm(ServiceApp.EServiceAppForm.FormEditSchedules);
					break;
				case "FormSplashScreen":
					ShowSplashScreen();
					break;

				case "FormWizardSetup(Full,5pages)":
					// Startup mode, with ConfigureSchedule set before the dialog is shown.
					frmWizardSetup = new FormWizardSetup(FormWizardSetup.Mode.Startup, null);
					frmWizardSetup.WizardData.ConfigureSchedule = true;
					frmWizardSetup.ShowDialog();
					break;

				case "FormWizardSetup(Lite,3pages,AddSchedule)":
					frmWizardSetup = new FormWizardSetup(FormWizardSetup.Mode.AddSchedule, null);
					frmWizardSetup.ShowDialog();
					break;
				case "FormOptions":
					ServiceApp.Instance.ShowServiceAppForm(ServiceApp.EServiceAppForm.Options);
					break;
				case "FormManageStatus":
					ServiceApp.Instance.ShowServiceAppForm(ServiceApp.EServiceAppForm.ManageStatus);
					break;
				case "FormInputFilter(Accounts)":
					new ERService.Gui.Internal.FormInputFilter(CtlFilter.Mode.Accounts, null).ShowDialog();
					break;
				case "FormInputFilter(Senders)":
					new ERService.Gui.Internal.FormInputFilter(CtlFilter.Mode.Senders, null).ShowDialog();
					break;
				case "FormInputFilter(Subjects)":
					new ERService.Gui.Internal.FormInputFilter(CtlFilter.Mode.SubjectFilter, null).ShowDialog();
					break;
				case "FormFilters":
					ServiceApp.Instance.ShowServiceAppForm(ServiceApp.EServiceAppForm.Filters);
					break;
				case "FormBusyExclamDeleteQuestion":
					FormBusyExclamDeleteQuestion.DebugShow();
					break;
				case "FormAutofwdWizard":
					new ERService.Gui.FormAutofwdWizard().ShowDialog();
					break;
				case "FormAddProvider":
					new FormAddProvider(FendeLioApp.Instance.Settings.MobileProviders).ShowDialog();
					break;
				case "FormProgress":
					FormProgress.Instance.StartDbg("<Progress>");
					break;
				case "WarningMessageBox":
					WarningMessageBox.ShowCantEnableER();
					break;
				case "FormLauncher":
					// Title and body come from localized format strings filled with
					// ERUtils.AppName; the wait cursor is turned off before the form is shown.
					new FormLauncher(
						String.Format(FendeLio.Globals.Lang["LID_LAUNCH_ER_TITLE"], ERUtils.AppName),
						String.Format(FendeLio.Globals.Lang["LID_LAUNCH_ER_BODY"], ERUtils.AppName))
					{
						UseWaitCursor = false
					}.ShowDialog();
					break;
				case "FormSkypeNoAccess":
					// This form is passed as the owner of the shown form.
					ERService.FormSkypeNoAccess.ShowInstance(this, true, true);
					break;

				case "FormDisableSchedule(AutoRules)":
					// ShowInstance returns No without opening a second dialog if one is already
					// open.
					ERService.FormDisableSchedule.ShowInstance(ERService.FormDisableSchedule.EMode.DisableAutoRules, this);
					break;

				case "FormDisableSchedule(Statuses)":
					ERService.FormDisableSchedule.ShowInstance(ERService.FormDisableSchedule.EMode.DisableStatuses, this);
					break;

				default:
					MessageBox.Show("ERROR");
					break;
			}
		}

		/// <summary>
		/// Disposes the designer container; mnuPopup is not part of it.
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
		/// Designer layout. btnClose returns Cancel and is the CancelButton, so Esc closes the
		/// dialog.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnClose = new Button();
			this.btnTest = new Button();
			this.cboForm = new ComboBox();
			this.lblForm = new Label();
			this.btnShowForm = new Button();
			this.SuspendLayout();
			this.btnClose.DialogResult = DialogResult.Cancel;
			this.btnClose.Location = new Point(276, 127);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new Size(92, 28);
			this.btnClose.TabIndex = 0;
			this.btnClose.Text = "Close";
			this.btnClose.UseVisualStyleBackColor = true;
			this.btnClose.Click += new EventHandler(this.btnClose_Click);
			this.btnTest.Location = new Point(15, 127);
			this.btnTest.Name = "btnTest";
			this.btnTest.Size = new Size(92, 28);
			this.btnTest.TabIndex = 10;
			this.btnTest.Text = "Test";
			this.btnTest.UseVisualStyleBackColor = true;
			this.btnTest.Click += new EventHandler(this.btnTest_Click);
			this.cboForm.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cboForm.FormattingEnabled = true;
			this.cboForm.Location = new Point(52, 12);
			this.cboForm.MaxDropDownItems = 32;
			this.cboForm.Name = "cboForm";
			this.cboForm.Size = new Size(245, 21);
			this.cboForm.TabIndex = 11;
			this.lblForm.AutoSize = true;
			this.lblForm.Location = new Point(12, 15);
			this.lblForm.Name = "lblForm";
			this.lblForm.Size = new Size(33, 13);
			this.lblForm.TabIndex = 12;
			this.lblForm.Text = "Form:";
			this.btnShowForm.Location = new Point(303, 7);
			this.btnShowForm.Name = "btnShowForm";
			this.btnShowForm.Size = new Size(65, 28);
			this.btnShowForm.TabIndex = 13;
			this.btnShowForm.Text = "Show";
			this.btnShowForm.UseVisualStyleBackColor = true;
			this.btnShowForm.Click += new EventHandler(this.btnShowForm_Click);
			this.AutoScaleDimensions = new SizeF(6f, 13f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnClose;
			this.ClientSize = new Size(382, 163);
			this.Controls.Add(this.btnShowForm);
			this.Controls.Add(this.lblForm);
			this.Controls.Add(this.cboForm);
			this.Controls.Add(this.btnTest);
			this.Controls.Add(this.btnClose);
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormDebug";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "EmailResponder - DEBUG";
			this.Load += new EventHandler(this.FormDebug_Load);
			this.FormClosed += new FormClosedEventHandler(this.FormDebug_FormClosed);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
