// Stand-in for the BusyIndicator library (not available): a plain overlay that covers the element
// beneath it while IsBusy is true, with a cancel link that raises Cancel.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace BusyIndicator
{
    public class BusyDecorator : Border
    {
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register(
            "IsBusy", typeof(bool), typeof(BusyDecorator),
            new FrameworkPropertyMetadata(false, (d, e) => ((BusyDecorator)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        public event EventHandler Cancel;

        public BusyDecorator()
        {
            Visibility = Visibility.Collapsed;
            Background = new SolidColorBrush(Color.FromArgb(0x80, 0xFF, 0xFF, 0xFF));
            Hyperlink cancel = new Hyperlink(new Run("取消"));
            cancel.Click += (s, e) => { if (Cancel != null) Cancel(this, EventArgs.Empty); };
            TextBlock text = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            text.Inlines.Add(new Run("正在加载... "));
            text.Inlines.Add(cancel);
            Child = text;
        }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }
    }
}
