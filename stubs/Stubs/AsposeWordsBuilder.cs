// Stand-in for Aspose.Words (continued): the document builder, bookmarks and mail merge with
// regions. Merge fields are the simple fields Word writes as <w:fldSimple w:instr="MERGEFIELD X">.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using HtmlAgilityPack;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    public class DocumentBuilder
    {
        private readonly Document document;
        private Paragraph paragraph;
        private W.Paragraph p;
        private OpenXmlElement before;

        /// <summary>The cursor starts at the document's first paragraph.</summary>
        public DocumentBuilder(Document doc)
        {
            document = doc;
            Paragraph first = doc.FirstSection == null ? null : doc.FirstSection.Body.FirstParagraph;
            if (first != null) MoveTo(first);
        }

        /// <summary>Moves to the start of a paragraph, or to just before a node inside one.</summary>
        public void MoveTo(Node node)
        {
            Paragraph para = node as Paragraph ?? node.ParentNode as Paragraph;
            if (para == null) throw new ArgumentException("只能移到段落或段落中的节点", "node");
            paragraph = para;
            p = para.P;
            before = node is Paragraph ? p.ChildElements.FirstOrDefault(e => !(e is W.ParagraphProperties)) : node.Element;
        }

        /// <summary>Moves to just after the start of the bookmark.</summary>
        public bool MoveToBookmark(string bookmarkName)
        {
            W.BookmarkStart start = Bookmark.FindStart(document, bookmarkName);
            W.Paragraph para = start == null ? null : start.Ancestors<W.Paragraph>().FirstOrDefault();
            if (para == null) return false;
            p = para;
            paragraph = document.Blocks.OfType<Paragraph>().FirstOrDefault(b => b.Element == para);
            before = start.NextSibling();
            return true;
        }

        private void Insert(OpenXmlElement element)
        {
            if (before != null && before.Parent == p) before.InsertBeforeSelf(element);
            else p.AppendChild(element);
        }

        /// <summary>
        /// Splits the section at the cursor: what is before the cursor in its paragraph stays as the
        /// section's last paragraph, the rest starts a new section with the same page setup.
        /// </summary>
        public void InsertBreak(BreakType breakType)
        {
            // The breakType argument is never read, so every call splits the section here, whereas
            // Aspose.Words inserts a page, column, line or paragraph break without starting a new
            // section when the type asks for one.
            if (paragraph == null || paragraph.ParentSection == null) throw new InvalidOperationException("分节符只能插入正文的段落中");
            Section section = paragraph.ParentSection;
            Body body = section.Body;
            W.Paragraph head = new W.Paragraph();
            foreach (OpenXmlElement e in p.ChildElements.Where(e => !(e is W.ParagraphProperties)).TakeWhile(e => e != before).ToList())
            {
                e.Remove();
                head.AppendChild(e);
            }
            if (head.HasChildren && p.ParagraphProperties != null) head.PrependChild(p.ParagraphProperties.CloneNode(true));

            Section next = new Section((W.SectionProperties)section.Properties.CloneNode(true));
            foreach (Node block in body.Children.Skip(body.Children.IndexOf(paragraph)).ToList()) next.Body.AppendChild(block);
            body.AppendChild(new Paragraph(head, paragraph.Source));
            document.InsertAt(document.Children.IndexOf(section) + 1, next);
        }

        /// <summary>Inserts the text of the HTML; named anchors become bookmarks.</summary>
        public void InsertHtml(string html)
        {
            HtmlDocument htmlDocument = new HtmlDocument();
            htmlDocument.LoadHtml(html);
            // Only text nodes and named anchors are used, so tags such as b, p, table or img add
            // no formatting, paragraphs, tables or pictures, unlike Aspose.Words, which builds
            // formatted content from the HTML; all the text lands in the cursor's paragraph.
            foreach (HtmlNode node in htmlDocument.DocumentNode.Descendants())
            {
                string name = node.GetAttributeValue("name", "");
                if (node.NodeType == HtmlNodeType.Text && node.InnerText.Length > 0)
                {
                    Insert(new W.Run(OpenXmlText.Elements(HtmlEntity.DeEntitize(node.InnerText))));
                }
                else if (node.Name == "a" && name.Length > 0)
                {
                    string id = (document.Blocks.SelectMany(b => b.Element.Descendants<W.BookmarkStart>())
                        .Select(b => int.Parse(b.Id.Value)).DefaultIfEmpty(0).Max() + 1).ToString();
                    Insert(new W.BookmarkStart() { Name = name, Id = id });
                    Insert(new W.BookmarkEnd() { Id = id });
                }
            }
        }

        /// <summary>
        /// Returns nothing, unlike Aspose.Words, whose InsertImage returns the inserted Shape.
        /// </summary>
        public void InsertImage(string fileName)
        {
            Insert(Pictures.Run(document.Main, fileName));
        }
    }

    internal static class Pictures
    {
        /// <summary>A run holding the picture inline, at 96 dpi.</summary>
        internal static W.Run Run(MainDocumentPart main, string fileName)
        {
            string extension = Path.GetExtension(fileName).TrimStart('.').ToLowerInvariant();
            ImagePart part = main.AddImagePart(extension == "jpg" ? "image/jpeg" : "image/" + extension);
            using (FileStream data = File.OpenRead(fileName)) part.FeedData(data);
            long cx, cy;
            using (System.Drawing.Image image = System.Drawing.Image.FromFile(fileName))
            {
                cx = image.Width * 9525L;
                cy = image.Height * 9525L;
            }
            int docPr = main.ImageParts.Count() + 1000;
            return new W.Run(new W.Drawing(string.Format(
                "<w:drawing xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\" xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\" " +
                "xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\" " +
                "xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><wp:inline distT=\"0\" distB=\"0\" distL=\"0\" distR=\"0\">" +
                "<wp:extent cx=\"{0}\" cy=\"{1}\"/><wp:docPr id=\"{2}\" name=\"Picture {2}\"/><a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\">" +
                "<pic:pic><pic:nvPicPr><pic:cNvPr id=\"0\" name=\"{3}\"/><pic:cNvPicPr/></pic:nvPicPr><pic:blipFill><a:blip r:embed=\"{4}\"/><a:stretch><a:fillRect/></a:stretch></pic:blipFill>" +
                "<pic:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"{0}\" cy=\"{1}\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></pic:spPr></pic:pic>" +
                "</a:graphicData></a:graphic></wp:inline></w:drawing>", cx, cy, docPr, Path.GetFileName(fileName), main.GetIdOfPart(part))));
        }
    }

    public class Range
    {
        private readonly Document document;

        internal Range(Document document)
        {
            this.document = document;
        }

        public BookmarkCollection Bookmarks { get { return new BookmarkCollection(document); } }

        public string Text { get { return string.Concat(document.Blocks.Select(b => b.GetText())); } }
    }

    public class BookmarkCollection
    {
        private readonly Document document;

        internal BookmarkCollection(Document document)
        {
            this.document = document;
        }

        /// <summary>The bookmark of that name, or null.</summary>
        public Bookmark this[string bookmarkName]
        {
            get
            {
                W.BookmarkStart start = Bookmark.FindStart(document, bookmarkName);
                return start == null ? null : new Bookmark(start);
            }
        }
    }

    public class Bookmark
    {
        private readonly W.BookmarkStart start;

        internal Bookmark(W.BookmarkStart start)
        {
            this.start = start;
        }

        internal static W.BookmarkStart FindStart(Document document, string name)
        {
            return document.Blocks.SelectMany(b => b.Element.Descendants<W.BookmarkStart>()).FirstOrDefault(s => s.Name == name);
        }

        /// <summary>What lies between the bookmark's start and its end in the same paragraph.</summary>
        private List<OpenXmlElement> Content
        {
            get
            {
                return start.ElementsAfter().TakeWhile(e => !(e is W.BookmarkEnd && ((W.BookmarkEnd)e).Id == start.Id)).ToList();
            }
        }

        /// <summary>Setting the text replaces the content with one run in the format of its first run.</summary>
        public string Text
        {
            get { return string.Concat(Content.Select(OpenXmlText.Of)); }
            set
            {
                List<OpenXmlElement> content = Content;
                W.RunProperties format = content.SelectMany(e => e.Descendants<W.RunProperties>().Concat(e is W.Run ? new[] { ((W.Run)e).RunProperties } : new W.RunProperties[0]))
                    .FirstOrDefault(f => f != null);
                content.ForEach(e => e.Remove());
                if (!string.IsNullOrEmpty(value))
                {
                    W.Run run = new W.Run(OpenXmlText.Elements(value));
                    if (format != null) run.PrependChild(format.CloneNode(true));
                    start.InsertAfterSelf(run);
                }
            }
        }
    }
}

