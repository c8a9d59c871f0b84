/*
 * Shows one calculation's frequency solutions as a list, with one SolutionViewModel row per
 * solution. UpdateSolutions replaces the rows from a SolutionsCalculation and tints them by group
 * when groups hold more than one solution. Other methods select, lock, hide, extend or refresh the
 * noise level of the rows. Removal, copy, clear, delete and automatic assignment requests go to
 * the parent window view model. A changed SelectedColor repaints the row backgrounds unless the
 * profile is MCR54_32MHz.
 */
using ReactiveUI.Fody.Helpers;
using ReactiveUI;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Windows.Media;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System;
using Splat;
using Wpf_SelvaVio.Intermodulation.Models;

namespace Wpf_SelvaVio.Intermodulation.ViewModels
{
    public class SolutionCalculationViewModel : ViewModelBase
    {
        /// <summary>
        /// Parent window model that receives the removal, copy, clear, delete and assignment
        /// requests from this calculation.
        /// </summary>
        private IntermodulationMainWndViewModel _parentViewModel;

        [Reactive] public string Name { get; set; }
        public SolutionsCalculation SolutionsCalculation { get; private set; }
        public ObservableCollection<SolutionViewModel> Solutions { get; private set; }
        [Reactive] public bool IsPopupVisible { get; set; }
        [Reactive] public Color SelectedColor { get; set; }
        [Reactive] public bool AreSolutionsVisible { get; private set; }        // Invisible by default.
        [Reactive] public DeviceConstraint Profile { get; private set; }

        public ReactiveCommand<Unit, Unit> RemoveFromListCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> ShowPopupCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> AssignFrequenciesCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> ShowHideCommand { get; private set; }

        public event SolutionDoubleClickedHandler SolutionDoubleClicked;
        public event EventHandler CopyRequired;

        /// <summary>
        /// One calculation of the window: its solutions come with UpdateSolutions.
        /// </summary>
        public SolutionCalculationViewModel(IntermodulationMainWndViewModel parentViewModel)
        {
            _parentViewModel = parentViewModel;
            Solutions = new ObservableCollection<SolutionViewModel>();

            RemoveFromListCommand = ReactiveCommand.Create(RemoveCalculation);
            ShowPopupCommand = ReactiveCommand.Create(ShowPopup);
            AssignFrequenciesCommand = ReactiveCommand.Create(AssignFrequencies);
            ShowHideCommand = ReactiveCommand.Create(ShowHide);

            // WhenAnyValue emits the current color on subscription, and Skip(1) drops it. The
            // Where guard keeps SelectedColorChanged from running before a calculation exists,
            // since that method reads SolutionsCalculation.Profile.
            this.WhenAnyValue(x => x.SelectedColor)
                .Skip(1)
                .Where(x => SolutionsCalculation != null)
                .Subscribe(SelectedColorChanged);
        }

        /// <summary>
        /// Rebuilds the rows from scratch, so earlier selection, visibility and user-added rows are
        /// lost.
        /// </summary>
        private void AddSolutionsCalculation(SolutionsCalculation calculation)
        {
            Solutions.Clear();

            this.SolutionsCalculation = calculation;
            this.Name = InterModulationData.GetDeviceProfileName(calculation.Profile);
            this.Profile = calculation.Profile;

            if (calculation.Solutions != null)
            {
                Brush backgroundColor;

                foreach (var frequency in calculation.Solutions)
                {
                    // Groups take the eight brushes in turn, wrapping by modulo: GroupIndex 10
                    // takes 10 % 8 = 2, the third brush.
                    if (calculation.SolutionsGroupSize > 1)
                    {
                        backgroundColor = _brushesToGroupSolution[frequency.GroupIndex % _brushesToGroupSolution.Count];
                    }
                    else
                    {
                        backgroundColor = Brushes.Transparent;
                    }

                    Solutions.Add(new SolutionViewModel(frequency, backgroundColor));
                }

                // This goes through the SelectedColor subscription. When the value actually
                // changes and the profile is not MCR54_32MHz, every row background is replaced by
                // this color.
                SelectedColor = Colors.Transparent;
            }
        }

        /// <summary>
        /// Row background palette shared by all instances; its entry count sets the modulo used for
        /// group colors.
        /// </summary>
        private static List<SolidColorBrush> _brushesToGroupSolution = new List<SolidColorBrush>()
        {
            new SolidColorBrush(Color.FromArgb(255, 232, 118, 48)),     // #E87630
            new SolidColorBrush(Color.FromArgb(255, 224, 83, 157)),     // #E0539D
            new SolidColorBrush(Color.FromArgb(255, 90, 122, 227)),     // #5A7AE3
            new SolidColorBrush(Color.FromArgb(255, 220, 109, 232)),    // #DC6DE8
            new SolidColorBrush(Color.FromArgb(255, 206, 156, 0)),      // #CE9C00
            new SolidColorBrush(Color.FromArgb(255, 255, 146, 167)),    // #FF92A7
            new SolidColorBrush(Color.FromArgb(255, 255, 163, 115)),    // #FFA373
            new SolidColorBrush(Color.FromArgb(255, 136, 187, 241))     // #88BBF1
        };

