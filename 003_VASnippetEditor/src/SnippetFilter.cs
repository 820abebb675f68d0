/*
 * Defines the snippet filters, each deciding which snippets belong to one editor category, how
 * those snippets sort, which two strings stand for each, and how strongly a snippet matches the
 * category. The abstract base adds helpers over snippet sequences: dirty and invalid checks,
 * detection of a common language, index lookup by comparer equality and an average weight.
 * Subclasses supply Name, Compare, AppliesTo, the primary and secondary strings and a weight, and
 * may change the Enable flags and the type mask given to new snippets. Two filters are equal when
 * their Names are equal, and hashing follows the same rule.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace VASnippetEditor
{
/// <summary>
/// Implements both the generic and the non-generic comparer so one filter can order either kind of
/// collection; the non-generic path casts with as, so an item that is not a Snippet reaches Compare
/// as null.
/// </summary>
abstract class SnippetFilter : IComparer, IComparer<Snippet>
{
    abstract internal string Name { get; }
    abstract public int Compare(Snippet left, Snippet right);

    /// <summary>
    /// Membership test that the weight methods and the sequence overload of AppliesTo build on.
    /// </summary>
    abstract internal bool AppliesTo(Snippet snippet, bool ignore_new = true);
    /// <summary>
    /// The primary and secondary strings feed IsValidSnippet, which accepts a snippet when either
    /// one is non-blank.
    /// </summary>
    abstract internal string GetPrimaryString(Snippet snippet);
    abstract internal string GetSecondaryString(Snippet snippet);

    /// <summary>
    /// A null sequence counts as having no dirty snippets; the scan stops at the first dirty one.
    /// </summary>
    static internal bool AnyDirty (IEnumerable<Snippet> snippets)
    {
        if (snippets == null)
            return false;
        foreach (var snippet in snippets)
            if (snippet.IsDirty)
                return true;
        return false;    
    }

    static internal bool AnyInvalid(IEnumerable<Snippet> snippets)
    {
        if (snippets == null)
            return false;
        foreach (var snippet in snippets)
            if (snippet.IsInvalid)
                return true;
        return false;
    }

    static internal bool CommonLanguageIs(Snippet.Language lng, IEnumerable<Snippet> snippets)
    {
        return CommonLanguage(snippets) == lng;
    }

    /// <summary>
    /// Returns Invalid for a null or empty sequence, the shared language when every snippet agrees,
    /// and Variable at the first mismatch; for languages A, A, B the third item differs from the
    /// running A, so Variable is returned without reading further. The mismatch check is skipped
    /// while the running value is still Invalid, so leading snippets whose language is Invalid do
    /// not count as a difference.
    /// </summary>
    static internal Snippet.Language CommonLanguage(IEnumerable<Snippet> snippets)
    {
        Snippet.Language lngId = Snippet.Language.Invalid;
        if (snippets == null)
            return lngId;
        foreach (var snippet in snippets)
        {
            if (lngId != Snippet.Language.Invalid && snippet.LanguageId != lngId)
                return Snippet.Language.Variable;
            lngId = snippet.LanguageId;
        }
        return lngId;
    }

    /// <summary>
    /// Null and empty strings come back unchanged, so null stays null for CompareStrings; otherwise
    /// surrounding whitespace is removed, making " abc " and "abc" compare equal.
    /// </summary>
    static protected string Prepare(string str)
    {
        if (string.IsNullOrEmpty(str))
            return str;
        return str.Trim();
    }

    internal virtual int CompareStrings(string left, string right)
    {
        return new SnippetComparers.CmpBase().CompareStrings(left, right);
    }   

    /// <summary>
    /// Finds the first position whose item the filter's Compare reports as equal, so a different
    /// snippet with the same sort keys also matches; returns -1 when nothing matches or the
    /// sequence is empty.
    /// </summary>
    internal virtual int IndexOf(IEnumerable snippets, Snippet snippet)
    {
        int idx = 0;
        foreach (object obj in snippets)
        {
            Snippet cmp = obj as Snippet;
            if (0 == Compare(snippet, cmp))
                return idx;
            ++idx;
        }
        return -1;
    }

    /// <summary>
    /// Scans the whole sequence and keeps the last matching position, or -1 when none matches.
    /// </summary>
    internal virtual int LastIndexOf(IEnumerable snippets, Snippet snippet)
    {
        int idx = 0;
        int res = -1;
        foreach (object obj in snippets)
        {
            Snippet cmp = obj as Snippet;
            if (0 == Compare(snippet, cmp))
                res = idx;
            ++idx;
        }
        return res;
    }

    /// <summary>
    /// Generic counterparts of the two searches above, with the same equality rule and the same -1
    /// result.
    /// </summary>
    internal virtual int IndexOf(IEnumerable<Snippet> snippets, Snippet snippet)
    {
        int idx = 0;
        foreach (var cmp in snippets)
        {
            if (0 == Compare(snippet, cmp))
                return idx;
            ++idx;
        }
        return -1;
    }

    internal virtual int LastIndexOf(IEnumerable<Snippet> snippets, Snippet snippet)
    {
        int idx = 0;
        int res = -1;
        foreach (var cmp in snippets)
        {
            if (0 == Compare(snippet, cmp))
                res = idx;
            ++idx;
        }
        return res;
    }

    /// <summary>
    /// Returns true if all <param name="snippets"> are applicable to this filter.
    /// </summary>
    internal bool AppliesTo (IEnumerable<Snippet> snippets, bool ignore_new = true)
    {
        // Holds vacuously for an empty sequence; unlike the static helpers, a null sequence is not
        // checked and foreach throws on it.
        foreach (var snippet in snippets)
            if (!AppliesTo(snippet, ignore_new))
                return false;
        return true;
    }    

    /// <summary>
    /// Average matching weight of the snippets.
    /// </summary>
    internal int MatchingWeight(IEnumerable<Snippet> snippets)
    {
        // Integer division truncates: weights 2, 1 and 1 give 4 / 3 = 1. A null or empty sequence
        // gives 0.
        if (snippets == null)
            return 0;

        int res = 0;
        int cnt = 0;
        foreach (var snippet in snippets)
        {
            res += MatchingWeight(snippet);
            cnt += 1;
        }
        if (cnt == 0)
            return 0;
        return res / cnt;
    }

    /// <summary>
    /// Defaults for filters that record no errors; LastError is then always null.
    /// </summary>
    internal virtual void ClearLastError ()
    {
    }

    internal virtual string LastError
    {
        get { return null; }
    }

    /// <summary>
    /// By default a filter allows new snippets and drag-and-drop, disallows reordering and can
    /// always be applied; some subclasses turn new snippets or drag-and-drop off.
    /// </summary>
    internal virtual bool EnableNew { get { return true; } }
    internal virtual bool EnableDragDrop { get { return true; } }
    internal virtual bool EnableReorder { get { return false; } }
    internal virtual bool IsValidToApply { get { return true; } }

    /// <summary>
    /// Base weight is 1 for a matching snippet and 0 otherwise. The two All filters add 1 for a
    /// title or a shortcut, giving at most 2, while the narrower filters return fixed weights of 3,
    /// 4 or 5, so a more specific category outranks the All views.
    /// </summary>
    internal virtual int MatchingWeight(Snippet snippet)
    {        
        if (!AppliesTo(snippet))
            return 0;
        return 1;
    }

    /// <summary>
    /// A snippet with a blank primary string is still valid when its secondary string is non-blank;
    /// error_message is left untouched here.
    /// </summary>
    internal virtual bool IsValidSnippet(Snippet snippet, ref string error_message)
    {
        if (string.IsNullOrWhiteSpace(GetPrimaryString(snippet)))
            return !string.IsNullOrWhiteSpace(GetSecondaryString(snippet));
        return true;
    }

    /// <summary>
    /// New snippets get an empty type mask unless a subclass picks a mask of its own or returns
    /// null.
    /// </summary>
    internal virtual Snippet CreateNewSnippet(SnippetsManager parent, Snippet.Language lng)
    {
        return new Snippet(parent, lng, Snippet.TypeMask.Empty);
    }

    public override string ToString()
    {
        return this.Name;
    }

    /// <summary>
    /// Hashes the Name so that filters equal under Equals share a hash; a null or empty Name hashes
    /// to 0.
    /// </summary>
    public override int GetHashCode()
    {
        string name = this.Name;
        if (string.IsNullOrEmpty(name))
            return 0;
        return name.GetHashCode();
    }

    /// <summary>
    /// Two filters whose Names are both null are equal, since string.Equals treats two nulls as
    /// equal.
    /// </summary>
    public override bool Equals(object obj)
    {
        SnippetFilter filter = obj as SnippetFilter;
        if (filter == null)
            return false;
        return string.Equals(this.Name, filter.Name);
    }

    public int Compare(object x, object y)
    {
        return this.Compare(x as Snippet, y as Snippet);
    }
}

/// <summary>
/// Lists every snippet with a title or shortcut, except refactorings and type suggestions.
/// </summary>
class SF_AllByTitle : SnippetFilter
{
    internal override string Name { get { return "All by Title"; } }

    /// <summary>
    /// The same reference compares equal, and a null snippet sorts before any non-null one;
    /// otherwise the order comes from SnippetComparers.ForSave.
    /// </summary>
    public override int Compare(Snippet left, Snippet right)
    {
        if (object.ReferenceEquals(left, right))
            return 0;
        if (right == null)
            return +1;
        if (left == null)
            return -1;
        return SnippetComparers.ForSave.Compare(left, right);
    }

    internal override string GetPrimaryString(Snippet snippet)
    {
        return snippet.TitleStringNumbered;
    }

    internal override string GetSecondaryString(Snippet snippet)
    {
        return snippet.ShortcutStr;
    }

    internal override int MatchingWeight(Snippet snippet)
    {
        // A titled, applicable snippet scores 2; an applicable snippet without a title scores 1.
        int res = snippet.IsWithTitle ? 1 : 0;
        return res + base.MatchingWeight(snippet);
    }

    internal override bool AppliesTo(Snippet snippet, bool ignore_new = true)
    {
        if (snippet.IsRefactoring || snippet.IsSuggestionsForType)
            return false;

        // Rejects a snippet only when both its numbered title and its shortcut are blank.
        if (string.IsNullOrWhiteSpace(GetPrimaryString(snippet)) && string.IsNullOrWhiteSpace(GetSecondaryString(snippet)))
            return false;
        return true;
    }
}

/// <summary>
/// Same membership rule as the title view, with shortcut and title swapped for display and sorting.
/// </summary>
class SF_AllByShortcut : SnippetFilter
{
    internal override string Name { get { return "All by Shortcut"; } }

    internal override Snippet CreateNewSnippet(SnippetsManager parent, Snippet.Language lng)
    {
        return new Snippet(parent, lng, Snippet.TypeMask.WithShortcut);
    }

    /// <summary>
    /// Three sort keys in turn: whether the shortcut is empty, the shortcut text, then the title.
    /// Since false.CompareTo(true) is negative, a snippet with shortcut "ab" sorts before one with
    /// an empty shortcut; two snippets sharing "ab" are ordered by their trimmed titles.
    /// </summary>
    public override int Compare(Snippet left, Snippet right)
    {
        if (object.ReferenceEquals(left, right))
            return 0;
        if (right == null)
            return +1;
        if (left == null)
            return -1;

        string ls = Prepare(left.ShortcutStr);
        string rs = Prepare(right.ShortcutStr);

        bool le = string.IsNullOrEmpty(ls);
        bool re = string.IsNullOrEmpty(rs);

        int res = le.CompareTo(re);        
        if (res == 0)
            res = CompareStrings(ls, rs);

        if (res == 0)
        {
            ls = Prepare(left.GetTitleString(true));
            rs = Prepare(right.GetTitleString(true));
            res = CompareStrings(ls, rs);
        }

        return res;
    }

    internal override string GetPrimaryString(Snippet snippet)
    {
        return snippet.ShortcutStr;
    }

    internal override string GetSecondaryString(Snippet snippet)
    {
        return snippet.TitleStringNumbered;
    }

    internal override int MatchingWeight(Snippet snippet)
    {
        // A snippet with a shortcut that applies scores 2, the same ceiling as the title view.
        int res = snippet.IsWithShortcut ? 1 : 0;
        return res + base.MatchingWeight(snippet);
    }

    internal override bool AppliesTo(Snippet snippet, bool ignore_new = true)
    {
        if (snippet.IsRefactoring || snippet.IsSuggestionsForType)
            return false;

        if (string.IsNullOrWhiteSpace(GetPrimaryString(snippet)) && string.IsNullOrWhiteSpace(GetSecondaryString(snippet)))
            return false;
        return true;
    }
}

/// <summary>
/// Surround-with snippets, sorted by trimmed title and created with the WithSelected mask.
/// </summary>
class SF_WithSelected : SnippetFilter
{
    internal override string Name { get { return "Surround With"; } }

    internal override Snippet CreateNewSnippet(SnippetsManager parent, Snippet.Language lng)
    {
        return new Snippet(parent, lng, Snippet.TypeMask.WithSelected);
    }

    public override int Compare(Snippet left, Snippet right)
    {
        string ls = Prepare(left.GetTitleString(true));
        string rs = Prepare(right.GetTitleString(true));
        return CompareStrings(ls, rs);
    }

    internal override string GetPrimaryString(Snippet snippet)
    {
        return snippet.TitleStringNumbered;
    }

    internal override string GetSecondaryString(Snippet snippet)
    {
        return snippet.ShortcutStr;
    }

    internal override int MatchingWeight(Snippet snippet)
    {
        if (!AppliesTo(snippet))
            return 0;
        return 3;
    }

    internal override bool AppliesTo(Snippet snippet, bool ignore_new = true)
    {
        if (snippet.IsRefactoring || snippet.IsSuggestionsForType)
            return false;

        // Refactorings and type suggestions are excluded even when they carry the WithSelected
        // flag.
        return snippet.IsWithSelected;
    }    
}

/// <summary>
/// Clipboard snippets, laid out the same way as the surround-with filter but keyed on
/// IsWithClipboard.
/// </summary>
class SF_WithClipboard : SnippetFilter
{
    internal override string Name { get { return "With $clipboard$"; } }

    internal override Snippet CreateNewSnippet(SnippetsManager parent, Snippet.Language lng)
    {
        return new Snippet(parent, lng, Snippet.TypeMask.WithClipboard);
    }

    public override int Compare(Snippet left, Snippet right)
    {
        string ls = Prepare(left.GetTitleString(true));
        string rs = Prepare(right.GetTitleString(true));
        return CompareStrings(ls, rs);
    }

    internal override string GetPrimaryString(Snippet snippet)
    {
        return snippet.TitleStringNumbered;
    }

    internal override string GetSecondaryString(Snippet snippet)
    {
        return snippet.ShortcutStr;
    }

    internal override int MatchingWeight(Snippet snippet)
    {
        if (!AppliesTo(snippet))
            return 0;
        return 3;
    }

    internal override bool AppliesTo(Snippet snippet, bool ignore_new = true)
    {
        if (snippet.IsRefactoring || snippet.IsSuggestionsForType)
            return false;

        return snippet.IsWithClipboard;
    }
}

/// <summary>
/// Snippets that have a title and none of the other kinds.
/// </summary>
class SF_WithTitleOnly : SnippetFilter
{
    internal override string Name { get { return "With Title Only"; } }

    /// <summary>
    /// Sorts by the raw Title, not by GetTitleString(true) as the other category filters do.
    /// </summary>
    public override int Compare(Snippet left, Snippet right)
    {
        string ls = Prepare(left.Title);
        string rs = Prepare(right.Title);
        return CompareStrings(ls, rs);
    }

    internal override string GetPrimaryString(Snippet snippet)
    {
        return snippet.Title;
    }

    internal override string GetSecondaryString(Snippet snippet)
    {
        // With no secondary string, IsValidSnippet accepts a snippet here only when its Title is
        // non-blank.
        return null;
    }

    internal override int MatchingWeight(Snippet snippet)
    {
        if (!AppliesTo(snippet))
            return 0;
        return 4;
    }

    internal override bool AppliesTo(Snippet snippet, bool ignore_new = true)
    {
        // Any shortcut, surround, clipboard, refactoring or suggestion flag removes a snippet from
        // this view, which is why its weight of 4 can exceed the surround and clipboard weights.
        if (snippet.IsWithShortcut || snippet.IsWithSelected || snippet.IsWithClipboard || snippet.IsRefactoring || snippet.IsSuggestionsForType)
            return false;

        return snippet.IsWithTitle;
    }
}

class SF_Required : SnippetFilter
{
    internal override string Name { get { return "Required"; } }

    /// <summary>
    /// Returns null, matching EnableNew being false, so this view never produces a new snippet.
    /// </summary>
    internal override Snippet CreateNewSnippet(SnippetsManager parent, Snippet.Language lng)
    {
        return null;
    }

    internal override bool EnableNew { get { return false; } }
    internal override bool EnableDragDrop { get { return false; } }

    public override int Compare(Snippet left, Snippet right)
    {                     
        string ls = Prepare(left.GetTitleString(true));
        string rs = Prepare(right.GetTitleString(true));
        return CompareStrings(ls, rs);
    }

    internal override string GetPrimaryString(Snippet snippet)
    {
        return snippet.TitleStringNumbered;
    }

    internal override string GetSecondaryString(Snippet snippet)
    {
        return snippet.ShortcutStr;
    }

    internal override int MatchingWeight(Snippet snippet)
    {
        if (!AppliesTo(snippet))
            return 0;
        return 5;
    }

    internal override bool AppliesTo(Snippet snippet, bool ignore_new = true)
    {
        if (snippet.IsRefactoring || snippet.IsSuggestionsForType)
            return false;

        return snippet.IsRequired;
    }
}

/// <summary>
/// Type suggestion snippets; new ones get the SuggestionsForType mask, and drag-and-drop is turned
/// off.
/// </summary>
class SF_SuggestionsForType : SnippetFilter
{
    internal override string Name { get { return "Smart Suggestions"; } }
    internal override bool EnableDragDrop { get { return false; } }

    internal override Snippet CreateNewSnippet(SnippetsManager parent, Snippet.Language lng)
    {
        return new Snippet(parent, lng, Snippet.TypeMask.SuggestionsForType);
    }

    public override int Compare(Snippet left, Snippet right)
    {
        string ls = Prepare(left.GetTitleString(true));
        string rs = Prepare(right.GetTitleString(true));
        return CompareStrings(ls, rs);
    }

    internal override string GetPrimaryString(Snippet snippet)
    {
        return snippet.TitleStringNumbered;
    }

    internal override string GetSecondaryString(Snippet snippet)
    {
        return snippet.ShortcutStr;
    }

    internal override int MatchingWeight(Snippet snippet)
    {
        if (!AppliesTo(snippet))
            return 0;
        return 5;
    }

    internal override bool AppliesTo(Snippet snippet, bool ignore_new = true)
    {
        // Only the suggestion flag is checked, so the refactoring flag does not exclude a snippet
        // from this view.
        return snippet.IsSuggestionsForType;
    }
}

/// <summary>
/// Refactoring snippets, with new snippets and drag-and-drop both disabled; CreateNewSnippet
/// returns null to match.
/// </summary>
class SF_Refactoring : SnippetFilter
{
    internal override string Name { get { return "Refactoring"; } }

    internal override Snippet CreateNewSnippet(SnippetsManager parent, Snippet.Language lng)
    {
        return null;
    }

    internal override bool EnableDragDrop { get { return false; } }
    internal override bool EnableNew { get { return false; } }

    public override int Compare(Snippet left, Snippet right)
    {
        string ls = Prepare(left.GetTitleString(true));
        string rs = Prepare(right.GetTitleString(true));
        return CompareStrings(ls, rs);
    }

    internal override string GetPrimaryString(Snippet snippet)
    {
        return snippet.TitleStringNumbered;
    }

    internal override string GetSecondaryString(Snippet snippet)
    {
        return snippet.ShortcutStr;
    }

    internal override int MatchingWeight(Snippet snippet)
    {
        if (!AppliesTo(snippet))
            return 0;
        return 5;
    }

    internal override bool AppliesTo(Snippet snippet, bool ignore_new = true)
    {
        return snippet.IsRefactoring;
    }
}

}
