/*
 * Turns text or HTML-like markup into XAML TextBlock strings, and manages per-user XML settings
 * files for plugins and factories. Settings paths are built under a lazily resolved roaming
 * folder, named by the link Guid and by the type's GuidAttribute. Each store getter first runs the
 * Throw helpers, so a bad link id or type fails before any folder is touched. The delete methods
 * remove the same paths the getters build, and they swallow file-system errors but not validation
 * errors.
 */
using System;
using System.Text;
using Microsoft.Win32;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Reflection;
using System.Security;

namespace DradaVia.SourceLinks
{
    public static class PluginUtils
    {
        /// <summary>
        /// With attributeValue true, SecurityElement.Escape is used, which also escapes quotes and
        /// apostrophes. Otherwise an XmlWriter in fragment mode escapes element text such as &lt;
        /// and &amp;, and NewLineHandling.None keeps line breaks untouched.
        /// </summary>
        public static string EncodeXML(string input, bool attributeValue = false)
        {
            if (input == null)
                input = string.Empty;

            if (attributeValue)
                return SecurityElement.Escape(input);

            var settings = new XmlWriterSettings()
            {
                OmitXmlDeclaration = true,
                NewLineHandling = NewLineHandling.None,
                ConformanceLevel = ConformanceLevel.Fragment,
            };

            var sb = new StringBuilder(input.Length);
            using (var writer = XmlWriter.Create(sb, settings))
            {
                writer.WriteString(input);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Wraps the markup in a wrapping TextBlock, renames HTML-like tags case-insensitively to
        /// XAML inline elements, and then gives the tree the XAML namespaces. It returns null when
        /// the input is not well-formed XML or when any later step throws.
        /// </summary>
        public static string WrapMarkupInXAML(string input)
        {
            if (input == null)
                input = string.Empty;

            XDocument doc = null;
            try
            {
                doc = XDocument.Parse("<TextBlock TextWrapping='Wrap'>" + input + "</TextBlock>", LoadOptions.PreserveWhitespace);
            }
            catch
            {
                //ignore
            }

            if (doc != null)
            {
                try
                {
                    // Keeps the element's namespace and assigns only when the local name actually
                    // differs.
                    Action<XElement, string> ChangeName = new Action<XElement, string>((XElement elm, string new_name) =>
                    {
                        if (new_name != null && new_name.Equals(elm.Name.LocalName) == false)
                            elm.Name = XName.Get(new_name, elm.Name.NamespaceName);
                    });
                    // Updates an existing attribute in place or adds it, skipping the write when
                    // the value already matches.
                    Action<XElement, XName, string> SetAttribute = new Action<XElement, XName, string>((XElement elm, XName name, string value) =>
                    {
                        var attr = elm.Attribute(name);
                        if (attr == null || attr.Value.Equals(value) == false)
                        {
                            if (attr != null)
                                attr.Value = value;
                            else
                                elm.SetAttributeValue(name, value);
                        }
                    });

                    /* Rehome HTML element names with XAML element names */
                    foreach (var elm in doc.Descendants())
                    {
                        var nm = elm.Name.LocalName.ToUpper();
                        switch (nm)
                        {
                            case "H1":
                            case "H2":
                            case "H3":
                            case "H4":
                            case "H5":
                            case "H6":
                                {
                                    string[] sizes = new string[] { "22pt", "20pt", "18pt", "16pt", "12pt", "10pt" };
                                    ChangeName(elm, "Span");
                                    // The heading digit indexes the size table: "H1" gives '1'-'1'
                                    // = 0, so 22pt, and "H6" gives index 5, so 10pt.
                                    SetAttribute(elm, "FontSize", sizes[nm[1] - '1']);
                                    break;
                                }
                            case "S":
                            case "DEL":
                                ChangeName(elm, "Span");
                                SetAttribute(elm, "TextDecorations", "Strikethrough");
                                break;
                            case "U":
                            case "INS":
                            case "UNDERLINE":
                                ChangeName(elm, "Span");
                                SetAttribute(elm, "TextDecorations", "Underline");
                                break;
                            case "B":
                            case "BOLD":
                            case "STRONG":
                                ChangeName(elm, "Bold");
                                break;
                            case "I":
                            case "EM":
                            case "ITALIC":
                                ChangeName(elm, "Italic");
                                break;
                            case "SPAN":
                                ChangeName(elm, "Span");
                                break;
                            case "BR":
                            case "LINEBREAK":
                                ChangeName(elm, "LineBreak");
                                break;
                            case "HYPERLINK":
                                ChangeName(elm, "Hyperlink");
                                break;
                            case "RUN":
                                ChangeName(elm, "Run");
                                break;
                        }
                    } //.. for (each element)

                    {
                        /* Give the root element a XAML namespace, and add an "x:" style-prefix */
                        var root = doc.Root;
                        // The root is the TextBlock added by the wrapper, and Descendants excludes
                        // it, so it is never renamed by the switch.
                        if (root != null)
                        {
                            if (string.IsNullOrEmpty(root.Name.NamespaceName))
                            {
                                XNamespace xmlns = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
                                root.Name = xmlns + root.Name.LocalName;
                            }
                            if (root.Attribute(XNamespace.Xmlns + "x") == null)
                            {
                                XNamespace ns = "http://schemas.microsoft.com/winfx/2006/xaml";
                                root.SetAttributeValue(XNamespace.Xmlns + "x", ns);
                            }

                            /* Give children the same namespace and avoid prefixes (root namespace is default) */
                            foreach (var elm in root.Descendants())
                            {
                                // Descendants runs in document order, so a parent gets its
                                // namespace before its children are visited, and the namespace
                                // spreads through every level.
                                if (string.IsNullOrEmpty(elm.Name.NamespaceName)
                                    && string.IsNullOrEmpty(elm.Parent?.Name.NamespaceName) == false)
                                {
                                    elm.Name = elm.Parent.Name.Namespace + elm.Name.LocalName;
                                }
                            }
                        }

                        // OmitDuplicates drops repeated namespace declarations on children, so
                        // only the root carries xmlns.
                        var settings = new XmlWriterSettings()
                        {
                            OmitXmlDeclaration = doc.Declaration == null,
                            NamespaceHandling = NamespaceHandling.OmitDuplicates,
                        };

                        var sb = new StringBuilder(input.Length);
                        using (var writer = XmlWriter.Create(sb, settings))
                        {
                            doc.Save(writer);
                        }
                        return sb.ToString();
                    }

                }
                catch
                {
                }
            } //..if (doc != null)

            return null;
        }

        /// <summary>
        /// Example: "a\r\nb" is escaped and becomes "a&lt;LineBreak /&gt;b"; "\r\n" is replaced
        /// first so that a CRLF yields one break, not two. A blank root returns only this fragment;
        /// a TextBlock root also gets wrapping enabled.
        /// </summary>
        public static string WrapTextInXAML(string input, string root = "TextBlock")
        {
            if (input == null)
                input = string.Empty;

            input = EncodeXML(input); //< Make file and element valid
            input = input.Replace("\r\n", "<LineBreak />");
            input = input.Replace("\r", "<LineBreak />");
            input = input.Replace("\n", "<LineBreak />");

            if (string.IsNullOrWhiteSpace(root))
                return input;

            root = root.Trim();
            return
                "<" + root + " xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\""
                + (root.Equals("TextBlock") ? " TextWrapping=\"Wrap\">" : ">")
                + input
                + "</" + root + ">";
        }

        private static void ThrowIfLinkIdIsEmpty(Guid linkId)
        {
            if (linkId == Guid.Empty)
                throw new ArgumentException("linkId cannot be Empty");
        }

        /// <summary>
        /// The settings file name comes from type.GUID, so the type must declare its Guid
        /// explicitly. A null type passes without a check.
        /// </summary>
        private static void ThrowIfGuidAttributeIsMissing(Type type)
        {
            if (type == null)
                return;
            if (type.IsDefined(typeof(System.Runtime.InteropServices.GuidAttribute), false) == false)
                throw new InvalidOperationException(string.Format("Type {0} does not define GuidAttribute", type.Name));
        }

        /// <summary>
        /// The two sample Guids may only be used by the sample types with the exact full names
        /// checked here; any other type using them throws.
        /// </summary>
        private static void ThrowIfGuidIsReserved(Type type)
        {
            if (type == null)
                return;
            var interfaces = type.GetInterfaces();
            if (interfaces == null || interfaces.Length == 0)
                return;
            if (Array.IndexOf(interfaces, typeof(IPluginFactory)) >= 0)
            {
                if (type.GUID.Equals(new Guid("33b75cfa-4a1e-48fc-8641-32e9a18468e9")) && !type.FullName.Equals("SourceLinksApiExtension.MyPluginFactory"))
                    throw new InvalidOperationException(string.Format("Type {0} defines Guid reserved for API sample", type.Name));
            }
            if (Array.IndexOf(interfaces, typeof(IPlugin)) >= 0)
            {
                if (type.GUID.Equals(new Guid("6a5e9d3e-3aa6-467d-9910-30b2be10a481")) && !type.FullName.Equals("SourceLinksApiExtension.MyPlugin"))
                    throw new InvalidOperationException(string.Format("Type {0} defines Guid reserved for API sample", type.Name));
            }
        }

        /// <summary>
        /// Builds the path root/linkId/pluginGuid.xml, creating the link folder if needed; the
        /// returned store has already loaded the file and must be disposed to save it.
        /// </summary>
        public static IPluginSettingsStore GetSettingsStore<T>(Guid linkId) where T : IPlugin
        {
            ThrowIfLinkIdIsEmpty(linkId);
            ThrowIfGuidAttributeIsMissing(typeof(T));
            ThrowIfGuidIsReserved(typeof(T));

            var folder = Path.Combine(SourceLinksRoamingDir, $"{linkId}");
            if (Directory.Exists(folder) == false)
                Directory.CreateDirectory(folder);
            return new PluginSettingsStore(Path.Combine(folder, $"{typeof(T).GUID}.xml"));
        }

        public static IPluginSettingsStore GetSettingsStore<T>() where T : IPluginFactory
        {
            ThrowIfGuidAttributeIsMissing(typeof(T));
            ThrowIfGuidIsReserved(typeof(T));

            // Factory settings sit directly in the root folder, alongside the per-link folders.
            return new PluginSettingsStore(Path.Combine(SourceLinksRoamingDir, $"{typeof(T).GUID}.xml"));
        }

        static string _sourceLinksRoamingDir;
        /// <summary>
        /// Resolved once and cached: the roaming-data registry value comes first, then the data-dir
        /// value, then a folder under ApplicationData. A "SourceLinks" subfolder is appended, and
        /// both levels are created if missing.
        /// </summary>
        private static string SourceLinksRoamingDir
        {
            get
            {
                if (_sourceLinksRoamingDir == null)
                {
                    string vaRoamingDir = "";
                    // The "as string" cast turns a missing key (null) or a non-string value into
                    // null, which falls through to the next option.
                    string regVal = Microsoft.Win32.Registry.GetValue(
                        @"HKEY_CURRENT_USER\Software\Whole Tomato",
                        "UserRoamingDataDir", "") as string;
                    if (!string.IsNullOrEmpty(regVal))
                        vaRoamingDir = regVal;
                    else
                    {
                        regVal = Microsoft.Win32.Registry.GetValue(
                            @"HKEY_CURRENT_USER\Software\Whole Tomato",
                            "UserDataDir", "") as string;
                        if (!string.IsNullOrEmpty(regVal))
                            vaRoamingDir = regVal;
                        else
                            vaRoamingDir = Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), 
                                "VisualAssist");
                    }

                    if (!Directory.Exists(vaRoamingDir))
                        Directory.CreateDirectory(vaRoamingDir);

                    vaRoamingDir = Path.Combine(vaRoamingDir, "SourceLinks");
                    if (!Directory.Exists(vaRoamingDir))
                        Directory.CreateDirectory(vaRoamingDir);

                    _sourceLinksRoamingDir = vaRoamingDir;
                }
                return _sourceLinksRoamingDir;
            }
        }

