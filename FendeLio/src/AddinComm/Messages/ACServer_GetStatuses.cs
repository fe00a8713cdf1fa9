namespace FendeLio.AddinComm.Messages
{
	/// [Called via Client]: Get the server's list of current statuses
	public class ACServer_GetStatuses : FendeLio.AddinComm.ACResultMessage
	{
		public ACServer_GetStatuses() { }
		
		public override void Run() {
			// The result is stored as returned, with no checks.
			this.SetResult(AddinCommConfig.CmdsObj.Server_GetStatuses());
		}
	}
}
