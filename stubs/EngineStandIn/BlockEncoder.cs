// Stand-in for the block encoder program, which can't be had here. For each output of the block
// info JSON ({"outputs":[{"path","shape","text","blocks"}]}) it writes a CBOR map at the path:
// each block id to a vector made from its SVG file and its text. The real encoder's models can't
// be had, so the vector is the SHA-256 of the SVG followed by that of the text, scaled to 0..1.
using System.Formats.Cbor;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace EngineStandIn
{
    static class BlockEncoder
    {
        public static int Run(string[] args)
        {
            Console.Write(Encode(JsonNode.Parse(File.ReadAllText(Program.Argument(args, "/blockInfoJson")))));
            return 0;
        }

        // Encodes every output of the block info and tells what it wrote.
        public static string Encode(JsonNode blockInfo)
        {
            var log = new StringBuilder();
            foreach (var output in blockInfo["outputs"].AsArray())
            {
                var shapes = output["shape"].AsArray();
                var texts = output["text"].AsArray();
                var blocks = output["blocks"].AsArray();
                var writer = new CborWriter();
                writer.WriteStartMap(blocks.Count);
                for (int i = 0; i < blocks.Count; i++)
                {
                    writer.WriteTextString((string)blocks[i]);
                    var vector = SHA256.HashData(File.ReadAllBytes((string)shapes[i])).Concat(SHA256.HashData(Encoding.UTF8.GetBytes((string)texts[i]))).ToArray();
                    writer.WriteStartArray(vector.Length);
                    foreach (var b in vector)
                        writer.WriteSingle(b / 255f);
                    writer.WriteEndArray();
                }
                writer.WriteEndMap();
                File.WriteAllBytes((string)output["path"], writer.Encode());
                log.AppendLine($"BlockEncoder: {blocks.Count} blocks -> {output["path"]}");
            }
            return log.ToString();
        }
    }
}
