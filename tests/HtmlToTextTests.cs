/*
 * Checks that ConvertHtml decodes entities, drops script contents and puts a CRLF before each
 * paragraph, the first one included.
 */
using BrideDor.Utils;
using Xunit;

namespace BrideDor.Tests
{
    public class HtmlToTextTests
    {
        [Fact]
        public void ParagraphsBreakLinesAndScriptsAreDropped()
        {
            var text = HtmlToText.ConvertHtml("<p>One &amp; two</p><script>var x;</script><p>Three</p>");
            Assert.Equal("\r\nOne & two\r\nThree", text);
        }
    }
}
