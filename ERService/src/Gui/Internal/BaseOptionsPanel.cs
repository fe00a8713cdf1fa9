/*
 * Base panel for options pages that reports changes through OptionsModifiedEvent. Modified
 * changes, and the event fires, only once IsLoaded is set.
 */
using System.Windows.Forms;

namespace ERService.Gui.Internal
{
	public delegate void OptionsModifiedDelegate(BaseOptionsPanel optionPanel, bool modified);
    
	public class BaseOptionsPanel : UserControl
	{
		public event OptionsModifiedDelegate OptionsModifiedEvent;

		bool modified;
		bool isLoaded;

		public BaseOptionsPanel()
		{
		}

		public bool Modified
		{
			get { return modified; }
			set
			{
				if (IsLoaded && value != modified)
				{
					modified = value;
					if (OptionsModifiedEvent != null)
						OptionsModifiedEvent(this, modified);
				}
			}
		}

		public bool IsLoaded
		{
			get { return isLoaded; }
			set
			{
				isLoaded = value;
				if (value)
				{
					// Forcing true first makes the following false a real change, so the event
					// fires with false on each load.
					modified = true;
					this.Modified = false;
				}
			}
		}

		public virtual int CountChanges()
		{
			return 0;
		}

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // BaseOptionsPanel
            // 
            this.Name = "BaseOptionsPanel";
            this.ResumeLayout(false);

        }
    }
}
