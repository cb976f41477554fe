/*
 * Rewrites and scans HTML around QR codes that are embedded as base64 data URIs in img tags.
 * ReadQRandAddLink decodes each such image with CreateBase64StrToImage and reads it with ReadQR.
 * If the QR text holds a Twk_AddIn_Play or Twk_AddIn_ShowOther marker, the image is wrapped in an
 * anchor whose href is that text, and ShowOther links also get a media file looked up through the
 * WCF client. RemoveLinkFromQR unwraps those anchors again, and GetResources reads an HTML file
 * and turns such anchors into LearnResource entries. The remaining members are standalone helpers
 * for PNG-to-base64 encoding, byte-size text, status values and silencing WebBrowser script
 * errors.
 */
using System;
using Aspose.BarCodeRecognition;
using CustomControl;
using MicroVideo;
using System.IO;
using System.Data;
using System.Security.Cryptography;
using System.Windows.Controls;
using System.Text;
using System.Collections.Generic;
using Lanvorio.Office;
using LanvorioHelperLibrary;
using System.Drawing;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using ZalneNix;

namespace MicroVideo
{
    public static class Utility
    {
        /// <summary>
        /// None is 0, so a default-initialised FileStates value is None.
        /// </summary>
        public enum FileStates
        {
            None = 0,
            //待編碼
            Pending = 1,
            //正在編碼
            Encoding = 2,
            //編碼完成
            Finished = 3,
            //取消編碼
            Canceled = 4,
            //錯誤
            Error = 5,
            //取消中
            Canceling = 6,
            //處理中
            Processing = 7,
        }

