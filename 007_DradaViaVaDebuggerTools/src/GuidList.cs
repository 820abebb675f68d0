/*
 * Holds the package, command set and tool window identifiers as strings, and parses the command
 * set one into a Guid.
 */
using System;

namespace DradaVia.VaDebuggerTools
{
    static class GuidList
    {
        public const string guidDebuggerToolsPkgString = "66d044cf-265f-4beb-a428-3d37a0835dd5";
        public const string guidDebuggerToolsCmdSetString = "15f86b7b-edd9-4018-af0f-4c9e2cd152ce";
        /// <summary>
        /// Same value as the Guid attribute on VaStepFilterToolWindow.
        /// </summary>
        public const string guidToolWindowPersistanceString = "4193beee-0a23-4619-bf2f-6d609ceacc01";

        public static readonly Guid guidDebugToolsCmdSet = new Guid(guidDebuggerToolsCmdSetString);
    };
}
