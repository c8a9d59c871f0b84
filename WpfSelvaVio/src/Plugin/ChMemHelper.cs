using System;
using System.Windows;
using System.Windows.Controls;
using SeldeVo;

namespace Wpf_SelvaVio.Plugin
{
    /// <summary>
    /// The group and channel combo boxes of an RF settings page over a unit's channel memory:
    /// fills them from the ChMem (placeholders GRnn/CHnn for what is not read yet), follows the
    /// selection, refills them when the memory has been read or written, and saves a frequency
    /// on the selected channel.
    /// </summary>
    public class ChMemHelper
    {
        private readonly DeviceSetting _page;
        private readonly ComboBox _cmbGr;
        private readonly ComboBox _cmbCh;
        private readonly bool _showSyncGroup;
        private readonly TextBlock _txtGrDescr;
        private readonly ITunableChannel _channel;
        private readonly IChMemMgr _chMemMgr;
        private bool _filling;

        /// <summary>
        /// Raised when the user selects another group or channel.
        /// </summary>
        public event EventHandler ChGrSelectionChanged;

        /// <summary>
        /// Shows the selected group's description in the description text.
        /// </summary>
        public bool ShowGroupDescr { get; set; }

        public ChMemHelper(DeviceSetting page, WDevice device, ComboBox cmbGr, ComboBox cmbCh, bool showSyncGroup,
            TextBlock txtGrDescr, ITunableChannel channel, IChMemMgr chMemMgr = null)
        {
            _page = page;
            _cmbGr = cmbGr;
            _cmbCh = cmbCh;
            _showSyncGroup = showSyncGroup;
            _txtGrDescr = txtGrDescr;
            _channel = channel;
            _chMemMgr = chMemMgr ?? device.MainProcessor as IChMemMgr;
        }

        private ChMem Mem => _chMemMgr?.ChMem;

        /// <summary>
        /// Frequency (Hz) stored on the selected channel, 0 when none is selected or read.
        /// </summary>
        public int SelectetFreq
        {
            get
            {
                ChMem.Channel ch = SelectedChannel();
                return ch != null && ch.IsRead ? ch.Freq : 0;
            }
        }

        /// <summary>
        /// True when a read, visible and unlocked channel of a visible and unlocked group (not the
        /// SYNC group) is selected.
        /// </summary>
        public bool IsSelectedGrChEditable
        {
            get
            {
                int gr = GetSelGroupChannel(_cmbGr);
                ChMem.Channel ch = SelectedChannel();
                if (ch == null || gr == _chMemMgr.SyncGroup)
                    return false;
                ChMem.Group group = Mem.Groups[gr];
                return group.IsRead && !group.IsHidden && !group.IsLocked && ch.IsRead && !ch.IsHidden && !ch.IsLocked;
            }
        }

        private ChMem.Channel SelectedChannel()
        {
            int gr = GetSelGroupChannel(_cmbGr);
            int ch = GetSelGroupChannel(_cmbCh);
            if (Mem == null || gr < 0 || ch < 0 || gr >= Mem.Groups.Count || ch >= Mem.Groups[gr].Channels.Count)
                return null;
            return Mem.Groups[gr].Channels[ch];
        }

        /// <summary>
        /// Fills the group list and the channel list of the tuned group.
        /// </summary>
        public void CreateGroupChannels(TunedChannel tuned)
        {
            _filling = true;
            _cmbGr.Items.Clear();
            if (Mem != null)
            {
                foreach (ChMem.Group group in Mem.Groups)
                {
                    string name = group.IsRead ? group.Name : string.Format("GR{0:D2}", group.Index);
                    _cmbGr.Items.Add(new ComboBoxItem { Content = name, Tag = group.Index });
                }
                if (_showSyncGroup && Mem.HasSyncGroup)
                    _cmbGr.Items.Add(new ComboBoxItem { Content = "SYNC", Tag = _chMemMgr.SyncGroup });
            }
            else if (tuned != null)
                _cmbGr.Items.Add(new ComboBoxItem { Content = string.Format("GR{0:D2}", tuned.Group), Tag = tuned.Group });
            _filling = false;
            CreateChannels(tuned != null ? tuned.Group : -1, tuned != null ? tuned.Channel : -1);
        }

        private void CreateChannels(int gr, int tunedCh)
        {
            _filling = true;
            _cmbCh.Items.Clear();
            if (Mem != null && gr >= 0 && gr < Mem.Groups.Count)
            {
                foreach (ChMem.Channel ch in Mem.Groups[gr].Channels)
                {
                    string name = ch.IsRead ? string.Format("CH{0:D2} {1:F3}", ch.Index, Math.Round(ch.Freq / 1000000.0, 3)) : string.Format("CH{0:D2}", ch.Index);
                    _cmbCh.Items.Add(new ComboBoxItem { Content = name, Tag = ch.Index });
                }
            }
            else if (Mem == null && tunedCh >= 0)
                _cmbCh.Items.Add(new ComboBoxItem { Content = string.Format("CH{0:D2}", tunedCh), Tag = tunedCh });
            _cmbCh.IsEnabled = _cmbCh.Items.Count > 0;
            _filling = false;
        }

