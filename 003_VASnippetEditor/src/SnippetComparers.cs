/*
 * Supplies the sort orders for snippet lists, all built on a natural string comparison.
 * NaturalComparer splits each string into runs of letters, digits, whitespace and other characters
 * and compares run by run, with digit runs compared by numeric value. CmpBase trims the keys and
 * applies that comparison with spaces ignored, then breaks ties with a culture comparison. Each
 * comparer class chooses which snippet fields form the keys and in what order. Shared instances
 * are exposed through static properties, and IsSortedBy checks a sequence against any of them.
 */
using System;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

#nullable enable

namespace VASnippetEditor
{
    internal class SnippetComparers
    {
        #region Compare snippets
        /// <summary>
        /// One instance tokenizes one string; Compare creates two and steps them forward together.
        /// </summary>
        class NaturalComparer
        {
            // natural sorting for file names http://www.codeproject.com/Articles/11016/Numeric-String-Comparer

            enum CharType
            {
                none,
                letter,
                whitespace,
                other,
                number,
            }

            /// <summary>
            /// Category of the character at m_next_index, computed ahead so NextToken knows the
            /// kind of run it starts.
            /// </summary>
            CharType m_next_cat;
            int m_next_index;
            string m_str;
            string m_current_text;
            CharType m_current_cat;

            bool m_ignore_spaces;

            /// <summary>
            /// A null or empty string starts with category none; NextToken on it returns false at
            /// once.
            /// </summary>
            NaturalComparer(string str, bool ignore_spaces)
            {
                m_ignore_spaces = ignore_spaces;
                m_str = str;
                m_next_index = 0;

                m_next_cat = (!String.IsNullOrEmpty(m_str)) ?
                    GetCharType(m_str[0]) :
                    CharType.none;
                m_current_cat = CharType.none;
            }
            //--------------------------------------------------------------------------------
            CharType GetCharType(char ch)
            {
                if (Char.IsLetter(ch)) return CharType.letter;
                // Only ASCII digits count as numbers; other Unicode digits are classed as other.
                if (ch >= '0' && ch <= '9') return CharType.number;
                if (Char.IsWhiteSpace(ch)) return CharType.whitespace;
                return CharType.other;
            }

            //--------------------------------------------------------------------------------
            // get next set of similar token
            bool NextToken()
            {
                // End of input: Text becomes null and CurrType becomes none.
                if (m_next_index >= m_str.Length)  // reach end
                {
                    m_current_text = null;
                    m_current_cat = CharType.none;
                    return false;
                }

                // current token type
                m_current_cat = m_next_cat;

                // parse until reach next type
                System.Text.StringBuilder curr = new System.Text.StringBuilder();

                // Collects characters of the current category. A character of another category
                // stops the loop and stays at m_next_index to start the next token.
                for (; m_next_index < m_str.Length; ++m_next_index)
                {
                    char x = m_str[m_next_index];
                    CharType curr_cat = GetCharType(x);

                    // With ignore_spaces, whitespace neither joins nor ends a token, so "ab cd"
                    // reads as one letter token "abcd". A string that starts with whitespace then
                    // yields an empty whitespace token first.
                    if (m_ignore_spaces && curr_cat == CharType.whitespace)
                        continue;

                    if (curr_cat != m_current_cat)
                    {
                        m_next_cat = curr_cat;
                        break;
                    }
                    curr.Append(x);
                }

                m_current_text = curr.ToString();
                return true;
            }

            //--------------------------------------------------------------------------------
            string Text { get { return (m_current_text); } }

            //--------------------------------------------------------------------------------
            CharType CurrType { get { return (m_current_cat); } }

            //--------------------------------------------------------------------------------
            // assume that current token is all number
            ulong Number
            {
                get
                {
                    ulong y;
                    // Tokens hold only 0-9, so parsing fails only on overflow past ulong.MaxValue,
                    // and such a token reads as 0.
                    if (ulong.TryParse(m_current_text, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out y))
                        return (y);
                    return (0);
                }
            }

