/*
 * Implements IMarkupConverter by forwarding each call to a static converter for XAML, HTML or RTF,
 * and holds no state of its own.
 */
namespace MarkupConverter
{
    public class MarkupConverter:IMarkupConverter
    {
        public string ConvertXamlToHtml(string xamlText)
        {
            // Passes false as the second argument, whereas the HTML-to-XAML call passes true.
            return HtmlFromXamlConverter.ConvertXamlToHtml(xamlText, false);
        }
        public string ConvertHtmlToXaml(string htmlText)
        {
            return HtmlToXamlConverter.ConvertHtmlToXaml(htmlText, true);
        }

        public string ConvertRtfToHtml(string rtfText)
        {
            return RtfToHtmlConverter.ConvertRtfToHtml(rtfText);
        }

        public string ConvertHtmlToRtf(string htmlText)
        {
            return HtmlToRtfConverter.ConvertHtmlToRtf(htmlText);
        }
    }
}
