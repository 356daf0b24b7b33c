/*
 * Chooses whether the cloud files dialog opens a file or saves one.
 */
namespace AcCloudFilesDialog.Models;

public enum DialogMode
{
	Open,
	Save
}
