using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Brarolio.Core.Data;
using Norberio.Physical;

namespace SeldeVo
{
    /// <summary>
    /// Base of every device: it owns the main processor that speaks the device protocol and
    /// exposes the identity (model, serial, versions) the processor has read. The connection
    /// itself belongs to the derived classes (IDeviceConnection).
    /// </summary>
    public partial class WDevice : ModelBase
    {
        /// <summary>
        /// Device models. Names that the parts spell differently for the same model share one
        /// value; Unknown (the default) also stands for "no model".
        /// </summary>
        public enum Device
        {
            Unknown = 0,
            UNKNOWN = Unknown,
            Invalid = Unknown,
            INVALID = Unknown,
            None = Unknown,
            NONE = Unknown,
            NULL = Unknown,
            NA = Unknown,
            DC = Unknown,
            MRK920,
            MRK920LifeDouble,
            MRK920_24xx,
            MRK920_24xxD,
            MRKC,
            MRK950,
            MRK960,
            MRK980,
            MRK16,
            MRK9x0,
            MrkSiT,
            MrkSiR,
            MGP10,
            MTK952,
            mtk952 = MTK952,
            // The unit the MTK952 processor knows as MTK952_PLUS names itself "MTK952A", which
            // discovery calls MTK952B: one model under three names.
            MTK952_PLUS,
            MTK952A = MTK952_PLUS,
            MTK952B = MTK952_PLUS,
            MTK982,
            KT952,
            KT909,
            mtk932,
            mtk932_Mini,
            MFL,
            MFLC,
            MFDS,
            MFLCB6_FM,
            MFLCB6_FM_SDI,
            MFLCB6_FM_SDI_BB,
            POW_MOD_RX,
            BandPass,
            MAT288,
            MAT244,
            MATF,
            MATF_23A,
            MPA221,
            SPL2216,
            SPL2208,
            Spl_22xx,
            TransmitterSPL,
            MCR54,
            MCR54_Dual,
            MCR42,
            MCR4206,
            MCR42Old,
            LBC61,
            LBC6Sys,
            MTP60,
            MTP61,
            TREMOLO = MTP61,
            MTH610,
            RPU500,
            BFLX2,
            BFLx2 = BFLX2,
            BFLx2FD,
            BFLx2LD,
            BFLT,
            BFLT2 = BFLT,
            BFLTX2 = BFLT,
            BFLR,
            BFLR2 = BFLR,
            BFLRX2 = BFLR,
            PFL,
            PFLX,
            PFLx = PFLX,
            PFLT,
            PFLR,
            MPR30IEM,
            MPR30ENG,
            MPR30Eng = MPR30ENG,
            MPR50IEM,
            MPR50Iem = MPR50IEM,
            MPR50IFB,
            MPR50Ifb = MPR50IFB,
            MPR51ENG,
            MPR51Eng = MPR51ENG,
            MPR52ENG,
            MPR52Eng = MPR52ENG,
            WMPR52,
            MPR60IEM,
            MPR60Iem = MPR60IEM,
            MPR60_IEM = MPR60IEM,
            Mpr60Protocol,
            RM300,
            MTP30,
            MTP30HF,
            MTP30S,
            MTP30SHF,
            MTP40S,
            MTP40 = MTP40S,
            MTP41S,
            MTP41 = MTP41S,
            MTP51,
            MTB40S,
            MTH400,
            MTH410,
            FAN33,
            FRKv4,
            FRKv5,
            FRKv6,
            BBOX3,
            BBOX,
            BodyPackFilter,
            ReceiverFilter,
            AntennaDistributionFilter,
            MRT3000R,
            MRT3100R,
            MRT240,
        }

        public enum Endianness
        {
            Little,
            Big,
            LittleEndian = Little,
            BigEndian = Big,
            BIG_ENDIAN = Big,
            BIG = Big,
        }

