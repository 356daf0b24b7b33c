using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AcCloudFilesDialog.Extensions;

public static class ItemsControlExtensions
{
	/// <summary>
	/// The container of type T under the point, which is relative to the control; null when there
	/// is none.
	/// </summary>
	public static T GetContainerAtPoint<T>(this ItemsControl control, Point point) where T : DependencyObject
	{
		DependencyObject element = VisualTreeHelper.HitTest(control, point)?.VisualHit;
		while (element != null && !(element is T))
		{
			element = VisualTreeHelper.GetParent(element);
		}
		return element as T;
	}
}
