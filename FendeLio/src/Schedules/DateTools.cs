/*
 * Static helpers for the scheduling code: minute truncation, weekday bit masks, the n-th weekday
 * of a month, and a compact text form for dates, times, time spans and weekday masks that the
 * matching From methods parse back. Each day of the week maps to the bit 1 << (int)DayOfWeek, so
 * Sunday is 1 and Saturday is 64, and the mask functions combine or test these bits. The parsers
 * split on fixed separators and throw on a wrong number of parts; Int32.Parse raises its own
 * exceptions for non-numeric fields.
 */
using System;
using System.Data.SqlTypes;

namespace FendeLio.Schedules
{
	public class DateTools
	{
		private const string dbgMODULENAME = "DateTools";
		public static DateTime NowPlus30MinRounded()
		{
			DateTime dtNow = DateTime.Now + new TimeSpan(0, 30, 0);
			// Adds 30 minutes and floors to the half hour, giving the next half-hour mark: 10:10
			// becomes 10:30, 10:40 becomes 11:00, and 10:00 becomes 10:30.
			return new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, dtNow.Hour, (dtNow.Minute < 30) ? 0 : 30, 0);
		}
		public static DateTime NowNoSeconds
		{
			get
			{
				return RemoveSeconds(DateTime.Now);
			}
		}
		public static DateTime RemoveSeconds(DateTime dt)
		{
			// Drops seconds and milliseconds, so 14:25:59.900 becomes 14:25:00.
			return dt.Date + new TimeSpan(dt.Hour, dt.Minute, 0);
		}
		public static DayOfWeekMask DayOfWeekMask(DateTime d)
		{
			return (DayOfWeekMask)(1 << (int)(d.DayOfWeek));
		}
		public int DaysInMask(DayOfWeekMask nMask)
		{
			int i;
			int n;
			// Counts the set bits after masking with the Days value, shifting right until nothing
			// is left; Monday|Friday gives 2.
			for (n = 0, i = ((int)nMask) & (int)FendeLio.Schedules.DayOfWeekMask.Days; i > 0; i >>= 1)
			{
				if ((i & 1) == 1)
				{
					n++;
				}
			}
			return n;
		}
		public static int GetWeekdayNumber(DateTime d, DayOfWeek nFirstDayOfWeek)
		{
			int iActualDOW = (int)d.DayOfWeek;
			int iFirstDOW = (int)nFirstDayOfWeek;
			if (iActualDOW >= iFirstDOW)
			{
			   // Returns the 1-based position in a week that begins at nFirstDayOfWeek: with
			   // Monday first, Monday is 1 and Sunday is 0 + 7 - 1 + 1 = 7.
			   return (iActualDOW - iFirstDOW + 1);
			}
			return (iActualDOW + 7 - iFirstDOW + 1); // DayOfWeek week starts with Sunday
		}
		public static int DaysInMonth(DateTime d)
		{
			return DateTime.DaysInMonth(d.Year, d.Month);
		}
		public static ERecurrenceInstance DayOfMonthInstance(DateTime d)
		{
			// (Day + 6) / 7 maps days 1-7 to 1, days 8-14 to 2 and so on. When no later day of the
			// same weekday falls within the month, the date is reported as Last instead: in a
			// 30-day month, day 23 gives 4 but day 24 gives Last.
			if ((d.Day + 7) <= DaysInMonth(d))
			{
				return (ERecurrenceInstance)((d.Day + 6) / 7);
			}
			return ERecurrenceInstance.Last;
		}

