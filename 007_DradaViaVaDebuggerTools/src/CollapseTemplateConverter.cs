using System;
using System.Windows.Data;
using System.Globalization;

namespace DradaVia.VaDebuggerTools
{
    /// <summary>
    /// this converter collapses the template arguments of a type name when requested,
    /// otherwise heavy c++ templates will bork the output.
    /// </summary>
    class CollapseTemplateConverter : IMultiValueConverter
    {
        public CollapseTemplateConverter()
        {
        }

        #region IMultiValueConverter Members

        /// <summary>
        /// values[0] is the type name and values[1] is the collapse flag. A missing, null or
        /// wrongly typed value shows "?" in place of a name.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // replace_template_args edits the string in place through ref, so the local copy is
                // the value that gets returned.
                string type = (string)values[0];
                bool collapse = (bool)values[1];

                // collapse templates to keep message short and sweet
                if (collapse)
                    VaDebuggerToolsPackage.SkipEntry.replace_template_args(ref type, "...");

                return type;
            }
            catch (Exception)
            {
                // not convertible
                return "?";
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }


        #endregion
    }
}
