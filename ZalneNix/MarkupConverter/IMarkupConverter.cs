namespace MarkupConverter
{
    /// <summary>
    /// XAML 流文档、HTML 和 RTF 之间的转换
    /// </summary>
    public interface IMarkupConverter
    {
        string ConvertXamlToHtml(string xamlText);
        string ConvertHtmlToXaml(string htmlText);
        string ConvertRtfToHtml(string rtfText);
        string ConvertHtmlToRtf(string htmlText);
    }
}
