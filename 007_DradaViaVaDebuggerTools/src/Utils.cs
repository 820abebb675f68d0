using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

namespace DradaVia.VaDebuggerTools
{
    static class Utilities
    {
        /// <summary>
        /// Depth-first search of the visual tree, which returns the first match. A null name
        /// matches any element of type T, and depObj itself counts as a candidate.
        /// </summary>
        public static T FindChild<T>(DependencyObject depObj, string childName = null) where T : FrameworkElement
        {
            if (depObj == null)
                return default(T);

            if (depObj is T)
                if (childName == null || ((FrameworkElement)depObj).Name == childName)
                    return depObj as T;

            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(depObj, i);
                T ret = FindChild<T>(child, childName);
                if (ret != null) return ret;
            }

            return default(T);
        }

        /// <summary>
        /// Path of file relative to baseDir, starting ".\" inside it and ".." outside; null when
        /// no relative path exists (another drive).
        /// </summary>
        public static string MakeRelative(string baseDir, string file)
        {
            Uri relative = new Uri(baseDir.TrimEnd('\\', '/') + Path.DirectorySeparatorChar).MakeRelativeUri(new Uri(file));
            if (relative.IsAbsoluteUri)
                return null;
            string path = Uri.UnescapeDataString(relative.OriginalString).Replace('/', Path.DirectorySeparatorChar);
            return path.StartsWith("..") ? path : "." + Path.DirectorySeparatorChar + path;
        }

        /// <summary>
        /// Resolves "." and ".." parts of a path.
        /// </summary>
        public static string Canonicalize(string path)
        {
            return Path.GetFullPath(path);
        }

        /// <summary>
        /// Parent of child in the visual tree, in the logical tree, or the visual one first and
        /// the logical one where it has none.
        /// </summary>
        public static DependencyObject GetVisualParent(DependencyObject child, bool visual_tree, bool logical_tree)
        {
            DependencyObject parent = null;
            if (visual_tree && (child is Visual || child is Visual3D))
                parent = VisualTreeHelper.GetParent(child);
            if (parent == null && logical_tree)
                parent = LogicalTreeHelper.GetParent(child);
            return parent;
        }

        /// <summary>
        /// Runs work once, ms milliseconds from now, on the dispatcher of dispatch; with no
        /// dispatch, on this thread's dispatcher when run_on_this_thread is set, else not at all.
        /// </summary>
        public static void DelayWork(DispatcherObject dispatch, int ms, ThreadStart work, bool run_on_this_thread)
        {
            Dispatcher dispatcher = dispatch != null ? dispatch.Dispatcher : (run_on_this_thread ? Dispatcher.CurrentDispatcher : null);
            if (dispatcher == null)
                return;
            new DispatcherTimer(TimeSpan.FromMilliseconds(ms), DispatcherPriority.Normal, (s, e) =>
            {
                ((DispatcherTimer)s).Stop();
                work();
            }, dispatcher);
        }
   }
}
