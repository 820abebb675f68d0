/*
 * Drives the MEF ISolutionWorkspace export against Moq-built Visual Studio workspace services and
 * checks the SolutionSource it returns. Compose builds the export from its assembly's catalog and
 * calls Init with a service provider that yields the given workspace. GetSolutionProjectsAsync
 * then asks the index service for projects and their sources, roots each path through MakeRooted
 * and pairs projects with native file contexts. Errors and forwarded index states show up in
 * VaManagedService's Log and WorkspaceStates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DradaVia.VisualAssist.Interop;
using Microsoft.VisualStudio.VC;
using Microsoft.VisualStudio.Workspace;
using Microsoft.VisualStudio.Workspace.Indexing;
using Microsoft.VisualStudio.Workspace.VSIntegration;
using Moq;
using Xunit;

public class SolutionWorkspaceTests
{
    /// <summary>
    /// Log and WorkspaceStates build up across tests, so checks look for contained entries or skip
    /// states that were already there.
    /// </summary>
    static VaManagedService Va => VaManagedService.Get();

    // The export as the product gets it: composed by MEF, then Init with Visual Studio's services.
    static ISolutionWorkspace Compose(IWorkspace workspace)
    {
        var svc = new Mock<IVsSolutionWorkspaceService>();
        svc.Setup(s => s.CurrentWorkspace).Returns(workspace);
        var sp = new Mock<IServiceProvider>();
        sp.Setup(p => p.GetService(typeof(SVsSolutionWorkspaceService))).Returns(svc.Object);
        // Each call builds a new container, so each test gets its own export instance.
        var sw = new CompositionContainer(new AssemblyCatalog(typeof(ISolutionWorkspace).Assembly)).GetExportedValue<ISolutionWorkspace>();
        sw.Init(sp.Object);
        return sw;
    }

    /// <summary>
    /// Only the path of each reference is set; the other three constructor arguments are null.
    /// </summary>
    static Task<IEnumerable<FileReferenceResult>> Refs(params string[] paths) =>
        Task.FromResult(paths.Select(p => new FileReferenceResult(p, null, null, null)));

    static FileContext Context(string projectFile)
    {
        var ctx = new Mock<IProjectContext>();
        ctx.Setup(c => c.ProjectFilePath).Returns(projectFile);
        // Each context wraps an IProjectContext that reports projectFile and uses the native
        // context type guid that the export filters on.
        return new FileContext(Guid.NewGuid(), NativeProjectContext.ContextTypeGuid, ctx.Object, new string[0], projectFile);
    }

    [Fact]
    public async Task ListsProjectsFilesAndContexts_PassesSettledIndexStatesOn()
    {
        var idx = new Mock<IIndexWorkspaceService>();
        // SetupProperty holds a real AsyncEvent, so handlers the export attaches are kept and can
        // be raised later by the test.
        idx.SetupProperty(i => i.OnPropertyChanged, new AsyncEvent<PropertyChangedEventArgs<IndexWorkspaceProperties>>());
        var state = IndexWorkspaceState.FileScanning;
        // State is read through a closure, so reassigning state later changes what the export sees
        // without a new setup.
        idx.Setup(i => i.State).Returns(() => state);
        // The solution query repeats project a (as for "All Configurations"): it is listed once.
        idx.Setup(i => i.GetFileReferencesAsync("x.sln", false, default, null, null, It.Is<int[]>(k => k.Single() == (int)FileReferenceInfoType.ProjectReference)))
            .Returns(Refs(@"a\a.vcxproj", @"a\a.vcxproj", @"b\b.vcxproj"));
        // Source queries match only these exact relative project paths with a single Source
        // reference type.
        idx.Setup(i => i.GetFileReferencesAsync(@"a\a.vcxproj", false, default, null, null, It.Is<int[]>(k => k.Single() == (int)FileReferenceInfoType.Source)))
            .Returns(Refs(@"a\a.cpp", @"a\a.h"));
        idx.Setup(i => i.GetFileReferencesAsync(@"b\b.vcxproj", false, default, null, null, It.Is<int[]>(k => k.Single() == (int)FileReferenceInfoType.Source)))
            .Returns(Refs(@"b\b.cpp"));
        var ws = new Mock<IWorkspace>();
        ws.Setup(w => w.GetService(typeof(IIndexWorkspaceService))).Returns(idx.Object);
        ws.Setup(w => w.Location).Returns(@"C:\ws");
        // Rooting is plain concatenation, so a\a.cpp becomes C:\ws\a\a.cpp.
        ws.Setup(w => w.MakeRooted(It.IsAny<string>())).Returns((string p) => @"C:\ws\" + p);
        // B's context path differs from the rooted C:\ws\b\b.vcxproj only in case, yet b is still
        // matched, while c matches no project.
        var grouped = new[] { Context(@"C:\WS\B\B.vcxproj"), Context(@"C:\ws\c\c.vcxproj") }
            .GroupBy(c => new Lazy<IFileContextProvider, IFileContextProviderMetadata>(() => null, null)).ToList();
        ws.Setup(w => w.GetFileContextsAsync(@"C:\ws", string.Empty, It.Is<IEnumerable<Guid>>(g => g.Single() == NativeProjectContext.ContextTypeGuid), default))
            .ReturnsAsync(grouped);

        SolutionSource ss = await Compose(ws.Object).GetSolutionProjectsAsync(7, "x.sln", true);

        Assert.Equal(7, ss._requestId);
        Assert.Equal("x.sln", ss._solutionFilePath);
        // The repeated a\a.vcxproj appears once, and the projects keep the order in which the
        // solution query listed them.
        Assert.Equal(new[] { @"C:\ws\a\a.vcxproj", @"C:\ws\b\b.vcxproj" }, ss._projectSource.Select(p => p._projectFilePath));
        Assert.Equal(new[] { @"C:\ws\a\a.cpp", @"C:\ws\a\a.h" }, ss._projectSource[0]._sourceFilePaths);
        Assert.Equal(new[] { @"C:\ws\b\b.cpp" }, ss._projectSource[1]._sourceFilePaths);
        // No context names project a, so its handle stays zero, while b's matched context gives a
        // nonzero handle.
        Assert.Equal(IntPtr.Zero, ss._projectSource[0]._projectContext);
        Assert.NotEqual(IntPtr.Zero, ss._projectSource[1]._projectContext);
        Assert.Contains("ERROR: failed to find projectContext for project", Va.Log);   // c is in no project

        // Only settled index states reach the native core.
        int before = Va.WorkspaceStates.Count;
        foreach (var s in new[] { IndexWorkspaceState.FileSystem, IndexWorkspaceState.Completed })
        {
            state = s;
            // Each raise announces a State change, and the export reads the value just assigned
            // through the closure.
            await idx.Object.OnPropertyChanged.InvokeAsync(idx.Object, new PropertyChangedEventArgs<IndexWorkspaceProperties>(IndexWorkspaceProperties.State));
        }
        // FileSystem is dropped and only Completed is forwarded, as its int value.
        Assert.Equal(new[] { (int)IndexWorkspaceState.Completed }, Va.WorkspaceStates.Skip(before));
    }

    [Fact]
    public async Task NoWorkspace_LogsAndReturnsRequestIdOnly()
    {
        // With a null CurrentWorkspace the query fails inside the export, and the failure is
        // caught and logged with the GSPA tag.
        SolutionSource ss = await Compose(null).GetSolutionProjectsAsync(9, "x.sln", true);

        Assert.Equal(9, ss._requestId);
        // Only the request id is filled in; the path and the project list stay null.
        Assert.Null(ss._solutionFilePath);
        Assert.Null(ss._projectSource);
        Assert.Contains(Va.Log, l => l.StartsWith("ERROR: VaMefSW Exception Caught (GSPA):"));
    }
}
