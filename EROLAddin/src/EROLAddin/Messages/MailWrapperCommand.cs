/*
 * Runs a command that arrived by mail and answers it by mail. ExecuteCommand sends the command
 * string to the add-in communication manager without blocking. The completion callback runs on a
 * worker thread, stores the server's result as the error text and queues FinishProcessing onto the
 * STA thread. FinishProcessing builds a reply, or a new mail if replying fails, sends it and
 * disposes the mails. For GetLicense, Outlook termination stays delayed from ExecuteCommand until
 * FinishProcessing ends.
 */
using System;

namespace EROLAddin.Messages
{
    using Redemption;

    internal class MailWrapperCommand : FendeLio.Messages.MailCommand
    {
        /// <summary>
        /// When disposeCmdMail is true this object takes ownership of cmdMail and disposes it in
        /// FinishProcessing, so the caller must not dispose it.
        /// </summary>
        public MailWrapperCommand(string command, MailWrapper cmdMail, bool disposeCmdMail) : base (command)
        {
            m_cmdMail = cmdMail;
            m_bDisposeCmdMail = disposeCmdMail;

            if (log == null)
                log = new FendeLio.Logging.ERLogger( typeof(MailWrapperCommand) );
        }

        public override void ExecuteCommand()
        {
            AddinApp oThis = AddinApp.Instance;

            // Keeps Outlook alive while a GetLicense command is outstanding; FinishProcessing sets
            // the delay back to 0.
            if( Command == FendeLio.Messages.MailCommands.GetLicense )
                oThis.DelayOutlookTermination = 20000;

            FendeLio.AddinComm.Messages.ACServer_ProcessMailCommand cmd =
                new FendeLio.AddinComm.Messages.ACServer_ProcessMailCommand(CommandString);

            // Returns at once; ProcessCommandMailCompleted is called later on a worker thread.
            oThis.ACommManager.ExecCmdNonBlock(cmd, new FendeLio.AddinComm.CmdCompleted(ProcessCommandMailCompleted));
        }

        /// <summary>
        /// WorkerThread, NOT UI thread
        /// </summary>
        private void ProcessCommandMailCompleted(FendeLio.AddinComm.AddinCommManager manager, FendeLio.AddinComm.ACMessage cmd)
        {
            // For any other state this callback does nothing, so no reply is sent and the command
            // mail is not disposed.
            if(cmd.State == FendeLio.AddinComm.ACMessageState.Completed ||
                cmd.State == FendeLio.AddinComm.ACMessageState.ReceiveError)
            {
                // FinishProcessing treats a null or empty result as success.
                this.error = (cmd as FendeLio.AddinComm.ACResultMessage).Result as string;
                // Outlook object model calls belong on the STA thread, so the reply is built
                // there, not on this worker thread.
                FendeLio.STAInvoker.Instance.BeginInvoke(new FendeLio.STAInvoker.SimpleDelegate(FinishProcessing));
            }
        }

        /// <summary>
        /// UI Thread, AddinApp.DelayOutlookTermination is proper set on completion
        /// </summary>
        private void FinishProcessing()
        {
            MailWrapper oMail = null;
            // For command string "X" and an empty Error the subject is "RE (SUCCESS): X".
            string strSubject = string.Format("RE ({0}): {1}", string.IsNullOrEmpty(Error) ? "SUCCESS" : "ERROR", CommandString);
            
            //  Get the instance of MailItem that represents the response mail we are composing
            try
            {
                // A reply to the command mail is tried first; if Reply throws, a blank new mail
                // item is created instead.
                oMail = new MailWrapper( (m_cmdMail.OOM as Microsoft.Office.Interop.Outlook._MailItem).Reply() );
            }
            catch
            {
				try
				{
					oMail = new MailWrapper( AddinApp.Instance.OApp.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem)
						as Microsoft.Office.Interop.Outlook.MailItem );
				}
				catch
				{
					// If both attempts fail, oMail stays null and the first property access below
					// throws, which the catch logs.
					oMail = null;
				}
            }
            
             
            try
            {
                log.DebugFormat("Sending a response to a command mail: {0}", strSubject);
                oMail.OOM.Subject = strSubject;
                oMail.OOM.Categories = FendeLio.ERUtils.AppName;
                FendeLio.Messages.MailBody oBody = new FendeLio.Messages.MailBody(
                    string.Format(FendeLio.Globals.Lang["MAIL_CMDRESPONSE_BODY_PLAIN"], m_cmdMail.SenderName,
                        string.IsNullOrEmpty(Error) ? GetSuccessMessage() : Error ) );
                oBody.AppendNewLine();
                oBody.AppendNewLine();
                // The trial text is appended only when GetRest returns a nonzero value.
                if (AddinApp.Instance.Lib4Team.GetRest() != 0)
                    oBody.AppendLine(FendeLio.Globals.Lang["MAIL_TRIAL_BODY_PLAIN"]);
                oMail.SetBody(oBody);
                oMail.MailType = MailWrapper.ERMailType.Command;
                // The item is saved before Send is called.
                oMail.Save();
                oMail.Send();

                // Speed up delivery of notification mail
                AddinApp.Instance.SendReceiveNow();

                log.DebugFormat("The response ({0}) to command mail was sent successfully", strSubject);
            }
            catch (Exception e)
            {
                log.Warn(string.Format("Unable to send a response ({0}) to command mail. Exception follows:", strSubject), e);
            }
            finally
            {
                // Runs whether sending worked or not, so both wrappers are released on every path
                // through the try.
                if (oMail != null)
                    oMail.Dispose();
                if (m_bDisposeCmdMail)
                    m_cmdMail.Dispose();
            }

            // Restore application termination
            if (Command == FendeLio.Messages.MailCommands.GetLicense)
                AddinApp.Instance.DelayOutlookTermination = 0;
        }

        private MailWrapper m_cmdMail;
        private bool m_bDisposeCmdMail;
        private FendeLio.Logging.ERLogger log;
    }
}
