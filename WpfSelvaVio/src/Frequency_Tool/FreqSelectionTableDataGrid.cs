using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SeldeVo;

namespace Wpf_SelvaVio.Frequency_Tool
{
    /// <summary>
    /// Frequency table of the connected devices: one column a group of a device, the first rows
    /// the group selection, name and description, then one row a channel with its frequency (MHz).
    /// The grid edits copies of the devices' channel memories; only ChMemWriteToDevice sends them.
    /// </summary>
    public class FreqSelectionTableDataGrid : DataGrid
    {
        public enum GridContextMenu
        {
            GroupName,
            GroupDescr,
            ChannelsName,
            ChannelsFreq,
            ChannelsExp
        }

        private const int ROW_GR_SEL = 0;
        private const int ROW_GR_NAME = 1;
        private const int ROW_GR_DESCR = 2;
        private const int ROW_FIRST_CH = 3;
        private const string COL_ROW_NAME = "Row";

        /// <summary>
        /// A device of the table with the copy of its channel memory the grid edits.
        /// </summary>
        private class TableDevice
        {
            public WDevice Device;
            public IChMemMgr ChMemMgr;
            public ChMem ChMem;
        }

        /// <summary>
        /// What a column shows: one group of one device.
        /// </summary>
        private class TableColumn
        {
            public TableDevice Device;
            public int Group;
        }

        private readonly List<TableDevice> _devices = new List<TableDevice>();
        private readonly List<TableColumn> _columns = new List<TableColumn>();
        private DataTable _table;
        private int _nRows = ROW_FIRST_CH + ChMem.CH_NUM;

        public Window ParentWnd { get; set; }

        public FreqSelectionTableDataGrid()
        {
            AutoGenerateColumns = true;
            CanUserAddRows = false;
            CanUserDeleteRows = false;
            CanUserSortColumns = false;
            SelectionUnit = DataGridSelectionUnit.Cell;
            MouseDoubleClick += FreqSelectionTableDataGrid_MouseDoubleClick;
        }

        /// <summary>
        /// Sets the row count of the table: the three group rows and the channel rows.
        /// </summary>
        public void ChTableInit(int nRows)
        {
            _nRows = nRows;
            BuildTable();
        }

        /// <summary>
        /// Shows the connected devices of the given models, only those of selected when it is given,
        /// that keep a channel memory.
        /// </summary>
        public void ReloadDevices(List<WDevice.Device> models, List<WDevice> selected)
        {
            ResetAll();
            foreach (WDevice device in GetConnectedDevices(models))
            {
                if ((selected == null || selected.Contains(device)) && GetChMemMgr(device) is IChMemMgr mgr && mgr.ChMem != null)
                {
                    _devices.Add(new TableDevice { Device = device, ChMemMgr = mgr, ChMem = new ChMem(mgr.ChMem) });
                }
            }
            BuildTable();
        }

        /// <summary>
        /// The channel memory of a device the table shows: its main processor's.
        /// </summary>
        protected virtual IChMemMgr GetChMemMgr(WDevice device)
        {
            return device.MainProcessor as IChMemMgr;
        }

        public void ResetAll()
        {
            foreach (TableDevice device in _devices)
                device.ChMemMgr.RdDone -= ChMemMgr_RdDone;
            _devices.Clear();
            BuildTable();
        }

        /// <summary>
        /// Cell tooltips tell a channel's hidden and locked flags; device null refreshes every column.
        /// </summary>
        public void RefreshTooltips(WDevice device)
        {
            for (int c = 0; c < _columns.Count && c + 1 < Columns.Count; c++)
            {
                if (device == null || _columns[c].Device.Device == device)
                {
                    ChMem.Group group = _columns[c].Device.ChMem.Groups[_columns[c].Group];
                    Columns[c + 1].Header = string.Format("{0} [{1}] G{2}{3}{4}", WDevice.GetDeviceModelName(_columns[c].Device.Device.DeviceModel),
                        _columns[c].Device.Device.Serial, _columns[c].Group + 1, group.IsHidden ? " (hidden)" : "", group.IsLocked ? " (locked)" : "");
                }
            }
        }

