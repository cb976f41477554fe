// Stand-in for Aspose.Words (a paid library that can't be had): a plain document model over
// DocumentFormat.OpenXml that opens and saves .docx only. A document is a list of sections; a
// section's body holds paragraphs and other blocks (tables are kept whole); a paragraph's children
// are its runs and other inline elements. It does what SplitQuestion, ConverLearnDocToHtml,
// AddQuestionView and ReportView ask of it, and no more. License.SetLicense always refuses: there
// is no licence file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    public enum NodeType { Document, Section, Body, Paragraph, Run, Table, Inline }
    public enum SaveFormat { Docx, Html, Pdf }
    public enum StyleIdentifier { Normal, Heading1, Heading2, User }
    public enum ImportFormatMode { KeepSourceFormatting, UseDestinationStyles }
    public enum BreakType { SectionBreakNewPage }

    public static class ControlChar
    {
        public const string PageBreak = "\f";
        public const string ParagraphBreak = "\r";
        public const string LineBreak = "\v";
        public const string Tab = "\t";
    }

    public class License
    {
        /// <summary>Refuses, as the library does when the licence file can't be found.</summary>
        public void SetLicense(string licenseName)
        {
            throw new FileNotFoundException(string.Format("Cannot find license '{0}'.", licenseName), licenseName);
        }
    }

    public abstract class Node
    {
        public CompositeNode ParentNode { get; internal set; }
        public abstract NodeType NodeType { get; }

        /// <summary>The OpenXml element the node stands for, if any.</summary>
        internal OpenXmlElement Element { get; set; }

        /// <summary>The document part the element came from; its images and links are looked up there.</summary>
        internal MainDocumentPart Source { get; set; }

        public Document Document
        {
            get
            {
                Node node = this;
                while (node.ParentNode != null) node = node.ParentNode;
                return node as Document;
            }
        }

        public virtual void Remove()
        {
            if (ParentNode != null)
            {
                ParentNode.Children.Remove(this);
                ParentNode = null;
            }
        }

        public virtual string GetText()
        {
            return Element == null ? "" : OpenXmlText.Of(Element);
        }
    }

    public class NodeCollection : IEnumerable<Node>
    {
        private readonly List<Node> nodes;

        internal NodeCollection(IEnumerable<Node> nodes)
        {
            this.nodes = nodes.ToList();
        }

        public int Count { get { return nodes.Count; } }
        public Node this[int index] { get { return nodes[index]; } }
        public IEnumerator<Node> GetEnumerator() { return nodes.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public abstract class CompositeNode : Node
    {
        internal readonly List<Node> Children = new List<Node>();

        public virtual NodeCollection ChildNodes { get { return new NodeCollection(Children); } }

        public Node FirstChild { get { return ChildNodes.FirstOrDefault(); } }

        /// <summary>
        /// Aspose throws when the node belongs to another document or cannot be a child of this
        /// node, but no such check is made here; a node appended to a Paragraph goes into Children,
        /// which the paragraph's text, runs and saving never read.
        /// </summary>
        public Node AppendChild(Node node)
        {
            return InsertAt(Children.Count, node);
        }

        internal Node InsertAt(int index, Node node)
        {
            node.Remove();
            node.ParentNode = this;
            Children.Insert(Math.Min(index, Children.Count), node);
            return node;
        }

        public void RemoveAllChildren()
        {
            // A Paragraph keeps its runs in its OpenXml element, not in Children, so this leaves a
            // paragraph's text and runs in place, whereas Aspose empties the paragraph.
            foreach (Node node in Children.ToList()) node.Remove();
        }

        /// <summary>Paragraphs of the sections' bodies; the inside of tables is not searched.</summary>
        public NodeCollection GetChildNodes(NodeType nodeType, bool isDeep)
        {
            // Runs held inside another inline element, such as a hyperlink or content control, are
            // not reached either, since such elements become childless Inline nodes; Aspose's deep
            // search returns every descendant of the type. The result is also a snapshot, not
            // Aspose's live collection.
            return new NodeCollection(Walk(this, isDeep).Where(n => n.NodeType == nodeType));
        }

        private static IEnumerable<Node> Walk(CompositeNode parent, bool deep)
        {
            foreach (Node child in parent.ChildNodes)
            {
                yield return child;
                CompositeNode composite = child as CompositeNode;
                if (deep && composite != null)
                {
                    foreach (Node node in Walk(composite, true)) yield return node;
                }
            }
        }
    }

    public class SectionCollection : IEnumerable<Section>
    {
        private readonly Document document;

        internal SectionCollection(Document document)
        {
            this.document = document;
        }

        public int Count { get { return document.Children.Count; } }
        public Section this[int index] { get { return (Section)document.Children[index]; } }
        public IEnumerator<Section> GetEnumerator() { return document.Children.Cast<Section>().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Section : CompositeNode
    {
        internal Section(W.SectionProperties properties)
        {
            Properties = properties ?? new W.SectionProperties();
            AppendChild(new Body());
        }

        public override NodeType NodeType { get { return NodeType.Section; } }

        internal W.SectionProperties Properties { get; set; }

        public Body Body { get { return (Body)Children[0]; } }

        /// <summary>Copies the content of the section to the start of this one.</summary>
        public void PrependContent(Section sourceSection)
        {
            int index = 0;
            foreach (Node block in sourceSection.Body.Children)
            {
                Body.InsertAt(index++, Block.Clone(block));
            }
        }
    }

    public class Body : CompositeNode
    {
        public override NodeType NodeType { get { return NodeType.Body; } }

        public Paragraph FirstParagraph { get { return Children.OfType<Paragraph>().FirstOrDefault(); } }
        public Paragraph LastParagraph { get { return Children.OfType<Paragraph>().LastOrDefault(); } }
    }

    /// <summary>A block of a body other than a paragraph, such as a table, kept whole.</summary>
    public class Block : Node
    {
        internal Block(OpenXmlElement element, MainDocumentPart source)
        {
            Element = element;
            Source = source;
        }

        public override NodeType NodeType { get { return Element is W.Table ? NodeType.Table : NodeType.Inline; } }

        internal static Node Create(OpenXmlElement element, MainDocumentPart source)
        {
            W.Paragraph paragraph = element as W.Paragraph;
            return paragraph != null ? new Paragraph(paragraph, source) : (Node)new Block(element, source);
        }

        internal static Node Clone(Node block)
        {
            return Create(block.Element.CloneNode(true), block.Source);
        }
    }

    public class Paragraph : CompositeNode
    {
        internal Paragraph(W.Paragraph element, MainDocumentPart source)
        {
            Element = element;
            Source = source;
        }

        public override NodeType NodeType { get { return NodeType.Paragraph; } }

        internal W.Paragraph P { get { return (W.Paragraph)Element; } }

        /// <summary>The paragraph's inline elements, as nodes made on each call.</summary>
        public override NodeCollection ChildNodes
        {
            get
            {
                return new NodeCollection(P.ChildElements.Where(e => !(e is W.ParagraphProperties))
                    .Select(e => e is W.Run ? new Run((W.Run)e, this) : (Node)new Inline(e, this)));
            }
        }

        /// <summary>The runs of the paragraph, those inside hyperlinks and fields included.</summary>
        public IEnumerable<Run> Runs
        {
            get { return P.Descendants<W.Run>().ToList().Select(r => new Run(r, this)); }
        }

        public ParagraphFormat ParagraphFormat { get { return new ParagraphFormat(this); } }

        public Section ParentSection
        {
            get
            {
                Node node = ParentNode;
                while (node != null && !(node is Section)) node = node.ParentNode;
                return (Section)node;
            }
        }

        public override string GetText()
        {
            // Field codes are skipped and only field results are read, with no field start,
            // separator or end characters, whereas Aspose's GetText includes the code and those
            // characters.
            return OpenXmlText.Of(Element) + ControlChar.ParagraphBreak;
        }
    }

    public class ParagraphFormat
    {
        private readonly Paragraph paragraph;

        internal ParagraphFormat(Paragraph paragraph)
        {
            this.paragraph = paragraph;
        }

        public bool PageBreakBefore
        {
            get
            {
                W.PageBreakBefore pageBreak = paragraph.P.ParagraphProperties == null ? null : paragraph.P.ParagraphProperties.PageBreakBefore;
                return pageBreak != null && (pageBreak.Val == null || pageBreak.Val.Value);
            }
            set
            {
                W.ParagraphProperties properties = paragraph.P.ParagraphProperties ?? paragraph.P.PrependChild(new W.ParagraphProperties());
                properties.PageBreakBefore = value ? new W.PageBreakBefore() : null;
            }
        }

        /// <summary>Heading 1 and 2 by the paragraph style's name (or id); Normal when there is no style.</summary>
        public StyleIdentifier StyleIdentifier
        {
            get
            {
                W.ParagraphProperties properties = paragraph.P.ParagraphProperties;
                string styleId = properties == null || properties.ParagraphStyleId == null ? null : properties.ParagraphStyleId.Val;
                if (string.IsNullOrEmpty(styleId))
                {
                    return StyleIdentifier.Normal;
                }
                string name = styleId;
                StyleDefinitionsPart styles = paragraph.Source == null ? null : paragraph.Source.StyleDefinitionsPart;
                W.Style style = styles == null || styles.Styles == null ? null : styles.Styles.Elements<W.Style>().FirstOrDefault(s => s.StyleId == styleId);
                if (style != null && style.StyleName != null)
                {
                    name = style.StyleName.Val;
                }
                name = name.Replace(" ", "").ToLowerInvariant();
                // Every other style, Heading 3 and the other built-in ones included, reads as User
                // here, where Aspose reports that style's own identifier.
                return name == "heading1" ? StyleIdentifier.Heading1 : name == "heading2" ? StyleIdentifier.Heading2 : name == "normal" ? StyleIdentifier.Normal : StyleIdentifier.User;
            }
        }
    }

    /// <summary>An inline element of a paragraph that is not a run (hyperlink, field, bookmark...).</summary>
    public class Inline : Node
    {
        internal Inline(OpenXmlElement element, Paragraph paragraph)
        {
            Element = element;
            Source = paragraph.Source;
            ParentNode = paragraph;
        }

        public override NodeType NodeType { get { return NodeType.Inline; } }

        public override void Remove()
        {
            // Only the OpenXml element is detached, and ParentNode stays set, unlike Aspose, where
            // a removed node has no parent.
            Element.Remove();
        }
    }

    public class Run : Inline
    {
        internal Run(W.Run element, Paragraph paragraph) : base(element, paragraph)
        {
        }

        public override NodeType NodeType { get { return NodeType.Run; } }

        /// <summary>The run's text; page breaks read as ControlChar.PageBreak, tabs and line breaks likewise.</summary>
        public string Text
        {
            get { return OpenXmlText.Of(Element); }
            set
            {
                foreach (OpenXmlElement e in Element.ChildElements.Where(OpenXmlText.IsText).ToList()) e.Remove();
                foreach (OpenXmlElement e in OpenXmlText.Elements(value ?? "")) Element.AppendChild(e);
            }
        }
    }

    /// <summary>Text of OpenXml content as the model reads it.</summary>
    internal static class OpenXmlText
    {
        internal static bool IsText(OpenXmlElement e)
        {
            return e is W.Text || e is W.Break || e is W.TabChar || e is W.CarriageReturn;
        }

        internal static string Of(OpenXmlElement element)
        {
            StringBuilder text = new StringBuilder();
            foreach (OpenXmlElement e in element.Descendants())
            {
                W.Break br = e as W.Break;
                if (e is W.Text) text.Append(((W.Text)e).Text);
                else if (e is W.TabChar) text.Append(ControlChar.Tab);
                else if (e is W.CarriageReturn) text.Append(ControlChar.LineBreak);
                else if (br != null) text.Append(br.Type != null && br.Type.Value == W.BreakValues.Page ? ControlChar.PageBreak : ControlChar.LineBreak);
            }
            return text.ToString();
        }

        internal static IEnumerable<OpenXmlElement> Elements(string text)
        {
            StringBuilder chunk = new StringBuilder();
            foreach (char c in text)
            {
                string s = c.ToString();
                if (s != ControlChar.PageBreak && s != ControlChar.LineBreak && s != ControlChar.Tab)
                {
                    chunk.Append(c);
                    continue;
                }
                if (chunk.Length > 0) yield return new W.Text(chunk.ToString()) { Space = SpaceProcessingModeValues.Preserve };
                chunk.Clear();
                yield return s == ControlChar.Tab ? (OpenXmlElement)new W.TabChar()
                    : s == ControlChar.PageBreak ? new W.Break() { Type = W.BreakValues.Page } : new W.Break();
            }
            if (chunk.Length > 0) yield return new W.Text(chunk.ToString()) { Space = SpaceProcessingModeValues.Preserve };
        }
    }

    public class Document : CompositeNode
    {
        private readonly MemoryStream buffer = new MemoryStream();

        internal WordprocessingDocument Package { get; private set; }
        internal MainDocumentPart Main { get { return Package.MainDocumentPart; } }

        /// <summary>A blank document: one section with one empty paragraph.</summary>
        public Document()
        {
            Package = WordprocessingDocument.Create(buffer, WordprocessingDocumentType.Document);
            Package.AddMainDocumentPart().Document = new W.Document(new W.Body());
            Section section = new Section(null);
            // The package gets no style or numbering part, unlike a blank Aspose document, which
            // has its default styles; ImportNode can later copy those parts in from a source
            // document.
            section.Body.AppendChild(new Paragraph(new W.Paragraph(), Main));
            AppendChild(section);
        }

        public Document(string fileName) : this(File.ReadAllBytes(fileName))
        {
        }

        public Document(Stream stream) : this(ReadAll(stream))
        {
        }

        private Document(byte[] bytes)
        {
            buffer.Write(bytes, 0, bytes.Length);
            buffer.Position = 0;
            try
            {
                Package = WordprocessingDocument.Open(buffer, true);
            }
            catch (Exception ex)
            {
                throw new InvalidDataException("不支持的文档格式（只能打开 .docx 文档）", ex);
            }
            Load();
        }

        private static byte[] ReadAll(Stream stream)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>Moves the body's content into sections; a paragraph that carries section properties ends its section.</summary>
        private void Load()
        {
            W.Body body = Main.Document.Body;
            List<OpenXmlElement> elements = body.ChildElements.ToList();
            body.RemoveAllChildren();
            Section section = new Section(null);
            foreach (OpenXmlElement element in elements)
            {
                if (element is W.SectionProperties)
                {
                    section.Properties = (W.SectionProperties)element;
                    continue;
                }
                section.Body.AppendChild(Block.Create(element, Main));
                W.Paragraph paragraph = element as W.Paragraph;
                if (paragraph != null && paragraph.ParagraphProperties != null && paragraph.ParagraphProperties.SectionProperties != null)
                {
                    section.Properties = paragraph.ParagraphProperties.SectionProperties;
                    section.Properties.Remove();
                    AppendChild(section);
                    section = new Section(null);
                }
            }
            AppendChild(section);
        }

        public override NodeType NodeType { get { return NodeType.Document; } }

        public SectionCollection Sections { get { return new SectionCollection(this); } }
        public Section FirstSection { get { return Sections.FirstOrDefault(); } }
        public Section LastSection { get { return Sections.LastOrDefault(); } }

        private MailMerging.MailMerge mailMerge;
        public MailMerging.MailMerge MailMerge { get { return mailMerge ?? (mailMerge = new MailMerging.MailMerge(this)); } }

        public Range Range { get { return new Range(this); } }

        /// <summary>Blocks of all sections, in order.</summary>
        internal IEnumerable<Node> Blocks { get { return Sections.SelectMany(s => s.Body.Children); } }

        /// <summary>Documents carry no macros or unused parts once saved as .docx: the VBA part is dropped.</summary>
        public void RemoveMacros()
        {
            if (Main.VbaProjectPart != null) Main.DeletePart(Main.VbaProjectPart);
        }

        /// <summary>Style and list definitions stay; saving writes only what the body uses.</summary>
        public void RemoveUnusedResources()
        {
            foreach (ImagePart image in Main.ImageParts.ToList())
            {
                string id = Main.GetIdOfPart(image);
                if (!Blocks.Any(b => b.Element.Descendants().Any(e => e.GetAttributes().Any(a => a.Value == id))))
                {
                    Main.DeletePart(image);
                }
            }
        }

        /// <summary>Copies a section or block from another document; its styles and lists come along when this document has none.</summary>
        public Node ImportNode(Node srcNode, bool isImportChildren, ImportFormatMode importFormatMode)
        {
            Document source = srcNode.Document;
            if (source != null && source != this && importFormatMode == ImportFormatMode.KeepSourceFormatting)
            {
                if (Main.StyleDefinitionsPart == null && source.Main.StyleDefinitionsPart != null)
                {
                    Main.AddNewPart<StyleDefinitionsPart>().FeedData(source.Main.StyleDefinitionsPart.GetStream());
                }
                if (Main.NumberingDefinitionsPart == null && source.Main.NumberingDefinitionsPart != null)
                {
                    Main.AddNewPart<NumberingDefinitionsPart>().FeedData(source.Main.NumberingDefinitionsPart.GetStream());
                }
            }
            Section section = srcNode as Section;
            if (section == null)
            {
                return Block.Clone(srcNode);
            }
            Section copy = new Section((W.SectionProperties)section.Properties.CloneNode(true));
            if (isImportChildren)
            {
                foreach (Node block in section.Body.Children) copy.Body.AppendChild(Block.Clone(block));
            }
            return copy;
        }

        public void Save(string fileName, SaveFormat saveFormat)
        {
            switch (saveFormat)
            {
                case SaveFormat.Html:
                    Save(fileName, new Saving.HtmlSaveOptions());
                    break;
                case SaveFormat.Pdf:
                    File.WriteAllBytes(fileName, PdfWriter.Write(this));
                    break;
                default:
                    SaveDocx(fileName);
                    break;
            }
        }

        public void Save(string fileName, Saving.SaveOptions saveOptions)
        {
            // An options object of any type other than HtmlSaveOptions writes a .docx file,
            // whatever format it names, while Aspose writes the format the options stand for.
            if (saveOptions is Saving.HtmlSaveOptions)
            {
                File.WriteAllText(fileName, HtmlWriter.Write(this), new UTF8Encoding(false));
            }
            else
            {
                Save(fileName, SaveFormat.Docx);
            }
        }

        /// <summary>
        /// A copy of the package with the body rebuilt from the sections. Every section but the
        /// last ends with a paragraph carrying its section properties. Images and links of blocks
        /// imported from other documents are copied over.
        /// </summary>
        private void SaveDocx(string fileName)
        {
            using (WordprocessingDocument output = (WordprocessingDocument)Package.Clone(fileName, true, new OpenSettings()))
            {
                MainDocumentPart main = output.MainDocumentPart;
                W.Body body = main.Document.Body;
                body.RemoveAllChildren();
                RelationshipCopier copier = new RelationshipCopier(main);
                List<Section> sections = Sections.ToList();
                for (int i = 0; i < sections.Count; i++)
                {
                    List<OpenXmlElement> blocks = sections[i].Body.Children.Select(b => copier.Copy(b.Element.CloneNode(true), b.Source)).ToList();
                    W.SectionProperties properties = (W.SectionProperties)sections[i].Properties.CloneNode(true);
                    if (i < sections.Count - 1)
                    {
                        W.Paragraph last = blocks.LastOrDefault() as W.Paragraph;
                        if (last == null)
                        {
                            last = new W.Paragraph();
                            blocks.Add(last);
                        }
                        (last.ParagraphProperties ?? last.PrependChild(new W.ParagraphProperties())).Append(properties);
                        body.Append(blocks);
                    }
                    else
                    {
                        body.Append(blocks);
                        body.Append(properties);
                    }
                }
                main.Document.Save();
            }
        }
    }

    /// <summary>Gives copied elements their own relationships in the target part.</summary>
    internal class RelationshipCopier
    {
        private const string RelationshipNamespace = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        private readonly MainDocumentPart target;
        private readonly Dictionary<string, string> copied = new Dictionary<string, string>();

        internal RelationshipCopier(MainDocumentPart target)
        {
            this.target = target;
        }

        internal OpenXmlElement Copy(OpenXmlElement element, MainDocumentPart source)
        {
            if (source == null || source == target)
            {
                return element;
            }
            foreach (OpenXmlElement e in new[] { element }.Concat(element.Descendants()))
            {
                foreach (OpenXmlAttribute attribute in e.GetAttributes().Where(a => a.NamespaceUri == RelationshipNamespace))
                {
                    string key = source.Uri + "#" + attribute.Value;
                    string id;
                    if (!copied.TryGetValue(key, out id))
                    {
                        id = CopyRelationship(source, attribute.Value);
                        copied[key] = id;
                    }
                    e.SetAttribute(new OpenXmlAttribute(attribute.Prefix, attribute.LocalName, attribute.NamespaceUri, id));
                }
            }
            return element;
        }

        private string CopyRelationship(MainDocumentPart source, string id)
        {
            OpenXmlPart part;
            ImagePart image = source.TryGetPartById(id, out part) ? part as ImagePart : null;
            if (image != null)
            {
                ImagePart copy = target.AddImagePart(image.ContentType);
                using (Stream data = image.GetStream()) copy.FeedData(data);
                return target.GetIdOfPart(copy);
            }
            HyperlinkRelationship link = source.HyperlinkRelationships.FirstOrDefault(h => h.Id == id);
            return link == null ? id : target.AddHyperlinkRelationship(link.Uri, link.IsExternal).Id;
        }
    }
}

namespace Aspose.Words.Saving
{
    public enum ExportHeadersFootersMode { None, PerSection }
    public enum CssStyleSheetType { Inline, Embedded }

    public abstract class SaveOptions
    {
        public bool UseAntiAliasing { get; set; }
    }

    /// <summary>HTML is always written with inline styles, base64 images and no headers or footers.</summary>
    public class HtmlSaveOptions : SaveOptions
    {
        public ExportHeadersFootersMode ExportHeadersFootersMode { get; set; }
        public CssStyleSheetType CssStyleSheetType { get; set; }
        public bool ExportImagesAsBase64 { get; set; }
    }
}
