/*
 * Shows and edits one device's settings. The constructor creates a ParamPanelViewModel and
 * registers, for each activation of the view, bindings between the panel's named controls and the
 * parameters of that view model. Most parameters use the same four bindings: the item list one
 * way, the selected item or value both ways, the IsChanged flag turned into a foreground brush
 * through IsChangedBrush, and a description sent to an info control. The overrides at the end hand
 * work to the view model: IntilizeControls passes it _proc and then sets up the three numeric
 * spinners, UpdateParameters reverts pending edits, Apply returns the view model's own result, and
 * DetachEvents disposes it after the base class has detached.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using SeldeVo.MPR60Iem.Data;
using Wpf_SelvaVio.Devices.MPR60Iem.Settings.ViewModels;
using ReactiveUI;
using MahApps.Metro.Controls;

namespace Wpf_SelvaVio.Devices.MPR60Iem.Settings
{
    /// <summary>
    /// Interaction logic for ParamPanel.xaml
    /// </summary>
    public partial class ParamPanel : MPR60IemDeviceSettings, IViewFor<ParamPanelViewModel>
    {
        #region Private Fields

        /// <summary>
        /// The view model dependency property
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(ParamPanelViewModel),
                typeof(ReactiveUserControl<ParamPanelViewModel>), new PropertyMetadata(null));

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// Gets or sets the view model.
        /// </summary>
        /// <value>
        /// The view model.
        /// </value>
        public new ParamPanelViewModel ViewModel
        {
            // The value is stored in the dependency property rather than a field, so anything that
            // sets ViewModelProperty is seen here; while nothing is set, the cast of null simply
            // returns null.
            get => (ParamPanelViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// Interface implementation
        /// </summary>
        object IViewFor.ViewModel
        {
            // ReactiveUI reads and writes the view model through this untyped member, which
            // forwards to the typed property above.
            get => ViewModel;
            // The cast means that assigning an object that is not a ParamPanelViewModel throws
            // InvalidCastException instead of being stored.
            set => ViewModel = (ParamPanelViewModel)value;
        }

        #endregion Public Properties

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ParamPanel"/> class.
        /// </summary>
        public ParamPanel()
        {
            // The XAML controls are built first, and the view model is then created once per
            // panel, so it already exists before any activation runs the bindings below.
            InitializeComponent();

            //Init View Model
            ViewModel = new ParamPanelViewModel();

            // This callback runs on every activation of the view, and each binding is added to d,
            // so all of them are disposed together on deactivation and created afresh on the next
            // activation instead of piling up.
            this.WhenActivated(
                d =>
                {
                    #region Dpy Brightness

                    // The list is bound one way before the two-way selection binding, so the combo
                    // box already holds its items when the current choice is pushed into it.
                    this.OneWayBind(ViewModel, vm => vm.DpyBrightness.Items, v => v.cmbDpyBrightness.ItemsSource)
                        .DisposeWith(d);

                    // Two-way: a pick in the combo box is written to DpyBrightness.SelectedItem,
                    // and a change made in the view model moves the combo box.
                    this.Bind(ViewModel, vm => vm.DpyBrightness.SelectedItem, v => v.cmbDpyBrightness.SelectedItem)
                        .DisposeWith(d);

                    // IsChangedBrush converts the IsChanged flag into the text brush, so the combo
                    // box's color follows whether the parameter reports a change.
                    this.OneWayBind(ViewModel, vm => vm.DpyBrightness.IsChanged, v => v.cmbDpyBrightness.Foreground,
                        x => IsChangedBrush(x)).DisposeWith(d);

                    // One way only: the description is shown in the info control and is never
                    // written back.
                    this.OneWayBind(ViewModel, vm => vm.DpyBrightness.Description, v => v.infoDpyBrightness.InfoText)
                        .DisposeWith(d);

                    #endregion Dpy Brightness

                    #region Low Timeout

                    // The view model value goes to the spinner through a byte. Going back, the
                    // double is cast to byte, so 12.7 becomes 12. A null spinner value keeps the
                    // current value.
                    this.Bind(ViewModel, vm => vm.DpyLowTimeout.Value, v => v.updDpyLowTimeout.Value,
                        x => (double?)(byte)x,
                        x => x.HasValue ? (byte)x.Value : ViewModel.DpyLowTimeout.Value).DisposeWith(d);

                    // Same changed-state coloring as the combo boxes, applied to the spinner's
                    // text.
                    this.OneWayBind(ViewModel, vm => vm.DpyLowTimeout.IsChanged, v => v.updDpyLowTimeout.Foreground,
                        x => IsChangedBrush(x)).DisposeWith(d);

                    // The help text for the low timeout comes from the parameter itself.
                    this.OneWayBind(ViewModel, vm => vm.DpyLowTimeout.Description, v => v.infoDpyLowTimeout.InfoText)
                        .DisposeWith(d);

                    #endregion Low Timeout

                    #region Off Timeout

                    // Same byte round trip as the low timeout. A cleared spinner keeps the
                    // current value.
                    this.Bind(ViewModel, vm => vm.DpyOffTimeout.Value, v => v.updDpyOffTimeout.Value, x => (double?)(byte)x,
                        x => x.HasValue ? (byte)x.Value : ViewModel.DpyOffTimeout.Value).DisposeWith(d);

                    // The off timeout spinner is colored by its own IsChanged flag, separately
                    // from the low timeout.
                    this.OneWayBind(ViewModel, vm => vm.DpyOffTimeout.IsChanged, v => v.updDpyOffTimeout.Foreground,
                        x => IsChangedBrush(x)).DisposeWith(d);

                    // Description for the off timeout, one way.
                    this.OneWayBind(ViewModel, vm => vm.DpyOffTimeout.Description, v => v.infoDpyOffTimeout.InfoText)
                        .DisposeWith(d);

                    #endregion Off Timeout

                    #region Direction

                    // Direction uses the same list, selection, color and description pattern as
                    // brightness.
                    this.OneWayBind(ViewModel, vm => vm.DpyDirection.Items, v => v.cmbDirection.ItemsSource)
                        .DisposeWith(d);

                    // Two-way selection for the display direction.
                    this.Bind(ViewModel, vm => vm.DpyDirection.SelectedItem, v => v.cmbDirection.SelectedItem)
                        .DisposeWith(d);

                    this.OneWayBind(ViewModel, vm => vm.DpyDirection.IsChanged, v => v.cmbDirection.Foreground,
                        x => IsChangedBrush(x)).DisposeWith(d);

                    this.OneWayBind(ViewModel, vm => vm.DpyDirection.Description, v => v.infoDpyDirection.InfoText)
                        .DisposeWith(d);

                    #endregion Direction

                    #region AutoLock

                    // The lock timeout is chosen from a list, unlike the two display timeouts,
                    // which use spinners.
                    this.OneWayBind(ViewModel, vm => vm.LockTimeout.Items, v => v.cmbDpyLockTimeout.ItemsSource)
                        .DisposeWith(d);

                    // Two-way selection for the lock timeout.
                    this.Bind(ViewModel, vm => vm.LockTimeout.SelectedItem, v => v.cmbDpyLockTimeout.SelectedItem)
                        .DisposeWith(d);

                    this.OneWayBind(ViewModel, vm => vm.LockTimeout.IsChanged, v => v.cmbDpyLockTimeout.Foreground,
                        x => IsChangedBrush(x)).DisposeWith(d);

                    this.OneWayBind(ViewModel, vm => vm.LockTimeout.Description, v => v.infoDpyLockTimeout.InfoText)
                        .DisposeWith(d);

                    #endregion AutoLock

                    #region Led Style

                    // The LED style parameter fills cmbLedMode; the control and parameter names
                    // differ, so edits must keep this pairing.
                    this.OneWayBind(ViewModel, vm => vm.LedStyle.Items, v => v.cmbLedMode.ItemsSource)
                        .DisposeWith(d);

                    this.Bind(ViewModel, vm => vm.LedStyle.SelectedItem, v => v.cmbLedMode.SelectedItem)
                        .DisposeWith(d);

                    this.OneWayBind(ViewModel, vm => vm.LedStyle.IsChanged, v => v.cmbLedMode.Foreground,
                        x => IsChangedBrush(x)).DisposeWith(d);

                    this.OneWayBind(ViewModel, vm => vm.LedStyle.Description, v => v.infoLedMode.InfoText)
                        .DisposeWith(d);

                    #endregion Led Style

                    #region Led Brightness

                    // Only the view-to-model direction casts to byte. The fraction is dropped, so
                    // 40.9 becomes 40, and a null value keeps the current value.
                    this.Bind(ViewModel, vm => vm.LedBrightness.Value, v => v.updLedBrightness.Value, x => (double?)x,
                        x => x.HasValue ? (byte)x.Value : ViewModel.LedBrightness.Value).DisposeWith(d);

                    // The brightness spinner is colored by LedBrightness.IsChanged.
                    this.OneWayBind(ViewModel, vm => vm.LedBrightness.IsChanged, v => v.updLedBrightness.Foreground,
                        x => IsChangedBrush(x)).DisposeWith(d);

                    this.OneWayBind(ViewModel, vm => vm.LedBrightness.Description, v => v.infoLedBrightness.InfoText)
                        .DisposeWith(d);

                    #endregion Led Brightness

                    #region Led Top

                    // The LedTop parameter is shown in cmbLedTopMode with the same four bindings.
                    this.OneWayBind(ViewModel, vm => vm.LedTop.Items, v => v.cmbLedTopMode.ItemsSource)
                        .DisposeWith(d);

                    this.Bind(ViewModel, vm => vm.LedTop.SelectedItem, v => v.cmbLedTopMode.SelectedItem)
                        .DisposeWith(d);

                    this.OneWayBind(ViewModel, vm => vm.LedTop.IsChanged, v => v.cmbLedTopMode.Foreground,
                        x => IsChangedBrush(x)).DisposeWith(d);

                    this.OneWayBind(ViewModel, vm => vm.LedTop.Description, v => v.infoLedTopMode.InfoText)
                        .DisposeWith(d);

                    #endregion Led Top

                    #region Quick Menu

                    // The quick menu section binds four separate parameters, QuickMenuIem,
                    // QuickMenuIemLL, QuickMenuIfb and QuickMenu3chIfb, each to its own combo box
                    // and info control.
                    this.OneWayBind(ViewModel, vm => vm.QuickMenuIem.Items, v => v.cmbQuickMenuIem.ItemsSource)
                        .DisposeWith(d);

                    this.Bind(ViewModel, vm => vm.QuickMenuIem.SelectedItem, v => v.cmbQuickMenuIem.SelectedItem)
                        .DisposeWith(d);

                    this.OneWayBind(ViewModel, vm => vm.QuickMenuIem.IsChanged, v => v.cmbQuickMenuIem.Foreground,
                        x => IsChangedBrush(x)).DisposeWith(d);

                    this.OneWayBind(ViewModel, vm => vm.QuickMenuIem.Description, v => v.infoQuickMenuIem.InfoText)
                        .DisposeWith(d);

                    // Second quick menu parameter, with its own item list and selection.
                    this.OneWayBind(ViewModel, vm => vm.QuickMenuIemLL.Items, v => v.cmbQuickMenuIemLL.ItemsSource)
                        .DisposeWith(d);

                    this.Bind(ViewModel, vm => vm.QuickMenuIemLL.SelectedItem, v => v.cmbQuickMenuIemLL.SelectedItem)
                        .DisposeWith(d);

                    this.OneWayBind(ViewModel, vm => vm.QuickMenuIemLL.IsChanged, v => v.cmbQuickMenuIemLL.Foreground,
                        x => IsChangedBrush(x)).DisposeWith(d);

                    this.OneWayBind(ViewModel, vm => vm.QuickMenuIemLL.Description, v => v.infoQuickMenuIemLL.InfoText)
                        .DisposeWith(d);

                    // Third quick menu parameter.
                    this.OneWayBind(ViewModel, vm => vm.QuickMenuIfb.Items, v => v.cmbQuickMenuIfb.ItemsSource)
                        .DisposeWith(d);

                    this.Bind(ViewModel, vm => vm.QuickMenuIfb.SelectedItem, v => v.cmbQuickMenuIfb.SelectedItem)
                        .DisposeWith(d);

                    this.OneWayBind(ViewModel, vm => vm.QuickMenuIfb.IsChanged, v => v.cmbQuickMenuIfb.Foreground,
                        x => IsChangedBrush(x)).DisposeWith(d);

                    this.OneWayBind(ViewModel, vm => vm.QuickMenuIfb.Description, v => v.infoQuickMenuIfb.InfoText)
                        .DisposeWith(d);

                    // Fourth quick menu parameter.
                    this.OneWayBind(ViewModel, vm => vm.QuickMenu3chIfb.Items, v => v.cmbQuickMenu3chIfb.ItemsSource)
                        .DisposeWith(d);

                    this.Bind(ViewModel, vm => vm.QuickMenu3chIfb.SelectedItem, v => v.cmbQuickMenu3chIfb.SelectedItem)
                        .DisposeWith(d);

                    this.OneWayBind(ViewModel, vm => vm.QuickMenu3chIfb.IsChanged, v => v.cmbQuickMenu3chIfb.Foreground,
                        x => IsChangedBrush(x)).DisposeWith(d);

                    this.OneWayBind(ViewModel, vm => vm.QuickMenu3chIfb.Description, v => v.infoQuickMenu3chIfb.InfoText)
                        .DisposeWith(d);

                    #endregion Quick Menu

                    #region Quick Scan Mode

                    // The QuickScanMode parameter is shown in cmbScanButton; again the control
                    // name does not match the parameter name.
                    this.OneWayBind(ViewModel, vm => vm.QuickScanMode.Items, v => v.cmbScanButton.ItemsSource)
                        .DisposeWith(d);

                    this.Bind(ViewModel, vm => vm.QuickScanMode.SelectedItem, v => v.cmbScanButton.SelectedItem)
                        .DisposeWith(d);

                    this.OneWayBind(ViewModel, vm => vm.QuickScanMode.IsChanged, v => v.cmbScanButton.Foreground,
                        x => IsChangedBrush(x)).DisposeWith(d);

                    this.OneWayBind(ViewModel, vm => vm.QuickScanMode.Description, v => v.infoScanButton.InfoText)
                        .DisposeWith(d);

                    #endregion Quick Scan Mode

                    #region Battery Type

                    // The battery type is display only: it is bound one way to a text box, with no
                    // changed-state color or description, and the same value also controls the
                    // battery model row's visibility further down.
                    this.OneWayBind(ViewModel, vm => vm.BatteryType.Value, v => v.txtBatteryType.Text)
                        .DisposeWith(d);

                    #endregion Battery Type

                    #region Battery Model

                    // Battery model list, selection, color and description follow the usual
                    // pattern; whether the row is visible is decided by the last binding in this
                    // section.
                    this.OneWayBind(ViewModel, vm => vm.BatteryModel.Items, v => v.cmbBatteryModel.ItemsSource)
                        .DisposeWith(d);

                    this.Bind(ViewModel, vm => vm.BatteryModel.SelectedItem, v => v.cmbBatteryModel.SelectedItem)
                        .DisposeWith(d);

                    this.OneWayBind(ViewModel, vm => vm.BatteryModel.IsChanged, v => v.cmbBatteryModel.Foreground,
                        x => IsChangedBrush(x)).DisposeWith(d);

                    this.OneWayBind(ViewModel, vm => vm.BatteryModel.Description, v => v.infoBatteryModel.InfoText)
                        .DisposeWith(d);

                    // Shows the battery model row only when the battery type is at or after
                    // Aa in the enum's declared order. Reordering DL_BatteryType
                    // changes which types show this row.
                    this.OneWayBind(ViewModel, vm => vm.BatteryType.Value, v => v.grdBatteryModel.Visibility,
                        x => x >= DL_BatteryType.Aa ? Visibility.Visible : Visibility.Collapsed)
                        .DisposeWith(d);

                    #endregion Battery Model

                    #region MainPageView

                    // The check box shows the inverse of MainPageView.Value: a model value of true
                    // leaves the box unchecked, and checking the box stores false. Going back,
                    // IsChecked, a bool?, is cast to bool before it is negated.
                    this.Bind(ViewModel, vm => vm.MainPageView.Value, v => v.chkMainPageView.IsChecked, x => !x,
                        x => !(bool)x).DisposeWith(d);

                    // Changed-state color for the main page check box.
                    this.OneWayBind(ViewModel, vm => vm.MainPageView.IsChanged, v => v.chkMainPageView.Foreground,
                        x => IsChangedBrush(x)).DisposeWith(d);

                    // Description for the main page setting.
                    this.OneWayBind(ViewModel, vm => vm.MainPageView.Description, v => v.infoMainPageView.InfoText)
                        .DisposeWith(d);

                    #endregion MainPageView

                    #region AntennaAdvice

                    // The same inversion as MainPageView: AntennaAdvice.Value true shows an
                    // unchecked box, and unchecking it stores true.
                    this.Bind(ViewModel, vm => vm.AntennaAdvice.Value, v => v.chkAntennaAdvice.IsChecked, x => !x,
                        x => !(bool)x).DisposeWith(d);

                    // Changed-state color for the antenna check box.
                    this.OneWayBind(ViewModel, vm => vm.AntennaAdvice.IsChanged, v => v.chkAntennaAdvice.Foreground,
                        x => IsChangedBrush(x)).DisposeWith(d);

                    // Description for the antenna setting.
                    this.OneWayBind(ViewModel, vm => vm.AntennaAdvice.Description, v => v.infoAntennaAdvice.InfoText)
                        .DisposeWith(d);

                    #endregion AntennaAdvice
                });
        }

        #endregion Public Constructors

        #region Protected Methods

        /// <summary>
        /// Intilizes the controls.
        /// </summary>
        protected override void IntilizeControls()
        {
            // The view model is given _proc, a field from the base class, before the spinners are
            // set up, so InitializeNumericUpDown receives parameters that Initialize has already
            // run on.
            ViewModel.Initialize(_proc);

            //Init NumericUpDowns -------------------
            InitializeNumericUpDown(updDpyLowTimeout, ViewModel.DpyLowTimeout);
            // Each spinner is paired with the parameter it edits; this pairing has to match the
            // bindings in the constructor.
            InitializeNumericUpDown(updDpyOffTimeout, ViewModel.DpyOffTimeout);
            // The LED brightness spinner is set up last, in the same way as the two timeouts.
            InitializeNumericUpDown(updLedBrightness, ViewModel.LedBrightness);
        }

        #endregion Protected Methods

        /// <summary>
        /// Detaching is done by the base class first; the view model is disposed only after that.
        /// </summary>
        public override void DetachEvents()
        {
            // Runs the base detach before the view model is released.
            base.DetachEvents();
            // Nothing in this class creates a new view model after this, so the panel's bindings
            // are left pointing at a disposed object.
            ViewModel.Dispose();
        }

        /// <summary>
        /// Updating parameters here means discarding edits: the view model reverts its changes, and
        /// the two-way bindings carry the reverted values back to the controls.
        /// </summary>
        protected override void UpdateParameters()
        {
            // The reverted values reach the controls through the same bindings that show the
            // IsChanged coloring.
            ViewModel.RevertChanges();
        }
        
        /// <summary>
        /// Applying is left entirely to the view model.
        /// </summary>
        public override bool Apply()
        {
            // The view model's result is passed back to the caller unchanged.
            return ViewModel.Apply();
        }
    }
}
