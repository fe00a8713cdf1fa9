using System;
using System.Collections.Generic;

using FendeLio.Templates;

namespace FendeLio.AddinComm.Messages
{
	/// [Called via Client]
	/// Request the server to send us a list of default templates (not the user
	/// stored templates). The call has to make sure that subjects and bodies are
	/// available (meaning that the subject/body has to be loaded from the resource
	/// file if it is missing from the template list).
	public class ACServer_GetDefaultTemplates : ACResultMessage
	{
		public ACServer_GetDefaultTemplates() { }
		/// <summary>
		/// Result is stored as returned; its type is set by the server call.
		/// </summary>
		public override void Run() { SetResult(AddinCommConfig.CmdsObj.Server_GetDefaultTemplates()); }
	}
	
	/// [Called via Client]
	/// Request the server to send us a full list of templates. Default templates themselves will
	/// not be included in this list by default, unless the template was overridden
	/// by the user. This means that the caller has to check if all default templates exist
	/// and if that is the case use \ref ACServer_GetDefaultTemplates to get the subjects of
	/// the default templates (which isn't stored as separate templates) - or/and call
	/// the \ref Client_GetTemplateSubjectAndMessage if we want the full subject/body message.
	public class ACServer_GetTemplates : ACResultMessage
	{
		public ACServer_GetTemplates() { }
		public override void Run() { SetResult(AddinCommConfig.CmdsObj.Server_GetTemplates()); }
	}

	/// [Called via Client]
	/// Sends templates to the server, optionally replacing the ones it already has.
	public class ACServer_SetTemplates : FendeLio.AddinComm.ACVoidMessage
	{
		/// <summary>
		/// Each entry is a template storage array.
		/// </summary>
		public readonly System.Collections.Generic.ICollection<object[]> Templates;
		public readonly bool Replace;
		
		public ACServer_SetTemplates(System.Collections.Generic.ICollection<object[]> templates, bool replace)
		{
			this.Templates = templates;
			this.Replace = replace;
		}

		/// <summary>
		/// Uses the whole store's template storages.
		/// </summary>
		public ACServer_SetTemplates(TemplateStore templates, bool replace) : this(templates.GetTemplatesStorage(), replace) { }

		public ACServer_SetTemplates(Template template)
		{
			// A single template is always sent with Replace false, so existing templates are kept.
			this.Templates = new object[][] { template.CommonStorage };
			this.Replace = false;
		}
		
		public override void Run()
		{ 
			AddinCommConfig.CmdsObj.Server_SetTemplates(this.Templates, Replace);
			SetState(ACMessageState.COMPLETED);
		}
	}

	/// [Called via Client]
	/// Used to open a template via the server. Note that the template needs to be opened
	/// at client side, but it does the job of linking the template to the UI and also
	/// refreshing the message window to be able to display the newly opened template.
	public class ACAll_OpenTemplate : ACResultMessage
	{
		object [] template;
		bool temporary;
		string error;
		public ACAll_OpenTemplate(Template template, bool temporary) 
		{ 
			this.template = template.CommonStorage;
			this.temporary = temporary;
		}
		public ACAll_OpenTemplate(string name, bool temporary)
		{
			// By name only: a one-slot array whose slot 0 is the name, the same slot the name is
			// assumed to occupy in a full template storage.
			this.template = new object[1];
			this.template[0] = name;
			this.temporary = temporary;
		}

		/// <summary>
		/// error is filled by the call as an out value; read it through OutError after Run.
		/// </summary>
		public override void Run() { SetResult(AddinCommConfig.CmdsObj.All_OpenTemplate(template, temporary, out error)); }
		public string OutError { get { return error; } }
	}
	
	/// [Called via Client]
	/// Retrieves the subject, body, EntryID and StoreID of a template.
	public class ACClient_GetTemplateSubjectAndBodyAndID : ACResultMessage
	{
		object [] template;
		bool temporary;
		public ACClient_GetTemplateSubjectAndBodyAndID(Template template, bool temporary) 
		{ 
			this.template = template.CommonStorage;
			this.temporary = temporary;
		}
		public ACClient_GetTemplateSubjectAndBodyAndID(string name, bool temporary)
		{
			// Same name-only form as ACAll_OpenTemplate.
			this.template = new object[1];
			this.template[0] = name;
			this.temporary = temporary;
		}

		public override void Run() { SetResult(AddinCommConfig.CmdsObj.Client_GetTemplateSubjectAndBodyAndID(template, temporary)); }
		public string ResultSubject { get { return ResultListItem(0); } }
		public string ResultBody { get { return ResultListItem(1); } }
		public string ResultEntryID { get { return ResultListItem(2); } }
		public string ResultStoreID { get { return ResultListItem(3); } }
		/// <summary>
		/// Result must be a list of strings in the order subject, body, EntryID, StoreID; a missing
		/// result or too short a list yields "".
		/// </summary>
		private string ResultListItem(int i)
		{
			System.Collections.Generic.IList<string> lst =  Result as System.Collections.Generic.IList<string>;
			if (lst == null) return "";
			if (lst.Count <= i) return "";
			
			return lst[i];
		}
	}

	/// [Called via Client]
	/// Fetch the primary profile name from outlook's registry
	public class ACClient_GetOutlookProfileName : ACResultMessage
	{
		public ACClient_GetOutlookProfileName() { }
		public override void Run() { SetResult(AddinCommConfig.CmdsObj.Client_GetOutlookProfileName()); }
		/// <summary>
		/// Null if the result is not a string.
		/// </summary>
		public string OutlookProfileName { get { return Result as string; } }
	}
	
	/// [Called via Client]
	/// Opens the template folder in windows explorer (from within the client process)
	public class ACAll_OpenTemplateFolder : ACResultMessage
	{
		public ACAll_OpenTemplateFolder() { }
		public override void Run() 
		{
			try 
			{
				// Errors are swallowed so the message still completes with a null result.
				AddinCommConfig.CmdsObj.All_OpenTemplateFolder();
			} 
			catch {}
			SetResult(null);
		}
	}
	
	/// [Called via Server]
	/// Tells the server to drop all clients
	public class ACServerLocal_TerminateAllClients : ACVoidMessage
	{
		public ACServerLocal_TerminateAllClients() { }
		public override void Run()
		{ 
			AddinCommConfig.CmdsObj.Server_TerminateAllClients();
			SetState(ACMessageState.COMPLETED);
		}		
	}
	
	/// [Called via AddinCommManager]
	/// Just call this event to signal the connection manager that we need to keep the server running. The called
	/// function performs a lifetime change action. Since this event is a synchronous event it will allow our
	/// caller to temporary suspend until the response from the server comes back. Since the server may be suspended
	/// at times, allow a greater wait-before-timeout setting by calling the \ref ACMessage.WaitForCompletion from
	/// the outside (this event allows a 4000ms wait time).
	public class ACInternal_TestConnection : ACVoidMessage
	{
		/// <summary>
		/// Allows 4000 ms rather than the default 3000.
		/// </summary>
		public ACInternal_TestConnection() : base(4000) { }
		public override void Run() 
		{ 
			// Only sets feedback; the manager carries out the actual connection test.
			Feedback_TestConnection = true; 
			SetState(ACMessageState.COMPLETED);
		}		
	}
}
