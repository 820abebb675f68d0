/*
 * Binding converter that reduces a path to its file-name part.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.IO;

namespace DradaVia.VaDebuggerTools
{
    [ValueConversion(typeof(String), typeof(string))]
    class CollapseFilenameConverter : IValueConverter
    {
        #region IValueConverter Members

        public CollapseFilenameConverter()
        {

        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // For example, "C:\src\a.cpp" gives "a.cpp". A value that is not a string fails
                // the cast, and the catch returns it unchanged.
                return CollapseFilename((string)value);
            }
            catch (Exception)
            {
                // not convertible
                return value;
            }
        }

        /// <summary>
        /// One-way only: converting back always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion

        public static string CollapseFilename(string filename)
        {
            return Path.GetFileName(filename);  
        }
    }
}
