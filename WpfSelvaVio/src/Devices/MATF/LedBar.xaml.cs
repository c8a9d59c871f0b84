/*
 * Shows a bar of green, yellow and red LEDs whose opacities follow a LedBarViewModel through
 * one-way bindings that exist only while the control is active. The view model is created when the
 * control loads, from the processor's connection status and two selector expressions, so Processor
 * and LedBarLevel_14_Property must be set before then. Reloading or disposing the control disposes
 * the current view model.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using SeldeVo.MATF;
using SeldeVo.MATF.Data;
using Wpf_SelvaVio.Devices.MATF.ViewModels;

namespace Wpf_SelvaVio.Devices.MATF
{
    /// <summary>
    /// LedBar.xaml 的交互逻辑
    /// </summary>
    public partial class LedBar : ReactiveUserControl<LedBarViewModel>, IDisposable
    {
        public Proc Processor { get; set; }

        /// <summary>
        /// Passed unchanged to the view model; only this one is checked for null before it is
        /// built.
        /// </summary>
        public Expression<Func<ConnectionStatus,byte>> LedBarLevel_14_Property = null!;
        public Expression<Func<ConnectionStatus,byte>> LedBarLevel_58_Property = null!;

        public LedBar()
        {
            InitializeComponent();

            // Each binding is added to d, so all three end when the control deactivates and are
            // rebuilt on reactivation.
            this.WhenActivated((CompositeDisposable d) => {
                this.OneWayBind(ViewModel, vm => vm.Led1Opacity, v => v.ledGreen.Opacity)
                    .DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.Led2Opacity, v => v.ledYellow.Opacity)
                    .DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.Led3Opacity, v => v.ledRed.Opacity)
                    .DisposeWith(d);
            });
        }

        public void Dispose()
        {
            this.ViewModel?.Dispose();
        }

        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            ReloadViewModel();
        }

        public void ReloadViewModel()
        {
            // Disposes the previous view model before any replacement is created.
            ViewModel?.Dispose();
            if ((Processor != null) && LedBarLevel_14_Property != null)
            {
                ViewModel = new LedBarViewModel(Processor.Status.ConnectionStatus, LedBarLevel_14_Property, LedBarLevel_58_Property);
            }
        }
    }
}
