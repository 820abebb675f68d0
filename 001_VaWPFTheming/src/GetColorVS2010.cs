/*
 * Maps a colour name to a WPF colour resource in the application's resource dictionary and returns
 * the resource key, not the colour. GetColor reuses an existing "VAcolor_" entry. Otherwise it
 * looks the name up in two shell colour enums, reads that colour through the Visual Studio UI
 * shell and stores it. Unknown names fall back to an opaque black error entry.
 */
using System;
using System.Linq;

using Microsoft.VisualStudio.Shell.Interop;


// for RegisterColor WPF method
using System.Windows;
using System.Windows.Media;


namespace VaWPFTheming
{
    public class GetColorVS2010<T>
    {
        public static object GetColor(string name)
        {
            var resource_name = "VAcolor_" + name;
            if (IsColorRegistered(resource_name))
                return resource_name;
            // The __VSSYSCOLOREX3 enum is tried first; a parse failure is swallowed so the next
            // enum gets its turn.
            foreach (var type in new Type[] { typeof(__VSSYSCOLOREX3), typeof(__VSSYSCOLOREX) })
            {
                try
                {
                    var id = (int)Enum.Parse(type, name);
                    return RegisterColor(resource_name, id);
                }
                catch (Exception) { }
            }

            // Names found in neither enum map to an opaque black error colour.
            return RegisterColor("VAcolor_error", 0, 0, 0, 255);
        }

        internal static object RegisterColor(string name, int index)
        {
            uint ncolor = 0;
            try
            {
                ((IVsUIShell2)Microsoft.VisualStudio.Shell.ServiceProvider.GlobalProvider.GetService(typeof(SVsUIShell))).GetVSSysColorEx(index, out ncolor);
            }
            catch (Exception)
            {
            }

            // The shell colour packs red in the low byte, so 0x00336699 gives r 0x99, g 0x66, b
            // 0x33; if the service call throws, ncolor stays 0 and the colour is black.
            return RegisterColor(name, (byte)((ncolor & 0x0000FF) >> 0x00),
                                       (byte)((ncolor & 0x00FF00) >> 0x08),
                                       (byte)((ncolor & 0xFF0000) >> 0x10));
        }

        public static object RegisterColor(string name, byte r, byte g, byte b, byte a = 255)
        {
            Application.Current.Resources[name] = Color.FromArgb(a, r, g, b);
            return name;
        }

        internal static bool IsColorRegistered(string name)
        {
            return Application.Current.Resources.Contains(name);
        }
    }
}
