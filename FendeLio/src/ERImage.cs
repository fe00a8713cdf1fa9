/*
 * Maps one ERImageID to a 16x16 icon, face bitmap and mask bitmap taken from the project
 * Resources, loading them only when a property is first read. The ID and face ID come from the
 * constructor, and the four image fields act as a cache that the getters fill through Init. Init
 * sets the icon, face and mask in one switch, so the first read of any of them loads all three.
 * IconAsBitmap is the one derived value: it is built from the icon after Init returns. Dispose
 * resets the ID to None, so every later read finds null fields, runs Init again and still gets
 * null.
 */
using System;
using System.Drawing;

using FendeLio.Properties ;

namespace FendeLio
{
    /// <summary>
    /// Lazily maps an ERImageID to its icon, face and mask resources. The instance does not own
    /// them and only drops its references.
    /// </summary>
    public class ERImage : IDisposable 
    {
        /// <summary>
        /// The only value Init reads. It is set by the constructor and changed only by Dispose,
        /// which sets it to None.
        /// </summary>
        private ERImageID m_eImage;
        /// <summary>
        /// For a listed ID, a non-null value shows that Init has already run. For None or an
        /// unlisted ID the field stays null, so the getter cannot tell "not loaded" from "no
        /// image".
        /// </summary>
        private Bitmap m_bmpFace;
        private Bitmap m_bmpMask;
        /// <summary>
        /// Used both as the Icon result and as the source that IconAsBitmap converts.
        /// </summary>
        private Icon m_ico;
        /// <summary>
        /// Derived from m_ico and cleared at the start of every Init call, so it never survives a
        /// reload of the icon it was made from.
        /// </summary>
        private Bitmap m_bmp;
        /// <summary>
        /// The face ID is supplied by the caller and is not touched by Init.
        /// </summary>
        private Int32 m_nOutlookFaceID;

        /// <summary>
        /// Still readable after Dispose, and then returns ERImageID.None.
        /// </summary>
        public ERImageID ImageID
        {
            get { return (m_eImage); }
        }

        /// <summary>
        /// For a listed ID, the first read of Face also fills Mask and Icon, so their first reads
        /// find non-null fields and skip Init.
        /// </summary>
        public Bitmap Face
        {
            get 
            {
                // A None or unrecognized ID leaves the field null, so every access calls Init
                // again and returns null.
                if (m_bmpFace == null)
                {
                    Init();
                }
                return (m_bmpFace); 
            }
        }

        /// <summary>
        /// Same lazy pattern as Face. Because Init fills all three fields together, this null check
        /// only triggers Init while the icon and face are also unloaded, or when the ID has no
        /// images.
        /// </summary>
        public Bitmap Mask
        {
            get 
            {
                if (m_bmpMask == null)
                {
                    Init();
                }
                return (m_bmpMask); 
            }
        }

        /// <summary>
        /// Returns the icon resource itself, not a copy made here. Callers that convert it get
        /// their own object only through IconAsBitmap.
        /// </summary>
        public Icon Icon
        {
            get 
            {
                if (m_ico == null)
                {
                    Init();
                }
                return (m_ico); 
            }
        }

        /// <summary>
        /// The first read always runs Init, even when Face, Mask or Icon were already loaded.
        /// Example: read Face (Init runs, m_bmp becomes null), then IconAsBitmap (m_bmp is null,
        /// Init reloads all three, then the icon is converted). Later reads return the same cached
        /// bitmap.
        /// </summary>
        public Bitmap IconAsBitmap
        {
            get
            {
                if (m_bmp == null)
                {
                    // Init must run before the conversion. Otherwise a first read on a fresh
                    // instance would find m_ico null and return null even for a listed ID.
                    Init();
                    // The bitmap is created after Init because Init resets m_bmp to null. It is a
                    // new Bitmap built from the icon and is not disposed by this class.
                    m_bmp = m_ico == null ? null : m_ico.ToBitmap();
                }
                return (m_bmp);
            }
        }

        /// <summary>
        /// Returns the value passed to the constructor, with 0 as the default, or 0 after Dispose.
        /// </summary>
        public Int32 OutlookFaceID 
        {
            get { return (m_nOutlookFaceID); }
        }

