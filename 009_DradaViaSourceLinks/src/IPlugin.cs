/*
 * Declares a disposable, Guid-tagged plugin contract: flags, tooltip and URL text, two actions per
 * MarkerContext, a regex override and a configure call.
 */
using System;
using System.Runtime.InteropServices;

namespace DradaVia.SourceLinks
{
    [Guid("33EC565D-24F4-4C25-9052-575A254FAC83")]
    public interface IPlugin : IDisposable
    {
        PluginFlags Flags { get; }

        string GetTooltip(MarkerContext ctx);
        string GetUrl(MarkerContext ctx);
        void Execute(MarkerContext ctx);
        void ContextExecute(MarkerContext ctx);
        string GetRegex();
        void Configure();
    }
}
