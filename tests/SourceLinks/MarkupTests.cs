/*
 * Checks PluginUtils' text-to-markup helpers. EncodeXML escapes XML special characters,
 * WrapTextInXAML encodes plain text into a wrapping TextBlock, and WrapMarkupInXAML maps HTML-like
 * tags onto XAML elements in the presentation namespace.
 */
using DradaVia.SourceLinks;
using Xunit;

namespace Tests.SourceLinks
{
    public class MarkupTests
    {
        [Fact]
        public void TextIsEncodedAndLineBreaksBecomeXaml()
        {
            Assert.Equal("a &lt;b&gt; &amp; c", PluginUtils.EncodeXML("a <b> & c"));
            // Passing true also escapes double quotes as &quot;.
            Assert.Equal("&quot;x&quot;", PluginUtils.EncodeXML("\"x\"", true));
            // The CRLF becomes a LineBreak element, and the text on both sides of it is encoded.
            Assert.Equal("<TextBlock xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" TextWrapping=\"Wrap\">1 &lt; 2<LineBreak />3</TextBlock>",
                PluginUtils.WrapTextInXAML("1 < 2\r\n3"));
        }

        [Fact]
        public void HtmlMarkupIsRehomedToXamlAndBadMarkupGivesNull()
        {
            var xaml = PluginUtils.WrapMarkupInXAML("<b>bold</b><br/><h1>T</h1><del>x</del>");
            Assert.Contains("<Bold>bold</Bold>", xaml);
            Assert.Contains("<LineBreak />", xaml);
            Assert.Contains("<Span FontSize=\"22pt\">T</Span>", xaml);
            Assert.Contains("TextDecorations=\"Strikethrough\"", xaml);
            Assert.Contains("xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"", xaml);
            // Markup that is not well-formed yields null rather than an exception.
            Assert.Null(PluginUtils.WrapMarkupInXAML("<b>unclosed"));
        }
    }
}