        public void ChMemReadFromDevice()
        {
            foreach (TableDevice device in _devices)
            {
                device.ChMemMgr.RdDone -= ChMemMgr_RdDone;
                device.ChMemMgr.RdDone += ChMemMgr_RdDone;
                device.ChMemMgr.ReadChMem();
            }
        }

        /// <summary>
        /// A memory the device refuses (a frequency out of its range or step) is reported with the
        /// library's message.
        /// </summary>
        public void ChMemWriteToDevice()
        {
            ApplyTable();
            try
            {
                foreach (TableDevice device in _devices)
                    device.ChMemMgr.WriteChMem(device.ChMem);
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "ChMemWriteToDevice");
                MessageBox.Show(ParentWnd, ex.Message, "SelvaVio", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Loads a frequency file into the device of the selected column.
        /// </summary>
        public void ChMemReadFromFile()
        {
            TableDevice device = GetSelectedColumns().Select(column => column.Device).FirstOrDefault();
            if (device == null)
                return;
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog { Filter = "Frequency file (*.wdf)|*.wdf" };
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    device.ChMem = ChMem.ReadFromWDF(dlg.FileName, device.ChMem.GroupsNum, device.ChMem.ChannelsNum);
                    BuildTable();
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex, "ChMemReadFromFile");
                    MessageBox.Show(ParentWnd, ex.Message, "SelvaVio", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Saves the channel memory of the device of the selected column to a frequency file.
        /// </summary>
        public void ChMemWriteToFile()
        {
            TableDevice device = GetSelectedColumns().Select(column => column.Device).FirstOrDefault();
            if (device == null)
                return;
            ApplyTable();
            System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog { Filter = "Frequency file (*.wdf)|*.wdf" };
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                device.ChMem.SaveToWDF(dlg.FileName);
        }

        /// <summary>
        /// Sets the hidden and/or locked flag of the selected channels; a null flag is left as it is.
        /// </summary>
        public void GridFreeSelectedCells(bool? hidden, bool? locked)
        {
            foreach (Tuple<TableColumn, int> cell in GetSelectedChannels())
            {
                ChMem.Channel channel = cell.Item1.Device.ChMem.Groups[cell.Item1.Group].Channels[cell.Item2];
                if (hidden.HasValue)
                    channel.IsHidden = hidden.Value;
                if (locked.HasValue)
                    channel.IsLocked = locked.Value;
            }
            RefreshTooltips(null);
        }

        /// <summary>
        /// Hides, in each selected group, every channel from the first to the last selected one.
        /// </summary>
        public void GridHideRange()
        {
            foreach (IGrouping<TableColumn, Tuple<TableColumn, int>> column in GetSelectedChannels().GroupBy(cell => cell.Item1))
            {
                ChMem.Group group = column.Key.Device.ChMem.Groups[column.Key.Group];
                for (int ch = column.Min(cell => cell.Item2); ch <= column.Max(cell => cell.Item2); ch++)
                    group.Channels[ch].IsHidden = true;
            }
            RefreshTooltips(null);
        }

        /// <summary>
        /// Puts a calculated frequency list into every device: group by group, the frequencies (plus
        /// FreqHzAdd) with the given flags. UpgradeSource also copies group names and descriptions.
        /// </summary>
        public void LoadIntermListSolution(ChMem chMem, bool UpgradeSource = true, bool Hidden = true, bool Locked = true, int? FreqHzAdd = null)
        {
            foreach (TableDevice device in _devices)
            {
                for (int g = 0; g < Math.Min(chMem.Groups.Count, device.ChMem.Groups.Count); g++)
                {
                    ChMem.Group source = chMem.Groups[g];
                    ChMem.Group target = device.ChMem.Groups[g];
                    if (UpgradeSource)
                    {
                        target.Name = source.Name;
                        target.Descr = source.Descr;
                    }
                    for (int ch = 0; ch < Math.Min(source.Channels.Count, target.Channels.Count); ch++)
                    {
                        if (source.Channels[ch].Freq == 0)
                            continue;
                        target.Channels[ch].Freq = source.Channels[ch].Freq + (FreqHzAdd ?? 0);
                        target.Channels[ch].IsHidden = Hidden;
                        target.Channels[ch].IsLocked = Locked;
                    }
                }
            }
            BuildTable();
        }

        private void ChMemMgr_RdDone(object sender, ActivityDoneEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (TableDevice device in _devices)
                {
                    if (device.ChMemMgr == sender && device.ChMemMgr.ChMem != null)
                        device.ChMem = new ChMem(device.ChMemMgr.ChMem);
                }
                BuildTable();
            }));
        }

