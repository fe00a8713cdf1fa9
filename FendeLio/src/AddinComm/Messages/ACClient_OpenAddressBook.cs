/*
 * Result command that calls Client_OpenAddressBook with a title, a multi-select flag and three
 * labels, stores the return value as its result, and reports itself as asynchronous.
 */
namespace FendeLio.AddinComm.Messages
{
	public class ACClient_OpenAddressBook : ACResultMessage
	{
		private string title;
		private bool multiSelect;
		/// <summary>
		/// The labels stay empty, not null, when the two-argument constructor is used.
		/// </summary>
		private string toLabel = string.Empty;
		private string ccLabel = string.Empty;
		private string bccLabel = string.Empty;

		public ACClient_OpenAddressBook(string title, bool multiSelect)
		{
			this.title = title;
			this.multiSelect = multiSelect;
		}

		public ACClient_OpenAddressBook(string title, bool multiSelect, string toLabel, string ccLabel, string bccLabel) :
			this(title, multiSelect)
		{
			this.toLabel = toLabel;
			this.ccLabel = ccLabel;
			this.bccLabel = bccLabel;
		}

		public override void Run()
		{
			SetResult(AddinCommConfig.CmdsObj.Client_OpenAddressBook(title, multiSelect, toLabel, ccLabel, bccLabel));
		}

		public override bool RunAsynchroniously()
		{
			return true;
		}
	}
}
