using System;
using System.Xml.Linq;
using Norberio.Physical;
using Norberio.Protocol;
using Transport = Norberio.Transport;

namespace SeldeVo
{

    /// <summary>
    /// Internal contract for objects that process incoming protocol messages and raise data-change
    /// and error-response events.
    /// </summary>
    interface ICommunicationSupport
    {
        event Msg.DataChangedEventHandler DataChanged;
        event Msg.ErrorEventHandler ErrorResponse;

        /// <summary>
        /// Returns whether the message was handled, which lets a dispatcher try other handlers for
        /// messages this one ignores.
        /// </summary>
        bool HandleRxMsg(Msg msg);
    }

    /// <summary>
    /// Interface that the Parent Pid of a child needs to respect
    /// </summary>
    public interface ICompositeChildDevice
    {
        /// <summary>
        /// Read/Write. The ParentDevice of the child
        /// </summary>
        ICompositeParentDevice ParentDevice { get; set; }

        /// <summary>
        /// Read/Write. The CompositeChildDeviceID that identifies the child into the parent
        /// </summary>
        string CompositeChildDeviceID { get; set; }

        /// <summary>
        /// Read-only. The array containing the admitted PIDs of the Parent that the child device can join
        /// </summary>
        System.Collections.Generic.IReadOnlyCollection<ushort> ParentPid { get; }

        /// <summary>
        /// Read/Write. The Port number (child of composite parent) where the child is connected
        /// </summary>
        int PortNumber { get; set; }

        /// <summary>
        /// Read-only. The Index of the port TX (starting from 1)
        /// </summary>
        int PortIndex { get; }
    }

    /// <summary>
    /// Interface that a composite parent device (a hub for child devices) needs to respect
    /// </summary>
    public interface ICompositeParentDevice
    {
        /// <summary>
        /// Read/Write. The ID (USB instance or socket) that identifies the parent
        /// </summary>
        string CompositeParentDeviceID { get; set; }

        /// <summary>
        /// Read-only. The child devices currently joined to the parent
        /// </summary>
        System.Collections.Generic.List<ICompositeChildDevice> Children { get; }

        /// <summary>
        /// Read-only. The port number of the first child (children's PortIndex counts from it)
        /// </summary>
        int FirstPortNumber { get; }
    }

    /// <summary>
    /// Each operation is declared twice, once per DataList.Parameter type, so implementers must
    /// support both parameter families.
    /// </summary>
    public interface IDataListSupported
    {
        void SendCmd_DataListReadData(DataList.Parameter parameter);
        void SendCmd_DataListReadData(Brarolio.Core.DataList.Parameter parameter);
        void SendCmd_DataListWriteData(DataList.Parameter parameter, string value);
        void SendCmd_DataListWriteData(Brarolio.Core.DataList.Parameter parameter, string value);
        void SendCmd_DataListWriteData(DataList.Parameter parameter, double value);
        void SendCmd_DataListWriteData(Brarolio.Core.DataList.Parameter parameter, double value);
        /// <summary>
        /// Raw byte overload for parameters whose value is not a string or a number.
        /// </summary>
        void SendCmd_DataListWriteData(DataList.Parameter parameter, byte[] data);
        void SendCmd_DataListWriteData(Brarolio.Core.DataList.Parameter parameter, byte[] data);
    }

    /// <summary>
    /// Contract for a running data log; StartLog and StopLog bracket the period that IsLogRunning
    /// reports.
    /// </summary>
    public interface IDataLog
    {
        bool IsLogRunning { get; }
        int ExecutionTime { get; }
        void StartLog(LogData data);
        void StopLog();
    }

    /// <summary>
    /// Must be implemented by devices that can use a serial port
    /// </summary>
    public interface IDeviceConnection
    {
        event System.EventHandler ConnectionOpened;
        event System.EventHandler ConnectionClosed;
        event Msg.EventHandler Timeout;
        event System.EventHandler BrowseCompleted;

        /// <summary>
        /// Opens the connection with the specified device
        /// </summary>
        /// <param name="connData">Connection data reference (port index and baud rate)</param>
        /// <returns>True if the connection is successful</returns>
        bool Connect(ConnectionData connData);

        /// <summary>
        /// Reopens the link with the current ConnectionData and returns whether it succeeded.
        /// </summary>
        bool Reconnect();

        /// <summary>
        /// Closes the connection with the device (if open)
        /// </summary>
        void Disconnect();

        /// <summary>
        /// The password travels together with the browsing mode, so the mode can need credentials.
        /// </summary>
        void Browse(WDevice.BrowsingMode mode, string psw);

