/*
 * Runs a development-only check that reads every public static property of type object on three
 * theme colour-key classes. It records each property that returns null or throws, and shows any
 * findings as one internal error message. Conditional("DEBUG") removes calls to both methods from
 * builds without that symbol.
 */
using System;
using System.Text;
using System.Windows;
using VASnippetEditor;
using Microsoft.VisualStudio.PlatformUI;
using System.Diagnostics;
using System.Reflection;

namespace VaWPFTheming
{
    class ThemeChecker
    {
        [Conditional("DEBUG")]
        static void
        CheckProperties(Type type, StringBuilder sb)
        {
            PropertyInfo[] pis = type.GetProperties(BindingFlags.Static | BindingFlags.Public);
            foreach (var pi in pis)
            {
                // Only object-typed properties are read, since these are the resource keys; other
                // static members are ignored.
                if (pi.PropertyType == typeof(object))
                {
                    // This is resource key used as brush in UI
                    try
                    {
                        // Each getter is wrapped separately so one throwing key does not hide
                        // problems in the rest.
                        if (pi.GetValue(null, null) == null)
                        {
                            sb.AppendLine(string.Format("Property {0} of type {1} is returning null.", pi.Name, type.Name));
                        }
                    }
                    catch (Exception x)
                    {
                        sb.AppendLine(string.Format("Taking property {0} of type {1} is throwing exception.", pi.Name, type.Name));
                        sb.AppendLine("EXCEPTION:");
                        sb.AppendLine(x.ToString());
                        sb.AppendLine();
                    }
                }
            }
        }
        [Conditional("DEBUG")]
        internal static void
        CheckThemeKeys()
        {
            StringBuilder sb = new StringBuilder();

            // The finally block shows whatever was collected even if an exception escapes one of
            // these calls; that exception still propagates afterwards.
            try
            {
                CheckProperties(typeof(EnvironmentColors), sb);
                CheckProperties(typeof(HeaderColors), sb);
                CheckProperties(typeof(TreeViewColors), sb);
            }
            finally
            {
                // An empty report means every key was readable and non-null, so no message
                // appears.
                if (sb.Length > 0)
                {
                    // In release mode we should not use VS message center
                    MessageCenter.ShowInternalError(sb.ToString(), MessageBoxButton.OK);
                }
            }
        }
    }
}
