/*
 * Builds the frequency ranges where intermodulation solutions may be calculated. It collects
 * exclusion ranges from several sources and keeps what lies between 170 and 1300 MHz. Scan
 * coverage, TX bands, TV-region plans and user allowed ranges each become exclusions for the gaps
 * around their ranges. Deselected TV channels, explicit user avoided ranges and the work range add
 * further exclusions. Each change to an observed exclusion list, and each call to UpdateWorkRange,
 * runs UpdateAvoidRanges. That method merges all exclusions into sorted, non-overlapping
 * AvoidRanges, sends them to the main view model's chart manager and derives CalculationRanges
 * from the gaps between them.
 */
using DynamicData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Text;
using SeldeVo;
using Wpf_SelvaVio.Intermodulation.ViewModels;
using Wpf_SelvaVio.Frequency_Tool;
#nullable enable

namespace Wpf_SelvaVio.Intermodulation.Models
{

    public class SolutionRangeManager : ViewModelBase
    {

        /// <summary>
        /// Label given to every exclusion range built from gaps in the loaded scan.
        /// </summary>
        const string NO_SCAN_RANGE = "NoScanRange";

        /// <summary>
        /// Throttle window for the TV channel selection summary, so a burst of selection changes
        /// updates the counts and strings once.
        /// </summary>
        const int DELAY_TO_REACT_TO_CHANGES_MS = 200;

        /// <summary>
        /// Supplies the chart manager that displays AvoidRanges and the frequency step used when
        /// deriving calculation ranges.
        /// </summary>
        internal IntermodulationMainWndViewModel MainViewModel;

        /// <summary>
        /// Allowed ranges of the selected TV region, rebuilt by UpdateTvChannels; nothing here
        /// subscribes to it, so changing it does not recompute AvoidRanges.
        /// </summary>
        public readonly SourceList<RangeFreq> AllowedTvChannelsRanges;
        /// <summary>
        /// Ranges of TV channels the user has deselected; the selection handler keeps each range in
        /// it at most once.
        /// </summary>
        readonly SourceList<RangeFreq> _rangeTvChannelsAvoid;
        /// <summary>
        /// Gaps around a region's allowed TV ranges, each one an exclusion.
        /// </summary>
        readonly SourceList<RangeFreq> _regionAvoidRanges;

        /// <summary>
        /// ranges of all currently loaded scan (all blocks together)
        /// </summary>
        public readonly SourceList<RangeFreq> ScanRanges;

        /// <summary>
        /// Ranges where the user wants to calculate the frequencies to
        /// </summary>
        public readonly SourceList<RangeFreq> AllowedUserRanges;

        /// <summary>
        /// Ranges where the user does not want to calculate frequencies
        /// </summary>
        public readonly SourceList<RangeFreq> AvoidedUserRanges;

        /// <summary>
        /// Gaps outside the loaded scan, filled by AddScanRanges.
        /// </summary>
        readonly SourceList<RangeFreq> _noScanRanges;
        /// <summary>
        /// Gaps outside the allowed TX bands, filled by AddAllowedTxBands.
        /// </summary>
        readonly SourceList<RangeFreq> _noTxBandRanges;

        /// <summary>
        /// Gaps around the user's allowed ranges plus the user's explicit avoided ranges.
        /// </summary>
        readonly SourceList<RangeFreq> _userAvoidedRanges;
        /// <summary>
        /// Plain list, not observable, so UpdateWorkRange must call UpdateAvoidRanges itself after
        /// changing it.
        /// </summary>
        readonly List<RangeFreq> _userNoWorkRange;

        /// <summary>
        /// One IsSelected subscription per created TV channel, disposed when the channels are
        /// rebuilt.
        /// </summary>
        List<IDisposable>? _tvChannelsBindings;
        /// <summary>
        /// Subscription that keeps the selected/avoided channel counts and strings current;
        /// replaced on each UpdateTvChannels call.
        /// </summary>
        IDisposable? _tvChannelsSelectionDisposable;


