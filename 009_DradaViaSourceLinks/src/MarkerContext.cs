/*
 * Holds the text, location and target (URL or executable) of one matched marker in public fields.
 * Extra values that are not stored here are fetched by name through a callback supplied at
 * construction. ToString renders the fields as a multi-line summary.
 */
using System;
using System.Text;

namespace DradaVia.SourceLinks
{
    public class MarkerContext
    {
        /// <summary>
        /// Callback that receives a property name and this context and returns the value; when it
        /// is null, every named lookup yields null.
        /// </summary>
        Func<string, object, object> _proxy;
        public string MarkerText;
        public string KeywordText;
        public string ValueText;
        public string LineText;
        public string SolutionName;
        public string ProjectName;
        public string FileName;
        public int Line;
        public int Column;
        public string Url;
        public string Exe;
        public string ExeArgs;

        /// <summary>
        /// The only constructor is private, so instances can come only from code inside this class
        /// or from reflection.
        /// </summary>
        private MarkerContext(Func<string, object, object> proxy)
        {
            _proxy = proxy;
        }

        /// <summary>
        /// Names accepted by GetNamedProperty; their meaning is decided by the callback, not by
        /// this class.
        /// </summary>
        public static class NamedProperties
        {
            public const string IsMouseEvent = "IS_MOUSE_EVENT";
            public const string EventArgs = "EVENT_ARGS";
            public const string MarkerBounds = "MARKER_BOUNDS";
            public const string MarkerBoundsScreen = "MARKER_BOUNDS_SCREEN";
            public const string CaretBounds = "CARET_BOUNDS";
            public const string CaretBoundsScreen = "CARET_BOUNDS_SCREEN";
            public const string ViewportBounds = "VIEWPORT_BOUNDS";
            public const string ViewportBoundsScreen = "VIEWPORT_BOUNDS_SCREEN";
        }

        public object GetNamedProperty(string name)
        {
            return _proxy?.Invoke(name, this);
        }

        /// <summary>
        /// Url is listed in preference to Exe, and ExeArgs only appears together with Exe; the
        /// trailing newline from the last AppendLine is trimmed.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine($"SolutionName: {SolutionName}");
            sb.AppendLine($"ProjectName: {ProjectName}");
            sb.AppendLine($"FileName: {FileName}");
            sb.AppendLine($"Line: {Line}");
            sb.AppendLine($"Column: {Column}");
            sb.AppendLine($"LineText: '{LineText}'");
            sb.AppendLine($"MarkerText: '{MarkerText}'");
            sb.AppendLine($"KeywordText: '{KeywordText}'");
            sb.AppendLine($"ValueText: '{ValueText}'");
            if (!string.IsNullOrEmpty(Url))
            {
                sb.AppendLine($"Url: '{Url}'");
            }
            else if (!string.IsNullOrEmpty(Exe))
            {
                sb.AppendLine($"Exe: '{Exe}'");
                if (!string.IsNullOrEmpty(ExeArgs))
                {
                    sb.AppendLine($"ExeArgs: '{ExeArgs}'");
                }
            }
            return sb.ToString().TrimEnd();
        }
    }
}
