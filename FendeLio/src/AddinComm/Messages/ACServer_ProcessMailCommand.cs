/*
 * Result command that passes one command string to Server_ProcessMailCommand and stores the
 * returned value.
 */
namespace FendeLio.AddinComm.Messages
{
	public class ACServer_ProcessMailCommand : ACResultMessage
	{
		private string command;

		public ACServer_ProcessMailCommand(string command)
		{
			this.command = command;
		}

		public override void Run()
		{
			SetResult(AddinCommConfig.CmdsObj.Server_ProcessMailCommand(command));
		}
	}
}
