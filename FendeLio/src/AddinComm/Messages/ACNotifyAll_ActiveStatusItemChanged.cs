using System;

namespace FendeLio.AddinComm.Messages
{
	/// Notify all addins that the status of a certain status name has changed.
	///
	/// This is an addin-only message.
	public class ACNotifyAll_ActiveStatusItemChanged : FendeLio.AddinComm.ACVoidMessage
	{
		public readonly String Name;		
		public readonly String OwnerName;
		public readonly String RootOwnerName;
		public readonly string GuiLabel;
		public readonly string GuiTooltip;
		
		/// Who triggered this event by setting an active status?
		public FendeLio.Statuses.ESetStatusBy SetBy;
		public String DebugInfo;
		
		/// <summary>
		/// Missing owner and GUI texts are passed on as null.
		/// </summary>
		public ACNotifyAll_ActiveStatusItemChanged(String Name) : this(Name, null, null, null, null) { }
		public ACNotifyAll_ActiveStatusItemChanged(String Name, String OwnerName) : this(Name, OwnerName, null, null, null) { }
		public ACNotifyAll_ActiveStatusItemChanged(String Name, String OwnerName, String RootOwnerName, String GuiLabel, String GuiTooltip)
		{
			this.Name = Name;
			this.OwnerName = OwnerName;
			this.RootOwnerName = RootOwnerName;
			this.GuiLabel = GuiLabel;
			this.GuiTooltip = GuiTooltip;
			this.SetBy = FendeLio.Statuses.ESetStatusBy.Unknown;
			this.DebugInfo = null;
		}
		
		/// Call this function to set the extended information
		/// at runtime. Can be chained in code (x = a.SetInfo(...).SetInfo(...);)
		public ACNotifyAll_ActiveStatusItemChanged SetInfo(FendeLio.Statuses.ESetStatusBy nSetBy)
		{
			this.SetBy = nSetBy;
			return this;
		}
		public ACNotifyAll_ActiveStatusItemChanged SetInfo(FendeLio.Statuses.ESetStatusBy nSetBy, String sDebugInfo)
		{
			this.SetBy = nSetBy;
			this.DebugInfo = sDebugInfo;
			return this;
		}
		
		public override void Run() 
		{ 
			// All seven values go to the call; DebugInfo may still be null.
			AddinCommConfig.CmdsObj.NotifyAll_ActiveStatusItemChanged(Name, OwnerName, RootOwnerName, GuiLabel, GuiTooltip, SetBy, DebugInfo); 
			SetState(ACMessageState.COMPLETED);
		}		
	}
}
