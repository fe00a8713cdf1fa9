namespace FendeLio.AddinComm.Messages
{
	/// [Called via Server]:
	/// Notify all addins that a menu item was clicked. Note that the
	/// \ref FirstMatch entry won't be called with this notification.
	public class ACNotifyAll_MenuItemClicked : FendeLio.AddinComm.ACVoidMessage
	{
		/// <summary>
		/// Set once at construction; Value is null when the one-argument constructor is used.
		/// </summary>
		public readonly ERMenuEntry Entry;
		public readonly object Value;
		
		public ACNotifyAll_MenuItemClicked(ERMenuEntry entry, object value)
		{
			this.Entry = entry;
			this.Value = value;
		}
		
		public ACNotifyAll_MenuItemClicked(ERMenuEntry entry) : this(entry, null) { }
		
		public override void Run() 
		{ 
			// The message marks itself COMPLETED only if the call returns; an exception leaves the
			// state for ProcessMessageInternal to set FAILED.
			AddinCommConfig.CmdsObj.NotifyAll_MenuItemClicked(Entry, Value);
			SetState(ACMessageState.COMPLETED);
		}
	}
}
