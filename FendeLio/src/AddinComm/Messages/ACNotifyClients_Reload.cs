using FendeLio.Statuses;

namespace FendeLio.AddinComm.Messages
{
	/// [Called via Server]:
	/// Notifies all clients that the server was restarted due to deserialization of templates,
	/// statuses or a settings change (from extern by the user).
	/// 
	/// This message is NOT called from a single plugin.
	public class ACNotifyClients_Reload : FendeLio.AddinComm.ACVoidMessage
	{
		/// <summary>
		/// Carries no data; it only triggers the reload on the clients.
		/// </summary>
		public ACNotifyClients_Reload() { }

		public override void Run()
		{
			// Completed only after the clients have been told.
			AddinCommConfig.CmdsObj.NotifyClients_Reload();
			SetState(ACMessageState.COMPLETED);
		}
	}
}
