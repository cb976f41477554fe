/*
 * Checks MarkupConverter's conversions between WPF FlowDocument XAML, HTML and RTF. A fixed XAML
 * sample must become an exact HTML fragment. An HTML page must become a FlowDocument with the
 * expected blocks and attributes. Empty, blank or null input must give an empty string in each
 * direction.
 */
using System.Xml.Linq;
using System.Linq;
using Xunit;

namespace MicroVideo.Tests
{
    public class MarkupConverterTests
    {
        /// <summary>
        /// The sample covers a font size, bold text, a hyperlink with an escaped ampersand, a line
        /// break, a decimal list and a Run with an ARGB foreground.
        /// </summary>
        private const string Xaml =
            "<FlowDocument xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">" +
            "<Paragraph FontSize=\"16\">Hello <Bold>bold</Bold> <Hyperlink NavigateUri=\"http://learn.example/a?b=1&amp;c=2\">link</Hyperlink><LineBreak/>end</Paragraph>" +
            "<List MarkerStyle=\"Decimal\"><ListItem><Paragraph>one</Paragraph></ListItem><ListItem><Paragraph><Run Foreground=\"#FFFF0000\" Text=\"two\"/></Paragraph></ListItem></List>" +
            "</FlowDocument>";

        private readonly global::MarkupConverter.IMarkupConverter converter = new global::MarkupConverter.MarkupConverter();

        [Fact]
        public void XamlToHtml()
        {
            string html = converter.ConvertXamlToHtml(Xaml);

            // FontSize 16 becomes font-size:16px, and the ARGB colour #FFFF0000 drops its alpha to
            // #FF0000. The decimal list becomes ol, and the ampersand stays escaped in href.
            Assert.Equal("<p style=\"font-size:16px;\">Hello <b>bold</b> <a href=\"http://learn.example/a?b=1&amp;c=2\">link</a><br />end</p>" +
                "<ol><li><p>one</p></li><li><p><span style=\"color:#FF0000;\">two</span></p></li></ol>", html);
            // The static converter called with true wraps its output in html and body, while the
            // instance method gives only the fragment.
            Assert.StartsWith("<html><body>", global::MarkupConverter.HtmlFromXamlConverter.ConvertXamlToHtml(Xaml, true));

            // Empty input stays empty, in each direction.
            Assert.Equal("", converter.ConvertXamlToHtml(""));
            Assert.Equal("", converter.ConvertHtmlToXaml("  "));
            Assert.Equal("", converter.ConvertHtmlToRtf(null));
            Assert.Equal("", converter.ConvertRtfToHtml(""));
        }

        [Fact]
        public void HtmlToXaml()
        {
            // The loose "intro <b>bold</b>" text in the body becomes the first Paragraph. The ul
            // becomes a List, and the styled p is the third block.
            string xaml = converter.ConvertHtmlToXaml("<html><head><title>t</title></head><body>intro <b>bold</b><ul><li>one</li><li><a href=\"http://learn.example/x\">two</a></li></ul>" +
                "<p style=\"font-size:12pt;color:rgb(255,0,0)\">red</p></body></html>");

            XNamespace ns = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
            XElement doc = XElement.Parse(xaml);
            Assert.Equal(ns + "FlowDocument", doc.Name);
            XElement[] blocks = System.Linq.Enumerable.ToArray(doc.Elements());
            Assert.Equal(new[] { "Paragraph", "List", "Paragraph" }, System.Linq.Enumerable.Select(blocks, b => b.Name.LocalName));
            Assert.Equal("bold", (string)blocks[0].Element(ns + "Bold").Element(ns + "Run").Attribute("Text"));
            Assert.Equal("http://learn.example/x", (string)blocks[1].Descendants(ns + "Hyperlink").Single().Attribute("NavigateUri"));
            // 12pt is 12 × 96 / 72 = 16 device-independent units, and rgb(255,0,0) becomes
            // #FF0000.
            Assert.Equal("16", (string)blocks[2].Attribute("FontSize"));
            Assert.Equal("#FF0000", (string)blocks[2].Attribute("Foreground"));
        }
    }
}
