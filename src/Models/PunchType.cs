/*
 * Direction of a punch; the migration stores it as an integer.
 */
namespace SimplePunchTimeTracker.Models
{
    public enum PunchType
    {
        In,
        Out
    }
}
