//////////////////////////////////////////////////////////////////////////
namespace FendeLio {
	using System;
	using System.Collections.Generic;

	using FendeLio.Logging;

	//////////////////////////////////////////////////////////////////////
	public class PollingServiceTimer {
		/// <summary>
		/// Shares one Windows Forms timer among keyed clients. Each tick calls every enabled
		/// client's handler in priority order, and the timer runs only while at least one client is
		/// enabled.
		/// </summary>
		private const string dbgMODULENAME = "PollingServiceTimer";

		//////////////////////////////////////////////////////////////////////

		private System.Windows.Forms.Timer m_ctlTimer = null;
		/// <summary>
		/// Nominal tick period in milliseconds. With rounding on, ticks line up with multiples of
		/// this value counted from midnight.
		/// </summary>
		private int m_nTimerInterval = 0;
		/// <summary>
		/// When true, each restart works out the time left to the next interval boundary instead of
		/// reusing the fixed interval.
		/// </summary>
		private bool m_bRoundTimer = false;

		private TimerClients m_lstClients;

		/// <summary>
		/// One registration. Start and Stop switch Enabled, and Priority sets the calling order
		/// within a tick.
		/// </summary>
		private class TimerClient {
			private string m_sKey;
			public bool Enabled;
			public System.EventHandler Handler;
			public int Priority;

			public TimerClient(string sKey) {
				m_sKey = sKey;
			}

			public string Key { get { return m_sKey; } }
		}
		/// <summary>
		/// Keeps each client both in a list, which fixes the calling order, and in a map keyed by
		/// Key for lookups; Add and Remove keep the two in step.
		/// </summary>
		private class TimerClients {
			private List<TimerClient> m_lstClients;
			private Dictionary<string, TimerClient> m_mapClients;

			public TimerClients() {
				m_lstClients = new List<TimerClient>();
				m_mapClients = new Dictionary<string, TimerClient>();
			}

			public int Count { get { return m_lstClients.Count; } }
			public TimerClient this[int i] { get { return m_lstClients[i]; } }

			public TimerClient Find(string sKey) {
				TimerClient oClient = null;
				if(!m_mapClients.TryGetValue(sKey, out oClient))
					return null;
				return oClient;
			}

			public void Add(TimerClient oClient) { Add(oClient, true); }
			/// <summary>
			/// Removing first lets a second Add with the same key replace the earlier entry instead
			/// of throwing on the duplicate map key. Passing false for bSort leaves the list in
			/// insertion order until Sort is called.
			/// </summary>
			public void Add(TimerClient oClient, bool bSort) {
				Remove(oClient.Key);

				m_mapClients.Add(oClient.Key, oClient);
				m_lstClients.Add(oClient);
				if(bSort)
					m_lstClients.Sort(SortCmpPriority);
			}
			public void Sort() {
				m_lstClients.Sort(SortCmpPriority);
			}
			public void Remove(string sKey) {
				if(!m_mapClients.ContainsKey(sKey))
					return;

				m_mapClients.Remove(sKey);
				// Only the first list entry with the key is removed, which is enough because Add
				// never lets a key appear twice.
				for(int i = 0; i < m_lstClients.Count; i++) {
					if(m_lstClients[i].Key == sKey) {
						m_lstClients.RemoveAt(i);
						return;
					}
				}
			}

			/// <summary>
			/// Example: x.Priority 2 and y.Priority 1 give c = 1, negated to -1, so x sorts first.
			/// List.Sort is not stable, so clients with equal priority have no fixed order among
			/// themselves.
			/// </summary>
			private int SortCmpPriority(TimerClient x, TimerClient y) {
				// return -1 if x < y, 0 if x == y, 1 if x > y
				// TimerClients with higher priority get placed before those with lower priority

				// we work with positive numbers, so x < y cooresponds with x - y < 0
				int c = x.Priority - y.Priority;
				if(c > 0)
					c = 1;
				else if(c < 0)
					c = -1;

				c = -c;	// negate return value to have higher priorities mapped to "smaller" elements

				return c;
			}
		}

		//////////////////////////////////////////////////////////////////////

