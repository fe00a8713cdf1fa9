using System;
using System.Diagnostics;
using FendeLio.Utils;
using System.Threading;
using System.Runtime.Remoting;
using FendeLio.Logging;

namespace FendeLio.AddinComm
{
	/// <summary>
	/// This class provides complete mechanism for transparent cross-appdomain and cross-process communication. 
	/// It manages connection, reconnection, execution of commands (queueing & synchronization), thread life-cycle etc. 
	/// The class manages and instance of an object hierarchy on a server (outer application) and client (addin) side. 
	/// Calling public methods of that instance will call a commands behind the scene.
	/// </summary>
	public abstract class AddinCommManager
	{
		public delegate void ConnectionStateChanged(AddinCommStatus oldState, AddinCommStatus newState);

		public delegate void ReportUnrecoverableFailure(Exception e);

		public event ConnectionStateChanged OnConnectionStateChangedEvent;

		public event CmdCompleted OnCmdCompletedEvent;

		private ReportUnrecoverableFailure reportUnrecoverableFailure;

		private Thread thread;
		private AddinCommStatus acommState;
		private int countdownSecs;
		private static ERLogger log;

		protected ACMessages cmdQueue;
		private ACMessage currentCmd;
		protected int extendBlockTimeout;
		protected System.Threading.AutoResetEvent threadTimerEvent = new AutoResetEvent(false);
		private DateTime countdownTime = DateTime.MinValue;
		private DateTime busySince = DateTime.MinValue;
		private int maxTimeout;
		protected int sleepDuration;
		protected CmdCompleted disconnectAsyncCallback;
		protected volatile bool Disconnecting;
		protected ManualResetEvent suspendEvent = new ManualResetEvent(false);
		protected volatile bool suspend;

		protected abstract int ManageConnection(RemotingException e);

		public AddinCommManager(int defCountdownSecs, ConnectionStateChanged stateChangedCallback, ReportUnrecoverableFailure failureProc)
		{
			log = new ERLogger(typeof(AddinCommManager));
			this.countdownSecs = defCountdownSecs;
			this.OnConnectionStateChangedEvent += stateChangedCallback;
			this.reportUnrecoverableFailure = failureProc;
			this.cmdQueue = new ACMessages();
		}

		public bool IsRunning()
		{
			return thread != null && thread.IsAlive;
		}

		public bool IsConnected()
		{
			return (ACommState == AddinCommStatus.OK ||
				ACommState == AddinCommStatus.WAITER_SERVER ||
				ACommState == AddinCommStatus.WAITER_CLIENT);
		}


		public virtual AddinCommStatus ACommState
		{
			get { return acommState; }
		}

		/// <summary>
		/// Only the manager thread may change the state, so listeners are always called on that
		/// thread.
		/// </summary>
		protected virtual void SetACommState(AddinCommStatus value, bool ignoreIfTheSame)
		{
			if (!IsItManagerThread())
				throw new APIUsageException("SetACommState() called from non-manager thread. It's a threading bug!");

			// With ignoreIfTheSame false, listeners are notified even if the state does not
			// change.
			if (acommState != value || !ignoreIfTheSame)
			{
				AddinCommStatus oldState = acommState;
				log.DebugFormat("AddinComm state changed from {0} to {1}", oldState.ToString(), value.ToString());

				acommState = value;

				if (OnConnectionStateChangedEvent != null)
				{
					OnConnectionStateChangedEvent(oldState, value);
				}
			}
		}

		protected void SetACommState(AddinCommStatus value)
		{
			SetACommState(value, true);
		}


		/// <summary>
		/// Reads seconds left since the countdown started, or minus the period when idle. Example:
		/// period 30, started 12 s ago gives 18; after 30 s it resets and gives -30.
		/// </summary>
		public int Countdown
		{
			get
			{
				if (countdownTime.Equals(DateTime.MinValue))
					return -countdownSecs;
				else
				{
					TimeSpan timespan = DateTime.UtcNow.Subtract(countdownTime);

					if (timespan.TotalSeconds < countdownSecs)
						return countdownSecs - (int)timespan.TotalSeconds;
					else
					{
						this.Countdown = 0;
						return -countdownSecs;
					}
				}

			}

			set
			{
				// Zero stops the countdown; a positive value also replaces the period; a negative
				// value restarts it with the old period.
				if (value == 0)
				{
					countdownTime = DateTime.MinValue;
					return;
				}

				if (value > 0) countdownSecs = value;
				countdownTime = DateTime.UtcNow;
			}
		}