        #region Properties
        [Reactive]
        public double FindSolutionsMinFreq { get; set; }

        [Reactive]
        public double FindSolutionsMaxFreq { get; set; }

        /// <summary>
        /// Channel view models for the current region; only channels from ranges flagged for
        /// frequency calculation are added.
        /// </summary>
        public SourceList<TvChViewModel> TvChannels { get; private set; }

        /// <summary>
        /// Sorted, non-overlapping union of all exclusions; the same list instance is cleared and
        /// refilled on every recompute, so holders of the reference see the new content.
        /// </summary>
        public List<RangeFreq> AvoidRanges { get; private set; }

        /// <summary>
        /// Gaps between AvoidRanges, named "1", "2", ... in ascending order; cleared and refilled
        /// by UpdateCalculationRanges.
        /// </summary>
        public ObservableCollection<RangeFreq> CalculationRanges { get; private set; }
        /// <summary>
        /// Set to 470 and 800 when there is nothing to avoid, otherwise to the bounds passed to
        /// UpdateCalculationRanges.
        /// </summary>
        public double CalculationMinimumFrequency { get; private set; }
        public double CalculationMaximumFrequency { get; private set; }

        [Reactive]
        public int CalculationRangesCount { get; private set; }

        [Reactive]
        public string CalculationRangesInfo { get; private set; }

        /// <summary>
        /// Refreshed only by the throttled selection subscription, so it lags a selection change by
        /// the throttle window.
        /// </summary>
        [Reactive]
        public int SelectedTvChannelsCount { get; private set; }

        [Reactive]
        public int AvoidTvChannelsCount { get; private set; }

        [Reactive]
        public string SelectedTvChannelsInfo { get; private set; }

        [Reactive]
        public string AvoidTvChannelsInfo { get; private set; }

        [Reactive]
        public int AllowedUserRangesCount { get; private set; }

        [Reactive]
        public int AvoidedUserRangesCount { get; private set; }

        [Reactive]
        public string AllowedUserRangesInfo { get; private set; }

        [Reactive]
        public string AvoidedUserRangesInfo { get; private set; }
        #endregion Properties

        /// <summary>
        /// Read-only view of the scan-gap exclusions.
        /// </summary>
        public IObservableList<RangeFreq> NoScanRanges => _noScanRanges;

        /// <summary>
        /// Every exclusion source recomputes AvoidRanges when it changes.
        /// </summary>
        public SolutionRangeManager( IntermodulationMainWndViewModel mainViewModel )
        {
            MainViewModel = mainViewModel;
            AllowedTvChannelsRanges = new SourceList<RangeFreq>();
            _rangeTvChannelsAvoid = new SourceList<RangeFreq>();
            _regionAvoidRanges = new SourceList<RangeFreq>();
            ScanRanges = new SourceList<RangeFreq>();
            AllowedUserRanges = new SourceList<RangeFreq>();
            AvoidedUserRanges = new SourceList<RangeFreq>();
            _noScanRanges = new SourceList<RangeFreq>();
            _noTxBandRanges = new SourceList<RangeFreq>();
            _userAvoidedRanges = new SourceList<RangeFreq>();
            _userNoWorkRange = new List<RangeFreq>();
            _tvChannelsBindings = new List<IDisposable>();
            TvChannels = new SourceList<TvChViewModel>();
            AvoidRanges = new List<RangeFreq>();
            CalculationRanges = new ObservableCollection<RangeFreq>();

            // Subscribe results are not kept, so these handlers stay attached as long as the lists
            // exist. Every change set a list emits, including each single Add inside the builder
            // loops, causes a full recompute.
            _noScanRanges.Connect().ForEachChange( OnNoScanRangesChanged ).Subscribe();
            _rangeTvChannelsAvoid.Connect().ForEachChange( OnTvChannelsAvoidChanged ).Subscribe();
            _regionAvoidRanges.Connect().ForEachChange( OnRegionAvoidRangesChanged ).Subscribe();
            _noTxBandRanges.Connect().ForEachChange( OnNoTxBandRangesChanged ).Subscribe();
            _userAvoidedRanges.Connect().ForEachChange( OnUserAvoidedRangesChanged ).Subscribe();
        }


