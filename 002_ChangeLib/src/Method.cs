namespace ChangeLib;

/// <summary>
/// The data structure for a method. Built by the MethodFactory from place notation,
/// with possible pre-/post-fixes.
/// </summary>
public class Method(string name, int numBells, Change[] changes, int leadLength)
{
    public string Name { get; init; } = name;
    public int NumBells { get; init;  } = numBells;
    public Change[] Changes { get; init;  } = changes;
    public int LeadLength { get; init;  } = leadLength;

    /// <summary>
    /// This is the number of changes stored beyond one lead. It is zero when Changes holds exactly
    /// one lead.
    /// </summary>
    public int SpillOver => Changes.Length - LeadLength;

    public override string ToString()
    {
        return $"{Name}({NumBells}) {LeadLength}({SpillOver}) rows";
    }

    public string PlaceNotation => MethodFactory.PlaceNotationFromChanges(Changes, NumBells);
}
