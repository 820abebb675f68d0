/*
 * Declares an Init step taking a service provider, completion session and base set, returning a
 * bool.
 */
using Microsoft.VisualStudio.Language.Intellisense;
using System;

namespace DradaVia.VisualAssist.WTCompletion
{
    public interface IVaProxyCompletionSet
    {
        bool Init(IServiceProvider serviceProvider, ICompletionSession completionSession, CompletionSet baseSet);
    }
}
