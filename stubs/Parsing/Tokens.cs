// Stand-in for the Parsing LR parser-generator runtime, which no package registry serves: tokens,
// the token map and the small helper types, written from their callers.
namespace Parsing;

public interface IToken
{
    int Type { get; }
    object? Value { get; }
    int Line { get; }
}

public class ParserToken(int type, object? value, int line) : IToken
{
    public int Type { get; } = type;
    public object? Value { get; set; } = value;
    public int Line { get; } = line;
}

public enum MessageLevel
{
    Errors,
    TestDiagnostics
}

/// <summary>
/// A one-to-one map that looks up values by key and keys by value.
/// </summary>
public class TwoWayMap<TKey, TValue> where TKey : notnull where TValue : notnull
{
    private readonly Dictionary<TKey, TValue> forward = [];
    private readonly Dictionary<TValue, TKey> backward = [];

    public void Add(TKey key, TValue value)
    {
        forward.Add(key, value);
        backward.Add(value, key);
    }

    public TValue this[TKey key] => forward[key];

    public TKey KeyOf(TValue value) => backward[value];
}

public interface IOptional<out T>
{
    bool HasValue { get; }
}
