using System;
using System.IO;
using AcCloudFilesDialog.Interfaces;

namespace AcCloudFilesDialog.Models;

/// <summary>
/// An item of the listing; the list's columns show and sort by Name, ModifiedTime and Size.
/// </summary>
public class FileSystemModel
{
	public enum FileTypeEnum
	{
		Dwg,
		Dwgzip,
		All
	}

	public FileSystemModel(IFileSystemItem item)
	{
		FileSystemItem = item;
	}

	public IFileSystemItem FileSystemItem { get; }

	public FileSystemType Type => FileSystemItem.IsFolder ? FileSystemType.Folder : FileSystemType.File;

	/// <summary>
	/// Null for a folder.
	/// </summary>
	public string Extension => FileSystemItem.IsFolder ? null : Path.GetExtension(FileSystemItem.Name);

	public string Name => FileSystemItem.Name;

	public DateTime ModifiedTime => FileSystemItem.ModifiedTime;

	/// <summary>
	/// Size in KB, rounded up.
	/// </summary>
	public long Size => (FileSystemItem.Size + 1023) / 1024;

	/// <summary>
	/// The list tells items apart by this text.
	/// </summary>
	public override string ToString() => Name;
}
