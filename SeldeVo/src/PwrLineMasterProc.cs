using System;
using System.Collections.Generic;
using Norberio.Common.Exceptions;
using Norberio.Physical;
using Norberio.Protocol;

namespace SeldeVo
{
    /// <summary>
    /// Processor of a NETv21 unit that is master of power line (antenna) devices: it reads the
    /// devices found on each input, runs and follows the discovery scan, and routes the replies
    /// of each device to that device's processor.
    /// </summary>
    public abstract class PwrLineMasterProc : Processor
    {
        /// <summary>
        /// While a discovery scan runs, its progress is polled at this period.
        /// </summary>
        private const double SCAN_POLL_MS = 1000;

        private readonly System.Timers.Timer _tmrScan;

        public PowerLineDevices PowerLineDevices { get; private set; }
        public U16Data PlmTimeout { get; private set; }
        public BoolData IsPwrLineDeviceScaRunning { get; private set; }
        public AntennaScanMode AntennaScanMode { get; private set; }

        /// <summary>
        /// Inputs taking part in the scan, filled by the derived processor.
        /// </summary>
        public List<int> ScanInputIndexesList { get; } = new List<int>();

        public event ScanRunInfoEventHandler ScanRunInfo;

        protected PwrLineMasterProc(WDevice device, ConnectionData.ApplicationProtocol appProtocol, byte[] ad, List<DeviceMemory> memories, WDevice.Endianness endianness, WDevice.Device deviceID, List<WDevice.Device> supportedModels = null)
            : base(device, appProtocol, ad, memories, endianness, deviceID, supportedModels)
        {
            PowerLineDevices = new PowerLineDevices(0);
            PlmTimeout = new U16Data(endianness);
            IsPwrLineDeviceScaRunning = new BoolData();
            AntennaScanMode = new AntennaScanMode();

            _tmrScan = new System.Timers.Timer(SCAN_POLL_MS);
            _tmrScan.Elapsed += (s, e) => SendCmd_ReadPlmDiscoveryInfo();
        }

        /// <summary>
        /// Builds the device described by a device info reply; a type the unit does not know
        /// throws MsgPayloadDataException.
        /// </summary>
        protected abstract PLDevice CreatePlmDevice(PLDevice.Type type, byte ch, byte diversity, uint busId, byte index);

        private NetV21CmdSender Sender21 => (NetV21CmdSender)_sender;

        #region Commands
        public void SendCmd_ReadPlmCommunicationTimeout() => Sender21.SendCmd_ReadPlmCommunicationTimeout();

        public void SendCmd_WritePlmCommunicationTimeout(ushort value) => Sender21.SendCmd_WritePlmCommunicationTimeout(value);

        public void SendCmd_ReadPlmGetDevices() => Sender21.SendCmd_ReadPlmGetDevices();

        public void SendCmd_ReadPlmDiscovery() => Sender21.SendCmd_ReadPlmDiscovery();

        public void SendCmd_ReadPlmDiscoveryMode() => Sender21.SendCmd_ReadPlmDiscoveryMode();

        public void SendCmd_WritePlmDiscoveryMode(AntennaScanMode.Mode mode) => Sender21.SendCmd_WritePlmDiscoveryMode((byte)mode);

        public void SendCmd_ReadPlmDiscoveryInfo() => Sender21.SendCmd_ReadPlmDiscoveryInfo();

        public void SendCmd_ReadPlmDeviceInfo(int channel, int deviceIndex) => Sender21.SendCmd_ReadPlmDeviceInfo(channel, deviceIndex);

        public void SendCmd_WritePlmClearMemory(byte input) => Sender21.SendCmd_WritePlmClearMemory(input);

        /// <summary>
        /// Channel 255 scans every input. The running state is read back at once, which starts
        /// the progress polling.
        /// </summary>
        public void SendCmd_WriteAntennaScanStart(byte channel = 255)
        {
            Sender21.SendCmd_PlmStartDiscovery(channel);
            Sender21.SendCmd_ReadPlmDiscovery();
        }

        public void SendCmd_WriteAntennaScanStop()
        {
            Sender21.SendCmd_PlmStopDiscovery();
            Sender21.SendCmd_ReadPlmDiscovery();
        }
        #endregion

