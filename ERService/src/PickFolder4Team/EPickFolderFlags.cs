using System;

namespace PickFolder4Team {
    [Flags]
    internal enum EPickFolderFlags {
        pffAllowMails = 0x00000001,
        pffAllowAppointments = 0x00000002,
        pffAllowContacts = 0x00000004,
        pffAllowTasks = 0x00000008,
        pffAllowJournals = 0x00000010,
        pffAllowNotes = 0x00000020,
        pffAllowPosts = 0x00000040,
        pffAllowDistLists = 0x00000080,
        /// <summary>
        /// The low byte holds one allow bit per item type; 0xFF sets all eight.
        /// </summary>
        pffAllowAll = 0x000000FF,
        pffRestrictMails = 0x00000100,
        pffRestrictAppointments = 0x00000200,
        pffRestrictContacts = 0x00000400,
        pffRestrictTasks = 0x00000800,
        pffRestrictJournals = 0x00001000,
        pffRestrictNotes = 0x00002000,
        pffRestrictPosts = 0x00004000,
        pffRestrictDistLists = 0x00008000,
        /// <summary>
        /// The second byte mirrors the allow bits, shifted left by eight: for example, Mails is
        /// 0x01 and 0x100.
        /// </summary>
        pffRestrictAll = 0x0000FF00,
        pffMultiSelect = 0x00010000,
        pffMultiSelectResetOtherFolders = 0x00020000,
        pffHideDeletedItems = 0x00040000,
        pffShowNewButton = 0x00080000,
        pffDontAllowDeletedItems = 0x00200000,
        pffDontAllowRootFolders = 0x00400000,
        pffShowSyncIssues = 0x00800000,
        pffShowHiddenFolders = 0x01000000,
        pffHideIMAPFolders = 0x02000000,
        pffUnwrapIMAPStores = 0x04000000,
        pffUnwrapEASStores = 0x08000000,
        /// <summary>
        /// Combines the three groups: every item type allowed, every type restricted, and the
        /// new-folder button shown.
        /// </summary>
        pffDefaultOOM = pffAllowAll | pffRestrictAll | pffShowNewButton,
        /// <summary>
        /// Restrict bits plus the two deleted-items and root-folder exclusions, without any allow
        /// bits.
        /// </summary>
        pffDefaultDR_ = pffRestrictAll | pffDontAllowDeletedItems | pffDontAllowRootFolders,
        /// <summary>
        /// Same as pffDefaultDR_ with all eight allow bits added, so every item type is accepted.
        /// </summary>
        pffDefaultDR = pffDefaultDR_ | pffAllowAll
    }
}
