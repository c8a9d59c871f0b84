/*
 * Per-channel state is created on first use of an index, so any index reads as selected and
 * enabled until changed. Only SetIsSelected notifies listeners; the name, group/channel and
 * frequency setters only store their values.
 */
using System;
using System.Collections.Generic;
using SeldeVo;

namespace Wpf_SelvaVio.Tools.DevicesLog
{
    /// <summary>
    /// One column of the device log list for one device: per channel (index into Channels)
    /// whether it is selected and enabled, and its name, tuned group/channel and frequency.
    /// Selection changes raise ConfigParamChanged.
    /// </summary>
    public class ConfigParam
    {
        private class ChState
        {
            public bool IsSelected = true;
            public bool IsEnabled = true;
            public string Name;
            public int Group;
            public int Channel;
            public int FreqHz;
        }

        private readonly Dictionary<int, ChState> _channels = new Dictionary<int, ChState>();

        public event EventHandler<ConfigParamEventArgs> ConfigParamChanged;

        public WDevice Device { get; set; }
        public StatusLoggerChannels Channels { get; set; }
        public ConfigParamType ParamType { get; set; }

        /// <summary>
        /// Every read creates an entry for an unknown index, so even the getters add to _channels.
        /// </summary>
        private ChState Ch(int index)
        {
            if (!_channels.TryGetValue(index, out ChState state))
            {
                state = new ChState();
                _channels[index] = state;
            }
            return state;
        }

        public bool GetIsSelected(int index) => Ch(index).IsSelected;

        public void SetIsSelected(int index, bool selected)
        {
            Ch(index).IsSelected = selected;
            // The event fires even when the value is unchanged. It carries ParamType so a listener
            // can tell which column changed.
            ConfigParamChanged?.Invoke(this, new ConfigParamEventArgs { Index = index, ParamType = ParamType, ParamChangedType = ParamChangedType.Selection });
        }

        public bool GetIsEnabled(int index) => Ch(index).IsEnabled;

        public void SetName(int index, string name) => Ch(index).Name = name;

        public void SetGrCh(int index, int group, int channel)
        {
            Ch(index).Group = group;
            Ch(index).Channel = channel;
        }

        public void SetFreq(int index, int freqHz) => Ch(index).FreqHz = freqHz;
    }
}
