// Stand-in for the AcDasLocalLauncherLib library, which can't be had here. Launch starts the
// local automation service stand-in (AcDasLocal.exe in the engine folder, see stubs/engine).
using System.Diagnostics;

namespace AcDasLocalLauncherLib
{
    public class DasLocalConfiguration
    {
        // Milliseconds a job may run.
        public int JobTimeout { get; set; }
    }

    public enum WorkItemStatus
    {
        ePending,
        eSuccess,
        eFailedInstructions
    }

    public abstract class WorkItem
    {
        public string ConversationId { get; } = Guid.NewGuid().ToString();

        public WorkItemStatus Status { get; set; } = WorkItemStatus.ePending;

        // The message that is sent to the service.
        public abstract string Payload();
    }

    public class AcDasLocalLauncher
    {
        public static AcDasLocalLauncher Instance { get; } = new AcDasLocalLauncher();

        // Starts a service on a free port of 127.0.0.1 with a new API key, and returns its
        // websocket endpoint, the key and the process once it accepts connections.
        public (string, string, Process) Launch(string engineFolder, DasLocalConfiguration config)
        {
            var apiKey = Guid.NewGuid().ToString("N");
            var process = Process.Start(new ProcessStartInfo(Path.Combine(engineFolder, "AcDasLocal.exe"), apiKey)
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            });
            // The service writes its endpoint once it listens.
            var endpoint = process.StandardOutput.ReadLine() ?? throw new InvalidOperationException("The local automation service did not start.");
            return (endpoint, apiKey, process);
        }
    }
}
