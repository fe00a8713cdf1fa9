///////////////////////////////////////////////////////////////////////////////
namespace FendeLio.Settings {
	using System;
	using System.IO;
	using Microsoft.Win32;

	using FendeLio.Logging;
	///////////////////////////////////////////////////////////////////////////

	public class RegistryFrontend {
		/// <summary>
		/// Open handle for baseKey\basePath, or null while closed. Each accessor calls Open first,
		/// so a closed frontend reopens on demand.
		/// </summary>
		private RegistryKey		key;
		private RegistryKey		baseKey;
		private string			basePath;
		private bool			preserveValueKind;
		private bool			createIfNotExists;
		/// <summary>
		/// True only when the root's name starts with HKEY_CURRENT_USER. Other roots, such as
		/// HKEY_LOCAL_MACHINE, are opened read-only.
		/// </summary>
		private bool			writable;

		/// <summary>
		/// Shared by all instances and created by the first constructor call.
		/// </summary>
		static ERLogger log = null;


		/// <summary>
		/// Known roots are compared by reference to the Registry fields; any other key falls back
		/// to its ToString, which gives its name.
		/// </summary>
		public static string Basekey2String(RegistryKey basekey) {
			if(basekey == Registry.CurrentUser)
				return "current user";
			if(basekey == Registry.LocalMachine)
				return "local machine";
			return basekey.ToString();
		}


		/// <summary>
		/// With a null basekey or basepath nothing is opened, and key stays null until ChangePath
		/// is called. An empty basepath is passed on and makes ChangePath throw.
		/// </summary>
		public RegistryFrontend(RegistryKey basekey, string basepath, bool preserveValueKind, bool createIfNotExists) {
			
			if(log == null)
				log = new ERLogger(typeof(RegistryFrontend));
			
			key = null;
			this.preserveValueKind = preserveValueKind;
			this.createIfNotExists = createIfNotExists;

			if(basekey != null && basepath != null)
				ChangePath(basekey, basepath);
		}


		/// <summary>
		/// This overload does not create missing keys.
		/// </summary>
		public RegistryFrontend(RegistryKey basekey, string basepath, bool preserveValueKind) : this(basekey, basepath, preserveValueKind, false) {
		}


		public RegistryFrontend(bool preserveValueKind, bool createIfNotExists) : this(null, null, preserveValueKind, createIfNotExists) {
		}


		public void ChangePath(RegistryKey basekey, string basepath)
		{
			// Both must be set; otherwise a warning is logged and APIUsageException is thrown, and
			// the current key stays open.
			if(basekey != null && !string.IsNullOrEmpty(basepath))
			{
				// The old handle is closed first, so a failure below leaves the frontend with no
				// open key.
				Close();
				
				baseKey = basekey;
				basePath = basepath;

				writable = baseKey.ToString().StartsWith("HKEY_CURRENT_USER");

				try
				{
					Open();
				}
				catch(InvalidRegKeyException)
				{
					// A missing subkey is created only if the constructor asked for it; otherwise
					// InvalidRegKeyException reaches the caller.
					if(createIfNotExists)
						Create();
					else
						throw;
				}
			}
			else
			{
				string msg = string.Format("BUG on RegistryFrontend.ChangePath()! Either basekey={0} and/or basepath={1} is/are null!",
										   (basekey == null) ? "null" : basekey.ToString(),
										   (basepath == null) ? "null" : basepath);

				log.Warn(msg);

				throw new APIUsageException(msg);
			}
		}

		public RegistryKey CurrentKey {
			get { return key; }
		}

		public string Basekey2String() {
			return Basekey2String(baseKey);
		}
		

		/// <summary>
		/// Fills the localized security template with the access verb, the root name and the full
		/// key name, or basePath when no key is open. With misconfig a second hint is appended, a
		/// write-specific one when access is "write".
		/// </summary>
		private string GetSecurityErrorMsg(string access, bool misconfig) {
			string msg = string.Format(
					Globals.Lang["ERR_REGISTRY_SECURITY"],
					access, Basekey2String(), (key != null) ? key.ToString() : basePath );
			if(misconfig) {
					msg += string.Format( (access=="write") ? Globals.Lang["ERR_REGISTRY_MISCONFIG_WRITE"] : 
						Globals.Lang["ERR_REGISTRY_MISCONFIG"],
						access );
			}
			return msg;
		}

		private string TypeIncompatErrorMsgGet(string name, object value) {
			return string.Format(Globals.Lang["ERR_REGISTRY_TYPE_INCOMPAT_GET"], name, (value == null) ? null : value.ToString());
		}

		private string TypeIncompatErrorMsgSet(string name, object value) {
			return string.Format(Globals.Lang["ERR_REGISTRY_TYPE_INCOMPAT_SET"], name, (value == null) ? null : value.ToString());
		}

