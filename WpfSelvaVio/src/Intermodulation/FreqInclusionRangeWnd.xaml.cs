/*
 * Edits the frequency ranges to include and to avoid. Each side is split into user-drawn ranges
 * (FreqRange, FreqRangeAvoid) and region channels (ChannelRange, ChannelRangeAvoid). Before the
 * window loads, the caller fills ChannelsFreq, SelRegion, the start/stop/step bounds and the four
 * inclusion and exclusion lists in MHz; Window_Loaded and RefreshChannels scale them to Hz and
 * push them into the four editors. Ranges can also come from transmitter presets read from
 * Norberio_TX.ini at construction, or from an INI or XML ranges file, and can be saved to XML. On
 * OK, CreateInclusionRange and CreateExclusionRange read the editors back in MHz, store the user
 * and channel selections in the four lists, and merge each side into a sorted, non-overlapping
 * RetRanges or RetRangesAvoid before DialogResult is set.
 */
using Brarolio;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Xml.Linq;
using Wpf_SelvaVio.Frequency_Tool;

namespace Wpf_SelvaVio.Intermodulation
{
    /// <summary>
    /// Interaction logic for FreqInclusionRangeWnd.xaml
    /// </summary>
    public partial class FreqInclusionRangeWnd : Window
    {
        #region Properties

        /// <summary>
        /// Channel table keyed by region. RefreshChannels reads the entry for _SelRegion and scales
        /// each start and stop by 1,000,000. It stays null until the caller sets ChannelsFreq; in
        /// that case ContainsKey throws inside RefreshChannels' try, the exception is logged and
        /// both channel editors stay uninitialised.
        /// </summary>
        private Dictionary<String, List<RangeFreq>> _ChannelsFreq;

        /// <summary>
        /// Merged inclusion result in MHz, cleared and refilled in place by CreateInclusionRange.
        /// RetRanges returns this same object, so a caller holding the reference sees every refill.
        /// </summary>
        private List<RangeFreq> _RetRanges;
        /// <summary>
        /// Exclusion counterpart of _RetRanges, cleared and refilled in place by
        /// CreateExclusionRange.
        /// </summary>
        private List<RangeFreq> _RetRangesAvoid;

        /// <summary>
        /// Key into _ChannelsFreq. A null key makes ContainsKey throw; RefreshChannels catches and
        /// logs it, leaving the channel editors unset.
        /// </summary>
        private string _SelRegion;

        /// <summary>
        /// Editor bounds in MHz. Every InitFromRangeList call passes them as (int)(value ×
        /// 1,000,000): 470 MHz becomes 470000000. Only values up to about 2147 MHz fit in the int.
        /// </summary>
        private double _StartFreqMHz;
        private double _StopFreqMHz;
        private double _StepFreqMHz;

        private ObservableCollection<RangeData> _RangeList;
        private ObservableCollection<RangeData> _ChannelRangeList;

        #endregion

        //Fields
        private List<RangeFreq> _FreqInclusionList;
        /// <summary>
        /// Together with _FreqInclusionList above, these hold the user and channel selections in
        /// MHz. The caller sets them before the window loads, Window_Loaded and RefreshChannels
        /// read them, and CreateInclusionRange or CreateExclusionRange replace them with the
        /// editors' current selections.
        /// </summary>
        private List<RangeFreq> _ChannelInclusionList;
        private List<RangeFreq> _FreqExclusionList;
        private List<RangeFreq> _ChannelExclusionList;


        #region Public API
        /// <summary>
        /// Filled only by CreateInclusionRange and CreateExclusionRange, which run on OK and on
        /// save; until then they are the empty lists made by the constructor.
        /// </summary>
        public List<RangeFreq> RetRanges { get { return _RetRanges; } }
        public List<RangeFreq> RetRangesAvoid { get { return _RetRangesAvoid; } }

        /// <summary>
        /// Must be set, together with SelRegion, before the window loads, because Window_Loaded
        /// builds the channel editors from it straight away.
        /// </summary>
        public Dictionary<String, List<RangeFreq>> ChannelsFreq { get { return _ChannelsFreq; } set { _ChannelsFreq = value; } }
        
        /// <summary>
        /// The caller supplies MHz ranges here before showing the window; after OK this holds the
        /// user inclusion editor's selection in MHz. The three lists below follow the same rule for
        /// their editors.
        /// </summary>
        public List<RangeFreq> FreqInclusionList { get { return _FreqInclusionList; } set { _FreqInclusionList = value; } }
        public List<RangeFreq> ChannelInclusionList { get { return _ChannelInclusionList; } set { _ChannelInclusionList = value; } }
        public List<RangeFreq> FreqExclusionList { get { return _FreqExclusionList; } set { _FreqExclusionList = value; } }
        public List<RangeFreq> ChannelExclusionList { get { return _ChannelExclusionList; } set { _ChannelExclusionList = value; } }
        
        /// <summary>
        /// A change after loading takes effect only at the next RefreshChannels, which the country
        /// combo's SelectionChanged triggers.
        /// </summary>
        public String SelRegion { get { return _SelRegion; } set { _SelRegion = value; } }

        /// <summary>
        /// Read at every InitFromRangeList call, so a change after load affects only later
        /// refreshes and file loads, not the editors already built.
        /// </summary>
        public double StartFreq { get { return _StartFreqMHz; } set { _StartFreqMHz = value; } }
        public double StopFreq { get { return _StopFreqMHz; } set { _StopFreqMHz = value; } }
        public double StepFreq { get { return _StepFreqMHz; } set { _StepFreqMHz = value; } }

        #endregion

