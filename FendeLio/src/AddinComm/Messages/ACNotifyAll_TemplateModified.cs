using FendeLio.Templates;

namespace FendeLio.AddinComm.Messages
{
	/// [Called via Server]:
	/// Notifies all addins that the given template has changed. This message is only
	/// called after the template has been successfully changed (at client side).
	///
	/// This message is NOT called from a single plugin. Use \ref FirstMatch::PluginActiveStatusChanged to be notified
	/// of FirstMatch's internal template modification on the template list.
	public class ACNotifyAll_TemplateModified : ACVoidMessage
	{
		public readonly string Name;
		/// <summary>
		/// Holds the template's storage array itself, not a copy.
		/// </summary>
		public readonly object [] Template;

		public ACNotifyAll_TemplateModified(string name, object[] template)
		{
			this.Name = name;
			this.Template = template;
		}

		public ACNotifyAll_TemplateModified(string name, Template template)
		{
			this.Name = name;
			// Throws NullReferenceException if template is null.
			this.Template = template.CommonStorage;
		}
		
		public override void Run()
		{ 
			AddinCommConfig.CmdsObj.NotifyAll_TemplateModified(this.Name, this.Template);
			SetState(ACMessageState.COMPLETED);
		}
	}
}
