/*
 * Draws the indicators of the live monitors. The LEDs, the lock, the battery bar and the vu-meter
 * bar draw themselves in OnRender whenever one of their AffectsRender properties changes. RfBar
 * draws only when Refresh is called with the shared WriteableBitmap. On each Refresh it reads the
 * latest values from its ProviderBar and keeps the smoothed levels and the held peak in its own
 * fields, so how often Refresh is called sets how fast levels fall. It finds its place through
 * TranslatePoint to RenderRef, clears that area to black, then paints columns and marks with
 * FillRectangle, which clips to the bitmap and writes premultiplied pixel values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// Round LED of the live monitors, filled with LedColor.
    /// </summary>
    public class Led : Control
    {
        /// <summary>
        /// AffectsRender makes any change of LedColor redraw the LED; an LED never set stays black.
        /// </summary>
        public static readonly DependencyProperty LedColorProperty = DependencyProperty.Register("LedColor", typeof(Color), typeof(Led),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.AffectsRender));

        public Color LedColor
        {
            get => (Color)GetValue(LedColorProperty);
            set => SetValue(LedColorProperty, value);
        }

        protected override void OnRender(DrawingContext dc)
        {
            // The radius is half the smaller side so the circle fits the control; a 20x12 LED
            // draws r = 6 centred at (10, 6).
            double r = Math.Min(ActualWidth, ActualHeight) / 2;
            dc.DrawEllipse(new SolidColorBrush(LedColor), new Pen(Brushes.Gray, 1), new Point(ActualWidth / 2, ActualHeight / 2), r, r);
        }
    }

    /// <summary>
    /// LED whose State names its colour ("blue", "black", "green", "red" ...); an unknown name draws black.
    /// </summary>
    public class Led1 : Control
    {
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register("State", typeof(string), typeof(Led1),
            new FrameworkPropertyMetadata("black", FrameworkPropertyMetadataOptions.AffectsRender));

        public string State
        {
            get => (string)GetValue(StateProperty);
            set => SetValue(StateProperty, value);
        }

        protected Brush StateBrush
        {
            get
            {
                try
                {
                    // ColorConverter accepts known colour names and hex forms such as "#FF00FF00";
                    // an unknown name throws FormatException, caught below. A new brush is built
                    // on every render.
                    return new SolidColorBrush((Color)ColorConverter.ConvertFromString(State));
                }
                catch (FormatException)
                {
                    return Brushes.Black;
                }
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            double r = Math.Min(ActualWidth, ActualHeight) / 2;
            dc.DrawEllipse(StateBrush, new Pen(Brushes.Gray, 1), new Point(ActualWidth / 2, ActualHeight / 2), r, r);
        }
    }

    /// <summary>
    /// Square status LED (line, com, on ...), coloured like Led1.
    /// </summary>
    public class Led2 : Led1
    {
        protected override void OnRender(DrawingContext dc)
        {
            // The square form fills the whole control, with the same grey outline as the round
            // one.
            dc.DrawRectangle(StateBrush, new Pen(Brushes.Gray, 1), new Rect(0, 0, ActualWidth, ActualHeight));
        }
    }

    /// <summary>
    /// Padlock shown while the unit is locked (remote control, panel lock); nothing while unlocked.
    /// </summary>
    public class Lock : Control
    {
        public static readonly DependencyProperty IsLockedProperty = DependencyProperty.Register("IsLocked", typeof(bool), typeof(Lock),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public bool IsLocked
        {
            get => (bool)GetValue(IsLockedProperty);
            set => SetValue(IsLockedProperty, value);
        }

        protected override void OnRender(DrawingContext dc)
        {
            // While unlocked nothing is drawn, so the control leaves its area transparent.
            if (!IsLocked)
                return;
            double w = ActualWidth, h = ActualHeight;
            // The shackle is a ring centred at 40% of the height; the body drawn next covers its
            // lower half. For 16x16 the ring is centred at (8, 6.4) with radii 4 and a 2 px pen,
            // and the body spans y 7.2 to 16.
            dc.DrawEllipse(null, new Pen(Brushes.Goldenrod, Math.Max(1, w / 8)), new Point(w / 2, h * 0.4), w / 4, h / 4);
            dc.DrawRectangle(Brushes.Goldenrod, null, new Rect(w * 0.15, h * 0.45, w * 0.7, h * 0.55));
        }
    }

    /// <summary>
    /// Charge of the transmitter battery in percent; drawn red below 26 %, empty while not Valid.
    /// </summary>
    public class BatteryBar : Control
    {
        private const double LOW_PERCENTAGE = 26;

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(BatteryBar),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty ValidProperty = DependencyProperty.Register("Valid", typeof(bool), typeof(BatteryBar),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty ShowPercentageProperty = DependencyProperty.Register("ShowPercentage", typeof(bool), typeof(BatteryBar),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public bool Valid
        {
            get => (bool)GetValue(ValidProperty);
            set => SetValue(ValidProperty, value);
        }

        public bool ShowPercentage
        {
            get => (bool)GetValue(ShowPercentageProperty);
            set => SetValue(ShowPercentageProperty, value);
        }

        protected override void OnRender(DrawingContext dc)
        {
            // tip is the terminal nub on top, a tenth of the height; the outline of the body
            // starts below it.
            double w = ActualWidth, h = ActualHeight, tip = h / 10;
            dc.DrawRectangle(null, new Pen(Brushes.White, 1), new Rect(0, tip, w, h - tip));
            dc.DrawRectangle(Brushes.White, null, new Rect(w / 3, 0, w / 3, tip));
            if (!Valid)
                return;

            // The fill is the inner body height (1 px margin top and bottom) times Value clamped
            // to 0..100. With h = 50: tip 5, inner 43, Value 50 gives fill 21.5, drawn upward from
            // y 49 to 27.5.
            double fill = (h - tip - 2) * Math.Max(0, Math.Min(100, Value)) / 100;
            // The colour test uses the unclamped Value, so 25.9 and any negative value draw red,
            // while 26 draws green.
            dc.DrawRectangle(Value < LOW_PERCENTAGE ? Brushes.Red : Brushes.LimeGreen, null, new Rect(1, h - 1 - fill, Math.Max(0, w - 2), fill));
            if (ShowPercentage)
            {
                // The cast truncates, so 99.9 shows as "99%".
                var text = new FormattedText(((int)Value).ToString(CultureInfo.InvariantCulture) + "%", CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, Brushes.White, 96);
                // The text is centred in the body below the tip.
                dc.DrawText(text, new Point((w - text.Width) / 2, tip + (h - tip - text.Height) / 2));
            }
        }
    }

    /// <summary>
    /// Vu-meter bar: Value and ValuePeak between Minimum and Maximum (a value above Maximum fills the bar).
    /// </summary>
    public class VMeterBar : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(VMeterBar),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty ValuePeakProperty = DependencyProperty.Register("ValuePeak", typeof(double), typeof(VMeterBar),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Minimum and Maximum are plain properties, not dependency properties, so changing them
        /// does not redraw until Value or ValuePeak changes.
        /// </summary>
        public VMeterBar()
        {
            Maximum = 100;
        }

        public double Minimum { get; set; }
        public double Maximum { get; set; }

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public double ValuePeak
        {
            get => (double)GetValue(ValuePeakProperty);
            set => SetValue(ValuePeakProperty, value);
        }

        private double LevelHeight(double value)
        {
            // Maps a value to a pixel height clamped to the bar. With Minimum -60, Maximum 0 and a
            // 100 px bar, -15 gives 0.75 * 100 = 75 px. An empty or inverted range gives 0 instead
            // of dividing by zero.
            return Maximum <= Minimum ? 0 : ActualHeight * Math.Max(0, Math.Min(1, (value - Minimum) / (Maximum - Minimum)));
        }

        protected override void OnRender(DrawingContext dc)
        {
            double level = LevelHeight(Value), peak = LevelHeight(ValuePeak);
            dc.DrawRectangle(Brushes.Black, null, new Rect(0, 0, ActualWidth, ActualHeight));
            dc.DrawRectangle(Brushes.LimeGreen, null, new Rect(0, ActualHeight - level, ActualWidth, level));
            // The peak is a 1 px line just above the peak level, clamped to the top edge when the
            // peak fills the bar.
            dc.DrawRectangle(Brushes.White, null, new Rect(0, Math.Max(0, ActualHeight - peak - 1), ActualWidth, 1));
        }
    }

    /// <summary>
    /// Level bar of the live monitors (RF, AF, deviation, optical power). It draws into the render layer
    /// bitmap shared by the tiles (RenderRef) at its own place, on each Refresh: one column (IsMono, IsDevBar)
    /// or two (left/right value), coloured by BrushesList from the lowest to the highest level or by
    /// MultiColorBarItems, with the squelch mark and the peak of the left value when asked.
    /// </summary>
    public class RfBar : FrameworkElement
    {
        /// <summary>
        /// _left and _right hold the levels shown after smoothing, _peak the held peak, and
        /// _peakHold the refreshes left before the peak may fall. They persist between Refresh
        /// calls.
        /// </summary>
        private double _left;
        private double _right;
        private double _peak;
        private int _peakHold;

        public RfBar()
        {
            IsVertical = true;
            Maximum = 100;
            RmsDecade = 1;
            PeakDecade = 1;
            // Both entries start null; ColorOf treats a null or empty list as unset and falls back
            // to BrushesList.
            MultiColorBarItems = new List<MultiColorBarItem>[2];
        }

        public List<Brush> BrushesList { get; set; }
        public UIElement RenderRef { get; set; }
        public ProviderBar PropertyProxy { get; set; }
        public double Minimum { get; set; }
        public double Maximum { get; set; }
        public double SquelchValue { get; set; }
        public bool ShowSquelchValue { get; set; }
        public bool ShowPeakValue { get; set; }
        /// <summary>
        /// Height of the peak mark, in percent of the bar (a thin line when 0).
        /// </summary>
        public double PeakHeight { get; set; }
        public bool IsMono { get; set; }
        public bool IsDevBar { get; set; }
        public bool IsPwrBar { get; set; }
        public bool IsVertical { get; set; }
        public bool ShowRange { get; set; }
        public double RangeMin { get; set; }
        public double RangeMax { get; set; }
        /// <summary>
        /// Bar colours of the left [0] and right [1] column by level (MultiColorBarItem.Value is the level
        /// from which its colour applies); used instead of BrushesList when set.
        /// </summary>
        public List<MultiColorBarItem>[] MultiColorBarItems { get; private set; }
        /// <summary>
        /// When enabled the shown value falls by 1/RmsDecade of the distance per refresh, and the peak is held
        /// PeakSustain refreshes and then falls by 1/PeakDecade.
        /// </summary>
        public bool RCEnabled { get; set; }
        public int RmsDecade { get; set; }
        public int PeakDecade { get; set; }
        public int PeakSustain { get; set; }

        public void Refresh(WriteableBitmap context)
        {
            // A skipped refresh leaves the smoothing state untouched and the previous pixels in
            // the bitmap.
            if (context == null || RenderRef == null || PropertyProxy == null || !IsVisible)
                return;

            // Smooth lets levels rise at once and fall gradually when RCEnabled.
            _left = Smooth(_left, PropertyProxy.LeftBarValue);
            _right = Smooth(_right, PropertyProxy.RightBarValue);
            // A deviation bar takes its peak from LeftPeakBarValue; other bars track the left
            // value itself.
            double peak = IsDevBar ? PropertyProxy.LeftPeakBarValue : PropertyProxy.LeftBarValue;
            // A new higher peak, or RC disabled, sets the peak and restarts the hold. With
            // PeakSustain 3 and PeakDecade 4, a peak of 80 followed by values of 40 stays at 80
            // for 3 refreshes, then falls to 70, then 62.5.
            if (peak >= _peak || !RCEnabled)
            {
                _peak = peak;
                _peakHold = PeakSustain;
            }
            else if (_peakHold > 0)
                _peakHold--;
            else
                _peak -= (_peak - peak) / Math.Max(1, PeakDecade);

            // The bar's top-left corner in RenderRef's coordinates is used, truncated, directly as
            // pixel coordinates in the bitmap.
            Point origin = TranslatePoint(new Point(0, 0), RenderRef);
            int x = (int)origin.X, y = (int)origin.Y, w = (int)ActualWidth, h = (int)ActualHeight;
            // Clearing first removes the previous frame's levels, which would otherwise remain
            // when a level drops.
            context.FillRectangle(x, y, x + w, y + h, Colors.Black);

            if (IsMono || IsDevBar)
                DrawColumn(context, x, y, w, h, _left, 0);
            else
            {
                // The two columns leave a 2 px gap. For w = 21 the left column covers x..x+9 and
                // the right x+11..x+21, the odd pixel going to the right.
                DrawColumn(context, x, y, w / 2 - 1, h, _left, 0);
                DrawColumn(context, x + w / 2 + 1, y, w - w / 2 - 1, h, _right, 1);
            }

            if (ShowPeakValue)
                DrawMark(context, x, y, w, h, _peak, Math.Max(1, (int)(h * PeakHeight / 1000)), Colors.White);
            if (ShowSquelchValue)
                DrawMark(context, x, y, w, h, SquelchValue, 1, Colors.Orange);
            // Range marks are drawn only for a non-empty range.
            if (ShowRange && RangeMax > RangeMin)
            {
                DrawMark(context, x, y, w, h, RangeMin, 1, Colors.Gray);
                DrawMark(context, x, y, w, h, RangeMax, 1, Colors.Gray);
            }
        }

        private double Smooth(double shown, double value)
        {
            if (!RCEnabled || value >= shown)
                return value;
            // The shown value closes 1/RmsDecade of the gap per refresh: shown 80, value 40 and
            // RmsDecade 4 give 70. Math.Max keeps a zero or negative setting from dividing by zero
            // or below 1.
            return shown - (shown - value) / Math.Max(1, RmsDecade);
        }

        private double Fraction(double value)
        {
            // An empty or inverted range yields 0, so nothing fills instead of dividing by zero.
            if (Maximum <= Minimum)
                return 0;
            return Math.Max(0, Math.Min(1, (value - Minimum) / (Maximum - Minimum)));
        }

        private Color ColorOf(double value, int column)
        {
            List<MultiColorBarItem> items = MultiColorBarItems[column];
            if (items != null && items.Count > 0)
            {
                // Starting from the first item's colour, each item whose Value is reached, or that
                // has FillAllBar, overrides the colour, so the last matching item in list order
                // wins.
                Color color = items[0].Color;
                foreach (MultiColorBarItem item in items)
                    if (value >= item.Value || item.FillAllBar)
                        color = item.Color;
                return color;
            }
            if (BrushesList == null || BrushesList.Count == 0)
                return Colors.LimeGreen;
            // The fraction picks an evenly spaced brush: with 4 brushes, 0.6 gives index 2, and
            // 1.0 would give 4, so it is clamped to 3. A brush that is not a SolidColorBrush falls
            // back to LimeGreen.
            int index = Math.Min(BrushesList.Count - 1, (int)(Fraction(value) * BrushesList.Count));
            var brush = BrushesList[index] as SolidColorBrush;
            return brush != null ? brush.Color : Colors.LimeGreen;
        }

        private void DrawColumn(WriteableBitmap context, int x, int y, int w, int h, double value, int column)
        {
            Color color = ColorOf(value, column);
            if (IsVertical)
            {
                // Vertical columns fill upward from the bottom edge; horizontal ones fill
                // rightward from the left.
                int fill = (int)(h * Fraction(value));
                context.FillRectangle(x, y + h - fill, x + w, y + h, color);
            }
            else
            {
                int fill = (int)(w * Fraction(value));
                context.FillRectangle(x, y, x + fill, y + h, color);
            }
        }

        private void DrawMark(WriteableBitmap context, int x, int y, int w, int h, double value, int thickness, Color color)
        {
            if (IsVertical)
            {
                // The mark's lower edge sits at the level and its thickness extends upward;
                // horizontal marks extend rightward from the level.
                int at = y + h - (int)(h * Fraction(value));
                context.FillRectangle(x, at - thickness, x + w, at, color);
            }
            else
            {
                int at = x + (int)(w * Fraction(value));
                context.FillRectangle(at, y, at + thickness, y + h, color);
            }
        }
    }

    /// <summary>
    /// Drawing on the tiles' shared render layer.
    /// </summary>
    public static class WriteableBitmapExtensions
    {
        /// <summary>
        /// Fills the rectangle between the corners (x1, y1) and (x2, y2) (x2, y2 excluded), clipped to the bitmap;
        /// the colour replaces the pixels (a transparent colour clears them).
        /// </summary>
        public static void FillRectangle(this WriteableBitmap bitmap, int x1, int y1, int x2, int y2, Color color)
        {
            // Clipping to the bitmap lets callers pass rectangles partly or wholly outside it;
            // nothing is written when the clipped area is empty.
            x1 = Math.Max(0, x1);
            y1 = Math.Max(0, y1);
            x2 = Math.Min(bitmap.PixelWidth, x2);
            y2 = Math.Min(bitmap.PixelHeight, y2);
            if (x2 <= x1 || y2 <= y1)
                return;

            int a = color.A;
            // Channels are premultiplied by alpha. A=128, R=255, G=0, B=0 gives R 128, so the
            // pixel is 0x80800000.
            int pixel = (a << 24) | ((color.R * a / 255) << 16) | ((color.G * a / 255) << 8) | (color.B * a / 255);
            int width = x2 - x1;
            var pixels = new int[width * (y2 - y1)];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = pixel;
            // The buffer covers only the clipped rectangle, one 4-byte int per pixel, hence a
            // stride of width * 4 bytes.
            bitmap.WritePixels(new Int32Rect(x1, y1, width, y2 - y1), pixels, width * 4, 0);
        }
    }
}

namespace Wpf_SelvaVio.Plugin
{
    /// <summary>
    /// Values an RfBar shows: the live monitor writes them on each status, the bar reads them on its next Refresh.
    /// </summary>
    public class ProviderBar
    {
        /// <summary>
        /// Only the most recent values written before a Refresh are drawn; intermediate writes are
        /// never seen by the bar.
        /// </summary>
        public double LeftBarValue { get; set; }
        public double RightBarValue { get; set; }
        public double LeftPeakBarValue { get; set; }
    }
}
