/*
 * Replaces the standard window frame with a template built in code: a gray-bordered white panel
 * whose top strip shows the bound Title, drags the window and holds a close button, with the
 * window's content filling the rest. The constructor switches off the system frame and resizing,
 * builds the element factories from the inside out, and assigns the finished tree as the Window
 * template.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace CustomControl
{
    /// <summary>
    /// 无边框窗口：自绘的标题栏显示标题，可拖动窗口，带关闭按钮
    /// </summary>
    public class CustomChromeWindow : Window
    {
        public CustomChromeWindow()
        {
            // With no system frame there is no resize border, so resizing is turned off along with
            // it.
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            Topmost = true;

            FrameworkElementFactory title = new FrameworkElementFactory(typeof(TextBlock));
            // TemplatedParent here is the window itself, so the strip follows any later change to
            // Title.
            title.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("Title") { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
            title.SetValue(TextBlock.MarginProperty, new Thickness(6, 0, 0, 0));
            title.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
            title.SetValue(TextBlock.ForegroundProperty, Brushes.White);

            FrameworkElementFactory close = new FrameworkElementFactory(typeof(Button));
            close.SetValue(Button.ContentProperty, "×");
            close.SetValue(Button.WidthProperty, 24.0);
            close.SetValue(DockPanel.DockProperty, Dock.Right);
            // Buttons mark their own mouse-down as handled, so clicking × closes the window
            // instead of starting the title bar's DragMove.
            close.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, e) => Close()));

            FrameworkElementFactory titleBar = new FrameworkElementFactory(typeof(DockPanel));
            titleBar.SetValue(DockPanel.DockProperty, Dock.Top);
            titleBar.SetValue(Panel.BackgroundProperty, new SolidColorBrush(Color.FromRgb(0x2B, 0x57, 0x9A)));
            titleBar.SetValue(FrameworkElement.HeightProperty, 26.0);
            titleBar.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler((s, e) => DragMove()));
            // The close button is added before the title so that it docks to the right and the
            // title, as the last child, fills the remaining width.
            titleBar.AppendChild(close);
            titleBar.AppendChild(title);

            FrameworkElementFactory layout = new FrameworkElementFactory(typeof(DockPanel));
            layout.AppendChild(titleBar);
            // As the last child of the outer DockPanel, the ContentPresenter takes all space below
            // the title bar and shows the window's Content.
            layout.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));

            FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BorderBrushProperty, Brushes.Gray);
            border.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            border.SetValue(Border.BackgroundProperty, Brushes.White);
            border.AppendChild(layout);

            Template = new ControlTemplate(typeof(Window)) { VisualTree = border };
        }
    }
}
