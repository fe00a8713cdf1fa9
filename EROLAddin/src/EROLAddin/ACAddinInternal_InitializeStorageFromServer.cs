/*
 * Fetches settings, statuses and default templates from the server by running three result
 * messages in turn through the manager, blocking on each, and then exposes their results in public
 * fields. The first message that does not execute stops the sequence, and its exception becomes
 * this message's exception. A null result also marks this message as failed.
 */
using System;
using System.Collections.Generic;
using FendeLio.AddinComm;
using FendeLio.AddinComm.Messages;
using FendeLio.Logging;

namespace EROLAddin
{
    internal class ACAddinInternal_InitializeStorageFromServer : ACVoidMessage
    {
        private AddinCommManager manager;
        private ERLogger log;

        public Object[] Settings;
        public ICollection<Object[]> Statuses;
        public ICollection<Object[]> DefaultTemplates;

        public ACAddinInternal_InitializeStorageFromServer(AddinCommManager manager)
        {
            this.manager = manager;
            this.log = new ERLogger(typeof(ACAddinInternal_InitializeStorageFromServer));
        }

        public override void Run()
        {
            // The results are read back below by position 0, 1 and 2, so reordering this list
            // would break the casts.
            List<ACResultMessage> msgs = new List<ACResultMessage>()
            {
                new ACServer_GetSettings(),
                new ACServer_GetStatuses(),
                new ACServer_GetDefaultTemplates(),
            };

            foreach (ACResultMessage msg in msgs)
            {
                this.manager.ExecCmdBlock(msg);
                // Messages after the first one that fails are never run.
                if (msg.State != ACMessageState.Executed)
                {
                    base.SetState(ACMessageState.Failed);
                    base.Exception = msg.Exception;
                    msg.LogFailure();
                    break;
                }
            }
            
            // State is Failed here only if the loop stopped early.
            if (this.State != ACMessageState.Failed)
            {
                this.Settings = (Object[])msgs[0].Result;
                this.Statuses = (ICollection<Object[]>)msgs[1].Result;
                this.DefaultTemplates = (ICollection<Object[]>)msgs[2].Result;
                // On a null result the fields keep any non-null values already assigned.
                if (this.Settings == null || this.Statuses == null || this.DefaultTemplates == null)
                {
                    this.SetState(ACMessageState.Failed);
                    this.Exception = new FendeLio.UnrecoverableFailureException(FendeLio.Globals.Lang["ERR_EROLADDIN_INCOMPLETE_ERSERVICE", new object[0]]);
                    return;
                }

                base.SetState(ACMessageState.Executed);
            }
        }
    }
}
