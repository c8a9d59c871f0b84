/*
 * A WPF content control that stacks several RangeControl children on one Canvas, each placed at
 * the top-left corner and sized to fill the whole control, so the ranges overlay one another.
 * AddRange checks a new range against this control's Minimum and Maximum and accepts ranges only
 * in ascending order. It then creates a child whose scale is the frequency bounds given to the
 * constructor. A child's value changes pass through Ctrl_ValueChangedEvent, which clamps both
 * values into Minimum..Maximum and raises ValueChangedEvent only when nothing needed clamping.
 * OnRender and OnRenderSizeChanged keep every child matched to the control's current size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Wpf_SelvaVio.MRK920.ScanControl
{
    internal class MultiRange : System.Windows.Controls.ContentControl
    {
        #region Data Declarations
        /// <summary>
        /// Multiple Range Controls
        /// </summary>
        private List<RangeControl> _RangeList;
        #endregion

        #region Events
        /// <summary>
        /// Value changed event handler
        /// </summary>
        public event EventHandler ValueChangedEvent = null;
        #endregion

        #region data member declaration
        private readonly Brush m_OvrBrush = Brushes.White;
        private readonly Brush m_OvrActiveBrush = Brushes.Red;

        private readonly Pen m_BPen = new Pen(Brushes.Gray, 1);

        private readonly Pen m_BPenWhite = new Pen(Brushes.White, 1);
        /// <summary>
        /// Pointer position in canvas coordinates, recorded when the left button is pressed or
        /// released.
        /// </summary>
        private Point _PtPrev;
        private Canvas _CanvasContent = null;
        #endregion

        #region Properties
        /// <summary>
        /// Get or Set Minimum value
        /// </summary>
        public double Minimum
        {
            set { _Minimum = value; }
            get { return _Minimum; }
        }

        public double Maximum
        {
            set { _Maximum = value; }
            get { return _Maximum; }
        }
        #endregion

        /// <summary>
        /// These bounds, not the frequency bounds, are what AddRange validates against and what
        /// child values are clamped to.
        /// </summary>
        private double _Minimum = 0;
        private double _Maximum = 100;

        private List<Brush> _Brushes = null;
        public List<Brush> BrushesList
        {
            set { _Brushes = value; }
            get { return _Brushes; }
        }
        #region Constructor
        static MultiRange()
        {
        }
        /// <summary>
        /// Frequency bounds handed to every child as its own Minimum and Maximum scale.
        /// </summary>
        private int _minFreqHz = 0;
        private int _maxFreqHz = 0;

        public MultiRange(int minFreqHz, int maxFreqHz)
        {
            _Brushes = new List<Brush>();
            _RangeList = new List<RangeControl>();
            // A Canvas is used as content so each child can be pinned at 0,0 and overlap the
            // others.
            _CanvasContent = new Canvas();
            this.Content = _CanvasContent;
            _PtPrev = new Point(0, 0);
            _minFreqHz = minFreqHz;
            _maxFreqHz = maxFreqHz;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Called off the UI thread, it re-runs itself synchronously through the Dispatcher and
        /// returns true whatever the inner call returned. On the UI thread it returns false for an
        /// empty or reversed range, a range outside Minimum..Maximum, an out-of-order range or an
        /// exception.
        /// </summary>
        public bool AddRange(double Minimum, double Maximum, double Step)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(() => AddRange(Minimum, Maximum, Step)));
                return true;
            }
            try
            {
                if (Maximum <= Minimum)
                    return false;

                if (Maximum > _Maximum)
                    return false;

                if (Minimum < _Minimum)
                    return false;

                // Only the most recently added range is compared. With 10..30 already added,
                // 25..40 is rejected because 30 > 25, while 30..40 is accepted because touching
                // ends are allowed.
                if (_RangeList.Count > 0)
                    if (_RangeList[_RangeList.Count - 1].Maximum > Minimum)
                        return false;

                RangeControl _Ctrl = new RangeControl();
                _Ctrl.Minimum = _minFreqHz;
                _Ctrl.LowerValue = Minimum;
                _Ctrl.Maximum = _maxFreqHz;
                _Ctrl.UpperValue = Maximum;
                _Ctrl.Step = Step;
                _Ctrl.ValueChangedEvent += new EventHandler(Ctrl_ValueChangedEvent);
                _RangeList.Add(_Ctrl);
                _CanvasContent.Children.Add(_Ctrl);
                Canvas.SetTop(_Ctrl, 0); Canvas.SetLeft(_Ctrl, 0);
                // ActualHeight and ActualWidth may still be zero before the first layout pass;
                // OnRenderSizeChanged and OnRender correct the size later.
                _Ctrl.Height = ActualHeight; _Ctrl.Width = ActualWidth;
            }
            catch(Exception excp)
            {
                Log.WriteStringToLog(excp); return false;
            }

            return true;
        }

        /// <summary>
        /// Each out-of-range value is written back to the nearest bound. For example, with Minimum
        /// 0 and Maximum 100, an UpperValue of 120 becomes 100 and the outer event is not raised
        /// from this call.
        /// </summary>
        private void Ctrl_ValueChangedEvent(object sender, EventArgs e)
        {
            try
            {
                bool _Ret = true;

                if (((RangeControl)sender).LowerValue < _Minimum)
                {
                    _Ret = false;

                    ((RangeControl)sender).LowerValue = _Minimum;
                }
                if (((RangeControl)sender).LowerValue > _Maximum)
                {
                    _Ret = false;
                    ((RangeControl)sender).LowerValue = _Maximum;
                }

                if (((RangeControl)sender).UpperValue < _Minimum)
                {
                    _Ret = false;
                    ((RangeControl)sender).UpperValue = _Minimum;
                }

                if (((RangeControl)sender).UpperValue > _Maximum)
                {
                    _Ret = false;
                    ((RangeControl)sender).UpperValue = _Maximum;
                }

                // ValueChangedEvent fires only when none of the four checks above changed a value.
                if (_Ret)
                {
                    if (ValueChangedEvent != null)
                        ValueChangedEvent(this, System.EventArgs.Empty);
                }
            }
            catch (Exception excp)
            {
                Log.WriteStringToLog(excp);
            }
        }

        /// <summary>
        /// Returns null for any index at or beyond the count. A negative index throws inside the
        /// try, is logged, and also yields null.
        /// </summary>
        public RangeControl GetRange(int Index)
        {
            try
            {
                if (Index < _RangeList.Count())
                    return _RangeList[Index];
            }
            catch (Exception excp)
            {
                Log.WriteStringToLog(excp);
                return null;
            }

            return null;
        }

        public bool RemoveRange(int index)
        {
            return false;
        }
        #endregion

        #region Override Definitions
        protected override void OnMouseMove(MouseEventArgs e)
        {
            try
            {
                base.OnMouseMove(e);
            }
            catch (Exception excp)
            {
                Log.WriteStringToLog(excp);
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            try
            {
                base.OnMouseMove(e);
                // Records where the press happened, relative to the canvas.
                _PtPrev = e.GetPosition(_CanvasContent);
               
            }
            catch (Exception excp)
            {
                Log.WriteStringToLog(excp);
            }

        }
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            try
            {
                base.OnMouseMove(e);
                _PtPrev = e.GetPosition(_CanvasContent);
            }
            catch (Exception excp)
            {
                Log.WriteStringToLog(excp);
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            try
            {
                for (int i = 0; i < _RangeList.Count; i++)
                {
                    // Children are resized before base rendering so each always covers the full
                    // area. The rectangle drawn afterwards is this element's own drawing, which
                    // WPF renders beneath its child content.
                    _RangeList[i].Height = ActualHeight; _RangeList[i].Width = ActualWidth;
                    Canvas.SetLeft(_RangeList[i], 0);
                }
                base.OnRender(drawingContext);

                // Fills the whole control with gray and outlines it with the one-pixel gray pen.
                drawingContext.DrawRectangle(Brushes.Gray, m_BPen,
                        new Rect(0, 0, this.ActualWidth, this.ActualHeight));
            }
            catch (Exception excp)
            {
                Log.WriteStringToLog(excp);
            }
        }

        /// <param name="sizeInfo"></param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Keeps every child matched to the new size as soon as the control is resized, without
            // waiting for a render pass.
            for (int i = 0; i < _RangeList.Count; i++)
            {
                _RangeList[i].Height = ActualHeight;
                _RangeList[i].Width = ActualWidth;
                Canvas.SetLeft(_RangeList[i], 0);
            }
        }


        #endregion

    }
}
