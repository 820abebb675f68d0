/*
 * Starts the snippet editor on its own: the main window over the Autotext folder in the user's
 * application data, shown modally. `VASnippetEditor.exe [private Autotext folder [shared Autotext folder]]`
 * opens the given folders instead.
 */
using System;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace VASnippetEditor
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            EditorParams load_params = null;
            if (args.Length > 0)
            {
                load_params = new EditorParams() { mAutotextFileDirectory = args[0] };
                if (args.Length > 1)
                    load_params.mSharedAutotextFileDirectory = args[1];
            }
            new MainWindow(load_params).ShowDialog();
        }
    }
}
