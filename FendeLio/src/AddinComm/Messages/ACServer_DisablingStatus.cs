namespace FendeLio.AddinComm.Messages
{
	/// [Called via Server]: Notifies the server that an entry has been disabled
	public class ACServer_DisablingStatus : FendeLio.AddinComm.ACVoidMessage
	{
		public ACServer_DisablingStatus() {}
		/// <summary>
		/// Carries no data; completion is set only after the call returns.
		/// </summary>
		public override void Run() 
		{ 
			AddinCommConfig.CmdsObj.Server_DisablingStatus();
			SetState(ACMessageState.COMPLETED);
		}		
	}
}
