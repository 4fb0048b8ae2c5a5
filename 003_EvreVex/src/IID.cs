/*
 * Gives items a settable long Id and orders them by it, with null first and two nulls equal.
 */
namespace EvreVex;

public interface IID
{
    long Id { get; set; }

    // compare ID values
    public static int Compare(IID x, IID y)
    {
        if (x == null)
        {
            return (y == null ? 0 : -1);
        }

        if (y == null)
        {
            return 1;
        }

        if (x.Id > y.Id)
        {
            return 1;
        }

        return (x.Id != y.Id) ? -1 : 0;
    }
}
