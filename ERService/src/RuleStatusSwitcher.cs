/*
 * Switches the active status into and out of the scheduler's status on each poll. Exec, or
 * ExecNowEx for an immediate run, reads the active status as a three-part name and hands it to
 * ExecEx. ExecEx turns a scheduled Free status into the last unscheduled status. It sends
 * "FromSchedule" back when a free-like status is active while the scheduler names a status other
 * than Free. Between polls it remembers the interval the user left, so that interval is not
 * applied again. It also keeps a flag telling whether the scheduled status showed a non-free part.
 * While Blocked is set, ExecEx_Blocked only shows a tray balloon and never switches.
 */
using System;
using FendeLio;
using FendeLio.Statuses;
using ERService.Gui;

namespace ERService
{
	//
	//	RuleStatusSwitcher
	//

	internal class RuleStatusSwitcher : PollingService2
	{
		private const string dbgMODULENAME	= "RuleStatusSwitcher";		// Modul name used in log warnings, error, ...
		private const string KEY			= "RuleStatusSwitcher";		// m_colPollingServices key name

		/// <summary>
		/// ExecEx sets at most one of OFF and ON per run, because their status tests need different
		/// first parts of the name. ANY is 0x4 | 0x8 = 0xc, for testing either bit.
		/// </summary>
		[Flags]
		public enum ExecResult: int
		{
			None			= 0,

			Pending			= 0x0001,

			FromScheduleOFF	= 0x0004,
			FromScheduleON	= 0x0008,
			FromScheduleANY	= 0x000c,
		}

		/// <summary>
		/// ExecEx tests each bit on its own. ALL is -1 with every bit set, so both the OFF and the
		/// ON step run.
		/// </summary>
		[Flags]
		public enum ExecRule: int
		{
			FromScheduleOFF	= 0x0004,
			FromScheduleON	= 0x0008,
			FromScheduleALL	= 0x000c,

			ALL				= -1,
		}

		#region Private variables

		private ScheduleStatusProvider	m_ScheduleStatusProvider		= null;

		/// <summary>
		/// The schedule interval the user switched away from. While the current interval still
		/// matches it by Tag and EqualTo, the back-to-schedule step sends nothing.
		/// </summary>
		private FendeLio.Schedules.DateTimeInterval	m_dtiScheduleIgnoredInterval	= null;
		/// <summary>
		/// Set once the active FromSchedule status shows a non-free part, and cleared when the
		/// active root leaves FromSchedule. It gates the User/Command case of the OFF step.
		/// </summary>
		private bool					m_bActiveFromScheduleHasNonFreeInterval	= false;

		private bool					m_bBlocked								= false;
		/// <summary>
		/// Interval that was current when blocking began, or for which the blocked balloon was
		/// already shown. It limits the balloon to once per interval.
		/// </summary>
		private FendeLio.Schedules.DateTimeInterval	m_dtiScheduleBlockedInterval	= null;

		private SystrayComponent		m_tray = null;

		#endregion Private variables


		//
		//	Constructor & Destructor
		//
		public RuleStatusSwitcher(PollingServiceTimer tmr,
								  EPollingServicePriority nPriority,
								  ScheduleStatusProvider oScheduleStatusProvider,
								  SystrayComponent tray)
			: base(tmr, nPriority)
		{
			this.m_ScheduleStatusProvider	= oScheduleStatusProvider;
			this.m_tray						= tray;
		}


		//
		//	Properties
		//
		public override string Key
		{
			get { return KEY; }
		}

		
		/// <summary>
		/// Any change of value resets the ignored interval, the blocked interval and the non-free
		/// flag, so no state carries across modes.
		/// </summary>
		public bool Blocked
		{
			get { return m_bBlocked; }
			set
			{
				if( m_bBlocked != value )
				{
					m_bBlocked									= value;
					m_bActiveFromScheduleHasNonFreeInterval		= false;
					m_dtiScheduleIgnoredInterval				= null;
					m_dtiScheduleBlockedInterval				= null;

					if( m_bBlocked )
					{
						// The provider is read on the STA thread. From another thread the read is
						// queued, and the blocked interval is filled in only when the queued
						// delegate runs.
						if( STAInvoker.Instance.IsSTAThread() )
							m_ScheduleStatusProvider.GetCurrentStatusNameAndInterval( out m_dtiScheduleBlockedInterval );
						else
							STAInvoker.Instance.BeginInvoke(
								new STAInvoker.SimpleDelegate(
									delegate()
									{
										m_ScheduleStatusProvider.GetCurrentStatusNameAndInterval( out m_dtiScheduleBlockedInterval );
									}
								)
							);
					}
				}
			}
		}



