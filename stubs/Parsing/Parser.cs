// Stand-in for the Parsing LR parser-generator runtime, which no package registry serves: the
// table-driven LR driver and the factory that joins a generated parser to its table, written from
// their callers.
using System.Reflection;

namespace Parsing;

public class Parser
{
    internal ParserTable? Table { get; set; }

    public MessageLevel ErrorLevel { get; set; }

    /// <summary>Receives syntax errors.</summary>
    public TextWriter? ErrStream { get; set; }

    /// <summary>Receives a line for each shift and each reduce.</summary>
    public TextWriter? DebugStream { get; set; }

    /// <summary>
    /// While an inline action runs: the position of each right-side symbol, from the token that
    /// began it. Slots past the right side hold the look-ahead token's position.
    /// </summary>
    public string[]? TokenPosition { get; private set; }

    private static string Position(IToken token) => $"Line {token.Line}";

    private string TokenName(int id) => Table!.Tokens.KeyOf(id);

    /// <summary>
    /// Runs the LR table over SOF followed by the tokens. True only for an accept with no syntax
    /// error.
    /// </summary>
    public bool Parse(IEnumerable<IToken> tokens)
    {
        ParserTable table = Table ?? throw new InvalidOperationException("Parser was not created by ParserFactory");
        int errId = table.Tokens["ERR"], eofId = table.Tokens["EOF"];
        int longestRule = table.Productions.Max(p => p.Length);
        List<(int State, object? Value, string Position)> stack = [(0, null, string.Empty)];
        bool errors = false, dropping = false;
        using IEnumerator<IToken> input = tokens.GetEnumerator();
        IToken token = new ParserToken(table.Tokens["SOF"], null, 0);
        IToken? err = null;
        IToken Next() => input.MoveNext() ? input.Current : new ParserToken(eofId, null, token.Line);
        while (true)
        {
            IToken current = err ?? token;
            ParserStateColumn? column = table.States[stack[^1].State].TerminalColumns
                .FirstOrDefault(c => c.TokenId == current.Type && (c.Guard == null || c.Guard.Evaluate(this, current.Value)));
            if (column == null)
            {
                if (err != null)
                    return false;
                if (dropping)
                {
                    // Recovery drops input until a token that the state accepts.
                    if (token.Type == eofId)
                        return false;
                    token = Next();
                    continue;
                }
                errors = true;
                ErrStream?.WriteLine($"{Position(token)} Syntax error at {TokenName(token.Type)}");
                if (!table.ErrorRecoveryEnabled)
                    return false;
                while (stack.Count > 0 && !table.States[stack[^1].State].TerminalColumns.Any(c => c.TokenId == errId))
                    stack.RemoveAt(stack.Count - 1);
                if (stack.Count == 0)
                    return false;
                err = new ParserToken(errId, null, token.Line);
                continue;
            }
            dropping = false;
            if (!column.IsReduce)
            {
                DebugStream?.WriteLine($"Shift {TokenName(current.Type)} {current.Value} to state S{column.Target}");
                stack.Add((column.Target, current.Value, Position(current)));
                if (err != null)
                {
                    err = null;
                    dropping = true;
                }
                else
                {
                    token = Next();
                }
                continue;
            }
            ParserProduction production = table.Productions[column.Target];
            DebugStream?.WriteLine($"Reduce by rule R{production.Rule}: {production.Text}");
            if (column.Target == 0)
                return !errors;
            int length = production.Length, first = stack.Count - length;
            object?[] args = new object?[length + 1];
            string[] tokenPosition = new string[Math.Max(length, longestRule)];
            Array.Fill(tokenPosition, Position(current));
            for (int i = 0; i < length; i++)
                (_, args[i + 1], tokenPosition[i]) = stack[first + i];
            TokenPosition = tokenPosition;
            production.Action?.Invoke(this, args);
            stack.RemoveRange(first, length);
            ParserStateColumn go = table.States[stack[^1].State].NonterminalColumns.First(c => c.TokenId == production.LeftSideId);
            stack.Add((go.Target, args[0], tokenPosition[0]));
        }
    }

    /// <summary>
    /// Turns the List&lt;object&gt; that the generated list actions build into a typed list.
    /// </summary>
    public static IList<T> AsList<T>(object? list) => list is List<object> items ? [.. items.Cast<T>()] : [];

    /// <summary>
    /// A zeroOrOne list has a value when it is not empty; the value itself may be null.
    /// </summary>
    public static IOptional<T> AsOptional<T>(object? list) => new Optional<T>(list is List<object> { Count: > 0 });

    private sealed class Optional<T>(bool hasValue) : IOptional<T>
    {
        public bool HasValue { get; } = hasValue;
    }
}

/// <summary>
/// Builds, once, the table of the generated subclass of T (the one with a public static
/// InitParserTable) and creates parsers joined to it.
/// </summary>
public static class ParserFactory<T> where T : Parser
{
    private static readonly Lazy<ParserTable> table = new(() =>
    {
        MethodInfo init = typeof(T).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(T)))
            .Select(t => t.GetMethod("InitParserTable", BindingFlags.Public | BindingFlags.Static))
            .First(m => m != null)!;
        return (ParserTable)init.Invoke(null, null)!;
    });

    public static TwoWayMap<string, int> Tokens => table.Value.Tokens;

    public static T CreateInstance()
    {
        T parser = (T)Activator.CreateInstance(table.Value.ParserType!)!;
        parser.Table = table.Value;
        return parser;
    }
}
