/*
 * Clears receiver scan ranges through each device's plugin scan-control interface, clears live and
 * loaded-file chart data, recolors chart series and manages autosave and the marker menu. Clearing
 * chart data empties the data series and then rebuilds the chart through InitGraph with the stored
 * frequency and Y limits, followed by LoadGraphData. Series colors live in the shared
 * _DataSeriesColors map keyed by a tag string. The color pickers write into that map, and
 * InitSeriercolor pushes one entry onto every matching series on both sciChart and
 * OverviewSurface.
 */
#region

using Abt.Controls.SciChart;
using Abt.Controls.SciChart.ChartModifiers;
using Abt.Controls.SciChart.Visuals;
using Abt.Controls.SciChart.Visuals.Axes;
using Abt.Controls.SciChart.Visuals.RenderableSeries;
using Abt.Controls.SciChart.Visuals.TooltipModifiers;
using Microsoft.CSharp.RuntimeBinder;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Wpf_SelvaVio.Plugin;
using Point = System.Windows.Point;

#endregion

namespace Wpf_SelvaVio.Frequency_Tool;

/// <summary>
///     Interaktionslogik für ScanMainWnd.xaml
/// </summary>
public partial class ScanMainWnd

    : ReactiveUI.ReactiveWindow<Wpf_SelvaVio.Frequency_Tool.ViewModels.ScanMainWndViewModel>
{
    //Clears Ranges for selected Receivers
    private void ClearRanges(bool selected)
    {
        // Errors outside the per-device tries are logged here, and execution still reaches the
        // _isSelecting reset after this block.
        try
        {
            // Counts the ranges the second pass would reset. For example, with two receivers of
            // three ranges each and one range clicked, selected=true gives 1 and selected=false
            // gives 6.
            int count = 0;
            for (int i = 0; i < _ListDevices.Count; i++)
            {
                // The per-device try logs a failing device's plugin calls and moves on to the next
                // device.
                try
                {
                    var sci = PluginMgr.GetScanControlInterface(_ListDevices[i].Device.DeviceModel);
                    int rangeCount = sci.GetNum(_ListDevices[i].ScanControl);
                    for (int z = 0; z < rangeCount; z++)
                    {
                        if (selected)
                        {
                            if (sci.IsClicked(_ListDevices[i].ScanControl, z)) count++;
                        }
                        else count++;
                    }
                }
                catch (Exception e)
                {
                    Log.WriteStringToLog(e, nameof(ClearRanges));
                }
            }

            // Count is also zero when there are no devices or every device threw. The return skips
            // the _isSelecting reset at the end of the method.
            if (count == 0)
            {
                MessageBox.Show("No receiver selected", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // This pass resets the ranges counted above: with selected set, only clicked ranges;
            // without it, every range on every receiver.
            for (int i = 0; i < _ListDevices.Count; i++)
            {
                try
                {
                    var sci = PluginMgr.GetScanControlInterface(_ListDevices[i].Device.DeviceModel);
                    int rangeCount = sci.GetNum(_ListDevices[i].ScanControl);
                    // Steps is indexed per range and its first entry is used. A range with an
                    // empty step list throws, which abandons that device's remaining ranges.
                    List<List<int>> Steps = sci.GetSteps(_ListDevices[i].ScanControl);
                    for (int z = 0; z < rangeCount; z++)
                    {
                        if (selected && !sci.IsClicked(_ListDevices[i].ScanControl, z)) continue;
                        sci.SetSelStepFreq(_ListDevices[i].ScanControl, z, Steps[z][0]);
                        // The range's own current minimum and maximum are passed back, so its
                        // bounds are kept while the selected step is set to the first step.
                        sci.SetRangeScan(_ListDevices[i].ScanControl, sci.GetMinFreq(_ListDevices[i].ScanControl, z),
                            sci.GetMaxFreq(_ListDevices[i].ScanControl, z), z, false);
                    }
                }
                catch (Exception e)
                {
                    Log.WriteStringToLog(e, nameof(ClearRanges));
                }
            }
        }
        catch (Exception e)
        {
            Log.WriteStringToLog(e, nameof(ClearRanges));
        }

        // Reached after both passes complete or after an outer exception has been logged.
        _isSelecting = false;
    }

    //Set Ranges
    private void BtnSetRanges_Click(object sender, RoutedEventArgs e)
    {
        SetSelectedRanges(false);
    }

    //Clears files Data Lines
    private void BtnClearFile_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Only the loaded-file series are cleared here; the live _LineDataSeries and
            // _OverviewDataSeries and the markers are kept, unlike in BtnClearAll_Click.
            _fileLineDataSeries.Clear();
            _fileOverviewDataSeries.Clear();
            ViewModel.SetLoadedScanFile(null);
            // The chart is rebuilt with the stored visible and full frequency limits, then data is
            // reloaded so the remaining series reappear.
            InitGraph(_MinY, _MaxY, _StartFreqVisMHz, _StopFreqVisMHz, _StartFreqMHz, _StopFreqMHz);
            LoadGraphData();
        }
        catch (Exception ex)
        {
            // Any clearing steps that ran before the failure stay in effect.
            Log.WriteStringToLog(ex, nameof(BtnClearFile_Click));
            var message = "Clear File Data failed";
            MessageBox.Show(this, message, "SelvaVio", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    /// <summary>
    /// Applies the stored color for one series name to every FastLine or FastMountain series whose
    /// Tag equals that name. The color is looked up before the loops, so if the lookup throws, no
    /// series changes.
    /// </summary>
    private void InitSeriercolor(string seriesName)
    {
        try
        {
            var SeriesName = seriesName;
            Color Color = _DataSeriesColors[SeriesName];
            for (int z = 0; z < sciChart.RenderableSeries.Count(); z++)
            {
                if (SeriesName != null)
                {
                    // GetType is compared exactly, so subclasses of these series types are not
                    // matched.
                    if (sciChart.RenderableSeries[z].GetType() == typeof(FastLineRenderableSeries))
                    {
                        // A null Tag is skipped. A non-string Tag makes the cast throw, which ends
                        // in the catch and leaves later series uncolored.
                        if (((FastLineRenderableSeries)sciChart.RenderableSeries[z]).Tag != null)
                            if ((string)((FastLineRenderableSeries)sciChart.RenderableSeries[z]).Tag == SeriesName)
                                sciChart.RenderableSeries[z].SeriesColor = Color;
                    }
                    if (sciChart.RenderableSeries[z].GetType() == typeof(FastMountainRenderableSeries))
                    {
                        if (((FastMountainRenderableSeries)sciChart.RenderableSeries[z]).Tag != null)
                            if ((string)((FastMountainRenderableSeries)sciChart.RenderableSeries[z]).Tag == SeriesName)
                            {
                                // Mountain series get a new solid brush in the same color, so fill
                                // and line match.
                                sciChart.RenderableSeries[z].SeriesColor = Color;
                                ((FastMountainRenderableSeries)sciChart.RenderableSeries[z]).AreaBrush =
                                    new SolidColorBrush(Color);
                            }
                    }
                }
            }
            // The overview chart gets the same matching rules, so both surfaces show a tagged
            // series in the same color.
            for (int z = 0; z < OverviewSurface.RenderableSeries.Count(); z++)
            {
                if (SeriesName != null)
                {
                    if (OverviewSurface.RenderableSeries[z].GetType() == typeof(FastLineRenderableSeries))
                    {
                        if (((FastLineRenderableSeries)OverviewSurface.RenderableSeries[z]).Tag != null)
                            if ((string)((FastLineRenderableSeries)OverviewSurface.RenderableSeries[z]).Tag == SeriesName)
                                OverviewSurface.RenderableSeries[z].SeriesColor = Color;
                    }
                    if (OverviewSurface.RenderableSeries[z].GetType() == typeof(FastMountainRenderableSeries))
                    {
                        if (((FastMountainRenderableSeries)OverviewSurface.RenderableSeries[z]).Tag != null)
                            if ((string)((FastMountainRenderableSeries)OverviewSurface.RenderableSeries[z]).Tag ==
                                SeriesName)
                            {
                                OverviewSurface.RenderableSeries[z].SeriesColor = Color;
                                ((FastMountainRenderableSeries)OverviewSurface.RenderableSeries[z]).AreaBrush =
                                    new SolidColorBrush(Color);
                            }
                    }
                }
            }
        }
        catch (Exception e)
        {
            Log.WriteStringToLog(e, nameof(InitSeriercolor));
        }
    }

    #region Other

    private void Clr_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
    {
        try
        {
            // While this flag is false, picker changes are neither stored nor applied.
            if (!_considerChangeColor)
                return;

            // The picker's Tag must be a string naming a series. It serves both as the key in the
            // color map and as the value matched against series tags.
            var control = (Xceed.Wpf.Toolkit.ColorPicker)sender;
            var tag = (string)control.Tag;

            _DataSeriesColors[tag] = control.SelectedColor;

            InitSeriercolor(tag);
        }
        catch (Exception ex)
        {
            Log.WriteStringToLog(ex, nameof(Clr_SelectedColorChanged));
        }
    }

    private void ResetColors_Click(object sender, RoutedEventArgs e)
    {
        // The map is emptied before CompleteColors runs, so every stored choice is dropped first.
        _DataSeriesColors.Clear();
        CompleteColors();
    }

    private void BtnClearAll_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // The confirmation is asked only when live scan data exists; with no live series the
            // clearing proceeds without a prompt.
            if (_LineDataSeries.Count > 0)
            {
                //confirmation
                var message = "Do you want to cancel all scan data?";
                if (MessageBox.Show(this, message, "Cancel scan data", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return;
            }

            // Live data, file data and markers are all cleared before the chart is rebuilt, so the
            // rebuilt chart starts empty.
            _LineDataSeries.Clear();
            _OverviewDataSeries.Clear();
            _fileLineDataSeries.Clear();
            _fileOverviewDataSeries.Clear();
            _markers.Clear();
            ViewModel.SetLoadedScanFile(null);
            InitGraph(_MinY, _MaxY, _StartFreqVisMHz, _StopFreqVisMHz, _StartFreqMHz, _StopFreqMHz);
            LoadGraphData();
            // After the chart is cleared, each device's stored range data is cleared as well.
            // Entries that are null or have no Device are skipped, and a failing device is logged
            // without stopping the others.
            for (int i = 0; i < _ListDevices.Count; i++)
            {
                var dev = _ListDevices[i];
                if (dev != null && dev.Device != null)
                {
                    try
                    {
                        var sci = PluginMgr.GetScanControlInterface(dev.Device.DeviceModel);
                        int rangeCount = sci.GetNum(dev.ScanControl);
                        for (int z = 0; z < rangeCount; z++)
                            sci.ClearData(dev.ScanControl, z);
                    }
                    catch (Exception exception)
                    {
                        Log.WriteStringToLog(exception, nameof(BtnClearAll_Click));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Log.WriteStringToLog(ex, nameof(BtnClearAll_Click));
            var message = "Clear All Data failed";
            MessageBox.Show(this, message, "SelvaVio", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private void ChkAutosave_Click(object sender, RoutedEventArgs e)
    {
        // Checking the box asks for a CSV path. The flag and path change only when the dialog
        // returns OK; on cancel the box stays checked while both keep their previous values.
        if (chkAutosave.IsChecked.Value)
        {
            var fileDialog = new System.Windows.Forms.SaveFileDialog();
            fileDialog.Filter = "Scan file (*.csv)|*.csv";
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                sfileautosavepath = fileDialog.FileName;
                autosaveeverymin = true;
            }
        }
        else
        {
            // Unchecking turns periodic autosave off but keeps the last chosen path.
            autosaveeverymin = false;
        }
    }

    //initialize Markermenu
    private void InitializeMarkerMenu()
    {
        // A fresh menu replaces any previous one, with an edit entry and a delete entry wired to
        // their marker handlers.
        _markerMenu = new ContextMenu();

        //init sub-menu item
        var item = new MenuItem
        {
            Header = "Edit marker..."
        };
        item.Click += OnMarkerEditClick;
        _markerMenu.Items.Add(item);

        //delete item
        item = new MenuItem
        {
            Header = "Delete marker..."
        };
        item.Click += OnMarkerDeleteClick;
        _markerMenu.Items.Add(item);
    }
    #endregion
}
