/*
 * Code-behind for the scan window: it enables or disables the scan controls by device count and
 * starts or stops scanning on each checked device through plugin objects looked up by device
 * model. It also builds WPF styles in code for the toolkit chart's data points, axis labels and
 * grid lines, and prepares the SciChart surfaces. Devices come from the shared `_ListDevices`
 * list, and each call goes through `PluginMgr` with that device's `ScanControl`. Chart clicks
 * either send the clicked X value to every device as a frequency or open the chart's context menu.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals.Annotations;
using Abt.Controls.SciChart.Visuals.Axes;
using Abt.Controls.SciChart.Visuals.RenderableSeries;
using Wpf_SelvaVio.Frequency_Tool.ViewModels;
using Wpf_SelvaVio.Plugin;
using MessageBox = System.Windows.MessageBox;

namespace Wpf_SelvaVio.Frequency_Tool
{
    /// <summary>
    /// Interaction logic for ScanMainWnd.xaml
    /// </summary>
    public partial class ScanMainWnd : ReactiveUI.ReactiveWindow<ScanMainWndViewModel>
    {
        #region Timer Control subroutines
        /// <summary>
        /// Chooses the control state from the device count alone. With no devices, only device
        /// discovery, region selection, loading and clearing stay usable; otherwise Start is
        /// enabled and `EnableControlsForScan(true)` sets the rest.
        /// </summary>
        private void EnableControlsBeforeScan()
        {
            try
            {
                if(_ListDevices.Count == 0)
                {
                    btnStart.IsEnabled = false;
                    btnFindDevices.IsEnabled = true;
                    m_btnSelectAll.IsEnabled = false;
                    m_btnDeselectAll.IsEnabled = false;
                    btnDivideScan.IsEnabled = false;
                    btnClearRanges.IsEnabled = false;
                    btnSetRanges.IsEnabled = false;
                    chkRssa.IsEnabled = false;
                    chkRssb.IsEnabled = false;
                    chkRssab.IsEnabled = false;
                    chkMaxRssa.IsEnabled = false;
                    chkMaxRssb.IsEnabled = false;
                    cmbSelRegion.IsEnabled = true;
                    m_btnLoadScan.IsEnabled = true;
                    m_btnSaveScan.IsEnabled = false;
                    m_btnClearAll.IsEnabled = true;
                    m_btnClearFile.IsEnabled = true;
                }
                else
                {
                    btnStart.IsEnabled = true;
                    // The remaining controls are left to `EnableControlsForScan`, so this branch
                    // only adds the Start button.
                    EnableControlsForScan(true);
                }


            }
            catch(Exception ex)
            {
                // Any exception while setting controls is only logged; controls already changed
                // keep their new state.
                Log.WriteStringToLog(ex, "EnableControlsBeforeScan");
            }
        }
        /// <summary>
        /// Calls `StartConnection` on each device that has a `Device` and is checked, in list
        /// order. Each device has its own catch, so one failing plugin is logged and the loop goes
        /// on to the next device.
        /// </summary>
        private void StartAllConnections()
        {
            try
            {
                for(int i = 0; i < _ListDevices.Count; i++)
                {
                    try
                    {
                        ScanDeviceItem ScanItem = _ListDevices[i];
                        if(ScanItem != null && ScanItem.Device != null && ScanItem.CheckEnabled)
                        {
                            try
                            {
                                // The object is typed `dynamic`, so `StartConnection` is bound at
                                // run time; if the plugin has no such member, the binder throws
                                // and the inner catch logs it.
                                dynamic ConnectedObject = PluginMgr.GetScanControlInterface(ScanItem.Device.DeviceModel);
                                ConnectedObject.StartConnection(ScanItem.ScanControl);
                            }
                            catch(Exception ex)
                            {
                                Log.WriteStringToLog(ex, "StartAllConnections");
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        Log.WriteStringToLog(ex, "StartAllConnections");
                    }
                }
            }
            catch(Exception ex)
            {
                // Only failures outside the per-device catches reach here and show the warning
                // box.
                Log.WriteStringToLog(ex, "StartAllConnections");
                string ReturnMessage = "Start operation failed";
                MessageBox.Show(this, ReturnMessage, "SelvaVio", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

        }
        /// <summary>
        /// Mirrors `StartAllConnections` but calls `StopConnection`, using the same filter:
        /// non-null item and `Device`, and `CheckEnabled` set.
        /// </summary>
        private void StopAllConnections()
        {
            try
            {
                for(int i = 0; i < _ListDevices.Count; i++)
                {
                    try
                    {
                        ScanDeviceItem ScanItem = _ListDevices[i];
                        if(ScanItem != null && ScanItem.Device != null && ScanItem.CheckEnabled)
                        {
                            try
                            {
                                // The plugin is resolved by `DeviceModel` for every device, so
                                // devices of different models can each be stopped by their own
                                // plugin.
                                dynamic ConnectedObject = PluginMgr.GetScanControlInterface(ScanItem.Device.DeviceModel);
                                ConnectedObject.StopConnection(ScanItem.ScanControl);
                            }
                            catch(Exception ex)
                            {
                                Log.WriteStringToLog(ex, "StopAllConnections");
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        Log.WriteStringToLog(ex, "StopAllConnections");
                    }
                }
            }
            catch(Exception ex)
            {
                Log.WriteStringToLog(ex, "StopAllConnections");
                string ReturnMessage = "Stop operation failed";
                MessageBox.Show(this, ReturnMessage, "SelvaVio", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

        }
        /// <summary>
        /// Starts one device by its index in `_ListDevices`, with the same checks as
        /// `StartAllConnections`.
        /// </summary>
        private void StartSpecificonnection(int NumConn)
        {
            try
            {
                try
                {
                    // An index outside the list makes the indexer throw; the catch just below logs
                    // it and shows no message box.
                    ScanDeviceItem ScanItem = _ListDevices[NumConn];
                    if(ScanItem != null && ScanItem.Device != null && ScanItem.CheckEnabled)
                    {
                        try
                        {
                            dynamic ConnectedObject = PluginMgr.GetScanControlInterface(ScanItem.Device.DeviceModel);
                            ConnectedObject.StartConnection(ScanItem.ScanControl);
                        }
                        catch(Exception ex)
                        {
                            Log.WriteStringToLog(ex, "StartSpecificonnection");
                        }
                    }
                }
                catch(Exception ex)
                {
                    Log.WriteStringToLog(ex, "StartSpecificonnection");
                }
            }
            catch(Exception ex)
            {
                Log.WriteStringToLog(ex, "StartSpecificonnection");
                string ReturnMessage = "Start operation failed";
                MessageBox.Show(this, ReturnMessage, "SelvaVio", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

        }
        #endregion

        #region Style

        #region Squelch
        /// <summary>
        /// Builds a `LineDataPoint` style that keeps the given colour as the background brush but
        /// has no template. Each point therefore has no visual of its own, while the colour still
        /// travels with the style.
        /// </summary>
        private Style GetNewSquelchLineDataPointStyle(System.Windows.Media.Color ColorBkg)
        {
            System.Windows.Media.Color bkdColor = ColorBkg;
            Style style =
                new Style(
                    typeof(LineDataPoint));
            Setter backgroundSetter =
                new Setter(
                    BackgroundProperty,
                    new SolidColorBrush(bkdColor));

            // A null template means no point markers are drawn.
            Setter templateSetter2 =
                new Setter(
                    Control.TemplateProperty,
                    null);

            style.Setters.Add(backgroundSetter);
            style.Setters.Add(templateSetter2);

            return (style);
        }
        #endregion

        #region Rssa, Rssb, Rssb+Maxb, Maxb

        /// <summary>
        /// Builds a `LineDataPoint` style for the signal lines: the given colour as background, a
        /// white border 0.1 thick, and the template from the window resource `PointLineTemplate`.
        /// </summary>
        private Style GetNewLineDataPointStyle(System.Windows.Media.Color ColorBkg)
        {
            System.Windows.Media.Color bkdColor = ColorBkg;
            Style style =
                new Style(
                    typeof(LineDataPoint));

            Setter backgroundSetter =
                new Setter(
                    BackgroundProperty,
                    new SolidColorBrush(bkdColor));
            Setter borderBrushSetter =
                new Setter(
                    BorderBrushProperty,
                    new SolidColorBrush(System.Windows.Media.Colors.White));
            Setter borderThicknessSetter =
                new Setter(
                    BorderThicknessProperty,
                    new System.Windows.Thickness(0.1));
            // The template is read from the window's resources each time the style is built, so
            // the resource must exist by then; a missing key gives a null setter value.
            Setter templateSetter = new Setter(Control.TemplateProperty, this.Resources["PointLineTemplate"]);

            style.Setters.Add(backgroundSetter);
            style.Setters.Add(borderBrushSetter);
            style.Setters.Add(borderThicknessSetter);
            style.Setters.Add(templateSetter);

            return (style);

        }
        /// <summary>
        /// Gives line points no template, so the series data is kept but no point is drawn.
        /// </summary>
        private static Style GetInvisibleDataPointStyle()
        {
            Style style =
                new Style(
                    typeof(LineDataPoint));

            Setter templateSetter2 =
                new Setter(
                    Control.TemplateProperty,
                    null);

            style.Setters.Add(templateSetter2);

            return (style);

        }

        /// <summary>
        /// Replaces the numeric axis label with a 10-point `TextBlock` without padding. The text
        /// comes from `ChAxesConverter`, which gets the value-to-name dictionary and the interval.
        /// </summary>
        private static Style GetChAxisLabelDataStyle(Dictionary<double, string> ListValues, double Inverval)
        {
            Style style =
                new Style(
                    typeof(NumericAxisLabel));

            FrameworkElementFactory frameworkTextBlockFactory = new FrameworkElementFactory(typeof(TextBlock));
            // A `Binding` with no path binds to the label's data context, so the converter
            // receives the label's own value.
            frameworkTextBlockFactory.SetValue(TextBlock.TextProperty, new Binding() { Converter = new ChAxesConverter(ListValues, Inverval) });
            frameworkTextBlockFactory.SetValue(TextBlock.FontSizeProperty, 10.0);
            frameworkTextBlockFactory.SetValue(TextBlock.PaddingProperty, new Thickness(0));
            ControlTemplate controlTemplate = new ControlTemplate(typeof(NumericAxisLabel));
            controlTemplate.VisualTree = frameworkTextBlockFactory;
            Setter templateSetter = new Setter(Control.TemplateProperty, controlTemplate);

            style.Setters.Add(templateSetter);

            return (style);

        }

        /// <summary>
        /// Builds a grey `Line` style for grid lines. The binding and its converter are set up with
        /// the value dictionary and interval, and the style itself is passed as the converter
        /// parameter.
        /// </summary>
        private static Style GetChGridLineStyle(Dictionary<double, string> ListValues, double Inverval)
        {
            Style style =
                new Style(
                    typeof(Line));

            Binding bindingvisibleGrid = new Binding();
            bindingvisibleGrid.ConverterParameter = style;
            bindingvisibleGrid.Converter = new ChAxesGridLineConverter(ListValues, Inverval);
            Setter VisibilitySetter =
                new Setter(
                    Line.VisibilityProperty,
                    bindingvisibleGrid);


            Setter StrokeSetter =
               new Setter(
                   Line.StrokeProperty,
                   Brushes.Gray
                   );
            style.Setters.Add(StrokeSetter);
            return (style);

        }
        /// <summary>
        /// Builds a grey `Line` style whose end point `Y2` is computed per line by
        /// `ChAxesThickLineConverter` from the value dictionary and interval.
        /// </summary>
        private static Style GetChThickGridLineStyle(Dictionary<double, string> ListValues, double Inverval)
        {
            Style style =
                new Style(
                    typeof(Line));
            Binding bindingy2 = new Binding();
            bindingy2.Mode = BindingMode.OneWay;
            // The style object goes to the converter as its parameter, as in `GetChGridLineStyle`.
            bindingy2.ConverterParameter = style;
            bindingy2.Converter = new ChAxesThickLineConverter(ListValues, Inverval);
            Setter y2Setter =
                new Setter(
                    Line.Y2Property,
                    bindingy2);
            style.Setters.Add(y2Setter);
            Setter StrokeSetter =
               new Setter(
                   Line.StrokeProperty,
                   Brushes.Gray
                   );
            style.Setters.Add(StrokeSetter);
            Setter StrokeThicknessSetter =
               new Setter(
                   Line.StrokeThicknessProperty, 0.0
                   );
            style.Setters.Add(StrokeThicknessSetter);

            return (style);

        }

        /// <summary>
        /// Builds an `AreaDataPoint` style with the given colour as background and the window
        /// resource `PointAreaTemplate` as its template.
        /// </summary>
        private Style GetNewAreaDataPointStyle(System.Windows.Media.Color ColorBkg)
        {
            System.Windows.Media.Color bkdColor = ColorBkg;
            Style style =
                new Style(
                    typeof(AreaDataPoint));

            Setter backgroundSetter =
                new Setter(
                    BackgroundProperty,
                    new SolidColorBrush(bkdColor));
            Setter templateSetter =
                new Setter(
                    Control.TemplateProperty,
                    this.Resources["PointAreaTemplate"]);

            style.Setters.Add(backgroundSetter);
            style.Setters.Add(templateSetter);
            return (style);

        }

        /// <summary>
        /// Builds an `AreaDataPoint` style for band markers from the `PointChBandAreaTemplate`
        /// resource, with a fixed size of 1 wide by 1,000,000 high. Each point is therefore a
        /// one-unit-wide element far taller than any normal plot area.
        /// </summary>
        private Style GetNewChBandDataPointStyle(System.Windows.Media.Color ColorBkg)
        {
            System.Windows.Media.Color bkdColor = ColorBkg;
            Style style =
                new Style(
                    typeof(AreaDataPoint));

            Setter backgroundSetter =
                new Setter(
                    BackgroundProperty,
                    new SolidColorBrush(bkdColor));
            Setter templateSetter =
                new Setter(
                    Control.TemplateProperty,
                    this.Resources["PointChBandAreaTemplate"]);
            style.Setters.Add(backgroundSetter);
            style.Setters.Add(templateSetter);
            Setter heightsSetter =
                new Setter(
                    HeightProperty,
                    1000000.0);
            Setter widthSetter =
              new Setter(
                  WidthProperty,
                  1.0);
            style.Setters.Add(heightsSetter);
            style.Setters.Add(widthSetter);
            return (style);

        }
        /// <summary>
        /// A null template hides the axis visual while the `LinearAxis` stays on the chart, so its
        /// range still counts.
        /// </summary>
        private static Style GetInvisibleAxisDataStyle()
        {
            Style style =
                new Style(
                    typeof(LinearAxis));

            Setter templateSetter =
                new Setter(
                    Control.TemplateProperty,
                    null);

            style.Setters.Add(templateSetter);

            return (style);

        }
        #endregion
        #endregion

        #region Graph subroutines
        /// <summary>
        /// Resets both SciChart surfaces for a new scan range. It clears all series, sets the Y
        /// range of both surfaces from `_MinY`/`_MaxY` rather than from the Y parameters, stores
        /// the frequency bounds in fields, then adds transparent single-point anchor series.
        /// </summary>
        private void InitGraph(double Minimum_y, double Maximum_y, double VisMinimumMHz_x, double VisMaximumMHz_x, double MinimumMHz_x, double MaximumMHz_x)
        {
            try
            {
                sciChart.RenderableSeries.Clear();
                OverviewSurface.RenderableSeries.Clear();
                // Called after the series are cleared and before the axis ranges are set.
                UpateChTvOnGraph();
                (sciChart.YAxes[0] as NumericAxis).VisibleRange = new DoubleRange(_MinY, _MaxY);
                NumericAxis xAxis = (sciChart.XAxes[0] as NumericAxis);
                // The visible bounds are stored first; the later X range and anchor points are all
                // built from these values.
                _StartFreqVisMHz = VisMinimumMHz_x;
                _StopFreqVisMHz = VisMaximumMHz_x;
                _StartFreqMHz = MinimumMHz_x;
                _StopFreqMHz = MaximumMHz_x;
                // These two assignments replace the values just set from the full-range
                // parameters, so `_StartFreqMHz`/`_StopFreqMHz` end up equal to the visible
                // bounds. The overview X axis and the anchors below therefore use the visible
                // range.
                _StartFreqMHz = VisMinimumMHz_x;
                _StopFreqMHz = VisMaximumMHz_x;

                xAxis.VisibleRange = new DoubleRange(VisMinimumMHz_x, VisMaximumMHz_x);
                (OverviewSurface.YAxes[0] as NumericAxis).VisibleRange = new DoubleRange(_MinY, _MaxY);
                (OverviewSurface.XAxes[0] as NumericAxis).VisibleRange = new DoubleRange(_StartFreqMHz, _StopFreqMHz);

                //Add lines to be fisible all the graph
                var renderSeries1 = new FastLineRenderableSeries();
                // Transparent colour: the series takes part in the data extents but shows nothing.
                renderSeries1.SeriesColor = Colors.Transparent;
                var dataSeries1 = new XyDataSeries<double, double>();
                // Anchor at the bottom-left corner. For a visible range of 100–200 MHz with
                // `_MinY` = -120 and `_MaxY` = 0, the two anchors are (100, -120) and (200, 0),
                // which together span the whole X and Y range.
                dataSeries1.Append(_StartFreqMHz, _MinY);
                renderSeries1.DataSeries = dataSeries1;

                this.sciChart.RenderableSeries.Add(renderSeries1);

                var renderSeries2 = new FastLineRenderableSeries();
                renderSeries2.SeriesColor = Colors.Transparent;
                var dataSeries2 = new XyDataSeries<double, double>();
                dataSeries2.Append(_StopFreqMHz, _MaxY);
                renderSeries2.DataSeries = dataSeries2;
                this.sciChart.RenderableSeries.Add(renderSeries2);

                var renderSeries3 = new FastLineRenderableSeries();
                renderSeries3.SeriesColor = Colors.Transparent;
                // The overview surface reuses the same data series objects as the main chart, so
                // both surfaces get the same anchor points.
                renderSeries3.DataSeries = dataSeries1;
                this.OverviewSurface.RenderableSeries.Add(renderSeries3);
                var renderSeries4 = new FastLineRenderableSeries();
                renderSeries4.SeriesColor = Colors.Transparent;
                renderSeries4.DataSeries = dataSeries2;
                this.OverviewSurface.RenderableSeries.Add(renderSeries4);

            }
            catch(Exception ex)
            {
                // Any failure in the setup, such as an axis that is not a `NumericAxis` and makes
                // the `as` cast return null, is logged and shown as a warning; the surfaces may be
                // left partly set up.
                Log.WriteStringToLog(ex, "InitGraph");
                string ReturnMessage = "Init Graph operation failed";
                MessageBox.Show(this, ReturnMessage, "SelvaVio", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// Handles the MouseLefButton event from SciChartSurface
        /// </summary>
        /// <param name="sender">SciChartSurface.</param>
        /// <param name="e">Event args.</param>
        private void SciChartSurfaceMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //Get the mouse position relative to the chart
            Point position = e.GetPosition(sciChart.GridLinesPanel as UIElement);
            // Perform a hit test
            foreach(IRenderableSeries series in sciChart.RenderableSeries)
            {
                // The second argument enables interpolation, so a click on the line between two
                // samples can count as a hit.
                HitTestInfo info = series.HitTest(position, true);
                // Every series is tested, so a click that hits several selected series sends one
                // frequency per hit series.
                if(info.IsHit)
                {
                    // It's a hit! Get the data values
                    SeriesInfo seriesInfo = series.GetSeriesInfo(info);
                    // SeriesInfo object contains all information on the data point you hit
                    // X, Y value can be retrieved via SeriesInfo.YValue, XValue, also time info is available
                    if(seriesInfo.RenderableSeries.IsSelected)
                    {
                        // Unlike the start and stop loops, `CheckEnabled` is not tested here, so
                        // every listed device with a `Device` gets the frequency.
                        for(int i = 0; i < _ListDevices.Count; i++)
                        {
                            ScanDeviceItem ScanItem = _ListDevices[i];
                            if(ScanItem != null && ScanItem.Device != null)
                            {
                                try
                                {
                                    dynamic ConnectedObject = PluginMgr.GetScanControlInterface(ScanItem.Device.DeviceModel);
                                    // The series name and the clicked X value (MHz on this axis)
                                    // go to the plugin; `XValue` is cast to double, so the series
                                    // must hold double X values or the cast throws and is logged.
                                    ConnectedObject.SetFrequency(ScanItem.ScanControl, seriesInfo.SeriesName, (double)seriesInfo.XValue);
                                }
                                catch(Exception ex)
                                {
                                    Log.WriteStringToLog(ex, "SciChartSurfaceMouseLeftButtonUp");
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the PreviewMouseUp event from SciChartSurface
        /// </summary>
        /// <param name="sender">SciChartSurface.</param>
        /// <param name="e">Event args.</param>
        private void SciChart_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Starts as true and is cleared by the first annotation under the mouse, so clicks
            // used to drag markers or their labels do not open the menu.
            bool bDoAction = true;
            // Do not activate if mouse over annotation or its labels
            foreach(var item in sciChart.Annotations)
            {
                if(item is VerticalLineAnnotation)
                {
                    VerticalLineAnnotation line = item as VerticalLineAnnotation;
                    // Only the first label of each vertical line is checked.
                    if(line.IsMouseOver || (line.AnnotationLabels.Count > 0 && line.AnnotationLabels[0].IsMouseOver))
                    {
                        bDoAction = false;
                        break;
                    }
                }
                else if(item is BoxAnnotation)
                {
                    // Only boxes whose `Tag` is a vertical line annotation block the menu; other
                    // boxes under the mouse do not.
                    if(((item as BoxAnnotation).Tag is VerticalLineAnnotation) && (item as BoxAnnotation).IsMouseOver)
                    {
                        bDoAction = false;
                        break;
                    }
                }
            }

            if(bDoAction && sciChart.IsMouseOver)
            {
                // Show the context menu when left-mouse up over the chart.
                // Enable / disable Save Markers and Save Markers As menu items
                sciChart.ContextMenu.IsOpen = true;
                // Save Markers needs markers that came from a file; Save As needs at least one
                // marker.
                mnuSaveMarkers.IsEnabled = _markers.IsLoadedFromFile;
                mnuSaveMarkersAs.IsEnabled = _markers.Count > 0;

                // The click position is stored relative to the modifier surface, the same layer
                // the chart modifiers use, for later menu actions.
                _ptSciChartMousePosition = e.GetPosition((sciChart.ModifierSurface) as UIElement);
            }

            // The event is marked handled whenever the menu is open, including when it was already
            // open before this click.
            e.Handled = sciChart.ContextMenu.IsOpen;
        }
        #endregion



    }
}
