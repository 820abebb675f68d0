/*
 * The host's parameters for the user-input dialog: owner window, expanded code, title, up to eight
 * arguments (labels in, values in and out) and the recent clipboard entries.
 */
namespace VASnippetEditor
{
    internal class UserInputParams
    {
        public int hWndParent;
        public string sExpandedCode;
        public int snippetLanguage;
        public string sTitleOfAutotext;
        public string sArgLabel0, sArgLabel1, sArgLabel2, sArgLabel3, sArgLabel4, sArgLabel5, sArgLabel6, sArgLabel7;
        public string sArgValue0, sArgValue1, sArgValue2, sArgValue3, sArgValue4, sArgValue5, sArgValue6, sArgValue7;
        public string sClipboard0, sClipboard1, sClipboard2, sClipboard3, sClipboard4, sClipboard5, sClipboard6, sClipboard7;
    }
}
