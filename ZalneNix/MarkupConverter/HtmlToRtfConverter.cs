namespace MarkupConverter
{
    /// <summary>
    /// HTML 转为 RTF：HtmlToXamlConverter 得到 Section 的 XAML，再由 WPF 的 TextRange 保存为 RTF。空的输入得到空字符串。
    /// </summary>
    public static class HtmlToRtfConverter
    {
        public static string ConvertHtmlToRtf(string htmlText)
        {
            string xaml = HtmlToXamlConverter.ConvertHtmlToXaml(htmlText, false);
            if (xaml.Length == 0)
            {
                return string.Empty;
            }
            return RtfToHtmlConverter.Convert(xaml, false);
        }
    }
}
