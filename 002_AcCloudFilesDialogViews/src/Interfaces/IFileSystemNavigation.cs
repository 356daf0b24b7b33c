using System.Collections.Generic;

namespace AcCloudFilesDialog.Interfaces;

/// <summary>
/// Lists the cloud tree; the host application hands it in.
/// </summary>
public interface IFileSystemNavigation
{
	/// <summary>
	/// The items of a folder, or of the top when folder is null.
	/// </summary>
	IEnumerable<IFileSystemItem> GetItems(IFileSystemItem folder);
}
