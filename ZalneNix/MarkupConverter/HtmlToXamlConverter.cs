/*
 * Parses HTML with HtmlAgilityPack and builds FlowDocument XAML as an XElement tree, starting from
 * the body, or from the whole document when there is no body. The root is a FlowDocument or a
 * Section and takes the body's inline style. AddBlocks splits a node list into blocks and
 * paragraphs. ConvertBlock handles lists, tables and containers, and calls back into AddBlocks for
 * nested content. ConvertInline maps text and inline tags to Runs, Bold, Italic, Underline,
 * Hyperlink or Span, recursing through AddInlines. AddStyle then copies the supported CSS
 * properties of each element onto its XAML attributes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using HtmlAgilityPack;

namespace MarkupConverter
{
    /// <summary>
    /// HTML 转为 WPF 流文档（FlowDocument 或 Section）的 XAML。空的输入得到空字符串。
    /// </summary>
    public static class HtmlToXamlConverter
    {
        /// <summary>
        /// Every created element uses this namespace, so the output loads as WPF XAML; attributes
        /// carry no namespace.
        /// </summary>
        private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        /// <summary>
        /// Any tag not listed here, including unknown ones, is treated as inline.
        /// </summary>
        private static readonly string[] BlockTags = { "p", "div", "h1", "h2", "h3", "h4", "h5", "h6", "ul", "ol", "li", "table", "blockquote", "pre", "hr", "center", "form", "dl", "dd", "dt" };
        /// <summary>
        /// Nodes with these names are dropped along with their whole subtree. "#comment" is the
        /// node name HtmlAgilityPack gives to comments.
        /// </summary>
        private static readonly string[] SkippedTags = { "head", "script", "style", "title", "meta", "link", "img", "#comment" };
        /// <summary>
        /// Indexed by heading level minus one: h1 is 32 and h6 is 11.
        /// </summary>
        private static readonly double[] HeadingSizes = { 32, 24, 19, 16, 13, 11 };

        public static string ConvertHtmlToXaml(string htmlText, bool asFlowDocument)
        {
            if (string.IsNullOrWhiteSpace(htmlText))
            {
                return string.Empty;
            }

            HtmlDocument html = new HtmlDocument();
            html.LoadHtml(htmlText);
            // A fragment with no body element is converted from its top-level nodes.
            HtmlNode body = html.DocumentNode.SelectSingleNode("//body") ?? html.DocumentNode;

            XElement root = new XElement(Xaml + (asFlowDocument ? "FlowDocument" : "Section"));
            AddStyle(root, body);
            AddBlocks(root, body.ChildNodes);
            // Unformatted output adds no indentation text between the Runs of a Paragraph;
            // HtmlFromXamlConverter would otherwise read that text back as spaces.
            return root.ToString(SaveOptions.DisableFormatting);
        }

        private static bool IsBlock(HtmlNode node)
        {
            return BlockTags.Contains(node.Name);
        }

        /// <summary>
        /// Block nodes become blocks; runs of inline nodes between them are gathered into paragraphs.
        /// </summary>
        private static void AddBlocks(XElement parent, IEnumerable<HtmlNode> nodes)
        {
            // The paragraph currently collecting inline nodes. Null means the next inline node
            // starts a new one.
            XElement paragraph = null;
            foreach (HtmlNode node in nodes)
            {
                if (SkippedTags.Contains(node.Name))
                {
                    continue;
                }
                if (IsBlock(node))
                {
                    // A block ends the open paragraph, so inline nodes after it go into a fresh
                    // Paragraph.
                    paragraph = null;
                    XElement block = ConvertBlock(node);
                    if (block != null)
                    {
                        parent.Add(block);
                    }
                    continue;
                }
                XNode inline = ConvertInline(node);
                // Whitespace-only text is skipped while no paragraph is open, so line breaks
                // between block tags create no empty paragraphs. Once a paragraph is open, such
                // text is kept as a single space.
                if (inline == null || (paragraph == null && inline is XElement && ((XElement)inline).Name.LocalName == "Run" && string.IsNullOrWhiteSpace((string)((XElement)inline).Attribute("Text"))))
                {
                    continue;
                }
                if (paragraph == null)
                {
                    paragraph = new XElement(Xaml + "Paragraph");
                    parent.Add(paragraph);
                }
                paragraph.Add(inline);
            }
        }

        private static XElement ConvertBlock(HtmlNode node)
        {
            XElement block;
            switch (node.Name)
            {
                case "hr":
                    // Horizontal rules are dropped.
                    return null;
                case "ul":
                case "ol":
                    // Example: <ol> gives MarkerStyle="Decimal"; <ul> gives "Disc".
                    block = new XElement(Xaml + "List", new XAttribute("MarkerStyle", node.Name == "ol" ? "Decimal" : "Disc"));
                    foreach (HtmlNode child in node.ChildNodes.Where(c => !SkippedTags.Contains(c.Name)))
                    {
                        XElement item = new XElement(Xaml + "ListItem");
                        // An li contributes its children as blocks. Any other child, including
                        // loose text, is converted as a one-node list. Items that end up with no
                        // elements, such as whitespace between li tags, are left out.
                        AddBlocks(item, child.Name == "li" ? (IEnumerable<HtmlNode>)child.ChildNodes : new[] { child });
                        if (item.HasElements)
                        {
                            block.Add(item);
                        }
                    }
                    break;
                case "table":
                    XElement group = new XElement(Xaml + "TableRowGroup");
                    block = new XElement(Xaml + "Table", group);
                    // Rows are taken from the table directly or from one level down, as in thead,
                    // tbody or tfoot. Rows nested deeper are not found.
                    IEnumerable<HtmlNode> rows = node.ChildNodes.SelectMany(c => c.Name == "tr" ? new[] { c } : c.ChildNodes.Where(r => r.Name == "tr"));
                    foreach (HtmlNode row in rows)
                    {
                        XElement tableRow = new XElement(Xaml + "TableRow");
                        foreach (HtmlNode cell in row.ChildNodes.Where(c => c.Name == "td" || c.Name == "th"))
                        {
                            XElement tableCell = new XElement(Xaml + "TableCell");
                            // Spans are set only when they parse as integers above 1; "1", empty
                            // or non-numeric values leave the default.
                            AddSpan(tableCell, cell, "colspan", "ColumnSpan");
                            AddSpan(tableCell, cell, "rowspan", "RowSpan");
                            AddBlocks(tableCell, cell.ChildNodes);
                            if (cell.Name == "th")
                            {
                                // Header cells differ from data cells only by this bold weight.
                                tableCell.SetAttributeValue("FontWeight", "Bold");
                            }
                            tableRow.Add(tableCell);
                        }
                        group.Add(tableRow);
                    }
                    break;
                default:
                    // Containers such as p, div, li, blockquote and headings become a Section if
                    // any child is a block, and a Paragraph of inlines otherwise. This path keeps
                    // whitespace-only runs.
                    if (node.ChildNodes.Any(IsBlock))
                    {
                        block = new XElement(Xaml + "Section");
                        AddBlocks(block, node.ChildNodes);
                    }
                    else
                    {
                        block = new XElement(Xaml + "Paragraph");
                        AddInlines(block, node);
                    }
                    // Example: h2 has index 1, giving FontSize 24 and bold; non-heading tags give
                    // -1 and are skipped.
                    int level = Array.IndexOf(new[] { "h1", "h2", "h3", "h4", "h5", "h6" }, node.Name);
                    if (level >= 0)
                    {
                        block.SetAttributeValue("FontSize", HeadingSizes[level].ToString(CultureInfo.InvariantCulture));
                        block.SetAttributeValue("FontWeight", "Bold");
                    }
                    break;
            }
            // Styles are applied after the heading defaults, so a font-size or font-weight in the
            // style attribute replaces them.
            AddStyle(block, node);
            return block;
        }

        private static void AddSpan(XElement cell, HtmlNode node, string htmlName, string xamlName)
        {
            int span;
            if (int.TryParse(node.GetAttributeValue(htmlName, ""), out span) && span > 1)
            {
                cell.SetAttributeValue(xamlName, span);
            }
        }

        private static void AddInlines(XElement parent, HtmlNode node)
        {
            foreach (HtmlNode child in node.ChildNodes)
            {
                XNode inline = ConvertInline(child);
                if (inline != null)
                {
                    parent.Add(inline);
                }
            }
        }

        private static XNode ConvertInline(HtmlNode node)
        {
            if (node.NodeType == HtmlNodeType.Text)
            {
                // Entities are decoded before whitespace is collapsed. Example: "a&amp;\n  b"
                // gives "a& b". Whitespace-only text becomes " ", not null.
                string text = Regex.Replace(HtmlEntity.DeEntitize(node.InnerText), @"\s+", " ");
                return text.Length == 0 ? null : new XElement(Xaml + "Run", new XAttribute("Text", text));
            }
            // Comments, other non-element nodes and skipped tags produce nothing.
            if (node.NodeType != HtmlNodeType.Element || SkippedTags.Contains(node.Name))
            {
                return null;
            }

            XElement inline;
            switch (node.Name)
            {
                case "br":
                    return new XElement(Xaml + "LineBreak");
                case "b":
                case "strong":
                    inline = new XElement(Xaml + "Bold");
                    break;
                case "i":
                case "em":
                    inline = new XElement(Xaml + "Italic");
                    break;
                case "u":
                    inline = new XElement(Xaml + "Underline");
                    break;
                case "a":
                    inline = new XElement(Xaml + "Hyperlink");
                    string href = node.GetAttributeValue("href", "");
                    Uri uri;
                    // An empty or unparsable href leaves the Hyperlink without a NavigateUri.
                    if (Uri.TryCreate(href, UriKind.RelativeOrAbsolute, out uri) && href.Length > 0)
                    {
                        inline.SetAttributeValue("NavigateUri", href);
                    }
                    break;
                default:
                    // Every other inline tag becomes a Span. A font tag's color attribute is
                    // copied unchanged, without the rgb conversion that style colours get.
                    inline = new XElement(Xaml + "Span");
                    string color = node.GetAttributeValue("color", "");
                    if (node.Name == "font" && color.Length > 0)
                    {
                        inline.SetAttributeValue("Foreground", color);
                    }
                    break;
            }
            AddStyle(inline, node);
            AddInlines(inline, node);
            return inline;
        }

        /// <summary>
        /// Copies the CSS properties of the node's style attribute that a flow document supports.
        /// </summary>
        private static void AddStyle(XElement element, HtmlNode node)
        {
            // Example: "color: red; font-size:12pt" gives two declarations; the empty piece after
            // a trailing ";" is skipped below.
            foreach (string declaration in node.GetAttributeValue("style", "").Split(';'))
            {
                int colon = declaration.IndexOf(':');
                // Pieces with no colon, or with nothing before it, are ignored.
                if (colon <= 0)
                {
                    continue;
                }
                string name = declaration.Substring(0, colon).Trim().ToLowerInvariant();
                string value = HtmlEntity.DeEntitize(declaration.Substring(colon + 1)).Trim();
                switch (name)
                {
                    case "font-weight":
                        // Only bold, bolder and 700 give Bold. Any other value, including 600,
                        // gives Normal.
                        element.SetAttributeValue("FontWeight", value == "bold" || value == "bolder" || value == "700" ? "Bold" : "Normal");
                        break;
                    case "font-style":
                        element.SetAttributeValue("FontStyle", value == "italic" || value == "oblique" ? "Italic" : "Normal");
                        break;
                    case "font-size":
                        Match size = Regex.Match(value, @"^([\d.]+)\s*(px|pt)?$");
                        if (size.Success)
                        {
                            // Points are converted at 4/3 pixels per point, so 12pt gives 16.
                            // Units such as em or % fail the pattern and are ignored.
                            double pixels = double.Parse(size.Groups[1].Value, CultureInfo.InvariantCulture) * (size.Groups[2].Value == "pt" ? 4.0 / 3.0 : 1.0);
                            element.SetAttributeValue("FontSize", Math.Round(pixels, 2).ToString(CultureInfo.InvariantCulture));
                        }
                        break;
                    case "font-family":
                        // Quotes are removed, so "'Arial', sans-serif" gives "Arial, sans-serif".
                        element.SetAttributeValue("FontFamily", value.Replace("'", "").Replace("\"", ""));
                        break;
                    case "color":
                        element.SetAttributeValue("Foreground", Color(value));
                        break;
                    case "background-color":
                        element.SetAttributeValue("Background", Color(value));
                        break;
                    case "text-decoration":
                        if (value.Contains("underline"))
                        {
                            element.SetAttributeValue("TextDecorations", "Underline");
                        }
                        break;
                    case "text-align":
                        if (element.Name.LocalName == "Paragraph" || element.Name.LocalName == "Section")
                        {
                            // Applies only to Paragraph and Section. Example: "center" gives
                            // "Center".
                            element.SetAttributeValue("TextAlignment", value == "justify" ? "Justify" : CultureInfo.InvariantCulture.TextInfo.ToTitleCase(value));
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// rgb(r, g, b) becomes #RRGGBB; names and hex colours pass through.
        /// </summary>
        private static string Color(string value)
        {
            // Example: "rgb(255, 0, 16)" gives "#FF0010". Anything the pattern does not match is
            // returned unchanged.
            Match rgb = Regex.Match(value, @"rgb\(\s*(\d+)\s*,\s*(\d+)\s*,\s*(\d+)\s*\)");
            if (!rgb.Success)
            {
                return value;
            }
            return "#" + string.Concat(Enumerable.Range(1, 3).Select(i => int.Parse(rgb.Groups[i].Value).ToString("X2")));
        }
    }
}
