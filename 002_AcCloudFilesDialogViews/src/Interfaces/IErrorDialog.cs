namespace AcCloudFilesDialog.Interfaces;

/// <summary>
/// Tells the user of a failure; the host application hands it in.
/// </summary>
public interface IErrorDialog
{
	void Show(string message);
}