		private void Open()
		{
			try
			{
				// An open handle is reused, so this only acts after Close or Reopen.
				if (key == null)
				{
					key = baseKey.OpenSubKey(basePath, writable);
				}
				if(key == null)
				{
					// OpenSubKey returns null for a missing subkey; this exception lets ChangePath
					// and Reopen fall back to Create.
					throw new InvalidRegKeyException(baseKey, basePath);
				}
			}
			catch(System.Security.SecurityException ex) // does not extend IOException!
			{
				string msg = GetSecurityErrorMsg("open", true);
				throw new UnrecoverableFailureException(msg, ex);
			}
		}

		private void Create()
		{
			try
			{
				// CreateSubKey opens the subkey, or creates it when missing, and the handle it
				// returns is writable regardless of the writable flag.
				key = baseKey.CreateSubKey(basePath);
			}
			catch (System.Security.SecurityException ex) // does not extend IOException!
			{
				string msg = GetSecurityErrorMsg("create", true);
				throw new UnrecoverableFailureException(msg, ex);
			}
		}

		public void Reopen() 
		{
			Close();
			// Close leaves key set when closing threw, so it is cleared here to make Open fetch a
			// fresh handle.
			key = null;
			try
			{
				Open();
			}
			catch(InvalidRegKeyException)
			{
				if(createIfNotExists)
					Create();
				else
					throw;
			}
		}
		
		public void Close()
		{
			// Failures are logged at debug level and swallowed; in that case key keeps the old
			// handle.
			try
			{
				if(key != null)
				{
					key.Close();
					key = null;
				}
			}
			catch ( Exception x) 
			{
				// somehow we can't close it, but this is not a problem to touch
				// so we catch it and ignore it
				log.Debug(string.Format("Exception while closing {0} of {1}. "+
								        "Ignoring...",key.ToString(),Basekey2String()),x);
			}
		}
		/// <summary>
		/// On IOException the key is reopened and the call retried once, and a second failure
		/// propagates. The same pattern recurs in the accessors below.
		/// </summary>
		public RegistryValueKind GetValueKind(string name) {
			try {
				Open();
				return key.GetValueKind(name);
			}
			catch(System.Security.SecurityException ex) { // does not extend IOException!
				string msg = GetSecurityErrorMsg("read", true);
				throw new UnrecoverableFailureException(msg, ex);
			}
			catch(System.IO.IOException) {
				Reopen();
				return key.GetValueKind(name);
			}
		}
		/// <summary>
		/// Returns null when the value does not exist.
		/// </summary>
		public object GetValue(string name) {
			try {
				Open();
				return key.GetValue(name);
			}
			catch(System.IO.IOException) {
				Reopen();
				return key.GetValue(name);
			}
		}

		public void SetValue(string name, object value, RegistryValueKind kind) {
			Open();

			// Null means delete, so a later GetValue on the name returns null.
			if(value == null) {
				// we delete the registry entry, because a setting is never '= null', neither is it 'empty string'
				DelValue(name);
				return;
			}

			try {
				key.SetValue(name, value, kind);
			}
			catch(System.Security.SecurityException ex) { // does not extend IOException!
				string msg = GetSecurityErrorMsg("write", true);
				throw new UnrecoverableFailureException(msg, ex);
			}
			catch (System.ArgumentException ax) { // type incompatibility
				// The value does not fit kind, so the old value is deleted and the write retried
				// once; a second mismatch becomes SettingTypeException.
				log.Warn(TypeIncompatErrorMsgSet(name,value),ax);
				log.DebugFormat("Trying to delete the value {0} and recreate it...",name);
				DelValue(name);
				try {
					key.SetValue(name, value, kind);
				}
				catch(System.Security.SecurityException ex) { // does not extend IOException!
					string msg = GetSecurityErrorMsg("write", true);
					throw new UnrecoverableFailureException(msg, ex);
				}
				catch(System.ArgumentException ax2) { // type incompatibility
					string msg = TypeIncompatErrorMsgSet(name,value);
					throw new SettingTypeException(msg,ax2);
				}
			}
			catch(System.IO.IOException) {
				// The retry after Reopen has no catch, so its exceptions reach the caller
				// unwrapped.
				Reopen();
				key.SetValue(name, value, kind);
			}
		}

		public void DelValue(string name) {
			Open();
			
			try{
				// With false, a missing value is not an error.
				key.DeleteValue(name,false);
			}
			catch(System.Security.SecurityException ex) { // does not extend IOException!
				string msg = GetSecurityErrorMsg("delete", true);
				throw new UnrecoverableFailureException(msg, ex);
			}
			catch(System.IO.IOException) {
				Reopen();
				key.DeleteValue(name);
			}
			catch(System.UnauthorizedAccessException ex) { // key was opened read-only
				// Deleting through a read-only handle, as opened for roots other than the current
				// user, ends up here.
				string msg = GetSecurityErrorMsg("delete", true);
				throw new UnrecoverableFailureException(msg, ex);
			}
		}

