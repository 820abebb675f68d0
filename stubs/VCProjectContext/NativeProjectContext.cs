// Stand-in for the native project context types of Visual Studio's C++ workload (Microsoft.VisualStudio.VC),
// which no package serves: only the members the solution-workspace service uses.
using System;

namespace Microsoft.VisualStudio.VC
{
    public static class NativeProjectContext
    {
        // File context type under which the C++ workload offers a project's native context.
        public static readonly Guid ContextTypeGuid = new Guid("6f0d2a57-3c84-4b1e-9d2a-5e7c1b40a9d3");
    }

    // A native project context: the project file it belongs to.
    public interface IProjectContext
    {
        string ProjectFilePath { get; }
    }
}
