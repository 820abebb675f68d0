using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using DradaVia.SourceLinks;
using GitHubPlugin;
using SourceLinksHost;
using Xunit;

namespace Tests.GitHub
{
    public class GitHubPluginTests
    {
        /// <summary>
        /// Static fields initialise in textual order, so port is chosen before repo and server use
        /// it. FreePort takes the port the system gives for port 0 and releases it for the server
        /// to bind.
        /// </summary>
        static readonly int port = FreePort();
        static readonly string repo = $"http://127.0.0.1:{port}/octo/demo";
        static readonly GitHubApi.Server server = new GitHubApi.Server(port, Data());
        readonly Guid linkId = Guid.NewGuid();

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        static string Data()
        {
            string file = Path.GetTempFileName();
            // The title's angle brackets and the & of the last comment check the tooltip's
            // escaping.
            File.WriteAllText(file, @"{""token"":""s3cret"",""repos"":{""octo/demo"":[{""number"":1,""title"":""Crash <Ctrl>"",""state"":""open"",
                ""user"":{""login"":""mona""},""body"":"""",""comments"":[{""user"":{""login"":""hubot""},""body"":""first""},{""user"":{""login"":""mona""},""body"":""fixed & done""}]}]}}");
            return file;
        }

        // The host's path: factory from the plug-in assembly, one plug-in per link id, settings in its store.
        IPlugin Plugin(params string[] settings)
        {
            var factory = Program.LoadFactory(typeof(GitHubConfigDlg).Assembly.Location);
            var type = factory.GetType().Assembly.GetType("GitHubPlugin.GitHubPlugin");
            // The one-parameter GetSettingsStore is generic in the plug-in type, so it is made
            // concrete with the GitHubPlugin type from the loaded assembly.
            var get = typeof(PluginUtils).GetMethods().First(m => m.Name == "GetSettingsStore" && m.GetParameters().Length == 1);
            // Settings arrive as pairs, with a name at each even index and its value after it. The
            // store is disposed before the plug-in is created.
            using (var store = (IPluginSettingsStore)get.MakeGenericMethod(type).Invoke(null, new object[] { linkId }))
                for (int i = 0; i < settings.Length; i += 2)
                    store[settings[i]] = settings[i + 1];
            return factory.CreatePlugin(linkId);
        }

        static string Call(IPlugin plugin, string member, params string[] fields) => Program.Call(plugin, member, Program.CreateContext(fields));

        [Fact]
        public void TooltipHasTitleStateAndLastComment_UrlIsTheIssuePage()
        {
            var plugin = Plugin("authentication_type", "token", "token", "s3cret", "repository_location", "url", "url", repo, "show_last_comment", "True");
            var tooltip = Call(plugin, "tooltip", "ValueText=1");
            Assert.Contains("<Bold>Crash &lt;Ctrl&gt;</Bold> (open)<LineBreak /><Italic>mona:</Italic><LineBreak />fixed &amp; done", tooltip);
            Assert.Equal(repo + "/issues/1", Call(plugin, "url", "ValueText=1"));
            PluginUtils.DeleteSettingsStore(linkId);
        }

        [Fact]
        public void UnknownIssueAndWrongOrMissingTokenGiveAShortMessage_BasicSignInPasses()
        {
            Assert.Contains("(404)", Call(Plugin("authentication_type", "token", "token", "s3cret", "repository_location", "url", "url", repo), "tooltip", "ValueText=7"));
            Assert.Contains("(401)", Call(Plugin("authentication_type", "token", "token", "wrong"), "tooltip", "ValueText=1"));
            Assert.Contains("(401)", Call(Plugin("authentication_type", "unauthenticated"), "tooltip", "ValueText=1"));
            Assert.Contains("(open)", Call(Plugin("authentication_type", "username_password", "username", "mona", "password", "s3cret"), "tooltip", "ValueText=1"));
            PluginUtils.DeleteSettingsStore(linkId);
        }

        [Fact]
        public void RepositoryComesFromTheGitCommandInTheSolutionFolder_AndAFailingCommandIsReported()
        {
            string dir = Path.Combine(Path.GetTempPath(), linkId.ToString());
            Directory.CreateDirectory(dir);
            var plugin = Plugin("git_command", "git remote get-url origin");
            // Before git init, the command fails: the url is null and the tooltip reports the
            // failure. Once the remote is added, its SSH address is expected to become the https
            // page of issue 3.
            Assert.Null(Call(plugin, "url", "ValueText=3", $"SolutionName={dir}/a.sln"));
            Assert.Contains("failed:", Call(plugin, "tooltip", "ValueText=3", $"FileName={dir}/a.cpp"));
            Process.Start("git", $"-C {dir} init -q").WaitForExit();
            Process.Start("git", $"-C {dir} remote add origin git@github.com:octo/demo.git").WaitForExit();
            Assert.Equal("https://github.com/octo/demo/issues/3", Call(plugin, "url", "ValueText=3", $"SolutionName={dir}/a.sln"));
            Directory.Delete(dir, true);
            PluginUtils.DeleteSettingsStore(linkId);
        }

        // Drives the open dialog from a timer in its modal loop; needs a display (xvfb-run).
        static void Configure(IPlugin plugin, Action<GitHubConfigDlg> edit)
        {
            // A Windows Forms timer ticks on the message loop that the modal dialog runs, so its
            // handler finds the open dialog. It stops itself first, so the edit runs once.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var dlg = Application.OpenForms.OfType<GitHubConfigDlg>().FirstOrDefault();
                if (dlg != null)
                {
                    timer.Stop();
                    edit(dlg);
                }
            };
            timer.Start();
            Call(plugin, "configure");
        }

        /// <summary>
        /// Searches nested controls too; a name that matches nothing throws at [0].
        /// </summary>
        static T Find<T>(Form dlg, string name) where T : Control => (T)dlg.Controls.Find(name, true)[0];

        [Fact]
        public void ConfigureDialogOkSavesTheSettingsAndCancelLeavesThem()
        {
            Configure(Plugin(), dlg =>
            {
                Find<RadioButton>(dlg, "radio_at_token").Checked = true;
                Find<TextBox>(dlg, "textBox_token").Text = "s3cret";
                Find<RadioButton>(dlg, "radio_rl_url").Checked = true;
                Find<TextBox>(dlg, "textBox_url").Text = repo;
                Find<CheckBox>(dlg, "checkBox_show_last_comment").Checked = true;
                Find<Button>(dlg, "button_ok").PerformClick();
            });
            Assert.Contains("fixed &amp; done", Call(Plugin(), "tooltip", "ValueText=1"));
            Configure(Plugin(), dlg =>
            {
                Find<TextBox>(dlg, "textBox_url").Text = "example.com/o/r";
                // Cancel keeps the typed URL out of the store, so the next plug-in still links to
                // repo.
                Find<Button>(dlg, "button_cancel").PerformClick();
            });
            Assert.Equal(repo + "/issues/1", Call(Plugin(), "url", "ValueText=1"));
            PluginUtils.DeleteSettingsStore(linkId);
        }

        [Fact]
        public void HostContextAnswersNamedPropertiesThroughItsProxyAndPrints()
        {
            // IS_MOUSE_EVENT is not a MarkerContext field, so it goes to the proxy, parsed to the
            // bool true. CaretBounds, never given, gives null.
            var ctx = Program.CreateContext(new[] { "ValueText=12", "Line=3", "Url=http://x/12", "Exe=cmd", "IS_MOUSE_EVENT=true" });
            Assert.Equal(true, ctx.GetNamedProperty(MarkerContext.NamedProperties.IsMouseEvent));
            Assert.Null(ctx.GetNamedProperty(MarkerContext.NamedProperties.CaretBounds));
            // Replace makes the expected text hold whatever the platform's line ending.
            Assert.Equal("SolutionName: \nProjectName: \nFileName: \nLine: 3\nColumn: 0\nLineText: ''\nMarkerText: ''\nKeywordText: ''\nValueText: '12'\nUrl: 'http://x/12'",
                ctx.ToString().Replace(Environment.NewLine, "\n"));
        }
    }
}
