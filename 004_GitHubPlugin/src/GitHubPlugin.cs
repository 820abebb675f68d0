/*
 * The plug-in of one Source Links link whose value text is a GitHub issue number. Its settings, a
 * GitHubConfigDlg.GitHubConfigData kept one store key per field, say where the repository is and
 * how to sign in to GitHub's REST API. The tooltip shows the issue's title, state and, when asked,
 * its last comment; the URL and Execute give the issue's web page.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Script.Serialization;
using DradaVia.SourceLinks;
using Microsoft.VisualStudio.Shell;

namespace GitHubPlugin
{
    /// <summary>
    /// The fixed GUID names the plug-in's settings file in the link's settings folder.
    /// </summary>
    [Guid("40d5cac8-f732-4d61-8019-86c6d054ac30")]
    class GitHubPlugin : IPlugin
    {
        /// <summary>
        /// The link whose settings store the constructor reads and Configure writes.
        /// </summary>
        readonly Guid linkId;
        readonly GitHubConfigDlg.GitHubConfigData config = new GitHubConfigDlg.GitHubConfigData();

        // https://host[:port]/owner/repo(.git) or git@host:owner/repo(.git)
        static readonly Regex repositoryRegex = new Regex(@"^(?:(?<scheme>https?)://(?:[^@/]*@)?(?<host>[^/]+)/|git@(?<host>[^:]+):)(?<owner>[^/]+)/(?<repo>[^/]+?)(?:\.git)?/*$");

        /// <summary>
        /// Loads each config field from the store under the field's own name, keeping the current
        /// value when a key is absent. Configure writes back under the same names, so renaming a
        /// field leaves its stored value unread.
        /// </summary>
        public GitHubPlugin(Guid linkId)
        {
            this.linkId = linkId;
            using (var store = PluginUtils.GetSettingsStore<GitHubPlugin>(linkId))
            {
                config.authentication_type = store.GetValueOrDefaultAs(nameof(config.authentication_type), config.authentication_type);
                config.username = store.GetValueOrDefault(nameof(config.username), config.username);
                config.password = store.GetValueOrDefault(nameof(config.password), config.password);
                config.token = store.GetValueOrDefault(nameof(config.token), config.token);
                config.repository_location = store.GetValueOrDefaultAs(nameof(config.repository_location), config.repository_location);
                config.url = store.GetValueOrDefault(nameof(config.url), config.url);
                config.git_command = store.GetValueOrDefault(nameof(config.git_command), config.git_command);
                config.show_last_comment = store.GetValueOrDefaultAs(nameof(config.show_last_comment), config.show_last_comment);
            }
        }

        public PluginFlags Flags
        {
            get { return PluginFlags.OverrideUrl | PluginFlags.OverrideExecute | PluginFlags.Configurable; }
        }

        /// <summary>
        /// Fetches the issue JSON and builds markup from the bold title and the state. Any failure,
        /// from git, the regex, the network or a missing field, becomes a plain-text tooltip
        /// prefixed "GitHub: ".
        /// </summary>
        public string GetTooltip(MarkerContext ctx)
        {
            try
            {
                string url = GetIssueUrl(ctx, true);
                var issue = (IDictionary<string, object>)Request(url);
                var markup = new StringBuilder();
                markup.Append("<b>").Append(Encode(issue["title"])).Append("</b> (").Append(Encode(issue["state"])).Append(")");
                // With show_last_comment off, or zero comments, no second request is made. With 7
                // comments, the request asks for per_page=1&page=7.
                if (config.show_last_comment && 0 < (int)issue["comments"])
                {
                    // One comment per page, so the page numbered by the count holds the last one.
                    var comments = (object[])Request(url + "/comments?per_page=1&page=" + issue["comments"]);
                    // An empty page makes this index -1 and throws, which the catch turns into the
                    // error tooltip.
                    var comment = (IDictionary<string, object>)comments[comments.Length - 1];
                    var user = (IDictionary<string, object>)comment["user"];
                    markup.Append("<br/><i>").Append(Encode(user["login"])).Append(":</i><br/>").Append(Encode(comment["body"]));
                }
                return PluginUtils.WrapMarkupInXAML(markup.ToString());
            }
            catch (Exception ex)
            {
                return PluginUtils.WrapTextInXAML("GitHub: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the repository cannot be determined, so Execute
        /// opens nothing.
        /// </summary>
        public string GetUrl(MarkerContext ctx)
        {
            try
            {
                return GetIssueUrl(ctx, false);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void Execute(MarkerContext ctx)
        {
            string url = GetUrl(ctx);
            if (url != null)
            {
                VsShellUtilities.OpenBrowser(url);
            }
        }

        /// <summary>
        /// OverrideContextExecute and OverrideRegex are not in Flags: the host keeps its own.
        /// </summary>
        public void ContextExecute(MarkerContext ctx)
        {
        }

        public string GetRegex()
        {
            return null;
        }

        /// <summary>
        /// Saves only when the dialog returns true. Enums and the bool are stored with ToString,
        /// the form the constructor reads back.
        /// </summary>
        public void Configure()
        {
            if (GitHubConfigDlg.Show(config))
            {
                using (var store = PluginUtils.GetSettingsStore<GitHubPlugin>(linkId))
                {
                    store[nameof(config.authentication_type)] = config.authentication_type.ToString();
                    store[nameof(config.username)] = config.username;
                    store[nameof(config.password)] = config.password;
                    store[nameof(config.token)] = config.token;
                    store[nameof(config.repository_location)] = config.repository_location.ToString();
                    store[nameof(config.url)] = config.url;
                    store[nameof(config.git_command)] = config.git_command;
                    store[nameof(config.show_last_comment)] = config.show_last_comment.ToString();
                }
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// The issue's web page, or with api its REST resource: api.github.com for github.com, the
        /// GitHub Enterprise form {scheme}://{host}/api/v3 for any other host.
        /// </summary>
        string GetIssueUrl(MarkerContext ctx, bool api)
        {
            // With the git location, the remote comes from running the configured command;
            // otherwise the URL from the settings is used.
            string remote = config.url;
            if (config.repository_location == GitHubConfigDlg.GitHubConfigData.RepositoryLocation.git)
            {
                remote = RunGitCommand(ctx);
            }
            var m = repositoryRegex.Match((remote ?? "").Trim());
            if (!m.Success)
            {
                throw new InvalidOperationException("no GitHub repository in '" + remote + "'");
            }
            string scheme = m.Groups["scheme"].Success ? m.Groups["scheme"].Value : "https";
            string host = m.Groups["host"].Value;
            string root = !api ? scheme + "://" + host
                : host.Equals("github.com", StringComparison.OrdinalIgnoreCase) ? "https://api.github.com/repos"
                : scheme + "://" + host + "/api/v3/repos";
            return root + "/" + m.Groups["owner"].Value + "/" + m.Groups["repo"].Value + "/issues/" + ctx.ValueText;
        }

        /// <summary>
        /// Runs the git command in the solution's folder (the file's when there is no solution path)
        /// and returns what it prints, the remote's URL.
        /// </summary>
        string RunGitCommand(MarkerContext ctx)
        {
            // Splits the command into program and arguments. A leading quoted path is taken whole
            // and unquoted, so "git remote get-url origin" gives program git with arguments
            // "remote get-url origin".
            var command = Regex.Match(config.git_command ?? "", @"^\s*(""[^""]*""|\S+)\s*(.*)$");
            var info = new ProcessStartInfo(command.Groups[1].Value.Trim('"'), command.Groups[2].Value)
            {
                WorkingDirectory = Path.GetDirectoryName(Path.IsPathRooted(ctx.SolutionName ?? "") ? ctx.SolutionName : ctx.FileName),
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (var git = Process.Start(info))
            {
                string output = git.StandardOutput.ReadToEnd();
                string error = git.StandardError.ReadToEnd();
                git.WaitForExit();
                // A nonzero exit code becomes an exception carrying the trimmed stderr text.
                if (0 != git.ExitCode)
                {
                    throw new InvalidOperationException("'" + config.git_command + "' failed: " + error.Trim());
                }
                return output;
            }
        }

        /// <summary>
        /// Sends a GET with a User-Agent and returns the parsed JSON, with objects as dictionaries
        /// and arrays as object arrays. username_password sends Basic with base64 of
        /// username:password, token sends "token &lt;value&gt;", and any other type sends no
        /// credentials. HTTP errors throw from GetResponse.
        /// </summary>
        object Request(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.UserAgent = "GitHubPlugin";
            if (config.authentication_type == GitHubConfigDlg.GitHubConfigData.AuthenticationType.username_password)
            {
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(config.username + ":" + config.password));
            }
            else if (config.authentication_type == GitHubConfigDlg.GitHubConfigData.AuthenticationType.token)
            {
                request.Headers[HttpRequestHeader.Authorization] = "token " + config.token;
            }
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return new JavaScriptSerializer().DeserializeObject(reader.ReadToEnd());
            }
        }

        static string Encode(object text)
        {
            // HTML-encodes the value, with null becoming empty through Convert.ToString, and turns
            // each \n or \r\n into <br/>, so multi-line comment bodies keep their breaks.
            return Regex.Replace(HttpUtility.HtmlEncode(Convert.ToString(text)), "\r?\n", "<br/>");
        }
    }
}
