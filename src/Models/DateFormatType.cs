/*
 * Three orders in which day, month and year can be written.
 */
namespace SimplePunchTimeTracker.Models
{
    public enum DateFormatType
    {
        DDMMYYYY,
        MMDDYYYY,
        YYYYMMDD
    }
}
