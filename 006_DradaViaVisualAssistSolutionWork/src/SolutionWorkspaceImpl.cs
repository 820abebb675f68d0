/*
 * Collects a solution's projects and, optionally, their source files from the Visual Studio
 * open-folder workspace index, then pairs each project with a COM pointer to its native project
 * context. Init must run first to fetch the solution workspace service. GetSolutionProjectsAsync
 * waits for the indexer, queries project references and then source references, and logs rather
 * than throws on errors. It also subscribes to the current index service so that later moves into
 * a finished, failed or cancelled state are forwarded as an int to VaManagedService; Dispose drops
 * that subscription.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

using Microsoft.VisualStudio.Workspace;
using Microsoft.VisualStudio.Workspace.Indexing;
using Microsoft.VisualStudio.Workspace.VSIntegration;
using Microsoft.VisualStudio.VC;

using DradaVia.VisualAssist.Interop;

namespace DradaVia.VisualAssist.SolutionWorkspace
{
    /// <summary>
    /// Exported through MEF as the ISolutionWorkspace implementation.
    /// </summary>
    [Export(typeof(ISolutionWorkspace))]
    internal sealed class SolutionWorkspaceImpl : ISolutionWorkspace, IDisposable
    {
        /// <summary>
        /// Set by Init and cleared by Dispose; while null, IsWorkspaceIndexerReady throws
        /// NullReferenceException.
        /// </summary>
        private IVsSolutionWorkspaceService? _solutionWorkspaceService;

        /// <summary>
        /// Guards _subscribedIndexWorkspaceService, which the request path writes and the
        /// thread-pool event handler reads.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The single index service whose OnPropertyChanged event is hooked; replaced on each
        /// GetSolutionProjectsAsync call so at most one subscription from this path is live.
        /// </summary>
        private IIndexWorkspaceService? _subscribedIndexWorkspaceService;

        public void Init(System.IServiceProvider serviceProvider)
        {
            // GetService may return null, and the cast accepts that; every later use checks for
            // null and throws.
            _solutionWorkspaceService = (IVsSolutionWorkspaceService?)serviceProvider.GetService(typeof(SVsSolutionWorkspaceService));
        }

        /// <summary>
        /// Always returns a SolutionSource with requestId set; the solution path and project list
        /// are filled only when the project query returns results, and any exception leaves
        /// whatever was built so far.
        /// </summary>
        public async System.Threading.Tasks.Task<SolutionSource> GetSolutionProjectsAsync(int requestId, string solutionFilePath, bool includeSourceFiles)
        {
            SolutionSource ss = new SolutionSource
            {
                _requestId = requestId
            };

            try
            {
                // Polls until the index leaves the None state, yielding between checks so the
                // caller's context is not blocked; a null service or workspace makes the check
                // throw, which ends up in the catch below.
                while (!IsWorkspaceIndexerReady())
                {
                    await Task.Yield();
                }

                if(_solutionWorkspaceService is null)
                {
                    throw new NullReferenceException();
                }

                IWorkspace? curWorkspace = _solutionWorkspaceService.CurrentWorkspace;
                if(curWorkspace is null)
                {
                    throw new NullReferenceException();
                }

                // Subscribe to index property changes on this workspace's service
                IIndexWorkspaceService? idxWorkspaceService = curWorkspace.GetIndexWorkspaceService();

                // The old handler is removed under the lock so the event handler never reads a
                // service that is half swapped.
                lock (_lock)
                {
                    // Unsubscribe if we are currently subscribed
                    if (_subscribedIndexWorkspaceService != null)
                    {
                        _subscribedIndexWorkspaceService.OnPropertyChanged -= OnIndexWorkspaceServicePropertyChanged;
                        _subscribedIndexWorkspaceService = null;
                    }

                    // Then regardless, subscribe so that if properties go back to Ready we want to know (ex: sln opened while already indexing after build)
                    _subscribedIndexWorkspaceService = idxWorkspaceService;
                }

                if (idxWorkspaceService is null)
                {
                    throw new NullReferenceException();
                }

                // Attached only after the null check, so a missing index service leaves no handler
                // attached by this call.
                idxWorkspaceService.OnPropertyChanged += OnIndexWorkspaceServicePropertyChanged;

                // The solution path is sent as is; per the call's own note, a path starting with
                // '\' is treated as workspace-relative.
                IEnumerable<string>? projFiles = await GetProjectsInSolutionAsync(idxWorkspaceService, solutionFilePath);

                if (projFiles != null)
                {
                    ss._solutionFilePath = solutionFilePath;
                    ss._projectSource = new List<ProjectSource>();

                    // Tracks the previous entry so repeated project paths from the index can be
                    // collapsed.
                    string lastProjectAdded = "";
                    int lastProjectFileCount = 0;

                    foreach (string proj in projFiles)
                    {
                        // CppPropertySvc may return the same project more than once (ex: for "All Configurations"), don't re-add
                        // Continue adding until we get at least one set of file paths (or break if includeSourceFiles == false) for a project with valid file paths
                        if (proj != lastProjectAdded || (includeSourceFiles && lastProjectFileCount <= 0))
                        {
                            ProjectSource projSrc = new ProjectSource()
                            {
                                _projectFilePath = curWorkspace.MakeRooted(proj)
                            };

                            // Source file lookup costs one index query per added project, so it is
                            // skipped entirely when not requested.
                            if(includeSourceFiles)
                            {
                                IEnumerable<string> srcFiles = await GetFilesInProjectAsync(idxWorkspaceService, proj);
                                if (srcFiles != null)
                                {
                                    List<string> srcFilesRooted = new List<string>();
                                    foreach (string file in srcFiles)
                                    {
                                        // Index results are workspace-relative; MakeRooted turns
                                        // them into full paths to match the rooted project path.
                                        srcFilesRooted.Add(curWorkspace.MakeRooted(file));
                                    }
                                    projSrc._sourceFilePaths = srcFilesRooted;
                                }

                                // Ignore retries on the same project if this time was also empty
                                if (proj == lastProjectAdded && lastProjectFileCount == 0 && projSrc._sourceFilePaths.Count == 0)
                                {
                                    continue;
                                }

                                lastProjectFileCount = projSrc._sourceFilePaths.Count;
                            }

                            ss._projectSource.Add(projSrc);
                            lastProjectAdded = proj;
                        }
                    }

                    // Asks for native project contexts at the workspace root; results come grouped
                    // by the provider that produced them.
                    IReadOnlyList<System.Linq.IGrouping<System.Lazy<Microsoft.VisualStudio.Workspace.IFileContextProvider, Microsoft.VisualStudio.Workspace.IFileContextProviderMetadata>, Microsoft.VisualStudio.Workspace.FileContext>> fileContextsResult = 
                        await curWorkspace.GetFileContextsAsync(curWorkspace.Location, string.Empty, new[] { NativeProjectContext.ContextTypeGuid });

                    foreach (var pair in fileContextsResult)
                    {
                        foreach(var fileContext in pair)
                        {
                            if(fileContext.Context is IProjectContext projContext)
                            {
                                // Set the IProjectContext for each known project source
                                bool foundProject = false;
                                foreach (ProjectSource projSrc in ss._projectSource)
                                {
                                    // Case-insensitive path match; the IntPtr.Zero test lets
                                    // repeated entries for one project each take a different
                                    // context, in order.
                                    if(string.Compare(projSrc._projectFilePath, projContext.ProjectFilePath, true) == 0
                                        && projSrc._projectContext == IntPtr.Zero)
                                    {
                                        try
                                        {
                                            // GetIUnknownForObject hands back an IUnknown pointer
                                            // carrying its own COM reference, which whoever holds
                                            // the ProjectSource is responsible for releasing.
                                            projSrc._projectContext = System.Runtime.InteropServices.Marshal.GetIUnknownForObject(fileContext.Context);
                                            foundProject = true;
                                            break;
                                        }
                                        catch(Exception)
                                        {
                                            if(VaManagedService.Get() != null)
                                                VaManagedService.Get().WriteToLog("ERROR: caught exception getting iunknown of projectContext");
                                        }
                                    }
                                }

                                // Logged when no unassigned ProjectSource matched this context,
                                // including when every matching entry already has one.
                                if(!foundProject && VaManagedService.Get() != null)
                                        VaManagedService.Get().WriteToLog("ERROR: failed to find projectContext for project");
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors are only logged, with message and stack trace, so callers see failure
                // only as a partly filled result.
                string output = "ERROR: VaMefSW Exception Caught (GSPA):\n" + ex.Message + "\nCallstack:\n" + ex.StackTrace + "\n";
                if (VaManagedService.Get() != null)
                    VaManagedService.Get().WriteToLog(output);
            }

            return ss;
        }

        /// <summary>
        /// Throws when the service, workspace or index service is missing instead of returning
        /// false, so callers must handle the exception.
        /// </summary>
        private bool IsWorkspaceIndexerReady()
        {
            if (_solutionWorkspaceService is null)
            {
                throw new NullReferenceException();
            }

            IWorkspace? curWorkspace = _solutionWorkspaceService.CurrentWorkspace;
            if (curWorkspace is null)
            {
                throw new NullReferenceException();
            }

            IIndexWorkspaceService? indexSvc = curWorkspace.GetIndexWorkspaceService();
            if (indexSvc is null)
            {
                throw new NullReferenceException();
            }

            bool workspaceIsReady = true;

            // Only None counts as not ready; Failed and Cancelled also return true, so the wait
            // loop stops even when indexing will not finish normally.
            switch (indexSvc.State)
            {
                case IndexWorkspaceState.None: // Initializing
                    // We haven't started indexing or ran into an error in initializaion
                    workspaceIsReady = false;
                    break;
                case IndexWorkspaceState.FileSystem: // Batching
                    break;
                case IndexWorkspaceState.FileScanning: // Indexing
                    break;
                case IndexWorkspaceState.Failed: // QuickInfoOnly
                    // Preliminary results only, but usable
                    break;
                case IndexWorkspaceState.Completed: // Ready
                    break;
                case IndexWorkspaceState.Cancelled: // Shutdown
                    break;
            }

            return workspaceIsReady;
        }

        /// <summary>
        /// Returns a lazy projection of paths that is enumerated by the caller's foreach.
        /// </summary>
        private async Task<IEnumerable<string>> GetProjectsInSolutionAsync(IIndexWorkspaceService idxWorkspaceService, string solutionFilePath)
        {
            // The reference type, ProjectReference here and Source in GetFilesInProjectAsync, is
            // the only thing that makes these two queries differ.
            IEnumerable<FileReferenceResult>? fileRefResults = await idxWorkspaceService.GetFileReferencesAsync(solutionFilePath, // workspace-relative if rooted (1st char is '\')
                                                                                      false, // refreshOption
                                                                                      default, // CancellationToken
                                                                                      null, // target
                                                                                      null, // context
                                                                                      new int[] { (int)FileReferenceInfoType.ProjectReference });   // referenceTypes

            // A null result throws so the caller's catch logs it instead of treating it as an
            // empty solution.
            if (fileRefResults is null)
            {
                throw new NullReferenceException();
            }

            return fileRefResults.Select(f => f.Path);
        }

        /// <summary>
        /// Same query shape as GetProjectsInSolutionAsync but asks for Source references of one
        /// project, given as returned by the project query.
        /// </summary>
        private async Task<IEnumerable<string>> GetFilesInProjectAsync(IIndexWorkspaceService idxWorkspaceService, string projectFilePath)
        {
            IEnumerable<FileReferenceResult> fileRefResults = await idxWorkspaceService.GetFileReferencesAsync(projectFilePath, // workspace-relative if rooted (1st char is '\')
                                                                                      false, // refreshOption
                                                                                      default, // CancellationToken
                                                                                      null, // target
                                                                                      null, // context
                                                                                      new int[] { (int)FileReferenceInfoType.Source });   // referenceTypes

            if (fileRefResults is null)
            {
                throw new NullReferenceException();
            }

            return fileRefResults.Select(f => f.Path);
        }

        /// <summary>
        /// Runs the work on the thread pool and returns that task to the event source.
        /// </summary>
        private Task OnIndexWorkspaceServicePropertyChanged(object sender, PropertyChangedEventArgs<IndexWorkspaceProperties> e)
        {
            return Task.Run(() =>
            {
                // Ignores changes that do not touch State, such as other index properties.
                if (!e.HasProperty(IndexWorkspaceProperties.State))
                    return;

                // We subscribed to only one IndexWorkspaceService object - accessing its members is only valid if its IndexWorkspaceState != IndexWorkspaceState.Shutdown

                IIndexWorkspaceService? projectedIndexSvc;
                // Takes a snapshot under the lock; the state is then read from that snapshot, not
                // from the event sender.
                lock(_lock)
                {
                    projectedIndexSvc = _subscribedIndexWorkspaceService;
                }

                if (projectedIndexSvc is null)
                    return;

                // Only the Failed, Completed and Cancelled states are forwarded; busy states and
                // any value outside the listed cases return quietly.
                switch (projectedIndexSvc.State)
                {
                    case IndexWorkspaceState.None: // Initializing
                    case IndexWorkspaceState.FileSystem: // Batching
                    case IndexWorkspaceState.FileScanning: // Indexing
                        return;

                    case IndexWorkspaceState.Failed: // QuickInfoOnly
                    case IndexWorkspaceState.Completed: // Ready
                    case IndexWorkspaceState.Cancelled: // Shutdown
                        break;

                    default:
                        return;
                }

                // VaManagedService receives the enum as its integer value; nothing is sent if the
                // service is unavailable.
                VaManagedService.Get()?.OnWorkspacePropertyChanged((int)projectedIndexSvc.State);
            });
        }

        #region IDisposable Support

        /// <summary>
        /// After this, any GetSolutionProjectsAsync call fails the readiness check, logs the error
        /// and returns a result holding only the request id.
        /// </summary>
        public void Dispose()
        {
            _solutionWorkspaceService = null;

            if (_subscribedIndexWorkspaceService != null)
            {
                // Unhooking stops further state notifications to VaManagedService from this
                // service.
                _subscribedIndexWorkspaceService.OnPropertyChanged -= OnIndexWorkspaceServicePropertyChanged;
                _subscribedIndexWorkspaceService = null;
            }
        }
        #endregion IDisposable Support
    }
}
