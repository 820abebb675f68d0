/*
 * Supplies one fixed label string, "(locked)", through a static read-only property.
 */
namespace VASnippetEditor
{
    class Constants
    {
        public static string NoWritePermissionText
        {
            get { return "(locked)"; }
        }
    }
}
