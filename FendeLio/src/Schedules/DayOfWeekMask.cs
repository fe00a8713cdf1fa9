/*
 * Bit flags for the days of the week with Sunday in the lowest bit, so days combine with OR; for
 * example Monday | Friday is 0x22 and Days is 0x7F.
 */
using System;

namespace FendeLio.Schedules
{
    [Flags]
    public enum DayOfWeekMask
    {
        Zero = 0,

        Sunday    = 0x01,
        Monday    = 0x02, 
        Tuesday   = 0x04,
        Wednesday = 0x08,
        Thursday  = 0x10,
        Friday    = 0x20,
        Saturday  = 0x40,

        Days = Sunday | Monday | Tuesday | Wednesday | Thursday | Friday | Saturday, 
        WeekDays = Monday | Tuesday | Wednesday | Thursday | Friday, 
        WeekendDays = Sunday | Saturday,

        EveryDay = Days,
        WorkDay = WeekDays,
        WeekEndDay = WeekendDays,
    }
}
