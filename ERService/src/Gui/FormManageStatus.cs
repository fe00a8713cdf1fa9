using System;
using System.Collections.Generic;
using System.Windows.Forms;

using FendeLio;
using FendeLio.Application;
using FendeLio.Logging;
using FendeLio.Gui;
using FendeLio.Statuses;
using FendeLio.Templates;
using FendeLio.AddinComm;
using FendeLio.AddinComm.Messages;
using ERService.Gui.Internal;

namespace ERService.Gui
{
    /// <summary>
    /// Gives the user the ability to manage his/her statuses as well as some other status-related settings.
    /// </summary>
    public partial class FormManageStatus : FormBase
    {
        #region FIELDS

        /// <summary>
        /// The master status store to work with.
        /// </summary>
        public readonly ACStatusStore Statuses;

        /// <summary>
        /// The template store of the application.
        /// </summary>
        public readonly TemplateStore Templates;

        /// <summary>
        /// Captions taken by user-defined statuses, with the number of statuses using each caption.
        /// </summary>
        private Dictionary<string, int> takenCaptions;

        /// <summary>
        /// The thread running the save operation, null if no save is in progress.
        /// </summary>
        private System.Threading.Thread saveThread;

        #endregion  // FIELDS

        #region STATIC FIELDS

        /// <summary>
        /// ERLogger instance for form's instances.
        /// </summary>
        private static ERLogger log;

        #endregion  //STATIC FIELDS

        #region CONSTRUCTORS

        /// <summary>
        /// Initializes instance and parents with needed components, using the application's status store as a master.
        /// </summary>
        /// <exception cref="APIUsageException">IF the application's status store is null.</exception>
        public FormManageStatus()
            : base()
        {
            InitializeComponent();
            Globals.Lang.LocalizeForm(this);

            // Each tab control is localized with this form's ctlLang after the form itself has
            // been localized.
            msCalendar.OnLocalized(ctlLang);
            msSkype.OnLocalized(ctlLang);
            msStd.OnLocalized(ctlLang);
            msUsr.OnLocalized(ctlLang);

            Templates = FendeLioApp.Instance.Templates;
            Statuses = FendeLioApp.Instance.Statuses;

            // The logger is static and shared by all instances of the form, so it is created only
            // by the first one.
            if (log == null)
                log = new ERLogger(typeof(StatusStore));

            InitializeFromStore();

            this.TopLevel = true;

            FormProgress.Instance.PerformStep(ctlLang["Progress_Displaying"]);

            // fill in the transfer lists so the classes are aware of the other's status items
            msCalendar.ConnectToOtherMSTab(msSkype);
            msCalendar.ConnectToOtherMSTab(msStd);

            msSkype.ConnectToOtherMSTab(msCalendar);
            msSkype.ConnectToOtherMSTab(msStd);

            msStd.ConnectToOtherMSTab(msCalendar);
            msStd.ConnectToOtherMSTab(msSkype);
        }

        #endregion  //CONSTRUCTORS

        #region GUI

        /// <summary>
        /// Is called when the form has been shown.
        /// </summary>
        private void ManageStatusForm_Shown(object sender, EventArgs e)
        {
            // The progress display started during loading is stopped only once the form is
            // actually visible.
            FormProgress.Instance.Stop();
        }

        #endregion  // GUI

        #region INITIALIZATION

        /// <summary>
        /// Fills the tabs with the status items of the master store.
        /// </summary>
        private void InitializeFromStore()
        {
            // A null store ends construction with an APIUsageException before any tab is filled.
            if (Statuses != null)
            {
                // The store is locked only while items are read and distributed to the tabs;
                // sorting and refreshing the UI happen after the lock is released.
                lock (Statuses)
                {
                    IList<StatusItem> std = Statuses.GetStandardItems();
                    IList<StatusItem> usr = Statuses.GetUserItems();
                    
                    // The total counts one step per standard and user item, plus one for the
                    // sorting step and a couple of steps that follow outside this method.
                    int progressMax = (std == null ? 0 : std.Count) + (usr == null ? 0 : usr.Count) + 3;
                    FormProgress.Instance.Resume(ctlLang["Progress_Load_Statuses"], progressMax);

                    if (std != null)
                    {
                        foreach (StatusItem si in std)
                        {
                            FormProgress.Instance.PerformStep(ctlLang["Progress_Load_Status"], si.Caption);
                            StatusItemType type = si.Type;
                            // Flags are tested one by one rather than with else-if, so a single
                            // status can appear on several tabs at once.
                            if ((type & StatusItemType.CalendarStandard) == StatusItemType.CalendarStandard)
                            {
                                // The "Working Elsewhere" calendar status is shown only when the
                                // Outlook version is 15 or later.
                                if (si.Name != "Working Elsewhere" || ERUtils.OutlookVersion >= 15)
                                    msCalendar.AddStatusItem(si);
                            }
                            if ((type & StatusItemType.SkypeStandard) == StatusItemType.SkypeStandard)
                                msSkype.AddStatusItem(si);
                            if ((type & StatusItemType.StandardStatus) == StatusItemType.StandardStatus)
                                msStd.AddStatusItem(si);
                            if ((type & StatusItemType.UserDefined) == StatusItemType.UserDefined)
                                msUsr.AddStatusItem(si);
                        }
                    }
                    else
                        log.Warn("Weird, no standard statuses available");

                    // User-defined items from the store go only to the user tab, in addition to
                    // any standard items flagged UserDefined.
                    if (usr != null)
                        foreach (StatusItem si in usr)
                            msUsr.AddStatusItem(si);
                    else
                        log.Debug("No user-defined statuses in the store");
                }

                FormProgress.Instance.PerformStep(ctlLang["Progress_Sorting"]);
                msCalendar.Sort();
                msSkype.Sort();
                msStd.Sort();
                msUsr.Sort();

                msCalendar.CheckIfAnyStatusSelected();  // update UI
                msSkype.CheckIfAnyStatusSelected();     // update UI
                msStd.CheckIfAnyStatusSelected();       // update UI
                msUsr.CheckIfAnyStatusSelected();       // update UI
            }
            else
                throw new APIUsageException("Status store argument (passed to constructor) must not be null");
        }

