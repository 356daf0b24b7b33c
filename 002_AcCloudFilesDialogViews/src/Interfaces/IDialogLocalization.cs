namespace AcCloudFilesDialog.Interfaces;

/// <summary>
/// The dialog's texts in the user's language; the host application hands them in.
/// </summary>
public interface IDialogLocalization
{
	string Title { get; }

	string NameColumn { get; }

	string ModifiedColumn { get; }

	string SizeColumn { get; }

	string SizeSuffix { get; }

	string DwgFileType { get; }

	string PackageFileType { get; }

	string AllFileType { get; }

	string FileName { get; }

	string PackageReferencedFiles { get; }

	string InvalidFileNameTip { get; }

	string Ok { get; }

	string Cancel { get; }
}
