using System.Text;

namespace ChangeLib;

public readonly record struct Change(ulong Up) : IEquatable<Change>
{
    public static readonly Change Bad = new Change(0UL);

    /// <summary>
    /// Each bell position owns one 4-bit nibble. Up marks the lower bell of each swapped pair and
    /// Down marks the upper one, so swapping positions 2 and 3 sets nibble 2 in Up and nibble 3 in
    /// Down.
    /// </summary>
    public ulong Down => Up << 4;

    /// <summary>
    /// Nibbles set in neither mask are bells that make places.
    /// </summary>
    public ulong Place => ~(Up | Down);

    public Change(int changeNumber) : this(FromChangeNumber(changeNumber))
    {
        
    }

    // null if the places are illegal, otherwise indices in increasing order
    private static List<int>? PlaceIndicesFromString(string places, int numBells)
    {
        var result = new List<int>();
        
        // Handle the single dot special notation
        if (places is "-" or "X" or "x")
        {
            // A cross swaps every bell, so it is only legal on an even number.
            if (numBells % 2 != 0) return null;
            PadWithHighPlaces(result, numBells);
            return result;
        }
        
        var validPlaces = Row.ValidChars[..numBells];
        // Characters not valid for numBells map to -1. Those, and repeated or unordered places,
        // give a negative gap and are rejected below.
        result.AddRange(places.Select(c => validPlaces.IndexOf(c)));
        if (result.Count == 0) return null;
        // Insert/Append home bells to make the change legal
        if (result[0] % 2 != 0) result.Insert(0, 0);
        // An odd gap above the last place could not be filled by swaps, so the back bell is added
        // as a place. "1" on 6 bells becomes indices 0 and 5.
        if ((numBells - result[^1]) % 2 == 0) result.Add(numBells - 1);
        // Pad the list with high places
        PadWithHighPlaces(result, numBells);
        // Check that every gap between indices is even and non-negative
        var lastElement = -1;
        foreach (var element in result)
        {
            var gap = element - lastElement - 1;
            if (gap < 0 || gap % 2 != 0) return null;
            lastElement = element;
        }
        return result;
    }

    private static void PadWithHighPlaces(List<int> result, int numBells)
    {
        for (var i = numBells; i < Row.ValidChars.Length; ++i)
        {
            result.Add(i);
        }
    }

    // Checks whether the places are legal
    public static bool ValidatePlaces(string places, int numBells)
    {
        return PlaceIndicesFromString(places, numBells) is not null;
    }
    
    public static Change FromPlaces(string places, int numBells)
    {
        if (numBells <= 0 || numBells > Row.ValidChars.Length) return Bad;
        var indices = PlaceIndicesFromString(places, numBells);
        if (indices is null) return Bad;
        
        ulong up = 0;
        var previous = -1;
        // Push the final place onto the list
        indices.Add(Row.ValidChars.Length);
        // For every gap between places, swap the bells in pairs
        foreach (var index in indices)
        {
            for (var j = previous+1; j < index; j += 2)
            {
                up |= 0x0FUL << (j << 2);
            }
            previous = index;
        }
        return new Change(up);
    }
    public static Change FromPlaces(string places) => FromPlaces(places, Row.ValidChars.Length);
    
    /// <summary>
    /// fibonacciNumbers[i] stands for a swap of positions i-1 and i. For example, 4 = 3 + 1 gives
    /// swaps at positions 2-3 and 0-1.
    /// </summary>
    private static readonly int[] fibonacciNumbers = [1, 1, 2, 3, 5, 8, 13, 21, 34, 55, 89, 144, 233, 377, 610, 987];

    // value should be non-negative.
    private static ulong FromChangeNumber(int value)
    {
        var result = 0UL;
        // Subtract off Fibonacci numbers, starting with the largest, in turn
        var i = fibonacciNumbers.Length - 1;
        while (value > 0)
        {
            var n = fibonacciNumbers[i];
            if (value >= n)
            {
                result |= 0x0FUL << ((i - 1) << 2);
                value -= n;
            }
            --i;
        }
        return result;
    }

    public int ChangeNumber
    {
        get
        {
            var result = 0;
            // Add up all the fibonacci numbers that appear in this change
            // Skip the first number
            for (var i = 1; i < fibonacciNumbers.Length; i++)
            {
                var pair = 0x0FUL << ((i - 1) << 2);
                if ((Up & pair) > 0) result += fibonacciNumbers[i];
            }
            return result;
        } 
    }

    public override string ToString() => ToString(Row.ValidChars.Length);

    public string ToString(int nBells)
    {
        if (nBells < 4 || nBells > Row.ValidChars.Length)
        {
            throw new ArgumentException("Changes must be between 4 and 16 bells in width");
        }
        var stringResult = new StringBuilder();
        for (var i = 0; i < nBells; ++i)
        {
            if ((Place & (0x0FUL << (i << 2))) > 0)
                stringResult.Append(Row.ValidChars[i]);
        }
        // A change with no places within nBells prints as a cross.
        return stringResult.Length > 0 ? stringResult.ToString() : "-";
    }
}

public record FuncRef(string FuncName, int LeadCount);