        /// <summary>
        /// Only stores its arguments, so constructing an instance touches no resources. Loading
        /// waits for the first property read.
        /// </summary>
        public ERImage(ERImageID eImage, Int32 nOutlookFaceID = 0)
        {
            m_eImage = eImage;
            m_nOutlookFaceID = nOutlookFaceID;
        }

        /// <summary>
        /// Dispose only clears references and resets the ID to None. Later property reads return
        /// null, and the resources themselves are not disposed.
        /// </summary>
        public void Dispose()
        {
            // With the ID set to None, any later property read runs Init through the None case and
            // returns null instead of reloading resources.
            m_eImage            = ERImageID.None;
            // Clearing these references lets the next read take the null branch. Combined with the
            // None ID, that read stays null.
            m_bmpFace           = null;
            m_bmpMask           = null;
            m_ico               = null;
            m_bmp               = null;
            // Resets the face ID to the constructor's default.
            m_nOutlookFaceID    = 0;
        }

        /// <summary>
        /// Reloads all three images together, so a call made through one property also refreshes
        /// the other two.
        /// </summary>
        private void Init()
        {
            // Cleared first so that IconAsBitmap, which calls Init and then converts the freshly
            // loaded icon, never keeps a bitmap from an earlier load.
            m_bmp = null;

            // Every branch assigns m_ico, m_bmpFace and m_bmpMask together, so after Init the
            // three fields always describe the same ID.
            switch (m_eImage)
            {
                // Gives the same result as the default branch: all three images become null, and
                // the getters keep calling Init on every read.
                case ERImageID.None:
                {
                    m_ico = null;
                    m_bmpFace = null;
                    m_bmpMask = null;
                    break;
                }

                // Each listed ID reads three resources whose names follow the pattern ID name plus
                // _icon_16x16, _face_16x16 and _mask_16x16.
                case ERImageID.AddRemStatus:
                {
                    m_ico = Resources.AddRemStatus_icon_16x16;
                    m_bmpFace = Resources.AddRemStatus_face_16x16;
                    m_bmpMask = Resources.AddRemStatus_mask_16x16;
                    break;
                }

                case ERImageID.EditSchedules:
                {
                    m_ico = Resources.EditSchedules_icon_16x16;
                    m_bmpFace = Resources.EditSchedules_face_16x16;
                    m_bmpMask = Resources.EditSchedules_mask_16x16;
                    break;
                }

                case ERImageID.EmailResponder:
                {
                    m_ico = Resources.EmailResponder_icon_16x16;
                    m_bmpFace = Resources.EmailResponder_face_16x16;
                    m_bmpMask = Resources.EmailResponder_mask_16x16;
                    break;
                }

                case ERImageID.Filter:
                {
                    m_ico = Resources.Filter_icon_16x16;
                    m_bmpFace = Resources.Filter_face_16x16;
                    m_bmpMask = Resources.Filter_mask_16x16;
                    break;
                }

                case ERImageID.Options:
                {
                    m_ico = Resources.Options_icon_16x16;
                    m_bmpFace = Resources.Options_face_16x16;
                    m_bmpMask = Resources.Options_mask_16x16;
                    break;
                }

                // The status IDs come in pairs, a plain ID and an _Fw ID. Each member of a pair
                // has its own three resources; the pair shares none.
                case ERImageID.Status_Busy:
                {
                    m_ico = Resources.Status_Busy_icon_16x16;
                    m_bmpFace = Resources.Status_Busy_face_16x16;
                    m_bmpMask = Resources.Status_Busy_mask_16x16;
                    break;
                }

                // The _Fw partner of Status_Busy reads its own Status_Busy_Fw resources, not those
                // of the plain ID.
                case ERImageID.Status_Busy_Fw:
                {
                    m_ico = Resources.Status_Busy_Fw_icon_16x16;
                    m_bmpFace = Resources.Status_Busy_Fw_face_16x16;
                    m_bmpMask = Resources.Status_Busy_Fw_mask_16x16;
                    break;
                }

                case ERImageID.Status_Disabled:
                {
                    m_ico = Resources.Status_Disabled_icon_16x16;
                    m_bmpFace = Resources.Status_Disabled_face_16x16;
                    m_bmpMask = Resources.Status_Disabled_mask_16x16;
                    break;
                }

                case ERImageID.Status_Free:
                {
                    m_ico = Resources.Status_Free_icon_16x16;
                    m_bmpFace = Resources.Status_Free_face_16x16;
                    m_bmpMask = Resources.Status_Free_mask_16x16;
                    break;
                }

                case ERImageID.Status_Free_Fw:
                {
                    m_ico = Resources.Status_Free_Fw_icon_16x16;
                    m_bmpFace = Resources.Status_Free_Fw_face_16x16;
                    m_bmpMask = Resources.Status_Free_Fw_mask_16x16;
                    break;
                }

                case ERImageID.Status_FromCalendar:
                {
                    m_ico = Resources.Status_FromCalendar_icon_16x16;
                    m_bmpFace = Resources.Status_FromCalendar_face_16x16;
                    m_bmpMask = Resources.Status_FromCalendar_mask_16x16;
                    break;
                }

                case ERImageID.Status_FromCalendar_Fw:
                {
                    m_ico = Resources.Status_FromCalendar_Fw_icon_16x16;
                    m_bmpFace = Resources.Status_FromCalendar_Fw_face_16x16;
                    m_bmpMask = Resources.Status_FromCalendar_Fw_mask_16x16;
                    break;
                }

                case ERImageID.Status_FromSchedule:
                {
                    m_ico = Resources.Status_FromSchedule_icon_16x16;
                    m_bmpFace = Resources.Status_FromSchedule_face_16x16;
                    m_bmpMask = Resources.Status_FromSchedule_mask_16x16;
                    break;
                }

                case ERImageID.Status_FromSchedule_Fw:
                {
                    m_ico = Resources.Status_FromSchedule_Fw_icon_16x16;
                    m_bmpFace = Resources.Status_FromSchedule_Fw_face_16x16;
                    m_bmpMask = Resources.Status_FromSchedule_Fw_mask_16x16;
                    break;
                }

                // The plain and _Fw IDs of each status pair follow the same three-resource pattern
                // as the cases above.
                case ERImageID.Status_FromSkype:
                {
                    m_ico = Resources.Status_FromSkype_icon_16x16;
                    m_bmpFace = Resources.Status_FromSkype_face_16x16;
                    m_bmpMask = Resources.Status_FromSkype_mask_16x16;
                    break;
                }

                case ERImageID.Status_FromSkype_Fw:
                {
                    m_ico = Resources.Status_FromSkype_Fw_icon_16x16;
                    m_bmpFace = Resources.Status_FromSkype_Fw_face_16x16;
                    m_bmpMask = Resources.Status_FromSkype_Fw_mask_16x16;
                    break;
                }

                case ERImageID.Status_Meeting:
                {
                    m_ico = Resources.Status_Meeting_icon_16x16;
                    m_bmpFace = Resources.Status_Meeting_face_16x16;
                    m_bmpMask = Resources.Status_Meeting_mask_16x16;
                    break;
                }

                // These resource names use a lowercase "fw", unlike the other _Fw entries.
                case ERImageID.Status_Meeting_Fw:
                {
                    m_ico = Resources.Status_Meeting_fw_icon_16x16;
                    m_bmpFace = Resources.Status_Meeting_fw_face_16x16;
                    m_bmpMask = Resources.Status_Meeting_fw_mask_16x16;
                    break;
                }

                case ERImageID.Status_OutOfOffice:
                {
                    m_ico = Resources.Status_OutOfOffice_icon_16x16;
                    m_bmpFace = Resources.Status_OutOfOffice_face_16x16;
                    m_bmpMask = Resources.Status_OutOfOffice_mask_16x16;
                    break;
                }

                case ERImageID.Status_OutOfOffice_Fw:
                {
                    m_ico = Resources.Status_OutOfOffice_Fw_icon_16x16;
                    m_bmpFace = Resources.Status_OutOfOffice_Fw_face_16x16;
                    m_bmpMask = Resources.Status_OutOfOffice_Fw_mask_16x16;
                    break;
                }

                case ERImageID.Status_OutToLunch:
                {
                    m_ico = Resources.Status_OutToLunch_icon_16x16;
                    m_bmpFace = Resources.Status_OutToLunch_face_16x16;
                    m_bmpMask = Resources.Status_OutToLunch_mask_16x16;
                    break;
                }

                case ERImageID.Status_OutToLunch_Fw:
                {
                    m_ico = Resources.Status_OutToLunch_Fw_icon_16x16;
                    m_bmpFace = Resources.Status_OutToLunch_Fw_face_16x16;
                    m_bmpMask = Resources.Status_OutToLunch_Fw_mask_16x16;
                    break;
                }

                case ERImageID.Status_Tentative:
                {
                    m_ico = Resources.Status_Tentative_icon_16x16;
                    m_bmpFace = Resources.Status_Tentative_face_16x16;
                    m_bmpMask = Resources.Status_Tentative_mask_16x16;
                    break;
                }

                case ERImageID.Status_Tentative_Fw:
                {
                    m_ico = Resources.Status_Tentative_Fw_icon_16x16;
                    m_bmpFace = Resources.Status_Tentative_Fw_face_16x16;
                    m_bmpMask = Resources.Status_Tentative_Fw_mask_16x16;
                    break;
                }

                // The case label and the resource names differ in spelling, so a renamed resource
                // must be changed in each of its three lines.
                case ERImageID.Status_UsrDef:
                {
                    m_ico = Resources.Status_UsrDef_icon_16x16;
                    m_bmpFace = Resources.Status_UsrDef_face_16x16;
                    m_bmpMask = Resources.Status_UsrDef_mask_16x16;
                    break;
                }

                case ERImageID.Status_UsrDef_Fw:
                {
                    m_ico = Resources.Status_UsrDef_Fw_icon_16x16;
                    m_bmpFace = Resources.Status_UsrDef_Fw_face_16x16;
                    m_bmpMask = Resources.Status_UsrDef_Fw_mask_16x16;
                    break;
                }

                case ERImageID.Status_Vacation:
                {
                    m_ico = Resources.Status_Vacation_icon_16x16;
                    m_bmpFace = Resources.Status_Vacation_face_16x16;
                    m_bmpMask = Resources.Status_Vacation_mask_16x16;
                    break;
                }

                case ERImageID.Status_Vacation_Fw:
                {
                    m_ico = Resources.Status_Vacation_Fw_icon_16x16;
                    m_bmpFace = Resources.Status_Vacation_Fw_face_16x16;
                    m_bmpMask = Resources.Status_Vacation_Fw_mask_16x16;
                    break;
                }

                case ERImageID.Status_WorkingElsewhere:
                {
                    m_ico = Resources.Status_WorkingElsewhere_icon_16x16;
                    m_bmpFace = Resources.Status_WorkingElsewhere_face_16x16;
                    m_bmpMask = Resources.Status_WorkingElsewhere_mask_16x16;
                    break;
                }

                case ERImageID.Status_WorkingElsewhere_Fw:
                {
                    m_ico = Resources.Status_WorkingElsewhere_Fw_icon_16x16;
                    m_bmpFace = Resources.Status_WorkingElsewhere_Fw_face_16x16;
                    m_bmpMask = Resources.Status_WorkingElsewhere_Fw_mask_16x16;
                    break;
                }

                // The last listed ID. Any ID added after it needs its own case and three resource
                // lines above the default branch.
                case ERImageID.Wizard:
                {
                    m_ico = Resources.Wizard_icon_16x16;
                    m_bmpFace = Resources.Wizard_face_16x16;
                    m_bmpMask = Resources.Wizard_mask_16x16;
                    break;
                }

                // Any unlisted ID yields null images, so a new ERImageID needs its own case here.
                default:
                {
                    // Explicit nulling leaves the fields in the same state as the None case, so
                    // the getters return null for any unlisted ID.
                    m_ico = null;
                    m_bmpFace = null;
                    m_bmpMask = null;
                    break;
                }
            }

            // Init returns no value. Callers read the fields it has just set.
            return;
        }

    }
}