        #endregion  // INITIALIZATION
        
        #region CAPTION MANIPULATION

        /// <summary>
        /// Builds status caption list for future non-duplicated status caption lookup.
        /// </summary>
        /// <remarks>
        /// If the list creation is desired by the fact that it is null,
        /// the list is created with the capacity of the store's status count + 5.
        /// </remarks>
        private void BuildTakenCaptions()
        {
            if (takenCaptions == null)
            {
                // The dictionary is built once and then kept up to date by ReserveCaption and
                // FreeCaption instead of being rebuilt. Later store changes made outside those
                // calls are not reflected.
                takenCaptions = new Dictionary<string, int>(Statuses.Count + 5);
                // Only user-defined statuses count as taken captions. The count per caption lets
                // two unsaved items share a caption, and freeing one of them keeps the caption
                // reserved.
                foreach (StatusItem si in Statuses.GetUserItems())
                    if (IsCaptionTaken(si.Caption))
                        takenCaptions[si.Caption] = ++(takenCaptions[si.Caption]);
                    else takenCaptions.Add(si.Caption, 1);
            }
        }

        /// <summary>
        /// Determines whether the caption is of a standard status.
        /// </summary>
        /// <param name="caption">The caption to be checked.</param>
        /// <returns>True if it is a standard status, false otherwise.</returns>
        internal bool IsCaptionStandard(string caption)
        {
            StatusItem si = Statuses.FindItem(caption);
            if (si != null)
                return si.IsStandard();
            
            return false;
        }

        /// <summary>
        /// Returns text that would be suitable for caption of a new item being created.
        /// </summary>
        /// <returns>If returned text is not null or empty it is considered to be a suitable caption.</returns>
        internal string SuggestCaption4NewStatus()
        {
            string ret = ctlLang["NewStatusCaption"];
            this.BuildTakenCaptions();

            if (IsCaptionTaken(ret))  //if the "New status" text is already taken, try next ones
            {
                int i = 2;  //start "caption suggestion sequence" at number '2'
                // Each round widens the random range: 100..999, then 100..9999, then 100..99999
                // (the upper bound of Random.Next is exclusive). Only three draws are made, so a
                // free caption is likely but not guaranteed.
                for (; i < 100; i++)  //first try linear resolving
                    if (!IsCaptionTaken(ret + i))
                        break;

                // The linear scan breaks with i below 100 when it finds a free number, so i equals
                // 100 only when "caption2" through "caption99" are all taken.
                if (i == 100)  //if all numbers in range 2 to 99 are taken - use rand
                {
                    Random rand = new Random();
                    string randRet = string.Empty;
                    for (i = 3; i <= 5; ++i)  //try to build up random numbers, testing their 'suitability' 3 times
                    {
                        randRet = ret + rand.Next(100, (int)Math.Pow(10, i));
                        if (!this.IsCaptionTaken(randRet))
                            break;
                    }
                    // The loop leaves i at 6 only when all three draws were taken; the empty
                    // string then tells the caller that no suitable caption was found.
                    ret = (i == 6 ? string.Empty : randRet);
                }
                else ret += i;
            }

            return ret;
        }

        /// <summary>
        /// Registers the caption as taken by a status that was not yet saved into the store
        /// (thus adding or incrementing it to the <see cref="takenCaptions"/> list maintenance list)
        /// </summary>
        /// <param name="caption">Caption to be 'reserved'.</param>
        internal void ReserveCaption(string caption)
        {
            this.BuildTakenCaptions();
            if (this.IsCaptionTaken(caption))
                takenCaptions[caption] = ++(takenCaptions[caption]);
            else takenCaptions.Add(caption, 1);
        }

        /// <summary>
        /// Determines whether the provided caption is taken with a user-defined status saved in the status store.
        /// </summary>
        /// <param name="caption">The caption to be checked.</param>
        /// <returns>True if there is such a user-defined status (caption is considered taken), false otherwise.</returns>
        internal bool IsCaptionTaken(string caption)
        {
            this.BuildTakenCaptions();
            return takenCaptions.ContainsKey(caption);
        }

