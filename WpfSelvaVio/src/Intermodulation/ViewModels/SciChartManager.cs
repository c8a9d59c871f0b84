/*
 * Draws a radio scan spectrum on two SciChart surfaces, a zoomable main chart and an overview
 * chart, and layers annotations over it: a draggable squelch line, TV channel boxes, avoided
 * ranges, imposed and avoided frequency lines, and solution lines. Scan data flows from
 * LoadCsvScanFile into LoadData, which splits it into scan ranges for the view model, keeps it as
 * RawScanData and calls UpdateScanDataToYAxisView. That method derives Data in the current Y unit
 * and splits it into a below-threshold and an above-threshold series. Most annotation kinds are
 * kept in their own lists, so one kind can be removed from the shared annotation collections
 * without touching the others. The ViewModel field must be assigned before ChartInit and before
 * the first X-axis range change, because both dereference it. Debounced X-axis changes are written
 * back to ViewModel.Data as whole-MHz view limits.
 */
namespace Wpf_SelvaVio.Intermodulation.ViewModels
{
    using Wpf_SelvaVio.Frequency_Tool;
    using Abt.Controls.SciChart;
    using Abt.Controls.SciChart.Model.DataSeries;
    using Abt.Controls.SciChart.Visuals;
    using Abt.Controls.SciChart.Visuals.Annotations;
    using Abt.Controls.SciChart.Visuals.Axes;
    using Abt.Controls.SciChart.Visuals.RenderableSeries;
    using DynamicData;
    using ReactiveUI;
    using ReactiveUI.Fody.Helpers;
    using Brarolio.Core.Diagnostic;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using Wpf_SelvaVio.Converters;
    using XyDataSeries = Abt.Controls.SciChart.Model.DataSeries.XyDataSeries<double, double>;

    public class SciChartManager : ChartManagerBase, INoiseLevelOnScanGetter
    {
        private const string USER_AVOID_NAME = "UserAvoidRange";
        private const string USER_SELECTED_RANGE_NAME = "UserSelectedRange";
        private const string NO_SCAN_RANGE = "NoScanRange";
        /// <summary>
        /// Name given to avoided-range boxes so that UpdateAvoidRangesView can find and remove the
        /// previous set through IsExists.
        /// </summary>
        private const string NO_SOL_RANGE = "NoSolutionRange";
        /// <summary>
        /// Throttle window in milliseconds: a burst of zoom or pan events closer together than this
        /// produces one update, carrying the last range of the burst.
        /// </summary>
        private const int DELAY_ON_RANGE_HANDLING = 200;

        /// <summary>
        /// Assigned by the owner after construction; the constructor's range subscription,
        /// ChartInit, AddSquelchLevel and most public methods read ViewModel.Data or
        /// ViewModel.SolutionRangeManager.
        /// </summary>
        internal IntermodulationMainWndViewModel ViewModel;
        private SciChartSurface _sciChart;
        private SciChartSurface _overviewChart;
        private HorizontalLineAnnotation _sqAnnotation;
        /// <summary>
        /// Solution search limits, starting at the full 170–1300 MHz span; only the two
        /// Change*SolutionLimitRange methods narrow it.
        /// </summary>
        private RangeFreq _calculationRange;
        /// <summary>
        /// Holds the points at or below the exclusion threshold, with NaN where the curve is above
        /// it, so a line series draws only the lower parts; rebuilt by UpdateScanDataToYAxisView.
        /// </summary>
        private XyDataSeries _belowSeries = new XyDataSeries();
        /// <summary>
        /// Mirror of _belowSeries for points above the threshold; the two share the interpolated
        /// crossing points so the drawn parts meet.
        /// </summary>
        private XyDataSeries _aboveSeries = new XyDataSeries();
        /// <summary>
        /// ChartInit assigns these two collections to the charts, and every add and remove in this
        /// class goes through them, so ChartInit must run before anything is shown.
        /// </summary>
        private readonly AnnotationCollection _mainChartAnnotations = new AnnotationCollection();
        private readonly AnnotationCollection _zoomChartAnnotations = new AnnotationCollection();
        /// <summary>
        /// Per-kind lists of the annotations currently placed; ClearAnnotations uses them to remove
        /// exactly one kind from the shared collections.
        /// </summary>
        private readonly List<IAnnotation> _mainSolutionAnnotations = new List<IAnnotation>();
        private readonly List<IAnnotation> _mainImposedFrequenciesAnnotations = new List<IAnnotation>();
        private readonly List<IAnnotation> _zoomImposedFrequenciesAnnotations = new List<IAnnotation>();
        private readonly List<IAnnotation> _mainAvoidedFrequenciesAnnotations = new List<IAnnotation>();
        private readonly List<IAnnotation> _zoomAvoidedFrequenciesAnnotations = new List<IAnnotation>();
        private readonly List<IAnnotation> _zoomSolutionAnnotations = new List<IAnnotation>();
        private readonly List<IAnnotation> _mainNoScanAnnotations = new List<IAnnotation>();
        private readonly List<IAnnotation> _zoomNoScanAnnotations = new List<IAnnotation>();
        private readonly List<IAnnotation> _tvChannelsAnnotations = new List<IAnnotation>();
        private readonly ObservableCollection<RangeFreq> _noScanRanges = new ObservableCollection<RangeFreq>();
        /// <summary>
        /// Current Y unit set by SetYView; UpdateScanDataToYAxisView checks it to decide whether
        /// Data copies the raw values or converts them to dBm.
        /// </summary>
        private ScanYAxis _yAxisView;

        private static readonly Brush SQUELCH_COLOR = System.Windows.Media.Brushes.DarkRed;

        private static readonly Brush TV_CHANNEL_BORDER_COLOR = System.Windows.Media.Brushes.Gray;
        private static readonly Brush EXCLUSION_RANGE_COLOR = System.Windows.Media.Brushes.Gray;

        // Selected TV channels color
        private static readonly Brush TV_CHANNEL_SELECTED_COLOR = System.Windows.Media.Brushes.Red;
        /// <summary>
        /// AddTvChannel uses this transparent brush when the channel's IsSelected is true and the
        /// red brush when it is false.
        /// </summary>
        private static readonly Brush TV_CHANNEL_NO_SELECTED_COLOR = System.Windows.Media.Brushes.Transparent;
        /// <summary>
        /// Background of a TV channel box while the mouse is over its label strip, applied through
        /// a DataTrigger in AddTvChannel.
        /// </summary>
        private static readonly Brush TV_CHANNEL_MOUSE_OVER_COLOR = System.Windows.Media.Brushes.LightGreen;

        /// <summary>
        /// Stroke used for a solution whose Background is the Transparent brush.
        /// </summary>
        private static readonly Brush SOLUTION_DEFAULT_COLOR = System.Windows.Media.Brushes.WhiteSmoke;

        /// <summary>
        /// Scan levels as loaded; UpdateScanDataToYAxisView copies them unchanged for dBµV and
        /// converts them with dBuV2dBm for dBm, so they are treated as dBµV.
        /// </summary>
        public XyDataSeries RawScanData { get; private set; }          //  Received Signals

        /// <summary>
        /// Reactive properties raise change notifications, so the annotation bindings on YAxisMin,
        /// YAxisMinTvCh and YAxisMax follow SetYView.
        /// </summary>
        [ReactiveUI.Fody.Helpers.Reactive]
        public double YAxisMin { get; private set; }

        /// <summary>
        /// Boundary between the TV channel label strip (YAxisMin up to this value) and the channel
        /// boxes above it (this value up to YAxisMax).
        /// </summary>
        [ReactiveUI.Fody.Helpers.Reactive]
        public double YAxisMinTvCh { get; private set; }

        [ReactiveUI.Fody.Helpers.Reactive]
        public double YAxisMax { get; private set; }

        /// <summary>
        /// RawScanData in the current Y unit; the overview chart plots it and
        /// GetNoiseLevelOnFrequency reads levels from it.
        /// </summary>
        public XyDataSeries Data { get; private set; } = new XyDataSeries();

