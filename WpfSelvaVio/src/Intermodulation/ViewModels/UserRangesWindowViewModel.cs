/*
 * Backs a window that edits two lists of frequency ranges, allowed and avoided, seeded from a
 * UserRangesData object. Each list has add, remove-selected and remove-all commands. The view
 * fills the matching Selected collection. Each remove command is enabled only while its selection
 * or list is non-empty. The constructor only reads from data, and nothing in this class writes
 * back to it.
 */
using DynamicData;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Wpf_SelvaVio.Frequency_Tool;

namespace Wpf_SelvaVio.Intermodulation.ViewModels
{
    public class UserRangesWindowViewModel : ViewModelBase
    {
        public ObservableCollection<RangeFreq> AllowedRanges { get; } = new ObservableCollection<RangeFreq>();
        public ReactiveCommand<Unit, Unit> AddAllowedCommand { get; }
        public ReactiveCommand<Unit, Unit> RemoveAllowedCommand { get; }
        public ReactiveCommand<Unit, Unit> RemoveAllAllowedCommand { get; }
        public ObservableCollection<RangeFreq> SelectedAllowedRanges { get; } = new ObservableCollection<RangeFreq>();

        public ObservableCollection<RangeFreq> AvoidRanges { get; } = new ObservableCollection<RangeFreq>();
        public ReactiveCommand<Unit, Unit> AddAvoidedCommand { get; }
        public ReactiveCommand<Unit, Unit> RemoveAvoidedCommand { get; }
        public ReactiveCommand<Unit, Unit> RemoveAllAvoidedCommand { get; }
        public ObservableCollection<RangeFreq> SelectedAvoidedRanges { get; } = new ObservableCollection<RangeFreq>();

        public UserRangesWindowViewModel(UserRangesData data)
        {
            // AddRange copies the entries into this view model's own collections, so adding or
            // removing rows here does not add to or remove from data's lists.
            AllowedRanges.AddRange(data.AllowedRanges);

            AvoidRanges.AddRange(data.AvoidedRanges);

            AddAllowedCommand = ReactiveCommand.Create(() =>
            {
                // New rows start from fixed default arguments for the user to edit afterwards.
                AllowedRanges.Add(new RangeFreq("", 470, 800, 0, false));
            });

            RemoveAllowedCommand = ReactiveCommand.Create(() =>
            {
                // ToList takes a copy of the selection first, so the loop never enumerates a
                // collection that may change while rows are removed. Clearing the selection
                // afterwards drops the removed rows and disables the command.
                foreach (var range in SelectedAllowedRanges.ToList())
                    AllowedRanges.Remove(range);

                SelectedAllowedRanges.Clear();
            },
                this.WhenAnyValue(x => x.SelectedAllowedRanges.Count)
                .Select(x => x > 0));

            RemoveAllAllowedCommand = ReactiveCommand.Create(() =>
            {
                AllowedRanges.Clear();
            },
                this.WhenAnyValue(x => x.AllowedRanges.Count)
                .Select(x => x > 0));

            AddAvoidedCommand = ReactiveCommand.Create(() =>
            {
                AvoidRanges.Add(new RangeFreq("", 470, 800, 0, false));
            });

            RemoveAvoidedCommand = ReactiveCommand.Create(() =>
                {
                    // Uses the same copy-then-clear steps as the allowed list.
                    foreach (var range in SelectedAvoidedRanges.ToList())
                        AvoidRanges.Remove(range);

                    SelectedAvoidedRanges.Clear();
                },
                this.WhenAnyValue(x => x.SelectedAvoidedRanges.Count)
                .Select(x => x > 0));

            RemoveAllAvoidedCommand = ReactiveCommand.Create(() =>
            {
                AvoidRanges.Clear();
            },
                this.WhenAnyValue(x => x.AvoidRanges.Count)
                .Select(x => x > 0));
        }
    }
}
