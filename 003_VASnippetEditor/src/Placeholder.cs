using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace VASnippetEditor
{
    class Placeholder
    {
        //$$keyword$$ - Literal keyword (not to be replaced)
        //$keyword$ - some replaceable keyword
        //$keyword=value$ - some replaceable keyword with an initial default value
        //$keyword=$dynamic_value$$ - dynamically evaluated default value
        
        internal static Regex DollarEnclosedRegex = new Regex(@"[$][$]|[$]([a-zA-Z0-9_]+?)(?:=((?:[$][a-zA-Z0-9_]+?[$]|[^\r\n$])+))?[$]", RegexOptions.Singleline | RegexOptions.Compiled);
        internal static Regex PercentEnclosedRegex = new Regex(@"%([^=\r\n]+?)%", RegexOptions.Singleline | RegexOptions.Compiled);

        public bool isUserKW;
        public List<Placeholder> subItems;
        public int Index;
        public int Length;

        private static bool NextIsKWChar(Match mm, string text)
        {
            int idx = mm.Index + mm.Length;
            if (idx >= text.Length)
                return false;
            char ch = text[idx];
            if (ch >= 'a' && ch <= 'z') return true;
            if (ch >= 'A' && ch <= 'Z') return true;
            if (ch >= '0' && ch <= '9') return true;
            return ch == '_';
        }
        private static bool NextIsDollar(Match mm, string text)
        {
            int idx = mm.Index + mm.Length;
            if (idx >= text.Length)
                return false;
            char ch = text[idx];
            return (ch == '$');
        }
        internal static Placeholder FindDollarEnclosed(string text, int start, Func<Placeholder, bool> func, bool subItems = true)
        {
            //Func returns true if ph success (search ends) else false (search continues)
            if (String.IsNullOrEmpty(text)) return null;
            if (start < 0 || start > text.Length) return null;
            Match mm = DollarEnclosedRegex.Match(text, start);
            while (null != mm && mm.Success)
            {
                //handle parsing mm into multipart placeholder (or literal)
                if ("$$" == mm.Value && NextIsKWChar(mm, text))
                {
                    //two adjacent $$s could also be two overlapping enclosed sets, e.g. $$$foo$$$ where $$ is part of two overlapping capture groups...we're only capturing the first and failing to capture the second, which is allowed by the regex pattern but can easily be determined by examining the text
                    int saved_index1 = mm.Index + mm.Length - 1;
                    Match mm2 = DollarEnclosedRegex.Match(text, mm.Index + mm.Length - 1);
                    if (null != mm2 && mm2.Success)
                    {
                        if (saved_index1 == mm2.Index)
                            if (mm2.Value != "$$")
                                if (false == NextIsDollar(mm2, text))
                                    mm = mm2;
                    }
                }
                Placeholder ph = new Placeholder();
                ph.isUserKW = ("$$" != mm.Value && false == ReservedString.IsReservedString(mm.Value));
                if (subItems && ph.isUserKW)
                {
                    Group gr = mm.Groups[2];
                    ph.subItems = GetAllDollarEnclosed(gr.Value, false);
                    //need to adjust Index fields according to place in string!
                    foreach (Placeholder nested in ph.subItems)
                        nested.Index += gr.Index;
                }
                ph.Index = mm.Index;
                ph.Length = mm.Length;
                if (null == func || func(ph))
                    return ph;
                mm = mm.NextMatch();
            }
            return null;
        }
        internal static List<Placeholder> GetAllDollarEnclosed(string text, bool subItems = true)
        {
            List<Placeholder> list = new List<Placeholder>();
            FindDollarEnclosed(text, 0, (ph) => { list.Add(ph); return false; }, subItems);
            return list;
        }

        internal static MatchCollection GetDollarMatches(string text)
        {
            return DollarEnclosedRegex.Matches(text);
        }

        internal static MatchCollection GetPercentMatches(string text)
        {
            return PercentEnclosedRegex.Matches(text);
        }
    }

}
