/*
 * Queued command that relays Client_CalendarFoldersModified to the commands object, then
 * completes.
 */
using FendeLio.Logging;

namespace FendeLio.AddinComm.Messages
{
	public class ACClient_CalendarFoldersModified : ACVoidMessage
	{
		public override void Run()
		{
			AddinCommConfig.CmdsObj.Client_CalendarFoldersModified();
			SetState(ACMessageState.COMPLETED);
		}
	}
}
