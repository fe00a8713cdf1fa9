using Microsoft.Office.Interop.Outlook;
using FendeLio;

namespace EROLAddin
{
	/// <summary>Watching the calendars while the provider runs (the rest is in CalendarStatusProvider.cs).</summary>
	partial class CalendarStatusProvider
	{
		/// <summary>Opens each calendar's items and refreshes the status when an appointment is added, changed or removed.</summary>
		private void AttachFolders()
		{
			if (m_handlerAdd == null) m_handlerAdd = OnItemAdd;
			if (m_handlerChange == null) m_handlerChange = OnItemChange;
			if (m_handlerRemove == null) m_handlerRemove = OnItemRemove;
			foreach (CalendarFolder f in m_lstFolder)
			{
				if (f.bHandlersAttached)
					continue;
				try
				{
					if (f.oFolder == null) f.oFolder = AddinApp.Instance.OSession.GetFolderFromID(f.EntryID, f.StoreID);
					if (f.oItems == null) f.oItems = f.oFolder.Items;
					f.oItems.ItemAdd += m_handlerAdd;
					f.oItems.ItemChange += m_handlerChange;
					f.oItems.ItemRemove += m_handlerRemove;
					f.bHandlersAttached = true;
				}
				catch (System.Exception e)
				{
					m_log.Warn("Exception while attaching events to Calendar: " + e.Message, e);
				}
			}
		}
	}
}
