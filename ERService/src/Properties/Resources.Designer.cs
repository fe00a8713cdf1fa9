using System.Drawing;

namespace ERService.Properties {
    /// <summary>
    ///   ERService's images (Properties/Resources.resx), looked up by name.
    /// </summary>
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null))
                    resourceMan = new global::System.Resources.ResourceManager("ERService.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static Bitmap AddressBook { get { return (Bitmap)ResourceManager.GetObject("AddressBook"); } }
        internal static Bitmap AddressBook_Disabled { get { return (Bitmap)ResourceManager.GetObject("AddressBook_Disabled"); } }
        internal static Bitmap AutoFwdWizard_BackGradient { get { return (Bitmap)ResourceManager.GetObject("AutoFwdWizard_BackGradient"); } }
        internal static Bitmap Autofwd_Attachment_Icon { get { return (Bitmap)ResourceManager.GetObject("Autofwd_Attachment_Icon"); } }
        internal static Bitmap Autofwd_Enable_Icon { get { return (Bitmap)ResourceManager.GetObject("Autofwd_Enable_Icon"); } }
        internal static Icon icoScheduleConflict { get { return (Icon)ResourceManager.GetObject("icoScheduleConflict"); } }
        internal static Icon icoScheduleDone { get { return (Icon)ResourceManager.GetObject("icoScheduleDone"); } }
        internal static Icon icoScheduleFullConflict { get { return (Icon)ResourceManager.GetObject("icoScheduleFullConflict"); } }
        internal static Icon icoScheduleOK { get { return (Icon)ResourceManager.GetObject("icoScheduleOK"); } }
        internal static Bitmap testicon { get { return (Bitmap)ResourceManager.GetObject("testicon"); } }
    }
}