        /// <summary>
        /// Removes all messages currently in queue for transmit and receive.
        /// </summary>
        void FlushConnection();  

        /// <summary>
        /// Writes the message traffic to the file at the given path until CloseCommunicationLog is
        /// called.
        /// </summary>
        void OpenCommunicationLog(string path);
        void CloseCommunicationLog();

        bool IsPortOpened { get; }
        ConnectionData ConnectionData { get; set; }
        /// <summary>
        /// CommunicationTimeout and MaxTries together set how long a message is waited for and how
        /// often it is resent before Timeout is raised.
        /// </summary>
        int CommunicationTimeout { get; set; }
        int MaxTries { get; set; }
        
        DeviceConnectionMgr DevConnMgr { get; }
        Transport.ITransport Transport { get; }
    }

    /// <summary>
    /// Identity of a child node created by a master for a device reached through it, not on its own
    /// port.
    /// </summary>
    public interface IDeviceVirtualChildNode
    {
        Serial Serial { get; }
        string Model { get; }
        string Type { get; }
    }

    /// <summary>
    /// Implements a common interface for virtual connections used by
    /// network masters for managing virtual child slaves.
    /// </summary>
    public interface IDeviceVirtualConnection : IDeviceConnection
    {
        /// <summary>
        /// Connects through the given communication manager rather than opening a port;
        /// BridgeDevice is the device that carries the traffic.
        /// </summary>
        bool VirtualConnect(ConnectionData connData, CommMgr commMgr);
        WDevice BridgeDevice { get; set; }
    }

    public interface IEthIfReaderDevice
    {
        /// <summary>
        /// Attempt to open a connection to the target hardware device on the Ethernet Interface,
        /// also stop all other connection activities up to a full reset of network baudrate to 9600,
        /// ID request and then eventually normal pid/sid request.
        /// </summary>
        /// <param name="enable">true if enables Ethernet Interface access (for reading devices detected)</param>
        bool ControlEthIfReading(bool enable);
    }

    /// <summary>
    /// Implemented by devices to extract binary data received by an FW Memory request
    /// </summary>
    public interface IExtractChunkData
    {
        /// <summary>
        /// Method to extract data from a chunk and send to the device
        /// </summary>
        /// <param name="chunkId">current chunk ID</param>
        /// <param name="data">chunk data</param>
        /// <param name="index">start offset of data inside the chunk</param>
        /// <param name="chunkSize">length of data in bytes</param>
        void ExtractChunkData(int chunkId, byte[] data, int index, int chunkSize);
    }

    /// <summary>
    /// Implemented by device capable of performing a single target FW firmware update.
    /// To verify the availability of FW file to which update this device, refers to allocated fw.
    /// </summary>
    public interface IFwUpdateDevice
    {
        /// <summary>
        /// Returns a valid fw updater manager as expected (target of the device).
        /// </summary>
        IFwUpdater FwUpdateManager { get; }
    }

    /// <summary>
    /// Single-target firmware updater that raises Done when the upgrade activity ends.
    /// </summary>
    public interface IFwUpdater
    {
        event ActivityDoneEventHandler Done;

        /// <summary>
        /// fwIndex selects the firmware target, which UpdatingFwIndex reports while the update
        /// runs; the bootloader is only updated when updateBootloader is true.
        /// </summary>
        void FwUpgrade(string fileName, FwUpgrade.Pkg.FileType fileType, bool check, Version updatingFwVersion, int fwIndex, bool updateBootloader = false);

        void Execute(int operation);

        /// <summary>
        /// Maps a firmware version to the number of errors tolerated during the update.
        /// </summary>
        System.Func<Version, int> MaxErrorsOnUpdateGetter { get; }

        bool IsBootRequired { get; set; }
        bool IsFwUpdateProcessActive { get; set; }

        int UpdatingFwIndex { get; }
    }

    /// <summary>
    /// Low-level memory commands used for firmware writing, where ad is the start address and size
    /// is in bytes.
    /// </summary>
    public interface IFwUpgrader : IMemoryReader
    {
        void SendCmd_EraseMemory(int ad, int size);
        void SendCmd_WriteMemory(int ad, byte[] buffer);
        void SendCmd_BootloaderExecute(int operation);
        /// <summary>
        /// area defaults to 0, so a size sent without an area applies to the first memory area.
        /// </summary>
        void SendCmd_UpdateSize(int size, byte area = 0);
    }

    public interface IHandleVirtualChildrenDevice
    {
        System.Collections.Generic.List<IDeviceVirtualChildNode> VirtualChildrenDevices { get; }
        void CreateVirtualChildrenNodes();
        void RemoveVirtualChildrenNodes();
    }

