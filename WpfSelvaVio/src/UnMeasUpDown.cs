/*
 * A numeric up/down user control: Value is edited through a text box, two arrow buttons that
 * repeat while held, and the mouse wheel. Increment and Decrement move Value by Step within
 * Minimum and Maximum. When Ranges is filled, they jump between ranges, and every accepted value
 * makes FindCorrectRange copy the matching range's bounds and step into the control. The text box
 * is bound to Value through DecimationConverter. It shows mapped text from TextValueAssociation,
 * or the value divided by Divisor with NumDec decimals, and parses typed text back, marking
 * invalid input with a red border. ValueChanged is raised for each change, except during a hold,
 * where one notification follows the release.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Media.Animation;
using System.Windows.Markup;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media.Effects;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// Interaction logic for UnMeasUpDown.xaml
    /// </summary>
    public partial class UnMeasUpDown : UserControl
    {
        #region private variables or fields

#pragma warning disable IDE1006 // Naming Styles
        /// <summary>
        /// Written by the property callbacks below; being static, they hold whatever was last
        /// assigned on any instance.
        /// </summary>
        private static double _minValue = double.MinValue;
        private static double _maxValue = double.MaxValue;
#pragma warning restore IDE1006 // Naming Styles
        private static double _stepValue = 1;

        /// <summary>
        /// Repeat timers for holding an arrow button; each counter tracks ticks of the current hold
        /// and drives the interval speed-up in the tick handlers.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer upTimer;
        private int upTimercnt;
        private readonly System.Windows.Threading.DispatcherTimer downTimer;
        private int dwTimercnt;


        /// <summary>
        /// Lookups built by the TextValueAssociation setter: the converter shows the mapped text
        /// for a value and turns exactly matching typed text back into its value.
        /// </summary>
        public Dictionary<string, double> DictTextToValues;
        public Dictionary<double, string> DictValuesToText;
        /// <summary>
        /// Searched in list order; when non-empty, membership in a range replaces the
        /// Minimum/Maximum test, and the matched range's bounds and step become the control's own.
        /// </summary>
        public List<NumRange> Ranges;
        private List<Tuple<string, double>> textValueAssociation;
        /// <summary>
        /// A plain CLR event invoked directly by OnValueChanged, not a routed event, despite its
        /// handler type.
        /// </summary>
        public event RoutedEventHandler ValueChanged;
        #endregion

        #region Events
        /// <summary>
        /// Handlers run while ValueWritten still holds its value, so they can see whether a button,
        /// the wheel or typed text caused the change. The flag is then cleared for the next change.
        /// If a written value equals the current one, no change callback runs and ValueWritten
        /// stays true.
        /// </summary>
        protected virtual void OnValueChanged()
        {
            if (ValueChanged != null)
            {
                RoutedEventArgs args = new RoutedEventArgs();
                ValueChanged(this, args);// raise event
            }
            ValueWritten = false;
        }

        #endregion

        #region Constructor(s)
        public UnMeasUpDown()
        {
            this.InitializeComponent();

            // ContextIdle priority lets ticks run only after higher-priority dispatcher work such
            // as input and rendering; 300 ms is the delay before repeating starts, the same one
            // the press handlers reset to.
            upTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.ContextIdle, this.Dispatcher);
            upTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            downTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.ContextIdle, this.Dispatcher);
            downTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            DictTextToValues = new Dictionary<string, double>();
            DictValuesToText = new Dictionary<double, string>();
            Ranges = new List<NumRange>();
            // Bindings under MainGrid that have no explicit source resolve against this control's
            // own properties.
            this.MainGrid.DataContext = this;
            // Losing mouse capture marks the end of a press-and-hold; see the handlers further
            // down.
            btnUp.LostMouseCapture += btnUp_LostMouseCapture;
            btnDown.LostMouseCapture += btnDown_LostMouseCapture;
        }
        #endregion

        #region Resusable methods

        public List<Tuple<string, double>> TextValueAssociation
        {
            get
            {
                return textValueAssociation;
            }
            // Assigning a list rebuilds both lookups from scratch. A duplicate text or value makes
            // Add throw; the exception is logged and the lookups keep only the pairs before it.
            // For example, [("Off",0),("Low",1),("Off",2)] leaves Off→0 and Low→1. A null list is
            // logged and leaves both lookups empty. Changing the list afterwards does not update
            // the lookups.
            set
            {
                textValueAssociation = value;
                try
                {
                    DictTextToValues.Clear();
                    DictValuesToText.Clear();
                    for (int i = 0; i < textValueAssociation.Count; i++)
                    {
                        DictTextToValues.Add(textValueAssociation[i].Item1, textValueAssociation[i].Item2);
                        DictValuesToText.Add(textValueAssociation[i].Item2, textValueAssociation[i].Item1);
                    }
                }
                catch (Exception e) { Log.WriteStringToLog(e, "TextValueAssociation"); }
            }
        }
        /// <summary>
        /// Manages decimation to be displayed in text box of up down control
        /// </summary>
        public uint NumDec
        {
            get { return (uint)GetValue(NumDecProperty); }
            // Setting through this wrapper rebuilds the text binding. NumDecCallback also rebuilds
            // it and refreshes the text, and it is the only code that runs when WPF sets the
            // property from markup or a binding.
            set
            {
                SetValue(NumDecProperty, value);
                this.SetDecimationBinding(value);
            }
        }

        #endregion

        #region Dependency Properties

        // Dependency property for Value
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(UnMeasUpDown),
            new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback(ValuePropertyChangeCallback)));

        /// <summary>
        /// Value of the control, rounded to Precision; values out of range are ignored
        /// </summary>
        public double Value
        {
            // Reads are rounded to Precision decimals, so a stored 0.1 + 0.2 reads as 0.3 with the
            // default of 6; the stored value itself is not rounded.
            get { return Math.Round((double)GetValue(ValueProperty), Precision); }
            set
            {
                // A value that fails ValidateValue is dropped without notice and Value keeps its
                // old content; with Ranges filled, a value that passes also switches Minimum,
                // Maximum and Step to its range.
                if (ValidateValue(value))
                    SetValue(ValueProperty, value);
            }
        }


        /// <summary>
        /// Manages minimum value property
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(UnMeasUpDown),
            new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback(MinMaxValueCallback)));

        /// <summary>
        /// Bounds for Increment and Decrement and, when Ranges is empty, for ValidateValue;
        /// FindCorrectRange overwrites them with the matched range's bounds.
        /// </summary>
        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        /// <summary>
        /// manages maximum value property
        /// </summary>
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(UnMeasUpDown),
            new FrameworkPropertyMetadata(100.0, new PropertyChangedCallback(MinMaxValueCallback)));

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>
        /// Manages decimation property
        /// </summary>
        public static readonly DependencyProperty NumDecProperty = DependencyProperty.Register("NumDec", typeof(uint), typeof(UnMeasUpDown),
            new FrameworkPropertyMetadata((uint)0, new PropertyChangedCallback(NumDecCallback)));

        /// <summary>
        /// Manages step value property
        /// </summary>
        public static readonly DependencyProperty StepProperty = DependencyProperty.Register("Step", typeof(double), typeof(UnMeasUpDown),
            new FrameworkPropertyMetadata((double)1, new PropertyChangedCallback(StepValueCallback)));

        /// <summary>
        /// Amount added or subtracted per step and the grid IsCorrectValue snaps to;
        /// FindCorrectRange replaces it with the matched range's step.
        /// </summary>
        public double Step
        {
            get { return (double)GetValue(StepProperty); }
            set { SetValue(StepProperty, value); }
        }

        /// <summary>
        /// Manages divisor value property
        /// </summary>
        public static readonly DependencyProperty DivisorProperty = DependencyProperty.Register("Divisor", typeof(double), typeof(UnMeasUpDown),
            new FrameworkPropertyMetadata((Double)1, null));

        /// <summary>
        /// Display scale: the text shows Value divided by Divisor and typed numbers are multiplied
        /// back. For example, Divisor 1000 with NumDec 1 shows 2500 as 2.5. A Divisor of exactly 1
        /// skips the scaling.
        /// </summary>
        public double Divisor
        {
            get { return (double)GetValue(DivisorProperty); }
            set { SetValue(DivisorProperty, value); }
        }

        /// <summary>
        /// Manages precision of value property
        /// </summary>
        public static readonly DependencyProperty PrecisionProperty = DependencyProperty.Register("Precision", typeof(int), typeof(UnMeasUpDown),
            new FrameworkPropertyMetadata((int)6, null));

        /// <summary>
        /// Decimal places that Value is rounded to on read, and in the converter before a text
        /// lookup or formatting.
        /// </summary>
        public int Precision
        {
            get { return (int)GetValue(PrecisionProperty); }
            set { SetValue(PrecisionProperty, value); }
        }


        /// <summary>
        /// Manages whether to show buttons or not
        /// </summary>
        public static readonly DependencyProperty _showButtons = DependencyProperty.Register("ShowButtons", typeof(bool), typeof(UnMeasUpDown),
            new FrameworkPropertyMetadata(true, null));

        public bool ShowButtons
        {
            get { return (bool)GetValue(_showButtons); }
            set { SetValue(_showButtons, value); }
        }

        ///<summary>
        ///Manages unmeasurement signals
        ///</summary>
        public static readonly DependencyProperty ShowUnMeasProperty = DependencyProperty.Register("ShowUnMeas", typeof(bool), typeof(UnMeasUpDown),
            new FrameworkPropertyMetadata(false, null));

        public bool ShowUnMeas
        {
            get { return (bool)GetValue(ShowUnMeasProperty); }
            set { SetValue(ShowUnMeasProperty, value); }
        }

        /// <summary>
        /// Manages text unmeasure
        /// </summary>
        public static readonly DependencyProperty TextUnMeasProperty = DependencyProperty.Register("TextUnMeas", typeof(string), typeof(UnMeasUpDown),
            new FrameworkPropertyMetadata("", null));

        public string TextUnMeas
        {
            get { return (string)GetValue(TextUnMeasProperty); }
            set { SetValue(TextUnMeasProperty, value); }
        }


        public static readonly DependencyProperty ValueWrittenProperty = DependencyProperty.Register("ValueWritten", typeof(bool), typeof(UnMeasUpDown),
            new FrameworkPropertyMetadata(false, null));

        /// <summary>
        /// Set true by each user-driven path just before Value changes and cleared by
        /// OnValueChanged after ValueChanged handlers run, so handlers can tell user edits from
        /// values assigned in code.
        /// </summary>
        public bool ValueWritten
        {
            get { return (bool)GetValue(ValueWrittenProperty); }
            set { SetValue(ValueWrittenProperty, value); }
        }

        /// <summary>
        /// to change the background color of arrow box
        /// </summary>
        public static readonly DependencyProperty ArrowsBackgroundColorProperty =
            DependencyProperty.Register("ArrowsBackgroundColor", typeof(Brush), typeof(UnMeasUpDown),
            new UIPropertyMetadata(new PropertyChangedCallback(ArrowsBackgroundColorChangedHandler)));
        /// <summary>
        /// to change the background color of arrow box
        /// </summary>
        public Brush ArrowsBackgroundColor
        {
            get { return (Brush)GetValue(ArrowsBackgroundColorProperty); }
            set { SetValue(ArrowsBackgroundColorProperty, value); }
        }
        /// <summary>
        /// Copies a new brush onto both arrow buttons through ArrowsBkColor. The metadata has no
        /// default, so the buttons keep their own background until this property is first set.
        /// </summary>
        public static void ArrowsBackgroundColorChangedHandler(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            UnMeasUpDown me = (UnMeasUpDown)sender;
            me.ArrowsBkColor = (Brush)e.NewValue;
        }

        public static readonly DependencyProperty ArrowsFillColorProperty =
            DependencyProperty.Register("ArrowsFillColor", typeof(Brush), typeof(UnMeasUpDown),
            new UIPropertyMetadata(new SolidColorBrush(Colors.Black), new PropertyChangedCallback(ArrowsFillColorChangedHandler)));
        /// <summary>
        /// to change the fill color of the arrows
        /// </summary>
        public Brush ArrowsFillColor
        {
            get { return (Brush)GetValue(ArrowsFillColorProperty); }
            set { SetValue(ArrowsFillColorProperty, value); }
        }
        private static void ArrowsFillColorChangedHandler(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            UnMeasUpDown numUpDwControl = (UnMeasUpDown)sender;
            // One brush is shared by both arrow shapes.
            numUpDwControl.ArrowUp.Fill = numUpDwControl.ArrowDown.Fill = (Brush)e.NewValue;
        }
        /// <summary>
        /// Background of the arrow buttons - internally used
        /// </summary>
        private Brush ArrowsBkColor
        {

            get
            {
                // Reads only the up button; the setter keeps both buttons on the same brush.
                return this.btnUp.Background;
            }
            set
            {
                this.btnUp.Background = this.btnDown.Background = value;
            }
        }


        #endregion

        #region Event Listeners

        /// <summary>
        /// Each tick adds one Step and speeds up the repeat. The first tick comes 300 ms after the
        /// press, ticks 2 to 10 follow every 100 ms, and from the tenth tick on, every 50 ms. The
        /// counter keeps growing past 10, so neither interval switch fires again during the same
        /// hold.
        /// </summary>
        private void upAnimationTick(object sender, EventArgs e)
        {
            Increment();
            upTimercnt++;
            if (upTimercnt == 1)
            {
                upTimer.Stop();
                upTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                upTimer.Start();
            }
            if (upTimercnt == 10)
            {
                upTimercnt = 10;
                upTimer.Stop();
                upTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
                upTimer.Start();
            }
        }
        /// <summary>
        /// Mirror of upAnimationTick for Decrement, with the same 300, 100 and 50 ms schedule.
        /// </summary>
        private void downAnimationTick(object sender, EventArgs e)
        {
            Decrement();
            dwTimercnt++;
            if (dwTimercnt == 1)
            {
                downTimer.Stop();
                downTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                downTimer.Start();
            }
            if (dwTimercnt == 10)
            {
                dwTimercnt = 10;
                downTimer.Stop();
                downTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
                downTimer.Start();
            }
        }

        /// <summary>
        /// Both repeat timers are stopped before stepping, so ValuePropertyChangeCallback sees no
        /// timer running and raises ValueChanged for this click. ValueWritten is set first so
        /// handlers see the click as user-written.
        /// </summary>
        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            if (downTimer.IsEnabled)
                downTimer.Stop();
            dwTimercnt = 0;
            if (upTimer.IsEnabled)
                upTimer.Stop();
            upTimercnt = 0;
            ValueWritten = true;
            Increment();

        }

        /// <summary>
        /// Same sequence as btnUp_Click, ending in Decrement.
        /// </summary>
        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            if (downTimer.IsEnabled)
                downTimer.Stop();
            dwTimercnt = 0;

            if (upTimer.IsEnabled)
                upTimer.Stop();
            upTimercnt = 0;
            ValueWritten = true;
            Decrement();
        }

        /// <summary>
        /// Within Maximum, Value gains one Step. Past it, with Ranges set, Value jumps to the
        /// Minimum of the first range in list order whose Minimum is at or above Value + Step; with
        /// no such range, nothing changes. Example: ranges 5–50 step 5 and 60–200 step 10, first
        /// range active, Value 50. 55 exceeds Maximum 50; the first range's Minimum 5 is below 55,
        /// the second's 60 is not, so Value becomes 60 and ValidateValue switches Step to 10.
        /// Exceptions are logged.
        /// </summary>
        public void Increment()
        {
            try
            {
                if (this.Value + this.Step <= this.Maximum)
                    this.Value = this.Value + this.Step;
                else if (Ranges != null)
                {
                    double tmp_value = this.Value + this.Step;
                    foreach (NumRange rng in Ranges)
                    {
                        if (tmp_value <= rng.Minimum)
                        {
                            this.Value = rng.Minimum;
                            return;
                        }

                    }
                }
            }
            catch (Exception e) { Log.WriteStringToLog(e, "Increment"); }
        }

        public void Decrement()
        {
            try
            {
                // Below Minimum, with Ranges set, Value becomes the Maximum of the last range in
                // list order whose Maximum is at or below Value − Step. With no match, or without
                // ranges, Value stays unchanged.
                if (this.Value - this.Step >= this.Minimum)
                    this.Value = this.Value - this.Step;
                else if (Ranges != null)
                {
                    // Example with ranges 5–50 step 5 and 60–200 step 10, second range active:
                    // Value 60 and Step 10 give 50, below Minimum 60. Scanning from the end, 50 is
                    // not at or above 200 but is at or above 50, so Value becomes 50 and
                    // ValidateValue reactivates the first range with Step 5.
                    double tmp_value = this.Value - this.Step;
                    for (int i = Ranges.Count - 1; i >= 0; i--)
                    {
                        NumRange rng = Ranges[i];
                        if (tmp_value >= rng.Maximum)
                        {
                            this.Value = rng.Maximum;
                            return;
                        }
                    }
                }
            }
            catch (Exception e) { Log.WriteStringToLog(e, "Decrement"); }
        }

        // Validates value
        /// <summary>
        ///Use to validate value of control
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool ValidateValue(object value)
        {

            // The only caller, the Value setter, passes a double. With any ranges defined, the
            // value must lie inside one of them, and that range becomes active as a side effect;
            // otherwise it must lie within Minimum and Maximum inclusive.
            double result = (double)value;
            if (Ranges.Count > 0)
            {
                return FindCorrectRange(result) != null ? true : false;
            }
            else
                return result >= Minimum && result <= Maximum;

        }
        /// <summary>
        /// Use to find correct range of Intrepid value. If we want value like 5,10,15..10,20,30..100,200,300 then create three ranges. and set max,min and step from range not here
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private NumRange FindCorrectRange(double value)
        {
            // Returns the first range in list order that contains the value, bounds inclusive,
            // after copying its Maximum, Minimum and Step into the control. Checking a value
            // therefore also makes its range the active one, and overlapping ranges resolve to the
            // earlier entry. With no match, the control's bounds and step are left as they were
            // and null is returned.
            if (Ranges == null) return null;
            try
            {
                double tmp_value = value;
                foreach (NumRange rng in Ranges)
                {
                    if (tmp_value >= rng.Minimum && tmp_value <= rng.Maximum)
                    {
                        this.Maximum = rng.Maximum;
                        this.Minimum = rng.Minimum;
                        this.Step = rng.Step;
                        return rng;
                    }
                }
            }
            catch (Exception e) { Log.WriteStringToLog(e, "FindCorrectRange"); }

            return null;
        }
        /// <summary>
        /// Use to check it is correct value or not. Restricted to inform texbox in a special case that values should be multiple of Decimation
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool IsCorrectValue(double value)
        {
            // Snaps the value to the nearest multiple of the current Step, rounded to 6 decimals,
            // and rejects any value that moves. With Step 5, 12 gives floor(14.5 / 5) × 5 = 10, so
            // false; 15 gives floor(17.5 / 5) × 5 = 15 and goes on. Halfway values snap up: 2.5
            // becomes 5. A value on the grid passes if a range contains it, which also activates
            // that range. Otherwise it must lie within Minimum and Maximum, which hold the bounds
            // of whichever range was last active.
            double tmp_value = value;
            tmp_value = Math.Round(Math.Floor((tmp_value + this.Step / 2) / this.Step) * this.Step, 6);
            if (tmp_value != value)
                return false;
            //-----------------------value removed by uncorrect step
            if (FindCorrectRange(tmp_value) != null)
            {
                return true;
            }
            else
                return tmp_value >= Minimum && tmp_value <= Maximum;
        }
        /// <summary>
        /// in case of incorrect value marks it with a red border
        /// </summary>
        /// <param name="Correct"></param>
        public void MakeCorrect(bool Correct)
        {
            // Only the border thickness toggles. The red stroke stays assigned after a correct
            // value but is invisible at thickness 0, and IsValueInRange reads that thickness back.
            if (Correct)
            {
                rectsignal.StrokeThickness = 0;
            }
            else
            {
                rectsignal.StrokeThickness = 1;
                rectsignal.Stroke = Brushes.Red;
            }
        }
        /// <summary>
        /// Sets and updates decimation property
        /// </summary>
        /// <param name="decimation"></param>
        private void SetDecimationBinding(uint decimation)
        {
            // Builds a new Text binding to Value, replacing any earlier one. Passing the control
            // as ConverterParameter gives DecimationConverter its lookups, Precision, Divisor and
            // NumDec. PropertyChanged sends every keystroke through ConvertBack, so the border
            // updates while typing. ExceptionValidationRule turns exceptions thrown while updating
            // the source into validation errors on the text box.
            Binding myDataBinding = new Binding("Value");
            myDataBinding.Converter = new DecimationConverter();
            myDataBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            myDataBinding.ConverterParameter = this;
            myDataBinding.ValidationRules.Add(new ExceptionValidationRule());
            this.tbValue.SetBinding(TextBox.TextProperty, myDataBinding);
        }
        #endregion

        #region Dependency property callback methods

        // This Callback gets called when we change the value for Dependency property VALUE
        private static void ValuePropertyChangeCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // WPF calls this only when the stored value actually changes, so assigning an equal
            // value raises nothing.
            UnMeasUpDown c = (UnMeasUpDown)d;
            // Change notifications are held back while either repeat timer runs. Releasing the
            // held button stops the timer and raises ValueChanged for the hold.
            if (!c.upTimer.IsEnabled && !c.downTimer.IsEnabled)
                c.OnValueChanged();

        }

        // Callback to reset the minimu and maximum values
        private static void MinMaxValueCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // One callback serves both bounds, told apart by which property changed; the copies
            // land in static fields shared by every instance.
            if ((Equals(e.Property, UnMeasUpDown.MinimumProperty)))
            {
                _minValue = Convert.ToDouble(e.NewValue);
            }
            else if ((Equals(e.Property, UnMeasUpDown.MaximumProperty)))
            {
                _maxValue = Convert.ToDouble(e.NewValue);
            }
        }

        // Callback for updatign Step Value
        private static void StepValueCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Keeps the static step copy equal to the last Step assigned on any instance.
            if ((Equals(e.Property, UnMeasUpDown.StepProperty)))
            {
                _stepValue = Convert.ToDouble(e.NewValue);
            }
        }
        /// <summary>
        /// Callback for refreshing decimation value
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void NumDecCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Rebuilds the binding for the new decimal count, then pushes Value to the text again
            // so the digits change at once instead of at the next value change. Failures are
            // logged and the text keeps its old format.
            try
            {
                UnMeasUpDown c = (UnMeasUpDown)d;
                if (c != null)
                    c.SetDecimationBinding(Convert.ToUInt32(e.NewValue));
                if (c != null)
                {
                    BindingExpression be = c.tbValue.GetBindingExpression(TextBox.TextProperty);
                    if (be != null)
                        be.UpdateTarget();
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "NumDecCallback");
            }
        }





        #endregion

        /// <summary>
        /// The binding and timer handlers are attached on every Loaded and detached on Unloaded. A
        /// control removed from the tree and added back therefore ends up with one handler per
        /// timer and a fresh binding.
        /// </summary>
        private void ucNumericUpDown_Loaded(object sender, RoutedEventArgs e)
        {
            SetDecimationBinding(NumDec);
            upTimer.Tick += new EventHandler(upAnimationTick);
            downTimer.Tick += new EventHandler(downAnimationTick);

        }

        private void ucNumericUpDown_UnLoaded(object sender, RoutedEventArgs e)
        {
            BindingOperations.ClearBinding(this.tbValue, TextBox.TextProperty);
            upTimer.Stop();
            downTimer.Stop();
            // A newly created delegate removes the earlier handler because delegates with the same
            // target and method compare equal.
            upTimer.Tick -= new EventHandler(upAnimationTick);
            downTimer.Tick -= new EventHandler(downAnimationTick);
        }

        /// <summary>
        /// Pressing an arrow restarts its timer with the 300 ms initial delay and a zero count. A
        /// click released sooner sees no tick, and the value moves only through the Click handler,
        /// which stops the timer.
        /// </summary>
        private void btnUp_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            upTimer.Stop();
            upTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            upTimer.Start();
            upTimercnt = 0;

        }

        private void btnDown_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            downTimer.Stop();
            downTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            downTimer.Start();
            dwTimercnt = 0;
        }

        /// <summary>
        /// A count of zero means the press ended before the first tick, so no hold notification is
        /// due. The count is reset before raising, so a later capture loss without new ticks
        /// reports nothing.
        /// </summary>
        private void btnUp_LostMouseCapture(object sender, MouseEventArgs e)
        {
            upTimer.Stop();
            if (upTimercnt > 0)
            {
                upTimercnt = 0;
                ValueWritten = true;
                OnValueChanged();
            }
        }

        private void btnDown_LostMouseCapture(object sender, MouseEventArgs e)
        {
            downTimer.Stop();
            if (dwTimercnt > 0)
            {
                dwTimercnt = 0;
                ValueWritten = true;
                OnValueChanged();
            }
        }



        /// <summary>
        /// Upward wheel movement increments; any other delta, zero included, decrements.
        /// </summary>
        private void tbValue_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                ValueWritten = true;
                Increment();
            }
            else
            {
                ValueWritten = true;
                Decrement();
            }
        }
        /// <summary>
        /// Reflects the last MakeCorrect call through the border thickness: true for no border,
        /// false for the red one.
        /// </summary>
        public bool IsValueInRange
        {
            get { return rectsignal.StrokeThickness == 0; }
        }

        /// <summary>
        /// One segment of allowed values with inclusive bounds; Increment, Decrement and
        /// FindCorrectRange read its Minimum, Maximum and Step.
        /// </summary>
        public class NumRange
        {
            public double Minimum;
            public double Maximum;
            public double Step;
            public double Divisor;
            public uint NumDec;
            public string sUnMeas;
            public int Precision;
        }
    }

    /// <summary>
    /// Class used to convert value to text binding to textbox
    /// </summary>
    [ValueConversion(typeof(double), typeof(String))]
    public class DecimationConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members


        // convert from source to target
        public object Convert(object value, Type targetType,
        object parameter, System.Globalization.CultureInfo culture)
        {
            // Rounds Value to Precision, then shows the mapped text if the rounded value has one.
            // Otherwise it divides by Divisor, rounds again and formats with NumDec fixed
            // decimals. Example: 1234.5 with Divisor 1000 and NumDec 2 gives 1.2345, shown as
            // 1.23. ToString with a format uses the current culture for the decimal separator. Any
            // failure is logged and the raw value's ToString is shown instead.
            string result;
            try
            {

                UnMeasUpDown p = (UnMeasUpDown)parameter;
                double v = Math.Round((double)value, p.Precision);
                if (p.DictValuesToText.ContainsKey(v))
                    result = p.DictValuesToText[v];
                else
                {
                    uint dec = p.NumDec;
                    string num_str = "";
                    if (p.Divisor != (double)1)
                    {
                        num_str = Math.Round(v / p.Divisor, p.Precision).ToString("F" + dec.ToString());
                    }
                    else
                    {
                        num_str = v.ToString("F" + dec.ToString());
                    }

                    result = num_str;
                }
            }
            catch (Exception e)
            {
                Log.WriteStringToLog(e, "Convert");
                result = value.ToString();
            }
            return result;

        }

        // convert from taget back to source                
        public object ConvertBack(object value, Type targetType,
        object parameter, System.Globalization.CultureInfo culture)
        {
            // Text that exactly matches a lookup key maps straight to its value, with no border or
            // ValueWritten change. Other text is parsed in the current culture and multiplied by
            // Divisor, so 2.5 with Divisor 1000 becomes 2500. Valid or not, the parsed number is
            // returned and only the border records the verdict; the Value setter then applies its
            // own range check. Unparsable text is logged, marked red and answered with the current
            // Value.
            UnMeasUpDown p = null;
            Object result;
            try
            {
                p = (UnMeasUpDown)parameter;
                if (p.DictTextToValues.ContainsKey((string)value))
                    result = p.DictTextToValues[(string)value];
                else
                {
                    double d = System.Convert.ToDouble(value);
                    if (p.Divisor != (double)1)
                        d *= p.Divisor;

                    if (p.IsCorrectValue(d))
                    {
                        p.MakeCorrect(true);
                        p.ValueWritten = true;
                        result = d;
                    }
                    else
                    {
                        p.MakeCorrect(false);
                        p.ValueWritten = true;
                        result = d;
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteStringToLog(e, "ConvertBack");
                if (p != null)
                {
                    p.MakeCorrect(false);
                    result = p.Value;
                }
                else
                    result = value;
            }
            return result;
        }
        #endregion
    }
    /// <summary>
    /// Chnages visibility dependin on showbutton property
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BtnShowConverter : System.Windows.Data.IValueConverter
    {

        #region IValueConverter Members

        // convert from source to target
        public object Convert(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            // Hidden rather than Collapsed, so the element keeps its layout space while invisible.
            if (System.Convert.ToBoolean(value))
                return Visibility.Visible;
            else
                return Visibility.Hidden;

        }

        // convert from taget back to source                
        public object ConvertBack(object value, Type targetType,
       object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; converting back throws NotSupportedException.
            throw new NotSupportedException();
        }

        #endregion
    }

    /// <summary>
    /// Chnages visibility dependin on showbutton property
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BtnShowGridConverter : System.Windows.Data.IValueConverter
    {

        #region IValueConverter Members

        // convert from source to target
        public object Convert(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            // Same mapping as BtnShowConverter.
            if (System.Convert.ToBoolean(value))
                return Visibility.Visible;
            else
                return Visibility.Hidden;

        }

        // convert from taget back to source                
        public object ConvertBack(object value, Type targetType,
       object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
    /// <summary>
    /// Changed height of arrow button according to height of control
    /// </summary>
    [ValueConversion(typeof(double), typeof(double))]
    public class BtnHeightConverter : System.Windows.Data.IValueConverter
    {

        #region IValueConverter Members

        // convert from source to target
        public object Convert(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            // Half the input minus 2, floored at 0: 30 gives 13 and 3 gives 0.
            double result = (((double)value) / 2) - 2;
            return result >= 0 ? result : 0;
        }

        // convert from taget back to source                
        public object ConvertBack(object value, Type targetType,
       object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion

    }
}
