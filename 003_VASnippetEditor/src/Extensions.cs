/*
 * Extension methods the editor calls on WPF elements and on the code editor's text view.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Rendering;
using VaWPFTheming;

namespace VASnippetEditor
{
    static class Extensions
    {
        internal static Adorner[] GetChildAdorners(this AdornerDecorator decor)
        {
            return decor.Child == null || decor.AdornerLayer == null ? null : decor.AdornerLayer.GetAdorners(decor.Child);
        }

        internal static T GetChildAdorner<T>(this AdornerDecorator decor) where T : Adorner
        {
            var adorners = decor.GetChildAdorners();
            return adorners == null ? null : adorners.OfType<T>().FirstOrDefault();
        }

        // The list's items panel, which scrolls by items.
        internal static IScrollInfo GetScrollInfo(this ListBox list)
        {
            var presenter = WindowHelp.GetChildOfType<ItemsPresenter>(list);
            return presenter != null && VisualTreeHelper.GetChildrenCount(presenter) > 0 ? VisualTreeHelper.GetChild(presenter, 0) as IScrollInfo : null;
        }

        // Scrolls the list so that item sits in the middle of the view.
        internal static void ScrollToCenterOfView(this ListBox list, object item)
        {
            list.ScrollIntoView(item);
            var info = list.GetScrollInfo();
            int index = list.Items.IndexOf(item);
            if (info != null && index >= 0)
                info.SetVerticalOffset(Math.Max(0, index - info.ViewportHeight / 2));
        }

        // Lowest and highest index of the selected items; false when nothing is selected.
        internal static bool GetSelectionRange(this ListBox list, out int first, out int last)
        {
            var indexes = list.SelectedItems.Cast<object>().Select(item => list.Items.IndexOf(item)).Where(i => i >= 0).ToList();
            first = indexes.Count > 0 ? indexes.Min() : -1;
            last = indexes.Count > 0 ? indexes.Max() : -1;
            return indexes.Count > 0;
        }

        // Maps a point to the centre of the device pixel it falls in, so one-pixel lines stay sharp.
        internal static Func<Point, Point> GetPointPixelAligner(this TextView view)
        {
            var source = PresentationSource.FromVisual(view);
            if (source == null || source.CompositionTarget == null)
                return null;
            Matrix to_device = source.CompositionTarget.TransformToDevice;
            Matrix from_device = source.CompositionTarget.TransformFromDevice;
            return pt =>
            {
                Point dev = to_device.Transform(pt);
                return from_device.Transform(new Point(Math.Floor(dev.X) + 0.5, Math.Floor(dev.Y) + 0.5));
            };
        }
    }
}
