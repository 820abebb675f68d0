using System;
using System.Windows.Data;

namespace DradaVia.VaDebuggerTools
{
    /// <summary>
    /// Converts a bool to or from a bool, used for radiobutton binding.
    /// </summary>
    class RadioBoolToBoolConverter : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool val = (bool)value;

            // The parameter arrives as text from XAML, e.g. "True", and bool.Parse throws if it
            // isn't a boolean.
            if (val == bool.Parse(parameter.ToString()))
                return true;

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only the checked button writes back the value it stands for; an unchecked one writes nothing.
            return true.Equals(value) ? bool.Parse(parameter.ToString()) : Binding.DoNothing;
        }

        #endregion
    }
}
