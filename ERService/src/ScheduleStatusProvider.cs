/*
 * Provides the scheduler's status as a virtual status named "FromSchedule".
 * GetCurrentStatusInfoSTA finds the schedule interval covering the current minute and reports that
 * schedule's status name. When no interval applies or a lookup fails, it reports "Free".
 * GetCurrentStatusNameAndInterval hands the name and interval to callers such as
 * RuleStatusSwitcher, which reads "Free" as no scheduled status.
 */
using System;
using Microsoft.Win32;
using FendeLio;
using FendeLio.Application;
using FendeLio.AddinComm;
using FendeLio.Statuses;
using FendeLio.Schedules;


namespace ERService
{
	//
	//	ScheduleStatusProvider
	//
	internal class ScheduleStatusProvider: VirtualStatusProvider
	{
		private const string dbgMODULENAME	= "SchedulerStatusProvider";		// Modul name used in log warnings, error, ...

		//
		//	CurrentStatusInfoEx
		//
		public class CurrentStatusInfoEx: VirtualStatusProvider.CurrentStatusInfo
		{
			/// <summary>
			/// dtiCurrent.Tag == schedule ID
			/// </summary>
			/// <value></value>
			public DateTimeInterval		dtiCurrent		= null;

			/// <summary>
			/// The schedule ID comes from the interval's Tag, and is -1 when there is no current
			/// interval.
			/// </summary>
			public int					ScheduleID
			{
				get
				{
					if( dtiCurrent != null )
						return (int)dtiCurrent.Tag;
					else
						return -1;
				}
			}
		}

		//
		//	Constructor & Init
		//
		public ScheduleStatusProvider(AddinCommManager manager)
			: this(manager, null)
		{
		}

		protected ScheduleStatusProvider(AddinCommManager manager, StatusStore statusStore)
			: base(VirtualStatusProvider.EProviderType.V1S1, 60 * 1000, manager, statusStore)
		{
			Init();
		}


		public ScheduleStatusProvider(AddinCommManager manager, PollingServiceTimer tmr, EPollingServicePriority nPriority)
			: this(manager, null, tmr, nPriority)
		{
		}

		protected ScheduleStatusProvider(AddinCommManager manager, StatusStore statusStore,
										 PollingServiceTimer tmr, EPollingServicePriority nPriority)
			: base(VirtualStatusProvider.EProviderType.V1S1, tmr, nPriority, manager, statusStore)
		{
			Init();
		}


		private void Init()
		{
		}

		//
		public override string Key	{ get { return "FromSchedule"; } }

		public override string UserFriendlyName	{ get { return "Scheduler"; } }

		//
		//	Other methods
		//
		public override string VirtualStatusName
		{
			get { return "FromSchedule"; }
		}

		/// <summary>
		/// Returns null with a null interval when the base provider has no valid info. Otherwise it
		/// returns the info's name and interval. The info must be a CurrentStatusInfoEx, or the
		/// cast throws.
		/// </summary>
		public string GetCurrentStatusNameAndInterval( out DateTimeInterval dtiCurrent )
		{
			CurrentStatusInfoEx	ex = (CurrentStatusInfoEx)GetCurrentStatusInfo();

			if( ex == null || !ex.Valid() )
			{
				dtiCurrent	= null;
				return null;
			}
			else
			{
				dtiCurrent	= ex.dtiCurrent;
				return ex.Name;
			}
		}


		//
		//	Must be called in STA thread
		//
		protected override CurrentStatusInfo  GetCurrentStatusInfoSTA()
		{
			CurrentStatusInfoEx				oInfo		= new CurrentStatusInfoEx();
			StatusScheduleList				lstSchedules= FendeLioApp.Instance.Schedules;
			// Lookups are at minute precision, since the time used has its seconds dropped.
			DateTime						dtNow		= DateTools.NowNoSeconds;
			FendeLio.Schedules.StatusSchedule	oSchedule	= null;


			//
			//	Init
			//
			oInfo.Name			= "Free";
			// These defaults give Free with no labels, and each early return below except the
			// retry keeps Free as the name.
			oInfo.StateLabel	= null;
			oInfo.StateTooltip	= null;


			//
			//	Do stuff
			//
			if( lstSchedules == null )
			{
				Globals.logAssert( false, "SchedulerStatusProvider.GetCurrentStatusInfoSTA", "lstSchedules != null" );
				oInfo.StateLabel	= Globals.Lang["LID_STATUSPROVIDER_UNKNOWNERROR_LBL"];
				oInfo.StateTooltip	= Globals.Lang["LID_STATUSPROVIDER_UNKNOWNERROR_TT"];
				return oInfo;
			}


			//
			//	Find current interval
			//
			oInfo.dtiCurrent = lstSchedules.BuildedIntervals.FindScheduleInterval( dtNow );
			if( oInfo.dtiCurrent != null )
			{
				//	Make local copy, so that we could change the interval tag
				oInfo.dtiCurrent = new DateTimeInterval( oInfo.dtiCurrent );
			}


			//
			//	Try to find current schedule
			//
			if( oInfo.ScheduleID == -1 )
				return oInfo;


			//
			//	Find current schedule
			//
			oSchedule	= lstSchedules.FindByID( oInfo.ScheduleID );

			// A missing schedule also clears the interval, so callers see Free with no interval.
			if( oSchedule == null )
			{
				Globals.logAssert( false, "SchedulerStatusProvider.GetCurrentStatusInfoSTA", "lstSchedules.FindByID != null" );
				oInfo.StateLabel	= Globals.Lang["LID_STATUSPROVIDER_UNKNOWNERROR_LBL"];
				oInfo.StateTooltip	= Globals.Lang["LID_STATUSPROVIDER_UNKNOWNERROR_TT"];
				oInfo.dtiCurrent	= null;
				return oInfo;
			}

			// An unknown status name triggers a resync of the schedules and then a fresh lookup by
			// recursion.
			if( !FendeLioApp.Instance.Statuses.ContainsItem( oSchedule.StatusName ) )
			{
				Globals.logAssert( false, "SchedulerStatusProvider.GetCurrentStatusInfoSTA", "Statuses.ContainsItem( oSchedule.StatusName )" );		// This should not happen, as we always check if the status between all active statuses...
				lstSchedules.SyncWithStatuses();
				//	BUG FIX: & -> &amp;
				//	什么地方没有将StatusName更新为xml中name(如果不同的话)
				return GetCurrentStatusInfoSTA();
			}

			oInfo.Name	= oSchedule.StatusName;

			return oInfo;

		}
	}	// SchedulerStatusProvider
}
