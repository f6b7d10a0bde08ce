/*
 * Four currencies, declared in order so that USD has value 0.
 */
namespace SimplePunchTimeTracker.Models
{
    public enum Currency
    {
        USD,
        EUR,
        GBP,
        CAD
    }
}
