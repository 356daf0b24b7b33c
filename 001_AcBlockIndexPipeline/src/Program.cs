/*
 * The entry point parses Options, loads IndexPipelineConfiguration from the appsettings.json
 * beside the executable, and runs IndexPipeline. It returns 0 after a run and 1 when parsing fails
 * or help is shown.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using CommandLine;

namespace AcBlockIndexPipeline
{
    class Program
    {
        internal static int Main(string[] args)
        {
            // --version names the index version here, so the parser's own --version is off.
            using var parser = new Parser(settings => { settings.AutoVersion = false; settings.HelpWriter = Console.Error; });
            return parser.ParseArguments<Options>(args).MapResult(opts =>
            {
                // Exceptions from Run are not caught here, so they leave Main instead of becoming
                // exit code 1.
                new IndexPipeline(opts, LoadConfiguration(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))).Run();
                return 0;
            }, _ => 1);
        }

        internal static IndexPipelineConfiguration LoadConfiguration(string settingsFile)
        {
            // Enum settings such as Mode are read by their names through JsonStringEnumConverter.
            return JsonSerializer.Deserialize<IndexPipelineConfiguration>(File.ReadAllText(settingsFile), new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } });
        }
    }
}