namespace Aspose.Words.MailMerging
{
    public interface IFieldMergingCallback
    {
        void FieldMerging(FieldMergingArgs args);
        void ImageFieldMerging(ImageFieldMergingArgs args);
    }

    public class FieldMergingArgs
    {
        public Document Document { get; internal set; }
        public string TableName { get; internal set; }
        public string FieldName { get; internal set; }
        public object FieldValue { get; internal set; }
        /// <summary>Set by the callback to put other text in place of the value.</summary>
        public string Text { get; set; }
    }

    public class ImageFieldMergingArgs : FieldMergingArgs
    {
    }

    public class MailMerge
    {
        private readonly Document document;

        internal MailMerge(Document document)
        {
            this.document = document;
        }

        public IFieldMergingCallback FieldMergingCallback { get; set; }

        /// <summary>Merges each table of the set into the region of the same name.</summary>
        public void ExecuteWithRegions(DataSet dataSet)
        {
            foreach (DataTable table in dataSet.Tables) ExecuteWithRegions(table);
        }

        /// <summary>
        /// The region runs from the TableStart:Name field to the TableEnd:Name field. When both lie
        /// in one table row, the row is repeated for each data row; otherwise the body blocks from
        /// the start's to the end's are.
        /// </summary>
        public void ExecuteWithRegions(DataTable table)
        {
            W.SimpleField start = FindField("TableStart:" + table.TableName);
            W.SimpleField end = FindField("TableEnd:" + table.TableName);
            if (start == null || end == null) return;

            W.TableRow row = start.Ancestors<W.TableRow>().FirstOrDefault();
            if (row != null && row == end.Ancestors<W.TableRow>().FirstOrDefault())
            {
                foreach (DataRow data in table.Rows)
                {
                    W.TableRow copy = (W.TableRow)row.CloneNode(true);
                    Merge(copy, table, data);
                    row.InsertBeforeSelf(copy);
                }
                row.Remove();
                return;
            }

            Node first = BlockOf(start), last = BlockOf(end);
            Body body = first.ParentNode as Body;
            if (body == null || last.ParentNode != body) return;
            int from = body.Children.IndexOf(first);
            List<Node> region = body.Children.GetRange(from, body.Children.IndexOf(last) - from + 1);
            foreach (DataRow data in table.Rows)
            {
                foreach (Node block in region)
                {
                    Node copy = Block.Clone(block);
                    Merge(copy.Element, table, data);
                    body.InsertAt(from++, copy);
                }
            }
            region.ForEach(b => b.Remove());
        }