        /// <summary>
        /// Deletes settings for a link
        /// </summary>
        /// <param name="linkId">Link identifier supplied to implementation of IPluginFactory.CreatePlugin(Guid)</param>
        public static void DeleteSettingsStore(Guid linkId)
        {
            // Recursively removes the link folder, with the stores of every plugin for that link;
            // errors are ignored.
            try
            {
                var folder = Path.Combine(SourceLinksRoamingDir, $"{linkId}");
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Deletes settings for an extension
        /// </summary>
        public static void DeleteSettingsStore<T>() where T : IPluginFactory
        {
            ThrowIfGuidAttributeIsMissing(typeof(T));
            ThrowIfGuidIsReserved(typeof(T));

            try
            {
                var file = Path.Combine(SourceLinksRoamingDir, $"{typeof(T).GUID}.xml");
                if (File.Exists(file))
                    File.Delete(file);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Deletes settings for a link
        /// </summary>
        /// <param name="linkId">Link identifier supplied to implementation of IPluginFactory.CreatePlugin(Guid)</param>
        public static void DeleteSettingsStore<T>(Guid linkId) where T : IPlugin
        {
            // The validation calls sit outside the try, so their exceptions reach the caller while
            // delete failures do not.
            ThrowIfLinkIdIsEmpty(linkId);
            ThrowIfGuidAttributeIsMissing(typeof(T));
            ThrowIfGuidIsReserved(typeof(T));

            try
            {
                var file = Path.Combine(SourceLinksRoamingDir, $"{linkId}", $"{typeof(T).GUID}.xml");
                if (File.Exists(file))
                    File.Delete(file);
            }
            catch (Exception)
            {
            }
        }
    }
}
