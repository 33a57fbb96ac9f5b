/*
 * Names twelve relative periods: the previous, current and next day, week, month and year.
 */
namespace Atom.Core
{
    public enum AtomDatePeriods
    {
        Yesterday,
        Today,
        Tomorow,
        LastWeek,
        ThisWeek,
        NextWeek,
        LastMonth,
        ThisMonth,
        NextMonth,
        LastYear,
        ThisYear,
        NextYear
    }
}
