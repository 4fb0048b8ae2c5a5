// Stand-in for the Parsing LR parser-generator runtime, which no package registry serves: the
// parse-table types that the generated ChangeLib parser fills in, written from their callers.
using System.Reflection;

namespace Parsing;

/// <summary>
/// One generated LR table: token ids, guards, productions and states, and the parser class the
/// table drives.
/// </summary>
public class ParserTable
{
    public TwoWayMap<string, int> Tokens { get; set; } = new();
    public bool ErrorRecoveryEnabled { get; set; }
    public IGuardEvaluator[] Guards { get; set; } = [];
    public ParserProduction[] Productions { get; set; } = [];
    public ParserState[] States { get; set; } = [];

    internal Type? ParserType { get; private set; }

    /// <summary>
    /// Names the class that ParserFactory creates for this table; its methods are the inline
    /// actions and guard predicates.
    /// </summary>
    public void InitializeParserConstructor(Type parserType) => ParserType = parserType;
}

public class ParserProduction(int rule, int alternative, string text, int length, int leftSideId, ParserInlineAction? action = null)
{
    public int Rule { get; } = rule;
    public int Alternative { get; } = alternative;
    public string Text { get; } = text;
    /// <summary>Number of right-side symbols a reduce pops.</summary>
    public int Length { get; } = length;
    public int LeftSideId { get; } = leftSideId;
    public ParserInlineAction? Action { get; } = action;
}

/// <summary>
/// A public method of the parser, called with object[] args: args[0] receives the result and
/// args[1..n] hold the right-side values.
/// </summary>
public class ParserInlineAction(string methodName)
{
    public string MethodName { get; } = methodName;

    internal void Invoke(Parser parser, object?[] args)
    {
        MethodInfo method = parser.GetType().GetMethod(MethodName)
            ?? throw new MissingMethodException(parser.GetType().Name, MethodName);
        method.Invoke(parser, BindingFlags.DoNotWrapExceptions, null, [args], null);
    }
}

public class ParserState
{
    public string StateString { get; set; } = string.Empty;
    public ParserStateColumn[] TerminalColumns { get; set; } = [];
    public ParserStateColumn[] NonterminalColumns { get; set; } = [];
}

/// <summary>
/// When IsReduce is false, Target is the state to shift or go to; otherwise it is the production
/// to reduce by.
/// </summary>
public class ParserStateColumn(int tokenId, IGuardEvaluator? guard, bool isReduce, int target)
{
    public int TokenId { get; } = tokenId;
    public IGuardEvaluator? Guard { get; } = guard;
    public bool IsReduce { get; } = isReduce;
    public int Target { get; } = target;
}

public interface IGuardEvaluator
{
    bool Evaluate(Parser parser, object? tokenValue);
}

public class NotEvaluator : IGuardEvaluator
{
    public IGuardEvaluator? Arg { get; set; }

    public bool Evaluate(Parser parser, object? tokenValue) => !Arg!.Evaluate(parser, tokenValue);
}

/// <summary>
/// Calls the parser's public bool method of the given name with the token's value.
/// </summary>
public class LeafEvaluator(string predicateName) : IGuardEvaluator
{
    public bool Evaluate(Parser parser, object? tokenValue)
    {
        MethodInfo method = parser.GetType().GetMethod(predicateName)
            ?? throw new MissingMethodException(parser.GetType().Name, predicateName);
        return (bool)method.Invoke(parser, BindingFlags.DoNotWrapExceptions, null, [tokenValue], null)!;
    }
}