		public void StartManager()
		{
			if (thread == null)
			{
				thread = new Thread(new ThreadStart(ThreadProc));
				thread.Start();
			}
			else
			{
				string msg = "Only one AddinCommManager thread can be started at the same time!";

				log.Fatal(msg);

				throw new APIUsageException(msg);
			}
		}


		/// <summary>
		/// Copied into a local so a concurrent reset between the check and the subtraction cannot
		/// be seen.
		/// </summary>
		public TimeSpan? BusyTimespan()
		{
			DateTime tmpBusySince = busySince;

			if (tmpBusySince != DateTime.MinValue)
				return DateTime.UtcNow - tmpBusySince;
			else
				return null;
		}

		public bool Busy
		{
			get
			{
				return (busySince != DateTime.MinValue);
			}

			set
			{
				if (value)
				{
					busySince = DateTime.UtcNow;
				}
				else
				{
					busySince = DateTime.MinValue;
					// Leaving busy also resets the accumulated timeout budget.
					maxTimeout = 0;
				}
			}
		}

		public bool IsResponding()
		{
			// Without a budget from running commands, 15 seconds is the limit before the thread
			// counts as hung.
			int timeout = maxTimeout == 0 ? 15000 : maxTimeout;

			log.DebugFormat("IsResponding() - timeout={0}", timeout);

			return IsResponding(timeout);
		}

		public bool IsResponding(int limitMilisec)
		{
			TimeSpan? busyTimespan = BusyTimespan();

			if (busyTimespan != null)
				return (busyTimespan.Value.TotalMilliseconds <= limitMilisec);
			else
				return true;			
		}

		public bool IsItManagerThread()
		{
			return Thread.CurrentThread.Equals(thread);
		}

		/// <summary>
		/// Returns true if woken by the event, false if the time elapsed.
		/// </summary>
		protected bool Sleep(int milisecs)
		{
			extendBlockTimeout = 0;
			bool timeout;

			while (true)
			{
				lock (cmdQueue)
				{
					// The event is only reset while the queue is empty under the lock, so a
					// command pushed just before cannot lose its wakeup.
					if (!cmdQueue.HasMessages())
					{
						threadTimerEvent.Reset();

						Busy = false;
					}
					// A pending suspend turns this sleep into an infinite wait.
					if (suspend)
					{
						milisecs = -1;
						suspend = false;
					}
				}

				log.DebugFormat("+++ The AddinComm manager thread is going to SLEEP for {0} miliseconds....", milisecs);

				// Signals Suspend callers that the thread has reached the wait.
				suspendEvent.Set();
				timeout = threadTimerEvent.WaitOne(milisecs, false);
				suspendEvent.Reset();

				log.DebugFormat("+++ The AddinComm manager thread is WAKING up (timeout={0})....", (!timeout).ToString());

				// If another suspend arrived while waking, go back to sleep instead of returning.
				if (!suspend) break;
			}

			return timeout;
		}

		public bool Suspend(int timeout)
		{
			if (!IsItManagerThread())
			{
				lock (cmdQueue)
				{
					this.suspend = true;

					// A busy thread reaches Sleep by itself; an idle one must be woken so it can
					// enter the suspended wait.
					if (!Busy) WakeupManager();
				}

				return suspendEvent.WaitOne(timeout, false);
			}
			else
			{
				throw new APIUsageException("You cannot call AddinCommManager.WaitAndSuspend() from AddinCommManager thread");
			}
		}

		public void Suspend()
		{
			Suspend(-1);
		}

		public bool WakeupManager()
		{
			return WakeupManager(null);
		}

