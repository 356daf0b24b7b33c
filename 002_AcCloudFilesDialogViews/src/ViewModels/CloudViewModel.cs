using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using AcCloudFilesDialog.Base;
using AcCloudFilesDialog.Interfaces;
using AcCloudFilesDialog.Models;

namespace AcCloudFilesDialog.ViewModels;

/// <summary>
/// The state of the cloud dialog, free of WPF types: the listed folder, the type filter, the
/// selected item and the typed name.
/// </summary>
public class CloudViewModel : INotifyPropertyChanged
{
	private readonly IFileSystemNavigation _Navigation;

	private readonly IErrorDialog _ErrorDialog;

	/// <summary>
	/// The folders from the top down to the listed one; empty at the top.
	/// </summary>
	private readonly List<IFileSystemItem> _Path;

	private FileSystemModel _SelectedItem;

	private string _FileName;

	private bool _IsPackage;

	public event PropertyChangedEventHandler PropertyChanged;

	public event EventHandler Ok;

	public event EventHandler Quit;

	public CloudViewModel(DialogMode mode, IFileSystemNavigation nav, IDialogLocalization localization, IErrorDialog errorDialog, List<IFileSystemItem> startFolder)
	{
		Mode = mode;
		_Navigation = nav;
		Localization = localization;
		_ErrorDialog = errorDialog;
		_Path = new List<IFileSystemItem>(startFolder ?? new List<IFileSystemItem>());
		ItemInput = new ItemInputHandler
		{
			MouseDoubleClick = item => Choose(item as FileSystemModel)
		};
		OkCommand = new RelayCommand(OkClick);
		CancelCommand = new RelayCommand(() => Quit?.Invoke(this, EventArgs.Empty));
		UpCommand = new RelayCommand(GoUp);
	}

	public DialogMode Mode { get; }

	public bool IsSaveMode => Mode == DialogMode.Save;

	public IDialogLocalization Localization { get; }

	public ObservableCollection<FileSystemModel> Items { get; } = new ObservableCollection<FileSystemModel>();

	public ItemInputHandler ItemInput { get; }

	public ICommand OkCommand { get; }

	public ICommand CancelCommand { get; }

	public ICommand UpCommand { get; }

	public bool HasDependencies { get; set; }

	public FileSystemModel.FileTypeEnum SelectedFileType { get; set; } = FileSystemModel.FileTypeEnum.All;

	/// <summary>
	/// The listed folder; null at the top.
	/// </summary>
	public FileSystemModel Folder => _Path.Count == 0 ? null : new FileSystemModel(_Path[_Path.Count - 1]);

	public bool IsPackage
	{
		get => _IsPackage;
		set => Set(ref _IsPackage, value);
	}

	public string FileName
	{
		get => _FileName;
		set => Set(ref _FileName, value);
	}

	public FileSystemModel SelectedItem
	{
		get => _SelectedItem;
		set
		{
			Set(ref _SelectedItem, value);
			// In Save mode a selected file gives its name.
			if (IsSaveMode && value != null && value.Type == FileSystemType.File)
			{
				FileName = value.Name;
			}
		}
	}

	public void RefreshInitialFolder()
	{
		Refresh();
	}

	public void RefreshFolderByFilter(FileSystemModel.FileTypeEnum fileType)
	{
		SelectedFileType = fileType;
		Refresh();
	}

	/// <summary>
	/// Save needs a name; Open chooses the selected item.
	/// </summary>
	private void OkClick()
	{
		if (!IsSaveMode)
		{
			Choose(SelectedItem);
		}
		else if (!string.IsNullOrWhiteSpace(FileName))
		{
			Ok?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// A folder is entered; a file is chosen and closes the dialog.
	/// </summary>
	private void Choose(FileSystemModel item)
	{
		if (item == null)
		{
			return;
		}
		if (item.Type == FileSystemType.Folder)
		{
			_Path.Add(item.FileSystemItem);
			Refresh();
			return;
		}
		SelectedItem = item;
		Ok?.Invoke(this, EventArgs.Empty);
	}

	private void GoUp()
	{
		if (_Path.Count > 0)
		{
			_Path.RemoveAt(_Path.Count - 1);
			Refresh();
		}
	}

	private void Refresh()
	{
		SelectedItem = null;
		Items.Clear();
		try
		{
			foreach (FileSystemModel item in _Navigation.GetItems(_Path.LastOrDefault()).Select(i => new FileSystemModel(i)).Where(Matches))
			{
				Items.Add(item);
			}
		}
		catch (Exception ex)
		{
			_ErrorDialog.Show(ex.Message);
		}
		OnPropertyChanged(nameof(Folder));
	}

	/// <summary>
	/// Folders always show; files show when they are of the selected type.
	/// </summary>
	private bool Matches(FileSystemModel item)
	{
		return item.Type == FileSystemType.Folder || SelectedFileType switch
		{
			FileSystemModel.FileTypeEnum.Dwg => ".dwg".Equals(item.Extension, StringComparison.OrdinalIgnoreCase),
			FileSystemModel.FileTypeEnum.Dwgzip => ".dwgzip".Equals(item.Extension, StringComparison.OrdinalIgnoreCase),
			_ => true
		};
	}

	private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
	{
		field = value;
		OnPropertyChanged(propertyName);
	}

	private void OnPropertyChanged(string propertyName)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