        private IEnumerable<W.SimpleField> Fields
        {
            get { return document.Blocks.SelectMany(b => b.Element.Descendants<W.SimpleField>()); }
        }

        private W.SimpleField FindField(string name)
        {
            return Fields.FirstOrDefault(f => FieldName(f) == name);
        }

        private Node BlockOf(OpenXmlElement element)
        {
            return document.Blocks.First(b => b.Element == element || b.Element.Descendants().Contains(element));
        }

        /// <summary>The name of a MERGEFIELD field, or null for other fields.</summary>
        private static string FieldName(W.SimpleField field)
        {
            string[] words = (field.Instruction == null ? "" : field.Instruction.Value).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // A quoted name that contains spaces keeps only its first word here, and fields
            // written with field characters rather than as simple fields are never found, whereas
            // Aspose.Words reads the whole quoted name and both kinds of field.
            return words.Length > 1 && words[0].Equals("MERGEFIELD", StringComparison.OrdinalIgnoreCase) ? words[1].Trim('"') : null;
        }

        private void Merge(OpenXmlElement scope, DataTable table, DataRow data)
        {
            foreach (W.SimpleField field in scope.Descendants<W.SimpleField>().ToList())
            {
                string name = FieldName(field);
                if (name == null) continue;
                string column = name;
                if (name.StartsWith("TableStart:") || name.StartsWith("TableEnd:"))
                {
                    field.Remove();
                    continue;
                }
                // An Image:Name field finds no column of that name and stays in the document, and
                // ImageFieldMerging is never called, unlike Aspose.Words, which calls it for
                // fields with that prefix.
                if (!table.Columns.Contains(column)) continue;

                object value = data[column];
                W.RunProperties format = field.Descendants<W.RunProperties>().FirstOrDefault();
                FieldMergingArgs args = new FieldMergingArgs() { Document = document, TableName = table.TableName, FieldName = column, FieldValue = value };
                if (FieldMergingCallback != null) FieldMergingCallback.FieldMerging(args);
                W.Run run = new W.Run(OpenXmlText.Elements(args.Text ?? (value == DBNull.Value ? "" : Convert.ToString(value))));
                if (format != null) run.PrependChild(format.CloneNode(true));
                field.InsertBeforeSelf(run);
                field.Remove();
            }
        }
    }
}
