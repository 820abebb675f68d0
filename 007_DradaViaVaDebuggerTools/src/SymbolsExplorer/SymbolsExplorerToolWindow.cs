using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;

namespace DradaVia.VaDebuggerTools.SymbolsExplorer
{
    [Guid("804033c5-6fa6-44f5-ba11-8258cf935d2b")]
    public class SymbolsExplorerToolWindow : ToolWindowPane
    {
        public SymbolsExplorerToolWindow()
            : base(null)
        {
            this.Caption = Resources.SymbolsExplorerTitle;
            this.BitmapResourceID = 301;
            this.BitmapIndex = 1;

            // an empty content control (the window's contents are not in this source); without
            // content the shell cannot create the pane
            this.Content = new System.Windows.Controls.UserControl();
        }
    }
}
