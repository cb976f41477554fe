/*
 * Code-behind for a WPF control: the constructor loads its XAML markup, and ForeColor is kept in
 * the dependency property system so markup can bind, style or animate it.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ZalneNix
{
    /// <summary>
    /// MetroRotaionIndicator.xaml 的交互逻辑
    /// </summary>
    public partial class MetroRotaionIndicator
    {
        public MetroRotaionIndicator()
        {
            InitializeComponent();

        }
        /// <summary>
        /// Registered with no metadata, so an unset ForeColor reads as default(Color), with all
        /// channels zero, and changes run no callback.
        /// </summary>
        public static readonly DependencyProperty ForeColorProperty = DependencyProperty.Register("ForeColor", typeof(Color), typeof(MetroRotaionIndicator));
        public Color ForeColor
        {
            get
            {
                return (Color)GetValue(ForeColorProperty);
            }
            set
            {
                SetValue(ForeColorProperty, value);
            }
        }
    }
}
