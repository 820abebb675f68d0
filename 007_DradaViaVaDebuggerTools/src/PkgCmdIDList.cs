/*
 * Holds the numeric command ID for opening the step filter tool window.
 */
namespace DradaVia.VaDebuggerTools
{
    static class PkgCmdIDList
    {
        public const uint cmdidDebugStepFilterToolWindow = 0x101;
    };
}
