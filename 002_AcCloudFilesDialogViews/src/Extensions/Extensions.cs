using System;
using System.Collections.Generic;

namespace AcCloudFilesDialog.Extensions;

public static class Extensions
{
	/// <summary>
	/// The name with .dwgzip for a package, else .dwg; a typed .dwg or .dwgzip gives way to it.
	/// </summary>
	public static string ToDwgOrDwgzip(this string fileName, bool isPackage)
	{
		string name = fileName;
		if (name.EndsWith(".dwgzip", StringComparison.OrdinalIgnoreCase))
		{
			name = name.Substring(0, name.Length - ".dwgzip".Length);
		}
		else if (name.EndsWith(".dwg", StringComparison.OrdinalIgnoreCase))
		{
			name = name.Substring(0, name.Length - ".dwg".Length);
		}
		return name + (isPackage ? ".dwgzip" : ".dwg");
	}

	public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
	{
		foreach (T item in items)
		{
			action(item);
		}
	}
}