        public enum BrowsingMode
        {
            Full,
            FullDelayed,
            CompleteReadOnly,
            Identify,
            FwUpgrade,
            ChMemAccess,
            StatusRead,
            Normal,
            Self,
            Network,
            Wireless,
            ChannelIdentity,
            BRIDGE,
            Basic,
            Cache,
            GetIdentity,
            Update,
            Upgrade,
            ALL,
            All,
            Activate,
            BACKUP_RESTORE,
            BASIC_DATA,
            CHANGE_PASSWORD,
            Connect,
            Ctrl,
            DEFAULT,
            Default,
            DeviceReady,
            Direct,
            Discovery,
            Download,
            ERROR,
            Easy,
            FAST,
            FULL,
            FWUpGrading,
            Fast,
            FinishMinimalBrowse,
            FullConfiguration,
            FunctionOnly,
            GetPeripheralData,
            Grfx,
            HasChanged,
            IdentifyLive,
            IdentifyOnly,
            Internal,
            LIGHT,
            LabelOnlyRead,
            Level0,
            Level1,
            Main,
            MinIdentify,
            New,
            NormalOperation,
            ON_LINE,
            OPEN,
            OnlyGroup,
            OpenSession,
            PARTIAL_LOCKED,
            ParModifiedLoading,
            Product,
            ProductCmd,
            Rescan,
            SETUP,
            SPECTRUM_WITH_ANTENNA,
            Start,
            StartCp,
            StartLmDefaultRx,
            StreamingNotify,
            StreamingNotifyWithError,
            SwitchOpening,
            Sync,
            TECHNICAL_INFO,
            TxOnly,
            UPGRADE,
            UnlockSlave,
            UserNameRead1,
            ValidateTracking,
            Verification,
            WITH_ANTENNA,
        }

        public enum MemType
        {
            Flash,
        }

        public enum MemID
        {
        }

        public enum Family
        {
            MRK,
            NetV2,
            NET,
            MPR,
            MPR30,
            MTKT,
            MTP_RV,
            MTP30,
            LBC61,
            NORBERIO_RACK,
            Intelligent,
            Diversity,
            MATF,
            WSPRPLUS_TX,
            SENNHEISER_IEM,
            NMT73,
            TransmitterSPL,
            BRIO,
            BF,
            BBOX,
            PlusTx,
            FiberSender,
            Disc,
            RPU,
        }

        /// <summary>
        /// First payload byte of an optical connector reply; same order as the OPT_CON sub
        /// commands of the protocol (read factory, user, selection).
        /// </summary>
        public enum OpticalConnDescrSubCommand
        {
            FACTORY = 0,
            USER = 1,
            SET_SELECTION = 2,
        }

        /// <summary>
        /// First payload byte of an event memory reply; the read (EV_MEM_READ) reports the alarm.
        /// </summary>
        public enum EvMemGetAlarmSubCmd
        {
            REPORT_ALARM = 0,
        }

        /// <summary>
        /// Processors that hold a channel memory. Each entry is a channel memory manager; a
        /// Processor added here must implement IChMemMgr, or the cast throws.
        /// </summary>
        public class ChMemProcList : List<IChMemMgr>
        {
            public void Add(Processor processor)
            {
                Add((IChMemMgr)processor);
            }
        }

        /// <summary>
        /// Product names that network modules report (e.g. "MCR54-D") and discovery maps to a
        /// model, where they differ from the model's own name. A model maps back to its first name.
        /// </summary>
        private static readonly Dictionary<string, Device> _productNames = new Dictionary<string, Device>()
        {
            { "MCR54-D", Device.MCR54_Dual },
            { "PFL-x", Device.PFLX },
            { "PFL-T", Device.PFLT },
            { "PFL-R", Device.PFLR },
            { "BFLx2", Device.BFLX2 },
            { "BFLT2", Device.BFLT },
            { "BFLR2", Device.BFLR },
            { "MTK952A", Device.MTK952A },
            { "SPL2216", Device.SPL2216 },
            { "SPLxx", Device.SPL2216 },
        };

