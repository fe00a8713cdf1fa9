using System.Drawing;

namespace FendeLio.Properties {
    /// <summary>
    ///   The core's images and icons (Properties/Resources.resx), looked up by name.
    /// </summary>
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null))
                    resourceMan = new global::System.Resources.ResourceManager("FendeLio.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static Bitmap AddRemStatus_face_16x16 { get { return (Bitmap)ResourceManager.GetObject("AddRemStatus_face_16x16", resourceCulture); } }
        internal static Icon AddRemStatus_icon_16x16 { get { return (Icon)ResourceManager.GetObject("AddRemStatus_icon_16x16", resourceCulture); } }
        internal static Bitmap AddRemStatus_mask_16x16 { get { return (Bitmap)ResourceManager.GetObject("AddRemStatus_mask_16x16", resourceCulture); } }
        internal static Bitmap EditSchedules_face_16x16 { get { return (Bitmap)ResourceManager.GetObject("EditSchedules_face_16x16", resourceCulture); } }
        internal static Icon EditSchedules_icon_16x16 { get { return (Icon)ResourceManager.GetObject("EditSchedules_icon_16x16", resourceCulture); } }
        internal static Bitmap EditSchedules_mask_16x16 { get { return (Bitmap)ResourceManager.GetObject("EditSchedules_mask_16x16", resourceCulture); } }
        internal static Bitmap EmailResponder_face_16x16 { get { return (Bitmap)ResourceManager.GetObject("EmailResponder_face_16x16", resourceCulture); } }
        internal static Icon EmailResponder_icon_16x16 { get { return (Icon)ResourceManager.GetObject("EmailResponder_icon_16x16", resourceCulture); } }
        internal static Bitmap EmailResponder_mask_16x16 { get { return (Bitmap)ResourceManager.GetObject("EmailResponder_mask_16x16", resourceCulture); } }
        internal static Bitmap Filter_face_16x16 { get { return (Bitmap)ResourceManager.GetObject("Filter_face_16x16", resourceCulture); } }
        internal static Icon Filter_icon_16x16 { get { return (Icon)ResourceManager.GetObject("Filter_icon_16x16", resourceCulture); } }
        internal static Bitmap Filter_mask_16x16 { get { return (Bitmap)ResourceManager.GetObject("Filter_mask_16x16", resourceCulture); } }
        internal static Icon Icon_16 { get { return (Icon)ResourceManager.GetObject("Icon_16", resourceCulture); } }
        internal static Icon Icon_32 { get { return (Icon)ResourceManager.GetObject("Icon_32", resourceCulture); } }
        internal static Bitmap Options_face_16x16 { get { return (Bitmap)ResourceManager.GetObject("Options_face_16x16", resourceCulture); } }
        internal static Icon Options_icon_16x16 { get { return (Icon)ResourceManager.GetObject("Options_icon_16x16", resourceCulture); } }
        internal static Bitmap Options_mask_16x16 { get { return (Bitmap)ResourceManager.GetObject("Options_mask_16x16", resourceCulture); } }
        internal static Bitmap Status_Busy_Fw_face_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_Busy_Fw_face_16x16", resourceCulture); } }
        internal static Icon Status_Busy_Fw_icon_16x16 { get { return (Icon)ResourceManager.GetObject("Status_Busy_Fw_icon_16x16", resourceCulture); } }
        internal static Bitmap Status_Busy_Fw_mask_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_Busy_Fw_mask_16x16", resourceCulture); } }
        internal static Bitmap Status_Busy_face_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_Busy_face_16x16", resourceCulture); } }
        internal static Icon Status_Busy_icon_16x16 { get { return (Icon)ResourceManager.GetObject("Status_Busy_icon_16x16", resourceCulture); } }
        internal static Bitmap Status_Busy_mask_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_Busy_mask_16x16", resourceCulture); } }
        internal static Bitmap Status_Disabled_face_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_Disabled_face_16x16", resourceCulture); } }
        internal static Icon Status_Disabled_icon_16x16 { get { return (Icon)ResourceManager.GetObject("Status_Disabled_icon_16x16", resourceCulture); } }
        internal static Bitmap Status_Disabled_mask_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_Disabled_mask_16x16", resourceCulture); } }
        internal static Bitmap Status_Free_Fw_face_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_Free_Fw_face_16x16", resourceCulture); } }
        internal static Icon Status_Free_Fw_icon_16x16 { get { return (Icon)ResourceManager.GetObject("Status_Free_Fw_icon_16x16", resourceCulture); } }
        internal static Bitmap Status_Free_Fw_mask_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_Free_Fw_mask_16x16", resourceCulture); } }
        internal static Bitmap Status_Free_face_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_Free_face_16x16", resourceCulture); } }
        internal static Icon Status_Free_icon_16x16 { get { return (Icon)ResourceManager.GetObject("Status_Free_icon_16x16", resourceCulture); } }
        internal static Bitmap Status_Free_mask_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_Free_mask_16x16", resourceCulture); } }
        internal static Bitmap Status_FromCalendar_Fw_face_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_FromCalendar_Fw_face_16x16", resourceCulture); } }
        internal static Icon Status_FromCalendar_Fw_icon_16x16 { get { return (Icon)ResourceManager.GetObject("Status_FromCalendar_Fw_icon_16x16", resourceCulture); } }
        internal static Bitmap Status_FromCalendar_Fw_mask_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_FromCalendar_Fw_mask_16x16", resourceCulture); } }
        internal static Bitmap Status_FromCalendar_face_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_FromCalendar_face_16x16", resourceCulture); } }
        internal static Icon Status_FromCalendar_icon_16x16 { get { return (Icon)ResourceManager.GetObject("Status_FromCalendar_icon_16x16", resourceCulture); } }
        internal static Bitmap Status_FromCalendar_mask_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_FromCalendar_mask_16x16", resourceCulture); } }
        internal static Bitmap Status_FromSchedule_Fw_face_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_FromSchedule_Fw_face_16x16", resourceCulture); } }
        internal static Icon Status_FromSchedule_Fw_icon_16x16 { get { return (Icon)ResourceManager.GetObject("Status_FromSchedule_Fw_icon_16x16", resourceCulture); } }
        internal static Bitmap Status_FromSchedule_Fw_mask_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_FromSchedule_Fw_mask_16x16", resourceCulture); } }
        internal static Bitmap Status_FromSchedule_face_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_FromSchedule_face_16x16", resourceCulture); } }
        internal static Icon Status_FromSchedule_icon_16x16 { get { return (Icon)ResourceManager.GetObject("Status_FromSchedule_icon_16x16", resourceCulture); } }
        internal static Bitmap Status_FromSchedule_mask_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_FromSchedule_mask_16x16", resourceCulture); } }
        internal static Bitmap Status_FromSkype_Fw_face_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_FromSkype_Fw_face_16x16", resourceCulture); } }
        internal static Icon Status_FromSkype_Fw_icon_16x16 { get { return (Icon)ResourceManager.GetObject("Status_FromSkype_Fw_icon_16x16", resourceCulture); } }
        internal static Bitmap Status_FromSkype_Fw_mask_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_FromSkype_Fw_mask_16x16", resourceCulture); } }
        internal static Bitmap Status_FromSkype_face_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_FromSkype_face_16x16", resourceCulture); } }
        internal static Icon Status_FromSkype_icon_16x16 { get { return (Icon)ResourceManager.GetObject("Status_FromSkype_icon_16x16", resourceCulture); } }
        internal static Bitmap Status_FromSkype_mask_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_FromSkype_mask_16x16", resourceCulture); } }
        internal static Bitmap Status_Meeting_face_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_Meeting_face_16x16", resourceCulture); } }
        internal static Bitmap Status_Meeting_fw_face_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_Meeting_fw_face_16x16", resourceCulture); } }
        internal static Icon Status_Meeting_fw_icon_16x16 { get { return (Icon)ResourceManager.GetObject("Status_Meeting_fw_icon_16x16", resourceCulture); } }
        internal static Bitmap Status_Meeting_fw_mask_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_Meeting_fw_mask_16x16", resourceCulture); } }
        internal static Icon Status_Meeting_icon_16x16 { get { return (Icon)ResourceManager.GetObject("Status_Meeting_icon_16x16", resourceCulture); } }
        internal static Bitmap Status_Meeting_mask_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_Meeting_mask_16x16", resourceCulture); } }
        internal static Bitmap Status_OutOfOffice_Fw_face_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_OutOfOffice_Fw_face_16x16", resourceCulture); } }
        internal static Icon Status_OutOfOffice_Fw_icon_16x16 { get { return (Icon)ResourceManager.GetObject("Status_OutOfOffice_Fw_icon_16x16", resourceCulture); } }
        internal static Bitmap Status_OutOfOffice_Fw_mask_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_OutOfOffice_Fw_mask_16x16", resourceCulture); } }
        internal static Bitmap Status_OutOfOffice_face_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_OutOfOffice_face_16x16", resourceCulture); } }
        internal static Icon Status_OutOfOffice_icon_16x16 { get { return (Icon)ResourceManager.GetObject("Status_OutOfOffice_icon_16x16", resourceCulture); } }
        internal static Bitmap Status_OutOfOffice_mask_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_OutOfOffice_mask_16x16", resourceCulture); } }
        internal static Bitmap Status_OutToLunch_Fw_face_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_OutToLunch_Fw_face_16x16", resourceCulture); } }
        internal static Icon Status_OutToLunch_Fw_icon_16x16 { get { return (Icon)ResourceManager.GetObject("Status_OutToLunch_Fw_icon_16x16", resourceCulture); } }
        internal static Bitmap Status_OutToLunch_Fw_mask_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_OutToLunch_Fw_mask_16x16", resourceCulture); } }
        internal static Bitmap Status_OutToLunch_face_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_OutToLunch_face_16x16", resourceCulture); } }
        internal static Icon Status_OutToLunch_icon_16x16 { get { return (Icon)ResourceManager.GetObject("Status_OutToLunch_icon_16x16", resourceCulture); } }
        internal static Bitmap Status_OutToLunch_mask_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_OutToLunch_mask_16x16", resourceCulture); } }
        internal static Bitmap Status_Tentative_Fw_face_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_Tentative_Fw_face_16x16", resourceCulture); } }
        internal static Icon Status_Tentative_Fw_icon_16x16 { get { return (Icon)ResourceManager.GetObject("Status_Tentative_Fw_icon_16x16", resourceCulture); } }
        internal static Bitmap Status_Tentative_Fw_mask_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_Tentative_Fw_mask_16x16", resourceCulture); } }
        internal static Bitmap Status_Tentative_face_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_Tentative_face_16x16", resourceCulture); } }
        internal static Icon Status_Tentative_icon_16x16 { get { return (Icon)ResourceManager.GetObject("Status_Tentative_icon_16x16", resourceCulture); } }
        internal static Bitmap Status_Tentative_mask_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_Tentative_mask_16x16", resourceCulture); } }
        internal static Bitmap Status_UsrDef_Fw_face_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_UsrDef_Fw_face_16x16", resourceCulture); } }
        internal static Icon Status_UsrDef_Fw_icon_16x16 { get { return (Icon)ResourceManager.GetObject("Status_UsrDef_Fw_icon_16x16", resourceCulture); } }
        internal static Bitmap Status_UsrDef_Fw_mask_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_UsrDef_Fw_mask_16x16", resourceCulture); } }
        internal static Bitmap Status_UsrDef_face_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_UsrDef_face_16x16", resourceCulture); } }
        internal static Icon Status_UsrDef_icon_16x16 { get { return (Icon)ResourceManager.GetObject("Status_UsrDef_icon_16x16", resourceCulture); } }
        internal static Bitmap Status_UsrDef_mask_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_UsrDef_mask_16x16", resourceCulture); } }
        internal static Bitmap Status_Vacation_Fw_face_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_Vacation_Fw_face_16x16", resourceCulture); } }
        internal static Icon Status_Vacation_Fw_icon_16x16 { get { return (Icon)ResourceManager.GetObject("Status_Vacation_Fw_icon_16x16", resourceCulture); } }
        internal static Bitmap Status_Vacation_Fw_mask_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_Vacation_Fw_mask_16x16", resourceCulture); } }
        internal static Bitmap Status_Vacation_face_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_Vacation_face_16x16", resourceCulture); } }
        internal static Icon Status_Vacation_icon_16x16 { get { return (Icon)ResourceManager.GetObject("Status_Vacation_icon_16x16", resourceCulture); } }
        internal static Bitmap Status_Vacation_mask_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_Vacation_mask_16x16", resourceCulture); } }
        internal static Bitmap Status_WorkingElsewhere_Fw_face_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_WorkingElsewhere_Fw_face_16x16", resourceCulture); } }
        internal static Icon Status_WorkingElsewhere_Fw_icon_16x16 { get { return (Icon)ResourceManager.GetObject("Status_WorkingElsewhere_Fw_icon_16x16", resourceCulture); } }
        internal static Bitmap Status_WorkingElsewhere_Fw_mask_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_WorkingElsewhere_Fw_mask_16x16", resourceCulture); } }
        internal static Bitmap Status_WorkingElsewhere_face_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_WorkingElsewhere_face_16x16", resourceCulture); } }
        internal static Icon Status_WorkingElsewhere_icon_16x16 { get { return (Icon)ResourceManager.GetObject("Status_WorkingElsewhere_icon_16x16", resourceCulture); } }
        internal static Bitmap Status_WorkingElsewhere_mask_16x16 { get { return (Bitmap)ResourceManager.GetObject("Status_WorkingElsewhere_mask_16x16", resourceCulture); } }
        internal static Bitmap Wizard_face_16x16 { get { return (Bitmap)ResourceManager.GetObject("Wizard_face_16x16", resourceCulture); } }
        internal static Icon Wizard_icon_16x16 { get { return (Icon)ResourceManager.GetObject("Wizard_icon_16x16", resourceCulture); } }
        internal static Bitmap Wizard_mask_16x16 { get { return (Bitmap)ResourceManager.GetObject("Wizard_mask_16x16", resourceCulture); } }
    }
}
