/*
 * Window for picking a power profile and writing a channel memory file to an MTP61, built on
 * ReactiveUI. All bindings are made when the window activates and disposed with it. Two
 * interactions let the view model ask the user: a yes/no confirmation before a new profile is
 * selected, and a file picker for the memory file. The view model is created from the given device
 * and disposed when the window closes.
 */
using ReactiveUI;
using System.Reactive.Disposables;
using SeldeVo.MTP61;
using Norberio;
using System.Windows;
using Microsoft.Win32;

namespace Wpf_SelvaVio.Devices.MTP61.Service
{
    public partial class SelectProfileWindow : ReactiveWindow<ViewModel.SelectProfileWindowViewModel>
    {
        public SelectProfileWindow()
        {}

        public SelectProfileWindow(SeldeVo.MTP61.MTP61 device = null)
        {
            InitializeComponent();
            ViewModel = new ViewModel.SelectProfileWindowViewModel(device);
            DataContext = ViewModel;
            // Disposes the view model once the window is closed.
            Closed += (s, e) => ViewModel.Dispose();

            this.WhenActivated(d =>
            {
                // DisposeWith(d) ties each binding to the activation, so it is removed when the
                // window deactivates.
                this.OneWayBind(ViewModel, vm => vm.Profiles, v => v.cmbPwrProfile.ItemsSource).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SelectedProfile, v => v.cmbPwrProfile.SelectedItem).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.ProfileForeground, v => v.cmbPwrProfile.Foreground).DisposeWith(d);
                this.BindCommand(ViewModel, vm => vm.SelectPowerProfileCommand, v => v.btnApplyProfileSeletion).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.WdfFile, v => v.txtWdfFile.Text).DisposeWith(d);
                this.BindCommand(ViewModel, vm => vm.SelectWdfFileCommand, v => v.btnSelectWdf).DisposeWith(d);
                this.BindCommand(ViewModel, vm => vm.WriteWdfFileCommand, v => v.btnWrFreq).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.ChMemWrProgress, v => v.pbChMemWrProgress.Value).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.ProgressBarVisibility, v => v.pbChMemWrProgress.Visibility).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.WdfWrError, v => v.txtWdfWrError.Text).DisposeWith(d);

                // Handlers are registered per activation and disposed with it, like the bindings.
                ViewModel.ConfirmSelectNewProfileInteraction.RegisterHandler((interaction) =>
                {
                    // The output is true only when the user answers Yes; any other result gives
                    // false.
                    interaction.SetOutput(MyMessageBox.Show(interaction.Input, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes);
                }).DisposeWith(d);

                ViewModel.SelectWdfFileInteraction.RegisterHandler((interaction) =>
                {
                    OpenFileDialog fileDialog = new OpenFileDialog();
                    fileDialog.Filter = "Norberio channels memory file|*.xwdf;*.wdf";
                    fileDialog.Multiselect = false;
                    // Stays an empty string when the dialog is cancelled, so the view model then
                    // gets "" as the chosen path.
                    string wdfFile = "";
                    
                    if (fileDialog.ShowDialog().Value)
                    {
                        wdfFile = fileDialog.FileName;
                    }
                    interaction.SetOutput(wdfFile);
                }).DisposeWith(d);
            });
        }
    }
}
