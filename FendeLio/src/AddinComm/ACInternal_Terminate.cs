/*
 * Performs the inherited disconnect operation, then raises the Feedback_Terminate flag.
 */
using System.Runtime.Remoting;

namespace FendeLio.AddinComm
{
	internal class ACInternal_Terminate : ACInternal_Disconnect
	{
		#region Constructors

		public ACInternal_Terminate(AddinCommManager manager, bool notifyPeer)
			: base(manager, notifyPeer)
		{
			// empty
		}

		#endregion

		public override void Run()
		{
			base.Run();
			// Set only after the base disconnect returns, so it stays unset if base.Run throws.
			Feedback_Terminate = true;
		}
	}
}
