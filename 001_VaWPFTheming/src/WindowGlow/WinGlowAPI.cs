/*
 * Declares the Win32 structs and functions that the glow windows and window helpers call, with a
 * few wrappers built on them. RECT mirrors the native layout and adds settable X, Y, Width and
 * Height that move or resize it while keeping the other edges consistent, and it converts
 * implicitly to and from System.Drawing.Rectangle. GetMinMaxInfo, PointsToPixels and
 * IsPerMonitorDPIConsistent use the private imports, and every DPI lookup goes through GetDpi,
 * which falls back from the per-monitor API to the screen's logical pixels.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace VaWPFTheming.WindowGlow
{
    /// <summary>
    /// user32, gdi32 and shcore declarations for the glow windows and window helpers.
    /// </summary>
    public static class WinGlowAPI
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left, Top, Right, Bottom;

            /// <summary>
            /// Setting X or Y moves the rectangle: the far edge shifts by the same amount, so the
            /// size is kept. Example: Left 10, Right 50, X = 30 gives Left 30, Right 70, Width
            /// still 40.
            /// </summary>
            public int X { get { return Left; } set { Right += value - Left; Left = value; } }
            public int Y { get { return Top; } set { Bottom += value - Top; Top = value; } }
            /// <summary>
            /// Setting Width or Height keeps Left or Top fixed and moves only the far edge.
            /// </summary>
            public int Width { get { return Right - Left; } set { Right = Left + value; } }
            public int Height { get { return Bottom - Top; } set { Bottom = Top + value; } }

            /// <summary>
            /// Moves each side inward by x or y, so Width falls by 2x and Height by 2y; negative
            /// values grow it. Example: Left 0, Right 100, Deflate(10, 0) gives 10 to 90, width 80.
            /// </summary>
            public void Deflate(int x, int y)
            {
                Left += x; Right -= x;
                Top += y; Bottom -= y;
            }

            /// <summary>
            /// Both conversions copy the four edges; Rectangle.FromLTRB derives width and height
            /// from them.
            /// </summary>
            public static implicit operator RECT(Rectangle r) { return new RECT { Left = r.Left, Top = r.Top, Right = r.Right, Bottom = r.Bottom }; }
            public static implicit operator Rectangle(RECT r) { return Rectangle.FromLTRB(r.Left, r.Top, r.Right, r.Bottom); }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int x, y;
            public POINT(int x, int y) { this.x = x; this.y = y; }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SIZE
        {
            public int cx, cy;
            public SIZE(int cx, int cy) { this.cx = cx; this.cy = cy; }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MINMAXINFO
        {
            public POINT ptReserved, ptMaxSize, ptMaxPosition, ptMinTrackSize, ptMaxTrackSize;
        }

        /// <summary>
        /// Pack = 1 keeps the four bytes tight, matching the native layout UpdateLayeredWindow
        /// reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BLENDFUNCTION
        {
            public byte BlendOp, BlendFlags, SourceConstantAlpha, AlphaFormat;
        }

        [DllImport("user32.dll")] public static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);
        [DllImport("user32.dll")] public static extern IntPtr SetActiveWindow(IntPtr hWnd);
        [DllImport("user32.dll")] public static extern IntPtr GetActiveWindow();
        [DllImport("user32.dll")] public static extern bool MoveWindow(IntPtr hWnd, int x, int y, int width, int height, bool repaint);
        [DllImport("user32.dll")] public static extern bool UpdateWindow(IntPtr hWnd);
        [DllImport("user32.dll")] public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);
        [DllImport("user32.dll")] public static extern int GetWindowLong(IntPtr hWnd, int index);
        [DllImport("user32.dll")] public static extern int SetWindowLong(IntPtr hWnd, int index, int value);
        [DllImport("user32.dll")] public static extern bool IsWindowVisible(IntPtr hWnd);
        [DllImport("user32.dll")] public static extern bool IsIconic(IntPtr hWnd);
        [DllImport("user32.dll")] public static extern bool IsZoomed(IntPtr hWnd);
        [DllImport("user32.dll")] public static extern int GetSystemMetrics(int index);
        /// <summary>
        /// Private: only GetMinMaxInfo uses it, with lParam typed as a MINMAXINFO passed by
        /// reference.
        /// </summary>
        [DllImport("user32.dll")] static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref MINMAXINFO lParam);
        [DllImport("user32.dll")] public static extern IntPtr GetDC(IntPtr hWnd);
        [DllImport("user32.dll")] public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);
        [DllImport("user32.dll")] public static extern bool UpdateLayeredWindow(IntPtr hWnd, IntPtr hdcDst, ref POINT pptDst, ref SIZE psize, IntPtr hdcSrc, ref POINT pptSrc, int crKey, ref BLENDFUNCTION pblend, int flags);
        [DllImport("gdi32.dll")] public static extern IntPtr CreateCompatibleDC(IntPtr hDC);
        [DllImport("gdi32.dll")] public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);
        [DllImport("gdi32.dll")] public static extern bool DeleteObject(IntPtr hObject);
        [DllImport("gdi32.dll")] public static extern bool DeleteDC(IntPtr hDC);
        [DllImport("gdi32.dll")] static extern int GetDeviceCaps(IntPtr hDC, int index);
        /// <summary>
        /// These monitor imports are private; only the DPI helpers below call them.
        /// </summary>
        [DllImport("user32.dll")] static extern IntPtr MonitorFromWindow(IntPtr hWnd, int flags);
        [DllImport("shcore.dll")] static extern int GetDpiForMonitor(IntPtr hMonitor, int dpiType, out uint dpiX, out uint dpiY);
        /// <summary>
        /// Callback for EnumDisplayMonitors; returning true continues to the next monitor.
        /// </summary>
        delegate bool MonitorEnumProc(IntPtr hMonitor, IntPtr hdc, IntPtr rect, IntPtr data);
        [DllImport("user32.dll")] static extern bool EnumDisplayMonitors(IntPtr hdc, IntPtr clip, MonitorEnumProc proc, IntPtr data);

        /// <summary>
        /// Sends WM_GETMINMAXINFO to the window, starting from the system's tracking sizes.
        /// </summary>
        public static bool GetMinMaxInfo(IntPtr hWnd, out MINMAXINFO info)
        {
            // Info is seeded with the system tracking sizes before sending, so the window's
            // handler receives them as starting values to adjust.
            info = new MINMAXINFO();
            info.ptMinTrackSize = new POINT(GetSystemMetrics(34), GetSystemMetrics(35)); // SM_CXMINTRACK, SM_CYMINTRACK
            info.ptMaxTrackSize = new POINT(GetSystemMetrics(59), GetSystemMetrics(60)); // SM_CXMAXTRACK, SM_CYMAXTRACK
            return SendMessage(hWnd, 0x0024, IntPtr.Zero, ref info) == IntPtr.Zero; // WM_GETMINMAXINFO returns 0 when handled
        }

        /// <summary>
        /// Converts WPF units (1/96 inch) to device pixels at the DPI of the window's monitor.
        /// </summary>
        public static void PointsToPixels(IntPtr hWnd, ref float x, ref float y)
        {
            uint dpiX, dpiY;
            GetDpi(MonitorFromWindow(hWnd, 2), out dpiX, out dpiY); // MONITOR_DEFAULTTONEAREST
            // Example: x = 100 on a monitor at 144 DPI gives 100 * 144 / 96 = 150 pixels.
            x = x * dpiX / 96f;
            y = y * dpiY / 96f;
        }

        /// <summary>
        /// True when every monitor has the system DPI as this process sees it, so WPF units map
        /// to the same pixels on all of them.
        /// </summary>
        public static bool IsPerMonitorDPIConsistent()
        {
            uint sysX, sysY;
            // A zero monitor makes GetDpi skip the per-monitor call and read the screen DC, giving
            // the DPI this process sees as the system's.
            GetDpi(IntPtr.Zero, out sysX, out sysY);
            bool consistent = true;
            // The callback runs once per monitor before EnumDisplayMonitors returns, so consistent
            // is final afterwards.
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, (monitor, hdc, rect, data) =>
            {
                uint x, y;
                GetDpi(monitor, out x, out y);
                // With &=, a single differing monitor leaves the result false.
                consistent &= x == sysX && y == sysY;
                return true;
            }, IntPtr.Zero);
            return consistent;
        }

        /// <summary>
        /// DPI of a monitor (Windows 8.1 and later), else the system DPI of the screen.
        /// </summary>
        static void GetDpi(IntPtr monitor, out uint dpiX, out uint dpiY)
        {
            try
            {
                // A non-zero result, a missing shcore.dll or a missing export all fall through to
                // the screen DC below.
                if (monitor != IntPtr.Zero && GetDpiForMonitor(monitor, 0, out dpiX, out dpiY) == 0) // MDT_EFFECTIVE_DPI
                    return;
            }
            catch (DllNotFoundException) { }
            catch (EntryPointNotFoundException) { }
            // GetDC of a zero handle gives the whole screen's DC, so this value is the same for
            // every monitor.
            IntPtr dc = GetDC(IntPtr.Zero);
            dpiX = (uint)GetDeviceCaps(dc, 88); // LOGPIXELSX
            dpiY = (uint)GetDeviceCaps(dc, 90); // LOGPIXELSY
            ReleaseDC(IntPtr.Zero, dc);
        }
    }
}
