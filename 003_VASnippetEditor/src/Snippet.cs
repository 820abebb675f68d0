/*
 * Holds one editable snippet: its language, title, shortcut, optional surround-with key,
 * description and code, the last kept in an AvalonEdit TextDocument. A bit mask records what kind
 * of snippet it is. The title, shortcut and code setters rebuild that mask from title prefixes,
 * shortcut text and placeholder markers in the code. Each change goes through OnPropertyChanged,
 * which raises m_version. Versioned caches of list-box content and title strings, and the cached
 * IsEdited answer, are all keyed on that version. SaveOriginalState records a baseline that
 * IsEdited compares against. Display strings, validity and sort order come from the parent
 * manager's SnippetFilter when one is set. XML text is read into a snippet through ReadXml and
 * Set, and written back through WriteXml.
 */
namespace VASnippetEditor
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
#pragma warning disable 1591 // Missing XML comment for publicly visible type or member

    using ICSharpCode.AvalonEdit.Document;

    using System.Windows.Threading;
    using System.Xml;
    using System.IO;
    using System.Xml.Linq;

    /// <summary>
    /// Mutable model object: it is comparable for sorting, clonable into a fresh copy with its own
    /// creation index, and raises PropertyChanged so WPF bindings refresh when text or mask
    /// changes.
    /// </summary>
    internal class Snippet
    : ICloneable
    , INotifyPropertyChanged
    , IComparable
    , IComparable<Snippet>
    {
        //- - - - - - - -

        private const string SFTypeStart = "SuggestionsForType "; // HAS TO end with space -- !!!
        private const string RefactStart = "Refactor ";           // HAS TO end with space -- !!!
        /// <summary>
        /// A full title that starts with this text also starts with RefactStart, so SetTitle tests
        /// for it only inside the refactor branch, where it adds the FromUsageClass bits.
        /// </summary>
        private const string FromUsageStart = "Refactor Create From Usage Class";
        private const string SelectedId = "$selected$";                           // SHOULD start with $ -- !!!
        private const string ClipboardId = "$clipboard$";                         // SHOULD start with $ -- !!!
        /// <summary>
        /// Marker inside a full shortcut; the character right after it becomes the surround-with
        /// key, so "ifx SurroundWith=i" yields shortcut "ifx" and special shortcut "i".
        /// </summary>
        private const string SurroundWith = "SurroundWith=";

        //- - - - - - - -

        internal enum Language : int
        {
            Cpp,
            CSharp,
            Html,
            Java,
            JavaScript,
            Perl,
            Text,
            VB,
            VBScript,
            XML,
            XAML,
            UnrealScript,

            /// <summary>
            /// End follows the last real language and is what the lookup helpers return when
            /// nothing matches; First aliases Cpp, so Cpp..End-1 spans the real languages.
            /// </summary>
            End,
            First = Cpp,

            /// <summary>
            /// These two sit far outside the sequential range, so loops from First to End never
            /// reach them.
            /// </summary>
            Variable = 254,
            Invalid = 255
        };

        internal enum Scope : int
        {
            None = -1,

            Private = 0,
            Shared
        }

        /// <summary>
        /// Flags combine; HasFlag is used throughout, so a flag that spans several bits tests true
        /// only when all of its bits are set.
        /// </summary>
        [Flags]
        internal enum TypeMask : int
        {
            Empty = 0,

            WithTitle = 1 << 0,
            WithShortcut = 1 << 1,
            WithSelected = 1 << 2,
            WithClipboard = 1 << 3,

            SuggestionsForType = 1 << 4,
            Refactoring = 1 << 5,

            /// <summary>
            /// Both from-usage values include the Refactoring bit, so HasFlag(FromUsageClass) is
            /// true only for a snippet that is also marked Refactoring.
            /// </summary>
            FromUsageClass = Refactoring | 1 << 6,
            FromUsageMethod = Refactoring | 1 << 7,

            Required = 1 << 8,

            All = WithTitle | WithShortcut | WithSelected
                | SuggestionsForType | Refactoring | FromUsageClass | Required
        }

        //- - - - - - - -

        private static int m_common_global_index = 0;

        /// <summary>
        /// Taken from the static counter in the private constructor, so every instance, including a
        /// duplicate, gets a distinct creation index that CompareTo uses as the last tiebreaker.
        /// </summary>
        private int m_global_index;

        /// <summary>
        /// Baseline written by SaveOriginalState and compared in IsEdited; ClearOriginalState sets
        /// every one to empty so any non-empty field then counts as edited.
        /// </summary>
        private string m_orig_title;
        private string m_orig_shortcut;
        private string m_orig_special_shortcut;
        private string m_orig_description;
        private string m_orig_code;

        private string m_title;
        private string m_shortcut;
        private string m_special_shortcut;
        private string m_description;

        /// <summary>
        /// Owns the code text and its undo stack; Code reads and writes through it, and its
        /// TextChanged event is the single place where code edits update the mask and version.
        /// </summary>
        private TextDocument m_code_doc;

        /// <summary>
        /// Cached list-box rows, stored against m_version by the LBI_Content getters and dropped by
        /// ReleaseCachedUI.
        /// </summary>
        private Versioned<UIElement> m_LBI_normal = new Versioned<UIElement>();
        private Versioned<UIElement> m_LBI_selected = new Versioned<UIElement>();

        /// <summary>
        /// Generated title strings cached per version, one for the truncated form and one for the
        /// full-code form used by GetTitleString.
        /// </summary>
        private Versioned<string> m_title_str_full_code = new Versioned<string>();
        private Versioned<string> m_title_str = new Versioned<string>();

        /// <summary>
        /// Starts at 1 while m_last_edit_version starts at 0, so the first IsEdited read always
        /// computes instead of returning the default m_edited.
        /// </summary>
        private uint m_version = 1;
        /// <summary>
        /// Null means not yet known; the TextChanged handler resets it, and the IsUserInput getter
        /// or the async worker fills it.
        /// </summary>
        private bool? m_is_user_input = null;

        private bool m_edited = false;
        private uint m_last_edit_version = 0;

        internal static readonly string DefaultTitle = "Untitled";
        internal static readonly string DefaultShortcut = "Shortcut";
        internal static readonly string DefaultSelectedCode = Snippet.SelectedId;
        internal static readonly string DefaultClipboardCode = Snippet.ClipboardId;
        /// <summary>
        /// Collapses each run of blanks, tabs or line breaks, and each "$end$" marker, into one
        /// space; separate matches next to each other become several spaces.
        /// </summary>
        internal static readonly Regex FlattenCodeRegex = new Regex("[ \t\r\n]+|[$]end[$]", RegexOptions.Compiled);

        /// <summary>
        /// Titles, without the prefix, of suggestion-for-type entries that
        /// IsDefaultSuggestionsForType treats as built in for C++ and C#.
        /// </summary>
        private static string[] cpp_dflt_SFT = { "bool", "BOOL", "class", "HANDLE", "HRESULT", "loop", "switch", "VARIANT_BOOL" };
        private static string[] cs_dflt_SFT = { "bool", "Boolean", "class", "loop", "switch" };
        /// <summary>
        /// Exact titles that SetTitle marks Required for C++ or C#; such titles keep no shortcut.
        /// </summary>
        private static string[] cpp_rqrd = { "namespace (VA)", "#ifdef (VA)", "#region (VA)", "{...}", "(...)" };
        private static string[] cs_rqrd = { "namespace (VA)", "#region (VA)", "{...}", "(...)" };

        private Language m_language_id;
        private TypeMask m_type_mask;
        /// <summary>
        /// Supplies SnippetFilter and SnippetList; when it or its filter is null, the primary and
        /// secondary strings are null, validity is false and sorting falls back to
        /// SnippetComparers.PrimarySecondary.
        /// </summary>
        private SnippetsManager m_parent;
        private IsUserInputAsyncWorker m_is_user_input_worker;

        /// <summary>
        /// Gives "C++" and "C#" for the two languages whose enum names differ from their display
        /// names; any other value yields its enum name, for example "JavaScript".
        /// </summary>
        internal static string GetLanguageName(Language lng)
        {
            if (Language.Cpp == lng)
                return "C++";
            if (Language.CSharp == lng)
                return "C#";
            return System.Enum.GetName(typeof(Language), lng);
        }

        /// <summary>
        /// Uses only the lower-cased file name without its extension, so a file named "cs" with any
        /// extension gives "C#"; unknown names give null. "HTML" here differs in case from
        /// GetLanguageName's "Html", but LanguageByName accepts both.
        /// </summary>
        internal static string FileNameToLanguageName(string file_name)
        {
            var lng = System.IO.Path.GetFileNameWithoutExtension(file_name).ToLower();

            switch (lng)
            {
                case "cpp":
                    return "C++";
                case "uc":
                    return "UnrealScript";
                case "cs":
                    return "C#";
                case "html":
                    return "HTML";
                case "java":
                    return "Java";
                case "js":
                    return "JavaScript";
                case "perl":
                    return "Perl";
                case "txt":
                    return "Text";
                case "vb":
                    return "VB";
                case "vbs":
                    return "VBScript";
                case "xaml":
                    return "XAML";
                case "xml":
                    return "XML";
            }
            return null;
        }

        /// <summary>
        /// Same name mapping as FileNameToLanguageName but yields the enum; an unknown name gives
        /// Language.End rather than null.
        /// </summary>
        internal static Snippet.Language LanguageByFilePath(string file_path)
        {
            var lng = System.IO.Path.GetFileNameWithoutExtension(file_path).ToLower();

            switch (lng)
            {
                case "cpp":
                    return Snippet.Language.Cpp;
                case "cs":
                    return Snippet.Language.CSharp;
                case "uc":
                    return Snippet.Language.UnrealScript;
                case "html":
                    return Snippet.Language.Html;
                case "java":
                    return Snippet.Language.Java;
                case "js":
                    return Snippet.Language.JavaScript;
                case "perl":
                    return Snippet.Language.Perl;
                case "txt":
                    return Snippet.Language.Text;
                case "vb":
                    return Snippet.Language.VB;
                case "vbs":
                    return Snippet.Language.VBScript;
                case "xml":
                    return Snippet.Language.XML;
                case "xaml":
                    return Snippet.Language.XAML;
            }
            return Snippet.Language.End;
        }

        /// <summary>
        /// Accepts a list or combo item by reading its Content. Convert.ToString turns a null into
        /// an empty string, which matches no alias and falls through to End.
        /// </summary>
        internal static Snippet.Language LanguageByName(object lng)
        {
            string str = null;

            if (lng is ContentControl)
                str = Convert.ToString((lng as ContentControl).Content);
            else
                str = Convert.ToString(lng);

            // Removes a "(read-only)" tag from a display label, so "C# (read-only)" still resolves
            // to CSharp.
            str = str.Replace("(read-only)", "").Trim();
            switch (str.ToLower())
            {
                case "c++":
                case "cpp":
                case "cplusplus":
                    return Language.Cpp;

                case "c#":
                case "cs":
                case "csharp":
                    return Language.CSharp;

                case "uc":
                case "unrealscript":
                    return Language.UnrealScript;

                case "html":
                    return Language.Html;

                case "java":
                    return Language.Java;

                case "js":
                case "jscript":
                case "javascript":
                    return Language.JavaScript;

                case "perl":
                    return Language.Perl;

                case "text":
                case "txt":
                    return Language.Text;

                case "vb":
                case "vbasic":
                case "visualbasic":
                    return Language.VB;

                case "vbs":
                case "vbscript":
                    return Language.VBScript;

                case "xml":
                    return Language.XML;

                case "xaml":
                    return Language.XAML;
            }

            // Fallback for any enum name not covered by the aliases, compared case-insensitively;
            // "Invalid" or "Variable" resolve here.
            foreach (var language in System.Enum.GetValues(typeof(Language)))
                if (string.Equals(str, Enum.GetName(typeof(Language), language), StringComparison.InvariantCultureIgnoreCase))
                    return (Language)language;

            return Language.End;
        }


        /// <summary>
        /// The copy path takes text fields, language, mask and parent from the other snippet, then
        /// builds a new document from its text. The new document starts with an empty undo stack,
        /// and its handler is attached only after it holds the text, so the copied mask stays as it
        /// was. IsNew, IsPasted, LoadBranchId and IsAfterReorder are not copied.
        /// </summary>
        private Snippet(Snippet other = null)
        {
            if (other != null)
            {
                m_title = other.m_title;
                m_shortcut = other.m_shortcut;
                m_special_shortcut = other.m_special_shortcut;
                m_description = other.m_description;
                m_language_id = other.m_language_id;
                m_type_mask = other.m_type_mask;
                m_parent = other.m_parent;
            }
            // do not copy this item!!!
            // because this is a Snippet duplicate and we need a new item!
            m_global_index = m_common_global_index++;

            if (other != null)
                m_code_doc = new TextDocument(other.m_code_doc);
            else
                m_code_doc = new TextDocument();
            m_code_doc.TextChanged += m_code_doc_TextChanged;

            // The copy's baseline is its own copied values, so a fresh duplicate reads as not
            // edited.
            SaveOriginalState();
        }

        //- - - - - - - -

        internal Snippet(SnippetsManager parent,
            Language language = Language.Cpp,
            TypeMask typeMask = TypeMask.Empty)
            : this((Snippet)null)
        {
            // Parent is set before the property setters run, so the notifications they raise
            // already see the manager.
            this.m_parent = parent;

            this.m_language_id = language;
            this.m_type_mask = typeMask;

            // Setting Code raises TextChanged, which sets WithSelected or WithClipboard again from
            // the inserted marker text.
            if (typeMask.HasFlag(TypeMask.WithSelected))
            {
                this.Code = DefaultSelectedCode;
            }
            else if (typeMask.HasFlag(TypeMask.WithClipboard))
            {
                this.Code = DefaultClipboardCode;
            }
            else
            {
                this.Code = string.Empty;
            }

            this.Description = string.Empty;

            // With an empty value the FullShortcut setter sees no change, because the getter
            // already returns empty for null fields, so m_shortcut and m_special_shortcut stay
            // null.
            this.FullShortcut = (typeMask.HasFlag(TypeMask.WithShortcut)) ? DefaultShortcut : string.Empty;

            this.Title = DefaultTitle;

            // Records the defaults as the baseline; IsInitialState then compares the current text
            // with the same defaults.
            this.SaveOriginalState();
        }

        /// <summary>
        /// These string overloads fill the missing arguments with empty strings and default the
        /// language to "C++", which LanguageByName resolves to Cpp.
        /// </summary>
        internal Snippet(SnippetsManager parent)
            : this(parent, "C++", "", "", "", "")
        { }

        internal Snippet(SnippetsManager parent, string language)
            : this(parent, language, "", "", "", "")
        { }

        internal Snippet(SnippetsManager parent, string language, string full_title)
            : this(parent, language, full_title, "", "", "")
        { }

        internal Snippet(SnippetsManager parent, string language, string full_title, string full_shortcut)
            : this(parent, language, full_title, full_shortcut, "", "")
        { }

        internal Snippet(SnippetsManager parent, string language, string full_title, string full_shortcut, string description)
            : this(parent, language, full_title, full_shortcut, description, "")
        { }

        /// <summary>
        /// Builds an empty document first, then assigns each field through its setter so that the
        /// mask bits are derived from the given texts.
        /// </summary>
        internal Snippet(SnippetsManager parent, string language, string full_title, string full_shortcut, string description, string code)
            : this((Snippet)null)
        {
            this.m_language_id = LanguageByName(language);
            this.m_parent = parent;
            this.m_type_mask = TypeMask.Empty;

            this.Description = description;
            this.Code = code;

            this.FullShortcut = full_shortcut;
            this.FullTitle = full_title;

            this.SaveOriginalState();
        }

        /// <summary>
        /// The order matters. Code is set before FullShortcut because the special shortcut is shown
        /// only when WithSelected, which comes from the code. FullTitle is set last so that a
        /// "Refactor " or "SuggestionsForType " prefix, or a Required title, clears any shortcut
        /// set earlier.
        /// </summary>
        internal void Set(Snippet.Language language, string description, string code, string full_shortcut, string full_title)
        {
            this.m_language_id = language;
            this.m_type_mask &= TypeMask.WithTitle | TypeMask.WithShortcut; // kept: the setters below skip unchanged values

            this.Description = description;
            this.Code = code;

            this.FullShortcut = full_shortcut;
            this.FullTitle = full_title;

            this.SaveOriginalState();
        }

        /// <summary>
        /// Same as the enum overload, with the language resolved by LanguageByName; ReadXml uses
        /// this one, and an unknown name gives Language.End.
        /// </summary>
        internal void Set(string language, string description, string code, string full_shortcut, string full_title)
        {
            this.m_language_id = LanguageByName(language);
            this.m_type_mask &= TypeMask.WithTitle | TypeMask.WithShortcut; // kept: the setters below skip unchanged values

            this.Description = description;
            this.Code = code;

            this.FullShortcut = full_shortcut;
            this.FullTitle = full_title;

            this.SaveOriginalState();
        }

        //- - - - - - - -

        public uint Version { get { return this.m_version; } }

        public IComparable CompareData { get { return this; } }

        internal SnippetsManager Parent { get { return this.m_parent; } }

        internal TypeMask Mask { get { return this.m_type_mask; } }

        // internal identifiers and flags

        internal int LoadBranchId { get; set; }
        internal bool IsAfterReorder { get; set; }

        /// <summary>
        /// Compares the stored title, with its prefix already stripped, to the built-in lists; for
        /// example FullTitle "SuggestionsForType bool" in C++ stores "bool", which is in
        /// cpp_dflt_SFT. Other languages never count as default.
        /// </summary>
        internal bool IsDefaultSuggestionsForType
        {
            get
            {
                if (!this.IsSuggestionsForType)
                    return false;

                var lng = this.LanguageId;
                switch (lng)
                {
                    case Language.Cpp:
                        return (-1 != Array.IndexOf(cpp_dflt_SFT, this.m_title));

                    case Language.CSharp:
                        return (-1 != Array.IndexOf(cs_dflt_SFT, this.m_title));
                }
                return false;
            }
        }

        // UI related dynamic properties

        internal void OnCleanup()
        {
            // Tells a running worker to stop and forgets it, so its late result is not delivered;
            // a worker that has already finished is left in place.
            if (this.m_is_user_input_worker != null)
            {
                if (this.m_is_user_input_worker.is_busy)
                {
                    this.m_is_user_input_worker.should_stop = true;
                    this.m_is_user_input_worker = null;
                }
            }
        }

        /// <summary>
        /// Any busy earlier check is told to stop before a new worker starts on a snapshot of the
        /// current code; final_action receives the result on the dispatcher's thread.
        /// </summary>
        internal void IsUserInputAsync(Dispatcher dispatcher, Action<bool> final_action)
        {
            if (this.m_is_user_input_worker != null)
            {
                if (this.m_is_user_input_worker.is_busy)
                {
                    this.m_is_user_input_worker.should_stop = true;
                    this.m_is_user_input_worker = null;
                }
            }
            this.m_is_user_input_worker = new IsUserInputAsyncWorker(this.Code, this, dispatcher, final_action);
            this.m_is_user_input_worker.Start();
        }

        /// <summary>
        /// Computes lazily and caches the answer; a non-null match from FindDollarEnclosed with the
        /// isUserKW predicate counts as user input. The cache lasts until the next text change.
        /// </summary>
        internal bool IsUserInput
        {
            get
            {
                if (this.m_is_user_input.HasValue)
                    return this.m_is_user_input.Value;

                var ph = Placeholder.FindDollarEnclosed(this.Code, 0, p => p.isUserKW, false);
                this.m_is_user_input = (null != ph);

                return this.m_is_user_input.Value;
            }
        }

        /// <summary>
        /// Refactoring titles are fixed; suggestion-for-type titles can be edited only when they
        /// are not one of the built-in entries.
        /// </summary>
        internal bool CanEditTitle { // CSharpCodeGenerator::GetTitle
            get
            {
                if (this.IsRefactoring)
                    return false;

                if (this.IsSuggestionsForType)
                    return !IsDefaultSuggestionsForType;

                return true;
            }
        }
        /// <summary>
        /// Refactoring and suggestion-for-type snippets have their shortcut cleared by SetTitle,
        /// and cannot take a new one here either.
        /// </summary>
        internal bool CanEditShortcut { // CSharpCodeGenerator::GetShortcut
            get
            {
                if (this.IsRefactoring)
                    return false;

                if (this.IsSuggestionsForType)
                    return false;

                return true;
            }
        }
        internal bool CanBeDeleted
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Uses the same rules as CanEditTitle.
        /// </summary>
        internal bool CanDuplicate
        {
            get
            {
                if (this.IsRefactoring)
                    return false;

                if (this.IsSuggestionsForType)
                    return !IsDefaultSuggestionsForType;

                return true;
            }
        }
        /// <summary>
        /// Suggestion-for-type and refactoring entries cannot be moved; refactoring also implies
        /// false through the first test.
        /// </summary>
        internal bool CanMove
        {
            get
            {
                if (this.IsRefactoring)
                    return false;

                return !this.IsSuggestionsForType;
            }
        }

        /// <summary>
        /// Both strings come from the parent filter; without a parent both are null and the snippet
        /// counts as empty.
        /// </summary>
        internal bool IsEmpty
        {
            get
            {
                return string.IsNullOrWhiteSpace(this.PrimaryString) && string.IsNullOrWhiteSpace(this.SecondaryString);
            }
        }

        internal bool IsNew { get; set; }
        internal bool IsPasted { get; set; }

        /// <summary>
        /// The answer is recomputed only when m_version has moved since the last read. It is true
        /// when the document can undo, or when any text differs from the baseline kept by
        /// SaveOriginalState.
        /// </summary>
        internal bool IsEdited
        {
            get
            {
                if (m_last_edit_version != m_version)
                {   m_last_edit_version = m_version;
                    m_edited = (this.m_code_doc.UndoStack.CanUndo
                        || this.m_orig_description != this.Description
                        || this.m_orig_code != this.Code
                        || this.m_orig_shortcut != this.Shortcut
                        || this.m_orig_special_shortcut != this.SpecialShortcut
                    || this.m_orig_title != this.Title);
                }
                return m_edited;
            }
        }

        /// <summary>
        /// New and pasted snippets count as dirty even when their text matches the baseline.
        /// </summary>
        internal bool IsDirty { get { return (IsNew || IsPasted || IsEdited); } }

        /// <summary>
        /// Without a parent filter the snippet is reported invalid and error_message is left
        /// unchanged.
        /// </summary>
        internal bool IsValidWithinContext(ref string error_message)
        {
            if (this.m_parent == null || this.m_parent.SnippetFilter == null)
                return false;

            var flt = m_parent.SnippetFilter;
            return flt.IsValidSnippet(this, ref error_message);
        }

        /// <summary> IsInitialState
        /// If TRUE and IsInvalid is TRUE then highlighting should be IsWithSelected
        /// OR:
        /// If TRUE and IsInvalid is FALSE then highlighting should be NOTHING
        /// </summary> [see SnippetViewer.Highlighters_LoadDefaults]
        internal bool IsInitialState
        {
            // True only for an unchanged snippet whose code, shortcut and title still hold the
            // constructor defaults.
            get
            {
                if (this.IsEdited)
                    return false;

                // A WithSelected snippet starts with "$selected$" as its code, and any other
                // snippet starts with empty code.
                var same_code = (this.IsWithSelected
                    ? this.Code.Equals(Snippet.DefaultSelectedCode)
                    : string.IsNullOrEmpty(this.Code));
                if (!same_code)
                    return false;

                // The shortcut is checked only when the mask says the snippet has one; "Shortcut"
                // padded with spaces still matches after Trim.
                if (this.IsWithShortcut)
                    if (!this.FullShortcut.Trim().Equals(Snippet.DefaultShortcut))
                        return false;

                return this.Title.Trim().Equals(Snippet.DefaultTitle);
            }
        }

        /// <summary> IsInvalid
        /// If TRUE and IsEdited is TRUE then highlighting should be SemiBold & Red,
        /// OR:
        /// If TRUE and IsEdited is FALSE then highlighting should be Bold & Violet.
        /// </summary> [see SnippetViewer.Highlighters_LoadDefaults]
        internal bool IsInvalid // CSharpCodeGenerator::GetItemApplsToLangName
        {
            get
            {
                // Surround and shortcut snippets count as invalid only when title, shortcut,
                // special shortcut and code are all blank.
                if (this.IsWithSelected || this.IsWithShortcut)
                {
                    return string.IsNullOrWhiteSpace(this.Title)
                        && string.IsNullOrWhiteSpace(this.Shortcut)
                        && string.IsNullOrWhiteSpace(this.SpecialShortcut)
                    && string.IsNullOrWhiteSpace(this.Code);
                }
                else if (this.IsSuggestionsForType && string.IsNullOrEmpty(this.Title))
                {
                        return true;
                    }
                // Any other snippet is invalid when both its shortcut and its title are null or
                // empty; whitespace counts as present here.
                return string.IsNullOrEmpty(this.Shortcut) && string.IsNullOrEmpty(this.Title);
            }
        }

        /// <summary>
        /// Called at the end of each constructor and Set, after the setters have run, so the stored
        /// values are the normalized ones, for example code with converted line breaks.
        /// </summary>
        internal void SaveOriginalState()
        {
            this.m_orig_description = this.Description;
            this.m_orig_code = this.Code;
            this.m_orig_shortcut = this.Shortcut;
            this.m_orig_special_shortcut = this.SpecialShortcut;
            this.m_orig_title = this.Title;
        }

        /// <summary>
        /// Makes any non-empty current field differ from the baseline, so IsEdited turns true for
        /// those snippets.
        /// </summary>
        internal void ClearOriginalState()
        {
            this.m_orig_description = string.Empty;
            this.m_orig_code = string.Empty;
            this.m_orig_shortcut = string.Empty;
            this.m_orig_special_shortcut = string.Empty;
            this.m_orig_title = string.Empty;
        }

        /// <summary>
        /// Tooltip text for the list rows. Description is trimmed, which needs Description to be
        /// non-null.
        /// </summary>
        internal string DebugInfo
        {
            get
            {
                var sb = new StringBuilder();

                sb.AppendLine("Title: " + this.Title);
                sb.AppendLine("Full Title: " + this.FullTitle);
                sb.AppendLine("Shortcut: " + this.Shortcut);
                sb.AppendLine("Surround With: " + this.SpecialShortcut);
                sb.AppendLine("Description: " + this.Description.Trim());
                sb.AppendLine(string.Format("TypeMask: {0}", this.Mask));

                return sb.ToString();
            }
        }

        /// <summary>
        /// Drops both cached rows so the next LBI_Content read builds new elements even at the same
        /// version.
        /// </summary>
        internal void ReleaseCachedUI()
        {
            this.m_LBI_normal.Reset();
            this.m_LBI_selected.Reset();
        }

        /// <summary>
        /// </summary> [see SnippetViewer.Highlighters_LoadDefaults]
        internal Panel Get_UndoElement()
        {
            // Violet marks an untouched default snippet, red marks a dirty one and black a clean
            // one, matching the normal list row.
            Brush foreground;
            if (this.IsInitialState)
                foreground = Brushes.Violet;
            else
                foreground = (this.IsDirty ? Brushes.Red : Brushes.Black);

            // Invalid snippets show bold in both text parts; otherwise a dirty snippet is one step
            // heavier than a clean one.
            var foreground_bold = (this.IsInvalid
                ? FontWeights.Bold
                : (this.IsDirty ? FontWeights.Bold : FontWeights.SemiBold));

            var foreground_semi = (this.IsInvalid
                ? FontWeights.Bold
                : (this.IsDirty ? FontWeights.SemiBold : FontWeights.Normal));

            // Unlike the list rows, this row uses the generated title and ShortcutStr instead of
            // the filter's primary and secondary strings, so it works without a parent filter.
            var row = new StackPanel() { Orientation = Orientation.Horizontal };
            var not_empty = false;

            {
                bool layout = false;
                {
                    var str = this.GetTitleString();
                    if (false == string.IsNullOrWhiteSpace(str))
                    {
                        row.Children.Add(new TextBlock()
                        {
                            Text = str,
                            Foreground = foreground,
                            FontWeight = foreground_bold
                        });
                        not_empty = layout = true;
                    }
                }
                // The shortcut part is dimmed to half opacity, and it gets an 8-unit left gap only
                // when a title was shown before it.
                var shortcut_str = this.ShortcutStr;
                if (false == string.IsNullOrWhiteSpace(shortcut_str))
                {
                    not_empty = true;
                    row.Children.Add(new TextBlock() {
                        Text = shortcut_str,
                        Foreground = foreground,
                        FontWeight = foreground_semi,
                        Opacity = 0.5,
                        Margin = new Thickness(layout ? 8 : 0, 0, 0, 0)
                    });
                }

                // Shows a placeholder so that the row is never blank when both parts are
                // whitespace.
                if (!not_empty)
                {
                    row.Children.Add(new TextBlock()
                    {
                        Text = "*empty*",
                        Foreground = foreground,
                        FontWeight = foreground_bold
                    });
                }
            }

            row.ToolTip = this.DebugInfo;
            return row;
        }
        //- - - - - - - -

        /// <summary>
        /// </summary> [see SnippetViewer.Highlighters_LoadDefaults]
        internal object Get_LBI_Content_Normal(bool unique)
        {
            UIElement element = null;
            // With unique set, a new element is built and not stored, giving a separate element to
            // show where the cached one is already in use; otherwise the cached row for this
            // version is reused.
            if (unique || !this.m_LBI_normal.TryGetValue(m_version, out element))
            {
                Brush foreground;
                if (this.IsInitialState)
                    foreground = Brushes.Violet;
                else
                    foreground = (this.IsDirty ? Brushes.Red : Brushes.Black);

                var foreground_bold = (this.IsInvalid
                ? FontWeights.Bold
                : (this.IsDirty ? FontWeights.Bold : FontWeights.SemiBold));

                var foreground_semi = (this.IsInvalid
                ? FontWeights.Bold
                : (this.IsDirty ? FontWeights.SemiBold : FontWeights.Normal));

                var row = new StackPanel() { Orientation = Orientation.Horizontal };
                var not_empty = false;

                bool layout = false;
                if (!string.IsNullOrWhiteSpace(this.PrimaryString))
                {
                    row.Children.Add(new TextBlock()
                    {
                        Text = this.PrimaryString,
                        Foreground = foreground,
                        FontWeight = foreground_bold
                    });
                    not_empty = layout = true;
                }
                if (!string.IsNullOrWhiteSpace(this.SecondaryString))
                {
                    not_empty = true;
                    row.Children.Add(new TextBlock()
                    {
                        Text = this.SecondaryString,
                        Foreground = foreground,
                        FontWeight = foreground_semi,
                        Opacity = 0.5,
                        Margin = new Thickness(layout ? 8 : 0, 0, 0, 0)
                    });
                }

                if (!not_empty)
                {
                    row.Children.Add(new TextBlock()
                    {
                        Text = "*empty*",
                        Foreground = foreground,
                        FontWeight = foreground_bold
                    });
                }

                row.ToolTip = this.DebugInfo;

                element = row;
                // Only the shared element is cached, keyed by the version it was built for, so the
                // next change to the snippet causes it to be rebuilt.
                if (!unique)
                {
                    this.m_LBI_normal.SetValue(m_version, element);
                }
            }
            return element;
        }

        /// <summary>
        /// </summary> [see SnippetViewer.Highlighters_LoadDefaults]
        internal object Get_LBI_Content_Selected(bool unique)
        {
            UIElement element = null;
            if (unique || !this.m_LBI_selected.TryGetValue(m_version, out element))
            {
                Brush foreground;
                // In the selected row, a dirty or untouched default snippet shows in dark red
                // instead of the normal row's red or violet.
                foreground = ((this.IsDirty || this.IsInitialState) ? Brushes.DarkRed : Brushes.Black);

                var foreground_bold = (this.IsInvalid
                    ? FontWeights.Bold
                    : (this.IsDirty ? FontWeights.Bold : FontWeights.SemiBold));

                var foreground_semi = (this.IsInvalid
                    ? FontWeights.Bold
                    : (this.IsDirty ? FontWeights.SemiBold : FontWeights.Normal));

                var row = new StackPanel() { Orientation = Orientation.Horizontal };
                var not_empty = false;

                bool layout = false;
                if (!string.IsNullOrWhiteSpace(this.PrimaryString))
                {
                    row.Children.Add(new TextBlock()
                    {
                        Text = this.PrimaryString,
                        Foreground = foreground,
                        FontWeight = foreground_bold
                    });
                    not_empty = layout = true;
                }
                if (!string.IsNullOrWhiteSpace(this.SecondaryString))
                {
                    not_empty = true;
                    row.Children.Add(new TextBlock()
                    {
                        Text = this.SecondaryString,
                        Foreground = foreground,
                        FontWeight = foreground_semi,
                        Opacity = 0.5,
                        Margin = new Thickness(layout ? 8 : 0, 0, 0, 0)
                    });
                }

                if (!not_empty)
                {
                    row.Children.Add(new TextBlock()
                    {
                        Text = "*empty*",
                        Foreground = foreground,
                        FontWeight = foreground_bold
                    });
                }

                row.ToolTip = this.DebugInfo;

                element = row;
                if (!unique)
                {
                    this.m_LBI_selected.SetValue(m_version, element);
                }
            }
            return element;
        }

        //- - - - - - - -

        /// <summary>
        /// </summary> [see SnippetViewer.Highlighters_LoadDefaults]
        public object LBI_Content_Normal
        {
            get
            {
                return this.Get_LBI_Content_Normal(false);
            }
        }

        /// <summary>
        /// </summary> [see SnippetViewer.Highlighters_LoadDefaults]
        public object LBI_Content_Selected
        {
            get
            {
                return this.Get_LBI_Content_Selected(false);
            }
        }

        //- - - - - - - -

        internal string LanguageName
        {
            get
            {
                return GetLanguageName(this.LanguageId);
            }
        }
        internal Language LanguageId
        {
            get
            {
                return this.m_language_id;
            }
            set
            {
                this.m_language_id = value;
            }
        }


        /// <summary>
        /// Joins the filter's primary and secondary strings as "Title - Shortcut", drops whichever
        /// is empty, and returns "*empty*" when both are.
        /// </summary>
        internal string DisplayName
        {
            get
            {
                var title = this.PrimaryString;
                var shortcut = this.SecondaryString;

                if (!string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(shortcut))
                    return string.Format("{0} - {1}", title, shortcut);
                if (!string.IsNullOrEmpty(title))
                    return title;
                if (!string.IsNullOrEmpty(shortcut))
                    return shortcut;

                return "*empty*";
            }
        }


        /// <summary>
        /// When the title is "Untitled" or empty, a title is generated from the flattened code. The
        /// truncated form uses 27 characters and the full form uses the whole text. Each result is
        /// cached for the current version.
        /// </summary>
        internal string GetTitleString(bool full_code = false)
        {
            var title_str = (full_code ? this.m_title_str_full_code : this.m_title_str);
            string str;
            if (false == title_str.TryGetValue(m_version, out str))
            {   str = this.Title;
                bool generate_title = (0 == string.Compare(str, DefaultTitle, StringComparison.InvariantCulture)
                    || string.IsNullOrEmpty(str));
                if (generate_title)
                {
                    // Example: code "if (x)\r\n{\r\n\t$end$\r\n}" flattens to "if (x) {   }", 12
                    // characters, which is kept whole; whitespace-only code falls back to
                    // "Untitled".
                    var flat = this.GetFlatCode(full_code ? -1 : 27);
                    if (string.IsNullOrWhiteSpace(flat))
                        str = DefaultTitle;
                    else
                        str = flat;
                }
                title_str.SetValue(m_version, str);
            }
            return str;
        }

        /// <summary>
        /// Gives -1 when there is no parent list; otherwise the position given by the list's
        /// IndexOf.
        /// </summary>
        internal int GetItemIndex()
        {
            if (this.m_parent != null && this.m_parent.SnippetList != null)
                return this.m_parent.SnippetList.Items.IndexOf(this);
            return -1;
        }

        /// <summary>
        /// Counts the snippets before this one in the parent's list whose title string the filter
        /// judges equal. If this snippet is not in the list, every match is counted. It needs both
        /// a parent and its filter.
        /// </summary>
        internal int GetTitleStringIndex(string title_string, bool full_code = false)
        {
            var index = 0;
            if (title_string == null)
            {
                title_string = this.GetTitleString(full_code);
            }

            var filter = m_parent.SnippetFilter;
            foreach (var item in m_parent.SnippetList.Items)
            {
                var snip = item as Snippet;
                if (snip != null)
                {
                    // The loop stops at this snippet, so only earlier entries add to the count;
                    // the first of several equal titles gets 0.
                    if (snip == this)
                        break;
                    else if (snip != this && filter.CompareStrings(snip.GetTitleString(full_code), title_string) == 0)
                        index++;
                }
            }
            return index;
        }

        internal string TitleStringNumbered
        {   get
            {
                // Example: with two earlier "Untitled" entries, the third is shown as "Untitled
                // (2)"; the first has index 0 and keeps its bare title.
                var title = this.GetTitleString();
                var idx = this.GetTitleStringIndex(title);
                if (idx > 0)
                    return string.Format("{0} ({1})", title, idx);
                return title;
            }
        }

        // Title & Shortcut combined

        internal string PrimaryString
        {
            // Which field counts as primary is decided by the parent's filter; with no parent or
            // filter the value is null.
            get
            {
                if (this.m_parent == null || this.m_parent.SnippetFilter == null)
                    return null;

                return this.m_parent.SnippetFilter.GetPrimaryString(this);
            }
        }

        internal string SecondaryString
        {
            get
            {
                if (this.m_parent == null || this.m_parent.SnippetFilter == null)
                    return null;

                return this.m_parent.SnippetFilter.GetSecondaryString(this);
            }
        }

        //- - - - - - - -

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The version rises even when nobody listens, because the caches and IsEdited compare
        /// against it. IsEdited and IsDirty are raised after the named properties, since every
        /// change can alter them.
        /// </summary>
        protected void OnPropertyChanged(params string[] names)
        {   ++m_version;
            if (this.PropertyChanged != null)
            {
                foreach (var name in names)
                    this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(name));

                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs("IsEdited"));
                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs("IsDirty"));
            }
        }

        /// <summary>
        /// A negative maxLength keeps the whole flattened text. A longer text keeps maxLength-3
        /// characters plus "...", so with the default of 27 the result has 24 characters of code
        /// and the dots.
        /// </summary>
        internal string GetFlatCode(int maxLength = 27)
        {
            var s = FlattenCodeRegex.Replace(Code, " ");
            if (maxLength >= 0)
                if (s.Length > maxLength) // longer -- cut off the rest
                    s = s.Substring(0, maxLength - 3) + "...";

            return s;
        }

        //- - - - - - - -

        internal bool IsWithTitle { get { return this.Mask.HasFlag(TypeMask.WithTitle); } }
        internal bool IsWithShortcut { get { return this.Mask.HasFlag(TypeMask.WithShortcut); } }
        internal bool IsWithClipboard { get { return this.Mask.HasFlag(TypeMask.WithClipboard); } }
        internal bool IsWithSelected { get { return this.Mask.HasFlag(TypeMask.WithSelected); } }

        internal bool IsSuggestionsForType { get { return this.Mask.HasFlag(TypeMask.SuggestionsForType); } }
        internal bool IsRefactoring { get { return this.Mask.HasFlag(TypeMask.Refactoring); } }
        /// <summary>
        /// Needs both the Refactoring bit and the from-usage-class bit.
        /// </summary>
        internal bool IsCreateFromUsage { get { return this.Mask.HasFlag(TypeMask.FromUsageClass); } }
        internal bool IsRequired { get { return this.Mask.HasFlag(TypeMask.Required); } }

        //- - - - - - - -

        internal static int FindFilter(IEnumerable<SnippetFilter> filters, Snippet snippet, bool best_match = false)
        {
            if (snippet == null || filters == null)
                return -1;

            // First-match mode returns the position of the first filter that applies, skipping
            // nulls. When none applies, the loop counter comes out as the last position (count −
            // 1), so three filters give 2; -1 comes only from an empty sequence.
            if (!best_match)
            {   int index = -1;
                foreach (var filter in filters)
                {
                    index++;
                    if (filter != null)
                        if (filter.AppliesTo(snippet, true))
                            return index;
                }
                return index;
            }
            // Best-match mode keeps the highest MatchingWeight. Because the comparison is strict,
            // ties keep the earlier filter, so weights [2, 5, 5] give 1; weights of -1 or lower
            // never win, and then the result is -1.
            var max_index = -1;
            int max_weight = -1;
            int idx = -1;

            foreach (var filter in filters)
            {
                idx++;
                if (filter != null)
                {
                    var weight = filter.MatchingWeight(snippet);
                    if (weight > max_weight)
                    {
                        max_index = idx;
                        max_weight = weight;
                    }
                }
            }
            return max_index;
        }

        /// <summary>
        /// Same two modes as the single-snippet overload, but asking each filter about the whole
        /// set of snippets.
        /// </summary>
        internal static int FindFilter(IEnumerable<SnippetFilter> filters, IEnumerable<Snippet> snippets, bool best_match = false)
        {
            if (snippets == null || filters == null)
                return -1;

            if (!best_match)
            {   int index = -1;
                foreach (var filter in filters)
                {
                    index++;
                    if (filter != null)
                        if (filter.AppliesTo(snippets, true))
                            return index;
                }
                return index;
            }
            var max_index = -1;
            int max_weight = -1;
            int idx = -1;

            foreach (var filter in filters)
            {
                idx++;
                if (filter != null)
                {
                    var weight = filter.MatchingWeight(snippets);
                    if (weight > max_weight)
                    {
                        max_index = idx;
                        max_weight = weight;
                    }
                }
            }
            return max_index;
        }

        /// <summary>
        /// Null snippet or filter gives false instead of throwing.
        /// </summary>
        internal static bool AppliesTo(Snippet snippet, SnippetFilter filter)
        {
            if (snippet == null || filter == null)
                return false;

            return filter.AppliesTo(snippet, true);
        }

        /// <summary>
        /// Checks the language first, so a filter is consulted only for snippets in the requested
        /// language.
        /// </summary>
        internal static bool AppliesTo(Snippet snippet, SnippetFilter filter, Snippet.Language lng)
        {
            if (snippet == null || filter == null)
                return false;

            if (snippet.LanguageId != lng)
                return false;

            return filter.AppliesTo(snippet, true);
        }

        /// <summary>
        /// A full title is scanned for the "Refactor " and "SuggestionsForType " prefixes and for
        /// the Required list before it is stored. A plain title is stored as given.
        /// </summary>
        internal void SetTitle(string title, bool is_full_title)
        {
            if (is_full_title)
            {
                // The earlier type bits are cleared first, so reassigning a full title without a
                // prefix turns a snippet back into a plain one.
                m_type_mask &= ~(TypeMask.SuggestionsForType | TypeMask.Refactoring | TypeMask.Required);
                // Example: "Refactor Create From Usage Class X" sets Refactoring plus
                // FromUsageClass and stores "Create From Usage Class X"; FullTitle adds "Refactor
                // " back when read.
                if (title.StartsWith(RefactStart))
                {
                    this.m_shortcut = string.Empty;
                    this.m_special_shortcut = string.Empty;
                    m_type_mask |= TypeMask.Refactoring;
                    if (title.StartsWith(FromUsageStart))
                    {    m_type_mask |= TypeMask.FromUsageClass;
                    }
                    title = title.Substring(RefactStart.Length);
                }
                else if (title.StartsWith(SFTypeStart))
                {
                    this.m_shortcut = string.Empty;
                    this.m_special_shortcut = string.Empty;
                    m_type_mask |= TypeMask.SuggestionsForType;
                    title = title.Substring(SFTypeStart.Length);
                }
                else if ((this.LanguageId == Language.Cpp && (-1 != Array.IndexOf(cpp_rqrd, title))
                    || this.LanguageId == Language.CSharp && (-1 != Array.IndexOf(cs_rqrd, title))))
                {
                    // Required titles are matched exactly and stored unchanged, without any
                    // prefix; FullTitle then returns them as they are.
                    this.m_shortcut = string.Empty;
                    this.m_special_shortcut = string.Empty;
                    m_type_mask |= TypeMask.Required;
                }
            }
            // The mask and shortcut changes above happen even when the stored title does not
            // change; only a different title raises the version and notifies.
            if (m_title != title)
            {
                if (!string.IsNullOrEmpty(title))
                    m_type_mask |= TypeMask.WithTitle;
                else
                    m_type_mask &= ~TypeMask.WithTitle;

                m_title = title;
                OnPropertyChanged("Title", "FullTitle", "LBI_Content_Normal", "LBI_Content_Selected");
            }
        }

        internal string Title
        {
            get
            {
                return m_title;
            }
            set
            {
                SetTitle(value, false);
            }
        }

        /// <summary>
        /// Rebuilds the prefixed form from the mask, so writing then reading a full title returns
        /// the same text for refactoring and suggestion-for-type entries.
        /// </summary>
        internal string FullTitle
        {
            get
            {
                if (this.IsRefactoring)
                    return Snippet.RefactStart + m_title;
                if (this.IsSuggestionsForType)
                    return Snippet.SFTypeStart + m_title;
                return m_title;
            }
            set
            {
                this.SetTitle(value, true);
            }
        }

        // Shortcut

        internal string FullShortcut
        {
            // Joins the trimmed shortcut with "SurroundWith=" plus the special shortcut, the
            // latter only when the code contains "$selected$"; for example "ifx" and "i" give "ifx
            // SurroundWith=i".
            get
            {
                var empty_shortcut = string.IsNullOrWhiteSpace(this.m_shortcut);
                var empty_special = string.IsNullOrWhiteSpace(this.m_special_shortcut);

                if (empty_shortcut && empty_special)
                    return string.Empty;

                var full_shortcut = new StringBuilder();
                if (false == empty_shortcut)
                {
                    full_shortcut.Append(this.m_shortcut.Trim());
                }
                // Without WithSelected the special shortcut stays stored but is left out of the
                // text.
                if (false == empty_special && this.IsWithSelected)
                {
                    if (full_shortcut.Length > 0)
                        full_shortcut.Append(' ');
                    full_shortcut.Append(Snippet.SurroundWith);
                    full_shortcut.Append(this.m_special_shortcut.Trim());
                }
                return full_shortcut.ToString();
            }
            // The comparison is against the composed getter, so a value that the getter already
            // produces, including empty when both fields are blank, changes nothing and sends no
            // notification.
            set
            {
                if (this.FullShortcut != value)
                {
                    bool with_shortcut = false;
                    // With the marker present, the value is split on spaces. A part holding the
                    // marker provides the special shortcut, and each other non-empty part replaces
                    // m_shortcut, so "a b SurroundWith=c" keeps "b" and "c".
                    if (-1 != value.IndexOf(Snippet.SurroundWith))
                    {
                        this.m_shortcut = string.Empty;
                        this.m_special_shortcut = string.Empty;
                        foreach (var part in value.Split(new[] { ' ' }))
                        {
                            var trimmed = part.Trim();
                            var index = trimmed.IndexOf(Snippet.SurroundWith);
                            if (-1 != index)
                            {
                                index += Snippet.SurroundWith.Length;
                                if (trimmed.Length > index)
                                {
                                    // Only the single character after the marker is kept, so
                                    // "SurroundWith=abc" stores "a"; a marker with nothing after
                                    // it leaves the special shortcut empty.
                                    this.m_special_shortcut = trimmed.Substring(index, 1);
                                    with_shortcut = true;
                                }
                            }
                            else if (trimmed.Length > 0)
                            {
                                this.m_shortcut = trimmed;
                                with_shortcut = true;
                            }
                        }
                    }
                    else
                    {
                        // Without the marker the whole value becomes the shortcut untrimmed, and
                        // any special shortcut is dropped.
                        this.m_shortcut = value;
                        this.m_special_shortcut = string.Empty;
                        with_shortcut = (!string.IsNullOrWhiteSpace(this.m_shortcut));
                    }
                    if (with_shortcut)
                        m_type_mask |= TypeMask.WithShortcut;
                    else
                        m_type_mask &= ~TypeMask.WithShortcut;

                    OnPropertyChanged(
                        "Shortcut",
                        "SpecialShortcut",
                        "FullShortcut",
                        "ShortcutStr",
                        "LBI_Content_Normal",
                        "LBI_Content_Selected"
                    );
                }
            }
        }

        /// <summary>
        /// The same composition as FullShortcut, but the special key appears in quotes, so "ifx"
        /// and "i" show as "ifx 'i'" in the list row.
        /// </summary>
        internal string ShortcutStr
        {
            get
            {
                var empty_shortcut = string.IsNullOrWhiteSpace(this.m_shortcut);
                var empty_special = string.IsNullOrWhiteSpace(this.m_special_shortcut);

                if (empty_shortcut && empty_special)
                    return string.Empty;

                var full_shortcut = new StringBuilder();
                if (false == empty_shortcut)
                {
                    full_shortcut.Append(this.m_shortcut.Trim());
                }
                if (false == empty_special && this.IsWithSelected)
                {
                    if (full_shortcut.Length > 0)
                        full_shortcut.Append(' ');
                    full_shortcut.Append('\'');
                    full_shortcut.Append(this.m_special_shortcut.Trim());
                    full_shortcut.Append('\'');
                }
                return full_shortcut.ToString();
            }
        }

        internal string Shortcut
        {
            get
            {
                return m_shortcut;
            }
            set
            {
                if (m_shortcut != value)
                {
                    m_shortcut = value;
                    // The WithShortcut bit follows both fields, so clearing the shortcut keeps the
                    // bit while a special shortcut remains.
                    if (!string.IsNullOrWhiteSpace(this.m_shortcut) || !string.IsNullOrWhiteSpace(m_special_shortcut))
                        m_type_mask |= TypeMask.WithShortcut;
                    else
                        m_type_mask &= ~TypeMask.WithShortcut;

                    OnPropertyChanged(
                        "Shortcut",
                        "FullShortcut",
                        "ShortcutStr",
                        "LBI_Content_Normal",
                        "LBI_Content_Selected"
                    );
                }
            }
        }

        internal string SpecialShortcut
        {
            get
            {
                return m_special_shortcut;
            }
            set
            {
                if (m_special_shortcut != value)
                {
                    m_special_shortcut = value;
                    if (!string.IsNullOrWhiteSpace(this.m_shortcut) || !string.IsNullOrWhiteSpace(m_special_shortcut))
                        m_type_mask |= TypeMask.WithShortcut;
                    else
                        m_type_mask &= ~TypeMask.WithShortcut;

                    OnPropertyChanged(
                        "SpecialShortcut",
                        "FullShortcut",
                        "ShortcutStr",
                        "LBI_Content_Normal",
                        "LBI_Content_Selected"
                    );
                }
            }
        }
        //- - - - - - - -

        internal string Description
        {
            get
            {
                return m_description;
            }
            set
            {
                if (m_description != value)
                {
                    m_description = value;
                    OnPropertyChanged("Description", "LBI_Content_Normal", "LBI_Content_Selected");
                }
            }
        }

        // CodeDocument and Code

        internal TextDocument CodeDocument { get { return this.m_code_doc; } }

        internal string Code
        {
            get
            {
                return this.m_code_doc.Text;
            }
            set
            {
                // Line breaks are converted to the platform's newline before storing, so "a\nb" is
                // stored with Environment.NewLine between the two letters; the document's
                // TextChanged handler then updates the mask.
                this.m_code_doc.Text = TextUtilities.NormalizeNewLines(value, Environment.NewLine);
            }
        }

        /// <summary>
        /// Every change to the code, whether typed in the editor or assigned through Code, comes
        /// through here. It invalidates the cached user-input answer and recomputes the two marker
        /// bits from the current text.
        /// </summary>
        void m_code_doc_TextChanged(object sender, EventArgs e)
        {
            this.m_is_user_input = null;
            // do not need to keep in sync with the doc, because if the doc changes
            // then the file is being saved and the mask is being reestablished then
            if (this.Code.Contains(Snippet.SelectedId))
                m_type_mask |= TypeMask.WithSelected;
            else
                m_type_mask &= ~TypeMask.WithSelected;
            if (this.Code.Contains(Snippet.ClipboardId))
                m_type_mask |= TypeMask.WithClipboard;
            else
                m_type_mask &= ~TypeMask.WithClipboard;

            OnPropertyChanged("Code", "LBI_Content_Normal", "LBI_Content_Selected");
        }

        //- - - - - - - -

        internal Snippet Duplicate
        {
            // A property that returns a new snippet on each read, through the copying constructor.
            get
            {
                return new Snippet(this);
            }
        }

        //- - - - - - - -

        ///<inheritdoc/>
        public override string ToString()
        {
            return DisplayName;
        }

        /// <summary>
        /// Same copy as Duplicate, with its own creation index and an empty undo history.
        /// </summary>
        public object Clone()
        {
            return new Snippet(this);
        }

        ///<inheritdoc/>
        int IComparable.CompareTo(object obj)
        {
            return this.CompareTo(obj as Snippet);
        }

        ///<inheritdoc/>
        public int CompareTo(Snippet other)
        {
            // Any snippet sorts after null, and a non-snippet passed to the object overload is
            // treated as null.
            if (other == null)
                return 1;

            int cmp = 0;
            if (this.m_parent != null && this.m_parent.SnippetFilter != null)
                cmp = this.m_parent.SnippetFilter.Compare(this, other);
            else
                cmp = SnippetComparers.PrimarySecondary.Compare(this, other);

            // Ties fall back to creation order, so two different instances compare equal only when
            // their creation index matches.
            if (cmp == 0)
                cmp = m_global_index.CompareTo(other.m_global_index);

            return cmp;
        }

        /// <summary>
        /// Collects up to three non-whitespace characters of the code and lowercases them. The
        /// first kept character must not be a digit, while later ones may be, and whitespace is
        /// skipped everywhere.
        /// </summary>
        internal void SetShortcutByCode()
        {
            var str = new StringBuilder();
            foreach(char ch in this.Code)
            {
                // Example: "  1for (x)" skips the spaces and the leading '1' and gives "for"; "If
                // x" gives "ifx".
                if ((str.Length > 0) && !char.IsWhiteSpace(ch))
                    str.Append(ch);
                else
                    if (!char.IsWhiteSpace(ch) && !char.IsDigit(ch))
                        str.Append(ch);

                if (str.Length >= 3)
                    break;
            }
            this.Shortcut = str.ToString().ToLower();
        }
        /// <summary>
        /// Writes one VA_Snippet element without an XML declaration. Each element is on its own
        /// line with no indentation, and line breaks inside values are written unchanged.
        /// </summary>
        internal string GetXML(Encoding encoding = null) // CSharpCodeGenerator::GetXML
        {
            var wrs = new XmlWriterSettings();
            if (encoding != null)
                wrs.Encoding = encoding;
            wrs.Indent = true;
            wrs.IndentChars = "";
            wrs.NewLineChars = System.Environment.NewLine;
            wrs.NewLineHandling = NewLineHandling.None;
            wrs.CheckCharacters = true;
            wrs.OmitXmlDeclaration = true;
            var sb = new StringBuilder();

            // Close flushes the writer into the builder, so the builder is read only after it.
            XmlWriter writer = XmlWriter.Create(sb, wrs);
            this.WriteXml(writer);

            writer.Close();
            return sb.ToString();
        }
        /// <summary>
        /// Parses the text and passes it to ReadXml, returning its success; only the first
        /// VA_Snippet element is used.
        /// </summary>
        internal bool SetXML(string xml) // CSharpCodeGenerator::LoadSnippetFromTypedXML
        {
            var result = false;
            using (var sr = new StringReader(xml))
            {
                XmlTextReader xr = new XmlTextReader(sr);
                // Disables resolving external resources; significant whitespace and no
                // normalization keep the code text as it was written.
                xr.XmlResolver = null;
                xr.WhitespaceHandling = WhitespaceHandling.Significant;
                xr.Normalization = false;
                result = this.ReadXml(xr);

                xr.Close();
            }
            return result;
        }

        /// <summary>
        /// Parses the text as an element fragment and reports whether any node is named VA_Snippet;
        /// a parse error gives false.
        /// </summary>
        internal static bool IsVASnippetXML(string xml)
        {
            try
            {
                using (var xr = new XmlTextReader(xml, XmlNodeType.Element, null))
                {
                    xr.XmlResolver = null;
                    while (xr.Read())
                    {   if (xr.Name == "VA_Snippet")
                            return true;
                    }
                }
            }
            catch { ;}
            return false;
        }
        ///<inheritdoc/>
        public bool ReadXml(XmlReader reader)
        {
            try
            {
                // Skips nodes until the first VA_Snippet. Child elements with other names are
                // ignored, and missing ones stay empty.
                while (reader.Read())
                {
                    if (reader.Name == "VA_Snippet")
                    {
                        string lang = string.Empty, title = string.Empty, shortcut = string.Empty, desc = string.Empty, code = string.Empty;
                        // ReadFrom consumes the whole element from the reader, so all of its
                        // children are available in xSnippetData.
                        var xSnippetData = (XNode.ReadFrom(reader) as XElement);
                        foreach (var element in xSnippetData.Elements())
                        {
                            switch (element.Name.ToString())
                            {
                                case "Language": lang = element.Value ?? string.Empty; break;
                                case "Title": title = element.Value ?? string.Empty; break;
                                case "Shortcut": shortcut = element.Value ?? string.Empty; break;
                                case "Description": desc = element.Value ?? string.Empty; break;
                                case "Code": code = element.Value ?? string.Empty; break;
                            }
                        }
                        // Set resolves the language name and applies the fields in a safe order,
                        // then makes the loaded values the new baseline; any exception while
                        // reading gives false.
                        this.Set(lang, desc, code, shortcut, title);
                        return true;
                    }
                }
            }
            catch { ;}
            return false;
        }

        ///<inheritdoc/>
        public void WriteXml(XmlWriter writer)
        {
            try
            {
                // Empty values become null content, so the element is written empty instead of
                // holding an empty string.
                Func<string, string> NotNullOrEmpty = (s) => { if (string.IsNullOrEmpty(s)) return null; else return s; };
                var xSnippetData =
                    new XElement("VA_Snippet",
                        new XElement("Language", NotNullOrEmpty(this.LanguageName)),
                        new XElement("Title", NotNullOrEmpty(this.FullTitle)),
                        new XElement("Shortcut", NotNullOrEmpty(this.FullShortcut)),
                        new XElement("Description", NotNullOrEmpty(this.Description)),
                        new XElement("Code", NotNullOrEmpty(this.Code)));
                // Errors during writing are swallowed, which can leave the output partial.
                xSnippetData.WriteTo(writer);
            }
            catch { ;}
        }

        //- - - - - - - -

        private class IsUserInputAsyncWorker
        {
            /// <summary>
            /// The worker scans a snapshot of the code taken when it was created, so later edits do
            /// not affect a check already under way.
            /// </summary>
            string code;
            Snippet snipp;
            Dispatcher dispatcher;
            Action<bool> post_action;
            Thread thread;

            /// <summary>
            /// Both flags are volatile because the worker thread and the caller read and write
            /// them: the caller sets should_stop, the worker clears is_busy.
            /// </summary>
            public volatile bool should_stop;
            public volatile bool is_busy;

            public IsUserInputAsyncWorker(string c, Snippet s, Dispatcher d, Action<bool> action)
            {   code = c; snipp = s; dispatcher = d; post_action = action; thread = null;
            }

            void DoWork()
            {
                try
                {
                    // The predicate also answers true once should_stop is set, which can end the
                    // search as soon as a stop is requested.
                    var ph = Placeholder.FindDollarEnclosed(code, 0,
                        p => (should_stop) || p.isUserKW, false);
                    // A stopped check delivers nothing. Otherwise Invoke at Send priority runs on
                    // the dispatcher thread, storing the cached answer and calling the action
                    // before the worker continues.
                    if (!should_stop)
                        dispatcher.Invoke(new Action(() => {
                            snipp.m_is_user_input = (null != ph); post_action(null != ph);
                        }), DispatcherPriority.Send);

                }
                finally
                {
                    // Cleared in finally, so a failing scan still marks the worker as idle.
                    is_busy = false;
                }
            }

            public void Start()
            {
                // A background thread does not keep the process alive at exit.
                thread = new Thread(DoWork);
                thread.IsBackground = true;
                is_busy = true; // from the start, so that a newer check stops this one
                thread.Start();
            }
        }
    }
}
