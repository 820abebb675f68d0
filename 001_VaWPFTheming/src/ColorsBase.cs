using System;
using System.Windows;
using System.Windows.Media;

namespace VaWPFTheming
{
    /// <summary>
    /// Resource keys of theme colours for the running IDE version: the theme name (the property of
    /// Microsoft.VisualStudio.PlatformUI.T) from VS2012 on, the VSCOLOR_ name in VS2010, and the
    /// system colour key where there is no theme.
    /// </summary>
    public class ColorsBase<T>
    {
        public static object GetColor(object systemFallbackKey, string themeName, string vsColorName = null)
        {
            var name = ThemeContext.IDEVersion == 10 ? vsColorName : ThemeContext.IDEVersion > 10 ? themeName : null;
            if (name == null)
                return systemFallbackKey;
            if (String.Compare(name, "transparent", true) == 0)
                return GetColorVS2010<T>.RegisterColor("VAcolor_transparent", 0, 0, 0, 0);
            // "%Highlight%40": the system colour Highlight at 40 percent alpha
            if (name[0] == '%')
            {
                var parts = name.Split('%');
                var color = (Color)typeof(SystemColors).GetProperty(parts[1] + "Color").GetValue(null, null);
                return GetColorVS2010<T>.RegisterColor("VAcolor_" + name, color.R, color.G, color.B, (byte)(int.Parse(parts[2]) * 255 / 100));
            }
            if (ThemeContext.IDEVersion == 10)
                return GetColorVS2010<T>.GetColor(name);
            return GetColorVS2013<T>.GetColor(name);
        }
    }
}
