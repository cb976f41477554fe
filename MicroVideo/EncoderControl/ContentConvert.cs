/*
 * Turns bound values into display text: null becomes an empty string, and any other value becomes
 * its ToString result.
 */
using System.Windows.Data;
using System;

namespace MicroVideo.EncoderControl
{
    public class ContentConvert  : IValueConverter
    {       
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                return value.ToString();
            }
            return string.Empty;
        }



        /// <summary>
        /// Throws, so a two-way binding that uses this converter fails when the target pushes a
        /// value back.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
