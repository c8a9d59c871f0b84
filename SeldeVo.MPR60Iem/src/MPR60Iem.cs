/*
 * Wraps one device: the constructor builds a single Proc, registers it as main and channel-memory
 * processor, and sets the device family, and the class then persists that processor's state as
 * XML. Saving writes a Configuration section (channel memory size, PLL step, frequency ranges)
 * followed by a UserSettings DataList that each parameter fills itself. Loading reads only
 * UserSettings, maps each entry to a processor parameter by hex address, writes the writable ones
 * to the device, and retunes with a single group/channel command at the end. Response timeouts can
 * be overridden per event and restored through the connection manager.
 */
using Brarolio;
using System;
using System.Reactive.Subjects;
using System.Xml.Linq;
using Norberio.Common.Data;
using SeldeVo.MPR60Iem.Data;
using Serilog.Events;
using Log.Core;
using System.Collections.Generic;
using System.Xml.Linq;
using Norberio.Common;
using ReactiveUI;
using Norberio.Common.Data;
using SeldeVo.MPR60Iem.Data;
using Serilog.Events;
using Log.Core;
using System.Linq;

namespace SeldeVo.MPR60Iem
{
    public class MPR60Iem : ConnectionDevice, IDeviceConnection, IStoreSettingsOnShowDevice, ISettingsDevice
    {
        // Default constructor
        public MPR60Iem() : base()
        {
            // The processor receives this device as its parent, and its browse-completion event is
            // forwarded to the base class handler.
            _mainProc = new Proc(this);
            _mainProc.BrowseCompleted += base.OnProcessorBrowseCompleted;

            base.InitMainProcessor();
            // The same Proc instance serves as the main processor and as an entry in the base list
            // of channel-memory processors.
            base.ListChMemProc.Add(_mainProc);

            _family = Family.WSPRPLUS_TX;
        }

        /// <summary>
        /// Firmware updates are always reported as allowed for this device.
        /// </summary>
        public override bool FwCanBeUpdated => true;

        /// <summary>
        /// Store on show values form device 
        /// </summary>
        public void StoreOnShow(XElement root)
        {

        }

        /// <summary>
        /// Method invoked When add the Device
        /// </summary>
        public void ReloadSettingsFromStore(XElement root)
        {

        }

        /// <summary>
        /// Passes a per-event timeout to the connection manager; RestoreResponseTimeout below
        /// reverts every event to the default.
        /// </summary>
        internal void SetResponseTimeout(string eventHash, int value)
        {
            _devConnMgr.SetEventTimeout(eventHash, value);
        }

        internal void RestoreResponseTimeout()
        {
            _devConnMgr.RestoreDefaultTimeout();
        }

        public void SaveDeviceSettings(string fname)
        {
            base.SaveSettings(fname);
        }

