/*
 * Builds StatusScheduleList instances from RecurrencePattern values and checks the intervals they
 * produce. It also checks that a schedule higher in the list takes its overlap out of the ones
 * below as conflicts, and how copies compare and report changes. Pattern gives every pattern the
 * same 9:00–10:00 slot from Jan2. Insert places each new schedule at index 0, so the last one
 * inserted is on top.
 */
using System;
using System.Linq;
using FendeLio.Schedules;
using Xunit;

namespace Tests.Core
{
    /// <summary>Recurrence patterns turned into intervals and conflicts by the schedule list (January 2040 starts on a Monday).</summary>
    public class ScheduleTests
    {
        /// <summary>
        /// 2 January 2040 is a Monday; the weekday-based expectations below count from it.
        /// </summary>
        static readonly DateTime Jan2 = new DateTime(2040, 1, 2);

        /// <summary>
        /// Custom patterns get NoEndDate, and the custom case below yields dates after EndDate. The
        /// other types stop at the given end date, which is inclusive: the daily case ends on 8
        /// January itself.
        /// </summary>
        static RecurrencePattern Pattern(ERecurrenceType type, DateTime end)
        {
            RecurrencePattern p = new RecurrencePattern();
            p.RecurrenceType = type;
            p.StartDate = Jan2;
            p.StartTime = new TimeSpan(9, 0, 0);
            p.EndTime = new TimeSpan(10, 0, 0);
            p.NoEndDate = type == ERecurrenceType.Custom;
            p.EndDate = end;
            return p;
        }

        /// <summary>
        /// Each built interval must last the pattern's hour. Each start is encoded as
        /// month*100+day, so 16 January becomes 116 and 29 February becomes 229.
        /// </summary>
        static int[] Days(RecurrencePattern p)
        {
            StatusScheduleList l = new StatusScheduleList();
            l.Insert("Busy", null, p);
            Assert.All(l[0].BuildedIntervals, i => Assert.Equal(60, i.DurationMinutes));
            return l[0].BuildedIntervals.Select(i => i.Start.Month * 100 + i.Start.Day).ToArray();
        }

        [Fact]
        public void PatternsBuildTheirOccurrences()
        {
            // Every second day from 2 January up to and including 8 January.
            RecurrencePattern p = Pattern(ERecurrenceType.Daily1, new DateTime(2040, 1, 8));
            p.Interval = 2;
            Assert.Equal(new[] { 102, 104, 106, 108 }, Days(p));

            p = Pattern(ERecurrenceType.Daily2, new DateTime(2040, 1, 12));
            p.Interval = 2;
            p.DayMask = DayOfWeekMask.WeekDays;
            // All five expected dates are weekdays: Monday 2, Wednesday 4, Friday 6, Wednesday 10
            // and Friday 12.
            Assert.Equal(new[] { 102, 104, 106, 110, 112 }, Days(p));

            p = Pattern(ERecurrenceType.Weekly, new DateTime(2040, 1, 31));
            p.Interval = 2;
            p.DayMask = DayOfWeekMask.Monday | DayOfWeekMask.Wednesday;
            // Every second week: Monday 2 and Wednesday 4, then 16 and 18, then Monday 30.
            // Wednesday 1 February is past the end.
            Assert.Equal(new[] { 102, 104, 116, 118, 130 }, Days(p));

            p = Pattern(ERecurrenceType.Monthly, new DateTime(2040, 4, 30));
            p.DayOfMonth = 31;
            // Day 31 falls back to each month's last day: 31 January, 29 February (2040 is a leap
            // year), 31 March and 30 April.
            Assert.Equal(new[] { 131, 229, 331, 430 }, Days(p));

            p = Pattern(ERecurrenceType.MonthNth, new DateTime(2040, 3, 31));
            p.Instance = ERecurrenceInstance.Last;
            p.DayMask = DayOfWeekMask.Friday;
            // Last Friday of January to March: 27 January, 24 February and 30 March.
            Assert.Equal(new[] { 127, 224, 330 }, Days(p));
            p.Instance = ERecurrenceInstance.Second;
            p.DayMask = DayOfWeekMask.Tuesday;
            // The same pattern is reused for the second Tuesday: 10 January, 14 February and 13
            // March.
            Assert.Equal(new[] { 110, 214, 313 }, Days(p));

            p = Pattern(ERecurrenceType.Custom, Jan2);
            // The intervals are added out of order, 5 January first and then 3 January, and are
            // expected sorted by start.
            p.CustomIntervals.Add(new DateTimeInterval(Jan2.AddDays(3).AddHours(9), 60));
            p.CustomIntervals.Add(new DateTimeInterval(Jan2.AddDays(1).AddHours(9), 60));
            Assert.Equal(new[] { 103, 105 }, Days(p));
        }