		/// <summary>
		/// Wakes-up (sleeping) thread of the AddinCommManager. Usually called when a new command is inserted into threads command queue.
		/// </summary>
		/// <param name="messageFromQueue">If a new command was inserted into the queue, uses this parameter to identify it.
		/// Usually used to identify existing command currently executed by the thread and to provide a mechanism to ignore it.
		/// </param>
		public bool WakeupManager(ACMessage messageFromQueue)
		{
			// The manager thread never wakes itself; it is not waiting.
			if (IsItManagerThread())
				return false;

			lock (cmdQueue)
			{
				if (messageFromQueue != null)
				{
					// A message not yet reached will be picked up anyway; one at or before the
					// head forces a rewind so skipped commands get another chance.
					if (cmdQueue.IsMessageFoundAfterCurrent(messageFromQueue))
					{
						return false;
					}
					else
					{
						cmdQueue.ResetOnNextMessage();
					}
				}

				threadTimerEvent.Set();
			}

			return true;
		}

		/// <summary>
		/// Executes specified command on separate thread and returns immediatelly.
		/// All commands will be executed in the same order as they were called.
		/// </summary>
		public void ExecCmdNonBlock(ACMessage cmd)
		{
			ExecCmdNonBlock(cmd, null);
		}

		public virtual void ExecCmdNonBlock(ACMessage cmd, CmdCompleted callback)
		{
			log.DebugFormat("Queueing command \"{0}\" for execution", cmd.ToString());

			// A hung manager thread is restarted before queuing, so the command is not stuck
			// behind it; never from the thread itself.
			if (!IsResponding() && !IsItManagerThread())
			{
				log.Debug("Requesting restart of the manager thread, because apparently it is not responding...");
				RestartManager();
			}

			lock (cmdQueue)
			{
				// Callback and state are set before Push under the lock so the manager never sees
				// a half-prepared command.
				cmd.cmdComplCallback = callback;

				cmd.SetState(ACMessageState.QUEUED);
				cmdQueue.Push(cmd);
				WakeupManager();
			}

			log.Debug("The command has been queued");
		}

		/// <summary>
		/// Executes specified command on separate thread and blocks current thread till the command completes.
		/// All commands will be executed in the same order as they were called.
		/// </summary>
		public void ExecCmdBlock(ACMessage cmd)
		{
			ExecCmdBlock(cmd, cmd.MaxExecutionTime, true);
		}

		/// <summary>
		/// Executes specified command on separate thread and blocks current thread till the command completes or given time expires.
		/// All commands will be executed in the same order as they were called.
		/// </summary>
		/// <param name="cmd"></param>
		public void ExecCmdBlock(ACMessage cmd, int milisecs)
		{
			ExecCmdBlock(cmd, milisecs, true);
		}

		/// <summary>
		/// Executes specified command on separate thread and blocks current thread till the command completes or given time expires.
		/// All commands will be executed in the same order as they were called.
		/// By default if a command cannot be completed in a given time, the manager thread is restarted and command attempted to be re-issued once again.
		/// </summary>
		/// <param name="cmd"></param>
		/// <param name="milisecs"></param> 
		public bool ExecCmdBlock(ACMessage cmd, int milisecs, bool tryToRecover)
		{
			// On the manager thread the command runs inline, since waiting for itself would
			// deadlock.
			if (IsItManagerThread())
			{
				log.DebugFormat("ExecCmdBlock - called from the manager thread. Processing command \"{0}\" immediatelly", cmd.ToString());

				if (ProcessCommand(cmd))
				{
					if (cmd.Feedback_Terminate)
					{
						log.DebugFormat("Thread command \"{0}\" has requested the thread to terminate", cmd.ToString());

						// -1 ends the thread loop.
						sleepDuration = -1;
					}
					else if (cmd.Feedback_TestConnection)
					{
						log.DebugFormat("Thread command \"{0}\" has requested the thread to retest connection.  From inside ExecCmdBlock, such kind of request is not supported...", cmd.ToString());
					}
					else if (cmd.Feedback_SleepTime < sleepDuration)
					{
						sleepDuration = cmd.Feedback_SleepTime;
					}
				}
				return true;
			}
			else
			{
				// Locking the command keeps a concurrent blocking caller from submitting the same
				// command twice.
				lock (cmd)
				{
					this.ExecCmdNonBlock(cmd);

					log.DebugFormat("Blocking for {0} miliseconds at most till the command execution is complete", milisecs);

					if (!cmd.WaitForCompletion(milisecs))
					{
						if (tryToRecover)
						{
							bool hardRestart = false;

							//first, prolong the timeout if needed
							if (extendBlockTimeout > 0)
							{
								log.DebugFormat("The command {0} was not completed in time ({1} milisecs, but we were asked to extend timeout by {2} milisecs",
									cmd.ToString(), milisecs, extendBlockTimeout);

								if (!cmd.WaitForCompletion(extendBlockTimeout))
									hardRestart = true;
							}
							else
							{
								hardRestart = true;
							}

							if (hardRestart)
							{

								log.DebugFormat("The command {0} was not completed in time ({1} milisecs). Assuming the manager is not responding and therefore restarting the manager...",
									cmd.ToString(), milisecs);

								RestartManager();

								// extendBlockTimeout is 1000 after a restart, so the wait is one
								// second plus half the original limit before giving up.
								if (!cmd.WaitForCompletion(extendBlockTimeout) && !cmd.WaitForCompletion(milisecs / 2))
								{
									log.WarnFormat("Unable to execute command: {0}. Giving up...", cmd.ToString());

									throw new UnrecoverableFailureException(Globals.Lang["ERR_ADDINCOMM_UNABLE_TO_EXECCMD"]);
								}

							}

							// Returns false even if the command completes during the extended
							// wait.
							return false;
						}
						else
						{
							return false;
						}
					}
					else if (cmd.State == ACMessageState.FAILED && cmd.Exception != null)
					{
						// Failures are rethrown on the caller's thread.
						throw cmd.Exception;
					}
					else
					{
						return true;
					}
				}
			}
		}

