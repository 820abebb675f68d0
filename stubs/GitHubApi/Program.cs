/*
 * Stands in for GitHub's REST API on this machine: an HTTP server on 127.0.0.1 that answers the two
 * requests the GitHub plug-in makes from a JSON data file:
 *   GET /api/v3/repos/{owner}/{repo}/issues/{n}             the issue, "comments" being its count
 *   GET /api/v3/repos/{owner}/{repo}/issues/{n}/comments    oldest first, per_page and page
 * Data file: {"token": "...", "repos": {"owner/repo": [{"number": 1, "title": "...", "state": "open",
 *   "user": {"login": "..."}, "body": "...", "comments": [{"user": {"login": "..."}, "body": "..."}]}]}}
 * With a "token" every request must carry it ("token ..." or as Basic password), else 401.
 * Usage: GitHubApi <port> <data.json>    Enter stops it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;

namespace GitHubApi
{
    public class Server : IDisposable
    {
        /// <summary>
        /// Paths carry the /api/v3 prefix that GitHub Enterprise Server uses, while api.github.com
        /// serves the same requests without it.
        /// </summary>
        static readonly Regex route = new Regex(@"^/api/v3/repos/([^/]+/[^/]+)/issues/(\d+)(/comments)?$");
        readonly JavaScriptSerializer json = new JavaScriptSerializer();
        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, object> data;

        public Server(int port, string dataFile)
        {
            data = (Dictionary<string, object>)json.DeserializeObject(File.ReadAllText(dataFile));
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                int status = Answer(context.Request, out object body);
                byte[] bytes = Encoding.UTF8.GetBytes(json.Serialize(body));
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        int Answer(HttpListenerRequest request, out object body)
        {
            body = new Dictionary<string, object> { ["message"] = "Not Found" };
            if (string.IsNullOrEmpty(request.UserAgent))
            {
                body = new Dictionary<string, object> { ["message"] = "Request forbidden: a User-Agent header is required" };
                return 403;
            }
            if (data.TryGetValue("token", out object token))
            {
                string auth = request.Headers["Authorization"] ?? "";
                if (auth.StartsWith("Basic "))
                    auth = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6)));
                if (auth != "token " + token && !auth.EndsWith(":" + token))
                {
                    body = new Dictionary<string, object> { ["message"] = "Bad credentials" };
                    return 401;
                }
            }
            var m = route.Match(request.Url.AbsolutePath);
            var repos = (Dictionary<string, object>)data["repos"];
            if (!m.Success || !repos.TryGetValue(m.Groups[1].Value, out object issues))
                return 404;
            var issue = ((object[])issues).Cast<Dictionary<string, object>>().FirstOrDefault(i => i["number"].ToString() == m.Groups[2].Value);
            if (issue == null)
                return 404;
            var comments = issue.TryGetValue("comments", out object c) ? (object[])c : new object[0];
            if (m.Groups[3].Success)
            {
                // No upper limit is put on per_page here, unlike GitHub, which returns at most 100
                // items a page.
                int perPage = int.Parse(request.QueryString["per_page"] ?? "30"), page = int.Parse(request.QueryString["page"] ?? "1");
                body = comments.Skip((page - 1) * perPage).Take(perPage).ToArray();
            }
            else
            {
                // Only the data file's fields come back, with comments turned into their count.
                // GitHub's issue also carries fields this stub never adds, such as html_url and
                // its timestamps.
                body = new Dictionary<string, object>(issue) { ["comments"] = comments.Length };
            }
            return 200;
        }

        public void Dispose()
        {
            listener.Close();
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            using (new Server(int.Parse(args[0]), args[1]))
            {
                Console.WriteLine($"GitHub API stand-in on http://127.0.0.1:{args[0]}/ - press Enter to stop");
                Console.ReadLine();
            }
        }
    }
}
