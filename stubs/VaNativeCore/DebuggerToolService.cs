// Stands in for the product's native core behind VAX.interop.dll!VaDebuggerToolService: it answers
// the switches it is set to and keeps the step filter rule set the package pushes to it.
using System.Collections.Generic;
using VaManagedComLib;

namespace VaNativeCore
{
    public class DebuggerToolService : IVaDebuggerToolService
    {
        public int step_filter_enabled = 1, va_enabled = 1, roaming_solution_config = 1;
        // the rule set in force: "language regex enabled", in the order given
        public List<string> rules = new List<string>();
        public int updates, debug_sessions_ended, patches_installed;
        private List<string> pending;

        public int StepFilterIsEnabled() { return step_filter_enabled; }
        public int VaIsEnabled() { return va_enabled; }
        public int RoamingSolutionConfig() { return roaming_solution_config; }
        public int BeginUpdateStepFilter() { pending = new List<string>(); return 0; }
        public int AddStepFilter(string language, string regex, int enabled) { pending.Add(language + " " + regex + " " + enabled); return 0; }
        public int EndUpdateStepFilter() { rules = pending; pending = null; updates++; return 0; }
        public int EndDebugSession() { debug_sessions_ended++; return 0; }
        public int InstallPatches() { patches_installed++; return 0; }
    }
}