		protected internal virtual void ACInternal_DoDisconnect(bool notifyPeer)
		{
			AddinCommConfig.Disconnect(notifyPeer);
			// Only OK moves to DISCONNECT; waiter states are left as they are.
			if (ACommState == AddinCommStatus.OK) SetACommState(AddinCommStatus.DISCONNECT);
			Disconnecting = false;
		}

		/// <summary>
		/// Forces a hard disconnect when the thread seems hung, unless called from that thread.
		/// </summary>
		private bool DIHard
		{
			get { return (!IsResponding() && !IsItManagerThread()); }
		}

		public void Disconnect(bool hard, bool notifyPeer, CmdCompleted asyncCallback)
		{
			DisconnectInternal(hard, false, notifyPeer, asyncCallback);
		}

		public void Disconnect(bool notifyPeer, CmdCompleted asyncCallback)
		{
			DisconnectInternal(DIHard, false, notifyPeer, asyncCallback);
		}

		public void Disconnect()
		{
			DisconnectInternal(DIHard, false, true, null);
		}

		public void Terminate(bool hard, bool notifyPeer, CmdCompleted asyncCallback)
		{
			DisconnectInternal(hard, true, notifyPeer, asyncCallback);
		}

		public void Terminate(bool notifyPeer, CmdCompleted asyncCallback)
		{
			DisconnectInternal(DIHard, true, notifyPeer, asyncCallback);
		}

		public void Terminate()
		{
			DisconnectInternal(DIHard, true, true, null);
		}

		private void DisconnectInternal(bool hard, bool terminate, bool notifyPeer, CmdCompleted asyncCallback)
		{
			if (!IsRunning())
			{
				log.WarnFormat("Attempted to disconnect when manager thread ({0}) is not running. Bug!",
					thread != null ? "state=" + thread.ThreadState.ToString() : "null");

				return;
			}

			log.InfoFormat("[{0} was requested ({1}, notifyPeer={2}, async={3})", 
				terminate ? "TERMINATE" : "DISCONNECT",
				hard ? "hard" : "soft", notifyPeer.ToString(), asyncCallback != null ? "yes" : "no");

			Disconnecting = true;

			if (hard)
			{
				if (!terminate)
				{
					RestartManager();
				}
				else
				{
					// The thread is aborted, so the link is closed here first, without notifying
					// the peer.
					AddinCommConfig.Disconnect(false);
					disconnectAsyncCallback = asyncCallback;
					thread.Abort();
					// Without a callback, wait up to half a second for the aborted thread to
					// finish.
					if (asyncCallback == null) thread.Join(500);	
				}
			}
			else
			{
				ACMessage cmd = terminate ? (ACMessage)new ACInternal_Terminate(this, notifyPeer) : new ACInternal_Disconnect(this, notifyPeer);
				if (asyncCallback != null)
				{
					ExecCmdNonBlock(cmd, asyncCallback);
				}
				else
				{
					// If the soft request is not done within six seconds, fall back to hard,
					// without notifying the peer.
					if (!ExecCmdBlock(cmd, 6000, false))
						DisconnectInternal(true, terminate, false, null);
				}
			}

			log.InfoFormat("]");
		}

