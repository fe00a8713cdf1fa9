namespace FendeLio.AddinComm.Messages
{
	/// [Called via Client]:
	/// Notifies the Server about a "pause status" change. Depending on the ActivationState the
	/// server can change its mouse icon (thus notifying the user that the addin is paused).
	public class ACNotifyServer_ActivationStatusChanged : FendeLio.AddinComm.ACVoidMessage
	{
		/// <summary>
		/// The state is fixed when the message is built.
		/// </summary>
		public readonly FendeLioAppState NewState;
		public ACNotifyServer_ActivationStatusChanged(FendeLioAppState newState)
		{
			this.NewState = newState;
		}
		
		public override void Run() 
		{ 
			// The server call is NotifyServer_ActivationStateChanged; the state is set to
			// COMPLETED only if it returns.
			AddinCommConfig.CmdsObj.NotifyServer_ActivationStateChanged(NewState);
			SetState(ACMessageState.COMPLETED);
		}
	}
}