		//
		//	Other public methods
		//
		public RuleStatusSwitcher.ExecResult ExecNowEx()
		{
			return ExecNowEx(ExecRule.ALL);
		}

		/// <summary>
		/// On the STA thread the run is synchronous and its real result is returned. Otherwise the
		/// run is queued, Pending is returned and the queued run's result is dropped.
		/// </summary>
		public RuleStatusSwitcher.ExecResult ExecNowEx(ExecRule nRule)
		{
			if( STAInvoker.Instance.IsSTAThread() )
				return ExecEx(EExecFrom.ExecNow, nRule);
			else
			{
				STAInvoker.Instance.BeginInvoke(
					new STAInvoker.SimpleDelegate(
						delegate()	{ ExecEx(EExecFrom.ExecNow, nRule); }
					)
				);
				return ExecResult.Pending;
			}
		}
		
		/// <summary>
		/// arName must hold at least three parts, and each predicate needs all three to match
		/// exactly. For example {"", "FromCalendar", "Free"} is calendar-free but not plain free,
		/// and {"FromSchedule", "", "Free"} is schedule-free only.
		/// </summary>
		private static bool IsStatusFree(string[] arName)
		{
			return( arName[2] == "Free" &&
					String.IsNullOrEmpty( arName[1] ) &&
					String.IsNullOrEmpty( arName[0] ) );
		}

		private static bool IsStatusCalendarEmpty(string[] arName)
		{
			return( String.IsNullOrEmpty( arName[2] ) &&
					arName[1] == "FromCalendar" &&
					String.IsNullOrEmpty( arName[0] ) );
		}

		private static bool IsStatusCalendarFree(string[] arName)
		{
			return( arName[2] == "Free"				&&
					arName[1] == "FromCalendar"		&&
					String.IsNullOrEmpty( arName[0] ) );
		}


		private static bool IsStatusSkypeEmpty(string[] arName)
		{
			return( String.IsNullOrEmpty( arName[2] ) &&
					arName[1] == "FromSkype" &&
					String.IsNullOrEmpty( arName[0] ) );
		}

		private static bool IsStatusSkypeOnline(string[] arName)
		{
			return( arName[2] == "Online"			&&
					arName[1] == "FromSkype"		&&
					String.IsNullOrEmpty( arName[0] ) );
		}


		private static bool IsStatusScheduleFree(string[] arName)
		{
			return( arName[2] == "Free"	&&
					String.IsNullOrEmpty( arName[1] ) &&
					arName[0] == "FromSchedule" );
		}



		#region Overrides of PollingService2

		//
		//	PollingService methods
		//

		protected override void Exec(FendeLio.PollingService2.EExecFrom nFrom)
		{
			ExecEx(nFrom, ExecRule.ALL);
		}

