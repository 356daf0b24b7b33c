using System.Text;

namespace AcBlockIndexPipeline
{
    class BlockRepresentationData
    {
        public string BlockName { get; set; }
        public string Code { get; set; }
        public string Handle { get; set; }
        public List<string> Tags { get; set; }
        public List<string> Params { get; set; }
        public string Svg { get; set; }

        // The id goes into the encoder JSON unescaped, so it is a hash of the drawing path and
        // the handle: hex text with no quote or backslash.
        public string BlockID(string drawingPath)
        {
            return Utils.SHA1Hash(Encoding.UTF8.GetBytes(drawingPath + "|" + Handle));
        }
    }

    class FileBlockRepresentationData
    {
        public string DrawingPath { get; set; }
        public string MetaDataFolder { get; set; }
        public List<BlockRepresentationData> Representations { get; set; }
    }
}
