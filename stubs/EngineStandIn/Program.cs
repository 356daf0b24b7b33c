// Stand-in programs of the engine folder, which can't be had here: the launchers in stubs/engine
// name the one to run before its own arguments.
namespace EngineStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            var rest = args.Skip(1).ToArray();
            return args.FirstOrDefault() switch
            {
                "AcCoreConsole" => CoreConsole.Run(rest),
                "BlockEncoder" => BlockEncoder.Run(rest),
                "AcDasLocal" => DasLocalService.Run(rest).Result,
                _ => 2
            };
        }

        // The value that follows a /name switch.
        public static string Argument(string[] args, string name)
        {
            var index = Array.FindIndex(args, a => a.Equals(name, StringComparison.OrdinalIgnoreCase));
            return index >= 0 && index + 1 < args.Length ? args[index + 1] : null;
        }
    }
}
