/*
 * Models a time span whose start and end are kept to whole minutes, with an optional open-ended
 * mode (NoEnd) in which the end is ignored by validity, containment, equality and text output.
 * Start, End, Duration, DurationMinutes and the AllDay setter all write the same two fields, so
 * Duration is always End minus Start, and setting it moves End from the current Start. Containment
 * treats the start as inclusive and the end as exclusive. The static GetInterception and
 * GetSubstraction build new intervals for the overlap and the difference of two intervals; the
 * difference is returned as a DateTimeIntervalList. Each instance also carries an arbitrary Tag
 * object.
 */
using System;
using System.Data.SqlTypes;

namespace FendeLio.Schedules
{
	public class DateTimeInterval
	{
		private DateTime m_dtStart;
		private DateTime m_dtEnd;
		private bool m_bNoEnd;
		private object m_oTag;
		//
		//.............................................................................
		// construction/destruction
		//.............................................................................
		//
		// construct with default start and end dates (whole next day)
		public DateTimeInterval()
		{
			TimeSpan tsDay = new TimeSpan(1, 0, 0, 0); // 1 dzien jest ok bo dotyczy tylko pustej konstrukcji
			DateTime dtNow = DateTime.Now + tsDay;
			// Trace: at 14:40 a day is added first, giving tomorrow 14:40, and the minutes are
			// floored to the half hour, so Start is tomorrow 14:30 and End is the following day
			// 14:30.
			Start = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day) + new TimeSpan(0, dtNow.Hour, (dtNow.Minute < 30) ? 0 : 30, 0);
			End = Start + tsDay;
			m_bNoEnd = false;
			m_oTag = null;
			// The AllDay setter then drops both times of day, leaving tomorrow 00:00 to the day
			// after 00:00, so only the dates of the values above remain.
			AllDay = true;
		}
		// construct with duration
		public DateTimeInterval(DateTime dtStart, TimeSpan tsDuration)
		{
			// Start must be assigned before Duration, because the Duration setter adds to the
			// stored start; in the other order it would measure from DateTime.MinValue, the
			// field's default.
			Start = dtStart;
			Duration = tsDuration;
			m_bNoEnd = false;
			m_oTag = null;
		}
		public DateTimeInterval(DateTime dtStart, int nDurationMinutes)
		{
			Start = dtStart;
			// A negative minute count throws ERException from the DurationMinutes setter.
			DurationMinutes = nDurationMinutes;
			m_bNoEnd = false;
			m_oTag = null;
		}
		// construct with start and end
		public DateTimeInterval(DateTime dtStart, DateTime dtEnd)
		{
			// There is no ordering check: an End before Start is stored as given and is reported
			// only by IsValid.
			Start = dtStart;
			End = dtEnd;
			m_bNoEnd = false;
			m_oTag = null;
		}
		// construct as copy of another
		public DateTimeInterval(DateTimeInterval oOther)
		{
			Start = oOther.Start;
			End = oOther.End;
			NoEnd = oOther.NoEnd;
			// Tag is copied as a reference, so the copy and the original share the same tag
			// object.
			m_oTag = oOther.Tag;
		}
		// construct with duration and no end flag
		public DateTimeInterval(DateTime dtStart, int nDurationMinutes, bool bNoEnd)
		{
			Start = dtStart;
			// End is still computed from the minutes even when bNoEnd is true, so Duration and End
			// stay readable for an open-ended interval.
			DurationMinutes = nDurationMinutes;
			m_bNoEnd = bNoEnd;
			m_oTag = null;
		}
		//
		//.............................................................................
		// public API
		//.............................................................................
		//
		public DateTime Start
		{
			set
			{
				// Start is always relative to day beginning and is always "rounded" to minutes
				m_dtStart = value.Date + new TimeSpan(value.Hour, value.Minute, 0);
			}
			get
			{
				return m_dtStart;
			}
		}
		public DateTime End
		{
			set
			{
				// End is always relative to day beginning and is always "rounded" to minutes
				m_dtEnd = value.Date + new TimeSpan(value.Hour, value.Minute, 0);
			}
			get
			{
				return m_dtEnd;
			}
		}
		public TimeSpan Duration
		{
			set
			{
				// The int cast truncates fractional minutes, so 90.7 minutes becomes 90. Because
				// the start is already minute-aligned, the end stays minute-aligned too.
				m_dtEnd = m_dtStart + new TimeSpan(0, (int)value.TotalMinutes, 0);
			}
			get
			{
				// This is computed from the fields even when NoEnd is set, so it reflects the
				// stored End rather than an unbounded length.
				return (m_dtEnd - m_dtStart);
			}
		}
		public int DurationMinutes
		{
			set
			{
				if (value < 0)
				{
					throw new ERException("Duration is negative");
				}
				Duration = new TimeSpan(0, value, 0);
			}
			get
			{
				return (int)Duration.TotalMinutes;
			}
		}
		public bool NoEnd
		{
			set
			{
				m_bNoEnd = value;
			}
			get
			{
				return m_bNoEnd;
			}
		}
		public bool AllDay
		{
			// returns true if interval lasts for whole day(s)
		   	// even if NoEnd
			get
			{
				// Examples: 00:00 to 00:00 two days later gives true; 00:00 to 12:00 the next day
				// gives false; 00:00 to 00:00 on the same day gives false unless NoEnd is set, in
				// which case only the midnight start matters.
				return (m_dtStart.TimeOfDay == TimeSpan.Zero
				     && (m_bNoEnd || (m_dtEnd.TimeOfDay == TimeSpan.Zero && m_dtEnd.Date > m_dtStart.Date)));
			}
			set
			{
			   // make the interval last whole days
			   	m_dtStart = m_dtStart.Date;	
			   	m_dtEnd = m_dtEnd.Date;	
				// Example: 09:00 to 17:00 on one day truncates to equal dates, so the end becomes
				// the start plus one day; 09:00 Monday to 10:00 Wednesday becomes Monday 00:00 to
				// Wednesday 00:00.
				if (m_dtEnd <= m_dtStart)
				{
					m_dtEnd = m_dtStart.AddDays(1);
				}
			}
		}
		public object Tag
		{
			set
			{
				m_oTag = value;
			}
			get
			{
				return m_oTag;
			}
		}
		public bool IsValid()  // valid interval has end later then start
		{
			// An open-ended interval is always valid; a closed one of zero length is not.
			return m_bNoEnd || (m_dtEnd > m_dtStart);
		}
		public bool HasDateTime(DateTime dtPoint)  // check if we contain given point
		{
			// Start is inclusive and End exclusive, so back-to-back intervals never both contain
			// their shared boundary; an open-ended interval contains every point from its start
			// onward.
			return (dtPoint == m_dtStart) || ( (dtPoint > m_dtStart ) && (m_bNoEnd || (dtPoint < m_dtEnd )) );
		}
		//
		//.............................................................................
		// virtual inherited, overriden
		//.............................................................................
		//
		public override string ToString()
		{
			string sResult;
			if (!m_bNoEnd)
			{
				// The localized format receives the start as argument 0 and the end as argument 1;
				// the open-ended variant below gets only the start.
				sResult = string.Format(Globals.Lang["LID_DATETIMEINTERVAL_FORMAT"], m_dtStart, m_dtEnd);
			}
			else
			{
				sResult = string.Format(Globals.Lang["LID_DATETIMEINTERVAL_FORMAT_NOEND"], m_dtStart);
			}
			return sResult;
		}
		//
		//.............................................................................
		// misc
		//.............................................................................
		//
		public bool EqualTo(DateTimeInterval dti)
		{
			if (m_dtStart != dti.m_dtStart)
			{
				return false;
			}
			if (m_bNoEnd != dti.m_bNoEnd)
			{
				return false;
			}
			// Ends are compared only for closed intervals, so two open-ended intervals with the
			// same start are equal whatever End holds; Tag is never compared.
			if (m_bNoEnd == false)
			{
				if (m_dtEnd != dti.m_dtEnd)
				{
					return false;
				}
			}
			return true;
		}
		//
		// static methods section
		//
		public static DateTimeInterval GetInterception(DateTimeInterval oInterval1, DateTimeInterval oInterval2)
		{
		  // Stays null when the intervals do not overlap. Because ends are exclusive, intervals
		  // that only touch, such as 10:00-11:00 and 11:00-12:00, also give null.
		  DateTimeInterval oResult = null;
		  if (oInterval1.NoEnd && oInterval2.NoEnd)
		  {
			 // When both are open-ended, the overlap is the one that starts later, copied together
			 // with its Tag; every other branch builds a new interval with a null Tag.
			 oResult = new DateTimeInterval(
				(oInterval1.Start >= oInterval2.Start) ? oInterval1 : oInterval2
			 );
		  }
		  else if (oInterval1.NoEnd)
		  {
		    if (oInterval1.Start < oInterval2.End)
			{
				oResult = new DateTimeInterval(
					(oInterval1.Start >= oInterval2.Start) ? oInterval1.Start : oInterval2.Start,
					oInterval2.End
				);
			}
		  }
		  else if (oInterval2.NoEnd)
		  {
			 if (oInterval1.End > oInterval2.Start)
			 {
				 oResult = new DateTimeInterval(
					(oInterval1.Start >= oInterval2.Start) ? oInterval1.Start : oInterval2.Start,
					oInterval1.End
				 );
			 }
		  }
		  else if ((oInterval1.Start < oInterval2.End) && (oInterval1.End > oInterval2.Start))
		  {
			 // Example: 10:00-12:00 and 11:00-13:00 give the later start 11:00 and the earlier end
			 // 12:00.
			 oResult = new DateTimeInterval(
				(oInterval1.Start >= oInterval2.Start) ? oInterval1.Start : oInterval2.Start, // maximum start
				(oInterval1.End <= oInterval2.End) ? oInterval1.End : oInterval2.End // minimum end
			 );
		  }
		  return oResult;
	   }
		/// <summary>
		/// Returns the parts of the first interval not covered by the second, as none, one or two
		/// newly built intervals.
		/// </summary>
		public static DateTimeIntervalList GetSubstraction(DateTimeInterval oInterval1, DateTimeInterval oInterval2)
		{
		  DateTimeIntervalList oResult = new DateTimeIntervalList();
		  if (oInterval1.NoEnd && oInterval2.NoEnd)
		  {
		    if (oInterval1.Start < oInterval2.Start)
			 {
				 oResult.Add(new DateTimeInterval(oInterval1.Start, oInterval2.Start));
			 }
		  }
		  else if (oInterval1.NoEnd)
		  {
			 if (oInterval1.Start >= oInterval2.End)
			 {
				 // An open-ended first interval that starts at or after the second one's end is
				 // untouched and copied whole.
				 oResult.Add(new DateTimeInterval(oInterval1));
			 }
			 else
			 {
				 if (oInterval1.Start < oInterval2.Start)
				 {
					 oResult.Add(new DateTimeInterval(oInterval1.Start, oInterval2.Start));
				 }
				 // Otherwise the part before the second interval is kept if there is one, and the
				 // open-ended remainder restarts at the second interval's end.
				 oResult.Add(new DateTimeInterval(oInterval2.End, 30, true));
			 }
		  }
		  else if (oInterval2.NoEnd)
		  {
			 // Against an open-ended second interval, only the part before its start can survive;
			 // a first interval starting at or after that start yields an empty list.
			 if ((oInterval1.End > oInterval2.Start) && (oInterval1.Start < oInterval2.Start))
			 {
				 oResult.Add(new DateTimeInterval(
					 oInterval1.Start,
					 oInterval2.Start // second doesn't have end - so the first one stays there all the time
				 ));
			 }
			 else if (oInterval1.End <= oInterval2.Start)
			 {
				 oResult.Add(new DateTimeInterval(oInterval1)); // first interval ends before the second starts
			 }
		  }
		  else if (oInterval1.Start > oInterval2.End || oInterval1.End < oInterval2.Start)
		  {
		    // separate intervals
			 oResult.Add(new DateTimeInterval(oInterval1)); // first interval if fully visible
		  }
		  else
		  {
			 // For overlapping or touching closed intervals, the pieces outside [x1, x2) remain.
			 // Example: 09:00-17:00 minus 12:00-13:00 gives x1 = 12:00 and x2 = 13:00, so
			 // 09:00-12:00 and 13:00-17:00 are added; a fully covered first interval adds nothing.
			 DateTime x1 = (oInterval1.Start >= oInterval2.Start) ? oInterval1.Start : oInterval2.Start; // maximum start
		    DateTime x2 = (oInterval1.End <= oInterval2.End) ? oInterval1.End : oInterval2.End; // minimum end
			 if (oInterval1.Start < x1)
			 {
					oResult.Add(new DateTimeInterval(
						 oInterval1.Start,
						 x1));
			 }
		    if (x2 < oInterval1.End)
			 {
					oResult.Add(new DateTimeInterval(
						 x2,
						 oInterval1.End));
			 }
		  }
	     return oResult;
		}
	}
}
