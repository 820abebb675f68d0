using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace VaWPFTheming
{
    /// <summary>
    /// The IDE the theme comes from, its main window, and the themed windows that use it.
    /// </summary>
    public static class ThemeContext
    {
        static readonly List<Window> s_windows = new List<Window>();
        static bool s_checked;
        static ResourceDictionary s_styles;

        /// <summary>
        /// Major version of the hosting devenv.exe (10 for VS2010, 11 for VS2012 ...), 0 outside
        /// the IDE, where there is no theme.
        /// </summary>
        public static readonly int IDEVersion = GetIDEVersion();

        static int GetIDEVersion()
        {
            try
            {
                var module = Process.GetCurrentProcess().MainModule;
                if (string.Compare(Path.GetFileNameWithoutExtension(module.FileName), "devenv", true) == 0)
                    return module.FileVersionInfo.FileMajorPart;
            }
            catch (Exception)
            {
            }
            return 0;
        }

        /// <summary>The IDE's main window, which holds the theme's resources.</summary>
        public static Window MainWnd { get { return Application.Current != null ? Application.Current.MainWindow : null; } }

        /// <summary>The themed window attached last and still open.</summary>
        public static Window LastWnd { get { return s_windows.Count > 0 ? s_windows[s_windows.Count - 1] : null; } }

        public static object FindResourceInMainWnd(object key)
        {
            Window wnd = MainWnd;
            return wnd != null ? wnd.TryFindResource(key) : null;
        }

        /// <summary>
        /// A named style (such as "VS2012Window") from the last attached window's resources or the
        /// application's, else from this assembly's own (src/ThemeStyles.xaml); null when there is none.
        /// </summary>
        public static object GetThemeStyle(string name)
        {
            if (name == null)
                return null;
            Window wnd = LastWnd;
            object style = wnd != null ? wnd.TryFindResource(name) : null;
            if (style == null && Application.Current != null)
                style = Application.Current.TryFindResource(name);
            if (style == null)
            {
                if (s_styles == null)
                    s_styles = (ResourceDictionary)Application.LoadComponent(new Uri("/VaWPFTheming;component/src/ThemeStyles.xaml", UriKind.Relative));
                style = s_styles[name];
            }
            return style;
        }

        /// <summary>
        /// Calling it loads this assembly, so XAML that names it resolves; the first call checks
        /// the theme keys in debug builds.
        /// </summary>
        public static void EnsureAssemblyLoaded()
        {
            if (s_checked)
                return;
            s_checked = true;
            ThemeChecker.CheckThemeKeys();
        }

        /// <summary>
        /// Makes the window the context's last window until it closes.
        /// </summary>
        public static void AttachWindow(Window wnd)
        {
            EnsureAssemblyLoaded();
            s_windows.Add(wnd);
            wnd.Closed += (s, e) => s_windows.Remove(wnd);
        }
    }
}
