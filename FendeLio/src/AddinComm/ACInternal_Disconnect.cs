/*
 * Queued command that runs the manager's disconnect, optionally notifying the peer, and still runs
 * when the connection is not open.
 */
namespace FendeLio.AddinComm
{
	class ACInternal_Disconnect :
		ACVoidMessage
	{
		private AddinCommManager manager;
		private bool notifyPeer;

		public ACInternal_Disconnect(AddinCommManager manager, bool notifyPeer)
		{
			this.manager = manager;
			this.notifyPeer = notifyPeer;
		}

		public override void Run()
		{
			manager.ACInternal_DoDisconnect(notifyPeer);
			// Lowers the manager's next sleep to 3000 ms if it was longer.
			Feedback_SleepTime = 3000;
			SetState(ACMessageState.COMPLETED);
		}

		public override bool NeedsOpenConnection()
		{
			return false;
		}
	}
}
