/*
 * Starts the snippet editor on its own: the main window over the Autotext folder in the user's
 * application data, shown modally.
 */
using System;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace VASnippetEditor
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            new MainWindow().ShowDialog();
        }
    }
}
