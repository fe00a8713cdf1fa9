using System.Collections.Generic;

namespace FendeLio.AddinComm.Messages
{
	/// [Called via Server]:
	/// Notifies all addins that a status item has been added or removed.
	///
	/// This message is NOT called from a single plugin. Use \ref FirstMatch::PluginActiveStatusChanged to be notified
	/// of FirstMatch internal modifications on the list of statuses.
	public class ACNotifyAll_StatusItemsModified : FendeLio.AddinComm.ACVoidMessage
	{
		/// <summary>
		/// May be null when created with the parameterless constructor; null is passed through
		/// unchanged.
		/// </summary>
		private ICollection<object[]> statuses;
		public ACNotifyAll_StatusItemsModified(ICollection<object[]> statuses)
		{
			this.statuses = statuses;
		}
		public ACNotifyAll_StatusItemsModified()
		{
			this.statuses = null;
		}

		public override void Run()
		{ 
			// Completed only after the call returns.
			AddinCommConfig.CmdsObj.NotifyAll_StatusItemsModified(statuses);
			SetState(ACMessageState.COMPLETED);
		}
	}
}
