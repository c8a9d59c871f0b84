/*
 * Holds the plain data and display types of the intermodulation screens. `FrequencyDragAdorner`
 * draws the floating label shown while solutions are dragged, built from a `FrequencyDragData`.
 * Several item classes pair an enum or number with the text a combo box shows through `ToString`.
 * `ProtectionLevelData` carries the intermodulation criteria and builds the preset values for the
 * named protection levels, and the remaining classes carry frequency lists, ranges and header text
 * between windows and view models.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;
using Wpf_SelvaVio.Intermodulation.ViewModels;
using Wpf_SelvaVio.Intermodulation.Models;
using Wpf_SelvaVio.Frequency_Tool;

namespace Wpf_SelvaVio.Intermodulation
{
    public class FrequencyDragData
    {
        public List<SolutionViewModel> Records { get; private set; }
        public bool AreGrouped { get; private set; }
        public FrequencyDragData(List<SolutionViewModel> records, bool areGrouped)
        {
            Records = records;
            AreGrouped = areGrouped;
        }
    }
    /// <summary>
    /// A semi-transparent label that follows the pointer during a drag. It lists one frequency per
    /// dragged record and is moved through its offsets.
    /// </summary>
    class FrequencyDragAdorner : Adorner
    {
        System.Windows.Controls.Border child;
        double offsetLeft = 0;
        double offsetTop = 0;
        /// <summary>
        /// When `AreGrouped` is true, `data.Records` must hold at least one record, because the
        /// background is taken from the first one.
        /// </summary>
        public FrequencyDragAdorner(UIElement adornedElement, FrequencyDragData data) : base(adornedElement)
        {
            var child = new System.Windows.Controls.Border
            {
                BorderBrush = (System.Windows.Media.Brush)Application.Current.Resources["ForegroundControlBrush"],
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(5),
                IsHitTestVisible = false
            };
            var lbl = new System.Windows.Controls.TextBlock
            {
                Text = "",
                TextAlignment = TextAlignment.Right,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                Foreground = (System.Windows.Media.Brush)Application.Current.Resources["ForegroundControlBrush"],
                Margin = new Thickness(15, 5, 5, 5),
                IsHitTestVisible = false
            };
            // Builds one line per record, such as "470 KHz", and adds a newline only between
            // lines, never before the first.
            foreach (var item in data.Records)
            {
                if (!string.IsNullOrEmpty(lbl.Text))
                {
                    lbl.Text += Environment.NewLine;
                }
                lbl.Text += $"{ DataConverter.FreqHzToKHz(item.Solution.Frequency, 3) } KHz";
            }
            // Grouped records keep the first record's background colour. Ungrouped ones get dark
            // grey with black text.
            if (data.AreGrouped)
            {
                child.Background = data.Records[0].Background;
            }
            else
            {
                child.Background = System.Windows.Media.Brushes.DarkGray;
                lbl.Foreground = System.Windows.Media.Brushes.Black;
            }
            child.Child = lbl;
            this.child = child;
            this.Opacity = 0.9;
            // Hit testing is off so that drag-over and drop events reach the elements under the
            // pointer instead of the adorner.
            IsHitTestVisible = false;
            IsEnabled = false;
        }

        /// <summary>
        /// The offset translation is added after the base transform, so the label moves by (left,
        /// top) from the adorned element's own placement.
        /// </summary>
        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            result.Children.Add(new TranslateTransform(offsetLeft, offsetTop));
            return result;
        }

        public double OffsetLeft
        {
            get { return offsetLeft; }
            set
            {
                offsetLeft = value;
                UpdateLocation();
            }
        }

        /// <summary>
        /// Sets both offsets with a single layer update, instead of the two updates the separate
        /// setters would cause.
        /// </summary>
        public void SetOffsets(double left, double top)
        {
            offsetLeft = left;
            offsetTop = top;
            UpdateLocation();
        }

        public double OffsetTop
        {
            get { return offsetTop; }
            set
            {
                offsetTop = value;
                UpdateLocation();
            }
        }

        /// <summary>
        /// The border is the adorner's only visual child, so its size becomes the adorner's size.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            child.Measure(constraint);
            return child.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            child.Arrange(new Rect(finalSize));
            return finalSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            return child;
        }

        protected override int VisualChildrenCount => 1;

        /// <summary>
        /// Asks the adorner layer to lay out this element's adorners again, so the new offsets
        /// show. Before the adorner is added to a layer, its parent is null and nothing happens.
        /// </summary>
        private void UpdateLocation()
        {
            AdornerLayer adornerLayer = this.Parent as AdornerLayer;
            if (adornerLayer != null)
                adornerLayer.Update(AdornedElement);
        }
    }
    public class CoordinationHeaderData
    {
        public string Author { get; set; }
        public string Place { get; set; }
        public string Notes { get; set; }
    }
    /// <summary>
    /// `ProtectionLevelData` is created with the object and cannot be replaced, so it is never
    /// null.
    /// </summary>
    public class CustomProtectionLevelData
    {
        public ProtectionLevelData ProtectionLevelData { get; private set; } = new ProtectionLevelData();
        public double FrequencyStepKHz;
    }
    public class ProtectionLevelItem
    {
        public ProtectionLevel Level { get; private set; }
        public string Name { get; private set; }

        public ProtectionLevelItem(ProtectionLevel level, string name)
        {
            Level = level;
            Name = name;
        }

        public override string ToString()
        {
            return Name;
        }
    }
    public class ModulationItem
    {
        public Modulation Modulation { get; private set; }
        public string Name { get; private set; }

        public ModulationItem(Modulation modulation, string name)
        {
            Modulation = modulation;
            Name = name;
        }

        public override string ToString()
        {
            return Name;
        }
    }
    /// <summary>
    /// `Value` times 1000, rounded to 3 decimals, gives the display text. For example, 0.0125
    /// becomes "12.5 KHz".
    /// </summary>
    public class FrequencyStepItem
    {
        public double Value { get; private set; }
        public string Name { get; private set; }

        public FrequencyStepItem(double value)
        {
            Value = value;
            Name = $"{ Math.Round(Value * 1000.0, 3) } KHz";
        }
        public override string ToString()
        {
            return Name;
        }
    }
    public class DeviceTypeItem
    {
        public TxType TxType { get; private set; }
        public string Name { get; private set; }
        public DeviceTypeItem(TxType txType, string name)
        {
            TxType = txType;
            Name = name;
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }
    public class CalculationData
    {
        public int OtherCarrier { get; internal set; }
        public int Intermod2Tx { get; internal set; }
        public int Intermod3Tx { get; internal set; }
        public int AvoidCarrier { get; internal set; }
        public int ForbiddenArea { get; internal set; }
        public int InterGapBandWidth { get; internal set; }
    }
    public class UserRangesData
    {
        /// <summary>
        /// Both lists stay null until they are set.
        /// </summary>
        public List<RangeFreq> AllowedRanges { get; internal set; }
        public List<RangeFreq> AvoidedRanges { get; internal set; }
    }
    public class FrequencyViewModel : ReactiveUI.ReactiveObject
    {
        [ReactiveUI.Fody.Helpers.Reactive] public int FrequencyKHz { get; set; }
        public override string ToString()
        {
            return $"{FrequencyKHz} KHz";
        }
        /// <summary>
        /// A new row starts at 470000 kHz.
        /// </summary>
        public FrequencyViewModel()
        {
            FrequencyKHz = 470_000;
        }
    }
    public class FrequenciesData
    {
        public List<FrequencyViewModel> ImposedFrequencies { get; internal set; }
        public List<FrequencyViewModel> AvoidedFrequencies { get; internal set; }
    }
    public class ProtectionLevelData
    {
        public double ChannelsSpacing { get; set; }
        public double Tx2Intermodulation { get; set; }
        public double Tx3Intermodulation { get; set; }
        public double AvoidCarrier { get; set; }
        public double ForbiddenArea { get; set; }
        public double TvIntergapBw { get; set; }

        /// <summary>
        /// The criteria (kHz) of a preset protection level: carrier spacing, 2-Tx and 3-Tx spreads
        /// and the distance from avoided carriers; null for Custom and None. Forbidden area and TV
        /// intergap bandwidth are left to the custom criteria.
        /// </summary>
        public static ProtectionLevelData ForLevel(ProtectionLevel level)
        {
            // layout not in the code: the values of the preset levels, from the most protective
            // (Robust) to the one giving most frequencies.
            switch (level)
            {
                // From Robust to MoreFreqLinear, every criterion shrinks or stays the same:
                // spacing goes 400, 300, 250, 200. `AvoidCarrier` always equals `ChannelsSpacing`,
                // and `ForbiddenArea` and `TvIntergapBw` stay at 0.
                case ProtectionLevel.Robust:
                    return new ProtectionLevelData { ChannelsSpacing = 400, Tx2Intermodulation = 150, Tx3Intermodulation = 100, AvoidCarrier = 400 };
                case ProtectionLevel.Standard:
                    return new ProtectionLevelData { ChannelsSpacing = 300, Tx2Intermodulation = 100, Tx3Intermodulation = 50, AvoidCarrier = 300 };
                case ProtectionLevel.MoreFreq:
                    return new ProtectionLevelData { ChannelsSpacing = 250, Tx2Intermodulation = 75, Tx3Intermodulation = 25, AvoidCarrier = 250 };
                case ProtectionLevel.MoreFreqLinear:
                    return new ProtectionLevelData { ChannelsSpacing = 200, Tx2Intermodulation = 50, Tx3Intermodulation = 25, AvoidCarrier = 200 };
                // Any level without a preset, Custom included, gets null, so callers must check
                // for it.
                default:
                    return null;
            }
        }
    }
    public class ScanItemViewModel
    {
        public string Name { get; set; }
        public bool IsDeletable { get; set; }
        public string FilePath { get; set; }
        public ScanItemType Type { get; set; }
    }
}
