/*
 * Connects Visual Studio's debugger to the native IVaDebuggerToolService so that chosen C and C++
 * functions are stepped over, and opens four tool windows from menu commands. Debugger mode
 * changes and debug engine events call TrySkipAdd, which reads the top native stack frame and
 * queues a merge into the shared history and skip lists (the static FuncDesc.list and
 * SkipEntry.list, seen through config). Every skip change goes through update_skips, which refreshes
 * the views, saves the rules and resends them through activateStepFilter. Rules are stored as XML:
 * global rules and default-rule states in one per-user file, local rules in a per-solution file,
 * and view settings in a third file. solution_config_file_loading must run before a save, because
 * it is what sets the per-solution target path.
 */
using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Debugger.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Xml;
using VaManagedComLib;
using VaWPFTheming;
using DradaVia.VaDebuggerTools.SpotTheSymbol;
using DradaVia.VaDebuggerTools.SpotTheSymbol.Controls;
using DradaVia.VaDebuggerTools.SymbolsExplorer;

namespace DradaVia.VaDebuggerTools
{
    /// <summary>
    /// This is the class that implements the package exposed by this assembly.
    ///
    /// The minimum requirement for a class to be considered a valid package for Visual Studio
    /// is to implement the IVsPackage interface and register itself with the shell.
    /// This package uses the helper classes defined inside the Managed Package Framework (MPF)
    /// to do it: it derives from the Package class that provides the implementation of the 
    /// IVsPackage interface and uses the registration attributes defined in the framework to
    /// register itself and its components with the shell.
    /// </summary>
    // The PackageRegistration attribute tells the registration utility (regpkg.exe) that this class needs
    // to be registered as package.
    [PackageRegistration(UseManagedResourcesOnly = true)]
    // A Guid attribute is required
    [Guid("66d044cf-265f-4beb-a428-3d37a0835dd5")]
    // This attribute is needed to let the shell know that this package exposes some menus.
    [ProvideMenuResource("Menus.ctmenu", 1)]
    // This attribute registers the step filter tool window
    [ProvideToolWindowAttribute(typeof(VaStepFilterToolWindow), Style = VsDockStyle.Tabbed, Orientation = ToolWindowOrientation.Bottom,
        Transient = false, Window = "{0504FF91-9D61-11D0-A794-00A0C9110051}")]
    // This attribute registers the tool window for Debug Text analysis
    [ProvideToolWindow(typeof(DebugTextAnalysisToolWindow), Style = VsDockStyle.Float, Transient = false)]
    [ProvideAutoLoad("{ADFC4E64-0397-11D1-9F4E-00A0C911004F}")]
    // This attribute registers the tool window for Symbol Explorer analysis
    [ProvideToolWindow(typeof(SymbolsExplorerToolWindow), Style = VsDockStyle.Float, Transient = false)]
    // This attribute registers the tool window for Spot The Symbol
    [ProvideToolWindowAttribute(typeof(STSToolWindow), Style = VsDockStyle.Tabbed, Orientation = ToolWindowOrientation.Bottom,
        Transient = false, Window = "{0504FF91-9D61-11D0-A794-00A0C9110051}")]
    [ProvideAutoLoad("{D2567162-F94F-4091-8798-A096E61B8B50}")]
    [ProvideAutoLoad("{ADFC4E65-0397-11D1-9F4E-00A0C911004F}")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Project wide classes")]
    internal sealed partial class VaDebuggerToolsPackage : Package
    {
        #region constant data

        private const bool stepout_stoppage_fix = false;
        private const bool individual_files = true;
        private const bool clear_if_not_all = true;
        private const bool save_and_restore_layout_data = true;
        private const bool debugger_detaches = true;
        private const bool debugger_ends = true;

        private const bool console = false;
        private const bool density_test = false;

        /// <summary>
        /// Extension for the per-solution file under the SolutionConfigs folder. The shared, user
        /// and solution-side paths in solution_config_file_loading spell ".vadbg" out instead of
        /// using this constant, so they must be changed as well if it changes.
        /// </summary>
        private const string solution_config_suffix = "vadbg";

        /// <summary>
        /// File name joined to global_config_folder by global_config_file. It holds global skip
        /// rules together with the whole defaults_list, so the enabled state of each default rule
        /// is stored here.
        /// </summary>
        private const string vapkg2_global_config_file = "global.vadbg";
        private const string vapkg2_config_file = "config.vadbg";

        /// <summary>
        /// Only the setter of solution_config_file_storing writes this field, and only
        /// solution_config_file_loading calls that setter. Until a load has run it is null, so
        /// configdata.save cannot resolve a per-solution target, and the exception this raises
        /// inside save's try is swallowed.
        /// </summary>
        private string solution_config_file_storing_DO_NOT_USE;  // don't lazy load; always set when solution_config_file called!

        #endregion constant data

        #region interfaces

        /// <summary>
        /// Cached COM service. get_va creates it on first use, and Dispose releases it with
        /// Marshal.ReleaseComObject. It stays null while the native DLL or its export cannot be
        /// reached.
        /// </summary>
        internal IVaDebuggerToolService va;
        /// <summary>
        /// Major Visual Studio version. The disabled getter parses it once from DTE.Version and
        /// uses it to build the registry key it reads. Zero means it has not been read yet.
        /// </summary>
        private static int _vsver = 0;
        private IVsSolution2 solution_manager;
        /// <summary>
        /// Nonzero while solution events are advised. Dispose unadvises with it and then resets it
        /// to zero, so the unadvise call is never made twice.
        /// </summary>
        private uint solution_listen_cookie;
        private IVsDebugger serviceDebugger;
        /// <summary>
        /// Nonzero while IVsDebuggerEvents is advised. Dispose clears it after
        /// UnadviseDebuggerEvents in the same way as solution_listen_cookie.
        /// </summary>
        private uint debuggercookie;
        private DTE dte;
        private Events events;
        private SolutionEventsListener solution_events;
        private DebuggerEventsListener debugger_events;
        /// <summary>
        /// Holds the one program, process and thread triple that on_debugger_detach keeps alive.
        /// Its COM references are released when a different triple arrives, when Dispose is called
        /// on it, or by its finalizer.
        /// </summary>
        internal OnDebuggerTerminationData DEW_last;
        private DebugEventCallback DE_callback;

        /// <summary>
        /// Command that opens the step filter window. get_va enables it once the native service has
        /// loaded.
        /// </summary>
        private MenuCommand stepFilterCommand;
        /// <summary>
        /// Command that opens the Spot The Symbol window. It is enabled in break mode and disabled
        /// in run and design mode by DebuggerEventsListener.OnModeChange, unless STSControl.me
        /// exists.
        /// </summary>
        internal MenuCommand spotTheSymbolCommand;

        /// <summary>
        /// P/Invoke to the factory exported by VAX.interop.dll, which returns the service as a COM
        /// interface. If the DLL or the export is missing, the call throws. get_va catches that and
        /// returns null, and it tries again on the next call.
        /// </summary>
        [DllImport("VAX.interop.dll", EntryPoint = "VaDebuggerToolService")]
        [return: MarshalAs(UnmanagedType.Interface)]
        public static extern IVaDebuggerToolService VaDebuggerToolService();

        #endregion interfaces

        #region events

        /// <summary>
        /// Staleness limit for recorded step commands. When a step completes, the latest command in
        /// last_event is used only if it is younger than 30 seconds; otherwise the history entry is
        /// labelled "unknown".
        /// </summary>
        private readonly TimeSpan late_add_time = new TimeSpan(/*hr*/ 0, /*m*/ 0, /*s*/ 30);

        #endregion events

        #region order_of_operations

        /// <summary>
        /// Cleanup actions that Dispose runs in list order and then clears. Each action runs only
        /// once, even if Dispose is called again.
        /// </summary>
        private List<Action> order_of_operations = new List<Action>();

        #endregion order_of_operations

        // storage for last step action
        private readonly SortedDictionary<DateTime, StepAction> last_event = new SortedDictionary<DateTime, StepAction>();

        /////////////////////////////////////////////////////////////////////////////
        // Properties

        public readonly configdata config = new configdata();
        /// <summary>
        /// Display text written to FuncDesc.last_action. LOCKED_TrySkipAdd looks up
        /// actions[reason], so every StepAction value needs an entry. A missing key would throw
        /// KeyNotFoundException, and TrySkipAdd would turn that into a false return.
        /// </summary>
        private readonly Dictionary<StepAction, string> actions = new Dictionary<StepAction, string>
        {
            { StepAction.step_into, "step into" },
            { StepAction.step_over, "step over" },
            { StepAction.step_out, "step out" },
            { StepAction.run_to_cursor, "run to cursor" },
            { StepAction.breakpoint, "breakpoint" },
            { StepAction.exception_thrown, "exception (thrown)" },
            { StepAction.exception_not_handled, "exception (not handled)" },
            { StepAction.break_next_line, "user break" },
            { StepAction.context_switch, "context switch" },
            { StepAction.unknown, "unknown" }
        };

        /// <summary>
        /// Nothing is set up here. Services are not yet available, so command and window setup
        /// waits for Initialize.
        /// </summary>
        public VaDebuggerToolsPackage()
        {
        }

        #region Step Filter TrySkipAdd

        /// <summary>
        /// Plain record for one built-in rule. SkipEntry.from_default turns each record into a
        /// SkipEntry whose regex is filter, instead of a regex built from the function name.
        /// </summary>
        internal class default_skip
        {
            public string name;
            public string filter;
            public bool enabled;
            public string language;
        };

        /// <summary>
        /// Built-in rules. Each filter is already a regular expression and is sent to the service
        /// unchanged. For example, "std::basic_string&lt;.*?&gt;::.*" matches a member of any
        /// basic_string instantiation. All ten records are enabled, which is why the global file is
        /// never empty when save runs.
        /// </summary>
        static readonly List<default_skip> default_skips = new List<default_skip>()
        {
            new default_skip() { name = "ATL concatenation", filter = @"ATL::operator\+", enabled = true, language = "C++" },
            new default_skip() { name = "ATL::CComBSTR methods", filter = @"ATL::CComBSTR::.*", enabled = true, language = "C++" },
            new default_skip() { name = "ATL::CComPtr methods", filter = @"ATL::CComPtr(Base)?<.*?>::.*", enabled = true, language = "C++" },
            new default_skip() { name = "ATL::CString methods", filter = @"ATL::(CStringT|CSimpleStringT)<.*?>::.*", enabled = true, language = "C++" },
            new default_skip() { name = "operators new and delete", filter = @"([a-zA-Z0-9_]+::)*operator (new|delete)(\[\])?", enabled = true, language = "C++" },
            new default_skip() { name = "std begin/end", filter = @"std::.*<.*>::((c|r|cr)?begin|(c|r|cr)?end)", enabled = true, language = "C++" },
            new default_skip() { name = "std operator[]", filter = @"std::.*<.*>::operator\[\]", enabled = true, language = "C++" },
            new default_skip() { name = "std smart pointer methods", filter = @"std::(tr1::)?(shared_ptr|unique_ptr|_Ptr_base)<.*?>::.*", enabled = true, language = "C++" },
            new default_skip() { name = "std::string methods", filter = @"std::basic_string<.*?>::.*", enabled = true, language = "C++" },
            new default_skip() { name = "std::string concatenation", filter = @"(std::operator\+<(char|wchar_t),std::char_traits<(char|wchar_t)>,std::allocator<(char|wchar_t)> ?>)", enabled = true, language = "C++" },
        };

        #endregion Step Filter TrySkipAdd

        #region Step Filter GiveOrderToDebugger

        private string solution_config_file_loading
        {
            get
            {
                try
                {
                    string name;
                    string filename;
                    string dir;
                    solution_manager.GetSolutionInfo(out dir, out filename, out name);

                    // Roaming is assumed when the service is unavailable. get_va(false) loads the
                    // service without calling on_va_loaded, and the following get_va(true) just
                    // returns the cached instance. As a result, this getter never starts
                    // check_solution_loaded, which itself ends up reading this property.
                    bool va_roaming = true;
                    if (get_va(false) != null)
                    {
                        va_roaming = get_va(true).RoamingSolutionConfig() == 1;
                    }

                    // When GetSolutionInfo or a directory operation throws, ret stays unused and
                    // the catch returns an empty string. load treats an empty path as "no file".
                    string ret = "";
                    if (va_roaming || filename == null || filename.Length==0)
                    {
                        string data_dir = global_config_folder + "\\SolutionConfigs\\";
                        if (!Directory.Exists(data_dir))
                            Directory.CreateDirectory(data_dir);
                        if (filename == null || filename.Length == 0)
                            filename = "NoSolution";
                        ret = data_dir + Path.GetFileNameWithoutExtension(filename) + "." + solution_config_suffix;
                        solution_config_file_storing = ret;
                    }
                    else
                    {
                        // The user file and the solution-side file are only read, never written.
                        // Saves always go either to this shared path or to the SolutionConfigs
                        // path.
                        var shared_file = Path.GetDirectoryName(filename) + "\\.va\\shared\\" + Path.GetFileNameWithoutExtension(filename) + ".vadbg";
                        if (File.Exists(shared_file))
                        {
                            ret = shared_file;
                            solution_config_file_storing = ret;
                        }
                        else
                        {
                            var user_file = Path.GetDirectoryName(filename) + "\\.va\\user\\" + Path.GetFileNameWithoutExtension(filename) + ".vadbg";
                            if (File.Exists(user_file))
                            {
                                ret = user_file;
                                solution_config_file_storing = ret;
                            }
                            else
                            {
                                // A file found beside the solution is loaded, but storing points
                                // to shared_file. The first save after this load therefore moves
                                // the rules into the hidden .va folder, and the file beside the
                                // solution is left unchanged.
                                var solution_file = Path.ChangeExtension(filename, "vadbg");
                                if (File.Exists(solution_file))
                                {
                                    ret = solution_file;
                                    solution_config_file_storing = shared_file;
                                }
                                else
                                {
                                    ret = shared_file;
                                    solution_config_file_storing = ret;
                                }
                            }
                        }
                    }
                    return ret;
                }
                catch (Exception)
                {
                    // This does not update solution_config_file_storing, so after a failure save
                    // keeps writing to whatever path an earlier load chose.
                    return "";
                }
            }
        }
        private string solution_config_file_storing
        {
            get
            {
                return solution_config_file_storing_DO_NOT_USE;
            }
            set
            {
                solution_config_file_storing_DO_NOT_USE = value;
            }
        }

        /// <summary>
        /// Resolves the per-user data root on every call. It tries UserRoamingDataDir, then
        /// UserDataDir, in a per-user registry key; if neither holds a non-empty string, it falls
        /// back to a folder under ApplicationData. Registry.GetValue returns null when the key is
        /// missing, and "as string" also gives null for values that are not strings, so both cases
        /// fall through to the next choice.
        /// </summary>
        internal string global_config_folder
        {
            get
            {
                string path = "";
                var data_dir = Registry.GetValue(@"HKEY_CURRENT_USER\Software\TelvoVan", @"UserRoamingDataDir", "") as string;
                if (!String.IsNullOrEmpty(data_dir))
                {
                    path = data_dir;
                }
                else
                {
                    data_dir = Registry.GetValue(@"HKEY_CURRENT_USER\Software\TelvoVan", @"UserDataDir", "") as string;
                    if (!String.IsNullOrEmpty(data_dir))
                    {
                        path = data_dir;
                    }
                    else
                    {
                        path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "VisualAssist");
                    }
                }

                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                // The DebuggerTools subfolder is created if needed before the path is returned, so
                // callers can write files into it directly.
                path = Path.Combine(path, "DebuggerTools");
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                return path;
            }
        }
        private string global_config_file
        {
            get
            {
                return Path.Combine(global_config_folder, vapkg2_global_config_file);
            }
        }
        private string config_file
        {
            get
            {
                return Path.Combine(global_config_folder, vapkg2_config_file);
            }
        }

        /// <summary>
        /// Static, so every package instance sees the value parsed by the first read of disabled.
        /// </summary>
        static public int vsver
        {
            get
            {
                return _vsver;
            }
            private set
            {
                _vsver = value;
            }
        }

        /// <summary>
        /// True when the step filter is switched off. If the service is present, it decides the
        /// answer. Otherwise the first byte of the binary registry value EnableDebuggerStepFilter,
        /// under the version-specific key, must be 1 for the filter to count as enabled. Any
        /// exception, including a null result from a missing key, makes the filter count as
        /// enabled.
        /// </summary>
        public bool disabled
        {
            get
            {
                try
                {
                    if (vsver == 0)
                    {
                        // The major version is the text before the first dot. For example, a
                        // DTE.Version of "10.0" gives 10, and the registry key then ends in
                        // "VANet10".
                        vsver = int.Parse((GetGlobalService(typeof(SDTE)) as DTE).Version.Split('.')[0]);
                    }

                    if (get_va(true) != null) return (get_va(true).StepFilterIsEnabled() == 0);
                    string vsregname = @"HKEY_CURRENT_USER\Software\TelvoVan\Visual Assist X\VANet" + vsver;
                    byte[] ba = { 1 };
                    // The default array {1} is returned when the value name is missing, so a
                    // missing value means enabled. Only the first byte is compared.
                    string sval = ((byte[])Registry.GetValue(vsregname, "EnableDebuggerStepFilter", ba))[0].ToString();
                    return (sval != @"1");
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        #endregion Step Filter GiveOrderToDebugger

        /// <summary>
        /// Static handle read by the nested listeners, SkipEntry's view properties and
        /// configdata.save and load. Those readers dereference it without checking, so they need it
        /// to be non-null. Dispose sets it back to null first.
        /// </summary>
        public static VaDebuggerToolsPackage me
        {
            get;
            private set;
        }

        /// <summary>
        /// Tears down in reverse dependency order. It clears the static handle and the menu
        /// commands, runs the queued cleanup actions, unadvises the debugger callback and events,
        /// unadvises solution events, and finally releases the COM service. base.Dispose runs last.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            me = null;

            #region release interfaces

            stepFilterCommand = null;
            spotTheSymbolCommand = null;

            // Actions run before any service is unadvised, so they can still use serviceDebugger,
            // solution_manager and va.
            foreach (var action in order_of_operations)
                action();
            order_of_operations.Clear();

            events = null;
            dte = null;

            if (serviceDebugger != null)
            {
                // The callback is unadvised whenever the debugger service exists, even when
                // debuggercookie is zero, because the callback registration does not use the
                // cookie.
                serviceDebugger.UnadviseDebugEventCallback(DE_callback);

                if (debuggercookie != 0)
                {
                    serviceDebugger.UnadviseDebuggerEvents(debuggercookie);
                    debuggercookie = 0;
                }
                serviceDebugger = null;
            }

            if (solution_manager != null)
            {
                if (solution_listen_cookie != 0)
                {
                    solution_manager.UnadviseSolutionEvents(solution_listen_cookie);
                    solution_listen_cookie = 0;
                }
                solution_manager = null;
            }

            // ReleaseComObject can throw when va is not a COM wrapper. In that case the failure is
            // ignored and va keeps its value.
            if (va != null)
            {
                try
                {
                    Marshal.ReleaseComObject(va);
                    va = null;
                }
                catch
                {
                }
            }

            #endregion release interfaces

            base.Dispose(disposing);
        }

        /// <summary>
        /// Looks up the window with create set to false, so it returns null until the window has
        /// been created once. Many callers rely on that null to run their work synchronously
        /// through invoke.
        /// </summary>
        private VaStepFilterToolWindow stepFilterToolWindow
        {
            get
            {
                return FindToolWindow(typeof(VaStepFilterToolWindow), 0, false) as VaStepFilterToolWindow;
            }
        }

        private VaStepFilterControl stepFilterControl
        {
            get
            {
                if (stepFilterToolWindow == null)
                    return null;
                return stepFilterToolWindow.Content as VaStepFilterControl;
            }
        }

        /// <summary>
        /// Posts code to the dispatcher of dispatch with BeginInvoke at Normal priority, so it runs
        /// later on that object's thread. When dispatch is null and a flag is given, true runs code
        /// immediately on the calling thread and false drops it. Callers that pass no flag need a
        /// non-null dispatch.
        /// </summary>
        private static void invoke(System.Windows.Threading.DispatcherObject dispatch, ThreadStart code, bool? run_sync_on_this_thread = null)
        {
            if (dispatch == null && run_sync_on_this_thread.HasValue)
            {
                if (run_sync_on_this_thread.Value) code();
                return; // don't crash if we've got bad inputs
            }

            dispatch.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, code);
        }

        #region events

        /// <summary>
        /// Set by check_solution_loaded and SolutionEventsListener and forwarded to the control. It
        /// affects SkipEntry.is_global_skip_enabled only through the control's own
        /// is_solution_loaded.
        /// </summary>
        public bool solution_loaded
        {
            get;
            internal set;
        }

        /// <summary>
        /// Takes ownership of the three COM references passed with a debug event when STSControl.me
        /// is absent. The first complete triple is kept in DEW_last. Later events with the same
        /// objects keep it as it is. A triple that differs in any one object disposes the saved one
        /// and keeps the new one. Arguments that are not kept are released, except those that are
        /// the saved objects.
        /// </summary>
        internal void on_debugger_detach(IDebugProgram2 pProgram, IDebugProcess2 pProcess, IDebugThread2 pThread)
        {
            // find out if we're working on the same process as last time and if so just keep the data
            if (DEW_last != null)
            {
                // These are reference comparisons of the runtime-callable wrappers. If any one of
                // the three differs, the saved triple is released as a whole.
                if (pThread != DEW_last.last_thread || pProcess != DEW_last.last_process || pProgram != DEW_last.last_program)
                {
                    DEW_last.Dispose();
                    DEW_last = null;
                }
            }

            // A triple is kept only when all three parts are non-null. A partial triple is
            // released below instead.
            if (DEW_last == null && pProcess != null && pProgram != null && pThread != null)
            {
                DEW_last = new OnDebuggerTerminationData()
                {
                    last_process = pProcess,
                    last_program = pProgram,
                    last_thread = pThread
                };
                return;
            }

            // release com objects if you're not saving them
            if (pThread != null)
            {
                // The saved thread must not be released here. Releasing it would invalidate
                // DEW_last.last_thread while DEW_last still holds it.
                if (DEW_last == null || DEW_last.last_thread != pThread)
                    Marshal.ReleaseComObject(pThread);
            }
            if (pProgram != null)
            {
                if (DEW_last == null || DEW_last.last_program != pProgram)
                    Marshal.ReleaseComObject(pProgram);
            }
            if (pProcess != null)
            {
                if (DEW_last == null || DEW_last.last_process != pProcess)
                    Marshal.ReleaseComObject(pProcess);
            }
        }

        #endregion events

        #region Step Filter function

        /// <summary>
        /// Called from DebuggerEventsListener.OnModeChange with no program or thread, which reads
        /// the DTE stack, and from DebugEventCallback with both, which reads the engine's frame
        /// enumerator. The lock serializes the two sources. Any exception, including one from the
        /// DTE or COM calls, becomes a false return.
        /// </summary>
        private bool TrySkipAdd(
            StepAction reason,
            IDebugProgram2 pProgram = null, IDebugThread2 pThread = null)
        {
            try
            {
                lock (this)
                {
                    return LOCKED_TrySkipAdd(reason, pProgram, pThread);
                }
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Turns filename into a path relative to the solution folder using Utilities.MakeRelative.
        /// When collapse_relative_to_solution is false, a result starting with ".." is rejected. An
        /// empty input, an empty result or any exception (for example, no solution open) returns
        /// filename unchanged.
        /// </summary>
        string try_relative_to_solution(string filename, bool collapse_relative_to_solution = true)
        {
            try
            {
                if (!String.IsNullOrEmpty(filename))
                {
                    var relative = Utilities.MakeRelative(Path.GetDirectoryName(dte.Solution.FullName), filename);

                    if (!String.IsNullOrEmpty(relative))
                    {
                        // Both callers pass true, so any non-empty relative path is accepted,
                        // including one that climbs out of the solution folder.
                        if (collapse_relative_to_solution || !relative.StartsWith(".."))
                            return relative;
                    }
                }
            }catch(Exception)
            {
            }

            return filename;
        }

        /// <summary>
        /// Builds a FuncDesc for the function at the top of the stack and queues it for merging
        /// into history. It returns false without queuing when: the filter is disabled, only
        /// step-into events are wanted and this is not one, there are no frames, the language is
        /// not C or C++, the engine name contains "Managed", or the language GUID is not native. A
        /// true result only means the merge was queued.
        /// </summary>
        bool LOCKED_TrySkipAdd(
            StepAction reason,
            IDebugProgram2 pProgram, IDebugThread2 pThread)
        {
            #region data set

            // hit wraps a fresh SkipEntry, and most setters below write through to that entry. If
            // no existing rule matches this function, that entry becomes the history row's rule
            // object.
            FuncDesc hit = new FuncDesc(new SkipEntry());

            #endregion data set

            // get_va(true) may trigger on_va_loaded the first time it creates the service. That is
            // safe here because the merge below is only queued.
            if (get_va(true) != null && get_va(true).StepFilterIsEnabled() == 0) return false;

            #region Get call stack

            // show_all is the inverse of only_add_step_into_events_button. With the button
            // checked, breakpoints, exceptions, other steps and "unknown" completions are ignored.
            if (!config.show_all && reason != StepAction.step_into)
                return false;

            #region vanilla thread

            // New entries start local and disabled, so recording a function never makes the
            // debugger skip it until the user turns its rule on.
            hit.skip_global = false;
            hit.skip_enabled = false;

            // The DTE path is used for mode changes. It gives real file names, line numbers and
            // depth, which the engine path below has to work out from the function name.
            if (pThread == null) // use regular thread instead of debugger thread
            {
                if (dte.Debugger.CurrentThread.StackFrames == null)
                    return false;
                if (dte.Debugger.CurrentThread.StackFrames.Count <= 0)
                    return false;

                EnvDTE90a.StackFrame2 frame = null;

                #region grab first func in this thread

                try
                {
                    // StackFrames is 1-based, so Item(1) is the top frame. The cast to StackFrame2
                    // supplies FileName and LineNumber. A failed cast is caught, which also
                    // rejects the frame.
                    frame = (EnvDTE90a.StackFrame2)dte.Debugger.CurrentThread.StackFrames.Item(1);

                    // skip stuff we can't translate
                    if (frame.Language != "C++" && frame.Language != "C")
                    {
                        return false;
                    }
                }
                catch (System.Exception)
                {
                    return false;
                }

                #endregion grab first func in this thread

                // DTE frames give a single name, so the full name and the short name start out
                // equal.
                hit.full_func_name = hit.func_name = frame.FunctionName;
                hit.last_action = actions[reason];
                hit.last_time = DateTime.Now;
                hit.language = frame.Language;
                hit.depth = frame.Depth;
                hit.filename = frame.FileName;
                // The relative form is kept only when it differs from the absolute path, compared
                // case-insensitively. When MakeRelative could not shorten the path, filename_rel
                // is null and is_relative_filename stays false.
                hit.filename_rel = try_relative_to_solution(hit.filename, true);
                if (hit.filename_rel != null && String.Compare(hit.filename, hit.filename_rel, true) == 0)
                    hit.filename_rel = null;
                hit.line_number = (uint)frame.LineNumber;
                hit.module = frame.Module;
                hit.stale_code = false;
                hit.has_debug_info = true;
                hit.description = @"desc";
            }
            #endregion vanilla thread

            #region debugger thread

            else
            {
                IEnumDebugFrameInfo2 dfi;
                // Asks the thread for frame details: function name, return type, arguments,
                // language, module, debug-info and stale-code flags, line and offset in the name,
                // and the frame object itself. The radix argument is 0. Any failing HRESULT ends
                // processing with false.
                int ret = pThread.EnumFrameInfo(
                   (enum_FRAMEINFO_FLAGS.FIF_FUNCNAME |
                    enum_FRAMEINFO_FLAGS.FIF_RETURNTYPE |
                    enum_FRAMEINFO_FLAGS.FIF_ARGS |
                    enum_FRAMEINFO_FLAGS.FIF_LANGUAGE |
                    enum_FRAMEINFO_FLAGS.FIF_MODULE |
                    enum_FRAMEINFO_FLAGS.FIF_FRAME |
                    enum_FRAMEINFO_FLAGS.FIF_DEBUGINFO |
                    enum_FRAMEINFO_FLAGS.FIF_STALECODE |
                    enum_FRAMEINFO_FLAGS.FIF_FUNCNAME_LINES |
                    enum_FRAMEINFO_FLAGS.FIF_FUNCNAME_OFFSET), 0, out dfi);

                if (ret != VSConstants.S_OK)
                {
                    return false;
                }

                // Reset followed by Skip(0) leaves the enumerator at the top frame. Next(1) must
                // then return exactly one frame.
                dfi.Reset();
                if (dfi.Skip(0) != VSConstants.S_OK)
                {
                    return false;
                }

                var frameInfos = new FRAMEINFO[1];
                uint pceltFetched = 0;
                ret = dfi.Next(1, frameInfos, ref pceltFetched);
                if (ret != VSConstants.S_OK || 1 != pceltFetched )
                {
                    return false;
                }
                var fi = frameInfos[0];

                // skip languages we can't translate
                if (String.Compare(fi.m_bstrLanguage, "C++", true) != 0 && String.Compare(fi.m_bstrLanguage, "C", true) != 0)
                {
                    // The language check is case-insensitive, so "c++" and "c" also pass.
                    return false;
                }

                // pProgram is optional. When it is null, or GetEngineInfo fails, the engine check
                // is skipped and only the language checks apply.
                if (pProgram != null)
                {
                    string engineName;
                    Guid engineGuid;
                    int hr = pProgram.GetEngineInfo(out engineName, out engineGuid);
                    if (VSConstants.S_OK == hr)
                    {
                        // IndexOf uses a case-sensitive, culture-aware comparison, so only engine
                        // names containing "Managed" with that capitalization are rejected.
                        if (-1 != engineName.IndexOf("Managed"))
                        {
                            return false;
                        }
                    }
                }

                // For mixed mode debug sessions just take the native frames
                String pbstrLanguage = "";
                Guid language = Guid.Empty;
                // In mixed-mode sessions, the frame's language GUID must be one of the two native
                // constants. If GetLanguageInfo fails, the frame is accepted. The same check is
                // repeated on the document context below.
                if (fi.m_pFrame.GetLanguageInfo(ref pbstrLanguage, ref language) == VSConstants.S_OK)
                {
                    if (language != native && language != native_v2)
                    {
                        return false;
                    }
                }

                hit.full_func_name = hit.func_name = fi.m_bstrFuncName;
                hit.last_action = actions[reason];
                hit.last_time = DateTime.Now;
                hit.language = fi.m_bstrLanguage;
                // Starting values for the engine path. "-" is shown as the file when no document
                // context is available, and the line stays 0 unless it can be read from the
                // function name below.
                hit.depth = 0;
                hit.filename = "-";
                hit.filename_rel = "";
                hit.line_number = 0;
                hit.stale_code = fi.m_fStaleCode != 0;
                hit.has_debug_info = fi.m_fHasDebugInfo != 0;
                hit.module = fi.m_bstrModule;

                // fetch the file name
                if (fi.m_pFrame != null)
                {
                    // Failures while reading the document context are swallowed, so the frame is
                    // still recorded, with file "-".
                    try
                    {
                        IDebugDocumentContext2 pCxt;
                        int ret2 = fi.m_pFrame.GetDocumentContext(out pCxt);
                        if (ret2 == VSConstants.S_OK)
                        {
                            if (pCxt.GetLanguageInfo(ref pbstrLanguage, ref language) == VSConstants.S_OK)
                            {
                                if (language != native_v2 && language != native)
                                {
                                    return false;
                                }
                            }

                            string pbstrName;
                            // GN_FILENAME asks for the document's full file name. A null name
                            // leaves the "-" placeholder and the empty relative path in place.
                            pCxt.GetName(enum_GETNAME_TYPE.GN_FILENAME, out pbstrName);
                            if (pbstrName != null)
                            {
                                hit.filename = pbstrName;
                                hit.filename_rel = try_relative_to_solution(hit.filename, true);
                                if (hit.filename_rel != null && String.Compare(hit.filename, hit.filename_rel, true) == 0)
                                    hit.filename_rel = null;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }

                // try to tease out line number from the end of the function name: e.g. "somefunc Line 123"

                int where = 3;
                var name_parts = fi.m_bstrFuncName.Split(new[] {" "}, StringSplitOptions.RemoveEmptyEntries);
                if(name_parts.Length != 3)
                {
                    name_parts = fi.m_bstrFuncName.Split(new[] { " Line " }, StringSplitOptions.RemoveEmptyEntries);
                    where = 2;
                }
                if(name_parts.Length >= 1)
                {
                    hit.func_name = name_parts[0];
                    hit.full_func_name = hit.func_name;
                }
                // "where" is the part count that holds the number: 3 for the space split and 2 for
                // the " Line " split. A part that is not a number leaves line_number at 0.
                if (name_parts.Length>= where)
                {
                    try
                    {
                        hit.line_number = uint.Parse(name_parts[where - 1]);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            #endregion debugger thread

            #endregion Get call stack

            // Runs the merge on the control's dispatcher. If the window has never been created, it
            // runs synchronously on the debugger thread, still inside TrySkipAdd's lock. A
            // matching rule, found by its key, becomes the history row's rule object, so toggling
            // the row changes that rule directly. History keeps at most one row per full function
            // name, with the most recent first.
            invoke(stepFilterControl, delegate ()
            {
                bool skips_changed = false;
                // find_skip matches key(), meaning full_func_name, against every entry in config.skips,
                // including default rows whose key is the bulleted name.
                SkipEntry skip = config.find_skip(hit.full_func_name);
                if (skip == null)
                    skip = hit.se;
                else
                    skips_changed |= skip.merge(hit.se);

                bool history_changed = false;
                // Only exact full-name matches are used, so "ns::f" and "ns::f(int)" get separate
                // rows.
                FuncDesc entry = config.find_last_bug_at(hit.full_func_name, false);
                if (entry == null)
                {
                    entry = hit;
                    entry.set_skip(skip);
                    history_changed = true;
                }
                else
                {
                    // The existing row is moved rather than replaced. It keeps its own se and
                    // therefore its file and line, while copy brings over only the timing fields
                    // of this hit.
                    config.history.Remove(entry);
                    history_changed |= entry.copy(hit);
                    // Always true, so even a repeated hit refreshes the view and moves the
                    // selection to the top row.
                    history_changed = true;
                }
                // Insertion at index 0 keeps history newest-first, which is also the order
                // find_last_bug_at relies on to return the most recent match.
                config.history.Insert(0, entry);

                if (history_changed)
                {
                    update_history();
                    // Selecting the entry in the default view makes any list bound to that view
                    // highlight the function just recorded.
                    var dv = CollectionViewSource.GetDefaultView(config.history);
                    if (dv != null)
                        dv.MoveCurrentTo(entry);
                }
                if (skips_changed)
                    update_skips(true);
                if (history_changed | skips_changed)
                    refreshStepFilterControl();
            }, true);
            // Returned as soon as the merge is queued. With a live control, the history update
            // happens later on the UI thread.
            return true;
        }

        #endregion Step Filter function

        #region Step Filter minor actions

        /// <summary>
        /// Refreshes the default view so that computed columns, such as is_skip_visibility, are
        /// read again after rule membership changes.
        /// </summary>
        private void update_history()
        {
            var dv = CollectionViewSource.GetDefaultView(config.history);
            if (dv != null)
                dv.Refresh();
        }

        /// <summary>
        /// Refreshes the rule view, then saves the rule files but not the settings. When do_filter
        /// is true, it also resends all rules. refresh_step_filter_control_now passes false, so a
        /// plain refresh saves but never resends.
        /// </summary>
        private void update_skips(bool do_filter = true)
        {
            var dv = CollectionViewSource.GetDefaultView(config.skips);
            if (dv != null)
                dv.Refresh();
            // Saving does nothing unless the service is present and reports the filter enabled.
            // Edits made while the filter is off stay in memory only.
            saveStepFilterState(do_filter, false);
            if (do_filter)
                activateStepFilter();
        }

        #endregion Step Filter minor actions

        #region UserControl Setup

        /// <summary>
        /// Connects the control's events to the handlers below and then refreshes it.
        /// stepFilterControl is used without a null check, so this must only be called once the
        /// tool window's content exists.
        /// </summary>
        public void initStepFilterControl()
        {
            stepFilterControl.IsGlobal_history += StepFilterControlHistoryChanged;
            stepFilterControl.AllTemplatesChanged_history += StepFilterControlHistoryChanged;
            stepFilterControl.SkipEnabledChanged_skips += StepFilterControlSkipsChanged;
            stepFilterControl.SkipEnabledChanged_history += (sender, e) => { if (((ToggleButton)sender).IsChecked == true) StepFilterControlEnable(sender, e); else StepFilterControlDisable(sender, e); };
            stepFilterControl.DescriptionTextChanged_skips += StepFilterControlSkipEdited;
            stepFilterControl.DescriptionTextChanged_history += StepFilterControlHistoryEdited;
            stepFilterControl.IsGlobal_skips += StepFilterControlSkipOptionChanged;
            stepFilterControl.AllTemplatesChanged_skips += StepFilterControlSkipOptionChanged;
            stepFilterControl.ShowAllClick += StepFilterControlSettingChanged;
            stepFilterControl.ShowDefaultSkipsClick += StepFilterControlDefaults;
            stepFilterControl.DeleteSkipClick += StepFilterControlDelete;
            stepFilterControl.DeleteSkipsClick += StepFilterControlDeleteSelected;
            stepFilterControl.ClearHistoryClick += StepFilterControlClear;
            stepFilterControl.ListViewItemDoubleClick += StepFilterControlDoubleClick;
            stepFilterControl.ListViewItemToggleEnable += StepFilterControlToggleSelected;
            // the Settings buttons open their menus below them
            stepFilterControl.SettingsPopupClick += StepFilterControlAdd;
            stepFilterControl.OnlineHelpClick += (sender, e) => System.Diagnostics.Process.Start("http://www.telvovan.com/support/tooltip.asp?option=dbgStepFilter");
            stepFilterControl.SkipFlagsToggled += StepFilterControlToggleFlags;

            refreshStepFilterControl();
        }

        /// <summary>
        /// Passes false, so when no control exists the refresh is dropped instead of touching UI
        /// elements that do not exist.
        /// </summary>
        public void refreshStepFilterControl()
        {
            invoke(stepFilterControl, refresh_step_filter_control_now, false);
        }

        /// <summary>
        /// Saves the rules, then pushes values from config into the bound menu items and panels.
        /// configdata raises no change notifications, so UpdateTarget is how the UI picks up values
        /// replaced by load. Each GetBindingExpression call needs that binding to exist on the
        /// named element.
        /// </summary>
        private void refresh_step_filter_control_now()
        {
            update_skips(false);
            BindingOperations.GetBindingExpression(stepFilterControl.auto_clear_menu_item, MenuItem.IsCheckedProperty).UpdateTarget();
            BindingOperations.GetBindingExpression(stepFilterControl.skips_panel, UIElement.VisibilityProperty).UpdateTarget();
            BindingOperations.GetBindingExpression(stepFilterControl.all_templates_menu_item, MenuItem.IsCheckedProperty).UpdateTarget();
            BindingOperations.GetBindingExpression(stepFilterControl.split_layout_menu_item, MenuItem.IsCheckedProperty).UpdateTarget();
            BindingOperations.GetBindingExpression(stepFilterControl.show_default_skips_menu_item, ToggleButton.IsCheckedProperty).UpdateTarget();
            BindingOperations.GetBindingExpression(stepFilterControl.only_step_into_button, MenuItem.IsCheckedProperty).UpdateTarget();
            stepFilterControl.update_lazily_loaded_checkboxes();
            stepFilterControl.update_lazily_loaded_rows_and_columns();
            stepFilterControl.set_solution_loaded(solution_loaded);
            stepFilterControl.ApplySort();
        }

        #endregion UserControl Setup

        #region VaStepFilter miscellania

        /// <summary>
        /// Finds the FuncDesc bound to the clicked element through its DataContext and passes it to
        /// func together with param. Senders that are not FrameworkElements, or rows with other
        /// data, do nothing, and exceptions from func are swallowed.
        /// </summary>
        private void UpdateEnabledField<ItemClass>(object sender, RoutedEventArgs e, SkipFunc<ItemClass> func, ItemClass param)
        {
            try
            {
                FrameworkElement fe = sender as FrameworkElement;
                if (fe != null)
                {
                    FuncDesc fd = fe.DataContext as FuncDesc;
                    if (fd != null)
                    {
                        func(fd, param);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Adds the history row's own SkipEntry as a rule if no rule with the same key exists,
        /// copying the global all_templates default into it. A duplicate key leaves the existing
        /// rule alone. Either way, rules are saved and resent.
        /// </summary>
        private void add_skip_from_history(FuncDesc fd, bool enable)
        {
            if (config.find_skip(fd.full_func_name) == null)
            {
                fd.se.all_templates = config.all_templates;
                config.skips.Add(fd.se);
                update_history();
            }
            update_skips(true);
        }

        #endregion VaStepFilter miscellania

        #region VaStepFilter Double Click

        /// <summary>
        /// Opens the source file of a history row or rule row and moves the caret to its line. The
        /// solution-relative path is tried first, resolved against the solution folder, and the
        /// absolute path is used if that file is missing. A path that does not exist plays the
        /// exclamation sound instead.
        /// </summary>
        void open_item(object sender, RoutedEventArgs e)
        {
            // copy action from history -> open the file at the line

            DependencyObject q = sender as DependencyObject;
            // Walks up the visual tree from the clicked element until it reaches the ListViewItem
            // that holds the row data.
            while (q != null && !(q is ListViewItem))
                q = Utilities.GetVisualParent(q, true, false);

            ListViewItem qq = q as ListViewItem;
            if(qq != null)
            {
                SkipEntry q2 = null;
                if (qq.Content is SkipEntry)
                {
                    q2 = (SkipEntry)qq.Content;
                }
                else if (qq.Content is FuncDesc)
                {
                    q2 = ((FuncDesc)qq.Content).se;
                }
                if(q2 != null)
                {
                    string file = null;
                    // A line_number of 0 means no line is known, and the caret is then not moved.
                    uint line = q2.line_number;
                    try
                    {
                        // is_relative_filename is true only for local rules with a solution loaded
                        // and a stored relative path. Global rules always use the absolute path.
                        if (q2.is_relative_filename)
                        {
                            string full_path = Utilities.Canonicalize(Path.Combine(Path.GetDirectoryName(dte.Solution.FullName), q2.filename_rel));
                            if (File.Exists(full_path))
                                file = full_path;
                        }
                    }
                    catch (Exception)
                    {
                    }

                    if(file == null)
                        file = q2.filename;

                    if (File.Exists(file))
                    {
                        try
                        {
                            // The path is quoted so that File.OpenFile receives paths with spaces
                            // as one argument.
                            dte.ExecuteCommand("File.OpenFile", "\"" + file + "\"");

                            // The document lookup and caret move are handed to
                            // Utilities.DelayWork with 200, instead of running straight after the
                            // open command. If Documents.Item throws, the solution's project items
                            // are searched for the document instead.
                            Utilities.DelayWork(stepFilterControl, 200, delegate ()
                            {
                                Document document = null;
                                try
                                {
                                    document = dte.Documents.Item(file);
                                }
                                catch (Exception)
                                {
                                    // slower failsafe version that we might need for docs like ".rc"
                                    document = dte.Solution?.FindProjectItem(file)?.Document;
                                }
                                document.Activate();
                                if (line > 0)
                                {
                                    var ts = document.Selection as TextSelection;
                                    if (ts != null)
                                        ts.MoveToLineAndOffset((int)line, 1, false);
                                }
                            }, true);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        System.Media.SystemSounds.Exclamation.Play();
                    }
                }
            }
        }

        #endregion VaStepFilter Double Click

        #region VaStepFilter Skip Button Callbacks

        /// <summary>
        /// Handles the per-row enable and disable buttons. If the clicked row is not part of the
        /// selection, or is the only selected row, only that row is affected. Enabling promotes the
        /// history entry to a rule. Disabling only refreshes, saves and resends. Clicking inside a
        /// larger selection passes the click to toggle_selected.
        /// </summary>
        void set_skip_enabled(bool enable, object sender, RoutedEventArgs e)
        {
            DependencyObject q = sender as DependencyObject;
            if (q == null)
                return;
            while (q != null && !(q is ListViewItem))
                q = Utilities.GetVisualParent(q, true, false);

            ListViewItem item = q as ListViewItem;
            if (item == null)
                return;
            while (q != null && !(q is ListView))
                q = Utilities.GetVisualParent(q, true, false);

            ListView list = q as ListView;
            if (list == null)
                return;
            System.Collections.IList selected = list.SelectedItems;
            if (selected == null)
                return;

            // Example: with rows A, B and C selected, clicking C's button toggles all three.
            // Clicking unselected row D affects D alone.
            int index = selected.IndexOf(item.Content);
            if (-1 == index || selected.Count == 1)
            {
                if (enable)
                {
                    UpdateEnabledField<bool>(sender, e, add_skip_from_history, true);
                    return;
                }
                update_history();
                saveStepFilterState(true, false);
                activateStepFilter();
                return;
            }
            toggle_selected(sender, e);
        }

        /// <summary>
        /// Applies one state to every selected row. The new state is the opposite of the first
        /// row's current state. Example: selected A (enabled) and B (disabled) both become
        /// disabled. History rows that end up enabled are added as rules if no rule has their key.
        /// </summary>
        void toggle_selected(object sender, RoutedEventArgs e)
        {
            DependencyObject q = sender as DependencyObject;
            while (q != null && !(q is ListView))
                q = Utilities.GetVisualParent(q, true, false);

            ListView list = q as ListView;
            if (list == null)
                return;
            System.Collections.IList selected = list.SelectedItems;
            if (selected == null || selected.Count == 0)
                return;

            bool first = true;
            bool enable = false;
            bool from_history = false;
            foreach (object item in selected)
            {
                SkipEntry skip = null;
                FuncDesc fd = null;
                if (item is SkipEntry)
                {
                    skip = (SkipEntry)item;
                }
                else if (item is FuncDesc)
                {
                    fd = (FuncDesc)item;
                    skip = fd.se;
                    from_history = true;
                }
                if (skip != null)
                {
                    if (first)
                    {
                        first = false;
                        // Only the first selected item decides the target state, so a mixed
                        // selection ends up uniform instead of each item being flipped.
                        enable = !skip.skip_enabled;
                    }
                    skip.skip_enabled = enable;
                    // "&" here is a non-short-circuit boolean AND, so from_history and enable are
                    // both evaluated. The rule check only runs for history rows being enabled.
                    if (from_history & enable && config.find_skip(fd.full_func_name) == null)
                    {
                        skip.all_templates = config.all_templates;
                        config.skips.Add(skip);
                    }
                }
            }
            update_skips(true);
            update_history();
        }

        /// <summary>
        /// Flips skip_global or all_templates on every selected row separately, unlike
        /// toggle_selected. Example: A global and B local become A local and B global. Rules are
        /// then saved and resent, and history is refreshed.
        /// </summary>
        void toggle_skip_flags(object sender, RoutedEventArgs e)
        {
            // A direct cast, so this handler throws if it is ever connected to an event whose
            // arguments are not SkipToggleEventArgs.
            SkipToggleEventArgs args = (SkipToggleEventArgs)e;
            DependencyObject q = sender as DependencyObject;
            while (q != null && !(q is ListView))
                q = Utilities.GetVisualParent(q, true, false);

            ListView list = q as ListView;
            if (list == null)
                return;
            System.Collections.IList selected = list.SelectedItems;
            if (selected == null || selected.Count == 0)
                return;

            foreach (object item in selected)
            {
                SkipEntry skip = null;
                if (item is SkipEntry)
                {
                    skip = (SkipEntry)item;
                }
                else if (item is FuncDesc)
                {
                    skip = ((FuncDesc)item).se;
                }
                if (skip != null)
                {
                    switch (args.toggle)
                    {
                        case SkipToggleEventArgs.Toggle.skip_global:
                            skip.skip_global = !skip.skip_global;
                            break;
                        case SkipToggleEventArgs.Toggle.all_templates:
                            skip.all_templates = !skip.all_templates;
                            break;
                    }
                }
            }
            update_skips(true);
            update_history();
        }

        #endregion VaStepFilter Skip Button Callbacks

        #region VaStepFilter Clear Buttons

        /// <summary>
        /// Passes no flag to invoke, so stepFilterControl must exist when this is called. The clear
        /// itself runs later on the UI thread.
        /// </summary>
        void clear_history()
        {
            invoke(stepFilterControl, clear_history_now);
        }

        /// <summary>
        /// Clears every history row. Rules are not affected, because the rows only referenced them.
        /// </summary>
        void clear_history_now()
        {
            config.history.Clear();

            update_history();
            refreshStepFilterControl();
        }

        #endregion VaStepFilter Clear Buttons

        #region skips

        /// <summary>
        /// Deletes user rules, either every selected row of skip_list or only the row containing
        /// sender. Default rules are never deleted. Afterwards rules are saved and resent, and both
        /// lists are refreshed. Any exception abandons the operation silently.
        /// </summary>
        void delete_skips(object sender, bool all_selected = false)
        {
            List<SkipEntry> to_delete = new List<SkipEntry>();
            try
            {
                if (all_selected)
                {
                    // dynamic is used because SelectedItems is untyped. An item without is_default
                    // fails at run time and is caught below.
                    foreach (dynamic el in stepFilterControl.skip_list.SelectedItems)
                    {
                        if (el.is_default)
                            continue;
                        to_delete.Add(el);
                    }
                }
                else
                {
                    DependencyObject q = sender as DependencyObject;
                    while (q != null && !(q is ListViewItem))
                        q = Utilities.GetVisualParent(q, true, false);

                    if (q != null)
                    {
                        ListViewItem qq = q as ListViewItem;
                        if (qq != null && qq.Content is SkipEntry)
                        {
                            var q2 = (SkipEntry)qq.Content;
                            // Default rules stay in place. They can only be hidden through the
                            // show_default_skips setting.
                            if (!q2.is_default)
                            {
                                to_delete.Add(q2);
                            }
                        }
                    }
                }
                foreach (var q2 in to_delete)
                {
                    // History rows may still reference this SkipEntry. Clearing both flags before
                    // removal makes those rows show a disabled local function.
                    q2.skip_global = false;
                    q2.skip_enabled = false;

                    config.skips.Remove(q2);
                }

                update_skips();
                update_history();
                refreshStepFilterControl();
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Opens the add button's context menu directly below the button. It then hides every
        /// Rectangle after the first child of the Grid that hosts the menu's ItemsPresenter, which
        /// changes only how the open menu looks.
        /// </summary>
        void open_add_menu(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            button.ContextMenu.IsEnabled = true;
            button.ContextMenu.PlacementTarget = button;
            button.ContextMenu.Placement = PlacementMode.Bottom;
            button.ContextMenu.IsOpen = true;

            ItemsPresenter ip = Utilities.FindChild<ItemsPresenter>(button.ContextMenu, null);
            if (ip != null)
            {
                Grid g = ip.Parent as Grid;
                if (g != null)
                {
                    int childcount = g.Children.Count;
                    if (childcount > 1)
                    {
                        for (int childNo = 1; childNo < childcount; ++childNo)
                        {
                            System.Windows.Shapes.Rectangle child = g.Children[childNo] as System.Windows.Shapes.Rectangle;
                            if (child != null)
                            {
                                child.Visibility = System.Windows.Visibility.Hidden;
                            }
                        }
                    }
                }
            }
        }

        #endregion skips

        #region step filter (circular dependencies)

        /// <summary>
        /// Rebuilds the service's whole rule set between BeginUpdateStepFilter and
        /// EndUpdateStepFilter. Rules without all_templates go first, then those with it. Within
        /// each pass, user rules come before defaults. Defaults are sent only when enabled, while
        /// user rules are always sent with their flag. Example: user A (all_templates, enabled),
        /// user B (disabled) and enabled default D are sent in the order B/0, D/1, A/1.
        /// </summary>
        public void activateStepFilter()
        {
            var service = get_va(true);
            if (service == null)
                return;

            service.BeginUpdateStepFilter();
            // Defaults never set all_templates, so they are always sent in the first pass.
            foreach (var all_templates in new[] { false, true })
            {
                foreach (var source in new[] { new { skips = (IList<SkipEntry>)config.skips, is_default = false }, new { skips = (IList<SkipEntry>)SkipEntry.defaults_list, is_default = true } })
                {
                    foreach (var q in source.skips)
                    {
                        if (all_templates == q.all_templates && source.is_default == q.is_default)
                        {
                            // Default rows copied into config.skips by set_default_skips fail the
                            // is_default check against the first source, so each default is sent
                            // only once, from defaults_list.
                            if (!q.is_default || q.skip_enabled)
                                service.AddStepFilter(q.language, q.filter, q.skip_enabled ? 1 : 0);
                        }
                    }
                }
            }
            service.EndUpdateStepFilter();
        }

        /// <summary>
        /// Creates the service on first use and returns the cached instance afterwards. On creation
        /// it enables the step filter command and, when notify is true, runs on_va_loaded once.
        /// Creation failures are swallowed, so a null result leads to a retry on the next call.
        /// </summary>
        internal IVaDebuggerToolService get_va(bool notify = true)
        {
            if (va == null)
            {
                try
                {
                    va = VaDebuggerToolService();
                    if (va != null)
                    {
                        if (stepFilterCommand != null)
                            stepFilterCommand.Enabled = true;
                        // Only the call that actually creates the service can notify. Callers that
                        // pass false first make later get_va(true) calls unable to notify.
                        if (notify)
                            on_va_loaded();
                    }
                }
                catch (Exception)
                {
                }
            }
            return va;
        }

        /// <summary>
        /// If no solution has been marked loaded yet, checks for one on the control's dispatcher,
        /// or synchronously when the window does not exist. Exceptions from that check are
        /// swallowed.
        /// </summary>
        private void on_va_loaded()
        {
            if (solution_loaded)
                return;
            try
            {
                invoke(stepFilterControl, check_solution_loaded, true);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Marks the solution loaded only when GetSolutionInfo reports a solution file name. It
        /// then loads rules (not settings), refreshes the control and resends filters.
        /// </summary>
        private void check_solution_loaded()
        {
            if (solution_manager != null)
            {
                string dir, filename, name;
                solution_manager.GetSolutionInfo(out dir, out filename, out name);
                // With no solution file open, solution_loaded stays false and nothing is loaded.
                if (filename == null || filename.Length == 0)
                    return;
                solution_loaded = true;
                if (stepFilterControl != null)
                    stepFilterControl.set_solution_loaded(solution_loaded);
                loadStepFilterState(true, true, false);
            }
        }

        /// <summary>
        /// Writes to disk only when the service exists and reports the filter enabled.
        /// get_va(false) is called first, so this check never triggers on_va_loaded.
        /// </summary>
        public void saveStepFilterState(bool save_skips = false, bool save_settings = false)
        {
            if (get_va(false) != null && get_va(true).StepFilterIsEnabled() != 0)
                config.save(save_skips, save_settings);
        }

        /// <summary>
        /// Loads first, so the optional refresh and the unconditional resend both use the reloaded
        /// config. activateStepFilter returns early when the service is missing.
        /// </summary>
        public void loadStepFilterState(bool refresh_control, bool load_skips, bool load_settings)
        {
            config.load(load_skips, load_settings);
            if (refresh_control)
                refreshStepFilterControl();
            activateStepFilter();
        }

        #endregion step filter (circular dependencies)

        #region menu glue

        /// <summary>
        /// Opens the step filter window. Without the service it does nothing. With the filter
        /// disabled, it shows an existing visible window again and then displays an information box
        /// instead of creating the window. Otherwise it creates the window if needed and shows it,
        /// throwing NotSupportedException when no frame can be created.
        /// </summary>
        private void StepFilterWindow(object sender, EventArgs e)
        {
            if (get_va(true) == null)
                return;
            ThemeContext.EnsureAssemblyLoaded();
            // A return of 0 from StepFilterIsEnabled means disabled. This is the same test used by
            // disabled, LOCKED_TrySkipAdd and the solution listener.
            if (get_va(true).StepFilterIsEnabled() == 0)
            {
                VaStepFilterToolWindow existing = FindToolWindow(typeof(VaStepFilterToolWindow), 0, false) as VaStepFilterToolWindow;
                if (existing != null && existing.Frame != null)
                {
                    IVsWindowFrame frame = (IVsWindowFrame)existing.Frame;
                    // IsVisible returns S_OK only for a visible frame, so a hidden window is not
                    // shown just to sit behind the message.
                    if (frame.IsVisible() == VSConstants.S_OK)
                        ErrorHandler.ThrowOnFailure(frame.Show());
                }
                IVsUIShell shell = (IVsUIShell)GetService(typeof(SVsUIShell));
                if (shell != null)
                {
                    Guid clsid = Guid.Empty;
                    int result;
                    shell.ShowMessageBox(0, ref clsid, "", "The VA Step Filter is disabled.", string.Empty, 0,
                        OLEMSGBUTTON.OLEMSGBUTTON_OK, OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST, OLEMSGICON.OLEMSGICON_INFO, 0, out result);
                }
                return;
            }

            // Passing true creates the tool window the first time. Only after this does
            // stepFilterControl stop returning null.
            VaStepFilterToolWindow window = FindToolWindow(typeof(VaStepFilterToolWindow), 0, true) as VaStepFilterToolWindow;
            if (window == null || window.Frame == null)
                throw new NotSupportedException(Resources.CanNotCreateWindow);
            ErrorHandler.ThrowOnFailure(((IVsWindowFrame)window.Frame).Show());
        }

        /// <summary>
        /// Spot The Symbol, Symbols Explorer and Debug Text Analysis all open the same way. They
        /// return silently when the service is missing or VaIsEnabled returns 0, load the theming
        /// assembly, then create and show the window.
        /// </summary>
        private void SpotTheSymbolWindow(object sender, EventArgs e)
        {
            if (get_va(true) == null)
                return;
            if (get_va(true).VaIsEnabled() == 0)
                return;
            ThemeContext.EnsureAssemblyLoaded();
            STSToolWindow window = FindToolWindow(typeof(STSToolWindow), 0, true) as STSToolWindow;
            if (window == null || window.Frame == null)
                throw new NotSupportedException(Resources.CanNotCreateWindow);
            ErrorHandler.ThrowOnFailure(((IVsWindowFrame)window.Frame).Show());
        }

        private void SymbolsExplorerWindow(object sender, EventArgs e)
        {
            if (get_va(true) == null)
                return;
            if (get_va(true).VaIsEnabled() == 0)
                return;
            ThemeContext.EnsureAssemblyLoaded();
            SymbolsExplorerToolWindow window = FindToolWindow(typeof(SymbolsExplorerToolWindow), 0, true) as SymbolsExplorerToolWindow;
            if (window == null || window.Frame == null)
                throw new NotSupportedException(Resources.CanNotCreateWindow);
            ErrorHandler.ThrowOnFailure(((IVsWindowFrame)window.Frame).Show());
        }

        private void DebugTextAnalysisWindow(object sender, EventArgs e)
        {
            if (get_va(true) == null)
                return;
            if (get_va(true).VaIsEnabled() == 0)
                return;
            ThemeContext.EnsureAssemblyLoaded();
            DebugTextAnalysisToolWindow window = FindToolWindow(typeof(DebugTextAnalysisToolWindow), 0, true) as DebugTextAnalysisToolWindow;
            if (window == null || window.Frame == null)
                throw new NotSupportedException(Resources.CanNotCreateWindow);
            ErrorHandler.ThrowOnFailure(((IVsWindowFrame)window.Frame).Show());
        }

        /// <summary>
        /// The MPF calls this once the package is sited, so GetService works from here on. Command
        /// setup must follow base.Initialize.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            me = this;

            // set up in the reverse of the order Dispose undoes it
            solution_manager = GetService(typeof(SVsSolution)) as IVsSolution2;
            solution_events = new SolutionEventsListener(this);
            if (solution_manager != null)
                solution_manager.AdviseSolutionEvents(solution_events, out solution_listen_cookie);

            serviceDebugger = GetService(typeof(SVsShellDebugger)) as IVsDebugger;
            debugger_events = new DebuggerEventsListener(this);
            DE_callback = new DebugEventCallback(this);
            if (serviceDebugger != null)
            {
                serviceDebugger.AdviseDebuggerEvents(debugger_events, out debuggercookie);
                serviceDebugger.AdviseDebugEventCallback(DE_callback);
            }

            do_other_initialization();

            // The service's first creation looks for an open solution and loads its rules; then the
            // rules without one, and the settings, are read back and pushed.
            get_va(true);
            loadStepFilterState(false, true, true);
        }
        #endregion menu glue

        #region window initialization

        /// <summary>
        /// Registers commands 257 to 260 in guidDebugToolsCmdSet. Each ID must match its .vsct
        /// entry. stepFilterCommand starts in its default state until get_va enables it. The Spot The
        /// Symbol command starts enabled only if the debugger is already in break mode.
        /// </summary>
        private void do_other_initialization()
        {
            // Add our command handlers for menu (commands must exist in the .vsct file)
            OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            if (null != mcs)
            {
                // Create the command for the menu item.
                CommandID menuCommandID = new CommandID(GuidList.guidDebugToolsCmdSet, (int)PkgCmdIDList.cmdidDebugStepFilterToolWindow);
                stepFilterCommand = new MenuCommand(StepFilterWindow, menuCommandID);
                mcs.AddCommand(stepFilterCommand);

                menuCommandID = new CommandID(GuidList.guidDebugToolsCmdSet, 258);
                this.spotTheSymbolCommand = new MenuCommand(SpotTheSymbolWindow, menuCommandID);

                // Checks whether the debugger is already in break mode when the package loads,
                // since the first OnModeChange may not arrive until the mode changes again.
                bool in_break_mode = false;
                try
                {
                    DTE dte2 = GetGlobalService(typeof(SDTE)) as DTE;
                    if (dte2 != null && dte2.Debugger != null && dte2.Debugger.CurrentMode == dbgDebugMode.dbgBreakMode)
                        in_break_mode = true;
                }
                catch (Exception)
                {
                    // ignored
                }

                // From here on, OnModeChange keeps this command's enabled state in step with break
                // mode.
                spotTheSymbolCommand.Enabled = in_break_mode;
                spotTheSymbolCommand.Visible = true;
                mcs.AddCommand(spotTheSymbolCommand);

                menuCommandID = new CommandID(GuidList.guidDebugToolsCmdSet, 259);
                var symbolsExplorerCommand = new MenuCommand(SymbolsExplorerWindow, menuCommandID);
                mcs.AddCommand(symbolsExplorerCommand);

                menuCommandID = new CommandID(GuidList.guidDebugToolsCmdSet, 260);
                var debugTextAnalysisCommand = new MenuCommand(DebugTextAnalysisWindow, menuCommandID);
                mcs.AddCommand(debugTextAnalysisCommand);
            }

            WatchDebugStepCommands();
        }

        /// <summary>
        /// Takes the DTE and its events and records the step commands of the Debug menu before
        /// they run; Dispose unsubscribes them through order_of_operations.
        /// </summary>
        private void WatchDebugStepCommands()
        {
            dte = GetService(typeof(SDTE)) as DTE;
            if (dte == null)
                return;
            events = dte.Events;
            foreach (var step in new[]
            {
                new { command = "Debug.StepInto", handler = (_dispCommandEvents_BeforeExecuteEventHandler)menu_step_into_preexecute },
                new { command = "Debug.StepOver", handler = (_dispCommandEvents_BeforeExecuteEventHandler)menu_step_over_preexecute },
                new { command = "Debug.StepOut", handler = (_dispCommandEvents_BeforeExecuteEventHandler)menu_step_out_preexecute },
                new { command = "Debug.RunToCursor", handler = (_dispCommandEvents_BeforeExecuteEventHandler)menu_step_runtocursor_preexecute },
            })
            {
                Command command = dte.Commands.Item(step.command);
                CommandEvents command_events = events.get_CommandEvents(command.Guid, command.ID);
                command_events.BeforeExecute += step.handler;
                order_of_operations.Add(() => command_events.BeforeExecute -= step.handler);
            }
        }

        #endregion window initialization

        #region Step Filter Debugger callback
        /// <summary>
        /// Language GUIDs. LOCKED_TrySkipAdd compares the frame's and the document context's
        /// language GUIDs with native and native_v2, and rejects any frame that matches neither.
        /// </summary>
        static readonly Guid native_v2 = new Guid("{63a08714-fc37-11d2-904c-00c04fa302a1}");
        static readonly Guid native = new Guid("{3a12d0b7-c26c-11d0-b442-00a0244a1dd2}");
        static readonly Guid csportable = new Guid("{3f5162f8-07c6-11d3-9053-00c04fa302a1}");
        #endregion Step Filter Debugger callback

        #region step

        /// <summary>
        /// The step pre-execute handlers record the command with a UTC timestamp.
        /// DebugEventCallback takes the newest record when a step completes and clears the rest.
        /// Locking last_event matches the lock taken by that reader.
        /// </summary>
        private void menu_step_into_preexecute(string guid, int id, object CustomIn, object CustomOut, ref bool CancelDefault)
        {
            lock (last_event)
            {
                last_event.Add(DateTime.UtcNow, StepAction.step_into);
            }
        }

        private void menu_step_over_preexecute(string guid, int id, object CustomIn, object CustomOut, ref bool CancelDefault)
        {
            lock (last_event)
            {
                last_event.Add(DateTime.UtcNow, StepAction.step_over);
            }
        }

        private void menu_step_out_preexecute(string guid, int id, object CustomIn, object CustomOut, ref bool CancelDefault)
        {
            lock (last_event)
            {
                last_event.Add(DateTime.UtcNow, StepAction.step_out);
            }
        }

        /// <summary>
        /// Records run-to-cursor in the same way, so a later step_complete event is labelled "run
        /// to cursor".
        /// </summary>
        private void menu_step_runtocursor_preexecute(string guid, int id, object CustomIn, object CustomOut, ref bool CancelDefault)
        {
            lock (last_event)
            {
                last_event.Add(DateTime.UtcNow, StepAction.run_to_cursor);
            }
        }
        #endregion step

        #region Usercontrol Handlers

        /// <summary>
        /// Edits in a history row change SkipEntry objects that may also be rules, so rules are
        /// saved and resent, not just refreshed.
        /// </summary>
        private void StepFilterControlHistoryChanged(object sender, RoutedEventArgs e)
        {
            update_history();
            saveStepFilterState(true, false);
            activateStepFilter();
        }

        /// <summary>
        /// Rule list changes, rule edits and rule option changes all go through update_skips(true),
        /// which refreshes, saves and resends.
        /// </summary>
        private void StepFilterControlSkipsChanged(object sender, RoutedEventArgs e)
        {
            update_skips(true);
        }

        private void StepFilterControlEnable(object sender, RoutedEventArgs e)
        {
            set_skip_enabled(true, sender, e);
        }

        private void StepFilterControlDisable(object sender, RoutedEventArgs e)
        {
            set_skip_enabled(false, sender, e);
        }

        private void StepFilterControlSkipEdited(object sender, RoutedEventArgs e)
        {
            update_skips(true);
        }

        private void StepFilterControlHistoryEdited(object sender, RoutedEventArgs e)
        {
            update_history();
            saveStepFilterState(true, false);
            activateStepFilter();
        }

        private void StepFilterControlSkipOptionChanged(object sender, RoutedEventArgs e)
        {
            update_skips(true);
        }

        /// <summary>
        /// Saves rule files only. Among the handlers shown, only StepFilterControlDefaults writes
        /// the settings file.
        /// </summary>
        private void StepFilterControlSettingChanged(object sender, RoutedEventArgs e)
        {
            update_history();
            saveStepFilterState(true, false);
        }

        /// <summary>
        /// Adds or removes the default rows in config.skips according to show_default_skips. It
        /// refreshes without resending filters, which is enough because activateStepFilter always
        /// sends defaults from defaults_list. It then writes the settings file.
        /// </summary>
        private void StepFilterControlDefaults(object sender, RoutedEventArgs e)
        {
            if (config.show_default_skips)
                config.set_default_skips();
            else
                config.remove_default_skips();

            update_skips(false);
            saveStepFilterState(false, true);
        }

        private void StepFilterControlDelete(object sender, RoutedEventArgs e)
        {
            delete_skips(sender, false);
        }

        private void StepFilterControlDeleteSelected(object sender, RoutedEventArgs e)
        {
            delete_skips(sender, true);
        }

        private void StepFilterControlClear(object sender, RoutedEventArgs e)
        {
            clear_history();
        }

        private void StepFilterControlDoubleClick(object sender, RoutedEventArgs e)
        {
            open_item(sender, e);
        }

        private void StepFilterControlToggleSelected(object sender, RoutedEventArgs e)
        {
            toggle_selected(sender, e);
        }

        private void StepFilterControlAdd(object sender, RoutedEventArgs e)
        {
            open_add_menu(sender, e);
        }

        private void StepFilterControlToggleFlags(object sender, RoutedEventArgs e)
        {
            toggle_skip_flags(sender, e);
        }

        #endregion Usercontrol Handlers

        #region config housekeeping

        /// <summary>
        /// Settings saved with DataContractSerializer. Only [DataMember] properties reach the
        /// settings file; history and skips are views of static lists and are saved separately. The
        /// serializer does not run this constructor when reading, so members missing from a file
        /// come back as false, zero or null, and load copies them as read.
        /// </summary>
        [Serializable]
        [DataContract]
        internal class configdata
        {
            /// <summary>
            /// Defaults for a first run without a settings file: auto-clear on run, every event
            /// recorded, split layout, template-wide rules, defaults shown, and history sorted
            /// newest first.
            /// </summary>
            public configdata()
            {
                auto_clear = true;
                show_all = true;
                split_layout = true;
                all_templates = true;

                show_default_skips = true;
                history_column_widths = new Dictionary<string, double>();
                skips_column_widths = new Dictionary<string, double>();

                // The two splitter values start equal at 1.0.
                splitter_p1 = splitter_p2 = 1.0;

                history_sort_column = "Time";
                history_sort_ascending = false;
                skips_sort_column = "Function";
                skips_sort_ascending = true;

                history_column_indices = new Dictionary<string, int>();
                skips_column_indices = new Dictionary<string, int>();
                show_filename_column = false;
                show_module_column = false;
                show_time_column = false;
                show_event_column = false;
            }

            /// <summary>
            /// Returns the static FuncDesc.list, so every configdata instance, including one just
            /// deserialized, shares the same history.
            /// </summary>
            public ObservableCollection<FuncDesc> history
            {
                get { return FuncDesc.list; }
            }
            public ObservableCollection<SkipEntry> skips
            {
                get { return SkipEntry.list; }
            }

            [DataMember]
            public bool auto_clear { get; set; }
            [DataMember]
            public bool show_all { get; set; }
            [DataMember]
            public bool split_layout { get; set; }
            [DataMember]
            public bool all_templates { get; set; }
            public bool split_layout_checkbox
            {
                get { return split_layout; }
                set { split_layout = value; }
            }
            /// <summary>
            /// Inverted view of show_all for the toggle button. Checked means show_all is false, so
            /// LOCKED_TrySkipAdd records only step_into events.
            /// </summary>
            public bool only_add_step_into_events_button
            {
                get { return !this.show_all; }
                set { this.show_all = !value; }
            }
            public bool all_templates_checkbox
            {
                get { return all_templates; }
                set { all_templates = value; }
            }

            [DataMember]
            public int last_selected_tab { get; set; }
            [DataMember]
            public bool show_default_skips { get; set; }
            [DataMember]
            public Dictionary<string, double> history_column_widths { get; set; }
            [DataMember]
            public Dictionary<string, double> skips_column_widths { get; set; }
            [DataMember]
            public double splitter_p1 { get; set; }
            [DataMember]
            public double splitter_p2 { get; set; }
            [DataMember]
            public string history_sort_column { get; set; }
            [DataMember]
            public bool history_sort_ascending { get; set; }
            [DataMember]
            public string skips_sort_column { get; set; }
            [DataMember]
            public bool skips_sort_ascending { get; set; }
            [DataMember]
            public Dictionary<string, int> history_column_indices { get; set; }
            [DataMember]
            public Dictionary<string, int> skips_column_indices { get; set; }
            [DataMember]
            public bool show_filename_column { get; set; }
            [DataMember]
            public bool show_module_column { get; set; }
            [DataMember]
            public bool show_event_column { get; set; }
            [DataMember]
            public bool show_time_column { get; set; }

            /// <summary>
            /// Returns the first match in history, which is the most recent one because rows are
            /// inserted at index 0. With allow_partial_match, a row also matches when its short
            /// func_name equals the argument.
            /// </summary>
            public FuncDesc find_last_bug_at(string full_func_name, bool allow_partial_match = false)
            {
                lock (history)
                    return history.FirstOrDefault(q =>
                    {
                        return q.full_func_name == full_func_name || (allow_partial_match && q.func_name == full_func_name);
                    });
            }
            /// <summary>
            /// Matches key(), meaning full_func_name or else func_name, against every entry in
            /// config.skips. A default row can only match its bulleted "•  name" key.
            /// </summary>
            public SkipEntry find_skip(string key)
            {
                lock (skips)
                    return skips.FirstOrDefault(q => { return q.key() == key; });
            }
            /// <summary>
            /// Looks up built-in rules by key in defaults_list, whether or not they are currently
            /// shown in config.skips.
            /// </summary>
            public SkipEntry find_default_skip(string key)
            {
                return SkipEntry.defaults_list.FirstOrDefault(q => { return q.key() == key; });
            }

            /// <summary>
            /// Splits user rules by skip_global. The global file gets the global rules plus all of
            /// defaults_list, so default enabled states survive. The per-solution file gets the
            /// local rules. A target with nothing to write has its file deleted. Each target's
            /// errors are swallowed separately, so a failure on one does not stop the other.
            /// </summary>
            internal void save(bool save_skips, bool save_settings)
            {
                if (save_skips)
                {
                    ObservableCollection<SkipEntry> global_skips = new ObservableCollection<SkipEntry>();
                    ObservableCollection<SkipEntry> local_skips = new ObservableCollection<SkipEntry>();
                    // Default rows in config.skips are skipped here because the full defaults_list is
                    // already written to the global file.
                    foreach (SkipEntry q in skips)
                    {
                        if (q.is_default)
                            continue;
                        if (q.skip_global)
                            global_skips.Add(q);
                        else
                            local_skips.Add(q);
                    }

                    foreach (var target in new[]
                    {
                        new { skips = global_skips, default_skips = SkipEntry.defaults_list, file = me.global_config_file },
                        new { skips = local_skips, default_skips = (List<SkipEntry>)null, file = me.solution_config_file_storing }
                    })
                    {
                        try
                        {
                            // An empty path means no per-solution file could be resolved, and that
                            // target is skipped.
                            if (target.file.Length > 0)
                            {
                                // The global target always has the defaults, so its file is
                                // written and never deleted. Only the per-solution file can drop
                                // to zero entries and be removed.
                                if (target.skips.Count + (target.default_skips != null ? target.default_skips.Count : 0) > 0)
                                {
                                    serialized_skips serialized = new serialized_skips()
                                    {
                                        skips = target.skips,
                                        default_skips = target.default_skips
                                    };

                                    StringBuilder s = new StringBuilder();
                                    using (XmlWriter x2 = XmlWriter.Create(s, new XmlWriterSettings() { Indent = true, OmitXmlDeclaration = true }))
                                    {
                                        DataContractSerializer ser = new DataContractSerializer(typeof(serialized_skips));
                                        ser.WriteObject(x2, serialized);
                                    }
                                    // Encoding.Unicode writes UTF-16. load reads with the same
                                    // encoding and with byte-order-mark detection.
                                    WriteOnlyIfChangedText(target.file, s.ToString(), Encoding.Unicode);
                                }
                                else
                                    File.Delete(target.file);
                            }
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
                    }
                }

                // Settings are written to config_file. Serializing "this" writes only the
                // [DataMember] properties.
                if (save_settings)
                {
                    try
                    {
                        StringBuilder s = new StringBuilder();
                        using (XmlWriter x2 = XmlWriter.Create(s, new XmlWriterSettings() { Indent = true, OmitXmlDeclaration = true }))
                        {
                            DataContractSerializer ser = new DataContractSerializer(typeof(configdata));
                            ser.WriteObject(x2, this);
                        }
                        WriteOnlyIfChangedText(me.config_file, s.ToString(), Encoding.Unicode);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
            }

            /// <summary>
            /// Creates the target folder if needed and rewrites the file only when the text
            /// differs, leaving unchanged files untouched. When it creates a folder whose path
            /// contains "\.va\", it marks that .va folder hidden. Example: creating
            /// C:\src\.va\shared hides C:\src\.va.
            /// </summary>
            private static void WriteOnlyIfChangedText(string filename, string content, Encoding encoding)
            {
                string dir = Path.GetDirectoryName(filename);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);

                    // The hidden attribute is set only when the folder is first created. An
                    // existing .va folder keeps whatever attributes it has.
                    int q = dir.IndexOf("\\.va\\");
                    if (q != -1)
                    {
                        dir = dir.Substring(0, q);
                        dir = dir + "\\.va\\";
                        DirectoryInfo di = new DirectoryInfo(dir);
                        di.Attributes |= FileAttributes.Hidden;
                    }
                }

                // A missing or unreadable file counts as empty text, so it is always written.
                string oldContent = "";
                try
                {
                    using (StreamReader sr = new StreamReader(filename, encoding, true))
                    {
                        oldContent = sr.ReadToEnd();
                    }
                }
                catch (Exception)
                {
                }

                // The comparison is on decoded text. A file with different encoding but the same
                // text is not rewritten.
                if (oldContent != content)
                {
                    using (StreamWriter sr = new StreamWriter(filename, false, encoding))
                    {
                        sr.Write(content);
                    }
                }
            }

            /// <summary>
            /// Rebuilds the rule list from disk: per-solution rules first, then global rules and
            /// the saved default states. Global rules override local ones with the same key.
            /// History is cleared along with the rules, and the defaults are shown or hidden by
            /// show_default_skips. It ends with update_skips(false), which saves the merged result
            /// but does not resend it.
            /// </summary>
            internal void load(bool load_skips, bool load_settings)
            {
                if (load_skips)
                {
                    // Reads one rule file. An empty path, a missing file or a parse error all give
                    // an empty collection. Saved default states are collected only when
                    // additional_defaults is given, which happens just for the global file.
                    Func<string, List<SkipEntry>, ObservableCollection<SkipEntry>> load_skips_data = (config_file, additional_defaults) =>
                    {
                        ObservableCollection<SkipEntry> loaded = null;

                        // An empty path from solution_config_file_loading leaves the per-solution
                        // rules empty.
                        if (config_file.Length > 0 && File.Exists(config_file))
                        {
                            try
                            {
                                string s;
                                using (var x = new StreamReader(config_file, Encoding.Unicode, true))
                                    s = x.ReadToEnd();
                                StringReader sr = new StringReader(s);
                                XmlReaderSettings settings = new XmlReaderSettings()
                                {
                                    CloseInput = true
                                };
                                serialized_skips x2;
                                using (XmlReader reader = XmlReader.Create(sr, settings))
                                {
                                    DataContractSerializer ser = new DataContractSerializer(typeof(serialized_skips));
                                    x2 = ser.ReadObject(reader) as serialized_skips;
                                }
                                if (x2 != null)
                                {
                                    loaded = x2.skips;

                                    // The saved default entries supply only their skip_enabled
                                    // flags, which are applied to defaults_list by key further
                                    // down.
                                    if (x2.default_skips != null && additional_defaults != null)
                                        additional_defaults.AddRange(x2.default_skips);
                                }
                            }
                            catch (Exception)
                            {
                                // ignored
                            }
                        }

                        if (loaded == null)
                            loaded = new ObservableCollection<SkipEntry>();
                        return loaded;
                    };

                    // Reading the per-solution path also sets solution_config_file_storing, which
                    // determines where the next save writes.
                    ObservableCollection<SkipEntry> local_skips = load_skips_data(me.solution_config_file_loading, null);
                    List<SkipEntry> saved_defaults = new List<SkipEntry>();
                    ObservableCollection<SkipEntry> global_skips = load_skips_data(me.global_config_file, saved_defaults);

                    // full_func_name is not a [DataMember], so it is rebuilt from func_name.
                    // Without it, key() and filter would have no full name to use.
                    foreach (SkipEntry q in local_skips)
                        q.full_func_name = q.func_name;
                    foreach (SkipEntry q in global_skips)
                        q.full_func_name = q.func_name;

                    // Entries from the global file get skip_global here, because that flag is not
                    // serialized either. A local entry with the same key is removed, so the global
                    // copy wins.
                    foreach (SkipEntry q in global_skips)
                    {
                        q.skip_global = true;
                        var duplicate = local_skips.FirstOrDefault(local => (local.key() == q.key()));
                        if (duplicate != null)
                            local_skips.Remove(duplicate);
                    }

                    // The combined list has global rules first, then the remaining local rules.
                    foreach (var e2 in local_skips)
                        global_skips.Add(e2);

                    // History rows are cleared along with the rules, so no row keeps pointing at a
                    // SkipEntry from before the reload.
                    history.Clear();
                    skips.Clear();
                    // After the clear, find_skip drops later entries whose key is already present,
                    // so the first of any duplicates is kept.
                    foreach (var e in global_skips)
                        if (find_skip(e.key()) == null)
                            skips.Add(e);

                    // Matching is by key, which for defaults is "•  " followed by the name. Only
                    // skip_enabled is restored. The regex and the name always come from
                    // default_skips.
                    foreach (var e in saved_defaults)
                    {
                        var default_entry = find_default_skip(e.key());
                        if (default_entry != null)
                            default_entry.skip_enabled = e.skip_enabled;
                    }

                    if (show_default_skips)
                        set_default_skips();
                    else
                        remove_default_skips();

                    me.update_history();
                    // Saves the merged list right after loading. Because writes happen only when
                    // the text changes, files are rewritten only when the merge changed them.
                    me.update_skips(false);
                }

                // Settings are copied one by one into this instance, since config is readonly and
                // cannot be replaced. A saved sort column is applied only when it is non-empty.
                if (load_settings)
                {
                    try
                    {
                        string s;
                        using (var x = new StreamReader(me.config_file, Encoding.Unicode, true))
                            s = x.ReadToEnd();
                        StringReader sr = new StringReader(s);
                        XmlReaderSettings settings = new XmlReaderSettings()
                        {
                            CloseInput = true
                        };
                        configdata x2;
                        using (XmlReader reader = XmlReader.Create(sr, settings))
                        {
                            DataContractSerializer ser = new DataContractSerializer(typeof(configdata));
                            x2 = ser.ReadObject(reader) as configdata;
                        }
                        if (x2 != null)
                        {
                            auto_clear = x2.auto_clear;
                            show_all = x2.show_all;
                            split_layout = x2.split_layout;
                            all_templates = x2.all_templates;
                            last_selected_tab = x2.last_selected_tab;
                            show_default_skips = x2.show_default_skips;
                            history_column_widths = x2.history_column_widths;
                            skips_column_widths = x2.skips_column_widths;
                            splitter_p1 = x2.splitter_p1;
                            splitter_p2 = x2.splitter_p2;
                            if (x2.history_sort_column.Length > 0)
                                history_sort_column = x2.history_sort_column;
                            history_sort_ascending = x2.history_sort_ascending;
                            if (x2.skips_sort_column.Length > 0)
                                skips_sort_column = x2.skips_sort_column;
                            skips_sort_ascending = x2.skips_sort_ascending;
                            history_column_indices = x2.history_column_indices;
                            skips_column_indices = x2.skips_column_indices;
                            show_filename_column = x2.show_filename_column;
                            show_module_column = x2.show_module_column;
                            show_time_column = x2.show_time_column;
                            show_event_column = x2.show_event_column;
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
            }

            /// <summary>
            /// Conditional("DEBUG") removes calls to this method unless DEBUG is defined when the
            /// caller is compiled.
            /// </summary>
            [System.Diagnostics.Conditional("DEBUG")]
            private static void report_duplicate(SkipEntry entry)
            {
                MessageBox.Show("Duplicate entry on load: " + entry.key());
            }

            /// <summary>
            /// Removes and then re-adds the default rows, so each default appears once, after all
            /// user rules. These are the same objects as in defaults_list.
            /// </summary>
            internal void set_default_skips()
            {
                remove_default_skips();
                foreach (SkipEntry skip in SkipEntry.defaults_list)
                    skips.Add(skip);
            }

            /// <summary>
            /// Removes default rows one at a time until none remain.
            /// </summary>
            internal void remove_default_skips()
            {
                SkipEntry default_row;
                while (null != (default_row = skips.FirstOrDefault(s => s.is_default)))
                    skips.Remove(default_row);
            }

            /// <summary>
            /// Root object of a rule file. default_skips is null in per-solution files and holds
            /// all of defaults_list in the global file.
            /// </summary>
            [Serializable]
            [DataContract]
            private class serialized_skips
            {
                [DataMember]
                public ObservableCollection<SkipEntry> skips;
                [DataMember]
                public List<SkipEntry> default_skips;
            }
        }

        #endregion config housekeeping

        #region event listeners

        /// <summary>
        /// Reacts only to a solution opening or closing. The other solution events just return
        /// S_OK. Both handlers do nothing when the service is missing or the filter is disabled.
        /// The work runs on the control's dispatcher, or synchronously on the calling thread when
        /// the window does not exist.
        /// </summary>
        private class SolutionEventsListener : IVsSolutionEvents
        {
            private readonly VaDebuggerToolsPackage package;

            public SolutionEventsListener(VaDebuggerToolsPackage package)
            {
                this.package = package;
            }

            public int OnAfterCloseSolution(object pUnkReserved)
            {
                return VSConstants.S_OK;
            }

            public int OnAfterLoadProject(IVsHierarchy pStubHierarchy, IVsHierarchy pRealHierarchy)
            {
                return VSConstants.S_OK;
            }

            public int OnAfterOpenProject(IVsHierarchy pHierarchy, int fAdded)
            {
                return VSConstants.S_OK;
            }

            /// <summary>
            /// get_va(false) creates the service without triggering on_va_loaded, which would
            /// otherwise also load this solution.
            /// </summary>
            public int OnAfterOpenSolution(object pUnkReserved, int fNewSolution)
            {
                if (package.get_va(false) == null)
                    return VSConstants.S_OK;
                if (package.get_va(true).StepFilterIsEnabled() == 0)
                    return VSConstants.S_OK;
                invoke(package.stepFilterControl, solution_opened, true);
                return VSConstants.S_OK;
            }

            public int OnBeforeCloseProject(IVsHierarchy pHierarchy, int fRemoved)
            {
                return VSConstants.S_OK;
            }

            /// <summary>
            /// Runs before the close, so in the synchronous case solution_closing still sees the
            /// closing solution.
            /// </summary>
            public int OnBeforeCloseSolution(object pUnkReserved)
            {
                if (package.get_va(false) == null)
                    return VSConstants.S_OK;
                if (package.get_va(true).StepFilterIsEnabled() == 0)
                    return VSConstants.S_OK;
                invoke(package.stepFilterControl, solution_closing, true);
                return VSConstants.S_OK;
            }

            public int OnBeforeUnloadProject(IVsHierarchy pRealHierarchy, IVsHierarchy pStubHierarchy)
            {
                return VSConstants.S_OK;
            }

            public int OnQueryCloseProject(IVsHierarchy pHierarchy, int fRemoving, ref int pfCancel)
            {
                return VSConstants.S_OK;
            }

            public int OnQueryCloseSolution(object pUnkReserved, ref int pfCancel)
            {
                return VSConstants.S_OK;
            }

            public int OnQueryUnloadProject(IVsHierarchy pRealHierarchy, ref int pfCancel)
            {
                return VSConstants.S_OK;
            }

            /// <summary>
            /// Marks the solution loaded, then reloads rules (not settings), refreshes the control
            /// and resends filters for the newly opened solution.
            /// </summary>
            private void solution_opened()
            {
                package.solution_loaded = true;
                if (package.stepFilterControl != null)
                    package.stepFilterControl.set_solution_loaded(package.solution_loaded);
                package.loadStepFilterState(true, true, false);
            }

            /// <summary>
            /// Clears the loaded flag and the history, then reloads rules in the same way as on
            /// open. That reload also changes solution_config_file_storing for later saves.
            /// </summary>
            private void solution_closing()
            {
                if (package.solution_loaded)
                    package.solution_loaded = false;
                if (package.stepFilterControl != null)
                    package.stepFilterControl.set_solution_loaded(package.solution_loaded);
                package.config.history.Clear();
                package.update_history();
                package.loadStepFilterState(true, true, false);
            }
        }

        /// <summary>
        /// Converts debugger mode changes into history entries and command states. Break mode maps
        /// the last break reason to a StepAction and enables the Spot The Symbol command. Run mode
        /// optionally clears history and resends filters. Design mode ends the service's debug
        /// session.
        /// </summary>
        private class DebuggerEventsListener : IVsDebuggerEvents
        {
            private readonly VaDebuggerToolsPackage package;
            private readonly configdata config;

            public DebuggerEventsListener(VaDebuggerToolsPackage package)
            {
                this.package = package;
                this.config = package.config;
            }

            public int OnModeChange(DBGMODE dbgmodeNew)
            {
                StepAction? reason = null;
                // Edit-and-continue bits are masked out, so break, run and design are recognized
                // in either edit-and-continue state.
                switch (dbgmodeNew & ~DBGMODE.DBGMODE_EncMask)
                {
                    case DBGMODE.DBGMODE_Break:
                        // Break reasons not listed here, such as dbgEventReasonStep, leave reason
                        // null. Step completions are recorded by DebugEventCallback from
                        // step_complete events instead.
                        if (!package.disabled)
                        {
                            switch (package.dte.Debugger.LastBreakReason)
                            {
                                case dbgEventReason.dbgEventReasonBreakpoint:
                                    reason = StepAction.breakpoint;
                                    break;
                                case dbgEventReason.dbgEventReasonExceptionThrown:
                                    reason = StepAction.exception_thrown;
                                    break;
                                case dbgEventReason.dbgEventReasonExceptionNotHandled:
                                    reason = StepAction.exception_not_handled;
                                    break;
                                case dbgEventReason.dbgEventReasonUserBreak:
                                    reason = StepAction.break_next_line;
                                    break;
                                case dbgEventReason.dbgEventReasonContextSwitch:
                                    reason = StepAction.context_switch;
                                    break;
                            }
                        }
                        // The command is enabled only while STSControl.me is null and the service
                        // reports itself enabled. Otherwise its state is left unchanged.
                        if (STSControl.me == null && me != null && me.get_va(true) != null && me.get_va(true).VaIsEnabled() != 0 && me.spotTheSymbolCommand != null && !me.spotTheSymbolCommand.Enabled)
                            me.spotTheSymbolCommand.Enabled = true;
                        break;
                    case DBGMODE.DBGMODE_Run:
                        if (!package.disabled)
                        {
                            // auto_clear is read now, before the work is queued, so a setting
                            // change after this point does not affect this run transition.
                            bool clear = config.auto_clear;
                            invoke(package.stepFilterControl, delegate ()
                            {
                                if (clear)
                                {
                                    config.history.Clear();
                                    package.update_history();
                                }
                                package.activateStepFilter();
                            }, true);
                        }
                        // Leaving break mode disables the Spot The Symbol command again, unless
                        // STSControl.me exists.
                        if (STSControl.me == null && me != null && me.spotTheSymbolCommand != null && me.spotTheSymbolCommand.Enabled)
                            me.spotTheSymbolCommand.Enabled = false;
                        break;
                    // Returning to design mode ends the service's debug session, but only while
                    // the filter is enabled.
                    case DBGMODE.DBGMODE_Design:
                        if (package.get_va(true) != null && !package.disabled)
                            package.get_va(true).EndDebugSession();
                        if (STSControl.me == null && me != null && me.spotTheSymbolCommand != null)
                            me.spotTheSymbolCommand.Enabled = false;
                        break;
                }

                // Null program and thread make LOCKED_TrySkipAdd read the top frame through DTE.
                if (reason.HasValue)
                    package.TrySkipAdd(reason.Value, null, null);
                return VSConstants.S_OK;
            }
        }

        /// <summary>
        /// Owns three COM references kept by on_debugger_detach. Dispose releases each one once and
        /// sets it to null, so a second call, or the finalizer after Dispose, does nothing.
        /// </summary>
        internal class OnDebuggerTerminationData
        {
            internal IDebugProcess2 last_process;
            internal IDebugProgram2 last_program;
            internal IDebugThread2 last_thread;

            /// <summary>
            /// The finalizer releases the references if Dispose was never called, which happens on
            /// the finalizer thread.
            /// </summary>
            ~OnDebuggerTerminationData()
            {
                Dispose();
            }

            internal void Dispose()
            {
                if (last_process != null)
                {
                    Marshal.ReleaseComObject(last_process);
                    last_process = null;
                }
                if (last_program != null)
                {
                    Marshal.ReleaseComObject(last_program);
                    last_program = null;
                }
                if (last_thread != null)
                {
                    Marshal.ReleaseComObject(last_thread);
                    last_thread = null;
                }
            }
        }

        /// <summary>
        /// Receives every debug engine event. It turns tracking on for engine_create, breakpoint2,
        /// native_compile and exception_debug1, and off for session_end. The other listed events
        /// count only while tracking is on. Each counted event installs the service's patches, and
        /// a step_complete event also records a history entry. The event is then passed to
        /// STSControl.me, or its COM references are released.
        /// </summary>
        private class DebugEventCallback : IDebugEventCallback2
        {
            private readonly VaDebuggerToolsPackage package;
            private bool tracking;

            public DebugEventCallback(VaDebuggerToolsPackage package)
            {
                this.package = package;
                this.tracking = false;
            }

            public int Event(IDebugEngine2 pEngine, IDebugProcess2 pProcess, IDebugProgram2 pProgram, IDebugThread2 pThread, IDebugEvent2 pEvent, ref Guid riidEvent, uint dwAttrib)
            {
                bool relevant = false;
                // When an event turns tracking on, it also counts as relevant, so it takes effect
                // in the same call.
                if (riidEvent.Equals(engine_create))
                    this.tracking = relevant = true;
                else if (riidEvent.Equals(breakpoint2))
                    this.tracking = relevant = true;
                else if (riidEvent.Equals(native_compile))
                    this.tracking = relevant = true;
                else if (riidEvent.Equals(exception_debug1))
                    this.tracking = relevant = true;
                else if (riidEvent.Equals(step_complete))
                    relevant = true;
                else if (riidEvent.Equals(exception_debug2))
                    relevant = true;
                else if (riidEvent.Equals(exception_debug3))
                    relevant = true;
                else if (riidEvent.Equals(exception_debug4))
                    relevant = true;
                else if (riidEvent.Equals(token_on_step_complete))
                    relevant = true;
                else if (riidEvent.Equals(message_0))
                    relevant = true;
                else if (riidEvent.Equals(message_1))
                    relevant = true;
                else if (riidEvent.Equals(message_2))
                    relevant = true;
                else if (riidEvent.Equals(message_7))
                    relevant = true;
                else if (riidEvent.Equals(message_15))
                    relevant = true;
                else if (riidEvent.Equals(message_16))
                    relevant = true;
                else if (riidEvent.Equals(session_end))
                    this.tracking = relevant = false;

                // Events outside the list, and listed events that arrive before tracking starts,
                // skip this block but still reach the forwarding or release step below.
                if (relevant && this.tracking)
                {
                    // InstallPatches is called for every relevant event, not once per session.
                    if (package.get_va(true) != null)
                        package.get_va(true).InstallPatches();

                    // Only step completion events with the IDebugStepCompleteEvent90 interface are
                    // recorded. Breakpoints and exceptions reach history through OnModeChange.
                    if (pEvent is IDebugStepCompleteEvent90 && riidEvent.Equals(step_complete))
                    {
                        StepAction my_event;
                        lock (package.last_event)
                        {
                            if (package.last_event.Count > 0)
                            {
                                // Last() of the sorted dictionary is the newest command, and Clear
                                // discards older ones. Example: step_over at 0 s and step_into at
                                // 1 s, completing at 2 s, records "step into". A single command at
                                // 0 s completing at 31 s records "unknown".
                                var latest = package.last_event.Last();
                                package.last_event.Clear();
                                if (DateTime.UtcNow - latest.Key >= package.late_add_time)
                                    my_event = StepAction.unknown;
                                else
                                    my_event = latest.Value;
                            }
                            else
                            {
                                my_event = StepAction.unknown;
                            }
                        }
                        package.TrySkipAdd(my_event, pProgram, pThread);
                    }
                }

                // When STSControl.me exists, it receives all arguments and becomes responsible for
                // them. Otherwise the engine and event are released here, and the program, process
                // and thread go to on_debugger_detach.
                if (STSControl.me != null)
                {
                    STSControl.me.Event(pEngine, pProcess, pProgram, pThread, pEvent, ref riidEvent, dwAttrib);
                }
                else
                {
                    if (pEngine != null)
                        Marshal.ReleaseComObject(pEngine);
                    if (pEvent != null)
                        Marshal.ReleaseComObject(pEvent);
                    package.on_debugger_detach(pProgram, pProcess, pThread);
                }
                return VSConstants.S_OK;
            }

            /// <summary>
            /// Event interface IDs. Event compares riidEvent with them. Only the IDs it tests
            /// affect tracking or recording.
            /// </summary>
            internal static readonly Guid step_complete = new Guid("{0f7f24c1-74d9-4ea6-a3ea-7edb2d81441d}");
            internal static readonly Guid engine_create = new Guid("{2c2b15b7-fc6d-45b3-9622-29665d964a76}");
            internal static readonly Guid event_8764364b = new Guid("{8764364b-0c52-4c7c-af6a-8b19a8c98226}");
            internal static readonly Guid session_end = new Guid("{f199b2c2-88fe-4c5d-a0fd-aa046b0dc0dc}");
            internal static readonly Guid breakpoint1 = new Guid("{2615d9bc-1948-4d21-81ee-7a963f20cf59}");
            internal static readonly Guid breakpoint2 = new Guid("{bac3780f-04da-4726-901c-ba6a4633e1ca}");
            internal static readonly Guid engine_load = new Guid("{3e2a0832-17e1-4886-8c0e-204da242995f}");
            internal static readonly Guid native_compile = new Guid("{96cd11ee-ecd4-4e89-957e-b5d496fc4139}");
            internal static readonly Guid native_logic = new Guid("{e147e9e3-6440-4073-a7b7-a65592c714b5}");
            internal static readonly Guid program_create = new Guid("{2090ccfc-70c5-491d-a5e8-bad2dd9ee3ea}");
            internal static readonly Guid thread_destroy = new Guid("{2c3b7532-a36f-4a6e-9072-49be649b8541}");
            internal static readonly Guid program_load_end = new Guid("{989db083-0d7c-40d1-a9d9-921bf611a4b2}");
            internal static readonly Guid program_unload = new Guid("{3bdb28cf-dbd2-4d24-af03-01072b67eb9e}");
            internal static readonly Guid program = new Guid("{569c4bb1-7b82-46fc-ae28-4536ddad753e}");
            internal static readonly Guid exception_debug1 = new Guid("{b1844850-1349-45d4-9f12-495212f5eb0b}");
            internal static readonly Guid exception_debug2 = new Guid("{e8414a3e-1642-48ec-829e-5f4040e16da9}");
            internal static readonly Guid exception_debug3 = new Guid("{0da4d4cc-2d0b-410f-8d5d-b6b73a5d35d8}");
            internal static readonly Guid exception_debug4 = new Guid("{c703ebea-42e7-4768-85a9-692eecba567b}");
            internal static readonly Guid token_on_step_complete = new Guid("{1dddb704-cf99-4b8a-b746-dabb01dd13a0}");
            internal static readonly Guid message_0 = new Guid("{501c1e21-c557-48b8-ba30-a1eab0bc4a74}");
            internal static readonly Guid message_1 = new Guid("{abb0ca42-f82b-4622-84e4-6903ae90f210}");
            internal static readonly Guid message_2 = new Guid("{c7405d1d-e24b-44e0-b707-d8a5a4e1641b}");
            internal static readonly Guid message_3 = new Guid("{ce6f92d3-4222-4b1e-830d-3ecff112bf22}");
            internal static readonly Guid message_6 = new Guid("{29e2d4a0-503e-4e17-91ea-ea021570a857}");
            internal static readonly Guid message_7 = new Guid("{810b03a0-34ee-4719-ba78-a3cf5bd05ec9}");
            internal static readonly Guid message_15 = new Guid("{04bcb310-5e1a-469c-87c6-4971e6c8483a}");
            internal static readonly Guid message_16 = new Guid("{e3272bca-d51b-4bff-9dab-437716555aee}");
        }

        #endregion event listeners

        #region data

        /// <summary>
        /// One history row, listing a function where the debugger stopped. The per-hit fields
        /// (event text, time, depth, module and flags) belong to the row. Name, file, line,
        /// language and the skip flags pass through to se, so a row and a rule sharing se always
        /// show the same values.
        /// </summary>
        internal class FuncDesc
        {
            private string _last_action;
            private DateTime _last_time;
            private uint _depth;
            private string _module;
            private bool _stale_code;
            private bool _has_debug_info;
            private SkipEntry _se;

            /// <summary>
            /// se must not be null. Almost every property dereferences it without checking.
            /// </summary>
            public FuncDesc(SkipEntry skip)
            {
                se = skip;
            }

            public string last_action
            {
                get { return _last_action; }
                set { _last_action = value; }
            }
            public DateTime last_time
            {
                get { return _last_time; }
                set { _last_time = value; }
            }
            public uint depth
            {
                get { return _depth; }
                set { _depth = value; }
            }
            public string module
            {
                get { return _module; }
                set { _module = value; }
            }
            public bool stale_code
            {
                get { return _stale_code; }
                set { _stale_code = value; }
            }
            public bool has_debug_info
            {
                get { return _has_debug_info; }
                set { _has_debug_info = value; }
            }
            /// <summary>
            /// Writing the name through a row renames the shared rule as well, which changes its
            /// key and its filter.
            /// </summary>
            public string full_func_name
            {
                get { return se.full_func_name; }
                set { se.full_func_name = value; }
            }
            public string func_name
            {
                get { return se.func_name; }
                set { se.func_name = value; }
            }
            public bool skip_global
            {
                get { return se.skip_global; }
                set { se.skip_global = value; }
            }
            public bool skip_enabled
            {
                get { return se.skip_enabled; }
                set { se.skip_enabled = value; }
            }
            public bool all_templates
            {
                get { return se.all_templates; }
                set { se.all_templates = value; }
            }
            public bool is_template
            {
                get { return se.is_template; }
            }
            /// <summary>
            /// Shows the template toggle only when the function is a template and its se is in the
            /// rule list.
            /// </summary>
            public Visibility is_template_visibility
            {
                get
                {
                    if (se.is_template_visibility != Visibility.Visible || is_skip_visibility != Visibility.Visible)
                        return Visibility.Hidden;
                    return Visibility.Visible;
                }
            }
            public string filename
            {
                get { return se.filename; }
                set { se.filename = value; }
            }
            public string filename_rel
            {
                get { return se.filename_rel; }
                set { se.filename_rel = value; }
            }
            public bool is_relative_filename
            {
                get { return se.is_relative_filename; }
            }
            public uint line_number
            {
                get { return se.line_number; }
                set { se.line_number = value; }
            }
            public string description
            {
                get { return se.description; }
                set { se.description = value; }
            }
            public string language
            {
                get { return se.language; }
                set { se.language = value; }
            }

            /// <summary>
            /// Copies only the per-hit fields. The row's file, line and module keep the values from
            /// its first hit, because they live in se or are not copied. It always returns true.
            /// </summary>
            public virtual bool copy(FuncDesc other)
            {
                last_action = other.last_action;
                last_time = other.last_time;
                depth = other.depth;
                stale_code = other.stale_code;
                has_debug_info = other.has_debug_info;
                return true;
            }

            /// <summary>
            /// Replaces the row's rule object. LOCKED_TrySkipAdd uses this so a new row shares an
            /// existing rule found by key.
            /// </summary>
            public virtual void set_skip(SkipEntry skip)
            {
                se = skip;
            }

            public SkipEntry se
            {
                get { return _se; }
                private set { _se = value; }
            }

            /// <summary>
            /// Position in the static history list, found by a linear search, with 0 for the newest
            /// row. It is -1 for a row not in the list.
            /// </summary>
            public int ordinal
            {
                get { return list.IndexOf(this); }
            }

            /// <summary>
            /// Visible only when this exact se object is in the rule list. Contains uses
            /// SkipEntry's default reference equality, so an equal-named copy does not count.
            /// </summary>
            public Visibility is_skip_visibility
            {
                get
                {
                    if (!SkipEntry.list.Contains(se))
                        return Visibility.Hidden;
                    return Visibility.Visible;
                }
            }

            public string filename_listview_tooltip
            {
                get { return se.filename_listview_tooltip; }
            }

            public string filename_listview
            {
                get { return se.filename_listview; }
            }

            /// <summary>
            /// The single history collection shared by configdata.history, ordinal and all views.
            /// </summary>
            public static readonly ObservableCollection<FuncDesc> list = new ObservableCollection<FuncDesc>();
        }

        /// <summary>
        /// One skip rule. The [DataMember] fields are saved. full_func_name, skip_global,
        /// is_default and override_regex are not; load rebuilds the first two from func_name and
        /// from the file each rule came from. Rules are identified by key() rather than by object.
        /// </summary>
        [Serializable]
        [DataContract]
        internal class SkipEntry
        {
            /// <summary>
            /// Not serialized. configdata.load sets it equal to func_name, so after a reload the
            /// two names always match.
            /// </summary>
            public string full_func_name { get; set; }
            [DataMember]
            public string func_name { get; set; }
            /// <summary>
            /// Not serialized. It is rebuilt from which file the rule was loaded from, and it
            /// decides which file save writes the rule to.
            /// </summary>
            public bool skip_global { get; set; }
            [DataMember]
            public bool skip_enabled { get; set; }
            [DataMember]
            [DefaultValue(false)]
            public bool all_templates { get; set; }
            [DataMember]
            public string filename { get; set; }
            [DefaultValue("")]
            [DataMember]
            public string filename_rel { get; set; }
            [DataMember]
            public uint line_number { get; set; }
            [DefaultValue("")]
            [DataMember]
            public string description { get; set; }
            [DefaultValue("C++")]
            [DataMember]
            public string language { get; set; }

            public int ordinal
            {
                get { return list.IndexOf(this); }
            }

            /// <summary>
            /// Set only by from_default. Default rules cannot be deleted, are saved only in the
            /// global file, and are sent to the service only when enabled.
            /// </summary>
            public bool is_default { get; set; }
            /// <summary>
            /// A ready-made regex that replaces the generated filter. from_default copies the
            /// built-in filter text into it.
            /// </summary>
            public string override_regex { get; set; }

            /// <summary>
            /// The base version does nothing and returns false, so LOCKED_TrySkipAdd never reports
            /// a rule change from this call.
            /// </summary>
            public virtual bool merge(SkipEntry other)
            {
                return false;
            }

            /// <summary>
            /// Builds a built-in rule whose name, full name and description are "•  " plus the
            /// record's name, and whose regex is the record's filter. It is global, default and
            /// template-wide. all_templates is left false, which puts it in activateStepFilter's
            /// first pass.
            /// </summary>
            public static SkipEntry from_default(default_skip skip)
            {
                SkipEntry entry = new SkipEntry();
                entry.full_func_name = entry.func_name = entry.description = "•  " + skip.name;
                entry.override_regex = skip.filter;
                entry.is_default = true;
                entry.skip_global = true;
                entry.skip_enabled = skip.enabled;
                entry.language = skip.language;
                return entry;
            }

            /// <summary>
            /// Identity used for lookups, duplicate removal and default-state restore. It is the
            /// full name when that is non-empty, otherwise the short name.
            /// </summary>
            public virtual string key()
            {
                if (full_func_name != null && full_func_name.Length > 0)
                    return full_func_name;
                return func_name;
            }

            /// <summary>
            /// Regex sent to the service. override_regex wins when set. Otherwise the full name is
            /// escaped for "*", "+", "[", "]" and empty "()" pairs only, so other characters such
            /// as "." or "?" stay as regex syntax. Example: "std::vector&lt;int&gt;::operator[]"
            /// becomes "std::vector&lt;int&gt;::operator\[\]", and with all_templates it becomes
            /// "std::vector&lt;.*?&gt;::operator\[\]".
            /// </summary>
            public string filter
            {
                get
                {
                    if (override_regex != null && override_regex.Length > 0)
                        return override_regex;

                    // full_func_name must be non-null here, which configdata.load guarantees for
                    // loaded rules by copying func_name into it.
                    string regex = full_func_name;
                    regex = regex.Replace("*", "\\*");
                    regex = regex.Replace("+", "\\+");
                    regex = regex.Replace("[", "\\[");
                    regex = regex.Replace("]", "\\]");
                    regex = regex.Replace("()", "\\(\\)");
                    // With all_templates, every top-level template argument list is replaced by
                    // ".*?", so one rule covers every instantiation.
                    if (all_templates)
                        replace_template_args(ref regex, ".*?");
                    return regex;
                }
            }

            /// <summary>
            /// Replaces the text inside each outermost pair of angle brackets, leaving nested
            /// brackets inside that text untouched. Example: "map&lt;int,vector&lt;int&gt;&gt;::f"
            /// with ".*?" becomes "map&lt;.*?&gt;::f". A name without brackets is returned
            /// unchanged.
            /// </summary>
            public static void replace_template_args(ref string name, string replacement)
            {
                int depth = 0;
                int start = 0;
                for (int i = 0; i < name.Length; i++)
                {
                    switch (name[i])
                    {
                        case '<':
                            if (++depth == 1)
                                start = i;
                            break;
                        case '>':
                            if (--depth == 0)
                            {
                                // start points at the "<" that raised depth to 1. Removing the i -
                                // start - 1 characters between the brackets and inserting the
                                // replacement keeps both brackets.
                                name = name.Remove(start + 1, i - start - 1);
                                name = name.Insert(start + 1, replacement);
                                // After the insert, start + 1 + replacement.Length is the index of the
                                // matching ">". The loop's i++ then continues from the character
                                // after it.
                                i = start + 1 + replacement.Length;
                            }
                            break;
                    }
                }
            }

            /// <summary>
            /// Default rules always count as templates. Other rules count when the full name
            /// contains both "&lt;" and "&gt;". This decides whether the template toggle is shown.
            /// </summary>
            public bool is_template
            {
                get
                {
                    if (is_default)
                        return true;
                    return full_func_name.IndexOf('<') != -1 && full_func_name.IndexOf('>') != -1;
                }
            }

            public Visibility is_template_visibility
            {
                get
                {
                    if (!is_template)
                        return Visibility.Hidden;
                    return Visibility.Visible;
                }
            }

            public Visibility is_template_notdefault_visibility
            {
                get
                {
                    if (is_default || !is_template)
                        return Visibility.Hidden;
                    return Visibility.Visible;
                }
            }

            public Visibility is_notdefault_visibility
            {
                get
                {
                    if (is_default)
                        return Visibility.Hidden;
                    return Visibility.Visible;
                }
            }

            /// <summary>
            /// Only user rules can be made global, and only while the control reports a solution
            /// loaded. Both the static me and its control must exist when a binding reads this.
            /// </summary>
            public bool is_global_skip_enabled
            {
                get { return !is_default && me.stepFilterControl.is_solution_loaded(); }
            }

            /// <summary>
            /// Hidden when there is no package, or when nothing is selected in skip_list. With a
            /// package present, the control must exist.
            /// </summary>
            public Visibility is_any_skip_selected_visibility
            {
                get
                {
                    if (me == null || me.stepFilterControl.skip_list.SelectedItems.Count <= 0)
                        return Visibility.Hidden;
                    return Visibility.Visible;
                }
            }

            /// <summary>
            /// A relative path is used only for local rules while a solution is loaded and a
            /// relative path is stored. Global rules always show and open the absolute path.
            /// </summary>
            public bool is_relative_filename
            {
                get { return !skip_global && is_global_skip_enabled && !string.IsNullOrEmpty(filename_rel); }
            }

            public string filename_listview_tooltip
            {
                get
                {
                    string name = is_relative_filename ? filename_rel : filename;
                    if (string.IsNullOrWhiteSpace(name))
                        return "";
                    if (is_relative_filename)
                    {
                        if (name.StartsWith("./") || name.StartsWith(".\\"))
                            name = "$(SolutionDir)\\" + name.Substring(2);
                    }
                    return name + "\nLine: " + line_number.ToString();
                }
            }

            public string filename_listview
            {
                get
                {
                    if (filename == null || filename.Length == 0)
                        return "";
                    if (line_number == 0)
                        return CollapseFilenameConverter.CollapseFilename(filename);
                    return CollapseFilenameConverter.CollapseFilename(filename) + " (" + line_number.ToString() + ")";
                }
            }

            /// <summary>
            /// The single rule collection behind configdata.skips. It holds user rules and, when
            /// shown, the default rows.
            /// </summary>
            public static readonly ObservableCollection<SkipEntry> list = new ObservableCollection<SkipEntry>();
            /// <summary>
            /// Built once, when the type is first used, from default_skips. These same objects are
            /// added to and removed from list, so their enabled state is shared.
            /// </summary>
            public static readonly List<SkipEntry> defaults_list = new List<SkipEntry>(default_skips.ConvertAll(skip => from_default(skip)));

            public delegate void changed_handler();
        }

        /// <summary>
        /// Action type used by UpdateEnabledField. It receives the clicked row's FuncDesc and a
        /// value given by the caller.
        /// </summary>
        private delegate void SkipFunc<ItemClass>(FuncDesc fd, ItemClass param);

        /// <summary>
        /// Why the debugger stopped. Each value has display text in actions. unknown marks step
        /// completions with no recorded command younger than late_add_time.
        /// </summary>
        private enum StepAction
        {
            step_into = 0,
            step_over = 1,
            step_out = 2,
            run_to_cursor = 3,
            breakpoint = 4,
            exception_thrown = 5,
            exception_not_handled = 6,
            break_next_line = 7,
            context_switch = 8,
            unknown = 9,
        }

        #endregion data
    }
}
