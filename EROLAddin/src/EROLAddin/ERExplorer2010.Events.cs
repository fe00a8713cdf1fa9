using Microsoft.Office.Interop.Outlook;

namespace EROLAddin
{
	/// <summary>An Outlook 2010+ explorer: its events tell when it is first visible and when it closes (the rest is in ERExplorer2010.cs).</summary>
	internal partial class ERExplorer2010
	{
		/// <param name="bVisible">the explorer is known to be shown already: no waiting for it</param>
		public ERExplorer2010(Explorer explorer, bool bVisible)
		{
			m_oExplorer = explorer;
			ExplorerEvents_Event events = (ExplorerEvents_Event)explorer;
			events.Close += m_fnOnClose = OnClose;
			events.Activate += m_fnOnActivate = OnActivate;
			events.FolderSwitch += m_fnOnFolderSwitch = OnFolderSwitch;
			events.SelectionChange += m_fnOnSelectionChange = OnSelectionChange;
			m_eWaitVisible = bVisible ? EWaitVisible.Done : EWaitVisible.Waiting;
		}
	}
}
