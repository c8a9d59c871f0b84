/*
 * Lets the user apply one set of RF, preset or receiver, audio and remote-control settings to a
 * list of transmitters at once. The constructor builds a BulkSettingsViewModel from the shared
 * remote-control user settings. On activation it binds each section's "change" checkbox to a
 * view-model flag, and that flag colors the checkbox and enables the section's inputs. Selections
 * and gain values are bound both ways. The caller must set Transmitters before the window loads:
 * Window_Loaded either hands them to the view model or locks the whole window. Click handlers keep
 * the remote monitor and remote control checkboxes consistent with each other.
 */
using MahApps.Metro.Controls.Dialogs;
using ReactiveUI;
using SeldeVo;
using SeldeVo.MTK952;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Wpf_SelvaVio.MTK.Settings.ViewModels;

namespace Wpf_SelvaVio.MTK.Settings
{
    /// <summary>
    /// Interaction logic for BulkSettings.xaml
    /// </summary>
    public partial class BulkSettings : ReactiveWindow<BulkSettingsViewModel>
    {
        /// <summary>
        /// Read once in Window_Loaded, so it must be assigned before the window is shown. If it is
        /// null or has no items, Apply and every settings group end up disabled.
        /// </summary>
        public List<RfTx> Transmitters { get; set; } = null;

        /// <summary>
        /// Set in Window_Loaded from the first transmitter's parent device. Because of the `as`
        /// cast, it stays null when that device's main processor is not an FSProc.
        /// </summary>
        private FSProc _proc = null;