        // When the selected color is changed, the background of solutions has to be changed too.
        private void SelectedColorChanged(Color x)
        {
            // For MCR54_32MHz the group brushes stay on the rows; for other profiles each row gets
            // a new brush of the picked color.
            if (SolutionsCalculation.Profile != DeviceConstraint.MCR54_32MHz)
            {
                foreach (var solution in Solutions)
                {
                    solution.Background = new SolidColorBrush(SelectedColor);
                }
            }
        }

        #region Commands related functions.

        /// <summary>
        /// Entry point for new results; AddSolutionsCalculation also stores the calculation, name
        /// and profile.
        /// </summary>
        public void UpdateSolutions(SolutionsCalculation calculation)
        {
            SolutionsCalculation = calculation;
            AddSolutionsCalculation(SolutionsCalculation);
        }

        public void SelectAll(bool select)
        {
            foreach (SolutionViewModel solution in Solutions)
            {
                solution.IsSelected = select;
            }
        }

        /// <summary>
        /// Only selected rows are locked, and rows that are already locked stay locked.
        /// UnLockAllSolutions below clears the flag on every row, whatever its selection.
        /// </summary>
        public void LockSelectedSolutions()
        {
            foreach (var solution in Solutions.Where(x => x.IsSelected))
            {
                solution.Solution.IsLocked = true;
            }
        }

        public void UnLockAllSolutions()
        {
            foreach (var solution in Solutions)
            {
                solution.Solution.IsLocked = false;
            }
        }

        /// <summary>
        /// Removes the solutions from the calculation in the application.
        /// </summary>
        private void RemoveCalculation()
        {
            _parentViewModel.RemoveMe(this, true);
        }

        /// <summary>
        /// Passes a row's double click on to subscribers of SolutionDoubleClicked; nothing happens
        /// when none are attached.
        /// </summary>
        internal void FireSolutionDoubleClick(object sender, SolutionViewModel solution)
        {
            SolutionDoubleClicked?.Invoke(sender, solution);
        }

        internal void CopyRequiredHandler()
        {
            _parentViewModel.CopyRequired();
        }

        internal void ClearSelectedRequired()
        {
            _parentViewModel.ClearSelectedRequired();
        }

        internal void DeleteSelectedRequired()
        {
            _parentViewModel.DeleteSelectedRequired();
        }

        /// <summary>
        /// Writes user frequencies into consecutive rows, beginning at start. Existing rows get a
        /// new frequency; past the end, new rows are appended with a transparent background. Each
        /// written row is selected. With 3 rows, start 2 and three frequencies, row 2 is changed
        /// and rows 3 and 4 are added.
        /// </summary>
        internal void AddUserSolutions(int start, List<int> solutions)
        {
            int index = start;

            foreach (int frequency in solutions)
            {
                if (index >= Solutions.Count)
                {
                    Solutions.Add(new SolutionViewModel(new FrequencySolution(frequency, -1), Brushes.Transparent));
                }
                else
                {
                    Solutions[index].Solution.ChangeFrequency(frequency);
                }

                // Add puts the new row at Count, which equals index here, so this indexing reaches
                // the row just added.
                Solutions[index].IsSelected = true;
                index++;
            }
        }

        internal void UpdateNoiseLevelOnCalculatedSolutions()
        {
            foreach (SolutionViewModel solution in Solutions)
            {
                solution.Solution.UpdateNoiseLevel();
            }
        }

        private void ShowPopup()
        {
            this.IsPopupVisible = true;
        }

        private void AssignFrequencies()
        {
            // Only selected rows are sent. For MCR54_32MHz the last argument is 4 plus the
            // parent's SpareSolutions, so 6 with 2 spares; other profiles send -1.
            _parentViewModel.AutomaticAssignFrequencies(
                    SolutionsCalculation.Profile,
                    Solutions.Where(x => x.IsSelected).ToList(),
                    SolutionsCalculation.Profile == DeviceConstraint.MCR54_32MHz ? 4 + _parentViewModel.Data.SpareSolutions : -1);
        }

        private void ShowHide()
        {
            // Flips the calculation-level flag and copies it onto every row, so rows toggled
            // elsewhere are brought back in line.
            AreSolutionsVisible = !AreSolutionsVisible;
            Console.WriteLine($"Solution visible = {AreSolutionsVisible}.");

            foreach (SolutionViewModel solution in Solutions)
            {
                solution.IsVisible = AreSolutionsVisible;
            }
        }

        #endregion
    }
}
