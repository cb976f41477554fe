/*
 * Extends MediaElement with DoublePosition, a millisecond value that seeks when it changes, so
 * that a binding can drive Position. PositionConvert turns a TimeSpan into its TotalMilliseconds,
 * and its ConvertBack returns null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ZalneNix
{
    internal class MyMediaElement : MediaElement
    {
        /// <summary>
        /// DoublePosition is the playback position in milliseconds. Setting it seeks; it is not
        /// coerced, as coercing to the current Position discarded every seek.
        /// </summary>
        public static readonly DependencyProperty DoublePositionProperty;
        static MyMediaElement()
        {
            // Registered with only a change callback and no default, so the value starts at 0.
            // Setting the same value again raises no callback and does not seek.
            DoublePositionProperty = DependencyProperty.Register("DoublePosition", typeof(double), typeof(MyMediaElement), new FrameworkPropertyMetadata(DoublePositionChangeCallback));
        }

        private static void DoublePositionChangeCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MyMediaElement myme = d as MyMediaElement;
            if (myme != null)
            {
                try
                {
                    // The (int) cast truncates the value. Any exception from building the TimeSpan
                    // or from the Position setter is swallowed, and the position stays as it was.
                    TimeSpan t = new TimeSpan(0, 0, 0, 0, (int)e.NewValue);
                    myme.Position = t;
                }
                catch
                { }
            }
        }

        public double DoublePosition
        {
            get { return (double)GetValue(DoublePositionProperty); }
            set { SetValue(DoublePositionProperty, value); }
        }
    }

    internal class PositionConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a TimeSpan, or the cast throws. For example, 1 min 30 s becomes
            // 90000.0.
            return ((TimeSpan)value).TotalMilliseconds;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
