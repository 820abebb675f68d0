/*
 * Declares the user32 calls the options page base needs: registering a named window message and
 * sending it with a string, with or without a VARIANT by reference, and finding the window under a
 * screen point, testing whether it is a child, and reading the mouse capture.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace VAOpsWinNet
{
    // user32 declarations used by the options page base

    internal static class NativeMethods
    {
        internal enum WindowMessages : uint
        {
            WM_DESTROY = 0x0002
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern uint RegisterWindowMessage(string lpString);

        /// <summary>
        /// The string is marshalled as a UTF-16 pointer that stays valid only for the synchronous
        /// call.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessageW", CharSet = CharSet.Unicode)]
        internal static extern IntPtr SendStringMessageW(IntPtr hWnd, uint msg, IntPtr wParam, [MarshalAs(UnmanagedType.LPWStr)] string lParam);

        // wParam points to a VARIANT the parent reads or fills
        [DllImport("user32.dll", EntryPoint = "SendMessageW", CharSet = CharSet.Unicode)]
        internal static extern IntPtr SendStringMessageRefVariantW(IntPtr hWnd, uint msg, [MarshalAs(UnmanagedType.Struct)] ref object wParam, [MarshalAs(UnmanagedType.LPWStr)] string lParam);

        /// <summary>
        /// Takes screen coordinates, with Point marshalled by value as two ints.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern IntPtr WindowFromPoint(Point point);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool IsChild(IntPtr hWndParent, IntPtr hWnd);

        /// <summary>
        /// Gives IntPtr.Zero when no window of the calling thread has the capture.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern IntPtr GetCapture();
    }
}
