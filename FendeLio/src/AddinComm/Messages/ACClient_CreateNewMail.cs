/*
 * Queued command that passes recipient, subject, body and attachments to Client_CreateNewMail,
 * sending the action as its integer value. Attachments are two parallel arrays of names and bytes.
 */
using System;

namespace FendeLio.AddinComm.Messages
{
	public class ACClient_CreateNewMail : ACVoidMessage
	{
		public readonly string To;
		public readonly string Subject;
		public readonly string[] AttachNames;
		public readonly byte[][] AttachData;
		public readonly string Body;
		public Actions Action;

		/// <summary>
		/// Aliases share values, so only 0 to 3 are sent; for example, Send and SaveToSentItem both
		/// go out as 2.
		/// </summary>
		public enum Actions
		{
			TestCmdMailOpen,
			SaveToInbox,
			SaveToSentItem,
			BackupSettings,

			// The tray program's and the add-in's spellings; SaveMail | Send = BackupSettings.
			None = TestCmdMailOpen,
			SaveMail = SaveToInbox,
			Send = SaveToSentItem,
			Open = TestCmdMailOpen,
			Backup = BackupSettings,
		}

		public ACClient_CreateNewMail(string to, string subject, string body, string[] attachnames, byte[][] attachdata, Actions action)
		{
			this.To = to;
			this.Subject = subject;
			this.Body = body;
			this.AttachNames = attachnames;
			this.AttachData = attachdata;
			this.Action = action;
		}

		public ACClient_CreateNewMail(string to, string subject, string body, string attachname, byte[] attachdata, Actions action) :
			this(to, subject, body, (string[])null, (byte[][])null, action)
		{
			// Replaces the chained constructor's nulls with one-element arrays, even when the name
			// or data is null.
			AttachNames = new string[] { attachname };
			AttachData = new byte[][] { attachdata };
		}

		/// <summary>
		/// Both attachment arrays stay null here.
		/// </summary>
		public ACClient_CreateNewMail(string to, string subject, string body, Actions action) :
			this(to, subject, body, (string[])null, (byte[][])null, action)
		{
		}

		public override void Run()
		{
			AddinCommConfig.CmdsObj.Client_CreateNewMail(To, Subject, Body, AttachNames, AttachData, (int)Action);
			SetState(ACMessageState.COMPLETED);
		}
	}
}
