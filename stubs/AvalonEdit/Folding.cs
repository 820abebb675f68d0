// Stands in for AvalonEdit's folding namespace (ICSharpCode.AvalonEdit.Folding): 003 imports it
// (SnippetsManager.5.cs) and uses none of its types, so it holds nothing callers see.
namespace ICSharpCode.AvalonEdit.Folding
{
	internal static class NamespaceHolder
	{
	}
}