		public void RestartManager()
		{
			// Only a live thread is restarted, whether running, sleeping or blocked; one that
			// is missing or has ended is left alone.
			if (thread == null || !thread.IsAlive)
			{
				log.WarnFormat("Attempted to restart the manager that it's not running or is suspended (threadstate={0})!",
					thread != null ? thread.ThreadState.ToString() : "null");

				return;
			}

			// Gives blocked callers one extra second after the restart.
			this.extendBlockTimeout = 1000;

			log.Warn("Restart of the manager thread requested. Processing...");

			this.Terminate(true, false, null);

			this.RestartManager_CleanUp();

			this.StartManager();

			log.Warn("The manager thread has been restarted successfully");
		}

		public virtual void RestartManager_CleanUp()
		{
			// Clearing the thread reference lets StartManager create a new one.
			thread = null;
			// The unfinished head command stays queued and is issued again by the new thread.
			if (currentCmd != null && currentCmd.State == ACMessageState.PROCESSING) currentCmd.SetState(ACMessageState.NOT_RUN);
			currentCmd = null;

			Countdown = 0;
			Busy = false;

			threadTimerEvent.Reset();
		}

		private void NextCmd(bool skip)
		{
			lock (cmdQueue)
			{
				// The first call of a pass has no current command, so nothing is removed.
				if (currentCmd != null)
				{
					if (skip)
						cmdQueue.SkipHead();
					else
						cmdQueue.RemoveHead();
				}

				if (cmdQueue.HasMessages())
					currentCmd = cmdQueue.Head();
				else
				{
					currentCmd = null;
					// An empty pass rewinds the index, so skipped commands are retried next time.
					cmdQueue.Reset();
				}

			}
		}

		public void ClearCmdQueue()
		{
			lock (cmdQueue)
			{
				cmdQueue.Clear();
			}
		}

		protected bool ProcessCommand(ACMessage cmd)
		{
			if (!cmd.NeedsProcessing())
			{
				log.DebugFormat("ProcessCommands() - Post-processing command \"{0}\" ...", cmd.ToString());
			}
			else
			{
				log.DebugFormat("ProcessCommands() - Picking up command \"{0}\" to process...", cmd.ToString());
				cmd.SetState(ACMessageState.PROCESSING);

				if (cmd.NeedsOpenConnection() && ACommState != AddinCommStatus.OK)
				{
					log.DebugFormat("The command \"{0}\" needs open connection, but current state is {1}. Skipping the command until next run", cmd.ToString(), ACommState.ToString());

					cmd.SetState(ACMessageState.NOT_RUN);
					cmd.Exception = null;
				}
				else
				{
					// Each command adds its time limit to the hang budget IsResponding uses.
					maxTimeout += cmd.MaxExecutionTime;

					if (!cmd.ProcessMessage(this))
					{
						//extend max timeout, so we know we were working on the command
						maxTimeout -= (cmd.MaxExecutionTime - 500);

						return false;
					}
				}
			}

			// The command goes back to NOT_RUN so it reruns after ThreadProc reconnects.
			if (cmd.State == ACMessageState.FAILED && cmd.Exception is RemotingException)
			{
				//this exception is handled by the manager mechanism itself, no more additional action needed - just rethrow, but first: clear out the exception and reschedule the command
				Exception e = cmd.Exception;

				cmd.Exception = null;
				cmd.SetState(ACMessageState.NOT_RUN);

				throw e;
			}
			else
			{
				// An unrecoverable failure is rethrown only when no caller was waiting to receive
				// it.
				if (!cmd.UnblockWaiters())
				{
					if (cmd.State == ACMessageState.FAILED && cmd.Exception is UnrecoverableFailureException)
					{
						throw cmd.Exception;
					}
				}

				//raise command completion callback
				if (cmd.cmdComplCallback != null) cmd.cmdComplCallback(this, cmd);
				if (OnCmdCompletedEvent != null) OnCmdCompletedEvent(this, cmd);

			}

			return true;
		}