        /// <summary>
        /// Rebuilds the TV channel list for a region. Old avoid entries, channel view models and
        /// all subscriptions are torn down first, so channels from the previous region can no
        /// longer add ranges to the avoid list. With a null region the channel list stays empty,
        /// and the region-derived ranges from the previous call are kept, because they are cleared
        /// only inside the non-null branch.
        /// </summary>
        public void UpdateTvChannels( ChTvRegion? region )
        {
            _rangeTvChannelsAvoid.Clear();

            _tvChannelsSelectionDisposable?.Dispose();

            TvChannels.Clear();

            foreach ( IDisposable item in _tvChannelsBindings! )
            {
                item?.Dispose();
            }
            _tvChannelsBindings.Clear();

            StringBuilder sb = new StringBuilder();

            if ( region != null )
            {
                _regionAvoidRanges.Clear();
                AllowedTvChannelsRanges.Clear();

                foreach ( var tvChRange in region.ChTvRanges )
                {
                    // Only ranges flagged for frequency calculation contribute channels and region
                    // exclusions; others are skipped entirely.
                    if ( tvChRange.UsedForFrequencyCalculation )
                    {
                        foreach ( var ch in tvChRange.Channels )
                        {
                            var tvChannelViewModel = new TvChViewModel( ch );
                            // Skip(1) drops the value WhenAnyValue emits on subscription, so the
                            // avoid list records only toggles made after creation. A channel
                            // created deselected adds no range until its selection changes.
                            _tvChannelsBindings.Add( tvChannelViewModel
                                .WhenAnyValue( x => x.IsSelected )
                                .Skip( 1 )
                                .Subscribe( x =>
                                {
                                    // Selecting removes the channel's range from the avoid list
                                    // and deselecting adds it; the containment checks prevent
                                    // duplicates. Each Add or Remove triggers a recompute through
                                    // the constructor's subscription.
                                    if ( x )
                                    {
                                        if ( IsTvChannelAddedToAvoidList( tvChannelViewModel ) )
                                        {
                                            _rangeTvChannelsAvoid.Remove( tvChannelViewModel.Range );
                                        }
                                    }
                                    else
                                    {
                                        if ( !IsTvChannelAddedToAvoidList( tvChannelViewModel ) )
                                        {
                                            _rangeTvChannelsAvoid.Add( tvChannelViewModel.Range );
                                        }
                                    }

                                } ) );

                            TvChannels.Add( tvChannelViewModel );
                        }
                        
                        // Builds the complement of the allowed ranges from 170 up to 1300, taking
                        // them in the order given. Example: converted allowed ranges 470–700 and
                        // 750–790 give exclusions 170–470, 700–750 and 790–1300. A first range
                        // starting at or below 170 produces no leading gap.
                        if ( tvChRange.AllowedRanges != null )
                        {
                            // Reset for each qualifying TV range, so each one builds its own
                            // complement over the full span.
                            double lastRange = 170.0;
                            foreach ( var allowedRange in tvChRange.AllowedRanges )
                            {
                                double allowedStart = DataConverter.FreqHzToMHz( allowedRange.Minimum );
                                if ( lastRange < allowedStart )
                                {
                                    Console.WriteLine( $"Excluded range by region selection: {lastRange}..{allowedStart};" );
                                    _regionAvoidRanges.Add( new RangeFreq( "AvoidRegionRange", lastRange, allowedStart ) );
                                }

                                // The stop becomes the start of the next gap; a following range
                                // that starts below it yields no gap.
                                lastRange = DataConverter.FreqHzToMHz( allowedRange.Maximum );
                                AllowedTvChannelsRanges.Add( new RangeFreq( "TV", allowedStart, lastRange ) );
                            }

                            // Closing gap from the last allowed stop to 1300; when that stop
                            // equals 1300 the entry has zero width and UpdateAvoidRanges drops it.
                            Console.WriteLine( $"Excluded range by region selection: {lastRange}..{1300.0};" );
                            _regionAvoidRanges.Add( new RangeFreq( "AvoidRegionRange", lastRange, 1300.0 ) );
                        }
                    }
                }
            }

            // Bind keeps a read-only collection that the subscriber reads. FilterOnObservable
            // re-evaluates when any channel's IsSelected changes. Throttle waits for 200 ms of
            // quiet before recounting, so selecting all channels at once updates the summary once.
            _tvChannelsSelectionDisposable = TvChannels.Connect()
                .ObserveOn( RxApp.MainThreadScheduler )
                .Bind( out ReadOnlyObservableCollection<TvChViewModel> tvChannels )
                .FilterOnObservable( x => x.WhenAnyValue( c => c.IsSelected ) )
                .Throttle( TimeSpan.FromMilliseconds( DELAY_TO_REACT_TO_CHANGES_MS ) )
                .Subscribe( x =>
                {
                    // Counts and summaries come from the whole bound collection, not from the
                    // throttled change set; both lazy queries are re-run by Count and by
                    // ChannelsToString.
                    var selected = tvChannels.Where( c => c.IsSelected );
                    var avoid = tvChannels.Where( d => !d.IsSelected );
                    SelectedTvChannelsCount = selected.Count();
                    AvoidTvChannelsCount = avoid.Count();

                    SelectedTvChannelsInfo = ChannelsToString( selected );
                    AvoidTvChannelsInfo = ChannelsToString( avoid );
                } );

        }

