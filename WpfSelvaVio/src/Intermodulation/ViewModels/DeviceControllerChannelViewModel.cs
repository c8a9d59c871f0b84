using System;
using System.Windows.Media;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using SeldeVo;

namespace Wpf_SelvaVio.Intermodulation.ViewModels
{
    /// <summary>
    /// One tunable channel of a device controller. SelectedChannelIndex is a position in the
    /// parent's Frequencies (-1: none assigned); the channel is tuned to memory slot
    /// SelectedChannel = SelectedChannelIndex + 1.
    /// </summary>
    public class DeviceControllerChannelViewModel : ViewModelBase
    {
        public DeviceControllerViewModel Parent { get; private set; }
        public int Id { get; private set; }
        public ITunableChannel TunableChannel { get; private set; }

        [Reactive] public string Name { get; set; }
        [Reactive] public string TunedFrequency { get; set; }
        [Reactive] public int SelectedChannelIndex { get; set; } = -1;
        [Reactive] public Brush BackgroundColor { get; set; } = Brushes.Transparent;
        public string AssignedName { get; set; }

        public int SelectedChannel
        {
            get { return SelectedChannelIndex + 1; }
        }

        public DeviceControllerChannelViewModel(DeviceControllerViewModel parent, int id, ITunableChannel channel)
        {
            Parent = parent;
            Id = id;
            TunableChannel = channel;
            Name = channel.Name?.Value;
            UpdateTunedFrequency();
            channel.TunedChannelParameterChanged += (s, e) => UpdateTunedFrequency();
        }

        private void UpdateTunedFrequency()
        {
            TunedFrequency = TunableChannel.TunedFreq == null ? "" : $"{DataConverter.FreqHzToMHz(TunableChannel.TunedFreq.FreqHz, 3)} MHz";
        }

        public void Clear()
        {
            SelectedChannelIndex = -1;
            AssignedName = null;
        }

        /// <summary>
        /// Marks the channel as a drop target with the given brush, or restores its background.
        /// </summary>
        public void SelectedForDrop(bool select, Brush selectedBrush)
        {
            BackgroundColor = select ? selectedBrush : Brushes.Transparent;
        }
    }
}
