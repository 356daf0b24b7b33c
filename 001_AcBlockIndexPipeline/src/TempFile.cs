namespace AcBlockIndexPipeline
{
    class TempFile
    {
        public static TempFile Instance { get; } = new TempFile();

        // A new, unique path in the temp folder; the file itself is not created.
        public string Path(string extension)
        {
            return System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
        }
    }
}
