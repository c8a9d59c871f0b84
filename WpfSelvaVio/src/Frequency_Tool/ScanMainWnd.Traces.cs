using System;
using System.Collections.Generic;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals.RenderableSeries;

namespace Wpf_SelvaVio.Frequency_Tool
{
    /// <summary>
    /// The live traces of the scan window as plain data: for the autosave file and for the last
    /// scan the main window keeps.
    /// </summary>
    public partial class ScanMainWnd
    {
        /// <summary>
        /// Per frequency (MHz), the highest level over every live series tagged with one of tags.
        /// </summary>
        private SortedDictionary<double, double> GetLiveTrace(params string[] tags)
        {
            SortedDictionary<double, double> trace = new SortedDictionary<double, double>();
            foreach (object item in _LineDataSeries)
            {
                BaseRenderableSeries series = item as BaseRenderableSeries;
                XyDataSeries<double, double> data = series?.DataSeries as XyDataSeries<double, double>;
                if (data == null || Array.IndexOf(tags, series.Tag as string) < 0)
                    continue;
                for (int i = 0; i < data.Count; i++)
                {
                    if (!trace.TryGetValue(data.XValues[i], out double level) || level < data.YValues[i])
                        trace[data.XValues[i]] = data.YValues[i];
                }
            }
            return trace;
        }

        /// <summary>
        /// The scan shown now: per frequency the highest level of trace A and B of every device;
        /// null before the window is initialised.
        /// </summary>
        public XyDataSeries<double, double> GetActualScan()
        {
            if (_LineDataSeries == null)
                return null;
            XyDataSeries<double, double> scan = new XyDataSeries<double, double>();
            foreach (KeyValuePair<double, double> point in GetLiveTrace("chkRssa", "chkRssb"))
                scan.Append(point.Key, point.Value);
            return scan;
        }

        /// <summary>
        /// Saves the live traces to a scan file of the user's choice, as the autosave does; Load scan
        /// reads it back.
        /// </summary>
        private void BtnSaveScan_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var fileDialog = new System.Windows.Forms.SaveFileDialog { Filter = "Scan file (*.csv)|*.csv" };
            if (fileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
            try
            {
                ScanCsvFile.Write(fileDialog.FileName, GetLiveTrace("chkRssa"), GetLiveTrace("chkRssb"), GetLiveTrace("chkMaxRssa"), GetLiveTrace("chkMaxRssb"));
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "BtnSaveScan_Click");
                System.Windows.MessageBox.Show(this, "Save operation failed", "SelvaVio", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Writes the live traces to the autosave file chosen with the autosave box.
        /// </summary>
        private void AutoSave1Min()
        {
            try
            {
                ScanCsvFile.Write(sfileautosavepath, GetLiveTrace("chkRssa"), GetLiveTrace("chkRssb"), GetLiveTrace("chkMaxRssa"), GetLiveTrace("chkMaxRssb"));
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "AutoSave1Min");
            }
        }
    }
}
