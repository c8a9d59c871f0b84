namespace Wpf_SelvaVio.WalkTest
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Media;
	using SeldeVo;

	public delegate void ChannelParaChangedEventHandler(object sender, ChannelParamEventArgs e);

	public enum ChannelStatus
	{
		Idle,
		WalkTestRunning,
		ScanRunning
	}

	public class ConfigParamEventArgs : EventArgs
	{
		public int Index { get; set; }
		public ConfigParamType ParamType { get; set; }
		public ParamChangedType ParamChangedType { get; set; }
	}

	public class ChannelParamEventArgs : ConfigParamEventArgs
	{
		public IWalkTestDevice Device { get; set; }
		public IWalkTestChannel Channel { get; set; }
	}

	/// <summary>
	/// One column of the walk test list for one device: per channel (index into WalkTestChannels)
	/// whether its curve is selected and enabled, its colour, and the channel name, detector and
	/// status, tuned group/channel and frequency. Selection, colour and detector changes raise ConfigParamChanged.
	/// </summary>
	public class ConfigParam
	{
		private class ChState
		{
			public bool IsSelected = true;
			public bool IsEnabled = true;
			public Color Color;
			public string Name;
			public int Group;
			public int Channel;
			public int FreqHz;
			public RssiDetector.Detector Detector;
			public ChannelStatus Status;
		}

		private readonly Dictionary<int, ChState> _channels = new Dictionary<int, ChState>();

		public event EventHandler<ConfigParamEventArgs> ConfigParamChanged;

		public IWalkTestDevice Device { get; set; }
		public WalkTestChannels WalkTestChannels { get; set; }
		public ConfigParamType ParamType { get; set; }
		/// <summary>
		/// The colour every channel starts with.
		/// </summary>
		public Color DefaultColor { get; set; }
		/// <summary>
		/// The whole column (e.g. the device model while the test runs).
		/// </summary>
		public bool IsEnabled { get; set; } = true;

		private ChState Ch(int index)
		{
			if (!_channels.TryGetValue(index, out ChState state))
			{
				state = new ChState { Color = DefaultColor };
				_channels[index] = state;
			}
			return state;
		}

		private void OnChanged(int index, ParamChangedType type)
		{
			ConfigParamChanged?.Invoke(this, new ConfigParamEventArgs { Index = index, ParamType = ParamType, ParamChangedType = type });
		}

		public bool GetIsSelected(int index) => Ch(index).IsSelected;

		public void SetIsSelected(int index, bool selected)
		{
			Ch(index).IsSelected = selected;
			OnChanged(index, ParamChangedType.Selection);
		}

		public bool GetIsEnabled(int index) => Ch(index).IsEnabled;

		public void SetIsEnabled(int index, bool enabled) => Ch(index).IsEnabled = enabled;

		public Color GetColor(int index) => Ch(index).Color;

		public void SetColor(int index, Color color)
		{
			Ch(index).Color = color;
			OnChanged(index, ParamChangedType.Color);
		}

		public void SetName(int index, string name) => Ch(index).Name = name;

		public void SetGrCh(int index, int group, int channel)
		{
			Ch(index).Group = group;
			Ch(index).Channel = channel;
		}

		public void SetFreq(int index, int freqHz) => Ch(index).FreqHz = freqHz;

		public RssiDetector.Detector GetDetector(int index) => Ch(index).Detector;

		public void SetDetector(RssiDetector.Detector detector, int index)
		{
			Ch(index).Detector = detector;
			OnChanged(index, ParamChangedType.Value);
		}

		public void SetStatus(int index, ChannelStatus status) => Ch(index).Status = status;
	}
}
