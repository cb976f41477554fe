/*
 * Inserts a search result into the active Word document at the current selection, then closes the
 * form. For a QR code it renders the address as a 150-pixel PNG in a uniquely named temp file,
 * inserts that file as an inline picture and deletes it. For a link it adds a hyperlink over the
 * selection, using the title as its text.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using ZalneNix;
using ZXing;
using Word = NetOffice.WordApi;

namespace Twk_AddIn
{
    /// <summary>
    /// Word 中的资源查询窗口：把资源地址的二维码或超链接插入到文档的选定位置，然后关闭
    /// </summary>
    public class SearchForWordForm : SearchFormBase
    {
        private Word.Application WordApp
        {
            get { return (Word.Application)ThisApp; }
        }

        public override void InsertTwoCode(string url, string title)
        {
            string file = Path.Combine(Path.GetTempPath(), string.Format("twk_{0}.png", Guid.NewGuid().ToString("N")));
            BarcodeWriter writer = new BarcodeWriter() { Format = BarcodeFormat.QR_CODE, Options = { Width = 150, Height = 150, Margin = 1 } };
            using (System.Drawing.Bitmap image = writer.Write(url))
            {
                image.Save(file, ImageFormat.Png);
            }
            WordApp.Selection.InlineShapes.AddPicture(file);
            // The temp file is deleted only after AddPicture has returned.
            File.Delete(file);
            this.Close();
        }

        public override void InsertHyperLink(string url, string title)
        {
            // The title is passed both as the screen tip and as the display text; the sub-address
            // is left missing.
            WordApp.ActiveDocument.Hyperlinks.Add(WordApp.Selection.Range, url, Type.Missing, title, title);
            this.Close();
        }
    }
}
