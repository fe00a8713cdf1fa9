using System;
using System.Threading;
using System.Runtime.Remoting;

using FendeLio.Logging;

namespace FendeLio.AddinComm
{
	/// A message to the server. Override this class if you want to implement your own .NET Remoting
	/// messages to the server. Client code can override this too, however sending messages back to the
	/// client is not possible, since the server class does not interact with us back.
	/// A \ref ACResultMessage is better for this.
	public abstract class ACMessage
	{
		/// <summary>
		/// The logger is static and shared; it is created once by the first message constructed.
		/// </summary>
		protected ACMessage()
		{
			if (log == null) 
				log = new ERLogger(typeof(ACMessage));
			
			SetState(ACMessageState.NEW);
		}
		protected ACMessage(int maxExecTime) : this()
		{
			this.maxExecutionTime = maxExecTime;
		}

		/// <summary>
		/// stateSince is kept in UTC; StateSince converts it to local time.
		/// </summary>
		private ACMessageState state;
		private DateTime stateSince;  // what time was the status of this message changed

		// The method to call when this command needs to be send to the addins or server connection manager
		public abstract void Run();   

		/// Does this message return no result?
		public abstract bool IsVoid();
	
		// Saves the exception that is thrown by the Run method
		private Exception exception;
		/// The last exception thrown by \ref Run(). Usually this does NOT mean that the command
		/// was not executed properly!
		public Exception Exception { 
			get {
				return exception;
			}
			set {
				exception = value;
				// Assigning any non-null exception marks the message FAILED; clearing it does not
				// restore the state.
				if (value != null) 
					SetState(ACMessageState.FAILED); 
			} 
		}
		
		/// Set this to false if you are an event that can be aggregated together and that
		/// needs to be run in sync with the calling message.
		/// This should return true by default.
		public virtual bool NeedsOpenConnection() { 
			return true; 
		} 
		
		/// Set this to true if your event should be run at another time / in background thread.
		public virtual bool RunAsynchroniously() { 
			return false; 
		}
		
		/// Since the server's current thread can be blocked by code that is running on the client
		/// we need some way to indicate how long we want to wait.
		/// Set this if you don't want to have a 3 seconds time-out (default).
		/// This value is only used if this is an synchronized event.
		private int maxExecutionTime = 3000;
		public int MaxExecutionTime { get { return maxExecutionTime; } set { maxExecutionTime = value; } }

		// The separate thread that eventually calls \ref Run
		Thread asyncThread;		
		AddinCommManager manager;
		
		// call this message on the manager and tell him that we are ready (the manager object
		// will shutdown the connection if there are no pending commands or if there is a pendingSync
		// message
		public bool ProcessMessage(AddinCommManager manager)
		{
			// Returns true when Run has finished on this thread, false when it was started on a
			// new thread and is still pending.
			if (!this.RunAsynchroniously()) 
			{
				ProcessMessageInternal();
				return true;
			}
			else
			{
				// The manager is stored only for the async path, where it is woken after Run.
				this.manager = manager;
				asyncThread = new Thread(new ThreadStart(this.ProcessMessageInternal));
				asyncThread.Start();
				return false;
			}
		}
		
		private void ProcessMessageInternal()
		{
			try 
			{ 
				this.Run(); 
			}
			catch (RemotingException ex) 
			{
				log.Warn("Unable to execute the command \"" + ToString() + "\" due to RemotingException", ex);
				this.Exception = ex;
			}
			catch(Exception ex) 
			{	
				this.Exception = ex;
			}
			
			// Synchronous messages never touch manager here, since it is only set on the async
			// path.
			if (this.RunAsynchroniously() && manager.IsRunning()) 
			{
				log.DebugFormat("Asynchronious message \"{0}\" was processed", ToString());
				manager.WakeupManager(this);
			}
		}
		
		
		public ACMessageState State { get { return state; } }
		/// In case of the current state indicated by \ref State, at what time/date was
		/// this state entered?
		public DateTime StateSince { get { return stateSince.ToLocalTime(); } }
		public TimeSpan StateTimespan { get { return DateTime.UtcNow - stateSince; } }
		
