using System.Windows.Controls;

namespace DradaVia.VaDebuggerTools.SymbolsExplorer
{
    /// <summary>
    /// Content of the Debug Text Analysis window.
    /// </summary>
    public class DebugTextAnalysisControl : UserControl
    {
        /// <summary>
        /// Called each time the window is shown.
        /// </summary>
        public void OnShown()
        {
        }
    }
}