        /// <summary>
        /// Creates non-null lists so the load and OK paths work even if the caller sets nothing,
        /// and fills both preset combo boxes. ChannelsFreq, SelRegion and the bounds are not known
        /// yet, so editor setup is deferred to Window_Loaded.
        /// </summary>
        public FreqInclusionRangeWnd()
        {
            InitializeComponent();

            _RangeList = new ObservableCollection<RangeData>();
            _ChannelRangeList = new ObservableCollection<RangeData>();

            _RetRanges = new List<RangeFreq>();
            _RetRangesAvoid = new List<RangeFreq>();

            _FreqInclusionList = new List<RangeFreq>();
            _ChannelInclusionList = new List<RangeFreq>();
            _FreqExclusionList = new List<RangeFreq>();
            _ChannelExclusionList = new List<RangeFreq>();

            ChannelRange.SetModify(false);

            // The "-" entry at index 0 has no Tag. While it is selected, the add buttons fall back
            // to AddRange(true) instead of adding a preset.
            cbnAddRangeTx.Items.Add(new ComboBoxItem() { Content = "-" });
            cbnAddRangeTxAvoid.Items.Add(new ComboBoxItem() { Content = "-" });
            cbnAddRangeTx.SelectedIndex = 0;
            cbnAddRangeTxAvoid.SelectedIndex = 0;

            try
            {
                // CodeBase is a URI. It is unescaped and cut after the last '/' to get the folder
                // that holds Norberio_TX.ini.
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                // Get path pointing to the root directory of the build directory used by the application
                string filepath = Uri.UnescapeDataString(uri.Path);
                // Get directory from path
                filepath = filepath.Remove(filepath.LastIndexOf("/") + 1);

                // The preset file is looked up next to the executing assembly. If it is missing or
                // unreadable, LoadIniTxFile logs the error and returns null, and only the "-"
                // entries remain.
                List<RangeFreq> TxIni = LoadIniTxFile(filepath + "Norberio_TX.ini");
                if (TxIni != null)
                {
                    for (int i = 0; i < TxIni.Count; i++)
                    {
                        // Each item keeps its preset RangeFreq, in kHz, in Tag; both combos share
                        // the same object, and neither add handler changes it.
                        cbnAddRangeTx.Items.Add(new ComboBoxItem() { Content = TxIni[i].Name, Tag = TxIni[i] });
                        cbnAddRangeTxAvoid.Items.Add(new ComboBoxItem() { Content = TxIni[i].Name, Tag = TxIni[i] });

                    }
                }


            }
            catch (Exception ex)
            {
                // The error is only logged; the window still opens with whatever presets were
                // added before the failure.
                Log.WriteStringToLog(ex);
            }
        }

        /// <summary>
        /// Entry point used by Window_Loaded; it does nothing beyond RefreshChannels.
        /// </summary>
        private void InitChannels()
        {
            RefreshChannels();
        }

        /// <summary>
        /// Rebuilds both channel editors from _ChannelsFreq[_SelRegion] and re-applies the stored
        /// channel inclusion and exclusion lists. Each channel gets "Ch " before its name, and its
        /// MHz bounds are scaled to Hz: name "21" at 470–478 gives "Ch 21", 470000000–478000000. A
        /// region absent from the dictionary gives both editors an empty channel set. Any exception
        /// is logged and stops the refresh at that point.
        /// </summary>
        private void RefreshChannels()
        {
            List<RangeFreq> Channels = new List<RangeFreq>();
            try
            {

                _ChannelRangeList.Clear();

                if (_ChannelsFreq.ContainsKey(_SelRegion))
                {
                    List<RangeFreq> Freq = _ChannelsFreq[_SelRegion];
                    for (int i = 0; i < Freq.Count(); i++)
                    {
                        RangeFreq r = new RangeFreq("Ch " + Freq[i].Name, Freq[i].StartFreq * 1000000f, Freq[i].StopFreq * 1000000f, 0, false);
                        Channels.Add(r);
                    }
                }

                // Both editors get the same channel set. Which channels count as included or
                // avoided comes only from the SettingFromRangeList calls below, which run after
                // InitFromRangeList, so the selections are applied to the freshly built set.
                ChannelRange.InitFromRangeList(Channels, (int)(_StartFreqMHz * 1000000f), (int)(_StopFreqMHz * 1000000f), (int)(_StepFreqMHz * 1000000f), false);
                ChannelRangeAvoid.InitFromRangeList(Channels, (int)(_StartFreqMHz * 1000000f), (int)(_StopFreqMHz * 1000000f), (int)(_StepFreqMHz * 1000000f), false);

                List<RangeFreq> Ranges = new List<RangeFreq>();
                // The stored selections are in MHz and their names are dropped. They are scaled to
                // Hz to match the channel bounds; a null list gives an empty selection.
                if(_ChannelInclusionList != null)
                {                    
                    for(int i = 0; i < _ChannelInclusionList.Count(); i++)
                    {
                        RangeFreq r = new RangeFreq("", _ChannelInclusionList[i].StartFreq * 1000000f, _ChannelInclusionList[i].StopFreq * 1000000f, 0, false);
                        Ranges.Add(r);
                    }
                }
                ChannelRange.SettingFromRangeList(Ranges);
                

                // The same conversion for the avoid side, applied to ChannelRangeAvoid.
                Ranges = new List<RangeFreq>();
                if (_ChannelExclusionList != null)
                {
                    for (int i = 0; i < _ChannelExclusionList.Count(); i++)
                    {
                        RangeFreq r = new RangeFreq("", _ChannelExclusionList[i].StartFreq * 1000000f, _ChannelExclusionList[i].StopFreq * 1000000f, 0, false);
                        Ranges.Add(r);
                    }
                }
                ChannelRangeAvoid.SettingFromRangeList(Ranges);
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        /// <summary>
        /// Runs once the caller has set the properties, so this is where the caller's MHz data
        /// first reaches the editors. The channel editors are built first, then each user editor
        /// gets its list scaled to Hz: 470.5–480 MHz becomes 470500000–480000000.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitChannels();

            // The same Hz list feeds both InitFromRangeList and SettingFromRangeList for the user
            // editor; a null inclusion list gives an empty one.
            List<RangeFreq> FreqList = new List<RangeFreq>();
            if(_FreqInclusionList != null)
            {
                for(int i = 0; i < _FreqInclusionList.Count(); i++)
                {
                    RangeFreq r = new RangeFreq("", _FreqInclusionList[i].StartFreq * 1000000f, _FreqInclusionList[i].StopFreq * 1000000f, 0, false);
                    FreqList.Add(r);
                }
            }
            FreqRange.InitFromRangeList(FreqList, (int)(_StartFreqMHz * 1000000f), (int)(_StopFreqMHz * 1000000f), (int)(_StepFreqMHz * 1000000f), true);
            FreqRange.SettingFromRangeList(FreqList);

            // The exclusion side repeats the conversion for FreqRangeAvoid from
            // _FreqExclusionList.
            FreqList = new List<RangeFreq>();
            if (_FreqExclusionList != null)
            {
                for (int i = 0; i < _FreqExclusionList.Count(); i++)
                {
                    RangeFreq r = new RangeFreq("", _FreqExclusionList[i].StartFreq * 1000000f, _FreqExclusionList[i].StopFreq * 1000000f, 0, false);
                    FreqList.Add(r);
                }
            }
            FreqRangeAvoid.InitFromRangeList(FreqList, (int)(_StartFreqMHz * 1000000f), (int)(_StopFreqMHz * 1000000f), (int)(_StepFreqMHz * 1000000f), true);
            FreqRangeAvoid.SettingFromRangeList(FreqList);
        }

        /// <summary>
        /// Rebuilds the channel editors and re-applies _ChannelInclusionList and
        /// _ChannelExclusionList. Those lists change only on OK or save, so the channel selection
        /// reverts to its last committed state.
        /// </summary>
        private void cbnSelectCountry_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RefreshChannels();
        }