            //--------------------------------------------------------------------------------
            // compare 2 strings
            static public int Compare(string a, string b, bool ignore_spaces = false)
            {
                // a and b must not be null, since Length is read first. An empty string sorts
                // before any non-empty one.
                if (a.Length == 0 && b.Length == 0)
                {
                    return 0;
                }

                if (a.Length == 0 || b.Length == 0)
                {
                    return a.Length.CompareTo(b.Length);
                }

                NaturalComparer x = new NaturalComparer(a, ignore_spaces);
                NaturalComparer y = new NaturalComparer(b, ignore_spaces);
                int result = 0;

                do
                {
                    // Both sides advance one token per pass; the loop stops at the first non-zero
                    // result or when both sides run out.
                    bool ga = x.NextToken();
                    bool gb = y.NextToken();

                    if (!ga && !gb)
                    {
                        return 0;
                    }

                    // false sorts before true, so the string that runs out first sorts first:
                    // "file" comes before "file2".
                    result = ga.CompareTo(gb);

                    // Tokens of different categories fall back to a culture text comparison.
                    if (result == 0 && x.CurrType != y.CurrType)
                    {
                        result = String.Compare(x.Text, y.Text);
                    }

                    if (result == 0)
                    {
                        switch (x.CurrType)
                        {
                            // Letters are first compared ignoring case, so case decides only when
                            // the text is otherwise equal.
                            case CharType.letter:
                                result = String.Compare(x.Text, y.Text, true);
                                if (result != 0)
                                    continue;

                                result = String.Compare(x.Text, y.Text, false);
                                continue;
                            case CharType.number:
                                // Numeric order puts "a2" before "a10". Equal values such as "007"
                                // and "7" tie, and comparison moves on to the next token.
                                result = x.Number.CompareTo(y.Number);
                                continue;
                            default:
                                // Whitespace and other runs use culture-sensitive string
                                // comparison.
                                result = x.Text.CompareTo(y.Text);
                                continue;
                        }
                    }
                } while (result == 0);

                return result;
            }
        }
        #endregion
        internal class CmpBase
        {
            internal virtual string Prepare(string str)
            {
                // Trims keys; null and empty strings are returned unchanged.
                return String.IsNullOrEmpty(str) ? str : str.Trim();
            }

            internal virtual int CompareStrings(string a, string b)
            {
                return DefaultCompareStrings(a, b);
            }

            internal static int DefaultCompareStrings(string a, string b)
            {
                // Natural order with spaces ignored decides first, and a case- and space-sensitive
                // culture comparison breaks ties: "a b" and "ab" tie in the first step and are
                // split by the second.
                int result = NaturalComparer.Compare(a, b, true);
                if (result != 0)
                    return result;
                return String.Compare(a, b, false);
            }
        }
        /// <summary>
        /// Applies the key selectors in order, and the first one that tells the snippets apart
        /// decides. Null selectors are skipped, and with no selectors the result is 0.
        /// </summary>
        internal class CmpFunc : CmpBase, IComparer<Snippet>, IComparer
        {
            Func<Snippet, string>[] m_funcs;

            public CmpFunc(params Func<Snippet, string>[] funcs)
            {
                m_funcs = funcs;
            }
            public int Compare(Snippet snip1, Snippet snip2)
            {
                int cmp = 0;
                foreach (var f in m_funcs)
                {
                    if (f != null)
                    {
                        string lhs = Prepare(f(snip1));
                        string rhs = Prepare(f(snip2));

                        cmp = CompareStrings(lhs, rhs);
                        if (cmp != 0)
                            break;
                    }
                }

                return cmp;
            }

            /// <summary>
            /// Non-generic overload; arguments that are null or not a Snippet compare as equal, and
            /// the same holds for the other comparers below.
            /// </summary>
            public int Compare(object? x, object? y)
            {
                Snippet? snip1 = x as Snippet;
                Snippet? snip2 = y as Snippet;

                if (snip1 != null && snip2 != null)
                    return Compare(snip1, snip2);
                return 0;
            }
        }

