/*
 * Draws a round indicator light that fills the smaller side of the control, with an optional
 * square image centred on top. In steady mode the fill is the StateBrush entry at BrushIndex. In
 * blink mode a timer steps through StatesBlink, whose entries are themselves indexes into
 * StateBrush, and redraws on each tick. The tick arrives off the UI thread, so the step and the
 * redraw are posted to the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Colors = System.Windows.Media.Colors;

namespace Wpf_SelvaVio.MFLC
{
	#region Class: BlinkLed

	internal class BlinkLed : ContentControl
	{
		#region Declaration

		#region Private

		private List<Brush> _StateBrush;
		private int _BrushIndex;
		/// <summary>
		/// Each entry is an index into _StateBrush, giving the brush for that blink step.
		/// </summary>
		private List<int> _StatesBlink;
		private int _StatesBlinkIndex;
		private bool _Blink;
		private ImageSource _Image;
		private Thickness _ImageMargin;
		private readonly System.Windows.Media.Pen  m_BPen = new System.Windows.Media.Pen(Brushes.Gray, 0);
		/// <summary>
		/// The timer only runs once Blink is set to true.
		/// </summary>
		private Timer _timerblink;
		#endregion

		#region Static Member
		#endregion

		#endregion

		#region Constructor

		static BlinkLed()
		{
		}

		public BlinkLed()
		{
			_StateBrush = new List<Brush>();
			_StatesBlink = new List<int>();
			_timerblink = new System.Timers.Timer();
			_timerblink.Elapsed += new ElapsedEventHandler(this.OnBlinkTimerElapsed);
        }

		#endregion

		#region Method

		protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);

			// The radius is half the smaller side. For example, a 40x30 control gets radius 15,
			// centred at (20,15).
			double iMin = ActualWidth;
			if (iMin > ActualHeight) iMin = ActualHeight;

			try
			{
                if (_Blink == true)
                {
                    // Both index levels and the brush are checked first. A step that points past
                    // the brush list, or at a null brush, draws no circle instead of throwing.
                    if (_StatesBlinkIndex < _StatesBlink.Count && _StatesBlink[_StatesBlinkIndex] < _StateBrush.Count && _StateBrush[_StatesBlink[_StatesBlinkIndex]] != null)
                        drawingContext.DrawEllipse(_StateBrush[_StatesBlink[_StatesBlinkIndex]], m_BPen, new System.Windows.Point(ActualWidth / 2.0, ActualHeight / 2.0), iMin / 2.0, iMin / 2.0);
                }
                else
                {
                    if (_BrushIndex < _StateBrush.Count && _StateBrush[_BrushIndex] != null)
                        drawingContext.DrawEllipse(_StateBrush[_BrushIndex], m_BPen, new System.Windows.Point(ActualWidth / 2.0, ActualHeight / 2.0), iMin / 2.0, iMin / 2.0);
                }

				if (_Image == null) return;

				// Left and Right trim the width, and both are dropped if they exceed it. The image
				// side is the smaller of the trimmed width and the trimmed height. For example,
				// width 40 with 5/5 margins gives 30, and height 20 caps it at 20, drawn at
				// (10,0).
				double iMarginWidth = _ImageMargin.Left;
				double iMarginHeight = _ImageMargin.Right;
				double iImageWidthHeight = 0;
				if (ActualWidth - iMarginWidth - iMarginHeight < 0)
				{
					iMarginWidth = iMarginHeight = 0;
				}
				iImageWidthHeight = ActualWidth - iMarginWidth - iMarginHeight;

				double iMarginTop = ImageMargin.Top;
				double iMarginBottom = _ImageMargin.Bottom;
				if (ActualHeight - iMarginTop - iMarginBottom < 0)
				{
					iMarginTop = iMarginBottom = 0;
				}
				if (iImageWidthHeight > ActualHeight - iMarginTop - iMarginBottom)
				{
					iImageWidthHeight = ActualHeight - iMarginTop - iMarginBottom;
				}

				drawingContext.DrawImage(_Image, new Rect((ActualWidth - iImageWidthHeight) / 2.0, (ActualHeight - iImageWidthHeight) / 2.0,
												iImageWidthHeight, iImageWidthHeight));
			}
			catch(Exception Excp)
			{
				Log.WriteStringToLog(Excp);
			}
		}

		void OnBlinkTimerElapsed(object sender, ElapsedEventArgs e)
		{
			// Elapsed runs on a pool thread, so the index change and InvalidateVisual are
			// marshalled to the UI thread.
			Dispatcher.BeginInvoke(new Action(() =>
			{
			_StatesBlinkIndex += 1;
			// Wraps back to the first step. With an empty sequence the index stays 0 and nothing
			// is drawn.
			if(_StatesBlinkIndex >= _StatesBlink.Count)
			{
				_StatesBlinkIndex = 0;
			}
			InvalidateVisual();
			}));
		}

		/// <summary>
		/// The default interval in milliseconds, read only when Blink is set to true.
		/// </summary>
		double _BlinkRate = 500;

		#endregion

		#region Properties

		public ImageSource Image
		{
			get { 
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

        public Boolean Blink
        {
            get { return _Blink; }
            set
            {
                try
                {
                    if (_timerblink != null)
                    {
                        if(value)
                        {
                            // Stopping first lets a repeated Blink=true restart the cycle with the
                            // current rate.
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
                catch (Exception Excp) { Log.WriteStringToLog(Excp); }
                _Blink = value;
            }
        }

		/// <summary>
		/// A new rate takes effect only the next time Blink is set to true.
		/// </summary>
		public double BlinkRate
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
			get
			{
				return _StatesBlink;
			}
			set
			{
				// Replacing the list does not reset the index. An out-of-range index is skipped in
				// OnRender and wraps to 0 on the next tick.
				_StatesBlink = value;
			}
		}

		public int BrushIndex
		{
			get
			{
				return _BrushIndex;
			}
			set
			{
				// Redraws only on an actual change.
				if (_BrushIndex != value)
				{
					_BrushIndex = value;
					InvalidateVisual();
				}
			}
		}

		public List<Brush> StateBrush
		{
			get
			{
				return _StateBrush;
			}
			set
			{
				// No redraw is triggered here; the new brushes appear on the next invalidation.
				_StateBrush = value;
			}
		}
		#endregion
	}
	#endregion
}
