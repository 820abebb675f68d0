/*
 * user32 window placement calls and types used to save and restore the editor's position.
 */
using System;
using System.Runtime.InteropServices;

namespace VASnippetEditor
{
    /// <summary>
    /// P/Invoke declarations for user32's window placement and position functions.
    /// </summary>
    static class WinAPI
    {
        internal enum SHOWWINDOW : uint
        {
            SHOWNORMAL = 1,
        }

        /// <summary>
        /// The flags combine bitwise: NOZORDER | NOACTIVATE gives 0x0014.
        /// </summary>
        [Flags]
        internal enum SWP : uint
        {
            NOZORDER = 0x0004,
            NOACTIVATE = 0x0010,
            NOREPOSITION = 0x0200,
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct POINT
        {
            public int X;
            public int Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            /// <summary>
            /// Width and Height subtract the edges: Left 100 and Right 400 give a Width of 300.
            /// OffsetX and OffsetY move both edges, so the size is kept.
            /// </summary>
            public int Width() { return Right - Left; }
            public int Height() { return Bottom - Top; }
            public void OffsetX(int dx) { Left += dx; Right += dx; }
            public void OffsetY(int dy) { Top += dy; Bottom += dy; }
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct WINDOWPLACEMENT
        {
            /// <summary>
            /// Must hold the structure's size before GetWindowPlacement or SetWindowPlacement is
            /// called, as the Windows API requires.
            /// </summary>
            public uint Length;
            public uint Flags;
            public uint ShowCmd;
            public POINT MinPosition;
            public POINT MaxPosition;
            public RECT NormalPosition;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

        /// <summary>
        /// Returns false on failure; uFlags select which of position, size and Z order are left
        /// unchanged.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, SWP uFlags);
    }
}