        /// <summary>
        /// Selects the tuned group and channel.
        /// </summary>
        public void Init(TunedChannel tuned)
        {
            _filling = true;
            SetGroupChannel(_cmbGr, tuned.Group);
            SetGroupChannel(_cmbCh, tuned.Channel);
            _filling = false;
            UpdateGroupDescr();
        }

        /// <summary>
        /// Selects the item holding index; clears the selection (false) when there is none.
        /// </summary>
        public bool SetGroupChannel(ComboBox cmb, int index)
        {
            for (int i = 0; i < cmb.Items.Count; i++)
            {
                if ((cmb.Items[i] as ComboBoxItem)?.Tag is int tag && tag == index)
                {
                    cmb.SelectedIndex = i;
                    return true;
                }
            }
            cmb.SelectedIndex = -1;
            return false;
        }

        /// <summary>
        /// The group or channel index of the selection, noSelection when nothing is selected.
        /// </summary>
        public int GetSelGroupChannel(ComboBox cmb, int noSelection = -1)
        {
            return (cmb.SelectedItem as ComboBoxItem)?.Tag is int index ? index : noSelection;
        }

        public void OnGroupSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_filling)
                return;
            int tunedCh = _channel.TunedChannel.Group == GetSelGroupChannel(_cmbGr) ? _channel.TunedChannel.Channel : -1;
            CreateChannels(GetSelGroupChannel(_cmbGr), tunedCh);
            _filling = true;
            SetGroupChannel(_cmbCh, tunedCh);
            _filling = false;
            UpdateGroupDescr();
            ChGrSelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public void OnChannelSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_filling)
                return;
            ChGrSelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateGroupDescr()
        {
            int gr = GetSelGroupChannel(_cmbGr);
            if (!ShowGroupDescr || _txtGrDescr == null || gr < 0)
                return;
            _txtGrDescr.Text = gr == _chMemMgr.SyncGroup ? "SYNC group" : (Mem != null && gr < Mem.Groups.Count ? Mem.Groups[gr].Descr : "");
        }

        /// <summary>
        /// Refills the lists whenever the channel memory has been read or written.
        /// </summary>
        public void AttachEvents()
        {
            _chMemMgr.RdDone += OnChMemDone;
            _chMemMgr.WrDone += OnChMemDone;
        }

        public void DetachEvents()
        {
            if (_chMemMgr == null)
                return;
            _chMemMgr.RdDone -= OnChMemDone;
            _chMemMgr.WrDone -= OnChMemDone;
        }

        private void OnChMemDone(object sender, ActivityDoneEventArgs e)
        {
            if (!_page.Dispatcher.CheckAccess())
            {
                _page.Dispatcher.Invoke(() => OnChMemDone(sender, e));
                return;
            }
            CreateGroupChannels(_channel.TunedChannel);
            Init(_channel.TunedChannel);
            ChGrSelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Stores freqHz on the selected channel (or on channel ch of the selected group) of chMem
        /// (null: the unit's) and writes the memory to the unit. False when nothing editable is
        /// selected, the frequency is not valid for the unit or not allowed (isFreqAllowed, then
        /// showNotAllowed), or the write could not start.
        /// </summary>
        public bool SaveFreqOnCurrentChannel(DependencyObject owner, ChMem chMem, int freqHz,
            Func<int, bool> isFreqAllowed = null, Action<int> showNotAllowed = null, Action<int> showInvalid = null, int ch = -1)
        {
            int gr = GetSelGroupChannel(_cmbGr);
            if (ch < 0)
                ch = GetSelGroupChannel(_cmbCh);
            if (Mem == null || gr < 0 || ch < 0 || gr == _chMemMgr.SyncGroup || gr >= Mem.Groups.Count || ch >= Mem.Groups[gr].Channels.Count)
                return false;
            ChMem.Group group = Mem.Groups[gr];
            if (group.IsHidden || group.IsLocked || group.Channels[ch].IsHidden || group.Channels[ch].IsLocked)
                return false;

            ChMem.ValidationData validation = _chMemMgr.ChMemValidationData;
            if (validation != null && !validation.IsFrequencyValid(freqHz))
            {
                if (showInvalid != null)
                    showInvalid(freqHz);
                else
                    MyMessageBox.Show(owner, $"Frequency {DataConverter.FreqHzToMHz(freqHz, 3):F3} MHz is not valid for this unit.", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            if (isFreqAllowed != null && !isFreqAllowed(freqHz))
            {
                showNotAllowed?.Invoke(freqHz);
                return false;
            }

            ChMem mem = new ChMem(chMem ?? Mem);
            mem.Groups[gr].Channels[ch].Freq = freqHz;
            return _chMemMgr.WriteChMem(mem, false);
        }
    }
}