        /// <summary>
        /// Tag holds the preset in kHz. The int cast applies before the ×1000, so any fractional
        /// kHz is dropped: 470500.7 kHz becomes 470500000 Hz. The product is an int, so only
        /// presets up to 2147483 kHz fit. With no preset chosen, AddRange(true) adds a default row.
        /// </summary>
        private void btnAddRange_Click(object sender, RoutedEventArgs e)
        {
            if(cbnAddRangeTx.SelectedItem != null && ((ComboBoxItem)cbnAddRangeTx.SelectedItem).Tag != null)
            {
                RangeFreq r = (RangeFreq)((ComboBoxItem)cbnAddRangeTx.SelectedItem).Tag;
                FreqRange.AddRange(r.Name, (int)r.StartFreq * 1000, (int)r.StopFreq * 1000, true);
            }
            else
            {
                FreqRange.AddRange(true);
            }
        }

        /// <summary>
        /// Same as btnAddRange_Click, but for the avoid editor and its own preset combo.
        /// </summary>
        private void btnAddRangeAvoid_Click(object sender, RoutedEventArgs e)
        {
            if (cbnAddRangeTxAvoid.SelectedItem != null && ((ComboBoxItem)cbnAddRangeTxAvoid.SelectedItem).Tag != null)
            {
                RangeFreq r = (RangeFreq)((ComboBoxItem)cbnAddRangeTxAvoid.SelectedItem).Tag;
                FreqRangeAvoid.AddRange(r.Name, (int)r.StartFreq * 1000, (int)r.StopFreq * 1000, true);
            }
            else
            {
                FreqRangeAvoid.AddRange(true);
            }
        }

        /// <summary>
        /// Reads presets from lines that start with Descr=, FSTART_MHZ= or FSTOP_MHZ=, matched
        /// case-sensitively with no leading spaces. iStep tracks progress: Descr= sets it to 1,
        /// each parsed start adds 1, and a stop adds a preset only when iStep is exactly 2, meaning
        /// one good start since the last name. A failed start leaves iStep at 1, and a second start
        /// makes it 3; either way that block is skipped. Returns null if the file can't be opened
        /// or read.
        /// </summary>
        private List<RangeFreq> LoadIniTxFile(string sPath)
        {
            try
            {
                List<RangeFreq> RangeList = null;
                string sName = "";
                // These initial values never reach a preset. iStep reaches 2 only through a
                // successful start parse, which overwrites dStart, and dStop is parsed on the very
                // line that adds.
                double dStart = 400000;
                double dStop = 910000;

                int iStep = 0;
                using (StreamReader sr = File.OpenText(sPath))
                {
                    RangeList = new List<RangeFreq>();

                    string sLine = "";
                    while ((sLine = (sr.ReadLine())) != null)
                    {
                        if (sLine.IndexOf("Descr=") == 0)
                        {
                            // Replace removes every occurrence, so Descr="Mic 1" gives the name
                            // Mic 1 with all quotes gone.
                            sName = sLine.Replace("Descr=", "").Replace("\"", "");
                            iStep = 1;
                        }
                        else if (sLine.IndexOf("FSTART_MHZ=") == 0)
                        {
                            try
                            {
                                // double.Parse uses the invariant culture, so the file uses '.'
                                // as the decimal separator. Example: "470.5" gives 470500 kHz.
                                dStart = (double.Parse(sLine.Replace("FSTART_MHZ=", ""), CultureInfo.InvariantCulture)) * 1000;
                                iStep += 1;
                            }
                            catch (Exception ex)
                            {
                                Log.WriteStringToLog(ex);
                            }

                        }
                        else if (sLine.IndexOf("FSTOP_MHZ=") == 0)
                        {
                            try
                            {
                                // Same conversion as the start: "FSTOP_MHZ=790" gives 790000 kHz.
                                dStop = (double.Parse(sLine.Replace("FSTOP_MHZ=", ""), CultureInfo.InvariantCulture)) * 1000;

                                // iStep is not reset after the add. A further FSTOP_MHZ line
                                // before the next Descr= adds another preset with the same name
                                // and start.
                                if (iStep == 2)
                                    RangeList.Add(new RangeFreq(sName, dStart, dStop, 0, false));
                            }
                            catch (Exception ex)
                            {
                                Log.WriteStringToLog(ex);
                            }

                        }
                    }
                }

                // The list is empty, not null, when the file holds no complete preset.
                return RangeList;
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
                return null;
            }
        }

