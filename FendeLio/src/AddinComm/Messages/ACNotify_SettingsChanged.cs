using System;
using System.Collections.Generic;

using FendeLio.Settings;

namespace FendeLio.AddinComm.Messages
{
	/// [Called via Client/Server]
	/// Notifies the server that a client's plugin settings has changed, or that the server
	/// has load new plugin settings. If the latter case the notifyServer parameter needs to 
	/// be set to false (this is a notification only for the listed clients).
	public class ACNotify_SettingsChanged : ACVoidMessage
	{
		/// <summary>
		/// SettingIds and Storage are parallel lists: Storage[k] holds the value for SettingIds[k].
		/// </summary>
		public readonly IList<int> SettingIds;
		public readonly IList<object> Storage;
		public readonly bool NotifyServer;
		
		public ACNotify_SettingsChanged(IList<int> settingIds, IList<object> storage, bool notifyServer)
		{
			this.SettingIds = settingIds;
			this.Storage = storage;
			this.NotifyServer = notifyServer;
		}
		
		/// <summary>
		/// Defaults NotifyServer to false, which is the server-load case.
		/// </summary>
		public ACNotify_SettingsChanged(IList<int> settingIds, IList<object> storage) : this(settingIds, storage, false) { }

		public override void Run()
		{
			AddinCommConfig.CmdsObj.Notify_SettingsChanged(SettingIds, Storage, NotifyServer);
			SetState(ACMessageState.COMPLETED);
		}
		public override string ToString()
		{
			// With exactly one setting, its name and value are shown; Enum.GetName yields null for
			// an id not in AppSetting.
			if (SettingIds.Count == 1)
				return base.ToString() + " - SettingID: " + Enum.GetName(typeof(AppSetting), SettingIds[0]) + "; Value: " + (Storage[0] == null ? "null" : "\"" + Storage[0].ToString() + "\""); 
			return base.ToString() + " - Setting Count: " + SettingIds.Count.ToString();
		}
	}
}
