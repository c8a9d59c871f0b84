/*
 * Draws a round LED filled from a palette of brushes, with an optional image centred on top. When
 * it is not blinking, BrushIndex picks the palette entry; when it is blinking, a
 * System.Timers.Timer steps through StatesBlink, whose entries are palette indices, and posts a
 * redraw to the UI dispatcher on each tick. An index out of range or a null brush draws no circle,
 * and errors in rendering or in the timer calls are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Timers;

namespace Wpf_SelvaVio.MRK9x0
{
    class BlinkLed : ContentControl
    {

        /// <summary>
        /// Palette used by both modes; a null entry draws no LED circle.
        /// </summary>
        private List<Brush> _StateBrush;
        public List<Brush> StateBrush
        {
            get
            {
                return _StateBrush;
            }
            set
            {
                _StateBrush = value;
            }
        }


        private int _BrushIndex;
        public int BrushIndex
        {
            get
            {
                return _BrushIndex;
            }
            set
            {
                // Redraws only when the index actually changes.
                if (_BrushIndex != value)
                {
                    _BrushIndex = value;
                    InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// Blink sequence of palette indices and the current position in it; the position is
        /// advanced on the timer thread and read in OnRender.
        /// </summary>
        private List<int> _StatesBlink;
        private int _StatesBlinkIndex;
        private bool _Blink;


        /// <summary>
        /// Milliseconds, as used by the timer Interval; the default is 500.
        /// </summary>
        private double _BlinkRate = 500;
        private readonly Pen m_BPen;
        public ImageSource Image
        {
            get
            {
                return _Image;
            }
            set
            {
                _Image = value;
                InvalidateVisual();
            }
        }
        public Thickness ImageMargin
        {
            get
            {
                return _ImageMargin;
            }
            set
            {
                _ImageMargin = value;
                InvalidateVisual();
            }
        }

        public Thickness LedMargin
        {
            get
            {
                return _LedMargin;
            }
            set
            {
                _LedMargin = value;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Both branches stop the timer. True also copies BlinkRate into Interval and starts the
        /// timer again, so a BlinkRate change applies only at the next true.
        /// </summary>
        public bool Blink
        {
            get
            {
                return _Blink;
            }
            set
            {
                try
                {
                    if (_timerblink != null)
                    {
                        if (value)
                        {
                            _timerblink.Stop();
                            _timerblink.Interval = _BlinkRate;
                            _timerblink.Start();
                        }
                        else
                        {
                            _timerblink.Stop();
                        }
                    }
                }
                catch (Exception e){
                    Log.WriteStringToLog(e);
                }
                 // Stored even if a timer call threw, since the exception is only logged.
                 _Blink = value;
            }
        }
        public System.Double BlinkRate
        {
            get
            {
                return _BlinkRate;
            }
            set
            {
                _BlinkRate = value;
            }
        }

        public List<int> StatesBlink
        {
            get { return _StatesBlink; }
            set { _StatesBlink = value; }
        }

        private Timer _timerblink;
        private System.Windows.Media.ImageSource _Image;
        private Thickness _ImageMargin;
        private Thickness _LedMargin;

        static BlinkLed()
        {
        }

        public BlinkLed()
            : base()
        {
            _StateBrush = new List<Brush>();
            _StatesBlink = new List<int>();

            m_BPen = new Pen(Brushes.Gray, 0);


            // Not started here; it runs only once Blink is set true. Elapsed fires on a
            // thread-pool thread, not the UI thread.
            _timerblink = new Timer();
            _timerblink.Elapsed += OnBlinkTimerElapsed;
        }

        #region override

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // Draw the inner Ellipse based on the properties now set on the class
            double radius = ActualWidth - _LedMargin.Left - _LedMargin.Right;
            if (radius > ActualHeight)
                radius = ActualHeight - _LedMargin.Top - _LedMargin.Bottom;
            try
            {
                if (_Blink)
                {
                    // All three checks must pass or no circle is drawn; a negative entry is not
                    // filtered, so it throws and the catch logs it.
                    if(_StatesBlinkIndex < _StatesBlink.Count)
                        if (_StatesBlink[_StatesBlinkIndex]<_StateBrush.Count )
                            if( _StateBrush[_StatesBlink[_StatesBlinkIndex]] !=null)
                                drawingContext.DrawEllipse(_StateBrush[_StatesBlink[_StatesBlinkIndex]], m_BPen, new Point(ActualWidth / 2, ActualHeight / 2), radius / 2 , radius / 2);
                }
                else
                {
                    if (_BrushIndex<_StateBrush.Count )
                        if (_StateBrush[_BrushIndex] != null)
                            drawingContext.DrawEllipse(_StateBrush[_BrushIndex], m_BPen, new Point(ActualWidth / 2, ActualHeight / 2), radius / 2, radius / 2);
                }

                if (_Image != null)
                {
                    // The image side is the smaller of usable width and height, and each margin
                    // pair is dropped if it exceeds the size; the square is centred, so margins
                    // only shrink it. Example: 40×30 with margins of 5 gives min(30, 20) = 20 at
                    // (10, 5).
                    double MarginLeft = _ImageMargin.Left;
                    double MarginRight = _ImageMargin.Right;
                    double MarginImage = 0;

                    if (ActualWidth - MarginLeft - MarginRight < 0)
                        MarginLeft = MarginRight = 0;
                    MarginImage= ActualWidth - MarginLeft - MarginRight;

                    double MarginTop = _ImageMargin.Top;
                    double MarginBottom = _ImageMargin.Bottom;

                    if (ActualHeight - MarginTop - MarginBottom < 0)
                        MarginTop = MarginBottom = 0;

                    if (MarginImage > ActualHeight - MarginTop - MarginBottom)
                        MarginImage = ActualHeight - MarginTop - MarginBottom;

                    drawingContext.DrawImage(_Image, new Rect((ActualWidth - MarginImage) / 2, (ActualHeight - MarginImage) / 2, MarginImage, MarginImage));
                }
            }
            catch (Exception e)
            {
                Log.WriteStringToLog(e);
            }
        }
        #endregion

        #region handlers

        private void OnBlinkTimerElapsed(object sender, ElapsedEventArgs e)
        {

            // Wraps to 0 at the end; an empty list keeps the index at 0, which OnRender's bounds
            // check treats as nothing to draw.
            _StatesBlinkIndex++;
            if(_StatesBlinkIndex >= _StatesBlink.Count)
                _StatesBlinkIndex = 0;
            // Rendering must happen on the UI thread, so the invalidation is posted to the
            // dispatcher instead of being called here.
            Dispatcher.BeginInvoke(new Action(InvalidateVisual));
         }
        #endregion
    }

}
