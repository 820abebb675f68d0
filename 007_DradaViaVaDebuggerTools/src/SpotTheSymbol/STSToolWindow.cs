using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;
using DradaVia.VaDebuggerTools.SpotTheSymbol.Controls;

namespace DradaVia.VaDebuggerTools.SpotTheSymbol
{
    /// <summary>
    /// Spot The Symbol tool window; its control receives the debug engine's events while it lives.
    /// </summary>
    [Guid("c6feeaaf-e340-4c36-a74e-1ddfb20b20d2")]
    public class STSToolWindow : ToolWindowPane
    {
        public STSToolWindow()
            : base(null)
        {
            this.Caption = "Spot The Symbol";
            this.BitmapResourceID = 301;
            this.BitmapIndex = 2;
            this.Content = new STSControl();
        }

        protected override void Dispose(bool disposing)
        {
            STSControl.me = null;
            this.Content = null;
            base.Dispose(disposing);
        }
    }
}
