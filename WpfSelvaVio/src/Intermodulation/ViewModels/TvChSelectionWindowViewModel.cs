/*
 * Mirrors the TV channels of a SolutionRangeManager into a read-only collection for a selection
 * window, with commands to select or deselect every channel. DynamicData's Connect streams changes
 * from the source, and ObserveOn moves them to the UI thread. Bind applies them to the collection,
 * and Subscribe starts the flow.
 */
using DynamicData;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using Wpf_SelvaVio.Intermodulation.Models;

namespace Wpf_SelvaVio.Intermodulation.ViewModels
{
    public class TvChSelectionWindowViewModel : ViewModelBase
    {
        private readonly ReadOnlyObservableCollection<TvChViewModel> _tvChannels;
        private readonly ReadOnlyObservableCollection<TvChViewModel> _selectedTvChannels;

        public ReactiveCommand<Unit, Unit> SelectAllCommand;
        public ReactiveCommand<Unit, Unit> DeselectAllCommand;

        public ReadOnlyObservableCollection<TvChViewModel> TvChannels => _tvChannels;
        public ReadOnlyObservableCollection<TvChViewModel> SelectedTvChannels => _selectedTvChannels;

        public TvChSelectionWindowViewModel(SolutionRangeManager solutionRangeManager)
        {
            solutionRangeManager
                        .TvChannels
                        .Connect()
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Bind(out var tvChannels)
                        .Subscribe();

            _tvChannels = tvChannels;

            SelectAllCommand = ReactiveCommand.Create(() => SelectAll(true));
            DeselectAllCommand = ReactiveCommand.Create(() => SelectAll(false));
        }

        /// <summary>
        /// Sets IsSelected on each channel currently in the bound collection, which holds only what
        /// the pipeline has delivered to the UI thread so far.
        /// </summary>
        private void SelectAll(bool select)
        {
            if (TvChannels != null)
            {
                foreach (var channel in TvChannels)
                {
                    channel.IsSelected = select;
                }
            }
        }
    }
}
