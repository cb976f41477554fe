/*
 * Turns FlowDocument XAML into HTML by walking the root's child nodes recursively and appending to
 * one StringBuilder. Each known XAML element maps to an HTML tag; its formatting attributes become
 * an inline style and its text is HTML-encoded. Unknown elements add no tag, but their children
 * are still written. Text nodes count only inside paragraphs and inlines. The root element itself
 * adds no tag; its formatting becomes the body style, and only in full-document mode.
 */
using System;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace MarkupConverter
{
    /// <summary>
    /// WPF 流文档（FlowDocument 或 Section）的 XAML 转为 HTML。空的输入得到空字符串。
    /// </summary>
    public static class HtmlFromXamlConverter
    {
        /// <summary>
        /// Direct text children of these elements are kept; text anywhere else, such as indentation
        /// inside Section or List, is dropped.
        /// </summary>
        private static readonly string[] InlineContainers = { "Paragraph", "Run", "Span", "Bold", "Italic", "Underline", "Hyperlink" };

        public static string ConvertXamlToHtml(string xamlText, bool asFullDocument)
        {
            if (string.IsNullOrWhiteSpace(xamlText))
            {
                return string.Empty;
            }

            // PreserveWhitespace keeps whitespace text nodes so spaces between runs survive. Text
            // that is not well-formed XML throws here.
            XElement root = XElement.Parse(xamlText, LoadOptions.PreserveWhitespace);
            StringBuilder html = new StringBuilder();
            foreach (XNode node in root.Nodes())
            {
                WriteNode(node, html);
            }

            if (!asFullDocument)
            {
                return html.ToString();
            }
            string style = Style(root);
            // Example: a root with FontSize="12" gives <html><body
            // style="font-size:12px;">...</body></html>.
            return string.Format("<html><body{0}>{1}</body></html>", style.Length > 0 ? " style=\"" + style + "\"" : "", html);
        }

        private static void WriteNode(XNode node, StringBuilder html)
        {
            XText text = node as XText;
            if (text != null)
            {
                // Whitespace counts inside paragraphs and inlines only, as in XAML.
                if (Array.IndexOf(InlineContainers, text.Parent.Name.LocalName) >= 0)
                {
                    // Example: "a\n   b" becomes "a b", and characters such as < and & are
                    // encoded.
                    html.Append(WebUtility.HtmlEncode(Regex.Replace(text.Value, @"\s+", " ")));
                }
                return;
            }
            XElement e = node as XElement;
            if (e == null)
            {
                return;
            }

            // A tag left null means no wrapper: the element's style is dropped, but its text and
            // children are still written.
            string tag = null;
            string attributes = "";
            switch (e.Name.LocalName)
            {
                case "LineBreak":
                    html.Append("<br />");
                    return;
                case "Section":
                    tag = "div";
                    break;
                case "Paragraph":
                    tag = "p";
                    break;
                case "Run":
                case "Span":
                    tag = "span";
                    break;
                case "Bold":
                    tag = "b";
                    break;
                case "Italic":
                    tag = "i";
                    break;
                case "Underline":
                    tag = "u";
                    break;
                case "Hyperlink":
                    tag = "a";
                    // Example: NavigateUri="x?a=1&b=2" gives href="x?a=1&amp;b=2".
                    attributes = Attribute(e, "NavigateUri", "href");
                    break;
                case "List":
                    string marker = (string)e.Attribute("MarkerStyle") ?? "";
                    // Decimal and the Latin and Roman marker styles give a numbered list. Any
                    // other marker style, or none, gives a bulleted list.
                    tag = marker == "Decimal" || marker.EndsWith("Latin") || marker.EndsWith("Roman") ? "ol" : "ul";
                    break;
                case "ListItem":
                    tag = "li";
                    break;
                case "Table":
                    tag = "table";
                    attributes = " border=\"1\"";
                    break;
                case "TableRowGroup":
                    tag = "tbody";
                    break;
                case "TableRow":
                    tag = "tr";
                    break;
                case "TableCell":
                    tag = "td";
                    // Both span attributes are optional and are appended in this order.
                    attributes = Attribute(e, "ColumnSpan", "colspan") + Attribute(e, "RowSpan", "rowspan");
                    break;
                case "Table.Columns":
                case "TableColumn":
                    // Column definitions and everything inside them are skipped.
                    return;
            }

            string style = Style(e);
            if (tag != null)
            {
                html.Append('<').Append(tag).Append(attributes);
                if (style.Length > 0)
                {
                    html.Append(" style=\"").Append(style).Append('"');
                }
                html.Append('>');
            }
            // A Run's text may sit in the Text attribute instead of in content. It is written
            // before any child nodes.
            XAttribute runText = e.Attribute("Text");
            if (runText != null)
            {
                html.Append(WebUtility.HtmlEncode(runText.Value));
            }
            foreach (XNode child in e.Nodes())
            {
                WriteNode(child, html);
            }
            if (tag != null)
            {
                html.Append("</").Append(tag).Append('>');
            }
        }

        private static string Attribute(XElement e, string xamlName, string htmlName)
        {
            XAttribute a = e.Attribute(xamlName);
            // Returns "" when the attribute is absent, so callers can concatenate the results
            // directly.
            return a == null ? "" : string.Format(" {0}=\"{1}\"", htmlName, WebUtility.HtmlEncode(a.Value));
        }

        /// <summary>
        /// The element's own formatting attributes as inline CSS.
        /// </summary>
        private static string Style(XElement e)
        {
            StringBuilder css = new StringBuilder();
            foreach (XAttribute a in e.Attributes())
            {
                string value = a.Value;
                switch (a.Name.LocalName)
                {
                    case "FontWeight":
                        // Example: FontWeight="Bold" gives "font-weight:bold;".
                        css.AppendFormat("font-weight:{0};", value.ToLowerInvariant());
                        break;
                    case "FontStyle":
                        css.AppendFormat("font-style:{0};", value.ToLowerInvariant());
                        break;
                    case "FontSize":
                        double size;
                        if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out size))
                        {
                            // XAML font sizes are device-independent units and are written as px.
                            // Values that do not parse are skipped.
                            css.AppendFormat(CultureInfo.InvariantCulture, "font-size:{0}px;", size);
                        }
                        break;
                    case "FontFamily":
                        css.AppendFormat("font-family:{0};", value);
                        break;
                    case "Foreground":
                        css.AppendFormat("color:{0};", Color(value));
                        break;
                    case "Background":
                        css.AppendFormat("background-color:{0};", Color(value));
                        break;
                    case "TextDecorations":
                        css.AppendFormat("text-decoration:{0};", value.ToLowerInvariant());
                        break;
                    case "TextAlignment":
                        css.AppendFormat("text-align:{0};", value.ToLowerInvariant());
                        break;
                }
            }
            return css.ToString();
        }

        /// <summary>
        /// #AARRGGBB becomes #RRGGBB; names and other forms pass through.
        /// </summary>
        private static string Color(string value)
        {
            // Example: "#FF102030" gives "#102030", dropping the alpha. "#102030" or "Red" is
            // returned unchanged.
            return value.StartsWith("#") && value.Length == 9 ? "#" + value.Substring(3) : value;
        }
    }
}
