/*
 * Declares a named, disposable factory that creates one plugin for a link Guid.
 */
using System;
using System.Runtime.InteropServices;

namespace DradaVia.SourceLinks
{
    [Guid("3DE78840-7537-458B-BD90-FCEE8C35164E")]
    public interface IPluginFactory : IDisposable
    {
        string Name { get; }
        IPlugin CreatePlugin(Guid linkId);
    }
}
