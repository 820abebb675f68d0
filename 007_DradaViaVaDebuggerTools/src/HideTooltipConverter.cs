/*
 * Multi-binding converter that takes tooltip text, a width and a Label. It passes the text through
 * only when the width is no greater than the label's desired width. In every other case, including
 * missing or wrongly typed inputs, it returns UnsetValue, so the bound property gets no value from
 * this binding.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;

namespace DradaVia.VaDebuggerTools
{
    [ValueConversion(typeof(String), typeof(string))]
    class HideTooltipConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public HideTooltipConverter()
        {
        }


        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null) return DependencyProperty.UnsetValue;

            try
            {
                string tooltip = values[0] as string;
                if (tooltip == null) return DependencyProperty.UnsetValue;
                // A second value that is not a boxed double throws here, and the catch turns that
                // into UnsetValue.
                double tooltipRenderWidth = (double)values[1];
                Label labelTip = values[2] as Label;
                if (labelTip == null) return DependencyProperty.UnsetValue;
                // For example, a width of 80 against a desired width of 100 returns the text; a
                // width of 120 returns UnsetValue.
                if (tooltipRenderWidth <= labelTip.DesiredSize.Width)
                    return tooltip;
                else
                    return DependencyProperty.UnsetValue;
            }
            catch (Exception)
            {
                return DependencyProperty.UnsetValue;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
