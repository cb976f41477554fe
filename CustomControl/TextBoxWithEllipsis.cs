/*
 * Keeps the full string in LongText and shows in the box a version that fits its inner width, cut
 * in the middle with "...", with the full string as the tooltip whenever it was cut. Text set from
 * code or typed by the user is copied into LongText, and the shortening is queued on the
 * dispatcher. The showing flag marks the control's own writes to Text, so they are not copied back
 * as new full text. An editable box shows the full text while it has keyboard focus. Losing focus,
 * a size change or a new LongText shortens it again.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Lanvorio.Controls
{
    /// <summary>
    /// 带省略号的文本框：LongText 保存完整的文本，文本框中显示按宽度截短（中间用省略号）的文本。
    /// 给 Text 赋值时，LongText 随之改变；编辑时显示完整的文本。
    /// </summary>
    public class TextBoxWithEllipsis : TextBox
    {
        public static readonly DependencyProperty LongTextProperty = DependencyProperty.Register(
            "LongText", typeof(string), typeof(TextBoxWithEllipsis),
            new FrameworkPropertyMetadata("", (d, e) => ((TextBoxWithEllipsis)d).ShowText()));

        private const string Ellipsis = "...";
        /// <summary>
        /// True only while the control writes Text or LongText itself; OnTextChanged and ShowText
        /// skip their work during that write.
        /// </summary>
        private bool showing;

        public TextBoxWithEllipsis()
        {
            SizeChanged += (s, e) => ShowText();
        }

        /// <summary>
        /// 完整的文本
        /// </summary>
        public string LongText
        {
            get { return (string)GetValue(LongTextProperty); }
            set { SetValue(LongTextProperty, value); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (!showing)
            {
                // Text set from code or typed by the user is the full text; it is shortened once
                // this change is done.
                showing = true;
                LongText = Text;
                showing = false;
                // Queued rather than called, so Text is not replaced again from inside its own
                // change event.
                Dispatcher.BeginInvoke(new Action(ShowText));
            }
            base.OnTextChanged(e);
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (!IsReadOnly) SetShownText(LongText);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            ShowText();
        }

        private void ShowText()
        {
            // An editable focused box keeps the full text so the user edits the whole string.
            if (showing || (IsKeyboardFocused && !IsReadOnly)) return;
            string full = LongText ?? "";
            string shown = Fit(full);
            SetShownText(shown);
            ToolTip = shown == full ? null : full;
        }

        private void SetShownText(string text)
        {
            if (Text == text) return;
            showing = true;
            Text = text;
            showing = false;
        }

        /// <summary>
        /// The text as it fits the box's inner width: the start and the end with an ellipsis
        /// between, so a long path keeps its drive and its file name.
        /// </summary>
        private string Fit(string full)
        {
            double available = ActualWidth - Padding.Left - Padding.Right - BorderThickness.Left - BorderThickness.Right - 6;
            // A width of zero or less, as before the first layout, leaves the text uncut.
            if (available <= 0 || Measure(full) <= available) return full;
            int keep = full.Length;
            while (keep > 0 && Measure(Shorten(full, keep)) > available) keep--;
            return Shorten(full, keep);
        }

        private static string Shorten(string full, int keep)
        {
            // With an odd keep the end gets the extra character: "C:\abc.txt" with keep 5 gives
            // "C:" + "..." + "txt".
            int head = keep / 2;
            return full.Substring(0, head) + Ellipsis + full.Substring(full.Length - (keep - head));
        }

        private double Measure(string text)
        {
            return new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection, new Typeface(FontFamily, FontStyle, FontWeight, FontStretch),
                FontSize, Foreground, VisualTreeHelper.GetDpi(this).PixelsPerDip).WidthIncludingTrailingWhitespace;
        }
    }
}