		/// <summary>
		/// A missing value gives null, and REG_DWORD is returned as stored. REG_SZ is parsed, so
		/// "42" gives 42, while "abc" logs a warning; any other type, or text that does not parse,
		/// throws SettingTypeException.
		/// </summary>
		public int? GetInt(string name) {
			object value = GetValue(name);
			if(value == null)
				return null;

			if(value is System.Int32)
				return (int)value;

			int? newval = null;
			if(value is string) {
				try{
					newval = int.Parse((string)value);
				}
				catch{
					log.WarnFormat("Registry entry (REG_SZ) '{0}'='{1}' is not an integer!",name,value);
					newval = null;
				}
			}

			// get here if value is no int

			if(!newval.HasValue) {
				string msg = TypeIncompatErrorMsgGet(name,value);

				throw new SettingTypeException(msg);
			}

			return newval;
		}

		public void SetInt(string name, int value) {
			// With preserveValueKind the value is written with the kind the entry already has.
			RegistryValueKind rvk = preserveValueKind ? GetValueKind(name) : RegistryValueKind.DWord;
			SetValue(name, value, rvk);
		}


		/// <summary>
		/// Any stored type is turned into text with ToString; a missing value gives null.
		/// </summary>
		public string GetString(string name) {
			object value = GetValue(name);

			if(value != null) 
				return value.ToString();
			
			//important change: do not assume every setting is not empty by default
			return null;
		}

		public void SetString(string name, string value) {
			// note: actively changing the registry type is alright here, since we mean a string,
			// meaning I don't detect an 'incompatible type' error here
			SetValue(name,value,RegistryValueKind.String);
		}

		/// <summary>
		/// Only 0 and 1 map to a bool: 2 throws SettingTypeException, and a missing value gives
		/// null.
		/// </summary>
		public bool? GetBool(string name) 
		{
			// in a registry's memory bools are stored as 0 (false) or 1 (true)
			int? value = GetInt(name);
			if(value == null)
				return null;

			switch(value) {
				case 0:
					return false;
				case 1:
					return true;
			}

			// if value is beyond 0 or 1, no bool:
			string msg = TypeIncompatErrorMsgGet(name,value);
			throw new SettingTypeException(msg);
		}
		
		/// <summary>
		/// Unlike the other overload, any non-zero number counts as true, so 2 gives true. A
		/// missing value gives bDefault, while a non-integer still throws from GetInt.
		/// </summary>
		public bool GetBool(string name,bool bDefault) 
		{
			// in a registry's memory bools are stored as 0 (false) or 1 (true)
			int? value = GetInt(name);
			if(value == null)
				return bDefault;
			return (value.Value != 0);
		}

		public void SetBool(string name, bool value) {
			SetInt(name, value ? 1 : 0);
		}

		/// <summary>
		/// A REG_MULTI_SZ is returned as stored; any other type becomes a one-element array of its
		/// text, so DWORD 5 gives {"5"}.
		/// </summary>
		public string[] GetMultiString(string name) {
			object value = GetValue(name);
			if(value != null) {
				if(value is String[])
					return (string[])value;
				
				return new string[]{value.ToString()};
			}

			//important change: do not assume every setting is not empty by default
			return null;
		}

		public void SetMultiString (string name, string[] values) {
			RegistryValueKind rvk = preserveValueKind ? GetValueKind(name) : RegistryValueKind.MultiString; 

			// With preserveValueKind, a single string written over an entry that is not a
			// multi-string keeps that entry's kind. Two or more strings, or a null array, which
			// deletes the value, take the multi-string path.
			if(rvk != RegistryValueKind.MultiString && values != null && values.Length == 1) {   // we preserve the registry's value type and set a non-multi-string entry to a single value

				SetValue(name, values[0], rvk);
			}
			else {
				SetValue(name, values, RegistryValueKind.MultiString);
			}
		}

		/// <summary>
		/// Sorted by name, as Windows lists them; Mono lists them in no order (and lower-cased).
		/// </summary>
		public string[] Subkeys {
			get {
				try {
					Open();
					return Sorted(key.GetSubKeyNames());
				}
				catch(System.IO.IOException) {
					Reopen();
					return Sorted(key.GetSubKeyNames());
				}
			}
		}

		/// <summary>
		/// Sorts the array in place, ignoring case, and returns that same array.
		/// </summary>
		private static string[] Sorted(string[] names) {
			Array.Sort(names, StringComparer.OrdinalIgnoreCase);
			return names;
		}

		public int SubkeyCount {
			get {
				try {
					Open();
					return key.SubKeyCount;
				}
				catch(System.IO.IOException) {
					Reopen();
					return key.SubKeyCount;
				}
			}
		}

