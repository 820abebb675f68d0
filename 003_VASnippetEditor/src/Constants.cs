namespace VASnippetEditor
{
    class Constants
    {
        public static string NoWritePerimissionText
        {
            get { return "(locked)"; }
        }
    }
}
