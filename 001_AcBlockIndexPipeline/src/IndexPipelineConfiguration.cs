using AcDasLocalLauncherLib;

namespace AcBlockIndexPipeline
{
    enum ProcessMode
    {
        // Export every drawing, then encode them in batches with the block encoder program.
        Batch,
        // Export each drawing and encode it through the local automation service.
        PerDrawing
    }

    class DasLocalJobs
    {
        public DasLocalConfiguration Exporter { get; set; }
        public DasLocalConfiguration Encoder { get; set; }
    }

    class IndexPipelineConfiguration
    {
        public ProcessMode Mode { get; set; }
        public DasLocalJobs DasLocal { get; set; }
        public bool CRXExporter { get; set; }
        // Representations per encoder run in batch mode.
        public int EncodeBatchSize { get; set; }
    }
}
