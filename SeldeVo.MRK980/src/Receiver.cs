/*
 * Keeps one receiver's name, tuned channel and tuned frequency in step with its data list
 * parameters and sends its reads and writes as data list commands through the shared Proc.
 * SetParameters installs the parameter sets and hooks change notifications on four of the entries.
 * OnParameterChanged then copies each changed value into Name, TunedChannel or TunedFreq and
 * raises TunedChannelParameterChanged. The SendCmd methods and Browse look up parameters in
 * whatever set SetParameters last installed.
 */
using System;
using System.ComponentModel;
using SeldeVo.DataList;
using Parameter = SeldeVo.DataList.Parameter;

namespace SeldeVo.MRK980
{
    /// <summary>
    /// One receiver of the unit. Its settings are the data list parameters of its index (user
    /// domain ids from 1024 on, service domain ids); its status comes with the unit's extended
    /// status. Everything is sent through the unit's address.
    /// </summary>
    public class Receiver : Channel, IStatusLoggerChannel
    {
        private readonly Proc _proc;

        public Rx RxIndex { get; private set; }
        public RxStatus Status { get; private set; }
        public Parameters Parameters { get; private set; } = new Parameters();
        public Parameters ServiceParameters { get; private set; } = new Parameters();
        public Name Name { get; private set; }
        public TunedChannel TunedChannel { get; private set; }
        public TunedFreq TunedFreq { get; private set; }
        public bool IsLoggerStatusActive { get; set; }

        public event EventHandler TunedChannelParameterChanged;

        public Receiver(Proc proc, Rx index, byte ad, WDevice.Endianness endianness)
            : base(ad, endianness)
        {
            _proc = proc;
            RxIndex = index;
            Status = new RxStatus(_endianness);
            Name = new Name(12);
            TunedChannel = new TunedChannel(_endianness);
            TunedFreq = new TunedFreq(_endianness);
        }

        internal void SetParameters(Parameters parameters, Parameters serviceParameters)
        {
            Parameters = parameters;
            ServiceParameters = serviceParameters;
            // Only ids present in the new set get a handler, so a missing entry leaves its
            // property unchanged instead of throwing.
            foreach (int id in new[] { DataId.UserBasic.RX_NAME, DataId.UserBasic.GROUP, DataId.UserBasic.CHANNEL, DataId.UserBasic.TUNED_FREQ })
            {
                if (Parameters.ContainsKey(id))
                    Parameters[id].PropertyChanged += OnParameterChanged;
            }
        }

        /// <summary>
        /// Name, tuned channel and tuned frequency follow their data list parameters.
        /// </summary>
        private void OnParameterChanged(object sender, PropertyChangedEventArgs e)
        {
            var parameter = (Parameter)sender;
            // Any other parameter id updates nothing here, but it still reaches the event raised
            // below.
            switch (parameter.ID)
            {
                case DataId.UserBasic.RX_NAME:
                    Name.Value = parameter.GetStringValue();
                    break;
                case DataId.UserBasic.GROUP:
                    // Group and channel arrive as separate notifications, so between them
                    // TunedChannel pairs the new group with the old channel.
                    TunedChannel.Group = parameter.GetIntValue();
                    break;
                case DataId.UserBasic.CHANNEL:
                    TunedChannel.Channel = parameter.GetIntValue();
                    break;
                case DataId.UserBasic.TUNED_FREQ:
                    TunedFreq.FreqHz = parameter.GetIntValue();
                    break;
            }
            // The event fires for every hooked change, name and frequency included, and once per
            // notification: a group and channel change raises it twice.
            TunedChannelParameterChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void FireDataChangedEvent(Norberio.Protocol.NETv21Msg.Group group, Norberio.Protocol.NETv21Msg.Command command)
        {
            OnDataChanged(group, command);
        }

        internal void Browse()
        {
            // Every parameter of Parameters gets one read request, while ServiceParameters is not
            // read. Replies come back as parameter changes and reach OnParameterChanged through
            // the hooks.
            foreach (var parameter in Parameters.Values)
                _proc.SendCmd_DataListReadData(parameter);
        }

        #region ITunableChannel
        public void SendCmd_WriteName(string name)
        {
            _proc.SendCmd_DataListWriteData(Parameters[DataId.UserBasic.RX_NAME], name);
        }

        /// <summary>
        /// Group and channel are two parameters, written one after the other.
        /// </summary>
        public void SendCmd_WriteTuneCh(int gr, int ch)
        {
            // The group is queued before the channel, matching the order SendCmd_ReadTuneCh reads
            // them.
            _proc.SendCmd_DataListWriteData(Parameters[DataId.UserBasic.GROUP], gr);
            _proc.SendCmd_DataListWriteData(Parameters[DataId.UserBasic.CHANNEL], ch);
        }

        public void SendCmd_ReadTuneCh()
        {
            _proc.SendCmd_DataListReadData(Parameters[DataId.UserBasic.GROUP]);
            _proc.SendCmd_DataListReadData(Parameters[DataId.UserBasic.CHANNEL]);
        }

        public void SendCmd_ReadTuneFreq()
        {
            _proc.SendCmd_DataListReadData(Parameters[DataId.UserBasic.TUNED_FREQ]);
        }
        #endregion

        public void SendCmd_WriteTuneFreqHz(double freqHz)
        {
            _proc.SendCmd_DataListWriteData(Parameters[DataId.UserBasic.TUNED_FREQ], freqHz);
        }
    }
}
