/*
 * Hosts one element in Container and takes over that element's size, so the wrapper holds the size
 * and the element stretches to fill it. Dragging a resize thumb proposes a new size, which is
 * clamped to MinWidth/MinHeight and applied only if the hosted content accepts it through
 * SizeProposed. When the hosted element changes its own size, el_SizeChanged copies that size onto
 * the wrapper and puts the element back to automatic sizing. During a drag the cursor switches to
 * a diagonal arrow, and the start handler saves the previous cursor for the completion handler to
 * restore.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// Logica di interazione per ResizableWrapper.xaml
    /// </summary>
    public partial class ResizableWrapper : UserControl, IMonitorInterface
    {
        public double DefaultWidth { get; set; }
        public double DefaultHeight { get; set; }

        public int StepWidth { get; set; }
        public int StepHeight { get; set; }

        /// <summary>
        /// Holds the cursor in effect before a drag; only meaningful between DragStarted and
        /// DragCompleted.
        /// </summary>
        private Cursor _cursor;
        public ResizableWrapper()
        {
            InitializeComponent();
        }

        public object Content
        {
            get => Container.Content;
            set
            {
                try
                {
                    var contaninterface = value as FrameworkElement;
                    if (contaninterface != null)
                    {
                        // The wrapper inherits the element's explicit size and limits, e.g. an
                        // element 300 wide makes the wrapper 300 wide.
                        Width = contaninterface.Width;
                        Height = contaninterface.Height;
                        MaxWidth = contaninterface.MaxWidth;
                        MaxHeight = contaninterface.MaxHeight;

                        // NaN switches the element to automatic sizing so it fills the wrapper
                        // instead of keeping its fixed size.
                        contaninterface.Width = double.NaN;
                        contaninterface.Height = double.NaN;
                        contaninterface.SizeChanged += el_SizeChanged;
                    }
                    else
                    {
                        // A value that is not a FrameworkElement, such as null, hands the
                        // wrapper's current size and limits back to the previous element and stops
                        // listening to it.
                        var oldobj = Container.Content as FrameworkElement;
                        if (oldobj != null)
                        {
                            oldobj.SizeChanged -= el_SizeChanged;
                            oldobj.Width = Width;
                            oldobj.Height = Height;
                            oldobj.MaxWidth = MaxWidth;
                            oldobj.MaxHeight = MaxHeight;
                        }
                    }
                }
                catch (System.Exception ex)
                {

                    Log.WriteStringToLog(ex, "Content");
                }

                // Runs even when the block above logged an exception, so the new content is always
                // shown.
                Container.Content = value;

            }
        }
        private void OnResizeThumbDragStarted(object sender, DragStartedEventArgs e)
        {
            _cursor = Cursor;
            Cursor = Cursors.SizeNWSE;
        }

        private void OnResizeThumbDragCompleted(object sender, DragCompletedEventArgs e)
        {
            Cursor = _cursor;
        }

        private void OnResizeThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            var height = Height + e.VerticalChange;
            var width = Width + e.HorizontalChange;
            // Example: Width 200, HorizontalChange -150, MinWidth 80 gives 50, which is raised to
            // 80.
            width = width > MinWidth ? width : MinWidth;
            height = height > MinHeight ? height : MinHeight;

            // The content can veto the size; if it refuses, the wrapper keeps its current size.
            if (Container.Content != null && ((IChannelInterface)Container.Content).SizeProposed(width, height))
            {
                Width = width;
                Height = height;
            }
        }

        private void el_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                if (e.NewSize.Height != double.NaN)
                {
                    // Only a real difference is copied, and the element is returned to automatic
                    // sizing so the wrapper keeps control of the height.
                    if (Height - e.NewSize.Height != 0)
                    {
                        Height = e.NewSize.Height;
                        var elem = Container.Content as FrameworkElement;
                        if (elem != null)
                            elem.Height = double.NaN;
                    }
                }
            }
            if (e.WidthChanged)
            {
                if (e.NewSize.Width != double.NaN)
                {
                    if (Width - e.NewSize.Width != 0)
                    {
                        Width = e.NewSize.Width;
                        var elem = Container.Content as FrameworkElement;
                        if (elem != null)
                            elem.Width = double.NaN;
                    }
                }
            }
        }
    }
}
