/*
 * Shows a device's alarms, optionally limited to some network addresses, as bindable item view
 * models, and keeps counters, a selection count and commands in step with them. The constructor
 * wires it all. One DynamicData pipeline turns the manager's alarm cache into Items on the UI
 * thread, and further pipelines over Items recompute the counters. The commands act on the
 * selected Items or on the manager; clearing and export first ask the view through interactions.
 * Each item gets ResetAlarm as its reset callback. Subscriptions go into the base class's
 * _disposables, and items are disposed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using Log.Core;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog.Events;
using SeldeVo.Alarms;

namespace Wpf_SelvaVio.Plugin.Alarms.ViewModels
{
    public class AlarmsViewControlViewModel : ViewModelBase
    {
        /// <summary>
        /// Kept only to be passed unchanged to Clear, so clearing targets the same addresses the
        /// list shows.
        /// </summary>
        private List<byte> _netAdFilters;
        private readonly ReadOnlyObservableCollection<AlarmItemViewModel> _items;

        public IDeviceNewAlarmManager AlarmManager { get; private set; }
        public ReadOnlyObservableCollection<AlarmItemViewModel> Items => _items;

        [Reactive] public int TotalEvents { get; private set; }
        [Reactive] public int TotalEventsToSee { get; private set; }

        [Reactive] public int ActiveWarning { get; private set; }
        [Reactive] public int ResolvedWarning { get; private set; }
        [Reactive] public int ActiveAlarm { get; private set; }
        [Reactive] public int ResolvedAlarm { get; private set; }
        [Reactive] public int ActiveCritical { get; private set; }
        [Reactive] public int ResolvedCritical { get; private set; }
        [Reactive] public int SelectedCount { get; private set; }

        public ReactiveCommand<Unit, Unit> ClearCommand { get; private set; }
        public ReactiveCommand<bool, Unit> MarkAsSeenCommand { get; private set; }
        public  ReactiveCommand<Unit, Unit> ResetCommand { get; private set; }
        public  ReactiveCommand<bool, Unit> SelectAllCommand { get; private set; }

        public  ReactiveCommand<Unit, Unit> ExportAlarmsCommand { get; private set; }

        public  Interaction<string, bool> ConfirmClearInteraction = new Interaction<string, bool>();
        public Interaction<Unit, string> SelectExportFileInteraction = new Interaction<Unit, string>();

        public AlarmsViewControlViewModel(IDeviceNewAlarmManager alarmManager, List<byte> netAdFilters)
        {
            AlarmManager = alarmManager;
            _netAdFilters = netAdFilters;

            // The predicate is chosen once. With filters {3, 7}, only alarms whose NetAd is 3 or 7
            // pass; a null or empty list lets every alarm through. ObserveOn comes before
            // Transform so item view models are built and bound on the UI thread, where the view
            // reads the bound collection.
            AlarmManager.AlarmManager.Connect()
                .Filter(netAdFilters != null && netAdFilters.Count > 0
                    ? new Func<AlarmData, bool>((p) => netAdFilters.Contains(p.NetAd))
                    : (p) => true)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Transform((p) => AlarmItemViewModel.Build(alarmManager, p, ResetAlarm))
                .Bind(out _items)
                .Subscribe().DisposeWith(_disposables);
            
            // AutoRefresh re-emits when an item's IsSeen changes, so TotalEventsToSee follows seen
            // toggles and not just adds and removes. Throttle turns a burst of changes into one
            // recount 500 ms after the last one. Both totals are counted over the whole of Items,
            // not over the change set.
            Items
                .ToObservableChangeSet()
                .AutoRefresh(x => x.AlarmData.IsSeen)
                .Throttle(TimeSpan.FromMilliseconds(500))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(a =>
                {
                    TotalEvents = Items.Count;
                    TotalEventsToSee = Items.Count(x => !x.AlarmData.IsSeen && x.AlarmData.IsActive);
                }).DisposeWith(_disposables);
            
            // The severity filter only decides which changes trigger a recount; the counts
            // themselves scan all Items. Active and resolved are split on IsActive.
            Items
                .ToObservableChangeSet()
                .AutoRefresh(x => x.AlarmData.IsSeen)
                .Filter(x => x.AlarmData.Severity == Severity.Warning)
                .Throttle(TimeSpan.FromMilliseconds(500))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(a =>
                {
                    ActiveWarning = Items.Count(x => x.AlarmData.Severity == Severity.Warning && x.AlarmData.IsActive);
                    ResolvedWarning =
                        Items.Count(x => x.AlarmData.Severity == Severity.Warning && !x.AlarmData.IsActive);
                }).DisposeWith(_disposables);
            
            // Error severity feeds the Alarm counters.
            Items
                .ToObservableChangeSet()
                .AutoRefresh(x => x.AlarmData.IsSeen)
                .Filter(x => x.AlarmData.Severity == Severity.Error)
                .Throttle(TimeSpan.FromMilliseconds(500))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(a =>
                {
                    ActiveAlarm = Items.Count(x => x.AlarmData.Severity == Severity.Error && x.AlarmData.IsActive);
                    ResolvedAlarm =
                        Items.Count(x => x.AlarmData.Severity == Severity.Error && !x.AlarmData.IsActive);
                }).DisposeWith(_disposables);
            
            Items
                .ToObservableChangeSet()
                .AutoRefresh(x => x.AlarmData.IsSeen)
                .Filter(x => x.AlarmData.Severity == Severity.Critical)
                .Throttle(TimeSpan.FromMilliseconds(500))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(a =>
                {
                    ActiveCritical = Items.Count(x => x.AlarmData.Severity == Severity.Critical && x.AlarmData.IsActive);
                    ResolvedCritical =
                        Items.Count(x => x.AlarmData.Severity == Severity.Critical && !x.AlarmData.IsActive);
                }).DisposeWith(_disposables);

            // DynamicData's Count yields the number of items that pass the IsSelected filter. It
            // is not throttled, so SelectedCount follows every selection toggle at once and
            // directly gates MarkAsSeen and Reset.
            Items.ToObservableChangeSet()
                .AutoRefresh(item => item.IsSelected)
                .Filter(item => item.IsSelected)
                .Count()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                    SelectedCount = x;
                    Console.WriteLine($"Selected={x}");
                }).DisposeWith(_disposables);

            // The cache is cleared only when the view's handler returns true; a false answer
            // leaves everything as it was.
            ClearCommand = ReactiveCommand
                .CreateFromTask(async () =>
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("All events registered by SelvaVio will be cleared.");
                    sb.AppendLine("NOTE: this operation does not affect device alarms state.");
                    sb.AppendLine(string.Empty);
                    sb.AppendLine("Do you want to continue?.");
            
                    if (await ConfirmClearInteraction.Handle(sb.ToString()))
                    {
                        AlarmManager.AlarmManager.Clear(_netAdFilters);
                    } 
                });


            // Shared can-execute for MarkAsSeen and Reset: both are enabled only while at least
            // one item is selected.
            var hasSelection =
                this.WhenAnyValue(x => x.SelectedCount).Select(x => x > 0);
            // The bool argument is the new IsSeen value. Selected items that are no longer active
            // are skipped, so resolved alarms keep their seen state.
            MarkAsSeenCommand = ReactiveCommand.Create<bool>(x =>
                {
                    foreach (var item in Items.Where(b => b.IsSelected && b.AlarmData.IsActive))
                    {
                        item.AlarmData.IsSeen = x;
                    }
                },
                hasSelection);

            // Only items that are selected, still active and report CanBeReset are reset. Each one
            // goes through its own ResetCommand.
            ResetCommand = ReactiveCommand.Create(() =>
                {
                    foreach (var item in 
                        Items.Where(x => x.IsSelected && x.AlarmData.IsActive && x.CanBeReset))
                    {
                        // Subscribe is required because a ReactiveCommand's Execute observable is
                        // cold and does nothing until subscribed.
                        item.ResetCommand.Execute().Subscribe();
                    }
                },
                hasSelection);

            // Passing true selects every item and false clears the selection; each change reaches
            // SelectedCount through the pipeline above.
            SelectAllCommand = ReactiveCommand.Create<bool>(x =>
            {
                foreach (var item in Items)
                {
                    item.IsSelected = x;
                }
            });

            // A null or empty path from the interaction skips saving. Save exceptions are logged
            // and not rethrown, so the command completes normally.
            ExportAlarmsCommand = ReactiveCommand
                .CreateFromTask(async () =>
                        {
                            var filePath = await SelectExportFileInteraction.Handle(Unit.Default);
                            if (!string.IsNullOrEmpty(filePath))
                            {
                                try
                                {
                                    AlarmManager.AlarmManager.Save(filePath, "SelvaVio", Const.APP_VER);
                                }
                                catch (Exception e)
                                {
                                    LogWrapper.LogMessage(LogEventLevel.Error, LogDomains.ID.Devices, LogEvents.Devices.ALARM, e, "{Device:l}: error occurred saving alarm file.", AlarmManager.AlarmManager.LogDeviceId);
                                }
                            }
                        },
                        this
                            .WhenAnyValue(x => x.TotalEvents)
                            .Select(x => x > 0));
        }

        /// <summary>
        /// Item callback that forwards the alarm's identity to the device. Each enum is cast to
        /// byte, which in the default unchecked context keeps only the low 8 bits.
        /// </summary>
        private void ResetAlarm(AlarmData alarmData)
        {
            AlarmManager.ResetAlarmOnTarget(alarmData.NetAd, (byte) alarmData.Type, (byte) alarmData.Code, (byte) alarmData.Index);
        }

        public override void Dispose()
        {
            // Base disposal runs first, ending the subscriptions so no new items are transformed
            // or bound. Only then are the existing items disposed; _items itself is not emptied.
            base.Dispose();
            
            foreach (var alarmItemViewModel in _items)
            {
                alarmItemViewModel.Dispose();
            }
        }
    }
}
