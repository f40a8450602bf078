/*
 * Plain enums with zero-based values: DayOccurrence runs from First = 0 to Last = 4, and months
 * run from January = 0 to December = 11.
 */
namespace SOLRELIO.DortaTro.WPFCore
{
public enum DayOccurrence
{
    First,
    Second,
    Third,
    Fourth,
    Last
}
public enum MonthOfTheYeay
{
    January,
    February,
    March,
    April,
    May,
    June,
    July,
    August,
    September,
    October,
    November,
    December
}
}
