/*
 * Saves and loads the XML configuration for the two-transmitter device behind this control.
 * CreateDeviceConfigElement writes a Device element with the model, either a Clone flag or the
 * serial, Format 1, hardware IDs and versions. It then adds the preset list and the two-channel
 * parameter tree from CreateChannelParams, as the SaveOption asks. ControlLoadingFile reads a
 * FileConfig document, lets FindDeviceInList pick the Device entry that best fits the connected
 * _Device, and reports the outcome on lblProgrPerc. When presets are present it shows cboption
 * with a context menu whose item raises OptionChanged through SetChoice_Click. Failures are logged
 * and turned into a null or false result.
 */
namespace Wpf_SelvaVio.MTK.ConfigFiles
{
    #region Using Directives
    
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml.Linq;
    using static SeldeVo.MTK952.RfTx.Equalizer;

    #endregion

    /// <summary>
    /// Control to be used to load or save config file
    /// </summary>
    public partial class ConfigFileCtrl : UserControl
    {
        /// <summary>
        /// Handler for the "Set this choice to all items" menu item built in ControlLoadingFile; it
        /// only forwards the click to OptionChanged subscribers, with no event data.
        /// </summary>
        private void SetChoice_Click(object sender, RoutedEventArgs e)
        {
            // With no subscriber the click is simply ignored, since invoking a null delegate would
            // throw.
            if (this.OptionChanged != null)
            {
                this.OptionChanged(this, EventArgs.Empty);
            }
        }

        
        /// <summary>
        /// Try to find device in config file.
        /// </summary>
        /// <param name="FormatNode">indicate section with all device using defined config file</param>
        /// <param name="TypeMatching">indicate if device match for parameters copy, cloning, or others</param>
        /// <param name="SerialFound">device serial found in the device node</param>
        /// <returns></returns>
        public XElement FindDeviceInList(XElement FormatNode, ref int TypeMatching, ref string SerialFound)
        {
            // The whole search runs inside one try. A Device entry without a Model attribute
            // (.Value on null), a non-numeric Format or a null FormatNode throws, so one bad entry
            // ends the whole search with null and a message on lblProgrPerc.
            try {
                IEnumerable<XElement> devices = FormatNode.Elements("Device");
                XElement DeviceSelected = null;
                // Reset first. TypeMatching ends at -1 when no entry has the connected model, 0
                // when the model matches but no entry qualifies, 2 for a Clone entry and 3 for an
                // exact serial match; this method sets no other value. SerialFound is written only
                // when an entry is selected.
                TypeMatching = -1;
                foreach (XElement device in devices)
                {
                    if (device != null)
                    {
                        // Only entries whose Model contains MTK952 or MTK982 are considered; the
                        // exact model comparison further down narrows this to the connected
                        // device's model.
                        if(device.Attribute("Model").Value.IndexOf("MTK952") >= 0 || device.Attribute("Model").Value.IndexOf("MTK982") >= 0)
                        {
                            // Format must parse to 1, the value CreateDeviceConfigElement writes;
                            // entries without a Format attribute are skipped.
                            if (device.Attribute("Format") != null && int.Parse(device.Attribute("Format").Value) == 1)
                            {
                                // Entries saved for cloning carry a Clone attribute instead of
                                // Serial, so serial stays empty for them and they can only qualify
                                // through the Clone branch.
                                string serial = "";

                                //Check if there is a serial but empty
                                if (device.Attribute("Serial") != null)
                                    serial = device.Attribute("Serial").Value;

                                //Check if model and serial are the same
                                if (device.Attribute("Model").Value == this._Device.DeviceID.Model)
                                {
                                    // Only raises -1 to 0, so a higher score reached on an earlier
                                    // entry is never lowered.
                                    if (TypeMatching < 0)
                                        TypeMatching = 0;//Returned Device of the same Model

                                    bool IsEditable = false;
                                    // Only the presence of the Clone attribute matters; its value
                                    // is not read.
                                    if (device.Attribute("Clone") != null)
                                        IsEditable = true;

                                    XElement clonedevice = device.Element("DeviceInfo");
                                    
                                    // An exact, non-empty serial match wins outright and stops the
                                    // loop. Example: entries [Clone, Serial=connected] give 2 on
                                    // the first and then 3 on the second; [Serial=connected,
                                    // Clone] stop at 3 on the first.
                                    if (serial.Length > 0 && serial == this._Device.Serial.Value)
                                    {
                                        TypeMatching = 3;//Returned Device of the same Model and Serial
                                        DeviceSelected = device;
                                        SerialFound = serial;
                                        
                                        break;
                                    }
                                    else if (IsEditable && TypeMatching <= 2)
                                    {
                                        // TypeMatching is at most 2 here, so each later Clone
                                        // entry of the same model replaces the earlier one: with
                                        // no serial match, the last Clone entry in the file is
                                        // returned.
                                        TypeMatching = 2;//Returned Device of the same model. The device connected is editable
                                        DeviceSelected = device;
                                        SerialFound = serial;
                                    }
                                }
                            }
                        }
                    }
                }


                if (DeviceSelected == null)
                    return null;
                return DeviceSelected;
            }
            catch (Exception ex)
            {
                // Errors are logged and shown on the progress label. The caller gets null, the
                // same as "nothing found", while TypeMatching keeps whatever value it had reached
                // before the throw.
                Log.WriteStringToLog(ex, "FindDeviceInList");
                lblProgrPerc.Content = ("Impossible to find device!");
                return null;
            }
        }
        
