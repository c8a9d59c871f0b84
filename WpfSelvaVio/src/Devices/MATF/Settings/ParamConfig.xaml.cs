/*
 * A WPF settings page for a MATF device that links its text boxes, combo box, check box and
 * numeric control to a ParamConfigViewModel through ReactiveUI. The constructor creates the view
 * model and declares bindings that exist only while the view is activated. IntilizeControls hands
 * _proc to the view model and then configures the controls and rescales the threshold control.
 * Apply and UpdateParameters pass straight through to the view model, and DetachEvents disposes it
 * after the base cleanup.
 */
using System.Windows.Controls;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;
using System;

using System.Runtime.CompilerServices;

using Wpf_SelvaVio.ViewModels;
using Wpf_SelvaVio.Devices.MATF.Settings.ViewModels;

namespace Wpf_SelvaVio.Devices.MATF.Settings
{
    public partial class ParamConfig : MATFDeviceSettings, IViewFor<ParamConfigViewModel>
    {
        public ParamConfig()
        {
            InitializeComponent();

            //Initializes the view model
            ViewModel = new ParamConfigViewModel();

            // Every binding here is added to d, so it is disposed when the view deactivates and
            // created again on the next activation.
            this.WhenActivated(d =>
            {
                //Bind property with its corresponding control
                this.Bind(ViewModel, vm => vm.Name.Value, v => v.txtName.Text).DisposeWith(d);
                // IsChangedBrush turns the parameter's IsChanged flag into the text colour, so a
                // changed value stands out.
                this.OneWayBind(ViewModel, vm => vm.Name.IsChanged, v => v.txtName.Foreground, x => IsChangedBrush(x)).DisposeWith(d);
                // The label and its text box both follow IsVisible. Collapsed also removes them
                // from the layout.
                this.OneWayBind(ViewModel, vm => vm.Name.IsVisible, v => v.lblName.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.Name.IsVisible, v => v.txtName.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.Name_1_4.Value, v => v.txtName_1_4.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.Name_1_4.IsChanged, v => v.txtName_1_4.Foreground, x => IsChangedBrush(x)).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.Name_1_4.IsVisible, v => v.lblName_1_4.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.Name_1_4.IsVisible, v => v.txtName_1_4.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.Name_5_8.Value, v => v.txtName_5_8.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.Name_5_8.IsChanged, v => v.txtName_5_8.Foreground, x => IsChangedBrush(x)).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.Name_5_8.IsVisible, v => v.lblName_5_8.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.Name_5_8.IsVisible, v => v.txtName_5_8.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed).DisposeWith(d);

                // The item list only flows from the view model to the combo box, while the
                // selection flows both ways.
                this.OneWayBind(ViewModel, vm => vm.Config.Items, v => v.cmbConfig.ItemsSource).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.Config.SelectedItem, v => v.cmbConfig.SelectedItem).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.Config.Description, v => v.infoConfig.InfoText).DisposeWith(d);

                this.Bind(ViewModel, vm => vm.DcInAlarmEnabled.Value, v => v.chkAlarmEn.IsChecked).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.DcInAlarmEnabled.IsChanged, v => v.chkAlarmEn.Foreground, x => IsChangedBrush(x)).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.DcInAlarmEnabled.Description, v => v.infoAlarmEn.InfoText).DisposeWith(d);

                // The threshold is kept as a ushort in thousandths and shown divided by 1000. For
                // example, 12500 displays as 12.5, and typing 12.5 gives Math.Round(12500) =
                // 12500. A cleared field (null) keeps the current value.
                this.Bind(ViewModel, vm => vm.DcInAlarmThreshold.Value, v => v.updAlarmTh.Value,   
                    x => (double)(x / 1000.0),
                    x => x.HasValue ? (ushort)Math.Round(x.Value * 1000) : ViewModel.DcInAlarmThreshold.Value).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.DcInAlarmThreshold.IsChanged, v => v.updAlarmTh.Foreground, x => IsChangedBrush(x)).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.DcInAlarmThreshold.Description, v => v.infoAlarmTh.InfoText).DisposeWith(d);


            });
            
        }

        //Connection between base class and its view model
        protected override void IntilizeControls()
        {
            // Initialize runs before the helpers below, which are given the view model's parameter
            // objects.
            ViewModel.Initialize(_proc);
            //Initialize rx bindings
            this.InitializeTextBox(this.txtName, ViewModel.Name);
            InitializeNumericUpDown(updAlarmTh, ViewModel.DcInAlarmThreshold);
            // Minimum, Maximum and Interval are divided by 1000 so they match the scaled value
            // from the binding. For example, a raw maximum of 30000 becomes 30.
            updAlarmTh.Minimum /= 1000;
            updAlarmTh.Maximum /= 1000;
            updAlarmTh.Interval /= 1000;
            // The value is shown with one decimal and a volt suffix.
            updAlarmTh.StringFormat = "{0:F1} V";
            
        }
        
        //Dispose binding on the view model
        public override void DetachEvents()
        {
            base.DetachEvents();
            // The base cleanup runs first, and then the view model's own resources are released.
            ViewModel.Dispose();
        }

        protected override void UpdateParameters()
        {
            // Refreshing the parameters discards pending edits by reverting them in the view
            // model.
            ViewModel.RevertChanges();
        }
        public override bool Apply()
        {
            // The page's result is whatever the view model's Apply reports.
            return ViewModel.Apply();
        }
        
        //Connection between base class and its view model
        public ParamConfigViewModel ViewModel
        {
            // The view model is stored in a dependency property, so it stays null until the
            // constructor assigns it.
            get { return (ParamConfigViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }
        
        //Connection between base class and its view model
        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // Assigning an object of another type throws InvalidCastException.
            set { ViewModel = (ParamConfigViewModel)value; }
        }

        public static readonly DependencyProperty ViewModelProperty =
           DependencyProperty.Register(nameof(ViewModel), typeof(ParamConfigViewModel), typeof(ReactiveUserControl<ParamConfigViewModel>), new PropertyMetadata(null));

    }
}
