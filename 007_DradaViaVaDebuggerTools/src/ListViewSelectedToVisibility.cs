/*
 * Converter that shows an element only while a named ListView found below the bound value has a
 * selection; otherwise it returns Hidden. GetListView does the search and is shared with the
 * list-not-empty converter. It keeps the last match in a per-converter cache through a weak
 * reference.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows;

namespace DradaVia.VaDebuggerTools
{
    // Finds a named list view below the value and checks to see if it has a selection.
    class ListViewSelectedToVisibility : IValueConverter
    {
        // caches listview, useful is this thing expensive, in general it isn't
        private Tuple<object, string, WeakReference> cache;
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ListView listView = GetListView(value, (string)parameter, ref cache, this);
            // Hidden rather than Collapsed, so the element keeps its layout space.
            if (listView == null) return Visibility.Hidden;
            return (listView.SelectedItems.Count > 0) ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// The cache holds the searched value, the name and a weak reference to the found list. On
        /// a cache miss or a dead reference, the visual tree is searched again and the cache is
        /// replaced.
        /// </summary>
        public static ListView GetListView(object value, string targetname,
            ref Tuple<object, string, WeakReference> cache,
            object @lock)
        {
            ListView listView = null;

            // The lock is taken on the object the caller passes in, which is each converter
            // instance itself, so that instance's cache is read and written by one caller at a
            // time.
            lock (@lock)
            {
                // The value is matched by reference and the name by string equality. A new value
                // object or a different name always forces a fresh search.
                if (cache != null && cache.Item1 == value && cache.Item2 == targetname)
                {
                    listView = cache.Item3.Target as ListView;
                    // A collected list view clears the cache entry, so the search below runs
                    // again.
                    if (listView == null) cache = null;
                }

                if (listView == null)
                {
                    listView = Utilities.FindChild<ListView>(value as DependencyObject, targetname);
                    // Nothing is cached when no match is found, so the next call searches again.
                    if (listView != null)
                        cache = Tuple.Create<object, string, WeakReference>(value, targetname, new WeakReference(listView));
                }
            }

            return listView;
        }

    }

}
