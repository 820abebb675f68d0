/*
 * Picks the colour name and resolver that match the running Visual Studio version, and returns
 * null for versions it does not handle. Names of the form "#RRGGBB", and the name "transparent",
 * bypass the resolvers and are registered directly as resources.
 */
using System;
using System.Globalization;
using System.Windows;
using VaWPFTheming;

namespace DradaVia.VaDebuggerTools
{
    class ColorsBase<T>
    {
        public static object GetColor(string name_vs2013, string name_vs2010)
        {
            var name = "";
            var fn = default(Func<string, object>);
            switch (VaDebuggerToolsPackage.vsver)
            {
                case 10:
                    name = name_vs2010;
                    fn = GetColorVS2010<T>.GetColor;
                    break;
                case 11:
                case 12:
                    name = name_vs2013;
                    fn = GetColorVS2013<T>.GetColor;
                    break;
                default:
                    return null;
            }
            if (name.Length >= 7 && name[0] == '#')
            {
                // Only the six hex digits after '#' are read: "#1E90FF" gives r 0x1E, g 0x90, b
                // 0xFF at full opacity.
                var hex_color = UInt32.Parse(name.Substring(1, 6), NumberStyles.HexNumber);
                return GetColorVS2010<T>.RegisterColor("VAcolor_" + name, (byte)((hex_color & 0xFF0000) >> 16), (byte)((hex_color & 0x00FF00) >> 8), (byte)((hex_color & 0x0000FF) >> 0));
            }
            // Matched case-insensitively and registered with alpha 0.
            if (String.Compare(name, "transparent", true) == 0)
            {
                return GetColorVS2010<T>.RegisterColor("VAcolor_transparent", 0, 0, 0, 0);
            }
            return fn(name);
        }
    }
}