		public static int InstanceDayOfMonth( int nYear, int nMonth, ERecurrenceInstance nInstance_, DayOfWeekMask nMask)
		{
			int nInstance = (int)nInstance_;
            int nDay = 0;
		    int nDaysInMonth = System.DateTime.DaysInMonth(nYear, nMonth);
			// An instance out of range or a mask outside 1..Days is logged and answered with 0,
			// the same value returned when no day matches.
			if (nInstance > (int)ERecurrenceInstance.Last || nInstance < (int)ERecurrenceInstance.First || ((int)nMask <= 0) || ((int)nMask > (int)FendeLio.Schedules.DayOfWeekMask.Days))
			{
				Globals.logError(dbgMODULENAME+".InstanceDayOfMonth", 0, "Invalid arguments");
				return 0;
			}

			if (nInstance == (int)ERecurrenceInstance.Last)
			{
				// Scanning backwards makes the first day whose weekday bit is in the mask the
				// latest such day; with several bits set, any of those weekdays counts.
				for (int i = nDaysInMonth; i >= 1; i--)
				{
					DateTime d = new DateTime(nYear, nMonth, i);
					if ((nMask & DayOfWeekMask(d)) != 0)
					{
						nDay = i;
						break;
					}
				}
			}
			else
			{
				int nfound = 0;
				// Counts matching days from the 1st, so for a Tuesday mask the second instance is
				// the second Tuesday found; nDay stays 0 if the count is never reached.
				for (int i = 1; i <= nDaysInMonth; i++)
				{
					DateTime d = new DateTime(nYear, nMonth, i);
					if ((nMask & DayOfWeekMask(d)) != 0)
					{
						nfound++;
						if (nfound == nInstance)
						{
							nDay = i;
							break;
						}
					}
				}
			}
			return nDay;
		}
		public static string DayOfWeekMask2Str(DayOfWeekMask nMask)
		{
			return DayOfWeekMask2Str(nMask, OutlookSettings.FirstDOW);
		}
		public static string DayOfWeekMask2Str(DayOfWeekMask nMask, DayOfWeek nFirstDOW)
		{
			string sResult = "";
			for (int i = 0; i < 7; i++)
			{
				// Walks the seven days starting from nFirstDOW and wraps with % 7, so the text
				// follows the chosen week start.
				DayOfWeek dw = (DayOfWeek)(((int)nFirstDOW + i) % 7);
				DayOfWeekMask nDOW = (DayOfWeekMask)(1 << (int)dw);
				if ((nMask & nDOW) == nDOW)
				{
					string s = dw.ToString();
					// Each matched bit is cleared after use, so bLast is true exactly when this
					// day is the only one left in the mask. That day is joined with the localized
					// "and" text instead of a comma, giving the shape "Monday, Wednesday <and>
					// Friday".
					bool bLast = (nMask == nDOW);
					if (String.IsNullOrEmpty(sResult))
					{
						sResult = s;
					}
					else
					{
						if (!bLast)
						{
							sResult = sResult + ", " + s;
						}
						else
						{
							sResult = sResult + " " + Globals.Lang["LID_DAYOFWEEKMASK_AND"] + " " + s;
						}
					}
					nMask &= ~nDOW;
					if (bLast)
					{
						break;
					}
				}
			}
			return sResult;
		}
		//
		// Date<->string conversions, with invariant formats
		//
		public static string DateToInnerString(DateTime dt)
		{
			// must return value fit to StringComparer.InvariantCulture
			// format = YYYY.MM.DD
			return String.Format("{0}.{1}.{2}", dt.Year.ToString("0000"), dt.Month.ToString("00"), dt.Day.ToString("00"));
		}

		public static DateTime DateFromInnerString(string s)
		{
			// see DateToInnerString for format
			string[] sStr = s.Split('.');
			// Any string without exactly two dots is rejected; the parts are read as year, month
			// and day, so DateTime's own range checks apply.
			if (sStr.GetLength(0) != 3)
			{
				throw new Exception("Invalid date string ("+s+")");
			}
			return new DateTime(Int32.Parse(sStr[0]), Int32.Parse(sStr[1]), Int32.Parse(sStr[2]));
		}

		public static string DateTimeToInnerString(DateTime dt)
		{
			// format = YYYY.MM.DDT[H]H:MM[:SS[.MMMM]]
			string sResult;
			// special case - only date given
			TimeSpan tsTime = dt.TimeOfDay;
			// A midnight value is written as the date alone, which DateTimeFromInnerString reads
			// back as a one-part string.
			if (tsTime == TimeSpan.Zero)
			{
				return DateToInnerString(dt);
			}
			// TimeOfDay is always under a day, so the time part never carries a day prefix.
			sResult = DateToInnerString(dt.Date) + "T" + TimeSpanToInnerString(tsTime);
			return sResult;
		}

		public static DateTime DateTimeFromInnerString(string s)
		{
			// see DateTimeToInnerString for format
			string[] sDateTime = s.Split('T');
			int nParts = sDateTime.GetLength(0);
			if ((nParts != 1) && (nParts != 2))
			{
				throw new Exception("Invalid datetime string ("+s+")");
			}
			// A string with no "T" yields one part and a midnight time.
			return DateFromInnerString(sDateTime[0]) + ((nParts >= 2) ? TimeSpanFromInnerString(sDateTime[1]) : new TimeSpan(0));
		}

		public static string TimeSpanToInnerString(TimeSpan ts)
		{
			string sResult="";
			// Examples: 1 day 2 h 5 min gives "1.02:05", and 9 min 7 s 50 ms gives "00:09:07.50".
			// Milliseconds are written unpadded and read back the same way.
			int nDays = ts.Days;
			if (nDays > 0)
			{
				sResult += String.Format("{0}.", nDays.ToString());
			}
			// Hours and Minutes are never empty
			sResult += String.Format("{0}:{1}", ts.Hours.ToString("00"), ts.Minutes.ToString("00"));
			int nSeconds = ts.Seconds;
			int nMilliSec = ts.Milliseconds;
			// Seconds are also written when only the milliseconds are non-zero, because the parser
			// expects them before the dot.
			if ((nSeconds != 0) || (nMilliSec != 0))
			{
				sResult += String.Format(":{0}", nSeconds.ToString("00"));
			}
			if (nMilliSec != 0)
			{
				sResult += String.Format(".{0}", nMilliSec.ToString());
			}
			return sResult;
		}

