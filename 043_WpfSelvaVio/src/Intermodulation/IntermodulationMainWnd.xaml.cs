using DynamicData;
using DynamicData.Binding;
using Path = System.IO.Path;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Wpf_SelvaVio.Plugin;
using Wpf_SelvaVio.Intermodulation.ViewModels;
using Wpf_SelvaVio.UC;
using Xceed.Wpf.Toolkit;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using ColorPicker = Xceed.Wpf.Toolkit.ColorPicker;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using Wpf_SelvaVio.Frequency_Tool;


namespace Wpf_SelvaVio.Intermodulation
{
    /// <summary>
    /// Wpf_SelvaVio.Intermodulation.IntermodulationMainWnd 的交互逻辑
    /// </summary>
    public partial class IntermodulationMainWnd : ReactiveUI.ReactiveWindow<Wpf_SelvaVio.Intermodulation.ViewModels.IntermodulationMainWndViewModel>
    {
        /// <summary>
        /// Drag-and-drop format of solutions dragged from a solutions table (FrequencyDragData).
        /// </summary>
        public const string DRAG_ASSIGN_FREQ = "DRAG_ASSIGN_FREQ"; // layout not in the code: the format name is the constant's name
        private Dictionary<String, List<RangeFreq>> _ChannelsFreq;
        private List<RangeFreq> _AvoidEditRange;
        private List<double> ListFreqFoundMhz;
        private int _SpuriousSelValue;
        private int _ProtectionSelValue;
        private int _ChCenterSelValue;
        private int _ChIncrValue;
        /// <summary>
        /// ChCenterIndex stores its value in this field. _CenterChIndex below is a separate field,
        /// so writing one never changes the other.
        /// </summary>
        private int _ChCenterIndex;
        private bool _IntergOnly;
        private bool _IntergFirst;
        private bool _CenterCh;
        private int _itercount = 0 ;
        private Thread _threadRunCalculation;
        private Intermodulation _ActiveInterm = null;
        private int _CenterChIndex;
        private int _CenterChIncr;
        List<RangeFreq> RetSolutionsRanges;
        List<RangeFreq> RetAvoidRanges;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The event is raised only when at least one handler is attached; with none, the call does
        /// nothing.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        private DispatcherTimer _tmrInitDevices;
        private WindowOpenData _wodTvChannels = null;
        private WindowOpenData _wodUserRanges = null;
        private WindowOpenData _wodCustomProtectionLevel = null;
        
        private FrequencyDragAdorner _dragAdorner;
        private AdornerLayer _layer;
        private FrequencyDragData _dragData;
        private DeviceControllerChannelViewModel _dragTargetChannel;
        private System.Windows.Point _startReorderDragPosition;
        private Abt.Controls.SciChart.IViewportManager _viewportManager;
        private string SelRegion;

        public IntermodulationMainWnd()
        {
            InitializeComponent();
            DataContext = ViewModel = new IntermodulationMainWndViewModel();
        }

        /// <summary>
        /// Called by MainWindow when the window closes, before it reads the values below back.
        /// The plain view has no controls of its own whose state would go into them.
        /// </summary>
        public void SaveControls()
        {
        }
        /// <summary>
        /// This only exposes the _viewportManager field. There is no setter, so the manager cannot
        /// be replaced through this property.
        /// </summary>
        public Abt.Controls.SciChart.IViewportManager ViewportManager
        {
            get { return _viewportManager; }
        }

        /// <summary>
        /// Region has no field of its own. It reads and writes SelRegion, so the two names always
        /// hold the same value.
        /// </summary>
        public string Region
        {
            get
            {
                return SelRegion;
            }
            set
            {
                SelRegion = value;
            }
        }
        /// <summary>
        /// This setter and the ones below only store the value. None of them raises
        /// PropertyChanged.
        /// </summary>
        public int SpuriousSelValue
        {
            get
            {
                return _SpuriousSelValue;
            }
            set
            {
                _SpuriousSelValue = value;
            }
        }
        public int ProtectionSelValue
        {
            get
            {
                return _ProtectionSelValue;
            }
            set
            {
                _ProtectionSelValue = value;
            }
        }
        /// <summary>
        /// This writes _ChCenterIndex, not _CenterChIndex.
        /// </summary>
        public int ChCenterIndex
        {
            get
            {
                return _ChCenterIndex;
            }
            set
            {
                _ChCenterIndex = value;
            }
        }
        public int ChCenterSelValue
        {
            get
            {
                return _ChCenterSelValue;
            }
            set
            {
                _ChCenterSelValue = value;
            }
        }
        public int ChIncrValue
        {
            get
            {
                return _ChIncrValue;
            }
            set
            {
                _ChIncrValue = value;
            }
        }
        /// <summary>
        /// IntergOnly and IntergFirst are independent flags here. Nothing in this class stops both
        /// from being true at once.
        /// </summary>
        public bool IntergOnly
        {
            get
            {
                return _IntergOnly;
            }
            set
            {
                _IntergOnly = value;
            }
        }
        public bool IntergFirst
        {
            get
            {
                return _IntergFirst;
            }
            set
            {
                _IntergFirst = value;
            }
        }
        public bool CenterCh
        {
            get
            {
                return _CenterCh;
            }
            set
            {
                _CenterCh = value;
            }
        }
    }
}