        /// <summary>
        /// Any exception raised while the base class loads the file reaches the caller.
        /// </summary>
        public void LoadDeviceSettings(string fname)
        {
            try
            {
                base.LoadSettings(fname);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        protected override void SaveSpecializedSettings(XElement root)
        {
            SaveSettingsConfig(root);
            SaveSettingsUser(root);
        }

        protected override void LoadSpecializedSettings(XElement root)
        {
            // LoadUserSettings returns a dictionary from parameter to stored value, built by
            // address lookup, so unknown or malformed entries are already gone.
            Dictionary<IParameter, SettingsData> userSettings = LoadUserSettings(root);
            if (userSettings != null)
            {
                Proc proc = MainProcessor as Proc;

                // -1 marks "not found in the file"; a retune is sent only when both group and
                // channel were read.
                int group = -1;
                int channel = -1;
                foreach (KeyValuePair<IParameter, SettingsData> pair in userSettings)
                {
                    try
                    {
                        if (pair.Key != null)
                        {
                            // The parameter address is cast to ParameterId so that the
                            // tuning-related parameters can be handled apart from the rest.
                            ParameterId id = (ParameterId)pair.Key.Address;
                            switch (id)
                            {
                                // The tuned frequency is not written directly; tuning happens only
                                // through the group/channel command after the loop.
                                case ParameterId.RF_TUNED_FREQ:
                                    {
                                        break;
                                    }
                                case ParameterId.RF_GROUP:
                                    {
                                        // A non-numeric value makes int.Parse throw, which the
                                        // catch below logs before the loop moves on to the next
                                        // entry.
                                        group = int.Parse(pair.Value.Value);
                                        break;
                                    }
                                case ParameterId.RF_CHANNEL:
                                    {
                                        channel = int.Parse(pair.Value.Value);
                                        break;
                                    }
                                default:
                                    // Writable parameters are sent one at a time as write commands
                                    // through the processor's message sender, in the dictionary's
                                    // enumeration order.
                                    if (pair.Key.IsWritable) // Skip read-only parameters
                                    {
                                        ((proc.AppMsgSender as IParameterCommandSender) as IParameterCommandSender).SendCmd_WriteParameter<SettingsData>(pair.Key, pair.Value);
                                    }
                                    break;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A failed entry is logged with the device id and the parameter's
                        // qualified name, and the remaining entries are still processed.
                        LogWrapper.LogMessage(LogEventLevel.Error, LogDomains.ID.Devices, LogEvents.Devices.SETTINGS,
                            "{Device:l}: Failed to write settings parameter {Parameter:l}.", e, proc.Parent.UniqueId, pair.Key.QualifiedName);
                    }
                }
                // Example: if the file stored group 2 and channel 5, one SendCmd_WriteTuneCh(2, 5)
                // is sent; if only one of the two was present, no tune command is sent.
                if (group != -1 && channel != -1)
                {
                    proc.Receiver.SendCmd_WriteTuneCh(group, channel);
                }
            }
        }

        #region Settings

        public event EventHandler SettingsWriteCompleted;
   
        /// <summary>
        /// Writes Configuration with a ChannelMemory element holding the group and channel counts,
        /// and a Ranges element holding the PLL step plus one child per frequency interval.
        /// </summary>
        private void SaveSettingsConfig(XElement root)
        {
            Proc proc = MainProcessor as Proc;

            XElement configuration = new XElement("Configuration");
            root.Add(configuration);

            XElement chMem = new XElement("ChannelMemory");
            configuration.Add(chMem);
            chMem.Add(new XAttribute("Groups", proc.ChMem.GroupsNum));
            chMem.Add(new XAttribute("Channels", proc.ChMem.ChannelsNum));

            XElement ranges = new XElement("Ranges");
            configuration.Add(ranges);
            ranges.Add(new XAttribute("Step", proc.Config.PllStep));

            foreach (FreqRange interval in proc.Config.Ranges)
            {
                // Each interval child is also named "Ranges" and sits inside the outer Ranges
                // element, e.g. <Ranges Step="..."><Ranges Min="..." Max="..."/></Ranges>.
                XElement range = new XElement("Ranges");
                range.Add(new XAttribute("Min", interval.Min));
                range.Add(new XAttribute("Max", interval.Max));
                ranges.Add(range);
            }
            
        }

        /// <summary>
        /// Every non-null parameter appends its own entry to DataList; null entries are skipped by
        /// the null-conditional call.
        /// </summary>
        private void SaveSettingsUser(XElement root)
        {
            Proc proc = MainProcessor as Proc;

            XElement userSettings = new XElement("UserSettings");
            root.Add(userSettings);

            try
            {
                XElement dataList = new XElement("DataList");

                foreach (IParameter param in proc.Parameters.Values)
                {
                    param?.SaveToSettings(dataList);
                }
                // DataList is attached only after the loop finishes, so if a parameter throws,
                // UserSettings stays empty in root and the exception propagates to the caller.
                userSettings.Add(dataList);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Reads &lt;UserSettings&gt;&lt;DataList&gt;&lt;Parameter Address Value
        /// NumericValue/&gt;&lt;/DataList&gt;&lt;/UserSettings&gt;; if UserSettings or DataList is
        /// missing, an empty dictionary is returned.
        /// </summary>
        private Dictionary<IParameter, SettingsData> LoadUserSettings(XElement root)
        {
            Proc proc = MainProcessor as Proc;

            Dictionary<IParameter, SettingsData> settings = new Dictionary<IParameter, SettingsData>();

            XElement userSettings = root.Element("UserSettings");
            if (userSettings != null)
            {
                try
                {
                    XElement parameterList = userSettings.Element("DataList");
                    if (parameterList != null)
                    {
                        foreach (XElement element in parameterList.Elements("Parameter"))
                        {
                            try
                            {
                                uint address;
                                // A Parameter element without Address or Value throws here and is
                                // dropped by the inner catch, leaving the other elements
                                // unaffected.
                                string addrStr = element.Attribute("Address").Value;
                                // NumberStyles.HexNumber does not accept a "0x" prefix, so it is
                                // removed first; e.g. "0x1A" becomes "1A" and parses to 26.
                                if (addrStr.StartsWith("0x"))
                                {
                                    addrStr = addrStr.Substring(2);
                                }
                                if (uint.TryParse(addrStr, System.Globalization.NumberStyles.HexNumber,
                                        System.Globalization.CultureInfo.InvariantCulture, out address))
                                {
                                    // The first processor parameter whose address matches is
                                    // taken; addresses with no matching parameter are skipped
                                    // silently.
                                    IParameter param = proc.Parameters.FirstOrDefault(x => (x.Value != null && x.Value.Address == address)).Value;
                                    if (param != null)
                                    {
                                        SettingsData value;
                                        string valStr = element.Attribute("Value").Value;
                                        XAttribute numericElement = element.Attribute("NumericValue");
                                        // NumericValue is optional; when it is missing or not an
                                        // integer, the value is stored with -1 as its numeric
                                        // part.
                                        if (numericElement != null && int.TryParse(numericElement.Value, out int numVal))
                                        {
                                            value = new SettingsData(valStr, numVal);
                                        }
                                        else
                                        {
                                            value = new SettingsData(valStr, -1);
                                        }
                                        // If two elements resolve to the same parameter, Add
                                        // throws, the inner catch drops the second one, and the
                                        // first value is kept.
                                        settings.Add(param, value);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // ignore failed parameters
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
            }

            return settings;

        }
        #endregion Settings

        /// <summary>
        /// Holds the XML element and attribute names for device settings fields such as display,
        /// headphone, receiver and squelch options.
        /// </summary>
        internal class XmlTags
        {
            internal const string DPY_BR = "DpyBr";
            internal const string DPY_LOW_TIMEOUT = "DpyLowTimeout"; 
            internal const string DPY_OFF_TIMEOUT = "DpyOffTimeout";
            internal const string LED_MODE = "LedMode";
            internal const string PANEL_LOCKED = "PanelLocked";
            internal const string HP_VOL = "HpVol";
            internal const string HP_SIG_SEL = "HpSigSel";
            internal const string HP_RX_SEL = "HpRxSel";
            internal const string CAMERA_SIGNALLING_AUDIO = "CameraSignallingAudio";
            internal const string CAMERA_SIGNALLING_TX_BATT_LOW = "CameraSignallingTxBattLow"; 
            internal const string CAL_TONE_FREQ = "CalToneFreq";
            internal const string LOCAL_SCAN_MODE = "LocalScanMode";
            internal const string CAL_TONE_LEVEL = "CalToneLevel"; 
            internal const string SONY2_OUT_ATT = "Sony2OutAtt";
            internal const string SONY_OUT_ATT = "SonyOutAtt";
            internal const string BASE1_SEL = "Base1Sel";
            internal const string BASE2_SEL = "Base2Sel";
            internal const string TOP_SEL = "TopSel";
            internal const string RECEIVERS = "Receivers";
            internal const string RECEIVER = "Receiver";
            internal const string RX_NAME = "RxName";
            internal const string PWR_ON = "PwrOn";
            internal const string GROUP = "Group";
            internal const string CHANNEL = "Channel";
            internal const string SQ_INDEX = "SqIndex";
            internal const string TSQ_SEL = "TsqSel";
            internal const string NOISE_SQ = "NoiseSq";
            internal const string SQ_ON_DELAY = "SqOnDelay";
            internal const string TSQ_ON_DELAY = "TsqOnDelay";
            internal const string RX_BAND = "RxBand";
            internal const string COMPANDER = "Compander";
            internal const string TX_BATTERY_MONITOR = "TxBatteryMonitor";
            internal const string DIVERSITY_MODE = "DiversityMode";
            internal const string LINE_AN_GAIN = "LineAnGain";
            internal const string LINE_DIG_GAIN = "LineDigGain";
            internal const string SIG_PHASE = "SigPhase";
            internal const string RSSI_DETECTOR = "RssiDetector";
            internal const string ADV_TSQ = "AdvTsq";
            internal const string SQ_MODE = "SqMode";
            internal const string TOP_LEVEL = "TopLevel";
            internal const string PTT = "Ptt";
            internal const string PTT_BASE = "PttBase";
            internal const string PTT_TOP = "PttTop";
        }
    }
}
