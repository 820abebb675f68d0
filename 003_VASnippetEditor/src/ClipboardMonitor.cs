using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace VASnippetEditor
{
    /// <summary>
    /// Monitors the system clipboard and raises events if data change occurs.
    /// </summary>
    class ClipboardMonitor
    {
        /// <summary>
        /// Windows message constant for clipboard changes.
        /// </summary>
        internal const int WM_DRAWCLIPBOARD = 0x0308;

        /// <summary>
        /// Windows message constant if the clipboard viewer chain
        /// changes (i.e. another window is added or leaves).
        /// </summary>
        internal const int WM_CHANGECBCHAIN = 0x030D;

        System.Windows.Window m_wnd;

        /// <summary>
        /// Handle of the next window in the clipboard
        /// viewer chain.
        /// </summary>
        private IntPtr hWndNextViewer;

        /// <summary>
        /// The source handle of the window being monitored.
        /// </summary>
        private HwndSource hWndSource;

        #region imported functions

        /// <summary>
        /// Registers a new clipboard viewer window. See MSDN on
        /// SetClipboardViewer for details.
        /// </summary>
        /// <param name="hWndNewViewer">Handle to the new clipboard viewer window.</param>
        /// <returns>Returns the handle to the next viewer window in the chain. To remove
        /// the hook, the caller needs to unhook using that handle.</returns>
        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        internal static extern IntPtr SetClipboardViewer(IntPtr hWndNewViewer);

        /// <summary>
        /// Removes a new clipboard viewer window from the clipboard viewer chain. See MSDN
        /// on ChangeClipboardChain for details.
        /// </summary>
        /// <param name="hWndRemove">Handle to the Window that gets removed.</param>
        /// <param name="hWndNewNext">Handle to the window that follows the hWndRemove window
        /// in the clipboard viewer chain (i.e. the output of SetClipboardViewer).</param>
        /// <returns>Returns true if successful, false otherwise (see MSDN).</returns>
        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        internal static extern bool ChangeClipboardChain(IntPtr hWndRemove, IntPtr hWndNewNext);

        /// <summary>
        /// Sends a message to the Window registered as the next (downstream) Clipboard Viewer.
        /// </summary>
        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        internal static extern bool SendNotifyMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
        #endregion imported functions

        #region private members

        private DelayedInvoke m_delayInvoke;

        #endregion private members

        #region events

        internal event System.EventHandler ClipboardContentChanged;
        #endregion events

        public ClipboardMonitor()
        {
        }

        internal void Attach(Window wnd)
        {
            m_wnd = wnd;
            m_wnd.Closed += Window_Closed;
            var helper = new WindowInteropHelper(m_wnd);
            m_delayInvoke = new DelayedInvoke(m_wnd.Dispatcher, DispatcherPriority.ApplicationIdle);
            hWndSource = HwndSource.FromHwnd(helper.Handle);
            hWndSource.AddHook(WndProc);
            hWndNextViewer = SetClipboardViewer(hWndSource.Handle);
        }

        internal bool IsAttached()
        {
            return (hWndSource != null && m_wnd != null);
        }
        
        internal void Detach()
        {
            if (hWndSource != null && !hWndSource.IsDisposed)
            {
                ChangeClipboardChain(hWndSource.Handle, hWndNextViewer);
                hWndNextViewer = IntPtr.Zero;
                hWndSource.RemoveHook(WndProc);
                hWndSource.Dispose();
                hWndSource = null;
            }

            if (m_delayInvoke != null)
            {
                m_delayInvoke.Cleanup();
                m_delayInvoke = null;
            }

            if (m_wnd != null)
            {
                m_wnd.Closed -= Window_Closed;
                m_wnd = null;
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_DRAWCLIPBOARD:

                    if (m_delayInvoke != null && ClipboardContentChanged != null)
                        m_delayInvoke.BeginAction(5, () => { if (ClipboardContentChanged != null) ClipboardContentChanged(this, System.EventArgs.Empty); });

                    SendNotifyMessage(hWndNextViewer, msg, wParam, lParam);
                    break;

                // The clipboard viewer chain has changed, update the next window reference
                case WM_CHANGECBCHAIN:
                    if (wParam == hWndNextViewer)
                    {
                        hWndNextViewer = lParam;
                    }
                    else if (hWndNextViewer != IntPtr.Zero)
                    {
                        SendNotifyMessage(hWndNextViewer, msg, wParam, lParam);
                    }
                    break;
            }
            return IntPtr.Zero;
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            Detach();
        }
    }
}
