using System;
using System.Windows.Data;

namespace DradaVia.VaDebuggerTools
{
    /// <summary>
    /// Converts a bool to or from an integer, used for radiobutton binding.
    /// </summary>
    class RadioBoolToIntConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int val = (int)value;
            // e.g. with parameter "2", the button is checked only when the bound int is 2.
            if (val == int.Parse(parameter.ToString()))
                return true;

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only the checked button writes back, as the int its parameter stands for.
            return true.Equals(value) ? int.Parse(parameter.ToString()) : Binding.DoNothing; // ie. some int.
        }

        #endregion
    }
}