		protected virtual RuleStatusSwitcher.ExecResult ExecEx(FendeLio.PollingService2.EExecFrom nFrom, ExecRule nRule)
		{
			RuleStatusSwitcher.ExecResult	nRes		= RuleStatusSwitcher.ExecResult.None;
			StatusStore						oStatuses	= FendeLio.Application.FendeLioApp.Instance.Statuses;

			string[]						arName		= oStatuses.GetActiveStatusFullNameAsArray3(false);
			string							strStatus	= null;
			FendeLio.Schedules.DateTimeInterval						dtiCurrent	= null;


			// In blocked mode none of the interval tracking below runs and no status command is
			// sent.
			if( Blocked )
				return ExecEx_Blocked(oStatuses, arName);




			// Once set, the non-free flag sticks while the root stays FromSchedule. A scheduled
			// status with a middle part, or a leaf other than Free, sets it, and a later scheduled
			// Free keeps it.
			if( arName[0] != "FromSchedule" )
				m_bActiveFromScheduleHasNonFreeInterval = false;
			else if( !m_bActiveFromScheduleHasNonFreeInterval )
			{
				if(	!String.IsNullOrEmpty( arName[1] ) ||
					( !String.IsNullOrEmpty( arName[2] ) &&
					  arName[2] != "Free" ) )
				{
					m_bActiveFromScheduleHasNonFreeInterval = true;
					Globals.logInfo3( "RuleStatusSwitcher.ExecEx", "\n\tActiveFromSchedule.HasNonFreeInterval!\n\t" + oStatuses.GetActiveStatusFullName(false) );
				}

			}


			// Runs once per unhandled change of the previous root and decides whether the current
			// schedule interval is to be ignored.
			if( !oStatuses.PrevActiveRootNameHandled )
			{
				oStatuses.PrevActiveRootNameHandled	= true;

				// The provider is queried at most once per run, and the ON step below reuses
				// strStatus and dtiCurrent.
				if( strStatus == null )
					strStatus = m_ScheduleStatusProvider.GetCurrentStatusNameAndInterval( out dtiCurrent );


				// An empty calendar or Skype status leaves the change unhandled, so the decision
				// is retried on the next poll.
				if( IsStatusCalendarEmpty( arName ) || IsStatusSkypeEmpty( arName ) )
				{
					oStatuses.PrevActiveRootNameHandled = false;
				}
				else if( strStatus == "Free" || dtiCurrent == null )
				{
					// There is no scheduled status right now, so there is nothing to ignore.
					m_dtiScheduleIgnoredInterval	= null;
				}

				//
				//	Active status is "Free" (also from calendar or Skype) -> remember the interval to ignore
				//
				else if( IsStatusFree( arName ) || IsStatusCalendarFree( arName ) || IsStatusSkypeOnline( arName ) )
				{
					// Worked case: the interval with tag 7 is active and the user picks Free.
					// PrevActiveRootName is FromSchedule, so interval 7 is stored. The ON step
					// then finds it unchanged and does not switch back until interval 7 ends or
					// another one starts.
					if( oStatuses.PrevActiveRootName == "FromSchedule" )
						//	Active status is previous "from schedule" status
						m_dtiScheduleIgnoredInterval	= dtiCurrent;
					else if( m_dtiScheduleIgnoredInterval != null )
					{
						// A user move between free-like statuses while an interval is ignored
						// moves the ignore to the current interval. Any other previous root drops
						// it.
						if( oStatuses.PrevActiveRootName == "Free"			||
							oStatuses.PrevActiveRootName == "FromCalendar"	||
							oStatuses.PrevActiveRootName == "FromSkype" )
							//	Active status is set by the user
							m_dtiScheduleIgnoredInterval	= dtiCurrent;
						else
							//	Active status isn't neither previous "from schedule" nor user set one
							m_dtiScheduleIgnoredInterval	= null;
					}
					
				}
				else
					m_dtiScheduleIgnoredInterval	= null;
			}


			//
			//	Free from schedule
			//
			if( (nRule & RuleStatusSwitcher.ExecRule.FromScheduleOFF) != 0 && IsStatusScheduleFree( arName ) )
			{
				bool	bSwitch2NextState	= false;
				// Target of the OFF switch: the last status set outside the schedule, or "Free"
				// when none was recorded.
				string	strDefFreeStatus	= String.IsNullOrEmpty(oStatuses.LastUnscheduledStatusName) ?
												"Free" :
												oStatuses.LastUnscheduledStatusName;

				switch( oStatuses.PrevActiveRootChangedBy )
				{
				//
				//	Scheduled status set by PollingService: turn it off
				//
				case ESetStatusBy.PollingService:
					bSwitch2NextState	= true;
					break;

				//
				//	New status set by the user
				//
				case ESetStatusBy.User:
				case ESetStatusBy.Command:
					//	Turn it on only when there was a non-free interval running
					if(	m_bActiveFromScheduleHasNonFreeInterval &&
						( strDefFreeStatus == "FromCalendar" || strDefFreeStatus == "FromSkype" ) )
						bSwitch2NextState	= true;
					break;

				//
				//	Initiated by a status provider
				//
				case ESetStatusBy.StatusProvider:
					break;

				//
				//	Unknonwn initiator
				//
				default:
					// Any other initiator only logs an assertion and switches nothing.
					Globals.logAssert( false, "RuleStatusSwitcher.ExecEx", "oStatuses.PrevActiveRootChangedBy != " + oStatuses.PrevActiveRootChangedBy.ToString() );
					break;
				}


				if( bSwitch2NextState )
				{
					FendeLio.Application.FendeLioApp.Instance.ACommManager.ExecCmdNonBlock(
						new FendeLio.AddinComm.Messages.ACNotifyAll_ActiveStatusItemChanged( strDefFreeStatus ).
							SetInfo( ESetStatusBy.PollingService, "FromScheduleOFF" )
					);

					nRes |= RuleStatusSwitcher.ExecResult.FromScheduleOFF;
				}
			}


			//
			//	Back to schedule
			//
			if( (nRule & RuleStatusSwitcher.ExecRule.FromScheduleON) != 0 )
			{
				//
				//	BUG FIX:
				//	SkypeStatusProvider and CalendarStatusProvider can set new statuses independently from the scheduler.
				//	When sceduled interval has been started then there is no possibility to switch back to previous state
				//	until sceduled state is active or a new scheduled interval starts.
				//
				if( IsStatusFree( arName ) || IsStatusCalendarFree( arName ) || IsStatusSkypeOnline( arName ) )
				{
					// Fetched here only when the handling block above did not already fetch it.
					if( strStatus == null )
						strStatus = m_ScheduleStatusProvider.GetCurrentStatusNameAndInterval( out dtiCurrent );

					// An ignored interval lapses when no interval is current or the current one
					// differs. For example, schedule ID 7 followed by ID 9 differs by Tag, and the
					// same ID with another span fails EqualTo.
					if( m_dtiScheduleIgnoredInterval != null )
					{
						if( dtiCurrent == null )
						//	Interval finished
						{
							m_dtiScheduleIgnoredInterval	= null;
						}
						else if( (int)m_dtiScheduleIgnoredInterval.Tag != (int)dtiCurrent.Tag || !m_dtiScheduleIgnoredInterval.EqualTo( dtiCurrent ) )
						//	Another interval started
						{
							m_dtiScheduleIgnoredInterval	= null;
						}
					}


					// Switch back only when a scheduled status other than Free is current and its
					// interval is not being ignored.
					if( strStatus != "Free" && m_dtiScheduleIgnoredInterval == null )
					{
						FendeLio.Application.FendeLioApp.Instance.ACommManager.ExecCmdNonBlock(
							new FendeLio.AddinComm.Messages.ACNotifyAll_ActiveStatusItemChanged( "FromSchedule" ).
								SetInfo( ESetStatusBy.PollingService, "FromScheduleON" )
						);

						nRes |= RuleStatusSwitcher.ExecResult.FromScheduleON;
					}
				}
			}

			return nRes;
		}