		/// <summary>
		/// Compares ignoring case, since registry key names are case-insensitive, and lists all
		/// subkeys, so the cost grows with their number.
		/// </summary>
		public bool HasSubkey(string name) { // checks if there's a subkey by that name
			Open();
			foreach(string subkeyname in Subkeys) {
				if(string.Equals(subkeyname , name, StringComparison.OrdinalIgnoreCase)) // key names ignore case
					return true;
			}
			return false;
		}

		public bool DeleteSubkey(string name, bool recursive) {  // delete specific subkey
			Open();

			try {
				if(recursive) {
					try {
						key.DeleteSubKeyTree(name);
					}
					catch(System.IO.IOException) {
						Reopen();
						key.DeleteSubKeyTree(name);
					}
				}
				else {
					try {
						key.DeleteSubKey(name, false);
					}
					catch(System.IO.IOException) {
						Reopen();
						key.DeleteSubKey(name, false);
					}
				}
				return true;
			}
			catch(System.ArgumentException) {
				// DeleteSubKeyTree raises this for a missing subkey, which gives false. The
				// non-recursive call passes false and returns true even when the subkey is
				// missing.
				return false;
			}
		}

		public bool DeleteSubkey(string name) {  // this is an overload, recursion is default
			return DeleteSubkey(name, true);
		}

		/// <summary>
		/// Reads key without calling Open, so a key must already be open. Returns false when there
		/// are no subkeys, and otherwise true only if every deletion succeeded.
		/// </summary>
		public bool DeleteAllSubkeys() { // recursively delete all subkeys of this subkey
			if(key.SubKeyCount > 0) {
				bool retval = true;
				string[] subs = Subkeys;
				foreach(string subkey in subs) {
					retval &= DeleteSubkey(subkey);
				}
				return retval;
			}
			return false;
		}

		/// <summary>
		/// The handle used for creation is closed. The returned frontend opens basePath\name under
		/// the same root with the same preserveValueKind, but does not create missing keys. A null
		/// from CreateSubKey gives null.
		/// </summary>
		public RegistryFrontend CreateSubkey(string name) {  // create non-default subkey that can be of other RegistryValueKinds, then returns RegistryFrontend
			Open();
			RegistryKey newkey = key.CreateSubKey(name);
			if(newkey == null) return null;
			newkey.Close();
			return new RegistryFrontend(baseKey,
										basePath + @"\" + name,
										preserveValueKind);
		}
	}

	/// <summary>
	/// Adds commit policy flags and one commit method per setting type; each writes a setting only
	/// when the policy allows it.
	/// </summary>
	public class Registry4Settings : RegistryFrontend  {
		private bool onlyAltered = false;
		private bool defaults = true;

		public Registry4Settings(RegistryKey basekey, string basepath, bool preserveValueKind, bool createIfNotExists)
			: base( basekey,  basepath,  preserveValueKind,  createIfNotExists){ ; }

		
		public bool CommitOnlyAltered {
			get { return this.onlyAltered; }
			set // can be accessed outside
			{ this.onlyAltered = value; }
		}
		
		
		public bool CommitDefaultValues {
			get { return this.defaults; }
			set // can be accessed outside
			{ this.defaults = value; }
		}

		/// <summary>
		/// Copies only the two commit flags, not the registry path.
		/// </summary>
		public void BasedOn(Registry4Settings src) {
			this.onlyAltered = src.onlyAltered;
			this.defaults = src.defaults;
		}
		
		/// <summary>
		/// Both flags must permit the write. With CommitOnlyAltered true an unaltered setting is
		/// skipped, and with CommitDefaultValues false a setting still at its default is skipped.
		/// </summary>
		public bool ShallCommit(IBaseSetting setting) {
			return 
				(!onlyAltered || setting.WasAltered) &&
				(defaults || !setting.IsDefault());
		}

		/// <summary>
		/// Clears the altered mark whether or not the setting was written.
		/// </summary>
		public void Postprocessing(IBaseSetting setting) {
			setting.WasAltered = false;
		}
		
		public void CommitSetting(string name, BaseSetting<int> setting) {
			if(ShallCommit(setting))
				SetInt(name, setting.Value);
			Postprocessing(setting);
		}

		public void CommitSetting(string name, BaseSetting<bool> setting) {
			if(ShallCommit(setting))
				SetBool(name, setting.Value);
			Postprocessing(setting);
		}
		
		public void CommitSetting(string name, BaseSetting<string> setting) {
			if(ShallCommit(setting))
				SetString(name, setting.Value);
			Postprocessing(setting);
		}

		public void CommitSetting(string name, BaseSetting<String[]> setting) {
			if(ShallCommit(setting))
				SetMultiString(name, setting.Value);
			Postprocessing(setting);
		}
	}

} // namespace FendeLio.Settings
