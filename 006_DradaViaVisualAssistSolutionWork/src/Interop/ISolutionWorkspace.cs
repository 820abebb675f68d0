using System;
using System.Threading.Tasks;

namespace DradaVia.VisualAssist.Interop
{
    // The contract the product imports through MEF to list a solution's projects from the workspace index.
    public interface ISolutionWorkspace
    {
        void Init(IServiceProvider serviceProvider);

        Task<SolutionSource> GetSolutionProjectsAsync(int requestId, string solutionFilePath, bool includeSourceFiles);
    }
}
