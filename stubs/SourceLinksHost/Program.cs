/*
 * Stands in for the Source Links host (the product) for one plug-in: loads the plug-in assembly,
 * finds its IPluginFactory, creates the plug-in for a link id, creates a MarkerContext by
 * reflection (its only constructor is private and takes the host's named-property proxy), calls
 * the member asked for and prints the result.
 * Usage: SourceLinksHost <plugin.dll> <link id> tooltip|url|configure [Field=value ...]
 * A Field is a MarkerContext field (ValueText=12, FileName=/src/a.cpp, Line=3); any other name is
 * a named property the proxy answers (IS_MOUSE_EVENT=true).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DradaVia.SourceLinks;

namespace SourceLinksHost
{
    public static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            using (var factory = LoadFactory(args[0]))
            using (var plugin = factory.CreatePlugin(new Guid(args[1])))
            {
                var ctx = CreateContext(args.Skip(3));
                Console.Error.WriteLine($"{factory.Name}, {plugin.Flags}, {args[2]}:\n{ctx}");
                Console.WriteLine(Call(plugin, args[2], ctx));
            }
        }

        public static IPluginFactory LoadFactory(string path)
        {
            // The plug-in's own dependencies ship beside it, in whatever version it asks for them.
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                string file = Path.Combine(dir, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };
            var type = Assembly.LoadFrom(path).GetTypes().First(t => typeof(IPluginFactory).IsAssignableFrom(t) && !t.IsAbstract);
            return (IPluginFactory)Activator.CreateInstance(type);
        }

        public static MarkerContext CreateContext(IEnumerable<string> fields)
        {
            var named = new Dictionary<string, object>();
            Func<string, object, object> proxy = (name, ctx) => named.TryGetValue(name, out object value) ? value : null;
            var context = (MarkerContext)Activator.CreateInstance(typeof(MarkerContext), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { proxy }, null);
            foreach (string field in fields)
            {
                string name = field.Substring(0, field.IndexOf('=')), value = field.Substring(name.Length + 1);
                var info = typeof(MarkerContext).GetField(name);
                if (info != null)
                    info.SetValue(context, Convert.ChangeType(value, info.FieldType));
                else
                    named[name] = bool.TryParse(value, out bool flag) ? (object)flag : value;
            }
            return context;
        }

        /// <summary>
        /// As the host does, the plug-in's URL stands for the link's own only with OverrideUrl, and
        /// Configure is offered only with Configurable.
        /// </summary>
        public static string Call(IPlugin plugin, string member, MarkerContext ctx)
        {
            switch (member)
            {
                case "tooltip":
                    return plugin.GetTooltip(ctx);
                case "url":
                    return plugin.Flags.HasFlag(PluginFlags.OverrideUrl) ? plugin.GetUrl(ctx) : ctx.Url;
                case "configure":
                    if (plugin.Flags.HasFlag(PluginFlags.Configurable))
                        plugin.Configure();
                    return "";
            }
            throw new ArgumentException("unknown member " + member);
        }
    }
}
