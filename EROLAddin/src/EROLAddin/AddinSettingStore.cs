/*
 * Loads add-in settings from a registry key, writes them back, and exchanges setting changes with
 * another settings source. The parameterless constructor opens the key and reads the values at
 * once. The storage-array constructor starts from the given values and opens no key until a commit
 * or reload needs one. Turning SyncSettings on subscribes LocalSettingsAltered, which forwards
 * warning and add-in-specific changes as a non-blocking message through AddinApp. The Merge
 * overloads apply incoming values with mergeInProgress set, so the change events they cause are
 * not sent straight back.
 */
using System;
using System.Collections.Generic;
using System.Text;

using FendeLio.Settings;
using FendeLio.Logging;

namespace EROLAddin
{
	/// <summary>
	/// Settings store used inside the add-in, backed by the registry key under
	/// Software\braveBex\EmailResponder\Settings and able to forward local changes to the service.
	/// </summary>
	class AddinSettingStore : SettingStore
	{
		/// <summary>
		/// Shared by all instances and created by whichever constructor runs first.
		/// </summary>
		private static ERLogger log;

		/// <summary>
		/// Starts from the given values without touching the registry, so settingsInitialized stays
		/// false and Merge uses SetValue rather than AlterValue for add-in-specific ids.
		/// </summary>
		public AddinSettingStore(object[] storage)
			: base(storage)
		{
			if (log == null)
				log = new ERLogger(typeof(AddinSettingStore));

			this.changedSettingIds = new List<int>(3);
			this.changedStorage = new List<object>(3);
		}

		public AddinSettingStore()
		{
			if (log == null)
				log = new ERLogger(typeof(AddinSettingStore));

			// Records whether the key was opened and read; Merge relies on this flag to decide how
			// to apply add-in-specific values.
			settingsInitialized = InitializeRegistry(true);

			this.changedSettingIds = new List<int>(3);
			this.changedStorage = new List<object>(3);
		}

		/// <summary>
		/// Opens the key only once, reading the settings from it when retrieve is set; on
		/// InvalidRegKeyException reg stays null so a later call can retry. Returns true whenever
		/// a key is already open.
		/// </summary>
		private bool InitializeRegistry(bool retrieve)
		{
			if (reg == null)
			{
				try
				{
					reg = new Registry4Settings(
						RegSettingStore.BaseKey,
						"Software\\braveBex\\EmailResponder\\Settings",
						false,
						false);
					if (retrieve) RetrieveSettings();

					return true;
				}
				catch (InvalidRegKeyException)
				{
					reg = null;
					return false;
				}
			}

			return true;
		}

		Registry4Settings reg;
		bool settingsInitialized;

		/// <summary>
		/// Called only after reg is open; each value is loaded through InitValue, and the calendar
		/// folder list is read from the open key rather than through a named value.
		/// </summary>
		protected override void RetrieveSettings()
		{
			this.BarLeft.InitValue(reg.GetInt     ("BarLeft"));
			this.BarPosition.InitValue(reg.GetInt ("BarPosition"));
			this.BarRowIndex.InitValue(reg.GetInt ("BarRowIndex"));
			this.BarTop.InitValue(reg.GetInt      ("BarTop"));
			this.Enabled.InitValue(reg.GetBool    ("Enabled"));
			this.FolderID.InitValue(reg.GetString ("FolderID"));
			this.StoreID.InitValue(reg.GetString  ("StoreID"));
            this.CalendarFoldersID.InitValue(RegRead_CalendarFoldersID(reg.CurrentKey));
        }

        /// <summary>
        /// Re-reads only the calendar folder list, opening the key first when it is still closed.
        /// </summary>
        public void ReloadCalendarFoldersID()
        {
            // When reg is null, InitializeRegistry(true) also reads every setting, including the
            // calendar folders; the list is then read once more below.
            if (!(reg != null || InitializeRegistry(true)))
            {
                log.Warn("registry key could not be opened");
                return;
            }

            if (reg != null)
            {
                this.CalendarFoldersID.InitValue(RegRead_CalendarFoldersID(reg.CurrentKey));
            }
        }

		/// <summary>
		/// Opens the key with retrieve set to false so that registry values do not overwrite the
		/// in-memory values about to be written.
		/// </summary>
		public override void CommitSettings(bool onlyAltered)
		{
			if (!InitializeRegistry(false))
			{
				log.Warn("Unable to commit addin specific settings because settings registry key could not be opened");

				return;
			}

			// Passes onlyAltered on to the registry writer before the CommitSetting calls below.
			reg.CommitOnlyAltered = onlyAltered;

			reg.CommitSetting("BarLeft", this.BarLeft);
			reg.CommitSetting("BarPosition", this.BarPosition);
			reg.CommitSetting("BarRowIndex", this.BarRowIndex);
			reg.CommitSetting("BarTop", this.BarTop);
			reg.CommitSetting("FolderID", this.FolderID);
			reg.CommitSetting("StoreID", this.StoreID);
		}

