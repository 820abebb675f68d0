// Stand-in for Microsoft.VisualStudio.Workspace.Extensions (part of Visual Studio, not served as a package).
// IVsSolutionWorkspaceService names this type in one of its signatures, so the runtime must find it
// to implement that interface outside Visual Studio (a test's stand-in service); nothing uses its members.
[assembly: System.Reflection.AssemblyVersion("16.0.0.0")]

namespace Microsoft.VisualStudio.Workspace.Extensions
{
    public class ManagedCommandLineInfo
    {
    }
}
