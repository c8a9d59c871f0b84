/*
 * Shows a MATF device's diagnostic readings (supply voltages, temperatures and fan speeds) as
 * read-only text. Each text block is bound one way to the Value of a matching view-model member.
 * The settings base class supplies _proc, and IntilizeControls builds a ParamDiagnosticViewModel
 * from it. The bindings set up on activation follow whatever ViewModel holds. DetachEvents and
 * UpdateParameters both work on that view model, so they rely on IntilizeControls having run
 * first.
 */
using ReactiveUI;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using Wpf_SelvaVio.Devices.MATF.Settings.ViewModels;
using System.Reactive;
using System.Reactive.Disposables;

namespace Wpf_SelvaVio.Devices.MATF.Settings
{
    /// <summary>
    /// Interaction logic for ParamDiagnostic.xaml
    /// </summary>
    public partial class ParamDiagnostic : MATFDeviceSettings, IViewFor<ParamDiagnosticViewModel>
    {

        /// <summary>
        /// Backing store for ViewModel with a null default, so ViewModel stays null until
        /// IntilizeControls assigns one.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ViewModelProperty =
           System.Windows.DependencyProperty.Register(nameof(ViewModel), typeof(ParamDiagnosticViewModel), typeof( ReactiveUserControl<ParamDiagnosticViewModel>), new System.Windows.PropertyMetadata(null));
        public ParamDiagnosticViewModel ViewModel
        {
            get { return (ParamDiagnosticViewModel)this.GetValue(ViewModelProperty); }
            set { this.SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// Non-generic access used by ReactiveUI; the setter casts, so a value of another type
        /// throws InvalidCastException.
        /// </summary>
        object IViewFor.ViewModel
        {
            get { return this.ViewModel; }
            set { this.ViewModel = (ParamDiagnosticViewModel)value; }
        }

        public ParamDiagnostic() : base()
        {
            InitializeComponent();

            // Bindings are added to d and torn down when the view deactivates, then rebuilt on the
            // next activation.
            this.WhenActivated(d =>
            { 
                  this.OneWayBind(ViewModel, vm => vm.Voltage_12V.Value, v => v.txt12V.Text)
                   .DisposeWith(d);

                  this.OneWayBind(ViewModel, vm => vm.Voltage_5V.Value, v => v.txt5V.Text)
                   .DisposeWith(d);

                  this.OneWayBind(ViewModel, vm => vm.Voltage_3V3.Value, v => v.txt3V3.Text)
                   .DisposeWith(d);

                  this.OneWayBind(ViewModel, vm => vm.Voltage_1V8.Value, v => v.txt1V8.Text)
                   .DisposeWith(d);

                  this.OneWayBind(ViewModel, vm => vm.Voltage_12V_Meas.Value, v => v.txt12VMeas.Text)
                   .DisposeWith(d);

                  this.OneWayBind(ViewModel, vm => vm.Voltage_12V_XLR.Value, v => v.txt12VXLR.Text)
                   .DisposeWith(d);

                  this.OneWayBind(ViewModel, vm => vm.Temperature_Panel.Value, v => v.txtPanel.Text)
                   .DisposeWith(d);

                  this.OneWayBind(ViewModel, vm => vm.Temperature_CB.Value, v => v.txtCB.Text)
                   .DisposeWith(d);

                  this.OneWayBind(ViewModel, vm => vm.Temperature_DCDC.Value, v => v.txtDCDC.Text)
                   .DisposeWith(d);

                this.OneWayBind(ViewModel, vm => vm.Fan_Rf.Value, v => v.txtFanSpeedRf.Text)
                 .DisposeWith(d);

                this.OneWayBind(ViewModel, vm => vm.Fan_DcDc.Value, v => v.txtFanSpeedDcDc.Text)
                 .DisposeWith(d);
                  
            });
        }

        /// <summary>
        /// Creates a new view model on each call and hands it the base class's processor; the
        /// bindings pick it up through ViewModel.
        /// </summary>
        protected override void IntilizeControls()
        {
            ViewModel = new ParamDiagnosticViewModel();
            ViewModel.Initialize(_proc);
        }

        /// <summary>
        /// The base detach runs before the view model is disposed; a ViewModel never set by
        /// IntilizeControls makes this throw NullReferenceException.
        /// </summary>
        public override void DetachEvents()
        {
            base.DetachEvents();
            ViewModel.Dispose();
        }

        /// <summary>
        /// Parameter updates are handed entirely to the view model's RevertChanges.
        /// </summary>
        protected override void UpdateParameters()
        {
            ViewModel.RevertChanges();
        }
    }
}
