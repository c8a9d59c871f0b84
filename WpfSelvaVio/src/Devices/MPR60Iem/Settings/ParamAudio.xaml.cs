/*
 * Shows and edits the audio settings of an MPR60 IEM device in a WPF page, with a
 * ParamAudioViewModel as the state shared by every control. The constructor creates the view model
 * and declares ReactiveUI bindings inside WhenActivated, so they exist only while the page is
 * active and are disposed on deactivation. IntilizeControls hands the view model the device
 * processor object `_proc`, links it to the owner's ParamName header view model when there is one,
 * and sets up the numeric controls. After that, Apply, UpdateParameters and DetachEvents pass
 * straight to the view model's Apply, RevertChanges and Dispose.
 */
using MahApps.Metro;
using MahApps.Metro.Controls;
using MahApps.Metro.IconPacks;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using SeldeVo.MPR60Iem;
using SeldeVo.MPR60Iem.Data;
using Wpf_SelvaVio.Devices.MPR60Iem.Settings.ViewModels;

namespace Wpf_SelvaVio.Devices.MPR60Iem.Settings
{
    /// <summary>
    /// Interakční logika pro ParamAudio.xaml
    /// </summary>
    public partial class ParamAudio : MPR60IemDeviceSettings, IViewFor<ParamAudioViewModel>
    {
        public ParamAudio()
        {
            InitializeComponent();

            // Created here, not in IntilizeControls, so the bindings below and the later
            // IntilizeControls call both find a view model already set.
            ViewModel = new ParamAudioViewModel();

            // Every binding goes into the disposable `d`, so deactivation removes them all and the
            // next activation builds them again instead of stacking duplicates.
            this.WhenActivated(d =>
            {

                // The IEM group box's visibility follows IsIemEnabled through the
                // BoolToCollapsedVisibility helper.
                this.OneWayBind(ViewModel,
                 vm => vm.IsIemEnabled,
                 v => v.grbIem.Visibility,
                 x => BoolToCollapsedVisibility(x))
                    .DisposeWith(d);

                // Compander and ChannelModulation only flow from view model to text boxes, so the
                // user can't edit them here.
                this.OneWayBind(ViewModel,
                    vm => vm.Compander.Value,
                    v => v.txtCompander.Text)
                    .DisposeWith(d);

                this.OneWayBind(ViewModel,
                   vm => vm.ChannelModulation.Value,
                   v => v.txtChMod.Text)
                   .DisposeWith(d);

                //HpJack
                this.OneWayBind(ViewModel,
                   vm => vm.HpJack.Items,
                   v => v.cmbHpJack.ItemsSource)
                   .DisposeWith(d);

                // Declared after the ItemsSource binding, so the combo box already holds its item
                // list when the selected item is pushed in. Changes go both ways.
                this.Bind(ViewModel,
                    vm => vm.HpJack.SelectedItem,
                    v => v.cmbHpJack.SelectedItem)
                    .DisposeWith(d);

                // Each parameter's Description becomes the InfoText of its info control.
                this.OneWayBind(ViewModel,
                   vm => vm.HpJack.Description,
                   v => v.infoHpJack.InfoText)
                   .DisposeWith(d);

                //VolumeBoost
                this.OneWayBind(ViewModel,
                   vm => vm.VolumeBoost.Items,
                   v => v.cmbVolumeBoost.ItemsSource)
                   .DisposeWith(d);

                this.Bind(ViewModel,
                    vm => vm.VolumeBoost.SelectedItem,
                    v => v.cmbVolumeBoost.SelectedItem)
                    .DisposeWith(d);

                this.OneWayBind(ViewModel,
                   vm => vm.VolumeBoost.Description,
                   v => v.infoVolumeBoost.InfoText)
                   .DisposeWith(d);

                //OutMode
                this.OneWayBind(ViewModel,
                   vm => vm.OutMode.Items,
                   v => v.cmbOutMode.ItemsSource)
                   .DisposeWith(d);

                this.Bind(ViewModel,
                    vm => vm.OutMode.SelectedItem,
                    v => v.cmbOutMode.SelectedItem)
                    .DisposeWith(d);

                this.OneWayBind(ViewModel,
                   vm => vm.OutMode.Description,
                   v => v.infoOutMode.InfoText)
                   .DisposeWith(d);

                //Balance
                this.Bind(ViewModel,
                    vm => vm.Balance.Value,
                    v => v.updBalance.Value,
                    x => (double)x,
                    x => x.HasValue ? (sbyte)x.Value : ViewModel.Balance.Value)
                    .DisposeWith(d);

                // The two-way binding above casts the sbyte to double for the control. On the way
                // back it casts to sbyte, so 2.7 becomes 2, and a cleared box (null) keeps the
                // current view-model value. The suffix follows the sign: 5 shows as "5 R", -3 as
                // "-3 L", and 0 gets an empty format string.
                this.OneWayBind(ViewModel,
                    vm => vm.Balance.Value,
                    v => v.updBalance.StringFormat,
                    x => x > 0 ? "{0} R" : x < 0 ? "{0} L" : "")
                    .DisposeWith(d);

                // IsChangedBrush picks the text colour from IsChanged, so an edited value that
                // hasn't been applied yet stands out.
                this.OneWayBind(ViewModel,
                    vm => vm.Balance.IsChanged,
                    v => v.updBalance.Foreground,
                    x => IsChangedBrush(x))
                    .DisposeWith(d);

                this.OneWayBind(ViewModel,
                   vm => vm.Balance.Description,
                   v => v.infoBalance.InfoText)
                   .DisposeWith(d);


                // Balance can be edited only while OutMode is Stereo. Its value stays bound even
                // while the control is disabled.
                this.OneWayBind(ViewModel,
                   vm => vm.OutMode.Value,
                   v => v.updBalance.IsEnabled,
                   x => x == DL_OutMode.Stereo)
                   .DisposeWith(d);

                //HpFilter
                this.OneWayBind(ViewModel,
                   vm => vm.HpFilter.Items,
                   v => v.cmbHpFilter.ItemsSource)
                   .DisposeWith(d);

                this.Bind(ViewModel,
                    vm => vm.HpFilter.SelectedItem,
                    v => v.cmbHpFilter.SelectedItem)
                    .DisposeWith(d);

                this.OneWayBind(ViewModel,
                   vm => vm.HpFilter.Description,
                   v => v.infoHpFilter.InfoText)
                   .DisposeWith(d);

                //PwrLimit
                this.OneWayBind(ViewModel,
                   vm => vm.PwrLimit.Items,
                   v => v.cmbPwrLimit.ItemsSource)
                   .DisposeWith(d);

                this.Bind(ViewModel,
                    vm => vm.PwrLimit.SelectedItem,
                    v => v.cmbPwrLimit.SelectedItem)
                    .DisposeWith(d);

                this.OneWayBind(ViewModel,
                   vm => vm.PwrLimit.Description,
                   v => v.infoPwrLimit.InfoText)
                   .DisposeWith(d);

                //OutMono
                this.OneWayBind(ViewModel,
                   vm => vm.OutMono.Items,
                   v => v.cmbOutMono.ItemsSource)
                   .DisposeWith(d);

                this.Bind(ViewModel,
                    vm => vm.OutMono.SelectedItem,
                    v => v.cmbOutMono.SelectedItem)
                    .DisposeWith(d);

                this.OneWayBind(ViewModel,
                   vm => vm.OutMono.Description,
                   v => v.infoOutMono.InfoText)
                   .DisposeWith(d);
                   

                // The mono-output choice is enabled only when OutMode is Mono.
                this.OneWayBind(ViewModel,
                   vm => vm.OutMode.Value,
                   v => v.cmbOutMono.IsEnabled,
                   x => x == DL_OutMode.Mono)
                   .DisposeWith(d);

                //Mixing
                this.Bind(ViewModel,
                   vm => vm.Mixing.Value,
                   v => v.updMixing.Value,
                   x => (double)x,
                   x => x.HasValue ? (sbyte)x.Value : ViewModel.Mixing.Value)
                   .DisposeWith(d);

                // Same sign rule as Balance: 4 shows as "4 CH2", -4 as "-4 CH1", and 0 gets an
                // empty format.
                this.OneWayBind(ViewModel,
                    vm => vm.Mixing.Value,
                    v => v.updMixing.StringFormat,
                    x => x > 0 ? "{0} CH2" : x < 0 ? "{0} CH1" : "")
                    .DisposeWith(d);

                this.OneWayBind(ViewModel,
                    vm => vm.Mixing.IsChanged,
                    v => v.updMixing.Foreground,
                    x => IsChangedBrush(x))
                    .DisposeWith(d);

                this.OneWayBind(ViewModel,
                   vm => vm.Mixing.Description,
                   v => v.infoMixing.InfoText)
                   .DisposeWith(d);


                // Mixing can only be edited while the output mode is Mix.
                this.OneWayBind(ViewModel,
                   vm => vm.OutMode.Value,
                   v => v.updMixing.IsEnabled,
                   x => x == DL_OutMode.Mix)
                   .DisposeWith(d);

                //VolumeLockMode
                this.OneWayBind(ViewModel,
                   vm => vm.VolumeLockMode.Items,
                   v => v.cmbVolumeLockMode.ItemsSource)
                   .DisposeWith(d);

                // Lock mode selection is two-way, like the other combo boxes.
                this.Bind(ViewModel,
                    vm => vm.VolumeLockMode.SelectedItem,
                    v => v.cmbVolumeLockMode.SelectedItem)
                    .DisposeWith(d);

                this.OneWayBind(ViewModel,
                   vm => vm.VolumeLockMode.Description,
                   v => v.infoVolumeLockMode.InfoText)
                   .DisposeWith(d);

                //VolumeFixLockValue
                this.Bind(ViewModel,
                   vm => vm.VolumeFixLockValue.Value,
                   v => v.updVolumeFixLockValue.Value,
                   x => (double)x,
                   x => x.HasValue ? (sbyte)x.Value : ViewModel.VolumeFixLockValue.Value)
                   .DisposeWith(d);

                // The fix-lock value uses the same double/sbyte round trip as Balance, with a
                // cleared box keeping the old value. This binding only colours it when it has
                // changed.
                this.OneWayBind(ViewModel,
                    vm => vm.VolumeFixLockValue.IsChanged,
                    v => v.updVolumeFixLockValue.Foreground,
                    x => IsChangedBrush(x))
                    .DisposeWith(d);

                this.OneWayBind(ViewModel,
                   vm => vm.VolumeFixLockValue.Description,
                   v => v.infoVolumeFixLockValue.InfoText)
                   .DisposeWith(d);

                //VolumeMaxLockValue
                this.Bind(ViewModel,
                   vm => vm.VolumeMaxLockValue.Value,
                   v => v.updVolumeMaxLockValue.Value,
                   x => (double)x,
                   x => x.HasValue ? (sbyte)x.Value : ViewModel.VolumeMaxLockValue.Value)
                   .DisposeWith(d);

                // Same change colouring for the max-lock value, whose two-way binding also falls
                // back to the current value on null input.
                this.OneWayBind(ViewModel,
                    vm => vm.VolumeMaxLockValue.IsChanged,
                    v => v.updVolumeMaxLockValue.Foreground,
                    x => IsChangedBrush(x))
                    .DisposeWith(d);

                this.OneWayBind(ViewModel,
                   vm => vm.VolumeMaxLockValue.Description,
                   v => v.infoVolumeMaxLockValue.InfoText)
                   .DisposeWith(d);

                //VolumeLocked
                this.Bind(ViewModel,
                   vm => vm.VolumeLocked.Value,
                   v => v.chkVolumeLocked.IsChecked)
                   .DisposeWith(d);

                // The check box binds Value two-way to IsChecked, and its foreground shows whether
                // the value is changed.
                this.OneWayBind(ViewModel,
                    vm => vm.VolumeLocked.IsChanged,
                    v => v.chkVolumeLocked.Foreground,
                    x => IsChangedBrush(x))
                    .DisposeWith(d);

                this.OneWayBind(ViewModel,
                   vm => vm.VolumeLocked.Description,
                   v => v.infoVolumeLocked.InfoText)
                   .DisposeWith(d);

                //ShowVolume
                this.Bind(ViewModel,
                   vm => vm.ShowVolume.Value,
                   v => v.chkShowVolume.IsChecked)
                   .DisposeWith(d);

                // ShowVolume follows the same check box pattern as VolumeLocked.
                this.OneWayBind(ViewModel,
                    vm => vm.ShowVolume.IsChanged,
                    v => v.chkShowVolume.Foreground,
                    x => IsChangedBrush(x))
                    .DisposeWith(d);

                this.OneWayBind(ViewModel,
                   vm => vm.ShowVolume.Description,
                   v => v.infoShowVolume.InfoText)
                   .DisposeWith(d);
            });
        }

