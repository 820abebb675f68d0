/*
 * Resolves WPF styles for themed controls through a fallback chain, and serializes objects to
 * indented XAML. GetResource first asks GetVsResource, which finds the
 * Microsoft.VisualStudio.Shell.VsResourceKeys type by reflection, reads a static property by name
 * and looks up its value as an application resource. Next it tries ThemeContext.GetThemeStyle with
 * a local style name, and last the application resource keyed by the control type. The type found
 * is cached in a static field shared by all calls.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;
using Microsoft.VisualStudio.Shell;
using System.Windows.Controls.Primitives;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Media.TextFormatting;
using System.Windows.Documents;
using System.Windows.Controls;


namespace VaWPFTheming
{
    public class VSControlStyles
    {
        private static Type _vsResourceKeysType = null;
        public static bool IsDesignMode
        {
            get
            {
                // Design mode is assumed whenever no main window exists yet, and also when the
                // designer flag on that window is set.
                return Application.Current.MainWindow == null ||
                    DesignerProperties.GetIsInDesignMode(Application.Current.MainWindow);
            }
        }

        /// <summary>
        /// Tries System.Xaml serialization first and falls back to the WPF XamlWriter; if both
        /// throw, the empty string is returned.
        /// </summary>
        internal static string GetXAMLFromObject(object obj)
        {
            string xaml = string.Empty;
            try
            {
                xaml = System.Xaml.XamlServices.Save(obj);
            }
            catch
            {
                try
                {
                    xaml = System.Windows.Markup.XamlWriter.Save(obj);
                }
                catch
                {
                }
            }
            // A non-blank result is parsed and rewritten by XElement to get indented output; a
            // parse exception here is not caught.
            if (!string.IsNullOrWhiteSpace(xaml))
                return XElement.Parse(xaml).ToString();
            else
                return xaml;
        }


        private static object GetVsResource(string name)
        {
            try
            {
                // Design mode or IDE version 10 or lower yields null, so callers fall through to
                // the local styles.
                if (IsDesignMode || ThemeContext.IDEVersion <= 10)
                    return null;

                // The type found is cached; while it stays null, every call scans all
                // loaded assemblies again.
                if (_vsResourceKeysType == null)
                {
                    foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        // Stops at the first assembly that defines the type; if none does, the
                        // field stays null.
                        _vsResourceKeysType = asm.GetType("Microsoft.VisualStudio.Shell.VsResourceKeys");
                        if (_vsResourceKeysType != null)
                            break;
                    }

                }
                if (_vsResourceKeysType != null)
                {
                    var prop = _vsResourceKeysType.GetProperty(name);
                    if (prop != null && prop.CanRead)
                    {
                        // The static property's value serves as the resource key; a null value or
                        // a missing resource gives null, as does any exception.
                        var val = prop.GetValue(null, null);
                        if (val != null)
                        {
                            return Application.Current.TryFindResource(val);
                        }
                    }
                }

            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Example: ToolTipStyle on IDE version 11 tries LargeToolTipStyleKey, then
        /// VsStyleThemedToolTip, then the resource keyed by typeof(ToolTip). On version 10, or with
        /// a null vs_name as TextBoxStyle passes, the first step is skipped.
        /// </summary>
        private static object GetResource(Type type, string vs_name, string local_name)
        {
            object resource = null;

            if (vs_name != null && ThemeContext.IDEVersion > 10)
            {
                resource = GetVsResource(vs_name);
                if (resource != null)
                    return resource;
            }

            resource = ThemeContext.GetThemeStyle(local_name);
            if (resource != null)
                return resource;
            return Application.Current.TryFindResource(type);
        }

        

        public static object ScrollBarStyle { get { return GetResource(typeof(ScrollBar), "ScrollBarStyleKey", null); } }
        public static object ToolTipStyle { get { return GetResource(typeof(ToolTip), "LargeToolTipStyleKey", "VsStyleThemedToolTip"); } }
        public static object ScrollViewerStyle { get { return GetResource(typeof(ScrollViewer), "ScrollViewerStyleKey", ThemeContext.IDEVersion == 10 ? null : "ThemedScrollViewer"); } }
        public static object HyperlinkStyle { get { return GetResource(typeof(System.Windows.Documents.Hyperlink), "ThemedDialogHyperlinkStyleKey", "ThemedHyperlink"); } }
        public static object LabelStyle { get { return GetResource(typeof(System.Windows.Controls.Label), "ThemedDialogLabelStyleKey", "ThemedLabel"); } }
        public static object ButtonStyle
        {
            get
            {
                return GetResource(typeof(System.Windows.Controls.Button), "ThemedDialogButtonStyleKey", ThemeContext.IDEVersion == 10 ? null : "ThemedButton");
            }
        }


        public static object TextBoxStyle
        {
            get
            {
                return GetResource(typeof(TextBox), null, "MetroTextBox");
            }
        }

        public static object WindowStyle
        {
            get
            {
                if (IsDesignMode)
                    return Application.Current.TryFindResource("WindowInstance");

                object style = null;
                if (ThemeContext.LastWnd != null)
                {
                    // VS2010Window is chosen on IDE version 10 or when the per-monitor DPI check
                    // returns false; otherwise VS2012Window is used.
                    style = ThemeContext.GetThemeStyle(ThemeContext.IDEVersion == 10 || !WindowGlow.WinGlowAPI.IsPerMonitorDPIConsistent() ? "VS2010Window" : "VS2012Window");
                    if (style != null)
                        return style;
                }

                return Application.Current.TryFindResource(typeof(Window));
            }
        }

        public static object ComboBoxStyle
        {
            get
            {
                object style = null;
                // The themed style is tried only once ThemeContext.LastWnd is set; otherwise the
                // resource keyed by the ComboBox type is returned.
                if (ThemeContext.LastWnd != null)
                {
                    style = ThemeContext.GetThemeStyle("ThemedComboBox");
                    if (style != null)
                        return style;
                }

                return Application.Current.TryFindResource(typeof(ComboBox));
            }
        }






    }
}
