/*
 * Loads a saved scan from a CSV file into chart series and handles the region choice that sets the
 * scan range and CH/TV labels. BtnLoadScan_Click refuses to load while IsScanRunning reports an
 * active device. Otherwise it has LoadCsvScanFile parse the file into five named XY series and
 * hand the axis limits back through ref parameters. It then calls InitGraphFromFile, LoadGraphData
 * and LoadMarkers in that order and reports the file name to the view model. The region combo box
 * drives _region and SelRegion, and UpdateChTv rebuilds the graph from the range ChTvMgr returns.
 */
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals;
using Abt.Controls.SciChart.Visuals.Annotations;
using Microsoft.Win32;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel.Channels;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using SeldeVo;
using Wpf_SelvaVio.Frequency_Tool.ViewModels;

namespace Wpf_SelvaVio.Frequency_Tool
{
    /// <summary>
    /// Interaction logic for ScanMainWnd.xaml
    /// </summary>
    public partial class ScanMainWnd : ReactiveWindow<ScanMainWndViewModel>
    {
        /// <summary>
        /// Asks each listed device's plugin scan-control interface, chosen by the device model,
        /// whether its scan is running, and stops at the first that says yes. An empty list gives
        /// false.
        /// </summary>
        private bool IsScanRunning()
        {
            try
            {
                // An exception for one device is logged and counts as "not running" for that
                // device, so the loop goes on to the rest.
                for (int iDevice = 0; iDevice < _ListDevices.Count; iDevice++)
                {
                    var scanDeviceItem = _ListDevices[iDevice];
                    if (scanDeviceItem != null && scanDeviceItem.Device != null)
                    {
                        try
                        {
                            // Get the ScanControl for the actual device
                            var pluginInterface = Plugin.PluginMgr.GetScanControlInterface(scanDeviceItem.Device.DeviceModel);
                            // The device's own ScanControl object is passed back to the shared
                            // plugin interface, so the same interface can serve several devices of
                            // one model.
                            if (pluginInterface.IsScanRunning(scanDeviceItem.ScanControl))
                            {
                                return true;
                            }
                        }
                        catch (Exception exc)
                        {
                            Log.WriteStringToLog(exc, "IsScanRunning");
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Reached if the list itself cannot be walked, for example if _ListDevices is
                // null; the result is then false.
                Log.WriteStringToLog(exc, "IsScanRunning");
            }
            return false;
        }

        /// <summary>
        /// Turns user or file text into a number, or null when the text is empty or holds letters
        /// or other stray characters. Both ',' and '.' are accepted as the decimal sign. sTextValue
        /// must not be null, since Replace is called on it directly.
        /// </summary>
        private double? ParseFromText(string sTextValue)
        {
            // Only plain spaces are removed; a tab or other whitespace is later rejected by the
            // digit check and yields null.
            string strValue = sTextValue.Replace(" ", "");
            if (strValue == "")
            {
                return null;
            }
            
            // Any ASCII letter rejects the whole value, so exponent forms such as "1e5" give null
            // rather than a number.
            int i = 0;
            //letters not allowed
            for (i = 0; i < strValue.Length; i++)
            {
                if ((strValue[i] >= 'a' && strValue[i] <= 'z') || (strValue[i] >= 'A' && strValue[i] <= 'Z'))
                {
                    return null;
                }
            }

            // After this step every comma is a dot, so "12,5" and "12.5" parse to the same value.
            strValue = strValue.Replace(',', '.');

            string[] values = strValue.Split('.');
            if (values.Count() > 2)
            {
                strValue = "";
                for (int j = 0; j < values.Count() - 1; j++)
                {
                    strValue = strValue + values[j];
                }
                strValue = strValue + "." + values[values.Count() - 1];
            }

            // strValue cannot be empty here: the empty case returned earlier, and rebuilding with
            // dots always keeps at least the final '.'. Only one leading '-' is allowed.
            i = 0;
            // only '-', '.' and digits allowed
            if (strValue[i] == '-')
            {
                i++;
            }

            for (; i < strValue.Length; i++)
            {
                if (((strValue[i] < '0') || (strValue[i] > '9')) && (strValue[i] != '.') )
                {
                    return null;
                }
            }

            // Invariant culture makes '.' the decimal sign whatever the machine locale is. A lone
            // "-" or "." passes the checks above and reaches double.Parse, which throws
            // FormatException on it.
            return double.Parse(strValue, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads a file whose first line starts with "freq2d" and returns five series keyed
        /// "fileRssa", "fileRssb", "fileRssab", "fileMaxRssa" and "fileMaxRssb", or null. The
        /// header limits are written to the ref parameters only once the header has parsed. Any
        /// failure outside the per-column blocks shows "Load Scan failed" and returns null.
        /// </summary>
        private Dictionary<string, XyDataSeries<double, double>> LoadCsvScanFile(string sPath, ref double Minimum_y,
            ref double Maximum_y, ref double Minimum_x, ref double Maximum_x)
        {
            string[] sLine;
            double freqBand = 0;

            double dMinimum_x = 0, dMaximum_x = 0, dMinimum_y = 0, dMaximum_y = 0;

            try
            {
                using (StreamReader scanFile = File.OpenText(sPath))
                {
                    // ReadLine returns null at end of file, so an empty or short file throws here
                    // or in a later ReadLine and ends in the outer catch.
                    sLine = scanFile.ReadLine().Split(';');
                    // The tag test trims and lowercases, so " FREQ2D " is accepted. Any other
                    // first line leaves the method with null and no message.
                    if (sLine[0].Trim().ToLower() == "freq2d")
                    {
                        int iIstances = 0;

                        // Second line layout: row count; min x; max x; min y; max y. If one of
                        // these values is not a number, .Value throws and the whole load fails.
                        sLine = scanFile.ReadLine().Split(';');

                        iIstances = int.Parse(sLine[0]);

                        double? dNull = null;
                        dMinimum_x = ParseFromText(sLine[1]).Value;
                        dMaximum_x = ParseFromText(sLine[2]).Value;
                        dMinimum_y = ParseFromText(sLine[3]).Value;
                        dMaximum_y = ParseFromText(sLine[4]).Value;


                        // Only the header x limits are divided by 1000 and rounded to 6 decimals;
                        // for example 470000 becomes 470. The data frequencies below are used as
                        // read, and the y limits are copied unchanged.
                        Minimum_x = Math.Round(dMinimum_x / 1000, 6);
                        Maximum_x = Math.Round(dMaximum_x / 1000, 6);
                        Minimum_y = dMinimum_y;
                        Maximum_y = dMaximum_y;

                        // freqBand starts very large, so the first positive step between rows
                        // replaces it. If the file never has a rising step, it stays at this value
                        // and no gap is filled later.
                        freqBand = 10000000;
                        double dLastValue = -1, dFreqValue = 0;
                        double dBand = 0;

                        Dictionary <string, XyDataSeries<double, double>> files = new Dictionary<string, XyDataSeries<double, double>>();

                        Dictionary<double, double> fileScanAData = new Dictionary<double, double>();
                        Dictionary<double, double> fileScanBData = new Dictionary<double, double>();
                        Dictionary<double, double> fileScanABData = new Dictionary<double, double>();
                        Dictionary<double, double> fileMaxScanAData = new Dictionary<double, double>();
                        Dictionary<double, double> fileMaxScanBData = new Dictionary<double, double>();

                        // Each data row is frequency; A; B; max A; max B. Exactly iIstances rows
                        // are read, and a missing row throws at ReadLine and fails the whole load.
                        for (int i = 0; i < iIstances; i++)
                        {
                            sLine = scanFile.ReadLine().Split(';');
                            // The rounded frequency is the dictionary key for all five maps, so
                            // rows whose frequencies agree to 6 decimals merge into one point.
                            dFreqValue = (double)Math.Round(ParseFromText(sLine[0]).Value, 6);
                            try
                            {
                                // An unparsable or missing column makes .Value or the index throw.
                                // Its own catch logs this and skips only that column for this row,
                                // so the other columns and rows still load.
                                dNull = ParseFromText(sLine[1]).Value;
                                if (dNull != null)
                                {
                                    double dValue = (double)dNull;
                                    #region fileScanAData

                                    if (fileScanAData.ContainsKey(dFreqValue) == false)
                                    {
                                        fileScanAData.Add(dFreqValue, dValue);
                                    }
                                    else
                                    {
                                        fileScanAData[dFreqValue] = dValue;
                                    }

                                    #endregion fileScanAData

                                    #region fileScanABData

                                    // The AB map keeps the larger of A and B at each frequency
                                    // across all rows. For example, A = -80 and B = -75 at 100.2
                                    // store -75, and a later A of -70 at 100.2 replaces it.
                                    if (fileScanABData.ContainsKey(dFreqValue) == false)
                                    {
                                        fileScanABData.Add(dFreqValue, dValue);
                                    }
                                    else
                                    {
                                        // Unlike the A and B maps, where a repeated frequency
                                        // simply takes the last value read, AB only ever rises.
                                        if( fileScanABData[dFreqValue] < dValue )
                                        {
                                            fileScanABData[dFreqValue] = dValue;

                                        }
                                    }

                                    #endregion fileScanABData
                                }
                            }
                            catch (Exception e)
                            {
                                Log.WriteStringToLog(e, "LoadCsvScanFile");
                            }
                            try
                            {
                                dNull = ParseFromText(sLine[2]).Value;
                                if (dNull != null)
                                {
                                    double dValue = (double)dNull;
                                    #region fileScanBData

                                    if (fileScanBData.ContainsKey(dFreqValue) == false)
                                    {
                                        fileScanBData.Add(dFreqValue, dValue);
                                    }
                                    else
                                    {
                                        fileScanBData[dFreqValue] = dValue;
                                    }

                                    #endregion fileScanBData

                                    #region fileScanABData

                                    if (fileScanABData.ContainsKey(dFreqValue) == false)
                                    {
                                        fileScanABData.Add(dFreqValue, dValue);
                                    }
                                    else
                                    {
                                        if (fileScanABData[dFreqValue] < dValue)
                                        {
                                            fileScanABData[dFreqValue] = dValue;

                                        }
                                    }

                                    #endregion fileScanABData
                                }
                            }
                            catch (Exception e)
                            {
                                Log.WriteStringToLog(e, "LoadCsvScanFile");
                            }
                            try
                            {
                                dNull = ParseFromText(sLine[3]).Value;
                                if (dNull != null)
                                {
                                    double dValue = (double)dNull;
                                    #region fileMaxScanAData

                                    // dBand is 0 throughout, so the max values are stored exactly
                                    // as read.
                                    if (fileMaxScanAData.ContainsKey(dFreqValue) == false)
                                    {
                                        fileMaxScanAData.Add(dFreqValue, dValue + dBand);
                                    }
                                    else
                                    {
                                        fileMaxScanAData[dFreqValue] = dValue + dBand;
                                    }

                                    #endregion fileMaxScanAData
                                }
                            }
                            catch (Exception e)
                            {
                                Log.WriteStringToLog(e, "LoadCsvScanFile");
                            }

                            try
                            {
                                dNull = ParseFromText(sLine[4]).Value;
                                if (dNull != null)
                                {
                                    double dValue = (double)dNull;
                                    #region fileMaxScanBData

                                    if (fileMaxScanBData.ContainsKey(dFreqValue) == false)
                                    {
                                        fileMaxScanBData.Add(dFreqValue, dValue + dBand);
                                    }
                                    else
                                    {
                                        fileMaxScanBData[dFreqValue] = dValue + dBand;
                                    }

                                    #endregion fileMaxScanBData
                                }
                            }
                            catch (Exception e)
                            {
                                Log.WriteStringToLog(e, "LoadCsvScanFile");
                            }

                            //Check delta frequencies to get band
                            if ((dLastValue != -1) && (((dFreqValue - dLastValue) > 0) && ((dFreqValue - dLastValue) < freqBand)))
                            {
                                // freqBand becomes the smallest rising step between consecutive
                                // rows in file order. For frequencies 100.0, 100.2, 100.4, 101.0
                                // the steps are 0.2, 0.2 and 0.6, so freqBand ends at 0.2. Falling
                                // or zero steps are ignored.
                                freqBand = (double)Math.Round((dFreqValue - dLastValue),6);
                            }
                            dLastValue = dFreqValue;
                        }

                        XyDataSeries<double, double> fileYA = new XyDataSeries<double, double>() ;
                        fileYA.SeriesName = "file A";
                        XyDataSeries<double, double> fileYB = new XyDataSeries<double, double>();
                        fileYB.SeriesName = "file B";
                        XyDataSeries<double, double> fileYAB = new XyDataSeries<double, double>();
                        fileYAB.SeriesName = "file AB";
                        XyDataSeries<double, double> fileMaxYA = new XyDataSeries<double, double>();
                        fileMaxYA.SeriesName = "file max A";
                        XyDataSeries<double, double> fileMaxYB = new XyDataSeries<double, double>();
                        fileMaxYB.SeriesName = "file max B";

                        Dictionary<double, double> csvData = null;
                        XyDataSeries<double, double> XyData = null;

                        csvData = fileScanAData;
                        XyData = fileYA;

                        // Keys are sorted before appending, so each series receives its x values
                        // in ascending order whatever the row order in the file. The same
                        // gap-filling pass is repeated for all five maps.
                        List<double> listValues = csvData.Keys.ToList<double>();
                        listValues.Sort();

                        dLastValue = -1;

                        foreach (double value in listValues)
                        {
                            if (dLastValue != -1)
                            {
                                // A gap wider than one band is filled with points one band apart.
                                // For example, with band 0.2, keys 100.0 then 100.8 add 100.2,
                                // 100.4 and 100.6 before 100.8 itself.
                                if ((Math.Round((value - dLastValue), 5) > freqBand))
                                {
                                    // The loop test uses values rounded to 5 decimals, so an
                                    // accumulated sum such as 100.79999999 counts as 100.8 and
                                    // adds no extra point just below the real frequency. The
                                    // appended x values themselves stay unrounded.
                                    double dDummyValue = Math.Round((dLastValue + freqBand), 5);
                                    while (dDummyValue < value)
                                    {
                                        dLastValue = dLastValue + freqBand;
                                        // Filler points sit 0.1 below the file's minimum y, so
                                        // they fall just under the data's range instead of
                                        // bridging the gap with a line at real levels.
                                        XyData.Append(dLastValue, dMinimum_y - 0.1);
                                        dDummyValue = Math.Round((dLastValue + freqBand), 5);
                                    }
                                }
                            }
                            dLastValue = value;
                            XyData.Append(value, csvData[value]);
                        }
                        csvData = fileScanBData;
                        XyData = fileYB;

                        List<double> listValues2 = csvData.Keys.ToList<double>();
                        listValues2.Sort();

                        dLastValue = -1;
                        foreach (double value in listValues2)
                        {
                            if (dLastValue != -1)
                            {
                                if ((Math.Round((value - dLastValue), 5) > freqBand))
                                {
                                    double dDummyValue = Math.Round((dLastValue + freqBand), 5);
                                    while (dDummyValue < value)
                                    {
                                        dLastValue = dLastValue + freqBand;
                                        XyData.Append(dLastValue, dMinimum_y - 0.1);
                                        dDummyValue = Math.Round((dLastValue + freqBand), 5);
                                    }
                                }
                            }
                            dLastValue = value;
                            XyData.Append(value, csvData[value]);
                        }
                        csvData = fileScanABData;
                        XyData = fileYAB;

                        List<double> listValues3 = csvData.Keys.ToList<double>();
                        listValues3.Sort();

                        dLastValue = -1;
                        foreach (double value in listValues3)
                        {
                            if (dLastValue != -1)
                            {
                                if ((Math.Round((value - dLastValue), 5) > freqBand))
                                {
                                    double dDummyValue = Math.Round((dLastValue + freqBand), 5);
                                    while (dDummyValue < value)
                                    {
                                        dLastValue = dLastValue + freqBand;
                                        XyData.Append(dLastValue, dMinimum_y - 0.1);
                                        dDummyValue = Math.Round((dLastValue + freqBand), 5);
                                    }
                                }
                            }
                            dLastValue = value;
                            XyData.Append(value, csvData[value]);
                        }
                        csvData = fileMaxScanAData;
                        XyData = fileMaxYA;

                        List<double> listValues4 = csvData.Keys.ToList<double>();
                        listValues4.Sort();

                        dLastValue = -1;
                        foreach (double value in listValues4)
                        {
                            if (dLastValue != -1)
                            {
                                if ((Math.Round((value - dLastValue), 5) > freqBand))
                                {
                                    double dDummyValue = Math.Round((dLastValue + freqBand), 5);
                                    while (dDummyValue < value)
                                    {
                                        dLastValue = dLastValue + freqBand;
                                        XyData.Append(dLastValue, dMinimum_y - 0.1);
                                        dDummyValue = Math.Round((dLastValue + freqBand), 5);
                                    }
                                }
                            }
                            dLastValue = value;
                            XyData.Append(value, csvData[value]);
                        }
                        csvData = fileMaxScanBData;
                        XyData = fileMaxYB;

                        List<double> listValues5 = csvData.Keys.ToList<double>();
                        listValues5.Sort();

                        dLastValue = -1;
                        foreach (double value in listValues5)
                        {
                            if (dLastValue != -1)
                            {
                                if ((Math.Round((value - dLastValue), 5) > freqBand))
                                {
                                    double dDummyValue = Math.Round((dLastValue + freqBand), 5);
                                    while (dDummyValue < value)
                                    {
                                        dLastValue = dLastValue + freqBand;
                                        XyData.Append(dLastValue, dMinimum_y - 0.1);
                                        dDummyValue = Math.Round((dLastValue + freqBand), 5);
                                    }
                                }
                            }
                            dLastValue = value;
                            XyData.Append(value, csvData[value]);
                        }


                        // All five keys are added even when a series is empty, so a successful
                        // load always returns five entries.
                        files.Add("fileRssa", fileYA);
                        files.Add("fileRssb", fileYB);
                        files.Add("fileRssab", fileYAB);
                        files.Add("fileMaxRssa", fileMaxYA);
                        files.Add("fileMaxRssb", fileMaxYB);


                        return files;
                    }
                }
                // Reached only when the first line is not the expected tag; no message is shown in
                // this case.
                return null;
            }
            catch (Exception e)
            {
                // The message box is owned by this window, so it stays in front of it while shown.
                Log.WriteStringToLog(e, "LoadCsvScanFile");

                string message = "Load Scan failed";
                MessageBox.Show(this, message, "SelvaVio", MessageBoxButton.OK, MessageBoxImage.Stop);

                return null;
            }
        }

        /// <summary>
        /// Loading is refused while any device scans. Otherwise the user picks a .csv file, and the
        /// chart is rebuilt only when parsing returns series.
        /// </summary>
        private void BtnLoadScan_Click(object sender, RoutedEventArgs e)
        {
            if (IsScanRunning())
            {
                System.Windows.MessageBox.Show("A scan is running!\r\n" +
                                   "Stop it before loading",
                                   "Info", System.Windows.MessageBoxButton.OK,
                                   System.Windows.MessageBoxImage.Exclamation);
                return;
            }
            // A Windows Forms file dialog is used here; its ShowDialog result is compared against
            // the Forms DialogResult.OK value.
            System.Windows.Forms.OpenFileDialog OpenFileDialog =
                new System.Windows.Forms.OpenFileDialog();
            OpenFileDialog.Filter = "Scan file (*.csv)|*.csv";
            if (OpenFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                double Minimum_y = 0, Maximum_y = 0, Minimum_x = 0, Maximum_x = 0;

                Dictionary<string, XyDataSeries<double, double>> files = LoadCsvScanFile(OpenFileDialog.FileName, ref Minimum_y, ref Maximum_y, ref Minimum_x, ref Maximum_x);
                // A null result, from a wrong tag or a failure, leaves the tooltip, the charts and
                // the view model as they were.
                if ((files != null) && (files.Count > 0))
                {
                    // The tooltip of the load button shows the full path of the loaded file.
                    m_btnLoadScan.ToolTip = OpenFileDialog.FileName;
                    InitGraphFromFile(files, Minimum_y, Maximum_y, Minimum_x, Maximum_x);
                    LoadGraphData();
                    LoadMarkers();

                    ViewModel.SetLoadedScanFile(OpenFileDialog.FileName);
                }
            }
        }

        #region Events

        /// <summary>
        /// Fills the region combo box with five entries, each showing the enum name and carrying
        /// the enum value in Tag. It then selects the entry whose text equals SelRegion and applies
        /// that region.
        /// </summary>
        private void InitializeChTv()
        {
            //Add European channel table
            cmbSelRegion.Items.Clear();
            // Clearing first means repeated calls do not duplicate the entries.
            cmbSelRegion.Items.Add(new ComboBoxItem() { Content = Region.Europe.ToString(), Tag = Region.Europe });

            //Add American channel table
            cmbSelRegion.Items.Add(new ComboBoxItem() { Content = Region.America.ToString(), Tag = Region.America });

            //Add Chinese channel table
            cmbSelRegion.Items.Add(new ComboBoxItem() { Content = Region.China.ToString(), Tag = Region.China });

            //Add Japans channel table
            cmbSelRegion.Items.Add(new ComboBoxItem() { Content = Region.Japan.ToString(), Tag = Region.Japan });

            //Add Australia channel table
            cmbSelRegion.Items.Add(new ComboBoxItem() { Content = Region.Australia.ToString(), Tag = Region.Australia });

            // Matching is by the displayed enum name, which is the same string
            // CmbSelRegion_SelectionChanged stores in SelRegion. If nothing matches, no entry is
            // selected and UpdateChTv is not called.
            foreach (ComboBoxItem entry in cmbSelRegion.Items)
            {
                if ((string)entry.Content == SelRegion)
                {
                    cmbSelRegion.SelectedItem = entry;
                    _region = (Region)entry.Tag;

                    UpdateChTv();

                    return;
                }
            }
        }

        private void CmbSelRegion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, for example after Items.Clear. Casting
            // SelectedItem would then throw.
            if (cmbSelRegion.SelectedIndex != -1)
            {
                Region _newRegion = (Region)((ComboBoxItem)cmbSelRegion.SelectedItem).Tag;
                // Reselecting the current region does nothing, so the graph is rebuilt only on a
                // real change, and SelRegion is saved as the enum name for the next
                // InitializeChTv.
                if (_region != _newRegion)
                {
                    _region = _newRegion;
                    SelRegion = _region.ToString();
                    UpdateChTv();

                }
            }
        }

        #endregion Events

        #region Update Methods

        /// <summary>
        /// Applies the current _region: it fetches the region's scan limits in MHz, passes them to
        /// SetScanRanges in Hz, rebuilds the graph through InitGraph, and then adds the series
        /// again through LoadGraphData.
        /// </summary>
        private void UpdateChTv()
        {
            // The MHz values are kept in fields because InitGraph below reads them alongside the
            // visible-range fields.
            _StartFreqMHz = ChTvMgr.GetScanMinFrequency(_region);
            _StopFreqMHz = ChTvMgr.GetScanMaxFrequency(_region);
            // Hz conversion goes through DataConverter.FreqMHzToHz, so SetScanRanges gets the same
            // range in its own unit.
            SetScanRanges(DataConverter.FreqMHzToHz(_StartFreqMHz), DataConverter.FreqMHzToHz(_StopFreqMHz), false, -1, true);
            InitGraph(_MinY, _MaxY, _StartFreqVisMHz, _StopFreqVisMHz, _StartFreqMHz, _StopFreqMHz);
            LoadGraphData();
        }

        private void UpateChTvOnGraph()
        {
            // Every annotation on the main chart is removed, not only earlier CH/TV labels. An
            // unknown region therefore leaves the chart without any annotation.
            sciChart.Annotations.Clear();
            ChTvRegion _ChTvRegion = ChTvMgr.GetRegionById(_region);

            // Each range adds one text label per step, spanning from its start frequency to the
            // next step and across the full _MinY to _MaxY height.
            if (_ChTvRegion != null)
            {
                // Loop through all CH/TV entries
                foreach (ChTvRange _ChTvRange in _ChTvRegion.ChTvRanges)
                {
                    // Start is included and Stop excluded. For example, Start 470, Stop 494 and
                    // Step 8 give labels at 470, 478 and 486. Step must be positive, or the loop
                    // never reaches Stop.
                    for (int iFreq = _ChTvRange.Start; iFreq < _ChTvRange.Stop; iFreq = iFreq + _ChTvRange.Step)
                    {
                        var pTextAnnotation = new TextAnnotation
                        {
                            X1 = iFreq,
                            X2 = iFreq + _ChTvRange.Step,
                            Y1 = _MinY,
                            Y2 = _MaxY,
                            Text = ChTvMgr.GetChTv(_region, iFreq)
                        };

                        sciChart.Annotations.Add(pTextAnnotation);
                    }
                }
            }
        }

        /// <summary>
        /// Measured scan series are added before the file series, so the file series come later in
        /// each chart's RenderableSeries collection.
        /// </summary>
        private void LoadGraphData()
        {
            LoadScanData();
            LoadFileData();
        }

        /// <summary>
        /// Adds every live and last-data line series to the main chart and the overview series to
        /// OverviewSurface. It only adds and does not clear either surface first.
        /// </summary>
        private void LoadScanData()
        {
            for (int i = 0; i < _LineDataSeries.Count; i++)
            {
                // Each list item is cast to IRenderableSeries, so an item of any other type throws
                // InvalidCastException here.
                sciChart.RenderableSeries.Add((Abt.Controls.SciChart.Visuals.RenderableSeries.IRenderableSeries)_LineDataSeries[i]);
            }

            for (int i = 0; i < _LastDataLineDataSeries.Count; i++)
            {
                sciChart.RenderableSeries.Add((Abt.Controls.SciChart.Visuals.RenderableSeries.IRenderableSeries)_LastDataLineDataSeries[i]);
            }

            for (int i = 0; i < _OverviewDataSeries.Count; i++)
            {
                OverviewSurface.RenderableSeries.Add((Abt.Controls.SciChart.Visuals.RenderableSeries.IRenderableSeries)_OverviewDataSeries[i]);
            }
        }

        /// <summary>
        /// Adds the series held in _fileLineDataSeries to the main chart and those in
        /// _fileOverviewDataSeries to the overview. It does the same add-only step as LoadScanData,
        /// for the loaded file.
        /// </summary>
        private void LoadFileData()
        {
            for (int i = 0; i < _fileLineDataSeries.Count; i++)
            {
                sciChart.RenderableSeries.Add((Abt.Controls.SciChart.Visuals.RenderableSeries.IRenderableSeries)_fileLineDataSeries[i]);
            }

            for (int i = 0; i < _fileOverviewDataSeries.Count; i++)
            {
                OverviewSurface.RenderableSeries.Add((Abt.Controls.SciChart.Visuals.RenderableSeries.IRenderableSeries)_fileOverviewDataSeries[i]);
            }
        }
        #endregion Update Methods
    }
}
