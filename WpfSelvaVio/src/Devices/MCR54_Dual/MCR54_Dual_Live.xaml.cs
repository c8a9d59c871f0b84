/*
 * Shows one MCR54_Dual receiver channel as a live tile: title, frequency, group and channel, noise
 * reduction, squelch, bandwidth, mute state, battery, LEDs and three bar meters. AttachEvents
 * subscribes to every parameter of the main processor and the receiver, and Parameter_ValueChanged
 * sends each change by ID to one Update method. StatusRefresh is polled separately and pushes
 * RSSI, deviation, channel quality and battery into the bars through their ProviderBar proxies.
 * Device callbacks and the peak timer arrive off the UI thread, so each handler first re-enters
 * itself through the Dispatcher. A small Backup cache and the peak LED timer are the only state
 * kept between refreshes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using static Norberio.Protocol.Msg;
using SeldeVo;
using Wpf_SelvaVio.Plugin;
using System.ComponentModel;
using SeldeVo.DataList;
using SeldeVo.MCR54_Dual;

namespace Wpf_SelvaVio.Devices.MCR54_Dual
{
  public partial class MCR54_Dual_Live : LiveMonitorCtrl
  {
    /// <summary>
    /// Top of the channel-quality bar scale; StatusRefresh also clamps raw readings to it, so a
    /// reading of 63 is drawn as 50.
    /// </summary>
    const int CH_QUALITY_MAX_LEVEL = 50;
    private SeldeVo.MCR54_Dual.Proc _proc;
    private SeldeVo.MCR54_Dual.Receiver _receiver;
    /// <summary>
    /// Never assigned here, so it keeps the double default of 0 and the AF bar minimum and both
    /// squelch markers start at 0.
    /// </summary>
    private double minbar;
    /// <summary>
    /// Each proxy holds the values a bar reads when it refreshes; StatusRefresh writes to the proxy
    /// and never to the bar.
    /// </summary>
    private ProviderBar _AfBarPropertyProxy;
    private ProviderBar _DevBarPropertyProxy;
    private ProviderBar _chQualityBarPropertyProxy;
    /// <summary>
    /// Keeps the deviation-peak LED red for one 200 ms interval after an over-range peak; see
    /// UpdateDevLedBar.
    /// </summary>
    private System.Timers.Timer _tmrDevPeakLed;

    public MCR54_Dual_Live(SeldeVo.MCR54_Dual.MCR54_Dual device, SeldeVo.MCR54_Dual.Receiver rx, object deviceInterface, int index)
      : base(device, deviceInterface, index)
    {
      this.InitializeComponent();

      // The processor carries DataChanged, the device-wide parameters and DataList.Enums; the
      // receiver carries the channel parameters and the live status.
      _proc = device.MainProcessor as SeldeVo.MCR54_Dual.Proc;
      _receiver = rx;

      // AF bar setup
      List<Brush> afRanges = new List<Brush>()
      {
        Brushes.Red,
        Brushes.Yellow,
        Brushes.Green,
      };
      barAf.BrushesList = afRanges;
      barAf.RenderRef = RenderLayer;
      barAf.Maximum = 70;         // dBuV
      barAf.Minimum = minbar;        // dBuV
      barAf.SquelchValue = minbar;   // dBuV
      barAf.ShowSquelchValue = true;
      barAf.PeakHeight = 100;
      barAf.IsMono = false;
      _AfBarPropertyProxy = new ProviderBar();
      barAf.PropertyProxy = _AfBarPropertyProxy;

      // Dev bar setup
      _DevBarPropertyProxy = new ProviderBar();
      barDev.PropertyProxy = _DevBarPropertyProxy;
      barDev.Maximum = 125;
      barDev.Minimum = 0;
      barDev.RCEnabled = true;
      barDev.ShowPeakValue = true;
      barDev.RmsDecade = 5;
      barDev.PeakDecade = 5;
      barDev.PeakSustain = 10;

      // Channel quality bar setup
      _chQualityBarPropertyProxy = new ProviderBar();
      barChQuality.PropertyProxy = _chQualityBarPropertyProxy;
      barChQuality.BrushesList = afRanges;
      barChQuality.RenderRef = RenderLayer;
      barChQuality.Maximum = CH_QUALITY_MAX_LEVEL;         // dBuV
      barChQuality.Minimum = 0;                            // dBuV
      barChQuality.SquelchValue = minbar;                  // dBuV
      barChQuality.ShowSquelchValue = true;
      // Gives a value of 51, one above the 50 scale maximum.
      barChQuality.PeakHeight = barChQuality.Maximum+1;
      barChQuality.IsMono = false;

      _batteryBar = battery;


      _backup = new Backup();

      // The timer is only configured here; UpdateDevLedBar starts it and its own Elapsed handler
      // stops it.
      _tmrDevPeakLed = new System.Timers.Timer();
      _tmrDevPeakLed.Interval = 200;
      _tmrDevPeakLed.Elapsed += new System.Timers.ElapsedEventHandler(OnTmrDevPeakLed_Elapsed);
    }

    /// <summary>
    /// Last values written to the UI. BatterYCharge starts at -1, so the first valid battery
    /// reading that is not -1 is always applied.
    /// </summary>
    class Backup
    {
      public int BatterYCharge;
      public int SquelchLevel;
      public bool OutOfBand;
      public Backup()
      {
        BatterYCharge = -1;
        SquelchLevel = 0;
        OutOfBand = false;
      }
    }
    private Backup _backup;

    /// <summary>
    /// Builds the on-screen receiver ID. For a composite child with a parent, each port holds four
    /// receivers: PortIndex 2 and Index 1 give 2 * 4 + 1 = 9. A composite child with no parent
    /// keeps -1.
    /// </summary>
    protected void InitializeId()
    {
      int id = -1;
      ICompositeChildDevice mrx = _device as ICompositeChildDevice;
      if (mrx != null)
      {
        if (mrx.ParentDevice != null)
        {
          id = mrx.PortIndex * 4 + Index;
        }
      }
      else
      {
        id = Index;
      }
      InitDeviceId(_lIDDev, "RX", id);
      
      // Must run before _Loaded and UpdateAudioMute, because both read _forceMute.
      InitializeAudioMute();
    }

    protected override void _Init()
    {
      InitializeId();
    }

    protected override void _Loaded()
    {
      // _forceMute is still null if _Init has not run, and then the mute button stays collapsed.
      if (_forceMute != null)
      {
        btnForceMute.Visibility = _forceMute.IsSupportedByTarget(_device.ProductVer) ? Visibility.Visible : Visibility.Collapsed;
      }
      else
      {
        btnForceMute.Visibility = Visibility.Collapsed;
      }
    }

    protected override void AttachEvents()
    {
      base.AttachEvents();
      // Each subscription uses a new delegate instance. Removal in DetachEvents still works,
      // because delegates compare equal by target and method.
      _proc.DataChanged += new DataChangedEventHandler(OnMainProc_DataChanged);
      foreach (Parameter p in _proc.Parameters.Values)
      {
        p.PropertyChanged += new PropertyChangedEventHandler(Parameter_ValueChanged);
      }

      foreach (Parameter p in _receiver.Parameters.Values)
      {
        p.PropertyChanged += new PropertyChangedEventHandler(Parameter_ValueChanged);
      }
    }

    protected override void DetachEvents()
    {
      _proc.DataChanged -= new DataChangedEventHandler(OnMainProc_DataChanged);
      foreach (Parameter p in _proc.Parameters.Values)
      {
        p.PropertyChanged -= new PropertyChangedEventHandler(Parameter_ValueChanged);
      }

      foreach (Parameter p in _receiver.Parameters.Values)
      {
        p.PropertyChanged -= new PropertyChangedEventHandler(Parameter_ValueChanged);
      }
      // Base detach runs last, the reverse of AttachEvents, where the base attach runs first.
      base.DetachEvents();
    }

    private void UpdateName()
    {
      m_lTitle.Text = ((StringParameter)_receiver.Parameters[DataId.UserBasic.Channeled.RX_NAME]).Value;
    }

    private void UpdatePowerOn()
    {
      // UpdateFreq calls back here only when the receiver is unpowered and no scan is running.
      // This branch then writes "OFF" and does not recurse.
      if (!_receiver.IsPowered)
      {
        _lFreq.Content = "OFF";
      }
      else
      {
        UpdateFreq(_receiver.TunedFreq.FreqHz);
      }
    }

    private void UpdateChGr()
    {
      _lGrCh.Content = FormatGrCh((int)((IntParameter)_receiver.Parameters[DataId.UserBasic.Channeled.GROUP]).Value, (int)((IntParameter)_receiver.Parameters[DataId.UserBasic.Channeled.CHANNEL]).Value, _proc.SyncGroup);
    }

    private void UpdateFreq(int freqHz, bool show = true)
    {
      // During a scan the frequency is shown even while powered off, so StatusRefresh can display
      // the scan frequency.
      if (_receiver.IsPowered || _receiver.Status.Common.IsScanRunning)
      {
        // show is false during the dark phase of the out-of-band blink driven by
        // OnPeriodicActivities.
        _lFreq.Content = show ? FormatFreq(freqHz) : "";
      }
      else
      {
        UpdatePowerOn();
      }
    }

    private void UpdateSquelchLevel()
    {
      int value = _receiver.SquelchLevel;
      // A negative squelch level hides the AF squelch marker. Zero or more places the marker at
      // that level.
      if (value < 0)
      {
        barAf.SquelchValue = 0;   // dBuV
        barAf.ShowSquelchValue = false;
      }
      else
      {
        barAf.SquelchValue = value;   // dBuV
        barAf.ShowSquelchValue = true;
      }
    }

    private void UpdateNoiseSquelch()
    {
      int value = (int)((IntParameter)_receiver.Parameters[DataId.UserBasic.Channeled.NOISE_SQ]).Value;
      // A noise squelch of zero or less counts as off: the marker is hidden and the label reads
      // "NSQ: OFF". Otherwise the value of 12, for example, shows "NSQ: 12".
      if (value <= 0)
      {
        barChQuality.SquelchValue = 0;   // dBuV
        barChQuality.ShowSquelchValue = false;
        lblNoiseSq.Content = "NSQ: OFF";
      }
      else
      {
        barChQuality.SquelchValue = value;   // dBuV
        barChQuality.ShowSquelchValue = true;
        lblNoiseSq.Content = string.Format("NSQ: {0}", value);
      }
    }


    private void UpdateReceiverBandWidth()
    {
      IntParameter prm = (IntParameter)_receiver.Parameters[DataId.UserBasic.Channeled.RX_BAND];
      // The parameter's integer value is used as an index into the value names of its enum in the
      // processor's data list.
      lblRxBw.Content = _proc.DataList.Enums[prm.EnumId].Values[(int)prm.Value];
    }

    private IntParameter _forceMute = null;
    private void InitializeAudioMute()
    {
      _forceMute = (IntParameter)_receiver.Parameters[DataId.UserBasic.Channeled.FORCE_MUTE];
      // Shows the mute button only when the device's product version supports the FORCE_MUTE
      // parameter.
      btnForceMute.Visibility = _forceMute.IsSupportedByTarget(_device.ProductVer) ? Visibility.Visible : Visibility.Collapsed;
    }
    private void UpdateAudioMute()
    {
      // Only a visible mute button gets its icon updated; if it is collapsed, the mute state is
      // ignored here.
      if (btnForceMute.Visibility == Visibility.Visible)
      {
        if ((_forceMute != null) && (_forceMute.GetBoolValue()))
        {
          pathAudioMute.Data = (Geometry)Application.Current.Resources["AudioMuteGeometry"];
        }
        else
        {
          pathAudioMute.Data = (Geometry)Application.Current.Resources["AudioUnMuteGeometry"];
        }
      }
    }
    private void UpdateNr()
    {
      try
      {
        // The compander value is cast to NR and turned into display text. Any exception from the
        // lookup or the casts is logged and the label falls back to "Unknown".
        _lEnr.Content = WDevice.GetNrName((NR)(int)((IntParameter)_receiver.Parameters[DataId.UserBasic.Channeled.COMPANDER]).Value);
      }
      catch (Exception ex)
      {
        Log.WriteStringToLog(ex, "UpdateNr");
        _lEnr.Content = "Unknown";
      }
    }

    private void btnForceMute_Click(object sender, RoutedEventArgs e)
    {
      if (_forceMute != null)
      {
        bool newVal = !_forceMute.GetBoolValue();
        // The icon is not changed here. It follows when the FORCE_MUTE parameter raises
        // PropertyChanged and UpdateAudioMute runs.
        _proc.SendCmd_DataListWriteData(_forceMute, newVal ? 1 : 0);
      }
    }

    void OnMainProc_DataChanged(object sender, DataChangedEventArgs e)
    {
      if (!Dispatcher.CheckAccess())
      {
        // BeginInvoke queues the same call on the UI thread and lets the caller continue.
        Dispatcher.BeginInvoke(new Action(() => { OnMainProc_DataChanged(sender, e); }));
        return;
      }
    }

    protected override void OnChannelDataChanged(object sender, DataChangedEventArgs e)
    {
      if (!Dispatcher.CheckAccess())
      {
        Dispatcher.BeginInvoke(new Action(() => { OnChannelDataChanged(sender, e); }));
        return;
      }

      // Only the tuned-channel control command of group 2 is handled; it redraws the frequency.
      if (e.Group == 2 && e.Command == (int)Norberio.Protocol.NETv21Msg.Command.Control_TunedCh)
      {
        UpdateFreq(_receiver.TunedFreq.FreqHz);
      }
    }

    private void Parameter_ValueChanged(object sender, PropertyChangedEventArgs e)
    {
      if (!Dispatcher.CheckAccess())
      {
        // Invoke, unlike BeginInvoke elsewhere, blocks the raising thread until the UI has applied
        // the change.
        Dispatcher.Invoke(new Action(() => { Parameter_ValueChanged(sender, e); }));
        return;
      }

      Parameter prm = sender as Parameter;
      if (prm != null)
      {
        // IDs with no case are ignored. GROUP and CHANNEL share one update, because the label
        // formats both together with the sync group.
        switch (prm.ID)
        {
          case DataId.UserBasic.Channeled.RX_NAME:
            UpdateName();
            break;

          case DataId.UserBasic.Channeled.PWR_ON:
            UpdatePowerOn();
            break;

          case DataId.UserBasic.Channeled.GROUP:
          case DataId.UserBasic.Channeled.CHANNEL:
            UpdateChGr();
            break;

          case DataId.UserBasic.Channeled.TUNED_FREQ:
            UpdateFreq(_receiver.TunedFreq.FreqHz);
            break;

          case DataId.UserBasic.Channeled.COMPANDER:
            UpdateNr();
            break;

          case DataId.UserBasic.Channeled.SQ_INDEX:
            UpdateSquelchLevel();
            break;
          case DataId.UserBasic.Channeled.NOISE_SQ:
            UpdateNoiseSquelch();
            break;
          case DataId.UserBasic.Channeled.RX_BAND:
            UpdateReceiverBandWidth();
            break;
          case DataId.UserBasic.Channeled.FORCE_MUTE:
            UpdateAudioMute();
            break;
        }
      }
    }

    protected override void Initialize()
    {
      try
      {
        // With no channel bound nothing is drawn. Any failure in one update skips the ones after
        // it and goes to the exception handler.
        if (_ch != null)
        {
          UpdatePowerOn();
          UpdateName();
          UpdateChGr();
          UpdateFreq(_receiver.TunedFreq.FreqHz);
          UpdateSquelchLevel();
          UpdateNr();
          UpdateNoiseSquelch();
          UpdateReceiverBandWidth();
          UpdateAudioMute();
        }
      }
      catch (Exception ex)
      {
        Log.WriteStringToLog(ex, "Initialize");
        ExceptionHandler.Handle(ex, true);
      }
    }
    private void BtnAlarm_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (_deviceInterface != null)
        {
          ((ConnListCtrl)_deviceInterface).Alarm = false;
        }
      }
      catch (Exception ex)
      {
        Log.WriteStringToLog(ex, "BtnAlarm_Click");
        ExceptionHandler.Handle(ex, true);
      }
    }

    private void RootGrid_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
    {
      try
      {
        if (_deviceInterface != null)
        {
          ContextMenu cm = ((ConnListCtrl)_deviceInterface).GetContextMenu();
          // The menu belongs to the connection-list control but opens positioned over this tile.
          cm.PlacementTarget = this;
          cm.IsOpen = true;
        }
      }
      catch (Exception ex)
      {
        Log.WriteStringToLog(ex, "RootGrid_PreviewMouseRightButtonUp");
        ExceptionHandler.Handle(ex, true);
      }
    }

    public void SetViewStatus(ViewStatus Status, bool ovr = false)
    {
      LiveMonitorCtrl.SetAlarmStatus(_btnAlarm, Status, ovr);
    }

    protected override void ShowClickedRect()
    {
      if (!Dispatcher.CheckAccess())
      {
        Dispatcher.Invoke(new Action(() => { ShowClickedRect(); }));
        return;
      }
      try
      {
        _rectClicked.StrokeThickness = this._clicked ? 2 : 0;
        if (_deviceInterface != null)
        {
          if (_ch != null)
          {
            // The channel's zero-based RxIndex maps to a one-based property name: RxIndex 0 sets
            // "Ch1_Clicked". The null check skips the write when the interface has no such
            // property.
            int nidx = (int)((Receiver)_ch).RxIndex;
            PropertyDescriptor property = TypeDescriptor.GetProperties(_deviceInterface)[string.Format("Ch{0}_Clicked", nidx + 1)];
            if (property != null) property.SetValue(_deviceInterface, _clicked);
          }
        }
      }
      catch (Exception ex)
      {
        Log.WriteStringToLog(ex, "ShowClickedRect");
        ExceptionHandler.Handle(ex, true);
      }
    }

    /// <summary>
    /// Bars draw into the shared render layer, so each must be repointed when the layer changes.
    /// </summary>
    protected override void OnRenderLayerSet()
    {
      barAf.RenderRef = _renderLayer;
      barDev.RenderRef = _renderLayer;
      barChQuality.RenderRef = _renderLayer;
    }

    protected override void SetStepSize(bool updateChildren = true)
    {
      try
      {
        // Step units are derived from the default size: a width of 240 gives (int)(255 / 30) = 8,
        // then 8 / 4 = 2. StepSize 5 then yields 240 + 1 * 2 * 30 = 300. The height works the same
        // way with 24 and 48.
        int stw = (int)((_defaultWidth + 15) / 30) / 4;
        int sth = (int)((_defaultHeight + 24) / 48) / 4;
        double newWidth = _defaultWidth + (StepSize - 4) * stw * 30;	//default step size is 4...so.. StepSize -4
        double newHeight = _defaultHeight + (StepSize - 4) * sth * 48;
        // Only steps 5 and 6 have their own font sizes and backgrounds. Every other step, 4
        // included, uses the default set, while the computed size still scales with StepSize.
        switch (StepSize)
        {
          case 5:
            {
              m_lTitle.FontSize = 14;
              _lFreq.FontSize = 17;
              _lGrCh.FontSize = 9;
              _lEnr.FontSize = 9;
              lblNoiseSq.FontSize = 9;
              lblRxBw.FontSize = 9;
              lblName.FontSize = 9;
              _lIDDev.FontSize = 11;
              _btnAlarm.FontSize = 11;
              battery.FontSize = 9;
              bkgImg.Source = (ImageSource)this.Resources["bckStep1"];
              RecalcCanvas(newWidth, newHeight, true);
              break;
            }
          case 6:
            {
              m_lTitle.FontSize = 16;
              _lFreq.FontSize = 19;
              _lGrCh.FontSize = 11;
              _lEnr.FontSize = 11;
              lblNoiseSq.FontSize = 11;
              lblRxBw.FontSize = 11;
              lblName.FontSize = 11;
              _lIDDev.FontSize = 13;
              _btnAlarm.FontSize = 13;
              battery.FontSize = 10;
              bkgImg.Source = (ImageSource)this.Resources["bckStep2"];
              RecalcCanvas(newWidth, newHeight, true);
              break;
            }
          default:
            {
              m_lTitle.FontSize = 12;
              _lFreq.FontSize = 14;
              _lGrCh.FontSize = 7;
              _lEnr.FontSize = 7;
              lblNoiseSq.FontSize = 7;
              lblRxBw.FontSize = 7;
              lblName.FontSize = 7;
              _lIDDev.FontSize = 9;
              _btnAlarm.FontSize = 9;
              battery.FontSize = 8;
              bkgImg.Source = (ImageSource)this.Resources["bckDef"];                                            
              RecalcCanvas(newWidth, newHeight, true);
              break;
            }
        }
      }
      catch (Exception ex)
      {
        Log.WriteStringToLog(ex, "SetStepSize");
        ExceptionHandler.Handle(ex, true);
      }
    }

    protected override void InternalRefresh()
    {
      if (bkgContext != null)
      {				
        // Translates this tile's origin into the render layer's coordinates. The tile's own
        // rectangle there is cleared to transparent, and then the three bars draw into the shared
        // background context.
        Point p = TranslatePoint(new Point(0, 0), barAf.RenderRef);
        bkgContext.FillRectangle((int)p.X, (int)p.Y, (int)(p.X + this.ActualWidth), (int)(p.Y + this.ActualHeight), Colors.Transparent);
        barAf.Refresh(bkgContext);
        barDev.Refresh(bkgContext);
        barChQuality.Refresh(bkgContext);
      }
    }

    protected override void RecalcCanvas(double newWidth, double newHeight, bool updateChildren = true)
    {
      _RecalcCanvas(RootGrid, bkgImg, newWidth, newHeight);
    }
    public override void StatusRefresh()
    {
      // Hidden tiles and closed ports skip the whole refresh, so bars and LEDs keep their last
      // values.
      if (IsVisible == false) return;
      if (_device.IsPortOpened == false) return;

      SeldeVo.MCR54_Dual.MainStatus ps = _proc.Status;
      RxStatus rs = _receiver.Status;

      // Check PLL lock
      if (!rs.Common.PllLocked && _receiver.IsPowered)
      {		//red = PLL not locked
        _lFreq.Background = Brushes.Red;
        _lFreq.ToolTip = "PLL not locked!";
      }
      else
      {		//Sfondo trasparente
        _lFreq.Background = Brushes.Transparent;
        _lFreq.ToolTip = null;
      }

      if (_receiver.IsPowered)
      {
        _AfBarPropertyProxy.LeftBarValue = rs.Common.Rssi[0];
        _AfBarPropertyProxy.RightBarValue = rs.Common.Rssi[1];

        var muteColor = Colors.Black;
        // The main LED shows green when the main output is active. Otherwise it shows red if
        // forced mute is on, and black if not.
        if (rs.NoScan.MainOutActive)
        {
          ledMain.LedColor = Colors.Green;
        }
        else
        {
          if ((_forceMute != null) && _forceMute.GetBoolValue())
          {
            muteColor = Colors.Red;
          }
          ledMain.LedColor = muteColor;
        }
      }
      else
      {
        ledRxA.LedColor = Colors.Black;
        ledRxB.LedColor = Colors.Black;
        ledMain.LedColor = Colors.Black;
        _AfBarPropertyProxy.LeftBarValue = 0;
        _AfBarPropertyProxy.RightBarValue = 0;
      }

      // Deviation, battery, channel quality and out-of-band are updated only outside remote scan.
      // During a running scan the deviation bar and the left quality bar are zeroed, and the scan
      // frequency replaces the tuned one.
      if (rs.Common.RemoteScanMode == RemoteScanMode.None)
      {
        if (_receiver.IsPowered)
        {
          ledRxA.LedColor = rs.NoScan.RxA ? Colors.Blue : Colors.Black;
          ledRxB.LedColor = rs.NoScan.RxB ? Colors.Blue : Colors.Black;
        }
        if (rs.NoScan.BatteryValid)
        {
          // The battery value is written only when it differs from the cached one.
          if (_backup.BatterYCharge != rs.NoScan.TrasmitterBatteryPercentage)
          {
            battery.Value = rs.NoScan.TrasmitterBatteryPercentage;
            _backup.BatterYCharge = rs.NoScan.TrasmitterBatteryPercentage;
          }
          // Below 26 percent the gauge is redrawn on every refresh, even if the value is
          // unchanged.
          if (battery.Value < 26)
          {
            battery.InvalidateVisual();
          }
          battery.Visibility = System.Windows.Visibility.Visible;
          battery.Valid = true;
        }
        else
        {
          battery.Visibility = System.Windows.Visibility.Hidden;
          battery.Valid = false;
        }

        if (_receiver.IsPowered)
        {
          _DevBarPropertyProxy.LeftBarValue = rs.NoScan.AudioDevLevel;
          _DevBarPropertyProxy.LeftPeakBarValue = rs.NoScan.AudioDevPeak;
          // A peak of 125 or more, the deviation bar's maximum, lights the peak LED.
          UpdateDevLedBar(rs.NoScan.AudioDevPeak >= 125);
        }
        else
        {
          _DevBarPropertyProxy.LeftBarValue = 0;
          _DevBarPropertyProxy.LeftPeakBarValue = 0;
          UpdateDevLedBar(false);
        }


        if (_receiver.IsPowered)
        {
          int chQualityValue = rs.Common.ChQuality[0];
          if (chQualityValue > CH_QUALITY_MAX_LEVEL)
            chQualityValue = CH_QUALITY_MAX_LEVEL;
          _chQualityBarPropertyProxy.LeftBarValue = chQualityValue;

          chQualityValue = rs.Common.ChQuality[1];
          if (chQualityValue > CH_QUALITY_MAX_LEVEL)
            chQualityValue = CH_QUALITY_MAX_LEVEL;
          _chQualityBarPropertyProxy.RightBarValue = chQualityValue;
        }
        else
        {
          _chQualityBarPropertyProxy.LeftBarValue = 0;
          _chQualityBarPropertyProxy.RightBarValue = 0;
        }

        // Acts only on a change of the out-of-band flag. When the flag clears, the frequency is
        // redrawn so the blink cannot leave it blank.
        if (rs.NoScan.RxOutOfBand != _backup.OutOfBand)
        {
          _backup.OutOfBand = rs.NoScan.RxOutOfBand;
          if (rs.NoScan.RxOutOfBand == false)
            UpdateFreq(_receiver.TunedFreq.FreqHz);
        }
      }
      else if (rs.Common.IsScanRunning)
      {
        _DevBarPropertyProxy.LeftBarValue = 0;
        _DevBarPropertyProxy.LeftPeakBarValue = 0;
        _chQualityBarPropertyProxy.LeftBarValue = 0;
        UpdateFreq(_receiver.Status.Scan.Freq);
      }
    }
    private void UpdateDevLedBar(bool on)
    {
      // While the timer runs, further over-range peaks are ignored. The LED therefore turns black
      // 200 ms after the first peak of a burst, not the last.
      if (on && !_tmrDevPeakLed.Enabled)
      {
        barDevLed.LedColor = Colors.Red;
        _tmrDevPeakLed.Start();
      }
    }

    /// <summary>
    /// System.Timers.Timer raises Elapsed on a pool thread, hence the Dispatcher hop before
    /// touching the LED.
    /// </summary>
    private void OnTmrDevPeakLed_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
      if (!Dispatcher.CheckAccess())
      {
        Dispatcher.BeginInvoke(new Action(() => { OnTmrDevPeakLed_Elapsed(sender, e); }));
        return;
      }
      _tmrDevPeakLed.Stop();
      barDevLed.LedColor = Colors.Black;
    }
    protected override void OnPeriodicActivities()
    {
      // While out of band, each periodic tick shows or blanks the frequency by BlinkSlowOn, which
      // makes it blink.
      if (_receiver.Status.NoScan.RxOutOfBand == true)
      {
        UpdateFreq(_receiver.TunedFreq.FreqHz, BlinkSlowOn);
      }
    }
  }
}