		public PollingServiceTimer()
			: this(60000) { }
		/// <summary>
		/// Whole-second intervals turn rounding on: 60000 or 5000 rounds, 1500 does not.
		/// </summary>
		public PollingServiceTimer(int nInterval)
			: this(nInterval, nInterval % 1000 == 0) { }
		public PollingServiceTimer(int nInterval, bool bRoundTimer) {
			m_nTimerInterval = nInterval;
			// The shared timer stays disabled until the first client calls Start.
			m_ctlTimer = STAInvoker.Instance.CreateTimer(m_nTimerInterval);
			m_ctlTimer.Enabled = false;
			m_ctlTimer.Tick += new EventHandler(OnTimer);

			m_bRoundTimer = bRoundTimer;

			m_lstClients = new TimerClients();
		}

		/// <summary>
		/// Stops and releases the timer and drops the client list, so the instance cannot be used
		/// afterwards, including by any PollingService2 still attached to it.
		/// </summary>
		public void Dispose() {
			if(m_ctlTimer.Enabled)
				m_ctlTimer.Stop();
			m_ctlTimer.Dispose();
			m_ctlTimer = null;

			m_lstClients = null;
		}

		/// <summary>
		/// New clients start disabled, so attaching never causes a tick. A repeated key replaces
		/// the old client, including its enabled state.
		/// </summary>
		public void Attach(string sKey, System.EventHandler fnHandler, EPollingServicePriority nPriority) {
			TimerClient oClient = new TimerClient(sKey);
			oClient.Enabled = false;
			oClient.Handler = fnHandler;
			oClient.Priority = (int)nPriority;
			m_lstClients.Add(oClient);
		}

		public void Detach(string sKey) {
			m_lstClients.Remove(sKey);
		}

		public bool EnabledAny {
			get {
				for(int i = 0; i < m_lstClients.Count; i++) {
					if(m_lstClients[i].Enabled)
						return true;
				}
				return false;
			}
		}
		/// <summary>
		/// An unknown key logs an assertion and reports false rather than throwing.
		/// </summary>
		public bool Enabled(string sKey) {
			TimerClient oClient = m_lstClients.Find(sKey);
			if(null == oClient) {
				Globals.logAssert(false, "PollingServiceTimer.Enabled", string.Format("Exists({0})", sKey));
				return false;
			}

			return oClient.Enabled;
		}

		/// <summary>
		/// An unknown key logs an assertion and changes nothing. The timer is started only when
		/// idle, so a second client's Start does not restart a period already running.
		/// </summary>
		public void Start(string sKey) {
			TimerClient oClient = m_lstClients.Find(sKey);
			if(null == oClient) {
				Globals.logAssert(false, "PollingServiceTimer.Start", string.Format("Exists({0})", sKey));
				return;
			}

			oClient.Enabled = true;		// we'll get enabled state in OnTimer
			if(!m_ctlTimer.Enabled)
				m_ctlTimer_Start();
		}

		/// <summary>
		/// Unlike Start, an unknown key is ignored silently. The timer is disabled once the last
		/// enabled client stops.
		/// </summary>
		public void Stop(string sKey) {
			TimerClient oClient = m_lstClients.Find(sKey);
			if(null == oClient)
				return;

			oClient.Enabled = false;	// we'll get enabled state in OnTimer
			if(m_ctlTimer.Enabled && !EnabledAny)
				m_ctlTimer.Enabled = false;
		}

		//////////////////////////////////////////////////////////////////////
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		private void OnTimer(object sender, EventArgs e) {
			DateTime tiStart = DateTime.Now;
			bool bEnabledAny = EnabledAny;
			// A tick that arrives after every client was stopped, or after the timer was disabled,
			// does nothing.
			if(!bEnabledAny || !m_ctlTimer.Enabled)
				return;
			// Stopping while the handlers run keeps the timer from counting during them; the
			// restart below begins a new period.
			if(bEnabledAny)
				m_ctlTimer.Stop();

			for(int i = 0; i < m_lstClients.Count; i++) {
				TimerClient oClient = m_lstClients[i];
				if(oClient.Enabled) {
					if(null == oClient.Handler) {
						Globals.logAssert(false, "PollingServiceTimer.OnTimer", string.Format("HasHandler({0})", oClient.Key));
					}
					else {
						// Handlers get this timer as sender. Enabled is read for each client as
						// the loop reaches it, so a Stop made by an earlier handler takes effect
						// later in the same tick.
						oClient.Handler(this, e);
					}
				}
			}

			// The restart passes the tick's start time so that rounding can subtract the time the
			// handlers used.
			if(bEnabledAny)
				m_ctlTimer_Start(tiStart);
		}

