/*
 * Implements a dialog for editing two lists of frequency ranges: ranges to search for solutions
 * (the FreqRange control) and ranges to avoid (the FreqRangeAvoid control). Before the window
 * loads, the caller sets StartFreq, StopFreq and StepFreq and fills RetSolutionsRanges and
 * RetAvoidRanges. Window_Loaded multiplies these values by 1e6 and loads them into both controls.
 * The user can add ranges by hand, from the tuned frequencies of connected devices found through a
 * plugin interface, or, for the avoid list only, from an XML file. On OK, each control's selected
 * ranges are sorted by start, overlapping or touching ranges are merged, and the results go back
 * into the same two lists the caller passed in.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Wpf_SelvaVio.Frequency_Tool;
using Wpf_SelvaVio.Plugin;
using SeldeVo.MCR42;
using RX = SeldeVo.MCR42.TIProc.RX;
using DeviceType = SeldeVo.WDevice.Device;
using SeldeVo.MRK9x0;
using SeldeVo.MRK920;
using SeldeVo.MTK952;
using static SeldeVo.WDevice;
using WDevice = SeldeVo.WDevice;
using Microsoft.Win32;
using System.ComponentModel;
using System.Xml.Linq;


namespace Wpf_SelvaVio.Intermodulation
{
    public partial class FreqSingleInclusionRangeWnd : Window
    {
        /// <summary>
        /// Row model for one range, with start and stop values, limits for each, a step and a
        /// Range/Single type. It raises PropertyChanged so that bound views refresh when a property
        /// changes.
        /// </summary>
        public class RangeData : INotifyPropertyChanged
        {
            /// <summary>
            /// Range is explicitly 0 and Single follows as 1.
            /// </summary>
            public enum RangeDataType
                {            
                    Range = 0,
                    Single
                }

            /// <summary>
            /// Static, so every RangeData instance's ListRangeTypes returns this same list instance
            /// rather than a copy.
            /// </summary>
            protected static List<RangeDataType> _rangeData;
            public List<RangeDataType> ListRangeTypes { get{return _rangeData;} }

            /// <summary>
            /// Fills the shared list once, before first use, in the order Range then Single.
            /// </summary>
            static RangeData()
            {
                _rangeData = new List<RangeDataType>();
                _rangeData.Add(RangeDataType.Range);
                _rangeData.Add(RangeDataType.Single);
            }

            /// <summary>
            /// Starts true; only the RangeType setter changes it.
            /// </summary>
            private bool _IsStopFreqVisible = true;

            bool _IsEditable;
            bool _IsSelected;
            double _FreqStartMinValueMHz;
            double _FreqStartMaxValueMHz;
            double _FreqStartValueMHz;
            double _FreqStopMinValueMHz;
            double _FreqStopMaxValueMHz;
            double _FreqStopValueMHz;
            double _FreqValueStepMHz;

            string _Name = "";
            RangeDataType _RangeType;

            #region public methods
            /// <summary>
            /// Initialised with an empty delegate so OnPropertyChanged can invoke the event without
            /// a null check, even when no one has subscribed.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged = delegate { };
            /// <summary>
            /// FreqMin and FreqMax serve both as the limits for start and stop and as the initial
            /// start and stop values, so the row first spans its whole allowed range. The RangeType
            /// setter is bypassed, so _IsStopFreqVisible keeps its initial true even when Type is
            /// Single.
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
                _FreqStopValueMHz = FreqMax;
                _FreqValueStepMHz = FreqStep;
                _RangeType = Type;
                _IsEditable = Editable;
            }

            /// <summary>
            /// Unlike the other constructor, this one keeps the allowed limits
            /// (FreqRangeMin/FreqRangeMax) apart from the initial values (FreqMin/FreqMax). For
            /// example, limits 400–800 with values 470–480 give a row whose start and stop can each
            /// range over 400–800. Start and stop share the same limits.
            /// </summary>
            public RangeData(string Name, double FreqMin, double FreqMax, double FreqRangeMin, double FreqRangeMax, double FreqStep, RangeDataType Type, bool Editable)
            {
                _Name = Name;
                _FreqStartMinValueMHz = FreqRangeMin;
                _FreqStartMaxValueMHz = FreqRangeMax;
                _FreqStopMinValueMHz = FreqRangeMin;
                _FreqStopMaxValueMHz = FreqRangeMax;
                _FreqStartValueMHz = FreqMin;
                _FreqStopValueMHz = FreqMax;
                _FreqStopValueMHz = FreqMax;
                _FreqValueStepMHz = FreqStep;
                _RangeType = Type;
                _IsEditable = Editable;
            }

            /// <summary>
            /// The property name strings passed here must match the public property names exactly,
            /// or bindings will not refresh.
            /// </summary>
            protected void OnPropertyChanged(string propertyName)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            #endregion public methods


            #region public properties
            public string Name { get { return _Name; } set { _Name = value; OnPropertyChanged("Name"); } } 
            public bool IsSelected { get { return _IsSelected; } set { _IsSelected = value; OnPropertyChanged("IsSelected"); } }
            public bool IsEditable { get { return _IsEditable; } set { OnPropertyChanged("IsEditable"); } }

            /// <summary>
            /// Read-only. It changes only through RangeType, which also raises its change
            /// notification.
            /// </summary>
            public bool IsStopFreqVisible
            {
                get
                {
                    return _IsStopFreqVisible; ;
                }
            }
                /// <summary>
                /// Start and stop each have separate Min/Max/Value properties. The setters store
                /// the value without checking it against the other bounds.
                /// </summary>
                public double MinStartFreq
                {
                    get { return _FreqStartMinValueMHz; }
                    set { _FreqStartMinValueMHz = value; OnPropertyChanged("MinStartFreq"); }             
                }

                public double MaxStartFreq
                {
                    get { return _FreqStartMaxValueMHz; }
                    set { _FreqStartMaxValueMHz = value; OnPropertyChanged("MaxStartFreq"); }             
                }
           
                public double ValueStartFreq
                {
                   get{return _FreqStartValueMHz;}
                   set { _FreqStartValueMHz = value; OnPropertyChanged("ValueStartFreq"); }
                }

                public double MinStopFreq
                {
                    get { return _FreqStopMinValueMHz; }
                    set { _FreqStopMinValueMHz = value; OnPropertyChanged("MinStopFreq"); }             
                }

                public double MaxStopFreq
                {
                    get { return _FreqStopMaxValueMHz; }
                    set { _FreqStopMaxValueMHz = value; OnPropertyChanged("MaxStopFreq"); }             
                }

                public double ValueStopFreq
                {
                   get{return _FreqStopValueMHz;}
                   set { _FreqStopValueMHz = value; OnPropertyChanged("ValueStopFreq"); }
                }
                
                public double StepFreq
                {
                    get { return _FreqValueStepMHz; }
                    set { _FreqValueStepMHz = value; OnPropertyChanged("StepFreq"); }
                }


                /// <summary>
                /// Setting the type also derives stop-frequency visibility: Single hides the stop
                /// value and Range shows it.
                /// </summary>
                public RangeDataType RangeType
                {
                    get { return _RangeType; }
                    set
                    {
                        _RangeType = value;

                        if (_RangeType == RangeDataType.Single)
                            _IsStopFreqVisible=false;
                        else
                            _IsStopFreqVisible=true;

                        // Raised before RangeType, so listeners that react to RangeType already
                        // see the updated visibility.
                        OnPropertyChanged("IsStopFreqVisible");                        

                        OnPropertyChanged("RangeType"); 
                    }
                }

            #endregion public properties      
        }

        /// <summary>
        /// These two lists carry data in both directions: the caller fills them before
        /// Window_Loaded, and btnOk_Click clears and refills them with the merged result.
        /// </summary>
        List<RangeFreq> _RetSolutionsRanges;
        List<RangeFreq> _RetAvoidRanges;

        /// <summary>
        /// Replacing the list with null before the window loads makes Window_Loaded throw when it
        /// reads Count.
        /// </summary>
        public List<RangeFreq> RetSolutionsRanges {
            get => _RetSolutionsRanges; set => _RetSolutionsRanges = value;
        }

        public List<RangeFreq>  RetAvoidRanges {
           get => _RetAvoidRanges; set => _RetAvoidRanges = value;
        }

        /// <summary>
        /// These bounds are in MHz. Window_Loaded multiplies them by 1e6 and casts them to int
        /// before passing them to the range controls.
        /// </summary>
        double _StartFreqMHz = 0;
        double _StopFreqMHz = 0;
        double _StepFreqMHz = 0;
        double _FreqMHz = 0;
        ObservableCollection<RangeData> _SolutionRangeList;
        ObservableCollection<RangeData> _AvoidRangeList;
        /// <summary>
        /// Creates empty lists, so a caller that sets nothing opens the dialog with both controls
        /// empty.
        /// </summary>
        public FreqSingleInclusionRangeWnd()
        {
            InitializeComponent();
            _SolutionRangeList = new ObservableCollection<RangeData>();
            _AvoidRangeList = new ObservableCollection<RangeData>();

            _RetSolutionsRanges = new List<RangeFreq>();
            _RetAvoidRanges = new List<RangeFreq>();

            // Turns on the context menu of both range controls.
            FreqRange.ShowContextMenu = true;
            FreqRangeAvoid.ShowContextMenu = true;
        }

        /// <summary>
        /// Only stores the value. It has an effect only if set before the Loaded event, when
        /// Window_Loaded reads it.
        /// </summary>
        public double StartFreq
        {
            get { return _StartFreqMHz; }
            set { _StartFreqMHz = value; }
        }
        public double FreqMHz
        {
            get { return _FreqMHz; }
            set { _FreqMHz = value; }
        }
        public double StopFreq
        {
            get { return _StopFreqMHz; }
            set { _StopFreqMHz = value; }
        }
        public double StepFreq
        {
            get { return _StepFreqMHz; }
            set { _StepFreqMHz = value; }
        }

        public double Last_CHI32_KHZ { get; set; }
        public double Last_CHI33_KHZ { get; set; }

        /// <summary>
        /// Copies each stored range into a new RangeFreq with an empty name, start and stop
        /// multiplied by 1e6, and zero and false for the other arguments. It then initialises and
        /// fills each control from that list, solutions first, then avoid.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            List<RangeFreq> rangeList = new List<RangeFreq>();
            for (int i = 0; i < _RetSolutionsRanges.Count(); i++)
            {
                // Example: a stored range of 470.5–480 becomes 470500000–480000000 in the list
                // sent to the control.
                RangeFreq t = new RangeFreq("", _RetSolutionsRanges[i].StartFreq * 1e6, _RetSolutionsRanges[i].StopFreq * 1e6, (double)0, false);
                rangeList.Add(t);
            }
            // The (int) casts drop any fractional part after scaling. For example, StepFreq 0.0125
            // becomes 12500.
            FreqRange.InitFromRangeList(rangeList, (int)(_StartFreqMHz * 1e6), (int)(_StopFreqMHz * 1e6), (int)(_StepFreqMHz * 1e6), true);

            FreqRange.SettingFromRangeList(rangeList);


            // One list object serves both controls: it is emptied here before the avoid ranges are
            // added.
            rangeList.Clear();

            for (int i = 0; i < _RetAvoidRanges.Count(); i++)
            {
                RangeFreq t = new RangeFreq("", _RetAvoidRanges[i].StartFreq * 1e6, _RetAvoidRanges[i].StopFreq * 1e6, (double)0, false);
                rangeList.Add(t);
            }
            FreqRangeAvoid.InitFromRangeList(rangeList, (int)(_StartFreqMHz * 1e6), (int)(_StopFreqMHz * 1e6), (int)(_StepFreqMHz * 1e6), true);

            FreqRangeAvoid.SettingFromRangeList(rangeList);


        }

        private void btnAddRange_Click(object sender, RoutedEventArgs e)
        {
         
            FreqRange.AddRange(true);
        }

        /// <summary>
        /// Rebuilds both result lists from what is selected in the controls: sort by start, merge,
        /// then copy. The avoid list goes through the same three steps after the solution list.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {

            // Cleared first, so the results hold only the ranges selected when OK was pressed, not
            // the ranges passed in.
            _RetSolutionsRanges.Clear();
            _RetAvoidRanges.Clear();

            // The merge below assigns StopFreq on the RangeFreq objects from this list and stores
            // those same objects in the results.
            List<RangeFreq> rngList = FreqRange.GetSelectedRangeMhz();
            List<RangeFreq> retList = new List<RangeFreq>();
            //order rangelist

            while (rngList.Count > 0)
            {
                // Selection sort: each pass moves the range with the smallest StartFreq from
                // rngList to retList, so the loop empties rngList.
                double min = 1000000;
                int idx = -1;
                for (int i = 0; i < rngList.Count; i++)
                {
                    // Using <= means that among equal starts the last one in the list is taken
                    // first. Starts 480, 470, 470 are taken in the order index 2, then 1, then 0.
                    if (rngList[i].StartFreq <= min)
                    {
                        min = rngList[i].StartFreq;
                        idx = i;
                    }
                }
                // Ends the sort if no remaining range qualified in this pass.
                if (idx == -1) break;
                retList.Add(rngList[idx]);
                rngList.RemoveAt(idx);
            }

            bool flags = false;


            // Merges neighbours in the sorted list until one full scan finds nothing to merge.
            // After each merge the scan restarts from the beginning.
            do
            {
                flags = false;

                for ( int i = 0; i < retList.Count-1; i++)
                {

                    // A range that overlaps or just touches the next one (stop >= next start)
                    // absorbs it. Sorted [470,480],[478,490],[495,500] becomes
                    // [470,490],[495,500], and [470,480],[480,485] becomes [470,485].
                    if (retList[i].StopFreq >= retList[i+1].StartFreq ) 
                    {
                        // If the next range lies inside the current one, the current stop is kept.
                        // For example, [470,490] and [475,480] merge to [470,490].
                        if (retList[i].StopFreq <= retList[i + 1].StopFreq)
                            retList[i].StopFreq = retList[i + 1].StopFreq;
                            
                        // Removing inside the for loop changes the indices, so the break below
                        // leaves the loop and the do-while starts a fresh scan.
                        retList.RemoveAt(i + 1);
                        flags = true;
                        break;
                    }
                }


            } while (flags);

            // Copies the merged, ordered ranges into the list the caller passed in, which keeps
            // the caller's reference valid.
            for (int j = 0; j < retList.Count; j++)
                _RetSolutionsRanges.Add(retList[j]);


            // The avoid ranges go through the same sort and merge. retList is cleared because it
            // still holds the solution ranges, which were copied above.
            rngList = FreqRangeAvoid.GetSelectedRangeMhz();
            retList.Clear();

            while (rngList.Count > 0)
            {
                double min = 1000000;
                int idx = -1;
                for (int i = 0; i < rngList.Count; i++)
                {
                    if (rngList[i].StartFreq <= min)
                    {
                        min = rngList[i].StartFreq;
                        idx = i;
                    }
                }
                if (idx == -1) break;
                retList.Add(rngList[idx]);
                rngList.RemoveAt(idx);
            }

            flags = false;

            // Same merge rule as for the solution ranges: overlapping or touching neighbours are
            // combined until a full scan makes no change.
            do
            {
                flags = false;

                for (int i = 0; i < retList.Count - 1; i++)
                {

                    if (retList[i].StopFreq >= retList[i + 1].StartFreq)
                    {
                        if (retList[i].StopFreq <= retList[i + 1].StopFreq)
                            retList[i].StopFreq = retList[i + 1].StopFreq;

                        retList.RemoveAt(i + 1);
                        flags = true;
                        break;
                    }
                }


            } while (flags);

            for (int j = 0; j < retList.Count; j++)
                _RetAvoidRanges.Add(retList[j]);
                        
            // Setting DialogResult closes a window that was opened with ShowDialog and returns
            // true to the caller.
            DialogResult = true; 
        }


        private void btnAvoidRange_Click(object sender, RoutedEventArgs e)
        {
            FreqRangeAvoid.AddRange(true);
        }

        /// <summary>
        /// Adds one range per distinct tuned device frequency, in Hz, to the solution control. If
        /// GetFreqFromDevices finds nothing, the list is empty and nothing is added.
        /// </summary>
        private void btnAddImport_Click(object sender, RoutedEventArgs e)
        {
            List<int> freqs = GetFreqFromDevices();
            for (int i = 0; i < freqs.Count; i++)
            {
                FreqRange.AddRange(freqs[i], true);
            }

        }

        /// <summary>
        /// Same device import as above, but the frequencies go into the avoid control.
        /// </summary>
        private void btnAvoidImport_Click(object sender, RoutedEventArgs e)
        {
            List<int> freqs = GetFreqFromDevices();
            for (int i = 0; i < freqs.Count; i++)
            {
                FreqRangeAvoid.AddRange(freqs[i], true);
            }
        }

        /// <summary>
        /// Adds each distinct frequency read from an .xfreq file to the avoid control. If the
        /// dialog is cancelled or loading fails early, the list is empty and nothing is added.
        /// </summary>
        private void btnAvoidImportFile_Click(object sender, RoutedEventArgs e)
        {
            List<int> freqs = GetFreqFromFile();
            for (int i = 0; i < freqs.Count; i++)
            {
                FreqRangeAvoid.AddRange(freqs[i], true);
            }
        }

        /// <summary>
        /// Uses the Windows Forms OpenFileDialog. A missing file or one that fails to parse gives
        /// an empty or partial list.
        /// </summary>
        private List<int> GetFreqFromFile()
        {
            List<int> freqResult = new List<int>();

            System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();

            fileDialog.Filter = "Freq Avoid file |*.xfreq";

            // Only an OK result loads the file. Cancel returns the empty list.
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.LoadFreqAvoidFile(fileDialog.FileName, freqResult);
            }

            // The bool from LoadFreqAvoidFile is not checked. Frequencies appended before an
            // exception stay in the returned list.
            return freqResult;
        }

        /// <summary>
        /// Expects XML like &lt;FreqFile Format="1"&gt;&lt;UserFreqAvoid&gt;&lt;Range Descr="x"
        /// FreqHZ="470000000"/&gt;&lt;/UserFreqAvoid&gt;&lt;/FreqFile&gt;. It appends each new
        /// FreqHZ value to retFreq and returns false after logging and showing any exception.
        /// </summary>
        private bool LoadFreqAvoidFile(string filepath, List<int> retFreq)
        {
            try
            {
                // Opens the file read-only with FileShare.Read, so other readers can keep it open
                // at the same time.
                XDocument xmlFile = XDocument.Load(new System.IO.StreamReader(new System.IO.FileStream(filepath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read)));


                XElement freqRngs = xmlFile.Element("FreqFile");
                if (freqRngs != null)
                {
                    // A FreqFile element with no Format attribute makes .Value throw, which the
                    // catch below reports. Any other Format value is skipped silently and the
                    // method returns true.
                    if (freqRngs.Attribute("Format").Value == "1")
                    {
                        XElement userRngs = freqRngs.Element("UserFreqAvoid");
                        if (userRngs != null)
                        {
                            IEnumerable<XElement> rngs = userRngs.Elements("Range");
                            if (rngs != null)
                            {
                                foreach (XElement rng in rngs)
                                {
                                    IEnumerable<XAttribute> atts = rng.Attributes();

                                    int param = 0;

                                    int freqHz = 0;
                                    foreach (XAttribute att in atts)
                                    {
                                        switch (att.Name.LocalName)
                                        {
                                            case "Descr":
                                                string Descr = att.Value;
                                                param++;
                                                break;
                                            case "FreqHZ":
                                                freqHz = int.Parse(att.Value);
                                                param++;
                                                break;
                                        }
                                    }

                                    // A Range counts only if it has both Descr and FreqHZ. XML
                                    // forbids repeated attribute names, so a count of 2 means both
                                    // are present. The Descr text is read but not kept.
                                    if (param == 2 )
                                    {
                                        // Duplicate frequencies across Range elements are added
                                        // once, keeping first-seen order.
                                        if (retFreq.IndexOf(freqHz) < 0)
                                        {
                                            retFreq.Add(freqHz);
                                        }
                                    }                                    
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // Any failure, such as a non-numeric FreqHZ in int.Parse, stops parsing at that
                // point. Frequencies added before the failure remain in retFreq.
                Log.WriteStringToLog(Ex);
                MessageBox.Show(Ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }


            return true;
        }


        /// <summary>
        /// Gets tuned frequencies in Hz from connected devices, without duplicates. Each device is
        /// read inside its own try/catch, so a failure on one device is logged and the remaining
        /// devices are still read.
        /// </summary>
        private List<int> GetFreqFromDevices()
        {
            List<int> freqResult = new List<int>();
            try
            {

                // The device list comes from the plugin manager. The data-exchange plugin found
                // below decides which of these devices count as connected or upgradable.
                List<Device> devices = PluginMgr.GetTunableDevices();
                List<WDevice> devicesConn = null;
                List<WDevice> listupdev = null;

                // Looks through the entry assembly for the first type that implements an interface
                // named IPluginDeviceDataExchange. It creates that type with its parameterless
                // constructor and uses only that first match.
                foreach (Type t in System.Reflection.Assembly.GetEntryAssembly().GetTypes())
                {
                    //Search for DataExchange 
                    if (t.GetInterface("IPluginDeviceDataExchange") != null)
                    {
                        // creating instance 
                        IPluginDeviceDataExchange obj = (IPluginDeviceDataExchange)Activator.CreateInstance(t);
                        // If no type matches, both lists stay null and the warning below reports
                        // no devices.
                        listupdev = obj.GetUpgradableDevices(devices);
                        devicesConn = obj.GetConnectedDevices(devices); 
                        break;
                    }
                }



                if (devicesConn != null)
                {
                    for (int i = 0; i < devicesConn.Count; ++i)
                    {
                        // Each model check below is a separate if, so a device whose model matches
                        // no group adds nothing.
                        try
                        {
                            int freqInt;
                        
                        // MCR42 and MCR4206 are read through Rx1. The MCR4206 also reads Rx2
                        // below.
                        if ((int)(devicesConn[i].DeviceModel) == (int)(DeviceType.MCR42) ||
                            (int)(devicesConn[i].DeviceModel) == (int)(DeviceType.MCR4206))
                        {
                            SeldeVo.MCR42.MCR42 mcr42dev = (SeldeVo.MCR42.MCR42)(devicesConn[i]);

                            RX rxsel = RX.Rx1;

                            if (mcr42dev.GetReceiver(rxsel) != null)
                            {
                                // Starts from the tuned channel frequency but replaces it with
                                // TunedFreq when they differ, so the value kept is always
                                // TunedFreq.FreqHz.
                                freqInt = mcr42dev.GetReceiver(rxsel).TunedChannel.FreqHz;

                                if (freqInt != mcr42dev.GetReceiver(rxsel).TunedFreq.FreqHz)
                                {
                                    freqInt = mcr42dev.GetReceiver(rxsel).TunedFreq.FreqHz;
                                }

                                // IndexOf keeps the list free of duplicates, so two receivers on
                                // the same frequency give one entry.
                                if (freqResult.IndexOf(freqInt) < 0)
                                {
                                    freqResult.Add(freqInt);
                                }
                            }

                            // The MCR4206 is read through its second receiver as well.
                            if ((int)(devicesConn[i].DeviceModel) == (int)(DeviceType.MCR4206))
                            {
                                rxsel = RX.Rx2;

                                if (mcr42dev.GetReceiver(rxsel) != null)
                                {
                                        freqInt = mcr42dev.GetReceiver(rxsel).TunedChannel.FreqHz;

                                        if (freqInt != mcr42dev.GetReceiver(rxsel).TunedFreq.FreqHz)
                                        {
                                            freqInt = mcr42dev.GetReceiver(rxsel).TunedFreq.FreqHz;
                                        }

                                        if (freqResult.IndexOf(freqInt) < 0)
                                        {
                                            freqResult.Add(freqInt);
                                        }
                                }

                            }


                        }

                            // The MRK960 and MRK950 rack modules are both read as MRK9x0, each
                            // through two receivers.
                            if ((int)(devicesConn[i].DeviceModel) == (int)(DeviceType.MRK960) ||
                                (int)(devicesConn[i].DeviceModel) == (int)(DeviceType.MRK950))
                            {
                                // MRK950 and MRK960 are read through the MRK9x0 class, using
                                // receivers Rx1 and Rx2 with the same TunedFreq rule as above.
                                SeldeVo.MRK9x0.MRK9x0 mrk9dev = (SeldeVo.MRK9x0.MRK9x0)(devicesConn[i]);

                                SeldeVo.MRK9x0.FSProc.RX rxsel = SeldeVo.MRK9x0.FSProc.RX.Rx1;

                                if (mrk9dev.GetReceiver(rxsel) != null)
                                {
                                    freqInt = mrk9dev.GetReceiver(rxsel).TunedChannel.FreqHz;

                                    if (freqInt != mrk9dev.GetReceiver(rxsel).TunedFreq.FreqHz)
                                    {
                                        freqInt = mrk9dev.GetReceiver(rxsel).TunedFreq.FreqHz;
                                    }

                                    if (freqResult.IndexOf(freqInt) < 0)
                                    {
                                        freqResult.Add(freqInt);
                                    }
                                }

                                rxsel = SeldeVo.MRK9x0.FSProc.RX.Rx2;

                                if (mrk9dev.GetReceiver(rxsel) != null)
                                {
                                    freqInt = mrk9dev.GetReceiver(rxsel).TunedChannel.FreqHz;

                                    if (freqInt != mrk9dev.GetReceiver(rxsel).TunedFreq.FreqHz)
                                    {
                                        freqInt = mrk9dev.GetReceiver(rxsel).TunedFreq.FreqHz;
                                    }

                                    if (freqResult.IndexOf(freqInt) < 0)
                                    {
                                        freqResult.Add(freqInt);
                                    }
                                }

                            }

                            // MTK952, MTK952A and MTK982 are transmitters, read through TX0 and
                            // TX1 with the same channel/TunedFreq rule and the same duplicate
                            // check.
                            if ((int)(devicesConn[i].DeviceModel) == (int)(DeviceType.MTK952) ||
                                (int)(devicesConn[i].DeviceModel) == (int)(DeviceType.MTK952A) ||
                                (int)(devicesConn[i].DeviceModel) == (int)(DeviceType.MTK982))
                            {
                                SeldeVo.MTK952.MTK952 mtk952Dev = (SeldeVo.MTK952.MTK952)(devicesConn[i]);

                                SeldeVo.MTK952.FSProc.TX rxsel = SeldeVo.MTK952.FSProc.TX.TX0;

                                if (mtk952Dev.GetTransmitter(rxsel) != null)
                                {
                                    freqInt = mtk952Dev.GetTransmitter(rxsel).TunedChannel.FreqHz;

                                    if (freqInt != mtk952Dev.GetTransmitter(rxsel).TunedFreq.FreqHz)
                                    {
                                        freqInt = mtk952Dev.GetTransmitter(rxsel).TunedFreq.FreqHz;
                                    }

                                    if (freqResult.IndexOf(freqInt) < 0)
                                    {
                                        freqResult.Add(freqInt);
                                    }
                                }

                                rxsel = SeldeVo.MTK952.FSProc.TX.TX1;

                                if (mtk952Dev.GetTransmitter(rxsel) != null)
                                {
                                    freqInt = mtk952Dev.GetTransmitter(rxsel).TunedChannel.FreqHz;

                                    if (freqInt != mtk952Dev.GetTransmitter(rxsel).TunedFreq.FreqHz)
                                    {
                                        freqInt = mtk952Dev.GetTransmitter(rxsel).TunedFreq.FreqHz;
                                    }

                                    if (freqResult.IndexOf(freqInt) < 0)
                                    {
                                        freqResult.Add(freqInt);
                                    }
                                }

                            }

                            // The MTK952_PLUS is read through the MTK952 class, with two transmitters,
                            // in the same way as the MTK952 group above.
                            if ((int)(devicesConn[i].DeviceModel) == (int)(DeviceType.MTK952_PLUS))
                            {
                                // Same two-transmitter read as the group above, kept as a separate
                                // check on the model value.
                                SeldeVo.MTK952.MTK952 mtk952Dev = (SeldeVo.MTK952.MTK952)(devicesConn[i]);

                                SeldeVo.MTK952.FSProc.TX rxsel = SeldeVo.MTK952.FSProc.TX.TX0;

                                if (mtk952Dev.GetTransmitter(rxsel) != null)
                                {
                                    freqInt = mtk952Dev.GetTransmitter(rxsel).TunedChannel.FreqHz;

                                    if (freqInt != mtk952Dev.GetTransmitter(rxsel).TunedFreq.FreqHz)
                                    {
                                        freqInt = mtk952Dev.GetTransmitter(rxsel).TunedFreq.FreqHz;
                                    }

                                    if (freqResult.IndexOf(freqInt) < 0)
                                    {
                                        freqResult.Add(freqInt);
                                    }
                                }

                                rxsel = SeldeVo.MTK952.FSProc.TX.TX1;

                                if (mtk952Dev.GetTransmitter(rxsel) != null)
                                {
                                    freqInt = mtk952Dev.GetTransmitter(rxsel).TunedChannel.FreqHz;

                                    if (freqInt != mtk952Dev.GetTransmitter(rxsel).TunedFreq.FreqHz)
                                    {
                                        freqInt = mtk952Dev.GetTransmitter(rxsel).TunedFreq.FreqHz;
                                    }

                                    if (freqResult.IndexOf(freqInt) < 0)
                                    {
                                        freqResult.Add(freqInt);
                                    }
                                }

                            }


                            if ((int)(devicesConn[i].DeviceModel) == (int)(DeviceType.MRK920))
                            {
                                SeldeVo.MRK920.MRK920 mrk16Dev = (SeldeVo.MRK920.MRK920)(devicesConn[i]);

                                // Reads receivers 0 to 7 by index.
                                // Channels that return null are skipped.
                                for (int j = 0; j < 8; j++)
                                {
                                    int rxsel = j;

                                    if (mrk16Dev.GetReceiver(rxsel) != null)
                                    {
                                        // MRK920 exposes its frequency in MHz, so it is scaled to
                                        // Hz and truncated by the int cast. For example, 470.125
                                        // becomes 470125000. Unlike the other models, TunedChannel
                                        // is not consulted.
                                        freqInt = (int)(mrk16Dev.GetReceiver(rxsel).TunedFreq.FreqMHz * 1e6);
                                        if (freqResult.IndexOf(freqInt) < 0)
                                        {
                                            freqResult.Add(freqInt);
                                        }
                                    }
                                }

                            }

                        }
                        catch (Exception Ex)
                        {
                            // Only logged, with no message box, so the user sees results from the
                            // devices that could be read.
                            Log.WriteStringToLog(Ex);
                        }
                    }
                }

                // Warns only when no connected devices were found. If upgradable devices exist,
                // the message asks the user to import them via Discovery Devices first.
                if (devicesConn == null || devicesConn.Count ==0)
                {
                    if (listupdev != null && listupdev.Count > 0)
                        MessageBox.Show("You have to import the devices from \"Discovery Devices\"", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    else
                        MessageBox.Show("No devices", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

            }

            catch (Exception Ex)
            {

                // Failures outside the per-device loop, such as during the plugin search, are
                // logged only. The caller still gets whatever frequencies were gathered.
                Log.WriteStringToLog(Ex);

            }

            return freqResult;
        }

        /// <summary>
        /// The Delete key removes the selected ranges from the solution control.
        /// </summary>
        private void FreqRange_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                FreqRange.ClearSelectedSolutions();
            }
        }

        /// <summary>
        /// The Delete key removes the selected ranges from the avoid control.
        /// </summary>
        private void FreqAvoidRange_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                FreqRangeAvoid.ClearSelectedSolutions();
            }
        }

        /// <summary>
        /// Empties both controls. The Ret lists are not touched until OK rebuilds them.
        /// </summary>
        private void m_btnClear_Click(object sender, RoutedEventArgs e)
        {
            FreqRange.ClearAll();
            FreqRangeAvoid.ClearAll();
        }
    }
}
