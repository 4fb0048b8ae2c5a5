/*
 * Runs the FindTouches program end to end on spec files written to fresh temporary folders, then
 * checks its printed output, output files and JSON report. Tests cover argument errors, syntax
 * errors and recovery, naming and macro mistakes, stage and repeat defaults, debug levels and
 * library import.
 */
using ChangeLib;

// The program's jobs share the console and the method library file beside the assemblies.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>
/// Runs FindTouches' own entry point, as the program is started, and reads what it prints.
/// </summary>
public class FindTouchesTests
{
    /// <summary>
    /// Stage 6, two 12-change leads named p and b, and a touch of ten leads, so 120 changes in all.
    /// </summary>
    private const string BobsAndPlains = "6;\np = -16-16-16-16-16-12;\nb = -16-16-16-16-16-14;\np * 3 + b * 2 + p * 3 + b * 2;\n";

    internal static string Run(params string[] args)
    {
        // Console output is captured here, and finally restores the console even if the entry
        // point throws.
        TextWriter console = Console.Out;
        StringWriter output = new();
        Console.SetOut(output);
        try
        {
            // The entry point takes one string[] parameter, so the array is passed as the single
            // element of the argument list.
            typeof(FindTouches.CommandArgs).Assembly.EntryPoint!.Invoke(null, [args]);
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    internal static string SpecFile(string text)
    {
        // Each spec gets its own new folder, so output and report files written beside it never
        // collide between tests.
        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "spec.txt");
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public void HelpDescribesEveryOption()
    {
        string help = Run("--help");

        Assert.StartsWith("Build a list of touches from a touch specification", help);
        // Each name ends in a space because Describe pads the names, joined with ", ", to twelve
        // columns.
        foreach (string option in new[] { "-d ", "-v ", "-h, --help ", "-i ", "-o ", "-l ", "-j " })
            Assert.Contains(option, help);
        Assert.Contains("Display this help information", help);
    }

    [Fact]
    public void BadArgumentsAreReportedByName()
    {
        string spec = SpecFile(BobsAndPlains);

        // Each message comes from Arguments.Parse: a non-number for an int option, an unknown
        // name, and a last name with no value.
        Assert.Equal("Fatal error: Argument '-d' needs a whole number, not 'x'", Run("-d", "x", "-i", spec).Trim());
        Assert.Equal("Fatal error: Unknown argument '-q'", Run("-q").Trim());
        Assert.Equal("Fatal error: Argument '-i' needs a value", Run("-i").Trim());
    }

    [Fact]
    public void SpecWithDefinitionsGivesVerboseTouch()
    {
        string[] lines = Run("-v", "-i", SpecFile(BobsAndPlains)).Split('\n', StringSplitOptions.TrimEntries);

        Assert.StartsWith("Found 1 touches", lines[0]);
        Assert.Equal("120 CHANGES", lines[1]);
        Assert.Equal(["164523 p*3", "164352 b*2", "123564 p*3", "123456 b*2"], lines[5..9]);
    }

    [Fact]
    public void DefinedNameCannotStartANewDefinition()
    {
        // Redefining p is a syntax error at the end of the second definition, and the proof is
        // then skipped.
        string[] lines = Run("-i", SpecFile("6;\np = -16-16-16-16-16-12;\np = -16-16-16-16-16-14;\np * 5;\n"))
            .Split('\n', StringSplitOptions.RemoveEmptyEntries);

        Assert.Equal(3, lines.Length);
        Assert.EndsWith("Syntax error at ENDSTMT", lines[0]);
        Assert.EndsWith("Skipping touch proof because of errors", lines[2]);
    }

    [Fact]
    public void SyntaxErrorSkipsToNextStatementAndStopsProof()
    {
        // This inserts q = ( ; before the touch; the unclosed bracket fails at ENDSTMT, parsing
        // resumes at the next statement, and only three lines print.
        string output = Run("-i", SpecFile(BobsAndPlains.Replace(";\np * 3", ";\nq = ( ;\np * 3")));

        string[] lines = output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(3, lines.Length);
        Assert.EndsWith("Syntax error at ENDSTMT", lines[0]);
        Assert.EndsWith("Syntax error", lines[1]);
        Assert.EndsWith("Skipping touch proof because of errors", lines[2]);
    }

    [Theory]
    [InlineData("6;\n-16-16-16-16-16-12 + zz;\n", "Name undefined 'zz'")]
    [InlineData("6;\nf(a) = a;\nf(-16-16-16-16-16-12, -12) * 5;\n", "Number of arguments passed to 'f' does not match macro definition")]
    [InlineData("6;\n-16-16-16-16-16-12 + g(-12);\n", "Macro name 'g' not defined before use")]
    [InlineData("6;\n-16-16-16-16-16-12 * 5 -> \"1239\";\n", "Invalid music string: 1239")]
    [InlineData("6;\n\"No Such Method Minor\" * 5;\n", "Method No Such Method Minor not found in method library")]
    [InlineData("6;\np = -16-16-16-16-16-12;\nd = ~(p * 2) * 2;\np * 3 + d;\n", "Argument to '~' must be place notation")]
    public void MistakesAreReportedAndSkipTheProof(string spec, string message)
    {
        // Cases: an undefined name, a wrong argument count, a macro used before its definition,
        // bell 9 in a six-bell music string, an unknown library title, and ~ applied to a repeat.
        string output = Run("-i", SpecFile(spec));

        Assert.Contains(message, output);
        Assert.Contains("Skipping touch proof because of errors", output);
    }

    [Theory]
    [InlineData("g(s, u) = s + u * 2;\ng(p + p + p, b) * 2", "120 rows")]
    [InlineData("~b + ~(p & 14) + ~~~b", "36 rows")]
    [InlineData("(p & 14) * 3", "36 rows")]
    public void OperandsInsideSumsCallsAndRepeatsAreProved(string touch, string rows)
    {
        // g(p + p + p, b) * 2 gives 2 × (36 + 24) = 120 rows; three single leads give 36; (p & 14)
        // * 3 also gives 36.
        string output = Run("-i", SpecFile(BobsAndPlains.Replace("p * 3 + b * 2 + p * 3 + b * 2", touch)));

        Assert.StartsWith("Found 1 touches", output);
        Assert.Contains(rows, output);
    }

    [Fact]
    public void LineEndReadBackAfterANameIsCountedOnce()
    {
        string spec = "6;\np = -16-16-16-16-16-12;\nq = p{0}\n;\np + zz;\n";

        // The two specs differ only by a space before the line break after p, so both runs must
        // print the same.
        Assert.Equal(Run("-i", SpecFile(string.Format(spec, " "))), Run("-i", SpecFile(string.Format(spec, ""))));
    }

    [Fact]
    public void BadHeaderFallsBackToEightBellsAndSingleRepeatToTwo()
    {
        // 20 bells is out of range, so 8 are used; a repeat of 1 is reported, and the debug tree
        // shows it set to 2.
        string output = Run("-d", "1", "-i", SpecFile("20;\n-12 * 1;\n"));

        Assert.Contains("ERIL will work on 4 to 16 bells only. Defaulting to 8 bells", output);
        Assert.Contains("Number in \"expression * number\" must be > 1", output);
        Assert.Contains("STAR: [2 - 2]", output);
        Assert.Contains("CHANGES: -12 on 8", output);
        Assert.Contains("Skipping touch proof because of errors", output);
    }

    [Fact]
    public void MissingInputFileIsReported()
    {
        // A missing input file is reported alone, without the Fatal error prefix.
        Assert.Equal("Input file 'no-such-spec.txt' not found", Run("-i", "no-such-spec.txt").Trim());
    }

    [Fact]
    public void OutputGoesToFileOrToConsoleWhenItIsTheInput()
    {
        string spec = SpecFile("6;\n-16-16-16-16-16-12 * 5;\n");
        string outFile = Path.Combine(Path.GetDirectoryName(spec)!, "out.txt");

        // With -o nothing reaches the console; when -o names the input file itself, output stays
        // on the console instead.
        Assert.Equal("", Run("-i", spec, "-o", outFile));
        string[] lines = File.ReadAllLines(outFile);
        Assert.StartsWith("Found 1 touches", lines[0]);
        // Five 12-change leads give 60 rows, followed by each music pattern with its count.
        Assert.Equal("60 rows, music:135246=0 142536=0 *56=4", lines[1].TrimEnd());
        Assert.Contains("60 rows", Run("-i", spec, "-o", spec));
    }

    [Fact]
    public void JsonReportReadsBack()
    {
        string spec = SpecFile(BobsAndPlains);
        string report = Path.Combine(Path.GetDirectoryName(spec)!, "report");

        Run("-i", spec, "-j", report);

        // The report goes to the -j path plus .json, indented two spaces, and loads back with the
        // spec text and lead rows.
        string json = File.ReadAllText(report + ".json");
        Assert.Contains("\n  \"Touches\"", json);
        ProofReport loaded = ProofReport.Load(report + ".json");
        Assert.Equal(BobsAndPlains, loaded.TouchSpec);
        TouchReport touch = Assert.Single(loaded.Touches);
        Assert.Equal(120, touch.Length);
        Assert.Equal(["164523", "164352", "123564", "123456"], touch.Leads.Select(l => l.Row));
        Assert.Equal("p*3", touch.Leads[0].Method);
    }

    [Fact]
    public void DebugLevelThreeShowsTreesTrellisAndParserTrace()
    {
        string output = Run("-d", "3", "-i", SpecFile("6;\n-16-16-16-16-16-12 * 5;\n"));

        Assert.Contains("Expression tree for touch:", output);
        Assert.Contains("Function expansion expression tree:", output);
        Assert.Contains("METHOD (null), -16-16-16-16-16-12(6) 12(0) rows", output);
        // SOF has no value, so the Shift line has two spaces where the value would go; rule R0 is
        // the accept reduction.
        Assert.Contains("Shift SOF  to state S1", output);
        Assert.Contains("Reduce by rule R0: _Start: SOF proof", output);
    }

    [Fact]
    public void FourBellSpecIsProvedAndShowsItsTrellis()
    {
        string output = Run("-d", "2", "-i", SpecFile("4;\n-14-14-14-12 * 3;\n"));

        Assert.Contains("Found 1 touches", output);
        Assert.Contains("24 rows, music:1324=1 4321=1 *4=6", output);
        Assert.Contains("0: METHOD (null), -14-14-14-12(4) 8(0) rows", output);
        // Level 2 shows the trellis line but no parser trace; three 8-change leads make 24 rows.
        Assert.DoesNotContain("Shift", output);
    }

    [Fact]
    public void MacroCalledInsideAnotherMacroExpandsPerCall()
    {
        string spec = BobsAndPlains.Replace("p * 3 + b * 2 + p * 3 + b * 2", "g(y) = y;\nf(s) = g(s);\nf(p) * 3 + f(b) * 2 + f(p) * 3 + f(b) * 2");

        string[] lines = Run("-v", "-i", SpecFile(spec)).Split('\n', StringSplitOptions.TrimEntries);

        Assert.StartsWith("Found 1 touches", lines[0]);
        Assert.Equal("120 CHANGES", lines[1]);
        // f calls g, yet each lead is named by its outer call, and the touch still proves to 120.
        Assert.Equal(["164523 f(p)*3", "164352 f(b)*2", "123564 f(p)*3", "123456 f(b)*2"], lines[5..9]);
    }

    [Fact]
    public void ImportedLibraryMethodsAreUsedByTitle()
    {
        string cambridge = SpecFile("6;\n\"Cambridge Surprise Minor\" * 5;\n");

        // The first import's output is ignored; a repeat import must print nothing.
        Run("-l", "data");
        Assert.Equal("", Run("-l", "data"));
        string[] lines = Run("-v", "-i", cambridge).Split('\n', StringSplitOptions.TrimEntries);

        Assert.StartsWith("Found 1 touches", lines[0]);
        Assert.Equal("120 CHANGES", lines[1]);
        // Five leads giving 120 changes means 24 changes per lead, and the lead group is named
        // Cambridge.
        Assert.Equal("123456 Cambridge*5", lines[5]);
    }
}
