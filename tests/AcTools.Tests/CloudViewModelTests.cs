/*
 * Tests CloudViewModel against an in-memory tree whose root holds one folder, Projects. Projects
 * contains a subfolder, a folder whose listing throws, and three files. Each test builds a dialog
 * in Open or Save mode and drives it through its refresh methods, double clicks and commands. It
 * then checks the listed names, the current folder, how many times Ok fired and what reached the
 * error dialog.
 */
using AcCloudFilesDialog.Extensions;
using AcCloudFilesDialog.Interfaces;
using AcCloudFilesDialog.Models;
using AcCloudFilesDialog.ViewModels;
using Xunit;

namespace AcTools.Tests;

public class CloudViewModelTests
{
    /// <summary>
    /// Time and size are fixed because the tests look only at names and folder flags.
    /// </summary>
    private record Item(string Name, bool IsFolder, params Item[] Children) : IFileSystemItem
    {
        public DateTime ModifiedTime => new(2026, 1, 1);

        public long Size => 2048;
    }

    // An in-memory cloud tree; listing a folder named "broken" fails.
    private class Navigation(Item top) : IFileSystemNavigation
    {
        /// <summary>
        /// A null folder stands for the root, so listing it returns Top's only child, Projects.
        /// </summary>
        public IEnumerable<IFileSystemItem> GetItems(IFileSystemItem folder) =>
            folder?.Name == "broken" ? throw new IOException("The folder can't be listed.") : ((Item)folder ?? top).Children;
    }

    private class ErrorDialog : IErrorDialog
    {
        public List<string> Messages { get; } = [];

        public void Show(string message) => Messages.Add(message);
    }

    private static readonly Item Projects = new("Projects", true,
        new Item("Site", true, new Item("survey.dwg", false)),
        new Item("broken", true),
        new Item("plan.dwg", false),
        new Item("plan.dwgzip", false),
        new Item("notes.txt", false));

    private static readonly Item Top = new("", true, Projects);

    private readonly ErrorDialog errors = new();

    private int oks;

    private CloudViewModel Dialog(DialogMode mode)
    {
        // Because [Projects] is passed, RefreshInitialFolder lists the children of Projects.
        var viewModel = new CloudViewModel(mode, new Navigation(Top), null, errors, [Projects]);
        // Counting Ok firings lets a test tell a refused OkCommand from an accepted one.
        viewModel.Ok += delegate { oks++; };
        return viewModel;
    }

    private static string[] Listing(CloudViewModel viewModel) => viewModel.Items.Select(i => i.Name).ToArray();

    [Fact]
    public void OpenListsEntersGoesUpAndChoosesAFile()
    {
        var viewModel = Dialog(DialogMode.Open);
        viewModel.RefreshInitialFolder();
        Assert.Equal(["Site", "broken", "plan.dwg", "plan.dwgzip", "notes.txt"], Listing(viewModel));

        viewModel.ItemInput.MouseDoubleClick(viewModel.Items[0]);
        Assert.Equal("Site", viewModel.Folder.Name);
        Assert.Equal(["survey.dwg"], Listing(viewModel));

        // Two steps are needed: Site to Projects, then Projects to the root, where Folder becomes
        // null.
        viewModel.UpCommand.Execute(null);
        viewModel.UpCommand.Execute(null);
        Assert.Null(viewModel.Folder);
        Assert.Equal(["Projects"], Listing(viewModel));

        // This enters Projects again, and Ok with no file selected does not fire.
        viewModel.ItemInput.MouseDoubleClick(viewModel.Items[0]);
        viewModel.OkCommand.Execute(null);
        Assert.Equal(0, oks);

        viewModel.SelectedItem = viewModel.Items[2];
        viewModel.OkCommand.Execute(null);
        Assert.Equal(1, oks);
        Assert.Equal("plan.dwg", viewModel.SelectedItem.FileSystemItem.Name);
        Assert.Equal("Projects", viewModel.Folder.FileSystemItem.Name);
    }

    [Fact]
    public void SaveGivesTheNameAsDrawingOrPackage()
    {
        var viewModel = Dialog(DialogMode.Save);
        viewModel.SelectedFileType = FileSystemModel.FileTypeEnum.Dwg;
        viewModel.RefreshInitialFolder();
        // With the Dwg type in Save mode, only folders and .dwg files are listed, so plan.dwgzip
        // and notes.txt drop out.
        Assert.Equal(["Site", "broken", "plan.dwg"], Listing(viewModel));

        // Ok is refused while FileName is empty; once a name is set it fires, and the extension
        // then follows IsPackage.
        viewModel.OkCommand.Execute(null);
        Assert.Equal(0, oks);
        viewModel.FileName = "site plan";
        viewModel.OkCommand.Execute(null);
        Assert.Equal(1, oks);
        Assert.Equal("site plan.dwg", viewModel.FileName.ToDwgOrDwgzip(viewModel.IsPackage));

        viewModel.IsPackage = true;
        viewModel.RefreshFolderByFilter(FileSystemModel.FileTypeEnum.Dwgzip);
        Assert.Equal(["Site", "broken", "plan.dwgzip"], Listing(viewModel));
        Assert.Equal("site plan.dwgzip", viewModel.FileName.ToDwgOrDwgzip(viewModel.IsPackage));

        // Selecting a file copies its name into FileName, and ToDwgOrDwgzip(false) turns .dwgzip
        // back into .dwg.
        viewModel.SelectedItem = viewModel.Items[2];
        Assert.Equal("plan.dwgzip", viewModel.FileName);
        Assert.Equal("plan.dwg", viewModel.FileName.ToDwgOrDwgzip(false));
    }

    [Fact]
    public void FileTypeFiltersTheListing()
    {
        var viewModel = Dialog(DialogMode.Open);
        // Even without RefreshInitialFolder, filtering lists the children of the initial folder,
        // Projects.
        viewModel.RefreshFolderByFilter(FileSystemModel.FileTypeEnum.Dwgzip);
        Assert.Equal(["Site", "broken", "plan.dwgzip"], Listing(viewModel));
        viewModel.RefreshFolderByFilter(FileSystemModel.FileTypeEnum.All);
        // All lists every entry, which is two folders and three files including notes.txt.
        Assert.Equal(5, viewModel.Items.Count);
    }

    [Fact]
    public void FailingListingReachesTheErrorDialog()
    {
        var viewModel = Dialog(DialogMode.Open);
        viewModel.RefreshInitialFolder();
        // Items[1] is the broken folder: its IOException message goes to the error dialog and the
        // listing is left empty.
        viewModel.ItemInput.MouseDoubleClick(viewModel.Items[1]);

        Assert.Equal(["The folder can't be listed."], errors.Messages);
        Assert.Empty(viewModel.Items);
    }
}
