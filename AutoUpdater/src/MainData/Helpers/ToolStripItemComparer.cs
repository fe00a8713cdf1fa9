using System;
using System.Collections;
using System.Windows.Forms;

namespace MainData.Helpers
{
    /// <summary>
    /// Orders menu items alphabetically by their text.
    /// </summary>
    public class ToolStripItemComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            return String.Compare(((ToolStripItem)x).Text, ((ToolStripItem)y).Text, StringComparison.CurrentCulture);
        }
    }
}
