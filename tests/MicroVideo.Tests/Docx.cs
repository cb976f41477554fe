/*
 * Builds small .docx files for the tests with the Open XML SDK. The constructor creates the
 * package and a main part around an empty body. Each Paragraph or QrPicture call appends to that
 * body and returns the same object, so calls chain. QrPng renders text as a 200-pixel QR code PNG
 * through ZXing, and BlankPng gives a plain white PNG. The package is only written to the path
 * when Dispose closes it, so the file should be read after disposing.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace MicroVideo.Tests
{
    /// <summary>
    /// Word documents for the tests: paragraphs (with a style id such as Heading1) and QR pictures.
    /// </summary>
    internal class Docx : IDisposable
    {
        private readonly WordprocessingDocument document;
        /// <summary>
        /// The body is created first and handed to the new W.Document in the constructor, so later
        /// appends to this field land in the document.
        /// </summary>
        private readonly W.Body body = new W.Body();

        public Docx(string path)
        {
            document = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document);
            document.AddMainDocumentPart().Document = new W.Document(body);
        }

        public Docx Paragraph(string text, string styleId = null)
        {
            W.Paragraph paragraph = new W.Paragraph(new W.Run(new W.Text(text)));
            if (styleId != null)
            {
                // Paragraph properties must be the first child of a paragraph, ahead of its runs,
                // so they are prepended rather than appended.
                paragraph.PrependChild(new W.ParagraphProperties(new W.ParagraphStyleId() { Val = styleId }));
            }
            body.Append(paragraph);
            return this;
        }

        /// <summary>A paragraph holding the QR code of the text.</summary>
        public Docx QrPicture(string text)
        {
            // The image part gets its own relationship id, and the drawing's a:blip r:embed points
            // to the picture through GetIdOfPart. The extent of 1905000 EMU is 1905000 / 9525 =
            // 200 pixels at 96 dpi, which matches the size of the QR bitmap.
            ImagePart part = document.MainDocumentPart.AddImagePart("image/png");
            using (MemoryStream png = new MemoryStream(QrPng(text))) part.FeedData(png);
            body.Append(new W.Paragraph(new W.Run(new W.Drawing(string.Format(
                "<w:drawing xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\" xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\" " +
                "xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\" " +
                "xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><wp:inline><wp:extent cx=\"1905000\" cy=\"1905000\"/><wp:docPr id=\"1\" name=\"qr\"/>" +
                "<a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\"><pic:pic><pic:nvPicPr><pic:cNvPr id=\"0\" name=\"qr.png\"/><pic:cNvPicPr/></pic:nvPicPr>" +
                "<pic:blipFill><a:blip r:embed=\"{0}\"/></pic:blipFill><pic:spPr/></pic:pic></a:graphicData></a:graphic></wp:inline></w:drawing>",
                document.MainDocumentPart.GetIdOfPart(part))))));
            return this;
        }

        public static byte[] QrPng(string text)
        {
            // A 200 by 200 bitmap with a small quiet-zone margin; the PNG bytes are also used on
            // their own, apart from any document.
            ZXing.BarcodeWriter writer = new ZXing.BarcodeWriter() { Format = ZXing.BarcodeFormat.QR_CODE, Options = { Width = 200, Height = 200, Margin = 1 } };
            using (Bitmap bitmap = writer.Write(text))
            using (MemoryStream png = new MemoryStream())
            {
                bitmap.Save(png, ImageFormat.Png);
                return png.ToArray();
            }
        }

        public static byte[] BlankPng()
        {
            using (Bitmap bitmap = new Bitmap(50, 50))
            using (MemoryStream png = new MemoryStream())
            {
                // A new Bitmap starts fully transparent, so it is cleared to opaque white before
                // it is saved.
                using (Graphics g = Graphics.FromImage(bitmap)) g.Clear(Color.White);
                bitmap.Save(png, ImageFormat.Png);
                return png.ToArray();
            }
        }

        public void Dispose()
        {
            // Closing the package is what saves its parts to the file at the path.
            document.Dispose();
        }
    }
}