		private void m_ctlTimer_Start() {
			m_ctlTimer_Start(null);
		}
		/// <summary>
		/// Without rounding the fixed interval is reused. With rounding the interval is recomputed
		/// from pdtOccur, or from the current time when pdtOccur is null, as it is for a call from
		/// Start.
		/// </summary>
		private void m_ctlTimer_Start(DateTime? pdtOccur) {
			if(!m_bRoundTimer) {
				// (re-)use default timer
				if(m_ctlTimer.Interval != m_nTimerInterval)
					m_ctlTimer.Interval = m_nTimerInterval;
			}
			else {
				// A non-null placeholder so that CalcRoundedInterval fills in the next tick's
				// time; the returned interval is what the timer actually uses.
				DateTime? tiNextOccur = new DateTime?(new DateTime());
				int nIntervalNext = CalcRoundedInterval(pdtOccur, m_nTimerInterval, ref tiNextOccur);
				m_ctlTimer.Interval = nIntervalNext;
			}

			m_ctlTimer.Start();
		}

		/// <summary>
		/// Returns the milliseconds until just past the next multiple of nInterval since midnight.
		/// Example: with nInterval 60000, a tick at 10:15:30.250 is 36930250 ms, the remainder is
		/// 30250, so 29750 ms are left; fuzz is 600, clamped to 100; handlers that took 200 ms
		/// leave 29550, and the final +1 gives 29551.
		/// </summary>
		private static int CalcRoundedInterval(DateTime? pdtOccur, int nInterval, ref DateTime? pdtNextOccur) {
			DateTime tiNow = DateTime.Now;

			DateTime tiOccur = (pdtOccur.HasValue ? pdtOccur.Value : tiNow);

			int nOccurRida =
					(tiOccur.Hour * 3600 + tiOccur.Minute * 60 + tiOccur.Second) * 1000 + tiOccur.Millisecond;

			// About 1% of the interval, rounded (60000 gives 600, 5000 gives 50). It is then
			// clamped to 1..100 ms and used as the shortest wait allowed.
			int nRoundFuzzy = (nInterval + 50) / 100;	// 1% fuzziness for rounding to avoid 1ms timer restarts

			int nIntervalNext = nInterval - (nOccurRida % nInterval);

			if(nRoundFuzzy > 100)
				nRoundFuzzy = 100;	// 100ms fuzziness at most
			else if(nRoundFuzzy <= 0)
				nRoundFuzzy = 1;	// 1ms fuzziness at least

			if(nIntervalNext <= 0) {
				Globals.logAssert(false, "PollingServiceTimer.CalcRoundedInterval", "nIntervalNext > 0");
				// this should never happen!
			}
			// A boundary only a few milliseconds away would give an almost immediate tick, so the
			// wait is raised to at least the fuzz value.
			if(nIntervalNext < nRoundFuzzy)
				nIntervalNext = nRoundFuzzy;

			if(pdtOccur.HasValue) {
				try {
					// Time spent since the tick, mostly in the handlers. The wait is shortened by
					// it but never falls below the fuzz value.
					int nTimePassed = (int)(tiNow - tiOccur).TotalMilliseconds;
					if(nTimePassed > 0) {
						nIntervalNext -= nTimePassed;	// decrement interval by time that has already passed
						if(nIntervalNext < nRoundFuzzy)
							nIntervalNext = nRoundFuzzy;
					}
				}
				catch { /* ignore */ }
			}

			// add 1ms so we are even more sure that we're into the next interval
			nIntervalNext++;

			if(pdtNextOccur.HasValue)
				pdtNextOccur = tiNow.AddMilliseconds(nIntervalNext);

			return nIntervalNext;
		}
		//////////////////////////////////////////////////////////////////////
	}
	//////////////////////////////////////////////////////////////////////
	public abstract class PollingService2 {
		/// <summary>
		/// Logger named after the concrete subclass.
		/// </summary>
		protected ERLogger m_log = null;

		private PollingServiceTimer m_tmr = null;
		/// <summary>
		/// True only when the constructor created its own timer. A timer passed in by the caller
		/// may be shared and is left alive on Dispose.
		/// </summary>
		bool m_bDisposeTimer = false;
		
