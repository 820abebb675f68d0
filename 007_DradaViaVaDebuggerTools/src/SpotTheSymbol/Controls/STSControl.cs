using System;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using Microsoft.VisualStudio.Debugger.Interop;

namespace DradaVia.VaDebuggerTools.SpotTheSymbol.Controls
{
    /// <summary>
    /// Content of the Spot The Symbol window. me is set while the window lives; the package then
    /// hands it every debug event.
    /// </summary>
    public class STSControl : UserControl
    {
        internal static STSControl me;

        public STSControl()
        {
            me = this;
        }

        /// <summary>
        /// Takes ownership of the event's COM references and releases them.
        /// </summary>
        public void Event(IDebugEngine2 pEngine, IDebugProcess2 pProcess, IDebugProgram2 pProgram, IDebugThread2 pThread, IDebugEvent2 pEvent, ref Guid riidEvent, uint dwAttrib)
        {
            foreach (object o in new object[] { pEngine, pProcess, pProgram, pThread, pEvent })
                if (o != null && Marshal.IsComObject(o))
                    Marshal.ReleaseComObject(o);
        }
    }
}
