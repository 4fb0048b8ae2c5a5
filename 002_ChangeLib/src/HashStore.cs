namespace ChangeLib;

public class HashStore
{
    /// <summary>An array of lists of rows, indexed by the hash if the row value</summary>
    private readonly List<Row>[] hashStore;
    private readonly UshortHasher hasher;

    public HashStore()
    {
        hashStore = new List<Row>[0x10000]; // 64k
        for (var s = 0; s < hashStore.Length; s++)
        {
            hashStore[s] = new List<Row>(8);
        }
        hasher = new UshortHasher(40503, 65535);
    }

    /// <summary>
    /// Removes any rows present in the hash store.
    /// </summary>
    public void Clear()
    {
        foreach (var s in hashStore)
        {
            s.Clear();
        }
    }

    /// <summary>
    /// Check whether row has already been generated.
    /// </summary>
    /// <param name="row">The row to test</param>
    /// <returns>TRUE if the value is not in the store</returns>
    public bool TryAdd(Row row)
    {
        // The row is hashed to a 16-bit index, which picks one of the 65536 buckets.
        var hash = hasher.CrcFor(row.Value!);

        var store = hashStore[hash];
        // Rows are compared by equality within the bucket, so a hash collision alone does not
        // count as a duplicate.
        if (!store.Contains(row))
        {
            store.Add(row);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Removes a row value from the store. Doing this for large numbers of rows is very inefficient,
    /// so should only be called when a row was not added (e.g. prior to checking partgroup value)
    /// </summary>
    /// <param name="row">A row which should be present in the hash store.</param>
    public void Remove(Row row)
    {
        var hash = hasher.CrcFor(row.Value!);

        var store = hashStore[hash];
        // This removes the last row in the bucket. It assumes that row was the most recent TryAdd
        // into that bucket.
        store.RemoveAt(store.Count-1);
    }

    public override string ToString()
    {
        var empCount = hashStore.Count(s => s.Count == 0);
        var s = $"Empty: {empCount}";
        // The histogram groups bucket sizes in powers of two: 1, 2..3, 4..7, and so on up to
        // 64..127.
        for (var i = 1; i < 8; i++)
        {
            s += $" {1<<(i-1)}..{(1<<i) - 1}:{hashStore.Count(s => (s != null) && (s.Count >= 1<<(i-1)) && (s.Count < (1<<i)))}";
        }
        s += $" >=128:{hashStore.Count(s => (s != null) && s.Count >= 128)}";
        return s;
    }
}
