/*
 * The host's parameters for the snippet editor: its owner window, font, template folders, and
 * the snippet, language and filter to open with.
 */
namespace VASnippetEditor
{
    internal class EditorParams
    {
        public int mParentWnd;
        public string mFontFace;
        public int mFontSize;
        public int mRestrictToPrimaryLangs;
        public string mAutotextFileDirectory;
        public string mSharedAutotextFileDirectory;
        public int mSnippetSelectionIndex = -1;
        public int mRootSnippetLanguage = -1;
        public int mSnippetFilter;
        public string mNewSnippetText;
    }
}