		/// <summary>
		/// Holds the exact delegate instance that was subscribed, so the same instance can later be
		/// removed from SettingsAlteredEvent.
		/// </summary>
		SettingsAltered settingsAlteredDelegate;

		/// <summary>
		/// True exactly when a handler is subscribed; the setter acts only when the value changes,
		/// so setting true twice never subscribes twice.
		/// </summary>
		public bool SyncSettings
		{
			get
			{
				return settingsAlteredDelegate != null;
			}
			set
			{
				if (SyncSettings != value)
				{
					if (value)
					{
						settingsAlteredDelegate = new SettingsAltered(LocalSettingsAltered);
						SettingsAlteredEvent += settingsAlteredDelegate;
					}
					else
					{
						SettingsAlteredEvent -= settingsAlteredDelegate;
						settingsAlteredDelegate = null;
					}
				}
			}
		}

		/// <summary>
		/// Scratch buffers reused on every event and cleared at its end; the two lists stay paired
		/// by index.
		/// </summary>
		List<int> changedSettingIds;
		List<object> changedStorage;

		/// <summary>
		/// Set for the duration of Merge(int, ...) so that LocalSettingsAltered ignores the changes
		/// the merge itself raises.
		/// </summary>
		bool mergeInProgress = false;

		private void LocalSettingsAltered(SettingStore settings, IList<int> settingIds)
		{
			// Events that arrive before the add-in is fully ready are dropped, not queued.
			if (!AddinApp.Instance.IsFullyReady() || mergeInProgress)
				return;

			log.DebugFormat("Received Settings Altered event (count={0}). Sending to the addin", settingIds.Count);

			// first, filter setting ids

			for (int i = 0; i < settingIds.Count; i++)
			{
				int id = settingIds[i];

				// Only warning or add-in-specific ids are forwarded; for ids {3, 7}, where only 7
				// qualifies, the message carries [7] and the common storage of setting 7.
				if(!SettingStore.IsSettingWarning(id) && !SettingStore.IsSettingAddinSpecific(id))
					continue;

				changedSettingIds.Add(id);
				changedStorage.Add((settings[settingIds[i]] as ISetting).CommonStorage);
			}

			// No message is sent when every id was filtered out.
			if (changedSettingIds.Count > 0)
			{
				FendeLio.AddinComm.Messages.ACNotify_SettingsChanged msg = 
						new FendeLio.AddinComm.Messages.ACNotify_SettingsChanged(changedSettingIds.ToArray(), changedStorage.ToArray(), true);
				
				AddinApp.Instance.ACommManager.ExecCmdNonBlock(msg);
			}

			changedSettingIds.Clear();
			changedStorage.Clear();
		}

		/// <summary>
		/// Applies one value by setting id; the id must be a valid index into this store.
		/// </summary>
		public void Merge(int id, object storage, bool announce)
		{
			mergeInProgress = true;

			if (SettingStore.IsSettingAddinSpecific(id))
			{
				// Once the values have been read from the registry, the value is changed only when
				// it differs (Object.Equals also handles null); before that it is set directly.
				if (settingsInitialized)
				{
					if (!Object.Equals(storage, (this[id] as ISetting).CommonStorage))
					{
						(this[id] as ISetting).AlterValue(storage);
					}
				}
				else
					(this[id] as ISetting).SetValue(storage);
			}
			else
			{
				// Settings that are not add-in specific go through SetValue when announce is set
				// and through InitValue otherwise.
				if (announce)
					(this[id] as ISetting).SetValue(storage);
				else
					(this[id] as ISetting).InitValue(storage);
			}

			mergeInProgress = false;
		}

		/// <summary>
		/// Synchronized locks on this instance, so concurrent merges are serialized; storage must
		/// hold at least as many items as settingIds, and the two lists are paired by index.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public void Merge(IList<int> settingIds, IList<object> storage, bool announce)
		{
			for (int i = 0; i < settingIds.Count; i++)
			{
				Merge(settingIds[i], storage[i], announce);
			}
		}

		/// <summary>
		/// Treats each array index as the setting id, so storage[i] is applied to setting i.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public void Merge(object[] storage, bool announce)
		{
			if (storage == null)
			{
				log.Debug("Nothing to merge settings with. null storage object was given");
				return;
			}

			for (int i = 0; i < storage.Length; i++)
			{
				Merge(i, storage[i], announce);
			}
		}

        /// <summary>
        /// Merges the other store's full common storage through the synchronized array overload.
        /// </summary>
        public void Merge(SettingStore settings, bool announce)
        {
            this.Merge(settings.CommonStorage, announce);
        }

		public override void Dispose()
		{
			// Unsubscribes first so that no change event runs against a closed key.
			this.SyncSettings = false;

			if (reg != null)
				reg.Close();
		}
	}
}
