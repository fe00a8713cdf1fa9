/*
 * Numbers the occurrence of a weekday within a month and the kinds of recurrence a schedule can
 * have. Both enums set their values explicitly, starting at 1, and the type numbers skip 6 and 7.
 */
using Outlook = Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Outlook;
using FendeLio.Utilities;

namespace FendeLio.Schedules
{
    public enum ERecurrenceInstance
    {
        First = 1,
        Second = 2,
        Third = 3,
        Fourth = 4,
        Last = 5
    }

    public enum ERecurrenceType
    {
        Daily1 = 1,
        Daily2 = 2,
        Weekly = 3,
        Monthly = 4,
        MonthNth = 5,
        Custom = 8,

        // The dialogs' spellings.
        DailyInterval1 = Daily1,
        DailyInterval2 = Daily2,
        MonthlyDayOfMonth = Monthly,
        MonthlyDayOfWeekMaskOfNth = MonthNth,
        CustomIntervals = Custom,
        // The debug window's spellings, from before the types at 6 and 7 went away.
        Daily = Daily1,
        /// <summary>
        /// These aliases share values with differently named members, e.g. OnceOnly equals Daily2
        /// (2) and Yearly equals MonthNth (5).
        /// </summary>
        OnceOnly = Daily2,
        Yearly = MonthNth,
    }
}
