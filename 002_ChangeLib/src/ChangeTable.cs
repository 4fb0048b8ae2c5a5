namespace ChangeLib;

/// <summary>
/// A “change” is a permutation of a set of ordered values. Self-discriminating
/// (ie nats are repeated) changes are lexically ordered from 0 to 1596, requiring
/// 11 bits to uniquely assign each. C# arrays are zero based, so we can index a
/// ChangeTable with an 11-bit “change index”.
/// </summary>
public class ChangeTable
{
    // Array of "Change" values indexed by the change's identifier.
    private readonly Change[] changeTable = new Change[1597];

    public ChangeTable()
    {
        // Every index from 0 to 1596 is filled when the table is built, so the indexer never
        // returns null. An index outside that range throws.
        for (var t = 0; t < changeTable.Length; t++)
        {
            changeTable[t] = new Change(t);
        }
    }

    /// <summary>
    /// Gives the change associated with index i.
    /// </summary>
    public Change this[int i] => changeTable[i];
}
