using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using VaWPFTheming.WindowGlow;

namespace VaWPFTheming
{
    /// <summary>
    /// Helpers for WPF windows and their native frames.
    /// </summary>
    public static class WindowHelp
    {
        /// <summary>
        /// A window that shows its own help on F1 or the caption's help button.
        /// </summary>
        public interface IHelpWindow
        {
            /// <returns>True when help was shown.</returns>
            bool ShowHelp();
        }

        const int GWL_STYLE = -16;
        const int GWL_EXSTYLE = -20;
        const int WS_MAXIMIZEBOX = 0x00010000;
        const int WS_MINIMIZEBOX = 0x00020000;
        const int WS_THICKFRAME = 0x00040000;
        const int WS_CAPTION = 0x00C00000;
        const int WS_EX_FRAME_EDGES = 0x00000001 | 0x00000100 | 0x00000200 | 0x00020000; // DLGMODALFRAME, WINDOWEDGE, CLIENTEDGE, STATICEDGE
        const int WS_EX_CONTEXTHELP = 0x00000400;
        const int WM_SYSCOMMAND = 0x0112;
        const int SC_CONTEXTHELP = 0xF180;

        static IntPtr Handle(Window wnd) { return new WindowInteropHelper(wnd).Handle; }

        /// <summary>
        /// Enables the minimize and maximize boxes, and so their system menu entries, as given.
        /// </summary>
        public static void SetSysMenu(Window wnd, bool minimize, bool maximize)
        {
            IntPtr hwnd = Handle(wnd);
            int style = WinGlowAPI.GetWindowLong(hwnd, GWL_STYLE);
            style = minimize ? style | WS_MINIMIZEBOX : style & ~WS_MINIMIZEBOX;
            style = maximize ? style | WS_MAXIMIZEBOX : style & ~WS_MAXIMIZEBOX;
            WinGlowAPI.SetWindowLong(hwnd, GWL_STYLE, style);
        }

        /// <summary>
        /// Removes the native caption, sizing frame and edges; the themed template draws the frame.
        /// </summary>
        public static void MakeBorderLess(Window wnd)
        {
            IntPtr hwnd = Handle(wnd);
            WinGlowAPI.SetWindowLong(hwnd, GWL_STYLE, WinGlowAPI.GetWindowLong(hwnd, GWL_STYLE) & ~(WS_CAPTION | WS_THICKFRAME));
            WinGlowAPI.SetWindowLong(hwnd, GWL_EXSTYLE, WinGlowAPI.GetWindowLong(hwnd, GWL_EXSTYLE) & ~WS_EX_FRAME_EDGES);
            WinGlowAPI.SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, 0x0037); // SWP_FRAMECHANGED | SWP_NOACTIVATE | SWP_NOZORDER | SWP_NOMOVE | SWP_NOSIZE
        }

        public static void ShowTaskBarButton(Window wnd, bool show)
        {
            wnd.ShowInTaskbar = show;
        }

        /// <summary>
        /// Width in pixels of a sizable window's frame.
        /// </summary>
        public static int GetBorderSize()
        {
            return WinGlowAPI.GetSystemMetrics(32) + WinGlowAPI.GetSystemMetrics(92); // SM_CXSIZEFRAME + SM_CXPADDEDBORDER
        }

        public static void MakeTextBoxAutoselectOnFocus(TextBox tb, bool enable)
        {
            tb.GotKeyboardFocus -= AutoselectTextBox_GotKeyboardFocus;
            tb.PreviewMouseLeftButtonDown -= AutoselectTextBox_PreviewMouseLeftButtonDown;
            if (enable)
            {
                tb.GotKeyboardFocus += AutoselectTextBox_GotKeyboardFocus;
                tb.PreviewMouseLeftButtonDown += AutoselectTextBox_PreviewMouseLeftButtonDown;
            }
        }

