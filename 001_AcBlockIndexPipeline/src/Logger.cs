/*
 * A process-wide logger that writes messages to the console only while Verb is set.
 */
namespace AcBlockIndexPipeline
{
    class Logger
    {
        public static Logger Instance { get; } = new Logger();

        public bool Verb { get; set; }

        public void Log(string message)
        {
            if (Verb)
                Console.WriteLine(message);
        }
    }
}
