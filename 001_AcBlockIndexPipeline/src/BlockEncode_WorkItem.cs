/*
 * Builds the JSON request that asks the local service to encode the blocks of one or more
 * drawings. For each drawing, IndexPipeline.GetBlockInfos supplies shape, text and block-id
 * inputs, and these become one output entry that also names where encode.cbor is written. All
 * entries then go under a single EncodeBlocks action, together with the api key and the inherited
 * ConversationId. The single-drawing constructor wraps its drawing in a one-element list whose
 * metadata folder is outputDir.
 */
using AcDasLocalLauncherLib;

namespace AcBlockIndexPipeline
{
    // Asks the local automation service to encode the blocks of one or more drawings.
    class BlockEncode_WorkItem : WorkItem
    {
        private readonly string apiKey;
        private readonly List<FileBlockRepresentationData> fileRepresentations;
        private readonly string outputDir;

        public BlockEncode_WorkItem(string apiKey, string dwgFileName, List<BlockRepresentationData> representations, string outputDir)
            : this(apiKey, new List<FileBlockRepresentationData> { new() { DrawingPath = dwgFileName, MetaDataFolder = outputDir, Representations = representations } }, outputDir)
        {
        }

        // With no outputDir, each drawing's encode.cbor goes to its own metadata folder.
        public BlockEncode_WorkItem(string apiKey, List<FileBlockRepresentationData> fileRepresentations, string outputDir)
        {
            this.apiKey = apiKey;
            this.fileRepresentations = fileRepresentations;
            this.outputDir = outputDir;
        }

        public override string Payload()
        {
            // Select is lazy, so GetBlockInfos runs for each drawing only when the final
            // string.Join enumerates the outputs.
            var outputs = fileRepresentations.Select(fileRepr =>
            {
                var (svgInputs, textInputs, blockIds) = IndexPipeline.GetBlockInfos(fileRepr.DrawingPath, fileRepr.Representations);
                var encoderOutput = Path.Combine(outputDir ?? fileRepr.MetaDataFolder, "encode.cbor");
                // Only backslashes in the path are escaped; the shape, text and block values are
                // joined unchanged, so each must already be valid JSON text.
                return $"{{\"path\":\"{encoderOutput.Replace("\\", "\\\\")}\",\"shape\":[{string.Join(",", svgInputs)}],\"text\":[{string.Join(",", textInputs)}],\"blocks\":[{string.Join(",", blockIds)}]}}";
            });
            return $"{{\"apiKey\":\"{apiKey}\",\"conversationId\":\"{ConversationId}\",\"action\":\"EncodeBlocks\",\"data\":{{\"outputs\":[{string.Join(",", outputs)}]}}}}";
        }
    }
}
