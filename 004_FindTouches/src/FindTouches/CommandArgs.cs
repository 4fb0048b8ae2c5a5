/*
 * Declares the command-line options that CmdArgs fills from the process arguments, binding each
 * property to one or more switches with its help text. String options default to empty, so callers
 * test them with IsNullOrWhiteSpace instead of checking for null.
 */
using CmdArgs;

namespace FindTouches
{
    [DescriptionAttribute("Build a list of touches from a touch specification")]
    [ArgSet]
    public class CommandArgs
    {
        /// <summary>
        /// Defaults to 0, meaning no debugging output; Program only checks it against 0, 1 and 2,
        /// so any value above 3 acts like 3.
        /// </summary>
        [Description("Specify the debugging output level: '-d 1' = trees only, '-d 2' = tree + trellis, '-d 3' = tree, trellis and parser")]
        [Arg("-d")]
        public int DebugLevel { get; set; }

        [Description("Verbose touch output: '-v', otherwise compact")]
        [Arg("-v")]
        public bool Verbose { get; set; }

        [Description("Display this help information")]
        [Arg("-h"), Arg("--help")]
        public bool Help { get; set; }

        [Description("Provide path to file with touch specification: '-i input-file-name'")]
        [Arg("-i")]
        public string InputFile { get; set; } = string.Empty;

        [Description("Provide path to file for output touches: '-o output-file-name' (Omit for standard output): '-o output-file-name'")]
        [Arg("-o")]
        public string OutputFile { get; set; } = string.Empty;

        /// <summary>
        /// Passing '-' or a path that is not an existing folder makes Program import from the
        /// default library folder.
        /// </summary>
        [Description("Import/update CCCBR method library from specified folder: '-l library-folder'")]
        [Arg("-l")]
        public string LibFile { get; set; } = string.Empty;

        [Description("Save touches to machine-readable JSON file: '-j json-file.json'")]
        [Arg("-j")]
        public string JsonFile { get; set; } = string.Empty;
    }
}