        public static string ReadQRandAddLink(string source)
        {
            try
            {
                // Matches a whole img tag and captures its src value, which may be unquoted or
                // wrapped in matching single or double quotes; (?is) makes it case-insensitive and
                // lets . cross newlines.
                string _img_pattern = "(?is)<img(?:(?!src=).)*src=(['\"]?)(?<src>[^'\"\\s>]*)\\1[^>]*>";
                //替換成html連結的格式
                return Regex.Replace(source,
                                     _img_pattern,
                                     match =>
                                     {
                                         string img_tag = match.ToString();
                                         string _url = match.Groups["src"].Value;
                                         // Only data URIs are decoded: in
                                         // "data:image/png;base64,iVBOR..." the text "base64" is
                                         // found at index 15, and the text after the first comma
                                         // is the image payload. Because the test is > 0, a src
                                         // that starts with "base64" is left alone.
                                         if (_url.IndexOf("base64") > 0)
                                         {
                                             string result_QR;
                                             using (Bitmap bmp = CreateBase64StrToImage(_url.Substring(_url.IndexOf(",") + 1)))
                                             {
                                                 //判斷是否為QR
                                                 result_QR = ReadQR(bmp);
                                             }
                                             // Markers count only past index 0; an empty ReadQR
                                             // result fails both tests, and the img tag is
                                             // returned unchanged.
                                             if (result_QR.IndexOf("Twk_AddIn_Play") > 0)
                                             {
                                                 // Play links get an empty data-file attribute; the
                                                 // QR text is HTML-encoded so quotes in it cannot end
                                                 // the href value early.
                                                 return "<a href=\"" + System.Net.WebUtility.HtmlEncode(result_QR) + "\" data-file=\"\">" + img_tag + "</a>";
                                             }
                                             else if (result_QR.IndexOf("Twk_AddIn_ShowOther") > 0)
                                             {
                                                 string otherMediaFile = "";
                                                 Int64 ResourcerOtherId = 0;
                                                 // The id is the text after the last '/', so
                                                 // ".../Twk_AddIn_ShowOther/42" gives 42; non-numeric
                                                 // text leaves 0, and the query runs with 0.
                                                 Int64.TryParse(result_QR.Substring(result_QR.LastIndexOf('/')+1), out ResourcerOtherId);
                                                 
                                                 try
                                                 {
                                                     DESEncrypt enc = new DESEncrypt();
                                                     string returnMsg = "";
                                                     string sql = @"
SELECT      MediaFile
FROM         Course_ResourceOther
WHERE      (ResourceOtherId = {0})";
                                                     // Because the id is an Int64, the WHERE clause only
                                                     // ever receives digits and possibly a minus sign.
                                                     sql = string.Format(sql, ResourcerOtherId);
                                                    

                                                     // The scope makes the header added next apply to the
                                                     // GetDataSet call made inside it; the SQL text is
                                                     // sent encrypted by DESEncrypt.
                                                     using (new System.ServiceModel.OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                                                     {
                                                         //加入request header
                                                         ZalneNix.AddInUtility.AddMessageHeader();
                                                         DataSet ds = ThisGlobal.WcfClient.GetDataSet(out returnMsg, enc.EncryptString(sql));
                                                         // Only the first row's MediaFile is used; with no
                                                         // table, no row or any exception (swallowed below),
                                                         // otherMediaFile stays empty and the anchor is still
                                                         // emitted.
                                                         if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                                         {
                                                             otherMediaFile = ds.Tables[0].Rows[0]["MediaFile"].ToString();
                                                         }
                                                     }
                                                 }
                                                 catch
                                                 {
                                                 }

                                                 return "<a href=\"" + System.Net.WebUtility.HtmlEncode(result_QR) + "\" data-mediafile=\"" + System.Net.WebUtility.HtmlEncode(otherMediaFile) + "\">" + img_tag + "</a>";
                                             }
                                         }

                                         return img_tag;
                                     }, RegexOptions.IgnoreCase | RegexOptions.Multiline);
               
            }
            catch (ArgumentException ex)
            {
                // An ArgumentException from the regex or image decoding comes out as a plain
                // Exception carrying only its message; other exception types pass through
                // unchanged.
                throw new Exception(ex.Message);
            }
        }

        public static string RemoveLinkFromQR(string source)
        {
            try
            {
                // Matches an a element, capturing its href as url and its inner markup as text;
                // the inner part may not contain another opening or closing a tag.
                string a_pattern = "(?is)<a(?:(?!href=).)*href=(['\"]?)(?<url>[^'\"\\s>]*)\\1[^>]*>(?<text>(?:(?!</?a\\b).)*)</a>";
                string _img_pattern = "(?is)<img(?:(?!src=).)*src=(['\"]?)(?<src>[^'\"\\s>]*)\\1[^>]*>";

                //將所有QR的連結去除
                return Regex.Replace(source,
                                     a_pattern,
                                     match =>
                                     {
                                         string normal = match.ToString(); ;

                                         string url = match.Groups["url"].Value;

                                         // An anchor whose href holds either marker, as built by
                                         // ReadQRandAddLink, is replaced by the first img tag
                                         // inside it, and if there is none mm.Value is empty and
                                         // the whole anchor is dropped. Every other anchor is kept
                                         // as it is.
                                         if (url.IndexOf("Twk_AddIn_Play") > 0 || url.IndexOf("Twk_AddIn_ShowOther") > 0)
                                         {
                                             // The pattern carries its own (?is) flags, so this
                                             // Regex needs no options to match case-insensitively
                                             // across lines.
                                             Regex urlRegex = new Regex(_img_pattern);
                                             Match mm = urlRegex.Match(normal);

                                             return mm.Value;
                                         }
                                         return normal;

                                     }, RegexOptions.IgnoreCase | RegexOptions.Multiline);

            }
            catch (ArgumentException ex)
            {
                throw new Exception(ex.Message);
            }
        }
        


        public static string CreateImgToBase64(System.Drawing.Bitmap bmp)
        {
            // The image is always re-encoded as PNG whatever its source format, and the result is
            // bare base64 with no data: prefix.
            MemoryStream Mstream = new MemoryStream();
            bmp.Save(Mstream, System.Drawing.Imaging.ImageFormat.Png);
            Mstream.Position = 0;
            byte[] imgdata = new byte[Mstream.Length];
            Mstream.Read(imgdata, 0, (int)Mstream.Length);
            Mstream.Close();
            string ss = string.Empty;
            // A failure while encoding yields an empty string instead of an exception.
            try
            {
                ss = Convert.ToBase64String(imgdata, 0, imgdata.Length);
            }
            catch { }
            return ss;
        }

        //StringToBytes轉回Bitmap格式 
        public static Bitmap CreateBase64StrToImage(string base64string)
        {
            // Whitespace is stripped by FixBase64ForImage before decoding; invalid base64 makes
            // Convert.FromBase64String throw FormatException to the caller.
            using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(FixBase64ForImage(base64string))))
            using (System.Drawing.Image image = Bitmap.FromStream(ms))
            {
                // GDI+ needs the source stream to stay alive for an image loaded from it, so a
                // copy is returned that remains usable after the stream and the temporary image
                // are disposed; the caller owns that copy and must dispose it.
                return new Bitmap(image);
            }
        }

        /// <summary>
        /// Replace spaces with pluses
        /// if image was sent using GET and not serialized correctly
        /// </summary>
        /// <param name="image">base64 string</param>
        /// <returns></returns>
        private static string FixBase64ForImage(string image)
        {
            // Every CRLF pair and every space is removed and the rest is returned unchanged, so a
            // lone newline stays in the text.
            StringBuilder sbText = new StringBuilder(image, image.Length);
            sbText.Replace("\r\n", string.Empty);
            sbText.Replace(" ", string.Empty);
            return sbText.ToString();
        }



        //讀 QR 回傳字串
        public static string ReadQR(Bitmap bmp)
        {
            string returnString = string.Empty;
            try
            {
                BarCodeReader reader = new BarCodeReader(bmp, BarCodeReadType.QR);
                // Each QR code found overwrites returnString, so with several codes only the last
                // one read is returned; its bytes are decoded with Encoding.Default, the system
                // ANSI code page.
                while (reader.Read())
                {
                    byte[] buffer = reader.GetCodeBytes();
                    returnString = System.Text.Encoding.Default.GetString(buffer);
                }

                reader.Close();
            }
            catch { }

            // Reader failures are swallowed, so an empty string means either no QR code or a
            // failed read; text from a code decoded before the failure is still returned.
            return returnString;

        }


