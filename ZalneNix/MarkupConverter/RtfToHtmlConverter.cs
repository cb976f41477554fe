/*
 * Turns RTF into HTML in two stages: Convert loads the RTF into a WPF flow document on its own STA
 * thread and saves it back out as XAML, and that XAML string is handed to HtmlFromXamlConverter.
 * Convert also runs the other way, XAML to RTF, when fromRtf is false.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Documents;

namespace MarkupConverter
{
    /// <summary>
    /// RTF 转为 HTML：WPF 的 TextRange 把 RTF 读成 XAML，再由 HtmlFromXamlConverter 转为 HTML。空的输入得到空字符串。
    /// </summary>
    public static class RtfToHtmlConverter
    {
        public static string ConvertRtfToHtml(string rtfText)
        {
            // Null or whitespace-only input returns here, before any thread is started.
            if (string.IsNullOrWhiteSpace(rtfText))
            {
                return string.Empty;
            }
            string xaml = Convert(rtfText, true);
            return HtmlFromXamlConverter.ConvertXamlToHtml(xaml, false);
        }

        /// <summary>
        /// Loads RTF (or XAML) into a flow document and saves it as XAML (or RTF), on an STA thread
        /// as WPF requires.
        /// </summary>
        internal static string Convert(string text, bool fromRtf)
        {
            // The thread lambda writes into these captured locals, and the caller reads them only
            // after Join, so whichever one the lambda set is final.
            string result = null;
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    string fromFormat = fromRtf ? DataFormats.Rtf : DataFormats.Xaml;
                    string toFormat = fromRtf ? DataFormats.Xaml : DataFormats.Rtf;
                    // XAML is always written and read as UTF-8, and RTF with the system default
                    // code page, whichever direction runs.
                    Encoding encoding = fromRtf ? Encoding.Default : Encoding.UTF8;
                    FlowDocument document = new FlowDocument();
                    TextRange range = new TextRange(document.ContentStart, document.ContentEnd);
                    using (MemoryStream input = new MemoryStream(encoding.GetBytes(text)))
                    {
                        range.Load(input, fromFormat);
                    }
                    using (MemoryStream output = new MemoryStream())
                    {
                        range.Save(output, toFormat);
                        result = (fromRtf ? Encoding.UTF8 : Encoding.Default).GetString(output.ToArray());
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
            {
                // An exception on the worker thread would otherwise never reach the caller, so it
                // is rethrown here on the calling thread.
                throw error;
            }
            return result;
        }
    }
}