        public BulkSettings()
        {
            InitializeComponent();
            // The view model gets the same remote-control settings object from the UserSettings
            // singleton that ChkEnableRemoteMonitor_Click reads later.
            ViewModel = new BulkSettingsViewModel(UserSettings.Instance.RemoteControl);

            // Every binding below is added to d. It is therefore removed when the window
            // deactivates and recreated on the next activation, so bindings never pile up.
            this.WhenActivated(d =>
            {
                //RF section
                this.Bind(ViewModel,
                     vm => vm.ChangeRf,
                     v => v.chkChangeRf.IsChecked)
                     .DisposeWith(d);

                // Each section follows one pattern. Its Change flag drives a two-way checkbox,
                // that checkbox's color through ChangeColorBrush, and IsEnabled on the section's
                // inputs. As a result, a section's inputs stay disabled until the user opts in to
                // changing it.
                this.OneWayBind(
                     ViewModel,
                     vm => vm.ChangeRf,
                     v => v.chkChangeRf.Foreground,
                     x => ChangeColorBrush(x))
                     .DisposeWith(d);

                this.OneWayBind(
                      ViewModel,
                      vm => vm.ChangeRf,
                      v => v.updeditTxPower.IsEnabled
                      )
                      .DisposeWith(d);

                this.OneWayBind(
                      ViewModel,
                      vm => vm.ChangeRf,
                      v => v.cmbPwr.IsEnabled
                      )
                      .DisposeWith(d);

                this.OneWayBind(
                      ViewModel,
                      vm => vm.ChangeRf,
                      v => v.chkExtAntAttMeasEn.IsEnabled
                      )
                      .DisposeWith(d);

                // The list of power choices flows one way from the view model. The selection is
                // bound two-way next, so a pick in cmbPwr updates SelecteRfPower.
                this.OneWayBind(
                    ViewModel,
                    vm => vm.RfPowerSources,
                    v => v.cmbPwr.ItemsSource
                    )
                    .DisposeWith(d);

                this.Bind(ViewModel,
                     vm => vm.SelecteRfPower,
                     v => v.cmbPwr.SelectedItem)
                     .DisposeWith(d);

                this.Bind(ViewModel,
                     vm => vm.ExternalAttenuation,
                     v => v.chkExtAntAttMeasEn.IsChecked)
                     .DisposeWith(d);

                //Preset section
                this.Bind(ViewModel,
                     vm => vm.ChangePreset,
                     v => v.chkChangePreset.IsChecked)
                     .DisposeWith(d);

                // IsPresetVisible switches this section between two pickers. When true, the
                // checkbox reads "Preset" and lblPreset and cmbPreset are shown. When false, it
                // reads "Receiver" and lblReceiver and cmbReceiver are shown instead, through the
                // inverted mappings further down.
                this.OneWayBind(
                     ViewModel,
                     vm => vm.IsPresetVisible,
                     v => v.chkChangePreset.Content,
                     x => x ? "Preset" : "Receiver")
                     .DisposeWith(d);

                this.OneWayBind(
                     ViewModel,
                     vm => vm.ChangePreset,
                     v => v.chkChangePreset.Foreground,
                     x => ChangeColorBrush(x))
                     .DisposeWith(d);

                // Collapsed rather than Hidden, so the picker that is not in use takes no layout
                // space.
                this.OneWayBind(
                      ViewModel,
                      vm => vm.IsPresetVisible,
                      v => v.lblPreset.Visibility,
                      x => x ? Visibility.Visible : Visibility.Collapsed)
                      .DisposeWith(d);

                this.OneWayBind(
                      ViewModel,
                      vm => vm.IsPresetVisible,
                      v => v.cmbPreset.Visibility,
                      x => x ? Visibility.Visible : Visibility.Collapsed)
                      .DisposeWith(d);

                // Both the preset and receiver pickers follow ChangePreset for IsEnabled,
                // whichever one is currently visible.
                this.OneWayBind(
                      ViewModel,
                      vm => vm.ChangePreset,
                      v => v.cmbPreset.IsEnabled
                      )
                      .DisposeWith(d);

                this.OneWayBind(
                    ViewModel,
                    vm => vm.PresetSources,
                    v => v.cmbPreset.ItemsSource
                    )
                    .DisposeWith(d);

                this.Bind(ViewModel,
                     vm => vm.SelectedPreset,
                     v => v.cmbPreset.SelectedItem)
                     .DisposeWith(d);

                // This is the inverse of the preset visibility mapping: true collapses the
                // receiver label, so exactly one of the two label and combo pairs is visible at a
                // time.
                this.OneWayBind(
                      ViewModel,
                      vm => vm.IsPresetVisible,
                      v => v.lblReceiver.Visibility,
                      x => x ? Visibility.Collapsed : Visibility.Visible)
                      .DisposeWith(d);

                this.OneWayBind(
                      ViewModel,
                      vm => vm.IsPresetVisible,
                      v => v.cmbReceiver.Visibility,
                      x => x ? Visibility.Collapsed : Visibility.Visible)
                      .DisposeWith(d);

                this.OneWayBind(
                      ViewModel,
                      vm => vm.ChangePreset,
                      v => v.cmbReceiver.IsEnabled
                      )
                      .DisposeWith(d);

                this.OneWayBind(
                    ViewModel,
                    vm => vm.ReceiverSources,
                    v => v.cmbReceiver.ItemsSource
                    )
                    .DisposeWith(d);

                this.Bind(ViewModel,
                      vm => vm.SelectedReceiver,
                      v => v.cmbReceiver.SelectedItem)
                      .DisposeWith(d);

                //Audio section
                this.Bind(ViewModel,
                     vm => vm.ChangeAudioMod,
                     v => v.chkChangeAudioMod.IsChecked)
                     .DisposeWith(d);

                this.OneWayBind(
                     ViewModel,
                     vm => vm.ChangeAudioMod,
                     v => v.chkChangeAudioMod.Foreground,
                     x => ChangeColorBrush(x))
                     .DisposeWith(d);

                this.OneWayBind(
                      ViewModel,
                      vm => vm.ChangeAudioMod,
                      v => v.cmbInput.IsEnabled
                      )
                      .DisposeWith(d);

                this.OneWayBind(
                      ViewModel,
                      vm => vm.ChangeAudioMod,
                      v => v.updMaxINLev.IsEnabled
                      )
                      .DisposeWith(d);

                this.OneWayBind(
                      ViewModel,
                      vm => vm.ChangeAudioMod,
                      v => v.updAnLeftLev.IsEnabled
                      )
                      .DisposeWith(d);

                // The right-channel gain spinners follow RightChannelsEnabeld, not ChangeAudioMod.
                // Their enabled state therefore depends on whatever the view model computes for
                // that flag, rather than on the audio checkbox directly.
                this.OneWayBind(
                      ViewModel,
                      vm => vm.RightChannelsEnabeld,
                      v => v.updAnRightLev.IsEnabled
                      )
                      .DisposeWith(d);

                this.OneWayBind(
                      ViewModel,
                      vm => vm.ChangeAudioMod,
                      v => v.updDigLeftLev.IsEnabled
                      )
                      .DisposeWith(d);

                this.OneWayBind(
                      ViewModel,
                      vm => vm.RightChannelsEnabeld,
                      v => v.updDigRightLev.IsEnabled
                      )
                      .DisposeWith(d);

                this.OneWayBind(
                      ViewModel,
                      vm => vm.ChangeAudioMod,
                      v => v.cmbModSource.IsEnabled
                      )
                      .DisposeWith(d);

                this.OneWayBind(
                      ViewModel,
                      vm => vm.ChangeAudioMod,
                      v => v.chkLRLinked.IsEnabled
                      )
                      .DisposeWith(d);

                this.OneWayBind(
                    ViewModel,
                    vm => vm.InputSources,
                    v => v.cmbInput.ItemsSource
                    )
                    .DisposeWith(d);

                this.Bind(ViewModel,
                     vm => vm.SelectedInput,
                     v => v.cmbInput.SelectedItem)
                     .DisposeWith(d);

                this.OneWayBind(
                    ViewModel,
                    vm => vm.ModulationSources,
                    v => v.cmbModSource.ItemsSource
                    )
                    .DisposeWith(d);

                this.Bind(ViewModel,
                      vm => vm.SelectedModSource,
                      v => v.cmbModSource.SelectedItem)
                      .DisposeWith(d);

                // Value, Minimum and Maximum of each gain object are bound two-way as separate
                // properties. The spinner's limits come from the view model's gain object, and
                // limit changes on the control flow back to it as well.
                this.Bind(ViewModel,
                      vm => vm.ModGain.Value,
                      v => v.updMaxINLev.Value)
                      .DisposeWith(d);

                this.Bind(ViewModel,
                      vm => vm.ModGain.Minimum,
                      v => v.updMaxINLev.Minimum)
                      .DisposeWith(d);

                this.Bind(ViewModel,
                      vm => vm.ModGain.Maximum,
                      v => v.updMaxINLev.Maximum)
                      .DisposeWith(d);

                // The same Value, Minimum and Maximum trio is repeated for the analog left, analog
                // right, digital left and digital right gains. Each control pulls its range from
                // its own gain object.
                this.Bind(ViewModel,
                      vm => vm.AnalogLeftGain.Value,
                      v => v.updAnLeftLev.Value)
                      .DisposeWith(d);

                this.Bind(ViewModel,
                      vm => vm.AnalogLeftGain.Minimum,
                      v => v.updAnLeftLev.Minimum)
                      .DisposeWith(d);

                this.Bind(ViewModel,
                      vm => vm.AnalogLeftGain.Maximum,
                      v => v.updAnLeftLev.Maximum)
                      .DisposeWith(d);

                this.Bind(ViewModel,
                      vm => vm.AnalogRightGain.Value,
                      v => v.updAnRightLev.Value)
                      .DisposeWith(d);

                this.Bind(ViewModel,
                      vm => vm.AnalogRightGain.Minimum,
                      v => v.updAnRightLev.Minimum)
                      .DisposeWith(d);

                this.Bind(ViewModel,
                      vm => vm.AnalogRightGain.Maximum,
                      v => v.updAnRightLev.Maximum)
                      .DisposeWith(d);

                this.Bind(ViewModel,
                      vm => vm.DigitalLeftGain.Value,
                      v => v.updDigLeftLev.Value)
                      .DisposeWith(d);

                this.Bind(ViewModel,
                      vm => vm.DigitalLeftGain.Minimum,
                      v => v.updDigLeftLev.Minimum)
                      .DisposeWith(d);

                this.Bind(ViewModel,
                      vm => vm.DigitalLeftGain.Maximum,
                      v => v.updDigLeftLev.Maximum)
                      .DisposeWith(d);

                this.Bind(ViewModel,
                      vm => vm.DigitalRightGain.Value,
                      v => v.updDigRightLev.Value)
                      .DisposeWith(d);

                this.Bind(ViewModel,
                      vm => vm.DigitalRightGain.Minimum,
                      v => v.updDigRightLev.Minimum)
                      .DisposeWith(d);

                this.Bind(ViewModel,
                      vm => vm.DigitalRightGain.Maximum,
                      v => v.updDigRightLev.Maximum)
                      .DisposeWith(d);

                this.Bind(ViewModel,
                      vm => vm.LeftRightLinked,
                      v => v.chkLRLinked.IsChecked)
                      .DisposeWith(d);

                //Remote section
                this.Bind(ViewModel,
                     vm => vm.ChangeRemote,
                     v => v.chkChangeRemoteCtrl.IsChecked)
                     .DisposeWith(d);

                this.OneWayBind(
                     ViewModel,
                     vm => vm.ChangeRemote,
                     v => v.chkChangeRemoteCtrl.Foreground,
                     x => ChangeColorBrush(x))
                     .DisposeWith(d);

                // The monitor and control checkboxes take IsEnabled from the view model's allowed
                // flags. ChkEnableRemoteMonitor_Click also sets chkEnableRemoteControl.IsEnabled
                // directly, and that value holds until RemoteControlAllowed next changes.
                this.OneWayBind(
                      ViewModel,
                      vm => vm.RemoteMonitorAllowed,
                      v => v.chkEnableRemoteMonitor.IsEnabled
                      )
                      .DisposeWith(d);

                this.OneWayBind(
                      ViewModel,
                      vm => vm.RemoteControlAllowed,
                      v => v.chkEnableRemoteControl.IsEnabled
                      )
                      .DisposeWith(d);

                // These two-way bindings mean the checkbox changes made in the click handlers
                // below also reach RemoteMonitoringEnabled and RemoteControlEnabled.
                this.Bind(ViewModel,
                      vm => vm.RemoteMonitoringEnabled,
                      v => v.chkEnableRemoteMonitor.IsChecked
                      )
                      .DisposeWith(d);

                this.Bind(ViewModel,
                 vm => vm.RemoteControlEnabled,
                 v => v.chkEnableRemoteControl.IsChecked
                 )
                 .DisposeWith(d);

                // BindCommand connects btnApply to ApplyCommand, so clicking the button runs the
                // command in the view model.
                this.BindCommand(ViewModel,
                        vm => vm.ApplyCommand,
                        v => v.btnApply)
                        .DisposeWith(d);
            });
        }

