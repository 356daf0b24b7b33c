/*
 * End-to-end tests of the index pipeline. Each test builds a temporary library holding a drawing,
 * a template and a standards file, then runs Program.Main or IndexPipeline. It checks the metadata
 * folders, the entry counts in each encode.cbor and how many copied reports mention the engine
 * command or the encoder. Moving result.json's write time far back lets a later run show which
 * drawings it rewrote.
 */
using System.Formats.Cbor;
using System.Security.Cryptography;
using System.Text;
using AcBlockIndexPipeline;
using Xunit;

namespace AcTools.Tests;

public class IndexPipelineTests : IDisposable
{
    // The engine folder of stand-ins that the solution builds, from tests/AcTools.Tests/bin/Debug/net10.0.
    private static readonly string EngineFolder = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/engine"));

    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own temporary root,
    /// deleted again by Dispose.
    /// </summary>
    private readonly string root = Directory.CreateTempSubdirectory("index-").FullName;

    private string Lib => Path.Combine(root, "lib");

    private string Reports => Path.Combine(root, "reports");

    public IndexPipelineTests()
    {
        Directory.CreateDirectory(Lib);
        // Two lines give plan.dwg three encoded entries in the tests: two blocks plus the drawing
        // itself.
        File.WriteAllLines(Path.Combine(Lib, "plan.dwg"), ["Door", "Window"]);
        File.WriteAllLines(Path.Combine(Lib, "title.dwt"), ["Title Block"]);
        File.WriteAllLines(Path.Combine(Lib, "standards.dws"), ["Layer"]);
    }

    public void Dispose() => Directory.Delete(root, true);

    /// <summary>
    /// This is the default layout beside the drawings: lib, then .blocksMetadata, then version 1,
    /// then the drawing's file name.
    /// </summary>
    private string Metadata(string drawing) => Path.Combine(Lib, ".blocksMetadata", "1", drawing);

    private string LibraryList(params string[] entries)
    {
        var list = Path.Combine(root, "libraries.txt");
        File.WriteAllLines(list, entries);
        return list;
    }

    /// <summary>
    /// Extra options are appended after the fixed ones, so a test can add switches such as -p or
    /// -s.
    /// </summary>
    private int Main(params string[] options) => Program.Main(["-l", LibraryList(Lib), "-e", EngineFolder, "-r", Reports, .. options]);

    private void RunPipeline(Action<IndexPipelineConfiguration> configure)
    {
        // This reads the same appsettings.json as Main, then lets the test change one setting
        // before the run.
        var config = Program.LoadConfiguration(Path.Combine(AppContext.BaseDirectory, "appsettings.json"));
        configure(config);
        new IndexPipeline(new Options { LibraryList = LibraryList(Lib), EngineFolder = EngineFolder, ReportFolder = Reports, Version = "1" }, config).Run();
    }

    // The blocks and the drawing's own representation, each an id with its vector.
    private static int EncodedBlocks(string metadataFolder) => new CborReader(File.ReadAllBytes(Path.Combine(metadataFolder, "encode.cbor"))).ReadStartMap() ?? -1;

    /// <summary>
    /// Counts the report files whose text contains the marker, such as EXTRACTBLOCKS for engine
    /// runs or BlockEncoder for encoder runs.
    /// </summary>
    private int ReportsHolding(string marker) => Directory.GetFiles(Reports).Count(f => File.ReadAllText(f).Contains(marker));

    private void Age(params string[] drawings)
    {
        foreach (var drawing in drawings)
            File.SetLastWriteTimeUtc(Path.Combine(Metadata(drawing), "result.json"), new DateTime(2000, 1, 1));
    }

    /// <summary>
    /// A run that rewrote result.json gives it a current write time, no longer the aged one.
    /// </summary>
    private bool Reindexed(string drawing) => File.GetLastWriteTimeUtc(Path.Combine(Metadata(drawing), "result.json")).Year != 2000;