		/// <summary>
		/// Follows the ON step's interval test but only informs: it shows the tray balloon at most
		/// once per scheduled interval and never changes the status. Its only result is None.
		/// </summary>
		protected virtual RuleStatusSwitcher.ExecResult ExecEx_Blocked(StatusStore oStatuses, string[] arActiveName)
		{
			//
			//	Set PrevActiveRootNameHandled to false every time the active rule status changes
			//
			if( !oStatuses.PrevActiveRootNameHandled )
				oStatuses.PrevActiveRootNameHandled	= true;

			if( IsStatusFree( arActiveName ) || IsStatusCalendarFree( arActiveName ) || IsStatusSkypeOnline( arActiveName ) )
			{
				FendeLio.Schedules.DateTimeInterval	dtiCurrent	= null;
				string	strStatus	= m_ScheduleStatusProvider.GetCurrentStatusNameAndInterval( out dtiCurrent );

				if( m_dtiScheduleBlockedInterval != null )
				{
					if( dtiCurrent == null )
					//	Interval finished
					{
						m_dtiScheduleBlockedInterval	= null;
					}
					else if( (int)m_dtiScheduleBlockedInterval.Tag != (int)dtiCurrent.Tag || !m_dtiScheduleBlockedInterval.EqualTo( dtiCurrent ) )
					//	Another interval started
					{
						m_dtiScheduleBlockedInterval	= null;
					}
				}

				// Storing dtiCurrent keeps the balloon from repeating on every poll of the same
				// interval.
				if( strStatus != "Free" && m_dtiScheduleBlockedInterval == null )
				{
					m_dtiScheduleBlockedInterval = dtiCurrent;
					m_tray.ShowBallonScheduledStatusCantAutoOn();
				}
			}

			return RuleStatusSwitcher.ExecResult.None;
		}
		#endregion
	}	// class RuleStatusSwitcher
}