        /// <summary>
        /// Names of the models, where the enum name is not the one: models that carry several enum
        /// names (named as their part names them), then the product names above.
        /// </summary>
        private static readonly Dictionary<Device, string> _modelNames = new Dictionary<Device, string>()
        {
            { Device.Unknown, "Unknown" },
            { Device.MTK952, "MTK952" },
            { Device.MPR30Eng, "MPR30Eng" },
            { Device.MPR50Iem, "MPR50Iem" },
            { Device.MPR50Ifb, "MPR50Ifb" },
            { Device.MPR51Eng, "MPR51Eng" },
            { Device.MPR52Eng, "MPR52Eng" },
            { Device.MPR60Iem, "MPR60Iem" },
            { Device.MTP40S, "MTP40S" },
            { Device.MTP41S, "MTP41S" },
            { Device.MTP61, "MTP61" },
        };

        /// <summary>
        /// Names of the noise reduction codes that the parts name (data list compander table).
        /// </summary>
        private static readonly Dictionary<NR, string> _nrNames = new Dictionary<NR, string>()
        {
            { NR.D_DSP_ENS_IFB, "ENS-IFB" },
            { NR.D_DSP_ENS, "ENS" },
            { NR.D_DSP_JNS, "JNS" },
            { NR.D_DSP_JNR, "JNR" },
            { NR.D_DSP_JNC, "JNC" },
            { NR.D_DSP_ENR, "ENR" },
            { NR.D_DSP_ENR_C, "ENC" },
            { NR.D_DSP_AFDMA, "3-IFB" },
        };

        static WDevice()
        {
            foreach (var pair in _productNames)
            {
                if (!_modelNames.ContainsKey(pair.Value))
                    _modelNames.Add(pair.Value, pair.Key);
            }
        }

        protected Processor _mainProc;
        protected Device _deviceModel = Device.Unknown;
        protected Family _family;
        private bool _disconnectOnClose;

        public event EventHandler BrowseCompleted;

        public Processor MainProcessor { get => _mainProc; }

        public Device DeviceModel
        {
            get { return _deviceModel; }
            set { Set(ref _deviceModel, value); }
        }

        public Family DeviceFamily { get => _family; }

        /// <summary>
        /// Identity read by the main processor; null while there is no processor.
        /// </summary>
        public Serial Serial { get => _mainProc?.DeviceData?.Serial; }
        public ID DeviceID { get => _mainProc?.DeviceData?.ID; }
        public Version ProductVer { get => _mainProc?.MainVersion; }
        public virtual Version BootloaderVer { get => _mainProc?.BootloderVersion; }

        public virtual bool FwCanBeUpdated { get => true; }
        /// <summary>
        /// Reason given by FwCanBeUpdated when it returns false.
        /// </summary>
        public string FwCantUpdateMessage { get; protected set; } = "";

        public ChMemProcList ListChMemProc { get; } = new ChMemProcList();

        /// <summary>
        /// True while a communication session (Open) is active on the main processor.
        /// </summary>
        public bool IsOpened { get => _mainProc != null && _mainProc.IsCommunicationOpened; }

        /// <summary>
        /// Connections override this; a net slave has no port of its own and reports its master's.
        /// </summary>
        public virtual bool IsPortOpened
        {
            get { return (this as INetSlave)?.NetParent?.IsPortOpened ?? false; }
        }

        /// <summary>
        /// Connection data of the device's connection (see GetIConnection); null if it has none.
        /// </summary>
        public ConnectionData ConnectionData { get => GetIConnection(this)?.ConnectionData; }

        /// <summary>
        /// Set while settings written to the device wait for the flash write acknowledge.
        /// </summary>
        public bool IsSettingWriteRunning { get; set; }

        /// <summary>
        /// Set on a device that stands for one controlled through a remote (master) manager.
        /// </summary>
        public bool IsRemoteDeviceProxy { get; set; }
        public bool IsConnectedThroughSlaveManager { get; protected set; }