        /// <summary>
        /// Create params Element with all parameters for all channels
        /// </summary>
        /// <param name="Device">Device information can be obtained from this variable</param>
        /// <param name="Clone">Method used to indicate if you want to save information before cloning the device</param>
        /// <returns></returns>
        public static XElement CreateChannelParams(SeldeVo.MTK952.MTK952 Device, bool Clone)
        {
            // Any exception while reading the device, such as a failed cast, a null member or a
            // boxed value of another type, aborts the whole tree: it is logged, shown in a message
            // box, and null is returned.
            try {
                // MainProcessor must be an FSProc; here it is used only to ask whether external
                // attenuation is supported.
                SeldeVo.MTK952.FSProc FunSet = (SeldeVo.MTK952.FSProc)Device.MainProcessor;
                XElement Channels = new XElement("Channels");
                // Exactly two channels, 0 and 1, are written. Each index is cast to FSProc.TX to
                // fetch its transmitter and is stored as the Channel's Index attribute.
                for (uint i = 0; i < 2; i++)
                {
                    XElement Channel = new XElement("Channel");
                    Channel.Add(new XAttribute("Index", i.ToString()));

                    XElement Params = new XElement("Params");

                    XElement ChannelName = new XElement("NAME");
                    ChannelName.Add(new XAttribute("Value", Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).Name.Value));


                    // Group and Channel of the tuned channel are stored as separate attributes.
                    XElement Freq = new XElement("TUNEDCHANNEL");
                    Freq.Add(new XAttribute("Group", ((Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).TunedChannel.Group).ToString())));
                    Freq.Add(new XAttribute("Channel", ((Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).TunedChannel.Channel).ToString())));