        static void AutoselectTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ((TextBox)sender).SelectAll();
        }

        static void AutoselectTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var tb = (TextBox)sender;
            if (!tb.IsKeyboardFocusWithin)
            {
                e.Handled = true;
                tb.Focus();
            }
        }

        /// <summary>
        /// Puts the help button on the window's caption; pressing it, or F1, calls the window's ShowHelp.
        /// </summary>
        public static void SetWindowHelpCaption(Window w)
        {
            IntPtr hwnd = Handle(w);
            w.PreviewKeyDown += (s, e) => { if (e.Key == Key.F1 && w is IHelpWindow) e.Handled = ((IHelpWindow)w).ShowHelp(); };
            WinGlowAPI.SetWindowLong(hwnd, GWL_STYLE, WinGlowAPI.GetWindowLong(hwnd, GWL_STYLE) & ~(WS_MAXIMIZEBOX | WS_MINIMIZEBOX));
            WinGlowAPI.SetWindowLong(hwnd, GWL_EXSTYLE, WinGlowAPI.GetWindowLong(hwnd, GWL_EXSTYLE) | WS_EX_CONTEXTHELP);
            WinGlowAPI.SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, 0x0027); // SWP_FRAMECHANGED | SWP_NOZORDER | SWP_NOMOVE | SWP_NOSIZE
            HwndSource.FromHwnd(hwnd).AddHook((IntPtr h, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) =>
            {
                var help = w as IHelpWindow;
                if (msg == WM_SYSCOMMAND && ((int)wParam & 0xFFF0) == SC_CONTEXTHELP && help != null)
                    handled = help.ShowHelp();
                return IntPtr.Zero;
            });
        }

        public static T XamlClone<T>(T source) where T : class
        {
            return XamlReader.Parse(XamlWriter.Save(source)) as T;
        }

        public static void AnimateWindowSize(Window w, double width, double height)
        {
            var duration = new Duration(TimeSpan.FromMilliseconds(200));
            var width_anim = new DoubleAnimation(w.ActualWidth, width, duration) { FillBehavior = FillBehavior.Stop };
            var height_anim = new DoubleAnimation(w.ActualHeight, height, duration) { FillBehavior = FillBehavior.Stop };
            w.Width = width;
            w.Height = height;
            w.BeginAnimation(Window.WidthProperty, width_anim);
            w.BeginAnimation(Window.HeightProperty, height_anim);
        }

        public static T GetChildOfType<T>(DependencyObject parent) where T : DependencyObject
        {
            return GetChildOfType(parent, typeof(T)) as T;
        }

        /// <summary>
        /// Depth first through the visual tree and the logical children that are no visuals
        /// (inlines such as a Hyperlink in a TextBlock).
        /// </summary>
        public static DependencyObject GetChildOfType(DependencyObject parent, Type type)
        {
            if (parent == null)
                return null;
            var children = LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>().Where(c => !(c is Visual));
            if (parent is Visual)
                children = Enumerable.Range(0, VisualTreeHelper.GetChildrenCount(parent)).Select(i => VisualTreeHelper.GetChild(parent, i)).Concat(children);
            foreach (var child in children)
            {
                var found = type.IsInstanceOfType(child) ? child : GetChildOfType(child, type);
                if (found != null)
                    return found;
            }
            return null;
        }

        public static T GetContainerAtPoint<T>(ItemsControl control, Point pt) where T : DependencyObject
        {
            var hit = control.InputHitTest(pt) as DependencyObject;
            return hit == null ? null : ItemsControl.ContainerFromElement(control, hit) as T;
        }

        /// <summary>
        /// Removes the routed event handlers of obj (and of its visual children when recursive):
        /// those of the given events, or of every registered routed event when events is null.
        /// </summary>
        public static void RemoveAllEventHandlers(DependencyObject obj, bool recursive, IEnumerable<RoutedEvent> events)
        {
            var element = obj as UIElement;
            var store = element == null ? null : typeof(UIElement).GetProperty("EventHandlersStore", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(element, null);
            if (store != null)
            {
                var get_handlers = store.GetType().GetMethod("GetRoutedEventHandlers", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                foreach (var ev in events ?? EventManager.GetRoutedEvents())
                {
                    var handlers = get_handlers.Invoke(store, new object[] { ev }) as RoutedEventHandlerInfo[];
                    if (handlers != null)
                        foreach (var h in handlers)
                            element.RemoveHandler(ev, h.Handler);
                }
            }
            if (recursive && obj is Visual)
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                    RemoveAllEventHandlers(VisualTreeHelper.GetChild(obj, i), true, events);
        }

        public static void ClickButton(Button button)
        {
            var invoke = new ButtonAutomationPeer(button).GetPattern(PatternInterface.Invoke) as IInvokeProvider;
            if (invoke != null)
                invoke.Invoke();
        }

        /// <summary>
        /// True when the window's keyboard focus is on obj or below it.
        /// </summary>
        public static bool ContainsFocus(DependencyObject obj, Window w)
        {
            return obj.IsParentOf(FocusManager.GetFocusedElement(w) as DependencyObject);
        }

        /// <summary>
        /// True when child is parent itself or lies below it in the visual or logical tree.
        /// </summary>
        public static bool IsParentOf(this DependencyObject parent, DependencyObject child)
        {
            while (child != null && child != parent)
                child = (child is Visual ? VisualTreeHelper.GetParent(child) : null) ?? LogicalTreeHelper.GetParent(child);
            return child != null;
        }

        /// <summary>
        /// The parts of the expander's header toggle beside the header content: its arrow.
        /// </summary>
        static IEnumerable<UIElement> ExpanderTogglePartsOf(Expander expander)
        {
            var toggle = GetChildOfType<ToggleButton>(expander);
            DependencyObject header = toggle == null ? null : GetChildOfType<ContentPresenter>(toggle);
            while (header != null && header != toggle && !(VisualTreeHelper.GetParent(header) is Panel))
                header = VisualTreeHelper.GetParent(header);
            var panel = header == null || header == toggle ? null : VisualTreeHelper.GetParent(header) as Panel;
            return panel == null ? Enumerable.Empty<UIElement>() : panel.Children.Cast<UIElement>().Where(c => c != header);
        }

        public static double GetExpanderToggleWidth(Expander expander)
        {
            return ExpanderTogglePartsOf(expander).Sum(part => part.RenderSize.Width);
        }

        public static void SetExpanderToggleVisibility(Expander expander, bool visible)
        {
            foreach (var part in ExpanderTogglePartsOf(expander))
                part.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
        }
    }
}
