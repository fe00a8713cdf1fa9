using System;

namespace FendeLio.AddinComm.Messages
{
	public class ACClient_GetMailInfo : ACResultMessage
	{
		public string To;
		public string Subject;
		public string Body;
		public Actions Action;

		public enum Actions
		{
			RestoreSettings,
			ShowNativeFileSaveDialog = RestoreSettings,
			Restore = RestoreSettings,
		}

		public ACClient_GetMailInfo(Actions action, string to, string subject, string body)
		{
			this.To = to;
			this.Subject = subject;
			this.Body = body;
			this.Action = action;
		}

		public override void Run()
		{
			// To, Subject and Body are passed by ref and overwritten with what the peer returns.
			// The result is the backup's bytes (null on error, the reason then in Body).
			byte[] data = AddinCommConfig.CmdsObj.Client_GetMailInfo((int)(this.Action), ref this.To, ref this.Subject, ref this.Body);
			SetResult(data);
		}
	}
}