        /// <summary>
        /// Opens the edit window on the double-clicked cell and takes back its values.
        /// </summary>
        private void FreqSelectionTableDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (IsReadOnly || CurrentCell.Column == null || CurrentCell.Column.DisplayIndex < 1 || !(CurrentCell.Item is DataRowView rowView))
                return;
            TableColumn column = _columns[CurrentCell.Column.DisplayIndex - 1];
            int row = _table.Rows.IndexOf(rowView.Row);
            ChMem.Group group = column.Device.ChMem.Groups[column.Group];
            Dictionary<GridContextMenu, int> showMode = new Dictionary<GridContextMenu, int>();
            if (row < ROW_FIRST_CH)
            {
                showMode.Add(GridContextMenu.GroupName, 0);
                showMode.Add(GridContextMenu.GroupDescr, 0);
            }
            else
            {
                showMode.Add(GridContextMenu.ChannelsFreq, 0);
            }
            ChEditWnd wnd = new ChEditWnd(this, showMode)
            {
                Owner = ParentWnd,
                GroupIndex = column.Group + 1,
                GroupName = group.Name,
                GroupNameMaxLength = ChMem.Group.NAME_SIZE,
                GroupDescr = group.Descr,
                GroupDescrMaxLength = ChMem.Group.DESCR_SIZE,
                IsGroupHidden = group.IsHidden,
                IsGroupLocked = group.IsLocked,
                ChannelFreqMinimum = DataConverter.FreqHzToMHz(column.Device.ChMemMgr.ChMemValidationData?.MinFreqHz ?? 0),
                ChannelFreqMaximum = DataConverter.FreqHzToMHz(column.Device.ChMemMgr.ChMemValidationData?.MaxFreqHz ?? int.MaxValue),
                ChannelFreqStep = 0.025
            };
            ChMem.Channel channel = row >= ROW_FIRST_CH && row - ROW_FIRST_CH < group.Channels.Count ? group.Channels[row - ROW_FIRST_CH] : null;
            if (channel != null)
            {
                wnd.ChannelIndex = channel.Index + 1;
                wnd.ChannelFreqValue = DataConverter.FreqHzToMHz(channel.Freq);
                wnd.IsChannelHidden = channel.IsHidden;
                wnd.IsChannelLocked = channel.IsLocked;
            }
            if (wnd.ShowDialog() == true)
            {
                group.Name = wnd.GroupName;
                group.Descr = wnd.GroupDescr;
                if (wnd.IsGroupHidden.HasValue)
                    group.IsHidden = wnd.IsGroupHidden.Value;
                if (wnd.IsGroupLocked.HasValue)
                    group.IsLocked = wnd.IsGroupLocked.Value;
                if (channel != null)
                {
                    if (wnd.ChannelFreqValue.HasValue)
                        channel.Freq = DataConverter.FreqMHzToHz(wnd.ChannelFreqValue.Value);
                    if (wnd.IsChannelHidden.HasValue)
                        channel.IsHidden = wnd.IsChannelHidden.Value;
                    if (wnd.IsChannelLocked.HasValue)
                        channel.IsLocked = wnd.IsChannelLocked.Value;
                }
                BuildTable();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Rebuilds the table from the channel memories.
        /// </summary>
        private void BuildTable()
        {
            _columns.Clear();
            foreach (TableDevice device in _devices)
            {
                for (int g = 0; g < device.ChMem.Groups.Count; g++)
                    _columns.Add(new TableColumn { Device = device, Group = g });
            }

            _table = new DataTable();
            _table.Columns.Add(COL_ROW_NAME);
            for (int c = 0; c < _columns.Count; c++)
                _table.Columns.Add("C" + c);
            for (int r = 0; r < _nRows; r++)
            {
                DataRow row = _table.NewRow();
                row[0] = r == ROW_GR_SEL ? "Select" : r == ROW_GR_NAME ? "Name" : r == ROW_GR_DESCR ? "Description" : "Ch " + (r - ROW_FIRST_CH + 1);
                for (int c = 0; c < _columns.Count; c++)
                {
                    ChMem.Group group = _columns[c].Device.ChMem.Groups[_columns[c].Group];
                    int ch = r - ROW_FIRST_CH;
                    row[c + 1] = r == ROW_GR_SEL ? "" : r == ROW_GR_NAME ? group.Name : r == ROW_GR_DESCR ? group.Descr
                        : ch < group.Channels.Count && group.Channels[ch].Freq != 0 ? DataConverter.FreqHzToMHz(group.Channels[ch].Freq, 3).ToString("0.000", CultureInfo.InvariantCulture) : "";
                }
                _table.Rows.Add(row);
            }
            ItemsSource = _table.DefaultView;
            Dispatcher.BeginInvoke(new Action(() => RefreshTooltips(null)));
        }

        /// <summary>
        /// Takes the group names and descriptions typed into the table back into the memories.
        /// </summary>
        private void ApplyTable()
        {
            if (_table == null)
                return;
            for (int c = 0; c < _columns.Count; c++)
            {
                ChMem.Group group = _columns[c].Device.ChMem.Groups[_columns[c].Group];
                group.Name = _table.Rows[ROW_GR_NAME][c + 1] as string ?? "";
                group.Descr = _table.Rows[ROW_GR_DESCR][c + 1] as string ?? "";
            }
        }

        private IEnumerable<TableColumn> GetSelectedColumns()
        {
            return SelectedCells.Where(cell => cell.Column != null && cell.Column.DisplayIndex > 0)
                .Select(cell => _columns[cell.Column.DisplayIndex - 1]).Distinct();
        }

        /// <summary>
        /// The selected channel cells as (column, channel index).
        /// </summary>
        private List<Tuple<TableColumn, int>> GetSelectedChannels()
        {
            List<Tuple<TableColumn, int>> cells = new List<Tuple<TableColumn, int>>();
            foreach (DataGridCellInfo cell in SelectedCells)
            {
                if (cell.Column == null || cell.Column.DisplayIndex < 1 || !(cell.Item is DataRowView rowView))
                    continue;
                TableColumn column = _columns[cell.Column.DisplayIndex - 1];
                int ch = _table.Rows.IndexOf(rowView.Row) - ROW_FIRST_CH;
                if (ch >= 0 && ch < column.Device.ChMem.Groups[column.Group].Channels.Count)
                    cells.Add(Tuple.Create(column, ch));
            }
            return cells;
        }

        /// <summary>
        /// The connected devices of the models, as the program's device exchange knows them.
        /// </summary>
        private static List<WDevice> GetConnectedDevices(List<WDevice.Device> models)
        {
            if (models == null)
                return new List<WDevice>();
            foreach (Type type in Assembly.GetExecutingAssembly().GetTypes())
            {
                if (!type.IsInterface && typeof(IPluginDeviceDataExchange).IsAssignableFrom(type))
                    return ((IPluginDeviceDataExchange)Activator.CreateInstance(type, true)).GetConnectedDevices(models) ?? new List<WDevice>();
            }
            return new List<WDevice>();
        }
    }
}