    public interface ILiveControl
    {
        void SendCmd_ReadAutoStatus();
        /// <summary>
        /// ms is the auto status period and defaults to 0 when only enabling or disabling.
        /// </summary>
        void SendCmd_WriteAutoStatus(bool enabled, int ms = 0);
        AutoStatus AutoStatus { get; }
    }

    public interface IMemoryReader
    {
        void SendCmd_ReadMemory(int ad, int size);
    }

    public interface IMemoryReaderProcessor
    {
        event System.EventHandler<ActivityDoneEventArgs> ReadCompleted;

        void ReadMemory(string fname);
    }

    /// <summary>
    /// Updater for devices that hold several firmware images, each tracked by its index.
    /// </summary>
    public interface IMultiFwUpdater
    {
        int FwNumberToUpdate { get; }
        /// <summary>
        /// Compares the given version with the image at the index to decide whether it must be
        /// updated.
        /// </summary>
        bool IsFwUpdateRequired(int index, Version version);

        void SetFwFileState(int index, FwUpdateState state);
        FwUpdateState GetFwUpdateState(int index);
        void Reset();

        /// <summary>
        /// Gives the boot operation the device must run before the image at the index can be
        /// updated.
        /// </summary>
        FwUpdateExecOperation GetFwUpdateRequiredBootOperation(int index);

        bool IsFwUpdateSupported { get; }
    }

    public interface IMultiFwUpdaterDevice
    {
        /// <summary>
        /// Returns a valid fw updater manager as expected (target of the device).
        /// </summary>
        IMultiFwUpdater MultiFwUpdateManager { get; }
    }

    /// <summary>
    /// Exposes the extra channel memories of a device besides its main one.
    /// </summary>
    public interface IMultipleChMem
    {
        System.Collections.Generic.List<ISecondaryChMem> SecondaryChMem { get; }
    }

    public interface INamedChannel
    {
        /// <summary>
        /// Base IFB name
        /// </summary>
        Name Name { get; }
        /// <summary>
        /// Sends the new name to the device, and Name reflects it once the device answers.
        /// </summary>
        void SendCmd_WriteName(string name);
    }

    /// <summary>
    /// Network settings of a device; UsedDhcp tells whether they were assigned by DHCP.
    /// </summary>
    public interface INetIfDevice
    {
        System.Net.IPAddress IP { get; }
        System.Net.IPAddress SubnetMask { get; }
        System.Net.IPAddress Gateway { get; }
        bool UsedDhcp { get; }
    }

    public interface INetIfSupported
    {
        INetIfDevice GetNetIfDevice { get; }
    }

    /// <summary>
    /// Implements a common interface for network master devices.
    /// </summary>
    public interface INetMaster
    {
        System.Collections.Generic.List<WDevice> ConnectedDeviceList { get; }
    }

    /// <summary>
    /// Implements a common interface for network slave devices.
    /// </summary>
    public interface INetSlave
    {
        WDevice NetParent { get; }
    }

    /// <summary>
    /// Internal contract for copying parameters between devices and files, with separate steps for
    /// writing to and reading from the device.
    /// </summary>
    internal interface IParamClone
    {
        void CloneFomDevice(WDevice device);
        void SaveParam(string fname);
        void LoadParam(string fname);
        void WriteAllParamToDevice();
        void ReadAllParamFromDevice();
    }

    /// <summary>
    /// Sends raw power-line network payloads; the overload without a priority leaves the choice to
    /// the implementation.
    /// </summary>
    public interface IPlmCmdSender
    {
        void SendCmd_NetRaw(byte[] payload, CommMgr.TxPriorityLevel priority);
        void SendCmd_NetRaw(byte[] payload);
    }

    /// <summary>
    /// Power-line master that must bracket communication with a node by a begin and an end command.
    /// </summary>
    public interface IPlmMasterBeginEndCommunication : IPowerLineDevMaster
    {
        void SendCmd_PlmCommBegin(int channel, int deviceIndex);
        void SendCmd_PlmCommEnd(int channel, int deviceIndex);
    }

    /// <summary>
    /// Power-line master that runs node discovery scans and reports progress through ScanRunInfo
    /// and Activity.
    /// </summary>
    public interface IPowerLineDevMaster
    {
        event ScanRunInfoEventHandler ScanRunInfo;
        event ActivityEventHandler Activity;

        U16Data PlmTimeout { get; }
        BoolData IsPwrLineDeviceScaRunning { get; }
        PowerLineDevices PowerLineDevices { get; }

        void SendCmd_ReadPlmDiscoveryMode();
        void SendCmd_WritePlmDiscoveryMode(AntennaScanMode.Mode mode);