        /// <summary>
        /// Returns ForegroundParamBrush when a section is not being changed and
        /// ForegroundParamValueChanged when its Change flag is true. FindResource throws if a key
        /// is missing from the application resources, and the cast fails if the resource is not a
        /// SolidColorBrush.
        /// </summary>
        private SolidColorBrush ChangeColorBrush(bool change)
        {
            if (!change)
            {
                return (SolidColorBrush)System.Windows.Application.Current.FindResource("ForegroundParamBrush");
            }

            return (SolidColorBrush)System.Windows.Application.Current.FindResource("ForegroundParamValueChanged");
        }

        /// <summary>
        /// Runs on Loaded, after the constructor. For example, with three transmitters the view
        /// model receives all three, but _proc is derived from Transmitters[0] alone. The cast to
        /// WDevice throws if that transmitter's parent device is of another type.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Transmitters != null && Transmitters.Count > 0)
            {
                ViewModel.Transmitters = Transmitters;
                _proc = ((WDevice)Transmitters[0].ParentDevice).MainProcessor as FSProc;
                // Returning here leaves every group and the Apply button enabled. Only the path
                // below disables them.
                return;
            }

            // With no transmitters there is nothing to apply to. The Apply button and all four
            // group boxes are disabled, so nothing can be edited or submitted.
            btnApply.IsEnabled = false;
            grbRf.IsEnabled = false;
            grbPreset.IsEnabled = false;
            grbAudio.IsEnabled = false;
            grbRemCtrl.IsEnabled = false;
        }

