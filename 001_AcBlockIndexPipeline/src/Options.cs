/*
 * Command-line options read by the CommandLine library. Two are required: a list of drawings or
 * library folders, and the engine folder. The remaining switches control logging, partial runs,
 * up-to-date checks, where the metadata lives and where reports are copied.
 */
using CommandLine;

namespace AcBlockIndexPipeline
{
    class Options
    {
        [Option('v', "verbose", HelpText = "Log each step.")]
        public bool Verbose { get; set; }

        [Option('l', "libraryList", Required = true, HelpText = "Text file naming one drawing or library folder a line.")]
        public string LibraryList { get; set; }

        [Option('p', "partial", HelpText = "The list names only part of the libraries: keep the metadata of the drawings it leaves out.")]
        public bool Partial { get; set; }

        [Option('s', "skipCheck", HelpText = "Reindex every drawing, even one whose metadata is up to date.")]
        public bool SkipCheck { get; set; }

        /// <summary>
        /// With this switch, the tests expect each drawing's folder at indexRoot, then the version,
        /// then the hexadecimal SHA-1 of the drawing's full path in UTF-8.
        /// </summary>
        [Option("local", HelpText = "Keep the metadata under the index root instead of beside the drawings.")]
        public bool Local { get; set; }

        [Option("indexRoot", HelpText = "Folder of the metadata with --local.")]
        public string IndexRoot { get; set; }

        /// <summary>
        /// Without --local, the version is the folder under .blocksMetadata that holds every
        /// drawing's metadata folder.
        /// </summary>
        [Option("version", Default = "1", HelpText = "Version of the metadata layout.")]
        public string Version { get; set; }

        [Option('e', "engineFolder", Required = true, HelpText = "Folder of the engine console and the block encoder.")]
        public string EngineFolder { get; set; }

        [Option('r', "reportFolder", HelpText = "Folder that gets a copy of each engine and encoder report.")]
        public string ReportFolder { get; set; }
    }
}