        public static string BytesToString(Int64 bytes)
        {
            // 1024 * 1024 * 1024 is 1073741824, which still fits in a 32-bit int before it widens
            // to Int64.
            const Int64 one_GB = 1024 * 1024 * 1024;
            const Int64 one_MB = 1024 * 1024;
            const Int64 one_KB = 1024;
            string result = "0 KB";
            Int64 a = bytes;


            // The largest unit the value reaches is chosen and formatted with "##.##": 1536 gives
            // "1.5 KB", 1048576 gives "1 MB" and 2096128 (1.999 MB) rounds to "2 MB". Positive
            // sizes under 1024 show as "1 KB" and zero or negative ones as "0 KB".
            if (a >= one_GB)
            {
                result = string.Format("{0:##.##}", a / (float)(one_GB)) + " GB";
            }
            else if (a >= one_MB)
            {
                result = string.Format("{0:##.##}", a / (float)(one_MB)) + " MB";
            }
            else if (a >= one_KB)
            {
                result = string.Format("{0:##.##}", a / (float)(one_KB)) + " KB";
            }
            else if (a > 0 && a < one_KB)
            {
                result = "1 KB";
            }
            else
            {
                result = "0 KB";
            }
            return result;
        }


        /// <summary>
        /// 隱藏js錯誤訊息,如果script有報錯，不會再繼續執行 
        /// </summary>
        /// <param name="webBrowser"></param>
        /// <param name="hide"></param>
        public static void SuppressScriptErrors(WebBrowser webBrowser, bool hide)
        {
            // Runs on each navigation, and the null checks make it do nothing while the private
            // field is missing or still null; each call to this method adds another handler.
            webBrowser.Navigating += (s, e) =>
            {
                // _axIWebBrowser2 is a private field of the WPF WebBrowser that holds its
                // underlying COM browser object, read here by reflection.
                var fiComWebBrowser = typeof(WebBrowser).GetField(
                    "_axIWebBrowser2",
                    BindingFlags.Instance | BindingFlags.NonPublic);
                if (fiComWebBrowser == null)
                    return;

                var objComWebBrowser = fiComWebBrowser.GetValue(webBrowser);
                if (objComWebBrowser == null)
                    return;

                // Silent is set through a late-bound COM property set; true suppresses script
                // error dialogs.
                objComWebBrowser.GetType().InvokeMember(
                    "Silent",
                    BindingFlags.SetProperty,
                    null,
                    objComWebBrowser,
                    new object[] { hide });
            };
        }

        /// <summary>
        /// 取得帖片內的QR
        /// </summary>
        /// <param name="srcFileName"></param>
        /// <returns></returns>
        public static List<LearnResource> GetResources(string srcFileName)
        {
            string htmlString = null;

            List<LearnResource> result = new List<LearnResource>();

            try
            {
                // Captures the content between the body tags; when no body element matches, the
                // whole file is scanned.
                string body_pattern = @"(?is)<body[^>]*>(?<text>(?:(?!</?body\b).)*)</body>";

                // The same anchor pattern as in RemoveLinkFromQR, except that the url group here
                // may contain single quotes.
                string a_pattern = "(?is)<a(?:(?!href=).)*href=(['\"]?)(?<url>[^\"\\s>]*)\\1[^>]*>(?<text>(?:(?!</?a\\b).)*)</a>";



                // FileShare.ReadWrite lets the file be read while another process holds it open
                // for writing.
                using (FileStream fs = new FileStream(srcFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    StreamReader sr = new StreamReader(fs);
                    htmlString = sr.ReadToEnd();

                    Regex r = new Regex(body_pattern);
                    Match mm = r.Match(htmlString);
                    if (mm.Success)
                    {
                        Group g = mm.Groups["text"];
                        if (g != null)
                        {
                            htmlString = mm.Groups["text"].Value;
                        }
                    }



                    sr.Close();
                    fs.Close();

                    MatchCollection mc = Regex.Matches(htmlString, a_pattern);

                    foreach (Match m in mc)
                    {
                        string url = m.Groups["url"].Value;

                        long rid = 0;

                        //有 / 才是連結
                        if (url.LastIndexOf('/') > 0)
                        {
                            if (url.IndexOf("Twk_AddIn_Play") > 0)
                            {
                                long.TryParse(url.Substring(url.LastIndexOf('/') + 1), out rid);
                                if (rid > 0)
                                {
                                    result.Add(new LearnResource() { Lb = 0, Id = rid });
                                }
                            }
                            else if (url.IndexOf("Twk_AddIn_ShowOther") > 0)
                            {
                                long.TryParse(url.Substring(url.LastIndexOf('/') + 1), out rid);
                                if (rid > 0)
                                {
                                    result.Add(new LearnResource() { Lb = 1, Id = rid });
                                }
                            }
                        }

                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any failure, a missing file included, is rethrown as a plain Exception that
                // carries only its message.
                throw new Exception(ex.Message);
            }
            return result;
        }
    }
}
