using System.Runtime.InteropServices;

namespace VaManagedComLib
{
    /// <summary>
    /// The native core's debugger tool service, handed over by VAX.interop.dll!VaDebuggerToolService.
    /// Declared with only the members the package calls; the core's type library is not part of
    /// this source, so the IID below is this declaration's own.
    /// </summary>
    [ComImport]
    [Guid("65658cbb-6419-42ef-b0e1-91dafbc32c61")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVaDebuggerToolService
    {
        // 0 means off, anything else on.
        int StepFilterIsEnabled();
        int VaIsEnabled();
        int RoamingSolutionConfig();
        // AddStepFilter calls come between these two and replace the whole rule set.
        int BeginUpdateStepFilter();
        int AddStepFilter(string language, string regex, int enabled);
        int EndUpdateStepFilter();
        int EndDebugSession();
        int InstallPatches();
    }
}
