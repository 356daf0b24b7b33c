/*
 * Tells folders apart from files among the entries the cloud dialog lists.
 */
namespace AcCloudFilesDialog.Models;

public enum FileSystemType
{
	Folder,
	File
}
