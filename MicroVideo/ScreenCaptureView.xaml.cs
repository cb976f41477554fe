/*
 * A transparent full-desktop window for screen recording: a frame marks the capture area, a
 * toolbar sits beside it, and pages of drawings can be made over the screen. Loading takes or
 * builds a ScreenData, gives it to the view model and listens to its changes: a change of drawing
 * tool turns mouse capture on or off, and any other change moves the toolbar. Start, pause and
 * stop go to the view model, and the stop action also closes the window. Hotkeys from the saved
 * settings are registered on load. Closing stops the recording, and the Closed handler releases
 * the hotkeys, drops the ScreenData listener and shows the main window again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using GlobalHotKey;
using ZalneNix;

namespace MicroVideo
{
    /// <summary>
    /// 屏幕录制窗口：覆盖整个屏幕的透明窗口，红框标出录制的区域（可移动、改变大小），
    /// 录制中可以在屏幕上绘图，热键来自选项
    /// </summary>
    public partial class ScreenCaptureView : Window
    {
        private readonly ScreenCaptureViewModel viewModel;
        /// <summary>
        /// Each page is a Canvas inside drawCanvas; only the page at index page is visible.
        /// </summary>
        private readonly List<Canvas> pages = new List<Canvas>();
        /// <summary>
        /// Each key is built from the modifiers and the key in the same way as when a hotkey is
        /// pressed, so a press finds the action stored at registration.
        /// </summary>
        private readonly Dictionary<string, Action> hotKeyActions = new Dictionary<string, Action>();
        private HotKeyProvider hotKeys;
        private int page;
        /// <summary>
        /// This holds the shape being drawn from mouse-down to mouse-up and is null the rest of the
        /// time; start is where that drag began.
        /// </summary>
        private Shape shape;
        private Point start;

        public ScreenCaptureView()
        {
            InitializeComponent();
            // After InitializeComponent, DataContext must already be a ScreenCaptureViewModel, or
            // this cast throws.
            viewModel = (ScreenCaptureViewModel)DataContext;

            // The window covers the whole desktop, so ScreenData maps its units to pixels by the
            // ratio of the virtual screen to this window's width.
            Left = SystemParameters.VirtualScreenLeft;
            Top = SystemParameters.VirtualScreenTop;
            Width = SystemParameters.VirtualScreenWidth;
            Height = SystemParameters.VirtualScreenHeight;
            // The drawing layer spans the whole window, so it can take strokes anywhere on the
            // desktop.
            drawCanvas.Width = Width;
            drawCanvas.Height = Height;
            pages.Add(new Canvas());
            drawCanvas.Children.Add(pages[0]);
        }

        /// <summary>
        /// 窗口标题
        /// </summary>
        public string TitleText
        {
            get { return Title; }
            set { Title = value; }
        }

        /// <summary>
        /// 直播服务器地址，设置时录制的屏幕推送到该地址
        /// </summary>
        public string LiveServerUrl { get; set; }

        /// <summary>
        /// 录制参数，未设置时按选项新建
        /// </summary>
        public ScreenData CurrentScreenData { get; set; }

        /// <summary>
        /// 与主窗口相同的初始录制参数。直播只能用 ffmpeg 推送。
        /// </summary>
        private ScreenData NewScreenData()
        {
            AppSettings settings = new AppSettings();
            // The Microsoft encoder is used only when the setting is "1" and there is no live
            // server address.
            ScreenData data = new ScreenData(settings.IsMicrosoftEncoder == "1" && string.IsNullOrEmpty(LiveServerUrl));
            data.Wiggle = 4.0;
            data.ThickNess = 2.0;
            data.ScreenX = 60;
            data.ScreenY = 60;
            data.Width = 800;
            data.Height = 600;
            data.FixScreenArea();
            data.OutputPath = settings.OutputPath;
            data.MediaName = settings.MediaName;
            data.DrawTypeTool = DrawType.none;
            data.DrawColorTool = DrawColor.red;
            data.Opacity = 1.0;
            return data;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // ScreenData set by the caller before the window loads is kept; otherwise one is built
            // from the settings.
            if (CurrentScreenData == null)
            {
                CurrentScreenData = NewScreenData();
            }
            CurrentScreenData.LiveServerUrl = LiveServerUrl;
            viewModel.ScreenData = CurrentScreenData;
            // This listener is removed again in Window_Closed.
            CurrentScreenData.PropertyChanged += ScreenData_PropertyChanged;

            // Entry 0 stands for "no audio", so device names begin at index 1.
            cboAudio.Items.Add("无");
            foreach (string name in viewModel.AudioNames)
            {
                cboAudio.Items.Add(name);
            }
            // Setting the index raises SelectionChanged, so the view model gets the first device,
            // or null when there is none.
            cboAudio.SelectedIndex = cboAudio.Items.Count > 1 ? 1 : 0;

            chkFullScreen_Click(this, null);
            UpdateDrawing();
            // Hotkeys are registered last, because their actions use CurrentScreenData, which is
            // only ready at this point.
            RegisterHotKeys();
        }

        private void ScreenData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DrawTypeTool")
            {
                UpdateDrawing();
            }
            else
            {
                PlaceToolBar();
            }
        }

        /// <summary>
        /// 选了绘图工具时绘图层接收鼠标，指针时鼠标穿过透明的窗口到下面的程序
        /// </summary>
        private void UpdateDrawing()
        {
            // A null background is not hit-tested by WPF, while this alpha-1 brush is practically
            // invisible yet still catches the mouse.
            drawCanvas.Background = CurrentScreenData.DrawTypeTool == DrawType.none ? null : new SolidColorBrush(Color.FromArgb(1, 255, 255, 255));
        }

        /// <summary>
        /// 工具栏放在红框下面（下面放不下时放在上面），不被录进去
        /// </summary>
        private void PlaceToolBar()
        {
            // Before the first layout pass ActualHeight is 0, so 32 is assumed.
            double barHeight = toolBar.ActualHeight > 0 ? toolBar.ActualHeight : 32;
            double top = CurrentScreenData.ScreenY + CurrentScreenData.ScreenHeight + 4;
            if (CurrentScreenData.IsFullScreen)
            {
                top = Height - barHeight;
            }
            else if (top + barHeight > Height)
            {
                // For example, with ScreenY 60, ScreenHeight 600, a bar height of 32 and a window
                // height of 680, 664 + 32 does not fit, so the bar goes to max(0, 60 − 32 − 4) =
                // 24.
                top = Math.Max(0, CurrentScreenData.ScreenY - barHeight - 4);
            }
            // ScreenX is clamped between 0 and the window width minus the bar's width, so the bar
            // never runs off either side.
            Canvas.SetLeft(toolBar, Math.Max(0, Math.Min(CurrentScreenData.ScreenX, Width - toolBar.ActualWidth)));
            Canvas.SetTop(toolBar, top);
        }

        private void moveThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Drag offsets are cut to whole units and added to the area's position.
            CurrentScreenData.ScreenX += (int)e.HorizontalChange;
            CurrentScreenData.ScreenY += (int)e.VerticalChange;
        }

        private void sizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Each side of the area stays at 64 or more.
            CurrentScreenData.ScreenWidth = Math.Max(64, CurrentScreenData.ScreenWidth + (int)e.HorizontalChange);
            CurrentScreenData.ScreenHeight = Math.Max(64, CurrentScreenData.ScreenHeight + (int)e.VerticalChange);
        }

        private void chkFullScreen_Click(object sender, RoutedEventArgs e)
        {
            // In full-screen mode the frame is hidden. This also runs from Window_Loaded with null
            // arguments, because it reads only CurrentScreenData.
            frame.Visibility = CurrentScreenData.IsFullScreen ? Visibility.Hidden : Visibility.Visible;
            PlaceToolBar();
        }

        private void cboAudio_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 ("无") passes null, meaning no audio.
            viewModel.SelectAudio(cboAudio.SelectedIndex > 0 ? (string)cboAudio.SelectedItem : null);
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            viewModel.Start(this);
        }

        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            viewModel.Pause();
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            // Window_Closing calls viewModel.Stop as well, so this path calls it twice.
            viewModel.Stop();
            Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #region 绘图

        private static Color ColorOf(DrawColor drawColor)
        {
            // Any colour not listed here, red among them, is drawn in red.
            switch (drawColor)
            {
                case DrawColor.yellow: return Colors.Yellow;
                case DrawColor.blue: return Colors.Blue;
                case DrawColor.green: return Colors.Green;
                case DrawColor.barry: return Color.FromRgb(0x99, 0x00, 0x66);
                default: return Colors.Red;
            }
        }

        private void drawCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (CurrentScreenData.DrawTypeTool == DrawType.none)
            {
                return;
            }
            start = e.GetPosition(drawCanvas);
            if (CurrentScreenData.DrawTypeTool == DrawType.line)
            {
                // A line starts with zero length and gets its end point from MouseMove.
                shape = new Line() { X1 = start.X, Y1 = start.Y, X2 = start.X, Y2 = start.Y };
            }
            else
            {
                // Every tool other than line and rect draws an ellipse.
                shape = CurrentScreenData.DrawTypeTool == DrawType.rect ? (Shape)new Rectangle() : new Ellipse();
                Canvas.SetLeft(shape, start.X);
                Canvas.SetTop(shape, start.Y);
            }
            shape.Stroke = new SolidColorBrush(ColorOf(CurrentScreenData.DrawColorTool));
            shape.StrokeThickness = CurrentScreenData.ThickNess;
            shape.Opacity = CurrentScreenData.Opacity;
            // Finished shapes ignore the mouse, so every press goes to drawCanvas.
            shape.IsHitTestVisible = false;
            pages[page].Children.Add(shape);
            // Capturing the mouse keeps MouseMove and MouseUp arriving even when the pointer
            // leaves the canvas.
            drawCanvas.CaptureMouse();
        }

        private void drawCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (shape == null)
            {
                return;
            }
            Point point = e.GetPosition(drawCanvas);
            Line line = shape as Line;
            if (line != null)
            {
                line.X2 = point.X;
                line.Y2 = point.Y;
                return;
            }
            // A drag in any direction gives a positive size, for example from (100,100) to
            // (40,160) gives left 40, top 100, width 60 and height 60.
            Canvas.SetLeft(shape, Math.Min(start.X, point.X));
            Canvas.SetTop(shape, Math.Min(start.Y, point.Y));
            shape.Width = Math.Abs(point.X - start.X);
            shape.Height = Math.Abs(point.Y - start.Y);
        }

        private void drawCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            shape = null;
            drawCanvas.ReleaseMouseCapture();
        }

        /// <summary>
        /// 换到下一页（没有时新建空白页）
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            pages[page].Visibility = Visibility.Collapsed;
            page++;
            // Moving one page past the last creates a new empty page.
            if (page == pages.Count)
            {
                pages.Add(new Canvas());
                drawCanvas.Children.Add(pages[page]);
            }
            pages[page].Visibility = Visibility.Visible;
        }

        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            // The first page has no page before it.
            if (page == 0)
            {
                return;
            }
            pages[page].Visibility = Visibility.Collapsed;
            page--;
            pages[page].Visibility = Visibility.Visible;
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Only the page on screen is cleared.
            pages[page].Children.Clear();
        }

        #endregion

        #region 热键

        /// <summary>
        /// 选项中的热键，如 "Ctrl + Shift + F10"。被其它程序占用的热键不注册。
        /// </summary>
        private void RegisterHotKeys()
        {
            AppSettings settings = new AppSettings();
            hotKeys = new HotKeyProvider();
            hotKeys.HotKeyPressed += (s, e) =>
            {
                Action action;
                // A press with no stored action is ignored.
                if (hotKeyActions.TryGetValue(e.HotKey.ModifierKeys + "+" + e.HotKey.Key, out action))
                {
                    action();
                }
            };
            // Settings left blank or holding an unknown key are skipped by RegisterHotKey.
            RegisterHotKey(settings.StopCaptureKey, () => btnStop_Click(this, null));
            RegisterHotKey(settings.PauseCaptureKey, () => viewModel.Pause());
            RegisterHotKey(settings.StartDrawKey, () =>
            {
                // The start-draw key only switches from the pointer to the line tool and leaves
                // any other chosen tool unchanged.
                if (CurrentScreenData.DrawTypeTool == DrawType.none) CurrentScreenData.DrawTypeTool = DrawType.line;
            });
            RegisterHotKey(settings.StopDrawKey, () => CurrentScreenData.DrawTypeTool = DrawType.none);
            RegisterHotKey(settings.NextVisualHostKey, () => btnNext_Click(this, null));
            RegisterHotKey(settings.PrevVisualHostKey, () => btnPrev_Click(this, null));
        }

        private void RegisterHotKey(string text, Action action)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }
            // For example, "Ctrl + Shift + F10" gives ["Ctrl", "Shift", "F10"]; the last part is
            // the key and the rest are modifiers.
            string[] parts = text.Split('+').Select(p => p.Trim()).ToArray();
            ModifierKeys modifiers = ModifierKeys.None;
            foreach (string part in parts.Take(parts.Length - 1))
            {
                // Modifier names other than Ctrl, Alt and Shift add nothing.
                modifiers |= part == "Ctrl" ? ModifierKeys.Control : part == "Alt" ? ModifierKeys.Alt : part == "Shift" ? ModifierKeys.Shift : ModifierKeys.None;
            }
            Key key;
            // The key name must parse as a Key value other than None.
            if (!Enum.TryParse(parts[parts.Length - 1], out key) || key == Key.None)
            {
                return;
            }
            try
            {
                hotKeys.Register(modifiers, key);
                // The action is stored only after Register returns without throwing, so a
                // combination that fails to register gets no action.
                hotKeyActions[modifiers + "+" + key] = action;
            }
            catch (InvalidOperationException)
            {
            }
        }

        #endregion

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Every way of closing the window, hotkey included, stops the recording here first.
            viewModel.Stop();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (hotKeys != null)
            {
                hotKeys.Dispose();
            }
            if (CurrentScreenData != null)
            {
                CurrentScreenData.PropertyChanged -= ScreenData_PropertyChanged;
            }
            // This brings the main window back, and so expects Application.Current.MainWindow to
            // be set.
            Application.Current.MainWindow.Show();
        }
    }
}
