using System;

namespace AcCloudFilesDialog.Interfaces;

/// <summary>
/// A file or folder of the cloud tree; the host application hands these in.
/// </summary>
public interface IFileSystemItem
{
	string Name { get; }

	bool IsFolder { get; }

	DateTime ModifiedTime { get; }

	/// <summary>
	/// Size in bytes.
	/// </summary>
	long Size { get; }
}
