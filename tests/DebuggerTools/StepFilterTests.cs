using System;
using System.IO;
using System.Linq;
using DradaVia.VaDebuggerTools;
using Microsoft.Win32;
using VaNativeCore;
using Xunit;
using SkipEntry = DradaVia.VaDebuggerTools.VaDebuggerToolsPackage.SkipEntry;

namespace Tests.DebuggerTools
{
    // The package with the native core's stand-in, its data folder under a temporary folder named
    // by the registry (Mono emulates it).
    public class StepFilterTests : IDisposable
    {
        const string key = @"HKEY_CURRENT_USER\Software\TelvoVan";
        readonly string dir = Path.Combine(Path.GetTempPath(), "vadbg-" + Guid.NewGuid().ToString("N"));
        readonly VaDebuggerToolsPackage package = new VaDebuggerToolsPackage();
        readonly DebuggerToolService core = new DebuggerToolService();

        public StepFilterTests()
        {
            Registry.SetValue(key, "UserRoamingDataDir", Path.Combine(dir, "roaming"));
            // The static me property is set to this test's package, hence the null target.
            typeof(VaDebuggerToolsPackage).GetProperty("me").SetValue(null, package);
            package.va = core;
        }

        public void Dispose()
        {
            using (var values = Registry.CurrentUser.OpenSubKey(@"Software\TelvoVan", true))
                foreach (var name in new[] { "UserRoamingDataDir", "UserDataDir" })
                    values.DeleteValue(name, false);
            package.config.skips.Clear();
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }

        [Fact]
        public void SettingsAreSavedAndLoadedBackOnlyWhileTheFilterIsOn()
        {
            package.config.auto_clear = false;
            package.config.skips_sort_column = "File";
            package.config.history_column_widths["Time"] = 42;
            package.saveStepFilterState(false, true);

            package.config.auto_clear = true;
            package.config.skips_sort_column = "Function";
            package.config.history_column_widths = null;
            core.step_filter_enabled = 0;
            package.saveStepFilterState(false, true);   // the core reports the filter off: nothing written
            package.loadStepFilterState(false, false, true);

            // The load restores the first save's values over the ones set in memory after it.
            Assert.False(package.config.auto_clear);
            Assert.Equal("File", package.config.skips_sort_column);
            Assert.Equal(42, package.config.history_column_widths["Time"]);
            Assert.True(File.Exists(Path.Combine(dir, "roaming", "DebuggerTools", "config.vadbg")));
        }

        [Fact]
        public void RulesArePushedInOrderWithTheirEnabledFlags()
        {
            // defaults_list is static and shared by every test, so its first entry is switched off
            // only for this push and switched back on in finally.
            var off_default = SkipEntry.defaults_list[0];
            off_default.skip_enabled = false;
            try
            {
                package.config.skips.Add(new SkipEntry { full_func_name = "A<int>::f", all_templates = true, skip_enabled = true, language = "C++" });
                package.config.skips.Add(new SkipEntry { full_func_name = "B::operator[]", skip_enabled = false, language = "C++" });
                package.config.set_default_skips();   // shown defaults are pushed once, from the defaults
                package.activateStepFilter();
            }
            finally
            {
                off_default.skip_enabled = true;
            }

            // In the expected order, the disabled user rule comes first with flag 0, then the
            // enabled defaults, then the enabled user rule. The switched-off default is not pushed
            // at all. Brackets are escaped, and all_templates turns A<int> into A<.*?>.
            var expected = new[] { "C++ B::operator\\[\\] 0" }
                .Concat(SkipEntry.defaults_list.Skip(1).Select(d => "C++ " + d.override_regex + " 1"))
                .Concat(new[] { "C++ A<.*?>::f 1" });
            Assert.Equal(expected, core.rules);
        }

        [Fact]
        public void TemplateArgumentsAreCollapsedAtTheOutermostBrackets()
        {
            string name = "std::map<int,std::vector<int>>::find<char>";
            // Only the outermost brackets are replaced, so map<int,std::vector<int>> becomes
            // map<...> as one unit and find<char> becomes find<...>.
            SkipEntry.replace_template_args(ref name, "...");
            Assert.Equal("std::map<...>::find<...>", name);
        }

        [Fact]
        public void DataFolderComesFromTheRegistry()
        {
            Assert.Equal(Path.Combine(dir, "roaming", "DebuggerTools"), package.global_config_folder);
            // With the roaming value empty, the folder falls back to UserDataDir, and reading
            // global_config_folder creates it there.
            Registry.SetValue(key, "UserRoamingDataDir", "");
            Registry.SetValue(key, "UserDataDir", Path.Combine(dir, "local"));
            Assert.Equal(Path.Combine(dir, "local", "DebuggerTools"), package.global_config_folder);
            Assert.True(Directory.Exists(Path.Combine(dir, "local", "DebuggerTools")));
        }
    }
}
