/*
 * Converts a bound value to Visible only when its text has the extension xesc after the last dot,
 * in any letter case; anything else collapses the element, and ConvertBack is not supported.
 */
using System;
using System.Windows.Data;
using System.Windows;
namespace MicroVideo.EncoderControl
{
    public class VisibleToConvert : IValueConverter
    {
        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                string s = value.ToString();
                int i = s.LastIndexOf('.');
                // The dot must come after the first character: a.XESC is visible, while .xesc
                // gives index 0 and stays collapsed, as does a null value.
                if (i>0&&s.Substring(i+1).ToLower()=="xesc")
                {
                    return Visibility.Visible;
                }
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