        /// <summary>
        /// Stores both surfaces and subscribes to the main X axis's visible-range changes; the
        /// subscription reads ViewModel, so ViewModel must be set before the user first zooms or
        /// pans.
        /// </summary>
        public SciChartManager(SciChartSurface sciChart, SciChartSurface overviewChart)
        {
            _sciChart = sciChart ?? throw new NullReferenceException(nameof(_sciChart));
            _overviewChart = overviewChart ?? throw new NullReferenceException(nameof(overviewChart));

            // Starts with the same 170–1300 MHz span that the X axes use as their limit.
            _calculationRange = new RangeFreq("View", 170, 1300, 0, false);

            // Define debounced event handler for scan range changed..
            var vmin =
                Observable.FromEventPattern<VisibleRangeChangedEventArgs>(
                            ev => _sciChart.XAxes[0].VisibleRangeChanged += ev,
                            ev => _sciChart.XAxes[0].VisibleRangeChanged -= ev)
                            .ObserveOn(RxApp.MainThreadScheduler)
                            .Throttle(TimeSpan.FromMilliseconds(DELAY_ON_RANGE_HANDLING))
                            .Subscribe(x =>
                            {
                                // Edges are rounded to whole MHz, e.g. 470.4..799.6 becomes
                                // 470..800, and the view model is written only when a rounded edge
                                // differs, so sub-MHz pans do not reach it.
                                double min = Math.Round((double)x.EventArgs.NewVisibleRange.Min, 0);
                                double max = Math.Round((double)x.EventArgs.NewVisibleRange.Max, 0);

                                if (min != ViewModel.Data.ViewMinFreq ||
                                    max != ViewModel.Data.ViewMaxFreq)
                                {
                                    // Throttle emits on its own timer scheduler rather than the UI
                                    // thread, so the write to the view model is marshalled to the
                                    // dispatcher.
                                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        ViewModel.Data.ViewMinFreq = min;
                                        ViewModel.Data.ViewMaxFreq = max;
                                    }));
                                }
                            });
        }

        /// <summary>
        /// Attaches the annotation collections and fixes axis formats and ranges; axes that are not
        /// NumericAxis are left untouched. Needs ViewModel set, since AddSquelchLevel binds to
        /// ViewModel.Data.
        /// </summary>
        internal void ChartInit()
        {
            _sciChart.Annotations = _mainChartAnnotations;
            _overviewChart.Annotations = _zoomChartAnnotations;

            var yAxisSciChart = _sciChart.YAxes[0] as NumericAxis;
            if (yAxisSciChart != null)
            {
                yAxisSciChart.TextFormatting = "0";
                yAxisSciChart.CursorTextFormatting = "0";
                // Fixed dBµV range with AutoRange.Never, so the Y axis does not refit to the data;
                // SetYView later replaces range and limit through AdjustYAxis.
                yAxisSciChart.VisibleRange = new DoubleRange(-15, 80);
                yAxisSciChart.VisibleRangeLimit = new DoubleRange(-15, 80);
                yAxisSciChart.AutoRange = AutoRange.Never;
            }

            var xAxisSciCart = _sciChart.XAxes[0] as NumericAxis;
            if (xAxisSciCart != null)
            {
                xAxisSciCart.TextFormatting = "#.###";
                xAxisSciCart.CursorTextFormatting = "#.000";
                // Opens on 470–800 MHz inside a pan/zoom limit of 170–1300 MHz.
                xAxisSciCart.VisibleRange = new DoubleRange(470, 800);
                xAxisSciCart.VisibleRangeLimit = new DoubleRange(170, 1300);
                xAxisSciCart.DrawMajorGridLines = false;
                xAxisSciCart.DrawMajorTicks = true;
                xAxisSciCart.DrawLabels = true;
            }

            var yAxisOverview = _overviewChart.YAxes[0] as NumericAxis;
            if (yAxisOverview != null)
            {
                // The overview starts at -10 rather than -15; SetYView later gives both charts the
                // same YAxisMin..YAxisMax.
                yAxisOverview.VisibleRange = new DoubleRange(-10, 80);
                yAxisOverview.VisibleRangeLimit = new DoubleRange(-10, 80);
                yAxisOverview.AutoRange = AutoRange.Never;
            }

            var xAxisOverview = _overviewChart.XAxes[0] as NumericAxis;
            if (xAxisOverview != null)
            {
                xAxisOverview.TextFormatting = "#.###";
                xAxisOverview.CursorTextFormatting = "#.000";
                // With AutoRange.Always the overview's X axis refits to its data, so the
                // VisibleRange set here is only a starting value.
                xAxisOverview.AutoAlignVisibleRange = true;
                xAxisOverview.AutoRange = AutoRange.Always;
                xAxisOverview.VisibleRange = new DoubleRange(470, 800);
                xAxisOverview.VisibleRangeLimit = new DoubleRange(170, 1300);
                xAxisOverview.DrawMajorGridLines = false;
                xAxisOverview.DrawMajorTicks = false;
                xAxisOverview.DrawLabels = false;
            }

            // Creates the squelch line; it appears on the chart only once
            // ShowSquelchAnnotation(true) adds it.
            AddSquelchLevel();
        }

        /// <summary>
        /// Recolours only the first renderable series of each chart; after LoadData that is the
        /// below-threshold line on the main chart and Data on the overview, while the
        /// above-threshold line keeps its own colour.
        /// </summary>
        public override void SetCurveColor( System.Windows.Media.Color color)
        {
            if (_sciChart.RenderableSeries.Count > 0)
            {
                _sciChart.RenderableSeries[0].SeriesColor = color;
            }

            if (_overviewChart.RenderableSeries.Count > 0)
            {
                _overviewChart.RenderableSeries[0].SeriesColor = color;
            }
        }

        /// <summary>
        /// Setting VisibleRange raises VisibleRangeChanged, so the debounced handler from the
        /// constructor later copies the rounded limits into ViewModel.Data.
        /// </summary>
        public override void SetXAxisVisibleRange(double min, double max)
        {
            _sciChart.XAxes[0].VisibleRange = new DoubleRange(min, max);
        }

        /// <summary>
        /// Accepts a minimum only in [170, current maximum); e.g. with a view of 470..800, 100 and
        /// 800 are ignored while 500 is applied.
        /// </summary>
        public void SetXAxisVisibleRangeMin(double min)
        {
            var axis = _sciChart.XAxes[0] as NumericAxis;
            if (axis != null)
            {
                if (min >= 170 && min < (double)axis.VisibleRange.Max)
                {
                    if((double)axis.VisibleRange.Min != min)
                    {
                        // Changes Min on the axis's existing range object instead of assigning a
                        // new range; SetNewVisibleXRange then receives both edges even when
                        // nothing changed.
                        axis.VisibleRange.Min = min;
                    }
                    SetNewVisibleXRange((double)axis.VisibleRange.Min, (double)axis.VisibleRange.Max);
                }
            }
        }

        public void SetXAxisVisibleRangeMax(double max)
        {
            var axis = _sciChart.XAxes[0] as NumericAxis;
            if (axis != null)
            {
                // Accepts a maximum only in (current minimum, 1300]; e.g. with 470..800, 450 and
                // 1400 are ignored.
                if (max > (double)axis.VisibleRange.Min && max <= 1300)
                {
                    if ((double)axis.VisibleRange.Max != max)
                    {
                        axis.VisibleRange.Max = max;
                    }
                    SetNewVisibleXRange((double)axis.VisibleRange.Min, (double)axis.VisibleRange.Max);
                }
            }
        }

        /// <summary>
        /// Replaces the avoided-range boxes: the earlier ones, found by name, are removed from both
        /// charts first so repeated calls do not stack boxes, then one box per range is added to
        /// each chart.
        /// </summary>
        public void UpdateAvoidRangesView(List<RangeFreq> avoidRanges)
        {
            _mainChartAnnotations.RemoveMany(_mainChartAnnotations.Where(x => IsExists(x, NO_SOL_RANGE)));
            _zoomChartAnnotations.RemoveMany(_zoomChartAnnotations.Where(x => IsExists(x, NO_SOL_RANGE)));

            foreach (RangeFreq range in avoidRanges)
            {
                // The -10/80 passed here are overridden by the Y bindings that follow.
                BoxAnnotation annotation = CreateExcludedRangeView(range.StartFreq, range.StopFreq, -10, 80);
                annotation.Name = NO_SOL_RANGE;
                // On the main chart the box spans YAxisMinTvCh..YAxisMax, leaving the TV channel
                // label strip at the bottom uncovered.
                annotation.SetBinding(
                    BoxAnnotation.Y1Property,
                    new Binding("YAxisMax") { Source = this, Mode = BindingMode.OneWay });
                annotation.SetBinding(
                    BoxAnnotation.Y2Property,
                    new Binding("YAxisMinTvCh") { Source = this, Mode = BindingMode.OneWay });

                AddMainChartAnnotation(annotation);

                BoxAnnotation annotationZoom = CreateExcludedRangeView(range.StartFreq, range.StopFreq, -10, 80);
                annotationZoom.Name = NO_SOL_RANGE;
                AddZoomChartAnnotation(annotationZoom);

                // On the overview chart the box spans the full YAxisMin..YAxisMax, since the
                // overview shows no TV channel labels.
                annotationZoom.SetBinding(
                    BoxAnnotation.Y1Property,
                    new Binding("YAxisMax") { Source = this, Mode = BindingMode.OneWay });

                annotationZoom.SetBinding(
                    BoxAnnotation.Y2Property,
                    new Binding("YAxisMin") { Source = this, Mode = BindingMode.OneWay });
            }
        }

        /// <summary>
        /// Dispatcher.Invoke blocks until the UI thread has run the block, so the chart is empty
        /// when this returns, whichever thread called it.
        /// </summary>
        public void ClearChart()
        {
            System.Windows.Application.Current.Dispatcher.Invoke (new Action(() =>
             {
                this.Data?.Clear();
                this.RawScanData?.Clear();

                _sciChart.RenderableSeries.Clear();
                _overviewChart.RenderableSeries.Clear();

                // Undoes LoadData's narrowing of the X limits to the scan's own extent.
                _sciChart.XAxes[0].VisibleRangeLimit = new DoubleRange(170, 1300);
                _overviewChart.XAxes[0].VisibleRangeLimit = new DoubleRange(170, 1300);

                // Without a scan, the scan limits fall back to the solution search limits of the
                // SolutionRangeManager.
                ViewModel.ScanMinimumFrequency = ViewModel.SolutionRangeManager.FindSolutionsMinFreq;
                ViewModel.ScanMaximumFrequency = ViewModel.SolutionRangeManager.FindSolutionsMaxFreq;

                // LoadData passes the computed scan ranges through this same call once new data is
                // loaded.
                ViewModel.SolutionRangeManager.AddScanRanges(null);
             }));
        }

        /// <summary>
        /// Re-adds the no-scan exclusion ranges and rebuilds the series as filled mountains, green
        /// below and red above the threshold on the main chart; the series are created only when
        /// Data has points. Errors are logged, not rethrown.
        /// </summary>
        public void InitGraph()
        {
            if (this._sciChart == null)
            {
                return;
            }

            try
            {
                foreach (var range in this.ViewModel.NoScanRanges)
                {
                    this.ViewModel.AddExclusionRangeToGraph(range, false);
                }

                _sciChart.RenderableSeries.Clear();
                _overviewChart.RenderableSeries.Clear();

                if (Data != null && Data.Count > 0)
                {
                    // Mountain series here, unlike the line series LoadData creates; both plot the
                    // same below/above split.
                    var x = new FastMountainRenderableSeries
                    {
                        DataSeries = _belowSeries,
                        IsHitTestVisible = false,
                        SeriesColor = ViewModel.Data.ScanCurveColor,
                        AreaBrush = Brushes.Green,
                        Opacity = 0.8
                    };
                    _sciChart.RenderableSeries.Add(x);

                    var y = new FastMountainRenderableSeries
                    {
                        DataSeries = _aboveSeries,
                        IsHitTestVisible = false,
                        SeriesColor = ViewModel.Data.ScanCurveColor,
                        AreaBrush = Brushes.Red,
                        Opacity = 0.8
                    };
                    _sciChart.RenderableSeries.Add(y);

                    var z = new FastMountainRenderableSeries
                    {
                        DataSeries = Data,
                        IsHitTestVisible = false,
                        SeriesColor = ViewModel.Data.ScanCurveColor
                    };
                    _overviewChart.RenderableSeries.Add(z);
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex,"InitGraph");
            }
        }

        /// <summary>
        /// Creates a fresh squelch line each call, editable only along Y in steps of 1, spanning
        /// 170–1300 MHz, and stores it in _sqAnnotation.
        /// </summary>
        public void AddSquelchLevel()
        {
            //Horizontal Annotation
            _sqAnnotation = new HorizontalLineAnnotation
            {
                IsEditable = true,
                LabelPlacement = LabelPlacement.Axis,
                LabelTextFormatting = "0",
                ShowLabel = true,
                Stroke = SQUELCH_COLOR,
                YDragStep = 1,
                DragDirections = XyDirection.YDirection,
                X1 = 170,
                X2 = 1300,
                Cursor = Cursors.Arrow,
                StrokeThickness = 2,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };

            // The axis label forwards its mouse events to the line, so pressing and moving on the
            // label reaches the line's own drag handling.
            var lbl = new AnnotationLabel();
            lbl.Cursor = Cursors.Hand;
            lbl.ForceCursor = true;
            lbl.MouseDown += (sender, args) => { _sqAnnotation.RaiseEvent(args); };
            lbl.MouseUp += (sender, args) => { _sqAnnotation.RaiseEvent(args); };
            lbl.MouseMove += (sender, args) => { _sqAnnotation.RaiseEvent(args); };
            _sqAnnotation.AnnotationLabels.Add(lbl);

            // The line's Y comes from ExclusionThreshold and ScanYAxis together, so
            // RfLevelConvertedConverter can express the threshold in the unit shown.
            var binding = new MultiBinding();
            binding.Converter = new RfLevelConvertedConverter();

            var binding1 = new Binding
            {
                Source = ViewModel.Data,
                Path = new PropertyPath("ExclusionThreshold"),
                Mode = BindingMode.OneWay
            };

            var binding2 = new Binding
            {
                Source = ViewModel.Data,
                Path = new PropertyPath("ScanYAxis"),
                Mode = BindingMode.OneWay
            };

            binding.Bindings.Add(binding1);
            binding.Bindings.Add(binding2);

            _sqAnnotation.SetBinding(
                AnnotationBase.Y1Property,
                binding);

            // A drag reports itself as a property change named PositionChanged; other
            // notifications are ignored.
            _sqAnnotation.PropertyChanged += (sender, e) =>
            {
                if (sender is HorizontalLineAnnotation sqAnnotation &&
                    e.PropertyName == nameof(_sqAnnotation.PositionChanged))
                {
                    // The dragged position is rounded to a whole unit, e.g. 42.6 becomes 43, and
                    // passed with the current unit to SetExclusionThreshold.
                    double sqValue = Math.Round((double)sqAnnotation.Y1, 0);
                    ViewModel.Data.SetExclusionThreshold(sqValue, ViewModel.Data.ScanYAxis);
                }
            };
        }

        /// <summary>
        /// Adds or removes the current squelch line; calling twice with the same value changes
        /// nothing.
        /// </summary>
        public void ShowSquelchAnnotation(bool show)
        {
            if (show)
            {
                if (!_mainChartAnnotations.Contains(_sqAnnotation))
                {
                    AddMainChartAnnotation(_sqAnnotation);
                }
            }
            else
            {
                if (_mainChartAnnotations.Contains(_sqAnnotation))
                {
                    _mainChartAnnotations.Remove(_sqAnnotation);
                }
            }
        }

        /// <summary>
        /// Removes every box and label from AddTvChannel and clears their bindings so they stop
        /// following this manager's properties.
        /// </summary>
        public void RemoveTvChannels()
        {
            foreach (IAnnotation annotation in _tvChannelsAnnotations)
            {
                _mainChartAnnotations.Remove(annotation);
                BindingOperations.ClearAllBindings(annotation as DependencyObject);
            }
            _tvChannelsAnnotations.Clear();
        }

        /// <summary>
        /// A null channel is ignored. Adds two annotations per channel: a box over the channel's
        /// frequency span and a label strip beneath it. minY and maxY only seed the Y values; the
        /// bindings below replace them.
        /// </summary>
        public void AddTvChannel(TvChViewModel tvChannelViewModel, double minY, double maxY)
        {
            if (tvChannelViewModel == null)
            {
                return;
            }

            var number = tvChannelViewModel.Range.Name;
            var freqMinMHz = tvChannelViewModel.Range.StartFreq;
            var freqMaxMHz = tvChannelViewModel.Range.StopFreq;

            BoxAnnotation tvChRange = new BoxAnnotation
            {
                X1 = freqMinMHz,
                X2 = freqMaxMHz,
                Y1 = minY +5,
                Y2 = maxY,
                Content = tvChannelViewModel.Range.Name,
                BorderThickness = new Thickness(0.5),
                BorderBrush = TV_CHANNEL_BORDER_COLOR,
                
                Opacity = 0.5,
                IsEditable = false,
                CoordinateMode = AnnotationCoordinateMode.Absolute
            };

            _tvChannelsAnnotations.Add(tvChRange);
            _mainChartAnnotations.Add(tvChRange);

            // Box opacity follows TvChannelsOpacity through TvChannelsOpacityConverter; the label
            // binds the same property without a converter.
            var b2 = new Binding("TvChannelsOpacity")
            {
                Source = this,
                Mode = BindingMode.OneWay,
                Converter = new TvChannelsOpacityConverter()
            };

            tvChRange.SetBinding(AnnotationBase.OpacityProperty, b2);

            // The box spans YAxisMinTvCh..YAxisMax, above the label strip.
            tvChRange.SetBinding(
                AnnotationBase.Y2Property,
                new Binding("YAxisMax") { Source = this, Mode = BindingMode.OneWay });

            tvChRange.SetBinding(
                AnnotationBase.Y1Property,
                new Binding("YAxisMinTvCh") { Source = this, Mode = BindingMode.OneWay });

            // Tooltip text, e.g. name "21" with 470 and 478 gives "CH 21" on one line and "[470 ..
            // 478] MHz" on the next.
            StringBuilder freqMessage = new StringBuilder();
            freqMessage.AppendLine("CH " + number);
            freqMessage.Append(string.Format("[{0} .. {1}] MHz", freqMinMHz, freqMaxMHz));

            // Line with channel number
            TextAnnotation tvChLabel = new TextAnnotation()
            {
                Text = number,
                X1 = freqMinMHz,
                X2 = freqMaxMHz,
                Y1 = minY ,
                Y2 = minY + 5,
                MinWidth = 0,
                BorderThickness = new Thickness(1, 1, 1, 1),
                BorderBrush = Brushes.White,
                Background = tvChannelViewModel.IsSelected ? TV_CHANNEL_NO_SELECTED_COLOR : TV_CHANNEL_SELECTED_COLOR,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0),
                FontSize = 10.5,
                Tag = tvChRange,
                ToolTip = freqMessage.ToString()
            };

            // The label fills the strip from YAxisMin up to YAxisMinTvCh.
            tvChLabel.SetBinding(
                AnnotationBase.Y2Property,
                new Binding("YAxisMinTvCh") { Source = this, Mode = BindingMode.OneWay });

            tvChLabel.SetBinding(
                AnnotationBase.Y1Property,
                new Binding("YAxisMin") { Source = this, Mode = BindingMode.OneWay });

            tvChLabel.SetBinding(AnnotationBase.Y2Property, new Binding("YAxisMinTvCh")
            { Source = this, Mode = BindingMode.OneWay });

            tvChLabel.SetBinding(AnnotationBase.Y1Property, new Binding("YAxisMin")
            { Source = this, Mode = BindingMode.OneWay });

            // Double-clicking the label toggles selection; marking the event handled stops it from
            // going on to the chart.
            tvChLabel.MouseDoubleClick += (sender, e) =>
            {
                tvChannelViewModel.IsSelected = !tvChannelViewModel.IsSelected;
                e.Handled = true;
            };

            // WhenAnyValue emits the current value at once and on every change, so the label's
            // background follows IsSelected no matter which code changes it.
            tvChannelViewModel.WhenAnyValue(x => x.IsSelected).Subscribe(x =>
            {
                tvChLabel.Background = x ? TV_CHANNEL_NO_SELECTED_COLOR : TV_CHANNEL_SELECTED_COLOR;
            });

            // The box is transparent except while the mouse is over its label, where the trigger
            // makes it light green; the trigger watches the label, not the box.
            Style boxStyle = new Style(typeof(BoxAnnotation));
            boxStyle.Setters.Add(new Setter(Control.BackgroundProperty, TV_CHANNEL_NO_SELECTED_COLOR));

            DataTrigger dataTrigger = new DataTrigger
            {
                Binding = new Binding("IsMouseOver") { Source = tvChLabel },
                Value = true
            };

            dataTrigger.Setters.Add(new Setter(Control.BackgroundProperty, TV_CHANNEL_MOUSE_OVER_COLOR));
            boxStyle.Triggers.Add(dataTrigger);
            tvChRange.Style = boxStyle;

            // The label's context menu offers "Clear all", which clears every TV channel selection
            // through the SolutionRangeManager.
            tvChLabel.ContextMenu = new ContextMenu();
            MenuItem ContextMenuItem1 = new MenuItem { Header = "Clear all" };
            ContextMenuItem1.Click += (object sender, RoutedEventArgs e) =>
            {
                ViewModel.SolutionRangeManager.ClearAllTvChannelsSelections();
            };
            tvChLabel.ContextMenu.Items.Add(ContextMenuItem1);

            Binding b3 = new Binding("TvChannelsOpacity")
            {
                Source = this,
                Mode = BindingMode.OneWay
            };

            tvChLabel.SetBinding(AnnotationBase.OpacityProperty, b3);

            _tvChannelsAnnotations.Add(tvChLabel);
            _mainChartAnnotations.Add(tvChLabel);
        }

        /// <summary>
        /// Parses a ';'-separated scan file on the thread pool. The first line's first field must
        /// read "freq2d" (trimmed, any case), otherwise the result is null. Errors are logged and
        /// rethrown, which faults the returned task.
        /// </summary>
        public Task<XyDataSeries> LoadCsvScanFile(string fname)
        {
            return Task.Run(() =>
            {
                try
                {
                    using (StreamReader f = File.OpenText(fname))
                    {
                        // An empty file yields a null line here, and the resulting exception
                        // faults the task.
                        string[] fields = f.ReadLine().Split(new char[] { ';' });
                        if (fields[0].Trim().ToLower() == "freq2d")
                        {
                            int fcount = 0;
                            fields = f.ReadLine().Split(new char[] { ';' });
                            // The second line holds the number of data lines, followed by four
                            // header values that are parsed only to check them: a non-numeric one
                            // makes .Value throw and the load fails.
                            fcount = int.Parse(fields[0]);
                            _ = ParseFromText(fields[1]).Value;
                            _ = ParseFromText(fields[2]).Value;
                            _ = ParseFromText(fields[3]).Value;
                            _ = ParseFromText(fields[4]).Value;
                            // Starts far above any real step so the first positive difference
                            // between two lines replaces it.
                            double minRfGapFreq = 10000000;
                            double prevFreqMHz = -1;
                            double currFreqMHz = 0; ;
                            Dictionary<double, double> rssiMax = new Dictionary<double, double>();

                            for (int i = 0; i < fcount; i++)
                            {
                                fields = f.ReadLine().Split(new char[] { ';' });

                                // Frequencies are rounded to 6 decimals so that equal frequencies
                                // written slightly differently share one dictionary key.
                                currFreqMHz = Math.Round(ParseFromText(fields[0]).Value, 6);

                                // Fields 3 and 4 each hold a level; the higher one is kept per
                                // frequency, and a bad field is logged and skipped without
                                // dropping the line.
                                for (int j = 3; j <= 4; j++)
                                {
                                    try
                                    {
                                        ParseCsvLineField(currFreqMHz, fields[j],  rssiMax);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteStringToLog(ex, "LoadCsvScanFile");
                                    }
                                }

                                if (prevFreqMHz != -1)
                                {
                                    // Only increasing steps count, so a line that goes back in
                                    // frequency cannot make the step zero or negative.
                                    if (currFreqMHz - prevFreqMHz > 0 && currFreqMHz - prevFreqMHz < minRfGapFreq) //защита от инверсного прохода
                                    {
                                        minRfGapFreq = (double)Math.Round(currFreqMHz - prevFreqMHz, 6);
                                    }
                                }

                                prevFreqMHz = currFreqMHz;
                            }

                            var dataSeries = new XyDataSeries();

                            dataSeries.SeriesName = "RSSI";

                            // Points are emitted in frequency order. Where two keys are further
                            // apart than the smallest step, the gap is filled at that step with
                            // level -1000, e.g. with step 0.1 between 100.0 and 100.4 the points
                            // 100.1, 100.2 and 100.3 are added. LoadData later treats such points
                            // as holes.
                            List<double> keys = rssiMax.Keys.ToList();
                            keys.Sort();
                            double pos = -1;
                            foreach (var key in keys)
                            {
                                if (pos != -1)
                                {
                                    if (Math.Round(key - pos, 6) > minRfGapFreq)
                                    {
                                        while (Math.Round(pos + minRfGapFreq, 6) < key)
                                        {
                                            pos = Math.Round(pos + minRfGapFreq, 6);
                                            dataSeries.Append(pos, -1000);
                                        }
                                    }
                                }
                                pos = key;
                                dataSeries.Append(key, rssiMax[key]);
                            }

                            return dataSeries;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex, "LoadCsvScanFile");
                    throw ex;
                }
            });
        }

        /// <summary>
        /// Clears the chart first, so null or empty data leaves it empty. Otherwise it cuts the
        /// scan into ranges at points below -10, hands them to the SolutionRangeManager, and
        /// rebuilds both charts for the new data. Exceptions are rethrown.
        /// </summary>
        public void LoadData(XyDataSeries data, bool isValid = true)
        {
            try
            {
                Console.WriteLine("Loading scan data...");

                List<RangeFreq> ranges = new List<RangeFreq>();

                ClearChart();

                if (data == null || data.Count == 0)
                {
                    return;
                }
                // Only the first range is clamped up to 170 MHz; later ranges start at the first
                // point after a hole.
                double from = data.XValues[0] > 170 ? data.XValues[0] : 170;
                double endX;

                for (int i = 0; i < data.Count; i++)
                {
                    // A point below -10 closes the current range at the previous point and skips
                    // the rest of the hole. E.g. X 200..204 with Y 5, 5, -1000, -1000, 7 gives
                    // ranges 200..201 and 204..204.
                    if (data.YValues[i] < -10)
                    {
                        // A hole at index 0 closes no range; from simply moves to the first point
                        // after it.
                        if (i > 0)
                        {
                            endX = data.XValues[i - 1];
                            ranges.Add(new RangeFreq("ScanRange", from, endX, 0, false));
                        }
                        while (i < data.Count && data.YValues[i] < -10)
                        {
                            i++;
                        }

                        if (i == data.Count)
                        {
                            // NaN marks that the scan ended inside a hole, so no final range is
                            // added.
                            from = double.NaN;
                            break;
                        }

                        from = data.XValues[i];
                        // Steps back one so that the loop's increment lands on the point after the
                        // hole instead of skipping it.
                        i--;
                    }
                }

                // The last range ends at the last X, even when the scan has no holes; it is
                // skipped when the scan ends in a hole.
                if (!double.IsNaN(from))
                {
                    ranges.Add(new RangeFreq("ScanRange", from, data.XValues.Last(), 0, false));
                }

                // The scan limits come from the raw first and last X, even when those lie below
                // 170 MHz or inside a hole.
                ViewModel.ScanMinimumFrequency = data.XValues[0];
                ViewModel.ScanMaximumFrequency = data.XValues[data.XValues.Count - 1];

                ViewModel.SolutionRangeManager.AddScanRanges(ranges);

                // RawScanData must be set before the rebuild, which derives Data and both
                // threshold series from it.
                this.RawScanData = data;
                this.UpdateScanDataToYAxisView();

                if (this.Data != null && this.Data.Count > 0)
                {
                    // Series are created on the UI thread: the below part in the curve colour and
                    // the above part in yellow on the main chart, and Data on the overview.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        _sciChart.RenderableSeries.Clear();
                        _overviewChart.RenderableSeries.Clear();

                        var x = new FastLineRenderableSeries
                        {
                            DataSeries = _belowSeries,
                            IsHitTestVisible = false,
                            SeriesColor = ViewModel.Data.ScanCurveColor,
                            Opacity = 1,
                            AntiAliasing = true
                        };
                        _sciChart.RenderableSeries.Add(x);

                        var y = new FastLineRenderableSeries
                        {
                            DataSeries = _aboveSeries,
                            IsHitTestVisible = false,
                            SeriesColor = Colors.Yellow,
                            Opacity = 1,
                            AntiAliasing = true
                        };
                        _sciChart.RenderableSeries.Add(y);

                        // Both charts' X limits are narrowed to the scan's extent; ClearChart
                        // resets them to 170–1300.
                        _sciChart.XAxes[0].VisibleRangeLimit =
                            new DoubleRange(ViewModel.ScanMinimumFrequency, ViewModel.ScanMaximumFrequency);

                        var z = new FastLineRenderableSeries
                        {
                            DataSeries = this.Data,
                            IsHitTestVisible = false,
                            SeriesColor = ViewModel.Data.ScanCurveColor,
                            Opacity = 1,
                            AntiAliasing = true
                        };
                        _overviewChart.RenderableSeries.Add(z);

                        _overviewChart.XAxes[0].VisibleRangeLimit =
                            new DoubleRange(ViewModel.ScanMinimumFrequency, ViewModel.ScanMaximumFrequency);
                        // Only data flagged valid switches the frequency layout to RF_SORTED.
                        if (isValid)
                        {
                            ViewModel.Data.FrequencyLayout = FreqLayout.RF_SORTED;
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Rebuilds Data and both threshold series; the threshold comes from
        /// ViewModel.Data.ExclusionThreshold, read inside UpdateScanDataToYAxisView.
        /// </summary>
        public void UpdateGraph(double sqThreshold)
        {
            UpdateScanDataToYAxisView();
        }

        /// <summary>
        /// Refills Data from RawScanData in the current unit, then walks neighbouring points to
        /// split the curve at the exclusion threshold. If anything throws, the catch leaves the
        /// series as far as they were filled, e.g. with empty raw data all three stay empty.
        /// </summary>
        private void UpdateScanDataToYAxisView()
        {
            try
            {
                this.Data.Clear();
                _belowSeries.Clear();
                _aboveSeries.Clear();

                if (this.RawScanData != null)
                {
                    if (_yAxisView == ScanYAxis.dBuV)
                    {
                        this.Data.Append(RawScanData.XValues, RawScanData.YValues);
                    }
                    else
                    {
                        for (int i = 0; i < RawScanData.Count; i++)
                        {
                            this.Data.Append(RawScanData.XValues[i], InterModulationData.dBuV2dBm(RawScanData.YValues[i]));
                        }
                    }

                    double sqThreshold = ViewModel.Data.ExclusionThreshold;

                    // Stops one short of the end because each step looks at the next point; the
                    // last point is added after the loop.
                    for (int i = 0; i < this.Data.Count - 1; i++)
                    {
                        double x0 = this.Data.XValues[i];
                        double x1 = this.Data.XValues[i + 1];
                        double y0 = this.Data.YValues[i];
                        double y1 = this.Data.YValues[i + 1];

                        bool p1 = y0 <= sqThreshold;
                        bool p2 = y1 <= sqThreshold;

                        // A point at exactly the threshold counts as below; the other series gets
                        // NaN there so its line is broken.
                        if (p1)
                        {
                            _belowSeries.Append(x0, y0);
                            _aboveSeries.Append(x0, double.NaN);
                        }
                        else
                        {
                            _aboveSeries.Append(x0, y0);
                            _belowSeries.Append(x0, double.NaN);
                        }

                        // When the segment crosses the threshold, the crossing is interpolated and
                        // added to both series so the two parts join. E.g. threshold 40 with (100,
                        // 30) and (101, 50): ratio = 10 / 20 = 0.5, so (100.5, 40) is added to
                        // both.
                        if (p1 != p2)
                        {
                            double deltaY = y1 - y0;
                            double deltaX = x1 - x0;
                            double ratio = (sqThreshold - y0) / deltaY;
                            double px = x0 + ratio * deltaX;

                            _aboveSeries.Append(px, sqThreshold);
                            _belowSeries.Append(px, sqThreshold);
                        }
                    }

                    double lastX = this.Data.XValues[this.Data.Count - 1];
                    double lastY = this.Data.YValues[this.Data.Count - 1];

                    if (lastY <= sqThreshold)
                    {
                        _belowSeries.Append(lastX, lastY);
                        _aboveSeries.Append(lastX, double.NaN);
                    }
                    else
                    {
                        _aboveSeries.Append(lastX, lastY);
                        _belowSeries.Append(lastX, double.NaN);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The Contains check keeps an annotation from being added twice; AddZoomChartAnnotation
        /// has no such check.
        /// </summary>
        private void AddMainChartAnnotation(IAnnotation annotation)
        {
            if (!_mainChartAnnotations.Contains(annotation))
            {
                Console.WriteLine($"Adding Main Annotation: {annotation.X1}..{annotation.X2}");
                _mainChartAnnotations.Add(annotation);
            }
        }

        private void AddZoomChartAnnotation(IAnnotation annotation)
        {
            Console.WriteLine($"Adding Zoom Annotation: {annotation.X1}..{annotation.X2}");
            _zoomChartAnnotations.Add(annotation);
        }

        /// <summary>
        /// Keeps the largest level seen per frequency, e.g. 35 and then 41 at the same frequency
        /// leave 41; a non-numeric field adds nothing.
        /// </summary>
        private void ParseCsvLineField(double freqMhz, string field,  Dictionary<double, double> rssiMax)
        {
            double? freal = ParseFromText(field);

            if (freal != null)
            {
                if (!rssiMax.ContainsKey(freqMhz))
                {
                    rssiMax.Add(freqMhz, (double)freal);
                }
                else
                {
                    if(rssiMax[freqMhz]<(double)freal)
                    {
                        rssiMax[freqMhz] = (double)freal;
                    }
                }
            }
        }

        /// <summary>
        /// Turns a level or frequency string into a number, or null when it is not numeric. Spaces
        /// are removed; any ASCII letter gives null; a comma counts as a decimal point.
        /// </summary>
        private double? ParseFromText(string sTextValue)
        {
            string stext = sTextValue.Replace(" ", "");

            if (stext == "")
            {
                return null;
            }

            for (int i = 0; i < stext.Length; i++)
            {
                if ((stext[i] >= 'a' && stext[i] <= 'z') || (stext[i] >= 'A' && stext[i] <= 'Z'))
                {
                    //здесь не числовое значение
                    return null;
                }
            }

            stext = stext.Replace(',', '.');

            // With more than one dot, all but the last are dropped as thousands separators, e.g.
            // "1.234,5" becomes "1.234.5" and then "1234.5".
            string[] fields = stext.Split(new char[] { '.' });
            if (fields.Count() > 2)
            {
                stext = "";
                for (int i = 0; i < fields.Count() - 1; i++)
                {
                    stext += fields[i];
                }
                stext = stext + "." + fields[fields.Count() - 1];
            }

            // One leading minus is allowed; any other character that is not a digit or a dot gives
            // null.
            int pos = 0;
            if (stext[pos] == '-')
            {
                pos++;
            }

            while (pos < stext.Length)
            {
                if ((stext[pos] < '0' || stext[pos] > '9') && stext[pos] != '.')
                {
                    return null;
                }
                pos++;
            }

            // Parsed with the invariant culture because the decimal separator has already been
            // made a dot.
            return double.Parse(stext, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Removes only the solution lines placed by AddFoundedSolutionsToGraph, on both charts.
        /// </summary>
        public void ClearSolutionsFromChart()
        {
            ClearAnnotations(_mainSolutionAnnotations, _mainChartAnnotations);
            ClearAnnotations(_zoomSolutionAnnotations, _zoomChartAnnotations);
        }

        /// <summary>
        /// Builds a labelled line for the main chart; its label shows if ShowSolutionFrequency is
        /// set at creation, and the ShowSolutionFrequency method changes that later. The name
        /// suffix comes from the shared static counter.
        /// </summary>
        private VerticalLineAnnotation CreateMainFrequencyAnnotation(string name, double frequency, Brush brush)
        {
            var line = new VerticalLineAnnotation
            {
                Name = $"{name}_{annotation++}",
                Stroke = brush,
                FontSize = 10,
                LabelPlacement = LabelPlacement.TopRight,
                ShowLabel = ViewModel.Data.ShowSolutionFrequency,
                X1 = frequency,
                X2 = frequency,
                Y1 = 80,
                Y2 = -10,
                LabelValue = frequency,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalContentAlignment = VerticalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                LabelTextFormatting = "#.000"
            };

            return line;
        }

        /// <summary>
        /// Overview version of the frequency line: smaller font and no label.
        /// </summary>
        private VerticalLineAnnotation CreateZoomFrequencyAnnotation(string name, double frequency, Brush brush)
        {
            var line = new VerticalLineAnnotation
            {
                Name = $"Zoom_{name}_{annotation++}",
                Stroke = brush,
                FontSize = 8,
                ShowLabel = false,
                X1 = frequency,
                X2 = frequency,
                Y1 = 80,
                Y2 = -10,
                LabelValue = frequency,
                LabelTextFormatting = "#.000"
            };

            return line;
        }

        /// <summary>
        /// Removes the listed annotations from the given collection and then empties the list; an
        /// annotation not in the collection is skipped by Remove.
        /// </summary>
        private void ClearAnnotations(List<IAnnotation> list, AnnotationCollection annotations)
        {
            foreach (var annotation in list)
            {
                annotations.Remove(annotation);
            }
            list.Clear();
        }

        /// <summary>
        /// Rebuilds all imposed and avoided frequency lines from scratch on each call, so the
        /// charts always match the lists passed in.
        /// </summary>
        internal void UpdatedImposedAvoidedFrequencies(List<FrequencyViewModel> imposedFrequencies,
                                                List<FrequencyViewModel> avoidedFrequencies)
        {
            // Clear existing annotations
            ClearAnnotations(_mainImposedFrequenciesAnnotations, _mainChartAnnotations);
            ClearAnnotations(_zoomImposedFrequenciesAnnotations, _zoomChartAnnotations);
            ClearAnnotations(_mainAvoidedFrequenciesAnnotations, _mainChartAnnotations);
            ClearAnnotations(_zoomAvoidedFrequenciesAnnotations, _zoomChartAnnotations);

            // Update frequencies
            UpdateFrequencies(imposedFrequencies, _mainImposedFrequenciesAnnotations, "ImposedMain", Brushes.Yellow, true);
            UpdateFrequencies(imposedFrequencies, _zoomImposedFrequenciesAnnotations, "ImposedZoom", Brushes.Yellow, false);
            UpdateFrequencies(avoidedFrequencies, _mainAvoidedFrequenciesAnnotations, "AvoidedMain", Brushes.Red, true);
            UpdateFrequencies(avoidedFrequencies, _zoomAvoidedFrequenciesAnnotations, "AvoidedZoom", Brushes.Red, false);

            // Add newly created annotations
            _mainChartAnnotations.AddRange(_mainImposedFrequenciesAnnotations);
            _zoomChartAnnotations.AddRange(_zoomImposedFrequenciesAnnotations);
            _mainChartAnnotations.AddRange(_mainAvoidedFrequenciesAnnotations);
            _zoomChartAnnotations.AddRange(_zoomAvoidedFrequenciesAnnotations);
        }

        /// <summary>
        /// Creates one line per frequency in the given list, converting kHz to MHz with 3 decimals,
        /// and appends it to the destination list; adding it to a chart is left to the caller.
        /// </summary>
        private void UpdateFrequencies(
                        List<FrequencyViewModel> list,
                        List<IAnnotation> destinationList,
                        string name,
                        SolidColorBrush brush,
                        bool isMain)
        {
            foreach (var frequency in list)
            {
                VerticalLineAnnotation annotation;

                if (isMain)
                {
                    annotation = CreateMainFrequencyAnnotation(name, DataConverter.FreqKHzToMHz(frequency.FrequencyKHz, 3), brush);
                    // Main-chart lines span from YAxisMax down to a minimum that
                    // ScanYAxisViewToSolutionMinConverter derives from the current unit; overview
                    // lines keep their fixed 80..-10.
                    annotation.SetBinding(
                        AnnotationBase.Y1Property,
                        new Binding("YAxisMax") { Source = this, Mode = BindingMode.OneWay });

                    annotation.SetBinding(
                        AnnotationBase.Y2Property,
                        new Binding("ScanYAxis")
                        { Source = ViewModel.Data, Mode = BindingMode.OneWay, Converter = new ScanYAxisViewToSolutionMinConverter() });
                }
                else
                {
                    annotation = CreateZoomFrequencyAnnotation(name, DataConverter.FreqKHzToMHz(frequency.FrequencyKHz, 3), brush);
                }

                // Tag keeps the source view model, so the line can be traced back to its
                // frequency.
                annotation.Tag = frequency;

                // The highest Z index draws these lines above the other annotations.
                Panel.SetZIndex(annotation, int.MaxValue);
                destinationList.Add(annotation);
            }
        }

        /// <summary>
        /// Adds a main and an overview line per solution; lines already placed stay, and
        /// ClearSolutionsFromChart or RemoveSolutionsFromGraph remove them.
        /// </summary>
        public void AddFoundedSolutionsToGraph(List<SolutionViewModel> solutions)
        {
            foreach (var solution in solutions)
            {
                // Compared with the shared Transparent brush instance; the colour chosen here is
                // only the starting stroke, after which the Background binding through
                // SolutionColorConverter takes over.
                var color = solution.Background != Brushes.Transparent ? solution.Background : SOLUTION_DEFAULT_COLOR;
                var frequency = DataConverter.FreqHzToMHz(solution.Solution.Frequency, 3);

                var mainLine = new VerticalLineAnnotation
                {
                    Name = $"Main_{annotation++}",
                    Stroke = color,
                    FontSize = 10,
                    LabelPlacement = LabelPlacement.TopRight,
                    ShowLabel = ViewModel.Data.ShowSolutionFrequency,
                    X1 = frequency,
                    X2 = frequency,
                    Y1 = 80,
                    Y2 = -10,
                    Tag = solution,
                    LabelValue = frequency,

                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalContentAlignment = VerticalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Stretch,
                    LabelTextFormatting = "#.000"
                };

                // These bindings keep the line following the solution: colour from Background,
                // hidden when IsVisible is false, position and label from Solution.Frequency in
                // MHz.
                mainLine.SetBinding(LineAnnotationBase.StrokeProperty, new Binding("Background")
                { Source = solution, Mode = BindingMode.OneWay, Converter = new SolutionColorConverter() });

                mainLine.SetBinding(AnnotationBase.IsHiddenProperty, new Binding("IsVisible")
                { Source = solution, Mode = BindingMode.OneWay, Converter = new InvertBooleanConverter() });

                mainLine.SetBinding(AnnotationBase.X1Property, new Binding("Frequency")
                { Source = solution.Solution, Mode = BindingMode.OneWay, Converter = new HzToMhzConverter() });

                mainLine.SetBinding(AnnotationBase.X2Property, new Binding("Frequency")
                { Source = solution.Solution, Mode = BindingMode.OneWay, Converter = new HzToMhzConverter() });

                mainLine.SetBinding(AnnotationBase.Y1Property, new Binding("YAxisMax")
                { Source = this, Mode = BindingMode.OneWay });

                mainLine.SetBinding(AnnotationBase.Y2Property, new Binding("ScanYAxis")
                { Source = ViewModel.Data, Mode = BindingMode.OneWay, Converter = new ScanYAxisViewToSolutionMinConverter() });

                mainLine.SetBinding(LineAnnotationWithLabelsBase.LabelValueProperty, new Binding("Frequency")
                { Source = solution.Solution, Mode = BindingMode.OneWay, Converter = new HzToMhzConverter() });

                _mainSolutionAnnotations.Add(mainLine);

                // The overview line copies the main line's starting values once; its Y values are
                // not bound, while its colour, visibility and X are.
                var zoomLine = new VerticalLineAnnotation
                {
                    Name = $"Zoom_{annotation++}",
                    Stroke = color,
                    FontSize = 8,
                    ShowLabel = false,
                    X1 = mainLine.X1,
                    X2 = mainLine.X2,
                    Y1 = mainLine.Y1,
                    Y2 = mainLine.Y2,
                    LabelValue = mainLine.LabelValue,
                    LabelTextFormatting = mainLine.LabelTextFormatting,
                    Tag = solution
                };

                zoomLine.SetBinding(LineAnnotationBase.StrokeProperty, new Binding("Background")
                { Source = solution, Mode = BindingMode.OneWay, Converter = new SolutionColorConverter() });

                zoomLine.SetBinding(AnnotationBase.IsHiddenProperty, new Binding("IsVisible")
                { Source = solution, Mode = BindingMode.OneWay, Converter = new InvertBooleanConverter() });

                zoomLine.SetBinding(AnnotationBase.X1Property, new Binding("Frequency")
                { Source = solution.Solution, Mode = BindingMode.OneWay, Converter = new HzToMhzConverter() });

                zoomLine.SetBinding(AnnotationBase.X2Property, new Binding("Frequency")
                { Source = solution.Solution, Mode = BindingMode.OneWay, Converter = new HzToMhzConverter() });

                _zoomSolutionAnnotations.Add(zoomLine);
            }

            // The lists grow across calls, so only lines not yet in a collection are added.
            _mainChartAnnotations.AddRange(_mainSolutionAnnotations.Where(a => !_mainChartAnnotations.Contains(a)).ToList());
            _zoomChartAnnotations.AddRange(_zoomSolutionAnnotations.Where(a => !_zoomChartAnnotations.Contains(a)).ToList());
        }

        /// <summary>
        /// Finds the lines whose Tag is the same solution object, taking the first match in each
        /// list, clears their bindings so they stop following the view model, and removes them from
        /// chart and list.
        /// </summary>
        public void RemoveSolutionsFromGraph(List<SolutionViewModel> solutions)
        {
            foreach (SolutionViewModel solution in solutions)
            {
                VerticalLineAnnotation mainSolution =
                    (VerticalLineAnnotation)_mainSolutionAnnotations.FirstOrDefault(x =>
                                                                    ((VerticalLineAnnotation)x).Tag == solution);
                VerticalLineAnnotation zoomSolution =
                    (VerticalLineAnnotation)_zoomSolutionAnnotations.FirstOrDefault(x =>
                                                                    ((VerticalLineAnnotation)x).Tag == solution);

                if (mainSolution != null)
                {
                    mainSolution.Foreground = Brushes.Red;
                    BindingOperations.ClearBinding(mainSolution, VerticalLineAnnotation.StrokeProperty);
                    BindingOperations.ClearBinding(mainSolution, VerticalLineAnnotation.IsHiddenProperty);
                    BindingOperations.ClearBinding(mainSolution, VerticalLineAnnotation.X1Property);
                    BindingOperations.ClearBinding(mainSolution, VerticalLineAnnotation.X2Property);
                    BindingOperations.ClearBinding(mainSolution, VerticalLineAnnotation.LabelValueProperty);
                    _mainChartAnnotations.Remove(mainSolution);
                    _mainSolutionAnnotations.Remove(mainSolution);
                    mainSolution = null;
                }

                if (zoomSolution != null)
                {
                    BindingOperations.ClearBinding(zoomSolution, VerticalLineAnnotation.StrokeProperty);
                    BindingOperations.ClearBinding(zoomSolution, VerticalLineAnnotation.IsHiddenProperty);
                    BindingOperations.ClearBinding(zoomSolution, VerticalLineAnnotation.X1Property);
                    BindingOperations.ClearBinding(zoomSolution, VerticalLineAnnotation.X2Property);
                    _zoomChartAnnotations.Remove(zoomSolution);
                    _zoomSolutionAnnotations.Remove(zoomSolution);
                    zoomSolution = null;
                }
            }
        }

        /// <summary>
        /// Shows or hides the labels of all main-chart solution, imposed and avoided lines. The
        /// paired GrowBy calls with opposite fractions apply and then roughly undo a tiny change to
        /// the visible range.
        /// </summary>
        public void ShowSolutionFrequency(bool show)
        {
            foreach (VerticalLineAnnotation line in _mainSolutionAnnotations.Cast<VerticalLineAnnotation>())
            {
                line.ShowLabel = show;
            }
            foreach (VerticalLineAnnotation line in _mainImposedFrequenciesAnnotations.Cast<VerticalLineAnnotation>())
            {
                line.ShowLabel = show;
            }
            foreach (VerticalLineAnnotation line in _mainAvoidedFrequenciesAnnotations.Cast<VerticalLineAnnotation>())
            {
                line.ShowLabel = show;
            }
            _sciChart.XAxes[0].VisibleRange.GrowBy(0.001, -0.001);
            _sciChart.XAxes[0].VisibleRange.GrowBy(-0.001, 0.001);
        }

        /// <summary>
        /// Static, so names stay distinct across every instance; it is never reset.
        /// </summary>
        private static int annotation = 0;

        /// <summary>
        /// Grey, half-transparent, non-editable box in absolute chart coordinates, shared by the
        /// avoided and excluded ranges.
        /// </summary>
        private BoxAnnotation CreateExcludedRangeView(double x1, double x2, double y1 = -10, double y2 = 80)
        {
            BoxAnnotation excludedRange = new BoxAnnotation
            {
                X1 = x1,
                X2 = x2,
                Y1 = y1,
                Y2 = y2,
                BorderThickness = new Thickness(0.5),
                BorderBrush = TV_CHANNEL_BORDER_COLOR,
                Background = EXCLUSION_RANGE_COLOR,
                Opacity = 0.5,
                IsEditable = false,
                CoordinateMode = AnnotationCoordinateMode.Absolute
            };
            return excludedRange;
        }

        /// <summary>
        /// Values below 170 MHz are ignored, e.g. 150 leaves the start unchanged; the chart is not
        /// touched.
        /// </summary>
        public void ChangeLowerSolutionLimitRange(double lowerSolutionLimitMHz)
        {
            if (lowerSolutionLimitMHz < 170) return;
            _calculationRange.StartFreq = lowerSolutionLimitMHz;
        }

        /// <summary>
        /// Values above 1300 MHz are ignored; like the lower limit, this only updates
        /// _calculationRange.
        /// </summary>
        public void ChangeUpperSolutionLimitRange(double upperSolutionLimitMHz)
        {
            if (upperSolutionLimitMHz > 1300) return;
            _calculationRange.StopFreq = upperSolutionLimitMHz;
        }

        /// <summary>
        /// Returns the level in Data at a frequency, in the current unit, or null outside the data
        /// or when no grid neighbours exist. An exact X match is returned as is; otherwise the
        /// first two points give the grid step and the two grid points around the frequency are
        /// interpolated.
        /// </summary>
        public double? GetNoiseLevelOnFrequency(double freqMhz)
        {
            var ret = default(double?);
            if (this.Data.XValues.Count > 0 &&
                freqMhz >= this.Data.XValues[0] &&
                freqMhz <= this.Data.XValues[this.Data.XValues.Count - 1])
            {
                int ind = this.Data.XValues.IndexOf(freqMhz);
                if (ind < 0)
                {
                    // Assumes the X values lie on multiples of this step; if they do not, the
                    // neighbours are not found and the result stays null. E.g. step 0.025 and
                    // 470.010 give neighbours 470.000 and 470.025.
                    double freqGap = Math.Round(this.Data.XValues[1] - this.Data.XValues[0], 3);
                    double mod = Math.Round(freqMhz % freqGap, 3);                    
                    double freqMHz1 = Math.Round(freqMhz-mod,3);
                    double freqMHz2 = Math.Round(freqMHz1 + freqGap, 3);
                    int ind1 = this.Data.XValues.IndexOf(freqMHz1);
                    int ind2 = this.Data.XValues.IndexOf(freqMHz2);
                    if (ind1 >= 0 && ind2 >= 0)
                    {
                        double noise1 = this.Data.YValues[ind1];
                        double noise2 = this.Data.YValues[ind2];

                        // E.g. levels 30 and 40 at 470.000 and 470.025 for 470.010: (30 × 0.015 +
                        // 40 × 0.010) / 0.025 = 34; the result is rounded to a whole unit.
                        if(noise1==noise2)
                        {
                            ret = noise1;
                        }
                        else
                        {
                            //линейная интерполяция
                            ret = Math.Round((noise1 * (freqMHz2 - freqMhz) + noise2 * (freqMhz - freqMHz1)) / (freqMHz2 - freqMHz1), 0);
                        }
                    }
                }
                else
                {
                    ret = this.Data.YValues[ind];
                }
            }

            return ret;
        }

        /// <summary>
        /// Sets the Y limits for the unit from the same dBµV span of -15..80, with a label strip
        /// for TV channels from -15 to -10 dBµV; an unknown unit returns before anything changes.
        /// Then applies the range to both charts and rebuilds Data.
        /// </summary>
        internal void SetYView(ScanYAxis view)
        {
            string unit;
            switch (view)
            {
                case ScanYAxis.dBuV:
                    this.YAxisMin = -15;
                    this.YAxisMax = 80;
                    this.YAxisMinTvCh = this.YAxisMin + 5;
                    unit = "dBµV";
                    break;
                case ScanYAxis.dBm:
                    this.YAxisMin = InterModulationData.dBuV2dBm(-15);
                    this.YAxisMax = InterModulationData.dBuV2dBm(80);
                    this.YAxisMinTvCh = InterModulationData.dBuV2dBm(-10);
                    unit = "dBm";
                    break;
                default: return;
            }

            this._yAxisView = view;

            // Direct casts, so both Y axes must be NumericAxis here, unlike the as-casts in
            // ChartInit.
            this.AdjustYAxis((NumericAxis)_sciChart.YAxes[0], unit);
            this.AdjustYAxis((NumericAxis)_overviewChart.YAxes[0], unit);
            this.UpdateScanDataToYAxisView();
        }

        /// <summary>
        /// Range and limit are made equal, so the user cannot zoom or pan the Y axis beyond the
        /// unit's span.
        /// </summary>
        private void AdjustYAxis(NumericAxis axisY, string unit)
        {
            DebugAssert.Assert(axisY != null, "");
            axisY.VisibleRange = new DoubleRange(this.YAxisMin, this.YAxisMax);
            axisY.VisibleRangeLimit = new DoubleRange(this.YAxisMin, this.YAxisMax);                        
        }

        /// <summary>
        /// Zooms to ±5 MHz around the frequency, e.g. 500 gives 495..505, and makes the solution
        /// line whose X1 equals it exactly blink. If none matches, only the zoom happens.
        /// </summary>
        public void HighlightSolution(double frequency)
        {
            SetXAxisVisibleRange(frequency - 5, frequency + 5);

            VerticalLineAnnotation imposedFrequency = null;
            var solution = _mainSolutionAnnotations
                .Find(x => (double)x.X1 == frequency) as VerticalLineAnnotation;
            var imposed = _mainImposedFrequenciesAnnotations
                .Find(x => (double)x.X1 == frequency) as VerticalLineAnnotation;

            if (solution != null)
            {
                imposedFrequency = imposed;
                IDisposable tmrBlink = null;
                // Ticks arrive every 500 ms as 0, 1, 2, ...; even ticks remove the line and odd
                // ones add it back. At tick 10, about 5.5 s in, the line is put back and the timer
                // disposed.
                tmrBlink = Observable.Interval(TimeSpan.FromMilliseconds(500))
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(x =>
                    {
                        if (x % 2 != 0)
                        {
                            AddMainChartAnnotation(solution);
                        }
                        else
                        {
                            _mainChartAnnotations.Remove(solution);
                        }
                        if (x >= 10)
                        {
                            AddMainChartAnnotation(solution);
                            tmrBlink?.Dispose();
                            tmrBlink = null;
                            if (imposedFrequency != null)
                            {
                                imposedFrequency.Opacity = 1;
                            }
                        }
                    });
                // An imposed line at the same frequency is hidden while the solution blinks and
                // made visible again at the last tick.
                if (imposedFrequency != null)
                {
                    imposedFrequency.Opacity = 0;
                }
            }
        }

        /// <summary>
        /// Only a BoxAnnotation with exactly this Name matches; annotations of any other type never
        /// do.
        /// </summary>
        internal static bool IsExists(IAnnotation annotation, string name)
        {
            var box = annotation as BoxAnnotation;
            return box != null && box.Name == name;
        }
    }
}
