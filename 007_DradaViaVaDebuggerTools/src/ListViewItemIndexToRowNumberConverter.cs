/*
 * Converter that turns a ListViewItem into a one-based row label such as "3.". It finds the item's
 * owning ListView and looks the item's content up in that list's DataContext.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Controls;

namespace DradaVia.VaDebuggerTools
{
    #region ListViewItemIndexToRowNumberConverter Class

    [ValueConversion(typeof(System.Windows.Controls.ListViewItem), typeof(string))]
    class ListViewItemIndexToRowNumberConverter : IValueConverter
    {
        #region IValueConverter Members

        public ListViewItemIndexToRowNumberConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This cast sits outside the try, so a value that is not a ListViewItem throws to the
            // caller.
            ListViewItem item = (ListViewItem)value;
            ListView listView = ItemsControl.ItemsControlFromItemContainer(item) as ListView;

            if (listView == null)
                return "?";

            try
            {
                // IndexOf is resolved at run time through dynamic. A DataContext without a
                // matching IndexOf throws, and the empty catch turns that into "?".
                dynamic bc = listView.DataContext;

                // For example, content at index 2 gives "3."; content that is not found (-1) falls
                // through to "?".
                int index = bc.IndexOf(item.Content);
                if (index >= 0)
                    return (index + 1).ToString() + ".";
            }
            catch (Exception) { }

            return "?";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    #endregion
}
