/*
 * WPF binding converter that shows the converter parameter in place of a null or empty string, and
 * maps that same text back to an empty string, so a placeholder such as "(none)" round-trips as
 * "".
 */
using System;
using System.Windows.Data;

namespace VASnippetEditor
{
    [ValueConversion(typeof(string), typeof(string))]
    public class EmptyStringReplacer : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!string.IsNullOrEmpty(value as string)) return value;
            return parameter;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (string.Equals(value as string, parameter as string)) return "";
            return value;
        }

        #endregion
    }
}
