using System;

namespace DradaVia.SourceLinks
{
    [Flags]
    public enum PluginFlags
    {
        None = 0,
        OverrideExecute = 1 << 0, // Override the link's default execute action to open a URL in a web browser.
        OverrideUrl = 1 << 1, // Override the URL so links render with a hyperlink style (underline) and an Alt+Click or Ctrl+Alt+Click will navigate to the URL.
        Configurable = 1 << 2, // Allow the link to be configured via the Source Links options page.
        DisableQuickInfoMerging = 1 << 3, // Do not merge the link tooltip with existing Quick Info tooltips.
        DisableTooltipTheming = 1 << 4, // Do not modify the format of the tooltip to match VA style, only change content.
        GetTooltipInUIThread = 1 << 5, // Always call into plugin on UI thread when possible.
        OverrideRegex = 1 << 6, // Override the link's Regex pattern with one returned by the plugin.
        OverrideContextExecute = 1 << 7, // Override the link's default context menu and use OnContextExecute.
    }
}
