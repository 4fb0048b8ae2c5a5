/*
 * Parses a touch specification held as text. Create stores the text in the proof report and sets
 * up the input reader, the error stream, the tokeniser and trellis logging. Create must run before
 * ParseAsync, because ParseAsync uses the tokeniser it sets. ParseAsync runs the parse on a pool
 * thread and then raises ParseCompleted with the outcome. BuildAndNode turns a recognised '&
 * placeNotation' with an optional shift into an AndNode.
 */
using Parsing;

namespace ChangeLib;

public class ChangeLibParser : Parser
{
    public const char EOF = '\0';

    public TextLog Log { get; init; }
    public ITokeniser? ErilTokeniser { get; private set; }

    public TouchBuilder TouchBuilder { get; init; }

    public List<Touch>? Touches => TouchBuilder.TouchFinder?.Touches;
    public ProofReport ProofReport { get; private set; } = new ProofReport();

    public ChangeLibParser() : base()
    {
        Log = new TextLog();
        TouchBuilder = new TouchBuilder(Log, 4);
    }

    public TextWriter? OutputStream { get; set; } = null;

    public TextReader? InputStream { get; set; } = null;

    public static ChangeLibParser Create(string s, TextWriter? o, bool debugTrellis)
    {
        using (var sr = new StringReader(s))
        {
            var parser = ParserFactory<ChangeLibParser>.CreateInstance();

            parser.ProofReport.TouchSpec = s;
            parser.InputStream = sr;
            parser.ErrStream = o;
            parser.ErilTokeniser = new Tokeniser(parser);
            parser.TouchBuilder!.LogTrellis = debugTrellis;
            return parser;
        }
    }

    public static ChangeLibParser Create(TextReader s, TextWriter? o, bool debugTrellis)
    {
        return Create(s.ReadToEnd(), o, debugTrellis);
    }

    public async Task<bool> ParseAsync()
    {
        // The parse itself runs on a thread-pool thread. The callback fires after it finishes.
        bool ok = await Task.Run(() => Parse(ErilTokeniser!));
        ParseCompleted?.Invoke(ok);
        return ok;
    }

    public bool ShowTree { get; set; }

    public bool ShowTrellis { get; set; }

    /// <summary>
    /// Counts logged errors, and gives zero when there is no error log.
    /// </summary>
    public int NErrs => Log.Err?.Count ?? 0;

    public Action<bool>? ParseCompleted { get; set; }

    public TreeNode? BuildAndNode(TreeNode? left, string? pnString, int shiftCount, string[] tokenPos)
    {
        // A negative count is shown as '<<' and a positive one as '>>'. For example, -2 gives " <<
        // 2", 3 gives " >> 3" and 0 gives nothing.
        var shiftStr = shiftCount < 0 ? $" << {-shiftCount}" : (shiftCount > 0 ? $" >> {shiftCount}" : string.Empty);
        if (!String.IsNullOrWhiteSpace(pnString))
        {
            var right = TouchBuilder!.NodeFromPlaceNotation(tokenPos[2], pnString);
            TouchBuilder.Log.Debug?.LogLine(tokenPos[4] + "\texpr & placeNotation" + shiftStr + " recognised");
            // A shift node is added only for a nonzero count. The right argument is therefore
            // either place notation or a shift over it, which are the two forms AndNode accepts.
            right = shiftCount == 0 ? right : TouchBuilder.ShiftNode(tokenPos[1], right, shiftCount);
            return TouchBuilder.AndNode(tokenPos[1], left, right);
        }
        else
        {
            // Dummy AST to permit error checking
            TouchBuilder!.Log.Err?.LogLine(tokenPos[2] + " \"expr & placeNotation" + shiftStr + "\": place notation missing");
            // With no place notation given, a fixed place notation node replaces the '&' and the
            // left expression is dropped. The error is still logged and parsing can go on.
            return TouchBuilder.NodeFromPlaceNotation(TokenPosition![2], "-12-12");
        }
    }
}
