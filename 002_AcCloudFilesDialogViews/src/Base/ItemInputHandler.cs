using System;

namespace AcCloudFilesDialog.Base;

/// <summary>
/// What a list does with the item the user acts on.
/// </summary>
public class ItemInputHandler
{
	public Action<object> MouseDoubleClick { get; set; }
}
