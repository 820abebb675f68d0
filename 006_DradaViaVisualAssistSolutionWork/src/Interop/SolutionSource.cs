using System;
using System.Collections.Generic;

namespace DradaVia.VisualAssist.Interop
{
    // A solution's projects as handed back to the product for one request.
    public class SolutionSource
    {
        public int _requestId;
        public string _solutionFilePath;
        public List<ProjectSource> _projectSource;
    }

    public class ProjectSource
    {
        public string _projectFilePath;
        public List<string> _sourceFilePaths;
        // IUnknown of the project's native project context (IntPtr.Zero when none was found).
        public IntPtr _projectContext;
    }
}