        /// <summary>
        /// Collects "range" lines from one kind of section: lines under [allowed] when allowed is
        /// true, lines under [forbidden] when it is false. Lines before any such header are ignored
        /// because the flag starts false. A taken line needs an '=' and exactly two comma-separated
        /// integers, each scaled ×1000: "Range1=470000,790000" gives 470000000–790000000, the Hz
        /// scale of the other InitFromRangeList inputs. A bad line is logged and skipped; a file
        /// error shows a message box and returns null.
        /// </summary>
        private List<RangeFreq> LoadIniRangeFile(string sPath, bool allowed = true)
        {
            try
            {
                List<RangeFreq> RangeList = null;
                using (StreamReader sr = File.OpenText(sPath))
                {
                    string s;
                    bool allowedorfrobiden = false;
                    RangeList = new List<RangeFreq>();

                    while ((s = (sr.ReadLine())) != null)
                    {

                        // Headers are compared after trimming and lowercasing. Any other header
                        // leaves the flag as it was, so its range lines follow the state set by
                        // the previous allowed or forbidden header.
                        if (s.Trim().ToLower() == "[allowed]" || s.Trim().ToLower() == "[forbidden]")
                        {
                            if (s.Trim().ToLower() == "[allowed]")
                            {
                                allowedorfrobiden = allowed;
                            }
                            else
                            {
                                allowedorfrobiden = !allowed;
                                
                            }
                        }
                        else if (s.Trim().ToLower().IndexOf("range") == 0)
                        {
                            if (allowedorfrobiden)
                            {
                                try
                                {
                                    if (s.IndexOf("=") > 0)
                                    {
                                        s = s.Remove(0, s.IndexOf("=") + 1);
                                        // int.Parse accepts surrounding spaces, so "470000,
                                        // 790000" works. A third value makes the count differ from
                                        // 2, and the line is dropped without a log entry.
                                        string[] sSt = s.Split(',');

                                        if ((sSt.Count()) == 2)
                                        {
                                            // Names are left empty; only the bounds come from the
                                            // file.
                                            RangeList.Add(new RangeFreq("", int.Parse(sSt[0]) * 1000, int.Parse(sSt[1]) * 1000, 0, false));
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteStringToLog(ex);
                                }
                            }
                        }
                    }

                }

                return RangeList;
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
                string sMessage = "Load Ini failed";
                System.Windows.MessageBox.Show(this, sMessage, "Range", MessageBoxButton.OK, MessageBoxImage.Error);
                
                return null;
            }
        }

        /// <summary>
        /// Chooses the loader by extension. Only a name whose first ".ini" (case-sensitive) forms
        /// its last four characters takes the INI path; anything else, .xranges included, goes to
        /// LoadRangeFile. The INI path reads the file twice, once per section kind, and fills only
        /// the user editors; the channel editors keep their state.
        /// </summary>
        private void m_btnLoadRange_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog();
            dialog.Filter = "Ranges file |*.xranges;*.ini";
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (dialog.FileName.IndexOf(".ini") == (dialog.FileName.Length -4))
                {
                    
                    List<RangeFreq> RangeList;
                    
                    RangeList = LoadIniRangeFile(dialog.FileName, true);
                    if(RangeList != null)
                    {
                        // _FreqInclusionList now holds the file's Hz values instead of MHz.
                        // CreateInclusionRange replaces it with the editor's MHz selection before
                        // OK or save reads it.
                        _FreqInclusionList = RangeList;
                        FreqRange.InitFromRangeList(RangeList, (int)(_StartFreqMHz * 1000000f), (int)(_StopFreqMHz * 1000000f), (int)(_StepFreqMHz * 1000000f), true);
                        FreqRange.SettingFromRangeList(_FreqInclusionList);                        
                    }

                    
                    // The second pass reads the [forbidden] lines. A null result, from a read
                    // failure, leaves the exclusion editor and list unchanged.
                    RangeList = LoadIniRangeFile(dialog.FileName, false);
                    if (RangeList != null)
                    {
                        _FreqExclusionList = RangeList;
                        FreqRangeAvoid.InitFromRangeList(RangeList, (int)(_StartFreqMHz * 1000000f), (int)(_StopFreqMHz * 1000000f), (int)(_StepFreqMHz * 1000000f), true);
                        FreqRangeAvoid.SettingFromRangeList(_FreqExclusionList);
                    }

                }
                else
                {
                    LoadRangeFile(dialog.FileName);
                }
            }
        }

        private void m_btnSaveRange_Click(object sender, RoutedEventArgs e)
        {
            // Saving always uses the XML format; INI files can be loaded but not written.
            var dialog = new SaveFileDialog();
            dialog.Filter = "Ranges file (*.xranges)|*.xranges";
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                SaveRangeFile(dialog.FileName);
            }
        }