		private bool ProcessCommands()
		{
			NextCmd(false);

			// A command left NOT_RUN or PROCESSING is skipped, not removed, and is retried on a
			// later pass.
			while (currentCmd != null)
			{
				//skip command if it didn't pass the connection test yet
				bool skip;


				if (!ProcessCommand(currentCmd))
				{
					skip = true;
				}
				else
				{
					//if the command returns some info, break the processing (probably the thread asked for recheck or other changes?)
					if (currentCmd.HasFeedback())
					{
						//do not call NextCmd as it will call only Remove/SkipHead methods of CollectionBase. CmdQueueManager will do the job
						return false;
					}

					// Skipped commands stay in the queue.
					skip = (currentCmd.State == ACMessageState.NOT_RUN || currentCmd.State == ACMessageState.PROCESSING);
				}

				NextCmd(skip);
			}

			return true;
		}

		protected virtual void ThreadProc()
		{
			Globals.logInfo3("AddinCommManager.ThreadProc", "{");

			try
			{
				while (true)
				{
					Busy = true;
					maxTimeout = 3000; //connection may take too long, so give it more time than a usual command
					sleepDuration = ManageConnection(null);

					bool newline = true;

					// A connection result of zero or less means no commands are run this round.
					if (sleepDuration > 0)
					{
						while (newline)
						{
							newline = false;
							try
							{
								// Repeats while commands return feedback; sleepDuration below zero
								// stops processing.
								while (sleepDuration >= 0 && !ProcessCommands())
								{
									if (currentCmd.Feedback_Terminate)
									{
										log.DebugFormat("Thread command \"{0}\" has requested the thread to terminate", currentCmd.ToString());

										sleepDuration = -1;
									}
									else if (currentCmd.Feedback_TestConnection)
									{
										log.DebugFormat("Thread command \"{0}\" has requested the thread to retest connection", currentCmd.ToString());

										// The shorter of the two sleep times wins.
										int sleepFeedback = ManageConnection(null);
										if (sleepFeedback < sleepDuration) sleepDuration = sleepFeedback;
									}
									else if (currentCmd.Feedback_SleepTime < sleepDuration)
									{
										sleepDuration = currentCmd.Feedback_SleepTime;
									}
								}
							}
							catch (RemotingException e)
							{
								maxTimeout += 3000; //connection may take too long, so give it more time than a usual command

								int sleepFeedback = ManageConnection(e);
								if (sleepFeedback < sleepDuration) sleepDuration = sleepFeedback;
								// After a remoting failure, processing starts over with the same
								// queue.
								currentCmd = null;
								newline = true;
							}
							catch (UnrecoverableFailureException e)
							{
								Busy = false;

								AddinCommConfig.Disconnect(true);

								log.Warn("The AddinComm manager thread has terminated due to UnrecoverableFailureException", e);

								// Reports the failure and ends the thread without sleeping again.
								reportUnrecoverableFailure(e);
								//raise failure event
								return;
							}
						}
					}

					// Negative sleep time is the termination request.
					if (sleepDuration < 0) break;

					Sleep(sleepDuration);
				}

				Busy = false;
				maxTimeout = 0;

				log.Debug("The AddinComm manager thread has terminated normally.");
			}
			catch (ThreadAbortException e)
			{
				log.Warn("AddinCommManager thread was aborted abnormally! This messure is used as a last resort only!", e);

				// Closes the link only if a mode is still active, since hard termination may
				// already have closed it.
				if (AddinCommConfig.CurrentMode != AddinCommMode.NONE) AddinCommConfig.Disconnect(false);

				if (disconnectAsyncCallback != null)
				{
					// The callback gets null because no command object exists for a hard
					// termination.
					disconnectAsyncCallback(this, null);
					disconnectAsyncCallback = null;
				}

				Disconnecting = false;
			}

			Globals.logInfo3("AddinCommManager.ThreadProc", "}");
		}
	}
}
