/*
 * Reads a touch specification file, runs the ChangeLib parser over it, and writes each resulting
 * touch to standard output or to a chosen file, optionally saving a JSON proof report. Help and
 * library import are handled first and end the run before any input is read. Any exception becomes
 * a single fatal error line on the console, and the finally block closes the output writer only
 * when it is not the console.
 */
using ChangeLib;
using FindTouches;

class Program
{
    static void Main(string[] args)
    {
        TextWriter outputStream = Console.Out;
        try
        {
            CommandArgs parsedargs = new CommandArgs();
            CmdArgs.Arguments.Parse(args, parsedargs);
            if (parsedargs.Help)
            {
                Console.WriteLine(CmdArgs.Arguments.Describe(parsedargs));
                return;
            }

            // Check for library import
            if (!string.IsNullOrWhiteSpace(parsedargs.LibFile))
            {
                string libraryFolder = EvreVex.MethodStore.MethodLibFolder;
                // With '-' or a missing folder, the import reads from the default library folder.
                if (parsedargs.LibFile != "-" && Directory.Exists(parsedargs.LibFile))
                {
                    libraryFolder = parsedargs.LibFile;
                }
                // The zipped JSON library in the default folder is deleted even when the import
                // source is another folder.
                string methodLibFile = Path.Combine(EvreVex.MethodStore.MethodLibFolder, "EvreVex.LibraryMethod.json.zip");
                if (File.Exists(methodLibFile))
                {
                    File.Delete(methodLibFile);
                }
                EvreVex.MethodStore methodStore = new EvreVex.MethodStore();
                methodStore.ImportXml(libraryFolder);
                return;
            }

            if (!File.Exists(parsedargs.InputFile))
            {
                Console.WriteLine($"Input file '{parsedargs.InputFile}' not found");
                return;
            }
            // If the output path equals the input path, output stays on the console, so the file
            // being read is not overwritten.
            if (!string.IsNullOrWhiteSpace(parsedargs.OutputFile) && parsedargs.OutputFile != parsedargs.InputFile)
                outputStream = new StreamWriter(parsedargs.OutputFile);

            using (TextReader input = new StreamReader(parsedargs.InputFile))
            {
                // The debug level is mapped by thresholds: above 0 shows trees, above 1 enables
                // the trellis flag passed to Create, and above 2 also attaches the parser debug
                // stream and debug logging.
                ChangeLibParser parser = ChangeLibParser.Create(input, outputStream, parsedargs.DebugLevel > 1);
                parser.ShowTree = parsedargs.DebugLevel > 0;
                parser.Log.AddStream(LogLevel.Info, outputStream);
                if (parsedargs.DebugLevel > 2)
                {
                    parser.DebugStream = outputStream;
                    parser.Log.AddStream(LogLevel.Debug, outputStream);
                }

                parser.Parse(parser.ErilTokeniser);

                // A null touch list skips both the JSON report and the touch output.
                if (parser.Touches != null)
                {
                    // Save JSON proof report if requested
                    if (!string.IsNullOrWhiteSpace(parsedargs.JsonFile))
                        parser.ProofReport.Save(parsedargs.JsonFile, pretty: true);

                    foreach (Touch t in parser.Touches) { outputStream.WriteLine(t.ToString(parsedargs.Verbose)); }
                }
            }
        }
        catch (Exception ex) { Console.WriteLine("Fatal error: " + ex.Message); }
        finally
        {
            // Console.Out is left open; only a StreamWriter opened for -o is closed here.
            if (outputStream != null && outputStream != Console.Out) { outputStream.Close(); }
        }
    }
}
