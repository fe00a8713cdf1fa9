namespace FendeLio.AddinComm.Messages
{
	/// [Called via Client]: Get the server's current settings
	public class ACServer_GetSettings : FendeLio.AddinComm.ACResultMessage
	{
		public ACServer_GetSettings() { }
		
		public override void Run() {
			// The result is stored as returned, with no checks.
			this.SetResult(AddinCommConfig.CmdsObj.Server_GetSettings());
		}
	}
}
