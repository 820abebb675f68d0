/*
 * Round-trips plugin settings through PluginUtils. A store opened for a plugin type and link id is
 * written and disposed, then reopened to read the values back. DeleteSettingsStore leaves a
 * reopened store empty.
 */
using System;
using System.Runtime.InteropServices;
using DradaVia.SourceLinks;
using Xunit;

namespace Tests.SourceLinks
{
    public class SettingsStoreTests
    {
        [Guid("0B7E4A52-3C1F-4E7B-9A0D-6E2F51C8D901")]
        class StorePlugin : IPlugin
        {
            public PluginFlags Flags => PluginFlags.None;
            public string GetTooltip(MarkerContext ctx) => null;
            public string GetUrl(MarkerContext ctx) => null;
            public void Execute(MarkerContext ctx) { }
            public void ContextExecute(MarkerContext ctx) { }
            public string GetRegex() => null;
            public void Configure() { }
            public void Dispose() { }
        }

        [Fact]
        public void SettingsWrittenByOneStoreAreReadBackByANewOne_AndDeleteRemovesThem()
        {
            var linkId = Guid.NewGuid();
            using (var store = PluginUtils.GetSettingsStore<StorePlugin>(linkId))
            {
                // The key and value contain _xNNNN_ sequences, and the reads below show they come
                // back verbatim, not decoded.
                store["a_x0041__x0042_"] = "v_x0043__x0044_";
                store["count"] = "42";
            }
            // The values can only be seen here if they outlived the disposal of the first store.
            using (var store = PluginUtils.GetSettingsStore<StorePlugin>(linkId))
            {
                Assert.Equal("v_x0043__x0044_", store["a_x0041__x0042_"]);
                // The type parameter is inferred from the default 0, so the stored "42" comes back
                // as an int.
                Assert.Equal(42, store.GetValueOrDefaultAs("count", 0));
                Assert.Equal("none", store.GetValueOrDefault("missing", "none"));
            }
            PluginUtils.DeleteSettingsStore(linkId);
            using (var store = PluginUtils.GetSettingsStore<StorePlugin>(linkId))
                Assert.Empty(store);
            // A second delete follows the reopen so that no store is left behind for this random
            // link id.
            PluginUtils.DeleteSettingsStore(linkId);
        }
    }
}