        /// <summary>
        /// Model and serial, as "MRK980[1234567890]".
        /// </summary>
        public string UniqueId { get => $"{GetCommercialName(DeviceModel)}[{Serial?.Value}]"; }

        public string LogId { get; private set; }

        /// <summary>
        /// Takes the device identity at the time of the call as the id written into logs.
        /// </summary>
        public void AssignLogId()
        {
            LogId = UniqueId;
        }

        /// <summary>
        /// Must be called by derived classes once _mainProc is created.
        /// </summary>
        protected void InitMainProcessor()
        {
            _mainProc.Closed += OnMainProcClosed;
        }

        private void OnMainProcClosed(object sender, EventArgs e)
        {
            if (_disconnectOnClose)
            {
                _disconnectOnClose = false;
                (this as IDeviceConnection)?.Disconnect();
            }
        }

        protected void OnBrowseCompleted()
        {
            BrowseCompleted?.Invoke(this, EventArgs.Empty);
        }

        public void Browse(BrowsingMode mode, string psw)
        {
            _mainProc.Browse(mode, psw);
        }

        /// <summary>
        /// Sends Close to the device; when the device confirms, the connection is dropped too
        /// (Disconnect then finds the session closed).
        /// </summary>
        public void CloseCommunication()
        {
            _disconnectOnClose = true;
            _mainProc.SendCmd_Close();
        }

        /// <summary>
        /// Writes the settings file: a "Device" root that the derived class fills.
        /// </summary>
        protected void SaveSettings(string fname)
        {
            XElement root = new XElement("Device");
            SaveSpecializedSettings(root);
            new XDocument(root).Save(fname);
        }

        protected void LoadSettings(string fname)
        {
            LoadSpecializedSettings(XDocument.Load(fname).Root);
        }

        protected virtual void SaveSpecializedSettings(XElement root)
        {
        }

        protected virtual void LoadSpecializedSettings(XElement root)
        {
        }

        public override string ToString()
        {
            return UniqueId;
        }

        #region Static helpers
        public static bool NeedArrayReverse(Endianness endianness)
        {
            if (BitConverter.IsLittleEndian)
                return endianness == Endianness.Big;
            return endianness == Endianness.Little;
        }

        /// <summary>
        /// The device's own connection, or for a rack member the rack's; null if it has none.
        /// </summary>
        public static IDeviceConnection GetIConnection(WDevice device)
        {
            return (device as IDeviceConnection) ?? (device as IRackDevice)?.Rack;
        }

        /// <summary>
        /// Model name as devices and discovery name it; GetDeviceModelFromName turns it back
        /// into the model.
        /// </summary>
        public static string GetDeviceModelName(Device model)
        {
            return _modelNames.TryGetValue(model, out string name) ? name : model.ToString();
        }

        /// <summary>
        /// The code holds no commercial names apart from the model names, so this is the model
        /// name.
        /// </summary>
        public static string GetCommercialName(Device model)
        {
            return GetDeviceModelName(model);
        }

        /// <summary>
        /// Unknown for a null, empty or not known name.
        /// </summary>
        public static Device GetDeviceModelFromName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return Device.Unknown;
            name = name.Trim();
            if (_productNames.TryGetValue(name, out Device model))
                return model;
            if (Enum.TryParse(name, false, out model) && Enum.IsDefined(typeof(Device), name))
                return model;
            return Device.Unknown;
        }

        /// <summary>
        /// Model that an ID read from the device names.
        /// </summary>
        public static Device SetDeviceModel(ID id)
        {
            return GetDeviceModelFromName(id?.Model);
        }

        /// <summary>
        /// Throws ArgumentException for a code that is no NR value.
        /// </summary>
        public static string GetNrName(NR nr)
        {
            if (_nrNames.TryGetValue(nr, out string name))
                return name;
            if (!Enum.IsDefined(typeof(NR), nr))
                throw new ArgumentException($"Unknown noise reduction code {(int)nr}.");
            return nr.ToString();
        }
        #endregion
    }
}