        /// <summary>
        /// Reads the XML written by SaveRangeFile: a RangeFile root with Format "1" and up to four
        /// sections of Range elements, each with Descr, StartFreqHZ and StopFreqHZ. An absent
        /// section leaves its editor untouched. A missing Format attribute, bad XML or a
        /// non-integer frequency throws, shows the message and returns false; sections handled
        /// before the failure stay applied. Another Format value loads nothing yet returns true.
        /// The four stored lists are not changed here; they pick up the loaded ranges from the
        /// editors on OK or save.
        /// </summary>
        private bool LoadRangeFile(string filepath)
        {
            try
            {
                XDocument doc;
                using (StreamReader reader = new StreamReader(new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.Read)))
                {
                    doc = XDocument.Load(reader);
                }

                XElement info = doc.Element("RangeFile");
                // With no Format attribute, Attribute returns null, and .Value throws into the
                // catch below.
                if (info != null && info.Attribute("Format").Value == "1")
                {
                    XElement File = info.Element("UserRangeIncluded");
                    if (File != null)
                    {
                        IEnumerable<XElement> GridView = File.Elements("Range");
                        if (GridView != null)
                        {
                            List<RangeFreq> RangeList = new List<RangeFreq>();

                            foreach (XElement bar in GridView)
                            {
                                IEnumerable<XAttribute> Attributes = bar.Attributes();

                                // XML forbids duplicate attribute names, so Attr reaches 3 only
                                // when all three attributes are present. A Range missing one is
                                // skipped; other attributes are ignored.
                                int Attr = 0;
                                string sDescr = "";
                                int iStartFreqHZ = 0;
                                int iStopFreqHZ = 0;

                                foreach (XAttribute fas in Attributes)
                                {
                                    switch (fas.Name.LocalName)
                                    {
                                        case "Descr":
                                            sDescr = fas.Value;
                                            Attr += 1;
                                            break;
                                        case "StartFreqHZ":
                                            // A value that is not an integer, or above
                                            // int.MaxValue, throws and ends the whole load at this
                                            // point.
                                            iStartFreqHZ = int.Parse(fas.Value);
                                            Attr += 1;
                                            break;
                                        case "StopFreqHZ":
                                            iStopFreqHZ = int.Parse(fas.Value);
                                            Attr += 1;
                                            break;
                                    }
                                }
                                if (Attr == 3)
                                {
                                    RangeFreq r = new RangeFreq(sDescr, iStartFreqHZ, iStopFreqHZ, 0, false);
                                    RangeList.Add(r);
                                }
                            }
                            // The user inclusion editor is rebuilt from the file's ranges, which
                            // are in Hz and keep their descriptions.
                            FreqRange.InitFromRangeList(RangeList, (int)(_StartFreqMHz * 1000000f), (int)(_StopFreqMHz * 1000000f), (int)(_StepFreqMHz * 1000000f), true);
                            FreqRange.SettingFromRangeList(RangeList);
                        }
                    }


                    File = info.Element("ChRangeIncluded");
                    if (File != null)
                    {
                        IEnumerable<XElement> GridView = File.Elements("Range");
                        if (GridView != null)
                        {
                            List<RangeFreq> RangeList = new List<RangeFreq>();

                            foreach (XElement bar in GridView)
                            {
                                IEnumerable<XAttribute> Attributes = bar.Attributes();

                                int Attr = 0;
                                string sDescr = "";
                                int iStartFreqHZ = 0;
                                int iStopFreqHZ = 0;

                                foreach (XAttribute fas in Attributes)
                                {
                                    switch (fas.Name.LocalName)
                                    {
                                        case "Descr":
                                            sDescr = fas.Value;
                                            Attr += 1;
                                            break;
                                        case "StartFreqHZ":
                                            iStartFreqHZ = int.Parse(fas.Value);
                                            Attr += 1;
                                            break;
                                        case "StopFreqHZ":
                                            iStopFreqHZ = int.Parse(fas.Value);
                                            Attr += 1;
                                            break;
                                    }
                                }
                                if (Attr == 3)
                                {
                                    RangeFreq r = new RangeFreq(sDescr, iStartFreqHZ, iStopFreqHZ, 0, false);
                                    RangeList.Add(r);
                                }
                            }
                            
                            // Channel sections call only SettingFromRangeList. The file's ranges
                            // are applied to the channel set built by RefreshChannels instead of
                            // replacing it.
                            ChannelRange.SettingFromRangeList(RangeList);
                        }
                    }


                    File = info.Element("UserRangeAvoid");
                    if (File != null)
                    {
                        IEnumerable<XElement> GridView = File.Elements("Range");
                        if (GridView != null)
                        {
                            List<RangeFreq> RangeList = new List<RangeFreq>();

                            foreach (XElement bar in GridView)
                            {
                                IEnumerable<XAttribute> Attributes = bar.Attributes();

                                int Attr = 0;
                                string sDescr = "";
                                int iStartFreqHZ = 0;
                                int iStopFreqHZ = 0;

                                foreach (XAttribute fas in Attributes)
                                {
                                    switch (fas.Name.LocalName)
                                    {
                                        case "Descr":
                                            sDescr = fas.Value;
                                            Attr += 1;
                                            break;
                                        case "StartFreqHZ":
                                            iStartFreqHZ = int.Parse(fas.Value);
                                            Attr += 1;
                                            break;
                                        case "StopFreqHZ":
                                            iStopFreqHZ = int.Parse(fas.Value);
                                            Attr += 1;
                                            break;
                                    }
                                }
                                if (Attr == 3)
                                {
                                    RangeFreq r = new RangeFreq(sDescr, iStartFreqHZ, iStopFreqHZ, 0, false);
                                    RangeList.Add(r);
                                }
                            }
                            // The avoid user editor is rebuilt in the same way as FreqRange above.
                            FreqRangeAvoid.InitFromRangeList(RangeList, (int)(_StartFreqMHz * 1000000f), (int)(_StopFreqMHz * 1000000f), (int)(_StepFreqMHz * 1000000f), true);
                            FreqRangeAvoid.SettingFromRangeList(RangeList);
                        }
                    }


                    File = info.Element("ChRangeAvoid");
                    if (File != null)
                    {
                        IEnumerable<XElement> GridView = File.Elements("Range");
                        if (GridView != null)
                        {
                            List<RangeFreq> RangeList = new List<RangeFreq>();

                            foreach (XElement bar in GridView)
                            {
                                IEnumerable<XAttribute> Attributes = bar.Attributes();

                                int Attr = 0;
                                string sDescr = "";
                                int iStartFreqHZ = 0;
                                int iStopFreqHZ = 0;

                                foreach (XAttribute fas in Attributes)
                                {
                                    switch (fas.Name.LocalName)
                                    {
                                        case "Descr":
                                            sDescr = fas.Value;
                                            Attr += 1;
                                            break;
                                        case "StartFreqHZ":
                                            iStartFreqHZ = int.Parse(fas.Value);
                                            Attr += 1;
                                            break;
                                        case "StopFreqHZ":
                                            iStopFreqHZ = int.Parse(fas.Value);
                                            Attr += 1;
                                            break;
                                    }
                                }
                                if (Attr == 3)
                                {
                                    RangeFreq r = new RangeFreq(sDescr, iStartFreqHZ, iStopFreqHZ, 0, false);
                                    RangeList.Add(r);
                                }
                            }
                            // As with ChannelRange, only the selection is applied to the existing
                            // channel set.
                            ChannelRangeAvoid.SettingFromRangeList(RangeList);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
                // The exception message is shown, and the caller gets false.
                System.Windows.MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Commits the editors into the four MHz lists through CreateInclusionRange and
        /// CreateExclusionRange, which also refreshes RetRanges and RetRangesAvoid. It then writes
        /// each list in Hz in the layout LoadRangeFile reads. Each value is MHz × 1,000,000
        /// truncated to int, so 470.5 MHz is written as 470500000. Any exception is logged and
        /// shown, and the method returns false.
        /// </summary>
        private bool SaveRangeFile(string filepath)
        {
            try
            {
                CreateInclusionRange();
                CreateExclusionRange();


                XDocument doc = new XDocument();

                // The cast needs the application's main window to be a MainWindow; otherwise it
                // throws into the catch below and nothing is written.
                doc.Add(new XComment(string.Format("This file is generated by {0}", (((MainWindow)System.Windows.Application.Current.MainWindow).ProductName))));
                XElement file = new XElement("RangeFile");    // create a top-level element
                file.Add(new XAttribute("Format", "1"));

                // Every section is written even when its list is empty, so loading the file back
                // passes an empty list to that editor instead of skipping it.
                XElement File = new XElement("UserRangeIncluded"); ;
                List<RangeFreq> RangeList = _FreqInclusionList;

                if (RangeList != null)
                {
                    for (int i = 0; i < RangeList.Count; i++)
                    {
                        XElement fs = new XElement("Range");
                        fs.Add(new XAttribute("Descr", RangeList[i].Name));
                        fs.Add(new XAttribute("StartFreqHZ", (int)(RangeList[i].StartFreq * 1000000)));
                        fs.Add(new XAttribute("StopFreqHZ", (int)(RangeList[i].StopFreq * 1000000)));

                        File.Add(fs);
                    }
                }
                
                file.Add(File);

                // Channel selections are written like user ranges; on load they only select within
                // the current region's channel set.
                File = new XElement("ChRangeIncluded"); ;
                RangeList = _ChannelInclusionList;

                if (RangeList != null)
                {
                    for (int i = 0; i < RangeList.Count; i++)
                    {
                        XElement fs = new XElement("Range");
                        fs.Add(new XAttribute("Descr", RangeList[i].Name));
                        fs.Add(new XAttribute("StartFreqHZ", (int)(RangeList[i].StartFreq * 1000000)));
                        fs.Add(new XAttribute("StopFreqHZ", (int)(RangeList[i].StopFreq * 1000000)));

                        File.Add(fs);
                    }
                }
                file.Add(File);

                File = new XElement("UserRangeAvoid"); ;
                RangeList = _FreqExclusionList;

                if (RangeList != null)
                {
                    for (int i = 0; i < RangeList.Count; i++)
                    {
                        XElement fs = new XElement("Range");
                        fs.Add(new XAttribute("Descr", RangeList[i].Name));
                        fs.Add(new XAttribute("StartFreqHZ", (int)(RangeList[i].StartFreq * 1000000)));
                        fs.Add(new XAttribute("StopFreqHZ", (int)(RangeList[i].StopFreq * 1000000)));

                        File.Add(fs);
                    }
                }
                file.Add(File);

                File = new XElement("ChRangeAvoid"); ;
                RangeList = _ChannelExclusionList;

                if (RangeList != null)
                {
                    for (int i = 0; i < RangeList.Count; i++)
                    {
                        XElement fs = new XElement("Range");
                        fs.Add(new XAttribute("Descr", RangeList[i].Name));
                        fs.Add(new XAttribute("StartFreqHZ", (int)(RangeList[i].StartFreq * 1000000)));
                        fs.Add(new XAttribute("StopFreqHZ", (int)(RangeList[i].StopFreq * 1000000)));

                        File.Add(fs);
                    }
                }
                file.Add(File);

                doc.Add(file);

                if (System.IO.File.Exists(filepath))
                {
                    System.IO.File.Delete(filepath);
                }

                doc.Save(filepath);

                System.Windows.MessageBox.Show("File Saved", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
                System.Windows.MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Commits both sides before setting DialogResult. Setting it to true closes a window
        /// opened with ShowDialog, after which the caller reads RetRanges, RetRangesAvoid and the
        /// four lists. Closing any other way leaves them as they were at the last commit.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            CreateInclusionRange();
            CreateExclusionRange();

            DialogResult = true;
        }

        /// <summary>
        /// Reads the user and channel selections in MHz and saves them as _FreqInclusionList and
        /// _ChannelInclusionList. It then merges both into _RetRanges, sorted by start, with
        /// overlapping or touching ranges joined. Example: user 470–500 and 600–610 with channel
        /// 490–520 give 470–520 and 600–610. With nothing selected, _RetRanges ends empty.
        /// </summary>
        private void CreateInclusionRange()
        {
            _RetRanges.Clear();

            List<RangeFreq> r1 = FreqRange.GetSelectedRangeMhz();
            List<RangeFreq> r2 = ChannelRange.GetSelectedRangeMhz();



            // Copies are stored because the r1 objects themselves go into Ranges and may have
            // StopFreq extended by the merge; the copies keep the user list exactly as selected.
            _FreqInclusionList = new List<RangeFreq>();

            for(int i = 0; i < r1.Count; i++)
            {
                _FreqInclusionList.Add(new RangeFreq(r1[i].Name, r1[i].StartFreq, r1[i].StopFreq, 0, false));
            }

            // r2 is stored as it is; only copies of its entries join r1, so the merge never alters
            // it.
            _ChannelInclusionList = r2;

            List<RangeFreq> Ranges = new List<RangeFreq>();

            for (int i = 0 ; i < r2.Count; i++)
            {
                r1.Add(new RangeFreq(r2[i].Name, r2[i].StartFreq, r2[i].StopFreq, 0, false));
            }

            // Selection sort: each pass moves the entry with the smallest StartFreq (the last one
            // among ties, because of <=) into Ranges. Only starts at or below 1000000 are
            // accepted; if none remain, index stays -1 and the loop stops, leaving those entries
            // out. The same break covers an empty r1, where RemoveAt(-1) would otherwise throw.
            do
            {
                double minFreq = 1000000;
                int index = -1;
                for (int i = 0; i < r1.Count; i++)
                {
                    if(r1[i].StartFreq <= minFreq)
                    {
                        minFreq = r1[i].StartFreq;
                        index = i;
                    }
                }
                if (index == -1)
                    break;
                Ranges.Add(r1[index]);
                r1.RemoveAt(index);
            } while (r1.Count > 0);

            // After sorting, a neighbour whose start is at or below the current stop is folded in,
            // keeping the larger stop: 470–600 with 480–500 gives 470–600, and 470–500 with
            // 500–510 gives 470–510. The scan restarts after each fold and ends when a full pass
            // joins nothing.
            bool bJoin = false;

            do
            {
                bJoin = false;
                for (int i = 0; i < Ranges.Count - 1; i++)
                {
                    if (Ranges[i].StopFreq >= Ranges[i + 1].StartFreq)
                    {
                        if (Ranges[i].StopFreq <= Ranges[i + 1].StopFreq)
                        {
                            Ranges[i].StopFreq = Ranges[i + 1].StopFreq;
                        }
                        Ranges.RemoveAt(i + 1);
                        bJoin = true;
                        break;
                    }
                }
            }
            while (bJoin == true);

            // Entries are copied into the existing list instead of replacing it, so the reference
            // returned by RetRanges stays current.
            for (int i = 0; i < Ranges.Count; i++)
            {
                _RetRanges.Add(Ranges[i]);
            }
        }

        /// <summary>
        /// Same steps as CreateInclusionRange for the avoid editors, filling _FreqExclusionList,
        /// _ChannelExclusionList and _RetRangesAvoid with the same sort bound and join rules.
        /// Example: 500–510 and 505–520 become 500–520.
        /// </summary>
        private void CreateExclusionRange()
        {
            _RetRangesAvoid.Clear();


            List<RangeFreq> r1 = FreqRangeAvoid.GetSelectedRangeMhz();
            List<RangeFreq> r2 = ChannelRangeAvoid.GetSelectedRangeMhz();

            // Copies again protect the stored user list from the StopFreq changes made during the
            // merge.
            _FreqExclusionList = new List<RangeFreq>();

            for (int i = 0; i < r1.Count; i++)
            {
                _FreqExclusionList.Add(new RangeFreq(r1[i].Name, r1[i].StartFreq, r1[i].StopFreq, 0, false));
            }

            _ChannelExclusionList = r2;

            List<RangeFreq> Ranges = new List<RangeFreq>();




            for (int i = 0; i < r2.Count; i++)
            {
                r1.Add(new RangeFreq(r2[i].Name, r2[i].StartFreq, r2[i].StopFreq, 0, false));
            }

            do
            {
                double minFreq = 1000000;
                int index = -1;
                for (int i = 0; i < r1.Count; i++)
                {                    
                    if (r1[i].StartFreq <= minFreq)
                    {
                        minFreq = r1[i].StartFreq;
                        index = i;
                    }
                }
                if (index == -1)
                    break;
                Ranges.Add(r1[index]);
                r1.RemoveAt(index);
            } while (r1.Count > 0);

            bool bJoin = false;   

            do
            {
                bJoin = false;
                for (int i = 0; i < Ranges.Count - 1; i++)
                {
                    if (Ranges[i].StopFreq >= Ranges[i + 1].StartFreq)
                    {
                        if (Ranges[i].StopFreq <= Ranges[i + 1].StopFreq)
                        {
                            Ranges[i].StopFreq = Ranges[i + 1].StopFreq;
                        }
                        Ranges.RemoveAt(i + 1);
                        bJoin = true;
                        break;
                    }
                }
            }
            while (bJoin == true);

            for (int i = 0; i < Ranges.Count; i++)
            {
                _RetRangesAvoid.Add(Ranges[i]);
            }
        }

        /// <summary>
        /// Bindable row model with start and stop values, their bounds and a step. Every setter
        /// raises PropertyChanged with its own property name.
        /// </summary>
        public class RangeData : INotifyPropertyChanged
        {
            public enum RangeDataType
            {
                Range,
                Single
            }

            /// <summary>
            /// Static and filled once by the static constructor, so every instance's ListRangeTypes
            /// returns the same two-entry list, Range then Single.
            /// </summary>
            protected static List<RangeDataType> _rangeData;
            public List<RangeDataType> ListRangeTypes { get { return _rangeData; } }

            static RangeData()
            {
                _rangeData = new List<RangeDataType>();

                _rangeData.Add(RangeDataType.Range);
                _rangeData.Add(RangeDataType.Single);
            }

            private string _Name = "";
            public string Name
            {
                get { return _Name; }
                set
                {
                    _Name = value;
                    OnPropertyChanged("Name");
                }
            }

            /// <summary>
            /// The empty delegate keeps PropertyChanged non-null, so OnPropertyChanged can raise it
            /// with no check.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged = delegate { };

            private bool _IsEditable;
            private bool _IsSelected;

            private double _FreqStartMinValueMHz;
            private double _FreqStartMaxValueMHz;
            private double _FreqStartValueMHz;

            private double _FreqStopMinValueMHz;
            private double _FreqStopMaxValueMHz;
            private double _FreqStopValueMHz;

            private double _FreqValueStepMHz;

            private RangeDataType _RangeType;

            public bool IsSelected
            {
                get { return _IsSelected; }
                set
                {
                    _IsSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }

            public bool IsEditable
            {
                get { return _IsEditable; }
                set
                {
                    OnPropertyChanged("IsEditable");
                }
            }
            private bool _IsStopFreqVisible = true;
            /// <summary>
            /// Read-only here; it changes only through the RangeType setter, which also raises its
            /// notification.
            /// </summary>
            public bool IsStopFreqVisible
            {
                get { return _IsStopFreqVisible; }
            }
            public double MinStartFreq
            {
                get { return _FreqStartMinValueMHz; }
                set
                {
                    _FreqStartMinValueMHz = value;
                    OnPropertyChanged("MinStartFreq");
                }
            }
            public double MaxStartFreq
            {
                get { return _FreqStartMaxValueMHz; }
                set
                {
                    _FreqStartMaxValueMHz = value;
                    OnPropertyChanged("MaxStartFreq");
                }
            }
            public double ValueStartFreq
            {
                get { return _FreqStartValueMHz; }
                set
                {
                    _FreqStartValueMHz = value;
                    OnPropertyChanged("ValueStartFreq");
                }
            }
            public double MinStopFreq
            {
                get { return _FreqStopMinValueMHz; }
                set
                {
                    _FreqStopMinValueMHz = value;
                    OnPropertyChanged("MinStopFreq");
                }
            }
            public double MaxStopFreq
            {
                get { return _FreqStopMaxValueMHz; }
                set
                {
                    _FreqStopMaxValueMHz = value;
                    OnPropertyChanged("MaxStopFreq");
                }
            }
            public double ValueStopFreq
            {
                get { return _FreqStopValueMHz; }
                set
                {
                    _FreqStopValueMHz = value;
                    OnPropertyChanged("ValueStopFreq");
                }
            }
            public double StepFreq
            {
                get { return _FreqValueStepMHz; }
                set
                {
                    _FreqValueStepMHz = value;
                    OnPropertyChanged("StepFreq");
                }
            }
            /// <summary>
            /// Single hides the stop value and Range shows it. Both IsStopFreqVisible and RangeType
            /// notifications are raised, so bindings on either refresh.
            /// </summary>
            public RangeDataType RangeType
            {
                get { return _RangeType; }
                set
                {
                    _RangeType = value;
                    if (_RangeType == RangeDataType.Single)
                        _IsStopFreqVisible = false;
                    else
                        _IsStopFreqVisible = true;

                    OnPropertyChanged("IsStopFreqVisible");
                    OnPropertyChanged("RangeType");

                }
            }

            /// <summary>
            /// FreqMin and FreqMax become the bounds for both start and stop, and the values start
            /// at those bounds: (470, 790, …) gives start 470 and stop 790. Fields are written
            /// directly, so no change events fire during construction.
            /// </summary>
            public RangeData(string Name, double FreqMin, double FreqMax, double FreqStep, RangeDataType Type, bool Editable)
            {
                _Name = Name;
                _FreqStartMinValueMHz = FreqMin;
                _FreqStartMaxValueMHz = FreqMax;

                _FreqStopMinValueMHz = FreqMin;
                _FreqStopMaxValueMHz = FreqMax;

                _FreqStartValueMHz = FreqMin;
                _FreqStopValueMHz = FreqMax;

                _FreqValueStepMHz = FreqStep;

                _RangeType = Type;

                _IsEditable = Editable;
            }

            protected void OnPropertyChanged(string propertyName)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            
        }

        /// <summary>
        /// Delete removes the selected rows from FreqRange only when its grid is not editing a
        /// cell, so Delete inside a cell edit still edits the text.
        /// </summary>
        private void FreqRange_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if(e.Key == System.Windows.Input.Key.Delete)
                if(FreqRange.dgvSolutions.IsEditing == false)
                    FreqRange.ClearSelectedSolutions();
        }

        /// <summary>
        /// Same Delete handling for the avoid editor's grid.
        /// </summary>
        private void FreqRangeAvoid_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Delete)
                if (FreqRangeAvoid.dgvSolutions.IsEditing == false)
                    FreqRangeAvoid.ClearSelectedSolutions();
        }

        /// <summary>
        /// The user editors lose all their rows, while the channel editors keep their channels and
        /// only lose their selection. The stored lists and results change only at the next OK or
        /// save.
        /// </summary>
        private void m_btnClear_Click(object sender, RoutedEventArgs e)
        {
            FreqRange.ClearAll();
            FreqRangeAvoid.ClearAll();

            ChannelRange.SelectAll(false);
            ChannelRangeAvoid.SelectAll(false);
        }
    }
}