        /// <summary>
        /// Marks every channel selected; each channel's IsSelected subscription then removes its
        /// range from the avoid list.
        /// </summary>
        public void ClearAllTvChannelsSelections()
        {
            TvChannels.Items.ToList().ForEach(x => x.IsSelected = true);
        }

        bool IsTvChannelAddedToAvoidList( TvChViewModel tvChViewModel )
        {
            return _rangeTvChannelsAvoid.Items.Contains( tvChViewModel.Range );
        }

        /// <summary>
        /// Compresses channel indices, in the order given, into runs of consecutive numbers.
        /// Example: 21, 22, 23, 25, 27, 28 gives "21..23, 25, 27..28."; an empty sequence gives
        /// "-". Only an index exactly one above the current run end extends a run, so unsorted
        /// input splits into more runs.
        /// </summary>
        internal static string ChannelsToString( IEnumerable<TvChViewModel> channels )
        {
            StringBuilder sb = new StringBuilder();

            string result;
            if ( channels.Count() > 0 )
            {
                int from = channels.First().TvChannel.Index;
                int to = from;

                foreach ( var channel in channels.Skip( 1 ) )
                {
                    // Extends the run; otherwise the finished run is written and a new one starts
                    // at this index.
                    if ( channel.TvChannel.Index == to + 1 )
                    {
                        to = channel.TvChannel.Index;
                    }
                    else
                    {
                        if ( to == from )
                        {
                            sb.Append( $"{from}, " );
                        }
                        else
                        {
                            sb.Append( $"{from}..{to}, " );
                        }
                        
                        from = channel.TvChannel.Index;
                        to = from;
                    }
                }
                // Writes the last run, which the loop never flushes.
                if ( to == from )
                {
                    sb.Append( $"{from}, " );
                }
                else
                {
                    sb.Append( $"{from}..{to}, " );
                }

                result = sb.ToString();
                // Removes the trailing ", " left by the last append, then ends the text with a
                // period.
                result = result.Substring( 0, result.Length - 2 );
                result += ".";
            }
            else
            {
                result = "-";
            }
            return result;
        }

