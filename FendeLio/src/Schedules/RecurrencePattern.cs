/*
 * Defines a recurring schedule that can repeat daily, on weekdays, weekly, monthly on a fixed day,
 * monthly on an Nth weekday, or follow an explicit list of custom intervals. Every type keeps its
 * own interval and day-mask fields, and the active type decides which ones the general properties
 * read and write. The pattern round-trips through an XML element and through a registry key using
 * the same attribute or value names. GetOccurrencesEx expands the pattern into concrete dated
 * intervals. GetFirstOccurrenceDate, IsOccurrencesOverlaps and the text formatters are built on it
 * or on the same fields.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Microsoft.Win32;
using FendeLio;
using FendeLio.Mail;
using FendeLio.Settings;

namespace FendeLio.Schedules
{
	public class RecurrencePattern : IXmlSerializable
	{
		#region My Declarations

		private const string dbgMODULENAME = "RecurrencePattern";
		/// <summary>
		/// Default cap on how many occurrences GetOccurrencesEx returns when the caller passes no
		/// limit.
		/// </summary>
		public const int MAX_OCCURRENCES = 999;

		/// <summary>
		/// Selects which of the per-type interval and mask fields below are active. The inactive
		/// ones keep their values, so switching type and back restores earlier settings.
		/// </summary>
		private ERecurrenceType m_nType;
		private DateTime m_dtStartDate;
		/// <summary>
		/// Start and end are times of day relative to midnight of each occurrence date. The end
		/// time may carry a Days part, so an occurrence can run past midnight.
		/// </summary>
		private TimeSpan m_tsStartTime;
		private TimeSpan m_tsEndTime;

		private int m_nIntervalDaily1;
		private int m_nIntervalDaily2;
		private int m_nIntervalWeekly;
		private int m_nIntervalMonthly;
		private int m_nIntervalMonthNth;

		private DayOfWeekMask m_nDayMaskDaily1;
		private DayOfWeekMask m_nDayMaskDaily2;
		private DayOfWeekMask m_nDayMaskWeekly;
		private DayOfWeekMask m_nDayMaskMonthNth;

		private int m_nDayOfMonth;			// recurrence type = Monthly
		private ERecurrenceInstance m_nInstance;		// recurrence type = MonthNth
		private bool m_bNoEndDate;
		/// <summary>
		/// Only consulted when m_bNoEndDate is false.
		/// </summary>
		private DateTime m_dtEndDate;
		private DateTimeIntervalList m_lstCustom;	// recurrence type = Custom

		#endregion My Declarations

		#region public Constructors

		/// <summary>
		/// Defaults start the pattern at the rounded "now" value from DateTools, with a 30-minute
		/// length and one occurrence per day. Each per-type field is seeded so that switching type
		/// later gives a sensible pattern anchored on the same start date.
		/// </summary>
		public RecurrencePattern()
		{
			DateTime dt = DateTools.NowPlus30MinRounded();

			m_nType = ERecurrenceType.Daily1;
			m_dtStartDate = new DateTime(dt.Year, dt.Month, dt.Day);
			m_tsStartTime = new TimeSpan(0, dt.Hour, dt.Minute, 0);
			m_tsEndTime = m_tsStartTime + new TimeSpan(0, 30, 0);

			m_nIntervalDaily1 = 1;
			m_nIntervalDaily2 = 1;
			m_nIntervalWeekly = 1;
			m_nIntervalMonthly = 1;
			m_nIntervalMonthNth = 1;

			// Daily1 covers every day and Daily2 covers weekdays only. Weekly and MonthNth default
			// to the single weekday of the start date.
			m_nDayMaskDaily1 = DayOfWeekMask.Days;
			m_nDayMaskDaily2 = DayOfWeekMask.WeekDays;
			m_nDayMaskWeekly = DateTools.DayOfWeekMask(m_dtStartDate);
			m_nDayMaskMonthNth = DateTools.DayOfWeekMask(m_dtStartDate);

			m_nDayOfMonth = dt.Day;
			m_nInstance = DateTools.DayOfMonthInstance(dt);
			// The end date is set one week ahead but has no effect while NoEndDate stays true.
			m_bNoEndDate = true;
			m_dtEndDate = m_dtStartDate + new TimeSpan(7, 0, 0, 0);
			m_lstCustom = new DateTimeIntervalList();
		}
		public RecurrencePattern(RecurrencePattern p)
		{
			CopyFrom(p);
		}

		/// <summary>
		/// Copies every field, including those of inactive types. The custom list is rebuilt from
		/// new DateTimeInterval objects, so later edits to either pattern's list do not affect the
		/// other.
		/// </summary>
		public void CopyFrom(RecurrencePattern p)
		{
			m_nType				= p.m_nType;
			m_dtStartDate		= p.m_dtStartDate;
			m_tsStartTime		= p.m_tsStartTime;
			m_tsEndTime			= p.m_tsEndTime;
			m_nIntervalDaily1	= p.m_nIntervalDaily1;
			m_nIntervalDaily2	= p.m_nIntervalDaily2;
			m_nIntervalWeekly	= p.m_nIntervalWeekly;
			m_nIntervalMonthly	= p.m_nIntervalMonthly;
			m_nIntervalMonthNth	= p.m_nIntervalMonthNth;
			m_nDayMaskDaily1	= p.m_nDayMaskDaily1;
			m_nDayMaskDaily2	= p.m_nDayMaskDaily2;
			m_nDayMaskWeekly	= p.m_nDayMaskWeekly;
			m_nDayMaskMonthNth	= p.m_nDayMaskMonthNth;
			m_nDayOfMonth		= p.m_nDayOfMonth;
			m_nInstance			= p.m_nInstance;
			m_bNoEndDate		= p.m_bNoEndDate;
			m_dtEndDate			= p.m_dtEndDate;
			
			m_lstCustom = new DateTimeIntervalList();
			for (int i = 0; i < p.m_lstCustom.Count; ++i)
				m_lstCustom.Add(new DateTimeInterval(p.m_lstCustom[i]));
		}

		/// <summary>
		/// Compares all fields, including the ones the current type does not use. Two patterns that
		/// differ only in an inactive type's interval are therefore unequal. Custom intervals must
		/// match pairwise in the same order.
		/// </summary>
		public bool EqualTo(RecurrencePattern p)
		{
			if (m_nType			!= p.m_nType			||
				m_dtStartDate	!= p.m_dtStartDate		||
				m_tsStartTime	!= p.m_tsStartTime		||
				m_tsEndTime		!= p.m_tsEndTime		||
				m_nIntervalDaily1	!= p.m_nIntervalDaily1	||
				m_nIntervalDaily2	!= p.m_nIntervalDaily2	||
				m_nIntervalWeekly	!= p.m_nIntervalWeekly	||
				m_nIntervalMonthly  != p.m_nIntervalMonthly	||
				m_nIntervalMonthNth	!= p.m_nIntervalMonthNth||
				m_nDayMaskDaily1	!= p.m_nDayMaskDaily1	||
				m_nDayMaskDaily2	!= p.m_nDayMaskDaily2	||
				m_nDayMaskWeekly	!= p.m_nDayMaskWeekly	||
				m_nDayMaskMonthNth	!= p.m_nDayMaskMonthNth	||
				m_nDayOfMonth		!= p.m_nDayOfMonth		||
				m_nInstance			!= p.m_nInstance		||
				m_bNoEndDate		!= p.m_bNoEndDate		||
				m_dtEndDate			!= p.m_dtEndDate)
				return false;

			if (m_lstCustom.Count != p.m_lstCustom.Count)
				return false;
			for (int k = 0; k < p.m_lstCustom.Count; ++k)
				if (!m_lstCustom[k].EqualTo(p.m_lstCustom[k]))
					return false;
				
			return true;
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Reads the element layout that WriteToXml produces. The reader must be positioned on a
		/// Pattern element whose attributes hold every field. That element is followed by a
		/// CustomIntervals element with a Count attribute and exactly that many Interval elements.
		/// A missing attribute makes int.Parse throw, because GetAttribute returns null.
		/// </summary>
		public RecurrencePattern(XmlReader reader)
		{
			ERUtils.XmlVerifyCurrentElement(reader, "Pattern");
			// The depth of the Pattern element is remembered so the reader can be advanced past
			// its end tag once the children are read.
			int nCurrDepth = reader.Depth;

			m_nType				=	(ERecurrenceType)(int.Parse(reader.GetAttribute("Type")));
			m_dtStartDate		=	DateTools.DateFromInnerString(reader.GetAttribute("StartDate"));
			m_tsStartTime		=	DateTools.TimeSpanFromInnerString(reader.GetAttribute("StartTime"));
			m_tsEndTime			=	DateTools.TimeSpanFromInnerString(reader.GetAttribute("EndTime"));
			m_nIntervalDaily1	=	int.Parse(reader.GetAttribute("IntervalD1"));
			m_nIntervalDaily2	=	int.Parse(reader.GetAttribute("IntervalD2"));
			m_nIntervalWeekly	=	int.Parse(reader.GetAttribute("IntervalW"));
			m_nIntervalMonthly	=	int.Parse(reader.GetAttribute("IntervalM"));
			m_nIntervalMonthNth	=	int.Parse(reader.GetAttribute("IntervalMN"));
			m_nDayMaskDaily1	=	DateTools.DayOfWeekMaskFromInnerString(reader.GetAttribute("DayMaskD1"));
			m_nDayMaskDaily2	=	DateTools.DayOfWeekMaskFromInnerString(reader.GetAttribute("DayMaskD2"));
			m_nDayMaskWeekly	=	DateTools.DayOfWeekMaskFromInnerString(reader.GetAttribute("DayMaskW"));
			m_nDayMaskMonthNth	=	DateTools.DayOfWeekMaskFromInnerString(reader.GetAttribute("DayMaskMN"));
			m_nDayOfMonth		=	int.Parse(reader.GetAttribute("DayOfMonth"));
			m_nInstance			=	(ERecurrenceInstance)(int.Parse(reader.GetAttribute("Instance")));
			m_bNoEndDate		=	int.Parse(reader.GetAttribute("NoEndDate")) != 0;
			m_dtEndDate			=	DateTools.DateFromInnerString(reader.GetAttribute("EndDate"));
			m_lstCustom			=	new DateTimeIntervalList();

			ERUtils.XmlMoveToNext(reader);
			ERUtils.XmlVerifyCurrentElement(reader, "CustomIntervals");
			// Count controls how many Interval elements are read. Entries beyond Count are not
			// added to the list but are skipped by the final read-to-end call.
			int cnt	= int.Parse(reader.GetAttribute("Count"));
			for (int i = 0; i < cnt; ++i)
			{
				DateTimeInterval pi = null;
				ERUtils.XmlMoveToNext(reader);
				ERUtils.XmlVerifyCurrentElement(reader, "Interval");
				pi = new DateTimeInterval(DateTools.DateTimeFromInnerString(reader.GetAttribute("StartDate")),
					DateTools.TimeSpanFromInnerString(reader.GetAttribute("Duration")));
				pi.NoEnd = int.Parse(reader.GetAttribute("NoEnd")) != 0;
				m_lstCustom.Add(pi);
			}
			//read '/CustomIntervals' and move to '/Pattern'
			ERUtils.XmlReadUpToElementEnd(reader, nCurrDepth);
		}

		/// <summary>
		/// Reads the values that WriteToReg stores, using the same names as the XML attributes.
		/// Custom intervals come from numbered subkeys and are added in the order that Subkeys
		/// returns them. A missing CustomIntervals subkey leaves the list empty.
		/// </summary>
		public RecurrencePattern(RegistryFrontend reg)
		{
			m_nType				=	(ERecurrenceType)(int.Parse(reg.GetString("Type")));
			m_dtStartDate		=	DateTools.DateFromInnerString(reg.GetString("StartDate"));
			m_tsStartTime		=	DateTools.TimeSpanFromInnerString(reg.GetString("StartTime"));
			m_tsEndTime			=	DateTools.TimeSpanFromInnerString(reg.GetString("EndTime"));
			m_nIntervalDaily1	=	int.Parse(reg.GetString("IntervalD1"));
			m_nIntervalDaily2	=	int.Parse(reg.GetString("IntervalD2"));
			m_nIntervalWeekly	=	int.Parse(reg.GetString("IntervalW"));
			m_nIntervalMonthly	=	int.Parse(reg.GetString("IntervalM"));
			m_nIntervalMonthNth	=	int.Parse(reg.GetString("IntervalMN"));
			m_nDayMaskDaily1	=	DateTools.DayOfWeekMaskFromInnerString(reg.GetString("DayMaskD1"));
			m_nDayMaskDaily2	=	DateTools.DayOfWeekMaskFromInnerString(reg.GetString("DayMaskD2"));
			m_nDayMaskWeekly	=	DateTools.DayOfWeekMaskFromInnerString(reg.GetString("DayMaskW"));
			m_nDayMaskMonthNth	=	DateTools.DayOfWeekMaskFromInnerString(reg.GetString("DayMaskMN"));
			m_nDayOfMonth		=	int.Parse(reg.GetString("DayOfMonth"));
			m_nInstance			=	(ERecurrenceInstance)(int.Parse(reg.GetString("Instance")));
			m_bNoEndDate		=	int.Parse(reg.GetString("NoEndDate")) != 0;
			m_dtEndDate			=	DateTools.DateFromInnerString(reg.GetString("EndDate"));
			m_lstCustom			=	new DateTimeIntervalList();

			// WriteToReg creates this subkey only when there is at least one custom interval.
			if (reg.HasSubkey(@"CustomIntervals"))
			{
				RegistryFrontend regCI = new RegistryFrontend(reg.CurrentKey, @"CustomIntervals", false, false);
				string[] skeys = regCI.Subkeys;
				if (skeys != null && skeys.Length > 0)
				{
					foreach (string s in skeys)
					{
						RegistryFrontend regI = new RegistryFrontend(regCI.CurrentKey, s, false, false);
						DateTimeInterval pi = null;
						pi = new DateTimeInterval(
							DateTools.DateTimeFromInnerString(regI.GetString("StartDate")),
							DateTools.TimeSpanFromInnerString(regI.GetString("Duration"))	);
						pi.NoEnd = int.Parse(regI.GetString("NoEnd")) != 0;
						m_lstCustom.Add(pi);
						regI.Close();
					}
				}
				regCI.Close();
			}
		}
		#endregion

		#region IXmlReadWrite Members
		/// <summary>
		/// Writes a Pattern element with one attribute per field and a nested CustomIntervals
		/// element. Its Count attribute comes before the Interval children, because the XML
		/// constructor reads that count to know how many children to expect. Boolean flags are
		/// written as "1" or "0".
		/// </summary>
		public void WriteToXml(XmlWriter writer)
		{
			writer.WriteStartElement("Pattern");
			
			writer.WriteAttributeString("Type",			((int)m_nType).ToString());
			writer.WriteAttributeString("StartDate",	DateTools.DateToInnerString(m_dtStartDate));
			writer.WriteAttributeString("StartTime",	DateTools.TimeSpanToInnerString(m_tsStartTime));
			writer.WriteAttributeString("EndTime",		DateTools.TimeSpanToInnerString(m_tsEndTime));
			writer.WriteAttributeString("IntervalD1",	m_nIntervalDaily1.ToString());
			writer.WriteAttributeString("IntervalD2",	m_nIntervalDaily2.ToString());
			writer.WriteAttributeString("IntervalW",	m_nIntervalWeekly.ToString());
			writer.WriteAttributeString("IntervalM",	m_nIntervalMonthly.ToString());
			writer.WriteAttributeString("IntervalMN",	m_nIntervalMonthNth.ToString());
			writer.WriteAttributeString("DayMaskD1",	DateTools.DayOfWeekMaskToInnerString(m_nDayMaskDaily1));
			writer.WriteAttributeString("DayMaskD2",	DateTools.DayOfWeekMaskToInnerString(m_nDayMaskDaily2));
			writer.WriteAttributeString("DayMaskW",		DateTools.DayOfWeekMaskToInnerString(m_nDayMaskWeekly));
			writer.WriteAttributeString("DayMaskMN",	DateTools.DayOfWeekMaskToInnerString(m_nDayMaskMonthNth));
			writer.WriteAttributeString("DayOfMonth",	m_nDayOfMonth.ToString());
			writer.WriteAttributeString("Instance",		((int)m_nInstance).ToString());
			writer.WriteAttributeString("NoEndDate",	m_bNoEndDate ? "1" : "0");
			writer.WriteAttributeString("EndDate",		DateTools.DateToInnerString(m_dtEndDate));

			writer.WriteStartElement("CustomIntervals");
			writer.WriteAttributeString("Count",		m_lstCustom.Count.ToString());
			for (int i = 0; i < m_lstCustom.Count; ++i)
			{
				DateTimeInterval pi = m_lstCustom[i];
				writer.WriteStartElement("Interval");
				writer.WriteAttributeString("StartDate",	DateTools.DateTimeToInnerString(pi.Start));
				writer.WriteAttributeString("Duration",		DateTools.TimeSpanToInnerString(pi.Duration));
				writer.WriteAttributeString("NoEnd",		pi.NoEnd ? "1" : "0");
				writer.WriteEndElement();
			}
			writer.WriteEndElement();

			writer.WriteEndElement();
		}

		/// <summary>
		/// Stores the same named values as WriteToXml, with custom intervals kept as numbered
		/// subkeys under CustomIntervals.
		/// </summary>
		public void WriteToReg(RegistryFrontend reg)
		{
			reg.SetString("Type",		((int)m_nType).ToString());
			reg.SetString("StartDate",	DateTools.DateToInnerString(m_dtStartDate));
			reg.SetString("StartTime",	DateTools.TimeSpanToInnerString(m_tsStartTime));
			reg.SetString("EndTime",	DateTools.TimeSpanToInnerString(m_tsEndTime));
			reg.SetString("IntervalD1",	m_nIntervalDaily1.ToString());
			reg.SetString("IntervalD2",	m_nIntervalDaily2.ToString());
			reg.SetString("IntervalW",	m_nIntervalWeekly .ToString());
			reg.SetString("IntervalM",	m_nIntervalMonthly.ToString());
			reg.SetString("IntervalMN",	m_nIntervalMonthNth.ToString());
			reg.SetString("DayMaskD1",	DateTools.DayOfWeekMaskToInnerString(m_nDayMaskDaily1));
			reg.SetString("DayMaskD2",	DateTools.DayOfWeekMaskToInnerString(m_nDayMaskDaily2));
			reg.SetString("DayMaskW",	DateTools.DayOfWeekMaskToInnerString(m_nDayMaskWeekly));
			reg.SetString("DayMaskMN",	DateTools.DayOfWeekMaskToInnerString(m_nDayMaskMonthNth));
			reg.SetString("DayOfMonth",	m_nDayOfMonth.ToString());
			reg.SetString("Instance",	((int)m_nInstance).ToString());
			reg.SetString("NoEndDate",	m_bNoEndDate ? "1" : "0");
			reg.SetString("EndDate",	DateTools.DateToInnerString(m_dtEndDate));

			// The old subkey is removed first so that intervals from an earlier, longer list do
			// not survive a save of a shorter or empty one.
			if (reg.HasSubkey(@"CustomIntervals"))
				reg.DeleteSubkey(@"CustomIntervals");

			if (m_lstCustom.Count > 0)
			{
				RegistryFrontend regCI = new RegistryFrontend(reg.CurrentKey, @"CustomIntervals", false, true);
				for (int i = 0; i < m_lstCustom.Count; ++i)
				{
					DateTimeInterval pi = m_lstCustom[i];
					// Subkey names are 1-based and padded to two digits. Index 0 becomes "01" and
					// index 9 becomes "10", so name order matches list order for the first 99
					// entries.
					RegistryFrontend regI = new RegistryFrontend(regCI.CurrentKey, (i + 1 < 10 ? "0" : "") + (i + 1).ToString(), false, true);
					regI.SetString("StartDate",	DateTools.DateTimeToInnerString(pi.Start));
					regI.SetString("Duration", DateTools.TimeSpanToInnerString(pi.Duration));
					regI.SetString("NoEnd", pi.NoEnd ? "1" : "0");
					regI.Close();
				}
				regCI.Close();
			}
		}
		#endregion

		#region public Properties

		#region Recurrence Type
		public ERecurrenceType RecurrenceType
		{
			get
			{
				return m_nType;
			}

			// Only the six listed types are accepted. Any other enum value, including an
			// out-of-range cast, throws.
			set
			{
				if (value != ERecurrenceType.Daily1 && value != ERecurrenceType.Daily2 && value != ERecurrenceType.Weekly &&
					value != ERecurrenceType.Monthly && value != ERecurrenceType.MonthNth && value !=  ERecurrenceType.Custom)
				{
					throw new ERException("Invalid recurrence type = " + value.ToString());
				}
				m_nType = value;
			}
		}
		#endregion
		#region Interval
		/// <summary>
		/// Reads or writes the interval field of the active type, counted in days, weeks or months
		/// depending on that type. Custom has no interval, so both accessors throw for it. The
		/// setter rejects zero and negative values before it looks at the type.
		/// </summary>
		public int Interval
		{
			get
			{
				switch (m_nType)
				{
				case ERecurrenceType.Daily1:
					return m_nIntervalDaily1;
				case ERecurrenceType.Daily2:
					return m_nIntervalDaily2;
				case ERecurrenceType.Weekly:
					return m_nIntervalWeekly;
				case ERecurrenceType.Monthly:
					return m_nIntervalMonthly;
				case ERecurrenceType.MonthNth:
					return m_nIntervalMonthNth;
				case ERecurrenceType.Custom:
					throw new ERException("No Interval for RecurrenceType = Custom");
				}
				throw new ERException("Invalid recurrence type = " + m_nType.ToString());
			}

			set
			{
				if (value <= 0)
				{
					throw new ERException("Invalid interval");
				}
				switch (m_nType)
				{
				case ERecurrenceType.Daily1:
					m_nIntervalDaily1 = value;
					return;
				case ERecurrenceType.Daily2:
					m_nIntervalDaily2 = value;
					return;
				case ERecurrenceType.Weekly:
					m_nIntervalWeekly = value;
					return;
				case ERecurrenceType.Monthly:
					m_nIntervalMonthly = value;
					return;
				case ERecurrenceType.MonthNth:
					m_nIntervalMonthNth = value;
					return;
				case ERecurrenceType.Custom:
					throw new ERException("No Interval for RecurrenceType = Custom");
				}
				throw new ERException("Invalid recurrence type = " + m_nType.ToString());
			}
		}
		#endregion

		#region Interval_Daily1 (rt == Daily1)
		/// <summary>
		/// Type-specific accessors let callers edit an inactive type's interval directly. They
		/// apply the same positive-value rule as Interval.
		/// </summary>
		public int Interval_Daily1
		{
			get
			{
				return m_nIntervalDaily1;
			}
			set
			{
				if (value <= 0)
				{
					throw new ERException("Invalid interval");
				}
				m_nIntervalDaily1 = value;
			}
		}
		#endregion
		#region Interval_Daily2 (rt == Daily2)
		public int Interval_Daily2
		{
			get
			{
				return m_nIntervalDaily2;
			}
			set
			{
				if (value <= 0)
				{
					throw new ERException("Invalid interval");
				}
				m_nIntervalDaily2 = value;
			}
		}
		#endregion
		#region Interval_Weekly (rt == Weekly)
		public int Interval_Weekly
		{
			get
			{
				return m_nIntervalWeekly;
			}
			set
			{
				if (value <= 0)
				{
					throw new ERException("Invalid interval");
				}
				m_nIntervalWeekly = value;
			}
		}
		#endregion
		#region Interval_MonthNth (rt == MonthNth)
		public int Interval_MonthNth
		{
			get
			{
				return m_nIntervalMonthNth;
			}
			set
			{
				if (value <= 0)
				{
					throw new ERException("Invalid interval");
				}
				m_nIntervalMonthNth = value;
			}
		}
		#endregion
		#region Interval_Monthly (rt == Monthly)
		public int Interval_Monthly
		{
			get
			{
				return m_nIntervalMonthly;
			}
			set
			{
				if (value <= 0)
				{
					throw new ERException("Invalid interval");
				}
				m_nIntervalMonthly = value;
			}
		}
		#endregion

		#region StartDate
		public DateTime StartDate
		{
			get
			{
				return m_dtStartDate;
			}

			// The time of day is dropped, because the time lives in StartTime.
			set
			{
				m_dtStartDate = value.Date;
			}
		}
		#endregion

		#region StartTime
		public TimeSpan StartTime
		{
			get
			{
				return m_tsStartTime;
			}

			set
			{
				// Only hours and minutes are kept. Days and seconds are discarded, so the start
				// always falls within the occurrence's own date.
				m_tsStartTime = new TimeSpan(0, value.Hours, value.Minutes, 0);
			}
		}
		#endregion

		#region EndTime
		public TimeSpan EndTime
		{
			get
			{
				return m_tsEndTime;
			}

			set
			{
				// Unlike StartTime, the Days part is kept so the end can fall on a later day.
				// Seconds are dropped.
				m_tsEndTime = new TimeSpan(value.Days, value.Hours, value.Minutes, 0);
			}
		}
		#endregion

		#region Duration
		/// <summary>
		/// Length of each occurrence in whole minutes, with the fraction truncated. With StartTime
		/// 22:00 and EndTime 1.02:00 the result is 1560 minus 1320, which is 240. The setter moves
		/// EndTime and leaves StartTime unchanged.
		/// </summary>
		public int Duration
		{
			get
			{
				return (int)((EndTime).TotalMinutes - StartTime.TotalMinutes);
			}
			set
			{
				EndTime = StartTime + new TimeSpan(0, value, 0);
			}
		}
		#endregion

		#region DurationSpan
		public TimeSpan DurationSpan
		{
			get
			{
				return EndTime - StartTime;
			}
			set
			{
				// The span is truncated to whole minutes before it is added.
				EndTime = StartTime + new TimeSpan(0, (int)value.TotalMinutes, 0);
			}
		}
		#endregion

		#region Max Duration
		/// <summary>
		/// For Custom this is the longest interval in the list, or 0 when the list is empty. Every
		/// other type has one duration shared by all occurrences.
		/// </summary>
		public int MaxDuration
		{
			get
			{
				if (m_nType != ERecurrenceType.Custom) return Duration;
				int nMaxDuration = 0;
				for (int i = 0; i < m_lstCustom.Count; ++i)
				{
					int nDur = m_lstCustom[i].DurationMinutes;
					if (nMaxDuration < nDur) nMaxDuration = nDur;
				}
				return nMaxDuration;
			}
		}
		#endregion

		#region DayMask

		/// <summary>
		/// Reads or writes the day mask of the active type. Monthly and Custom have no mask, so
		/// both accessors throw for them.
		/// </summary>
		public DayOfWeekMask DayMask
		{
			get
			{
				switch (m_nType)
				{
				case ERecurrenceType.Daily1:
					return m_nDayMaskDaily1;
				case ERecurrenceType.Daily2:
					return m_nDayMaskDaily2;
				case ERecurrenceType.Weekly:
					return m_nDayMaskWeekly;
				case ERecurrenceType.MonthNth:
					return m_nDayMaskMonthNth;
				}
				throw new ERException("DayMask is not valid for recurrence type = " + m_nType.ToString());
			}
			set
			{
				// Accepts only a non-zero mask within the low seven bits, one bit per weekday. For
				// example, 127 sets all seven bits and 128 is rejected.
				if (value == 0 || (int)value > 127)
					throw new ERException("Invalid value = " + value.ToString());

				switch (m_nType)
				{
				case ERecurrenceType.Daily1:
					m_nDayMaskDaily1 = value;
					return;
				case ERecurrenceType.Daily2:
					m_nDayMaskDaily2 = value;
					return;
				case ERecurrenceType.Weekly:
					m_nDayMaskWeekly = value;
					return;
				case ERecurrenceType.MonthNth:
					m_nDayMaskMonthNth = value;
					return;
				}
				throw new ERException("DayMask is not valid for recurrence type = " + m_nType.ToString());
			}
		}

		#endregion
		#region DayMask_Daily1 Property
		public DayOfWeekMask DayMask_Daily1
		{
			get
			{
				return m_nDayMaskDaily1;
			}

			set
			{				
				if (value == 0 || (int)value > 127)
					throw new ERException("Invalid value = " + value.ToString());

				m_nDayMaskDaily1 = value;
			}
		}
		#endregion
		#region DayMask_Daily2 Property
		public DayOfWeekMask DayMask_Daily2
		{
			get
			{
				return m_nDayMaskDaily2;
			}

			set
			{
				if (value == 0 || (int)value > 127) throw new ERException("Invalid value = " + value.ToString());
				m_nDayMaskDaily2 = value;
			}
		}
		#endregion
		#region DayMask_Weekly Property
		public DayOfWeekMask DayMask_Weekly
		{
			get
			{
				return m_nDayMaskWeekly;
			}

			set
			{
				if (value == 0 || (int)value > 127) throw new ERException("Invalid value = " + value.ToString());
				m_nDayMaskWeekly = value;
			}
		}
		#endregion
		#region DayMask_MonthNth Property
		public DayOfWeekMask DayMask_MonthNth
		{
			get
			{
				return m_nDayMaskMonthNth;
			}

			set
			{
				if (value == 0 || (int)value > 127) throw new ERException("Invalid value = " + value.ToString());
				m_nDayMaskMonthNth = value;
			}
		}
		#endregion

		/// <summary>
		/// Tests the bit for the given day in the active type's mask, with bit 0 for Sunday as
		/// System.DayOfWeek numbers days. Through DayMask, this throws for Monthly and Custom.
		/// </summary>
		public bool DayMask_GetItem(DayOfWeek nDow)
		{
			if ((((int)DayMask) & (1 << (int)nDow)) <= 0)
				return false;
			return true;
		}

		#region DayOfMonth Property(Applicable when recurrence type = Monthly)

		public int DayOfMonth
		{
			get
			{
				return m_nDayOfMonth;
			}

			// The range 1 to 31 is checked without regard to month length. GetOccurrencesEx moves
			// a day past the end of a shorter month back to that month's last day.
			set
			{
				if (value <= 0 || value > 31)
					throw new ERException("Invalid value = " + value.ToString());
				m_nDayOfMonth = value;
			}
		}
		#endregion

		#region Instance Property(Applicable when recurrence type = MonthNth)
		public ERecurrenceInstance Instance
		{
			get
			{
				return m_nInstance;
			}

			set
			{
				// Only instance values 1 to 5 are accepted.
				if ((int)value <= 0 || (int)value > 5)
					throw new ERException("Invalid value = " + value.ToString());
				m_nInstance = value;
			}
		}
		#endregion

		#region NoEndDate Property
		public bool NoEndDate
		{
			get
			{
				return m_bNoEndDate;
			}

			set
			{
				m_bNoEndDate = value;
			}
		}
		#endregion

		#region EndDate Property
		public DateTime EndDate
		{
			get
			{
				return m_dtEndDate;
			}

			set
			{
				// The time part is dropped. GetOccurrencesEx adds StartTime to this date when it
				// uses it as an upper bound.
				m_dtEndDate = value.Date;
			}
		}
		#endregion

		#region CustomIntervals Property
		/// <summary>
		/// Returns the live list rather than a copy, so callers edit the pattern's intervals in
		/// place.
		/// </summary>
		public DateTimeIntervalList CustomIntervals
		{
			get
			{
				return m_lstCustom;
			}
		}
		#endregion
		#endregion public Properties

		#region public Methods
		
		/// <summary>
		/// Asks for a single occurrence from the start date while ignoring the end date, and
		/// returns its date without the time. An empty result, such as a Custom pattern with no
		/// intervals, is logged and gives null.
		/// </summary>
		public DateTime? GetFirstOccurrenceDate()
		{
			DateTimeIntervalList lst = GetOccurrencesEx(m_dtStartDate, null, 1, true, false);
			if (lst.Count == 0)
			{
				Globals.logAssert(false, "RecurrencePattern.GetFirstOccurrenceDate", "lst.Count != 0");
				return null;
			}
			else
				return lst[0].Start.Date;
		}

		/// <summary>
		/// Decides whether an occurrence can last past the start of the next one. Where the spacing
		/// alone rules out overlap, it returns false without expanding anything. Otherwise it
		/// expands up to 99 occurrences, or all custom intervals, and compares each end with the
		/// next start.
		/// </summary>
		public bool IsOccurrencesOverlaps()
		{
			int nFirstNOccurrences = 99;		// n = # occurrences for finding an overlap
			bool bOverlaps = false;	// return value of this function

			// A non-custom occurrence lasting one day or less cannot reach the next one, because
			// consecutive starts share the same time of day and fall on different days.
			if (m_nType != ERecurrenceType.Custom && Duration <= 1440)
				return false;

			switch (m_nType)
			{
			case ERecurrenceType.Daily1:
			case ERecurrenceType.Daily2:
				// Starts are at least Interval days apart. A duration within that gap cannot
				// overlap. For example, with Interval 2 a duration of 2880 minutes or less returns
				// false.
				if (Duration <= Interval * 24 * 60)
					nFirstNOccurrences = 0;
				break;
			case ERecurrenceType.Monthly:
				// Starts are at least Interval times 28 days apart, since no month is shorter than
				// 28 days. A 28-day gap per interval month is used as the bound.
				if (Duration <= Interval * 28 * 24 * 60)
					nFirstNOccurrences = 0;
				break;
			case ERecurrenceType.MonthNth:
				// A gap of 14 days per interval month is used as the bound here.
				if (Duration <= Interval * 14 * 24 * 60)
					nFirstNOccurrences = 0;
				break;
			case ERecurrenceType.Custom:
				nFirstNOccurrences = m_lstCustom.Count;
				break;
			case ERecurrenceType.Weekly:
				// Weekly keeps the 99-occurrence check, because two masked days in the same week
				// can be one day apart.
				break;
			default:
				nFirstNOccurrences = 0;
				Globals.logAssert(false, "RecurrencePattern.IsOccurrencesOverlaps", "662");
				break;
			}
			if (nFirstNOccurrences <= 0)
				return false;

			DateTimeIntervalList lstPI = GetOccurrencesEx(m_dtStartDate, null, nFirstNOccurrences, false, false);
			for (int i = 0; i < lstPI.Count - 1; ++i)
			{
				if (lstPI[i].End > lstPI[i + 1].Start)
				{
					bOverlaps = true;
					break;
				}
			}
			return bOverlaps;
		}

		/// <summary>
		/// Expands the pattern into intervals that start at StartTime on each matching date.
		/// pdtFrom and pdtTo are optional date limits, and pcMaxOccur is an optional cap on the
		/// count. bIgnoreRPEndDate disregards the pattern's own end date. bCheckOccurEnd also
		/// admits an occurrence that began before pdtFrom but is still running at that point. Every
		/// branch walks from the pattern's start date, even when pdtFrom is later, so interval
		/// spacing stays anchored to the start.
		/// </summary>
		public DateTimeIntervalList GetOccurrencesEx(
			DateTime? pdtFrom, DateTime? pdtTo, int? pcMaxOccur,
			bool bIgnoreRPEndDate, bool bCheckOccurEnd)
		{
			DateTimeIntervalList lst = new DateTimeIntervalList();

			// A lower limit before the start date is raised to the start date. Only the date part
			// of either value is used.
			DateTime dtFrom = (pdtFrom == null || pdtFrom.Value.Date < m_dtStartDate) ?  m_dtStartDate : pdtFrom.Value.Date;
			DateTime dtTo;
			if (bIgnoreRPEndDate)
			{
				// With no upper limit, and with the pattern's end date ignored or NoEndDate set,
				// the range runs 365365 days past the start date. In practice, the occurrence cap
				// is what stops the expansion.
				dtTo = (pdtTo == null) ? (m_dtStartDate + new TimeSpan(365365, 0, 0, 0)) : pdtTo.Value.Date;
			}
			else if (!m_bNoEndDate)
			{
				// The pattern's end date caps the caller's upper limit, and it replaces a missing
				// limit.
				dtTo = (pdtTo == null || pdtTo.Value.Date > m_dtEndDate) ? m_dtEndDate : pdtTo.Value.Date;
			}
			else
			{
				dtTo = (pdtTo == null) ? (m_dtStartDate + new TimeSpan(365365, 0, 0, 0)) : pdtTo.Value.Date;

			}
			if (dtTo < dtFrom) return lst;
			// The start time is added so that an occurrence on the last allowed date is still
			// included. With an end of 10 March and a start time of 09:00, the limit becomes 10
			// March 09:00, and that day's occurrence passes the "<=" test.
			dtTo += m_tsStartTime;

			int nMaxOccur = (pcMaxOccur == null) ? MAX_OCCURRENCES : pcMaxOccur.Value;

			DateTime dtOccur		= m_dtStartDate + m_tsStartTime;
			int nDuration			= Duration;
			TimeSpan tsDuration		= DurationSpan;
			// This flag turns true at the first occurrence inside the range and stays true. Every
			// later occurrence is then added without retesting the lower limit.
			bool bFromOccurrence	= false;

			switch (m_nType)
			{
			case ERecurrenceType.Daily1:
			case ERecurrenceType.Daily2:
				{
					int nIntervalDays = Interval;
					// The counter starts equal to the interval so the first matching day is
					// emitted. After that it counts matching days only. With Interval 2 and every
					// day allowed, Monday is emitted, Tuesday raises the counter to 2, and
					// Wednesday is emitted. With the weekday mask, weekend days do not advance the
					// counter.
					int nCurrInterval = nIntervalDays;
					DayOfWeekMask mDay = DayMask;

					// A do-while is safe here because the earlier check guarantees the start date
					// is not past the upper limit.
					do
					{
						if ((DateTools.DayOfWeekMask(dtOccur) & mDay) != 0)
						{
							if (nCurrInterval < nIntervalDays)
							{
								nCurrInterval++;
							}
							else
							{
								nCurrInterval = 1;
								if (!bFromOccurrence)
									bFromOccurrence = dtOccur >= dtFrom || bCheckOccurEnd && (dtOccur + tsDuration) > dtFrom;
								if (bFromOccurrence)
									lst.Add(new DateTimeInterval(dtOccur, nDuration));
							}
						}
						dtOccur = dtOccur.AddDays(1);
					}
					while (dtOccur <= dtTo && lst.Count < nMaxOccur);
				}
				break;

			case ERecurrenceType.Weekly:
				{
					int nIntervalWeeks = Interval;
					DayOfWeekMask mDay = DayMask;
					// The start date's position within the week, counted from the configured first
					// weekday, is treated as 1 to 7. The first pass scans only the rest of that
					// week, and later passes begin at position 1.
					int nDOW = DateTools.GetWeekdayNumber(dtOccur, OutlookSettings.FirstDOW);
					// After each scanned week, dtOccur already points at the next week's first
					// day. Adding interval-1 more weeks skips the unused ones. With Interval 2
					// this skips 7 days, so every second week is scanned.
					TimeSpan dsNextWeek = new TimeSpan((nIntervalWeeks - 1) * 7, 0, 0, 0);

					while (dtOccur <= dtTo && lst.Count < nMaxOccur)
					{
						for (int i = nDOW; i <= 7 && lst.Count < nMaxOccur && dtOccur <= dtTo; ++i,
							dtOccur = dtOccur.AddDays(1))
						{
							if ((DateTools.DayOfWeekMask(dtOccur) & mDay) != 0)
							{
								if (!bFromOccurrence)
									bFromOccurrence = dtOccur >= dtFrom || bCheckOccurEnd && (dtOccur + tsDuration) > dtFrom;
								if (bFromOccurrence)
									lst.Add(new DateTimeInterval(dtOccur, nDuration));
							}
						}
						nDOW = 1;
						dtOccur += dsNextWeek;
					}
				}
				break;

			case ERecurrenceType.Monthly:
				{
					int nIntervalMonths = Interval;
					// Moves the first occurrence onto the configured day. If that day is still
					// ahead in the start month, the occurrence moves forward within the month, and
					// to the month's last day if the month is too short. A start of 10 February
					// with day 31 gives 28 February.
					if (dtOccur.Day != m_nDayOfMonth)
					{
						if (dtOccur.Day < m_nDayOfMonth)
						{
							int nNoOfDayInMonth = DateTools.DaysInMonth(dtOccur);
							dtOccur = dtOccur.AddDays(m_nDayOfMonth <= nNoOfDayInMonth ? m_nDayOfMonth - dtOccur.Day : nNoOfDayInMonth - dtOccur.Day);
						}
						else // (dtOccur.Day > m_nDayOfMonth)
						{
							// If the configured day has passed, the occurrence jumps to the first
							// of the month Interval months later and then to the configured day. A
							// start of 20 January with day 15 and Interval 2 gives 15 March.
							dtOccur = dtOccur.AddDays(1 - dtOccur.Day).AddMonths(nIntervalMonths);
							int nNoOfDayInMonth = DateTools.DaysInMonth(dtOccur);
							dtOccur = dtOccur.AddDays(m_nDayOfMonth <= nNoOfDayInMonth ? m_nDayOfMonth - 1 : nNoOfDayInMonth - 1);
						}
					}
					// Stepping from the first of the month, rather than from the previous
					// occurrence, stops a clamped date from drifting. After 28 February, day 31
					// still yields 31 March and not 28 March.
					DateTime dtTmp = dtOccur.AddDays(1 - dtOccur.Day);
					while (dtOccur <= dtTo && lst.Count < nMaxOccur)
					{
						if (!bFromOccurrence)
							bFromOccurrence = dtOccur >= dtFrom || bCheckOccurEnd && (dtOccur + tsDuration) > dtFrom;
						if (bFromOccurrence)
							lst.Add(new DateTimeInterval(dtOccur, nDuration));

						dtTmp = dtTmp.AddMonths(nIntervalMonths);
						int nNoOfDayInMonth = DateTools.DaysInMonth(dtTmp);
						dtOccur = dtTmp.AddDays(m_nDayOfMonth <= nNoOfDayInMonth ? m_nDayOfMonth - 1 : nNoOfDayInMonth - 1);
					}
				}
				break;

			case ERecurrenceType.MonthNth:
				{
					int nIntervalMonths		= Interval;
					ERecurrenceInstance nInstance	= Instance;
					DayOfWeekMask mDay		= DayMask;

					// The day number of the Nth matching weekday in the start month is found
					// first. The first occurrence then moves forward to it, or, if it has already
					// passed, to the matching day Interval months later.
					int nDayMonthOccur = DateTools.InstanceDayOfMonth(dtOccur.Year, dtOccur.Month, nInstance, mDay);
					if (dtOccur.Day != nDayMonthOccur)
					{
						if (dtOccur.Day < nDayMonthOccur)
							dtOccur = dtOccur.AddDays(nDayMonthOccur - dtOccur.Day);
						else if (dtOccur.Day > nDayMonthOccur)
						{
							dtOccur = dtOccur.AddDays(1 - dtOccur.Day).AddMonths(nIntervalMonths);
							dtOccur = dtOccur.AddDays(DateTools.InstanceDayOfMonth(dtOccur.Year, dtOccur.Month, nInstance, mDay) - 1);
						}
					}
					// As in the Monthly branch, each step starts from the first of the month, and
					// the instance day is looked up afresh for every month.
					DateTime dtTmp = dtOccur.AddDays(1 - dtOccur.Day);
					while (dtOccur <= dtTo && lst.Count < nMaxOccur)
					{
						if (!bFromOccurrence)
							bFromOccurrence = dtOccur >= dtFrom || bCheckOccurEnd && (dtOccur + tsDuration) > dtFrom;
						if (bFromOccurrence)
							lst.Add(new DateTimeInterval(dtOccur, nDuration));
						dtTmp = dtTmp.AddMonths(nIntervalMonths);
						dtOccur = dtTmp.AddDays(DateTools.InstanceDayOfMonth(dtTmp.Year, dtTmp.Month, nInstance, mDay) - 1);
					}
				}
				break;

			case ERecurrenceType.Custom:
				// Custom intervals are taken in list order and copied, so changes to the result do
				// not alter the pattern. An interval marked NoEnd counts as still running when
				// bCheckOccurEnd is set. The scan stops at the first included interval that starts
				// after the upper limit, so later entries are not examined.
				for (int i = 0; i < m_lstCustom.Count; ++i)
				{
					DateTimeInterval pi = m_lstCustom[i];
					if (!bFromOccurrence)
						bFromOccurrence = pi.Start >= dtFrom || bCheckOccurEnd && (pi.NoEnd || pi.End > dtFrom);
					if (bFromOccurrence)
					{
						if (pi.Start > dtTo)
							break;
						lst.Add(new DateTimeInterval(pi));
						if (lst.Count >= nMaxOccur)
							break;
					}
				}
				break;

			default:
				Globals.logAssert(false, "RecurrencePattern.GetOccurrencesEx", "661");
				break;
			}

			return lst;
		}
		#endregion public Methods

		#region ToString Overrides
		public override String ToString()
		{
			return ToStringEx(true);
		}

		/// <summary>
		/// Builds a readable description from localized format strings in Globals.Lang. Custom
		/// patterns just join their intervals, one per line or separated by commas. Other types
		/// combine a phrase for the repeat rule with a phrase for the date and time range through
		/// LID_RP_FORMAT.
		/// </summary>
		public virtual string ToStringEx(bool bUseCrLf)
		{
			string strRet = "";
			string strRPDate;

			// A pattern counts as all-day when it starts at midnight and ends after a whole number
			// of days with no hours or minutes. Such a pattern is shown with dates only.
			bool bSingleInstance
				= m_tsStartTime == TimeSpan.Zero
					&& m_tsEndTime.Days > 0 && m_tsEndTime.Hours == 0 && m_tsEndTime.Minutes == 0;

			if (m_nType == ERecurrenceType.Custom)
			{
				for (int i = 0; i < m_lstCustom.Count; ++i)
				{
					strRet += ((strRet == "") ? "" : (bUseCrLf ? "\r\n" : ", ")) + m_lstCustom[i].ToString();
				}
				return strRet;
			}

			if (bSingleInstance && NoEndDate)
			{
				strRPDate = string.Format(
					Globals.Lang["LID_RP_DATETIME_FORMAT_ALLDAY_NOEND", new object[0]],
					m_dtStartDate);
			}
			else if (bSingleInstance && !NoEndDate)
			{
				strRPDate = string.Format(
					Globals.Lang["LID_RP_DATETIME_FORMAT_ALLDAY", new object[0]],
					m_dtStartDate,
					m_dtEndDate);
			}
			else if (NoEndDate)
			{
				strRPDate = string.Format(
					Globals.Lang["LID_RP_DATETIME_FORMAT_NOEND", new object[0]],
					m_dtStartDate,
					TimeToShortString(m_tsStartTime),
					TimeToShortString(m_tsEndTime));
			}
			else
			{
				strRPDate = string.Format(
					Globals.Lang["LID_RP_DATETIME_FORMAT", new object[0]],
					new object[] { m_dtStartDate, m_dtEndDate, TimeToShortString(m_tsStartTime), TimeToShortString(m_tsEndTime) });
			}

			switch (m_nType)
			{
			case ERecurrenceType.Daily1:
			case ERecurrenceType.Daily2:
				// Only the weekday and every-day masks have their own wording. Any other mask is
				// logged and shown through the error format with the mask spelled out.
				switch (DayMask)
				{
				case DayOfWeekMask.WeekDays:
					strRet = Interval == 1 ? Globals.Lang["LID_RP_OCCURRENCE_FORMAT_DAILY_E1WD", new object[0]]
						: string.Format(Globals.Lang["LID_RP_OCCURRENCE_FORMAT_DAILY_ENWD", new object[0]], Interval);
					break;

				case DayOfWeekMask.Days:
					strRet = Interval == 1 ? Globals.Lang["LID_RP_OCCURRENCE_FORMAT_DAILY_E1D", new object[0]]
						: string.Format(Globals.Lang["LID_RP_OCCURRENCE_FORMAT_DAILY_END", new object[0]], Interval);
					break;

				default:
					Globals.logAssert(false, "RecurrencePattern.ToString", "895");
					strRet = string.Format(Globals.Lang["LID_RP_OCCURRENCE_FORMAT_DAILY_ERR", new object[0]],
						Interval, DateTools.DayOfWeekMask2Str(DayMask));
					break;
				}
				break;

			case ERecurrenceType.Weekly:
				if (Interval == 1)
					strRet = string.Format(Globals.Lang["LID_RP_OCCURRENCE_FORMAT_WEEKLY_E1", new object[0]],
						DateTools.DayOfWeekMask2Str(DayMask));
				else
					strRet = string.Format(Globals.Lang["LID_RP_OCCURRENCE_FORMAT_WEEKLY_EN", new object[0]],
						Interval, DateTools.DayOfWeekMask2Str(DayMask));
				break;

			case ERecurrenceType.Monthly:
				if (Interval == 1)
					strRet = string.Format(Globals.Lang["LID_RP_OCCURRENCE_FORMAT_MONTHLY_E1M", new object[0]],
						DayOfMonth);
				else
					strRet = string.Format(Globals.Lang["LID_RP_OCCURRENCE_FORMAT_MONTHLY_ENM", new object[0]],
						DayOfMonth, Interval);
				break;

			case ERecurrenceType.MonthNth:
				// The three named mask groups get a plural word from the language table. Any other
				// mask uses the generic mask text.
				switch (DayMask)
				{
				// replace "Weekday(s)" by "Weekdays"
				case DayOfWeekMask.WeekDays:
					strRet = Globals.Lang["LID_DAYOFWEEKMASK_WEEKDAY", new object[0]];
					break;

				// replace "Weekend day(s)" by "Weekend days"
				case DayOfWeekMask.WeekendDays:
					strRet = Globals.Lang["LID_DAYOFWEEKMASK_WEEKENDDAY", new object[0]];
					break;

				// replace "Day(s)" by "Days"
				case DayOfWeekMask.Days:
					strRet = Globals.Lang["LID_DAYOFWEEKMASK_DAY", new object[0]];
					break;
				default:
					strRet = DateTools.DayOfWeekMask2Str(DayMask);
					break;
				}
				if (Interval == 1)
					strRet = string.Format(Globals.Lang["LID_RP_OCCURRENCE_FORMAT_MONTHNTH_E1M", new object[0]],
						(object)Instance.ToString(), strRet);
				else
					strRet = string.Format(Globals.Lang["LID_RP_OCCURRENCE_FORMAT_MONTHNTH_ENM", new object[0]],
						(object)Instance.ToString(), strRet, Interval);
				break;


			default:
				Globals.logAssert(false, "RecurrencePattern.ToString", "953");
				break;
			}
			return string.Format(Globals.Lang["LID_RP_FORMAT", new object[0]], strRet, strRPDate);
		}

		/// <summary>
		/// Produces a compact comma-separated form of every field. Dates use DateTime.ToBinary and
		/// times use tick counts. Each custom interval adds three values for its start, duration
		/// and NoEnd flag. The interval count comes before those triples, so the number of values
		/// that follow is known.
		/// </summary>
		public string ToBinaryString()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("{0}", (int)m_nType);
			sb.AppendFormat(",{0},{1},{2}",	m_dtStartDate.ToBinary(), m_tsStartTime.Ticks, m_tsEndTime.Ticks);
			sb.AppendFormat(",{0},{1},{2},{3},{4}",
				m_nIntervalDaily1, m_nIntervalDaily2, m_nIntervalWeekly, m_nIntervalMonthly, m_nIntervalMonthNth);
			sb.AppendFormat(",{0},{1},{2},{3}",
				(int)m_nDayMaskDaily1, (int)m_nDayMaskDaily2, (int)m_nDayMaskWeekly, (int)m_nDayMaskMonthNth);
			sb.AppendFormat(",{0}", m_nDayOfMonth);
			sb.AppendFormat(",{0}", (int)m_nInstance);
			sb.AppendFormat(",{0},{1}", m_bNoEndDate ? 1 : 0, m_dtEndDate.ToBinary());
			sb.AppendFormat(",{0}", m_lstCustom.Count);
			for (int i = 0; i < m_lstCustom.Count; ++i)
			{
				DateTimeInterval pi = m_lstCustom[i];
				sb.AppendFormat(",{0},{1},{2}", pi.Start.ToBinary(), pi.Duration.Ticks, pi.NoEnd ? 1 : 0);
			}
			return sb.ToString();
		}

		#endregion

		#region private
		/// <summary>
		/// A time of day is placed on a fixed base date so the DateTime short-time formatting of
		/// the current culture can be used. An end time with a Days part shows only its time of
		/// day.
		/// </summary>
		private static string TimeToShortString(TimeSpan ts)
		{
			return TimeToShortString(new DateTime(1, 1, 1) + ts);
		}

		private static string TimeToShortString(DateTime dt)
		{
			return dt.ToShortTimeString();
		}

		#endregion private
	}
}
