/*
 * Binding converter that shows a DateTime as a time of day, using the culture's long time pattern
 * without its AM/PM designator.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DradaVia.VaDebuggerTools
{
    #region ExtractTimeConverter Class

    [ValueConversion(typeof(DateTime), typeof(string))]
    class ExtractTimeConverter : IValueConverter
    {
        #region IValueConverter Members

        public ExtractTimeConverter()
        {

        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // remove AM/PM
                String longTimeFormat = culture.DateTimeFormat.LongTimePattern;
                // For example, "h:mm:ss tt" becomes "h:mm:ss " with the trailing space kept, so
                // 14:05:09 shows as "2:05:09 ".
                longTimeFormat = longTimeFormat.Replace("tt", "");

                // A value that is not a DateTime fails the cast and is returned unchanged.
                DateTime dateTime = (System.DateTime)value;
                return dateTime.ToString(longTimeFormat);
            }
            catch (Exception)
            {
                // not convertible
                return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    #endregion
}