		/// Changes the state of this message and remembers when it was changed.
		internal protected void SetState(ACMessageState state)
		{
			this.stateSince = DateTime.UtcNow;
			this.state = state;	
		}
		
		/// Called by the client; checks if this event should be queued for execution. If this event is aggregated
		/// already it should NOT be queued to the clients (senders of this event).
		public bool NeedsProcessing() 
		{
			// COMPLETED or FAILED messages are not queued again.
			return state == ACMessageState.QUEUED || state == ACMessageState.NOT_RUN || state == ACMessageState.NEW;
		}

		/// Returns true of the event has special action requirements, that is if we need
		/// to request the server to sleep or disconnect all clients.
		internal bool HasFeedback() { return feedback != 0; }
		
		
		/// After the call to \ref Run this can optionally specify some action requirements 
		/// the Manager should take. These requirements are then later delegated to \ref AddinCommManager.
		internal int feedback;
		/// Terminate action: setting this to true requests the termination.
		public bool Feedback_Terminate
		{
			// Feedback codes: -2 terminate, -1 test connection, positive values a sleep time in
			// ms, 0 none; setting false leaves the code unchanged.
			get { return feedback == -2; }
			set { if (value) this.feedback = -2; }
		}
		/// Test connection status: setting this to true tells the server to execute the 
		/// action, and on failure (returning null lifetime service) shut itself down. This
		/// also means that on-shutdown addins are saved and properly shut-down.
		public bool Feedback_TestConnection
		{
			get { return feedback == -1; }
			set { if (value) this.feedback = -1; }
		}
		/// Sleep action: setting this to a non-zero value will cause the server to go to
		/// sleep for the specified amount of milliseconds.
		public int Feedback_SleepTime
		{
			get { return feedback <= 0 ? 0 : feedback; }
			// Setting 0 clears any pending feedback, including terminate or test.
			set { if (value >= 0) this.feedback = value; }
		}

		/// After the message getting processed the client sets the commands state
		/// to \ref ACMessageState.Completed. Any waiting command could now proceed.
		/// That is done in \ref AddinCommManager.WaitForCompletion .
		internal CmdCompleted cmdComplCallback;
		bool isWaitingForCompletion;
		/// <summary>
		/// The caller must hold the lock on this message, as Monitor.Wait requires; returns false
		/// on timeout.
		/// </summary>
		internal bool WaitForCompletion(int timeout) 
		{
			this.isWaitingForCompletion = true;
			return System.Threading.Monitor.Wait(this, timeout);
		}
		internal bool UnblockWaiters()
		{
			lock (this) 
			{
				// Pulse is skipped when nobody called WaitForCompletion, and false tells the
				// caller so.
				if (!isWaitingForCompletion) return false;

				Monitor.PulseAll(this);
				isWaitingForCompletion = false;
				return true;
			}
		}
		
		public override string ToString()
		{
			return "Name/type: \"" + GetType().Name + "\"; State: \"" + State.ToString() + "\""; 
		}
		
		static ERLogger log;
		public bool LogFailure()
		{
			// The static logger is normally set already by the constructor.
			if (log == null) log = new ERLogger(GetType());

			if (State != ACMessageState.FAILED)
				return false;

			log.Warn("!!!! " + ToString() + " FAILED !!!!", Exception);
			return true;
		}
	}

	/// A message to the server that doesn't need a return value.
	public abstract class ACVoidMessage : ACMessage
	{
		protected ACVoidMessage() : base() { }
		protected ACVoidMessage(int maxExecTime) : base(maxExecTime) { }
		
		public override bool IsVoid() { return true; }
		
		public override string ToString()
		{
			return "ACVoidMessage - " + base.ToString();
		}
	}
}
