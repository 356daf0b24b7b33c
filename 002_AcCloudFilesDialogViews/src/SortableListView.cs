/*
 * Wraps an inner ListView and forwards dependency properties to it: ItemsSource, SelectedItem and
 * the column header contents. Clicking a column header sorts the view by the property named in
 * that header's Tag and draws a SortAdorner that shows the direction. Preview mouse-downs record
 * the text of the last two clicked items, and a double-click reaches ItemInput only when both
 * texts match. When the list is resized, the name column takes the width that the size and time
 * columns leave.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using AcCloudFilesDialog.Base;
using AcCloudFilesDialog.Extensions;

namespace AcCloudFilesDialog.Views;

public partial class SortableListView : UserControl
{
	/// <summary>
	/// Its MouseDoubleClick delegate receives the Content of the double-clicked item.
	/// </summary>
	public static readonly DependencyProperty ItemInputProperty = DependencyProperty.Register("ItemInput", typeof(ItemInputHandler), typeof(SortableListView));

	/// <summary>
	/// The change callback moves the collection-changed subscription from the old source to the new
	/// one.
	/// </summary>
	public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(SortableListView), new PropertyMetadata(OnItemsSourcePropertyChanged));

	/// <summary>
	/// Binds two-way by default, so selections copied from the inner list reach the bound source
	/// without declaring Mode=TwoWay.
	/// </summary>
	public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(SortableListView), new FrameworkPropertyMetadata
	{
		BindsTwoWayByDefault = true,
		DefaultValue = null
	});

	/// <summary>
	/// This property and the time and size content properties each copy their new value into the
	/// matching header's Content.
	/// </summary>
	public static readonly DependencyProperty NameColumnContentProperty = DependencyProperty.Register("NameColumnContent", typeof(object), typeof(SortableListView), new PropertyMetadata(OnNameColumnContentChanged));

	public static readonly DependencyProperty TimeColumnContentProperty = DependencyProperty.Register("TimeColumnContent", typeof(object), typeof(SortableListView), new PropertyMetadata(OnTimeColumnContentChanged));

	public static readonly DependencyProperty SizeColumnContentProperty = DependencyProperty.Register("SizeColumnContent", typeof(object), typeof(SortableListView), new PropertyMetadata(OnSizeColumnContentChanged));

	public static readonly DependencyProperty SizeTextSuffixProperty = DependencyProperty.Register("SizeTextSuffix", typeof(string), typeof(SortableListView), new PropertyMetadata(OnSizeTextSuffixChanged));

	/// <summary>
	/// The header currently sorted on and the arrow shown on it. Both are null until the first
	/// header click.
	/// </summary>
	private GridViewColumnHeader _ListViewSortCol;

	private SortAdorner _ListViewSortAdorner;

	/// <summary>
	/// _pick and _previousPick hold the ToString text of the items under the latest two preview
	/// mouse-downs.
	/// </summary>
	private string _pick = "";

	private string _previousPick = "";

	public ItemInputHandler ItemInput
	{
		get
		{
			return (ItemInputHandler)GetValue(ItemInputProperty);
		}
		set
		{
			SetValue(ItemInputProperty, value);
		}
	}

	public IEnumerable ItemsSource
	{
		get
		{
			return (IEnumerable)GetValue(ItemsSourceProperty);
		}
		set
		{
			SetValue(ItemsSourceProperty, value);
		}
	}

	public object SelectedItem
	{
		get
		{
			return GetValue(SelectedItemProperty);
		}
		set
		{
			SetValue(SelectedItemProperty, value);
		}
	}

	public object NameColumnContent
	{
		get
		{
			return GetValue(NameColumnContentProperty);
		}
		set
		{
			SetValue(NameColumnContentProperty, value);
		}
	}

	public object TimeColumnContent
	{
		get
		{
			return GetValue(TimeColumnContentProperty);
		}
		set
		{
			SetValue(TimeColumnContentProperty, value);
		}
	}

	public object SizeColumnContent
	{
		get
		{
			return GetValue(SizeColumnContentProperty);
		}
		set
		{
			SetValue(SizeColumnContentProperty, value);
		}
	}

	public string SizeTextSuffix
	{
		get
		{
			return (string)GetValue(SizeTextSuffixProperty);
		}
		set
		{
			SetValue(SizeTextSuffixProperty, value);
		}
	}

	public SortableListView()
	{
		InitializeComponent();
		((Selector)listView).SelectionChanged += delegate
		{
			SelectedItem = ((Selector)listView).SelectedItem;
		};
		// PreviewMouseDown fires for each click of a double-click before OnMouseDoubleClick runs,
		// so the picks are already current when it checks them.
		listView.PreviewMouseDown += ListView_PreviewMouseDown;
	}

	private void ListView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
	{
		// The hit position is taken relative to this control. Clicks on empty space leave both
		// picks unchanged.
		if (sender is ListView container && container.GetContainerAtPoint<ListViewItem>(e.GetPosition(this)) is ListViewItem listViewItem)
		{
			_previousPick = _pick;
			_pick = listViewItem.Content.ToString();
		}
	}

	private static void OnItemsSourcePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
	{
		if (sender is SortableListView sortableListView)
		{
			sortableListView.OnItemsSourceChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue);
		}
	}

	private void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
	{
		// The old collection is unsubscribed first, so changes to a replaced collection no longer
		// reassign the inner list's source.
		if (oldValue is INotifyCollectionChanged notifyCollectionChanged)
		{
			notifyCollectionChanged.CollectionChanged -= UpdateItemsSource;
		}
		if (newValue is INotifyCollectionChanged notifyCollectionChanged2)
		{
			notifyCollectionChanged2.CollectionChanged += UpdateItemsSource;
		}
		((ItemsControl)listView).ItemsSource = newValue;
	}

	private void UpdateItemsSource(object sender, NotifyCollectionChangedEventArgs e)
	{
		((ItemsControl)listView).ItemsSource = ItemsSource;
	}

	private static void OnNameColumnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		if (d is SortableListView sortableListView)
		{
			((ContentControl)sortableListView.NameColumnHeader).Content = e.NewValue;
		}
	}

	private static void OnTimeColumnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		if (d is SortableListView sortableListView)
		{
			((ContentControl)sortableListView.TimeColumnHeader).Content = e.NewValue;
		}
	}

	private static void OnSizeColumnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		if (d is SortableListView sortableListView)
		{
			((ContentControl)sortableListView.SizeColumnHeader).Content = e.NewValue;
		}
	}

	private static void OnSizeTextSuffixChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
	}

	private void ColumnHeader_Click(object sender, RoutedEventArgs e)
	{
		if (sender is GridViewColumnHeader { Tag: var tag } gridViewColumnHeader)
		{
			string propertyName = tag.ToString();
			// Removes the previous arrow and sort descriptions, so only one column sorts at a
			// time.
			if (_ListViewSortCol != null)
			{
				AdornerLayer.GetAdornerLayer(_ListViewSortCol).Remove(_ListViewSortAdorner);
				((Collection<SortDescription>)((System.Windows.Data.CollectionView)((ItemsControl)listView).Items).SortDescriptions).Clear();
			}
			// Starts ascending and turns descending only when the same header is clicked while it
			// is ascending. Repeated clicks on one header alternate ascending, descending,
			// ascending, and a different header starts ascending again.
			ListSortDirection listSortDirection = ListSortDirection.Ascending;
			if (object.Equals(_ListViewSortCol, gridViewColumnHeader) && _ListViewSortAdorner.Direction == listSortDirection)
			{
				listSortDirection = ListSortDirection.Descending;
			}
			_ListViewSortCol = gridViewColumnHeader;
			_ListViewSortAdorner = new SortAdorner(_ListViewSortCol, listSortDirection);
			AdornerLayer.GetAdornerLayer(_ListViewSortCol).Add(_ListViewSortAdorner);
			((Collection<SortDescription>)((System.Windows.Data.CollectionView)((ItemsControl)listView).Items).SortDescriptions).Add(new SortDescription(propertyName, listSortDirection));
		}
	}

	private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
	{
		// Clicking "A" and then "B" sets _previousPick to "A" and _pick to "B", so nothing is
		// invoked. Two clicks on "A" match and pass the item's Content.
		if (sender is ListView container && container.GetContainerAtPoint<ListViewItem>(e.GetPosition(this)) is ListViewItem listViewItem && _pick == _previousPick)
		{
			// Nothing happens when ItemInput or its MouseDoubleClick is null.
			ItemInput?.MouseDoubleClick?.Invoke(listViewItem.Content);
		}
	}

	private void ListView_OnSizeChanged(object sender, SizeChangedEventArgs e)
	{
		if (((FrameworkElement)listView).ActualWidth > 0.0)
		{
			// The name column gets the width that remains after the size and time columns, minus
			// 10 more, and never less than 1. For example, 500 - 80 - 150 - 10 gives 260.
			double value = ((FrameworkElement)listView).ActualWidth - sizeColumn.ActualWidth - timeColumn.ActualWidth - 10.0;
			nameColumn.Width = Math.Max(1.0, value);
		}
	}
}
