using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Wpf_SelvaVio.Frequency_Tool;
using RangeData = Wpf_SelvaVio.Intermodulation.FreqSingleInclusionRangeWnd.RangeData;

namespace Wpf_SelvaVio.Intermodulation
{
    /// <summary>
    /// The table as a list of frequency ranges, as the range windows use it: one row a range or a
    /// single frequency (MHz). The selected rows are the ranges the window takes. The calls take Hz.
    /// </summary>
    public partial class IntermFreqTableCtrl
    {
        private readonly ObservableCollection<RangeData> _ranges = new ObservableCollection<RangeData>();
        private int _rangeMinHz;
        private int _rangeMaxHz;
        private int _rangeStepHz;

        /// <summary>
        /// Shows ranges (Hz) as the rows, none selected, each movable within minHz..maxHz by stepHz;
        /// a range whose start is its stop is a single frequency.
        /// </summary>
        public void InitFromRangeList(List<RangeFreq> ranges, int minHz, int maxHz, int stepHz, bool editable)
        {
            _rangeMinHz = minHz;
            _rangeMaxHz = maxHz;
            _rangeStepHz = stepHz;
            SetModify(editable);
            if (dgvSolutions.ItemsSource != _ranges)
            {
                // The stop frequency is blank on single-frequency rows.
                Style stopStyle = new Style(typeof(TextBlock));
                stopStyle.Setters.Add(new Setter(UIElement.VisibilityProperty, new Binding("IsStopFreqVisible") { Converter = new BooleanToVisibilityConverter() }));
                dgvSolutions.Columns.Clear();
                dgvSolutions.Columns.Add(new DataGridTextColumn { Header = "Name", Binding = new Binding("Name") });
                dgvSolutions.Columns.Add(new DataGridTextColumn { Header = "Start (MHz)", Binding = new Binding("ValueStartFreq") });
                dgvSolutions.Columns.Add(new DataGridTextColumn { Header = "Stop (MHz)", Binding = new Binding("ValueStopFreq"), ElementStyle = stopStyle });
                dgvSolutions.ItemsSource = _ranges;
            }
            _ranges.Clear();
            foreach (RangeFreq range in ranges)
                AddRange(range.Name, (int)Math.Round(range.StartFreq), (int)Math.Round(range.StopFreq), false);
        }

        /// <summary>
        /// Adds a row for startHz..stopHz (a single frequency when they are equal), selected if
        /// asked.
        /// </summary>
        public void AddRange(string name, int startHz, int stopHz, bool selected)
        {
            RangeData.RangeDataType type = startHz == stopHz ? RangeData.RangeDataType.Single : RangeData.RangeDataType.Range;
            RangeData range = new RangeData(name, startHz / 1e6, stopHz / 1e6, _rangeMinHz / 1e6, _rangeMaxHz / 1e6, _rangeStepHz / 1e6, type, !dgvSolutions.IsReadOnly) { RangeType = type };
            _ranges.Add(range);
            if (selected)
                dgvSolutions.SelectedItems.Add(range);
        }

        /// <summary>
        /// Adds a range over the whole band of the table, to be narrowed by editing.
        /// </summary>
        public void AddRange(bool selected)
        {
            AddRange("", _rangeMinHz, _rangeMaxHz, selected);
        }

        /// <summary>
        /// Adds a single frequency.
        /// </summary>
        public void AddRange(int freqHz, bool selected)
        {
            AddRange("", freqHz, freqHz, selected);
        }

        /// <summary>
        /// Selects exactly the rows whose start and stop are those of one of ranges (Hz, to the Hz).
        /// </summary>
        public void SettingFromRangeList(List<RangeFreq> ranges)
        {
            dgvSolutions.SelectedItems.Clear();
            foreach (RangeData row in _ranges)
            {
                if (ranges.Any(r => Math.Round(r.StartFreq) == Math.Round(row.ValueStartFreq * 1e6) && Math.Round(r.StopFreq) == Math.Round(row.ValueStopFreq * 1e6)))
                    dgvSolutions.SelectedItems.Add(row);
            }
        }

        /// <summary>
        /// The selected rows as new ranges in MHz, in table order; a single frequency starts and
        /// stops at it.
        /// </summary>
        public List<RangeFreq> GetSelectedRangeMhz()
        {
            return _ranges.Where(row => dgvSolutions.SelectedItems.Contains(row))
                .Select(row => new RangeFreq(row.Name, row.ValueStartFreq, row.RangeType == RangeData.RangeDataType.Single ? row.ValueStartFreq : row.ValueStopFreq)).ToList();
        }

        /// <summary>
        /// Removes the selected rows.
        /// </summary>
        public void ClearSelectedSolutions()
        {
            foreach (RangeData row in dgvSolutions.SelectedItems.OfType<RangeData>().ToList())
                _ranges.Remove(row);
        }
    }
}
