/*
 * How much a status schedule overlaps another: none, some or full.
 */
namespace FendeLio.Schedules
{
    public enum EStatusScheduleConflict
    {
        None,
        SomeOverlap,
        FullOverlap
    }
}