        #region IComparer<Snippet>
        /// <summary>
        /// Compares snippets by shortcut or by title
        /// </summary>
        internal class CmpShortcutTitle : CmpBase, IComparer<Snippet>, IComparer
        {
            /// <summary>
            /// Each snippet supplies one key: its shortcut, or its title when the shortcut is null
            /// or empty. A snippet with shortcut "for" therefore ties with one that has no shortcut
            /// and the title "for".
            /// </summary>
            public int Compare(Snippet snip1, Snippet snip2)
            {
                string left = String.IsNullOrEmpty(snip1.ShortcutStr) ?
                    Prepare(snip1.Title) : Prepare(snip1.ShortcutStr);
                string right = String.IsNullOrEmpty(snip2.ShortcutStr) ?
                    Prepare(snip2.Title) : Prepare(snip2.ShortcutStr);

                return CompareStrings(left, right);
            }

            public int Compare(object? x, object? y)
            {
                Snippet? snip1 = x as Snippet;
                Snippet? snip2 = y as Snippet;

                if (snip1 != null && snip2 != null)
                    return Compare(snip1, snip2);
                return 0;
            }
        }

        internal class CmpTitleShortcut : CmpBase, IComparer<Snippet>, IComparer
        {
            /// <summary>
            /// Title is the key, and the shortcut stands in only when the title is null or empty;
            /// the other field never breaks ties.
            /// </summary>
            public int Compare(Snippet snip1, Snippet snip2)
            {
                string left = String.IsNullOrEmpty(snip1.Title) ?
                    Prepare(snip1.ShortcutStr) : Prepare(snip1.Title);
                string right = String.IsNullOrEmpty(snip2.Title) ?
                    Prepare(snip2.ShortcutStr) : Prepare(snip2.Title);

                return CompareStrings(left, right);
            }

            public int Compare(object? x, object? y)
            {
                Snippet? snip1 = x as Snippet;
                Snippet? snip2 = y as Snippet;

                if (snip1 != null && snip2 != null)
                    return Compare(snip1, snip2);
                return 0;
            }
        }
        /// <summary>
        /// Compares snippets by type, by title, and by short-cut
        /// last one is used when titles match
        /// </summary>
        internal class CmpForSave : CmpBase, IComparer<Snippet>, IComparer
        {
            /// <summary>
            /// Returns true when either snippet carries the Refactoring or SuggestionsForType bit,
            /// with the final result left in cmp. Snippets with the same bits are ordered by title.
            /// Otherwise the masked values decide, so a snippet with neither bit (0) sorts before
            /// one that has one.
            /// </summary>
            internal bool RefactoringOrSuggestionsForType(ref int cmp, Snippet snip1, Snippet snip2)
            {
                int mask = (int)(Snippet.TypeMask.SuggestionsForType | Snippet.TypeMask.Refactoring);

                int ltype = (int)snip1.Mask & mask;
                int rtype = (int)snip2.Mask & mask;

                if (ltype == 0 && rtype == 0) return false;

                if (ltype == rtype)
                {
                    string left = Prepare(snip1.Title);
                    string right = Prepare(snip2.Title);
                    cmp = CompareStrings(left, right);
                    return true;
                }
                cmp = ltype.CompareTo(rtype);
                return true;
            }

