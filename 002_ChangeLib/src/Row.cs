/*
 * Stores a row as a permutation of up to 16 bells, one 4-bit digit per position in a ulong, with
 * position i at bits 4i to 4i+3. Strings must be permutations of the leading ValidChars and print
 * back for a chosen bell count.
 */
using System.Linq;

namespace ChangeLib;
public readonly record struct Row(ulong Value)
{
    public Row() : this(0UL) { }
    public Row(string str) : this(FromStr(str)) { }
    static ulong FromStr(string str)
    {
        Validate(str);

        ulong toRet = 0;
        int toWrite;
        // Positions past the string's length keep their own index, so "213" gives digits 1,0,2 and
        // then 3 through 15.
        for (toWrite = ValidChars.Length - 1; toWrite >= str.Length; toWrite--)
        {
            toRet |= (ulong)toWrite << (toWrite << 2);
        }
        for (; toWrite >= 0; toWrite--)
        {
            toRet |= CharToDigit(str[toWrite]) << (toWrite << 2);
        }
        return toRet;
    }
    static ulong CharToDigit(char c) => c switch
    {
        '1' or '2' or '3' or '4' or '5' or '6' or '7' or '8'
            or '9' => (ulong)(c - '1'),
        '0' => 9,
        'E' => 10,
        'T' => 11,
        'A' or 'B' or 'C' or 'D' => (ulong)(c - 'A' + 12),
        _ => throw new System.ArgumentException($"Invalid digit '{c}' in row"),
    };
    public override string ToString() => ToString(ValidChars.Length);
    public string ToString(int numBells)
    {
        var toRet = new System.Text.StringBuilder();
        for (int i = 0; i < numBells << 2; i += 4)
        {
            toRet.Append(ValidChars[(int)(Value >> i) & 15]);
        }
        return toRet.ToString();
    }
    public static readonly string ValidChars = "1234567890ETABCD";
    static void Validate(string str)
    {
        // Each of the first str.Length characters must occur exactly once. More than 16 characters
        // makes this slice throw.
        System.ReadOnlySpan<char> allowed = ValidChars.AsSpan()[..str.Length];
        for (int i = 0; i < allowed.Length; i++)
        {
            char ch = allowed[i];
            if (str.Count(sc => sc == ch) != 1)
            {
                throw new System.ArgumentException("Badly formed row: " + str);
            }
        }
    }
    public static readonly Row Rounds = new(ValidChars);
    /// <summary>
    /// Digits under Place stay put, and each digit under Up swaps with the next higher digit.
    /// </summary>
    public Row PermutedBy(Change ch) => new((Value & ch.Place)
        | ((Value >> 4) & ch.Up) | ((Value & ch.Up) << 4));
}
