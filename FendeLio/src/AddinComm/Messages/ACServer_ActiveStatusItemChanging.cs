using System;

namespace FendeLio.AddinComm.Messages
{
	/// [Called via Server]: Used to notify the server about a status entry that is about to be toggled (but was not completed yet).
	public class ACServer_ActiveStatusItemChanging : FendeLio.AddinComm.ACVoidMessage
	{
		public readonly String Name;
		public readonly bool CurrentlyChecked;

		/// <summary>
		/// CurrentlyChecked is the state before the toggle, since the change has not happened yet.
		/// </summary>
		public ACServer_ActiveStatusItemChanging(String Name, bool CurrentlyChecked)
		{
			this.Name = Name;
			this.CurrentlyChecked = CurrentlyChecked;
		}
		public override void Run() 
		{ 
			// Completed only if the server call returns without throwing.
			AddinCommConfig.CmdsObj.Server_ActiveStatusItemChanging(Name, CurrentlyChecked);
			SetState(ACMessageState.COMPLETED);
		}		
	}
}
