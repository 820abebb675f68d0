/*
 * Hosts a DebugTextAnalysisControl in a Visual Studio tool window, creating it with the pane and
 * disposing it with the pane. ShowAction finds or creates the window, shows its frame, then
 * focuses the control and calls its OnShown.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace DradaVia.VaDebuggerTools.SymbolsExplorer
{
    [Guid("296bd023-d8b9-443a-9941-5413f485cc98")]
    public class DebugTextAnalysisToolWindow : ToolWindowPane
    {
        protected DebugTextAnalysisControl dta;

        public DebugTextAnalysisToolWindow()
            : base(null)
        {
            this.Caption = Resources.SymbolsExplorerTitle;
            this.BitmapResourceID = 301;
            this.BitmapIndex = 1;

            this.dta = new DebugTextAnalysisControl();
            this.Content = dta;
        }


        protected override void Dispose(bool disposing)
        {
            // Clearing the field first makes ShowAction's null check skip the control of a
            // disposed pane.
            dta = null;

            if (this.Content != null)
            {
                if (this.Content is IDisposable)
                    ((IDisposable)this.Content).Dispose();

                this.Content = null;
            }

            base.Dispose(disposing);
        }


        public static void ShowAction(Package p)
        {
            // Instance id 0 with create set to true reuses one window across calls and creates it
            // on the first call.
            var dtatw = p.FindToolWindow(typeof(DebugTextAnalysisToolWindow), 0, true) as DebugTextAnalysisToolWindow;
            if (dtatw == null || dtatw.Frame == null)
                throw new NotSupportedException(Resources.CanNotCreateWindow);

            // A failing HRESULT from Show becomes an exception, so focus and OnShown run only
            // after the frame is shown.
            ErrorHandler.ThrowOnFailure(((IVsWindowFrame)dtatw.Frame).Show());

            if (dtatw != null && dtatw.dta != null)
            {
                dtatw.dta.Focus();
                dtatw.dta.OnShown();
            }
        }


    }
}
