/*
 * Draws a small filled triangle at the right edge of an adorned element to show sort direction,
 * and chooses a list item's data template by folder type or file extension. The adorner draws
 * using its Direction, which is fixed at construction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using AcCloudFilesDialog.Models;

namespace AcCloudFilesDialog.Views
{
    /// <summary>
    /// Sort Adorner
    /// </summary>
    public class SortAdorner : Adorner
    {
        public System.ComponentModel.ListSortDirection Direction { get; }
        private static readonly Geometry _AscGeometry =
            Geometry.Parse("M 0 4 L 3.5 0 L 7 4 Z");

        private static readonly Geometry _DescGeometry =
            Geometry.Parse("M 0 0 L 3.5 4 L 7 0 Z");

        public SortAdorner(UIElement element, System.ComponentModel.ListSortDirection dir)
            : base(element)
        {
            this.Direction = dir;
        }
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Elements narrower than 20 units get no arrow. A 100 by 25 element gets the triangle
            // offset to x=85, y=10.
            if (AdornedElement.RenderSize.Width < 20)
                return;

            TranslateTransform transform = new TranslateTransform(
                AdornedElement.RenderSize.Width - 15,
                (AdornedElement.RenderSize.Height - 5) / 2);
            // The pushed transform must be matched by the Pop below, or it would keep shifting
            // later drawing in this context.
            drawingContext.PushTransform(transform);

            Geometry geometry = _AscGeometry;
            // Any direction other than Descending draws the upward triangle.
            if (this.Direction == System.ComponentModel.ListSortDirection.Descending)
                geometry = _DescGeometry;
            drawingContext.DrawGeometry(Brushes.Black, null, geometry);

            drawingContext.Pop();
        }
    }

    /// <summary>
    /// Icon template selector
    /// </summary>
    public class  IconTemplateSelector : DataTemplateSelector
    {
        #region Member
        public DataTemplate DWG_Template { get; set; }
        public DataTemplate DWGZIP_Template { get; set; }
        public DataTemplate FolderTemplate { get; set; }
        public DataTemplate FileTemplate { get; set; }

        public override DataTemplate? SelectTemplate(object obj, DependencyObject container)
        {
            // Items that are not a FileSystemModel, including null, fall back to FileTemplate.
            FileSystemModel? file = obj as FileSystemModel;
            if (file == null)
                return FileTemplate;

            if (file.Type == FileSystemType.Folder)
                return FolderTemplate;

            // Folders are already handled above, so only files reach this check. Extensions match
            // case-insensitively, so ".DWG" gets DWG_Template, while a null or other extension
            // falls through to FileTemplate.
            if (file.Extension != null)
            {
                if (file.Extension.Equals(".dwg", StringComparison.OrdinalIgnoreCase))
                    return DWG_Template;
                if (file.Extension.Equals(".dwgzip", StringComparison.OrdinalIgnoreCase))
                    return DWGZIP_Template;
            }
            return FileTemplate;
        }
        #endregion
    }

}
