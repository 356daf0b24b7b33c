/*
 * Hosts a CloudViewModel as the window's DataContext and, once the dialog closes, exposes the
 * chosen file, folder, file name and package flag to the caller. The view model's Ok and Quit
 * events set DialogResult and close the window. Loading refreshes the starting folder and attaches
 * a paste handler to the file-name box, and unloading detaches it again. Changes to the file-type
 * combo box and the package check box re-filter the folder through RefreshFolderByFilter. Typed or
 * pasted text that contains a character not valid in a file name is rejected, and a popup shows
 * briefly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using AcCloudFilesDialog.Base;
using AcCloudFilesDialog.Extensions;
using AcCloudFilesDialog.Interfaces;
using AcCloudFilesDialog.Models;
using AcCloudFilesDialog.ViewModels;

namespace AcCloudFilesDialog.Views;

public partial class CloudDialog : Window
{
	/// <summary>
	/// True only between Loaded and Unloaded, so check box events raised before the window has
	/// loaded do not start a folder refresh.
	/// </summary>
	private bool WindowLoaded;

	private readonly CloudViewModel _ViewModel;

	public IFileSystemItem File => _ViewModel.SelectedItem?.FileSystemItem;

	public IFileSystemItem Folder => _ViewModel.Folder?.FileSystemItem;

	/// <summary>
	/// Null when the view model or its FileName is null.
	/// </summary>
	public string FileName => _ViewModel?.FileName?.ToDwgOrDwgzip(_ViewModel.IsPackage);

	public bool PackageReferencedFiles => _ViewModel.IsPackage;

	public CloudDialog(DialogMode mode, IFileSystemNavigation nav, IDialogLocalization localization, IErrorDialog errorDialog, List<IFileSystemItem> startFolder = null, bool hasDependencies = false)
	{
		InitializeComponent();
		_ViewModel = new CloudViewModel(mode, nav, localization, errorDialog, startFolder);
		_ViewModel.Ok += delegate
		{
			OkButtonClick();
		};
		_ViewModel.Quit += delegate
		{
			CancelButtonClick();
		};
		// IsPackage and HasDependencies both start from hasDependencies. In Save mode the type
		// defaults to Dwgzip when there are dependencies and to Dwg otherwise, while other modes
		// leave SelectedFileType as the view model set it.
		_ViewModel.IsPackage = hasDependencies;
		_ViewModel.HasDependencies = hasDependencies;
		if (mode == DialogMode.Save)
		{
			if (hasDependencies)
			{
				_ViewModel.SelectedFileType = FileSystemModel.FileTypeEnum.Dwgzip;
			}
			else
			{
				_ViewModel.SelectedFileType = FileSystemModel.FileTypeEnum.Dwg;
			}
		}
		// Assigned after the view model is fully configured.
		base.DataContext = _ViewModel;
	}

	private void CancelButtonClick()
	{
		base.DialogResult = false;
		Close();
	}

	private void OkButtonClick()
	{
		base.DialogResult = true;
		Close();
	}

	private void Window_Loaded(object sender, RoutedEventArgs e)
	{
		_ViewModel.RefreshInitialFolder();
		// Paired with the removal in Window_Unloaded, so the text box holds at most one
		// subscription per load.
		DataObject.AddPastingHandler(FileNameTextBox, FileNameTextBox_OnPasting);
		WindowLoaded = true;
	}

	private void Window_Unloaded(object sender, RoutedEventArgs e)
	{
		DataObject.RemovePastingHandler(FileNameTextBox, FileNameTextBox_OnPasting);
		WindowLoaded = false;
	}

	private void FileTypeSelectionChanged(object sender, SelectionChangedEventArgs args)
	{
		if (!(sender is ComboBox comboBox))
		{
			return;
		}
		if (!(comboBox.SelectedItem is ComboBoxItem comboBoxItem) || comboBoxItem.Content == null)
		{
			return;
		}
		// Tag "dwg" maps to Dwg, "pkg" maps to Dwgzip, and any other non-empty tag maps to All.
		// Items whose content is null or whose tag is null or empty are ignored.
		string text = comboBoxItem.Tag as string;
		if (string.IsNullOrEmpty(text))
		{
			return;
		}
		FileSystemModel.FileTypeEnum fileType;
		if (text == "dwg")
		{
			fileType = FileSystemModel.FileTypeEnum.Dwg;
		}
		else if (text == "pkg")
		{
			fileType = FileSystemModel.FileTypeEnum.Dwgzip;
		}
		else
		{
			fileType = FileSystemModel.FileTypeEnum.All;
		}
		_ViewModel.RefreshFolderByFilter(fileType);
	}

	private void FileNameTextBox_OnPasting(object sender, DataObjectPastingEventArgs args)
	{
		// Stays false for empty text, for data that is not a DataObject, and when one of the
		// caught exceptions occurs, so the paste is cancelled in each of those cases.
		bool flag = false;
		try
		{
			string text = (args.DataObject as DataObject)?.GetText(TextDataFormat.UnicodeText);
			if (!string.IsNullOrEmpty(text))
			{
				flag = IsTextAllowed(text);
			}
		}
		catch (InvalidEnumArgumentException)
		{
		}
		catch (NullReferenceException)
		{
		}
		if (!flag)
		{
			args.CancelCommand();
			ShowToolTipPopup();
		}
	}

	private void FileNameTextBox_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
	{
		e.Handled = !IsTextAllowed(e.Text);
		if (e.Handled)
		{
			ShowToolTipPopup();
		}
	}

	/// <summary>
	/// Fire-and-forget. Each call closes the popup 2000 ms after it started, so with calls at 0 s
	/// and 1.5 s the popup closes at 2 s.
	/// </summary>
	private async void ShowToolTipPopup()
	{
		ToolTipPopup.IsOpen = true;
		await Task.Delay(2000);
		ToolTipPopup.IsOpen = false;
	}

	private static bool IsTextAllowed(string text)
	{
		try
		{
			// Builds a regex character class from every invalid file-name character, escaped, and
			// any match rejects the text. For example, "a:b" is rejected on Windows because ':' is
			// in that set. If building or matching fails, the text is allowed.
			char[] invalidFileNameChars = System.IO.Path.GetInvalidFileNameChars();
			string data = "";
			invalidFileNameChars.ForEach(delegate(char c)
			{
				data += c;
			});
			Regex regex = new Regex("[" + Regex.Escape(data) + "]");
			return !regex.IsMatch(text);
		}
		catch
		{
			return true;
		}
	}

	private void FileNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
	{
		// Typing clears a folder selection but keeps a file selection.
		if (_ViewModel.SelectedItem != null && _ViewModel.SelectedItem.FileSystemItem.IsFolder)
		{
			_ViewModel.SelectedItem = null;
		}
	}

	private void PkgRefCheckBox_Checked(object sender, RoutedEventArgs args)
	{
		// Checking the box filters to Dwgzip, and unchecking it filters to Dwg.
		if (WindowLoaded)
		{
			_ViewModel.RefreshFolderByFilter(FileSystemModel.FileTypeEnum.Dwgzip);
		}
	}

	private void PkgRefCheckBox_Unchecked(object sender, RoutedEventArgs args)
	{
		if (WindowLoaded)
		{
			_ViewModel.RefreshFolderByFilter(FileSystemModel.FileTypeEnum.Dwg);
		}
	}
}
