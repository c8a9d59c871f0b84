/*
 * Reads the preset definitions of an XML configuration and maps each attribute onto a
 * preset-memory parameter of the FSProc main processor of an MTK952 device, turning text into
 * byte, 16-bit, 32-bit, string or table-index values. One method serves two passes: a dry pass
 * that fills RetList and data.FileData.CmdReceived with per-processor lists, and a live pass that
 * talks to the processor. Results are shared through two fields of the control: _cmdPresetLoaded,
 * rebuilt on each call that finds PRESETS, and _cmdFailed, which this code only appends to. The
 * Load and Lock bits gathered from every section of a preset are sent together in one write near
 * the end of that preset.
 */
namespace Wpf_SelvaVio.MTK.ConfigFiles
{
    using Microsoft.Win32;
    using MRK920;
    using MRK9x0;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using SeldeVo.MTK952;
    using Mode = SeldeVo.MTK952.Mode;
    using Preset = SeldeVo.MTK952.Preset;
    using static SeldeVo.MTK952.RfTx.Equalizer;
    using SeldeVo.MTP60;
    using SeldeVo.MTP61;

    /// <summary>
    /// Logica di interazione per ConfigFileCtrl.xaml
    /// </summary>
    public partial class ConfigFileCtrl : UserControl
    {
        #region Methods

        // Private Methods

