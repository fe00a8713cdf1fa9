/*
 * Holds the application's settings as an array of typed wrappers indexed by AppSetting.
 * InitDefaultSettings gives each wrapper a default over the storage slots of the base class, and
 * list-valued settings and provider stores are kept beside that array. Ids passed to the internal
 * FireSettingAlteredEvent are gathered into a list and handed to SettingsAlteredEvent subscribers,
 * either at once or as one batch after SuspendEvents and ResumeEvents. LoadFromXml and WriteToXml
 * read and write one ersettings element whose children must appear in the same fixed order on both
 * sides. CreateXmlBackup turns the store into bytes plus an uppercase hex MD5, and
 * VerifySettingsBackupData checks such a pair before returning a reader for LoadFromXml.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Microsoft.Win32;
using System.Management;
using FendeLio.Accounts;
using FendeLio.Contacts;
using FendeLio.Messages;
using FendeLio.Statuses;
using FendeLio.Schedules;
using FendeLio.Logging;
using FendeLio.PagerMobile;
using System.Runtime.Remoting.Lifetime;

namespace FendeLio.Settings
{
	public class SettingStore : ERCommonStorage
	{
		// Setting ids as the tray program names them; no setting of the second name exists, so it is never reported.
		public const int YES_AUTOFWD = (int)AppSetting.AutofwdEnabled;
		public const int RESTART_WHEN_OUTLOOK_IS_RESTARTED = -1;

		/// <summary>
		/// Shared by every instance and created by whichever constructor runs first; it is null
		/// until some store has been constructed, and the static VerifySettingsBackupData logs
		/// through it too.
		/// </summary>
		private static ERLogger log;

		/// <summary>
		/// One wrapper per AppSetting value, stored at index (int)id; the indexers, Get and GetAggr
		/// all read it at that position.
		/// </summary>
		private ISetting[] settings;
		private SettingStoreFlags ssFlag;
		/// <summary>
		/// List-valued settings are kept outside the indexed array, so a loop over Size does not
		/// reach them and they must be handed over separately.
		/// </summary>
		protected VariableSetting<List<StatusItem>> statusItems;
		protected VariableSetting<List<CalendarFolderID>> m_lstCalFoldersID;
		protected VariableSetting<List<StatusSchedule>> m_lstStatusSchedule;

		private SettingsAltered settingsAltered;
		public event SettingsAltered SettingsAlteredEvent
		{
			add { settingsAltered += value; }
			remove { settingsAltered -= value; }
		}

		#region ALIVENESS DETECTION

		/// <summary>
		/// False between SuspendEvents and ResumeEvents; ids still accumulate in alteredSettings
		/// while it is false, they are just not reported.
		/// </summary>
		private bool settingAlteredEventEnabled = true;
		/// <summary>
		/// Ids altered since the last report, each at most once; after each report the field is
		/// replaced by a fresh list, so a handler may keep the list it received.
		/// </summary>
		private List<int> alteredSettings = new List<int>(10);

		#endregion

		protected const string PATH_CALENDAR_FOLDERS = "CalendarFolders";

		#region MOBILE PROVIDERS

		private MobileProviderStore mobileProviders = new MobileProviderStore();
		public virtual MobileProviderStore MobileProviders
		{
			get { return mobileProviders; }
		}

		#endregion

		#region PAGER PROVIDERS

		private PagerProviderStore pagerProviders = new PagerProviderStore();
		public virtual PagerProviderStore PagerProviders
		{
			get { return pagerProviders; }
		}

		#endregion

		/// <summary>
		/// Time of construction, until LoadFromXml replaces it with the file's date attribute, or
		/// with DateTime.MinValue when that attribute is absent.
		/// </summary>
		private DateTime creationDate = DateTime.Now;

		#region CONSTRUCTORS

		/// <summary>
		/// Constructor for initialization with default empty values
		/// </summary>
		public SettingStore()
			:
			base(Enum.GetValues(typeof(AppSetting)).Length)
		{
			// The base storage is sized to the number of AppSetting values, one slot per setting;
			// the wrappers created by InitDefaultSettings address those slots by the same ids.
			if (log == null)
				log = new ERLogger(typeof(SettingStore));

			InitDefaultSettings();
		}

		/// <summary>
		/// Constructor for initialization with actual settings data (retrieved from the storage)
		/// </summary>
		/// <param name="storage"></param>
		public SettingStore(object[] storage)
			:
			base(storage)
		{
			if (log == null)
				log = new ERLogger(typeof(SettingStore));

			// Storage values come from the given array; InitDefaultSettings then builds the
			// wrappers and fresh empty list settings, so the list settings are not taken from that
			// array.
			InitDefaultSettings();
		}

		/// <summary>
		/// Copies the base storage through the array constructor, then replaces the fresh list
		/// settings and provider stores with the source's.
		/// </summary>
		public SettingStore(SettingStore from)
			: this(from.CommonStorage)
		{
			mobileProviders = from.MobileProviders;
			pagerProviders = from.PagerProviders;
			statusItems = from.statusItems;
			m_lstCalFoldersID = from.m_lstCalFoldersID;
			m_lstStatusSchedule = from.m_lstStatusSchedule;
		}

		/// <summary>
		/// Loads settings from the specified existing store. Also duplicates
		/// mobile and pager provider stores and variable settings.
		/// </summary>
		/// <param name="otherSettings">the store to copy the settings from</param>
		public void LoadFromOtherSettings(SettingStore otherSettings)
		{
			// Suspending first makes every SetValue in the loop join one batch, reported once by
			// ResumeEvents instead of once per setting.
			SuspendEvents();
			for (int i = 0; i < otherSettings.Size; i++)
			{
				// Takes each wrapper's stored value by position, so both stores need the same Size
				// and layout of settings.
				object val = (otherSettings[i] as ISetting).CommonStorage;
				(this[i] as ISetting).SetValue(val);
			}
			ResumeEvents();

			// Assigned after ResumeEvents, so these take no part in the altered-settings batch.
			mobileProviders = otherSettings.MobileProviders;
			pagerProviders = otherSettings.PagerProviders;
			statusItems = otherSettings.StatusItems;
			m_lstCalFoldersID = otherSettings.m_lstCalFoldersID;
			m_lstStatusSchedule = otherSettings.m_lstStatusSchedule;
		}

		#endregion		

		#region CREATION DATE

		/// <summary>
		/// Returns the creation date of the instance. For new instances, it is
		/// the time/date of the creation. For instances, retrieved from XML
		/// storage, it is the time/date when the data was stored to the XML file.
		/// </summary>
		public DateTime CreationDate
		{
			get { return creationDate; }
		}

		#endregion

		#region INIT|DEFAULT|ENSURE

		protected void InitDefaultSettings()
		{
			// Size comes from the base storage; each call below fills the slot at its enum value,
			// and any AppSetting without a call here stays null in the array.
			settings = new ISetting[Size];

			// Accounts:
			InitDefaultAggrSetting<Account>(AppSetting.Accounts);

			// ActiveStatus:
			InitDefaultSetting<string>(AppSetting.ActiveStatus, String.Empty);

			// AutofwdEnabled:
			InitDefaultSetting<bool>(AppSetting.AutofwdEnabled, false);

			// AutofwdRules:
			InitDefaultAggrSetting<AutofwdRule>(AppSetting.AutofwdRules);

			// AutorespOnceForStatus:
			InitDefaultSetting<bool>(AppSetting.AutorespOnceForStatus, true);

			// AutorespUseAccounts:
			InitDefaultSetting<bool>(AppSetting.AutorespUseAccounts, false);

			// AutorespSenders:
			InitDefaultAggrSetting<Contact>(AppSetting.AutorespSenders);

			// AutorespUseSendersFromMyContacts:
			InitDefaultSetting<bool>(AppSetting.AutorespUseSendersFromMyContacts, false);

			// AutorespUseSenders:
			InitDefaultSetting<bool>(AppSetting.AutorespUseSenders, false);

			// AutorespSubjects:
			InitDefaultSetting<string[]>(AppSetting.AutorespSubjects, null);

			// AutorespUseSubjects:
			InitDefaultSetting<bool>(AppSetting.AutorespUseSubjects, false);

			// AutorespSubjectsVer:
			InitDefaultSetting<int>(AppSetting.AutorespSubjectsVer, 0);

			// BarLeft:
			InitDefaultSetting<int>(AppSetting.BarLeft, 0);

			// BarPosition:
			InitDefaultSetting<int>(AppSetting.BarPosition, 1);

			// BarRowIndex:
			InitDefaultSetting<int>(AppSetting.BarRowIndex, -1);

			// BarTop:
			InitDefaultSetting<int>(AppSetting.BarTop, 0);

			// CmdPasswd:
			InitDefaultSetting<string>(AppSetting.CmdPasswd, String.Empty);

			// Enabled:
			InitDefaultSetting<bool>(AppSetting.Enabled, false);

			// FolderID:
			InitDefaultSetting<string>(AppSetting.FolderID, String.Empty);

			// StoreID:
			InitDefaultSetting<string>(AppSetting.StoreID, String.Empty);

			// SettingsCopied:
			InitDefaultSetting<int>(AppSetting.SettingsCopied, 0);

			// WarnOnEnableAutoresp:
			InitDefaultSetting<bool>(AppSetting.WarnOnEnableAutoresp, true);

			// WarnOnEnableAutofwd:
			InitDefaultSetting<bool>(AppSetting.WarnOnEnableAutofwd, true);

			// WarnOnDisableAutofwd:
			InitDefaultSetting<bool>(AppSetting.WarnOnDisableAutofwd, true);

			// ShowSplash:
			InitDefaultSetting<bool>(AppSetting.ShowSplash, true);

			// ShowSkypeNoAccess:
			InitDefaultSetting<bool>(AppSetting.ShowSkypeNoAccess, true);

			// ShowWizardAtStatusChanging:
			InitDefaultSetting<bool>(AppSetting.ShowWizardAtStatusChanging, true);

			// WizardCompleted_ERVersion:
			InitDefaultSetting<string>(AppSetting.WizardCompleted_ERVersion, String.Empty);

			// DisabledStatus:
			InitDefaultSetting<string>(AppSetting.DisabledStatus, String.Empty);

			// LastUsrStatus:
			InitDefaultSetting<string>(AppSetting.LastUsrStatus, String.Empty);

			// LastUnscheduledStatus:
			InitDefaultSetting<string>(AppSetting.LastUnscheduledStatus, String.Empty);

			// init non-singular settings:
			statusItems = new VariableSetting<List<StatusItem>>(new List<StatusItem>(20));
			m_lstCalFoldersID = new VariableSetting<List<CalendarFolderID>>(new List<CalendarFolderID>());
			m_lstStatusSchedule = new VariableSetting<List<StatusSchedule>>(new List<StatusSchedule>());
		}

		protected override void EnsureDefaults()
		{
			// nothing here because as of this moment all the storage initialization
			// is completely done in InitDefaultSettings()
		}

		/// <summary>
		/// Scalar setting starting at def; Get&lt;T&gt; must later be called with the same T or its
		/// cast fails.
		/// </summary>
		private void InitDefaultSetting<T>(AppSetting id, T def)
		{
			settings[(int)id] = new Setting<T>(this, id, def);
		}

		/// <summary>
		/// List setting that starts empty; it is read back through GetAggr&lt;T&gt; with the same
		/// T.
		/// </summary>
		private void InitDefaultAggrSetting<T>(AppSetting id)
		{
			settings[(int)id] = new AggrSetting<T>(this, id);
		}

		#endregion

		#region XML READING HELPER METHODS

		/// <summary>
		/// MoveToContent skips whitespace and comments first; returns true only on a start tag
		/// named elemName that has children, so an empty &lt;name/&gt; is treated like a missing
		/// group.
		/// </summary>
		private bool StartReadingXmlGroup(XmlReader reader, string elemName)
		{
			reader.MoveToContent();
			return (reader.NodeType == XmlNodeType.Element && reader.Name == elemName && !reader.IsEmptyElement);
		}

		#endregion

		#region SYNCHRONIZATION

		/// <summary>
		/// Temporarily disables the "Setting altered" event to prevent repetitive
		/// firing.
		/// </summary>
		public void SuspendEvents()
		{
			settingAlteredEventEnabled = false;
		}

		/// <summary>
		/// Enables the "Setting altered" event.
		/// </summary>
		public void ResumeEvents()
		{
			settingAlteredEventEnabled = true;
			// Reports at once if anything was altered while suspended; with nothing pending no
			// event fires.
			FireSettingAlteredEvent();
		}

		private void FireSettingAlteredEvent()
		{
			// A subscriber, enabled events and at least one pending id are all required; otherwise
			// the ids stay queued for a later report.
			if (settingsAltered != null && settingAlteredEventEnabled && alteredSettings.Count > 0)
			{
				settingsAltered(this, alteredSettings);
				alteredSettings = new List<int>(10);
			}
		}

		internal void FireSettingAlteredEvent(AppSetting id)
		{
			// Ids are recorded only while someone is subscribed, so a change made with no
			// subscriber is dropped rather than kept for a later one. An id already in the batch
			// is ignored, and then no report is attempted either.
			if (settingsAltered != null && !alteredSettings.Contains((int)id))
			{
				alteredSettings.Add((int)id);
				FireSettingAlteredEvent();
			}
		}

		#endregion

		#region SETTING ACCESS EXPRESSIONS

		/// <summary>
		/// Returns the wrapper object, not its value; callers cast it to ISetting or a typed
		/// Setting.
		/// </summary>
		public object this[AppSetting id]
		{
			get { return settings[(int)id]; }
		}

		public object this[int id]
		{
			get { return settings[id]; }
		}

		/// <summary>
		/// Direct cast: asking for the wrong T, or calling Get on an aggregate slot, throws
		/// InvalidCastException.
		/// </summary>
		public Setting<T> Get<T>(AppSetting id)
		{
			return (Setting<T>)settings[(int)id];
		}

		public AggrSetting<T> GetAggr<T>(AppSetting id)
		{
			return (AggrSetting<T>)settings[(int)id];
		}

		#endregion

		#region SINGULAR SETTINGS

		public Setting<string> ActiveStatusName
		{
			get { return Get<string>(AppSetting.ActiveStatus); }
		}

		public Setting<string> DisabledStatusName
		{
			get { return Get<string>(AppSetting.DisabledStatus); }
		}

		/// <summary>
		/// Name of the last user-defined status, which was not MANUAL_MODE_STATUS;
		/// Is used in autoresponders which can be active in MANUAL_MODE_STATUS
		/// </summary>
		public Setting<string> LastUsrStatusName
		{
			get { return Get<string>(AppSetting.LastUsrStatus); }
		}

		public Setting<string> LastUnscheduledStatus
		{
			get { return Get<string>(AppSetting.LastUnscheduledStatus); }
		}

		public Setting<bool> AutorespOnceForStatus
		{
			get { return Get<bool>(AppSetting.AutorespOnceForStatus); }
		}

		public Setting<bool> AutorespUseAccounts
		{
			get { return Get<bool>(AppSetting.AutorespUseAccounts); }
		}

		public Setting<bool> AutorespUseSendersFromMyContacts
		{
			get { return Get<bool>(AppSetting.AutorespUseSendersFromMyContacts); }
		}

		public Setting<bool> AutorespUseSenders
		{
			get { return Get<bool>(AppSetting.AutorespUseSenders); }
		}

		public Setting<bool> AutorespUseSubjects
		{
			get { return Get<bool>(AppSetting.AutorespUseSubjects); }
		}

		public Setting<int> AutorespSubjectsVer
		{
			get { return Get<int>(AppSetting.AutorespSubjectsVer); }
		}

		public Setting<bool> AutofwdEnabled
		{
			get { return Get<bool>(AppSetting.AutofwdEnabled); }
		}

		public Setting<int> BarLeft
		{
			get { return Get<int>(AppSetting.BarLeft); }
		}

		public Setting<int> BarPosition
		{
			get { return Get<int>(AppSetting.BarPosition); }
		}

		public Setting<int> BarRowIndex
		{
			get { return Get<int>(AppSetting.BarRowIndex); }
		}

		public Setting<int> BarTop
		{
			get { return Get<int>(AppSetting.BarTop); }
		}

		public Setting<string> CmdPasswd
		{
			get { return Get<string>(AppSetting.CmdPasswd); }
		}

		public Setting<bool> Enabled
		{
			get { return Get<bool>(AppSetting.Enabled); }
		}

		public Setting<string> FolderID
		{
			get { return Get<string>(AppSetting.FolderID); }
		}

		public Setting<string> StoreID
		{
			get { return Get<string>(AppSetting.StoreID); }
		}

		public VariableSetting<List<CalendarFolderID>> CalendarFoldersID
		{
			get { return m_lstCalFoldersID; }
		}

		public Setting<int> SettingsCopied
		{
			get { return Get<int>(AppSetting.SettingsCopied); }
		}

		public Setting<bool> WarnOnEnableAutoresp
		{
			get { return Get<bool>(AppSetting.WarnOnEnableAutoresp); }
		}

		public Setting<bool> WarnOnEnableAutofwd
		{
			get { return Get<bool>(AppSetting.WarnOnEnableAutofwd); }
		}

		public Setting<bool> WarnOnDisableAutofwd
		{
			get { return Get<bool>(AppSetting.WarnOnDisableAutofwd); }
		}

		public Setting<bool> ShowSplash
		{
			get { return Get<bool>(AppSetting.ShowSplash); }
		}

		public Setting<bool> ShowSkypeNoAccess
		{
			get { return Get<bool>(AppSetting.ShowSkypeNoAccess); }
		}

		public Setting<bool> ShowWizardAtStatusChanging
		{
			get { return Get<bool>(AppSetting.ShowWizardAtStatusChanging); }
		}

		public Setting<string> WizardCompleted_ERVersion
		{
			get { return Get<string>(AppSetting.WizardCompleted_ERVersion); }
		}

		/// <summary>
		/// Compares the stored version with the running one, so it reads false again once the
		/// application version changes. The setter ignores the assigned value and always stores the
		/// current version, even when given false.
		/// </summary>
		public bool WizardCompleted
		{
			get { return WizardCompleted_ERVersion.Value == ERUtils.AppVersionString; }
			set { WizardCompleted_ERVersion.Value = ERUtils.AppVersionString; }
		}

		public VariableSetting<List<StatusItem>> StatusItems
		{
			get { return statusItems; }
		}

		public VariableSetting<List<StatusSchedule>> StatusSchedules
		{
			get { return m_lstStatusSchedule; }
		}

		#endregion

		#region AGGREGATE SETTINGS

		public AggrSetting<Account> Accounts
		{
			get { return GetAggr<Account>(AppSetting.Accounts); }
		}

		public AggrSetting<Contact> AutorespSenders
		{
			get { return GetAggr<Contact>(AppSetting.AutorespSenders); }
		}

		public Setting<string[]> AutorespSubjects
		{
			get { return Get<string[]>(AppSetting.AutorespSubjects); }
		}

		public AggrSetting<AutofwdRule> AutofwdRules
		{
			get { return GetAggr<AutofwdRule>(AppSetting.AutofwdRules); }
		}

		#endregion

		/// <summary>
		/// WizardCompleted_ERVersion counts as a warning setting along with the Warn and Show
		/// flags; every other id returns false.
		/// </summary>
		public static bool IsSettingWarning(int id)
		{
			switch ((AppSetting)id)
			{
			case AppSetting.WarnOnEnableAutoresp:
			case AppSetting.WarnOnEnableAutofwd:
			case AppSetting.WarnOnDisableAutofwd:
			case AppSetting.ShowSplash:
			case AppSetting.ShowSkypeNoAccess:
			case AppSetting.ShowWizardAtStatusChanging:
			case AppSetting.WizardCompleted_ERVersion:
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// Toolbar placement, Enabled and SettingsCopied are the add-in specific ids; every other
		/// id returns false.
		/// </summary>
		public static bool IsSettingAddinSpecific(int id)
		{
			switch ((AppSetting)id)
			{
			case AppSetting.BarLeft:
			case AppSetting.BarPosition:
			case AppSetting.BarRowIndex:
			case AppSetting.BarTop:
			case AppSetting.Enabled:
			case AppSetting.SettingsCopied:
				return true;
			default:
				return false;
			}
		}

		public SettingStoreFlags Flag
		{
			get { return ssFlag; }
			set { ssFlag = value; }
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder(300);
			string[] names = Enum.GetNames(typeof(AppSetting));

			sb.Append("Settings:\n");
			for (int i = 0; i < names.Length; i++)
			{
				// Pairs the i-th enum name with settings[i], which lines up only while AppSetting
				// values run from 0 in declaration order.
				sb.AppendFormat("{0}: {1}\n", names[i], settings[i].ToString());
			}
			sb.Append("\n");

			return sb.ToString();
		}

		#region VIRTUAL MEMBERS

		/// <summary>
		/// Autoforwarding stays on only if at least one rule exists; otherwise it is reset to false
		/// through InitValue.
		/// </summary>
		protected virtual void RetrieveSettings()
		{
			if (AutofwdEnabled.Value && !CanAutoFwdBeEnabled)
				AutofwdEnabled.InitValue(false);
		}

		/// <summary>
		/// Derived stores must override this; the base class throws on any call.
		/// </summary>
		public virtual void CommitSettings(bool onlyAltered)
		{
			throw new NotSupportedException("INTERNAL ERROR: CommitSettings() method is not supported in the base class");
		}

		#endregion
		
		#region COMMON HELPER METHODS

		public bool CanAutoFwdBeEnabled
		{
			get { return (AutofwdRules != null && AutofwdRules.Count > 0); }
		}

		#endregion

		#region EXPERIMENTAL METHODS

		/// <summary>
		/// Turns every autoresponder filter off, empties senders and subjects and sets the subject
		/// version to 0. The final UpgradeAutorespSubjects therefore always passes its version
		/// check and loads the default subjects, which switches the subject filter back on when the
		/// language text is not empty.
		/// </summary>
		protected void ResetAutorespFilters()
		{
			AutorespUseAccounts.InitValue(false);
			AutorespUseSendersFromMyContacts.InitValue(false);
			AutorespUseSenders.InitValue(false);
			AutorespUseSubjects.InitValue(false);
			AutorespSenders.Clear();
			((BaseSetting<string[]>)AutorespSubjects).InitValue(null);
			AutorespSubjectsVer.InitValue(0);
			UpgradeAutorespSubjects();
		}

		protected void UpgradeAutorespSubjects()
		{
			// Stored subject lists below this version get the default subjects merged in. The
			// version is raised before the merge, so an empty or missing language text still
			// counts as done and is not retried.
			const int requiredVer = 2;

			string strDefSubjects = null;
			string[] defSubjects = null;
			string[] curSubjects = null;

			if (AutorespSubjectsVer.Value >= requiredVer)
				return;
			AutorespSubjectsVer.InitValue(requiredVer);

			///////////////////////////////////////////////////////////////////
			// Actual version upgrading below

			strDefSubjects = Globals.Lang["LID_DEFAULT_SUBJECTS_FILTER"];
			if (String.IsNullOrEmpty(strDefSubjects))
				return;
			// Line breaks are normalised so that each line of the language text becomes one
			// default subject.
			strDefSubjects = strDefSubjects.Replace("\r\n", "\n");
			defSubjects = strDefSubjects.Split('\n');
			if (defSubjects == null || defSubjects.Length == 0)
				return;

			curSubjects = AutorespSubjects.Value;
			// With no current subjects the defaults replace the list and the subject filter is
			// turned on; when subjects already exist, the filter flag is left as it was.
			if (curSubjects == null || curSubjects.Length == 0)
			{
				((BaseSetting<string[]>)AutorespSubjects).InitValue(defSubjects);
				AutorespUseSubjects.InitValue(true);
				return;
			}

			// Merges the current subjects first, then the defaults, skipping any entry already
			// present, compared without regard to case. Example: current {"Re: hi", "urgent"} and
			// defaults {"URGENT", "Away"} give {"Re: hi", "urgent", "Away"}; duplicates inside the
			// current list are dropped the same way.
			List<string> lstNewSet = new List<string>(defSubjects.Length + curSubjects.Length);
			for (int arrIx = 1; arrIx <= 2; arrIx++)
			{
				string[] arrToAdd = (arrIx == 1)
					? curSubjects
					: defSubjects;

				foreach (string sbjToAdd in arrToAdd)
				{
					bool bAdd = true;
					foreach (string sbjNew in lstNewSet)
					{
						if (String.Compare(sbjToAdd, sbjNew, true) == 0)
						{
							bAdd = false;
							break;
						}
					}
					if (bAdd)
						lstNewSet.Add(sbjToAdd);
				}
			}
			((BaseSetting<string[]>)AutorespSubjects).InitValue(lstNewSet.ToArray());
		}

		/// <summary>
		/// Turns forwarding off and removes every rule, so CanAutoFwdBeEnabled becomes false as
		/// well.
		/// </summary>
		protected void DisableAutofwd()
		{
			AutofwdEnabled.InitValue(false);
			AutofwdRules.Clear();
		}

		#endregion

		#region XML READING

		/// <summary>
		/// Any failure of ReadElementString, such as a different element name at the reader's
		/// position, is swallowed and gives null, so the caller's setting is left as it was.
		/// </summary>
		private string ReadXmlSetting(XmlReader reader, string elemName)
		{
			string val = null;
			try
			{
				val = reader.ReadElementString(elemName);
			}
			catch { }

			// NOTE reader.ReadElementString() can return an empty string; but we silently
			// treat the case as if it were a null value
			if (!String.IsNullOrEmpty(val))
				return val;
			else
				return null;
		}

		protected void InitXmlSetting_Bool(AppSetting id, XmlReader reader, string elemName)
		{
			string val = ReadXmlSetting(reader, elemName);
			// Only the text 1 means true; any other non-empty text stores false.
			if (val != null)
				SetStorage((int)id, "1".Equals(val));
		}

		protected void InitXmlSetting_Int(AppSetting id, XmlReader reader, string elemName)
		{
			string val = ReadXmlSetting(reader, elemName);
			if (val != null)
			{
				// Text that is not a valid int leaves the previous value in place.
				try { SetStorage((int)id, int.Parse(val)); }
				catch { }
			}
		}

		/// <summary>
		/// Unlike the bool and int readers, a missing or empty element stores null here instead of
		/// keeping the default.
		/// </summary>
		protected void InitXmlSetting_String(AppSetting id, XmlReader reader, string elemName)
		{ SetStorage((int)id, ReadXmlSetting(reader, elemName)); }

		/// <summary>
		/// Reads a group written as elemName with a count attribute, building each item through the
		/// constructor of T that takes the reader, plus constrParam when it is given. That
		/// constructor must consume its own element. Returns how many items were built; a missing,
		/// empty, unparsable or non-positive count builds none.
		/// </summary>
		protected int InitXmlAggrSetting<T>(IList<T> list, XmlReader reader, string elemName, object constrParam)
		{
			int count = 0;

			if (StartReadingXmlGroup(reader, elemName))
			{
				int elemDepth = reader.Depth;

				string sCount = reader.GetAttribute("count");
				int iCount = 0;
				if (String.IsNullOrEmpty(sCount))
				{
					log.WarnFormat("Invalid settings XML format - {0} aggregate does not have \"count\" attribute", elemName);
				}
				else
				{
					try
					{
						iCount = int.Parse(sCount);
						if (iCount <= 0)
							throw new ArgumentException();
					}
					catch
					{
						log.WarnFormat("Invalid settings XML format - {0} aggregate \"count\" attribute -> invalid value \"{1}\"", elemName, sCount);
					}

					// Only the count attribute, not the element names, decides how many item
					// constructors are called.
					if (ERUtils.XmlMoveToNext(reader))
					{
						for (count = 0; count < iCount; count++)
						{
							try
							{
								if (constrParam == null)
									list.Add((T)Activator.CreateInstance(typeof(T), reader));
								else
									list.Add((T)Activator.CreateInstance(typeof(T), reader, constrParam));
							}
							catch (TargetInvocationException tie)
							{
								// Rethrows the exception raised inside the item constructor, so
								// callers see the parse error itself rather than the reflection
								// wrapper.
								if (tie.InnerException != null)
									throw tie.InnerException;
								else
									throw;
							}
						}

						// A true result is logged as leftover content after the counted items.
						if (ERUtils.XmlReadUpToElementEnd(reader, elemDepth))
						{
							log.WarnFormat("Garbage or too many elements found at {0} aggregate", elemName);
						}
					}
				}
			}
			return count;
		}

		/// <summary>
		/// Fills the aggregate setting in place, so the slot for id must hold an
		/// AggrSetting&lt;T&gt; that can be cast to IList&lt;T&gt;.
		/// </summary>
		protected int InitXmlAggrSetting<T>(AppSetting id, XmlReader reader, string elemName, object constrParam)
		{ return InitXmlAggrSetting((IList<T>)GetAggr<T>(id), reader, elemName, constrParam); }

		protected int InitXmlAggrSetting<T>(AppSetting id, XmlReader reader, string elemName)
		{ return InitXmlAggrSetting<T>(id, reader, elemName, null); }

		#endregion

		/// <summary>
		/// Returns false when the reader is not on a non-empty ersettings element. Groups are read
		/// in the order WriteToXml emits them; a group missing from its place keeps its defaults,
		/// and the next group is then looked for at the same position.
		/// </summary>
		public virtual bool LoadFromXml(XmlReader reader)
		{
			if (StartReadingXmlGroup(reader, "ersettings"))
			{
				int elemDepth = reader.Depth;

				int iMajor = 0;
				try
				{
					// Major and minor must both parse, though only major is used afterwards; any
					// failure here, including a bad date, is rethrown as ArgumentException.
					iMajor = int.Parse(reader.GetAttribute("major"));
					int.Parse(reader.GetAttribute("minor"));

					string sDate = reader.GetAttribute("date");
					if (!String.IsNullOrEmpty(sDate))
						creationDate = DateTime.FromBinary(long.Parse(sDate));
					else
						creationDate = DateTime.MinValue;
				}
				catch
				{
					throw new ArgumentException("Version was not found or Xml document is in incorrect format");
				}

				if (ERUtils.AppVersion != null)
				{
					// Only a newer major version is refused; older files pass, and so does the
					// major of -1 written when the version was unknown.
					if (iMajor > ERUtils.AppVersion.Major)
						throw new ERVersionMismatch(String.Format(Globals.Lang["ERR_SETTINGS_MAJOR_VERSION_MISMATCH"], ERUtils.AppVersion.Major, iMajor));
				}

				if (ERUtils.XmlMoveToNext(reader) && StartReadingXmlGroup(reader, "othersettings"))
				{
					ERUtils.XmlMoveToNext(reader);

					InitXmlSetting_String(AppSetting.ActiveStatus, reader, "activestatus");
					InitXmlSetting_String(AppSetting.DisabledStatus, reader, "disabledstatus");
					InitXmlSetting_String(AppSetting.LastUsrStatus, reader, "lastusrstatus");
					InitXmlSetting_String(AppSetting.LastUnscheduledStatus, reader, "lastunscheduledstatus");

					InitXmlSetting_Bool(AppSetting.AutofwdEnabled, reader, "autofwdenabled");
					InitXmlSetting_String(AppSetting.CmdPasswd, reader, "cmdpasswd");
					InitXmlSetting_Bool(AppSetting.Enabled, reader, "enabled");
					InitXmlSetting_String(AppSetting.FolderID, reader, "folderid");
					InitXmlSetting_String(AppSetting.StoreID, reader, "storeid");

					// elemDepth + 1 is the depth of the groups directly under ersettings.
					ERUtils.XmlReadUpToElementEnd(reader, elemDepth + 1);
				}

				if (StartReadingXmlGroup(reader, "bar"))
				{
					ERUtils.XmlMoveToNext(reader);

					InitXmlSetting_Int(AppSetting.BarLeft, reader, "left");
					InitXmlSetting_Int(AppSetting.BarPosition, reader, "position");
					InitXmlSetting_Int(AppSetting.BarRowIndex, reader, "rowindex");
					InitXmlSetting_Int(AppSetting.BarTop, reader, "top");

					ERUtils.XmlReadUpToElementEnd(reader, elemDepth + 1);
				}

				if (StartReadingXmlGroup(reader, "warnings"))
				{
					ERUtils.XmlMoveToNext(reader);

					InitXmlSetting_Bool(AppSetting.WarnOnEnableAutoresp, reader, "enableautoresp");
					InitXmlSetting_Bool(AppSetting.WarnOnEnableAutofwd, reader, "enableautofwd");
					InitXmlSetting_Bool(AppSetting.WarnOnDisableAutofwd, reader, "disableAutofwd");
					InitXmlSetting_Bool(AppSetting.ShowSplash, reader, "showsplash");
					InitXmlSetting_Bool(AppSetting.ShowSkypeNoAccess, reader, "showskypenoaccess");
					InitXmlSetting_Bool(AppSetting.ShowWizardAtStatusChanging, reader, "showwizardatstatuschanging");
					InitXmlSetting_String(AppSetting.WizardCompleted_ERVersion, reader, "wizardcompleted.erversion");

					ERUtils.XmlReadUpToElementEnd(reader, elemDepth + 1);
				}

				InitXmlAggrSetting<Account>(AppSetting.Accounts, reader, "accounts");
				InitXmlAggrSetting<AutofwdRule>(AppSetting.AutofwdRules, reader, "autofwdrules");

				// Statuses, calendar folders, schedules and providers are read only inside this
				// branch, so a file without a non-empty autoresponse group loads none of them.
				if (StartReadingXmlGroup(reader, "autoresponse") && ERUtils.XmlMoveToNext(reader))
				{
					InitXmlAggrSetting<Contact>(AppSetting.AutorespSenders, reader, "senders", "sender");

					if (StartReadingXmlGroup(reader, "subjects") && ERUtils.XmlMoveToNext(reader))
					{
						List<string> dynSubjArr = new List<string>(5);
						// Takes consecutive subject elements; an empty one such as <subject/> ends
						// the list.
						while (reader.Name == "subject" && !reader.IsEmptyElement)
						{
							string elemVal = reader.ReadElementString();
							if (!String.IsNullOrEmpty(elemVal))
								dynSubjArr.Add(elemVal);
						}
						// Set through Value rather than InitValue, unlike the other loaded
						// settings, and only when at least one subject was read.
						if (dynSubjArr.Count > 0)
							AutorespSubjects.Value = dynSubjArr.ToArray();
						// elemDepth + 2 because subjects sits one level inside autoresponse.
						ERUtils.XmlReadUpToElementEnd(reader, elemDepth + 2);
					}

					InitXmlSetting_Bool(AppSetting.AutorespOnceForStatus, reader, "once");
					InitXmlSetting_Bool(AppSetting.AutorespUseAccounts, reader, "useaccounts");
					InitXmlSetting_Bool(AppSetting.AutorespUseSendersFromMyContacts, reader, "usesenders_from_mycontacts");
					InitXmlSetting_Bool(AppSetting.AutorespUseSenders, reader, "usesenders");
					InitXmlSetting_Bool(AppSetting.AutorespUseSubjects, reader, "usesubjects");
					InitXmlSetting_Int(AppSetting.AutorespSubjectsVer, reader, "subjectsversion");
					// Runs after subjectsversion is read, so files from before version 2 get the
					// default subjects merged once.
					UpgradeAutorespSubjects();

					ERUtils.XmlReadUpToElementEnd(reader, elemDepth + 1);

					InitXmlAggrSetting<StatusItem>(StatusItems.Value, reader, "statuses", null);
					InitXmlAggrSetting<CalendarFolderID>(CalendarFoldersID.Value, reader, "calendarfolders", null);
					InitXmlAggrSetting<StatusSchedule>(StatusSchedules.Value, reader, "schedules", null);

					// note that if the following try-catch block fails with exception other than ERXmlNotFoundException -> 
					// XmlReadUpToElementEnd() below will not be called and parsing of all subsequent elements will fail
					try { mobileProviders.LoadFromXml(reader); }
					catch (ERXmlNotFoundException) { }
					try { pagerProviders.LoadFromXml(reader); }
					catch (ERXmlNotFoundException) { }

					// elemDepth is the depth of ersettings itself, so this closes the whole
					// settings element.
					ERUtils.XmlReadUpToElementEnd(reader, elemDepth);
				}

				return true;
			}

			return false;
		}

		#region XML WRITING HELPER METHODS
		
		/// <summary>
		/// The stored value must be a bool or the unboxing cast throws; it is written as 1 or 0 to
		/// match InitXmlSetting_Bool.
		/// </summary>
		protected void WriteXmlSetting_Bool(AppSetting id, XmlWriter writer, string elemName)
		{ writer.WriteElementString(elemName, ((bool)((ISetting)this[id]).GetValue()) ? "1" : "0"); }

		protected void WriteXmlSetting_Int(AppSetting id, XmlWriter writer, string elemName)
		{ writer.WriteElementString(elemName, ((int)((ISetting)this[id]).GetValue()).ToString()); }

		protected void WriteXmlSetting_String(AppSetting id, XmlWriter writer, string elemName)
		{
			string val = (string)((ISetting)this[id]).GetValue();
			// Null is written as an empty element, which InitXmlSetting_String reads back as null,
			// so null and empty both load as null.
			writer.WriteElementString(elemName, String.IsNullOrEmpty(val) ? String.Empty : val);
		}

		protected int WriteXmlAggrSetting<T>(AppSetting id, XmlWriter writer, string elemName, string otherArg)
		{ return WriteXmlAggrSetting((IList<T>)GetAggr<T>(id), writer, elemName, otherArg); }

		/// <summary>
		/// Writes nothing for an empty list, which the reader then treats as a missing group. Items
		/// must implement IXmlSerializable, or IXmlSerializableEx when otherArg is given; the
		/// reader passes the same value back as constrParam, as with "sender" for senders.
		/// </summary>
		protected int WriteXmlAggrSetting<T>(IList<T> list, XmlWriter writer, string elemName, string otherArg)
		{
			int count = 0;

			if (list.Count > 0)
			{
				writer.WriteStartElement(elemName);
				// InitXmlAggrSetting calls exactly this many item constructors, so each item must
				// write exactly one element.
				writer.WriteAttributeString("count", list.Count.ToString());

				foreach (T item in list)
				{
					if (otherArg == null)
						(item as IXmlSerializable).WriteToXml(writer);
					else
						(item as IXmlSerializableEx).WriteToXml(writer, otherArg);
				}

				writer.WriteEndElement();
			}

			return count;
		}

		protected int WriteXmlAggrSetting<T>(AppSetting id, XmlWriter writer, string elemName)
		{ return WriteXmlAggrSetting<T>(id, writer, elemName, null); }

		#endregion

		/// <summary>
		/// The element order here must stay in step with LoadFromXml, which reads by position.
		/// </summary>
		public override void WriteToXml(XmlWriter writer)
		{
			writer.WriteStartElement("ersettings");

			if (ERUtils.AppVersion != null)
			{
				writer.WriteAttributeString("major", ERUtils.AppVersion.Major.ToString());
				writer.WriteAttributeString("minor", ERUtils.AppVersion.Minor.ToString());
			}
			else
			{
				// -1 marks an unknown version; LoadFromXml's major check never rejects it.
				writer.WriteAttributeString("major", "-1");
				writer.WriteAttributeString("minor", "-1");				
			}
			writer.WriteAttributeString("date", (DateTime.Now.ToBinary()).ToString());

			writer.WriteStartElement("othersettings");
			WriteXmlSetting_String(AppSetting.ActiveStatus, writer, "activestatus");
			WriteXmlSetting_String(AppSetting.DisabledStatus, writer, "disabledstatus");
			WriteXmlSetting_String(AppSetting.LastUsrStatus, writer, "lastusrstatus");
			WriteXmlSetting_String(AppSetting.LastUnscheduledStatus, writer, "lastunscheduledstatus");
			WriteXmlSetting_Bool(AppSetting.AutofwdEnabled, writer, "autofwdenabled");
			WriteXmlSetting_String(AppSetting.CmdPasswd, writer, "cmdpasswd");
			WriteXmlSetting_Bool(AppSetting.Enabled, writer, "enabled");
			WriteXmlSetting_String(AppSetting.FolderID, writer, "folderid");
			WriteXmlSetting_String(AppSetting.StoreID, writer, "storeid");
			writer.WriteEndElement();

			writer.WriteStartElement("bar");
			WriteXmlSetting_Int(AppSetting.BarLeft, writer, "left");
			WriteXmlSetting_Int(AppSetting.BarPosition, writer, "position");
			WriteXmlSetting_Int(AppSetting.BarRowIndex, writer, "rowindex");
			WriteXmlSetting_Int(AppSetting.BarTop, writer, "top");
			writer.WriteEndElement();

			writer.WriteStartElement("warnings");
			WriteXmlSetting_Bool(AppSetting.WarnOnEnableAutoresp, writer, "enableautoresp");
			WriteXmlSetting_Bool(AppSetting.WarnOnEnableAutofwd, writer, "enableautofwd");
			WriteXmlSetting_Bool(AppSetting.WarnOnDisableAutofwd, writer, "disableAutofwd");
			WriteXmlSetting_Bool(AppSetting.ShowSplash, writer, "showsplash");
			WriteXmlSetting_Bool(AppSetting.ShowSkypeNoAccess, writer, "showskypenoaccess");
			WriteXmlSetting_Bool(AppSetting.ShowWizardAtStatusChanging, writer, "showwizardatstatuschanging");
			WriteXmlSetting_String(AppSetting.WizardCompleted_ERVersion, writer, "wizardcompleted.erversion");
			writer.WriteEndElement();

			WriteXmlAggrSetting<Account>(AppSetting.Accounts, writer, "accounts");
			WriteXmlAggrSetting<AutofwdRule>(AppSetting.AutofwdRules, writer, "autofwdrules");

			writer.WriteStartElement("autoresponse");
			WriteXmlAggrSetting<Contact>(AppSetting.AutorespSenders, writer, "senders", "sender");
			// Subjects are left out when empty, and LoadFromXml then keeps whatever list the store
			// already had.
			if (AutorespSubjects.Value != null && AutorespSubjects.Value.Length > 0)
			{
				writer.WriteStartElement("subjects");
				foreach (string subj in AutorespSubjects.Value)
				{
					writer.WriteElementString("subject", subj);
				}
				writer.WriteEndElement();
			}
			WriteXmlSetting_Bool(AppSetting.AutorespOnceForStatus, writer, "once");
			WriteXmlSetting_Bool(AppSetting.AutorespUseAccounts, writer, "useaccounts");
			WriteXmlSetting_Bool(AppSetting.AutorespUseSendersFromMyContacts, writer, "usesenders_from_mycontacts");
			WriteXmlSetting_Bool(AppSetting.AutorespUseSenders, writer, "usesenders");
			WriteXmlSetting_Bool(AppSetting.AutorespUseSubjects, writer, "usesubjects");
			WriteXmlSetting_Int(AppSetting.AutorespSubjectsVer, writer, "subjectsversion");
			writer.WriteEndElement();

			WriteXmlAggrSetting<StatusItem>(StatusItems.Value, writer, "statuses", null);
			WriteXmlAggrSetting<CalendarFolderID>(CalendarFoldersID.Value, writer, "calendarfolders", null);
			WriteXmlAggrSetting<StatusSchedule>(StatusSchedules.Value, writer, "schedules", null);

			mobileProviders.WriteToXml(writer);
			pagerProviders.WriteToXml(writer);

			writer.WriteEndElement();
		}

		/// <summary>
		/// Serializes the store into memory as indented UTF-8, then returns those bytes and, in
		/// hash, their MD5 as 32 uppercase hex digits; the pair is what VerifySettingsBackupData
		/// checks. Returns null when no hash was produced.
		/// </summary>
		public byte[] CreateXmlBackup(out string hash)
		{
			XmlWriterSettings xmlS = new XmlWriterSettings();
			xmlS.Encoding = Encoding.UTF8;
			// CloseOutput false keeps the memory stream open after the writer closes, so it can
			// still be hashed and copied.
			xmlS.CloseOutput = false;
			xmlS.Indent = true;
			xmlS.IndentChars = "    ";
			xmlS.NewLineOnAttributes = false;

			MemoryStream ms = new MemoryStream(5000);

			XmlWriter xmlW = XmlWriter.Create(ms, xmlS);
			WriteToXml(xmlW);
			ms.SetLength(ms.Position);
			xmlW.Close();

			MD5 md5 = MD5.Create();
			md5.Initialize();

			hash = null;

			// Rewinds so the hash covers the document from its first byte.
			ms.Seek(0, SeekOrigin.Begin);
			byte[] res = md5.ComputeHash(ms);
			if (res != null)
			{
				StringBuilder sb = new StringBuilder(res.Length * 2);
				string szTmp;
				foreach (byte b in res)
				{
					// {0:X} gives a single digit for values below 16, so a zero is put in front:
					// byte 0x0A becomes 0A, and 0xFF stays FF.
					szTmp = String.Format("{0:X}", b);
					if (szTmp.Length == 1)
					{
						sb.Append('0');
						sb.Append(szTmp);
					}
					else
						sb.Append(szTmp);
				}
				hash = sb.ToString();
			}

			ms.Close();

			// ToArray still works on a MemoryStream after Close.
			return (hash != null) ? ms.ToArray() : null;
		}

		/// <summary>
		/// Returns a reader over data only when hash decodes to the same bytes as data's MD5; any
		/// bad input returns null, after a log warning in most cases. The returned reader owns a
		/// new stream over data and closes it when the reader is closed.
		/// </summary>
		public static XmlReader VerifySettingsBackupData(byte[] data, string hash)
		{
			if (data == null || String.IsNullOrEmpty(hash))
				return null;

			// Two hex digits make one byte, so an odd length cannot be decoded.
			if (hash.Length % 2 != 0)
			{
				log.WarnFormat("Invalid (odd) length of the hash \"{0}\": {1}", hash, hash.Length);
				return null;
			}
			// Upper-casing lets lowercase a to f pass the A to F range test.
			hash = hash.ToUpper();
			int hashLen = hash.Length / 2;
			byte[] arrHash = new byte[hashLen];
			int num0 = Convert.ToInt32('0');
			int num9 = Convert.ToInt32('9');
			int numA = Convert.ToInt32('A');
			int numF = Convert.ToInt32('F');
			for (int i = 0; i < hash.Length; i++)
			{
				int numX = Convert.ToInt32(hash[i]);
				if (numX >= num0 && numX <= num9)
				{
					// Even positions hold the high digit, counted times 16, and odd positions the
					// low one: 3F gives 3*16 + 15 = 63.
					arrHash[i / 2] += (byte)((numX - num0) * ((i % 2 == 0) ? 16 : 1));
				}
				else if (numX >= numA && numX <= numF)
				{
					arrHash[i / 2] += (byte)((numX - numA + 10) * ((i % 2 == 0) ? 16 : 1));
				}
				else
				{
					log.WarnFormat("Invalid character in hash \"{0}\" at {1}: {2}", hash, i, hash[i]);
					return null;
				}
			}

			try
			{
				MD5 md5 = MD5.Create();
				md5.Initialize();
				byte[] md5result = md5.ComputeHash(data);
				// Lengths are compared first, so a hash of anything other than 32 digits fails
				// even when its bytes match a prefix of the MD5.
				bool hashCheck = (md5result != null && md5result.Length == arrHash.Length);
				if (hashCheck)
				{
					for (int i = 0; i < hashLen; i++)
					{
						if (md5result[i] != arrHash[i])
						{
							hashCheck = false;
							break;
						}
					}
				}
				if (hashCheck)
				{
					XmlReaderSettings xmlS = new XmlReaderSettings();
					// Whitespace and comments are skipped so that the reader lands on elements, as
					// LoadFromXml expects.
					xmlS.CloseInput = true;
					xmlS.IgnoreComments = true;
					xmlS.IgnoreWhitespace = true;

					MemoryStream ms = new MemoryStream(data);
					return XmlReader.Create(ms, xmlS);
				}
				else
					log.Warn("Hashes do not match");
			}
			catch (Exception ex)
			{
				log.Warn("Unable to compute hash of supplied data", ex);
			}

			return null;
		}

		#region SERIALIZATION: REGISTRY

		/// <summary>
		/// Each subkey under CalendarFolders gives one CalendarFolderID built from its ProfileName,
		/// IsDefault, FolderPath, EntryID and StoreID values, with IsDefault read as false when
		/// absent. Any exception ends the reading and returns the entries gathered so far, or an
		/// empty list. Both registry frontends are closed in every case, including the early
		/// return.
		/// </summary>
		protected List<CalendarFolderID> RegRead_CalendarFoldersID(RegistryKey rkCurrent)
		{
			///////////////////////////////////////////////////////////////////
			// Read the list of the calendars out of the registry
			///////////////////////////////////////////////////////////////////
			RegistryFrontend rcFolders = null;
			RegistryFrontend rc = null;
			List<CalendarFolderID> res = new List<CalendarFolderID>();
			try
			{
				rcFolders = new RegistryFrontend(rkCurrent, PATH_CALENDAR_FOLDERS, false, false);
				string[] subkeys = rcFolders.Subkeys;
				if (subkeys == null || subkeys.Length == 0)
					return res;

				// One frontend is reused, moved by ChangePath to each subkey in turn.
				rc = new RegistryFrontend(false, false);
				foreach (string subkey in subkeys)
				{
					rc.ChangePath(rcFolders.CurrentKey, subkey);
					res.Add(
						new CalendarFolderID(
							rc.GetString("ProfileName"),
							rc.GetBool("IsDefault", false),
							rc.GetString("FolderPath"),
							rc.GetString("EntryID"),
							rc.GetString("StoreID"))
					);
				}
			}
			catch {}
			finally
			{
				if (rc != null)
					rc.Close();
				if (rcFolders != null)
					rcFolders.Close();
			}

			return res;
		}

		#endregion
	}
}
