// Stand-in for VaManagedService, the managed face of the product's native core (not part of this project).
// It keeps what it receives, where the core would write its log and act on workspace index states.
using System.Collections.Generic;

namespace DradaVia.VisualAssist.Interop
{
    public class VaManagedService
    {
        private static readonly VaManagedService _instance = new VaManagedService();

        public readonly List<string> Log = new List<string>();
        public readonly List<int> WorkspaceStates = new List<int>();

        public static VaManagedService Get() => _instance;

        public void WriteToLog(string text)
        {
            lock (Log)
                Log.Add(text);
        }

        public void OnWorkspacePropertyChanged(int state)
        {
            lock (WorkspaceStates)
                WorkspaceStates.Add(state);
        }
    }
}