    [Fact]
    public void IndexesTheDrawingsOfTheListedLibraries()
    {
        // A missing library entry does not fail the run: Main still returns 0 and indexes lib.
        Assert.Equal(0, Program.Main(["-l", LibraryList(Lib, Path.Combine(root, "missing")), "-e", EngineFolder, "-r", Reports]));

        Assert.True(File.Exists(Path.Combine(Metadata("plan.dwg"), "result.json")));
        Assert.Equal(3, EncodedBlocks(Metadata("plan.dwg")));
        Assert.Equal(2, EncodedBlocks(Metadata("title.dwt")));
        // Only the .dwg and the .dwt get metadata folders; standards.dws gets none.
        Assert.Equal([Metadata("plan.dwg"), Metadata("title.dwt")], Directory.GetDirectories(Metadata("")).Order());
        // There is one engine report per drawing, but both drawings share a single encoder run.
        Assert.Equal(2, ReportsHolding("EXTRACTBLOCKS"));
        Assert.Equal(1, ReportsHolding("BlockEncoder"));
    }

    [Fact]
    public void ReindexesOnlyChangedDrawingsUnlessSkipCheck()
    {
        Main();
        Age("plan.dwg", "title.dwt");
        // Up-to-date drawings are skipped, so their aged result.json keeps its old time.
        Main();
        Assert.False(Reindexed("plan.dwg") || Reindexed("title.dwt"));

        // The added line changes plan.dwg, so only it is reindexed and it now has four entries.
        File.AppendAllLines(Path.Combine(Lib, "plan.dwg"), ["Chair"]);
        Main();
        Assert.True(Reindexed("plan.dwg"));
        Assert.False(Reindexed("title.dwt"));
        Assert.Equal(4, EncodedBlocks(Metadata("plan.dwg")));

        // -s reindexes even the unchanged template.
        Main("-s");
        Assert.True(Reindexed("title.dwt"));
    }

    [Fact]
    public void RemovedDrawingLosesItsFolderUnlessPartial()
    {
        Main();
        File.Delete(Path.Combine(Lib, "title.dwt"));
        // With -p the removed drawing keeps its metadata folder, and only the later full run
        // deletes it.
        Main("-p");
        Assert.True(Directory.Exists(Metadata("title.dwt")));

        Main();
        Assert.False(Directory.Exists(Metadata("title.dwt")));
        Assert.True(Directory.Exists(Metadata("plan.dwg")));
    }

    [Fact]
    public void LocalKeepsTheMetadataUnderTheIndexRoot()
    {
        var indexRoot = Path.Combine(root, "index");
        Main("--local", "--indexRoot", indexRoot, "--version", "2");

        var drawing = Path.Combine(Lib, "plan.dwg");
        // The folder name is the hexadecimal SHA-1 of the drawing's full path in UTF-8, placed
        // under the version folder.
        var folder = Path.Combine(indexRoot, "2", Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(drawing))));
        Assert.Equal(3, EncodedBlocks(folder));
        Assert.Equal(2, Directory.GetDirectories(Path.Combine(indexRoot, "2")).Length);
        Assert.False(Directory.Exists(Path.Combine(Lib, ".blocksMetadata")));
    }

    [Fact]
    public void EncodeBatchSizeSplitsTheEncoderRuns()
    {
        // A batch size of 1 gives one encoder run per drawing, and the entry counts stay the same.
        RunPipeline(config => config.EncodeBatchSize = 1);

        Assert.Equal(2, ReportsHolding("BlockEncoder"));
        Assert.Equal(3, EncodedBlocks(Metadata("plan.dwg")));
        Assert.Equal(2, EncodedBlocks(Metadata("title.dwt")));
    }

    [Fact]
    public void PerDrawingModeEncodesThroughTheLocalService()
    {
        // Per-drawing mode also gives one encoder report per drawing, two in all here.
        RunPipeline(config => config.Mode = ProcessMode.PerDrawing);

        Assert.True(File.Exists(Path.Combine(Metadata("title.dwt"), "result.json")));
        Assert.Equal(3, EncodedBlocks(Metadata("plan.dwg")));
        Assert.Equal(2, EncodedBlocks(Metadata("title.dwt")));
        Assert.Equal(2, ReportsHolding("BlockEncoder"));
    }
}