        /// <summary>
        /// Decodes the replies of the power line group; returns false for other groups.
        /// </summary>
        protected bool HandlePlmRxMsg(NETv21Msg msg)
        {
            if (msg.Header.Group != (byte)NETv21Msg.Group.Plm)
                return false;

            bool handled = true;
            switch ((NETv21Msg.Command)msg.Header.Command)
            {
                case NETv21Msg.Command.Plm_CommunicationTimeout:
                    if (msg.PayloadSize > 0)
                        PlmTimeout.SetFromPayload(msg.Payload, 0);
                    break;

                case NETv21Msg.Command.Plm_Communication:
                    // A reply of a power line device goes to that device's processor.
                    PLMsg plm = PLMsg.CreateFromNetv2(msg, out byte channel, out byte deviceIndex);
                    handled = plm != null && channel < PowerLineDevices.Count && deviceIndex < PowerLineDevices[channel].Count
                        && PowerLineDevices[channel][deviceIndex].MainProcessor.HandleRxMsg(plm);
                    break;

                case NETv21Msg.Command.Plm_GetDevices:
                    // One byte per input: the number of devices found on it. The info of each
                    // device is then read, e.g. {2,0,1} reads input 0 devices 0 and 1, then input 2
                    // device 0.
                    for (int input = 0; input < msg.PayloadSize; input++)
                    {
                        if (input == PowerLineDevices.Count)
                            PowerLineDevices.Add(new List<PLDevice>());
                        lock (PowerLineDevices[input])
                            PowerLineDevices[input].Clear();
                        for (int device = 0; device < msg.Payload[input]; device++)
                            SendCmd_ReadPlmDeviceInfo(input, device);
                    }
                    break;

                case NETv21Msg.Command.Plm_Discovery:
                    if (msg.PayloadSize > 0)
                    {
                        IsPwrLineDeviceScaRunning.SetFromPayload(msg.Payload, 0);
                        _tmrScan.Enabled = IsPwrLineDeviceScaRunning.Value;
                    }
                    break;

                case NETv21Msg.Command.Plm_DiscoveryMode:
                    if (msg.PayloadSize > 0)
                        AntennaScanMode.SetFromPayload(msg.Payload, 0);
                    break;

                case NETv21Msg.Command.Plm_DiscoveryInfo:
                    // Progress in percent, the input being scanned and the devices found so far.
                    // At 100 the scan is over and its result is read.
                    if (msg.PayloadSize >= 3 && msg.Payload[0] < 100)
                    {
                        OnActivity(msg.Payload[0], "Scanning antenna devices..");
                        OnScanRunInfo(msg.Payload[1], msg.Payload[2]);
                    }
                    else
                    {
                        _tmrScan.Stop();
                        OnActivity(100, "");
                        SendCmd_ReadPlmDiscovery();
                        SendCmd_ReadPlmGetDevices();
                    }
                    break;

                case NETv21Msg.Command.Plm_DeviceInfo:
                    // Input, device index, diversity, type and the 4-byte bus id.
                    if (msg.PayloadSize != 8)
                        throw new MsgPayloadSizeException("Power line device info: invalid payload data length.");
                    AddPlmDevice(msg.Payload);
                    break;

                default:
                    // Clear memory and the begin/end of communication carry nothing to decode.
                    break;
            }
            return handled;
        }

        private void AddPlmDevice(byte[] data)
        {
            byte input = data[0];
            byte index = data[1];
            byte diversity = data[2];
            var type = (PLDevice.Type)data[3];
            if (WDevice.NeedArrayReverse(_endianness))
                Array.Reverse(data, 4, 4);
            uint busId = BitConverter.ToUInt32(data, 4);

            PLDevice device = CreatePlmDevice(type, input, diversity, busId, index);
            // The device is reached only through this unit, so it sends through this sender.
            device.MainProcessor.AppMsgSender = _sender;

            while (PowerLineDevices.Count <= input)
                PowerLineDevices.Add(new List<PLDevice>());
            lock (PowerLineDevices[input])
                PowerLineDevices[input].Add(device);
        }

        protected void OnScanRunInfo(int chRunning, int devicesFound)
        {
            ScanRunInfo?.Invoke(this, new ScanRunInfoEventArgs { ChRunning = chRunning, DevicesFound = devicesFound });
        }
    }
}