		//////////////////////////////////////////////////////////////////////
		public abstract string Key { get; }

		/// <summary>
		/// Tells Exec whether it was called from a timer tick or from ExecNow; ExecNow is another
		/// name for DirectCall.
		/// </summary>
		protected enum EExecFrom { TimerProc, DirectCall, ExecNow = DirectCall }
		protected abstract void Exec(EExecFrom nFrom);
		//////////////////////////////////////////////////////////////////////

		public PollingService2() : this(new PollingServiceTimer(), true, EPollingServicePriority.Normal) { }
		public PollingService2(int nInterval) : this(new PollingServiceTimer(nInterval), true, EPollingServicePriority.Normal) { }
		public PollingService2(PollingServiceTimer tmr) : this(tmr, false, EPollingServicePriority.Normal) { }
		public PollingService2(PollingServiceTimer tmr, EPollingServicePriority nPriority) : this(tmr, false, nPriority) { }

		/// <summary>
		/// Key is read here, in the base constructor, before the subclass constructor body runs, so
		/// an override must not depend on state that body sets. The service is attached disabled
		/// until StartTimer.
		/// </summary>
		protected PollingService2(PollingServiceTimer tmr, bool bDisposeTimer, EPollingServicePriority nPriority) {
			m_log = new ERLogger(this.GetType());
			
			m_tmr = tmr;
			m_tmr.Attach(Key, new EventHandler(OnTimer), nPriority);
			m_bDisposeTimer = bDisposeTimer;
		}

		/// <summary>
		/// Detaches by Key, so Key must return the same value it returned at construction.
		/// </summary>
		public virtual void Dispose() {
			m_tmr.Detach(Key);

			if(m_bDisposeTimer)
				m_tmr.Dispose();
		}