        /// <summary>
        /// Checking monitor re-enables the control checkbox only when the user settings allow
        /// control. Unchecking monitor also clears control, so control is never left on without
        /// monitor. IsChecked.Value would throw if the checkbox were ever in its indeterminate
        /// (null) state.
        /// </summary>
        private void ChkEnableRemoteMonitor_Click(object sender, RoutedEventArgs e)
        {
            if (chkEnableRemoteMonitor.IsChecked.Value)
            {
                chkEnableRemoteControl.IsEnabled = UserSettings.Instance.RemoteControl.IsControlEnabled;

                return;
            }

            chkEnableRemoteControl.IsChecked = false;
        }

        /// <summary>
        /// This is the counterpart rule: checking control while monitor is off switches monitor on
        /// too. The handler also runs when control is unchecked, but it only ever turns monitor on,
        /// never off.
        /// </summary>
        private void ChkEnableRemoteControl_Click(object sender, RoutedEventArgs e)
        {
            if (!chkEnableRemoteMonitor.IsChecked.Value)
            {
                chkEnableRemoteMonitor.IsChecked = true;
            }
        }

        /// <summary>
        /// Passes "RemoteCtrl" to MainWindow.ShowUserSettings. The cast assumes the application's
        /// main window is a MainWindow and throws otherwise.
        /// </summary>
        private void BtnViewSettings_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).ShowUserSettings("RemoteCtrl");
        }

        /// <summary>
        /// Closes the window without running ApplyCommand. The activation bindings are disposed as
        /// the window goes away.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