        /// <summary>
        /// Replaces the scan ranges and rebuilds the scan-gap exclusions, taking the ranges in the
        /// order given. Null or empty input leaves both lists empty, so no scan exclusion applies.
        /// Example: blocks 400–600 and 650–900 give exclusions 170–400, 600–650 and 900–1300.
        /// </summary>
        public void AddScanRanges( List<RangeFreq>? ranges )
        {
            ScanRanges.Clear();

            // Clearing this list triggers a recompute; ScanRanges is not observed here.
            _noScanRanges.Clear();
            if ( ( ranges != null ) && ( ranges.Count > 0 ) )
            {
                ScanRanges.AddRange( ranges );

                double startScanFrq = 170.0;

                foreach ( var item in ranges )
                {
                    double itemStartFrq = item.StartFreq;
                    if ( startScanFrq < itemStartFrq )
                    {
                        Console.WriteLine( $"Excluded range by loaded scan: {startScanFrq}..{itemStartFrq};" );
                        _noScanRanges.Add( new RangeFreq( NO_SCAN_RANGE, startScanFrq, itemStartFrq ) );
                    }
                    // A block starting before the previous stop yields no gap.
                    startScanFrq = item.StopFreq;
                }

                Console.WriteLine( $"Excluded range by loaded scan: {startScanFrq}..{1300.0};" );
                _noScanRanges.Add( new RangeFreq( NO_SCAN_RANGE, startScanFrq, 1300.0 ) );
            }
        }

        /// <summary>
        /// Triggers a recompute without the scan gaps while ScanRanges keeps its items.
        /// </summary>
        public void ClearNoScanRanges()
        {
            _noScanRanges.Clear();
        }

        /// <summary>
        /// Important to not generate wrong results!
        /// Provides allowed tx band: we must avoid calculate results outside those ranges
        /// </summary>
        /// <param name="ranges"></param>
        public void AddAllowedTxBands( List<Range>? ranges )
        {
            // Same complement as AddScanRanges, over Min and Max: bands 470–700 and 800–862
            // exclude 170–470, 700–800 and 862–1300. Null or empty input removes every TX-band
            // exclusion.
            _noTxBandRanges.Clear();
            if ( ( ranges != null ) && ( ranges.Count > 0 ) )
            {
                double lastBand = 170.0;

                foreach ( var item in ranges )
                {
                    if ( lastBand < item.Min )
                    {
                        Console.WriteLine( $"Excluded range by TX band selection: {lastBand}..{item.Min};" );
                        _noTxBandRanges.Add( new RangeFreq( "AvoidTxBandRange", lastBand, item.Min ) );
                    }
                    lastBand = item.Max;
                }

                Console.WriteLine( $"Excluded range by TX band selection: {lastBand}..{1300.0};" );
                _noTxBandRanges.Add( new RangeFreq( "AvoidTxBandRange", lastBand, 1300.0 ) );
            }
        }

        /// <summary>
        /// Rebuilds user-derived exclusions from the gaps around the allowed ranges plus the
        /// explicit avoided ranges. With null data both public user lists are emptied and the
        /// method returns before the counts and summary strings are set.
        /// </summary>
        public void UpdateUserRanges( UserRangesData? data )
        {
            _userAvoidedRanges.Clear();

            if ( data == null )
            {
                AvoidedUserRanges.Clear();
                AllowedUserRanges.Clear();
                return;
            }

            AllowedUserRanges.Clear();

            // Example: a single allowed range 500–600 excludes 170–500 and 600–1300. Without
            // allowed ranges this source adds no gap exclusions.
            if ((data.AllowedRanges != null) && data.AllowedRanges.Count > 0)
            {
                AllowedUserRanges.AddRange( data.AllowedRanges );

                double startScanFrq = 170.0;

                foreach ( var item in (data.AllowedRanges) )
                {
                    double itemStartFrq = item.StartFreq;
                    if ( startScanFrq < itemStartFrq )
                    {
                        Console.WriteLine( $"Excluded range by user range selection: {startScanFrq}..{itemStartFrq};" );
                        _userAvoidedRanges.Add( new RangeFreq( "AvoidUserRange", startScanFrq, itemStartFrq ) );
                    }
                    startScanFrq = item.StopFreq;
                }

                Console.WriteLine( $"Excluded range by user range selection: {startScanFrq}..{1300.0};" );
                _userAvoidedRanges.Add( new RangeFreq( "AvoidUserRange", startScanFrq, 1300.0 ) );
            }


            AvoidedUserRanges.Clear();
            if ( ( data != null ) )
            {
                if ( ( data.AvoidedRanges?.Count > 0 ) )
                {
                    // Explicit avoided ranges go into the internal list, where they trigger a
                    // recompute, and into the public list that AvoidedUserRangesCount reads.
                    _userAvoidedRanges.AddRange( data.AvoidedRanges );
                    AvoidedUserRanges.AddRange( data.AvoidedRanges );
                }
            }

            AllowedUserRangesCount = AllowedUserRanges.Count;
            AvoidedUserRangesCount = AvoidedUserRanges.Count;

            // One line per range from its ToString, or "-" when there are none.
            StringBuilder sb = new StringBuilder();
            if ( data.AllowedRanges?.Count > 0 )
            {
                foreach ( var range in data.AllowedRanges )
                {
                    sb.AppendLine( range.ToString() );
                }
            }
            else
            {
                sb.Append( "-" );
            }

            AllowedUserRangesInfo = sb.ToString();

            sb.Clear();

            if ( data.AvoidedRanges?.Count > 0 )
            {
                foreach ( var range in data.AvoidedRanges )
                {
                    sb.AppendLine( range.ToString() );
                }
            }
            else
            {
                sb.Append( "-" );
            }
            AvoidedUserRangesInfo = sb.ToString();
        }

