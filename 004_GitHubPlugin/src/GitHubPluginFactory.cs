/*
 * Exposes a display name and builds one GitHubPlugin for each link id passed to CreatePlugin.
 */
using System;
using System.Web.Script.Serialization;
using DradaVia.SourceLinks;
using System.Diagnostics.CodeAnalysis;
using System.Web;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;
using System.Runtime.InteropServices;

namespace GitHubPlugin
{
    /// <summary>
    /// The fixed GUID is the class's COM identity.
    /// </summary>
    [Guid("4b3c44a7-d42b-39c2-b66c-6a1a5d4f5be8")]
    class GitHubPluginFactory : IPluginFactory, IDisposable
    {
        public string Name
        {
            get { return "GitHub (Sample Vendor)"; }
        }

        public IPlugin CreatePlugin(Guid linkId)
        {
            return new GitHubPlugin(linkId);
        }

        /// <summary>
        /// The factory holds no resources, so disposal does nothing.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
