/*
 * Names menu modes, each a distinct power of two, None included.
 */
using System.Windows.Forms;
using Outlook2003;

namespace EROLAddin.Gui
{
    internal enum ERExplorerMenuMode { None = 1, Normal = 2, LaunchERService = 4, HelpAbout = 8, Help = 16 }
}