        void SendCmd_ReadPlmCommunicationTimeout();
        void SendCmd_WritePlmCommunicationTimeout(ushort value);

        void SendCmd_ReadPlmGetDevices();
        void SendCmd_ReadPlmDiscovery();

        /// <summary>
        /// Channel defaults to 255, so a call without an argument starts the scan with that value.
        /// </summary>
        void SendCmd_WriteAntennaScanStart(byte channel = 255);
        void SendCmd_WriteAntennaScanStop();

        void SendCmd_ReadPlmDiscoveryInfo();
        void SendCmd_ReadPlmDeviceInfo(int channel, int deviceIndex);

        /// <summary>
        /// Remove all node configurations in memory
        /// </summary>
        /// <param name="input">0xFF to remove input indipendent from eth connectivity</param>
        void SendCmd_WritePlmClearMemory(byte input);

        string GetInputName(int input);
        /// <summary>
        /// Input indexes that take part in the scan, which GetInputName turns into display names.
        /// </summary>
        System.Collections.Generic.List<int> ScanInputIndexesList { get;}
    }

    /// <summary>
    /// Device whose power profile can be changed remotely from
    /// RemoteProfileChangeMinimumSupportedFw onwards.
    /// </summary>
    public interface IPowerProfileRemoteChangeableDevice
    {
        Version RemoteProfileChangeMinimumSupportedFw { get; }
        bool RemoteProfileChangeIsSupported { get; }
        PowerProfileInfo PowerProfileInfo { get; }
        bool IsBigEndian { get; }
        /// <summary>
        /// Token obtained with SendCmd_GetTemporaryToken; IsBigEndian gives the byte order of
        /// device data.
        /// </summary>
        uint TemporaryToken { get; }

        void SendCmd_GetTemporaryToken();

        void SendCmd_WriteActivationCode(byte[] code);
    }

    public interface IRackDevice
    {
        WRack Rack { get; }
    }

    /// <summary>
    /// An interface for features that can be recognizable into the FwManager by the button Blink
    /// </summary>
    public interface IRecognizable
    {
        void Blink(bool on);
        void GetBlink();
        bool IsBlinkSupportedByTarget { get; }
        bool IsBlinking { get; }
    }

    /// <summary>
    /// Channel able to run a remote frequency scan and raise ScanData as results arrive.
    /// </summary>
    public interface IRemoteScanChannel
    {
        event System.EventHandler ScanData;

        /// <summary>
        /// start, stop and step bound the sweep; bw defaults to None, so no filter bandwidth is
        /// chosen unless one is passed.
        /// </summary>
        void SendCmd_StartRemoteScan(int start, int stop, int step, int timeout, ScanFilterBw bw = ScanFilterBw.None);
        void SendCmd_StopRemoteScan();
        void SendCmd_WriteTuneCh(int gr, int ch);
        void SendCmd_ReadTuneFreq();
        /// <summary>
        /// The frequency is a double, while IRemoteScanDevice.IsFreqInRange takes an integer in Hz.
        /// </summary>
        void SendCmd_WriteTuneFreq(double freq);
        void SendCmd_ReadRssiDetector();
        void SendCmd_WriteRssiDetector(RssiDetector.Detector detector);
        bool IsScanRunning { get; }
        RemoteScanData RemoteScanData { get; }
        EvalScanData EvalScanData { get; }
    }

    public interface IRemoteScanChannelExt : IRemoteScanChannel
    {
        event System.EventHandler<MultipleFreqScanDataEventArgs> MultipleFreqScanData;
    }


    /// <summary>
    /// Scan limits of a device; callers should check IsScanSupported and IsFreqInRange before
    /// starting a scan.
    /// </summary>
    public interface IRemoteScanDevice
    {
        RemoteScanRanges RemoteScanRanges { get; }
        bool IsFreqInRange(int freqHz);
        int MinScanEvalTime { get; }
        bool IsAutoStatusRequired { get; }
        int ScanChannelsNum { get; }
        System.Collections.Generic.List<RemoteScanRange> PredefinedSanRanges { get; }
        System.Collections.Generic.List<int> ScanSteps { get; }
        bool IsScanSupported { get; }
    }

    /// <summary>
    /// Spectrum analyzer scan device; the sweep time and attenuation written should come from
    /// SweepTimeList and AttenuationList.
    /// </summary>
    public interface ISaScanDevice : IRemoteScanDevice
    {
        System.Collections.Generic.List<int> SweepTimeList { get; }
        System.Collections.Generic.List<int> AttenuationList { get; }

        void SendCmd_WriteSweepTime(int value);
        void SendCmd_WriteAttenuation(int value);

