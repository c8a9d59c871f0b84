/*
 * Starts a scan on each visible receiver that has selected frequency spans, after building the
 * chart series that will show its results. A first pass over _ListDevices asks each device's
 * plugin scan control for three sets of bounds: the level range of its selected data, the
 * frequency span of its selections, and the span of all its frequencies. These bounds size the
 * graph through InitGraph. A second pass starts each control's scan and, for every selection,
 * creates main and overview series that share one data series, plus separate last-value lines.
 * Each new series is recorded against the plugin's own data series in the matching dictionaries.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using ReactiveUI;
using Wpf_SelvaVio.Plugin;
using Wpf_SelvaVio.Frequency_Tool.ViewModels;
using Xceed.Wpf.Toolkit;
using Abt.Controls.SciChart.Visuals.Annotations;
using Abt.Controls.SciChart.Visuals.RenderableSeries;
using Abt.Controls.SciChart.Model.DataSeries;

namespace Wpf_SelvaVio.Frequency_Tool
{
    /// <summary>
    /// ScanMainWnd.xaml 的交互逻辑
    /// </summary>
    public partial class ScanMainWnd : ReactiveWindow<ScanMainWndViewModel>
    {
        /// <summary>
        /// Returns false, after a warning where one is shown, when no graph type is checked, no
        /// receiver has a selection, autosave preparation fails or an exception reaches the outer
        /// catch; otherwise returns true, even if every device failed inside its own try block.
        /// </summary>
        private bool StartSelectedScan()
        {
            try
            {
                // Level bounds start at opposite extremes so the first real value replaces each
                // one; the result is used as ZeroLineY of the mountain series.
                double setranmin = 1000000;
                double setranmax = -1000000;
                // Bounds of every frequency of every visible receiver, not only the selected ones;
                // they stay at these starting values if no control reports any frequency.
                double rangemin = 1000000000000;
                double rangemax = -100000000000;

                double CombineMin = 1000000000000; //we need to track these values seperately because one receiver may finish before another
                double CombineMax = -100000000000;

                // All five graph-type boxes must be unchecked to stop here; IsChecked.Value throws
                // on a null (indeterminate) state, which the outer catch turns into the "Start
                // operation failed" warning.
                if(
                    ((chkRssa.IsChecked.Value == false) && (chkRssb.IsChecked.Value == false) && (chkRssab.IsChecked.Value == false))
                    && ((chkMaxRssa.IsChecked.Value == false) && (chkMaxRssb.IsChecked.Value == false))
                )
                {
                    string TempString = "Select at least one graph type to view";
                    System.Windows.MessageBox.Show(this, TempString, "SelvaVio", MessageBoxButton.OK, MessageBoxImage.Warning);

                    return false;
                }

                // Counts selections, not receivers: a receiver with three selected spans adds
                // three.
                int NumSelDevices = 0;


                for (int iDev = 0; iDev < _ListDevices.Count; iDev++)
                {
                    ScanDeviceItem scanitem = _ListDevices[iDev];

                    // Empty slots and items without a device are skipped in both passes, so they
                    // never count as selections and never get series.
                    if ((scanitem == null) || (scanitem.Device == null))
                        continue;

                    if ((scanitem.ItemVisibility == Visibility.Visible))
                    {
                        try
                        {
                            // tempCtrl is dynamic, so every call on it is bound at run time; a
                            // plugin lacking one of these members throws here and lands in the
                            // catch below.
                            dynamic tempCtrl = PluginMgr.GetScanControlInterface(scanitem.Device.DeviceModel);

                            // Each selection index from 0 to ScanIDs-1 is read independently; with
                            // ScanIDs of 0 the receiver adds nothing to the count or to the
                            // selection bounds.
                            int ScanIDs = tempCtrl.GetNumSelected(scanitem.ScanControl);

                            for (int iSelID = 0; iSelID < ScanIDs; iSelID++)
                            {
                                NumSelDevices++;

                                // Example: two selections with data minimums of -95 and -110 leave
                                // setranmin at -110, so every mountain fills down to the lowest
                                // level seen on any receiver.
                                double minval = tempCtrl.GetDataMin(scanitem.ScanControl, iSelID);

                                if (minval < setranmin)
                                {
                                    setranmin = minval;
                                }

                                double maxval = tempCtrl.GetDataMax(scanitem.ScanControl, iSelID);

                                if (maxval > setranmax)
                                {
                                    setranmax = maxval;
                                }

                                // Selection spans from all receivers merge into one range; with
                                // selections of 88e6..108e6 Hz and 100e6..150e6 Hz the combined
                                // range is 88e6..150e6 Hz.
                                minval = tempCtrl.GetSelMinFreq(scanitem.ScanControl, iSelID);

                                if (minval < CombineMin)
                                {
                                    CombineMin = minval;
                                }

                                maxval = tempCtrl.GetSelMaxFreq(scanitem.ScanControl, iSelID);

                                if (maxval > CombineMax)
                                {
                                    CombineMax = maxval;
                                }
                            }

                            // Frequencies are read by a second index space (GetNum) unrelated to
                            // the selection index used above.
                            int NumFreqs = tempCtrl.GetNum(scanitem.ScanControl);

                            for (int iFreq = 0; iFreq < NumFreqs; iFreq++)
                            {
                                double freqval = tempCtrl.GetMinFreq(scanitem.ScanControl, iFreq);

                                if (freqval < rangemin)
                                {
                                    rangemin = freqval;
                                }

                                freqval = tempCtrl.GetMaxFreq(scanitem.ScanControl, iFreq);

                                if (freqval > rangemax)
                                {
                                    rangemax = freqval;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failing receiver is logged and the loop moves on; any selections
                            // it counted before the failure still count toward NumSelDevices.
                            Log.WriteStringToLog(ex, "StartSelectedScan");
                        }
                    }
                }

                if (NumSelDevices == 0)
                {
                    string TempString = "Select at least one receiver";
                    System.Windows.MessageBox.Show(this, TempString, "SelvaVio", MessageBoxButton.OK, MessageBoxImage.Warning);

                    return false;
                }

                // When autosave is enabled, its preparation must succeed before the graph is
                // touched; on failure the method returns with the chart and series unchanged.
                if (autosaveeverymin)
                {
                    if (!ClearStepsForAutosave())
                        return false;
                }

                // Level bounds are passed as reported, while the three frequency ranges are
                // converted from Hz with DataConverter.FreqHzToMHz before reaching the axes.
                InitGraph(setranmin, setranmax, DataConverter.FreqHzToMHz(CombineMin),
                    DataConverter.FreqHzToMHz(CombineMax), DataConverter.FreqHzToMHz(rangemin), DataConverter.FreqHzToMHz(rangemax));

                LoadMarkers();

                // All five collections are emptied before new series are added, so a restart
                // rebuilds the series instead of appending to the previous run's.
                _LineDataSeries.Clear();
                _OverviewDataSeries.Clear();
                _MatchingLineDataSeries.Clear();
                _MatchingLastDataLineDataSeries.Clear();
                _LastDataLineDataSeries.Clear();

                // Set before the second pass because StopAfterScanAction reads it; with it true
                // every control is told not to stop after one scan.
                _ScanContinuously = true;


                for (int iDev = 0; iDev < _ListDevices.Count; iDev++)
                {
                    ScanDeviceItem scanitem = _ListDevices[iDev];

                    if ((scanitem == null) || (scanitem.Device == null))
                        continue;

                    if (scanitem.ItemVisibility == Visibility)
                    {
                        try
                        {
                            dynamic tempCtrl = PluginMgr.GetScanControlInterface(scanitem.Device.DeviceModel);

                            //stop scan after scan finishes if no autosave step
                            tempCtrl.StopAfterScanAction(scanitem.ScanControl, !_ScanContinuously);

                            // The scan starts before this receiver's series are built; if building
                            // them throws, the scan stays started but Started(true) is not called
                            // for the item.
                            tempCtrl.StartScanAction(scanitem.ScanControl);

                            int ScanIDs = tempCtrl.GetNumSelected(scanitem.ScanControl);

                            // Per selection, five series go into _LineDataSeries and
                            // _OverviewDataSeries each, and two into _LastDataLineDataSeries, in
                            // the fixed order MaxRssa, MaxRssb, Rssa, Rssb, Rssab.
                            for (int iSelID = 0; iSelID < ScanIDs; iSelID++)
                            {
                                // Visibility is read from each checkbox at creation time; the Tag
                                // set on every series names the checkbox it belongs to and selects
                                // its color from _DataSeriesColors.
                                bool maxRssaVisible = chkMaxRssa.IsChecked.Value;

                                // Each new series gets its own XyDataSeries, so each key added to
                                // _MatchingLineDataSeries is a new instance and never collides
                                // with an earlier one.
                                FastMountainRenderableSeries mountainSeries = new FastMountainRenderableSeries();
                                mountainSeries.Tag = "chkMaxRssa";
                                mountainSeries.DataSeries = new XyDataSeries<double, double>();
                                mountainSeries.ZeroLineY = setranmin;
                                mountainSeries.SeriesColor = _DataSeriesColors[(string)mountainSeries.Tag];
                                mountainSeries.AreaBrush = new SolidColorBrush(_DataSeriesColors[(string)mountainSeries.Tag]);
                                mountainSeries.Opacity = 0.5;
                                mountainSeries.SelectedSeriesStyle = (Style)this.Resources["SelectedMountainStyle"];
                                mountainSeries.IsVisible = maxRssaVisible;
                                _LineDataSeries.Add(mountainSeries);
                                // The plugin's data series with index 2 is paired with the MaxRssa
                                // display series; the display series then takes its SeriesName
                                // from that paired plugin series.
                                _MatchingLineDataSeries.Add((XyDataSeries<double, double>)mountainSeries.DataSeries, (XyDataSeries<double, double>)tempCtrl.GetData(scanitem.ScanControl, iSelID, 2));
                                ((XyDataSeries<double, double>)mountainSeries.DataSeries).SeriesName = _MatchingLineDataSeries[(XyDataSeries<double, double>)mountainSeries.DataSeries].SeriesName;

                                // The overview copy gets no SelectedSeriesStyle, and its color is
                                // looked up through the first series' Tag, which holds the same
                                // value.
                                FastMountainRenderableSeries mountainSeries2 = new FastMountainRenderableSeries();
                                mountainSeries2.ZeroLineY = setranmin;
                                mountainSeries2.Tag = "chkMaxRssa";
                                mountainSeries2.SeriesColor = _DataSeriesColors[(string)mountainSeries.Tag];
                                mountainSeries2.AreaBrush = new SolidColorBrush(_DataSeriesColors[(string)mountainSeries.Tag]);
                                mountainSeries2.Opacity = 0.5;

                                // Sharing one data series means any points written into it show on
                                // both the main chart and the overview at once.
                                mountainSeries2.DataSeries = mountainSeries.DataSeries;
                                mountainSeries2.IsVisible = maxRssaVisible;
                                _OverviewDataSeries.Add(mountainSeries2);

                                // The MaxRssb pair repeats the MaxRssa setup with plugin data
                                // index 3.
                                bool maxRssbVisible = chkMaxRssb.IsChecked.Value;

                                mountainSeries = new FastMountainRenderableSeries();
                                mountainSeries.Tag = "chkMaxRssb";
                                mountainSeries.DataSeries = new XyDataSeries<double, double>();
                                mountainSeries.ZeroLineY = setranmin;
                                mountainSeries.SeriesColor = _DataSeriesColors[(string)mountainSeries.Tag];
                                mountainSeries.AreaBrush = new SolidColorBrush(_DataSeriesColors[(string)mountainSeries.Tag]);
                                mountainSeries.Opacity = 0.5;
                                mountainSeries.SelectedSeriesStyle = (Style)this.Resources["SelectedMountainStyle"];
                                mountainSeries.IsVisible = maxRssbVisible;
                                _LineDataSeries.Add(mountainSeries);
                                _MatchingLineDataSeries.Add((XyDataSeries<double, double>)mountainSeries.DataSeries, (XyDataSeries<double, double>)tempCtrl.GetData(scanitem.ScanControl, iSelID, 3));
                                ((XyDataSeries<double, double>)mountainSeries.DataSeries).SeriesName = _MatchingLineDataSeries[(XyDataSeries<double, double>)mountainSeries.DataSeries].SeriesName;

                                mountainSeries2 = new FastMountainRenderableSeries();
                                mountainSeries2.ZeroLineY = setranmin;
                                mountainSeries2.Tag = "chkMaxRssb";
                                mountainSeries2.SeriesColor = _DataSeriesColors[(string)mountainSeries.Tag];
                                mountainSeries2.AreaBrush = new SolidColorBrush(_DataSeriesColors[(string)mountainSeries.Tag]);
                                mountainSeries2.Opacity = 0.5;

                                mountainSeries2.DataSeries = mountainSeries.DataSeries;
                                mountainSeries2.IsVisible = maxRssbVisible;
                                _OverviewDataSeries.Add(mountainSeries2);

                                FastLineRenderableSeries lineSeries = null;

                                //chkRssa
                                bool rssaVisible = chkRssa.IsChecked.Value;

                                lineSeries = new FastLineRenderableSeries();
                                lineSeries.Tag = "chkRssa";
                                lineSeries.SeriesColor = _DataSeriesColors[(string)lineSeries.Tag];
                                lineSeries.DataSeries = new XyDataSeries<double, double>();
                                lineSeries.SelectedSeriesStyle = (Style)this.Resources["SelectedLineStyle"];
                                lineSeries.IsVisible = rssaVisible;
                                // The first selection of a receiver draws solid and every later
                                // selection draws with a 3-on, 3-off dash, so several spans from
                                // one receiver stay distinguishable; mountains and the Rssab line
                                // are never dashed.
                                if (iSelID > 0)
                                {
                                    lineSeries.StrokeDashArray = new double[] { 3, 3 };
                                }
                                _LineDataSeries.Add(lineSeries);
                                // Rssa is paired with plugin data index 0, Rssb with 1 and Rssab
                                // with 4.
                                _MatchingLineDataSeries.Add((XyDataSeries<double, double>)lineSeries.DataSeries, (XyDataSeries<double, double>)tempCtrl.GetData(scanitem.ScanControl, iSelID, 0));
                                ((XyDataSeries<double, double>)lineSeries.DataSeries).SeriesName = _MatchingLineDataSeries[(XyDataSeries<double, double>)lineSeries.DataSeries].SeriesName;

                                FastLineRenderableSeries lineSeries2 = new FastLineRenderableSeries();
                                lineSeries2.Tag = "chkRssa";
                                lineSeries2.SeriesColor = _DataSeriesColors[(string)lineSeries.Tag];
                                lineSeries2.DataSeries = lineSeries.DataSeries;
                                lineSeries2.IsVisible = rssaVisible;
                                _OverviewDataSeries.Add(lineSeries2);

                                //last data lines
                                lineSeries = new FastLineRenderableSeries();
                                // Last-value lines are always visible regardless of the
                                // checkboxes, use the LastValueLineStyle resource and have no
                                // overview copy.
                                lineSeries.Tag = "last_chkRssa";
                                lineSeries.SeriesColor = Colors.White;
                                lineSeries.DataSeries = new XyDataSeries<double, double>();
                                lineSeries.IsVisible = true;

                                lineSeries.Style = (Style)this.Resources["LastValueLineStyle"];

                                _LastDataLineDataSeries.Add(lineSeries);
                                // Last-value lines go into their own dictionary; the Rssa one is
                                // paired with plugin data index 5 and the Rssb one with index 6.
                                _MatchingLastDataLineDataSeries.Add((XyDataSeries<double, double>)lineSeries.DataSeries, (XyDataSeries<double, double>)tempCtrl.GetData(scanitem.ScanControl, iSelID, 5));

                                //chkRssb
                                bool rssbVisible = chkRssb.IsChecked.Value;

                                // Rssb repeats the Rssa steps: main line, overview copy sharing
                                // its data, and a white last-value line.
                                lineSeries = null;
                                lineSeries = new FastLineRenderableSeries();
                                lineSeries.Tag = "chkRssb";
                                lineSeries.DataSeries = new XyDataSeries<double, double>();
                                lineSeries.SeriesColor = _DataSeriesColors[(string)lineSeries.Tag];
                                lineSeries.SelectedSeriesStyle = (Style)this.Resources["SelectedLineStyle"];
                                lineSeries.IsVisible = rssbVisible;
                                if (iSelID > 0)
                                {
                                    lineSeries.StrokeDashArray = new double[] { 3, 3 };
                                }
                                _LineDataSeries.Add(lineSeries);
                                _MatchingLineDataSeries.Add((XyDataSeries<double, double>)lineSeries.DataSeries, (XyDataSeries<double, double>)tempCtrl.GetData(scanitem.ScanControl, iSelID, 1));
                                ((XyDataSeries<double, double>)lineSeries.DataSeries).SeriesName = _MatchingLineDataSeries[(XyDataSeries<double, double>)lineSeries.DataSeries].SeriesName;

                                lineSeries2 = new FastLineRenderableSeries();
                                lineSeries2.SeriesColor = _DataSeriesColors[(string)lineSeries.Tag];
                                lineSeries2.Tag = "chkRssb";
                                lineSeries2.DataSeries = lineSeries.DataSeries;
                                lineSeries2.IsVisible = rssbVisible;
                                _OverviewDataSeries.Add(lineSeries2);

                                //last data lines
                                lineSeries = new FastLineRenderableSeries();
                                lineSeries.Tag = "last_chkRssb";
                                lineSeries.SeriesColor = Colors.White;
                                lineSeries.DataSeries = new XyDataSeries<double, double>();
                                lineSeries.IsVisible = true;
                                lineSeries.Style = (Style)this.Resources["LastValueLineStyle"];
                                _LastDataLineDataSeries.Add(lineSeries);
                                _MatchingLastDataLineDataSeries.Add((XyDataSeries<double, double>)lineSeries.DataSeries, (XyDataSeries<double, double>)tempCtrl.GetData(scanitem.ScanControl, iSelID, 6));

                                //chkRssab
                                bool rssabVisible = chkRssab.IsChecked.Value;

                                // Rssab has only a main line and an overview copy, with no
                                // last-value line.
                                lineSeries = null;
                                lineSeries = new FastLineRenderableSeries();
                                lineSeries.Tag = "chkRssab";
                                lineSeries.DataSeries = new XyDataSeries<double, double>();
                                lineSeries.SeriesColor = _DataSeriesColors[(string)lineSeries.Tag];
                                lineSeries.SelectedSeriesStyle = (Style)this.Resources["SelectedLineStyle"];
                                lineSeries.IsVisible = rssabVisible;
                                _LineDataSeries.Add(lineSeries);
                                _MatchingLineDataSeries.Add((XyDataSeries<double, double>)lineSeries.DataSeries, (XyDataSeries<double, double>)tempCtrl.GetData(scanitem.ScanControl, iSelID, 4));
                                ((XyDataSeries<double, double>)lineSeries.DataSeries).SeriesName = _MatchingLineDataSeries[(XyDataSeries<double, double>)lineSeries.DataSeries].SeriesName;

                                lineSeries2 = new FastLineRenderableSeries();
                                lineSeries2.SeriesColor = _DataSeriesColors[(string)lineSeries.Tag];
                                lineSeries2.Tag = "chkRssab";
                                lineSeries2.DataSeries = lineSeries.DataSeries;
                                lineSeries2.IsVisible = rssabVisible;
                                _OverviewDataSeries.Add(lineSeries2);
                            }

                            // Marks the item started only after all its selections received their
                            // series.
                            scanitem.Started(true);
                        }
                        catch(Exception ex)
                        {
                            // A failure here skips the rest of this receiver's selections, but
                            // series already added for it stay in the collections.
                            Log.WriteStringToLog(ex, "StartSelectedScan");
                        }
                    }

                }

                // NumSelDevices is always above zero at this point; the controls are disabled only
                // if IsScanRunning reports a running scan, so they stay enabled if no scan
                // started.
                if ((NumSelDevices > 0)
                    && (IsScanRunning()))
                    EnableControlsForScan(false);
            }
            catch (Exception e)
            {
                // Any exception not caught per device, including one from InitGraph, LoadMarkers
                // or clearing the collections, ends here.
                Log.WriteStringToLog(e, "StartSelectedScan");

                string TempString = "Start operation failed";
                System.Windows.MessageBox.Show(this, TempString, "SelvaVio", MessageBoxButton.OK, MessageBoxImage.Warning);

                return false;
            }

            return true;
        }
    }
}