        /// <summary>
        /// Limits calculation to min..max by excluding 170–min and max–1300; when min is not below
        /// max, no work-range exclusion is kept. Example: 470 and 790 add exclusions 170–470 and
        /// 790–1300.
        /// </summary>
        public void UpdateWorkRange( double min, double max )
        {
            _userNoWorkRange.Clear();
            if ( min < max )
            {
                _userNoWorkRange.Add( new RangeFreq( "work", 170.0, min ) );
                _userNoWorkRange.Add( new RangeFreq( "work", max, 1300.0 ) );
            }

            UpdateAvoidRanges();
        }

        /// <summary>
        /// Gathers every exclusion source: scan gaps, work range, deselected TV channels, region
        /// gaps, TX-band gaps and user exclusions. It drops zero-width ranges, sorts by start and
        /// merges overlaps into AvoidRanges, then refreshes the chart and CalculationRanges.
        /// </summary>
        private void UpdateAvoidRanges()
        {
            Console.WriteLine( "UpdateAvoidRanges..." );

            AvoidRanges.Clear();
            List<RangeFreq> all = new List<RangeFreq>( _noScanRanges.Items );
            all.AddRange( _userNoWorkRange );
            all.AddRange( _rangeTvChannelsAvoid.Items );
            all.AddRange( _regionAvoidRanges.Items );
            all.AddRange( _noTxBandRanges.Items );
            all.AddRange( _userAvoidedRanges.Items );

            // Zero-width ranges come from closing gaps that start exactly at 1300 in the builder
            // methods.
            all.RemoveMany( all.Where( x => x.StartFreq == x.StopFreq ).ToList() );

            all = all.OrderBy( r => r.StartFreq ).ToList();

            Console.WriteLine( $"\tordered ranges:" );
            foreach ( var r in all )
            {
                Console.WriteLine( $"\t\t{r}" );
            }

            if ( all.Count > 0 )
            {
                RangeFreq merged = new RangeFreq( all[ 0 ] );
                foreach ( var nextRange in all.Skip( 1 ) )
                {
                    // Ranges that overlap or touch are joined, keeping the larger stop. Example:
                    // 170–470, 460–500 and 500–520 merge into 170–520, while a following 600–700
                    // starts a new range.
                    if ( nextRange.StartFreq <= merged.StopFreq )
                    {
                        merged.StopFreq = Math.Max( merged.StopFreq, nextRange.StopFreq );
                    }
                    else
                    {
                        AvoidRanges.Add( merged );
                        merged = new RangeFreq( nextRange );
                    }
                }
                AvoidRanges.Add( merged );
            }

            Console.WriteLine( $"\tMerged ranges:" );
            foreach ( var r in AvoidRanges )
            {
                Console.WriteLine( $"\t\t{r}" );
            }

            // The chart receives the same list instance that was just rebuilt.
            MainViewModel.ChartManager.UpdateAvoidRangesView( AvoidRanges );

            // Calculation ranges always use the fixed 170–1300 span and the main view model's
            // current frequency step.
            UpdateCalculationRanges( AvoidRanges, 170.0, 1300.0, MainViewModel.FrequencyStep );
        }

