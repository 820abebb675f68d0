using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows;

namespace DradaVia.VaDebuggerTools
{
    // Finds a named list view below the value and checks to see if it has contents.
    [ValueConversion(typeof(ListViewItem), typeof(System.Windows.Visibility))]
    class ListViewNotEmptyToVisibility : IValueConverter
    {
        // caches listview, useful is this thing expensive, in general it isn't
        private Tuple<object, string, WeakReference> cache;
        /// <summary>
        /// parameter is the Name of the ListView to look for under value. If none is found the
        /// element is collapsed, so it takes up no layout space.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ListView listView = ListViewSelectedToVisibility.GetListView(value, (string)parameter, ref cache, this);
            if (listView == null) return Visibility.Collapsed;
            return (listView.Items.Count > 0) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

}
