/*
 * Queued command that calls All_ResetStandardTemplates on the commands object, then completes.
 */
namespace FendeLio.AddinComm.Messages
{
	public class ACAll_ResetStandardTemplates : ACVoidMessage
	{
		public ACAll_ResetStandardTemplates()
		{
		}

		public override void Run()
		{
			AddinCommConfig.CmdsObj.All_ResetStandardTemplates();
			SetState(ACMessageState.COMPLETED);
		}
	}
}
