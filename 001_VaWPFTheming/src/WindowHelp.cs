using System;
using System.Windows;
using System.Windows.Interop;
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
    }
}
