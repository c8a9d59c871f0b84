/*
 * Connects to one main processor and moves its settings between the device and XML. Settings are
 * read from the processor's numbered parameter lists and written back to the device with
 * SendCmd_DataListWriteData. A single preset travels as a Dictionary<int, object> keyed 1024 to
 * 1051, filled from a preset file, from an in-memory copy, or from the live device state. Copy and
 * paste share one MemoryStream and the CanPastePreset flag, so CopyPresetInMemory has to succeed
 * before PastePresetFromMemory returns anything but null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

using Newtonsoft.Json;

using Brarolio.Core;
using Brarolio.Core.Communication;
using Brarolio.Core.Data;
using Brarolio.Core.DataList;
using Brarolio.Core.Log;

using Norberio.Common;
using SeldeVo.Extensions;

using SeldeVo.MTP61;

namespace SeldeVo.MTP60
{
    using Log = Norberio.Common.Log;

    /// <summary>
    /// Device wrapper built around a single Proc created in the constructor; all settings and
    /// preset code below reach the device through MainProcessor or _mainProc cast to Proc.
    /// </summary>
    public class MTP60 : ConnectionDevice, IServiceDevice
    {
        /// <summary>
        /// Starts as an empty list; the setter is private, so the contents change only through list
        /// operations on the instance.
        /// </summary>
        public List<ServiceTest> AvailableTests { get; private set; } = new List<ServiceTest>();
        /// <summary>
        /// Settable only from inside this assembly.
        /// </summary>
        public bool IsServiceSupportedByTargetDevice { get; internal set; }

        /// <summary>
        /// Backing field for CanPastePreset, false until a preset has been copied into memory.
        /// </summary>
        bool _canPastePreset = false;
        /// <summary>
        /// Set only by CopyPresetInMemory: true after a copy succeeds and false when it fails, with
        /// the change routed through the base Set helper.
        /// </summary>
        public bool CanPastePreset
        {
            get { return _canPastePreset; }
            set { Set(ref _canPastePreset, value, nameof(CanPastePreset)); }
        }

        /// <summary>
        /// The single clipboard buffer for presets; each new copy truncates it, so it never holds
        /// more than one preset.
        /// </summary>
        MemoryStream _msCopyPastePreset = new MemoryStream();

        public MTP60()
        {
            // The processor is created, its BrowseCompleted handler is attached, and only then is
            // InitMainProcessor called, so the handler is already attached for any browse
            // completion after construction.
            _mainProc = new Proc(this);
            _mainProc.BrowseCompleted += OnProcessorBrowseCompleted;
            InitMainProcessor();
            // Registers the same processor in ListChMemProc, so that list and MainProcessor refer
            // to one object.
            ListChMemProc.Add(_mainProc);
            _family = WDevice.Family.NMT73;
        }

        public event EventHandler SettingsWriteCompleted;

        /// <summary>
        /// Has no try/catch, so any exception from SaveSettings reaches the caller, unlike
        /// LoadDeviceSettings.
        /// </summary>
        public void SaveDeviceSettings(string fname)
        {
            SaveSettings(fname);
        }

        public void LoadDeviceSettings(string fname)
        {
            // A failed load is logged and swallowed, so the caller gets no signal beyond the log
            // entry.
            try
            {
                LoadSettings(fname);
            }
            catch (Exception ex) { Log.TraceException(ex, "MTP60: failed to de-serialize preset."); return; }

        }
  
        const string LOCAL_SETTINGS_VER = "1.0";
        /// <summary>
        /// Reads user settings first and presets second. Each helper has its own catch, so a
        /// failure in one does not stop the other.
        /// </summary>
        protected override void LoadSpecializedSettings(XElement root)
        {
            LoadUserSettings(root);
            LoadPresets(root);
        }

        /// <summary>
        /// Each value read from the UserSettings node is sent to the device right away, one command
        /// per setting, in the order written below.
        /// </summary>
        private void LoadUserSettings(XElement root)
        {
            try
            {
                // A null root skips everything without logging.
                if (root != null)
                {
                    XElement eUser;
                    eUser = root.Element("UserSettings");
                    // When the node is missing, the exception thrown in the else branch is caught
                    // by this method's own catch. It is therefore only logged, and
                    // LoadSpecializedSettings still goes on to LoadPresets.
                    if (eUser != null)
                    {
                        // global settings
                        string s = "";
                        int i = 0;
                        bool b = false;
                        // The cast assumes MainProcessor is a Proc, as the constructor sets up. If
                        // it is not, dev is null and the first call throws into the catch below.
                        Proc dev = MainProcessor as Proc;
                        // Each variable is reset before every read, so whatever GetElementValue
                        // leaves untouched goes out as the default (empty, 0 or false) and never
                        // as the previous setting's value.
                        s = "";
                        eUser.GetElementValue("TransmitterName", ref s, true);
                        // The device is sent a double for every numeric setting, so integers are
                        // cast and booleans become 1 or 0.
                        dev.SendCmd_DataListWriteData(dev.Transmitter.Parameters[0], s);

                        i = 0;
                        eUser.GetElementValue("Group", ref i, true);
                        dev.SendCmd_DataListWriteData(dev.Transmitter.Parameters[1], (double)i);

                        i = 0;
                        eUser.GetElementValue("Channel", ref i, true);
                        dev.SendCmd_DataListWriteData(dev.Transmitter.Parameters[2], (double)i);

                        i = 0;
                        eUser.GetElementValue("PowerIndex", ref i, true);
                        dev.SendCmd_DataListWriteData(dev.Transmitter.Parameters[4], (double)i);

                        i = 0;
                        eUser.GetElementValue("Modulation", ref i, true);
                        dev.SendCmd_DataListWriteData(dev.Transmitter.Parameters[5], (double)i);

                        i = 0;
                        eUser.GetElementValue("LedStyle", ref i, true);
                        // The hex indices 0xC8 and 0xC9 are slots 200 and 201, the same ones
                        // SaveSettingsUser reads LedStyle and LedBrightness from.
                        dev.SendCmd_DataListWriteData(dev.Parameters[0xC8], (double)i);

                        i = 0;
                        eUser.GetElementValue("LedBrightness", ref i, true);
                        dev.SendCmd_DataListWriteData(dev.Parameters[0xC9], (double)i);

                        b = false;
                        eUser.GetElementValue("Limiter", ref b, true);
                        // A true Limiter flag is sent as 1.0 and false as 0.0, the same encoding
                        // used for PhaseInverted below.
                        dev.SendCmd_DataListWriteData(dev.Parameters[0x65], (double)(b ? 1 : 0));

                        i = 0;
                        eUser.GetElementValue("MicMode", ref i, true);
                        dev.SendCmd_DataListWriteData(dev.Parameters[0x66], (double)i);

                        i = 0;
                        eUser.GetElementValue("MicGain", ref i, true);
                        dev.SendCmd_DataListWriteData(dev.Parameters[0x67], (double)i);

                        i = 0;
                        eUser.GetElementValue("PttMode", ref i, true);
                        dev.SendCmd_DataListWriteData(dev.Parameters[0x69], (double)i);

                        b = false;
                        eUser.GetElementValue("PhaseInverted", ref b, true);
                        dev.SendCmd_DataListWriteData(dev.Parameters[0x6A], (double)(b ? 1 : 0));

                        i = 0;
                        eUser.GetElementValue("BatteryModel", ref i, true);
                        dev.SendCmd_DataListWriteData(dev.Parameters[202], (double)i);

                        i = 0;
                        eUser.GetElementValue("DpyDir", ref i, true);
                        dev.SendCmd_DataListWriteData(dev.Parameters[206], (double)i);

                        i = 0;
                        eUser.GetElementValue("DpyLowTimeout", ref i, true);
                        dev.SendCmd_DataListWriteData(dev.Parameters[204], (double)i);

                        i = 0;
                        eUser.GetElementValue("DpyOffTimeout", ref i, true);
                        dev.SendCmd_DataListWriteData(dev.Parameters[205], (double)i);

                        i = 0;
                        eUser.GetElementValue("DpyLockTimeout", ref i, true);
                        dev.SendCmd_DataListWriteData(dev.Parameters[218], (double)i);

                        i = 0;
                        eUser.GetElementValue("BatteryShowMode", ref i, true);
                        dev.SendCmd_DataListWriteData(dev.Parameters[223], (double)i);

                        i = 0;
                        eUser.GetElementValue("LtcFps", ref i, true);
                        dev.SendCmd_DataListWriteData(dev.Parameters[230], (double)i);

                        i = 0;
                        eUser.GetElementValue("DateFormat", ref i, true);
                        dev.SendCmd_DataListWriteData(dev.Parameters[229], (double)i);

                        i = 0;
                        eUser.GetElementValue("RecBits", ref i, true);
                        dev.SendCmd_DataListWriteData(dev.Parameters[225], (double)i);

                        i = 0;
                        eUser.GetElementValue("RecNaming", ref i, true);
                        dev.SendCmd_DataListWriteData(dev.Parameters[219], (double)i);

                        i = 0;
                        eUser.GetElementValue("RecPropg", ref i, true);
                        dev.SendCmd_DataListWriteData(dev.Parameters[220], (double)i);

                        i = 0;
                        eUser.GetElementValue("RecScene", ref i, true);
                        dev.SendCmd_DataListWriteData(dev.Parameters[221], (double)i);

                        i = 0;
                        eUser.GetElementValue("RecShot", ref i, true);
                        dev.SendCmd_DataListWriteData(dev.Parameters[231], (double)i);

                        i = 0;
                        eUser.GetElementValue("RecTake", ref i, true);
                        dev.SendCmd_DataListWriteData(dev.Parameters[222], (double)i);

                        // The BlueTooth block is optional; when it is missing, no Bluetooth
                        // command is sent at all.
                        XElement eBt;
                        eBt = eUser.Element("BlueTooth");
                        if (eBt != null)
                        {
                            int v = 0;
                            b = false;
                            eBt.GetAttribute("IsAvailable", ref b);

                            // Powered and Mode are sent only when the IsAvailable attribute reads
                            // true, matching SaveSettingsUser, which writes these two children
                            // only in that case.
                            if (b)
                            {
                                v = 0;
                                eBt.GetElementValue("Powered", ref v, true);
                                dev.SendCmd_DataListWriteData(dev.Parameters[209], (double)v);

                                v = 0;
                                eBt.GetElementValue("Mode", ref v, true);
                                dev.SendCmd_DataListWriteData(dev.Parameters[226], (double)v);
                            }
                        }
                    }
                    else { throw new Exception("Configuration file does not contain 'UserSettings' node."); }
                }
            }
            catch (Exception ex) { Log.TraceException(ex, "MTP60: failed to deserialize preset."); return; }
        }

        /// <summary>
        /// Every exception, including the one from a null root, is swallowed here without logging.
        /// </summary>
        private void LoadPresets(XElement root)
        {
            try
            {
                XElement ePresets;
                // Each child of Presets is treated as one preset, whatever its element name.
                ePresets = root.Element("Presets");

                if (ePresets != null)
                {
                    foreach (var ePreset in ePresets.Elements())
                    {
                        // The same parser used for single preset files and pasted presets turns
                        // each child into a keyed dictionary.
                        var presetData = LoadPreset(ePreset);

                        // Key 1025 holds the 16-byte flags array built by LoadPreset; bit 0 of its
                        // first byte decides whether the ID attribute is read. For example, a
                        // Flags attribute starting with 01 sets that bit.
                        byte[] flags = presetData[1025] as byte[];
                        if (flags != null && (flags[0] & 1) != 0) //if loaded from file is a copy of the current state --> no need
                        {
                            int id = -1;
                            // The ID stays -1 if the attribute is absent.
                            ePreset.GetAttribute("ID", ref id);
                        }
                    }
                }
            }
            catch (Exception) { return; }
        }

        /// <summary>
        /// The three nodes are appended to root in this order: Configuration, UserSettings,
        /// Presets.
        /// </summary>
        protected override void SaveSpecializedSettings(XElement root)
        {
            SaveSettingsConfig(root);
            SaveSettingsUser(root);
            SaveSettingsPresets(root);
        }

        /// <summary>
        /// LoadSpecializedSettings reads only UserSettings and Presets, so nothing in this class
        /// reads this Configuration node back.
        /// </summary>
        private void SaveSettingsConfig(XElement root)
        {

            Proc dev = MainProcessor as Proc;
            XElement eCfg = new XElement("Configuration");
            root.Add(eCfg);

            XElement eChMem = new XElement("ChannelMemory");
            eCfg.Add(eChMem);
            // Records the group and channel counts reported by the processor's channel memory.
            eChMem.Add(new XAttribute("Groups", dev.ChMem.GroupsNum));
            eChMem.Add(new XAttribute("Channels", dev.ChMem.ChannelsNum));

            XElement eRng = new XElement("Ranges");
            eCfg.Add(eRng);
            // The PLL step goes on the outer Ranges element as an attribute; each range then
            // becomes a nested element.
            eRng.Add(new XAttribute("Step", dev.Config.PllStep));
            foreach (var r in dev.Config.Ranges)
            {
                // Nested range elements reuse the name Ranges, so a reader must tell them apart
                // from the outer element by nesting level.
                XElement e = new XElement("Ranges");
                e.Add(new XAttribute("Min", r.Min));
                e.Add(new XAttribute("Max", r.Max));
                eRng.Add(e);
            }
        }

        /// <summary>
        /// Writes the live device values under the same element names LoadUserSettings reads, so a
        /// saved file can be sent back to the device.
        /// </summary>
        private void SaveSettingsUser(XElement root)
        {

            Proc dev = MainProcessor as Proc;
            XElement eCfg = new XElement("UserSettings");
            // The node is attached before it is filled, so an exception partway through leaves a
            // partial UserSettings node in the output. The catch only logs it.
            root.Add(eCfg);

            try
            {
                eCfg.Add(new XElement("TransmitterName", dev.Transmitter.Parameters[0].GetStringValue())); 
                eCfg.Add(new XElement("Group", dev.Transmitter.Parameters[1].GetInt())); 
                eCfg.Add(new XElement("Channel", dev.Transmitter.Parameters[2].GetInt()));
                eCfg.Add(new XElement("PowerIndex", dev.Transmitter.Parameters[4].GetInt()));
                eCfg.Add(new XElement("Modulation", dev.Transmitter.Parameters[5].GetInt()));
                eCfg.Add(new XElement("BatteryData", dev.Transmitter.Parameters[109].GetInt()));
                eCfg.Add(new XElement("LedStyle", dev.Parameters[200].GetInt()));

                eCfg.Add(new XElement("LedBrightness", dev.Parameters[201].GetInt()));
                eCfg.Add(new XElement("Limiter", dev.Transmitter.Parameters[101].GetBoolean())); 
                eCfg.Add(new XElement("MicMode", dev.Parameters[102].GetInt()));
                eCfg.Add(new XElement("MicGain", dev.Parameters[103].GetInt()));
                eCfg.Add(new XElement("ToneMode", dev.Parameters[104].GetInt()));
                eCfg.Add(new XElement("PttMode", dev.Parameters[105].GetInt()));
                eCfg.Add(new XElement("PhaseInverted", dev.Transmitter.Parameters[106].GetBoolean())); 

                eCfg.Add(new XElement("BatteryModel", dev.Parameters[202].GetInt()));

                eCfg.Add(new XElement("DpyDir", dev.Parameters[206].GetInt()));

                eCfg.Add(new XElement("DpyLowTimeout", dev.Parameters[204].GetInt()));
                eCfg.Add(new XElement("DpyOffTimeout", dev.Parameters[205].GetInt()));
                eCfg.Add(new XElement("DpyLockTimeout", dev.Parameters[218].GetInt()));
                eCfg.Add(new XElement("BatteryShowMode", dev.Parameters[223].GetInt()));

                eCfg.Add(new XElement("LtcFps", dev.Parameters[230].GetInt()));
                eCfg.Add(new XElement("DateFormat", dev.Parameters[229].GetInt()));
                eCfg.Add(new XElement("RecBits", dev.Parameters[225].GetInt()));
                eCfg.Add(new XElement("RecNaming", dev.Parameters[219].GetInt()));
                eCfg.Add(new XElement("RecPropg", dev.Parameters[220].GetInt()));
                eCfg.Add(new XElement("RecScene", dev.Parameters[221].GetInt()));
                eCfg.Add(new XElement("RecShot", dev.Parameters[231].GetInt()));
                eCfg.Add(new XElement("RecTake", dev.Parameters[222].GetInt()));

                // The IsAvailable attribute is always written. The Powered and Mode children
                // follow only when parameter 210 reports true.
                XElement eBt = new XElement("BlueTooth");
                var hasBt = dev.Parameters[210].GetBoolean();
                eBt.Add(new XAttribute("IsAvailable", hasBt));
                if (hasBt)
                {
                    eBt.Add(new XElement("Powered", dev.Parameters[209].GetInt()));
                    eBt.Add(new XElement("Mode", dev.Parameters[226].GetInt()));
                }
                eCfg.Add(eBt);
            }
            catch (Exception ex) { Log.TraceException(ex, ""); }

        }

        private void SaveSettingsPresets(XElement root)
        {
            XElement ePresets = new XElement("Presets");
            root.Add(ePresets);
        }

        /// <summary>
        /// Turns one preset into a Preset element. An invalid preset yields null, and callers then
        /// leave the element out.
        /// </summary>
        private XElement SavePreset(Preset preset)
        {
            if (preset.IsValid)
            {
                XElement ePreset = new XElement("Preset");
                ePreset.Add(new XAttribute("Version", "1"));
                ePreset.Add(new XAttribute("ID", preset.Index));
                ePreset.Add(new XAttribute("Name", preset.Name.Value));
                ePreset.Add(new XAttribute("Type", (int)preset.Type));
                // Each flag byte becomes two uppercase hex digits, so bytes 0x01 and 0xA0 give
                // "01A0". The 16 bytes LoadPreset expects give a 32-character string.
                string sFlags = "";
                foreach (var f in preset.Flags)
                    sFlags += String.Format("{0:X02}", f);
                ePreset.Add(new XAttribute("Flags", sFlags));
                // The parameter indices used here are the same keys LoadPreset puts in its
                // dictionary, so a save and load round trip keeps each value under its index.
                ePreset.Add(new XElement("TransmitterName", preset.Parameters[1026].GetStringValue())); 
                ePreset.Add(new XElement("Group", preset.Parameters[1027].GetInt())); 
                ePreset.Add(new XElement("Channel", preset.Parameters[1028].GetInt()));
                ePreset.Add(new XElement("PowerIndex", preset.Parameters[1029].GetInt()));
                ePreset.Add(new XElement("Modulation", preset.Parameters[1030].GetInt()));
                ePreset.Add(new XElement("LedStyle", preset.Parameters[1032].GetInt()));

                ePreset.Add(new XElement("LedBrightness", preset.Parameters[1033].GetInt()));
                ePreset.Add(new XElement("Limiter", preset.Parameters[1035].GetBoolean())); 
                ePreset.Add(new XElement("MicMode", preset.Parameters[1036].GetInt()));
                ePreset.Add(new XElement("MicGain", preset.Parameters[1037].GetInt()));
                ePreset.Add(new XElement("PttMode", preset.Parameters[1039].GetInt()));
                ePreset.Add(new XElement("PhaseInverted", preset.Parameters[1040].GetBoolean())); 

                ePreset.Add(new XElement("BatteryModel", preset.Parameters[1043].GetInt()));

                ePreset.Add(new XElement("DpyDir", preset.Parameters[1045].GetInt()));

                ePreset.Add(new XElement("DpyLowTimeout", preset.Parameters[1046].GetInt()));
                ePreset.Add(new XElement("DpyOffTimeout", preset.Parameters[1047].GetInt()));
                ePreset.Add(new XElement("DpyLockTimeout", preset.Parameters[1048].GetInt()));
                ePreset.Add(new XElement("BatteryShowMode", preset.Parameters[1049].GetInt()));

                ePreset.Add(new XElement("TcSource", preset.Parameters[1051].GetInt()));

                return ePreset;
            }
            return null;
        }

        /// <summary>
        /// No catch here, so failures while serialising or writing the file reach the caller.
        /// </summary>
        public void SavePreset(string fname, Preset preset)
        {
            var doc = SavePresetXml(preset);
            doc.Save(fname);
        }

        /// <summary>
        /// Builds a complete single-preset document: two comments, then DevicePreset holding an ID
        /// element and at most one Preset.
        /// </summary>
        private XDocument SavePresetXml(Preset preset)
        {
            XDocument doc = new XDocument();
            // The entry assembly's name and version are written into a comment, so they take no
            // part in loading.
            doc.Add(new XComment("Norberio device preset file"));
            doc.Add(new XComment(String.Format("This file is generated by {0} {1}", 
                Assembly.GetEntryAssembly().GetName().Name, Assembly.GetEntryAssembly().GetName().Version)));

            XElement eDevPreset = new XElement("DevicePreset");
            eDevPreset.Add(new XAttribute("Version", "1"));
            doc.Add(eDevPreset);

            // Identifies the source device by model, hardware revision and class, and serial
            // number; LoadPresetXml does not read these back.
            XElement eDevId = new XElement("ID");
            eDevId.Add(new XAttribute("Model", _deviceModel));
            eDevId.Add(new XAttribute("HwRev", (this._mainProc as Proc).DeviceData.ID.HWRev));
            eDevId.Add(new XAttribute("HwClass", (this._mainProc as Proc).DeviceData.ID.HWClass));
            eDevId.Add(new XAttribute("Serial", this.Serial.Value));
            eDevPreset.Add(eDevId);

            // With an invalid preset the document still saves, but it has no Preset child, so
            // loading it later returns null.
            var ePreset = this.SavePreset(preset);
            if (ePreset != null)
                eDevPreset.Add(ePreset);

            return doc;
        }

        /// <summary>
        /// XDocument.Load errors, such as a missing file or malformed XML, reach the caller.
        /// Structural problems are handled by LoadPresetXml, which returns null.
        /// </summary>
        public Dictionary<int, object> LoadPreset(string fileName)
        {
            var doc = XDocument.Load(fileName);
            return LoadPresetXml(doc);
        }

        /// <summary>
        /// Serialises the preset into the shared stream instead of a file, using the same document
        /// format as SavePreset.
        /// </summary>
        public void CopyPresetInMemory(Preset preset)
        {
            try
            {
                // Truncating to zero also moves Position back to 0, so the new document replaces
                // the old one and does not append to it.
                _msCopyPastePreset.SetLength(0);
                SavePresetXml(preset).Save(_msCopyPastePreset);

                // After Save, the stream position sits past the written bytes, and
                // PastePresetFromMemory relies on that.
                CanPastePreset = true;
            }
            catch (Exception ex)
            {
                // A failed copy disables paste even if an earlier copy is still in the buffer.
                this.CanPastePreset = false;
                Log.TraceException(ex, "MTP60: failed to serialize preset."); return;
            }
        }

        /// <summary>
        /// Returns the preset dictionary from the last successful copy, or null when nothing was
        /// copied or parsing fails.
        /// </summary>
        public Dictionary<int, object> PastePresetFromMemory()
        {
            try
            {
                // A position above zero is taken as proof that a copy was written. A freshly
                // created or just-truncated stream sits at 0 and yields null.
                if (_msCopyPastePreset != null && _msCopyPastePreset.Position > 0)
                {
                    // The stream is rewound first because XDocument.Load reads from the current
                    // position; without this it would start at the end and find no document.
                    _msCopyPastePreset.Position = 0;
                    var doc = XDocument.Load(_msCopyPastePreset);
                    var preset = LoadPresetXml(doc);

                    return preset;
                }
            }
            catch (Exception ex) { Log.TraceException(ex, "MTP60: failed to deserialize preset."); return null; }
            return null;
        }

        /// <summary>
        /// Only the first Preset under DevicePreset is read. A missing DevicePreset gives null, and
        /// a missing Preset reaches LoadPreset as null, which also gives null.
        /// </summary>
        private Dictionary<int, object> LoadPresetXml(XDocument doc)
        {

            try
            {
                XElement eDevPreset = doc.Element("DevicePreset");
                if (eDevPreset != null)
                {
                    XElement ePreset = eDevPreset.Element("Preset");

                    return LoadPreset(ePreset);
                }
            }
            catch (Exception ex) { Log.TraceException(ex, "MTP60: failed to deserialize preset."); return null; }
            return null;
        }

        /// <summary>
        /// Builds the preset dictionary keyed by parameter index. A null element gives null and
        /// never throws.
        /// </summary>
        private Dictionary<int, object> LoadPreset(XElement root)
        {
            if (root != null)
            {
                // global settings
                string s = "";
                int i = 0;
                bool b = false;

                // Every key is added exactly once below, so Dictionary.Add never meets a duplicate
                // here.
                Dictionary<int, object> preset = new Dictionary<int, object>();

                // Key 1024 holds the preset name from the Name attribute, which stays empty if the
                // attribute is absent.
                root.GetAttribute("Name", ref s);
                preset.Add(1024, s);

                string sFlags = "";
                // Starts as 16 zero bytes, so a missing or malformed Flags attribute yields
                // all-zero flags and does not fail the whole preset.
                byte[] bFlags = new byte[16];
                try
                {
                    root.GetAttribute("Flags", ref sFlags);
                    // Only a string of exactly 32 characters is parsed (16 << 1, two hex digits
                    // per byte); any other length leaves every byte at zero.
                    if (!String.IsNullOrEmpty(sFlags) && sFlags.Length == (16 << 1))
                    {
                        // Byte f comes from characters 2f and 2f+1, so "01A0..." gives bFlags[0] =
                        // 0x01 and bFlags[1] = 0xA0. A bad digit stops the loop in the empty
                        // catch, and bytes parsed before it are kept.
                        for (int f = 0; f < 16; f++)
                            bFlags[f] = Byte.Parse(sFlags.Substring(f * 2, 2),  System.Globalization.NumberStyles.HexNumber);
                    }
                }
                catch (Exception)  {}

                // Stored as a byte array; LoadPresets reads it back from key 1025 by casting to
                // byte[].
                preset.Add(1025, bFlags);

                s = "";
                root.GetElementValue("TransmitterName", ref s, true);
                preset.Add(1026, s);

                i = 0;
                root.GetElementValue("Group", ref i, true);
                preset.Add(1027, i);

                i = 0;
                root.GetElementValue("Channel", ref i, true);
                preset.Add(1028, i);

                i = 0;
                root.GetElementValue("PowerIndex", ref i, true);
                preset.Add(1029, i);

                i = 0;
                root.GetElementValue("Modulation", ref i, true);
                preset.Add(1030, i);

                i = 0;
                root.GetElementValue("LedStyle", ref i, true);
                preset.Add(1032, i);

                i = 0;
                root.GetElementValue("LedBrightness", ref i, true);
                preset.Add(1033, i);

                i = 0;
                root.GetElementValue("Limiter", ref b, true);
                preset.Add(1035, b);

                i = 0;
                root.GetElementValue("MicMode", ref i, true);
                preset.Add(1036, i);

                i = 0;
                root.GetElementValue("MicGain", ref i, true);
                preset.Add(1037, i);

                i = 0;
                root.GetElementValue("PttMode", ref i, true);
                preset.Add(1039, i);

                i = 0;
                root.GetElementValue("PhaseInverted", ref b, true);
                preset.Add(1040, b);

                i = 0;
                root.GetElementValue("BatteryModel", ref i, true);
                preset.Add(1043, i);

                i = 0;
                root.GetElementValue("DpyDir", ref i, true);
                preset.Add(1045, i);

                i = 0;
                root.GetElementValue("DpyLowTimeout", ref i, true);
                preset.Add(1046, i);

                i = 0;
                root.GetElementValue("DpyOffTimeout", ref i, true);
                preset.Add(1047, i);

                i = 0;
                root.GetElementValue("DpyLockTimeout", ref i, true);
                preset.Add(1048, i);

                i = 0;
                root.GetElementValue("BatteryShowMode", ref i, true);
                preset.Add(1049, i);

                i = 0;
                root.GetElementValue("TcSource", ref i, true);
                preset.Add(1051, i);

                // The dictionary holds keys 1024 to 1030, 1032, 1033, 1035 to 1037, 1039, 1040,
                // 1043, 1045 to 1049 and 1051.
                return preset;
            }
            return null;
        }

        /// <summary>
        /// Takes a snapshot of the live device settings in the preset key scheme. It returns null
        /// after logging if any parameter read fails.
        /// </summary>
        public Dictionary<int, object> CopyStateToPresetData()
        {
            try
            {
                Dictionary<int, object> preset = new Dictionary<int, object>();
                Proc dev = MainProcessor as Proc;

                // Each key takes the device parameter that SaveSettingsUser writes under the
                // matching element name. This map has no 1024, 1025 or 1051 entries but adds 1031
                // and 1038, so it does not share exactly the key set LoadPreset produces.
                preset.Add(1026, dev.Transmitter.Parameters[0].GetStringValue()); 
                preset.Add(1027, dev.Transmitter.Parameters[1].GetInt()); 
                preset.Add(1028, dev.Transmitter.Parameters[2].GetInt());
                preset.Add(1029, dev.Transmitter.Parameters[4].GetInt());
                preset.Add(1030, dev.Transmitter.Parameters[5].GetInt());
                preset.Add(1031, dev.Transmitter.Parameters[109].GetInt());
                preset.Add(1032, dev.Parameters[200].GetInt());

                preset.Add(1033, dev.Parameters[201].GetInt());
                preset.Add(1035, dev.Transmitter.Parameters[101].GetBoolean()); 
                preset.Add(1036, dev.Parameters[102].GetInt());
                preset.Add(1037, dev.Parameters[103].GetInt());
                preset.Add(1038, dev.Parameters[104].GetInt());
                preset.Add(1039, dev.Parameters[105].GetInt());
                preset.Add(1040, dev.Transmitter.Parameters[106].GetBoolean()); 
                preset.Add(1043, dev.Parameters[202].GetInt());

                preset.Add(1045, dev.Parameters[206].GetInt());

                preset.Add(1046, dev.Parameters[204].GetInt());
                preset.Add(1047, dev.Parameters[205].GetInt());
                preset.Add(1048, dev.Parameters[218].GetInt());
                preset.Add(1049, dev.Parameters[223].GetInt());

                return preset;
            }
            catch (Exception ex) {
                // Any exception, including a MainProcessor that is not a Proc, ends up here, so
                // the caller sees only the null return.
                Log.TraceException(ex, "MTP60: failed to copy current device state to preset data.");
            }

            return null;
        }
    }
}
