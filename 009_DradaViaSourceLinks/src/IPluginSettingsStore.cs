/*
 * Declares a disposable string-to-string dictionary whose lookups can fall back to a default,
 * optionally converted to a type.
 */
using System;
using System.Collections.Generic;

namespace DradaVia.SourceLinks
{
    public interface IPluginSettingsStore : IDictionary<string, string>, IDisposable
    {
        string GetValueOrDefault(string key, string defaultValue);
        T GetValueOrDefaultAs<T>(string key, T defaultValue) where T : IConvertible;
    }
}