        /// <summary>
        /// Initialize runs first, so the header link and the numeric control setup act on a view
        /// model that already has `_proc`.
        /// </summary>
        protected override void IntilizeControls()
        {
            ViewModel.Initialize(_proc);

            // The header view model is linked only when the owner's CommonHeader is a ParamName.
            // With any other header, or none, this step is skipped.
            if (Owner.CommonHeader is ParamName cgName)
            {
                ViewModel.SetParamNameViewModel(cgName.ViewModel);
            }

            // Each of the four numeric controls is passed to the base helper together with the
            // parameter its value is bound to.
            InitializeNumericUpDown(updBalance, ViewModel.Balance);
            InitializeNumericUpDown(updMixing, ViewModel.Mixing);
            InitializeNumericUpDown(updVolumeFixLockValue, ViewModel.VolumeFixLockValue);
            InitializeNumericUpDown(updVolumeMaxLockValue, ViewModel.VolumeMaxLockValue);
        }

        #region ViewModel
        /// <summary>
        /// Backed by a dependency property, so the value lives in WPF's property system and not in
        /// a field.
        /// </summary>
        public ParamAudioViewModel ViewModel
        {
            get { return (ParamAudioViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }
        /// <summary>
        /// Registered with ReactiveUserControl&lt;ParamAudioViewModel&gt; as the owner type and a
        /// null default.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
                    DependencyProperty.Register("ViewModel", typeof(ParamAudioViewModel), typeof(ReactiveUserControl<ParamAudioViewModel>), new PropertyMetadata(null));


        /// <summary>
        /// The non-generic IViewFor entry point casts to ParamAudioViewModel. Null passes through,
        /// and an object of another type throws InvalidCastException.
        /// </summary>
        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (ParamAudioViewModel)value; }
        #endregion
        /// <summary>
        /// Runs the base detach first, then disposes the view model made in the constructor.
        /// Nothing in this class creates a new one afterwards.
        /// </summary>
        public override void DetachEvents()
        {
            base.DetachEvents();
            ViewModel.Dispose();
        }

        /// <summary>
        /// Refreshing the parameters here means dropping pending edits, which the view model's
        /// RevertChanges does.
        /// </summary>
        protected override void UpdateParameters()
        {
            ViewModel.RevertChanges();
        }

        /// <summary>
        /// Whether applying succeeded is decided by the view model, and its result is returned
        /// unchanged.
        /// </summary>
        public override bool Apply()
        {
            return ViewModel.Apply();
        }

    }
}
