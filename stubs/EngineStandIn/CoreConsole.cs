// Stand-in for the CAD engine console, which can't be had here. It runs the drawing's script
// (/s) on the drawing (/i); the script's _.EXTRACTBLOCKS writes result.json and one SVG a
// representation into the folder on the next line. Drawings can't be read here, so each text line
// of the drawing file is taken as the name of one of its blocks.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace EngineStandIn
{
    static class CoreConsole
    {
        public static int Run(string[] args)
        {
            // The engine writes its console output as UTF-16.
            using var console = new StreamWriter(Console.OpenStandardOutput(), new UnicodeEncoding(false, false));
            var drawing = Program.Argument(args, "/i");
            var script = File.ReadAllLines(Program.Argument(args, "/s"));
            if (script.Length < 2 || script[0] != "_.EXTRACTBLOCKS")
            {
                console.WriteLine($"Unknown command: {script.FirstOrDefault()}");
                return 1;
            }
            var folder = script[1];
            Directory.CreateDirectory(folder);
            var names = File.ReadAllLines(drawing).Select(l => l.Trim()).Where(l => l.Length > 0).Distinct().ToList();
            var blocks = new Dictionary<string, object>();
            for (int i = 0; i < names.Count; i++)
                blocks[names[i]] = Block(folder, (i + 1).ToString("X"), names[i], names[i]);
            // The drawing itself has handle 0 and shows all its blocks.
            var header = Block(folder, "0", Path.GetFileName(drawing), string.Join(", ", names));
            header["Checksum"] = Convert.ToHexString(SHA1.HashData(File.ReadAllBytes(drawing)));
            File.WriteAllText(Path.Combine(folder, "result.json"), JsonSerializer.Serialize(new { Header = header, Blocks = blocks }));
            console.WriteLine($"EXTRACTBLOCKS: {names.Count} blocks of {drawing} -> {folder}");
            return 0;
        }

        // A block with one representation, keyed '*' for the block itself and drawn in its own SVG.
        private static Dictionary<string, object> Block(string folder, string handle, string name, string text)
        {
            var svg = handle + ".svg";
            File.WriteAllText(Path.Combine(folder, svg), $"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"256\" height=\"32\"><text x=\"4\" y=\"20\">{WebUtility.HtmlEncode(text)}</text></svg>");
            var representation = new { code = "BLOCK" + handle, @params = new string[0], svg };
            return new() { ["handle"] = handle, ["tags"] = new[] { name }, ["represents"] = new Dictionary<string, object> { ["*"] = representation } };
        }
    }
}