            /// <summary>
            /// Titles and shortcuts are consulted only when neither snippet carries those type
            /// bits.
            /// </summary>
            public int Compare(Snippet snip1, Snippet snip2)
            {
                int cmp = 0;

                if (RefactoringOrSuggestionsForType(ref cmp, snip1, snip2))
                {
                    return cmp;
                }

                string left = Prepare(snip1.GetTitleString(true));
                string right = Prepare(snip2.GetTitleString(true));
                bool left_empty = String.IsNullOrEmpty(left);
                bool right_empty = String.IsNullOrEmpty(right);

                // false sorts before true, so snippets with an empty title follow those that have
                // one; the same rule applies to shortcuts below.
                cmp = left_empty.CompareTo(right_empty);
                if (cmp != 0)
                    return cmp;

                cmp = CompareStrings(left, right);

                // Shortcuts only break ties between equal titles.
                if (cmp == 0)
                {
                    left = Prepare(snip1.ShortcutStr);
                    right = Prepare(snip2.ShortcutStr);
                    left_empty = String.IsNullOrEmpty(left);
                    right_empty = String.IsNullOrEmpty(right);

                    cmp = left_empty.CompareTo(right_empty);
                    if (cmp != 0)
                        return cmp;

                    cmp = CompareStrings(left, right);

                    if (cmp != 0)
                        return cmp;
                }
                return cmp;
            }

            public int Compare(object? x, object? y)
            {
                Snippet? snip1 = x as Snippet;
                Snippet? snip2 = y as Snippet;

                if (snip1 != null && snip2 != null)
                    return Compare(snip1, snip2);
                return 0;
            }
        }

        internal class CmpPrimarySecondary : CmpBase, IComparer<Snippet>, IComparer
        {
            /// <summary>
            /// Primary strings decide, and secondary strings are compared only when the primaries
            /// tie.
            /// </summary>
            public int Compare(Snippet snip1, Snippet snip2)
            {
                string b = Prepare(snip2.PrimaryString);
                string a = Prepare(snip1.PrimaryString);
                int cmp = CompareStrings(a, b);

                if (cmp == 0)
                {
                    a = Prepare(snip1.SecondaryString);
                    b = Prepare(snip2.SecondaryString);
                    cmp = CompareStrings(a, b);
                }

                return cmp;
            }

            public int Compare(object? x, object? y)
            {
                Snippet? snip1 = x as Snippet;
                Snippet? snip2 = y as Snippet;

                if (snip1 != null && snip2 != null)
                    return Compare(snip1, snip2);
                return 0;
            }
        }
        #endregion

        /// <summary>
        /// These comparer classes hold no fields, so one shared instance of each serves every
        /// caller.
        /// </summary>
        private static CmpForSave m_pfs = new CmpForSave();
        private static CmpPrimarySecondary m_psc = new CmpPrimarySecondary();
        private static CmpTitleShortcut m_tsc = new CmpTitleShortcut();
        private static CmpShortcutTitle m_stc = new CmpShortcutTitle();

        /// <summary>
        /// Compares snippets by 
        /// 1) Refactoring & Suggestion types - these go last
        /// 2) title
        /// 3) shortcut
        /// </summary>
        static internal CmpForSave ForSave { get => m_pfs; }
        /// <summary>
        /// Compares snippets by
        /// 1) primary
        /// 2) secondary
        /// </summary>
        static internal CmpPrimarySecondary PrimarySecondary { get => m_psc; }

        /// <summary>
        /// Compares snippets by
        /// 1) title
        /// 2) short-cut
        /// </summary>
        static internal CmpTitleShortcut TitleShortcut { get => m_tsc; }
        /// <summary>
        /// Compares snippets by
        /// 1) short-cut
        /// 2) title
        /// </summary>
        static internal CmpShortcutTitle ShortcutTitle { get => m_stc; }

        /// <summary>
        /// Checks each adjacent pair and stops at the first one out of order; empty and single-item
        /// sequences count as sorted, and equal neighbours are allowed. A null element becomes
        /// prev, so the item after it is not compared with anything.
        /// </summary>
        static internal bool IsSortedBy(IEnumerable<Snippet> source, IComparer<Snippet> comparer)
        {
            Snippet? prev = null;

            foreach (Snippet curr in source)
            {
                if (prev != null && comparer.Compare(prev, curr) > 0)
                    return false;
                prev = curr;
            }
            return true;
        }
    }
}