		public static TimeSpan TimeSpanFromInnerString(string s)
		{
			// format = _._HH:MM[:SS[.MMMMMM]]
			// split in parts by :
			string[] sHHMM = s.Split(':');
			string[] sMSecs = null;
			if ((sHHMM.GetLength(0) != 2) && (sHHMM.GetLength(0) != 3))
			{
				throw new Exception("Invalid timespan string ("+s+")");
			}
			// first is days and hours
			string[] sDaysHours = sHHMM[0].Split('.');
			// The hour field may carry a leading day count separated by a dot, so "1.02" splits
			// into 1 day and hour 02.
			if ((sDaysHours.GetLength(0) != 1) && (sDaysHours.GetLength(0) != 2))
			{
				throw new Exception("Invalid timespan string ("+s+")");
			}
			if (sHHMM.GetLength(0) == 3)
			{
				// third part contains seconds and miliseconds
				sMSecs = sHHMM[2].Split('.');
				if ((sMSecs.GetLength(0) != 1) && (sMSecs.GetLength(0) != 2))
				{
					throw new Exception("Invalid timespan string ("+s+")");
				}
			}

			// Example: "00:09:07.50" gives hours 0, minutes 9, seconds 7 and 50 milliseconds;
			// missing parts default to 0.
			return new TimeSpan(
				(sDaysHours.GetLength(0) == 1) ? 0 : Int32.Parse(sDaysHours[0]),  // days - optional
				(sDaysHours.GetLength(0) == 1) ? Int32.Parse(sDaysHours[0]) : Int32.Parse(sDaysHours[1]),   // mandatory hours
				Int32.Parse(sHHMM[1]),  // Minutes always present
				(sMSecs == null) ? 0 : Int32.Parse(sMSecs[0]),  // Seconds - optional
				(sMSecs == null || sMSecs.GetLength(0) == 1) ? 0 : Int32.Parse(sMSecs[1])); // Miliseconds - optional
		}
		public static string DayOfWeekMaskToInnerString(DayOfWeekMask nMask)
		{
			string sMask = "";
			// Writes the two-letter codes in Sunday-first order joined by "|": Monday|Friday
			// becomes "MO|FR", and an empty mask gives an empty string.
			DayOfWeekMaskXXXXInnerString(ref nMask, true, ref sMask);
			return sMask;
		}
		public static DayOfWeekMask DayOfWeekMaskFromInnerString(string sMask)
		{
			DayOfWeekMask nMask = FendeLio.Schedules.DayOfWeekMask.Zero;
			DayOfWeekMaskXXXXInnerString(ref nMask, false, ref sMask);
			return nMask;
		}
		/// <summary>
		/// One routine serves both directions through its ref parameters, with bTo selecting
		/// mask-to-text; the two arrays are aligned by index, day for day.
		/// </summary>
		private static void DayOfWeekMaskXXXXInnerString(ref DayOfWeekMask nMask, bool bTo, ref string sMask)
		{
			DayOfWeekMask[] n = new DayOfWeekMask[] {
				FendeLio.Schedules.DayOfWeekMask.Sunday,
				FendeLio.Schedules.DayOfWeekMask.Monday,
				FendeLio.Schedules.DayOfWeekMask.Tuesday,
				FendeLio.Schedules.DayOfWeekMask.Wednesday,
				FendeLio.Schedules.DayOfWeekMask.Thursday,
				FendeLio.Schedules.DayOfWeekMask.Friday,
				FendeLio.Schedules.DayOfWeekMask.Saturday };
			string[] s = new string[] {
				"SU",
				"MO",
				"TU",
				"WE",
				"TH",
				"FR",
				"SA" };

			if (bTo)
			{
				sMask = "";
				for (int i = 0; i < 7; i++)
				{
					if ((nMask & n[i]) == n[i])
					{
						sMask += (((sMask.Length>0) ? "|" : "") + s[i]);
					}
				}
			}
			else
			{
				nMask = FendeLio.Schedules.DayOfWeekMask.Zero;
				// Empty tokens are skipped, so "" and "MO||FR" both parse; matching is
				// case-sensitive, and an unknown code throws.
				string[] sDays = sMask.Split('|');
				for (int j = 0; j < sDays.GetLength(0); j++)
				{
					string sDay = sDays[j].Trim();
					DayOfWeekMask nDay = FendeLio.Schedules.DayOfWeekMask.Zero;
					if (sDay.Length != 0)
					{
						for (int i = 0; i < 7; i++)
						{
							if (String.Compare(sDay, s[i]) == 0)
							{
								nDay = n[i];
								break;
							}
						}
						if (nDay == FendeLio.Schedules.DayOfWeekMask.Zero)
						{
							throw new Exception("Invalid day("+sDay+") in day mask");
						}
						nMask |= nDay;
					}
				}
			}
		}
	}
}