        int SweepTime { get; set; }
        int Attenuation { get; set; }
    }

    /// <summary>
    /// Spectrum analyzer with several inputs, chosen from InputSelections.
    /// </summary>
    public interface ISaScanDeviceMultiChannels : ISaScanDevice, IRemoteScanDevice
    {
        System.Collections.Generic.List<SpectrumAnalyzerInput> InputSelections { get; }

        void SendCmd_WriteInputSelection(int value);

        int SelectedScanInputChannel { get; set; }
    }

    public interface ISecondaryChMem
    {
        /// <summary>
        /// Unique name identifying ChMem
        /// </summary>
        string Name { get; }

        IChMemMgr ChMemMgr { get; }
    }

    public interface IServiceDevice
    {
        bool IsServiceSupportedByTargetDevice { get;  }
        System.Collections.Generic.List<ServiceTest> AvailableTests { get; }
    }

    /// <summary>
    /// Fills the object from the payload starting at offset index.
    /// </summary>
    public interface ISetFromPayload
    {
        void SetFromPayload(byte[] data, int index);
    }

    public interface ISettingsDevice
    {
        event System.EventHandler SettingsWriteCompleted;

        void SaveDeviceSettings(string fname);
        void LoadDeviceSettings(string fname);
    }

    public interface IStaPowerProfileDevice : IPowerProfileRemoteChangeableDevice
    {
        Version StaProfileMinimumSupportedFw { get; }
        bool StaProfileIsSupported { get; }
        bool IsStaActive { get; }
        string StaId { get; }
    }

    public interface IStatusLoggerChannel : ITunableChannel
    {
        bool IsLoggerStatusActive { get; set; }
    }

    public interface IStatusLoggerDevice
    {
        StatusLoggerChannels StatusLoggerChannels { get; }
    }

    /// <summary>
    /// Implements a common interface to manage the Transmitter Devices.
    /// </summary>
    public interface ITransmitterDevice
    {
        /// <summary>
        /// Sends a message on behalf of this device; the reply is reported through RxByMe, apart
        /// from the general RxMsg.
        /// </summary>
        void SendByMe(Msg msg);

        event Msg.EventHandler TxMsg;
        event Msg.EventHandler RxMsg;
        event Msg.EventHandler Timeout;
        event Msg.EventHandler RxByMe;
    }

    /// <summary>
    /// Stores device settings in an XML element and loads them back from it.
    /// </summary>
    public interface IStoreSettingsOnShowDevice
    {
        void StoreOnShow(XElement root);
        void ReloadSettingsFromStore(XElement root);
    }

    /// <summary>
    /// Tuning is set by group and channel, and TunedFreq reports the resulting frequency.
    /// </summary>
    public interface ITunableChannel : INamedChannel
    {
        TunedChannel TunedChannel { get; }
        TunedFreq TunedFreq { get; }
        event System.EventHandler TunedChannelParameterChanged;

        void SendCmd_WriteTuneCh(int gr, int ch);    
        void SendCmd_ReadTuneCh();
        void SendCmd_ReadTuneFreq();
    }

    /// <summary>
    /// Represents a Channel of a device capable of Walk Test
    /// </summary>
    public interface IWalkTestChannel : ITunableChannel
    {
        event System.EventHandler<SampleDataReceivedArgument> SampleDataReceived;

        /// <summary>
        /// The RSSI detector is chosen when the test starts and is then reported by
        /// WalkTestDetector.
        /// </summary>
        void StartWalkTest(RssiDetector.Detector detector);
        void StopWalkTest();

        bool IsWalkTestRunning { get; }
        bool IsLinkQSupported { get; }
        bool IsTxBatterySupported { get; }
        bool IsPttSupported { get; }
        bool IsModPeakSupported { get; }
        RssiDetector.Detector WalkTestDetector { get; }

        /// <summary>
        /// The Is…Supported flags tell which fields of the returned item hold real values.
        /// </summary>
        WalkTestDataItem GetData();
        void SendCmd_WriteRssiDetector(RssiDetector.Detector value);
        double GetRfSquelchLevel();
        double GetNoiseSquelchLevel();
    }

    /// <summary>
    /// Represents a device capable of Walk Test
    /// </summary>
    public interface IWalkTestDevice : ILiveControl
    {
        WalkTestChannels GetWalkTestChannels { get; }
        bool IsDeviceBatterySupported { get; }
        int DeviceBattery { get; }
    }

    public interface IZoningDevice
    {
        /// <summary>
        /// Reports whether zoning is enabled on the device.
        /// </summary>
        bool IsZoningActive { get; }
    }
}
