/*
 * Runs a service session in which the local receiver device acts as a bridge to a remote
 * transmitter under test (the DUT), which is measured on the device's second receiver, RX2.
 * EnterPage saves the RX2, auto-status and bridge settings, hooks the processor events and starts
 * a bridge search. A supported transmitter that is found is browsed, checked for firmware and
 * battery, configured, and checked again one second later before any test is allowed. A run takes
 * the selected test ids in a fixed order from _testToRun: processor events report starts, stops
 * and measurements, while the 100 ms periodic timer steps the sub carrier state machines. ExitPage
 * restores the saved DUT and RX2 settings before dropping the DUT.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Abt.Controls.SciChart.Visuals;
using ReactiveUI;
using SeldeVo;
using SeldeVo.DataList;
using SeldeVo.MRK980;
using SeldeVo.MtpMth;
using SeldeVo.MtpMth.MTB40S;
using SeldeVo.MtpMth.MTH400;
using SeldeVo.MtpMth.MTH410;
using SeldeVo.MtpMth.MTP40S;
using SeldeVo.MtpMth.MTP41S;
using SeldeVo.MtpMth.MTP51;
using Norberio.Discovery;
using Norberio.Physical;
using Norberio.Protocol;
using static Norberio.Protocol.Msg;
using static Norberio.Protocol.NETv1Msg;
using static Norberio.Protocol.NETv21Msg;
using Norberio.Transport;
using Wpf_SelvaVio.Data;
using Wpf_SelvaVio.Plugin;
using Wpf_SelvaVio.Tools.Service;
using Unit = System.Reactive.Unit;

namespace Wpf_SelvaVio.MRK980.Service
{
    /// <summary>
    /// Holds all the state of one service session. The owner must assign Device, Graph and
    /// FilterTestBySerial before calling EnterPage, because EnterPage calls ResetDut first, and
    /// ResetDut clears Graph's first series and invokes FilterTestBySerial. Most event handlers
    /// invoke onto the application dispatcher, so view properties change on the UI thread.
    /// </summary>
    public class ServiceWndViewModel : ViewModelBase
    {
        #region private members

        /// <summary>
        /// Period of the dispatcher timer that runs ControlLogic, and also the step subtracted from
        /// every state-machine Timeout. The timeouts assigned later (500, 1000, 2000, 5000 and
        /// 20000 ms) are all multiples of it. This matters because the countdowns test for exactly
        /// zero: 1000 reaches zero after ten ticks, while a value that is not a multiple would step
        /// past zero.
        /// </summary>
        const int PERIODIC_TIMER = 100;
        /// <summary>
        /// Lowest DUT firmware accepted. TransmitterFounded parses it and compares the browsed
        /// device's ProductVer against it. Dut_BrowseCompleted blocks the tests and shows this text
        /// when the DUT is older.
        /// </summary>
        const string DUT_MIN_FW_VERSION = "v1.4.1.D";
        /// <summary>
        /// Nominal peak sub carrier deviation in kHz, used as the calibration and verification
        /// target unless one of the cases for the lower target below applies.
        /// </summary>
        const double NOMINAL_MAX_DEV_KHZ = 2.6;
        /// <summary>
        /// Lower nominal target. InitSubCarrierCalibrationTest chooses it for a Japan-model DUT of
        /// one model, or for a narrow-band calibrated DUT below HW revision 40. The verification
        /// test chooses it for any Japan model or for a DUT on narrow modulation bandwidth.
        /// </summary>
        const double NOMINAL_JP_NB_MAX_DEV_KHZ = 1.9;
        /// <summary>
        /// Result texts written to ResultState. TestStopped compares a calibration's ResultState
        /// against SUCCESS and FAILED to tell whether a cancelled run had already finished.
        /// </summary>
        const string FAILED = "Fail";
        const string SUCCESS = "Pass";
        const string RUNNING = "Running";
        /// <summary>
        /// Header for failures that come after the new table was stored. The UN option steps use it
        /// so the message says that the calibration itself passed.
        /// </summary>
        const string SET_UN_OPT_FAIL_HEADER = "Sub carrier calibration PASS. Failure on 'UN' option set.";
        /// <summary>
        /// Tolerances in kHz around the nominal deviation. The 0.05 value applies to the first
        /// stable reading at each frequency and decides whether calibration is needed at all; the
        /// 0.03 value applies after each potentiometer adjustment. E.g. with nominal 2.6, a reading
        /// of 2.64 (off by 0.04) keeps the original table entry, while 2.67 (off by 0.07) starts an
        /// adjustment and must then come within 0.03.
        /// </summary>
        const double DEV_CAL_VER_TOLERANCE = 0.03;
        const double DEV_CAL_REQ_TOLERANCE = 0.05;
        /// <summary>
        /// Largest change in kHz between two consecutive deviation readings that still counts as
        /// stable. Ten stable steps in a row end the wait at a frequency.
        /// </summary>
        const double DEV_STABILIZATION_TOLLERANCE = 0.02;
        /// <summary>
        /// Values written to RX2 service parameter 0. The value 12 is set while calibration and the
        /// per-frequency verification run. The value 6 is set for the device-driven modulation
        /// phase and again when that test ends.
        /// </summary>
        const double SUB_CARRIER_BW_CAL_FREQ = 12;
        const double SUB_CARRIER_BW_VER_FREQ = 6;

        /// <summary>
        /// The RMS start command receives these values as its tau, observation and send intervals.
        /// RMS_OBSERVE_MS is also the initial observation window, in ms, of the deviation
        /// stabilisation states.
        /// </summary>
        const int RMS_OBSERVE_MS = 2000;
        const int RMS_TAU_MS = 100;
        const int RMS_SEND_DATA_MS = 100;
        const int RMS_REP = 5;

        static SolidColorBrush _brushTestFailed = Brushes.Red;
        static SolidColorBrush _brushTestPass = Brushes.LightGreen;
        /// <summary>
        /// Read from the application resources when the type is first used. Application.Current
        /// must therefore exist and define ForegroundControlBrush before this view model is
        /// created.
        /// </summary>
        static SolidColorBrush _brushTestDefault = (SolidColorBrush)Application.Current.Resources["ForegroundControlBrush"];

        /// <summary>
        /// Status colours for the RSSI and battery labels: green for good, yellow for the boundary
        /// or a mixed reading, red for out of range.
        /// </summary>
        static SolidColorBrush _brushParamOk = Brushes.LightGreen;
        static SolidColorBrush _brushParamWarn = Brushes.Yellow;
        static SolidColorBrush _brushParamError = Brushes.Red;

        /// <summary>
        /// Returned by CanSubCarrireCalibrationAndUnOptionSetStarted, which gates the UN
        /// calibration on the frequency response results at 16 kHz and 20 kHz.
        /// </summary>
        enum SubCarrireCalibrationAndUnOptionStartCondition
        {
            FreqRespNotRun = 0,
            FreqRespNotValid,
            OK
        }

        /// <summary>
        /// Owner window for every message box, the folder dialog and the result dialog.
        /// </summary>
        Window _owner;
        /// <summary>
        /// _log is the running text log of this session. _historyLog is opened on TestsLog.zip in
        /// the test log folder; it supplies earlier records to ExecutedTests and receives each
        /// record that CloseExecutionTest closes.
        /// </summary>
        ServiceTestLog _log;
        TestHistoryLog _historyLog;

        /// <summary>
        /// The local processor and its second receiver. Both are assigned in EnterPage, and nearly
        /// every method after that assumes they are set.
        /// </summary>
        SeldeVo.MRK980.Proc _proc;
        /// <summary>
        /// Bridge mode that was active before EnterPage; ExitPage writes it back.
        /// </summary>
        SeldeVo.BridgeEnableMode _enteredBridgeMode;
        SeldeVo.MRK980.Receiver _rx2;
        /// <summary>
        /// The connected DUT and its processor. Both are null while searching, and ResetDut clears
        /// them together. The DUT update and test methods dereference them without checks, so those
        /// methods run only after TransmitterFounded has connected a DUT.
        /// </summary>
        SeldeVo.MtpMth.MtpMthDevice _dut;
        protected SeldeVo.MtpMth.Proc _dutProc;

        private ControlLogicState _controlLogicState;

        /// <summary>
        /// _tmrPeriodic runs ControlLogic every 100 ms. _tmrInitTest and _tmrStartSearch are
        /// one-shot delays: each stops itself in its tick handler before doing its work.
        /// </summary>
        private DispatcherTimer _tmrPeriodic;
        private DispatcherTimer _tmrInitTest;
        private DispatcherTimer _tmrStartSearch;
        /// <summary>
        /// Placeholder device that browses the bridge until a supported transmitter appears. Its
        /// BrowseCompleted and Timeout handlers are removed before it is replaced, once a DUT
        /// connects, and in ExitPage.
        /// </summary>
        private IDeviceVirtualConnection _searchingDevice;
        /// <summary>
        /// Lock taken by TestStarted and TestStopped around their updates of the test state and
        /// results.
        /// </summary>
        object _locker = new object();

        /// <summary>
        /// Settings saved for restoring later: the RX2 tuned channel, bandwidth and compander on
        /// entry, and the DUT gain, compander, bandwidth and frequency when browsing completes.
        /// </summary>
        Mrk980RxBackup _rx2Backup = new Mrk980RxBackup();
        DutBackup _dutBackup = new DutBackup();

        /// <summary>
        /// Tick counter shared by the search-warning blink and the once-per-second battery read in
        /// ControlLogic. It is reset when a search starts and when a DUT connects, so each phase
        /// counts from zero.
        /// </summary>
        int _periodicPrescaler;
        /// <summary>
        /// Whether auto-status was on before EnterPage. ExitPage switches it off only when it was
        /// off on entry.
        /// </summary>
        bool _wasAutoStatusActive;

        #endregion

        #region Test public members

        /// <summary>
        /// Per-test data bound to the view. Each entry gets a display name, a number and a test
        /// code; the code is what ServiceAuthTestTable checks against the DUT serial. The two
        /// calibration entries differ only in ChangeToUnOpt, which makes the state machine go on to
        /// narrow calibration and the UN option after it stores the table.
        /// </summary>
        public FreqRespTestData FreqRespTestData = new FreqRespTestData("Frequency response", 1, "AFR");
        public DistortionTestData DistortionTestData = new DistortionTestData("Distortion at 1KHz", 2, "ADS");
        public NotWeightedSNTest NotWeightedSNTestData = new NotWeightedSNTest("Not weighted S/N", 3, "ASN");
        public SubCarrierModulationTestData SubCarrierModulationTestData = new SubCarrierModulationTestData("Sub Carrier Modulation", 4, "TSQ");
        public SubCarrierCalibrationTestData SubCarrierCalibrationTestData = new SubCarrierCalibrationTestData("Sub Carrier Calibration", 5, "TSC") { ChangeToUnOpt = false };
        public SubCarrierCalibrationTestData SubCarrierCalibrationUnTestData = new SubCarrierCalibrationTestData("Sub Carrier Calibration and UN opt", 6, "UNA") { ChangeToUnOpt = true };

        #endregion

        #region properties

        /// <summary>
        /// Chart whose first renderable series receives the frequency response points.
        /// ResetTestsResults and TestStarted clear that series.
        /// </summary>
        public SciChartSurface Graph { get; set; }
        /// <summary>
        /// Local device that serves as the bridge, and whose main processor supplies _proc. It must
        /// be set before EnterPage.
        /// </summary>
        public SeldeVo.MRK980.MRK980 Device { get; set; }

        /// <summary>
        /// Current phase of the session. It drives the START/CANCEL texts, the branch that
        /// ControlLogic takes on every tick, and the guards at the top of the RMS data handlers.
        /// </summary>
        public ControlLogicState ControlLogicState
        {
            get => _controlLogicState;
            private set => this.RaiseAndSetIfChanged(ref _controlLogicState, value);
        }

        private string _deviceId;
        public string DeviceId
        {
            get => _deviceId;
            private set => this.RaiseAndSetIfChanged(ref _deviceId, value);
        }

        private string _rx1Freq;
        public string Rx1Freq
        {
            get => _rx1Freq;
            private set => this.RaiseAndSetIfChanged(ref _rx1Freq, value);
        }

        private string _rx2Freq;
        public string Rx2Freq
        {
            get => _rx2Freq;
            private set => this.RaiseAndSetIfChanged(ref _rx2Freq, value);
        }

        private string _rx1Rssi;
        public string Rx1Rssi
        {
            get => _rx1Rssi;
            private set => this.RaiseAndSetIfChanged(ref _rx1Rssi, value);
        }

        private string _rx2Rssi;
        public string Rx2Rssi
        {
            get => _rx2Rssi;
            private set => this.RaiseAndSetIfChanged(ref _rx2Rssi, value);
        }

        private string _rx1Compander;
        public string Rx1Compander
        {
            get => _rx1Compander;
            private set => this.RaiseAndSetIfChanged(ref _rx1Compander, value);
        }

        private string _rx2Compander;
        public string Rx2Compander
        {
            get => _rx2Compander;
            private set => this.RaiseAndSetIfChanged(ref _rx2Compander, value);
        }

        private string _rx1Modulation;
        public string Rx1Modulation
        {
            get => _rx1Modulation;
            private set => this.RaiseAndSetIfChanged(ref _rx1Modulation, value);
        }

        private string _rx2Modulation;
        public string Rx2Modulation
        {
            get => _rx2Modulation;
            private set => this.RaiseAndSetIfChanged(ref _rx2Modulation, value);
        }

        /// <summary>
        /// Colour of the RX2 RSSI text, chosen by UpdateRx2Rssi from both antenna readings.
        /// </summary>
        private Brush _rx2RssiForeground;
        public Brush Rx2RssiForeground
        {
            get => _rx2RssiForeground;
            private set => this.RaiseAndSetIfChanged(ref _rx2RssiForeground, value);
        }

        /// <summary>
        /// DUT frequency captured when the tests become allowed. The sub carrier tests retune RX2
        /// back to it when they close.
        /// </summary>
        int _dutTunedFrequency;

        private bool _isDutSearchingWarningVisible;
        /// <summary>
        /// Toggled once per second while searching, so the view blinks the warning.
        /// </summary>
        public bool IsDutSearchingWarningVisible
        {
            get => _isDutSearchingWarningVisible;
            private set => this.RaiseAndSetIfChanged(ref _isDutSearchingWarningVisible, value);
        }

        private bool _isDutDataVisible;
        public bool IsDutDataVisible
        {
            get => _isDutDataVisible;
            private set => this.RaiseAndSetIfChanged(ref _isDutDataVisible, value);
        }

        /// <summary>
        /// Set true when the init check passes or a run ends. Cleared on reset, on an old firmware
        /// and on a low battery.
        /// </summary>
        private bool _areDutTestsAlowed;
        public bool AreDutTestsAllowed
        {
            get => _areDutTestsAlowed;
            private set => this.RaiseAndSetIfChanged(ref _areDutTestsAlowed, value);
        }

        private string _dutModel;
        public string DutModel
        {
            get => _dutModel;
            private set => this.RaiseAndSetIfChanged(ref _dutModel, value);
        }

        private string _dutFwVersion;
        public string DutFwVersion
        {
            get => _dutFwVersion;
            private set => this.RaiseAndSetIfChanged(ref _dutFwVersion, value);
        }

        private string _dutHwRevision;
        public string DutHwRevision
        {
            get => _dutHwRevision;
            private set => this.RaiseAndSetIfChanged(ref _dutHwRevision, value);
        }

        /// <summary>
        /// The letter B followed by the DUT ID option number; UpdateDutHwRev sets it.
        /// </summary>
        private string _duBand;
        public string DutBand
        {
            get => _duBand;
            private set => this.RaiseAndSetIfChanged(ref _duBand, value);
        }

        private string _duRange;
        public string DutRange
        {
            get => _duRange;
            private set => this.RaiseAndSetIfChanged(ref _duRange, value);
        }

        private string _duOptions;
        public string DutOptions
        {
            get => _duOptions;
            private set => this.RaiseAndSetIfChanged(ref _duOptions, value);
        }

        private string _duTunedFreq;
        public string DutTunedFreq
        {
            get => _duTunedFreq;
            private set => this.RaiseAndSetIfChanged(ref _duTunedFreq, value);
        }

        private string _dutModBw;
        public string DutModBw
        {
            get => _dutModBw;
            private set => this.RaiseAndSetIfChanged(ref _dutModBw, value);
        }

        private string _dutCompander;
        public string DutCompander
        {
            get => _dutCompander;
            private set => this.RaiseAndSetIfChanged(ref _dutCompander, value);
        }

        private string _dutBatteryLevel;
        public string DutBatteryLevel
        {
            get => _dutBatteryLevel;
            private set => this.RaiseAndSetIfChanged(ref _dutBatteryLevel, value);
        }

        /// <summary>
        /// Red when the DUT firmware is older than DUT_MIN_FW_VERSION, otherwise the normal
        /// foreground brush.
        /// </summary>
        private Brush _dutFwForeground;
        public Brush DutFwForeground
        {
            get => _dutFwForeground;
            private set => this.RaiseAndSetIfChanged(ref _dutFwForeground, value);
        }

        /// <summary>
        /// Result of the firmware check in TransmitterFounded. Dut_BrowseCompleted reads it once
        /// the browse has finished.
        /// </summary>
        bool _isDutFwValid;

        private Brush _dutBatteryForeground;
        public Brush DutBatteryForeground
        {
            get => _dutBatteryForeground;
            private set => this.RaiseAndSetIfChanged(ref _dutBatteryForeground, value);
        }

        #endregion

        #region Test properties

        /// <summary>
        /// Pending tests in execution order, with the head being the test that is starting or
        /// running. An id leaves the list when its stop event arrives, or when its start is
        /// declined or refused; Dut_Timeout clears the whole list.
        /// </summary>
        List<ServiceTestId> _testToRun;

        /// <summary>
        /// Test currently in progress, or None between runs. ControlLogic steps only the sub
        /// carrier tests; processor events drive the others.
        /// </summary>
        ServiceTestId _runningTest = ServiceTestId.None;

        /// <summary>
        /// Both button texts follow ControlLogicState: CANCEL while TestRunning and START in every
        /// other state.
        /// </summary>
        private readonly ObservableAsPropertyHelper<string> _testStartStopText;
        public string TestStartStopText => _testStartStopText.Value;
        private readonly ObservableAsPropertyHelper<string> _testCalUnStartStopText;
        public string TestCalUnStartStopText => _testCalUnStartStopText.Value;

        /// <summary>
        /// Starts the selected tests when Ready, or cancels the current one when TestRunning.
        /// ExecuteStartStopTests ignores the command in any other state.
        /// </summary>
        public readonly ReactiveCommand<Unit, Unit> StartStopTests;

        public readonly ReactiveCommand<Unit, Unit> SaveExecutedTestsFile;
        /// <summary>
        /// History records loaded in EnterPage plus the records of this session. The last record
        /// with IsRunning set is the one that receives results.
        /// </summary>
        public ObservableCollection<TestExecutionRecord> ExecutedTests;

        /// <summary>
        /// Supplied by the owner. It is called with the DUT serial once the tests are allowed, and
        /// with an empty string on every reset.
        /// </summary>
        public Action<string> FilterTestBySerial;

        #endregion

        #region constructor

        /// <summary>
        /// Creates the timers on the application dispatcher, so their ticks run on the UI thread
        /// next to the handlers that invoke onto the same dispatcher. Nothing starts here:
        /// EnterPage starts the periodic timer and the search.
        /// </summary>
        public ServiceWndViewModel(Window owner)
        {
            _owner = owner;
            _log = new ServiceTestLog() { FlushEveryLogNum = 10 };
            _historyLog = new TestHistoryLog();

            ExecutedTests = new ObservableCollection<TestExecutionRecord>();

            _tmrPeriodic = new DispatcherTimer(DispatcherPriority.Normal, Application.Current.Dispatcher)
            {
                Interval = TimeSpan.FromMilliseconds(PERIODIC_TIMER)
            };
            _tmrPeriodic.Tick += OnTimerPeriodic_Elapsed;

            // One-shot check one second after the configuration commands are sent, so the devices
            // have time to answer before their settings are compared.
            _tmrInitTest = new DispatcherTimer(DispatcherPriority.Normal, Application.Current.Dispatcher)
            {
                Interval = TimeSpan.FromMilliseconds(1000)
            };
            _tmrInitTest.Tick += OnTimerInitTest_Tick;

            // Delay before a new search starts after a DUT communication timeout.
            _tmrStartSearch = new DispatcherTimer(DispatcherPriority.Normal, Application.Current.Dispatcher)
            {
                Interval = TimeSpan.FromMilliseconds(4000)
            };
            _tmrStartSearch.Tick += OnTimerStartSearch_Tick;

            _testToRun = new List<ServiceTestId>();

            StartStopTests = ReactiveCommand.Create(() =>
            {
                ExecuteStartStopTests();
            });

            _testStartStopText = this
                .WhenAnyValue(x => x.ControlLogicState)
                .Select(x => x == ControlLogicState.TestRunning ? "CANCEL" : "START")
                .ToProperty(this, x => x.TestStartStopText);

            _testCalUnStartStopText = this
                .WhenAnyValue(x => x.ControlLogicState)
                .Select(x => x == ControlLogicState.TestRunning ? "CANCEL" : "START")
                .ToProperty(this, x => x.TestCalUnStartStopText);

        }

        #endregion

        #region private methods

        /// <summary>
        /// Calls DetachEvents first so a repeated call does not leave double subscriptions. It
        /// hooks the processor, every receiver, and every parameter of both the processor and the
        /// receivers, so Parameter_ValueChanged sees changes from any of them. It also hooks the
        /// transmitter calibration test events that drive the run.
        /// </summary>
        private void AttachEvents()
        {
            DetachEvents();

            // proc events
            _proc.DataChanged += OnProc_DataChanged;
            foreach (Receiver rx in _proc.Receivers)
            {
                rx.DataChanged += OnReceiver_DataChanged;
            }

            foreach (Parameter parameter in _proc.Parameters.Values)
            {
                parameter.PropertyChanged += Parameter_ValueChanged;
            }

            foreach (Receiver rx in _proc.Receivers)
            {
                foreach (Parameter parameter in rx.Parameters.Values)
                {
                    parameter.PropertyChanged += Parameter_ValueChanged;
                }
            }

            _proc.TransmitterCalibrationTest.TestStarted += TransmitterCalibrationTest_TestStarted;
            _proc.TransmitterCalibrationTest.TestStopped += TransmitterCalibrationTest_TestStopped;

            _proc.TransmitterCalibrationTest.TestFreqRespRunning += TransmitterCalibrationTest_TestFreqRespRunning;
            _proc.TransmitterCalibrationTest.TestSubCarrierModulationRunning += TransmitterCalibrationTest_TestSubCarrierModulationRunning;
            _proc.TransmitterCalibrationTest.TestRmsDetectorEvent += TransmitterCalibrationTest_TestRmsDetectorEvent;
        }

        /// <summary>
        /// Mirror of AttachEvents. Removing a C# event handler that is not attached has no effect,
        /// so AttachEvents can call this before any handlers exist.
        /// </summary>
        private void DetachEvents()
        {
            // proc events
            _proc.DataChanged -= OnProc_DataChanged;
            foreach (Receiver rx in _proc.Receivers)
            {
                rx.DataChanged -= OnReceiver_DataChanged;
            }

            foreach (Parameter parameter in _proc.Parameters.Values)
            {
                parameter.PropertyChanged -= Parameter_ValueChanged;
            }

            foreach (Receiver rx in _proc.Receivers)
            {
                foreach (Parameter parameter in rx.Parameters.Values)
                {
                    parameter.PropertyChanged -= Parameter_ValueChanged;
                }
            }

            _proc.TransmitterCalibrationTest.TestStarted -= TransmitterCalibrationTest_TestStarted;
            _proc.TransmitterCalibrationTest.TestStopped -= TransmitterCalibrationTest_TestStopped;

            _proc.TransmitterCalibrationTest.TestFreqRespRunning -= TransmitterCalibrationTest_TestFreqRespRunning;
            _proc.TransmitterCalibrationTest.TestSubCarrierModulationRunning -= TransmitterCalibrationTest_TestSubCarrierModulationRunning;
            _proc.TransmitterCalibrationTest.TestRmsDetectorEvent -= TransmitterCalibrationTest_TestRmsDetectorEvent;
        }

        /// <summary>
        /// Entry sequence, and its order matters. ResetDut uses Graph and FilterTestBySerial but
        /// not _proc. History is loaded before any new record is added. _proc and _rx2 must be set
        /// before the events are attached and RX2 is backed up. The search starts last, once bridge
        /// mode and the periodic timer are active.
        /// </summary>
        public void EnterPage()
        {
            _log.AddToLog(string.Format("Device used as service: {0}[{1}]. IP: {2}",
                WDevice.GetCommercialName(Device.DeviceModel), Device.Serial.Value, Device.ConnectionData.LinkName));

            ResetDut();
            CheckAuthFileLoaded();
            CheckLogFilePath();
            // Reads the earlier records so the history list shows past runs alongside the new
            // ones.
            _historyLog.Open(Path.Combine(UserSettings.Instance.Service.TestLogPath, "TestsLog.zip"));
            foreach (TestExecutionRecord test in _historyLog.LoadedTests)
            {
                ExecutedTests.Add(test);
            }

            // Casts the main processor to the local processor type and takes receiver index 1 as
            // RX2, the receiver the DUT is measured on. The processor therefore needs at least two
            // receivers.
            _proc = Device.MainProcessor as SeldeVo.MRK980.Proc;
            _rx2 = _proc.Receivers[1];

            AttachEvents();

            DeviceId = string.Format("{0} [{1}]", WDevice.GetCommercialName(Device.DeviceModel), Device.Serial.Value);
            UpdateRx1Freq();
            UpdateRx2Freq();
            UpdateRx1Rssi();
            UpdateRx2Rssi();
            UpdateRx1Compander();
            UpdateRx2Compander();
            UpdateRx1Modulation();
            UpdateRx2Modulation();

            // Saved before any test setting touches RX2, so ExitPage can restore it.
            BackupRx2Data();

            // Enables auto-status, passing the argument 50, only when it is off, and remembers the
            // earlier state so ExitPage switches it off again only in that case.
            _wasAutoStatusActive = _proc.AutoStatus.Enabled;
            if (!_wasAutoStatusActive)
            {
                _proc.SendCmd_WriteAutoStatus(true, 50);
            }

            // The bridge mode in force now is kept so ExitPage can put it back after switching to
            // the service bridge mode.
            _enteredBridgeMode = ((IBridgeService)Device).BridgeEnableMode;

            ((IBridgeService)Device).SendCmd_WriteBridgeEnable(BridgeEnableMode.EnabledService);

            _tmrPeriodic.Start();

            // start DUT search
            StartSearchDut();
        }

        /// <summary>
        /// Exit sequence. The restores run before ResetDut because ResetDut drops _dut and
        /// _dutProc, which RestoreDutData needs. Events are detached first, so parameter changes
        /// caused by the restores no longer reach this view model's handlers.
        /// </summary>
        public void ExitPage()
        {
            DetachEvents();

            // The timers stop before anything is restored, so ControlLogic and a pending restart
            // search cannot act during the exit. An unfinished search is then unhooked, so a late
            // browse result cannot connect a DUT.
            _tmrStartSearch.Stop();
            _tmrPeriodic.Stop();

            // reset search if started
            if (_searchingDevice != null)
            {
                ((WDevice)_searchingDevice).BrowseCompleted -= OnBridgeDeviceSearcher_BrowseCompleted;
                _searchingDevice.Timeout -= OnDeviceSearchingTimeout;
                _searchingDevice = null;
            }

            RestoreDutData();
            RestoreRx2Data();

            ((IBridgeService)Device).SendCmd_WriteBridgeEnable(_enteredBridgeMode);

            if (!_wasAutoStatusActive)
            {
                _proc.SendCmd_WriteAutoStatus(false, 0);
            }
            ResetDut();

            _log.AddToLog("Service window closed.");
            _historyLog.Close();
        }

        /// <summary>
        /// Asks for a log folder only when the configured one does not exist. The personal
        /// documents folder is the fallback: it is saved when the user answers No or cancels the
        /// folder dialog. Save errors are logged and shown, but they do not stop EnterPage.
        /// </summary>
        private void CheckLogFilePath()
        {
            if (!Directory.Exists(UserSettings.Instance.Service.TestLogPath))
            {
                string msg = "Tests log file path not defined or not valid." + Environment.NewLine;
                msg += string.Format("Default proposed path is: '{0}'.", Environment.GetFolderPath(Environment.SpecialFolder.Personal)) + Environment.NewLine;
                msg += Environment.NewLine;
                msg += "Would you like to change it?";

                string dirPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                if (MyMessageBox.Show(_owner, msg, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    WPFFolderBrowser.WPFFolderBrowserDialog dlg = new WPFFolderBrowser.WPFFolderBrowserDialog()
                    {
                        InitialDirectory = dirPath
                    };
                    if (dlg.ShowDialog() == true)
                    {
                        dirPath = dlg.FileName;
                    }
                }

                try
                {
                    UserSettings.Instance.Service.TestLogPath = dirPath;
                    UserSettings.Instance.Save();
                }
                catch (SystemException ex)
                {
                    Log.WriteStringToLog(ex, "CheckLogFilePath");
                    MyMessageBox.Show(_owner, ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        /// <summary>
        /// Only warns and does not stop EnterPage. Whether each test may run is decided later, per
        /// test, by ServiceAuthTestTable.IsTestAllowed.
        /// </summary>
        private void CheckAuthFileLoaded()
        {
            if (ServiceAuthTestTable.Instance.LoadedFiles == 0)
            {
                string msg = "None authorization tests file loaded." + Environment.NewLine;
                msg += "Tests can not be executed." + Environment.NewLine;
                msg += "Please go to Tools --> Options -> Service to load at least one file";
              
                MyMessageBox.Show(_owner, msg, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Builds a new TunedChannel from the current values, so later tuning of RX2 does not
        /// change the backup. Parameter 1031 is read as the RX bandwidth and 1032 as the compander,
        /// the same meaning the rest of the class gives them.
        /// </summary>
        private void BackupRx2Data()
        {
            _rx2Backup.TunedChannel = new TunedChannel(_proc.Endianness)
            {
                Group = _rx2.TunedChannel.Group,
                Channel = _rx2.TunedChannel.Channel,
                FreqHz = _rx2.TunedChannel.FreqHz
            };
            _rx2Backup.Bandwidth = (RxBandwidth)(int)((IntParameter)_rx2.Parameters[1031]).Value;
            _rx2Backup.Compander = (NR)(int)((IntParameter)_rx2.Parameters[1032]).Value;
        }

        /// <summary>
        /// Retunes by group and channel rather than by frequency, then writes the compander and the
        /// bandwidth back through the data list.
        /// </summary>
        private void RestoreRx2Data()
        {
            _rx2.SendCmd_WriteTuneCh(_rx2Backup.TunedChannel.Group, _rx2Backup.TunedChannel.Channel);
            _proc.SendCmd_DataListWriteData(_rx2.Parameters[1032], (double)(int)_rx2Backup.Compander);
            _proc.SendCmd_DataListWriteData(_rx2.Parameters[1031], (double)(int)_rx2Backup.Bandwidth);
        }

        /// <summary>
        /// Called when browsing completes and before InitDutForTest changes the audio settings, so
        /// the backup holds the values the DUT had on arrival. Nothing is saved without a DUT.
        /// </summary>
        private void BackupDutData()
        {
            if (_dut != null)
            {
                _dutBackup.Bandwidth = _dutProc.AudioSettings.ModulationBandwidth;
                _dutBackup.IsEnc = _dutProc.AudioSettings.IsCompanderEncJnc;
                _dutBackup.Gain = _dutProc.AudioSettings.Gain;
                _dutBackup.TunedFreq = _dutProc.Transmitter.TunedFreq.FreqHz;
            }
        }

        /// <summary>
        /// Audio settings are written only if gain, compander or bandwidth differ from the backup;
        /// the high-pass filter, level display and limiter are sent as the DUT currently reports
        /// them. The DUT connection is then closed and reopened with the DUT's password whenever a
        /// DUT is present.
        /// </summary>
        private void RestoreDutData()
        {
            if (_dut != null)
            {
                if (_dutBackup.Bandwidth != _dutProc.AudioSettings.ModulationBandwidth || _dutBackup.Gain != _dutProc.AudioSettings.Gain || _dutBackup.IsEnc != _dutProc.AudioSettings.IsCompanderEncJnc)
                {
                    _dutProc.SendCmd_WriteAudioExtended(_dutBackup.Gain, _dutProc.AudioSettings.HpFilter, _dutProc.AudioSettings.IsInputLevelShowed, _dutBackup.IsEnc, _dutProc.AudioSettings.IsLimiterActive, _dutBackup.Bandwidth);
                }
                _dutProc.SendCmd_Close();
                _dutProc.SendCmd_Open(_dut.Password);
            }
        }

        /// <summary>
        /// Aligns RX2 with the DUT: the same frequency, a compander that matches the DUT region,
        /// and wide bandwidth. OnTimerInitTest_Tick checks these same values one second later.
        /// </summary>
        private void InitDeviceForTest()
        {
            _rx2.SendCmd_WriteTuneFreqHz((double)_dutProc.Transmitter.TunedFreq.FreqHz);
            // Japan models get the JNR decoding and others ENR, matching the compander flag that
            // InitDutForTest clears on the DUT.
            _proc.SendCmd_DataListWriteData(_rx2.Parameters[1032], (double)(_dutProc.IsJapanModel ? (int)NR.D_DSP_JNR : (int)NR.D_DSP_ENR));
            _proc.SendCmd_DataListWriteData(_rx2.Parameters[1031], (double)(int)RxBandwidth.Wide);
        }

        /// <summary>
        /// Sets gain to -20, clears the ENC/JNC compander flag (displayed as ENR or JNR) and
        /// selects wide modulation bandwidth. The high-pass filter, level display and limiter are
        /// kept as reported.
        /// </summary>
        private void InitDutForTest()
        {
            _dutProc.SendCmd_WriteAudioExtended(-20, _dutProc.AudioSettings.HpFilter, _dutProc.AudioSettings.IsInputLevelShowed, false, _dutProc.AudioSettings.IsLimiterActive, SeldeVo.MtpMth.Data.ModulationBandwidth.Wide);
        }

        /// <summary>
        /// Drops the handlers of any previous search device. It then creates a new search device on
        /// the bridge logical port of the local connection and makes it the local device's remote.
        /// If the virtual connect fails nothing else happens, and the state stays SearchingDut with
        /// the warning blinking.
        /// </summary>
        private void StartSearchDut()
        {
            if (_searchingDevice != null)
            {
                ((WDevice)_searchingDevice).BrowseCompleted -= OnBridgeDeviceSearcher_BrowseCompleted;
                _searchingDevice.Timeout -= OnDeviceSearchingTimeout;
                _searchingDevice = null;
            }
            _log.AddToLog("Start DUT search...");
            ControlLogicState = ControlLogicState.SearchingDut;
            _periodicPrescaler = 0;

            DutModel = string.Empty;

            _searchingDevice = new SearchingDevice(false)
            {
                ConnectionData = new ConnectionData(Device.ConnectionData)
                {
                    LogicalPort = ConnectionData.LogicPort.Netv21Bridge
                },
                BridgeDevice = Device
            };

            // Handlers are attached only after a successful connect, so a failed connect leaves no
            // subscriptions behind.
            if (_searchingDevice.VirtualConnect(_searchingDevice.ConnectionData, Device.DevConnMgr.CommMgr))
            {
                Device.RemoteDevice = (WDevice)_searchingDevice;
                ((WDevice)_searchingDevice).MainProcessor.Sender = new Sender(_searchingDevice.DevConnMgr.Transport);

                ((WDevice)_searchingDevice).BrowseCompleted += OnBridgeDeviceSearcher_BrowseCompleted;
                _searchingDevice.Timeout += OnDeviceSearchingTimeout;

                _searchingDevice.Browse(WDevice.BrowsingMode.BRIDGE, _searchingDevice.ConnectionData.Psw);
            }
        }

        /// <summary>
        /// Each completed browse either connects a supported transmitter or starts another bridge
        /// browse. Searching therefore repeats until TransmitterFounded returns true or the page
        /// exits.
        /// </summary>
        private void OnBridgeDeviceSearcher_BrowseCompleted(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (!TransmitterFounded(sender as WDevice))
                    _searchingDevice.Browse(WDevice.BrowsingMode.BRIDGE, _searchingDevice.ConnectionData.Psw);
                else
                {
                    ((WDevice)_searchingDevice).BrowseCompleted -= OnBridgeDeviceSearcher_BrowseCompleted;
                    _searchingDevice.Timeout -= OnDeviceSearchingTimeout;
                }
            });
        }

        /// <summary>
        /// Returns true only when the browsed model is one of the supported DUT types and the DUT
        /// virtual connect succeeds. ResetDut runs first, so any previous DUT, its results and the
        /// pending init check are cleared even when this call then returns false.
        /// </summary>
        private bool TransmitterFounded(WDevice device)
        {
            ResetDut();

            _log.AddToLog(string.Format("Found DUT {0}.", device.DeviceModel));

            switch (device.DeviceModel)
            {
                case WDevice.Device.MTP40S:
                    _dut = new MTP40S();
                    break;
                case WDevice.Device.MTH400:
                    _dut = new MTH400();
                    break;
                case WDevice.Device.MTH410:
                    _dut = new MTH410();
                    break;
                case WDevice.Device.MTP51:
                    _dut = new MTP51();
                    break;
                case WDevice.Device.MTB40S:
                    _dut = new MTB40S();
                    break;
                case WDevice.Device.MTP41S:
                    _dut = new MTP41S();
                    break;
                default:
                    _log.AddToLog("DUT not supported.");
                    return false;
            }

            // The version compared is the ProductVer of the browsed device, read before the new
            // DUT object is connected.
            _isDutFwValid = device.ProductVer >= SeldeVo.Version.CreateFromString(DUT_MIN_FW_VERSION, false);
            DutFwForeground = _isDutFwValid ? (Brush)Application.Current.Resources["ForegroundControlBrush"] : new SolidColorBrush(Colors.Red);

            // The DUT reuses the local device's connection data on the bridge port, and on success
            // it replaces the search device as the local device's remote.
            _dut.ConnectionData = new ConnectionData(Device.ConnectionData) { LogicalPort = ConnectionData.LogicPort.Netv21Bridge };
            if (_dut.VirtualConnect(_dut.ConnectionData, Device.DevConnMgr.CommMgr))
            {
                _dut.BridgeDevice = Device;
                _dutProc = _dut.MainProcessor as SeldeVo.MtpMth.Proc;
                _dut.MainProcessor.Sender = new Sender(_dut.DevConnMgr.Transport);
                Device.RemoteDevice = _dut;

                ((WDevice)_searchingDevice).BrowseCompleted -= OnBridgeDeviceSearcher_BrowseCompleted;
                // The search device stops reacting once the DUT is connected. From here on,
                // Dut_Timeout and Dut_BrowseCompleted drive the flow.
                _searchingDevice.Timeout -= OnDeviceSearchingTimeout;

                UpdateDutModel();

                IsDutSearchingWarningVisible = false;
                IsDutDataVisible = true;
                ControlLogicState = ControlLogicState.DutConnected;
                _periodicPrescaler = 0;

                _dut.BrowseCompleted += Dut_BrowseCompleted;
                _dut.Timeout += Dut_Timeout;
                _dut.MainProcessor.DataChanged += Dut_DataChanged;

                // Full browse of the DUT. Its completion triggers Dut_BrowseCompleted, which runs
                // the firmware and battery checks.
                _dut.Browse(WDevice.BrowsingMode.ALL, "<debug-password>");

                // Reads the narrow/wide calibration flag that UpdateDutHwRev uses for the N or W
                // suffix.
                _dutProc.SendCmd_ReadNbWbCalibration();

                _log.AddToLog(string.Format("Connected to DUT {0}. Start browsing...", _dut.DeviceModel, _dut.Serial.Value));

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the page to its no-DUT state. It stops the pending init check, detaches the DUT
        /// from the bridge and from its events, blanks all DUT labels, clears the results, disables
        /// every test, closes any running record and clears the serial filter. It does not restore
        /// DUT settings, so callers that need that run RestoreDutData first.
        /// </summary>
        private void ResetDut()
        {
            _tmrInitTest.Stop();
            if (_dut != null)
            {
                // detach from local bridge device
                Device.RemoteDevice = null;

                _dut.MainProcessor.DataChanged -= Dut_DataChanged;
                _dut.BrowseCompleted -= Dut_BrowseCompleted;
                _dut.Timeout -= Dut_Timeout;

                _dut = null;
                _dutProc = null;
            }

            IsDutDataVisible = false;

            DutModel = string.Empty;
            DutFwVersion = string.Empty;
            DutHwRevision = string.Empty;
            DutBand = string.Empty;
            DutRange = string.Empty;
            DutTunedFreq = string.Empty;
            DutModBw = string.Empty;
            DutCompander = string.Empty;
            DutBatteryLevel = string.Empty;
            AreDutTestsAllowed = false;

            ResetTestsResults();

            EnableTestsExecution(false);
            CloseExecutionTest();
            FilterTestBySerial(string.Empty);
        }

        /// <summary>
        /// Resets the result texts and data of all six tests and clears the frequency response
        /// chart, so Graph must already be set.
        /// </summary>
        private void ResetTestsResults()
        {
            FreqRespTestData.ResetResult();
            DistortionTestData.ResetResult();
            NotWeightedSNTestData.ResetResult();
            FreqRespTestData.Reset();
            Graph.RenderableSeries[0].DataSeries.Clear();

            SubCarrierModulationTestData.ResetResult();
            SubCarrierModulationTestData.ClearResultInfo();
            SubCarrierCalibrationTestData.ResetResult();
            SubCarrierCalibrationTestData.ClearResultInfo();
            SubCarrierCalibrationUnTestData.ResetResult();
            SubCarrierCalibrationUnTestData.ClearResultInfo();

            DistortionTestData.Reset();
            NotWeightedSNTestData.Reset();
        }

        /// <summary>
        /// On a timeout while still searching, the bridge browse is simply restarted.
        /// </summary>
        private void OnDeviceSearchingTimeout(object sender, MsgEventArgs e)
        {
            if (ControlLogicState == ControlLogicState.SearchingDut)
            {
                _searchingDevice.Browse(WDevice.BrowsingMode.BRIDGE, _searchingDevice.ConnectionData.Psw);
            }
            else
            {
                System.Diagnostics.Debugger.Break();
            }
        }

        private void OnTimerPeriodic_Elapsed(object sender, EventArgs e)
        {
            ControlLogic();
        }

        /// <summary>
        /// One-shot settling check after configuration. The checks run in order and the first
        /// mismatch wins: frequency, RX2 bandwidth, RX2 compander, DUT compander flag, then
        /// battery. Any failure sets InitializationFailed, logs the message and shows it; only a
        /// full pass reaches Ready.
        /// </summary>
        private void OnTimerInitTest_Tick(object sender, EventArgs e)
        {
            _tmrInitTest.Stop();

            string error;

            if (_rx2.TunedFreq.FreqHz != _dutProc.Transmitter.TunedFreq.FreqHz)
                error = "RX2 and DUT are not tuned on the same frequency.";
            else if ((int)((IntParameter)_rx2.Parameters[1031]).Value != (int)RxBandwidth.Wide)
                error = "RX2 is not set on Wide modulation bandwidth.";
            else if ((int)((IntParameter)_rx2.Parameters[1032]).Value != (int)NR.D_DSP_ENR && (int)((IntParameter)_rx2.Parameters[1032]).Value != (int)NR.D_DSP_JNR)
                error = "RX2 compander is not set on Norberio ENR/JNR.";
            else if (_dutProc.AudioSettings.IsCompanderEncJnc)
                error = "DUT compander is not set on ENR/JNR.";
            else
            {
                // A DUT that reports a bandwidth other than wide does not fail the check; RX2 is
                // moved to narrow instead.
                if (_dutProc.AudioSettings.ModulationBandwidth != SeldeVo.MtpMth.Data.ModulationBandwidth.Wide)
                {
                    _proc.SendCmd_DataListWriteData(_rx2.Parameters[1031], (double)(int)RxBandwidth.Narrow);
                }

                // Exactly 50 percent passes here and in Dut_BrowseCompleted; anything below 50
                // fails.
                if (_dutProc.Battery.Percentage < 50)
                    error = "DUT battery level must be over 50%.\nPlease replace the batteries";
                else
                {
                    AreDutTestsAllowed = true;
                    ControlLogicState = ControlLogicState.Ready;
                    // Captured here so the sub carrier tests can retune RX2 to this frequency when
                    // they close.
                    _dutTunedFrequency = _dutProc.Transmitter.TunedFreq.FreqHz;

                    // Selections that the auth table does not allow for this serial are cleared,
                    // so a test picked for an earlier DUT cannot start on this one.
                    string serial = ((WDevice)_dut).Serial.Value;
                    if (FreqRespTestData.IsSelected && !ServiceAuthTestTable.Instance.IsTestAllowed(FreqRespTestData.TestCode, serial))
                        FreqRespTestData.IsSelected = false;
                    if (DistortionTestData.IsSelected && !ServiceAuthTestTable.Instance.IsTestAllowed(DistortionTestData.TestCode, serial))
                        DistortionTestData.IsSelected = false;
                    if (NotWeightedSNTestData.IsSelected && !ServiceAuthTestTable.Instance.IsTestAllowed(NotWeightedSNTestData.TestCode, serial))
                        NotWeightedSNTestData.IsSelected = false;
                    if (SubCarrierModulationTestData.IsSelected && !ServiceAuthTestTable.Instance.IsTestAllowed(SubCarrierModulationTestData.TestCode, serial))
                        SubCarrierModulationTestData.IsSelected = false;
                    if (SubCarrierCalibrationTestData.IsSelected && !ServiceAuthTestTable.Instance.IsTestAllowed(SubCarrierCalibrationTestData.TestCode, serial))
                        SubCarrierCalibrationTestData.IsSelected = false;
                    if (SubCarrierCalibrationUnTestData.IsSelected && !ServiceAuthTestTable.Instance.IsTestAllowed(SubCarrierCalibrationUnTestData.TestCode, serial))
                        SubCarrierCalibrationUnTestData.IsSelected = false;

                    EnableTestsExecution(true);
                    FilterTestBySerial(_dut.Serial.Value);
                    return;
                }
            }

            ControlLogicState = ControlLogicState.InitializationFailed;

            // Every failing branch above sets error before control reaches this line.
            error += "\nPlease check test setup and try connection again.";
            _log.AddToLog(error);
            MyMessageBox.Show(_owner, error, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        private void OnTimerStartSearch_Tick(object sender, EventArgs e)
        {
            _tmrStartSearch.Stop();
            StartSearchDut();
        }

        /// <summary>
        /// Runs on every 100 ms tick. While searching, it blinks the warning once a second. While a
        /// test runs, it steps the state machine of the running sub carrier test, since processor
        /// events drive the other tests. Outside the search it also requests the DUT battery level
        /// on every tenth tick, when a DUT processor exists.
        /// </summary>
        private void ControlLogic()
        {
            switch (ControlLogicState)
            {
                /*step 1*/
                case ControlLogicState.Reset:
                case ControlLogicState.SearchingDut:
                    // Ten ticks of 100 ms, so the warning toggles once per second.
                    if (++_periodicPrescaler == 10)
                    {
                        IsDutSearchingWarningVisible = !IsDutSearchingWarningVisible;
                        _periodicPrescaler = 0;
                    }
                    break;
                /*step 3*/
                case ControlLogicState.TestRunning:
                    switch (_runningTest)
                    {
                        case ServiceTestId.SubCarrierModulation:
                            ExecSubCarrierModulationTest(SubCarrierModulationTestData);
                            break;
                        case ServiceTestId.SubCarrierCalibration:
                            ExecSubCarrierCalibrationTest(SubCarrierCalibrationTestData);
                            break;
                        case ServiceTestId.SubCarrierCalibrationUn:
                            ExecSubCarrierCalibrationTest(SubCarrierCalibrationUnTestData);
                            break;
                    }
                    break;
            }

            if (ControlLogicState != ControlLogicState.SearchingDut)
            {
                if (++_periodicPrescaler == 10)
                {
                    if (_dutProc != null)
                        _dutProc.SendCmd_ReadBattery();
                    _periodicPrescaler = 0;
                }
            }
        }

        /// <summary>
        /// A DUT timeout ends the session with this DUT. The remaining queue is dropped, the
        /// running test is stopped as Cancelled, the DUT is reset and a new search starts after the
        /// 4 s delay. The sub carrier close calls pass false, so no restore commands are sent to
        /// the DUT that has stopped answering.
        /// </summary>
        private void Dut_Timeout(object sender, MsgEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                _log.AddToLog(string.Format("Connected to DUT {0}[{1}]. Communication Timeout...", _dut.DeviceModel, _dut.Serial.Value));

                switch (ControlLogicState)
                {
                    case ControlLogicState.SearchingDut:
                        break;

                    case ControlLogicState.TestRunning:
                        // Cleared first, so a stop event for the closed test finds nothing more to
                        // start.
                        _testToRun.Clear();
                        switch (_runningTest)
                        {
                            case ServiceTestId.SubCarrierCalibration:
                                CloseSubCarrierCalibrationTest(SubCarrierCalibrationTestData, ServiceTestResult.Cancelled, false);
                                break;
                            case ServiceTestId.SubCarrierCalibrationUn:
                                CloseSubCarrierCalibrationTest(SubCarrierCalibrationUnTestData, ServiceTestResult.Cancelled, false);
                                break;
                            case ServiceTestId.SubCarrierModulation:
                                SubCarrierModulationTestDone(false);
                                break;
                            case ServiceTestId.Distortion1KHz:
                                CloseDistortionTest(ServiceTestResult.Cancelled);
                                break;
                            case ServiceTestId.NotWeightedSN:
                                CloseNotWeightedSNTest(ServiceTestResult.Cancelled);
                                break;
                            case ServiceTestId.FrequencyResponse:
                            default:
                                _proc.SendCmd_WriteServiceStopTest(ServiceTestResult.Cancelled);
                                break;
                        }
                        ResetDut();
                        ControlLogicState = ControlLogicState.Reset;
                        _tmrStartSearch.Start();
                        break;

                    default:
                        ResetDut();
                        ControlLogicState = ControlLogicState.Reset;
                        _tmrStartSearch.Start();
                        break;
                }
            });
        }

        /// <summary>
        /// Command 0 in the data list group is treated as a test start and reported with the test
        /// id that the processor says is running. An extended system status refreshes both RSSI
        /// labels.
        /// </summary>
        private void OnProc_DataChanged(object sender, DataChangedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                switch ((Group)e.Group)
                {
                    case Group.DataList:
                        if (e.Command == 0)
                            TestStarted(_proc.TransmitterCalibrationTest.RunningTest);
                        break;
                    case Group.System:
                        switch ((Command)e.Command)
                        {
                            case Command.System_Status_Ext:
                                UpdateRx1Rssi();
                                UpdateRx2Rssi();
                                break;
                        }
                        break;
                    default:
                        break;
                }
            });
        }

        /// <summary>
        /// Tells RX1 from RX2 by comparing the sender with the first receiver; any other sender
        /// refreshes the RX2 label.
        /// </summary>
        private void OnReceiver_DataChanged(object sender, DataChangedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (e.Group == (ushort)Group.System)
                {
                    switch ((Command)e.Command)
                    {
                        case Command.System_Status_Ext:
                            if (sender == _proc.Receivers[0])
                                UpdateRx1Rssi();
                            else
                                UpdateRx2Rssi();
                            break;
                    }
                }
            });
        }

        /// <summary>
        /// Handles only domain 0 parameters. The same ID exists on both receivers and the sender's
        /// receiver is not looked up, so both labels of a pair are refreshed: 1032 for the
        /// compander, 1047 for the frequency and 1031 for the bandwidth. Exceptions from the update
        /// methods are logged instead of escaping on the dispatcher.
        /// </summary>
        private void Parameter_ValueChanged(object sender, PropertyChangedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                Parameter param = sender as Parameter;
                if (param != null)
                {
                    try
                    {
                        switch (param.DomainId)
                        {
                            case 0:
                                switch (param.ID)
                                {
                                    case 1032:
                                        UpdateRx2Compander();
                                        UpdateRx1Compander();
                                        break;
                                    case 1047:
                                        UpdateRx1Freq();
                                        UpdateRx2Freq();
                                        break;
                                    case 1031:
                                        UpdateRx1Modulation();
                                        UpdateRx2Modulation();
                                        break;
                                    default:
                                        break;
                                }
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteStringToLog(ex, "Parameter_ValueChanged");
                    }
                }
            });
        }

        /// <summary>
        /// Maps each DUT reply command to the labels that depend on it. The NB/WB calibration debug
        /// reply refreshes the hardware revision because the N or W suffix comes from that flag.
        /// Exceptions are logged instead of escaping on the dispatcher.
        /// </summary>
        private void Dut_DataChanged(object sender, DataChangedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    switch ((Cmd)e.Command)
                    {
                        case Cmd.ID_RD:
                            UpdateDutFwVer();
                            UpdateDutHwRev();
                            break;
                        case Cmd.SERIAL_RD:
                            UpdateDutModel();
                            break;
                        case Cmd.RANGE_RD:
                            UpdateDutRange();
                            break;
                        case Cmd.TUNED_FREQ_RD:
                        case Cmd.TUNED_CH_RD:
                            UpdateDutTunedFrequency();
                            break;
                        case Cmd.AUDIO_EXT_RD:
                            UpdateDutModBw();
                            UpdateDutCompander();
                            break;
                        case Cmd.BATTERY_RD:
                            UpdateDutBatteryLevel();
                            break;
                        case Cmd.DEBUG:
                            if (e.SubCommand == (ushort)SubCmd.DEBUG_NB_WB_CAL_RD)
                                UpdateDutHwRev();
                            break;
                        case Cmd.SALES_OPT:
                            UpdateOptions();
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex, "Dut_DataChanged");
                }
            });
        }

        /// <summary>
        /// Gate after browsing: the firmware is checked first, then a battery level of at least 50
        /// percent. On success the DUT settings are backed up before they change, both devices are
        /// configured, and the one-second init check is armed.
        /// </summary>
        private void Dut_BrowseCompleted(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                _log.AddToLog(string.Format("DUT {0}[{1}] browse completed.", _dut.DeviceModel, _dut.Serial.Value));
                _log.AddToLog(string.Format("DUT FW: {0}; HW rev: {1}; Options = {2}.", _dut.ProductVer.ToString(), _dut.DeviceID.HWRev, DutOptions));

                if (!_isDutFwValid)
                {
                    AreDutTestsAllowed = false;
                    string msg = string.Format("DUT FW version not compatible.\nPlease upgrade to {0}", DUT_MIN_FW_VERSION);
                    _log.AddToLog(msg);
                    MyMessageBox.Show(_owner, msg, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else if (_dutProc.Battery.Percentage < 50)
                {
                    AreDutTestsAllowed = false;
                    string msg = "DUT battery level must be over 50%.\nPlease replace the batteries";
                    _log.AddToLog(msg);
                    MyMessageBox.Show(_owner, msg, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else
                {
                    // The backup must come before InitDutForTest, which overwrites the gain,
                    // compander and bandwidth being saved.
                    BackupDutData();
                    InitDutForTest();
                    InitDeviceForTest();

                    ControlLogicState = ControlLogicState.InitializingForTest;
                    _tmrInitTest.Start();
                }
            });
        }

        private void UpdateRx1Freq()
        {
            Rx1Freq = Formatter.FreqMHz(_proc.Receivers[0].TunedFreq.FreqHz);
        }

        private void UpdateRx2Freq()
        {
            Rx2Freq = Formatter.FreqMHz(_proc.Receivers[1].TunedFreq.FreqHz);
        }

        private void UpdateRx1Rssi()
        {
            Rx1Rssi = string.Format("{0} | {1} dBuV", _proc.Receivers[0].Status.Common.Rssi[0], _proc.Receivers[0].Status.Common.Rssi[1]);
        }

        /// <summary>
        /// Colours the text by both antenna readings: both above 60 give green, both below 60 give
        /// red, and anything else gives yellow, e.g. 65 and 58, or exactly 60 and 60. While
        /// searching, the plain foreground is used.
        /// </summary>
        private void UpdateRx2Rssi()
        {
            int rssi1 = _proc.Receivers[1].Status.Common.Rssi[0];
            int rssi2 = _proc.Receivers[1].Status.Common.Rssi[1];
            Rx2Rssi = string.Format("{0} | {1} dBuV", rssi1, rssi2);
            if (ControlLogicState == ControlLogicState.SearchingDut)
                Rx2RssiForeground = (SolidColorBrush)Application.Current.Resources["ForegroundControlBrush"];
            else if (rssi1 > 60 && rssi2 > 60)
                Rx2RssiForeground = _brushParamOk;
            else if (rssi1 < 60 && rssi2 < 60)
                Rx2RssiForeground = _brushParamError;
            else
                Rx2RssiForeground = _brushParamWarn;
        }

        private void UpdateRx1Compander()
        {
            Rx1Compander = WDevice.GetNrName((NR)(int)((IntParameter)_proc.Receivers[0].Parameters[1032]).Value);
        }


        private void UpdateRx2Compander()
        {
            Rx2Compander = WDevice.GetNrName((NR)(int)((IntParameter)_proc.Receivers[1].Parameters[1032]).Value);
        }

        private void UpdateRx1Modulation()
        {
            // A value of 0 is shown as Narrow and any other value as Wide.
            Rx1Modulation = ((IntParameter)_proc.Receivers[0].Parameters[1031]).Value == 0 ? "Narrow" : "Wide";
        }

        private void UpdateRx2Modulation()
        {
            Rx2Modulation = ((IntParameter)_proc.Receivers[1].Parameters[1031]).Value == 0 ? "Narrow" : "Wide";
        }

        /// <summary>
        /// Serial can be null before its reply arrives, and the model name alone is shown until
        /// then.
        /// </summary>
        private void UpdateDutModel()
        {
            if (_dut.Serial != null)
                DutModel = string.Format("{0} [{1}]", WDevice.GetCommercialName(_dut.DeviceModel), _dut.Serial.Value);
            else
                DutModel = WDevice.GetCommercialName(_dut.DeviceModel);
        }

        private void UpdateDutFwVer()
        {
            DutFwVersion = Formatter.Version(_dut.ProductVer);
        }

        private void UpdateDutHwRev()
        {
            DutHwRevision = string.Format("{0} - {1}", _dut.DeviceID.HWRev, _dutProc.DebugData.IsDeviceCalibratedNarrowBand ? "N" : "W");
            DutBand = $"B{_dut.DeviceID.Option}";
        }

        /// <summary>
        /// Joins the DUT sales options with single spaces after trimming trailing blanks. E.g. the
        /// options 'UN ', 'AB' and '' give 'UN AB' after the final Trim.
        /// </summary>
        private void UpdateOptions()
        {
            string options = "";
            foreach (string option in (_dutProc as IAdvanceProc).SalesOptions.Options)
            {
                options += option.TrimEnd() + " ";
            }
            DutOptions = options.Trim();
        }
        private void UpdateDutRange()
        {
            DutRange = Formatter.FreqRange(_dutProc.Range.FreqMinMHz, _dutProc.Range.FreqMaxMHz, "MHz");
        }

        private void UpdateDutTunedFrequency()
        {
            DutTunedFreq = Formatter.FreqMHz(_dutProc.Transmitter.TunedFreq.FreqHz);
        }

        private void UpdateDutModBw()
        {
            if (_dutProc.IsModBandwidthSupported)
                DutModBw = _dutProc.AudioSettings.ModulationBandwidth.ToString();
            else
                DutModBw = "Not supported";
        }

        private void UpdateDutCompander()
        {
            if (_dutProc.IsJapanModel)
                DutCompander = _dutProc.AudioSettings.IsCompanderEncJnc ? "JNC" : "JNR";
            else
                DutCompander = _dutProc.AudioSettings.IsCompanderEncJnc ? "ENC" : "ENR";
        }

        /// <summary>
        /// Green above 50 percent, yellow at exactly 50 and red below; the same 50 percent line
        /// gates the tests.
        /// </summary>
        private void UpdateDutBatteryLevel()
        {
            DutBatteryLevel = $"{_dutProc.Battery.Percentage}%";
            if (_dutProc.Battery.Percentage > 50)
                DutBatteryForeground = _brushParamOk;
            else if (_dutProc.Battery.Percentage == 50)
                DutBatteryForeground = _brushParamWarn;
            else
                DutBatteryForeground = _brushParamError;
        }

        /// <summary>
        /// In Ready, it rebuilds the queue from the selections in a fixed order and starts the
        /// head. In TestRunning, it marks TestCancelled, closes the two RMS-based tests here (they
        /// restore their own settings) and sends a cancelled stop for the others; TestStopped then
        /// finishes the cancellation. Other states are ignored.
        /// </summary>
        private void ExecuteStartStopTests()
        {
            switch (ControlLogicState)
            {
                /*step 2*/
                case ControlLogicState.Ready:
                    _testToRun.Clear();
                    ResetTestsResults();

                    // UN calibration needs the frequency response values at 16 kHz and 20 kHz, so
                    // selecting it forces the frequency response test, which is queued first.
                    if (SubCarrierCalibrationUnTestData.IsSelected)
                        FreqRespTestData.IsSelected = true;

                    if (FreqRespTestData.IsSelected)
                        _testToRun.Add(ServiceTestId.FrequencyResponse);
                    if (DistortionTestData.IsSelected)
                        _testToRun.Add(ServiceTestId.Distortion1KHz);
                    if (NotWeightedSNTestData.IsSelected)
                        _testToRun.Add(ServiceTestId.NotWeightedSN);
                    if (SubCarrierModulationTestData.IsSelected)
                        _testToRun.Add(ServiceTestId.SubCarrierModulation);
                    if (SubCarrierCalibrationTestData.IsSelected)
                        _testToRun.Add(ServiceTestId.SubCarrierCalibration);
                    if (SubCarrierCalibrationUnTestData.IsSelected)
                        _testToRun.Add(ServiceTestId.SubCarrierCalibrationUn);

                    RunNextTest();
                    break;

                /*step 3*/
                case ControlLogicState.TestRunning:
                    // Set before closing, so RMS data arriving after the cancel is ignored by the
                    // RMS handlers, which run only in TestRunning.
                    ControlLogicState = ControlLogicState.TestCancelled;
                    switch (_runningTest)
                    {
                        case ServiceTestId.Distortion1KHz:
                            CloseDistortionTest(ServiceTestResult.Cancelled);
                            break;
                        case ServiceTestId.NotWeightedSN:
                            CloseNotWeightedSNTest(ServiceTestResult.Cancelled);
                            break;
                        default:
                            _proc.SendCmd_WriteServiceStopTest(ServiceTestResult.Cancelled);
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Starts the UN calibration only when the frequency response results allow it and the user
        /// confirms. It returns true only when the test started. A refused start condition records
        /// a Fail and removes the test from the queue, while a declined confirmation returns false
        /// without a record and leaves the removal to RunNextTest.
        /// </summary>
        private bool ExecuteStartStopCalAndUnOptTest()
        {
            bool res = false;

            bool canStart = false;
            switch (CanSubCarrireCalibrationAndUnOptionSetStarted())
            {
                case SubCarrireCalibrationAndUnOptionStartCondition.OK:
                    canStart = true;
                    break;

                case SubCarrireCalibrationAndUnOptionStartCondition.FreqRespNotRun:
                    MyMessageBox.Show(_owner, "Audio Frequency Response must be successfully executed before start this calibration.", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    break;

                case SubCarrireCalibrationAndUnOptionStartCondition.FreqRespNotValid:
                    {
                        string msg2 = "Low Pass Filter response not valid for UN option.";
                        // The message is shown in finally, so it appears even if reading the 16
                        // kHz and 20 kHz values throws.
                        try
                        {
                            msg2 += Environment.NewLine + Environment.NewLine;
                            msg2 += $"Audio response @ 16KHz = {FreqRespTestData.Values[16000]:F3} dB.{Environment.NewLine}";
                            msg2 += $"Audio response @ 20KHz = {FreqRespTestData.Values[20000]:F3} dB.{Environment.NewLine}";
                        }
                        finally
                        {
                            MyMessageBox.Show(_owner, msg2, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        }
                        break;
                    }
            }

            if (canStart)
            {
                string msg = "Transmitter Sub Carrier Modulation data will be calibrated and UN option will be stored on device at the end.\nAre you sure?";
                if (MyMessageBox.Show(_owner, msg, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                {
                    _runningTest = ServiceTestId.SubCarrierCalibrationUn;
                    SubCarrierCalibrationUnTestData.ResultState = RUNNING;
                    SubCarrierCalibrationUnTestData.ResultColor = _brushTestDefault;
                    // The start is sent before InitSubCarrierCalibrationTest writes the DUT and
                    // RX2 setup; the state machine then advances on ControlLogic ticks.
                    _proc.SendCmd_WriteServiceStartTest(_runningTest);
                    InitSubCarrierCalibrationTest(SubCarrierCalibrationUnTestData);
                    ControlLogicState = ControlLogicState.TestRunning;
                    EnableTestsExecution(false);
                    res = true;
                }
            }
            else
            {
                SubCarrierCalibrationUnTestData.ResultState = FAILED;
                SubCarrierCalibrationUnTestData.ResultColor = _brushTestFailed;
                AddExecutionTestResult(SubCarrierCalibrationUnTestData, TestExecution.Fail);
                if (_testToRun.Contains(ServiceTestId.SubCarrierCalibrationUn))
                    _testToRun.Remove(ServiceTestId.SubCarrierCalibrationUn);
            }

            return res;
        }

        /// <summary>
        /// Starts the head of the queue without removing it; the id leaves the queue when
        /// TestStopped receives its stop event. A declined or refused calibration start removes the
        /// id and recurses to the next test. When the queue is empty the session returns to Ready,
        /// the running record is closed, and the result window opens if a record was closed.
        /// </summary>
        private void RunNextTest()
        {
            if (_testToRun.Count > 0)
            {
                ServiceTestId testToRun;
                testToRun = _testToRun[0];

                ControlLogicState = ControlLogicState.TestRunning;
                switch (testToRun)
                {
                    // These tests need only the start command here; their setup happens in
                    // TestStarted when the processor reports the start.
                    case ServiceTestId.FrequencyResponse:
                        _runningTest = testToRun;
                        _proc.SendCmd_WriteServiceStartTest(_runningTest);
                        break;
                    case ServiceTestId.Distortion1KHz:
                    case ServiceTestId.NotWeightedSN:
                        _runningTest = testToRun;
                        _proc.SendCmd_WriteServiceStartTest(_runningTest);
                        break;
                    case ServiceTestId.SubCarrierModulation:
                        _runningTest = testToRun;
                        // Here the device setup comes before the start command, unlike the
                        // calibration tests, which set up after the start.
                        InitDevicesForSubCarrierDataModulationTest();
                        _proc.SendCmd_WriteServiceStartTest(_runningTest);
                        break;
                    case ServiceTestId.SubCarrierCalibration:
                        if (MyMessageBox.Show(_owner, "Transmitter Sub Carrier Modulation data will be calibrated.\nAre you sure?", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                        {
                            _runningTest = testToRun;
                            SubCarrierCalibrationTestData.ResultState = RUNNING;
                            SubCarrierCalibrationTestData.ResultColor = _brushTestDefault;
                            _proc.SendCmd_WriteServiceStartTest(_runningTest);
                            InitSubCarrierCalibrationTest(SubCarrierCalibrationTestData);
                        }
                        else
                        {
                            // On a declined confirmation, the test is dropped and the next one is
                            // tried within the same call.
                            if (_testToRun.Contains(ServiceTestId.SubCarrierCalibration))
                                _testToRun.Remove(ServiceTestId.SubCarrierCalibration);
                            RunNextTest();
                        }
                        break;
                    case ServiceTestId.SubCarrierCalibrationUn:
                        if (!ExecuteStartStopCalAndUnOptTest())
                        {
                            if (_testToRun.Contains(ServiceTestId.SubCarrierCalibrationUn))
                                _testToRun.Remove(ServiceTestId.SubCarrierCalibrationUn);
                            RunNextTest();
                        }
                        break;
                }

                // The test buttons stay disabled while a test runs. A new execution record is
                // opened only when none is running, so one record collects every test of the run.
                EnableTestsExecution(_runningTest == ServiceTestId.None);
                if (_runningTest != ServiceTestId.None)
                {
                    if (ExecutedTests.LastOrDefault(x => x.IsRunning) == null)
                        ExecutedTests.Add(TestExecutionRecord.Create(_dut));
                }
            }
            else
            {
                _runningTest = ServiceTestId.None;
                if (ControlLogicState == ControlLogicState.TestRunning)
                    ControlLogicState = ControlLogicState.Ready;
                EnableTestsExecution(true);
                AreDutTestsAllowed = true;

                // CloseExecutionTest returns false when no record was open, and then no result
                // window is shown.
                if (CloseExecutionTest())
                {
                    // Modal dialog showing whether every test in the last closed record passed.
                    new TestResultWnd()
                    {
                        Owner = _owner,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        ShowInTaskbar = false,
                        TestResult = AreLastTestsAllPassed()
                    }.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Enables each test only when enable is true and the auth table allows its code for the
        /// DUT serial, which is empty when there is no DUT. The two calibration tests also need
        /// CanSubCarrierCalibrationBeRun, which is false without a DUT and for one model.
        /// </summary>
        private void EnableTestsExecution(bool enable)
        {
            bool calAllowed = CanSubCarrierCalibrationBeRun();
            string serial = "";
            if (_dut != null)
                serial = ((WDevice)_dut).Serial.Value;

            FreqRespTestData.IsEnabled = enable && ServiceAuthTestTable.Instance.IsTestAllowed(FreqRespTestData.TestCode, serial);
            DistortionTestData.IsEnabled = enable && ServiceAuthTestTable.Instance.IsTestAllowed(DistortionTestData.TestCode, serial);
            NotWeightedSNTestData.IsEnabled = enable && ServiceAuthTestTable.Instance.IsTestAllowed(NotWeightedSNTestData.TestCode, serial);
            SubCarrierModulationTestData.IsEnabled = enable && ServiceAuthTestTable.Instance.IsTestAllowed(SubCarrierModulationTestData.TestCode, serial);
            SubCarrierCalibrationTestData.IsEnabled = enable ? calAllowed && ServiceAuthTestTable.Instance.IsTestAllowed(SubCarrierCalibrationTestData.TestCode, serial) : false;
            SubCarrierCalibrationUnTestData.IsEnabled = enable ? calAllowed && ServiceAuthTestTable.Instance.IsTestAllowed(SubCarrierCalibrationUnTestData.TestCode, serial) : false;
        }

        private void TransmitterCalibrationTest_TestStarted(object sender, ServiceTestStartedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() => { TestStarted(e.TestId); });
        }

        /// <summary>
        /// Sets the running display for the started test. The distortion and S/N tests also run
        /// their setup here, which starts the generator and the RMS detector.
        /// </summary>
        private void TestStarted(ServiceTestId testId)
        {
            lock (_locker)
            {
                if (testId != ServiceTestId.None)
                    _log.AddToLog(string.Format("Started test {0}.", testId));

                switch (testId)
                {
                    case ServiceTestId.FrequencyResponse:
                        FreqRespTestData.ResultState = RUNNING;
                        FreqRespTestData.ResultColor = _brushTestDefault;
                        FreqRespTestData.Reset();
                        Graph.RenderableSeries[0].DataSeries.Clear();
                        break;

                    case ServiceTestId.SubCarrierModulation:
                        SubCarrierModulationTestData.ResultState = RUNNING;
                        SubCarrierModulationTestData.ResultColor = _brushTestDefault;
                        break;

                    case ServiceTestId.SubCarrierCalibration:
                        SubCarrierCalibrationTestData.ResultState = RUNNING;
                        SubCarrierCalibrationTestData.ResultColor = _brushTestDefault;
                        break;

                    case ServiceTestId.SubCarrierCalibrationUn:
                        SubCarrierCalibrationUnTestData.ResultState = RUNNING;
                        SubCarrierCalibrationUnTestData.ResultColor = _brushTestDefault;
                        break;

                    case ServiceTestId.Distortion1KHz:
                        DistortionTestData.ResultState = RUNNING;
                        DistortionTestData.ResultColor = _brushTestDefault;
                        DistortionTestInit();
                        break;

                    case ServiceTestId.NotWeightedSN:
                        NotWeightedSNTestData.ResultState = RUNNING;
                        NotWeightedSNTestData.ResultColor = _brushTestDefault;
                        NotWeightedSNTestInit();
                        break;
                }
            }
        }

        private void TransmitterCalibrationTest_TestStopped(object sender, ServiceTestStoppedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() => { TestStopped(e.TestId, e.Result); });
        }

        /// <summary>
        /// Handles the processor's stop report. The id leaves the queue first; the result display
        /// and the record apply only when a test was running or being cancelled. A Cancelled result
        /// ends the whole run and closes the record, while any other result moves on to the next
        /// queued test.
        /// </summary>
        private void TestStopped(ServiceTestId testId, ServiceTestResult result)
        {
            lock (_locker)
            {
                if (testId != ServiceTestId.None)
                    _log.AddToLog(string.Format("Test {0} completed: {1}", testId, result));

                // Removing the id here is what moves the queue forward, since RunNextTest always
                // takes the head.
                if (_testToRun.Contains(testId))
                    _testToRun.Remove(testId);

                switch (ControlLogicState)
                {
                    case ControlLogicState.TestRunning:
                    case ControlLogicState.TestCancelled:
                        // Set to Ready before the result is handled; RunNextTest in finally sets
                        // TestRunning again if more tests are queued.
                        ControlLogicState = ControlLogicState.Ready;

                        try
                        {
                            switch (testId)
                            {
                                case ServiceTestId.FrequencyResponse:
                                    switch (result)
                                    {
                                        case ServiceTestResult.Success:
                                            FreqRespTestData.ResultState = SUCCESS;
                                            // Frequency response results show the audio check
                                            // level next to the verdict, e.g. 'Pass [-0.35 dB]'.
                                            FreqRespTestData.ResultState += string.Format(" [{0:F2} dB]", FreqRespTestData.TestAudioValue);
                                            FreqRespTestData.ResultColor = _brushTestPass;
                                            AddExecutionTestResult(FreqRespTestData, TestExecution.Pass);
                                            break;
                                        case ServiceTestResult.Failed:
                                            FreqRespTestData.ResultState = FAILED;
                                            FreqRespTestData.ResultState += string.Format(" [{0:F2} dB]", FreqRespTestData.TestAudioValue);
                                            FreqRespTestData.ResultColor = _brushTestFailed;
                                            AddExecutionTestResult(FreqRespTestData, TestExecution.Fail);
                                            break;
                                        case ServiceTestResult.Cancelled:
                                            FreqRespTestData.ResultState = string.Empty;
                                            FreqRespTestData.ResultColor = _brushTestDefault;
                                            break;
                                    }
                                    break;

                                case ServiceTestId.Distortion1KHz:
                                    switch (result)
                                    {
                                        // Distortion and S/N keep the ResultState text that their
                                        // RMS handlers wrote; only the colour and the record are
                                        // set here.
                                        case ServiceTestResult.Success:
                                            DistortionTestData.ResultColor = _brushTestPass;
                                            AddExecutionTestResult(DistortionTestData, TestExecution.Pass);
                                            break;
                                        case ServiceTestResult.Failed:
                                            DistortionTestData.ResultColor = _brushTestFailed;
                                            AddExecutionTestResult(DistortionTestData, TestExecution.Fail);
                                            break;
                                        case ServiceTestResult.Cancelled:
                                            DistortionTestData.ResultState = string.Empty;
                                            DistortionTestData.ResultColor = _brushTestDefault;
                                            break;
                                    }
                                    break;

                                case ServiceTestId.NotWeightedSN:
                                    switch (result)
                                    {
                                        case ServiceTestResult.Success:
                                            NotWeightedSNTestData.ResultColor = _brushTestPass;
                                            AddExecutionTestResult(NotWeightedSNTestData, TestExecution.Pass);
                                            break;
                                        case ServiceTestResult.Failed:
                                            NotWeightedSNTestData.ResultColor = _brushTestFailed;
                                            AddExecutionTestResult(NotWeightedSNTestData, TestExecution.Fail);
                                            break;
                                        case ServiceTestResult.Cancelled:
                                            NotWeightedSNTestData.ResultState = string.Empty;
                                            NotWeightedSNTestData.ResultColor = _brushTestDefault;
                                            break;
                                    }
                                    break;

                                case ServiceTestId.SubCarrierModulation:
                                    switch (result)
                                    {
                                        case ServiceTestResult.Success:
                                            AddExecutionTestResult(SubCarrierModulationTestData, TestExecution.Pass);
                                            break;
                                        case ServiceTestResult.Failed:
                                            AddExecutionTestResult(SubCarrierModulationTestData, TestExecution.Fail);
                                            break;
                                        case ServiceTestResult.Cancelled:
                                            SubCarrierModulationTestDone(true);
                                            SubCarrierModulationTestData.ResetResult();
                                            break;
                                    }
                                    break;

                                case ServiceTestId.SubCarrierCalibration:
                                    // A calibration whose state machine already marked SUCCESS or
                                    // FAILED has done its own close and record. Only an
                                    // interrupted one is closed here, with the restore commands,
                                    // and its display is then reset.
                                    if (result == ServiceTestResult.Cancelled && SubCarrierCalibrationTestData.ResultState != SUCCESS && SubCarrierCalibrationTestData.ResultState != FAILED)
                                    {
                                        CloseSubCarrierCalibrationTest(SubCarrierCalibrationTestData, ServiceTestResult.Cancelled, true);
                                        SubCarrierCalibrationTestData.ResetResult();
                                    }
                                    break;

                                case ServiceTestId.SubCarrierCalibrationUn:
                                    if (result == ServiceTestResult.Cancelled && SubCarrierCalibrationUnTestData.ResultState != SUCCESS && SubCarrierCalibrationUnTestData.ResultState != FAILED)
                                    {
                                        CloseSubCarrierCalibrationTest(SubCarrierCalibrationUnTestData, ServiceTestResult.Cancelled, true);
                                        SubCarrierCalibrationUnTestData.ResetResult();
                                    }
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteStringToLog(ex, "TestStopped");
                        }
                        finally
                        {
                            // Runs even if the result handling threw, so the run either ends or
                            // advances.
                            if (result == ServiceTestResult.Cancelled)
                            {
                                _runningTest = ServiceTestId.None;
                                if (ControlLogicState == ControlLogicState.TestRunning)
                                    ControlLogicState = ControlLogicState.Ready;
                                EnableTestsExecution(true);

                                CloseExecutionTest();
                            }
                            else
                                RunNextTest();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Results go to the last open record; with no record open, the result is dropped.
        /// </summary>
        private void AddExecutionTestResult(TransmitterCalibrationTest test, TestExecution result)
        {
            TestExecutionRecord runTest = ExecutedTests.LastOrDefault(x => x.IsRunning);
            if (runTest != null)
            {
                runTest.AddTestResult(test, result);
            }
        }

        /// <summary>
        /// Closes the open record and passes it, with the local device, to the history log. Returns
        /// whether a record was open.
        /// </summary>
        private bool CloseExecutionTest()
        {
            TestExecutionRecord runTest = ExecutedTests.LastOrDefault(x => x.IsRunning);
            if (runTest != null)
            {
                runTest.Close();
                _historyLog.AddRecord(runTest, Device);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Looks at the newest closed record, and reports true when there is no closed record.
        /// </summary>
        private bool AreLastTestsAllPassed()
        {
            TestExecutionRecord runTest = ExecutedTests.LastOrDefault(x => !x.IsRunning);

            return runTest == null ? true : runTest.AreAllPassed();
        }
        #endregion

        #region Frequency response tests

        /// <summary>
        /// Points that are not the audio check are added to the result values, keyed by frequency
        /// in Hz, and to the chart; the 16 kHz and 20 kHz entries feed the UN start condition. The
        /// audio check point only sets TestAudioValue, which is shown with the final result.
        /// Appending inside SuspendUpdates lets the chart take the X and Y values as one update.
        /// </summary>
        private void TransmitterCalibrationTest_TestFreqRespRunning(object sender, ServiceTestFreqRespRunningEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (!e.Data.IsAudioCheckMeasure)
                {
                    FreqRespTestData.Values.Add(e.Data.FrequencyHz, e.Data.Level);
                    using (Graph.RenderableSeries[0].DataSeries.SuspendUpdates())
                    {
                        _log.AddToLog(string.Format("Frequency response data: {0:F3} dB @ {1} Hz.", e.Data.Level, e.Data.FrequencyHz));
                        Graph.RenderableSeries[0].DataSeries.XValues.Add(e.Data.FrequencyHz);
                        Graph.RenderableSeries[0].DataSeries.YValues.Add(e.Data.Level);
                    }
                    Graph.UpdateLayout();
                }
                else
                {
                    FreqRespTestData.TestAudioValue = e.Data.Level;
                    _log.AddToLog(string.Format("Frequency response audio check value: {0:F2} dB.", FreqRespTestData.TestAudioValue));
                }
            });
        }

        #endregion

        #region sub carrier modulation tests

        /// <summary>
        /// Prepares one calibration run. It requests the DUT limits, the modulation data and the
        /// current tables, forces sub carrier transmission, saves RX2 service parameter 0 and sets
        /// it to 12, and picks the nominal target. The Init state then waits 1000 ms, ten ticks,
        /// for the replies before it copies the original table.
        /// </summary>
        private void InitSubCarrierCalibrationTest(SubCarrierCalibrationTestData data)
        {
            _dutProc.SendCmd_ReadRfCalibrationLimit();
            _dutProc.SendCmd_ReadModulationIndex();
            _dutProc.SendCmd_ReadModulationCalTable();
            _dutProc.SendCmd_ReadSubCarrierModulationPot();
            _dutProc.SendCmd_ReadNbWbCalibration();

            // Sub carrier mode Always1 is kept until CloseSubCarrierCalibrationTest puts it back
            // to Normal.
            _dutProc.SendCmd_WriteTxSubCarrierMode(SeldeVo.MtpMth.Data.BatteryTxMode.Always1);

            data.BackupSubCarrierBw = (float)((FloatParameter)_rx2.ServiceParameters[0]).Value;
            _proc.SendCmd_DataListWriteData(_rx2.ServiceParameters[0], SUB_CARRIER_BW_CAL_FREQ);

            data.ClearResultInfo();
            data.State = SubCarrierCalibrationTestState.Init;
            // The target is 1.9 kHz for a Japan model of one type, or for a narrow-band calibrated
            // DUT below HW revision 40; otherwise it is 2.6 kHz.
            if ((_dut.DeviceModel == WDevice.Device.MTH410 && _dutProc.IsJapanModel) || (_dutProc.DeviceData.ID.HWRev < 40 && _dutProc.DebugData.IsDeviceCalibratedNarrowBand))
                data.SubCarrierMaxNominalDeviation = NOMINAL_JP_NB_MAX_DEV_KHZ;
            else
                data.SubCarrierMaxNominalDeviation = NOMINAL_MAX_DEV_KHZ;
            _log.AddToLog($"Nominal maximum deviation selected for calibration: {data.SubCarrierMaxNominalDeviation:F2} KHz");
            data.ExecuteForVerification = false;
            data.Timeout = 1000;
        }

        /// <summary>
        /// Converts the linear RX2 reading from service parameter 1 to kHz by multiplying by 138
        /// and rounding to two decimals, e.g. 0.0188 gives 2.5944, kept as 2.59. The stability
        /// checks compare these rounded values.
        /// </summary>
        double GetRx2SubCarrierLevel()
        {
            float linear = (float)((FloatParameter)_rx2.ServiceParameters[1]).Value;
            double dev = Math.Round(linear * 138, 2);
            _log.AddToLog(string.Format("Sub Carrier Level = {0:F4}, {1:F2} KHz.", linear, dev));
            return dev;
        }

        #endregion

        #region New Sub carrier modulation tests

        private void TransmitterCalibrationTest_TestSubCarrierModulationRunning(object sender, ServiceTestSubCarrierModulationRunningEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() => { SubCarrierDataModulationTest_NewData(e.Data, e.Done); });
        }

        private void TransmitterCalibrationTest_TestRmsDetectorEvent(object sender, ServiceTestRmsDetectorEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() => { TestRmsDetectorEvent(e); });
        }

        /// <summary>
        /// Calibration is refused without a DUT and for one model; the refusal is logged on each
        /// call, including every EnableTestsExecution.
        /// </summary>
        private bool CanSubCarrierCalibrationBeRun()
        {
            if (_dut == null)
                return false;
            if (_dut.DeviceModel == WDevice.Device.MTH400)
            {
                _log.AddToLog(string.Format("MTH400 MTH400: Sub carrier calibration not allowed."));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Routes RMS detector reports to the distortion or the S/N handler by test id; other ids
        /// are ignored.
        /// </summary>
        private void TestRmsDetectorEvent(ServiceTestRmsDetectorEventArgs e)
        {
            switch (e.TestId)
            {
                case ServiceTestId.Distortion1KHz:
                    DistortionTestRun_RmsData(e.Level, e.Done);
                    break;

                case ServiceTestId.NotWeightedSN:
                    NotWeightedSNTestRun_RmsData(e.Level, e.Done);
                    break;
            }
        }

        /// <summary>
        /// Takes one step of the calibration state machine per 100 ms tick. At each of six
        /// frequencies it waits for tuning, lock and RSSI, then for a stable deviation reading. It
        /// then keeps the original table entry, accepts the adjusted potentiometer value, or
        /// adjusts again. After the last frequency it stores the new table, updates the HW revision
        /// if needed, and for the UN variant sets narrow calibration and the UN sales option.
        /// </summary>
        private void ExecSubCarrierCalibrationTest(SubCarrierCalibrationTestData testData)
        {
            switch (testData.State)
            {
                case SubCarrierCalibrationTestState.Init:
                    // Waits the 1000 ms set by InitSubCarrierCalibrationTest for the table reply,
                    // then keeps the DUT's current six-entry table as the original.
                    if (testData.Timeout > 0)
                    {
                        testData.Timeout -= PERIODIC_TIMER;
                        if (testData.Timeout == 0)
                        {
                            string txt = "DUT sub carrier modulation original table: ";
                            for (int i = 0; i < 6; i++)
                            {
                                testData.OrigCalTable[i] = _dutProc.DebugData.SubCarrierModulationCalibTable[i];
                                txt += $"{testData.OrigCalTable[i]:X2} ";
                            }
                            _log.AddToLog(txt);

                            testData.State = SubCarrierCalibrationTestState.SetDutFreq;
                            testData.FrequencyIndex = 0;
                            // The step divides the DUT calibration range into five intervals, e.g.
                            // 470 to 530 MHz gives 12 MHz. FrequencyIndex 0 to 5 addresses the six
                            // table entries.
                            testData.TuningFreqStepMHz = (_dutProc.DebugData.FreqCalibrationRange.FreqMaxMHz - _dutProc.DebugData.FreqCalibrationRange.FreqMinMHz) / 5;
                        }
                    }
                    break;

                case SubCarrierCalibrationTestState.SetDutFreq:
                    double freq = testData.GetNextFreqToTune(_dutProc.DebugData.FreqCalibrationRange.FreqMinMHz, _dutProc.Range.FreqMaxMHz);
                    // A frequency past the DUT's upper range ends the tuning phase.
                    if (freq <= _dutProc.Range.FreqMaxMHz)
                    {
                        UpdateModulationFreq(testData, freq);

                        _log.AddToLog(string.Format("Tuning DUT and MRK980 at freq[{0}]: {1} MHz.", testData.FrequencyIndex, freq));
                        _dutProc.SendCmd_WriteTunedFreqHiCurrentMHz(freq);
                        _rx2.SendCmd_WriteTuneFreqHz(DataConverter.FreqMHzToHz(freq));

                        testData.TunedFrequencyMHz = freq;
                        testData.TunedFrequency = DataConverter.FreqMHzToHz(freq);
                        // One second, ten ticks, before the first status check.
                        testData.Timeout = 1000;
                        testData.State = SubCarrierCalibrationTestState.MinimumWaitAfterFreqSet;
                    }
                    else if (testData.ExecuteForVerification)
                    {
                        SubCarrierModulationTestDone(true);
                    }
                    else
                    {
                        // Writes the whole new table once; StoreCalbrationData then compares the
                        // DUT's reported table against it for up to 1000 ms.
                        testData.State = SubCarrierCalibrationTestState.StoreCalbrationData;

                        string txt = "Storing new DUT sub carrier modulation table: ";
                        for (int i = 0; i < 6; i++)
                        {
                            txt += $"{testData.NewCalTable[i]:X2} ";
                        }
                        _log.AddToLog(txt);

                        _dutProc.SendCmd_WriteModulationCalTable(testData.NewCalTable);
                        testData.Timeout = 1000;
                    }
                    break;

                case SubCarrierCalibrationTestState.MinimumWaitAfterFreqSet:
                    // Status is requested on every tick. At zero, if RF is not active or the PLL
                    // is not locked, the wait restarts for 500 ms, with no limit on retries. If
                    // both flags are set, both devices must report the exact target frequency in
                    // Hz, or the test fails.
                    testData.Timeout -= PERIODIC_TIMER;
                    _dutProc.SendCmd_ReadStatus();
                    if (testData.Timeout == 0)
                    {
                        if (_dutProc.Status.IsRfActive && _dutProc.Status.IsPllLocked)
                        {
                            if (_dutProc.Transmitter.TunedFreq.FreqHz == testData.TunedFrequency && _rx2.TunedFreq.FreqHz == testData.TunedFrequency)
                            {
                                _dutProc.SendCmd_ReadSubCarrierModulationPot();
                                // Up to 20 s, 200 ticks, for the RSSI to reach 60.
                                testData.Timeout = 20000;
                                testData.State = SubCarrierCalibrationTestState.WaitForRssiLevel;
                            }
                            else
                            {
                                SubCarrierCalibrationTestFailed(testData, "Can't tune DUT and MRK980 on the same frequency.");
                            }
                        }
                        else
                            testData.Timeout = 500;
                    }
                    break;

                case SubCarrierCalibrationTestState.WaitForRssiLevel:
                    int rssi1 = _rx2.Status.Common.Rssi[0];
                    int rssi2 = _rx2.Status.Common.Rssi[1];
                    // One antenna reading at 60 or more is enough to start measuring.
                    if (rssi1 >= 60 || rssi2 >= 60)
                    {
                        if (testData.ExecuteForVerification)
                            _log.AddToLog($"RSSI level: {rssi1}, {rssi2}. Start sub carrier modulation verification.");
                        else
                            _log.AddToLog($"RSSI level: {rssi1}, {rssi2}. Start sub carrier modulation calibration.");
                        _proc.SendCmd_DataListReadData(_rx2.ServiceParameters[1]);
                        testData.Timeout = RMS_OBSERVE_MS;
                        testData.State = SubCarrierCalibrationTestState.WaitForStableSubCarrierDeviation;
                        testData.PotChange = 0;
                        testData.StabilityDevCounter = 0;
                        // The first stable reading at this frequency only decides whether
                        // calibration is needed, using the wider 0.05 kHz tolerance.
                        testData.VerifyIfCalibrationNeeded = true;
                        _dutProc.SendCmd_ReadSubCarrierModulationPot();
                    }
                    else
                    {
                        testData.Timeout -= PERIODIC_TIMER;
                        if (testData.Timeout == 0)
                        {
                            SubCarrierCalibrationTestFailed(testData, $"Minimum RSSI level not reached.", null);
                        }
                    }
                    break;

                case SubCarrierCalibrationTestState.WaitForStableSubCarrierDeviation:
                    _proc.SendCmd_DataListReadData(_rx2.ServiceParameters[1]);
                    testData.PrevMaxDev = testData.MaxDev;
                    testData.MaxDev = GetRx2SubCarrierLevel();
                    testData.ResultState = TestSubCarrierGetRunningInfo(testData, false);
                    // Readings during the first RMS_OBSERVE_MS (2000 ms, 20 ticks) are shown but
                    // not judged. After that, 10 consecutive readings must each lie within 0.02
                    // kHz of the previous one. Any larger jump restarts the count and takes the
                    // timeout on below zero; the test fails after RMS_OBSERVE_MS of such jumps.
                    if (testData.Timeout > 0)
                        testData.Timeout -= PERIODIC_TIMER;
                    else
                    {
                        if (Math.Abs(testData.PrevMaxDev - testData.MaxDev) <= DEV_STABILIZATION_TOLLERANCE)
                        {
                            if (++testData.StabilityDevCounter >= 10)
                            {
                                _log.AddToLog($"Measured maximum deviation stable: {testData.MaxDev:F2} KHz. DUT potentiometer = 0x{_dutProc.DebugData.SubCarrierModulationPotentiometer:X2}.");
                                testData.StabilityDevCounter = 0;

                                // Distance from the nominal target, e.g. a reading of 2.57 against
                                // 2.6 gives 0.03.
                                double dev = Math.Abs(testData.MaxDev - testData.SubCarrierMaxNominalDeviation);
                                if (testData.ExecuteForVerification)
                                {
                                    UpdateModulationDev(testData, testData.MaxDev);

                                    ++testData.FrequencyIndex;
                                    testData.State = SubCarrierCalibrationTestState.SetDutFreq;
                                }
                                else
                                {
                                    double tolerance = testData.VerifyIfCalibrationNeeded ? DEV_CAL_REQ_TOLERANCE : DEV_CAL_VER_TOLERANCE;
                                    _log.AddToLog($"Check tolerance: {tolerance:F2} KHz.");

                                    if (dev <= tolerance)
                                    {
                                        _log.AddToLog($"Maximum deviation reached target: {testData.MaxDev:F2} KHz. DUT potentiometer = 0x{_dutProc.DebugData.SubCarrierModulationPotentiometer:X2}.");
                                        UpdateModulationDev(testData, testData.MaxDev);

                                        testData.EvaluateMeasuredMax(testData.FrequencyIndex, testData.MaxDev, _dutProc.Transmitter.TunedFreq.FreqHz);
                                        // The accepted potentiometer value becomes the new table
                                        // entry; when no calibration was needed, the original
                                        // entry is put back instead.
                                        testData.NewCalTable[testData.FrequencyIndex] = _dutProc.DebugData.SubCarrierModulationPotentiometer;
                                        if (testData.VerifyIfCalibrationNeeded)
                                        {
                                            _log.AddToLog("Maximum deviation value is in tolerance. Calibration not required.");
                                            testData.NewCalTable[testData.FrequencyIndex] = testData.OrigCalTable[testData.FrequencyIndex];
                                        }
                                        else
                                        {
                                            _log.AddToLog("Maximum deviation value calibrated.");
                                        }

                                        ++testData.FrequencyIndex;

                                        testData.State = SubCarrierCalibrationTestState.SetDutFreq;
                                    }
                                    else
                                    {
                                        // Out of tolerance: adjust next, and from now on judge
                                        // this frequency with the tighter 0.03 kHz tolerance.
                                        testData.State = SubCarrierCalibrationTestState.AdjustSubCarrierDeviation;
                                        testData.VerifyIfCalibrationNeeded = false;
                                    }
                                }

                            }
                        }
                        else
                        {
                            testData.StabilityDevCounter = 0;

                            testData.Timeout -= PERIODIC_TIMER;
                            if (testData.Timeout == -RMS_OBSERVE_MS)
                            {
                                SubCarrierCalibrationTestFailed(testData, "Modulation deviation not stable.", null);
                            }
                        }
                    }
                    break;

                // Halving search on a potentiometer whose range is 0 to 255. The first move is
                // half the distance to the end of travel in the needed direction; later moves are
                // half the gap between the current and the previous setting. E.g. at 0x80 and too
                // high, the delta is 64 and the new value 64; if 64 is then reported too low, the
                // delta is |128-64|/2 = 32 and the new value 96.
                case SubCarrierCalibrationTestState.AdjustSubCarrierDeviation:
                    testData.PrevMaxDev = testData.MaxDev;
                    testData.MaxDev = GetRx2SubCarrierLevel();
                    int potValue = _dutProc.DebugData.SubCarrierModulationPotentiometer;
                    _log.AddToLog($"Maximum deviation = {testData.MaxDev:F2} KHz (potentiometer = 0x{potValue:X2}). Required adjustment.");

                    int potDelta;
                    if (testData.PotChange == 0)
                    {
                        if (testData.MaxDev > testData.SubCarrierMaxNominalDeviation)
                            potDelta = potValue / 2;
                        else
                            potDelta = (0xFF - potValue) / 2;
                    }
                    else
                    {
                        if (testData.MaxDev > testData.SubCarrierMaxNominalDeviation)
                            potDelta = Math.Abs((potValue - testData.LastPotValue) / 2);
                        else
                            potDelta = Math.Abs((testData.LastPotValue - potValue) / 2);
                    }

                    // A delta of 0 is raised to 1, so the setting still moves once the gap has
                    // shrunk to one step.
                    if (potDelta == 0)
                        potDelta = 1;


                    if (testData.MaxDev > testData.SubCarrierMaxNominalDeviation)
                        potValue -= potDelta;
                    else
                        potValue += potDelta;

                    // A move beyond either end of travel fails the test instead of being clamped.
                    if (potValue < 0 || potValue > 0xFF)
                    {
                        SubCarrierCalibrationTestFailed(testData, $"Modulation potentiometer ({potValue}) reached end of excursion.", null);
                    }
                    else
                    {
                        _log.AddToLog($"Maximum deviation correction. Potentiometer: last set = 0x{testData.LastPotValue:X2}; current = 0x{_dutProc.DebugData.SubCarrierModulationPotentiometer:X2}; delta = 0x{potDelta:X2}; new set = 0x{potValue:X2}.");

                        testData.PotChange = (sbyte)potDelta;
                        // Saved before the write, so the next adjustment can halve the gap between
                        // the old and the new setting.
                        testData.LastPotValue = _dutProc.DebugData.SubCarrierModulationPotentiometer;
                        _dutProc.SendCmd_WriteSubCarrierModulationPot((byte)potValue);
                        // Each adjustment goes back to the full observation window before
                        // stability is judged again.
                        testData.Timeout = RMS_OBSERVE_MS;
                        testData.State = SubCarrierCalibrationTestState.WaitForStableSubCarrierDeviation;
                    }
                    break;

                // Storing counts as done when all six entries reported by the DUT equal the new
                // table; otherwise it waits up to 1000 ms.
                case SubCarrierCalibrationTestState.StoreCalbrationData:
                    bool storeDone = true;
                    for (int i = 0; i < 6; i++)
                    {
                        if (testData.NewCalTable[i] != _dutProc.DebugData.SubCarrierModulationCalibTable[i])
                        {
                            storeDone = false;
                            break;
                        }
                    }

                    if (storeDone)
                    {
                        // A changed HW revision is written and then confirmed in ChangeHwRev
                        // before the UN steps or the completion.
                        testData.NewHwRev = CalcluateNewHwRev();
                        if (testData.NewHwRev != _dutProc.DeviceData.ID.HWRev)
                        {
                            _log.AddToLog($"Changing DUT HW revision from {_dutProc.DeviceData.ID.HWRev:D2} to {testData.NewHwRev:D2}.");
                            _dutProc.UpdateHwRevision(testData.NewHwRev);
                            testData.State = SubCarrierCalibrationTestState.ChangeHwRev;
                            testData.Timeout = 1000;
                        }
                        else
                        {
                            _log.AddToLog($"DUT HW revision {_dutProc.DeviceData.ID.HWRev:D2} not required.");
                            if (testData.ChangeToUnOpt)
                            {
                                testData.State = SubCarrierCalibrationTestState.ChangeCalibMode;
                            }
                            else
                            {
                                SubCarrierCalibrationTestDone(testData);
                            }
                        }
                    }
                    else
                    {
                        testData.Timeout -= PERIODIC_TIMER;
                        if (testData.Timeout == 0)
                        {
                            SubCarrierCalibrationTestFailed(testData, "Can't save new calibration data on DUT.", null);
                        }
                    }
                    break;
                case SubCarrierCalibrationTestState.ChangeHwRev:
                    // Waits up to 1000 ms for the DUT to report the new revision.
                    if (_dutProc.DeviceData.ID.HWRev == testData.NewHwRev)
                    {
                        if (testData.ChangeToUnOpt)
                        {
                            testData.State = SubCarrierCalibrationTestState.ChangeCalibMode;
                        }
                        else
                        {
                            SubCarrierCalibrationTestDone(testData);
                        }
                    }
                    else
                    {
                        testData.Timeout -= PERIODIC_TIMER;
                        if (testData.Timeout == 0)
                        {
                            SubCarrierCalibrationTestFailed(testData, "Can't change DUT HW revision.", null);
                        }
                    }
                    break;

                // Narrow calibration can be set only from HW revision 20 upward. Lower revisions
                // fail with the UN header after the table has already been stored.
                case SubCarrierCalibrationTestState.ChangeCalibMode:
                    testData.ResultState = "Set 'UN' option";
                    if (_dutProc.DeviceData.ID.HWRev >= 20)
                    {
                        if (_dutProc.DebugData.IsDeviceCalibratedNarrowBand)
                        {
                            _log.AddToLog($"Device already calibrated as narrow. Check for 'UN' option...");
                            testData.State = SubCarrierCalibrationTestState.ChangeOption;
                        }
                        else
                        {
                            _log.AddToLog($"Changing calibration option to narrow.");
                            _dutProc.SendCmd_WriteNbWbCalibration(true);
                            testData.State = SubCarrierCalibrationTestState.ChangeCalibModeVerify;
                            testData.Timeout = 1000;
                        }
                    }
                    else
                        SubCarrierCalibrationTestFailed(testData, $"Can't set UN option to device with HW revision {_dutProc.DeviceData.ID.HWRev}.", SET_UN_OPT_FAIL_HEADER);
                    break;

                // After 1000 ms the narrow flag must be reported as set.
                case SubCarrierCalibrationTestState.ChangeCalibModeVerify:
                    testData.Timeout -= PERIODIC_TIMER;
                    if (testData.Timeout == 0)
                    {
                        if (_dutProc.DebugData.IsDeviceCalibratedNarrowBand)
                        {
                            _log.AddToLog($"Device NARROW set. Check for 'UN' option...");
                            testData.State = SubCarrierCalibrationTestState.ChangeOption;
                        }
                        else
                            SubCarrierCalibrationTestFailed(testData, "Can't set NARROW calibration option.", SET_UN_OPT_FAIL_HEADER);
                    }
                    break;

                // found stays true only when no option contains UN, and when UN is already present
                // the test is done. Otherwise idx counts up from 1 past each non-blank option
                // until the first blank slot, e.g. the options 'AB', '', '' give idx 2. UN is
                // written there if idx is below the option count.
                case SubCarrierCalibrationTestState.ChangeOption:
                    {
                        IAdvanceProc p = _dutProc as IAdvanceProc;
                        bool found = true;
                        foreach (string opt in p.SalesOptions.Options)
                        {
                            if (opt.Contains("UN"))
                            {
                                found = false;
                                break;
                            }
                        }
                        if (found)
                        {
                            int idx = 1;
                            foreach (string opt in p.SalesOptions.Options)
                            {
                                if (string.IsNullOrEmpty(opt))
                                    break;
                                if (string.IsNullOrWhiteSpace(opt))
                                    break;
                                idx++;
                            }
                            if (idx < p.SalesOptions.Options.Count)
                            {
                                // ChangeOptionVerify checks 1000 ms later that some option now
                                // contains UN.
                                _dutProc.SendCmd_WriteSelesOption(idx, "UN ");
                                testData.State = SubCarrierCalibrationTestState.ChangeOptionVerify;
                                testData.Timeout = 1000;
                            }
                            else
                                SubCarrierCalibrationTestFailed(testData, "No option available to set 'UN' option.", SET_UN_OPT_FAIL_HEADER);
                        }
                        else
                            SubCarrierCalibrationTestDone(testData);
                    }
                    break;

                case SubCarrierCalibrationTestState.ChangeOptionVerify:
                    testData.Timeout -= PERIODIC_TIMER;
                    if (testData.Timeout == 0)
                    {
                        {
                            IAdvanceProc p = _dutProc as IAdvanceProc;
                            bool found = false;
                            foreach (string opt in p.SalesOptions.Options)
                            {
                                if (opt.Contains("UN"))
                                {
                                    found = true;
                                    break;
                                }
                            }
                            if (found)
                                SubCarrierCalibrationTestDone(testData);
                            else
                                SubCarrierCalibrationTestFailed(testData, "Can't set 'UN' option.", SET_UN_OPT_FAIL_HEADER);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Closes with Failed, sending the restore commands to the DUT, and records a Fail. It
        /// returns the state machine to Idle so ControlLogic stops stepping it, then shows the
        /// error under the given header; a null or empty header uses the generic calibration
        /// failure text.
        /// </summary>
        private void SubCarrierCalibrationTestFailed(SubCarrierCalibrationTestData data, string error, string header = "")
        {
            CloseSubCarrierCalibrationTest(data, ServiceTestResult.Failed, true);
            AddExecutionTestResult(data, TestExecution.Fail);

            data.State = SubCarrierCalibrationTestState.Idle;
            string msg;
            if (string.IsNullOrEmpty(header))
                msg = "Sub Carrier modulation calibration failed.";
            else
                msg = header;
            msg += "\n";
            msg += error;
            _log.AddToLog(msg);
            data.ResultColor = _brushTestFailed;
            MyMessageBox.Show(_owner, msg, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Closes with Success, marks the display, records a Pass, and for the UN variant requests
        /// all sales options again.
        /// </summary>
        private void SubCarrierCalibrationTestDone(SubCarrierCalibrationTestData data)
        {
            CloseSubCarrierCalibrationTest(data, ServiceTestResult.Success, true);
            data.State = SubCarrierCalibrationTestState.Idle;
            data.ResultState = SUCCESS;
            data.ResultColor = _brushTestPass;
            _log.AddToLog($"SubCarrierCalibrationTest OK.");
            AddExecutionTestResult(data, TestExecution.Pass);

            if (data.ChangeToUnOpt)
                (_dutProc as AdvProc).ReadAllSalesOptions();
        }

        /// <summary>
        /// Sends the stop to the local processor and records Pass or Fail; Cancelled records
        /// nothing. With sendAll, it returns the DUT to normal sub carrier and battery modes on its
        /// stored channel. RX2 is always retuned to the frequency captured at init, and service
        /// parameter 0 is restored from the backup taken in InitSubCarrierCalibrationTest.
        /// </summary>
        private void CloseSubCarrierCalibrationTest(SubCarrierCalibrationTestData data, ServiceTestResult result, bool sendAll)
        {
            _proc.SendCmd_WriteServiceStopTest(result);
            switch (result)
            {
                case ServiceTestResult.Success:
                    AddExecutionTestResult(data, TestExecution.Pass);
                    break;
                case ServiceTestResult.Failed:
                    AddExecutionTestResult(data, TestExecution.Fail);
                    break;
            }
            // Dut_Timeout passes false here, since the DUT has stopped answering.
            if (sendAll)
            {
                _dutProc.SendCmd_WriteTxSubCarrierMode(SeldeVo.MtpMth.Data.BatteryTxMode.Normal);
                _dutProc.Transmitter.SendCmd_WriteTuneCh(_dutProc.Transmitter.TunedChannel.Group, _dutProc.Transmitter.TunedChannel.Channel);
                _dutProc.SendCmd_ReadTunedFrequency();
                _dutProc.SendCmd_WriteBatteryMode(SeldeVo.MtpMth.Data.BatteryDataMode.Normal);
            }
            _rx2.SendCmd_WriteTuneFreqHz(_dutTunedFrequency);
            _proc.SendCmd_DataListWriteData(_rx2.ServiceParameters[0], data.BackupSubCarrierBw);
        }

        /// <summary>
        /// Works out the revision after calibration. Below 20 it adds 20 for narrow-band devices or
        /// 80 for wide-band ones; an even value from 40 to 78 becomes odd; any other value stays.
        /// E.g. 5 narrow gives 25, 5 wide gives 85, 42 gives 43, and 43 stays 43.
        /// </summary>
        byte CalcluateNewHwRev()
        {
            byte newHwRev = _dutProc.DeviceData.ID.HWRev;
            if (newHwRev < 20)
            {
                if (_dutProc.DebugData.IsDeviceCalibratedNarrowBand)
                    newHwRev += 20;
                else
                    newHwRev += 80;
            }
            else if ((newHwRev >= 40 && newHwRev < 80) && (newHwRev % 2) == 0)
                ++newHwRev;
            return newHwRev;
        }

        /// <summary>
        /// E.g. index 2 with 2.583 kHz at 495 MHz gives 'Step 3/6: 2.58K @ 495.0M'; the verify flag
        /// changes only the first word.
        /// </summary>
        private string TestSubCarrierGetRunningInfo(SubCarrierCalibrationTestData data, bool verify)
        {
            return string.Format("{0} {1}/{2}: {3:F2}K @ {4:F1}M", verify ? "Verify" : "Step", data.FrequencyIndex + 1, 6, data.MaxDev, data.TunedFrequencyMHz);
        }

        /// <summary>
        /// Writes the label of the current frequency index; an index outside 0 to 5 changes
        /// nothing.
        /// </summary>
        private void UpdateModulationFreq(SubCarrierCalibrationTestData data, double freq)
        {
            switch (data.FrequencyIndex)
            {
                case 0:
                    data.SubCarrierFreq1 = string.Format("{0:F1} M", freq);
                    break;
                case 1:
                    data.SubCarrierFreq2 = string.Format("{0:F1} M", freq);
                    break;
                case 2:
                    data.SubCarrierFreq3 = string.Format("{0:F1} M", freq);
                    break;
                case 3:
                    data.SubCarrierFreq4 = string.Format("{0:F1} M", freq);
                    break;
                case 4:
                    data.SubCarrierFreq5 = string.Format("{0:F1} M", freq);
                    break;
                case 5:
                    data.SubCarrierFreq6 = string.Format("{0:F1} M", freq);
                    break;
            }
        }

        /// <summary>
        /// Same index mapping as UpdateModulationFreq, applied to the measured deviation label.
        /// </summary>
        private void UpdateModulationDev(SubCarrierCalibrationTestData data, double value)
        {
            switch (data.FrequencyIndex)
            {
                case 0:
                    data.SubCarrierDev1 = string.Format("{0:F2} K", value);
                    break;
                case 1:
                    data.SubCarrierDev2 = string.Format("{0:F2} K", value);
                    break;
                case 2:
                    data.SubCarrierDev3 = string.Format("{0:F2} K", value);
                    break;
                case 3:
                    data.SubCarrierDev4 = string.Format("{0:F2} K", value);
                    break;
                case 4:
                    data.SubCarrierDev5 = string.Format("{0:F2} K", value);
                    break;
                case 5:
                    data.SubCarrierDev6 = string.Format("{0:F2} K", value);
                    break;
            }
        }

        /// <summary>
        /// OK needs the frequency response at 16 kHz between -2 and 0.5 dB, and at 20 kHz below
        /// -13.5 dB. E.g. -1.2 and -15 pass, while -1.2 and -12 give FreqRespNotValid. A missing
        /// point at either frequency gives FreqRespNotRun.
        /// </summary>
        private SubCarrireCalibrationAndUnOptionStartCondition CanSubCarrireCalibrationAndUnOptionSetStarted()
        {
            if (FreqRespTestData.Values.ContainsKey(16000) && FreqRespTestData.Values.ContainsKey(20000))
            {
                if (FreqRespTestData.Values[16000] >= -2 && FreqRespTestData.Values[16000] <= 0.5 && FreqRespTestData.Values[20000] < -13.5)
                    return SubCarrireCalibrationAndUnOptionStartCondition.OK;
                return SubCarrireCalibrationAndUnOptionStartCondition.FreqRespNotValid;
            }
            else
                return SubCarrireCalibrationAndUnOptionStartCondition.FreqRespNotRun;
        }

        #endregion

        #region New Sub carrier modulation tests

        /// <summary>
        /// Prepares the first, device-driven phase of the modulation test. The state is set to Idle
        /// so ControlLogic does nothing yet, the battery and sub carrier modes go to normal, RX2
        /// service parameter 0 is set to 6, and the result labels are cleared.
        /// </summary>
        private void InitDevicesForSubCarrierDataModulationTest()
        {
            SubCarrierModulationTestData.State = SubCarrierModulationTestState.Idle;
            _dutProc.SendCmd_WriteBatteryMode(SeldeVo.MtpMth.Data.BatteryDataMode.Normal);
            _dutProc.SendCmd_WriteTxSubCarrierMode(SeldeVo.MtpMth.Data.BatteryTxMode.Normal);
            _proc.SendCmd_DataListWriteData(_rx2.ServiceParameters[0], SUB_CARRIER_BW_VER_FREQ);
            SubCarrierModulationTestData.ClearResultInfo();
        }

        /// <summary>
        /// Receives the minimum and maximum deviation from the processor during the first phase.
        /// When the processor reports done, the ratios to the nominal values are computed and the
        /// DUT and RX2 are switched to the calibration settings. State Init then lets ControlLogic
        /// run the per-frequency phase.
        /// </summary>
        private void SubCarrierDataModulationTest_NewData(SeldeVo.MRK980.SubCarrierModulationTestData data, bool done)
        {
            SubCarrierModulationTestData.MinKHz = data.MinKHz;
            SubCarrierModulationTestData.MaxKHz = data.MaxKHz;
            SubCarrierModulationTestData.ResultState = $"{SubCarrierModulationTestData.MinKHz:F2} | {SubCarrierModulationTestData.MaxKHz:F2} KHz";

            _log.AddToLog($"Sub Carrier modulation values: minimum = {SubCarrierModulationTestData.MinKHz:F2} KHz, maximum = {SubCarrierModulationTestData.MaxKHz:F2} KHz.");
            if (done)
            {
                double nominalMaxDev;
                // Verification picks the lower target for any Japan model or for a DUT on narrow
                // bandwidth; the minimum target is half the maximum.
                if (_dutProc.IsJapanModel || _dutProc.AudioSettings.ModulationBandwidth == SeldeVo.MtpMth.Data.ModulationBandwidth.Narrow)
                    nominalMaxDev = NOMINAL_JP_NB_MAX_DEV_KHZ;
                else
                    nominalMaxDev = NOMINAL_MAX_DEV_KHZ;
                double nominalMinDev = nominalMaxDev / 2.0;
                SubCarrierModulationTestData.SubCarrierMaxNominalDeviation = nominalMaxDev;
                _log.AddToLog($"Nominal maximum deviation selected for verification: {SubCarrierModulationTestData.SubCarrierMaxNominalDeviation:F2} KHz");
                // Ratios in dB. E.g. a maximum of 2.4 kHz against 2.6 gives 20 x log10(0.923),
                // about -0.70 dB, and a minimum of 1.25 kHz against 1.3 gives about -0.34 dB.
                SubCarrierModulationTestData.MaxDevRatio = Math.Round(20 * Math.Log10(SubCarrierModulationTestData.MaxKHz / nominalMaxDev), 2);
                SubCarrierModulationTestData.MinDevRatio = Math.Round(20 * Math.Log10(SubCarrierModulationTestData.MinKHz / nominalMinDev), 2);
                _log.AddToLog($"Maximum deviation ratio to {nominalMaxDev} KHz = {SubCarrierModulationTestData.MaxDevRatio:F2} dB.");
                _log.AddToLog($"Minimum deviation ratio to {nominalMinDev} KHz = {SubCarrierModulationTestData.MinDevRatio:F2} dB.");

                _dutProc.SendCmd_ReadRfCalibrationLimit();

                _dutProc.SendCmd_WriteTxSubCarrierMode(SeldeVo.MtpMth.Data.BatteryTxMode.Always1);
                _proc.SendCmd_DataListWriteData(_rx2.ServiceParameters[0], SUB_CARRIER_BW_CAL_FREQ);

                // Ten ticks in Init before tuning starts at index 0.
                SubCarrierModulationTestData.State = SubCarrierModulationTestState.Init;
                SubCarrierModulationTestData.ExecuteForVerification = false;
                SubCarrierModulationTestData.Timeout = 1000;
            }
        }

        /// <summary>
        /// Per-frequency phase of the modulation test. It uses the same tuning, lock, RSSI and
        /// stability steps as the calibration machine, but each stable reading is only evaluated
        /// and shown, never adjusted or stored. Past the last frequency it finishes through
        /// SubCarrierModulationTestDone.
        /// </summary>
        private void ExecSubCarrierModulationTest(SubCarrierModulationTestData testData)
        {
            switch (testData.State)
            {
                case SubCarrierModulationTestState.Init:
                    if (testData.Timeout > 0)
                    {
                        testData.Timeout -= PERIODIC_TIMER;
                        if (testData.Timeout == 0)
                        {
                            testData.State = SubCarrierModulationTestState.SetDutFreq;
                            testData.FrequencyIndex = 0;
                            testData.TuningFreqStepMHz = (_dutProc.DebugData.FreqCalibrationRange.FreqMaxMHz - _dutProc.DebugData.FreqCalibrationRange.FreqMinMHz) / 5;
                        }
                    }
                    break;

                case SubCarrierModulationTestState.SetDutFreq:
                    double freq = testData.GetNextFreqToTune(_dutProc.DebugData.FreqCalibrationRange.FreqMinMHz, _dutProc.Range.FreqMaxMHz);
                    if (freq <= _dutProc.Range.FreqMaxMHz)
                    {
                        UpdateModulationFreq(testData, freq);

                        _log.AddToLog(string.Format("Tuning DUT and MRK980 at freq[{0}]: {1} MHz.", testData.FrequencyIndex, freq));
                        _dutProc.SendCmd_WriteTunedFreqHiCurrentMHz(freq);
                        _rx2.SendCmd_WriteTuneFreqHz(DataConverter.FreqMHzToHz(freq));

                        testData.TunedFrequencyMHz = freq;
                        testData.TunedFrequency = DataConverter.FreqMHzToHz(freq);
                        testData.Timeout = 1000;
                        testData.State = SubCarrierModulationTestState.MinimumWaitAfterFreqSet;
                    }
                    else
                    {
                        SubCarrierModulationTestDone(true);
                    }
                    break;

                case SubCarrierModulationTestState.MinimumWaitAfterFreqSet:
                    testData.Timeout -= PERIODIC_TIMER;
                    _dutProc.SendCmd_ReadStatus();
                    if (testData.Timeout == 0)
                    {
                        if (_dutProc.Status.IsRfActive && _dutProc.Status.IsPllLocked)
                        {
                            if (_dutProc.Transmitter.TunedFreq.FreqHz == testData.TunedFrequency && _rx2.TunedFreq.FreqHz == testData.TunedFrequency)
                            {
                                _dutProc.SendCmd_ReadSubCarrierModulationPot();
                                testData.Timeout = 20000;
                                testData.State = SubCarrierModulationTestState.WaitForRssiLevel;
                            }
                            else
                            {
                                SubCarrierModulationTestFailed(false, "Can't tune DUT and MRK980 on the same frequency.");
                            }
                        }
                        else
                            testData.Timeout = 500;
                    }
                    break;

                case SubCarrierModulationTestState.WaitForRssiLevel:
                    int rssi1 = _rx2.Status.Common.Rssi[0];
                    int rssi2 = _rx2.Status.Common.Rssi[1];
                    if (rssi1 >= 60 || rssi2 >= 60)
                    {
                        _log.AddToLog($"RSSI level: {rssi1}, {rssi2}. Start sub carrier modulation verification.");
                        _proc.SendCmd_DataListReadData(_rx2.ServiceParameters[1]);
                        testData.Timeout = RMS_OBSERVE_MS;
                        testData.State = SubCarrierModulationTestState.WaitForStableSubCarrierDeviation;
                        testData.StabilityDevCounter = 0;
                    }
                    else
                    {
                        testData.Timeout -= PERIODIC_TIMER;
                        if (testData.Timeout == 0)
                        {
                            // The only recoverable failure: the user may retry after checking the
                            // antennas.
                            SubCarrierModulationTestFailed(true, "Minimum RSSI level (60 dB) not reached.");
                        }
                    }
                    break;

                case SubCarrierModulationTestState.WaitForStableSubCarrierDeviation:
                    _proc.SendCmd_DataListReadData(_rx2.ServiceParameters[1]);
                    testData.PrevMaxDev = testData.MaxDev;
                    testData.MaxDev = GetRx2SubCarrierLevel();
                    testData.ResultState = TestSubCarrierGetRunningInfo(testData, true);
                    // The same stabilisation window as the calibration machine. Stable readings do
                    // not reset the timeout, so unstable readings after the window add up until
                    // the timeout reaches -2000.
                    if (testData.Timeout > 0)
                        testData.Timeout -= PERIODIC_TIMER;
                    else
                    {
                        if (Math.Abs(testData.PrevMaxDev - testData.MaxDev) <= DEV_STABILIZATION_TOLLERANCE)
                        {
                            if (++testData.StabilityDevCounter >= 10)
                            {
                                _log.AddToLog($"Measured maximum deviation stable: {testData.MaxDev:F2} KHz. DUT potentiometer = 0x{_dutProc.DebugData.SubCarrierModulationPotentiometer:X2}.");
                                testData.StabilityDevCounter = 0;

                                UpdateModulationDev(testData, testData.MaxDev);

                                // EvaluateMeasuredMax stores the ratio for this index, which the
                                // next log line prints.
                                testData.EvaluateMeasuredMax(testData.FrequencyIndex, testData.MaxDev, _dutProc.Transmitter.TunedFreq.FreqHz);
                                _log.AddToLog($"Measured maximum deviation ratio to {testData.SubCarrierMaxNominalDeviation:F2} KHz: {testData.MeasuredMaxDevRatio[testData.FrequencyIndex]:F2} dB.");

                                ++testData.FrequencyIndex;

                                testData.State = SubCarrierModulationTestState.SetDutFreq;
                            }
                        }
                        else
                        {
                            testData.StabilityDevCounter = 0;

                            testData.Timeout -= PERIODIC_TIMER;
                            if (testData.Timeout == -RMS_OBSERVE_MS)
                            {
                                SubCarrierModulationTestFailed(false, "Modulation deviation not stable.");
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Pass or fail comes from IsTestPassed on the collected data, and the result text shows
        /// the minimum and maximum ratios, e.g. 'Pass [-0.34 | -0.70 dB]'. The stop is sent with
        /// that result, the DUT is restored when sendAll is set, and RX2 goes back to its tuned
        /// frequency with parameter 0 at 6.
        /// </summary>
        private void SubCarrierModulationTestDone(bool sendAll)
        {
            SubCarrierModulationTestData.State = SubCarrierModulationTestState.Idle;

            ServiceTestResult testResult;
            string value = string.Format($"{SubCarrierModulationTestData.MinDevRatio:F2} | {SubCarrierModulationTestData.MaxDevRatio:F2} dB");
            if (SubCarrierModulationTestData.IsTestPassed())
            {
                SubCarrierModulationTestData.ResultState = "Pass [" + value + "]";
                SubCarrierModulationTestData.ResultColor = _brushTestPass;

                _log.AddToLog($"Test {SubCarrierModulationTestData.Name}: Success");

                testResult = ServiceTestResult.Success;
            }
            else
            {
                SubCarrierModulationTestData.ResultState = "Fail [" + value + "]";
                SubCarrierModulationTestData.ResultColor = _brushTestFailed;

                _log.AddToLog($"Test {SubCarrierModulationTestData.Name}: Failed");

                testResult = ServiceTestResult.Failed;
            }

            _proc.SendCmd_WriteServiceStopTest(testResult);
            if (sendAll)
            {
                _dutProc.SendCmd_WriteTxSubCarrierMode(SeldeVo.MtpMth.Data.BatteryTxMode.Normal);
                _dutProc.Transmitter.SendCmd_WriteTuneCh(_dutProc.Transmitter.TunedChannel.Group, _dutProc.Transmitter.TunedChannel.Channel);
                _dutProc.SendCmd_ReadTunedFrequency();
                _dutProc.SendCmd_WriteBatteryMode(SeldeVo.MtpMth.Data.BatteryDataMode.Normal);
            }
            _rx2.SendCmd_WriteTuneFreqHz(_dutTunedFrequency);
            _proc.SendCmd_DataListWriteData(_rx2.ServiceParameters[0], SUB_CARRIER_BW_VER_FREQ);
        }

        /// <summary>
        /// For a recoverable error, Yes adds 5000 ms, 50 ticks, to the RSSI wait and returns,
        /// leaving the test running. No, or any unrecoverable error, ends the test with restores.
        /// Only unrecoverable errors show the error dialog, since the question has already shown
        /// the text.
        /// </summary>
        private void SubCarrierModulationTestFailed(bool canBeRecovered, string error)
        {
            string msg;
            if (canBeRecovered)
            {
                msg = error;
                msg += "\n";
                msg += "Please check antennas and press YES to continue or press NO to stop test.";
                if (MyMessageBox.Show(_owner, msg, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                {
                    // Continues the WaitForRssiLevel countdown, which fails again at zero.
                    SubCarrierModulationTestData.Timeout = 5000;
                    return;
                }
            }
            SubCarrierModulationTestDone(true);
            msg = "Sub Carrier modulation verification failed.\n";
            msg += error;
            _log.AddToLog(msg);
            SubCarrierModulationTestData.ResultColor = _brushTestFailed;
            if (!canBeRecovered)
                MyMessageBox.Show(_owner, msg, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        #endregion

        #region Distortion

        /// <summary>
        /// Starts the first of four RMS phases. RX2 service parameter 2 is saved and set to 120,
        /// and the notch is switched off. After a 100 ms pause on the calling thread, RX1's
        /// internal generator starts with the arguments 24, 1000 and -14.2, and the RX2 RMS
        /// detector starts.
        /// </summary>
        private void DistortionTestInit()
        {
            _log.AddToLog("Initialization...");
            DistortionTestData.Reset();

            DistortionTestData.DcCutBackup = _rx2.ServiceParameters[2].GetDoubleValue();
            _proc.SendCmd_DataListWriteData(_rx2.ServiceParameters[2], 120);
            _proc.SendCmd_WriteServiceCommandDisableNotchFilter(Rx.RX2);
            Thread.Sleep(100);

            _proc.SendCmd_WriteServiceCommandStartInternalGenerator(Rx.RX1, 24, 1000, -14.2f);
            _proc.SendCmd_WriteServiceCommandStartRmsRivelator(Rx.RX2, RMS_TAU_MS, RMS_OBSERVE_MS, RMS_SEND_DATA_MS, 5);
            DistortionTestData.State = DistortionTestState.MeasureNominalDeviation;
        }

        /// <summary>
        /// Runs four phases: nominal level, maximum level (generator at -8.2), maximum with the
        /// notch on, and nominal with the notch on. Each ends when IsLevelStable(list, 3, 0.5) is
        /// true or the device reports done. Data that arrives while no test is running, including
        /// after a cancel, is ignored.
        /// </summary>
        private void DistortionTestRun_RmsData(double level, bool done)
        {
            if (ControlLogicState != ControlLogicState.TestRunning)
                return;

            DistortionTestData.ResultState = $"{level:F2} dB";

            switch (DistortionTestData.State)
            {
                case DistortionTestState.MeasureNominalDeviation:
                    DistortionTestData.NominalDeviation.Add(level);
                    if (DistortionTestData.IsLevelStable(DistortionTestData.NominalDeviation, 3, 0.5))
                    {
                        _proc.SendCmd_WriteServiceCommandStopRmsRivelator(Rx.RX2);
                        done = true;
                    }
                    if (done)
                    {
                        _log.AddToLog($"Nominal deviation value: {level:F2} dB");

                        DistortionTestData.CheckSetupLevel = level;
                        // The nominal level must be within 1.5 dB of -10, i.e. between -11.5 and
                        // -8.5; e.g. -9.2 continues and -12 fails the test.
                        if (Math.Abs(-10 - level) <= 1.5)
                        {
                            SendStopGenerator(Rx.RX1, 50);
                            _proc.SendCmd_WriteServiceCommandStartInternalGenerator(Rx.RX1, 24, 1000, -8.2f);
                            _proc.SendCmd_WriteServiceCommandStartRmsRivelator(Rx.RX2, RMS_TAU_MS, RMS_OBSERVE_MS, RMS_SEND_DATA_MS, 5);
                            DistortionTestData.State = DistortionTestState.MeasureMaximumDeviation;
                        }
                        else
                        {
                            CloseDistortionTest(ServiceTestResult.Failed);
                            DistortionTestData.ResultState = $"{FAILED} [{level:F2} dB]";
                        }
                    }
                    break;

                case DistortionTestState.MeasureMaximumDeviation:
                    DistortionTestData.MaximumDeviation.Add(level);
                    if (DistortionTestData.IsLevelStable(DistortionTestData.MaximumDeviation, 3, 0.5))
                    {
                        _proc.SendCmd_WriteServiceCommandStopRmsRivelator(Rx.RX2);
                        done = true;
                    }
                    if (done)
                    {
                        _log.AddToLog($"Maximum deviation value: {level:F2} dB");

                        _proc.SendCmd_WriteServiceCommandEnableNotchFilter(Rx.RX2, 1000);
                        _proc.SendCmd_WriteServiceCommandStartRmsRivelator(Rx.RX2, RMS_TAU_MS, RMS_OBSERVE_MS, RMS_SEND_DATA_MS, 5);
                        DistortionTestData.State = DistortionTestState.MeasureMaximumDeviationNotch;
                    }
                    break;

                case DistortionTestState.MeasureMaximumDeviationNotch:
                    DistortionTestData.MaximumNotchDeviation.Add(level);
                    if (DistortionTestData.IsLevelStable(DistortionTestData.MaximumNotchDeviation, 3, 0.5))
                    {
                        _proc.SendCmd_WriteServiceCommandStopRmsRivelator(Rx.RX2);
                        done = true;
                    }
                    if (done)
                    {
                        _log.AddToLog($"Maximum deviation with notch value: {level:F2} dB");

                        SendStopGenerator(Rx.RX1, 50);
                        _proc.SendCmd_WriteServiceCommandStartInternalGenerator(Rx.RX1, 24, 1000, -14.2f);
                        _proc.SendCmd_WriteServiceCommandStartRmsRivelator(Rx.RX2, RMS_TAU_MS, RMS_OBSERVE_MS, RMS_SEND_DATA_MS, 5);
                        DistortionTestData.State = DistortionTestState.MeasureNominalDeviationNotch;
                    }
                    break;

                case DistortionTestState.MeasureNominalDeviationNotch:
                    DistortionTestData.NominalNotchDeviation.Add(level);
                    if (DistortionTestData.IsLevelStable(DistortionTestData.NominalNotchDeviation, 3, 0.5))
                    {
                        _proc.SendCmd_WriteServiceCommandStopRmsRivelator(Rx.RX2);
                        done = true;
                    }
                    if (done)
                    {
                        _log.AddToLog($"Nominal deviation with notch value: {level:F2} dB");

                        DistortionTestData.CalculateDistortions();
                        _log.AddToLog($"Nominal deviation distortion: {DistortionTestData.NominalDeviationDistortion:F2}%");
                        _log.AddToLog($"Maximum deviation distortion: {DistortionTestData.MaximumDeviationDistortion:F2}%");

                        DistortionTestData.ResultState = $"Nom. dev: {DistortionTestData.NominalDeviationDistortion:F2}% | Max dev: {DistortionTestData.MaximumDeviationDistortion:F2}%";

                        // Passes with nominal distortion under 0.5 % and maximum distortion under
                        // 1 %.
                        if (DistortionTestData.NominalDeviationDistortion < 0.5 && DistortionTestData.MaximumDeviationDistortion < 1)
                            CloseDistortionTest(ServiceTestResult.Success);
                        else
                            CloseDistortionTest(ServiceTestResult.Failed);
                    }
                    break;
            }
        }

        /// <summary>
        /// Stops the generator, restores parameter 2 from the backup, switches the notch off, sends
        /// the stop with the result and returns to Idle. TestStopped sets the colour and the record
        /// for this test id.
        /// </summary>
        private void CloseDistortionTest(ServiceTestResult result)
        {
            SendStopGenerator(Rx.RX1, 50);
            _proc.SendCmd_DataListWriteData(_rx2.ServiceParameters[2], DistortionTestData.DcCutBackup);
            _proc.SendCmd_WriteServiceCommandDisableNotchFilter(Rx.RX2);
            _proc.SendCmd_WriteServiceStopTest(result);
            DistortionTestData.State = DistortionTestState.Idle;
        }

        #endregion

        #region Not Weighted S/N

        /// <summary>
        /// Same setup as the distortion test, except that the detector's last argument is 1 and
        /// there is no pause. The CheckSetup state ends only on the device's done flag, not on
        /// stability.
        /// </summary>
        private void NotWeightedSNTestInit()
        {
            _log.AddToLog("Initialization...");
            NotWeightedSNTestData.Reset();

            NotWeightedSNTestData.DcCutBackup = _rx2.ServiceParameters[2].GetDoubleValue();
            _proc.SendCmd_DataListWriteData(_rx2.ServiceParameters[2], 120);
            _proc.SendCmd_WriteServiceCommandDisableNotchFilter(Rx.RX2);

            _proc.SendCmd_WriteServiceCommandStartInternalGenerator(Rx.RX1, 24, 1000, -14.2f);
            _proc.SendCmd_WriteServiceCommandStartRmsRivelator(Rx.RX2, RMS_TAU_MS, RMS_OBSERVE_MS, RMS_SEND_DATA_MS, 1);
            NotWeightedSNTestData.State = NotWeightedSNTestState.CheckSetup;
        }

        /// <summary>
        /// Ignores data unless a test is running. Each phase writes its live level to ResultState,
        /// so the display shows which quantity is being measured.
        /// </summary>
        private void NotWeightedSNTestRun_RmsData(double level, bool done)
        {
            if (ControlLogicState != ControlLogicState.TestRunning)
                return;

            switch (NotWeightedSNTestData.State)
            {
                case NotWeightedSNTestState.CheckSetup:
                    NotWeightedSNTestData.ResultState = $"{level:F2} dB";
                    if (done)
                    {
                        NotWeightedSNTestData.CheckSetupLevel = level;
                        if (Math.Abs(-10 - level) <= 1.5)
                        {
                            SendStopGenerator(Rx.RX1, 50);
                            _proc.SendCmd_WriteServiceCommandStartInternalGenerator(Rx.RX1, 24, 1000, -8.2f);
                            _proc.SendCmd_WriteServiceCommandStartRmsRivelator(Rx.RX2, RMS_TAU_MS, RMS_OBSERVE_MS, RMS_SEND_DATA_MS, 5);
                            NotWeightedSNTestData.State = NotWeightedSNTestState.MeasureSignal;
                        }
                        else
                        {
                            CloseNotWeightedSNTest(ServiceTestResult.Failed);
                            NotWeightedSNTestData.ResultState = $"{FAILED} [{level:F2} dB]";
                        }
                    }
                    break;

                // Once the signal is stable, the generator stops and processor service parameter 3
                // is set to 0 for the noise measurement; CloseNotWeightedSNTest sets it back to 1.
                case NotWeightedSNTestState.MeasureSignal:
                    NotWeightedSNTestData.ResultState = $"Signal: {level:F2} dB";
                    NotWeightedSNTestData.SignalLevel.Add(level);
                    if (NotWeightedSNTestData.IsLevelStable(NotWeightedSNTestData.SignalLevel, 3, 0.5))
                    {
                        _proc.SendCmd_WriteServiceCommandStopRmsRivelator(Rx.RX2);
                        done = true;
                    }
                    if (done)
                    {
                        _log.AddToLog($"Signal level: {level:F2} dB");

                        SendStopGenerator(Rx.RX1, 50);
                        _proc.SendCmd_DataListWriteData(_proc.ServiceParameters[3], 0);
                        _proc.SendCmd_WriteServiceCommandStartRmsRivelator(Rx.RX2, RMS_TAU_MS, RMS_OBSERVE_MS, RMS_SEND_DATA_MS, 5);
                        NotWeightedSNTestData.State = NotWeightedSNTestState.MeasureNoise;
                    }
                    break;

                case NotWeightedSNTestState.MeasureNoise:
                    NotWeightedSNTestData.ResultState = $"Noise: {level:F2} dB";
                    NotWeightedSNTestData.NoiseLevel.Add(level);
                    if (NotWeightedSNTestData.IsLevelStable(NotWeightedSNTestData.NoiseLevel, 3, 0.5))
                    {
                        _proc.SendCmd_WriteServiceCommandStopRmsRivelator(Rx.RX2);
                        done = true;
                    }
                    if (done)
                    {
                        _log.AddToLog($"Noise level: {level:F2} dB");

                        NotWeightedSNTestData.CalculateSN();
                        NotWeightedSNTestData.ResultState = $"S/N: {NotWeightedSNTestData.SNLevel:F2} dB";

                        // S/N above 100 dB passes.
                        CloseNotWeightedSNTest(NotWeightedSNTestData.SNLevel > 100 ? ServiceTestResult.Success : ServiceTestResult.Failed);
                    }
                    break;
            }
        }

        /// <summary>
        /// The generator runs only during CheckSetup and MeasureSignal, so only those states stop
        /// it here. Parameter 2 and processor parameter 3 are restored in every state.
        /// </summary>
        private void CloseNotWeightedSNTest(ServiceTestResult result)
        {
            switch (NotWeightedSNTestData.State)
            {
                case NotWeightedSNTestState.CheckSetup:
                case NotWeightedSNTestState.MeasureSignal:
                    SendStopGenerator(Rx.RX1, 50);
                    break;
            }
            _proc.SendCmd_DataListWriteData(_rx2.ServiceParameters[2], NotWeightedSNTestData.DcCutBackup);
            _proc.SendCmd_DataListWriteData(_proc.ServiceParameters[3], 1);
            _proc.SendCmd_WriteServiceStopTest(result);
            NotWeightedSNTestData.State = NotWeightedSNTestState.Idle;
        }

        /// <summary>
        /// Blocks the calling thread for waitTimeout ms after the stop command; in this class's
        /// call paths, that thread is the dispatcher thread.
        /// </summary>
        private void SendStopGenerator(Rx rx, int waitTimeout)
        {
            _proc.SendCmd_WriteServiceCommandStopInternalGenerator(rx);
            Thread.Sleep(waitTimeout);
        }

        #endregion
    }
}
