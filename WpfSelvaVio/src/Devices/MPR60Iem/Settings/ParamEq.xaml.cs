/*
 * Shows an eight-band parametric equaliser for the device: one slider and gain and frequency
 * labels per band, plus a chart that draws a smoothed curve through the band points.
 * IntilizeControls prepares the view model, creates the chart series and sets up the frequency
 * axis. The bindings made on activation then keep sliders, labels and the view model in step in
 * both directions. Every change of a band gain calls UpdateChart, which rebuilds the whole curve
 * from the current frequencies and gains through the Catmull-Rom spline in SmoothPoints. Apply,
 * UpdateParameters and DetachEvents pass applying, reverting and disposal on to the view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using Norberio.Common.Data;
using MahApps.Metro.Controls;
using Abt.Controls.SciChart.Visuals.Axes;
using Wpf_SelvaVio.Devices.MPR60Iem.Settings.ViewModels;
using ReactiveUI;
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals.Annotations;
using Abt.Controls.SciChart.Visuals.RenderableSeries;
using System.Windows.Controls;
using Abt.Controls.SciChart.Visuals.Axes.LabelProviders;
using Abt.Controls.SciChart.Visuals;
using LogViewer.Core;
using System.Windows.Controls.Primitives;

namespace Wpf_SelvaVio.Devices.MPR60Iem.Settings {
  public partial class ParamEq : MPR60IemDeviceSettings, IViewFor<ParamEqViewModel> {
    /// <summary>
    /// Backing store for the ViewModel property below; the default is null and no change callback
    /// is attached, so assigning a view model triggers nothing here by itself.
    /// </summary>
    public static readonly System.Windows.DependencyProperty ViewModelProperty =
        System.Windows.DependencyProperty.Register(
          nameof(ViewModel),
          typeof(ParamEqViewModel),
          typeof(ReactiveUserControl<ParamEqViewModel>),
          new System.Windows.PropertyMetadata(null, null));


    private NumericUpDown[] _numericUpDowns;
    private Slider[] _sliders;
    private TextBlock[] _txtFreqLabels;
    /// <summary>
    /// Holds the spline points drawn by _eqSeries; it is created in InitializeChart and refilled in
    /// full by UpdateChart.
    /// </summary>
    private XyDataSeries<double, double> _data;
    private FastMountainRenderableSeries _eqSeries;

    public ParamEq() {
      InitializeComponent();
      // The view model is set before WhenActivated is registered, so the bindings below have an
      // object to bind against.
      ViewModel = new ParamEqViewModel();
      // The slider and frequency label arrays are in band order, so index 0 is band 1, matching
      // Gain[0] and Frequencies[0].
      _sliders = new Slider[]
      {
         sliBand1, sliBand2, sliBand3, sliBand4,
         sliBand5, sliBand6, sliBand7, sliBand8
      };
      _txtFreqLabels = new TextBlock[]
      {
         txtFreqBand1, txtFreqBand2, txtFreqBand3, txtFreqBand4,
         txtFreqBand5, txtFreqBand6, txtFreqBand7, txtFreqBand8
      };

      // All bindings and subscriptions are attached to d, so they are disposed when the view is
      // deactivated and recreated on the next activation.
      this.WhenActivated(d =>
      {
        // The notice and the equaliser grid use opposite conversions of the same flag, so exactly
        // one of them is visible at a time.
        this.OneWayBind(ViewModel, vm => vm.IsEqNotAvailable, v => v.txtEqNotAvailable.Visibility, co => co ? Visibility.Visible : Visibility.Collapsed).DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.IsEqNotAvailable, v => v.gridEq.Visibility, co => !co ? Visibility.Visible : Visibility.Collapsed).DisposeWith(d);


        this.OneWayBind(ViewModel, vm => vm.EqMode.Items, v => v.cmbEqMode.ItemsSource).DisposeWith(d);
        // Two-way: picking a mode in the combo box writes it back to the view model, and a change
        // in the view model updates the selection.
        this.Bind(ViewModel, vm => vm.EqMode.SelectedItem, v => v.cmbEqMode.SelectedItem).DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.EqMode.Description, v => v.infoEqMode.InfoText).DisposeWith(d);

        // Each band repeats the same five steps. The slider works in double and the gain value in
        // float, so the two converters cast between them in each direction.
        this.Bind(ViewModel, vm => vm.Gain[0].Value, v => v.sliBand1.Value, newVal => (double)newVal, dblVal => (float)dblVal).DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.Frequencies[0].Value, v => v.txtFreqBand1.Text, x => FormatFreq(x)).DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.Gain[0].Value, v => v.txtGainBand1.Text, x => FormatGain(x)).DisposeWith(d);
        // The gain text colour is chosen by IsChangedBrush from the band's IsChanged flag.
        this.OneWayBind(ViewModel, vm => vm.Gain[0].IsChanged, v => v.txtGainBand1.Foreground, x => IsChangedBrush(x)).DisposeWith(d);
        // Any gain change, whether from the slider or from the view model, redraws the whole
        // curve. WhenAnyValue also emits the current value on subscription, so the curve is
        // rebuilt once per band on each activation.
        ViewModel.WhenAnyValue(x => x.Gain[0].Value).Subscribe(newGain => UpdateChart()).DisposeWith(d);

        this.Bind(ViewModel, vm => vm.Gain[1].Value, v => v.sliBand2.Value, newVal => (double)newVal, dblVal => (float)dblVal).DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.Frequencies[1].Value, v => v.txtFreqBand2.Text, x => FormatFreq(x)).DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.Gain[1].Value, v => v.txtGainBand2.Text, x => FormatGain(x)).DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.Gain[1].IsChanged, v => v.txtGainBand2.Foreground, x => IsChangedBrush(x)).DisposeWith(d);
        ViewModel.WhenAnyValue(x => x.Gain[1].Value).Subscribe(newGain => UpdateChart()).DisposeWith(d);

        this.Bind(ViewModel, vm => vm.Gain[2].Value, v => v.sliBand3.Value, newVal => (double)newVal, dblVal => (float)dblVal).DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.Frequencies[2].Value, v => v.txtFreqBand3.Text, x => FormatFreq(x)).DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.Gain[2].Value, v => v.txtGainBand3.Text, x => FormatGain(x)).DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.Gain[2].IsChanged, v => v.txtGainBand3.Foreground, x => IsChangedBrush(x)).DisposeWith(d);
        ViewModel.WhenAnyValue(x => x.Gain[2].Value).Subscribe(newGain => UpdateChart()).DisposeWith(d);

        this.Bind(ViewModel, vm => vm.Gain[3].Value, v => v.sliBand4.Value, newVal => (double)newVal, dblVal => (float)dblVal).DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.Frequencies[3].Value, v => v.txtFreqBand4.Text, x => FormatFreq(x)).DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.Gain[3].Value, v => v.txtGainBand4.Text, x => FormatGain(x)).DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.Gain[3].IsChanged, v => v.txtGainBand4.Foreground, x => IsChangedBrush(x)).DisposeWith(d);
        ViewModel.WhenAnyValue(x => x.Gain[3].Value).Subscribe(newGain => UpdateChart()).DisposeWith(d);

        this.Bind(ViewModel, vm => vm.Gain[4].Value, v => v.sliBand5.Value, newVal => (double)newVal, dblVal => (float)dblVal).DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.Frequencies[4].Value, v => v.txtFreqBand5.Text, x => FormatFreq(x)).DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.Gain[4].Value, v => v.txtGainBand5.Text, x => FormatGain(x)).DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.Gain[4].IsChanged, v => v.txtGainBand5.Foreground, x => IsChangedBrush(x)).DisposeWith(d);
        ViewModel.WhenAnyValue(x => x.Gain[4].Value).Subscribe(newGain => UpdateChart()).DisposeWith(d);

        this.Bind(ViewModel, vm => vm.Gain[5].Value, v => v.sliBand6.Value, newVal => (double)newVal, dblVal => (float)dblVal).DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.Frequencies[5].Value, v => v.txtFreqBand6.Text, x => FormatFreq(x)).DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.Gain[5].Value, v => v.txtGainBand6.Text, x => FormatGain(x)).DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.Gain[5].IsChanged, v => v.txtGainBand6.Foreground, x => IsChangedBrush(x)).DisposeWith(d);
        ViewModel.WhenAnyValue(x => x.Gain[5].Value).Subscribe(newGain => UpdateChart()).DisposeWith(d);

        this.Bind(ViewModel, vm => vm.Gain[6].Value, v => v.sliBand7.Value, newVal => (double)newVal, dblVal => (float)dblVal).DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.Frequencies[6].Value, v => v.txtFreqBand7.Text, x => FormatFreq(x)).DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.Gain[6].Value, v => v.txtGainBand7.Text, x => FormatGain(x)).DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.Gain[6].IsChanged, v => v.txtGainBand7.Foreground, x => IsChangedBrush(x)).DisposeWith(d);
        ViewModel.WhenAnyValue(x => x.Gain[6].Value).Subscribe(newGain => UpdateChart()).DisposeWith(d);

        this.Bind(ViewModel, vm => vm.Gain[7].Value, v => v.sliBand8.Value, newVal => (double)newVal, dblVal => (float)dblVal).DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.Frequencies[7].Value, v => v.txtFreqBand8.Text, x => FormatFreq(x)).DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.Gain[7].Value, v => v.txtGainBand8.Text, x => FormatGain(x)).DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.Gain[7].IsChanged, v => v.txtGainBand8.Foreground, x => IsChangedBrush(x)).DisposeWith(d);
        ViewModel.WhenAnyValue(x => x.Gain[7].Value).Subscribe(newGain => UpdateChart()).DisposeWith(d);

        // When editing is disabled, the chart and the gain grid are disabled together.
        this.OneWayBind(ViewModel, vm => vm.IsEqEditEnabled, v => v.chart.IsEnabled).DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.IsEqEditEnabled, v => v.gridEqGain.IsEnabled).DisposeWith(d);
      });
    }

    /// <summary>
    /// Rebuilds the curve from scratch. It builds one (frequency, gain) point per band, taking as
    /// many frequencies as there are gains, then smooths them and writes the result into _data.
    /// InitializeChart must already have created _data.
    /// </summary>
    private void UpdateChart() {
      var points = new List<Tuple<double, double>>();
      for (int i = 0; i < ViewModel.Gain.Count; ++i) {
        points.Add(new Tuple<double, double>(ViewModel.Frequencies[i].Value, ViewModel.Gain[i].Value));
      }
      // With eight bands and resolution 4, SmoothPoints returns 7 × 4 = 28 points.
      var smooth = SmoothPoints(points, resolution: 4); // resolution default = 10


      // Aggiorna la serie batch
      using (this.chart.SuspendUpdates()) {
        // Clearing and appending inside SuspendUpdates lets the chart redraw once when the block
        // ends, so the emptied series is not drawn on its own.
        this._data.Clear();
        foreach (var pt in smooth) {
          this._data.Append(pt.Item1, pt.Item2);
        }
      }
    }


    /// <summary>
    /// Returns the X axis to automatic ticks and sets a new visible range. It reads chart.XAxis as
    /// a LogarithmicNumericAxis.
    /// </summary>
    private void UpdateXAxisTicks() {
      // Assicurati di avere un asse di tipo LogarithmicNumericAxis
      var logAxis = this.chart.XAxis as LogarithmicNumericAxis;

      // Se hai già impostato delle custom ticks prima,
      // tornare ai tick automatici è un'operazione legittima:
      logAxis.AutoAlignVisibleRange = true;
      logAxis.AutoTicks = true;
      // Because this runs after InitializeChart, this range replaces the 10 to 20000 range set
      // there.
      logAxis.VisibleRange = new DoubleRange(25, 9500);

    }

    /// <summary>
    /// Restituisce una piccola lista di punti interpolati
    /// tramite Catmull-Rom spline a partire da pts[i] a pts[i+1].
    /// </summary>
    public IEnumerable<Tuple<double, double>> SmoothPoints(
        IList<Tuple<double, double>> pts,
        int resolution = 10) {
      // Each segment between neighbouring points yields resolution points, for t = 0,
      // 1/resolution, up to (resolution-1)/resolution, so the last input point itself is never
      // emitted. With fewer than two points the loop does not run and the result is empty. At t =
      // 0 the weights reduce to p1 alone, so each segment starts exactly on its input point.
      var result = new List<Tuple<double, double>>();

      for (int i = 0; i < pts.Count - 1; i++) {
        // Indici di supporto per sfumature di Catmull-Rom
        Tuple<double, double> p0 = (i > 0) ? pts[i - 1] : pts[i];   // punto precedente
        Tuple<double, double> p1 = pts[i];   // punto attuale
        Tuple<double, double> p2 = pts[i + 1];   // punto successivo
        Tuple<double, double> p3 = (i + 2 < pts.Count) ? pts[i + 2] : pts[i + 1]; // punto dopo

        // Sub-punti di questo segmento
        for (int j = 0; j < resolution; j++) {
          // Example at t = 0.5: the weights of p0, p1, p2 and p3 become -0.0625, 0.5625, 0.5625
          // and -0.0625, so gains 0, 0, 6, 6 give y = 3.
          double t = (double)j / resolution;
          double t2 = t * t;
          double t3 = t2 * t;

          // Formule di Catmull-Rom
          // Vedi es.: https://en.wikipedia.org/wiki/Cubic_Hermite_spline
          // h00, h10, h01, h11 per x e stessa cosa per y.
          double x =
              0.5 * (
                 (p0.Item1 * (-t3 + 2 * t2 - t))
               + (p1.Item1 * (3 * t3 - 5 * t2 + 2))
               + (p2.Item1 * (-3 * t3 + 4 * t2 + t))
               + (p3.Item1 * (t3 - t2))
              );
          // x is interpolated with the same weights as y, in plain Hz rather than on the
          // logarithmic axis scale, so the sub-points are spaced linearly in frequency within each
          // segment.
          double y =
              0.5 * (
                 (p0.Item2 * (-t3 + 2 * t2 - t))
               + (p1.Item2 * (3 * t3 - 5 * t2 + 2))
               + (p2.Item2 * (-3 * t3 + 4 * t2 + t))
               + (p3.Item2 * (t3 - t2))
              );

          result.Add(new Tuple<double, double>(x, y));
        }
      }
      return result;
    }


    /// <summary>
    /// Binds each of the eight gains to a slider and to the matching entry of _numericUpDowns. It
    /// also writes gain changes straight into the Y values of _data and then asks the chart to
    /// redraw.
    /// </summary>
    private void InizializzaBindings(CompositeDisposable d) {
      for (int i = 0; i < 8; ++i) {
        var gain = ViewModel.Gain[i];
        var nud = _numericUpDowns[i];
        var sli = _sliders[i];

        this.Bind(
            ViewModel,
            vm => vm.Gain[i].Value,   // path in inglese
            v => sli.Value,
            newVal => (double)newVal,
            dblVal => (float)dblVal
        ).DisposeWith(d);

        this.Bind(
       ViewModel,
       vm => vm.Gain[i].Value,
       v => nud.Value,
       newVal => newVal,
       dblVal => (float)dblVal
       ).DisposeWith(d);

        // Se devi anche monitorare se cambia qualcosa e vuoi ridisegnare:
        gain.GainParameterViewModel.Parameter
            .WhenAnyValue(p => p.Value)
            .Subscribe(newGain =>
            {
              _data.YValues[i] = (float)newGain;
              chart.InvalidateVisual();
            })
            .DisposeWith(d);
      }
    }
    /// <summary>
    /// Order matters here. The view model is initialised before any Gain or Frequencies entry is
    /// read, and InitializeChart then creates _data. The X axis is reset only after the tick
    /// provider has the band frequencies.
    /// </summary>
    protected override void IntilizeControls() {
      ViewModel.Initialize(_proc);
      InitializeNumericUpDown(sliBand1, ViewModel.Gain[0].GainParameterViewModel);
      InitializeNumericUpDown(sliBand2, ViewModel.Gain[1].GainParameterViewModel);
      InitializeNumericUpDown(sliBand3, ViewModel.Gain[2].GainParameterViewModel);
      InitializeNumericUpDown(sliBand4, ViewModel.Gain[3].GainParameterViewModel);
      InitializeNumericUpDown(sliBand5, ViewModel.Gain[4].GainParameterViewModel);
      InitializeNumericUpDown(sliBand6, ViewModel.Gain[5].GainParameterViewModel);
      InitializeNumericUpDown(sliBand7, ViewModel.Gain[6].GainParameterViewModel);
      InitializeNumericUpDown(sliBand8, ViewModel.Gain[7].GainParameterViewModel);

      InitializeChart();

      // Prepariamoci a passare le frequenze (Hz) prese dal ViewModel.
      double[] frequencies = new double[ViewModel.Frequencies.Count];
      // Collects the band frequencies in band order, as doubles, for the tick provider.
      for (int i = 0; i < ViewModel.Frequencies.Count; ++i)
        frequencies[i] = ViewModel.Frequencies[i].Parameter.Value;

      // Facciamo sapere al provider le frequenze che abbiamo in ViewModel
      FreqTickProvider.SetFrequencies(frequencies);

      // Infine forziamo SciChart a reinterrogare il provider
      UpdateXAxisTicks();
    }

    void InitializeChart() {
      // The type pattern skips the setup for an axis of another type instead of throwing.
      if (chart.XAxes[0] is LogarithmicNumericAxis logAxis) {
        logAxis.Height = 50;
        logAxis.ScientificNotation = ScientificNotation.None;
        logAxis.VisibleRange = new DoubleRange(10, 20000);
        logAxis.AxisTitle = "Frequency [Hz]";
        // AutoRange Never keeps the axis ranges fixed while the curve data changes.
        logAxis.AutoRange = Abt.Controls.SciChart.Visuals.Axes.AutoRange.Never;
      }

      if (chart.YAxes[0] is NumericAxis numAxis) {
        numAxis.ScientificNotation = ScientificNotation.None;
        numAxis.VisibleRange = new DoubleRange(-14, 14);
        numAxis.AxisTitle = "Gain [dB]";
        numAxis.AutoRange = Abt.Controls.SciChart.Visuals.Axes.AutoRange.Never;
      }

      // Esempio di creazione manuale di serie
      _eqSeries = new FastMountainRenderableSeries();
      // Unsorted data is accepted, so appending the spline output does not require its x values to
      // increase.
      _data = new XyDataSeries<double, double>() { AcceptsUnsortedData = true };
      _eqSeries.SeriesColor = Colors.Cyan;
      _eqSeries.DataSeries = _data;

      chart.RenderableSeries.Add(_eqSeries);
    }

    /// <summary>
    /// For example, 1000 gives "1000 Hz".
    /// </summary>
    private string FormatFreq(ushort value) {
      return $"{value} Hz";
    }
    /// <summary>
    /// Formats with one decimal in the current culture; for example, 6 gives "6.0 dB".
    /// </summary>
    private string FormatGain(float value) {
      return $"{value:F1} dB";
    }


    public ParamEqViewModel ViewModel {
      get => (ParamEqViewModel)GetValue(ViewModelProperty);
      set => SetValue(ViewModelProperty, value);
    }

    object IViewFor.ViewModel {
      get => ViewModel;
      // The cast throws InvalidCastException for an object that is not a ParamEqViewModel; null
      // passes through.
      set => ViewModel = (ParamEqViewModel)value;
    }

    public override void DetachEvents()
    {
        // The base cleanup runs before the view model is disposed.
        base.DetachEvents();
        ViewModel.Dispose();
    }

    /// <summary>
    /// Reverting the parameters is left to the view model.
    /// </summary>
    protected override void UpdateParameters() => ViewModel.RevertChanges();

    /// <summary>
    /// Returns whatever ParamEqViewModel.Apply reports.
    /// </summary>
    public override bool Apply() => ViewModel.Apply();
  }
}
