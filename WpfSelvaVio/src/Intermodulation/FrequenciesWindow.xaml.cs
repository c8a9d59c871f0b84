/*
 * Lets the user edit two lists of frequencies, imposed and avoided, and returns them through
 * `Data` when the window closes. The view model holds the lists and logic, while this code-behind
 * supplies what the view model cannot do itself: it answers its interactions with a message box
 * and a file dialog, and copies the grids' multi-selection into it. OK and Cancel both go through
 * the view model's `CloseAndReturnResult`. That delegate is assigned on activation; it stores the
 * result in `Data` and closes the window, so a null `Data` after closing means the user cancelled.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using System.Reactive;
using System.Reactive.Disposables;
using ReactiveUI;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Wpf_SelvaVio.Intermodulation.ViewModels;

namespace Wpf_SelvaVio.Intermodulation
{
    /// <summary>
    /// Interaction logic for FrequenciesWindow.xaml
    /// </summary>
    public partial class FrequenciesWindow : ReactiveWindow<FrequenciesWindowViewModel>
    {
        #region Data
        public FrequenciesData Data { get; private set; }
        #endregion
        #region Initialization
        public FrequenciesWindow() : this(null)
        {

        }
        public FrequenciesWindow(FrequenciesData data)
        {
            InitializeComponent();
            // `Data` starts non-null even when no data is passed, and is replaced only when the
            // window closes.
            this.Data = data == null ? new FrequenciesData() : data;
            DataContext = ViewModel = new FrequenciesWindowViewModel(data);
            // Everything registered here is disposed through `d` when the window deactivates, so
            // the handlers do not outlive it.
            this.WhenActivated(d =>
            {
                // The list that last had focus gets a 2-pixel border, and the other list gets
                // none.
                this.OneWayBind(ViewModel,
                    vm => vm.ActiveList,
                    v => v.borderImposed.BorderThickness,
                    x => x == ActiveList.Imposed ? new Thickness(2) : new Thickness(0)).DisposeWith(d);
                this.OneWayBind(ViewModel,
                    vm => vm.ActiveList,
                    v => v.borderAvoided.BorderThickness,
                    x => x == ActiveList.Avoided ? new Thickness(2) : new Thickness(0)).DisposeWith(d);
                ViewModel.ShowExclamation.RegisterHandler(interaction =>
                {
                    MyMessageBox.Show(this, interaction.Input, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    interaction.SetOutput(Unit.Default);
                }).DisposeWith(d);
                // Completes the interaction with the chosen path, either a .txt or a .cug file, or
                // with null when the dialog is cancelled.
                ViewModel.SelectSolutionFileInteraction.RegisterHandler(interaction =>
                {
                    var f = new OpenFileDialog() { Filter = "Solutions text file (*.txt)|*.txt|WB - Custom group solution folder (*.cug)|*.cug" };
                    if (f.ShowDialog().Value)
                    {
                        interaction.SetOutput(f.FileName);
                    }
                    else
                    {
                        interaction.SetOutput(null);
                    }
                }).DisposeWith(d);
                ViewModel.CloseAndReturnResult = result =>
                {
                    this.Data = result;
                    Close();
                };
            });
        }
        #endregion
        #region Ui Events
        /// <summary>
        /// `DataGrid.SelectedItems` cannot be bound, so the view model's collection is rebuilt from
        /// it on every change. Items that are not `FrequencyViewModel` are skipped.
        /// </summary>
        private void DataGridImposedFrequencies_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ViewModel.SelectedImposedFrequencies.Clear();
            foreach (var item in (sender as DataGrid).SelectedItems)
            {
                var vm = item as FrequencyViewModel;
                if (vm != null)
                {
                    ViewModel.SelectedImposedFrequencies.Add(vm);
                }
            }
        }

        private void DataGridAvoidedFrequencies_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ViewModel.SelectedAvoidedFrequencies.Clear();
            foreach (var item in (sender as DataGrid).SelectedItems)
            {
                var vm = item as FrequencyViewModel;
                if (vm != null)
                {
                    ViewModel.SelectedAvoidedFrequencies.Add(vm);
                }
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // `ToList` makes new lists that hold the same item objects as the view model's lists.
            var result = new FrequenciesData
            {
                ImposedFrequencies = ViewModel.ImposedFrequencies.ToList(),
                AvoidedFrequencies = ViewModel.AvoidedFrequencies.ToList()
            };
            ViewModel.CloseAndReturnResult(result);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.CloseAndReturnResult(null);
        }

        /// <summary>
        /// Sets `ActiveList`, which drives the border bindings set up in the constructor.
        /// </summary>
        private void DataGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            var dg = sender as DataGrid;
            if (dg != null)
            {
                if (dg == dgImposedFrequencies)
                {
                    ViewModel.ActiveList = ActiveList.Imposed;
                }
                else if (dg == dgAvoidedFrequencies)
                {
                    ViewModel.ActiveList = ActiveList.Avoided;
                }
                else
                {
                    ViewModel.ActiveList = ActiveList.None;
                }
            }
        }
        #endregion
    }
}
