namespace BooleanLib;

/// <summary>
/// Numbers leaf names in the order they are first seen, from 0.
/// </summary>
public class LeafIndexProvider {

    private readonly List<string> names = [];

    public int FindLeafIndex(string name) {
        int index = names.IndexOf(name);
        if (index < 0) {
            index = names.Count;
            names.Add(name);
        }
        return index;
    }

    /// <summary>
    /// The names whose index bit is set in mask, in index order.
    /// </summary>
    public List<string> LeafNamesFromMask(long mask) {
        List<string> result = [];
        for (int index = 0; index < names.Count; index++)
            if ((mask & (1L << index)) != 0) result.Add(names[index]);
        return result;
    }
}