        /// <summary>
        /// Turns sorted, non-overlapping avoid ranges into the gaps between them. Example with min
        /// 170, max 1300 and step 1: avoid 170–470, 600–610 and 700–1300 give "1" 470–600 and "2"
        /// 610–700. No leading or trailing range is added, because the first start equals min and
        /// the last stop equals max.
        /// </summary>
        public void UpdateCalculationRanges( List<RangeFreq> avoidRanges, double min, double max, double step )
        {
            int idx = 1;
            CalculationRanges.Clear();

            // With nothing to avoid, the result is the fixed range 470–800, not min..max.
            if ( avoidRanges.Count == 0 )
            {
                CalculationRanges.Add( new RangeFreq( $"{idx++}", 470.0, 800.0 ) );
                CalculationMinimumFrequency = 470.0;
                CalculationMaximumFrequency = 800.0;
            }
            else
            {
                // Leading gap from min to the first avoid start; unlike inner gaps, its width is
                // not compared with the step.
                if ( ( avoidRanges.Count > 0 ) && ( avoidRanges[ 0 ].StartFreq > min ) )
                {
                    CalculationRanges.Add( new RangeFreq( $"{idx++}", min, Math.Round( avoidRanges[ 0 ].StartFreq, 3 ) ) );
                }

                for ( int i = 0; i < avoidRanges.Count - 1; i++ )
                {
                    var stop = avoidRanges[ i ].StopFreq;
                    var next = avoidRanges[ i + 1 ].StartFreq;

                    // An inner gap is kept only if it is wider than one step: with step 1, a stop
                    // of 600 and a next start of 601 give no range, because 601 is not below 601.
                    if ( ( stop + step ) < next )
                    {
                        CalculationRanges.Add( new RangeFreq( $"{idx++}", Math.Round( stop, 3 ), Math.Round( next, 3 ) ) );
                    }
                }

                // Trailing gap from the last avoid stop up to max, also without a step check.
                if ( ( avoidRanges.Count > 0 ) && ( avoidRanges.Last().StopFreq < max ) )
                {
                    CalculationRanges.Add( new RangeFreq( $"{idx++}", Math.Round( avoidRanges.Last().StopFreq, 3 ), max ) );
                }

                CalculationMinimumFrequency = min;
                CalculationMaximumFrequency = max;
            }


            // Count and text are refreshed on every call, with one "range MHz" line per
            // calculation range.
            CalculationRangesCount = CalculationRanges.Count;

            var sb = new StringBuilder();
            foreach ( var range in CalculationRanges )
            {
                sb.AppendLine( $"{range} MHz" );
            }
            CalculationRangesInfo = sb.ToString();
        }

        /// <summary>
        /// Each handler ignores the change details and recomputes everything from scratch.
        /// </summary>
        private void OnNoScanRangesChanged( Change<RangeFreq> change )
        {
            UpdateAvoidRanges();
        }

        private void OnTvChannelsAvoidChanged( Change<RangeFreq> change )
        {
            UpdateAvoidRanges();
        }

        private void OnRegionAvoidRangesChanged( Change<RangeFreq> change )
        {
            UpdateAvoidRanges();
        }

        private void OnNoTxBandRangesChanged( Change<RangeFreq> change )
        {
            UpdateAvoidRanges();
        }

        private void OnUserAvoidedRangesChanged( Change<RangeFreq> change )
        {
            UpdateAvoidRanges();
        }
    }
}
