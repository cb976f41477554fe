// Stand-in for Aspose.Words (continued): saving as HTML (inline styles, images as base64, no
// headers or footers) and as PDF in its plainest form (the text of each paragraph and table row in
// the viewer's standard Chinese font, and the pictures, page after page).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    internal static class HtmlWriter
    {
        internal static string Write(Document document)
        {
            StringBuilder html = new StringBuilder("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" /><title></title></head><body>");
            foreach (Section section in document.Sections)
            {
                html.Append("<div>");
                foreach (Node block in section.Body.Children) Block(html, block.Element, block.Source);
                html.Append("</div>");
            }
            return html.Append("</body></html>").ToString();
        }

        private static void Block(StringBuilder html, OpenXmlElement element, MainDocumentPart source)
        {
            W.Paragraph paragraph = element as W.Paragraph;
            W.Table table = element as W.Table;
            if (paragraph != null)
            {
                Paragraph node = new Paragraph(paragraph, source);
                StyleIdentifier style = node.ParagraphFormat.StyleIdentifier;
                // Only Heading 1 and Heading 2 become h1 and h2, and Heading 3 and below come out
                // as p, whereas Aspose.Words writes h1 to h6 for the six heading styles.
                string tag = style == StyleIdentifier.Heading1 ? "h1" : style == StyleIdentifier.Heading2 ? "h2" : "p";
                W.Justification jc = paragraph.ParagraphProperties == null ? null : paragraph.ParagraphProperties.Justification;
                string align = jc == null || jc.Val == null ? "" : jc.Val.Value == W.JustificationValues.Center ? "center"
                    : jc.Val.Value == W.JustificationValues.Right ? "right" : jc.Val.Value == W.JustificationValues.Both ? "justify" : "";
                html.AppendFormat("<{0} style=\"margin:0pt;{1}\">", tag, align.Length > 0 ? "text-align:" + align : "");
                int length = html.Length;
                Inlines(html, paragraph.ChildElements, source);
                if (html.Length == length) html.Append("&#160;");
                html.AppendFormat("</{0}>", tag);
            }
            else if (table != null)
            {
                html.Append("<table style=\"border-collapse:collapse\">");
                foreach (W.TableRow row in table.Elements<W.TableRow>())
                {
                    html.Append("<tr>");
                    foreach (W.TableCell cell in row.Elements<W.TableCell>())
                    {
                        W.GridSpan span = cell.TableCellProperties == null ? null : cell.TableCellProperties.GridSpan;
                        // Every cell gets the same solid black border and padding, whatever the
                        // table's own borders, and vertically merged cells get no rowspan, unlike
                        // Aspose.Words, which writes the table's borders and merges.
                        html.AppendFormat("<td style=\"border:solid 0.75pt #000000;padding:0pt 5.4pt;vertical-align:top\"{0}>",
                            span == null || span.Val == null ? "" : " colspan=\"" + span.Val.Value + "\"");
                        foreach (OpenXmlElement child in cell.ChildElements) Block(html, child, source);
                        html.Append("</td>");
                    }
                    html.Append("</tr>");
                }
                html.Append("</table>");
            }
            else if (element is W.SdtBlock)
            {
                foreach (OpenXmlElement child in element.Descendants<W.SdtContentBlock>().First().ChildElements) Block(html, child, source);
            }
        }

        private static void Inlines(StringBuilder html, IEnumerable<OpenXmlElement> elements, MainDocumentPart source)
        {
            foreach (OpenXmlElement e in elements)
            {
                W.Run run = e as W.Run;
                W.Hyperlink link = e as W.Hyperlink;
                W.BookmarkStart bookmark = e as W.BookmarkStart;
                if (run != null)
                {
                    Run(html, run, source);
                }
                else if (link != null)
                {
                    HyperlinkRelationship target = link.Id == null || source == null ? null : source.HyperlinkRelationships.FirstOrDefault(h => h.Id == link.Id.Value);
                    string href = target != null ? target.Uri.OriginalString : "#" + (link.Anchor == null ? "" : link.Anchor.Value);
                    html.AppendFormat("<a href=\"{0}\">", Encode(href));
                    Inlines(html, link.ChildElements, source);
                    html.Append("</a>");
                }
                else if (bookmark != null)
                {
                    if (bookmark.Name != "_GoBack") html.AppendFormat("<a name=\"{0}\"></a>", Encode(bookmark.Name));
                }
                else if (!(e is W.ParagraphProperties) && e.HasChildren)
                {
                    // Fields, content controls and revisions: their content.
                    Inlines(html, e.ChildElements, source);
                }
            }
        }

        private static void Run(StringBuilder html, W.Run run, MainDocumentPart source)
        {
            string style = RunStyle(run.RunProperties);
            html.Append(style.Length > 0 ? "<span style=\"" + style + "\">" : "<span>");
            foreach (OpenXmlElement e in run.ChildElements)
            {
                if (e is W.Text) html.Append(Encode(((W.Text)e).Text));
                else if (e is W.TabChar) html.Append("&#160;&#160;&#160;&#160;");
                else if (e is W.Break || e is W.CarriageReturn) html.Append("<br />");
                else
                {
                    foreach (Picture picture in Picture.In(e, source))
                    {
                        html.AppendFormat("<img src=\"data:{0};base64,{1}\" width=\"{2}\" height=\"{3}\" alt=\"\" />",
                            picture.ContentType, Convert.ToBase64String(picture.Data), picture.Width, picture.Height);
                    }
                }
            }
            html.Append("</span>");
        }

        private static string RunStyle(W.RunProperties properties)
        {
            if (properties == null) return "";
            StringBuilder css = new StringBuilder();
            if (On(properties.Bold)) css.Append("font-weight:bold;");
            if (On(properties.Italic)) css.Append("font-style:italic;");
            if (properties.Underline != null && properties.Underline.Val != null && properties.Underline.Val.Value != W.UnderlineValues.None) css.Append("text-decoration:underline;");
            if (On(properties.Strike)) css.Append("text-decoration:line-through;");
            if (properties.Color != null && properties.Color.Val != null && properties.Color.Val.Value != "auto") css.AppendFormat("color:#{0};", properties.Color.Val.Value);
            if (properties.FontSize != null && properties.FontSize.Val != null) css.AppendFormat(CultureInfo.InvariantCulture, "font-size:{0}pt;", double.Parse(properties.FontSize.Val.Value, CultureInfo.InvariantCulture) / 2);
            if (properties.RunFonts != null)
            {
                string font = (properties.RunFonts.EastAsia ?? properties.RunFonts.Ascii ?? new StringValue("")).Value;
                if (!string.IsNullOrEmpty(font)) css.AppendFormat("font-family:'{0}';", font);
            }
            return css.ToString();
        }

        /// <summary>Markup characters only: other text stays as it is in UTF-8.</summary>
        private static string Encode(string text)
        {
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }

        private static bool On(W.OnOffType value)
        {
            return value != null && (value.Val == null || value.Val.Value);
        }
    }

    /// <summary>A picture of a run: DrawingML blips and VML image data.</summary>
    internal class Picture
    {
        internal string ContentType;
        internal byte[] Data;
        internal int Width;
        internal int Height;

        internal static IEnumerable<Picture> In(OpenXmlElement element, MainDocumentPart source)
        {
            foreach (OpenXmlElement e in new[] { element }.Concat(element.Descendants()))
            {
                OpenXmlAttribute id = e.GetAttributes().FirstOrDefault(a =>
                    (e.LocalName == "blip" && a.LocalName == "embed") || (e.LocalName == "imagedata" && a.LocalName == "id"));
                OpenXmlPart part;
                if (id.Value == null || source == null || !source.TryGetPartById(id.Value, out part)) continue;

                Picture picture = new Picture() { ContentType = part.ContentType };
                using (Stream data = part.GetStream())
                using (MemoryStream ms = new MemoryStream())
                {
                    data.CopyTo(ms);
                    picture.Data = ms.ToArray();
                }
                W.Drawing drawing = e.Ancestors<W.Drawing>().FirstOrDefault();
                DocumentFormat.OpenXml.Drawing.Wordprocessing.Extent extent = drawing == null ? null : drawing.Descendants<DocumentFormat.OpenXml.Drawing.Wordprocessing.Extent>().FirstOrDefault();
                if (extent != null && extent.Cx != null && extent.Cy != null)
                {
                    picture.Width = (int)(extent.Cx.Value / 9525);
                    picture.Height = (int)(extent.Cy.Value / 9525);
                }
                else
                {
                    using (System.Drawing.Image image = System.Drawing.Image.FromStream(new MemoryStream(picture.Data)))
                    {
                        picture.Width = image.Width;
                        picture.Height = image.Height;
                    }
                }
                yield return picture;
            }
        }
    }

    internal static class PdfWriter
    {
        /// <summary>
        /// Every page is A4 with 56 pt margins, whatever the section's page setup, unlike
        /// Aspose.Words, which takes the page size and margins from each section.
        /// </summary>
        private const double PageWidth = 595, PageHeight = 842, Margin = 56;

        /// <summary>A4 pages; text in STSong-Light (UCS-2 encoded), pictures as JPEG images.</summary>
        internal static byte[] Write(Document document)
        {
            List<string> pages = new List<string>();
            List<byte[]> images = new List<byte[]>();
            List<System.Drawing.Size> imageSizes = new List<System.Drawing.Size>();
            StringBuilder content = new StringBuilder();
            double y = PageHeight - Margin;

            Action newPage = () =>
            {
                pages.Add(content.ToString());
                content.Clear();
                y = PageHeight - Margin;
            };
            Action<string, double> line = (text, size) =>
            {
                if (y - size * 1.5 < Margin) newPage();
                y -= size * 1.5;
                StringBuilder hex = new StringBuilder();
                foreach (char c in text) hex.Append(((int)c).ToString("X4"));
                content.AppendFormat(CultureInfo.InvariantCulture, "BT /F1 {0} Tf {1} {2} Td <{3}> Tj ET\n", size, Margin, y, hex);
            };

            foreach (Node block in document.Blocks)
            {
                Paragraph paragraph = block as Paragraph;
                StyleIdentifier style = paragraph == null ? StyleIdentifier.Normal : paragraph.ParagraphFormat.StyleIdentifier;
                // The text size comes from the paragraph style alone (16, 14 or 10.5 pt). Bold,
                // colour, run size and alignment are not drawn, and text always starts at the left
                // margin, unlike Aspose.Words, which lays out the document's formatting.
                double size = style == StyleIdentifier.Heading1 ? 16 : style == StyleIdentifier.Heading2 ? 14 : 10.5;
                IEnumerable<string> texts = block.Element is W.Table
                    ? block.Element.Elements<W.TableRow>().Select(r => string.Join("    ", r.Elements<W.TableCell>().Select(c => OpenXmlText.Of(c).Replace("\v", " "))))
                    : OpenXmlText.Of(block.Element).Replace("\f", "").Split('\v');
                foreach (string text in texts)
                {
                    foreach (string wrapped in Wrap(text.Replace("\t", "    "), size)) line(wrapped, size);
                }
                foreach (Picture picture in Picture.In(block.Element, block.Source))
                {
                    using (System.Drawing.Image image = System.Drawing.Image.FromStream(new MemoryStream(picture.Data)))
                    using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(image))
                    using (MemoryStream jpeg = new MemoryStream())
                    {
                        bitmap.Save(jpeg, System.Drawing.Imaging.ImageFormat.Jpeg);
                        images.Add(jpeg.ToArray());
                        imageSizes.Add(bitmap.Size);
                    }
                    double width = Math.Min(picture.Width * 0.75, PageWidth - 2 * Margin);
                    double height = width * picture.Height / Math.Max(picture.Width, 1);
                    if (y - height < Margin) newPage();
                    y -= height;
                    content.AppendFormat(CultureInfo.InvariantCulture, "q {0} 0 0 {1} {2} {3} cm /Im{4} Do Q\n", width, height, Margin, y, images.Count);
                }
            }
            newPage();
            return Assemble(pages, images, imageSizes);
        }

        /// <summary>Lines that fit the page width, Chinese characters counting one em and others half.</summary>
        private static IEnumerable<string> Wrap(string text, double size)
        {
            StringBuilder current = new StringBuilder();
            double width = 0;
            foreach (char c in text)
            {
                double w = (c < 0x80 ? 0.5 : 1.0) * size;
                if (width + w > PageWidth - 2 * Margin)
                {
                    yield return current.ToString();
                    current.Clear();
                    width = 0;
                }
                current.Append(c);
                width += w;
            }
            yield return current.ToString();
        }

        private static byte[] Assemble(List<string> pages, List<byte[]> images, List<System.Drawing.Size> imageSizes)
        {
            MemoryStream pdf = new MemoryStream();
            List<long> offsets = new List<long>();
            Action<string> write = s => { byte[] b = Encoding.ASCII.GetBytes(s); pdf.Write(b, 0, b.Length); };
            Action<string> obj = s => { offsets.Add(pdf.Position); write(string.Format("{0} 0 obj\n{1}\nendobj\n", offsets.Count, s)); };
            Action<string, byte[]> stream = (dictionary, data) =>
            {
                offsets.Add(pdf.Position);
                write(string.Format("{0} 0 obj\n<< {1} /Length {2} >>\nstream\n", offsets.Count, dictionary, data.Length));
                pdf.Write(data, 0, data.Length);
                write("\nendstream\nendobj\n");
            };

            int firstImage = 6, firstPage = firstImage + images.Count;
            string xobjects = string.Concat(Enumerable.Range(0, images.Count).Select(i => string.Format("/Im{0} {1} 0 R ", i + 1, firstImage + i)));
            write("%PDF-1.4\n");
            obj("<< /Type /Catalog /Pages 2 0 R >>");
            obj(string.Format("<< /Type /Pages /Count {0} /Kids [{1}] >>", pages.Count, string.Concat(Enumerable.Range(0, pages.Count).Select(i => (firstPage + 2 * i) + " 0 R "))));
            obj("<< /Type /Font /Subtype /Type0 /BaseFont /STSong-Light /Encoding /UniGB-UCS2-H /DescendantFonts [4 0 R] >>");
            obj("<< /Type /Font /Subtype /CIDFontType0 /BaseFont /STSong-Light /CIDSystemInfo << /Registry (Adobe) /Ordering (GB1) /Supplement 2 >> /FontDescriptor 5 0 R /DW 1000 /W [1 95 500] >>");
            obj("<< /Type /FontDescriptor /FontName /STSong-Light /Flags 6 /FontBBox [-25 -254 1000 880] /ItalicAngle 0 /Ascent 880 /Descent -120 /CapHeight 880 /StemV 93 >>");
            for (int i = 0; i < images.Count; i++)
            {
                stream(string.Format("/Type /XObject /Subtype /Image /Width {0} /Height {1} /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /DCTDecode",
                    imageSizes[i].Width, imageSizes[i].Height), images[i]);
            }
            for (int i = 0; i < pages.Count; i++)
            {
                obj(string.Format("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0} {1}] /Resources << /Font << /F1 3 0 R >> /XObject << {2}>> >> /Contents {3} 0 R >>",
                    PageWidth, PageHeight, xobjects, firstPage + 2 * i + 1));
                stream("", Encoding.ASCII.GetBytes(pages[i]));
            }
            long xref = pdf.Position;
            write(string.Format("xref\n0 {0}\n0000000000 65535 f \n", offsets.Count + 1));
            foreach (long offset in offsets) write(offset.ToString("D10") + " 00000 n \n");
            write(string.Format("trailer\n<< /Size {0} /Root 1 0 R >>\nstartxref\n{1}\n%%EOF\n", offsets.Count + 1, xref));
            return pdf.ToArray();
        }
    }
}
