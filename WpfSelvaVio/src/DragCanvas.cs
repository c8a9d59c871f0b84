/*
 * Lets the children of a scene canvas be dragged with the mouse, or resized when AllowResizing is
 * set, snapping positions and sizes to StepSize. A left press finds the direct child under the
 * pointer and records its start point and rect. Mouse moves past the system drag distance capture
 * the mouse and apply the offset from that start, and release ends the capture. BckRender
 * separately paints a dot grid into SrcBmp.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// The canvas of one scene tab. Its children (live monitor controls) are moved with the mouse,
    /// snapped to StepSize; with AllowResizing a child is resized from its bottom-right corner.
    /// SrcImage, behind the canvas, shows the snap grid drawn into SrcBmp by BckRender.
    /// </summary>
    public class DragCanvas : Canvas
    {
        /// <summary>
        /// Width of the bottom-right grab zone for resizing, and also the smallest width and height
        /// a resize can give.
        /// </summary>
        private const double RESIZE_MARGIN = 8;
        private static readonly Color GridColor = Color.FromArgb(0x40, 0x80, 0x80, 0x80);

        private UIElement _dragged;
        private Point _dragStart;
        private Rect _startRect;
        private bool _resizing;

        public TabControl TabParent { get; set; }
        public new int TabIndex { get; set; }
        public ScrollViewer ScrollParent { get; set; }
        public Image SrcImage { get; set; }
        public WriteableBitmap SrcBmp { get; set; }
        public bool NeedToClear { get; set; }
        public int StepSize { get; set; } = 4;
        public bool AllowResizing { get; set; }

        public DragCanvas()
        {
            Background = Brushes.Transparent;
        }

        /// <summary>
        /// Place and size of a child on this canvas.
        /// </summary>
        public Rect GetRectElement(UIElement element)
        {
            // Left and Top are NaN on a child never placed, so such a child counts as being at
            // 0,0.
            double left = GetLeft(element), top = GetTop(element);
            return new Rect(double.IsNaN(left) ? 0 : left, double.IsNaN(top) ? 0 : top, element.RenderSize.Width, element.RenderSize.Height);
        }

        /// <summary>
        /// Draws the snap grid (a dot every 10 steps) into SrcBmp, clearing it first when
        /// NeedToClear is set.
        /// </summary>
        public void BckRender()
        {
            if (SrcBmp == null)
                return;
            // Four bytes per pixel, written in B, G, R, A order below.
            int w = SrcBmp.PixelWidth, h = SrcBmp.PixelHeight, stride = w * 4;
            byte[] pixels = new byte[stride * h];
            // Without a clear, the bitmap's pixels are kept and the dots are drawn over them; with
            // a clear, the buffer starts all zero.
            if (!NeedToClear)
                SrcBmp.CopyPixels(pixels, stride, 0);
            // A StepSize of 4 gives a dot every 40 pixels; a StepSize of 0 or less counts as 1.
            int spacing = Math.Max(1, StepSize) * 10;
            for (int y = 0; y < h; y += spacing)
            {
                for (int x = 0; x < w; x += spacing)
                {
                    int i = y * stride + x * 4;
                    pixels[i] = GridColor.B;
                    pixels[i + 1] = GridColor.G;
                    pixels[i + 2] = GridColor.R;
                    pixels[i + 3] = GridColor.A;
                }
            }
            SrcBmp.WritePixels(new Int32Rect(0, 0, w, h), pixels, stride, 0);
            NeedToClear = false;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            _dragged = GetChildAt(e.OriginalSource as DependencyObject);
            if (_dragged == null)
                return;
            _dragStart = e.GetPosition(this);
            _startRect = GetRectElement(_dragged);
            // For a child at 100,100 of 200x50, resizing starts only when X >= 292 and Y >= 142.
            _resizing = AllowResizing && _dragStart.X >= _startRect.Right - RESIZE_MARGIN && _dragStart.Y >= _startRect.Bottom - RESIZE_MARGIN;
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (_dragged == null || e.LeftButton != MouseButtonState.Pressed)
                return;
            Vector delta = e.GetPosition(this) - _dragStart;
            // Until the mouse is captured, moves within the system drag distance are ignored so a
            // click is not taken as a drag; once captured, every move applies.
            if (!IsMouseCaptured && Math.Abs(delta.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(delta.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            CaptureMouse();
            if (_resizing && _dragged is FrameworkElement fe)
            {
                fe.Width = Math.Max(RESIZE_MARGIN, Snap(_startRect.Width + delta.X));
                fe.Height = Math.Max(RESIZE_MARGIN, Snap(_startRect.Height + delta.Y));
            }
            else
            {
                SetLeft(_dragged, Math.Max(0, Snap(_startRect.X + delta.X)));
                SetTop(_dragged, Math.Max(0, Snap(_startRect.Y + delta.Y)));
            }
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            // Only a real drag marks the release handled, so a plain click still reaches the
            // child.
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
                e.Handled = true;
            }
            _dragged = null;
        }

        private double Snap(double value)
        {
            int step = Math.Max(1, StepSize);
            // Math.Round rounds halves to even: with step 4, a value of 10 gives 2.5, which rounds
            // to 2, so the result is 8.
            return Math.Round(value / step) * step;
        }

        private UIElement GetChildAt(DependencyObject source)
        {
            // Climbs from the clicked element up to the canvas's direct child, using the logical
            // tree for elements that are not Visuals; the result is null when the click is outside
            // every child.
            while (source != null && !(source is UIElement el && Children.Contains(el)))
                source = source is Visual ? VisualTreeHelper.GetParent(source) : LogicalTreeHelper.GetParent(source);
            return source as UIElement;
        }
    }
}
