/*
 * A Windows Forms wizard in which the user picks a status, edits its reply template and can set up
 * a recurring schedule, with the result written back into a schedule list. TWizardData holds all
 * the wizard's state: it works on a copy of the given schedule list and sends the status name,
 * caption and pattern either to a bound schedule or to its own pending fields until
 * CreateStatusSchedule inserts one. On each Next, ApplyPage copies the page being left into the
 * state, ShowNextPage picks the next key for lite or full mode, and InitPage fills the entered
 * page from the state. Finish copies the edited list back to the original, may save settings, and
 * in full mode broadcasts the chosen status.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;

using FendeLio;
using FendeLio.Settings;
using FendeLio.Schedules;

namespace ERService
{
	/// <summary>
	/// Relies on FormWizard_ for the page array, current page index, history stack, wizard buttons
	/// and panContent; this class adds the page set, the transitions between pages and the
	/// finishing step.
	/// </summary>
	class FormWizardSetup : FormWizard_
	{
		#region Init / Close

		/// <summary>
		/// Also used as the form's Name in InitializeComponent.
		/// </summary>
		private const string dbgMODULENAME = "FormWizardSetup";
		/// <summary>
		/// Each page is registered under one of these keys, and InitPage, ApplyPage, ShowNextPage
		/// and UpdateNextButtonText all switch on them, so a new page needs a case in each of those
		/// switches.
		/// </summary>
		public const string keySelectStatusPage = "SelectStatus";
		public const string keyEditTemplatePage = "EditTemplate";
		public const string keyChooseActionPage = "ChooseAction";
		public const string keyEditSchedulePage = "EditSchedule";
		public const string keyEditSchedulesPage = "EditSchedules";

		/// <summary>
		/// Режим старта мастера.
		/// </summary>
		public enum Mode
		{
			/// <summary>
			/// Запуск по щелчку на кнопке в Outlook.
			/// </summary>
			Startup,
			/// <summary>
			/// Создание расписания после подтверждения нового статуса.
			/// </summary>
			AddSchedule,
			/// <summary>
			/// Редактирование расписания.
			/// </summary>
			EditSchedule,
		}

		/// <summary>
		/// Данные состояния мастера..
		/// </summary>
		public class TWizardData
		{
			#region ====  Конструктор  =====

			/// <summary>
			/// The edited list is a new StatusScheduleList built from the original, and the edited
			/// schedule is tracked by ID, not by index. iSchedule of -1 means no schedule is bound;
			/// any other value must be a valid index into lstSchedules. For example, iSchedule 2
			/// stores lstSchedules[2].ID, which the StatusSchedule property later looks up in the
			/// copy through FindByID.
			/// </summary>
			public TWizardData(StatusScheduleList lstSchedules,
				int iSchedule, bool bLiteWizard, bool bSaveSettingsOnOK)
			{
				m_bLiteWizard = bLiteWizard;
				m_bSaveSettingsOnOK = bSaveSettingsOnOK;
				m_lstSchedulesOriginal = lstSchedules;
				m_lstSchedules = new StatusScheduleList(m_lstSchedulesOriginal);
				m_nStatusScheduleID = ((iSchedule == (-1))? (-1): lstSchedules[iSchedule].ID);
				// Default system name that stays pending until a page or the form constructor sets
				// another one.
				m_sStatusName = "FromCalendar";
				m_sStatusCaption = null;
				m_sStatusSubName = "";
				m_oRP = null;
				m_bStatusManualEnable = true;
				m_bConfigureSchedule = false;
			}

			#endregion
			#region ====  Параметры мастера  =====

			/// <summary>
			/// Упрощённый мастер. Только шаблон автоматического ответа по расписанию.
			/// </summary>
			public bool LiteWizard { get { return m_bLiteWizard; } }

			/// <summary>
			/// Полный мастер. Шаблон + установка текущего статуса + редактирование расписаний.
			/// </summary>
			public bool FullWizard { get { return !m_bLiteWizard; } }

			/// <summary>
			/// Сохранить параметры немедленно при выборе кнопки OK. Иначе, параметры
			/// только фиксируются в памяти.
			/// </summary>
			public bool SaveSettingsOnOK { get { return m_bSaveSettingsOnOK; } }
			
			#endregion
			#region ====  Текущие данные  =====

			/// <summary>
			/// Список расписаний, используемый для редактирования.
			/// Реализован новый список с клонами объектов ему переданных.
			/// Это позволяет редактировать копии.
			/// </summary>
			public StatusScheduleList StatusScheduleList { get { return m_lstSchedules; } }

			/// <summary>
			/// Редактируемое расписание или null.
			/// </summary>
			public StatusSchedule StatusSchedule
			{
				// Resolved through FindByID on the working copy on every access, so every routed
				// property below reads the current entry in that copy.
				get
				{
					if (m_nStatusScheduleID != (-1))
					{
						return m_lstSchedules.FindByID(m_nStatusScheduleID);
					}
					else
					{
						return null;
					}
				}
			}

			/// <summary>
			/// Список расписаний, в котором редактируется текущее.
			/// </summary>
			public StatusScheduleList StatusScheduleListOriginal
			{
				get { return m_lstSchedulesOriginal; }
			}

			/// <summary>
			/// Создать расписание в списке. Новый ID.
			/// Расписание создаётся по текущему StatusName и RP.
			/// RP после этого очищается..
			/// </summary>
			public bool CreateStatusSchedule()
			{
				// Valid only while no schedule is bound and a pattern is pending; otherwise it
				// logs an assertion and returns false with nothing changed.
				if (StatusSchedule != null || m_oRP == null)
				{
					Globals.logAssert(false, "FormWizardSetup.CreateStatusSchedule", "91");
					return false;
				}
				// Insert returns an index; storing that entry's ID binds the new schedule, so
				// StatusName, StatusCaption and RP switch from the pending fields to it.
				int iSchedule = m_lstSchedules.Insert(m_sStatusName, m_sStatusCaption, m_oRP);
				m_nStatusScheduleID = m_lstSchedules[iSchedule].ID;
				// From here on RP reads the bound schedule's RecurrencePattern rather than the
				// pending value.
				m_oRP = null;
				return true;
			}

			/// <summary>
			/// Системное имя статуса привязки в расписании.
			/// </summary>
			public string StatusName
			{
				// Returns the bound schedule's name when one exists, otherwise the pending name
				// that CreateStatusSchedule will use.
				get
				{
					if (StatusSchedule != null)
						return StatusSchedule.StatusName;
					else
						return m_sStatusName;
				}
				set
				{
					if (StatusSchedule == null)
						m_sStatusName = value;
					else
						StatusSchedule.StatusName = value;
				}
			}

			/// <summary>
			/// Название статуса, который будет создан.
			/// </summary>
			public string StatusCaption
			{
				get
				{
					if (StatusSchedule != null)
						return StatusSchedule.StatusCaption;
					else
						return m_sStatusCaption;
				}
				set
				{
					if (StatusSchedule == null)
						m_sStatusCaption = value;
					else
						StatusSchedule.StatusCaption = value;
				}
			}

			/// <summary>
			/// Альтернативный текст для шаблона ответного сообщения.
			/// </summary>
			public string StatusSubName
			{
				// Never routed to a schedule; it lives only in this state object.
				get { return m_sStatusSubName; }
				set { m_sStatusSubName = value; }
			}

			/// <summary>
			/// Параметры автоматических ответов по расписанию.
			/// </summary>
			public RecurrencePattern RP
			{
				get
				{
					if (StatusSchedule != null)
						return StatusSchedule.RecurrencePattern;
					else
						return m_oRP;
				}
				// With a bound schedule, the setter copies the values into the schedule's existing
				// pattern object through CopyFrom rather than replacing the reference.
				set
				{
					if (StatusSchedule == null)
						m_oRP = value;
					else
						StatusSchedule.RecurrencePattern.CopyFrom(value);
				}
			}

			/// <summary>
			/// Установить статус вручную.
			/// </summary>
			public bool StatusManualEnable
			{
				// In lite mode both flags read as false whatever was stored, so the status
				// broadcast in Finish never runs for a lite wizard.
				get { return (m_bLiteWizard)? false: m_bStatusManualEnable; }
				set { m_bStatusManualEnable = value; }
			}

			/// <summary>
			/// Редактировать ежедневное расписание.
			/// </summary>
			public bool ConfigureSchedule
			{
				get { return (m_bLiteWizard)? false: m_bConfigureSchedule; }
				set { m_bConfigureSchedule = value; }
			}

			#endregion
			#region ====  Данные состояния  =====

			bool m_bLiteWizard;
			bool m_bSaveSettingsOnOK;

			StatusScheduleList m_lstSchedulesOriginal;
			StatusScheduleList m_lstSchedules;

			/// <summary>
			/// -1 means no schedule is bound; otherwise it holds an ID in the working copy.
			/// </summary>
			int m_nStatusScheduleID;

			string m_sStatusName;
			string m_sStatusCaption;
			string m_sStatusSubName;
			RecurrencePattern m_oRP;
			bool m_bStatusManualEnable;
			bool m_bConfigureSchedule;

			#endregion
		}
		
		/// <summary>
		/// Key of the page shown on Load; the public constructors pass keySelectStatusPage.
		/// </summary>
		string m_sFirstPage;

		// состояние мастера
		TWizardData m_wd;

		public TWizardData WizardData { get { return m_wd; } }

		/// <summary>
		/// A null list means the application's own Schedules list, and a null save flag lets the
		/// protected constructor derive it.
		/// </summary>
		public FormWizardSetup(Mode mode, object arg):
			this(mode, arg, null)
		{
		}

		public FormWizardSetup(Mode mode, object arg, StatusScheduleList lstSchedules):
			this(mode, arg, lstSchedules, null)
		{
		}

		public FormWizardSetup(Mode mode, object arg, StatusScheduleList lstSchedules,
			bool? pbSaveSettings)
			: this(mode, arg, lstSchedules, pbSaveSettings, keySelectStatusPage,
			new Stack<string>())
		{
		}

		/// <summary>
		/// Конструктор и автозаполнение.
		/// </summary>
		protected FormWizardSetup(Mode mode, object arg, StatusScheduleList lstSchedules,
			bool? pbSaveSettings, string sPageKey, Stack<string> stkSavedHistory)
		{
			int iStatusScheduleID = -1;
			bool bStandaloneMode = false;
			string sStatusName = null;

			// Startup passes a status name as a string and keeps the full wizard; AddSchedule and
			// EditSchedule set standalone mode, which the state treats as the lite wizard, and
			// EditSchedule passes an int schedule ID. An arg of the wrong type throws at the cast.
			switch(mode)
			{
				case Mode.Startup:
					bStandaloneMode = false;
					sStatusName = (string)arg;
					break;

				case Mode.AddSchedule:
					bStandaloneMode = true;
					break;

				case Mode.EditSchedule:
					bStandaloneMode = true;
					iStatusScheduleID = (int)arg;
					break;

				default:
					Globals.logAssert(false, "FormWizardSetup.FormWizardSetup", "mode");
					break;
			}

			if (lstSchedules == null)
			{
				lstSchedules = FendeLio.Application.FendeLioApp.Instance.Schedules;
			}

			// When no explicit flag is given, settings are saved on OK only if the list being
			// edited is the application's own Schedules list; any other list is updated only in
			// memory.
			bool bSaveSettings = (pbSaveSettings.HasValue)?
				pbSaveSettings.Value:
				(lstSchedules == FendeLio.Application.FendeLioApp.Instance.Schedules);

			// Составные компоненты мастера.
			this.UpdateThemeLocked = true;
			InitializeComponent();	
			// Grows the form so the content panel is at least 307 pixels high; for example, a
			// panel 280 pixels high makes the client area 27 pixels taller.
			int iPanelDiff = 307 - panContent.Height;
			if (iPanelDiff > 0)
				this.ClientSize = new Size(this.ClientSize.Width, this.ClientSize.Height + iPanelDiff);

			this.GetWizardButton(EWizardButton.wbDebug).Visible = Globals.DebugButton;
			this.GetWizardButton(EWizardButton.wbActivate).Visible = false;

			Globals.Lang.LocalizeForm(this);
			// The localized format receives the form text and a literal "{0}", so the resulting
			// TextFormat still contains a placeholder to be filled later.
			this.TextFormat = string.Format(Globals.Lang["LID_WIZARD_CAPTION_FORMAT"], this.Text, "{0}");

			m_sFirstPage = sPageKey;
			// Keeps the caller's history stack; the public constructors supply an empty one.
			m_stkHistory = stkSavedHistory;

			m_bSaveSettingsInProgress = false;

			// создаём состояние
			m_wd = new TWizardData(lstSchedules, (iStatusScheduleID >= 0)? lstSchedules.FindIndexByID(iStatusScheduleID): -1,
				(iStatusScheduleID >= 0)? true: bStandaloneMode, bSaveSettings);

			// заполнение значений сразу
			if (sStatusName != null && string.IsNullOrEmpty(sStatusName) == false)
			{
				// A startup status name only fills the pending field and never renames a bound
				// schedule; in Startup mode no schedule is bound, so the name is always taken when
				// it is non-empty.
				if (m_wd.StatusSchedule == null)
				{
					m_wd.StatusName = sStatusName;
				}
			}

			#region ====  Обычные страницы  =====

			// Both modes share the status and template pages; lite mode adds only the schedule
			// editor, while full mode adds the action choice, the schedule editor and the schedule
			// list.
			WizardPage_ page;

			page = new WizardPageSelectStatus(this, keySelectStatusPage);
			page.Name = "pageSelectStatus";
			page.BorderStyle = BorderStyle.None;
			this.AddWizardPage(page);

			page = new WizardPageEditTemplate(this, keyEditTemplatePage);
			page.Name = "pageEditTemplate";
			page.BorderStyle = BorderStyle.None;
			this.AddWizardPage(page);

			if (m_wd.LiteWizard)
			{
				// схлопнутый мастер. Только расписание.
				page = new WizardPageEditSchedule(this, keyEditSchedulePage, m_wd.RP);
				// Receives m_wd.RP as it is now, which is null when no schedule is bound; InitPage
				// assigns a pattern when the page is entered.
				page.Name = "pageEditSchedule";
				page.BorderStyle = BorderStyle.None;
				this.AddWizardPage(page);
			}
			else
			{
				// полный мастер
                page = new WizardPageChooseAction(this, keyChooseActionPage);
                page.Name = "pageChooseAction";
                page.BorderStyle = BorderStyle.None;
                this.AddWizardPage(page);

                page = new WizardPageEditSchedule(this, keyEditSchedulePage, m_wd.RP);
                page.Name = "pageEditSchedule";
                page.BorderStyle = BorderStyle.None;
                this.AddWizardPage(page);

				// Edits the working copy, not the original list, which is only changed when Finish
				// copies the copy back.
				page = new WizardPageEditSchedules(this, keyEditSchedulesPage, DisableAddBtn: true, 
                    lstSchedules:m_wd.StatusScheduleList);
                page.Name = "pageEditSchedules";
                page.BorderStyle = BorderStyle.None;
                this.AddWizardPage(page);
            }

			// Theme updates stay locked while the pages are built and are applied once here.
			this.UpdateThemeLocked = false;
			this.UpdateTheme(true);

			// Centering on screen is applied only when the OS major version is 6 or higher.
			if (System.Environment.OSVersion.Version.Major >= 6)
			{
				this.StartPosition = FormStartPosition.CenterScreen;
			}

			#endregion
		}

		//
		// Загрузка
		//
		private void FormWizardSetup_Load(object sender, EventArgs e)
		{
			WinApi.SetWindowIcon(this.Handle, Globals.MainIcon32x32.Handle, true);

			base.UpdateLayout();
			// на этом месте необходимо, чтобы форма уже была видна.
			// если ставить раньше, то при некоторых раскладах форма будет размером с экран,
			// басконечно на второй и последующие разы показа..
			base.ShowNextPage(m_sFirstPage, false);
		}

		//
		// Закрытие
		//
		private void FormWizardSetup_FormClosed(object sender, FormClosedEventArgs e)
		{
			// When the application itself is exiting, the handler returns before purging temporary
			// statuses.
			switch (e.CloseReason)
			{
				case CloseReason.ApplicationExitCall:
					return;
			}

			// Удаляем временные пользовательские статусы
			if (m_wd.FullWizard)
			{
				// Temporary user statuses are purged only for the full wizard.
				FendeLio.Application.FendeLioApp.Instance.Statuses.PurgeTemporary();
			}
		}

		#endregion
		#region ====  Мастер  =====

		protected override bool OnWizardButtonClick(EWizardButton nBtn)
		{
			// Next is handled entirely in this class, so the base class never receives it; all
			// other buttons go to the base handler.
			if (nBtn == EWizardButton.wbNext)
			{
				ShowNextPage();
				return true;
			}
			else
				return base.OnWizardButtonClick(nBtn);
		}

		/// <summary>
		/// Показать следующую страницу или завершить работу.
		/// </summary>
		void ShowNextPage()
		{
			// An index outside the page array gives null, which is logged and answered by
			// restarting at the status page.
			var pageCurrent = (m_iCurrentPage >= 0 && m_iCurrentPage < m_arPages.GetLength(0))?
				m_arPages[m_iCurrentPage]: null;

			// Может быть двух классов: небольшой и полный.
			if (pageCurrent == null)
			{
				Globals.logAssert(false, "FormWizardSetup.ShowNextPage", "pageCurrent != null");
				ShowNextPage(keySelectStatusPage, true);
				return;
			}

			// первым действием всегда: применение состояния предыдущей страницы.
			ApplyPage(pageCurrent);

			// маленький
			if (m_wd.LiteWizard)
			{
				// Lite path: status, then template, then schedule editor, then Finish.
				// DialogResult is set to OK only when Finish returns true.
				switch (pageCurrent.Key)
				{
					case keySelectStatusPage:
						ShowNextPage(keyEditTemplatePage, false);
						break;

					case keyEditTemplatePage:
						ShowNextPage(keyEditSchedulePage, false);
						break;

					case keyEditSchedulePage:
						if (Finish())
							this.DialogResult = DialogResult.OK;
						break;

					default:
						Globals.logAssert(false, "FormWizardSetup.ShowNextPage", "312");
						break;
				}
			}

			// большой
			else
			{
				// Full path: status, then template, then action choice. From there it goes to the
				// schedule editor and the schedule list when ConfigureSchedule is on, or straight
				// to Finish when it is off.
				switch (pageCurrent.Key)
				{
					case keySelectStatusPage:
						ShowNextPage(keyEditTemplatePage, false);
						break;

					case keyEditTemplatePage:
						ShowNextPage(keyChooseActionPage, false);
						break;

					case keyChooseActionPage:
						if (m_wd.ConfigureSchedule)
						{
							ShowNextPage(keyEditSchedulePage, false);
						}
						else
						{
							if (Finish())
								this.DialogResult = DialogResult.OK;
						}
						break;

					case keyEditSchedulePage:
						ShowNextPage(keyEditSchedulesPage, false);
						break;

					case keyEditSchedulesPage:
						if (Finish())
							this.DialogResult = DialogResult.OK;
						break;

					default:
						Globals.logAssert(false, "FormWizardSetup.ShowNextPage", "312");
						break;
				}
			}
		}

		protected override void OnPageEnter(WizardPage_ page)
		{
			// InitPage runs before the base entry handler, so the page already holds the state's
			// values when the base class handles entry.
			this.InitPage(page);
			base.OnPageEnter(page);
		}

		protected override void OnPageLeave(WizardPage_ page, EWizardPageLeave nReason)
		{
			// Next already applies the page inside ShowNextPage; on Back the page must be applied
			// here or its edits would be lost.
			base.OnPageLeave(page, nReason);

			// при возврате необходимо вручную сохранить состояние.
			if (nReason == EWizardPageLeave.byBack)
			{
				ApplyPage(page);
			}
		}

		//
		// страницы
		//

		/// <summary>
		/// Инициализация страницы при входе.
		/// </summary>
		/// <param name="page">Старница.</param>
		void InitPage(WizardPage_ page)
		{
			// On a type mismatch each case logs an assertion. The schedule editor, schedule list
			// and unknown-key cases return early and skip the button text update; the others still
			// update it.
			switch (page.Key)
			{
				case keySelectStatusPage:
					{
						var p = page as WizardPageSelectStatus;
						if (p == null)
						{
							Globals.logAssert(false, "FormWizardSetup.InitPage", "384");
							break;
						}
						p.StatusName = m_wd.StatusName;
						p.StatusCaption = m_wd.StatusCaption;
						break;
					}

				case keyEditTemplatePage:
					{
						var p = page as WizardPageEditTemplate;
						if (p == null)
						{
							Globals.logAssert(false, "FormWizardSetup.InitPage", "395");
							break;
						}
						p.StatusName = m_wd.StatusName;
						p.StatusSubName = m_wd.StatusSubName;
						break;
					}

				case keyEditSchedulePage:
					{
						var p = page as WizardPageEditSchedule;
						if (p == null)
						{
							Globals.logAssert(false, "FormWizardSetup.InitPage", "407");
							return;
						}

						// пустое расписание
						if (m_wd.RP == null)
						{
							// Creates a blank pattern lazily. With no bound schedule it becomes
							// the pending pattern that CreateStatusSchedule later inserts.
							m_wd.RP = new RecurrencePattern();
						}

						// загружаем расписание параметры в диалог
						p.RecurrencePattern = m_wd.RP;
						break;
					}

				case keyChooseActionPage:
					{
						var p = page as WizardPageChooseAction;
						if (p == null)
						{
							Globals.logAssert(false, "FormWizardSetup.InitPage", "423");
							break;
						}
						p.StatusManualEnable = m_wd.StatusManualEnable;
						p.ConfigureSchedule = m_wd.ConfigureSchedule;
						break;
					}

				// Entering the list page inserts the pending schedule into the working copy so it
				// shows in the list; creation is refused and logged if a schedule is already bound
				// or no pattern is pending.
				case keyEditSchedulesPage:
					{
						var p = page as WizardPageEditSchedules;
						if (p == null)
						{
							Globals.logAssert(false, "FormWizardSetup.InitPage", "435");
							return;
						}

						// заполнение данных расписания, если не было загружено.
						if ((m_wd.StatusSchedule == null) && !m_wd.CreateStatusSchedule())
						{
							Globals.logAssert(false, "FormWizardSetup.InitPage", "445");
						}

						// выбор созданного или загруженного
						if (m_wd.StatusSchedule != null)
						{
							// Selects the created or loaded schedule in the list by its ID.
							p.WizardScheduleID = m_wd.StatusSchedule.ID;
						}
						break;
					}

				default:
					Globals.logAssert(false, "FormWizardSetup.InitPage", "441");
					return;
			}

			UpdateNextButtonText(page);
		}

		void UpdateNextButtonText(WizardPage_ page)
		{
			switch (page.Key)
			{
				case keyEditSchedulePage:
					// In lite mode the schedule editor is the last page, so Next takes the Finish
					// caption; the captions come from the hidden lblFinish and lblNext labels.
					if (m_wd.LiteWizard)
						this.GetWizardButton(EWizardButton.wbNext).Text = this.lblFinish.Text;
					else
						this.GetWizardButton(EWizardButton.wbNext).Text = this.lblNext.Text;
					break;

				case keyEditSchedulesPage:
					this.GetWizardButton(EWizardButton.wbNext).Text = this.lblFinish.Text;
					break;

				default:
					this.GetWizardButton(EWizardButton.wbNext).Text = this.lblNext.Text;
					break;
			}
		}

		/// <summary>
		/// Сохранение текущего состояния страницы при переходе на следующую.
		/// </summary>
		/// <param name="page"></param>
		void ApplyPage(WizardPage_ page)
		{
			// The two schedule pages change the pattern and list objects directly, so nothing
			// needs copying for them.
			switch (page.Key)
			{
				case keySelectStatusPage:
					{
						var p = page as WizardPageSelectStatus;
						if (p == null)
						{
							Globals.logAssert(false, "FormWizardSetup.ApplyPage", "457");
							break;
						}
						m_wd.StatusName = p.StatusName;
						m_wd.StatusCaption = p.StatusCaption;
						break;
					}

				case keyEditTemplatePage:
					{
						var p = page as WizardPageEditTemplate;
						if (p == null)
						{
							Globals.logAssert(false, "FormWizardSetup.ApplyPage", "467");
							break;
						}
						// Only the alternate text is read back; the status name shown on this page
						// is not.
						m_wd.StatusSubName = p.StatusSubName;
						break;
					}

				case keyChooseActionPage:
					{
						var p = page as WizardPageChooseAction;
						if (p == null)
						{
							Globals.logAssert(false, "FormWizardSetup.ApplyPage", "476");
							break;
						}
						m_wd.StatusManualEnable = p.StatusManualEnable;
						m_wd.ConfigureSchedule = p.ConfigureSchedule;
						break;
					}

				case keyEditSchedulePage:
					// ничего, т.к. вся страница — инструмент для установки параметров.
					// все параметры могли быть изменены.
					break;

				case keyEditSchedulesPage:
					// ничего, т.к. вся страница — инструмент для установки параметров.
					// все параметры могли быть изменены.
					break;

				default:
					Globals.logAssert(false, "FormWizardSetup.ApplyPage", "486");
					break;
			}
		}

		/// <summary>
		/// Завершить работу мастера + записать настройки, если это требуется.
		/// </summary>
		/// <returns></returns>
		bool Finish()
		{
			// обычная версия
			if (m_wd.LiteWizard || m_wd.ConfigureSchedule)
			{
				// проверка
				if (m_wd.RP == null)
				{
					// The saving branch needs a pattern; without one Finish logs an assertion and
					// returns false, so the dialog stays open.
					Globals.logAssert(false, "FormWizardSetup.Finish", "518");
					return false;
				}

				// запись в конец списка
				if (m_wd.StatusSchedule == null)
				{
					if (m_wd.RP != null)
					{
						m_wd.CreateStatusSchedule();
					}
				}
			}
			// расширенная версия
			else
			{
				// Full wizard with scheduling turned off. In full mode no schedule is bound at the
				// start, so a schedule found here can only come from CreateStatusSchedule on the
				// list page, for example when the user reached it and then went back to turn
				// scheduling off; it is removed from the working copy.
				StatusSchedule ss = m_wd.StatusSchedule;

				// Если не включили расписание в предыдущем окне, однако создали - удаляем
				if (ss != null)
				{
					int iIndex = m_wd.StatusScheduleList.FindIndexByID(ss.ID);
					if (iIndex == (-1))
					{
						Globals.logAssert(false, "FormWizardSetup.Finish", "532");
					}
					else
					{
						m_wd.StatusScheduleList.Remove(iIndex);
					}
				}
			}

			// Мастер закрывается насовсем
			if (m_wd.FullWizard)
			{
				// Отменяем показ мастера при срабатывании напоминания
				SettingStore settings = FendeLio.Application.FendeLioApp.Instance.Settings;
				// Only the full wizard clears the show-on-status-change setting and marks the
				// wizard completed.
				if (settings.ShowWizardAtStatusChanging.Value)
				{
					settings.ShowWizardAtStatusChanging.Value = false;
				}

				//Setting.UpdateAndCommitSettings() - не производить в этом месте!!!
				if (settings.WizardCompleted == false)
				{
					settings.WizardCompleted = true;
				}
			}

			// Commits the working copy into the original list on every successful Finish, whether
			// or not settings are then saved to storage.
			m_wd.StatusScheduleListOriginal.CopyFrom(m_wd.StatusScheduleList);

			// нужно записать настройки..
			if (m_wd.SaveSettingsOnOK)
			{
				SaveSettings();
			}

			// Queued through STAInvoker, so the broadcast is sent after Finish returns, and the
			// delegate reads m_wd.StatusName at the time it runs.
			if (m_wd.FullWizard && m_wd.StatusManualEnable)
			{
				STAInvoker.Instance.BeginInvoke(delegate()
				{
					FendeLio.Application.FendeLioApp.Instance.ACommManager.ExecCmdNonBlock(
						new FendeLio.AddinComm.Messages.ACNotifyAll_ActiveStatusItemChanged(m_wd.StatusName).
						SetInfo(FendeLio.Statuses.ESetStatusBy.Wizard, "FormWizardSetup.Finish"));
				});
			}

			return true;
		}
		#endregion
		#region ====  Сохранение настроек  =====

		/// <summary>
		/// Парвильно сохранить настройки.
		/// </summary>
		void SaveSettings()
		{
			// If the save leaves an asynchronous sync running, the form is disabled and the
			// message loop is pumped until SaveSettings_Done clears the flag. Exceptions are only
			// logged, so Finish still returns true.
			try
			{
				SaveSettings_Run();
				if (SaveSettings_InProgress)
				{
					this.Enabled = false;
					do
					{
						System.Windows.Forms.Application.DoEvents();
						Thread.Sleep(0);

					} while (SaveSettings_InProgress);
					this.Enabled = true;
				}
			}
			catch (Exception exc)
			{
				Globals.logError("FormWizardSetup.SaveSettings", exc);
			}
		}

		/// <summary>
		/// With no temporary statuses the settings are committed at once and the flag stays false.
		/// Otherwise each temporary status is added, a multi-sync is started with SaveSettings_Done
		/// as its callback, and settings are committed without waiting for it.
		/// </summary>
		void SaveSettings_Run()
		{
			var manager = FendeLio.Application.FendeLioApp.Instance;
			var atemp = manager.Statuses.GetTempUserItems();

			if (atemp == null || (atemp.Count == 0))
			{
				manager.UpdateAndCommitSettings(true);
				SaveSettings_InProgress = false;
				return;
			}

			// Raised before DoMultiSync starts, so the callback, which clears the flag, cannot run
			// before the flag is set.
			SaveSettings_InProgress = true;

			// The progress total is the number of temporary statuses; one more step follows for
			// the sync stage.
			FendeLio.Gui.FormProgress.Instance.Start(Globals.Lang["LID_ServiceRes_ManageStatusForm_Saving"], atemp.Count);
			manager.Statuses.BeginMultiSync();

			// The dictionary values are first copied into a separate list, and the adding loop
			// below works from that copy rather than from atemp.
			var lsttemp = new List<FendeLio.Statuses.StatusItem>();

			foreach (var item in atemp.Values)
			{
				lsttemp.Add(item);
			}

			foreach (var item in lsttemp)
			{
				FendeLio.Gui.FormProgress.Instance.PerformStep(Globals.Lang["LID_ServiceRes_ManageStatus_New"],
					item.Caption);
				manager.Statuses.Add(item);
			}
			FendeLio.Gui.FormProgress.Instance.PerformStep(Globals.Lang["LID_ServiceRes_ManageStatusForm_SyncAndSaving"]);

			// многопоточная команда на обновление статусов на сервере
			manager.Statuses.DoMultiSync(true, this.SaveSettings_Done);

			manager.UpdateAndCommitSettings(true);
		}

		#endregion
		#region ====  Сохранение настроек в диалоге - вспомогательные  =====
		private bool m_bSaveSettingsInProgress;

		bool SaveSettings_InProgress
		{
			get { return m_bSaveSettingsInProgress; }
			set { m_bSaveSettingsInProgress = value; }
		}

		/// <summary>
		/// Закрытие диалога GUI после сохранения настроек.
		/// </summary>
		/// <param name="manager"></param>
		/// <param name="cmd"></param>
		void SaveSettings_Done(FendeLio.AddinComm.AddinCommManager manager, FendeLio.AddinComm.ACMessage cmd)
		{
			// The callback's thread is not known here, so both the progress stop and the flag
			// reset go through STAInvoker; clearing the flag ends the wait loop in SaveSettings.
			STAInvoker.Instance.BeginInvoke(delegate()
			{
				FendeLio.Gui.FormProgress.Instance.Stop();
				SaveSettings_InProgress = false;
			});
		}

		#endregion

		/// <summary>
		/// Disposes the designer container before the base form's resources.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region ====  Компоненты формы  =====

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel panLang;
		private System.Windows.Forms.Label lblNext;
		private System.Windows.Forms.Label lblFinish;

		/// <summary>
		/// lblNext and lblFinish hold the two captions that UpdateNextButtonText copies onto the
		/// Next button; they and their panel panLang are never shown.
		/// </summary>
		private void InitializeComponent()
		{
			this.panLang = new System.Windows.Forms.Panel();
			this.lblNext = new System.Windows.Forms.Label();
			this.lblFinish = new System.Windows.Forms.Label();
			this.panContent.SuspendLayout();
			this.panLang.SuspendLayout();
			this.SuspendLayout();
			// 
			// panContent
			// 
			this.panContent.Controls.Add(this.panLang);
			this.panContent.Size = new System.Drawing.Size(616, 382);
			// 
			// panBottom
			// 
			this.panBottom.Location = new System.Drawing.Point(0, 416);
			this.panBottom.Size = new System.Drawing.Size(616, 49);
			// 
			// ctlBorder
			// 
			this.ctlBorder.Location = new System.Drawing.Point(0, 414);
			this.ctlBorder.Size = new System.Drawing.Size(616, 2);
			// 
			// panLang
			// 
			this.panLang.Controls.Add(this.lblNext);
			this.panLang.Controls.Add(this.lblFinish);
			this.panLang.Location = new System.Drawing.Point(188, 62);
			this.panLang.Name = "panLang";
			this.panLang.Size = new System.Drawing.Size(186, 71);
			this.panLang.TabIndex = 0;
			this.panLang.Visible = false;
			// 
			// lblNext
			// 
			this.lblNext.AutoSize = true;
			this.lblNext.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.lblNext.Location = new System.Drawing.Point(3, 13);
			this.lblNext.Name = "lblNext";
			this.lblNext.Size = new System.Drawing.Size(38, 13);
			this.lblNext.TabIndex = 15;
			this.lblNext.Text = "Next >";
			this.lblNext.Visible = false;
			// 
			// lblFinish
			// 
			this.lblFinish.AutoSize = true;
			this.lblFinish.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.lblFinish.Location = new System.Drawing.Point(3, 0);
			this.lblFinish.Name = "lblFinish";
			this.lblFinish.Size = new System.Drawing.Size(34, 13);
			this.lblFinish.TabIndex = 14;
			this.lblFinish.Text = "Finish";
			this.lblFinish.Visible = false;
			// 
			// FormWizardSetup
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.ClientSize = new System.Drawing.Size(616, 465);
			this.Location = new System.Drawing.Point(0, 0);
			this.Name = dbgMODULENAME;
			this.ShowInTaskbar = true;
			this.Text = "Email Responder Wizard";
			this.Load += new System.EventHandler(this.FormWizardSetup_Load);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormWizardSetup_FormClosed);
			this.panContent.ResumeLayout(false);
			this.panLang.ResumeLayout(false);
			this.panLang.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
