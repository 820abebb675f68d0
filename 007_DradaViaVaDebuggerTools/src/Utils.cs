using System.Windows;

namespace DradaVia.VaDebuggerTools
{
    static class Utils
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
   }
}