		public bool Enabled { get { return m_tmr.Enabled(Key); } }

		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]		
		public void StartTimer() {
			// A call from another thread is queued to the STA thread and returns before the timer
			// starts. The Synchronized lock on this instance covers only the queuing.
			if(!STAInvoker.Instance.IsSTAThread()) {
				STAInvoker.Instance.BeginInvoke(new STAInvoker.SimpleDelegate(StartTimerSTA));
				return;
			}

			StartTimerSTA();
		}
		/// <summary>
		/// The start is skipped when the key is already enabled, but OnStartTimer runs on every
		/// call.
		/// </summary>
		private void StartTimerSTA() {
			if(!m_tmr.Enabled(Key))
				m_tmr.Start(Key);
			OnStartTimer();
		}
		protected virtual void OnStartTimer() { }

		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]		
		public void StopTimer() {
			if(!STAInvoker.Instance.IsSTAThread()) {
				STAInvoker.Instance.BeginInvoke(new STAInvoker.SimpleDelegate(StopTimerSTA));
				return;
			}

			StopTimerSTA();
		}
		/// <summary>
		/// Likewise, OnStopTimer runs whether or not the key was enabled.
		/// </summary>
		private void StopTimerSTA() {
			if(m_tmr.Enabled(Key))
				m_tmr.Stop(Key);
			OnStopTimer();
		}
		protected virtual void OnStopTimer() { }
					
		/// <summary>
		/// Runs Exec at once on the STA thread, or queues it there, whether or not the timer is
		/// enabled.
		/// </summary>
		public void ExecNow() {
			if(!STAInvoker.Instance.IsSTAThread()) {
				STAInvoker.Instance.BeginInvoke(new STAInvoker.SimpleDelegate(ExecNowSTA));
				return;
			}

			ExecNowSTA();
		}
		private void ExecNowSTA() {
			Exec(EExecFrom.DirectCall);
		}

		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		void OnTimer(object sender, EventArgs e) {
			// Checks the key's enabled state again just before Exec.
			if(this.Enabled)
				Exec(EExecFrom.TimerProc);
		}
	}
	//////////////////////////////////////////////////////////////////////
	public abstract class PollingService {
		/// <summary>
		/// A single service with its own timer. Start and Stop switch it on the STA thread, and
		/// each tick goes to the overridable TimerProc.
		/// </summary>
		protected ERLogger m_log = null;

		protected System.Windows.Forms.Timer m_timer;
		/// <summary>
		/// Start and Stop set this at once on the calling thread, while the timer itself changes
		/// state later when the call is queued; volatile makes the new value visible to the tick
		/// handler.
		/// </summary>
		volatile bool m_bEnabled = false;
			
		public PollingService(int nInterval) {
			m_log = new ERLogger(this.GetType());
			m_timer = STAInvoker.Instance.CreateTimer(nInterval);
			m_timer.Tick += new EventHandler(RealTimerProc);
		}
		
		public virtual void Dispose() {
			if(m_timer.Enabled)
				m_timer.Stop();
			m_timer.Dispose();
			m_timer = null;
		}

		/// <summary>
		/// Reports the timer's own state, which lags m_bEnabled while a queued Start or Stop is
		/// pending.
		/// </summary>
		public bool IsRunning() { return m_timer.Enabled; }

		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public void Start() {
			m_log.DebugFormat("Starting {0} polling service ...", this.GetType().Name);
			
			m_bEnabled = true;

			if(STAInvoker.Instance.IsSTAThread())
				StartInternal();
			else
				STAInvoker.Instance.BeginInvoke(new STAInvoker.SimpleDelegate(StartInternal));
		}
		protected virtual void StartInternal() {
			if(!m_timer.Enabled) {
				m_timer.Enabled = true;
			
				m_log.DebugFormat("{0} polling service started", this.GetType().Name);
			}
		}

		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public void Stop() {
			m_log.DebugFormat("Stopping {0} polling service ...", this.GetType().Name);

			m_bEnabled = false;

			if(STAInvoker.Instance.IsSTAThread())
				StopInternal();
			else
				STAInvoker.Instance.BeginInvoke(new STAInvoker.SimpleDelegate(StopInternal));
		}
		protected virtual void StopInternal() {
			if(m_timer.Enabled) {
				m_timer.Enabled = false;

				m_log.DebugFormat("{0} polling service stopped", this.GetType().Name);
			}
		}

		public void ExecNow() {
			if(STAInvoker.Instance.IsSTAThread())
				ExecNowInternal();
			else
				STAInvoker.Instance.BeginInvoke(new STAInvoker.SimpleDelegate(ExecNowInternal));
		}
		/// <summary>
		/// Calls TimerProc directly and skips the enabled check in RealTimerProc, so it runs
		/// whether or not the service is started.
		/// </summary>
		protected virtual void ExecNowInternal() {
			TimerProc(this, null);
		}

		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		void RealTimerProc(object sender, EventArgs e) {
			// Both must hold. A Stop from another thread clears m_bEnabled at once, so ticks that
			// arrive before StopInternal runs are dropped.
			if(m_bEnabled && IsRunning())
				TimerProc(sender, e);
		}
		/// <summary>
		/// Stopping and starting again restarts the count, so the next tick comes a full interval
		/// after this point; overrides call this last.
		/// </summary>
		protected virtual void TimerProc(object sender, EventArgs e) {
			m_timer.Stop();
			m_timer.Start();
		}
	}

	/// <summary>
	/// Calls its delegate on each tick until one call succeeds, then stops itself. Start must be
	/// called to begin.
	/// </summary>
	public class RunOnceService : PollingService {
		public delegate void VoidDelegate();
		public delegate bool CondDelegate();
		
		VoidDelegate voidDelegate = null;
		CondDelegate condDelegate = null;

		public RunOnceService(int interval, VoidDelegate del)
			: base(interval) {
			voidDelegate = del;
		}

		public RunOnceService(int interval, CondDelegate del)
			: base(interval) {
			condDelegate = del;
		}

		protected override void TimerProc(object sender, EventArgs e)
		{
			// A VoidDelegate counts as success unless it throws; a CondDelegate succeeds when it
			// returns true. If neither is set, the first tick counts as success and stops the
			// service.
			bool success = true;
			try {
				if(voidDelegate != null)
					voidDelegate();
				else if(condDelegate != null)
					success = condDelegate();
			}
			catch { success = false; }

			// Stop also clears m_bEnabled, so no further tick reaches this method. On failure the
			// base restarts the timer for another try.
			if(success) {
				Stop();
				return;
			}

			base.TimerProc(sender, e);
		}
	}

	//////////////////////////////////////////////////////////////////////
}
//////////////////////////////////////////////////////////////////////////