        private void PreparePresetsCmdList(System.Xml.Linq.XElement XRoot, bool SameDevice,
            ref Dictionary<object, List<CmdData>> RetList, bool Send, MTK952 Device, ActivityData data, List<int> MessageFilter)
        {
            // This walks every PRESET under PRESETS and has two modes. With Send false it only
            // adds one CmdData per device write it expects to RetList and records unloadable
            // settings in _cmdFailed. With Send true it issues the writes to the main processor.
            // Each preset is written in a fixed order: valid=false, name and parameters, load/lock
            // flags, flags, valid=true. A missing PRESETS element does nothing.
            System.Xml.Linq.XElement XPresets = XRoot.Element("PRESETS");

            // When PRESETS is absent the whole body is skipped. The main processor is not cast,
            // RetList and data.FileData stay as they were, nothing goes to _cmdFailed, and
            // _cmdPresetLoaded keeps whatever an earlier call left in it, because the Clear below
            // sits inside this block. An empty PRESETS element behaves differently, because the
            // steps before the loop still run.
            if (XPresets != null)
            {
                // This is a direct cast. A main processor that is not an FSProc throws
                // InvalidCastException out of this method before any preset is read.
                FSProc MWirelessProc = (FSProc)Device.MainProcessor;

                // Elements returns only the direct PRESET children, in document order, and is
                // evaluated lazily when the foreach below runs. Children of PRESETS with any other
                // name, and PRESET elements nested deeper, are never visited. When no PRESET
                // exists, the clear and the RetList registration below still happen, so counting
                // mode records the processor with an empty expected list.
                var presets = XPresets.Elements("PRESET");

                int j = 0;

                // This is cleared once per call, not per preset. After the call it lists every
                // Base or User preset with a valid index, in file order, duplicates included.
                _cmdPresetLoaded.Clear();

                // InvariantCulture is used only by the two double.Parse calls, for the TSQ Value
                // and the band-pass Q. Every int.Parse in this method uses the current culture
                // with the default integer style, which accepts leading and trailing white space
                // and a leading sign. Example: " 12 " and "+12" both parse to 12, while "12.0"
                // throws FormatException and lands in the catch for its setting.
                System.IFormatProvider culture = System.Globalization.CultureInfo.InvariantCulture;

                // In send mode this list only absorbs nothing; it is never added to RetList.
                List<CmdData> cmds = new List<CmdData>();

                // Only counting mode stores cmds in RetList. A processor seen for the first time
                // gets both a new expected list and an empty CmdReceived list. In send mode cmds
                // is a local list that is never read afterward.
                if (!Send)
                {
                    // Presets are appended to the list already registered for this processor, so
                    // commands counted earlier for the same processor are kept.
                    if (RetList.ContainsKey(MWirelessProc))
                    {
                        // The key is the processor object. With a null MainProcessor, the direct
                        // cast above yields null without throwing, and ContainsKey on this
                        // Dictionary then throws ArgumentNullException. Nothing in this method
                        // catches that exception, so in counting mode such a device ends the call
                        // here, before any preset is read.
                        cmds = RetList[MWirelessProc];
                    }
                    else
                    {
                        // The same list object is stored, so every cmds.Add below is visible
                        // through RetList.
                        RetList.Add(MWirelessProc, cmds);

                        // The processor registered here gains an entry in both dictionaries at the
                        // same time. This method only creates the CmdReceived list and never adds
                        // to it; the (57, 6) and (57, 5) entries it counts go only into the list
                        // held in RetList.
                        data.FileData.CmdReceived.Add(MWirelessProc, new List<CmdData>());
                    }
                }

                // Each iteration builds its own Type, Value, Name, Show, flags and loadLock, so no
                // setting leaks from one PRESET into the next; only cmds, _cmdPresetLoaded and
                // _cmdFailed build up across iterations. A preset that passes the index and type
                // checks adds at least five entries in counting mode: valid false, name,
                // load/lock, flags and valid true. This holds even when it has no child sections
                // at all.
                foreach (System.Xml.Linq.XElement preset in presets)
                {
                    // These are the defaults when an attribute is missing or fails to parse. Value
                    // -1 makes the preset skipped. Name "" is still written. Show true makes the
                    // preset visible.
                    Preset.Type Type = default(Preset.Type);
                    int Value = -1;
                    string Name = "";
                    bool Show = true;

                    // A Value that fails int.Parse (FormatException or OverflowException) is
                    // logged and leaves Value at -1, so the whole preset is skipped.
                    var attr = preset.Attribute("Value");

                    // A PRESET without a Value attribute keeps the index at -1 and is dropped
                    // further down with no count, no write and no _cmdFailed entry; only a Value
                    // that is present but fails int.Parse leaves a message. The Type, Name and
                    // Show attributes are still read for such a preset, but their results are not
                    // used.
                    if (attr != null)
                    {
                        try
                        {
                            // Example: Value="7" makes every later write for this preset pass 7 as
                            // its index, and every later section or step failure text starts with
                            // "Preset7". "7.5" and "seven" throw FormatException and "99999999999"
                            // throws OverflowException; both are caught below and leave the index
                            // at -1.
                            Value = int.Parse(attr.Value);
                        }
                        catch (Exception ex)
                        {
                            Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                            _cmdFailed.Add(String.Format("Preset{0}: Index", j + 1));
                        }
                    }

                    // A missing Type leaves default(Preset.Type), the zero value of the enum. Such
                    // a preset passes the filter further down only if that zero value equals
                    // Default or User, so whether a PRESET without Type is loaded depends on the
                    // enum's numbering, not on anything in this method.
                    attr = preset.Attribute("Type");
                    if (attr != null)
                    {
                        try
                        {
                            // Any integer is cast to the enum without checking. Values other than
                            // Base or User are filtered out further down and produce no failure
                            // entry.
                            Type = (Preset.Type)int.Parse(attr.Value);
                        }
                        catch (Exception ex)
                        {
                            // A Type that fails to parse also keeps the zero value of the enum.
                            // The preset can therefore still be processed if its Value parsed and
                            // zero is Default or User, and in that case this message sits next to
                            // the writes for the same preset.
                            Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                            _cmdFailed.Add(String.Format("Preset{0}: Type", j + 1));
                        }
                    }
                    // Name is taken exactly as written, with no trimming and no length check in
                    // this method, and is passed on as read to SendCmd_WritePresetMemParamString.
                    // Name="" and a missing Name attribute lead to the same write of an empty
                    // string.
                    attr = preset.Attribute("Name");
                    if (attr != null)
                    {
                        try
                        {
                            Name = attr .Value;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                            _cmdFailed.Add(String.Format("Preset{0}: Name", j + 1));
                        }
                    }

                    // Visibility goes only into flags.IsVisible, which reaches the device in the
                    // flags write near the end of the preset; it does not affect whether any
                    // parameter is counted or sent. Example: Show=" 0" with a leading space does
                    // not equal "0", so the preset stays visible.
                    attr = preset.Attribute("Show");
                    if (attr != null)
                    {
                        try
                        {
                            // Only the exact text "0" hides the preset. "false", "" or "no" all
                            // give true.
                            Show = attr.Value == "0" ? false : true;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                            _cmdFailed.Add(String.Format("Preset{0}: Show", j + 1));
                        }
                    }

                    // Presets with a negative index, including an explicit "-1", or a type other
                    // than Base/User are skipped without any message in _cmdFailed.
                    if (Value >= 0)
                    {
                        // Both checks run before any count or write, so a rejected preset adds
                        // nothing to cmds. A preset that passes is processed in full even when an
                        // earlier PRESET had the same Type and Value: all its writes are repeated
                        // with that Type and Value, and they are counted a second time.
                        if (Type == Preset.Type.Default || Type == Preset.Type.User)
                        {


                            // This is recorded before the MWirelessProc check and before any
                            // write, so a preset appears here even if every write for it fails.
                            _cmdPresetLoaded.Add(new System.Tuple<Preset.Type, int>(Type, Value));


                            // With Send true a null MainProcessor reaches this point, because the
                            // cast does not throw for null and the RetList lookup is skipped. The
                            // preset is then listed in _cmdPresetLoaded but gets no counts, no
                            // writes and no messages. In counting mode a null processor never gets
                            // here, because the RetList lookup has already thrown.
                            if (MWirelessProc != null)
                            {
                                try
                                {
                                    // Each count below is added at the point in the sequence where
                                    // the send branch makes its matching call, so within one
                                    // preset the counted entries follow the order of the writes:
                                    // the invalidation, the name, each section parameter in the
                                    // order this method reads them, then load/lock, flags and
                                    // finally the revalidation.
                                    if (!Send)
                                    {
                                        // In counting mode, writing the valid bit counts as
                                        // CmdData(57, 6), while every memory parameter write below
                                        // counts as CmdData(57, 5).
                                        cmds.Add(new CmdData(57, 6));
                                    }
                                    else
                                    {
                                        // The preset is marked not valid before its name and
                                        // parameters are rewritten. It is marked valid again only
                                        // by the last write of this preset, after the flags.
                                        MWirelessProc.SendCmd_WritePresetValid(Type, Value, false);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failed invalidation does not stop the preset; the name and
                                    // parameters are still written.
                                    Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                    // The number in this text is the preset's Value, so index 7
                                    // gives "Preset7 Valid false". The attribute parse messages
                                    // above take their number from a separate counter, so the two
                                    // kinds of message for the same PRESET need not carry the same
                                    // number.
                                    _cmdFailed.Add(String.Format("Preset{0} Valid false", Value));
                                }

                                if (Name == null)
                                {
                                    Name = "?";
                                }

                                if (Name != null)
                                {
                                    try
                                    {
                                        if (!Send)
                                        {
                                            // One name entry is counted for every processed
                                            // preset, whether or not the PRESET has a Name
                                            // attribute, which matches the send branch writing
                                            // Param.Name every time. Example: a preset with only
                                            // Type and Value attributes still counts the name
                                            // write, for five entries in all.
                                            cmds.Add(new CmdData(57, 5));
                                        }
                                        else
                                        {
                                            // The name is written for every processed preset.
                                            // Without a Name attribute it is the empty string from
                                            // the default above.
                                            MWirelessProc.SendCmd_WritePresetMemParamString(Type, Value, Preset.Param.Name, Name);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                        // For index 7 a failed name write is listed as "Preset7
                                        // Name", without a colon, like the other fixed steps of
                                        // the sequence. The failure does not end the preset: the
                                        // flags are still built and every section below is still
                                        // processed.
                                        _cmdFailed.Add(String.Format("Preset{0} Name", Value));
                                    }
                                }


                                // IsValid is kept false in this flags block. Validity is set by
                                // the separate WritePresetValid call that comes after it.
                                Preset.Flags flags = new Preset.Flags(SeldeVo.WDevice.Endianness.Big);

                                flags.IsValid = false;
                                // This carries the Show attribute. Together with the other flags
                                // it is sent by WritePresetMemFlags after the load/lock flags.
                                flags.IsVisible = Show;

                                // This collects the Load and Lock bits of every section read
                                // below. It is sent once, after all parameters. A section that is
                                // absent leaves its bits as the constructor set them.
                                Preset.LoadLockFlags loadLock = new Preset.LoadLockFlags(SeldeVo.WDevice.Endianness.Big);

                                // Element returns only the first NAME child, so any repeated NAME
                                // after it is ignored; the same holds for every section looked up
                                // below. XSection is one variable reused for each lookup in turn,
                                // and each block tests it for null right after assigning it, so a
                                // missing section never sees the element of the previous section.
                                var XSection = preset.Element("NAME");

                                if (XSection != null)
                                {
                                    // The local bLoad and bLock start false, and SetParamLoad and
                                    // SetParamLocked are called whenever NAME exists. A NAME
                                    // element that carries only Value therefore sets both Name
                                    // bits to false instead of leaving them as the constructor set
                                    // them.
                                    bool bLoad = false,
                                        bLock = false;

                                    var attributes = XSection.Attributes();

                                    if (attributes != null)
                                    {
                                        foreach (var attrib in attributes)
                                        {
                                            if (attrib != null && attrib.Value != null)
                                            {
                                                // The switch compares the attribute's local name
                                                // with ordinal, case-sensitive matching. Example:
                                                // value="x" or LOAD="1" fall to the default branch
                                                // and are ignored with no count and no message. A
                                                // namespace prefix on an attribute does not matter,
                                                // because only LocalName is compared. Every
                                                // section's switch below works the same way.
                                                switch (attrib.Name.LocalName)
                                                {
                                                    // In send mode the TxName write is made for any
                                                    // non-null value, including an empty one: Value=""
                                                    // sends an empty string to Param.TxName, and in
                                                    // counting mode it still counts one entry.
                                                    case "Value":
                                                        {
                                                            try
                                                            {
                                                                // In counting mode the text is counted as it is;
                                                                // there is nothing to parse for a string value.
                                                                if (!Send)
                                                                {
                                                                    cmds.Add(new CmdData(57, 5));
                                                                }
                                                                else
                                                                {
                                                                    // The NAME element's Value goes to TxName, while the
                                                                    // preset's Name attribute goes to Param.Name. These
                                                                    // are two different parameters.
                                                                    MWirelessProc.SendCmd_WritePresetMemParamString(Type, Value, Preset.Param.TxName, attrib.Value);
                                                                }

                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                                                // Example: with index 7 a failed TxName write is
                                                                // listed as "Preset7: TxName". Section parameters
                                                                // use this colon form, while the fixed steps of the
                                                                // sequence use forms such as "Preset7 Name", so the
                                                                // two kinds can be told apart in _cmdFailed.
                                                                _cmdFailed.Add(String.Format("Preset{0}: TxName", Value));
                                                            }
                                                        }
                                                        break;
                                                    case "Load":
                                                        // Any value other than the exact text "0" counts as
                                                        // true, including "" and "false".
                                                        bLoad = attrib.Value == "0" ? false : true;
                                                        break;
                                                    case "Lock":
                                                        // Lock follows the same exact-"0" rule as Load:
                                                        // Lock="1" and Lock="yes" set the bit, Lock="0"
                                                        // clears it, and Lock="0 " with a trailing space
                                                        // sets it.
                                                        bLock = attrib.Value == "0" ? false : true;
                                                        break;
                                                    default:
                                                        break;
                                                }
                                            }
                                        }
                                    }
                                    // Load and Lock are applied after all attributes are read, so
                                    // their position among the attributes does not matter. Missing
                                    // attributes give false.
                                    loadLock.SetParamLoad(Preset.LoadLockParam.Name, bLoad);
                                    // Example: Load="1" with no Lock attribute sets the Name load
                                    // bit and clears the Name lock bit in loadLock. Nothing is
                                    // sent yet, because the whole structure goes out in one write
                                    // after the last section.
                                    loadLock.SetParamLocked(Preset.LoadLockParam.Name, bLock);
                                }

                                // GROUP feeds Preset.Param.Gr and LoadLockParam.Gr. The order of
                                // attributes inside the element does not matter: Value is acted on
                                // as soon as it is met, while Load and Lock only set locals that
                                // are applied after the loop.
                                XSection = preset.Element("GROUP");

                                if (XSection != null)
                                {
                                    bool bLoad = false,
                                        bLock = false;

                                    var attributes = XSection.Attributes();

                                    if (attributes != null)
                                    {
                                        foreach (var attrib in attributes)
                                        {
                                            if (attrib != null && attrib.Value != null)
                                            {
                                                switch (attrib.Name.LocalName)
                                                {
                                                    case "Value":
                                                        {
                                                            try
                                                            {
                                                                // In counting mode the value is counted without
                                                                // being parsed. A non-numeric value throws only in
                                                                // send mode and is then reported as "Group".
                                                                if (!Send)
                                                                {
                                                                    cmds.Add(new CmdData(57, 5));
                                                                }
                                                                else
                                                                {
                                                                    // The value is truncated to a byte in the default
                                                                    // unchecked context. Example: 300 is sent as 44, and
                                                                    // -1 as 255.
                                                                    MWirelessProc.SendCmd_WritePresetMemParamByte(Type, Value, Preset.Param.Gr, (byte)int.Parse(attrib.Value));
                                                                }

                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // Parse errors and write errors share this catch, so
                                                                // "Preset7: Group" alone does not tell which one
                                                                // happened. The exception itself goes to the log
                                                                // through Log.WriteStringToLog, with the method name
                                                                // as context.
                                                                Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                                                _cmdFailed.Add(String.Format("Preset{0}: Group", Value));
                                                            }
                                                        }
                                                        break;
                                                    case "Load":
                                                        bLoad = attrib.Value == "0" ? false : true;
                                                        break;
                                                    case "Lock":
                                                        bLock = attrib.Value == "0" ? false : true;
                                                        break;
                                                    default:
                                                        break;
                                                }
                                            }
                                        }
                                    }
                                    // Example: GROUP with Value="2" and Lock="1" writes byte 2 in
                                    // send mode and leaves the Gr load bit false and the Gr lock
                                    // bit true in loadLock.
                                    loadLock.SetParamLoad(Preset.LoadLockParam.Gr, bLoad);
                                    loadLock.SetParamLocked(Preset.LoadLockParam.Gr, bLock);
                                }

                                // CHANNEL writes Preset.Param.Ch as a byte and sets the
                                // LoadLockParam.Ch bits. It does not depend on GROUP, so either
                                // can appear without the other, and each keeps its own bits.
                                XSection = preset.Element("CHANNEL");

                                if (XSection != null)
                                {
                                    bool bLoad = false,
                                        bLock = false;

                                    var attributes = XSection.Attributes();

                                    if (attributes != null)
                                    {
                                        foreach (var attrib in attributes)
                                        {
                                            if (attrib != null && attrib.Value != null)
                                            {
                                                switch (attrib.Name.LocalName)
                                                {
                                                    case "Value":
                                                        {
                                                            try
                                                            {
                                                                // As with GROUP, counting happens before any parse,
                                                                // so malformed text is counted here and fails only
                                                                // when sent.
                                                                if (!Send)
                                                                {
                                                                    cmds.Add(new CmdData(57, 5));
                                                                }
                                                                else
                                                                {
                                                                    // The value is truncated to a byte. Example: 260 is
                                                                    // sent as 4.
                                                                    MWirelessProc.SendCmd_WritePresetMemParamByte(Type, Value, Preset.Param.Ch, (byte)int.Parse(attrib.Value));
                                                                }

                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                                                // For index 7 this reads "Preset7: Channel". In
                                                                // counting mode nothing inside the try parses, so a
                                                                // malformed channel reaches this catch only when
                                                                // Send is true.
                                                                _cmdFailed.Add(String.Format("Preset{0}: Channel", Value));
                                                            }
                                                        }
                                                        break;
                                                    case "Load":
                                                        bLoad = attrib.Value == "0" ? false : true;
                                                        break;
                                                    case "Lock":
                                                        bLock = attrib.Value == "0" ? false : true;
                                                        break;
                                                    default:
                                                        break;
                                                }
                                            }
                                        }
                                    }
                                    // Example: CHANNEL with Load="1" and no Lock attribute sets
                                    // the Ch load bit and clears the Ch lock bit.
                                    loadLock.SetParamLoad(Preset.LoadLockParam.Ch, bLoad);
                                    loadLock.SetParamLocked(Preset.LoadLockParam.Ch, bLock);
                                }

                                // PWR writes Preset.Param.Pwr through the unsigned 16-bit write
                                // and sets LoadLockParam.Pwr. Among the sections read directly
                                // under PRESET, it is the only numeric one wider than a byte.
                                XSection = preset.Element("PWR");

                                if (XSection != null)
                                {
                                    bool bLoad = false,
                                        bLock = false;

                                    var attributes = XSection.Attributes();

                                    if (attributes != null)
                                    {
                                        foreach (var attrib in attributes)
                                        {
                                            if (attrib != null && attrib.Value != null)
                                            {
                                                switch (attrib.Name.LocalName)
                                                {
                                                    case "Value":
                                                        {
                                                            try
                                                            {
                                                                // Counted without parsing; the number is parsed only
                                                                // when sending.
                                                                if (!Send)
                                                                {
                                                                    cmds.Add(new CmdData(57, 5));
                                                                }
                                                                else
                                                                {
                                                                    // Power is written as 16 bits. Example: 70000 is
                                                                    // sent as 4464 (70000 - 65536), and -1 as 65535.
                                                                    MWirelessProc.SendCmd_WritePresetMemParamUInt16(Type, Value, Preset.Param.Pwr, (ushort)int.Parse(attrib.Value));
                                                                }

                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                                                // The failure text calls the setting "Tx Pwr", as in
                                                                // "Preset7: Tx Pwr", although the element is PWR. As
                                                                // with GROUP, a malformed value reaches this catch
                                                                // only when sending, because counting does not
                                                                // parse.
                                                                _cmdFailed.Add(String.Format("Preset{0}: Tx Pwr", Value));
                                                            }
                                                        }
                                                        break;
                                                    case "Load":
                                                        bLoad = attrib.Value == "0" ? false : true;
                                                        break;
                                                    case "Lock":
                                                        bLock = attrib.Value == "0" ? false : true;
                                                        break;
                                                    default:
                                                        break;
                                                }
                                            }
                                        }
                                    }
                                    loadLock.SetParamLoad(Preset.LoadLockParam.Pwr, bLoad);
                                    // Example: PWR with Load="0" and Lock="1" leaves the Pwr load
                                    // bit false and sets the Pwr lock bit.
                                    loadLock.SetParamLocked(Preset.LoadLockParam.Pwr, bLock);
                                }

                                // PWRONSTART maps to Param.PwrOnStartup and
                                // LoadLockParam.PwrOnStartup and is written as a single byte, so
                                // only values 0 to 255 arrive unchanged.
                                XSection = preset.Element("PWRONSTART");

                                if (XSection != null)
                                {
                                    bool bLoad = false,
                                        bLock = false;

                                    var attributes = XSection.Attributes();

                                    if (attributes != null)
                                    {
                                        foreach (var attrib in attributes)
                                        {
                                            if (attrib != null && attrib.Value != null)
                                            {
                                                switch (attrib.Name.LocalName)
                                                {
                                                    case "Value":
                                                        {
                                                            try
                                                            {
                                                                // Counted without parsing; the number is parsed only
                                                                // when sending.
                                                                if (!Send)
                                                                {
                                                                    cmds.Add(new CmdData(57, 5));
                                                                }
                                                                else
                                                                {
                                                                    // The value is truncated to a byte, like GROUP and
                                                                    // CHANNEL.
                                                                    MWirelessProc.SendCmd_WritePresetMemParamByte(Type, Value, Preset.Param.PwrOnStartup, (byte)int.Parse(attrib.Value));
                                                                }

                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                                                // For index 7 a parse or write failure here reads
                                                                // "Preset7: Pwr on startup".
                                                                _cmdFailed.Add(String.Format("Preset{0}: Pwr on startup", Value));
                                                            }
                                                        }
                                                        break;
                                                    case "Load":
                                                        bLoad = attrib.Value == "0" ? false : true;
                                                        break;
                                                    case "Lock":
                                                        bLock = attrib.Value == "0" ? false : true;
                                                        break;
                                                    default:
                                                        break;
                                                }
                                            }
                                        }
                                    }
                                    // Example: PWRONSTART with Load="1" and Lock="1" sets both
                                    // PwrOnStartup bits in loadLock.
                                    loadLock.SetParamLoad(Preset.LoadLockParam.PwrOnStartup, bLoad);
                                    loadLock.SetParamLocked(Preset.LoadLockParam.PwrOnStartup, bLock);
                                }

                                // MASTERMODE feeds Param.TxMode and LoadLockParam.TxMode. The
                                // element name and the parameter name differ, so both are needed
                                // when tracing this setting. It is written as one byte.
                                XSection = preset.Element("MASTERMODE");

                                if (XSection != null)
                                {
                                    bool bLoad = false,
                                        bLock = false;

                                    var attributes = XSection.Attributes();

                                    if (attributes != null)
                                    {
                                        foreach (var attrib in attributes)
                                        {
                                            if (attrib != null && attrib.Value != null)
                                            {
                                                switch (attrib.Name.LocalName)
                                                {
                                                    case "Value":
                                                        {
                                                            try
                                                            {
                                                                // Counted without parsing; the number is parsed only
                                                                // when sending.
                                                                if (!Send)
                                                                {
                                                                    cmds.Add(new CmdData(57, 5));
                                                                }
                                                                else
                                                                {
                                                                    // The value is truncated to a byte. Example: 256 is
                                                                    // sent as 0.
                                                                    MWirelessProc.SendCmd_WritePresetMemParamByte(Type, Value, Preset.Param.TxMode, (byte)int.Parse(attrib.Value));
                                                                }

                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                                                // For index 7 the failure text is "Preset7: Master".
                                                                _cmdFailed.Add(String.Format("Preset{0}: Master", Value));
                                                            }
                                                        }
                                                        break;
                                                    case "Load":
                                                        bLoad = attrib.Value == "0" ? false : true;
                                                        break;
                                                    case "Lock":
                                                        bLock = attrib.Value == "0" ? false : true;
                                                        break;
                                                    default:
                                                        break;
                                                }
                                            }
                                        }
                                    }
                                    // Example: MASTERMODE with no Load or Lock attributes clears
                                    // both TxMode bits, while its Value is still counted and
                                    // written.
                                    loadLock.SetParamLoad(Preset.LoadLockParam.TxMode, bLoad);
                                    loadLock.SetParamLocked(Preset.LoadLockParam.TxMode, bLock);
                                }

                                // Section Mode

                                bool bCodeOk = false;
                                // The compander, filter, emphasis, deviation and Tsq parameters
                                // below depend on the selected code. They are read only when CODE
                                // has a SelectedCode that parses and that the processor reports as
                                // enabled.
                                var XMode = preset.Element("MODE");

                                // MODE is optional. Without it bCodeOk stays false, no mode
                                // parameter is counted or sent, and the Mode bits and all
                                // mode-parameter bits in loadLock keep the state the constructor
                                // gave them.
                                if (XMode != null)
                                {
                                    // This default is never used for lookups, because the sections
                                    // that index Modes.Data run only after SelectedCode parsed and
                                    // set bCodeOk.
                                    Mode.Mode.CodeId codeId = Mode.Mode.CodeId.ENS_ST;

                                    // CODE is the gate for the rest of MODE. Only its SelectedCode
                                    // can set bCodeOk, and the other MODE children are looked up
                                    // only after all CODE attributes are read, so where they sit
                                    // in the file relative to CODE does not matter. MODE without
                                    // CODE skips all mode parameters.
                                    XSection = XMode.Element("CODE");

                                    if (XSection != null)
                                    {
                                        bool bLoad = false,
                                            bLock = false;
                                        var attributes = XSection.Attributes();

                                        if (attributes != null)
                                        {
                                            foreach (var attrib in attributes)
                                            {
                                                if (attrib != null && attrib.Value != null)
                                                {
                                                    switch (attrib.Name.LocalName)
                                                    {
                                                        // SelectedCode must be an integer. The cast to
                                                        // CodeId accepts any number, and IsEnabled then
                                                        // decides whether it can be used. Example:
                                                        // SelectedCode="3" with code 3 enabled sets bCodeOk,
                                                        // counts one entry and, when sending, writes byte 3
                                                        // to Param.ModeSel.
                                                        case "SelectedCode":
                                                            try
                                                            {
                                                                codeId = (Mode.Mode.CodeId)int.Parse(attrib.Value);

                                                                // A code that is not enabled sets nothing, so every
                                                                // MODE sub-section for this preset is skipped in
                                                                // both modes.
                                                                if (MWirelessProc.Modes.IsEnabled(codeId) == true)
                                                                {
                                                                    // bCodeOk is set before the count or write below. If
                                                                    // the ModeSel write throws, "PresetN: Code" is
                                                                    // reported, but the mode parameters are still
                                                                    // processed for this code.
                                                                    bCodeOk = true;

                                                                    if (!Send)
                                                                    {
                                                                        // One entry is counted for the ModeSel write only
                                                                        // when the code is enabled; a disabled code adds a
                                                                        // message instead. The count therefore matches what
                                                                        // the send branch writes for this attribute.
                                                                        cmds.Add(new CmdData(57, 5));
                                                                    }
                                                                    else
                                                                    {
                                                                        // The attribute is parsed a second time here and
                                                                        // truncated to a byte for the write. The enum value
                                                                        // from the line above is not what gets sent.
                                                                        MWirelessProc.SendCmd_WritePresetMemParamByte(Type, Value, Preset.Param.ModeSel, (byte)int.Parse(attrib.Value));
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // Only counting mode reports a disabled code. In
                                                                    // send mode it is skipped without a message, because
                                                                    // the same file was already checked in the counting
                                                                    // pass.
                                                                    if (!Send)
                                                                    {
                                                                        // Example: index 7 with a disabled SelectedCode="12"
                                                                        // gives "Preset7 12: Code not loadable". The raw
                                                                        // attribute text appears here, not the enum name.
                                                                        _cmdFailed.Add(String.Format("Preset{0} {1}: Code not loadable", Value, attrib.Value));
                                                                    }
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // A parse failure, an exception from IsEnabled and a
                                                                // failed ModeSel write all end here as "PresetN:
                                                                // Code", in both passes. In the first two cases
                                                                // bCodeOk is still false, so the dependent sections
                                                                // are skipped; in the last case it is already true.
                                                                Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                                                _cmdFailed.Add(String.Format("Preset{0}: Code", Value));
                                                            }
                                                            break;
                                                        case "Load":
                                                            // The Load and Lock of CODE are kept even when
                                                            // SelectedCode is disabled or fails to parse,
                                                            // because these cases do not depend on bCodeOk; they
                                                            // reach LoadLockParam.Mode right after the loop.
                                                            bLoad = attrib.Value == "0" ? false : true;
                                                            break;
                                                        case "Lock":
                                                            bLock = attrib.Value == "0" ? false : true;
                                                            break;
                                                        default:
                                                            break;
                                                    }
                                                }
                                            }
                                        }
                                        // The Mode bits are set only when a CODE element exists.
                                        // MODE without CODE leaves them untouched.
                                        loadLock.SetParamLoad(Preset.LoadLockParam.Mode, bLoad);
                                        loadLock.SetParamLocked(Preset.LoadLockParam.Mode, bLock);
                                    }
                                    // bCodeOk stays false when SelectedCode is missing, unparsable
                                    // or disabled. In that case COMPANDER through TSQ_DEV are not
                                    // read at all, including their Load and Lock bits.
                                    if (bCodeOk)
                                    {
                                        // COMPANDER, HP_FILTER, LP_FILTER, PRE_EMPHASIS, PEAK_DEV,
                                        // TSQ and TSQ_DEV share one pattern: the editable flag of
                                        // the selected code gates Value, a table or range check
                                        // filters it, and Wr is compared with that flag. They
                                        // differ in parameter index, message name, parse type,
                                        // check and write width.
                                        XSection = XMode.Element("COMPANDER");

                                        if (XSection != null)
                                        {
                                            bool bLoad = false,
                                                bLock = false,
                                                bWrite = false;

                                            // paramIndex selects the parameter inside
                                            // Modes.Data[codeId], while param and loadLockParam
                                            // select the preset-memory parameter and its bits.
                                            // optionName appears in every message of this section,
                                            // as in "Preset7: Compander".
                                            var paramIndex = Mode.Param.Index.COMPANDER;
                                            var optionName = "Compander";
                                            var param = Preset.Param.ModeCompander;
                                            var loadLockParam = Preset.LoadLockParam.ModeCompander;

                                            // Attributes are processed in document order. Load,
                                            // Lock and Wr act independently of Value, so a Wr
                                            // mismatch is reported even when there is no Value.
                                            var attributes = XSection.Attributes();
                                            if (attributes != null)
                                            {
                                                foreach (var attrib in attributes)
                                                {
                                                    if (attrib != null && attrib.Value != null)
                                                    {
                                                        switch (attrib.Name.LocalName)
                                                        {
                                                            // Value is read only when bCodeOk is true, so codeId
                                                            // here holds the parsed SelectedCode. Any exception
                                                            // from the Modes.Data lookup, the parse or the write
                                                            // is caught below and reported with this section's
                                                            // option name.
                                                            case "Value":
                                                                try
                                                                {

                                                                    // A parameter the selected code marks as not
                                                                    // editable is skipped silently. Its Value is neither
                                                                    // counted nor sent, and nothing is added to
                                                                    // _cmdFailed.
                                                                    if (MWirelessProc.Modes.Data[codeId].Params[paramIndex].IsEditable == true)
                                                                    {
                                                                        // Example: Value="2" parses to 2. If the compander
                                                                        // table of this code contains 2, one entry is
                                                                        // counted and, when sending, byte 2 goes to
                                                                        // Param.ModeCompander. If not, counting adds a value
                                                                        // message and sending skips the write.
                                                                        int o = int.Parse(attrib.Value);

                                                                        // The compander, HP and LP values must match an
                                                                        // entry of the parameter's table (CheckTabValue not
                                                                        // -1). The file value itself is sent, not the table
                                                                        // index.
                                                                        if (MWirelessProc.Modes.Data[codeId].Params[paramIndex].CheckTabValue(o) != -1)
                                                                        {
                                                                            if (!Send)
                                                                            {
                                                                                cmds.Add(new CmdData(57, 5));
                                                                            }
                                                                            else
                                                                            {
                                                                                // The compander is written as one byte, while HP and
                                                                                // LP are written as 16 bits.
                                                                                MWirelessProc.SendCmd_WritePresetMemParamByte(Type, Value, param, (byte)o);
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            // Values outside the table are reported only in
                                                                            // counting mode. In send mode they are skipped
                                                                            // without a message.
                                                                            if (!Send)
                                                                            {
                                                                                // Example text for index 7, code ENS_ST and Value 9:
                                                                                // "Preset7 ENS_ST : Compander value 9". codeId is
                                                                                // formatted through the enum, and this form has a
                                                                                // space before the colon, unlike the Wr messages.
                                                                                _cmdFailed.Add(String.Format("Preset{0} {1} : {2} value {3}", Value, codeId, optionName, attrib.Value));
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                                                    // This shorter form, such as "Preset7: Compander",
                                                                    // covers parse and write failures. Unlike the value
                                                                    // message, it is added in both passes.
                                                                    _cmdFailed.Add(String.Format("Preset{0}: {1}", Value, optionName));
                                                                }
                                                                break;
                                                            case "Load":
                                                                bLoad = attrib.Value == "0" ? false : true;
                                                                break;
                                                            case "Lock":
                                                                bLock = attrib.Value == "0" ? false : true;
                                                                break;
                                                            case "Wr":
                                                                bWrite = attrib.Value == "0" ? false : true;

                                                                // Wr records whether the file saw this parameter as
                                                                // writable. A mismatch with the device's IsEditable
                                                                // for the same code is only reported, in counting
                                                                // mode; it does not stop or change the Value write.
                                                                if ((MWirelessProc.Modes.Data[codeId].Params[paramIndex].IsEditable != bWrite) && Send == false)
                                                                {
                                                                    if (MWirelessProc.Modes.Data[codeId].Params[paramIndex].IsEditable == true)
                                                                    {
                                                                        // The device allows editing but the file marks the
                                                                        // parameter read-only.
                                                                        _cmdFailed.Add(String.Format("Preset{0} {1}: {2} writable", Value, codeId, optionName));
                                                                    }
                                                                    else
                                                                    {
                                                                        // The file marks the parameter writable but the
                                                                        // device does not allow editing; the Value for it is
                                                                        // ignored above.
                                                                        _cmdFailed.Add(String.Format("Preset{0} {1}: {2} readonly", Value, codeId, optionName));
                                                                    }
                                                                }
                                                                break;
                                                            default:
                                                                break;
                                                        }
                                                    }
                                                }
                                            }
                                            loadLock.SetParamLoad(loadLockParam, bLoad);
                                            loadLock.SetParamLocked(loadLockParam, bLock);
                                        }

                                        // HP_FILTER writes Preset.Param.ModeHPF through the 16-bit
                                        // write, checks the value against this code's table and
                                        // sets LoadLockParam.ModeHPF. Its messages call it "Hp".
                                        XSection = XMode.Element("HP_FILTER");

                                        if (XSection != null)
                                        {
                                            bool bLoad = false,
                                                bLock = false,
                                                bWrite = false;

                                            var paramIndex = Mode.Param.Index.HP_FILTER;
                                            var optionName = "Hp";
                                            var param = Preset.Param.ModeHPF;
                                            var loadLockParam = Preset.LoadLockParam.ModeHPF;

                                            var attributes = XSection.Attributes();
                                            if (attributes != null)
                                            {
                                                foreach (var attrib in attributes)
                                                {
                                                    if (attrib != null && attrib.Value != null)
                                                    {
                                                        switch (attrib.Name.LocalName)
                                                        {
                                                            case "Value":
                                                                try
                                                                {

                                                                    // The editable flag is looked up for the selected
                                                                    // code, so the same HP_FILTER Value can be written
                                                                    // for one SelectedCode and skipped without a message
                                                                    // for another.
                                                                    if (MWirelessProc.Modes.Data[codeId].Params[paramIndex].IsEditable == true)
                                                                    {
                                                                        // Example: Value="150" is written only if
                                                                        // CheckTabValue finds 150 in this code's high-pass
                                                                        // table, and then 150 itself is the value the write
                                                                        // carries.
                                                                        int o = int.Parse(attrib.Value);

                                                                        if (MWirelessProc.Modes.Data[codeId].Params[paramIndex].CheckTabValue(o) != -1)
                                                                        {
                                                                            if (!Send)
                                                                            {
                                                                                cmds.Add(new CmdData(57, 5));
                                                                            }
                                                                            else
                                                                            {
                                                                                // This is written as 16 bits after the table check.
                                                                                // Negative table values would wrap, for example -1
                                                                                // to 65535.
                                                                                MWirelessProc.SendCmd_WritePresetMemParamUInt16(Type, Value, param, (ushort)o);
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            if (!Send)
                                                                            {
                                                                                // For an unmatched value, counting adds a message
                                                                                // such as "Preset7 ENS_ST : Hp value 151".
                                                                                _cmdFailed.Add(String.Format("Preset{0} {1} : {2} value {3}", Value, codeId, optionName, attrib.Value));
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                                                    // For index 7 a parse or write failure reads
                                                                    // "Preset7: Hp".
                                                                    _cmdFailed.Add(String.Format("Preset{0}: {1}", Value, optionName));
                                                                }
                                                                break;
                                                            case "Load":
                                                                bLoad = attrib.Value == "0" ? false : true;
                                                                break;
                                                            case "Lock":
                                                                bLock = attrib.Value == "0" ? false : true;
                                                                break;
                                                            case "Wr":
                                                                bWrite = attrib.Value == "0" ? false : true;

                                                                // Example: Wr="1" for a code whose high-pass is not
                                                                // editable adds "Preset7 ENS_ST: Hp readonly" in
                                                                // counting mode. When Wr matches IsEditable, nothing
                                                                // is added.
                                                                if ((MWirelessProc.Modes.Data[codeId].Params[paramIndex].IsEditable != bWrite) && Send == false)
                                                                {
                                                                    if (MWirelessProc.Modes.Data[codeId].Params[paramIndex].IsEditable == true)
                                                                    {
                                                                        _cmdFailed.Add(String.Format("Preset{0} {1}: {2} writable", Value, codeId, optionName));
                                                                    }
                                                                    else
                                                                    {
                                                                        _cmdFailed.Add(String.Format("Preset{0} {1}: {2} readonly", Value, codeId, optionName));
                                                                    }
                                                                }
                                                                break;
                                                            default:
                                                                break;
                                                        }
                                                    }
                                                }
                                            }
                                            // The HP bits reach LoadLockParam.ModeHPF only when
                                            // HP_FILTER exists under a usable code. Wr never
                                            // affects them; only Load and Lock do.
                                            loadLock.SetParamLoad(loadLockParam, bLoad);
                                            loadLock.SetParamLocked(loadLockParam, bLock);
                                        }

                                        // LP_FILTER follows HP_FILTER, using
                                        // Mode.Param.Index.LP_FILTER, Preset.Param.ModeLPF and
                                        // LoadLockParam.ModeLPF. Its messages call it "Lp".
                                        XSection = XMode.Element("LP_FILTER");

                                        if (XSection != null)
                                        {
                                            bool bLoad = false,
                                                bLock = false,
                                                bWrite = false;

                                            var paramIndex = Mode.Param.Index.LP_FILTER;
                                            var optionName = "Lp";
                                            var param = Preset.Param.ModeLPF;
                                            var loadLockParam = Preset.LoadLockParam.ModeLPF;

                                            var attributes = XSection.Attributes();
                                            if (attributes != null)
                                            {
                                                foreach (var attrib in attributes)
                                                {
                                                    if (attrib != null && attrib.Value != null)
                                                    {
                                                        switch (attrib.Name.LocalName)
                                                        {
                                                            case "Value":
                                                                try
                                                                {

                                                                    // If the low-pass parameter is not editable for the
                                                                    // selected code, Value is dropped here even when Wr
                                                                    // marks it writable. That disagreement shows up only
                                                                    // through the Wr case, in counting mode.
                                                                    if (MWirelessProc.Modes.Data[codeId].Params[paramIndex].IsEditable == true)
                                                                    {
                                                                        int o = int.Parse(attrib.Value);

                                                                        // The check is given the raw integer from the file,
                                                                        // and its result is only compared with -1. Whatever
                                                                        // index it returns is not the value that gets
                                                                        // written.
                                                                        if (MWirelessProc.Modes.Data[codeId].Params[paramIndex].CheckTabValue(o) != -1)
                                                                        {
                                                                            if (!Send)
                                                                            {
                                                                                cmds.Add(new CmdData(57, 5));
                                                                            }
                                                                            else
                                                                            {
                                                                                // This is written as 16 bits after the table check,
                                                                                // the same as HP.
                                                                                MWirelessProc.SendCmd_WritePresetMemParamUInt16(Type, Value, param, (ushort)o);
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            if (!Send)
                                                                            {
                                                                                _cmdFailed.Add(String.Format("Preset{0} {1} : {2} value {3}", Value, codeId, optionName, attrib.Value));
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                                                    _cmdFailed.Add(String.Format("Preset{0}: {1}", Value, optionName));
                                                                }
                                                                break;
                                                            case "Load":
                                                                bLoad = attrib.Value == "0" ? false : true;
                                                                break;
                                                            case "Lock":
                                                                bLock = attrib.Value == "0" ? false : true;
                                                                break;
                                                            case "Wr":
                                                                bWrite = attrib.Value == "0" ? false : true;

                                                                // Example: Wr="0" on an editable low-pass adds
                                                                // "Preset7 ENS_ST: Lp writable" while counting.
                                                                if ((MWirelessProc.Modes.Data[codeId].Params[paramIndex].IsEditable != bWrite) && Send == false)
                                                                {
                                                                    if (MWirelessProc.Modes.Data[codeId].Params[paramIndex].IsEditable == true)
                                                                    {
                                                                        _cmdFailed.Add(String.Format("Preset{0} {1}: {2} writable", Value, codeId, optionName));
                                                                    }
                                                                    else
                                                                    {
                                                                        _cmdFailed.Add(String.Format("Preset{0} {1}: {2} readonly", Value, codeId, optionName));
                                                                    }
                                                                }
                                                                break;
                                                            default:
                                                                break;
                                                        }
                                                    }
                                                }
                                            }
                                            // Example: LP_FILTER with Lock="1" and no Load
                                            // attribute sets the ModeLPF lock bit and clears its
                                            // load bit.
                                            loadLock.SetParamLoad(loadLockParam, bLoad);
                                            loadLock.SetParamLocked(loadLockParam, bLock);
                                        }

                                        // PRE_EMPHASIS switches from a table check to a range
                                        // check. It writes Preset.Param.ModePre through the 16-bit
                                        // write and sets LoadLockParam.ModePre, with the option
                                        // name "Pre".
                                        XSection = XMode.Element("PRE_EMPHASIS");

                                        if (XSection != null)
                                        {
                                            bool bLoad = false,
                                                bLock = false,
                                                bWrite = false;

                                            var paramIndex = Mode.Param.Index.PRE_EMPHASIS;
                                            var optionName = "Pre";
                                            var param = Preset.Param.ModePre;
                                            var loadLockParam = Preset.LoadLockParam.ModePre;

                                            var attributes = XSection.Attributes();
                                            if (attributes != null)
                                            {
                                                foreach (var attrib in attributes)
                                                {
                                                    if (attrib != null && attrib.Value != null)
                                                    {
                                                        switch (attrib.Name.LocalName)
                                                        {
                                                            case "Value":
                                                                try
                                                                {

                                                                    if (MWirelessProc.Modes.Data[codeId].Params[paramIndex].IsEditable == true)
                                                                    {
                                                                        // Example: Value="50" is written as 50 if
                                                                        // CheckRangeValue accepts 50 for this code. A
                                                                        // rejected value is neither counted nor sent and is
                                                                        // reported only while counting.
                                                                        int o = int.Parse(attrib.Value);

                                                                        // Pre-emphasis is checked against a range
                                                                        // (CheckRangeValue), not a table, so any integer the
                                                                        // range accepts is sent.
                                                                        if (MWirelessProc.Modes.Data[codeId].Params[paramIndex].CheckRangeValue(o) == true)
                                                                        {
                                                                            if (!Send)
                                                                            {
                                                                                cmds.Add(new CmdData(57, 5));
                                                                            }
                                                                            else
                                                                            {
                                                                                // This is written as 16 bits. Range values above
                                                                                // 65535 wrap.
                                                                                MWirelessProc.SendCmd_WritePresetMemParamUInt16(Type, Value, param, (ushort)o);
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            if (!Send)
                                                                            {
                                                                                _cmdFailed.Add(String.Format("Preset{0} {1} : {2} value {3}", Value, codeId, optionName, attrib.Value));
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                                                    // For index 7 a parse or write failure reads
                                                                    // "Preset7: Pre".
                                                                    _cmdFailed.Add(String.Format("Preset{0}: {1}", Value, optionName));
                                                                }
                                                                break;
                                                            case "Load":
                                                                bLoad = attrib.Value == "0" ? false : true;
                                                                break;
                                                            case "Lock":
                                                                bLock = attrib.Value == "0" ? false : true;
                                                                break;
                                                            case "Wr":
                                                                bWrite = attrib.Value == "0" ? false : true;

                                                                if ((MWirelessProc.Modes.Data[codeId].Params[paramIndex].IsEditable != bWrite) && Send == false)
                                                                {
                                                                    if (MWirelessProc.Modes.Data[codeId].Params[paramIndex].IsEditable == true)
                                                                    {
                                                                        _cmdFailed.Add(String.Format("Preset{0} {1}: {2} writable", Value, codeId, optionName));
                                                                    }
                                                                    else
                                                                    {
                                                                        _cmdFailed.Add(String.Format("Preset{0} {1}: {2} readonly", Value, codeId, optionName));
                                                                    }
                                                                }
                                                                break;
                                                            default:
                                                                break;
                                                        }
                                                    }
                                                }
                                            }
                                            loadLock.SetParamLoad(loadLockParam, bLoad);
                                            loadLock.SetParamLocked(loadLockParam, bLock);
                                        }

                                        // PEAK_DEV range-checks Preset.Param.ModeFmPeakDev and
                                        // writes it through the 32-bit write. Its messages call it
                                        // "Peak Dev", and its bits are
                                        // LoadLockParam.ModeFmPeakDev.
                                        XSection = XMode.Element("PEAK_DEV");

                                        if (XSection != null)
                                        {
                                            bool bLoad = false,
                                                bLock = false,
                                                bWrite = false;

                                            var paramIndex = Mode.Param.Index.PEAK_DEV;
                                            var optionName = "Peak Dev";
                                            var param = Preset.Param.ModeFmPeakDev;
                                            var loadLockParam = Preset.LoadLockParam.ModeFmPeakDev;

                                            var attributes = XSection.Attributes();
                                            if (attributes != null)
                                            {
                                                foreach (var attrib in attributes)
                                                {
                                                    if (attrib != null && attrib.Value != null)
                                                    {
                                                        switch (attrib.Name.LocalName)
                                                        {
                                                            case "Value":
                                                                try
                                                                {

                                                                    // Peak deviation uses the same editable gate as the
                                                                    // filters, so a code that does not allow editing
                                                                    // drops its Value without a count or a message.
                                                                    if (MWirelessProc.Modes.Data[codeId].Params[paramIndex].IsEditable == true)
                                                                    {
                                                                        int o = int.Parse(attrib.Value);

                                                                        // Peak deviation is range-checked and then sent as a
                                                                        // full 32-bit integer, with no scaling or
                                                                        // truncation.
                                                                        if (MWirelessProc.Modes.Data[codeId].Params[paramIndex].CheckRangeValue(o) == true)
                                                                        {
                                                                            if (!Send)
                                                                            {
                                                                                cmds.Add(new CmdData(57, 5));
                                                                            }
                                                                            else
                                                                            {
                                                                                // This is the only mode parameter sent as the parsed
                                                                                // int without narrowing.
                                                                                MWirelessProc.SendCmd_WritePresetMemParamInt32(Type, Value, param, o);
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            if (!Send)
                                                                            {
                                                                                _cmdFailed.Add(String.Format("Preset{0} {1} : {2} value {3}", Value, codeId, optionName, attrib.Value));
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                                                    // For index 7 a parse or write failure reads
                                                                    // "Preset7: Peak Dev".
                                                                    _cmdFailed.Add(String.Format("Preset{0}: {1}", Value, optionName));
                                                                }
                                                                break;
                                                            case "Load":
                                                                bLoad = attrib.Value == "0" ? false : true;
                                                                break;
                                                            case "Lock":
                                                                bLock = attrib.Value == "0" ? false : true;
                                                                break;
                                                            case "Wr":
                                                                bWrite = attrib.Value == "0" ? false : true;

                                                                if ((MWirelessProc.Modes.Data[codeId].Params[paramIndex].IsEditable != bWrite) && Send == false)
                                                                {
                                                                    if (MWirelessProc.Modes.Data[codeId].Params[paramIndex].IsEditable == true)
                                                                    {
                                                                        _cmdFailed.Add(String.Format("Preset{0} {1}: {2} writable", Value, codeId, optionName));
                                                                    }
                                                                    else
                                                                    {
                                                                        _cmdFailed.Add(String.Format("Preset{0} {1}: {2} readonly", Value, codeId, optionName));
                                                                    }
                                                                }
                                                                break;
                                                            default:
                                                                break;
                                                        }
                                                    }
                                                }
                                            }
                                            // The ModeFmPeakDev bits are applied whether or not
                                            // the Value passed its range check, because Load and
                                            // Lock are collected separately from Value.
                                            loadLock.SetParamLoad(loadLockParam, bLoad);
                                            loadLock.SetParamLocked(loadLockParam, bLock);
                                        }

                                        // TSQ is the only mode parameter parsed as a double. It
                                        // range-checks with a double, writes Preset.Param.ModeTsq
                                        // through the 32-bit write and sets LoadLockParam.ModeTsq.
                                        XSection = XMode.Element("TSQ");

                                        if (XSection != null)
                                        {
                                            bool bLoad = false,
                                                bLock = false,
                                                bWrite = false;

                                            var paramIndex = Mode.Param.Index.TSQ;
                                            var optionName = "Tsq";
                                            var param = Preset.Param.ModeTsq;
                                            var loadLockParam = Preset.LoadLockParam.ModeTsq;

                                            var attributes = XSection.Attributes();
                                            if (attributes != null)
                                            {
                                                foreach (var attrib in attributes)
                                                {
                                                    if (attrib != null && attrib.Value != null)
                                                    {
                                                        switch (attrib.Name.LocalName)
                                                        {
                                                            case "Value":
                                                                try
                                                                {

                                                                    if (MWirelessProc.Modes.Data[codeId].Params[paramIndex].IsEditable == true)
                                                                    {
                                                                        // The value is parsed with the invariant culture so
                                                                        // "12.5" reads the same on any system locale. "12,5"
                                                                        // throws and is reported as "Tsq".
                                                                        double o = double.Parse(attrib.Value, culture);

                                                                        // Example: Value="-5.5" is range-checked as -5.5
                                                                        // and, if accepted, written as -55; in counting mode
                                                                        // only the entry is added.
                                                                        if (MWirelessProc.Modes.Data[codeId].Params[paramIndex].CheckRangeValue(o) == true)
                                                                        {
                                                                            if (!Send)
                                                                            {
                                                                                cmds.Add(new CmdData(57, 5));
                                                                            }
                                                                            else
                                                                            {
                                                                                // The device takes Tsq in tenths. CheckRangeValue is
                                                                                // given the unscaled value from the file. Example:
                                                                                // "123.4" is range-checked as 123.4 and sent as
                                                                                // 1234. The cast truncates toward zero, so "123.45"
                                                                                // is sent as 1234.
                                                                                MWirelessProc.SendCmd_WritePresetMemParamInt32(Type, Value, param, (int)(o * 10));
                                                                            }

                                                                        }
                                                                        else
                                                                        {
                                                                            if (!Send)
                                                                            {
                                                                                // The value message shows the text as it is written
                                                                                // in the file, for example "Preset7 ENS_ST : Tsq
                                                                                // value 99.9".
                                                                                _cmdFailed.Add(String.Format("Preset{0} {1} : {2} value {3}", Value, codeId, optionName, attrib.Value));
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                                                    // Parse and write failures both end here as
                                                                    // "Preset7: Tsq" for index 7.
                                                                    _cmdFailed.Add(String.Format("Preset{0}: {1}", Value, optionName));
                                                                }
                                                                break;
                                                            case "Load":
                                                                bLoad = attrib.Value == "0" ? false : true;
                                                                break;
                                                            case "Lock":
                                                                bLock = attrib.Value == "0" ? false : true;
                                                                break;
                                                            case "Wr":
                                                                bWrite = attrib.Value == "0" ? false : true;

                                                                if ((MWirelessProc.Modes.Data[codeId].Params[paramIndex].IsEditable != bWrite) && Send == false)
                                                                {
                                                                    if (MWirelessProc.Modes.Data[codeId].Params[paramIndex].IsEditable == true)
                                                                    {
                                                                        _cmdFailed.Add(String.Format("Preset{0} {1}: {2} writable", Value, codeId, optionName));
                                                                    }
                                                                    else
                                                                    {
                                                                        _cmdFailed.Add(String.Format("Preset{0} {1}: {2} readonly", Value, codeId, optionName));
                                                                    }
                                                                }
                                                                break;
                                                            default:
                                                                break;
                                                        }
                                                    }
                                                }
                                            }
                                            loadLock.SetParamLoad(loadLockParam, bLoad);
                                            loadLock.SetParamLocked(loadLockParam, bLock);
                                        }

                                        // TSQ_DEV writes Preset.Param.ModeTsqDev through the
                                        // 16-bit write, with LoadLockParam.ModeTsqDev. Its
                                        // messages call it "Tsq dev".
                                        XSection = XMode.Element("TSQ_DEV");

                                        if (XSection != null)
                                        {
                                            bool bLoad = false,
                                                bLock = false,
                                                bWrite = false;

                                            var paramIndex = Mode.Param.Index.TSQ_DEV;
                                            var optionName = "Tsq dev";
                                            var param = Preset.Param.ModeTsqDev;
                                            var loadLockParam = Preset.LoadLockParam.ModeTsqDev;

                                            var attributes = XSection.Attributes();
                                            if (attributes != null)
                                            {
                                                foreach (var attrib in attributes)
                                                {
                                                    if (attrib != null && attrib.Value != null)
                                                    {
                                                        switch (attrib.Name.LocalName)
                                                        {
                                                            case "Value":
                                                                try
                                                                {

                                                                    if (MWirelessProc.Modes.Data[codeId].Params[paramIndex].IsEditable == true)
                                                                    {
                                                                        // Example: Value="3" is range-checked as 3 and
                                                                        // written as 3, whereas the TSQ text "0.5" is
                                                                        // written as 5 after its scaling.
                                                                        int o = int.Parse(attrib.Value);

                                                                        // Tsq deviation is range-checked as an integer and
                                                                        // sent without scaling, unlike Tsq.
                                                                        if (MWirelessProc.Modes.Data[codeId].Params[paramIndex].CheckRangeValue(o) == true)
                                                                        {
                                                                            if (!Send)
                                                                            {
                                                                                cmds.Add(new CmdData(57, 5));
                                                                            }
                                                                            else
                                                                            {
                                                                                // This is written as 16 bits. Range values above
                                                                                // 65535 wrap.
                                                                                MWirelessProc.SendCmd_WritePresetMemParamUInt16(Type, Value, param, (ushort)o);
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            if (!Send)
                                                                            {
                                                                                _cmdFailed.Add(String.Format("Preset{0} {1} : {2} value {3}", Value, codeId, optionName, attrib.Value));
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                                                    // For index 7 a failure here reads "Preset7: Tsq
                                                                    // dev".
                                                                    _cmdFailed.Add(String.Format("Preset{0}: {1}", Value, optionName));
                                                                }
                                                                break;
                                                            case "Load":
                                                                bLoad = attrib.Value == "0" ? false : true;
                                                                break;
                                                            case "Lock":
                                                                bLock = attrib.Value == "0" ? false : true;
                                                                break;
                                                            case "Wr":
                                                                bWrite = attrib.Value == "0" ? false : true;

                                                                if ((MWirelessProc.Modes.Data[codeId].Params[paramIndex].IsEditable != bWrite) && Send == false)
                                                                {
                                                                    if (MWirelessProc.Modes.Data[codeId].Params[paramIndex].IsEditable == true)
                                                                    {
                                                                        _cmdFailed.Add(String.Format("Preset{0} {1}: {2} writable", Value, codeId, optionName));
                                                                    }
                                                                    else
                                                                    {
                                                                        _cmdFailed.Add(String.Format("Preset{0} {1}: {2} readonly", Value, codeId, optionName));
                                                                    }
                                                                }
                                                                break;
                                                            default:
                                                                break;
                                                        }
                                                    }
                                                }
                                            }
                                            loadLock.SetParamLoad(loadLockParam, bLoad);
                                            loadLock.SetParamLocked(loadLockParam, bLock);
                                        }
                                    }
                                }


                                // The AUDIO sections do not depend on the mode code. They are
                                // written even when bCodeOk is false.
                                var XAudio = preset.Element("AUDIO");

                                // AUDIO is optional. Its children are looked up in a fixed order,
                                // MODGAIN, ANLEFT, ANRIGHT, DIGLEFT, DIGRIGHT, LINKED, MONOSRC,
                                // AUDIOSRC, whatever their order in the file, and that order
                                // decides which section's bits win where a load/lock parameter is
                                // shared.
                                if (XAudio != null)
                                {
                                    // MODGAIN writes Preset.Param.AudioModGain with the ×100
                                    // scaling and sets LoadLockParam.ModGain, a bit that no other
                                    // section touches.
                                    XSection = XAudio.Element("MODGAIN");
                                    if (XSection != null)
                                    {
                                        bool bLoad = false,
                                            bLock = false;

                                        string optionName = "Mode Gain";
                                        var param = Preset.Param.AudioModGain;
                                        var loadLockParam = Preset.LoadLockParam.ModGain;

                                        var attributes = XSection.Attributes();
                                        if (attributes != null)
                                        {
                                            foreach (var attrib in attributes)
                                            {
                                                if (attrib != null && attrib.Value != null)
                                                {
                                                    switch (attrib.Name.LocalName)
                                                    {
                                                        case "Value":
                                                            try
                                                            {
                                                                // Unlike GROUP or CHANNEL, the audio values are
                                                                // parsed before counting, so malformed text is
                                                                // neither counted nor sent and is reported in both
                                                                // modes.
                                                                int o = int.Parse(attrib.Value);

                                                                if (!Send)
                                                                {
                                                                    cmds.Add(new CmdData(57, 5));
                                                                }
                                                                else
                                                                {
                                                                    // The gain is sent multiplied by 100 and truncated
                                                                    // to 16 bits in the default unchecked context.
                                                                    // Example: "12" becomes 1200, and "-6" becomes -600,
                                                                    // sent as 64936 (65536 - 600). Values above 655
                                                                    // wrap; for example, 700 becomes 70000, sent as
                                                                    // 4464.
                                                                    MWirelessProc.SendCmd_WritePresetMemParamUInt16(Type, Value, param, (ushort)(o * 100));
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                                                // For index 7 this reads "Preset7: Mode Gain", using
                                                                // the option name set above.
                                                                _cmdFailed.Add(String.Format("Preset{0}: {1}", Value, optionName));
                                                            }
                                                            break;
                                                        case "Load":
                                                            bLoad = attrib.Value == "0" ? false : true;
                                                            break;
                                                        case "Lock":
                                                            bLock = attrib.Value == "0" ? false : true;
                                                            break;
                                                        default:
                                                            break;
                                                    }
                                                }
                                            }
                                        }
                                        // The ModGain bits come only from MODGAIN, so unlike the
                                        // channel gains no later section can change them.
                                        loadLock.SetParamLoad(loadLockParam, bLoad);
                                        loadLock.SetParamLocked(loadLockParam, bLock);
                                    }

                                    // ANLEFT reads a Gain attribute and writes
                                    // Param.AudioInAnalogGainL. It is the first of the four
                                    // channel sections, so its Load and Lock remain in AfGain only
                                    // if ANRIGHT, DIGLEFT and DIGRIGHT are all absent.
                                    XSection = XAudio.Element("ANLEFT");
                                    if (XSection != null)
                                    {
                                        bool bLoad = false,
                                            bLock = false;

                                        string optionName = "An Left";
                                        var param = Preset.Param.AudioInAnalogGainL;
                                        // ANLEFT, ANRIGHT, DIGLEFT and DIGRIGHT all share
                                        // LoadLockParam.AfGain. Each section present overwrites the
                                        // bit, so the last present section in that order decides.
                                        // A section without Load or Lock attributes clears both
                                        // bits, even if an earlier section set them.
                                        var loadLockParam = Preset.LoadLockParam.AfGain;

                                        var attributes = XSection.Attributes();
                                        if (attributes != null)
                                        {
                                            foreach (var attrib in attributes)
                                            {
                                                if (attrib != null && attrib.Value != null)
                                                {
                                                    switch (attrib.Name.LocalName)
                                                    {
                                                        // Audio channel sections use a Gain attribute, not
                                                        // Value. A Value attribute here is ignored.
                                                        case "Gain":
                                                            try
                                                            {
                                                                // Example: Gain="10" is written as 1000 for the left
                                                                // analog gain, while Gain="0.5" fails int.Parse and
                                                                // is reported.
                                                                int o = int.Parse(attrib.Value);

                                                                if (!Send)
                                                                {
                                                                    cmds.Add(new CmdData(57, 5));
                                                                }
                                                                else
                                                                {
                                                                    // This uses the same ×100 scaling as ModGain.
                                                                    // Example: "-3" becomes -300, sent as 65236 as an
                                                                    // unsigned 16-bit value.
                                                                    MWirelessProc.SendCmd_WritePresetMemParamUInt16(Type, Value, param, (ushort)(o * 100));
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                                                // For index 7 this reads "Preset7: An Left".
                                                                _cmdFailed.Add(String.Format("Preset{0}: {1}", Value, optionName));
                                                            }
                                                            break;
                                                        case "Load":
                                                            bLoad = attrib.Value == "0" ? false : true;
                                                            break;
                                                        case "Lock":
                                                            bLock = attrib.Value == "0" ? false : true;
                                                            break;
                                                        default:
                                                            break;
                                                    }
                                                }
                                            }
                                        }
                                        // Example: ANLEFT with Load="1" followed by ANRIGHT with
                                        // no Load attribute leaves the AfGain load bit false,
                                        // because ANRIGHT is applied after ANLEFT.
                                        loadLock.SetParamLoad(loadLockParam, bLoad);
                                        loadLock.SetParamLocked(loadLockParam, bLock);
                                    }

                                    // ANRIGHT writes Param.AudioInAnalogGainR. Left and right are
                                    // separate writes here, and nothing in this method copies one
                                    // to the other, even when LINKED is set.
                                    XSection = XAudio.Element("ANRIGHT");
                                    if (XSection != null)
                                    {
                                        bool bLoad = false,
                                            bLock = false;

                                        string optionName = "An Right";
                                        var param = Preset.Param.AudioInAnalogGainR;
                                        // This shares LoadLockParam.AfGain with ANLEFT. If both are
                                        // present, the Load/Lock values of ANRIGHT replace those
                                        // of ANLEFT.
                                        var loadLockParam = Preset.LoadLockParam.AfGain;

                                        var attributes = XSection.Attributes();
                                        if (attributes != null)
                                        {
                                            foreach (var attrib in attributes)
                                            {
                                                if (attrib != null && attrib.Value != null)
                                                {
                                                    switch (attrib.Name.LocalName)
                                                    {
                                                        case "Gain":
                                                            try
                                                            {
                                                                // Example: Gain="1" is written as 100 and Gain="0"
                                                                // as 0.
                                                                int o = int.Parse(attrib.Value);

                                                                if (!Send)
                                                                {
                                                                    cmds.Add(new CmdData(57, 5));
                                                                }
                                                                else
                                                                {
                                                                    // This is scaled ×100 and truncated to 16 bits like
                                                                    // the other gains, so negative values are carried as
                                                                    // two's complement.
                                                                    MWirelessProc.SendCmd_WritePresetMemParamUInt16(Type, Value, param, (ushort)(o * 100));
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                                                _cmdFailed.Add(String.Format("Preset{0}: {1}", Value, optionName));
                                                            }
                                                            break;
                                                        case "Load":
                                                            bLoad = attrib.Value == "0" ? false : true;
                                                            break;
                                                        case "Lock":
                                                            bLock = attrib.Value == "0" ? false : true;
                                                            break;
                                                        default:
                                                            break;
                                                    }
                                                }
                                            }
                                        }
                                        loadLock.SetParamLoad(loadLockParam, bLoad);
                                        loadLock.SetParamLocked(loadLockParam, bLock);
                                    }

                                    // DIGLEFT writes Param.AudioInDigitalGainL, using the same
                                    // Gain attribute and ×100 scaling as the analog sections.
                                    XSection = XAudio.Element("DIGLEFT");
                                    if (XSection != null)
                                    {
                                        bool bLoad = false,
                                            bLock = false;

                                        string optionName = "Dig Left";
                                        var param = Preset.Param.AudioInDigitalGainL;
                                        // This shares LoadLockParam.AfGain with the analog sections
                                        // and replaces whatever they set.
                                        var loadLockParam = Preset.LoadLockParam.AfGain;

                                        var attributes = XSection.Attributes();
                                        if (attributes != null)
                                        {
                                            foreach (var attrib in attributes)
                                            {
                                                if (attrib != null && attrib.Value != null)
                                                {
                                                    switch (attrib.Name.LocalName)
                                                    {
                                                        case "Gain":
                                                            try
                                                            {
                                                                // A decimal such as "1.5" fails int.Parse and is
                                                                // reported as "PresetN: Dig Left", so gains with a
                                                                // fraction are not accepted even though the written
                                                                // value is scaled by 100.
                                                                int o = int.Parse(attrib.Value);

                                                                if (!Send)
                                                                {
                                                                    cmds.Add(new CmdData(57, 5));
                                                                }
                                                                else
                                                                {
                                                                    // This is scaled ×100 and truncated to 16 bits.
                                                                    // Example: "5" becomes 500.
                                                                    MWirelessProc.SendCmd_WritePresetMemParamUInt16(Type, Value, param, (ushort)(o * 100));
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                                                _cmdFailed.Add(String.Format("Preset{0}: {1}", Value, optionName));
                                                            }
                                                            break;
                                                        case "Load":
                                                            bLoad = attrib.Value == "0" ? false : true;
                                                            break;
                                                        case "Lock":
                                                            bLock = attrib.Value == "0" ? false : true;
                                                            break;
                                                        default:
                                                            break;
                                                    }
                                                }
                                            }
                                        }
                                        loadLock.SetParamLoad(loadLockParam, bLoad);
                                        loadLock.SetParamLocked(loadLockParam, bLock);
                                    }

                                    // DIGRIGHT writes Param.AudioInDigitalGainR with the same Gain
                                    // attribute and scaling as the other channel sections.
                                    XSection = XAudio.Element("DIGRIGHT");
                                    if (XSection != null)
                                    {
                                        bool bLoad = false,
                                            bLock = false;

                                        string optionName = "Dig Right";
                                        var param = Preset.Param.AudioInDigitalGainR;
                                        // DIGRIGHT is the last section that writes
                                        // LoadLockParam.AfGain, so when it is present its Load/Lock
                                        // values are the ones sent.
                                        var loadLockParam = Preset.LoadLockParam.AfGain;

                                        var attributes = XSection.Attributes();
                                        if (attributes != null)
                                        {
                                            foreach (var attrib in attributes)
                                            {
                                                if (attrib != null && attrib.Value != null)
                                                {
                                                    switch (attrib.Name.LocalName)
                                                    {
                                                        case "Gain":
                                                            try
                                                            {
                                                                // Example: Gain="-1" becomes -100 and is sent as
                                                                // 65436 (65536 − 100).
                                                                int o = int.Parse(attrib.Value);

                                                                if (!Send)
                                                                {
                                                                    cmds.Add(new CmdData(57, 5));
                                                                }
                                                                else
                                                                {
                                                                    // This is scaled ×100 and truncated to 16 bits, the
                                                                    // same as the other three channel gains.
                                                                    MWirelessProc.SendCmd_WritePresetMemParamUInt16(Type, Value, param, (ushort)(o * 100));
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                                                // For index 7 this reads "Preset7: Dig Right".
                                                                _cmdFailed.Add(String.Format("Preset{0}: {1}", Value, optionName));
                                                            }
                                                            break;
                                                        case "Load":
                                                            bLoad = attrib.Value == "0" ? false : true;
                                                            break;
                                                        case "Lock":
                                                            bLock = attrib.Value == "0" ? false : true;
                                                            break;
                                                        default:
                                                            break;
                                                    }
                                                }
                                            }

                                        }
                                        loadLock.SetParamLoad(loadLockParam, bLoad);
                                        loadLock.SetParamLocked(loadLockParam, bLock);
                                    }

                                    // LINKED writes Param.AudioLRLinked as a byte and has its own
                                    // bit, LoadLockParam.LRGainLinked, separate from the AfGain
                                    // bit that the four channel gains share.
                                    XSection = XAudio.Element("LINKED");
                                    if (XSection != null)
                                    {
                                        bool bLoad = false,
                                            bLock = false;

                                        string optionName = "L & R linked";
                                        var param = Preset.Param.AudioLRLinked;
                                        var loadLockParam = Preset.LoadLockParam.LRGainLinked;

                                        var attributes = XSection.Attributes();
                                        if (attributes != null)
                                        {
                                            foreach (var attrib in attributes)
                                            {
                                                if (attrib != null && attrib.Value != null)
                                                {
                                                    switch (attrib.Name.LocalName)
                                                    {
                                                        case "Value":
                                                            try
                                                            {
                                                                // LR_Linked is sent as a byte of the parsed integer,
                                                                // with no 0/1 normalisation. "2" is sent as 2.
                                                                int o = int.Parse(attrib.Value);

                                                                if (!Send)
                                                                {
                                                                    cmds.Add(new CmdData(57, 5));
                                                                }
                                                                else
                                                                {
                                                                    MWirelessProc.SendCmd_WritePresetMemParamByte(Type, Value, param, (byte)o);
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                                                // For index 7 this reads "Preset7: L & R linked".
                                                                _cmdFailed.Add(String.Format("Preset{0}: {1}", Value, optionName));
                                                            }
                                                            break;
                                                        case "Load":
                                                            bLoad = attrib.Value == "0" ? false : true;
                                                            break;
                                                        case "Lock":
                                                            bLock = attrib.Value == "0" ? false : true;
                                                            break;
                                                        default:
                                                            break;
                                                    }
                                                }
                                            }
                                        }
                                        // Example: LINKED with Lock="1" sets the LRGainLinked lock
                                        // bit, whatever the channel sections set for AfGain.
                                        loadLock.SetParamLoad(loadLockParam, bLoad);
                                        loadLock.SetParamLocked(loadLockParam, bLock);
                                    }

                                    XSection = XAudio.Element("MONOSRC");
                                    if (XSection != null)
                                    {
                                        bool bLoad = false,
                                            bLock = false;

                                        // MONOSRC writes Param.AudioModSource and sets
                                        // LoadLockParam.ModSource, with the option name "Mono
                                        // src".
                                        string optionName = "Mono src";
                                        var param = Preset.Param.AudioModSource;
                                        var loadLockParam = Preset.LoadLockParam.ModSource;

                                        var attributes = XSection.Attributes();
                                        if (attributes != null)
                                        {
                                            foreach (var attrib in attributes)
                                            {
                                                if (attrib != null && attrib.Value != null)
                                                {
                                                    switch (attrib.Name.LocalName)
                                                    {
                                                        case "Value":
                                                            try
                                                            {
                                                                // Example: Value="1" is sent as byte 1, and
                                                                // Value="257" also arrives as 1 after the byte cast.
                                                                int o = int.Parse(attrib.Value);

                                                                if (!Send)
                                                                {
                                                                    cmds.Add(new CmdData(57, 5));
                                                                }
                                                                else
                                                                {
                                                                    // MonoSrc is sent as a byte with no check against
                                                                    // available sources.
                                                                    MWirelessProc.SendCmd_WritePresetMemParamByte(Type, Value, param, (byte)o);
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                                                _cmdFailed.Add(String.Format("Preset{0}: {1}", Value, optionName));
                                                            }
                                                            break;
                                                        case "Load":
                                                            bLoad = attrib.Value == "0" ? false : true;
                                                            break;
                                                        case "Lock":
                                                            bLock = attrib.Value == "0" ? false : true;
                                                            break;
                                                        default:
                                                            break;
                                                    }
                                                }
                                            }
                                        }
                                        loadLock.SetParamLoad(loadLockParam, bLoad);
                                        loadLock.SetParamLocked(loadLockParam, bLock);
                                    }

                                    XSection = XAudio.Element("AUDIOSRC");
                                    if (XSection != null)
                                    {
                                        bool bLoad = false,
                                            bLock = false;

                                        // AUDIOSRC writes Param.AudioInSel and sets
                                        // LoadLockParam.InSel, with the option name "Audio src".
                                        string optionName = "Audio src";
                                        var param = Preset.Param.AudioInSel;
                                        var loadLockParam = Preset.LoadLockParam.InSel;

                                        var attributes = XSection.Attributes();
                                        if (attributes != null)
                                        {
                                            foreach (var attrib in attributes)
                                            {
                                                if (attrib != null && attrib.Value != null)
                                                {
                                                    switch (attrib.Name.LocalName)
                                                    {
                                                        case "Value":
                                                            try
                                                            {
                                                                // Negative text such as "-1" parses and is sent as
                                                                // byte 255.
                                                                int o = int.Parse(attrib.Value);

                                                                if (!Send)
                                                                {
                                                                    cmds.Add(new CmdData(57, 5));
                                                                }
                                                                else
                                                                {
                                                                    // AudioSrc is sent as a byte with no check against
                                                                    // available sources.
                                                                    MWirelessProc.SendCmd_WritePresetMemParamByte(Type, Value, param, (byte)o);
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                                                _cmdFailed.Add(String.Format("Preset{0}: {1}", Value, optionName));
                                                            }
                                                            break;
                                                        case "Load":
                                                            bLoad = attrib.Value == "0" ? false : true;
                                                            break;
                                                        case "Lock":
                                                            bLock = attrib.Value == "0" ? false : true;
                                                            break;
                                                        default:
                                                            break;
                                                    }
                                                }
                                            }
                                        }
                                        loadLock.SetParamLoad(loadLockParam, bLoad);
                                        loadLock.SetParamLocked(loadLockParam, bLock);
                                    }
                                }

                                // Each equalizer filter reads Gain, Freq and, for band-pass, Q.
                                // Frequencies and Q are sent as indexes into the device's tables,
                                // while gains are sent as bytes.
                                var XSectionEqSection = preset.Element("EQUALIZER");

                                // EQUALIZER is optional and independent of MODE and AUDIO. Its
                                // children are looked up in the fixed order LOWPASS, BANDPASS,
                                // HIGHPASS, ON, and that order decides the shared EqCurve bits.
                                if (XSectionEqSection != null)
                                {
                                    XSection = XSectionEqSection.Element("LOWPASS");

                                    if (XSection != null)
                                    {

                                        bool bLoad = false,
                                            bLock = false;

                                        string optionName = "Low Pass";
                                        var param = Preset.Param.EqLpGain;
                                        // freq is filled only by the Freq case, which reloads it
                                        // on every visit; the Gain case never reads it.
                                        int[] freq = null;

                                        // This keeps the index of the last Freq match; -1 means
                                        // none was found. It is reset before each search.
                                        int i = -1;

                                        // LOWPASS, BANDPASS and HIGHPASS all share
                                        // LoadLockParam.EqCurve. The last present section, HIGHPASS if
                                        // there is one, decides the Load and Lock bits for the
                                        // whole equalizer.
                                        var loadLockParam = Preset.LoadLockParam.EqCurve;

                                        var attributes = XSection.Attributes();
                                        if (attributes != null)
                                        {
                                            foreach (var attrib in attributes)
                                            {
                                                if (attrib != null && attrib.Value != null)
                                                {
                                                    switch (attrib.Name.LocalName)
                                                    {
                                                        // Gain has no table or range check, so any integer
                                                        // that parses is written. Example: Gain="3" sends
                                                        // byte 3 to Param.EqLpGain.
                                                        case "Gain":
                                                            try
                                                            {
                                                                param = Preset.Param.EqLpGain;
                                                                int o = int.Parse(attrib.Value);

                                                                if (!Send)
                                                                {
                                                                    cmds.Add(new CmdData(57, 5));
                                                                }
                                                                else
                                                                {
                                                                    // The gain is truncated to a byte and not scaled,
                                                                    // unlike the AUDIO gains. Example: -2 is sent as
                                                                    // 254.
                                                                    MWirelessProc.SendCmd_WritePresetMemParamByte(Type, Value, param, (byte)o);
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                                                // The text ends with the attribute name, as in
                                                                // "Preset7: Low Pass Gain", which is how Gain and
                                                                // Freq failures of one filter are told apart.
                                                                _cmdFailed.Add(String.Format("Preset{0}: {1}", Value, optionName) + " " + attrib.Name.LocalName);
                                                            }
                                                            break;
                                                        case "Freq":
                                                            try
                                                            {
                                                                // Gain and Freq each select their own parameter, so
                                                                // the attribute order does not matter.
                                                                param = Preset.Param.EqLpFreq;

                                                                // The lookup table always comes from transmitter
                                                                // Tx1, whatever the preset. A frequency is accepted
                                                                // only if it appears exactly in that table.
                                                                freq = Device.GetTransmitter(FSProc.TX.TX0).Eq.LowPass.Frequencies;

                                                                // Freq must be an integer: "100.5" fails int.Parse
                                                                // and is reported as "Preset7: Low Pass Freq" in
                                                                // both passes. The table fetch above runs first, so
                                                                // an exception there is reported the same way.
                                                                int o = int.Parse(attrib.Value);

                                                                i = -1;

                                                                // This is a linear scan; the first exact match wins.
                                                                // Example: with a table {100, 200, 400} and Freq
                                                                // "200", index 1 is sent.
                                                                for (int k = 0; k < freq.Count(); k++)
                                                                {
                                                                    if (freq[k] == o)
                                                                    {
                                                                        i = k;
                                                                        break;
                                                                    }
                                                                }

                                                                // Example: with a table {100, 200, 400}, a Freq of
                                                                // 300 leaves i at -1, so nothing is counted or sent
                                                                // and "Preset7: Low Pass Freq" is added.
                                                                if (i != -1)
                                                                {
                                                                    if (!Send)
                                                                    {
                                                                        cmds.Add(new CmdData(57, 5));
                                                                    }
                                                                    else
                                                                    {
                                                                        // The table index is sent, not the frequency. The
                                                                        // byte cast limits usable tables to 256 entries.
                                                                        MWirelessProc.SendCmd_WritePresetMemParamByte(Type, Value, param, (byte)i);
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // An unknown frequency is reported in both modes,
                                                                    // unlike the mode parameters that report only while
                                                                    // counting.
                                                                    _cmdFailed.Add(String.Format("Preset{0}: {1}", Value, optionName) + " " + attrib.Name.LocalName);
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                                                _cmdFailed.Add(String.Format("Preset{0}: {1}", Value, optionName) + " " + attrib.Name.LocalName);
                                                            }
                                                            break;
                                                        case "Load":
                                                            bLoad = attrib.Value == "0" ? false : true;
                                                            break;
                                                        case "Lock":
                                                            bLock = attrib.Value == "0" ? false : true;
                                                            break;
                                                        default:
                                                            break;
                                                    }
                                                }
                                            }
                                        }
                                        // Example: LOWPASS with Load="1" followed by BANDPASS with
                                        // no Load attribute clears the EqCurve load bit again.
                                        loadLock.SetParamLoad(loadLockParam, bLoad);
                                        loadLock.SetParamLocked(loadLockParam, bLock);
                                    }

                                    // BANDPASS writes Param.EqMidGain, Param.EqMidFreq and
                                    // Param.EqMidQ. It is the only filter section that reads Q.
                                    XSection = XSectionEqSection.Element("BANDPASS");

                                    if (XSection != null)
                                    {
                                        bool bLoad = false,
                                            bLock = false;

                                        string optionName = "Band Pass";
                                        var param = Preset.Param.EqMidGain;
                                        int[] freq = null;
                                        double[] q = null;

                                        int i = -1;

                                        // This shares LoadLockParam.EqCurve with LOWPASS and overwrites
                                        // it. Missing Load or Lock attributes reset the bits to
                                        // false.
                                        var loadLockParam = Preset.LoadLockParam.EqCurve;

                                        var attributes = XSection.Attributes();
                                        if (attributes != null)
                                        {
                                            foreach (var attrib in attributes)
                                            {
                                                if (attrib != null && attrib.Value != null)
                                                {
                                                    switch (attrib.Name.LocalName)
                                                    {
                                                        case "Gain":
                                                            try
                                                            {
                                                                param = Preset.Param.EqMidGain;
                                                                // Example: Gain="-4" is sent as byte 252, with no
                                                                // scaling.
                                                                int o = int.Parse(attrib.Value);

                                                                if (!Send)
                                                                {
                                                                    cmds.Add(new CmdData(57, 5));
                                                                }
                                                                else
                                                                {
                                                                    MWirelessProc.SendCmd_WritePresetMemParamByte(Type, Value, param, (byte)o);
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                                                _cmdFailed.Add(String.Format("Preset{0}: {1}", Value, optionName) + " " + attrib.Name.LocalName);
                                                            }
                                                            break;
                                                        case "Freq":
                                                            try
                                                            {
                                                                // Gain, Freq and Q each select their own parameter,
                                                                // so the attribute order does not matter.
                                                                param = Preset.Param.EqMidFreq;

                                                                // The band-pass cell is cast to EqShelvingCell to
                                                                // reach its frequency table. If it is another type,
                                                                // the cast throws and the failure is reported as
                                                                // "Band Pass Freq".
                                                                freq = ((EqShelvingCell)Device.GetTransmitter(FSProc.TX.TX0).Eq.BandPass).Frequencies;

                                                                int o = int.Parse(attrib.Value);

                                                                i = -1;

                                                                // Count() walks the whole length of the table, and
                                                                // the first exact match gives the index that is
                                                                // written.
                                                                for (int k = 0; k < freq.Count(); k++)
                                                                {
                                                                    if (freq[k] == o)
                                                                    {
                                                                        i = k;
                                                                        break;
                                                                    }
                                                                }

                                                                if (i != -1)
                                                                {
                                                                    if (!Send)
                                                                    {
                                                                        cmds.Add(new CmdData(57, 5));
                                                                    }
                                                                    else
                                                                    {
                                                                        MWirelessProc.SendCmd_WritePresetMemParamByte(Type, Value, param, (byte)i);
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    _cmdFailed.Add(String.Format("Preset{0}: {1}", Value, optionName) + " " + attrib.Name.LocalName);
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                                                _cmdFailed.Add(String.Format("Preset{0}: {1}", Value, optionName) + " " + attrib.Name.LocalName);
                                                            }
                                                            break;
                                                        case "Q":
                                                            try
                                                            {
                                                                param = Preset.Param.EqMidQ;

                                                                // The Q table is taken from Tx1's band-pass cell
                                                                // without the cast used for frequencies.
                                                                q = Device.GetTransmitter(FSProc.TX.TX0).Eq.BandPass.Qs;

                                                                // Q is parsed with the invariant culture, so "0.7"
                                                                // uses a dot on any system locale.
                                                                double o = double.Parse(attrib.Value, culture);

                                                                // i is reset here so that a Freq match found earlier
                                                                // in the same BANDPASS cannot stand in for a failed
                                                                // Q lookup.
                                                                i = -1;

                                                                for (int k = 0; k < q.Count(); k++)
                                                                {
                                                                    // This is exact double equality. The file text must
                                                                    // parse to exactly the table value. "0.70" matches a
                                                                    // table entry 0.7, but a rounded value such as
                                                                    // "0.71" for a table entry 0.707 does not.
                                                                    if (q[k] == o)
                                                                    {
                                                                        i = k;
                                                                        break;
                                                                    }
                                                                }

                                                                if (i != -1)
                                                                {
                                                                    if (!Send)
                                                                    {
                                                                        cmds.Add(new CmdData(57, 5));
                                                                    }
                                                                    else
                                                                    {
                                                                        // The index of the matching Q is sent as a byte, not
                                                                        // the Q value.
                                                                        MWirelessProc.SendCmd_WritePresetMemParamByte(Type, Value, param, (byte)i);
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // Example: Q="5" against a table without 5.0 gives
                                                                    // "Preset7: Band Pass Q".
                                                                    _cmdFailed.Add(String.Format("Preset{0}: {1}", Value, optionName) + " " + attrib.Name.LocalName);
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                                                _cmdFailed.Add(String.Format("Preset{0}: {1}", Value, optionName) + " " + attrib.Name.LocalName);
                                                            }
                                                            break;
                                                        case "Load":
                                                            bLoad = attrib.Value == "0" ? false : true;
                                                            break;
                                                        case "Lock":
                                                            bLock = attrib.Value == "0" ? false : true;
                                                            break;
                                                        default:
                                                            break;
                                                    }
                                                }
                                            }
                                        }
                                        loadLock.SetParamLoad(loadLockParam, bLoad);
                                        loadLock.SetParamLocked(loadLockParam, bLock);
                                    }

                                    // HIGHPASS writes Param.EqHpGain and Param.EqHpFreq. Like
                                    // LOWPASS, it has no Q attribute.
                                    XSection = XSectionEqSection.Element("HIGHPASS");

                                    if (XSection != null)
                                    {
                                        bool bLoad = false,
                                            bLock = false;

                                        string optionName = "High Pass";
                                        var param = Preset.Param.EqHpGain;
                                        int[] freq = null;

                                        int i = -1;

                                        // Of the three filter sections, HIGHPASS is processed
                                        // last, so its Load and Lock attributes are the ones that
                                        // end up in loadLock for Eq.
                                        var loadLockParam = Preset.LoadLockParam.EqCurve;

                                        var attributes = XSection.Attributes();
                                        if (attributes != null)
                                        {
                                            foreach (var attrib in attributes)
                                            {
                                                if (attrib != null && attrib.Value != null)
                                                {
                                                    switch (attrib.Name.LocalName)
                                                    {
                                                        case "Gain":
                                                            try
                                                            {
                                                                param = Preset.Param.EqHpGain;
                                                                // Example: Gain="12" is sent as 12, and Gain="-1" as
                                                                // 255 after the byte cast.
                                                                int o = int.Parse(attrib.Value);

                                                                if (!Send)
                                                                {
                                                                    cmds.Add(new CmdData(57, 5));
                                                                }
                                                                else
                                                                {
                                                                    // The gain is truncated to a byte, the same as the
                                                                    // low-pass and band-pass gains.
                                                                    MWirelessProc.SendCmd_WritePresetMemParamByte(Type, Value, param, (byte)o);
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                                                _cmdFailed.Add(String.Format("Preset{0}: {1}", Value, optionName) + " " + attrib.Name.LocalName);
                                                            }
                                                            break;
                                                        case "Freq":
                                                            try
                                                            {
                                                                // As with LOWPASS, the attribute order does not
                                                                // matter.
                                                                param = Preset.Param.EqHpFreq;

                                                                // The high-pass table is taken from the same
                                                                // transmitter, FSProc.TX.TX0, as the low-pass and
                                                                // band-pass tables.
                                                                freq = Device.GetTransmitter(FSProc.TX.TX0).Eq.HighPass.Frequencies;

                                                                int o = int.Parse(attrib.Value);

                                                                i = -1;

                                                                for (int k = 0; k < freq.Count(); k++)
                                                                {
                                                                    if (freq[k] == o)
                                                                    {
                                                                        i = k;
                                                                        break;
                                                                    }
                                                                }

                                                                if (i != -1)
                                                                {
                                                                    if (!Send)
                                                                    {
                                                                        cmds.Add(new CmdData(57, 5));
                                                                    }
                                                                    else
                                                                    {
                                                                        // The index within Tx1's high-pass table is sent,
                                                                        // not the frequency.
                                                                        MWirelessProc.SendCmd_WritePresetMemParamByte(Type, Value, param, (byte)i);
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // For index 7 an unmatched frequency reads "Preset7:
                                                                    // High Pass Freq".
                                                                    _cmdFailed.Add(String.Format("Preset{0}: {1}", Value, optionName) + " " + attrib.Name.LocalName);
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                                                _cmdFailed.Add(String.Format("Preset{0}: {1}", Value, optionName) + " " + attrib.Name.LocalName);
                                                            }
                                                            break;
                                                        case "Load":
                                                            bLoad = attrib.Value == "0" ? false : true;
                                                            break;
                                                        case "Lock":
                                                            bLock = attrib.Value == "0" ? false : true;
                                                            break;
                                                        default:
                                                            break;
                                                    }
                                                }
                                            }
                                        }
                                        loadLock.SetParamLoad(loadLockParam, bLoad);
                                        loadLock.SetParamLocked(loadLockParam, bLock);
                                    }

                                    // ON writes Preset.Param.EqBypass with the parsed integer as
                                    // it is and sets LoadLockParam.EqBypass; no conversion between
                                    // on and bypass happens in this method.
                                    XSection = XSectionEqSection.Element("ON");

                                    if (XSection != null)
                                    {
                                        bool bLoad = false,
                                            bLock = false;

                                        string optionName = "Eq On";
                                        var param = Preset.Param.EqBypass;

                                        var loadLockParam = Preset.LoadLockParam.EqBypass;

                                        var attributes = XSection.Attributes();
                                        if (attributes != null)
                                        {
                                            foreach (var attrib in attributes)
                                            {
                                                if (attrib != null && attrib.Value != null)
                                                {
                                                    switch (attrib.Name.LocalName)
                                                    {
                                                        case "Value":
                                                            try
                                                            {
                                                                int o = int.Parse(attrib.Value);

                                                                if (!Send)
                                                                {
                                                                    cmds.Add(new CmdData(57, 5));
                                                                }
                                                                else
                                                                {
                                                                    // EqOn is sent as a byte of the parsed integer, with
                                                                    // no 0/1 normalisation.
                                                                    MWirelessProc.SendCmd_WritePresetMemParamByte(Type, Value, param, (byte)o);
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                                                // For index 7 this reads "Preset7: Eq On".
                                                                _cmdFailed.Add(String.Format("Preset{0}: {1}", Value, optionName));
                                                            }
                                                            break;
                                                        case "Load":
                                                            bLoad = attrib.Value == "0" ? false : true;
                                                            break;
                                                        case "Lock":
                                                            bLock = attrib.Value == "0" ? false : true;
                                                            break;
                                                        default:
                                                            break;
                                                    }
                                                }
                                            }
                                        }
                                        // The EqBypass bits come only from ON, so the three filter
                                        // sections that share EqCurve do not affect them.
                                        loadLock.SetParamLoad(loadLockParam, bLoad);
                                        loadLock.SetParamLocked(loadLockParam, bLock);
                                    }
                                }

                                // EXTATT is read directly under PRESET, outside AUDIO and
                                // EQUALIZER, and is written whatever the mode code.
                                XSection = preset.Element("EXTATT");

                                // EXTATT writes Param.ExtAttEn as a byte and sets
                                // LoadLockParam.ExtAttEn, with the option name "Ext. Meas. Att.".
                                if (XSection != null)
                                {
                                    bool bLoad = false,
                                bLock = false;

                                    string optionName = "Ext. Meas. Att.";

                                    var param = Preset.Param.ExtAttEn;
                                    var loadLockParam = Preset.LoadLockParam.ExtAttEn;

                                    var attributes = XSection.Attributes();

                                    if (attributes != null)
                                    {
                                        foreach (var attrib in attributes)
                                        {
                                            if (attrib != null && attrib.Value != null)
                                            {
                                                switch (attrib.Name.LocalName)
                                                {
                                                    case "Value":
                                                        try
                                                        {
                                                            // Example: Value="1" sends 1 and Value="0" sends 0;
                                                            // no check limits the value to those two.
                                                            int o = int.Parse(attrib.Value);

                                                            if (!Send)
                                                            {
                                                                cmds.Add(new CmdData(57, 5));
                                                            }
                                                            else
                                                            {
                                                                // The value is truncated to a byte. Example: 300 is
                                                                // sent as 44.
                                                                MWirelessProc.SendCmd_WritePresetMemParamByte(Type, Value, param, (byte)o);
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                                            _cmdFailed.Add(String.Format("Preset{0}: {1}", Value, optionName));
                                                        }
                                                        break;
                                                    case "Load":
                                                        bLoad = attrib.Value == "0" ? false : true;
                                                        break;
                                                    case "Lock":
                                                        bLock = attrib.Value == "0" ? false : true;
                                                        break;
                                                    default:
                                                        break;
                                                }
                                            }
                                        }
                                    }
                                    // Example: EXTATT with Lock="1" and no Load attribute sets the
                                    // ExtAttEn lock bit and clears its load bit.
                                    loadLock.SetParamLoad(loadLockParam, bLoad);
                                    loadLock.SetParamLocked(loadLockParam, bLock);
                                }

                                // DISPLAY is optional. CONTRAST and TIMEOUT are looked up in that
                                // order, and either may appear without the other.
                                var XDisplay = preset.Element("DISPLAY");

                                if (XDisplay != null)
                                {
                                    // CONTRAST and TIMEOUT are children of DISPLAY, as the export
                                    // writes them.
                                    XSection = XDisplay.Element("CONTRAST");

                                    if (XSection != null)
                                    {
                                        bool bLoad = false,
                                            bLock = false;

                                        // Contrast writes Preset.Param.DpyBr, so a "Display
                                        // Contrast" failure refers to that parameter.
                                        string optionName = "Display Contrast";

                                        var param = Preset.Param.DpyBr;
                                        // This shares LoadLockParam.Dpy with TIMEOUT, which is
                                        // processed next and overwrites these bits if present.
                                        var loadLockParam = Preset.LoadLockParam.Dpy;

                                        var attributes = XSection.Attributes();

                                        if (attributes != null)
                                        {
                                            foreach (var attrib in attributes)
                                            {
                                                if (attrib != null && attrib.Value != null)
                                                {
                                                    switch (attrib.Name.LocalName)
                                                    {
                                                        case "Value":
                                                            try
                                                            {
                                                                // Example: Value="200" is sent as 200.
                                                                int o = int.Parse(attrib.Value);

                                                                if (!Send)
                                                                {
                                                                    cmds.Add(new CmdData(57, 5));
                                                                }
                                                                else
                                                                {
                                                                    // The value is truncated to a byte. Example: 256 is
                                                                    // sent as 0.
                                                                    MWirelessProc.SendCmd_WritePresetMemParamByte(Type, Value, param, (byte)o);
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                                                _cmdFailed.Add(String.Format("Preset{0}: {1}", Value, optionName));
                                                            }
                                                            break;
                                                        case "Load":
                                                            bLoad = attrib.Value == "0" ? false : true;
                                                            break;
                                                        case "Lock":
                                                            bLock = attrib.Value == "0" ? false : true;
                                                            break;
                                                        default:
                                                            break;
                                                    }
                                                }
                                            }
                                        }
                                        // If TIMEOUT is absent, these Dpy bits are the ones sent.
                                        loadLock.SetParamLoad(loadLockParam, bLoad);
                                        loadLock.SetParamLocked(loadLockParam, bLock);
                                    }

                                    // TIMEOUT shares LoadLockParam.Dpy with CONTRAST, so
                                    // TIMEOUT's Load and Lock values win when both are present.
                                    XSection = XDisplay.Element("TIMEOUT");

                                    if (XSection != null)
                                    {
                                        bool bLoad = false,
                                            bLock = false;

                                        // Timeout writes Preset.Param.DpyTimeout, with the option
                                        // name "Display Timeout".
                                        string optionName = "Display Timeout";

                                        var param = Preset.Param.DpyTimeout;
                                        var loadLockParam = Preset.LoadLockParam.Dpy;

                                        var attributes = XSection.Attributes();

                                        if (attributes != null)
                                        {
                                            foreach (var attrib in attributes)
                                            {
                                                if (attrib != null && attrib.Value != null)
                                                {
                                                    switch (attrib.Name.LocalName)
                                                    {
                                                        case "Value":
                                                            try
                                                            {
                                                                // Example: Value="30" is sent as 30; no unit
                                                                // conversion happens in this method.
                                                                int o = int.Parse(attrib.Value);

                                                                if (!Send)
                                                                {
                                                                    cmds.Add(new CmdData(57, 5));
                                                                }
                                                                else
                                                                {
                                                                    // The value is truncated to a byte. Example: 260 is
                                                                    // sent as 4.
                                                                    MWirelessProc.SendCmd_WritePresetMemParamByte(Type, Value, param, (byte)o);
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                                                _cmdFailed.Add(String.Format("Preset{0}: {1}", Value, optionName));
                                                            }
                                                            break;
                                                        case "Load":
                                                            bLoad = attrib.Value == "0" ? false : true;
                                                            break;
                                                        case "Lock":
                                                            bLock = attrib.Value == "0" ? false : true;
                                                            break;
                                                        default:
                                                            break;
                                                    }
                                                }
                                            }
                                        }
                                        loadLock.SetParamLoad(loadLockParam, bLoad);
                                        loadLock.SetParamLocked(loadLockParam, bLock);
                                    }
                                }

                                // One load/lock write and one flags write are counted for every
                                // processed preset, whether or not any section is present.
                                // Example: a preset with only a Name attribute and a GROUP Value
                                // counts 2 × (57, 6) and 4 × (57, 5), for 6 commands.
                                try
                                {
                                    // The three closing steps run for every processed preset in
                                    // this order: load/lock, flags, valid. In counting mode they
                                    // add (57, 5), (57, 5) and (57, 6), so the entries for each
                                    // preset end with the same three.
                                    if (!Send)
                                    {
                                        cmds.Add(new CmdData(57, 5));
                                    }
                                    else
                                    {
                                        // This sends the Load and Lock bits collected from all
                                        // sections above. Sections processed later have already
                                        // overwritten bits they share with earlier ones.
                                        MWirelessProc.SendCmd_WritePresetMemLoadLockFlags(Type, Value, loadLock);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure here is reported as "Flags". The visibility flags
                                    // and the valid bit are still attempted.
                                    Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                    // For index 7 this reads "Preset7 Flags".
                                    _cmdFailed.Add(String.Format("Preset{0} Flags", Value));
                                }

                                try
                                {
                                    // The flags write is attempted even when the load/lock write
                                    // above failed, because each closing step has its own try.
                                    if (!Send)
                                    {
                                        cmds.Add(new CmdData(57, 5));
                                    }
                                    else
                                    {
                                        // This sends IsVisible from the Show attribute and IsValid
                                        // false. The preset becomes valid only with the next
                                        // command.
                                        MWirelessProc.SendCmd_WritePresetMemFlags(Type, Value, flags);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // This is reported as "Show" because this write carries the
                                    // visibility taken from the Show attribute.
                                    Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                    _cmdFailed.Add(String.Format("Preset{0} Show", Value));
                                }

                                try
                                {
                                    if (!Send)
                                    {
                                        // Example: three processed presets add six (57, 6) entries
                                        // in total, one at the start and one at the end of each.
                                        cmds.Add(new CmdData(57, 6));
                                    }
                                    else
                                    {
                                        // This is the closing step of the sequence that started
                                        // with valid=false. It runs even if some parameter writes
                                        // above failed; those failures are only listed in
                                        // _cmdFailed.
                                        MWirelessProc.SendCmd_WritePresetValid(Type, Value, true);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteStringToLog(ex, "PreparePresetsCmdList");
                                    // For index 7 this reads "Preset7 Valid true". The next PRESET
                                    // then starts with new flags and loadLock.
                                    _cmdFailed.Add(String.Format("Preset{0} Valid true", Value));
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion Methods 
    }
}