                    XElement Presets = new XElement("PRESETS");
                    XElement PresetSelected = new XElement("PresetSelected");
                    // The preset Type is stored as its integer enum value. Default and User
                    // presets store LoadedPreset.Index as Value, while Mode and UserMode store the
                    // numeric SelectedMode; any other type leaves PRESETS empty.
                    switch (Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).LoadedPreset.Type)
                    {
                        case SeldeVo.MTK952.Preset.Type.Default:
                            PresetSelected.Add(new XAttribute("Type", ((int)SeldeVo.MTK952.Preset.Type.Default).ToString()));
                            PresetSelected.Add(new XAttribute("Value", (Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).LoadedPreset.Index).ToString()));
                            Presets.Add(PresetSelected);
                            break;
                        case SeldeVo.MTK952.Preset.Type.Mode:
                            PresetSelected.Add(new XAttribute("Type", ((int)SeldeVo.MTK952.Preset.Type.Mode).ToString()));
                            PresetSelected.Add(new XAttribute("Value", ((int)Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).SelectedMode).ToString()));
                            Presets.Add(PresetSelected);
                            break;
                        case SeldeVo.MTK952.Preset.Type.User:
                            PresetSelected.Add(new XAttribute("Type", ((int)SeldeVo.MTK952.Preset.Type.User).ToString()));
                            PresetSelected.Add(new XAttribute("Value", (Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).LoadedPreset.Index).ToString()));
                            Presets.Add(PresetSelected);
                            break;
                        case SeldeVo.MTK952.Preset.Type.UserMode:
                            PresetSelected.Add(new XAttribute("Type", ((int)SeldeVo.MTK952.Preset.Type.UserMode).ToString()));
                            PresetSelected.Add(new XAttribute("Value", ((int)Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).SelectedMode).ToString()));
                            Presets.Add(PresetSelected);
                            break;
                    }

                    Params.Add(ChannelName);
                    Params.Add(Freq);
                    Params.Add(Presets);




                    // CODE repeats SelectedMode. The OpModeData values that follow are written
                    // only when non-null, so a missing setting produces no element rather than an
                    // empty one.
                    XElement mode = new XElement("MODE");
                    XElement code = new XElement("CODE");
                    code.Add(new XAttribute("SelectedCode", ((int)(Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).SelectedMode)).ToString()));

                    mode.Add(code);

                    //*******    All parameters on table OMOD DATA     **********//
                    //******************************************//
                    if (Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).OpModeData.Compander.Value != null)
                    {
                        XElement Appl_Compander = new XElement("COMPANDER");
                        object Value = Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).OpModeData.Compander.Value;
                        System.Type Type = Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).OpModeData.Compander.DataType;
                        bool IsEditable = Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).OpModeData.Compander.IsEditable;
                        // (int)Value is an unboxing cast, so it succeeds only if the boxed value
                        // is exactly Int32; anything else throws InvalidCastException and the
                        // method returns null.
                        Appl_Compander.Add(new XAttribute("Value", ((Convert.ToString((int)Value, System.Globalization.CultureInfo.InvariantCulture))))); //Values are always Int32 in the MTK952
                        // Wr records IsEditable as 1 or 0; every OpModeData element below uses the
                        // same Value/Wr pair.
                        Appl_Compander.Add(new XAttribute("Wr", (IsEditable ? "1" : "0")));

                        mode.Add(Appl_Compander);
                    }

                    if (Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).OpModeData.HPF.Value != null)
                    {
                        XElement appl_HPF = new XElement("HP_FILTER");
                        object Value = Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).OpModeData.HPF.Value;
                        System.Type Type = Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).OpModeData.HPF.DataType;
                        bool IsEditable = Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).OpModeData.HPF.IsEditable;
                        // Invariant culture keeps the text independent of the machine's locale,
                        // for example a decimal point rather than a comma.
                        appl_HPF.Add(new XAttribute("Value", ((Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture)))));
                        appl_HPF.Add(new XAttribute("Wr", (IsEditable ? "1" : "0")));

                        mode.Add(appl_HPF);
                    }

                    if (Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).OpModeData.LPF.Value != null)
                    {
                        XElement appl_LPF = new XElement("LP_FILTER");
                        object Value = Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).OpModeData.LPF.Value;
                        System.Type Type = Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).OpModeData.LPF.DataType;
                        bool IsEditable = Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).OpModeData.LPF.IsEditable;
                        appl_LPF.Add(new XAttribute("Value", ((Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture)))));
                        appl_LPF.Add(new XAttribute("Wr", (IsEditable ? "1" : "0")));

                        mode.Add(appl_LPF);
                    }
                    if (Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).OpModeData.Preemphasis.Value != null)
                    {
                        XElement appl_PE = new XElement("PRE_EMPHASIS");
                        object Value = Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).OpModeData.Preemphasis.Value;
                        System.Type Type = Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).OpModeData.Preemphasis.DataType;
                        bool IsEditable = Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).OpModeData.Preemphasis.IsEditable;
                        appl_PE.Add(new XAttribute("Value", ((Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture)))));
                        appl_PE.Add(new XAttribute("Wr", (IsEditable ? "1" : "0")));

                        mode.Add(appl_PE);
                    }
                    if (Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).OpModeData.PeakDev.Value != null)
                    {
                        XElement appl_Dev = new XElement("PEAK_DEV");
                        object Value = Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).OpModeData.PeakDev.Value;
                        System.Type Type = Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).OpModeData.PeakDev.DataType;
                        bool IsEditable = Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).OpModeData.PeakDev.IsEditable;
                        appl_Dev.Add(new XAttribute("Value", ((Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture)))));
                        appl_Dev.Add(new XAttribute("Wr", (IsEditable ? "1" : "0")));

                        mode.Add(appl_Dev);
                    }
                    if (Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).OpModeData.Tsq.Value != null)
                    {
                        XElement appl_Tsq = new XElement("TSQ");
                        object Value = Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).OpModeData.Tsq.Value;
                        System.Type Type = Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).OpModeData.Tsq.DataType;
                        bool IsEditable = Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).OpModeData.Tsq.IsEditable;
                        appl_Tsq.Add(new XAttribute("Value", ((Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture)))));
                        appl_Tsq.Add(new XAttribute("Wr", (IsEditable ? "1" : "0")));

                        mode.Add(appl_Tsq);
                    }
                    if (Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).OpModeData.TsqDev.Value != null)
                    {
                        XElement Tsq_Dev = new XElement("TSQ_DEV");
                        object Value = Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).OpModeData.TsqDev.Value;
                        System.Type Type = Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).OpModeData.TsqDev.DataType;
                        bool IsEditable = Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).OpModeData.TsqDev.IsEditable;
                        Tsq_Dev.Add(new XAttribute("Value", ((Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture)))));
                        Tsq_Dev.Add(new XAttribute("Wr", (IsEditable ? "1" : "0")));

                        mode.Add(Tsq_Dev);
                    }
                    //******************************************//


                    Params.Add(mode);



                    // Audio params
                    XElement Audio = new XElement("AUDIO");
                    // These levels use ToString without a culture, so their text follows the
                    // current culture. Index 0 is written as Left and index 1 as Right, for both
                    // the analog and the digital arrays.
                    Audio.Add(new XAttribute("Modulation_Gain", (Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).Audio.ModulationGain.Value.ToString())));
                    Audio.Add(new XAttribute("Analog_Left_Level", (Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).Audio.Analog[0].Value.ToString())));
                    Audio.Add(new XAttribute("Analog_Right_Level", (Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).Audio.Analog[1].Value.ToString())));
                    Audio.Add(new XAttribute("Digital_Left_Level", (Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).Audio.Digital[0].Value.ToString())));
                    Audio.Add(new XAttribute("Digital_Right_Level", (Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).Audio.Digital[1].Value.ToString())));
                    // Mono and the audio source go through Convert.ToInt32, so they are stored as
                    // numbers rather than names.
                    Audio.Add(new XAttribute("Mono_Source", Convert.ToInt32(Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).Mono.Value).ToString()));

                    Audio.Add(new XAttribute("Input", Convert.ToInt32(Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).AudioSrc.Value).ToString()));

                    Params.Add(Audio);

                    XElement Equalizer = new XElement("EQUALIZER");
                    Equalizer.Add(new XAttribute("Bass_Gain", (Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).Eq.LowPass.Gain.ToString())));
                    Equalizer.Add(new XAttribute("Bass_Freq", (Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).Eq.LowPass.Freq.ToString())));
                    // BandPass is cast to EqShelvingCell to read Gain and Freq; if it is another
                    // type the cast throws and the whole result is null. Q is read directly from
                    // BandPass.
                    Equalizer.Add(new XAttribute("Mid_Gain", (((EqShelvingCell)Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).Eq.BandPass).Gain.ToString())));
                    Equalizer.Add(new XAttribute("Mid_Freq", (((EqShelvingCell)Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).Eq.BandPass).Freq.ToString())));
                    Equalizer.Add(new XAttribute("Mid_IDQ", Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).Eq.BandPass.Q.ToString()));
                    Equalizer.Add(new XAttribute("Treble_Gain", (Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).Eq.HighPass.Gain.ToString())));
                    Equalizer.Add(new XAttribute("Treble_Freq", (Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).Eq.HighPass.Freq.ToString())));
                    Params.Add(Equalizer);

                    // EXT_ANTENNA is written only when the processor reports external attenuation
                    // support, so files from other units lack it.
                    if (FunSet.IsExternalAttenutationSupported)
                    {

                        XElement ExtAtt = new XElement("EXT_ANTENNA");
                        ExtAtt.Add(new XAttribute("Meas_Enabled", Convert.ToInt32(Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).IsExtAntMeasEnabled).ToString()));
                        Params.Add(ExtAtt);
                    }

                    XElement Display = new XElement("DISPLAY");
                    Display.Add(new XAttribute("Contrast", Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).Display.Contrast.ToString()));
                    Display.Add(new XAttribute("Timeout", Device.GetTransmitter((SeldeVo.MTK952.FSProc.TX)i).Display.Timeout.ToString()));
                    Params.Add(Display);

                    // Params is attached only after all its children are built, then the Channel
                    // joins Channels; the result holds two Channel children.
                    Channel.Add(Params);
                    Channels.Add(Channel);
                }
                return Channels;
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "CreateChannelParams");
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }
        }

        /// <summary>
        /// Builds the Device element for one config file entry. With Clone true it writes a Clone
        /// attribute and no Serial, so FindDeviceInList can match the entry to any unit of the same
        /// model; otherwise the serial is saved and only that unit gets an exact match. SaveOption
        /// Preset adds just the preset list, Params just the channel parameters, and All adds both;
        /// any other value adds neither. On an exception it logs, shows a message box and returns
        /// null.
        /// </summary>
        public static XElement CreateDeviceConfigElement(SeldeVo.MTK952.MTK952 Device, bool Clone, SaveOption saveopt = SaveOption.All)
        {
            try {
                XElement DeviceConfig = new XElement("Device");
                DeviceConfig.Add(new XAttribute("Model", Device.DeviceID.Model));
                if (Clone == true)
                    DeviceConfig.Add(new XAttribute("Clone", Clone));
                else
                    DeviceConfig.Add(new XAttribute("Serial", Device.Serial.Value));
                // Format 1 is the value FindDeviceInList requires before it considers an entry.
                DeviceConfig.Add(new XAttribute("Format", "1"));

                XElement DeviceInfo = new XElement("DeviceInfo");
                // MainProcessor must be an FSProc here; its DeviceData supplies the bootloader
                // version.
                SeldeVo.MTK952.FSProc FunSet = (SeldeVo.MTK952.FSProc)Device.MainProcessor;
                XElement IDInfo = new XElement("ID");
                IDInfo.Add(new XAttribute("HWClass", Device.DeviceID.HWClass.ToString()));
                IDInfo.Add(new XAttribute("HWRev", Device.DeviceID.HWRev.ToString()));
                IDInfo.Add(new XAttribute("Option", Device.DeviceID.Option.ToString()));
                DeviceInfo.Add(IDInfo);



                XElement Proc0 = new XElement("Proc0");
                XElement Version = new XElement("Version");
                // The firmware version comes from the device, the bootloader version from the main
                // processor.
                Version.Add(new XAttribute("Fw", Device.ProductVer.ToString()));
                Version.Add(new XAttribute("Bl", FunSet.DeviceData.BLVer.ToString()));
                Proc0.Add(Version);
                DeviceInfo.Add(Proc0);


                DeviceConfig.Add(DeviceInfo);


                XElement Params = new XElement("Params");
                // SyncParams is always written empty inside Params.
                XElement SyncParams = new XElement("SyncParams");
                Params.Add(SyncParams);
                DeviceConfig.Add(Params);
                                
                
                if (saveopt == SaveOption.Preset || saveopt == SaveOption.All) {
                    // A null preset list is left out, so no empty child is added.
                    XElement PresetList = CreatePresetList(Device, Clone);
                    if (PresetList != null)
                        DeviceConfig.Add(PresetList);
                }

                if (saveopt == SaveOption.Params || saveopt == SaveOption.All) {
                    XElement ChannelParams = CreateChannelParams(Device, Clone);
                    // If CreateChannelParams returns null after its error box, Add ignores null
                    // content, so the entry is kept without channel parameters.
                    DeviceConfig.Add(ChannelParams);
                }
                return DeviceConfig;
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "CreateDeviceConfigElement");
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }
        }




        /// <summary>
        /// Checks a config file against the connected device and prepares the UI for loading it.
        /// Returns true when the root is FileConfig with Format 1 and FindDeviceInList selects an
        /// entry; a match of type 0 also gives false. Any read or parse error, including a missing
        /// file, ends in the catch with "File format not correct!" and false.
        /// </summary>
        public bool ControlLoadingFile(string FilePath)
        {
            try
            {
                // The warning button and the label are cleared first, so messages from a previous
                // load do not remain.
                btnAlarmWarning.Visibility = Visibility.Collapsed;
                lblProgrPerc.Content = "";
                
                XDocument doc;
                // The file is opened read-only with FileShare.Read: other readers may open it
                // meanwhile, but writers are refused until the using block disposes the reader.
                using (StreamReader reader = new StreamReader(new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.Read)))
                    doc = XDocument.Load(reader);

                XElement FileConfigNode = doc.Element("FileConfig");
                // A FileConfig root without a Format attribute throws on .Value and lands in the
                // catch, while a different root name takes the else branch; both report the same
                // message.
                if (FileConfigNode != null && FileConfigNode.Attribute("Format").Value == "1")
                {
                    int MatchingType = -1;
                    string SerialDevice = "";
                    XElement DeviceResult = FindDeviceInList(FileConfigNode, ref MatchingType, ref SerialDevice);

                    if (DeviceResult == null)
                    {
                        lblProgrPerc.Content = ("This file doesn't contain a device compatible with this device!");
                        return false;
                    }
                    // Type 0 returns false without changing the label; 1, 2 and 3 each set a
                    // message and continue. Clone entries written by CreateDeviceConfigElement
                    // have no Serial, so the clone message ends without a serial.
                    switch (MatchingType)
                    {
                        case 0: return false;//Possible working but the device must to connect
                        case 1: lblProgrPerc.Content = ("Possibility to copy parameters from Device: " + SerialDevice); break;//Copy parameters
                        case 2: lblProgrPerc.Content = ("Possibility to clone " + SerialDevice); break;//Clone
                        case 3: lblProgrPerc.Content = ("Device Found"); break;//Param valid
                    }

                    // The option box and the grid's context menu are reset before the presets
                    // check, so they reappear only when this file has presets.
                    cboption.Visibility = Visibility.Collapsed;
                    // PRESETS is looked up as a direct child of the matched Device element, and
                    // PRESET elements are then read inside it.
                    XElement DeviceInfo = DeviceResult.Element("PRESETS");

                    this.rootGrid.ContextMenu = null;
                    //Find Presets
                    if (DeviceInfo != null)
                    {
                        IEnumerable<XElement> presets = DeviceInfo.Elements("PRESET");


                        if (presets != null)
                        {
                            // With at least one PRESET the option box is shown and a new context
                            // menu is built; each load creates its own menu item with
                            // SetChoice_Click attached.
                            if(presets.Count() > 0)
                            {
                                this.cboption.Visibility = Visibility.Visible;//un hide the comboBox option
                                                                              //Create a context menu to set choice for all items
                                ContextMenu cm = new ContextMenu();
                                MenuItem mi1 = new MenuItem();

                                mi1.Header = ("Set this choice to all items");
                                cm.Items.Add(mi1);

                                this.ContextMenu = this.ContextMenu;
                                mi1.Click += SetChoice_Click;
                                this.rootGrid.ContextMenu = cm;

                            }
                        }
                    }


                    // True is returned whether or not presets were found.
                    return true;
                }
                else
                {
                    lblProgrPerc.Content = ("File format not correct!");
                    return false;
                }
            }
            catch (Exception ex) {
                Log.WriteStringToLog(ex, "ControlLoadingFile");
                lblProgrPerc.Content = ("File format not correct!");
                return false;
            }
        }
    }
}
