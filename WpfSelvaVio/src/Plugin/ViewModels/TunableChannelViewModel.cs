/*
 * Lets the user pick a channel-memory group and channel, or edit a channel frequency, and sends
 * the result to the device. The constructor fills GroupItems from the channel memory, with regular
 * groups first and then the sync and free groups when present. It also wires reactive
 * subscriptions: choosing a group rebuilds ChannelItems, choosing a channel loads its frequency,
 * and changes of the tuned group and channel move the selection to match. Further subscriptions
 * keep IsFrequencyEditable and IsFrequencyChanged current from the lock and hidden flags and from
 * the edited frequency. RevertChanges resets the selection to the tuned state. ApplyAsync first
 * writes a changed frequency after a confirmation, then sends a tune command, and re-reads the
 * tuned state when either was sent.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.ObjectModel;
using SeldeVo;
using static SeldeVo.ChMem;
using System.Windows;
using System.Reactive.Linq;
using System.Text;
using log = Log.Core.LogWrapper;
using Serilog.Events;
using System.Threading.Tasks;

namespace Wpf_SelvaVio.Plugin.ViewModels
{
    public class TunableChannelViewModel : Wpf_SelvaVio.ViewModels.DeviceSettingsViewModelBase
    {
        #region Construction and Destruction

        /// <summary>
        /// A null manager, processor or tunable channel is rejected at once with a
        /// NullReferenceException naming the argument. channelIndex picks which entry of the sync
        /// and free groups this view shows, since those groups contribute one channel each.
        /// </summary>
        public TunableChannelViewModel(IChMemMgr chMemMgr, IChMemProcessor chMemProcessor, ITunableChannel tunableChannel,
            int channelIndex = 0)
        {
            _chMemMgr = chMemMgr ?? throw new NullReferenceException("chMemMgr");
            _chMemProcessor = chMemProcessor ?? throw new NullReferenceException("chMemProcessor");
            _tunableChannel = tunableChannel ?? throw new NullReferenceException("tunableChannel");
            ChannelIndex = channelIndex;
            // ------------------------------
            ShowExclamationInteraction = new Interaction<string, System.Reactive.Unit>();
            ShowAskQuestionInteraction = new Interaction<string, MessageBoxResult>();
            // ------------------------------
            if (_chMemMgr.ChMem != null)
            {
                if (!chMemMgr.ChMem.AllRead())
                {
                    // Starts reading the memory; the group list below is built from what has
                    // been read so far.
                    chMemMgr.ReadChMem(true);
                }
                // ------------------------------
                foreach (var group in _chMemMgr.ChMem.Groups)
                {
                    // Regular groups are added first, so their order in GroupItems follows
                    // ChMem.Groups; the sync and free groups are appended after them.
                    GroupItems.Add(new ChMemGroupViewModel(group));
                }
                // ------------------------------
                if (chMemMgr.ChMem.HasSyncGroup) { GroupItems.Add(new ChMemGroupViewModel(chMemMgr.ChMem.SyncGroup)); }
                if (chMemMgr.ChMem.HasFreeGroup) { GroupItems.Add(new ChMemGroupViewModel(chMemMgr.ChMem.FreeGroup)); }
            }
            // ------------------------------
            _disposables.Add(this.WhenAnyValue(x => x.SelectedChannel)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x => { if (x != null) { Frequency = DataConverter.FreqHzToMHz(x.Channel.Freq, 3); } }));
            // A positive Frequency reported by the selected channel view model also overrides the
            // editable value; zero or negative values are ignored.
            _disposables.Add(this.WhenAnyValue(x => x.SelectedChannel.Frequency)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x => { if (x > 0) { Frequency = x; } }));
            // GroupDescription follows both a change of group and an edit of the selected group's
            // Descr, and becomes empty when no group is selected.
            _disposables.Add(this.WhenAnyValue(x => x.SelectedGroup, x => x.SelectedGroup.Group.Descr)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                    if (x.Item1 != null) { GroupDescription = x.Item2; }
                    else { GroupDescription = string.Empty; }
                }));
            // ------------------------------
            _disposables.Add(this.WhenAnyValue(x => x.SelectedGroup)
                .Subscribe(x =>
                {
                    if (x != null)
                    {
                        // The old channel's Value is kept so the same position can be reselected
                        // in the new group; -1 stands for no previous selection.
                        int selectedCh = SelectedChannel != null ? SelectedChannel.Value : -1;
                        // ------------------------------
                        foreach (var channel in ChannelItems)
                        {
                            // The old channel view models are disposed before the list is cleared,
                            // because Clear only removes them.
                            channel.Dispose();
                        }
                        ChannelItems.Clear();
                        // ------------------------------
                        if (x.Group.Index < _chMemMgr.ChMem.SyncGroupIndex)
                        {
                            foreach (var channel in x.Group.Channels)
                            {
                                ChannelItems.Add(new ChMemChannelViewModel(channel));
                            }
                            // ------------------------------
                            if (selectedCh >= 0 && selectedCh < ChannelItems.Count && !x.Group.Channels[selectedCh].IsHidden) { SelectedChannel = ChannelItems[selectedCh]; }
                            else
                            {
                                for (int i = 0; i < ChannelItems.Count; i++)
                                {
                                    if (!ChannelItems[i].Channel.IsHidden)
                                    {
                                        SelectedChannel = ChannelItems[i]; break;
                                    }
                                }
                            }
                            // ------------------------------
                            IsChannelSelectionEnabled = true;
                            // ------------------------------
                            if (!x.Group.IsRead)
                            {
                                // When the group header has not been read yet, a header read
                                // command is sent for this group index; the channels are listed
                                // from what is already in memory.
                                _chMemProcessor.SendCmd_ReadGrHeader(x.Group.Index);
                            }
                            // ------------------------------
                            IsChannelSelectionEnabled = true;
                        }
                        // ------------------------------
                        else if (x.Group == _chMemMgr.ChMem.SyncGroup)
                        {
                            // Only one channel is listed here and selection is disabled, so item 0
                            // is the only possible choice.
                            ChannelItems.Add(new ChMemChannelViewModel(_chMemMgr.ChMem.SyncGroup.Channels[ChannelIndex]));
                            SelectedChannel = ChannelItems[0];
                            // ------------------------------
                            IsChannelSelectionEnabled = false;
                        }
                        else if (x.Group == _chMemMgr.ChMem.FreeGroup)
                        {
                            ChannelItems.Add(new ChMemChannelViewModel(_chMemMgr.ChMem.FreeGroup.Channels[ChannelIndex]));
                            // ------------------------------
                            IsChannelSelectionEnabled = false;
                            SelectedChannel = ChannelItems[0];
                        }
                    }
                }));
            // ------------------------------
            _disposables.Add(this.WhenAnyValue(x => x._tunableChannel.TunedChannel.Group)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(gr =>
                {
                    try
                    {
                        SelectedGroup = GroupItems.FirstOrDefault(x => x.Value == gr);
                    }
                    catch (Exception) { }
                }));
            // The tuned channel number is matched by Value against ChannelItems as they stand at
            // that moment, so the right item is found only once the list shows the tuned group.
            _disposables.Add(this.WhenAnyValue(x => x._tunableChannel.TunedChannel.Channel)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(ch =>
                {
                    try
                    {
                        SelectedChannel = ChannelItems.FirstOrDefault(x => x.Value == ch);
                    }
                    catch (Exception) { }
                }));
            // ------------------------------
            _disposables.Add(this.WhenAnyValue(x => x.SelectedGroup.Group.IsLocked,
                                               x => x.SelectedGroup.Group.IsHidden,
                                               x => x.SelectedChannel.Channel.IsLocked,
                                               x => x.SelectedChannel.Channel.IsHidden)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                    try
                    {
                        IsFrequencyEditable = !x.Item1 && !x.Item2 && !x.Item3 && !x.Item4;
                    }
                    catch (Exception) { }
                }));

            // ------------------------------
            _disposables.Add(this.WhenAnyValue(x => x.Frequency, x => x.SelectedChannel.Channel.Freq)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                    try
                    {
                        if (SelectedGroup != null && SelectedChannel != null)
                        {
                            IsFrequencyChanged = DataConverter.FreqMHzToHz(x.Item1) != x.Item2;
                        }
                        else
                        {
                            IsFrequencyChanged = false;
                        }
                    }
                    catch (Exception) { }
                }));
        }

        /// <summary>
        /// Channel view models are disposed before group view models, and the base class finishes
        /// last.
        /// </summary>
        public override void Dispose()
        {
            // ------------------------------
            foreach (var channel in ChannelItems)
            {
                channel.Dispose();
            }
            // ------------------------------
            foreach (var group in GroupItems)
            {
                group.Dispose();
            }
            // ------------------------------
            base.Dispose();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Position used inside the sync and free groups; it is fixed after construction.
        /// </summary>
        public int ChannelIndex { get; private set; }

        [Reactive] public ChMemGroupViewModel SelectedGroup { get; set; }
        [Reactive] public ChMemChannelViewModel SelectedChannel { get; set; }

        [Reactive] public double Frequency { get; set; }
        [Reactive] public bool IsFrequencyEditable { get; private set; }
        [Reactive] public bool IsFrequencyChanged { get; private set; }

        [Reactive] public string GroupDescription { get; private set; }
        [Reactive] public bool IsChannelSelectionEnabled { get; private set; }

        public ObservableCollection<ChMemGroupViewModel> GroupItems { get; private set; } = new ObservableCollection<ChMemGroupViewModel>();
        public ObservableCollection<ChMemChannelViewModel> ChannelItems { get; private set; } = new ObservableCollection<ChMemChannelViewModel>();
        #endregion

        #region Methods
        /// <summary>
        /// Passes each change flag, with its list and current selection, to OnChanged: once for the
        /// group and once for the channel.
        /// </summary>
        public void EvidenceChanges()
        {
            OnChanged(IsGroupChanged, GroupItems, SelectedGroup);
            OnChanged(IsChannelChanged, ChannelItems, SelectedChannel);
        }

        /// <summary>
        /// Sets the group and channel selection to currenty tuned part
        /// </summary>
        public void RevertChanges()
        {
            try
            {
                // The tuned frequency is loaded first so the field has a value even for the sync
                // and free groups; for a regular group it is then replaced by the stored channel
                // frequency.
                Frequency = DataConverter.FreqHzToMHz(_tunableChannel.TunedFreq.FreqHz, 3);
                // ------------------------------
                if (_tunableChannel.TunedChannel.Group < _chMemMgr.ChMem.Groups.Count)
                {
                    // Groups and Channels are indexed directly by the tuned numbers; an index out
                    // of range throws, and the catch below logs it.
                    Frequency = DataConverter.FreqHzToMHz(_chMemMgr.ChMem.Groups[_tunableChannel.TunedChannel.Group].Channels[_tunableChannel.TunedChannel.Channel].Freq, 3);
                    // Setting SelectedGroup first rebuilds ChannelItems synchronously, so the
                    // channel lookup on the next line searches the tuned group's channels.
                    SelectedGroup = GroupItems.FirstOrDefault(x => x.Value == _tunableChannel.TunedChannel.Group);
                    SelectedChannel = ChannelItems.FirstOrDefault(x => x.Value == _tunableChannel.TunedChannel.Channel);
                }
                else if (_tunableChannel.TunedChannel.Group == _chMemMgr.ChMem.SyncGroupIndex)
                {
                    SelectedGroup = GroupItems.FirstOrDefault(x => x.Value == _tunableChannel.TunedChannel.Group);
                    // The sync group lists a single channel, so item 0 is the only choice.
                    SelectedChannel = ChannelItems[0];

                }
                else if (_tunableChannel.TunedChannel.Group == _chMemMgr.ChMem.FreeGroupIndex)
                {
                    SelectedGroup = GroupItems.FirstOrDefault(x => x.Value == _tunableChannel.TunedChannel.Group);
                    SelectedChannel = ChannelItems[0];
                }
            }
            catch (Exception ex)
            {
                log.LogMessage(LogEventLevel.Error, global::Log.Core.LogDomains.ID.Devices, ex, "Error on parsing tuned channel data");
            }
        }

        /// <summary>
        /// Runs on the caller's thread and blocks on each dialog answer. Returns true when a
        /// frequency write or a tune command was sent.
        /// </summary>
        public bool ApplyAsync()
        {
            bool isTuned = false;
            // ------------------------------
            try
            {
                if (IsFrequencyChanged)
                {
                    // The edited frequency is checked in Hz against the manager's validation data
                    // before anything is sent.
                    int newFreqHz = DataConverter.FreqMHzToHz(Frequency);
                    // ------------------------------
                    if (_chMemMgr.ChMemValidationData.IsFrequencyValid(newFreqHz))
                    {
                        StringBuilder question = new StringBuilder();
                        // F3 shows three decimals, so 433.9 appears as 433.900, the same precision
                        // used when a channel's frequency is loaded.
                        question.Append(string.Format("Frequency {0:F3} MHz will be save on ", Frequency));
                        if (SelectedGroup.Value == _chMemMgr.ChMem.FreeGroupIndex)
                        {
                            question.AppendLine("Free channel.");
                        }
                        else if (SelectedGroup.Value == _chMemMgr.ChMem.SyncGroupIndex)
                        {
                            question.AppendLine("SYNC channel.");
                        }
                        else
                        {
                            // D2 pads to two digits, so channel 5 of group 3 reads CH05 GR03.
                            question.AppendLine(string.Format("CH{0:D2} GR{1:D2}.", SelectedChannel.Value, SelectedGroup.Value));
                        }
                        question.AppendLine("Continue?");
                        // ------------------------------
                        if (ShowAskQuestionInteraction.Handle(question.ToString()).Wait() == MessageBoxResult.Yes)
                        {
                            // The write goes to the currently selected group and channel numbers,
                            // which include the sync or free group index when one of those is
                            // selected.
                            _chMemProcessor.SendCmd_WriteCh(SelectedGroup.Value, SelectedChannel.Value, 0b011, Frequency);
                            isTuned = true;
                        }
                    }
                    // ------------------------------
                    else
                    {
                        StringBuilder exclamation = new StringBuilder();
                        exclamation.AppendLine(string.Format("Frequency {0:F3} MHz is out of device frequency ranges.", Frequency));
                        exclamation.AppendLine(string.Empty);
                        exclamation.AppendLine("Valid ranges are:");
                        // Each valid range is listed with both bounds converted from Hz to MHz at
                        // three decimals.
                        foreach (var range in _chMemMgr.ChMemValidationData.Ranges)
                        {
                            exclamation.AppendLine(string.Format("- [{0:F3} - {1:F3}] MHz", DataConverter.FreqHzToMHz(range.Min, 3), DataConverter.FreqHzToMHz(range.Max, 3)));
                        }
                        exclamation.AppendLine(string.Empty);
                        exclamation.AppendLine("Please select different frequency value.");
                        // ------------------------------
                        ShowExclamationInteraction.Handle(exclamation.ToString()).Wait();
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure in the frequency stage is logged and does not stop the tune stage
                // below.
                log.LogMessage(LogEventLevel.Error, global::Log.Core.LogDomains.ID.Communication, ex.Message);
            }
            try
            {
                // The tune stage runs only when the selected group or channel differs from the
                // tuned one; both flags are false when nothing is selected.
                if (IsGroupChanged || IsChannelChanged)
                {
                    // A hidden group is refused with a message, and the early return hands back
                    // whatever the frequency stage produced.
                    if (_chMemMgr.ChMem.IsGroupHidden(SelectedGroup.Value))
                    {
                        StringBuilder exclamation = new StringBuilder();
                        exclamation.AppendLine(string.Format("Selected group {0:D2} is hidden.", SelectedGroup.Value));
                        exclamation.AppendLine("Please select another one");

                        ShowExclamationInteraction.Handle(exclamation.ToString()).Wait();
                        return isTuned;
                    }
                    // ------------------------------
                    if (SelectedGroup.Value < _chMemMgr.ChMem.Groups.Count)
                    {
                        if (_chMemMgr.ChMem.IsChannelHidden(SelectedGroup.Value, SelectedChannel.Value))
                        {
                            StringBuilder exclamation = new StringBuilder();
                            exclamation.AppendLine(string.Format("Selected channel {0:D2} is hidden.", SelectedChannel.Value));
                            exclamation.AppendLine("Please select another one");

                            ShowExclamationInteraction.Handle(exclamation.ToString()).Wait();
                            return isTuned;
                        }
                    }
                    // ------------------------------
                    _tunableChannel.SendCmd_WriteTuneCh(SelectedGroup.Value, SelectedChannel.Value);
                    isTuned = true;
                }
            }
            catch (Exception ex)
            {
                log.LogMessage(LogEventLevel.Error, global::Log.Core.LogDomains.ID.Communication, ex.Message);
            }
            // ------------------------------
            if (isTuned)
            {
                // After a 100 ms pause, the tuned channel and frequency are requested again, so
                // the TunedChannel subscriptions in the constructor can follow the new state.
                Task.Delay(100).Wait();
                _tunableChannel.SendCmd_ReadTuneCh();
                _tunableChannel.SendCmd_ReadTuneFreq();
            }
            return isTuned;
        }
        #endregion

        #region Fields
        /// <summary>
        /// Supplies the channel memory model, the memory read request and the frequency validation
        /// data.
        /// </summary>
        private IChMemMgr _chMemMgr;
        /// <summary>
        /// Sends the group header read and channel write commands.
        /// </summary>
        private IChMemProcessor _chMemProcessor;
        /// <summary>
        /// Holds the tuned group, channel and frequency, and sends the tune and read-back commands.
        /// </summary>
        private ITunableChannel _tunableChannel;

        /// <summary>
        /// True when a group is selected and its Value differs from the tuned group; false when
        /// nothing is selected.
        /// </summary>
        private bool IsGroupChanged { get { return (SelectedGroup != null) ? SelectedGroup.Value != _tunableChannel.TunedChannel.Group : false; } }
        /// <summary>
        /// Same rule for the channel: false without a selection, otherwise a comparison of Value
        /// with the tuned channel number.
        /// </summary>
        private bool IsChannelChanged { get { return (SelectedChannel != null) ? SelectedChannel.Value != _tunableChannel.TunedChannel.Channel : false; } }
        #endregion
    }
}
