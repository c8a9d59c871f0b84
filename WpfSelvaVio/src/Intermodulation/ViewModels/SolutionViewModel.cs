/*
 * Wraps one FrequencySolution as a list row, turning its frequency and noise level into display
 * strings and choosing text colors. Each derived property is an ObservableAsPropertyHelper fed by
 * WhenAnyValue. It recomputes when the solution, the row background or the shared
 * IInterModulationData settings change. Most of these pipelines move to the main thread before
 * producing a value.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using System;
using System.Linq;
using System.Reactive.Linq;
using Wpf_SelvaVio.Intermodulation.Models;
using System.Windows.Media;

namespace Wpf_SelvaVio.Intermodulation.ViewModels
{
    public class SolutionViewModel : ViewModelBase
    {        
        private IInterModulationData _interModulationData;

        private ObservableAsPropertyHelper<string> _frequencyView;
        private ObservableAsPropertyHelper<string> _noiseLevelView;
        private ObservableAsPropertyHelper<Brush> _foreground;
        private ObservableAsPropertyHelper<Brush> _noiseLevelForeground;

        [Reactive] public Brush Background { get; internal set; }
        [Reactive] public bool IsSelected { get; set; }
        [Reactive] public bool IsVisible { get; set; }
        public FrequencySolution Solution { get; private set; }
        public string FrequencyView => _frequencyView.Value;
        public string NoiseLevelView => _noiseLevelView.Value;
        public Brush Foreground => _foreground.Value;
        public Brush NoiseLevelForeground => _noiseLevelForeground.Value;

        public SolutionViewModel(FrequencySolution solution, Brush background)
        {
            IsVisible = true;
            this.Solution = solution;
            this.Background = background;

            // Resolved from the Splat service locator; the noise pipelines below read its
            // ScanYAxis and ExclusionThreshold.
            _interModulationData = Locator.Current.GetService<IInterModulationData>();

            _frequencyView =
                    this.WhenAnyValue(x => x.Solution.Frequency)
                    .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                    .Select(x => $"{DataConverter.FreqHzToKHz(x, 3)}")
                    .ToProperty(this, x => x.FrequencyView);

            // A missing level gives an empty string. In dBµV, levels below -10 are hidden, so -12
            // shows nothing, while in dBm -12 gives "-12 dBm". Any other axis value shows nothing.
            _noiseLevelView =
                this.WhenAnyValue(x => x.Solution.NoiseLevel)
                .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                .Select(x =>
                {
                    if (x.HasValue)
                    {
                        switch (_interModulationData.ScanYAxis)
                        {
                            case ScanYAxis.dBuV:
                                if (x >= -10)
                                    return $"{x} dBµV";
                                break;
                            case ScanYAxis.dBm:
                                return $"{x} dBm";
                        }
                    }

                    return string.Empty;
                })
                .ToProperty(this, x => x.NoiseLevelView);

            // Fires once on subscription and again whenever the axis unit changes, each time
            // calling UpdateNoiseLevel on the wrapped solution.
            this.WhenAnyValue(x => x._interModulationData.ScanYAxis)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                    // Update the noise level strings on the solutions.
                    Solution.UpdateNoiseLevel();
                });

            // Orange marks levels at or within 3 of the exclusion threshold: with a threshold of
            // 20, level 17 is orange and 16 stays white. A missing level is always white.
            _noiseLevelForeground =
                this.WhenAnyValue(x => x.Solution.NoiseLevel, x => x._interModulationData.ExclusionThreshold)
                .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                .Select(x =>
                {
                    Brush brush = Brushes.White;

                    if (x.Item1.HasValue &&
                        x.Item1 >= x.Item2 - 3)
                    {
                        brush = Brushes.Orange;
                    }

                    return brush;
                })
                .ToProperty(this, x => x.NoiseLevelForeground);

            // Picks readable text for the background. This pipeline has no ObserveOn, so it runs
            // on the thread that sets Background.
            _foreground =
                this.WhenAnyValue(x => x.Background)
                .Select(x =>
                {
                    // This is a reference comparison, so only the shared Brushes.Transparent
                    // instance matches here.
                    if (x == Brushes.Transparent)
                    {
                        return Brushes.White;
                    }
                    else if (x is SolidColorBrush brush)
                    {
                        System.Windows.Media.Color color = brush.Color;

                        // Text turns black when the integer average of the channels is above 200:
                        // R = G = B = 210 averages 210 and gives black, while 200 each stays
                        // white.
                        return (color.R + color.B + color.G) / 3 > 200 ? new SolidColorBrush(Colors.Black)
                                                                       : new SolidColorBrush(Colors.White);
                    }

                    return Brushes.White;
                }).ToProperty(this, x => x.Foreground);
        }
    }
}