        [Fact]
        public void HigherScheduleTakesOverlapAsConflict()
        {
            StatusScheduleList l = new StatusScheduleList();
            RecurrencePattern daily = Pattern(ERecurrenceType.Daily1, new DateTime(2040, 1, 4));
            daily.EndTime = new TimeSpan(11, 0, 0);
            l.Insert("Busy", null, daily);
            RecurrencePattern custom = Pattern(ERecurrenceType.Custom, Jan2);
            custom.CustomIntervals.Add(new DateTimeInterval(Jan2.AddDays(1).AddHours(10), 120));
            l.Insert("Meeting", null, custom);
            // Meeting, inserted second, sits on top at index 0, with Busy below it.
            StatusSchedule meeting = l[0], busy = l[1];

            // Meeting's 10:00–12:00 on 3 January takes 10–11 out of Busy's 9–11 that day. Busy
            // keeps 9–10 and records 10–11 as its conflict, while Meeting keeps its whole
            // interval.
            Assert.Equal(new[] { "01.02 09-11", "01.03 09-10", "01.04 09-11" }, Text(busy.BuildedIntervals));
            Assert.Equal(new[] { "01.03 10-11" }, Text(busy.BuildedConflicts));
            Assert.Equal(new[] { "01.03 10-12" }, Text(meeting.BuildedIntervals));
            Assert.Empty(meeting.BuildedConflicts);

            ScheduleDateTimeIntervalList all = l.BuildedIntervals;
            // The combined list tags each interval with its schedule ID: 10:30 on 3 January
            // belongs to Meeting, 9:30 to Busy, and 12:30 to nothing.
            Assert.Equal(meeting.ID, all.FindScheduleInterval(Jan2.AddDays(1).AddHours(10.5)).Tag);
            Assert.Equal(busy.ID, all.FindScheduleInterval(Jan2.AddDays(1).AddHours(9.5)).Tag);
            Assert.Null(all.FindScheduleInterval(Jan2.AddDays(1).AddHours(12.5)));
            // From 10:30, which lies inside Meeting's interval, the result is the next interval to
            // start: Busy at 9:00 on 4 January.
            DateTimeInterval next = all.FindScheduleIntervalAfter(Jan2.AddDays(1).AddHours(10.5));
            Assert.Equal(Jan2.AddDays(2).AddHours(9), next.Start);
            Assert.Equal(busy.ID, next.Tag);

            // Moving Busy to the top swaps the roles.
            l.Move(1, 0);
            // Moving marks the list dirty and rebuilds it. Now Busy wins, and Meeting keeps only
            // 11–12.
            Assert.True(l.Dirty);
            Assert.Equal(new[] { "01.03 11-12" }, Text(meeting.BuildedIntervals));
            Assert.Equal(new[] { "01.03 10-11" }, Text(meeting.BuildedConflicts));

            // An open-ended interval above takes everything from its start on.
            custom.CustomIntervals[0] = new DateTimeInterval(Jan2.AddDays(1).AddHours(8), 30, true);
            // After this Move puts Meeting back on top, the edited custom interval is expected to
            // apply. Open-ended from 8:00 on 3 January, it covers everything from then on, so
            // Busy's 3 and 4 January become whole conflicts.
            l.Move(1, 0);
            Assert.Equal(new[] { "01.02 09-11" }, Text(busy.BuildedIntervals));
            Assert.Equal(new[] { "01.03 09-11", "01.04 09-11" }, Text(busy.BuildedConflicts));
            // An interval that ends before the open-ended one starts is left whole.
            Assert.Equal(new[] { "01.02 09-11" }, Text(DateTimeInterval.GetSubstraction(busy.BuildedIntervals[0], custom.CustomIntervals[0])));
        }

        /// <summary>
        /// Formats each interval as month.day start-hour-end-hour, so 3 January 10:00–11:00 gives
        /// 01.03 10-11. Minutes are not shown.
        /// </summary>
        static string[] Text(DateTimeIntervalList l)
        {
            return l.Select(i => i.Start.ToString("MM.dd HH") + "-" + i.End.ToString("HH")).ToArray();
        }

        [Fact]
        public void CopiesAreIndependentAndChangesAreCounted()
        {
            StatusScheduleList l = new StatusScheduleList();
            l.Insert("Busy", null, Pattern(ERecurrenceType.Daily1, new DateTime(2040, 1, 8)));
            l.Insert("Vacation", null, Pattern(ERecurrenceType.Weekly, new DateTime(2040, 1, 8)));
            l.Insert("Meeting", null, Pattern(ERecurrenceType.Daily1, new DateTime(2040, 1, 8)));
            // The copy is expected to be deep: changing its pattern below leaves the original's
            // Interval at its default of 1.
            StatusScheduleList copy = new StatusScheduleList(l);
            Assert.True(copy.EqualTo(l));

            copy[0].RecurrencePattern.Interval = 3;
            Assert.False(copy.EqualTo(l));
            Assert.Equal(1, l[0].RecurrencePattern.Interval);
            // Index 2 holds Busy, the first schedule inserted.
            int busyID = copy[2].ID;
            copy.Remove(2);
            // Insert returns the new index, 0. Free's ID must differ from every ID in the
            // original.
            Assert.Equal(0, copy.Insert("Free", null, new RecurrencePattern()));
            Assert.DoesNotContain(copy[0].ID, new[] { l[0].ID, l[1].ID, l[2].ID });
            Assert.Null(copy.FindByID(busyID));
            Assert.Equal(-1, copy.FindIndexByID(busyID));

            int created, modified, deleted;
            // Compared with the original, Free counts as created, Meeting (Interval 3) as modified
            // and Busy as deleted. Vacation is unchanged.
            copy.DetectChanges(l, out created, out modified, out deleted);
            Assert.Equal(new[] { 1, 1, 1 }, new[] { created, modified, deleted });
        }
    }
}