        /// <summary>
        /// 'Frees' the given caption's availability on the list of taken caption without changing the status store.
        /// Used when status caption-editing has just started.
        /// </summary>
        /// <param name="caption">The caption to be 'freed'.</param>
        /// <returns>
        /// The new number of statuses in the taken caption list with the same caption
        /// (kept in this form to mimic the  <see cref="ReserveCaption"/> operation).
        /// </returns>
        internal int FreeCaption(string caption)
        {
            this.BuildTakenCaptions();
            // Freeing a caption that is not taken returns 0 and changes nothing.
            if (this.IsCaptionTaken(caption))  //caption may already be freed (that's OK)
            {
                // An entry is removed rather than left at zero, because IsCaptionTaken only tests
                // whether the key is present.
                if (takenCaptions[caption] == 1)
                {
                    takenCaptions.Remove(caption);
                    return 0;
                }
                else return --(takenCaptions[caption]);
            }

            return 0;
        }

        #endregion // CAPTION MANIPULATION

        #region SAVING

        /// <summary>
        /// Is called when the OK button is clicked on.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            // A second click while saveThread is set is ignored, so only one save can run at a
            // time.
            if (saveThread == null)  //if no save is in progress
            {
                // The count is never below 3, so max > 0 always holds and a save runs even with no
                // changes. The extra 3 steps cover the sync and saving that the progress form
                // shows apart from the per-item changes.
                int max = this.msCalendar.CountChanges() + this.msSkype.CountChanges() + this.msStd.CountChanges() + this.msUsr.CountChanges() + 3;  // '3' because of the processes that need visualization but don't contribute to the change count
                if (max > 0)
                {
                    // Controls stay disabled for the rest of the form's life; the form closes when
                    // the save completes.
                    this.SetControlsEnabled(false);

                    FormProgress.Instance.Start(Globals.Lang["LID_ServiceRes_ManageStatusForm_Saving"], max);
                    saveThread = new System.Threading.Thread(Save);
                    saveThread.Start();
                }
            }
        }

        /// <summary>
        /// Is called when contents in the form are ready to be saved.
        /// </summary>
        /// <remarks>Note that this method is being run in its own thread, its progress being shown by the <see cref="FormProgress"/>.</remarks>
        private void Save()
        {
            bool must_update_calendar_folders = false;
            this.Statuses.BeginMultiSync();

            //update each of the tabs' status items
            msCalendar.DoStatusItemUpdates();
            msSkype.DoStatusItemUpdates();
            msStd.DoStatusItemUpdates();
            msUsr.DoStatusItemUpdates();
            // The calendar tab is read while the form can't close yet, and the host is only told
            // about calendar folders when they actually changed. Settings are committed before the
            // notification is sent.
            if (this.msCalendar.CalendarFoldersID_IsDirty())
            {
                must_update_calendar_folders = true;
                this.msCalendar.CalendarFoldersID_UpdateSettings();
            }

            FormProgress.Instance.PerformStep(Globals.Lang["LID_ServiceRes_ManageStatusForm_SyncAndSaving"]);
            // The field is cleared before DoMultiSync, so FormClosing no longer cancels once the
            // sync starts and the Close queued by Save_Done can go through.
            this.saveThread = null;
            // Save_Done is passed as the completion callback and runs when the multi-sync
            // finishes. It stops the progress form and queues Close back onto the STA thread,
            // because this method runs on a worker thread.
            this.Statuses.DoMultiSync(true, Save_Done);
            FendeLioApp.Instance.UpdateAndCommitSettings(true);
            if (must_update_calendar_folders)
                FendeLioApp.Instance.ACommManager.ExecCmdNonBlock(new ACClient_CalendarFoldersModified());
        }

        /// <summary>
        /// Is called when saving contents is done.
        /// Needed as the <see cref="CmdCompleted"/> delegate passed to the multi-sync.
        /// </summary>
        private void Save_Done(AddinCommManager manager, ACMessage cmd)
        {
            FormProgress.Instance.Stop_STA();
            STAInvoker.Instance.BeginInvoke(Close);
        }

        #endregion  // SAVING

        #region DATA MANIPULATION

        /// <summary>
        /// Is called when the cancel button is clicked on.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Gets called before the form is closed.
        /// Revers all logged status changes in the <see cref="Statuses"/> master store.
        /// </summary>
        private void ManageStatusForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing is refused while a save is pending. Otherwise the temporary changes logged
            // in the store are purged, so Cancel and the window close box both discard unsaved
            // edits.
            if (saveThread != null)
                e.Cancel = true;
            else Statuses.PurgeTemporary();
        }

        /// <summary>
        /// Is called when the help button is clicked on.
        /// </summary>
        private void btnHelp_Click(object sender, EventArgs e)
        {
            ERUtils.ShowHelp(this, "Manage_Statuses.htm");
        }

        #endregion  // DATA MANIPULATION

    }
}
