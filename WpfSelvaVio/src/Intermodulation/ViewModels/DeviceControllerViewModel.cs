/*
 * Holds the view-model state for one connected device in the intermodulation window: its tunable
 * channels, the frequencies planned for it and the progress of writing them to a channel-memory
 * group. The constructor builds one channel view model per tunable channel and hooks the device
 * events. It also formats the tuning ranges, asks the device for every group header and wires
 * reactive subscriptions that turn AssignStatus into a message, colours and progress-bar
 * visibility. AssignFrequencies fills Frequencies and sets the status, and DeployAssignments sends
 * the group and channel writes and switches to Writing. While the status is Writing, each device
 * response raises WrittenCommands, and once the count reaches TotalCommandsToWrite the status
 * becomes WriteSuccess and the channels are read back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Microsoft.Win32;

using DynamicData;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;

using SeldeVo;
using static Norberio.Protocol.Msg;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Intermodulation.ViewModels
{
    public class DeviceControllerViewModel : ViewModelBase
    {
        /// <summary>
        /// Used as the starting border and as the fallback for any status that has no entry in
        /// _borderColors.
        /// </summary>
        private static Brush DEAFULT_BORDER_COLOR = Brushes.Gray;

        /// <summary>
        /// Opaque green border shared by the statuses in which frequencies are assigned, including
        /// the partial and filter warnings.
        /// </summary>
        private static SolidColorBrush ASSIGNED_FREQ_BORDER_COLOR = new SolidColorBrush(Color.FromArgb(255, 33, 235, 129));

        /// <summary>
        /// Writing has no entry here, so while a write runs the status subscription leaves the
        /// previous message on screen.
        /// </summary>
        private static Dictionary<AssignStatus, string> _infos = new Dictionary<AssignStatus, string>()
        {
            { AssignStatus.None, "" },
            { AssignStatus.AssignInvalid, "Frequencies not supported. Check ranges." },
            { AssignStatus.PartialAssignInvalid, "One or more frequencies can not be assigned" },
            { AssignStatus.AssignInvalidForInFilter, "Assigned frequencies out of input filter [32MHz]" },
            { AssignStatus.ReadyToWrite, "Ready to write to device." },
            { AssignStatus.WriteSuccess, "Write success." },
            { AssignStatus.WriteFailed, "Write failed." }
        };

        /// <summary>
        /// Writing is also missing here, so the text keeps its earlier colour during a write.
        /// </summary>
        private static Dictionary<AssignStatus, SolidColorBrush> _infoForegrounds = new Dictionary<AssignStatus, SolidColorBrush>()
        {
            { AssignStatus.None, Brushes.Black},
            { AssignStatus.AssignInvalid, Brushes.Red},
            { AssignStatus.PartialAssignInvalid, Brushes.OrangeRed},
            { AssignStatus.AssignInvalidForInFilter, Brushes.OrangeRed},
            { AssignStatus.ReadyToWrite, Brushes.LightCyan},
            { AssignStatus.WriteSuccess, Brushes.Green },
            { AssignStatus.WriteFailed, Brushes.Red }
        };

        /// <summary>
        /// Unlike the two tables above, this one includes Writing, shown in blue.
        /// </summary>
        private static Dictionary<AssignStatus, SolidColorBrush> _borderColors = new Dictionary<AssignStatus, SolidColorBrush>()
        {
            { AssignStatus.None, Brushes.Gray},
            { AssignStatus.AssignInvalid, Brushes.Red},
            { AssignStatus.PartialAssignInvalid, ASSIGNED_FREQ_BORDER_COLOR},
            { AssignStatus.AssignInvalidForInFilter, ASSIGNED_FREQ_BORDER_COLOR},
            { AssignStatus.ReadyToWrite, ASSIGNED_FREQ_BORDER_COLOR},
            { AssignStatus.Writing, Brushes.Blue},
            { AssignStatus.WriteSuccess, Brushes.Green },
            { AssignStatus.WriteFailed, Brushes.Red }
        };

        /// <summary>
        /// Largest span in Hz allowed between the lowest and highest frequency assigned to an
        /// MCR54; 32,000,000 Hz is the 32 MHz named in the AssignInvalidForInFilter message.
        /// </summary>
        private const int MCR54_INPUT_BW = 32000000;

        private IntermodulationMainWndViewModel _parentViewModel;
        /// <summary>
        /// Both are taken from MainProcessor with "as", so they are null when the processor lacks
        /// that interface, and they stay null when no device is given.
        /// </summary>
        private IChMemMgr _chMemMgr;
        private IChMemProcessor _chMemProcessor;

        #region Device data

        private string _deviceModel = "";
        private bool _isActive = true;

        private Brush _borderColor = DEAFULT_BORDER_COLOR;
        private Thickness _borderThickness = new Thickness(1.0);
        private Brush _backgroundColor = Brushes.Transparent;

        private string _groupName;
        private int _groupIndex;

        /// <summary>
        /// Null when the view model is built without a device; then no subscriptions are made and
        /// DeployAssignments returns at once.
        /// </summary>
        public WDevice Device { get; private set; }

        public string DeviceInfo
        {
            get { return _deviceModel; }
            set { this.RaiseAndSetIfChanged(ref _deviceModel, value); }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set { this.RaiseAndSetIfChanged(ref _isActive, value); }
        }

        public Brush BorderColor
        {
            get { return _borderColor; }
            private set { this.RaiseAndSetIfChanged(ref _borderColor, value); }
        }

        public Thickness BorderThickness
        {
            get { return _borderThickness; }
            private set { this.RaiseAndSetIfChanged(ref _borderThickness, value); }
        }

        public Brush BackgroundColor
        {
            get { return _backgroundColor; }
            private set { this.RaiseAndSetIfChanged(ref _backgroundColor, value); }
        }

        /// <summary>
        /// One entry per tunable channel, in the order the processor lists them.
        /// </summary>
        public ObservableCollection<DeviceControllerChannelViewModel> Channels { get; private set; } = new ObservableCollection<DeviceControllerChannelViewModel>();

        /// <summary>
        /// Planned frequencies, numbered from 1; channels point into this list through their
        /// zero-based SelectedChannelIndex.
        /// </summary>
        public readonly ObservableCollection<AssignTuneChannel> Frequencies = new ObservableCollection<AssignTuneChannel>();

        /// <summary>
        /// Group name for write audio group.
        /// </summary>
        public string GroupName
        {
            get { return _groupName; }
            set { this.RaiseAndSetIfChanged(ref _groupName, value); }
        }

        /// <summary>
        /// Two-digit labels, "00", "01" and so on, one per memory group, filled by the constructor.
        /// </summary>
        public readonly List<string>  GroupIndexes  = new List<string>();

        /// <summary>
        /// Index of the selected audio group for writting new frequencies
        /// </summary>
        public int SelectedGroupIndex
        {
            get { return _groupIndex; }
            set { this.RaiseAndSetIfChanged(ref _groupIndex, value); }
        }

        private bool _areFrequenciesAssigned;

        public bool AreFrequenciesAssigned
        {
            get { return _areFrequenciesAssigned; }
            private set { this.RaiseAndSetIfChanged(ref _areFrequenciesAssigned, value); }
        }

        /// <summary>
        /// Besides driving the UI through the constructor's subscription, this gates the
        /// DataChanged handlers, which count responses only while it is Writing.
        /// </summary>
        private AssignStatus _assignStatus;

        public AssignStatus AssignStatus
        {
            get { return _assignStatus; }
            private set { this.RaiseAndSetIfChanged(ref _assignStatus, value); }
        }

        private bool _isProgressBarVisible;

        public bool IsProgressBarVisible
        {
            get { return _isProgressBarVisible; }
            private set { this.RaiseAndSetIfChanged(ref _isProgressBarVisible, value); }
        }

        private string _infoMessage;

        public string InfoMessage
        {
            get { return _infoMessage; }
            private set { this.RaiseAndSetIfChanged(ref _infoMessage, value); }
        }

        private Brush _infoForeground = Brushes.Black;

        public Brush InfoForeground
        {
            get { return _infoForeground; }
            private set { this.RaiseAndSetIfChanged(ref _infoForeground, value); }
        }

        private bool _isRangePopupVisible = false;

        public bool IsRangePopupVisible
        {
            get { return _isRangePopupVisible; }
            set { this.RaiseAndSetIfChanged(ref _isRangePopupVisible, value); }
        }

        /// <summary>
        /// Set once in the constructor, and its setter raises no change notification.
        /// </summary>
        public String DeviceRangeInfo { get; private set; }

        /// <summary>
        /// Starts as the memory channel count and is recomputed by DeployAssignments before each
        /// write.
        /// </summary>
        private int _totalCommandsToWrite;

        public int TotalCommandsToWrite
        {
            get { return _totalCommandsToWrite; }
            private set { this.RaiseAndSetIfChanged(ref _totalCommandsToWrite, value); }
        }

        /// <summary>
        /// Number of device responses seen during the current write;
        /// IncrementReceivedCommandResponse never lets it exceed TotalCommandsToWrite.
        /// </summary>
        private int _writtenCommands;

        public int WrittenCommands
        {
            get { return _writtenCommands; }
            private set { this.RaiseAndSetIfChanged(ref _writtenCommands, value); }
        }

        #endregion

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> RemoveAssignmentCommand { get; private set; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> RemoveDeviceFromListCommand { get; private set; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ShowHideDeviceRangeCommand { get; private set; }

        /// <summary>
        /// With a null device only the three commands are created, and every device-dependent setup
        /// step is skipped.
        /// </summary>
        public DeviceControllerViewModel(IntermodulationMainWndViewModel parentViewModel, WDevice device = null)
        {
            _parentViewModel = parentViewModel;

            if (device != null)
            {
                Device = device;

                _chMemMgr       = device.MainProcessor as IChMemMgr;
                _chMemProcessor = device.MainProcessor as IChMemProcessor;

                DeviceInfo = string.Format("{0} [{1}]", WDevice.GetCommercialName(device.DeviceModel), device.Serial);

                // The id grows only for tunable channels, so ids run 0, 1, 2 and so on and match
                // each entry's position in Channels.
                int id = 0;
                foreach (SeldeVo.Channel channel in device.MainProcessor.Channels)
                {
                    ITunableChannel tChannel = channel as ITunableChannel; 
                    if (tChannel != null)
                    {
                        Channels.Add(new DeviceControllerChannelViewModel(this, id++, tChannel));

                        // Both the channel events and the processor events feed the response
                        // counting below.
                        channel.DataChanged += Channel_DataChanged;
                        channel.ErrorResponse += Channel_ErrorResponse;
                    }
                }
                
                Device.MainProcessor.DataChanged += MainProcessor_DataChanged;
                Device.MainProcessor.ErrorResponse += MainProcessor_ErrorResponse;

                StringBuilder sbRanges = new StringBuilder();

                // If the validation data lists ranges, each gets its own numbered line, e.g. "1:
                // ...", "2: ..." in MHz with 3 decimals; otherwise one line is built from
                // MinFreqHz and MaxFreqHz; with no validation data, only the heading remains.
                if (_chMemMgr.ChMemValidationData != null)
                {
                    int rangeId = 1;
                    if (_chMemMgr.ChMemValidationData.Ranges != null && _chMemMgr.ChMemValidationData.Ranges.Count > 0)
                    {
                        foreach (FreqRange freqRange in _chMemMgr.ChMemValidationData.Ranges)
                        {
                            sbRanges.AppendLine(string.Format("{0}: ", rangeId++) + Formatter.FreqRange(DataConverter.FreqHzToMHz(freqRange.Min, 3), DataConverter.FreqHzToMHz(freqRange.Max, 3), "MHz"));
                        }
                    }
                    else
                    {
                        sbRanges.AppendLine(string.Format("{0}: ", rangeId++) 
                                + Formatter.FreqRange(DataConverter.FreqHzToMHz(_chMemMgr.ChMemValidationData.MinFreqHz, 3), 
                                                       DataConverter.FreqHzToMHz(_chMemMgr.ChMemValidationData.MaxFreqHz, 3), "MHz"));
                    }
                }

                DeviceRangeInfo = "Device tuning ranges:\n\n" + sbRanges.ToString();

                // Only a starting value; DeployAssignments sets the real total.
                TotalCommandsToWrite = _chMemMgr.ChMem.ChannelsNum;
                              
                System.Console.WriteLine(string.Format("{0}: Total: {1}", DeviceInfo, TotalCommandsToWrite));

                // Every group header is requested here, so group names reach ChMem later, as the
                // device answers.
                for (int i = 0; i < _chMemMgr.ChMem.GroupsNum; i++)
                {
                    GroupIndexes.Add(string.Format("{0:D02}", i));
                    _chMemProcessor.SendCmd_ReadGrHeader(i);                    
                }
                
                // Defaults to the last group; with zero groups this becomes -1, which the range
                // checks in the subscriptions ignore.
                SelectedGroupIndex = _chMemMgr.ChMem.GroupsNum - 1;

                // WhenAnyValue emits the current value at once, so this also runs for the default
                // group: a header already read gives its name, otherwise the header is requested
                // again.
                this.WhenAnyValue(x => x.SelectedGroupIndex)
                    .Subscribe(x =>
                    {
                        if (x >= 0 && x < _chMemMgr.ChMem.GroupsNum)
                        {
                            if (_chMemMgr.ChMem.Groups[x].IsRead)
                            {
                                GroupName = _chMemMgr.ChMem.Groups[x].Name;
                            }
                            else
                            {
                                _chMemProcessor.SendCmd_ReadGrHeader(x);
                            }
                        }
                    });

                // The selected group's name follows its header once the device answers the reads
                // above, so a group read after its selection shows (and writes) its name too.
                this.WhenAnyValue(x => x.SelectedGroupIndex)
                    .Where(x => x >= 0 && x < _chMemMgr.ChMem.GroupsNum)
                    .Select(x => ChMemGroupWriter.GroupName(_chMemMgr, x))
                    .Switch()
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(x => GroupName = x);

                // Status updates are applied on the UI thread because the brushes and text are
                // bound there.
                this.WhenAnyValue(x => x.AssignStatus)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(x =>
                     {
                        // The progress bar is visible only while writing.
                        IsProgressBarVisible = (x == AssignStatus.Writing);

                        if (_infos.ContainsKey(x))
                            InfoMessage = _infos[x];

                        if (_infoForegrounds.ContainsKey(x))
                            InfoForeground = _infoForegrounds[x];

                        if (_borderColors.ContainsKey(x))
                            BorderColor = _borderColors[x];
                        else
                            BorderColor = DEAFULT_BORDER_COLOR;
                     });

                // Turning a device inactive drops its assignment; the initial true value does
                // nothing.
                this.WhenAnyValue(x => x.IsActive)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(x =>
                    {
                        if (x == false)
                        {
                            ClearAssignment();
                        }
                    });

                // Skip(1) ignores the initial zero, and Throttle waits until no increment has
                // arrived for 700 ms, so only the settled count is checked against the total.
                this.WhenAnyValue(x => x.WrittenCommands)
                    .Skip(1)
                    .Throttle(TimeSpan.FromMilliseconds(700))
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(x =>
                    {
                        // If the count settles below the total, this handler leaves the status at
                        // Writing.
                        if (AssignStatus == AssignStatus.Writing && x == TotalCommandsToWrite)
                        {
                            AssignStatus = AssignStatus.WriteSuccess;

                            // force a read to update
                            foreach (DeviceControllerChannelViewModel chnl in Channels)
                            {
                                // Reads back each channel's tune selection and frequency so the
                                // view reflects what the device stored.
                                chnl.TunableChannel.SendCmd_ReadTuneCh();
                                chnl.TunableChannel.SendCmd_ReadTuneFreq();
                            }

                            Device.MainProcessor.SaveAllParameters();
                        }

                    });
            }

            // These commands exist even without a device; clearing then only resets empty
            // collections and the status.
            this.RemoveAssignmentCommand = ReactiveCommand.Create(() => { ClearAssignment(); });
            this.RemoveDeviceFromListCommand = ReactiveCommand.Create(() => { _parentViewModel.RemoveMe(this); });
            // Toggling needs the channel-memory manager, which exists only when a device was
            // given.
            this.ShowHideDeviceRangeCommand = ReactiveCommand.Create(() => {                
                if (_chMemMgr != null)
                {
                    IsRangePopupVisible = !IsRangePopupVisible;
                }
            });
        }

        /// <summary>
        /// Each tuple is frequency in Hz, background brush and name. Invalid frequencies are
        /// removed from the caller's own list, and any exception is swallowed, leaving whatever
        /// state was reached. Index is shared with the caller: the sequential path advances it once
        /// per channel, so several devices can be mapped in turn from one index.
        /// </summary>
        public void AssignFrequencies(List<Tuple<int, Brush, string>> frequencies, ref int index, DeviceControllerChannelViewModel channel = null)
        {
            // An empty list leaves the status and the assignment unchanged.
            if (frequencies.Count == 0)
                return;

            try
            {
                List<Tuple<int, Brush, string>> removed = new List<Tuple<int, Brush, string>>();

                foreach (Tuple<int, Brush, string> frequency in frequencies)
                {
                    if (_chMemMgr.ChMemValidationData.IsFrequencyValid(frequency.Item1) == false)
                        removed.Add(frequency);
                }

                if (removed.Count > 0)
                {
                    // RemoveMany edits the list passed in, so the caller sees only the valid
                    // frequencies afterwards.
                    frequencies.RemoveMany(removed);
                }

                if (frequencies.Count > 0)
                {
                    // When the valid frequencies number at least the memory channel count, neither
                    // branch runs and the status is not changed.
                    if (frequencies.Count < _chMemMgr.ChMem.ChannelsNum)
                    {
                        // If there is only one assigned freq, replace the frequency of the current selected channel
                        if (channel != null && frequencies.Count == 1)
                        {
                            if (channel.SelectedChannelIndex >= 0 && channel.SelectedChannelIndex < Frequencies.Count)
                            {
                                // Setting the index to -1 and back gives two real property
                                // changes, so anything bound to it sees the edited entry even
                                // though the index ends up the same.
                                int rstBind = channel.SelectedChannelIndex;
                                                                
                                Frequencies[channel.SelectedChannelIndex].FreqHz           = frequencies[0].Item1;
                                Frequencies[channel.SelectedChannelIndex].BackgroundColor  = frequencies[0].Item2;
                                Frequencies[channel.SelectedChannelIndex].Name             = frequencies[0].Item3;
                                channel.SelectedChannelIndex = -1;
                                channel.SelectedChannelIndex = rstBind;

                                channel.AssignedName = frequencies[0].Item3;
                            }
                            else
                            {
                                // An out-of-range selection appends a new entry, numbered Count +
                                // 1, and points the channel at it.
                                Frequencies.Add(new AssignTuneChannel(Frequencies.Count + 1) { FreqHz = frequencies[0].Item1, BackgroundColor = frequencies[0].Item2, Name = frequencies[0].Item3 });
                                channel.SelectedChannelIndex = Frequencies.Count - 1;
                                channel.AssignedName         = frequencies[0].Item3;
                            }
                        }
                        else
                        {
                            // Any other case replaces the whole plan and maps channels in order,
                            // starting at index.
                            Frequencies.Clear();

                            foreach (Tuple<int, Brush, string> frequency in frequencies)
                            {
                                Frequencies.Add(new AssignTuneChannel(Frequencies.Count + 1) { FreqHz = frequency.Item1, BackgroundColor = frequency.Item2, Name = frequency.Item3}); 
                            }

                            // Example: index 0, three frequencies, four channels: channels 0-2 get
                            // entries 0-2 with their names, channel 3 gets index 3 with no name,
                            // and index ends at 4.
                            foreach (DeviceControllerChannelViewModel tch in Channels)
                            {
                                if (index < Frequencies.Count)
                                {
                                    tch.AssignedName = Frequencies[index].Name;
                                }

                                tch.SelectedChannelIndex = index++;
                            }
                        }

                        AreFrequenciesAssigned = Frequencies.Count > 0;
                        // Any removed frequency turns the result into a partial assignment.
                        var assignStatus = removed.Count > 0 ? AssignStatus.PartialAssignInvalid : AssignStatus.ReadyToWrite;

                        // The filter check runs only for a ReadyToWrite MCR54. Example: 470 MHz to
                        // 505 MHz gives a width of 35,000,000 Hz, which exceeds 32,000,000 and
                        // yields AssignInvalidForInFilter.
                        if (assignStatus == AssignStatus.ReadyToWrite && Device.DeviceModel == WDevice.Device.MCR54)
                        {
                            List<AssignTuneChannel> freqList = Frequencies.OrderBy(x => x.FreqHz).ToList();

                            int assignMin = freqList[0].FreqHz;
                            int assignMax = freqList[freqList.Count - 1].FreqHz;

                            int width = Math.Abs(assignMin - assignMax);

                            if (width > MCR54_INPUT_BW)
                            {
                                assignStatus = AssignStatus.AssignInvalidForInFilter;
                            }
                        }

                        AssignStatus = assignStatus;
                    }
                }
                else
                {
                    // Reached when every frequency failed validation.
                    AssignStatus = AssignStatus.AssignInvalid;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// The finally block resets the flag and status even if clearing a channel throws; the
        /// status change then restores the default message and colours through the subscription.
        /// </summary>
        public void ClearAssignment()
        {
            try
            {
                Frequencies.Clear();

                BorderThickness = new Thickness(1.0);

                foreach (DeviceControllerChannelViewModel channel in Channels)
                {
                    channel.Clear();
                }
            }
            catch
            { }
            finally
            {
                AreFrequenciesAssigned = false;
                AssignStatus = AssignStatus.None;
            }
        }

        /// <summary>
        /// Writes the assigned frequencies to the device.
        /// </summary>
        public void DeployAssignments()
        {
            // Nothing can be written without a device.
            if (Device == null)
                return;

            // Writing is allowed after a clean or partial assignment, after a filter warning and
            // again after an earlier success or failure; None, AssignInvalid and an ongoing
            // Writing return.
            if (AssignStatus != AssignStatus.ReadyToWrite &&
                AssignStatus != AssignStatus.PartialAssignInvalid &&
                AssignStatus != AssignStatus.AssignInvalidForInFilter &&
                AssignStatus != AssignStatus.WriteFailed &&
                AssignStatus != AssignStatus.WriteSuccess)
            {
                return;
            }

            try
            {
                // The expected response count is the memory channel count plus one for each
                // channel with a SelectedChannel of 1 or more. Example: 8 memory channels and 2
                // such channels give 10.
                int totalCommands = _chMemMgr.ChMem.ChannelsNum;

                foreach (DeviceControllerChannelViewModel channel in Channels)
                {
                    if (channel.SelectedChannel >= 1)
                    {
                        totalCommands++;
                    }
                }

                // The counter and total are reset before the status becomes Writing, so the
                // handlers start counting from zero against the new total.
                WrittenCommands = 0;
                System.Console.WriteLine(string.Format("{0}: Written: {1}", DeviceInfo, WrittenCommands));

                TotalCommandsToWrite = totalCommands;
                System.Console.WriteLine(string.Format("{0}: Total: {1}", DeviceInfo, TotalCommandsToWrite));

                AssignStatus = AssignStatus.Writing;

                // The group is written with its name and the frequencies in the order of
                // Frequencies.
                ChMemGroupWriter.WriteGroup(_chMemMgr, _chMemProcessor, SelectedGroupIndex, GroupName, Frequencies.Select(x => x.FreqHz).ToList());

                foreach (DeviceControllerChannelViewModel channel in Channels)
                {
                    if (channel.SelectedChannel >= 1)
                    {
                        // Tunes the channel to its selected slot within the group just written.
                        channel.TunableChannel.SendCmd_WriteTuneCh(SelectedGroupIndex, channel.SelectedChannel);
                    }

                    // A name is sent only when one is assigned and it differs from the channel's
                    // current name; a failed send is ignored, so the loop continues with the other
                    // channels.
                    if (!string.IsNullOrEmpty(channel.AssignedName) && !string.Equals(channel.TunableChannel.Name.Value, channel.AssignedName))
                    {
                        try { channel.TunableChannel.SendCmd_WriteName(channel.AssignedName); } catch {; }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure in the sequence marks the write as failed; commands already sent
                // stay sent.
                AssignStatus = AssignStatus.WriteFailed;
            }
        }

        /// <summary>
        /// An index outside the known groups is ignored; otherwise the given name replaces the
        /// current one.
        /// </summary>
        public void AssignGroup(int index, string name)
        {
            if (index >= 0 && index < GroupIndexes.Count)
            {
                SelectedGroupIndex = index;
                GroupName          = name;
            }
        }

        /// <summary>
        /// Responses are counted only during a write. Group 0xFF and group 65 select two message
        /// sets whose command codes are read differently.
        /// </summary>
        private void MainProcessor_DataChanged(object sender, DataChangedEventArgs e)
        {
            if (AssignStatus != AssignStatus.Writing)
                return;

            if (e.Group == 0xFF /* NETv2: no group */)
            {
                switch ((Norberio.Protocol.NETv2Msg.Cmd)e.Command)
                {                    
                    case Norberio.Protocol.NETv2Msg.Cmd.MEMGROUP:
                        // A group response also copies the selected group's name from ChMem; this
                        // runs through the dispatcher because it sets a bound property.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            IncrementReceivedCommandResponse();
                            GroupName = _chMemMgr.ChMem.Groups[SelectedGroupIndex].Name;
                        });
                        break;

                    // A memory-channel response only counts toward the total.
                    case Norberio.Protocol.NETv2Msg.Cmd.MEMCHANNEL:
                        IncrementReceivedCommandResponse();
                        break;
                }
            }
            else if (e.Group == 65 /*DEV_RFU*/)
            {
                switch ((Norberio.Protocol.NETv21Msg.Command)e.Command)
                {
                    case Norberio.Protocol.MsgData.MsgCommand.OPTIONS.Channel:
                        IncrementReceivedCommandResponse();
                        break;

                    case Norberio.Protocol.MsgData.MsgCommand.OPTIONS.Group:
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            IncrementReceivedCommandResponse();
                            GroupName = _chMemMgr.ChMem.Groups[SelectedGroupIndex].Name;
                        });
                        break;
                }
            }
        }

        /// <summary>
        /// Counting runs on the UI thread, and the cap keeps extra responses from pushing
        /// WrittenCommands past the total.
        /// </summary>
        private void IncrementReceivedCommandResponse()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (WrittenCommands < TotalCommandsToWrite)
                {
                    WrittenCommands++;
                    System.Console.WriteLine(string.Format("{0}: Written: {1}/{2}", DeviceInfo, WrittenCommands, TotalCommandsToWrite));
                }
            });
        }

        /// <summary>
        /// At channel level, a tune-channel response and a name response each count one.
        /// </summary>
        private void Channel_DataChanged(object sender, DataChangedEventArgs e)
        {
            if (AssignStatus != AssignStatus.Writing)
                return;

            if (e.Group == 0xFF /* NETv2: no group */)
            {
                if (e.Command == (int)Norberio.Protocol.NETv2Msg.Cmd.TUNECHANNEL)
                {
                    IncrementReceivedCommandResponse();
                }
            }
            if (e.Group == 0xFF /* NETv2: no group */)
            {                
                if (e.Command == (int)Norberio.Protocol.NETv2Msg.Cmd.NAME)
                {
                    IncrementReceivedCommandResponse();
                }
            }
        }

        /// <summary>
        /// Marks up to total consecutive channels starting at firstIndex and stops at the end of
        /// Channels; e.g. firstIndex 2 and total 3 with four channels mark only channels 2 and 3.
        /// </summary>
        public void SelectDropChannels(int firstIndex, int total, bool select, Brush selectedBrush)
        {            
            for (int i = firstIndex, x = 0; i < Channels.Count && x < total; i++, x++)
            {
                Channels[i].SelectedForDrop(select, selectedBrush);
            }
        }

       
        /// <summary>
        /// Handles the device error responses.
        /// </summary>
        private void MainProcessor_ErrorResponse(object sender, ErrorMsgEventArgs e)
        {
            
        }

        /// <summary>
        /// Handles the device error responses.
        /// </summary>       
        private void Channel_ErrorResponse(object sender, ErrorMsgEventArgs e)
        {
            
        }
    }

    /// <summary>
    /// Holds a scan name edited in the view and a callback, set by the owner, to close with a
    /// FrequenciesData result.
    /// </summary>
    public class SelectActiveScanNameViewModel : ViewModelBase
    {
        private string _scanName;

        public string ScanName
        {
            get { return _scanName; }
            set { this.RaiseAndSetIfChanged(ref _scanName, value); }
        }

        public Action<FrequenciesData> CloseAndReturnResult { get; set; }
    }
}
