using System;
using System.Collections.Generic;
using FendeLio.AddinComm;
using FendeLio.AddinComm.Messages;
using FendeLio.Settings;
using FendeLio.Statuses;
using FendeLio.Units;

namespace FendeLio.Statuses
{
    /// <summary>AC client-side StatusStore implementation.</summary>
    public class ACStatusStore : StatusStore
    {
        /// <summary>
        /// Shared by every instance and created by the first constructor that runs.
        /// </summary>
        private static Logging.ERLogger log;

        /// <summary>Holds a list of modified status items (in case of multiple modifications send to the server that being)</summary>
        private Dictionary<string, StatusItem> modifiedItems;
        private AddinCommManager manager;
        /// <summary>
        /// Set after every send so the next ResyncStore call returns 0 without applying anything.
        /// </summary>
        private bool ignoreNextResync = false;
        /// <summary>
        /// True only while ResyncStore applies incoming rows, so those rows are not sent back.
        /// </summary>
        private bool disableNotif = false;
        private CmdCompleted syncCompleteDelegate;

        /// <summary>Creates instance.</summary>
        /// <param name="storage">Initial status storage.</param>
        /// <param name="activeStatusName">Display name of the <c>active</c> status.</param>
        /// <param name="disabledStatusNameA">Display name of the <c>disabled</c> status.</param>
        /// <param name="lastUsrStatusNameA">Display name of the additional <c>last user defined</c> status.</param>
        /// <param name="lastUnscheduledStatusNameA">Display name of the additional <c>last (computer) unscheduled</c> status.</param>
        public ACStatusStore(AddinCommManager manager, ICollection<object[]> storage, string activeStatusName, string disabledStatusNameA, string lastUsrStatusNameA, string lastUnscheduledStatusNameA)
            : base(storage, activeStatusName, disabledStatusNameA, lastUsrStatusNameA, lastUnscheduledStatusNameA)
        {
            this.manager = manager;

            if (log == null)
                log = new Logging.ERLogger(typeof(ACStatusStore));
        }

        /// <summary>Creates instance.</summary>
        /// <param name="settings">Setting store to load and store status items. Must not be <b>null</b>.</param>
        /// <exception cref="FendeLio.Settings.SettingException">If underlying SettingStore implementation
        /// throws SettingException Exception.</exception>
        public ACStatusStore(AddinCommManager manager, SettingStore settings)
            : base(settings)
        {
            this.manager = manager;

            if (log == null)
                log = new Logging.ERLogger(typeof(ACStatusStore));
        }

        /// <summary>
        /// Outside a multi-sync (modifiedItems null) each change is sent at once. Inside one,
        /// changes are collected by item name, and a name already recorded is not added again.
        /// </summary>
        private void NotifyAboutChanges(StatusItem item)
        {
            if (!disableNotif)
            {
                if (modifiedItems == null)
                {
                    // quick sync
                    DoSyncInternal(item);
                }
                else if (!modifiedItems.ContainsKey(item.Name))
                    // remember for multi sync
                    modifiedItems.Add(item.Name, item);
            }
        }

        public override void Add(StatusItem item)
        {
            base.Add(item);
            NotifyAboutChanges(item);
        }

        public override void Remove(StatusItem item)
        {
            base.Remove(item);
            NotifyAboutChanges(item);
        }

        protected override void StatusItem_Modified(ERCommonStorage item)
        {
            base.StatusItem_Modified(item);
            NotifyAboutChanges(item as StatusItem);
        }

        /// <summary>
        /// Applies rows received from the companion process and returns how many were new. Row slot
        /// 0 is the item name. An unknown name is added. A known name with every other slot null is
        /// removed. Any other known row is resynced. A null collection applies nothing and returns
        /// 0.
        /// </summary>
        public int ResyncStore(ICollection<object[]> withStorage, bool deleteTemplates)
        {
            if (ignoreNextResync)
            {
                ignoreNextResync = false;
                return 0;
            }

            // base.Add and base.Remove skip the overrides, and this flag also silences
            // StatusItem_Modified.
            disableNotif = true;
            int newCount = 0;

            if (withStorage != null)
                foreach (object[] stor in withStorage)
                {
                    StatusItem statItem = FindItem((string)stor[0]);
                    if (statItem == null)
                    {
                        // item was added by server
                        base.Add(new StatusItem(stor));
                        newCount++;
                    }
                    else
                    {
                        // Example: the row {"Away", null, null} removes "Away". A row holding only
                        // the name also counts as all null.
                        bool nullAll = true;
                        // search all storage indexes for nulls
                        for (int i = 1; i < stor.Length; i++)
                            if (stor[i] != null)
                                nullAll = false;

                        if (nullAll)
                        {
                            // item was removed by server
                            Templates.Template itemTempllate = statItem.Template;
                            base.Remove(statItem);
                            if (deleteTemplates)
                            {
                                if (itemTempllate == null)
                                    // should never happen...
                                    log.Warn("Template is null!! BUG!");
                                else
                                    itemTempllate.Delete();
                            }
                        }
                        else
                        {
                            // item was changed by server
                            statItem.Resync(stor);
                        }
                    }
                }

            disableNotif = false;
            return newCount;
        }
        
        public void BeginMultiSync()
        {
            // Collects changes instead of sending each one. Capacity is half the current count,
            // e.g. 10 items gives 5. Calling this again discards anything already collected.
            modifiedItems = new Dictionary<string, StatusItem>(Count/2); // 50%
        }

        public void StopMultiSync()
        {
            // Discards collected changes without sending them.
            modifiedItems = null;
            syncCompleteDelegate = null;
        }

        /// <summary>
        /// BeginMultiSync must have been called first, otherwise modifiedItems is null and .Values
        /// throws. The multi-sync always ends afterwards.
        /// </summary>
        public void DoMultiSync(bool force)
        {
            syncCompleteDelegate = null;
            DoSyncInternal(modifiedItems.Values, force);
            StopMultiSync();
        }

        public void DoMultiSync(bool force, CmdCompleted cmdComplDelegate)
        {
            // The callback is handed to the send and cleared again by StopMultiSync.
            syncCompleteDelegate = cmdComplDelegate;
            DoSyncInternal(modifiedItems.Values, force);
            StopMultiSync();
        }

        protected virtual void DoSyncInternal(StatusItem modItem)
        {
            // A single change is always sent.
            DoSyncInternal(new StatusItem[] { modItem }, true);
        }

        protected virtual void DoSyncInternal(ICollection<StatusItem> modItems, bool force)
        {
            object[][] storColl = null;

            if (modItems.Count > 0)
            {
                int i = 0;
                storColl = new object[modItems.Count][];
                // Rows keep the collection's enumeration order.
                foreach (StatusItem stat in modItems)
                {
                    storColl[i] = stat.CommonStorage;
                    i++;
                }
            }

            if (storColl != null || force)
            {
                // yes, we don't need to call exec prior to notify, because the notifying
                // happens only during the Load() method (so when Addin is about to initialize) or
                // during status invoke, so strictly after the addin has been initialized
                ignoreNextResync = true; // we don't need to accept back these changes
                // syncCompleteDelegate is null for single changes and for DoMultiSync(bool).
                manager.ExecCmdNonBlock(new ACNotifyAll_StatusItemsModified(storColl), syncCompleteDelegate);
            }
        }
    } // class
} // ns
