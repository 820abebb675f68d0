namespace DradaVia.VaDebuggerTools {
    using System.Resources;

    /// <summary>
    /// The strings of Resources.resx (what a resx code generator writes, in short).
    /// </summary>
    internal class Resources {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager {
            get {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("DradaVia.VaDebuggerTools.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static string CanNotCreateWindow { get { return ResourceManager.GetString("CanNotCreateWindow"); } }
        internal static string SymbolsExplorerTitle { get { return ResourceManager.GetString("SymbolsExplorerTitle"); } }
        internal static string ToolWindowTitle { get { return ResourceManager.GetString("ToolWindowTitle"); } }
    }
}
