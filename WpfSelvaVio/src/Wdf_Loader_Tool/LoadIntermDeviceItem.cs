/*
 * Holds the display and run state of one device row in a WPF loading list, and raises
 * PropertyChanged on every property set so that bound controls refresh. Several setters derive
 * other values through the public setters, so one assignment can raise several notifications.
 * RunPercentage fills RunProgrContent, RunSuccess picks RunStatusForeground, and ActActivity fills
 * the ActInfo row. GroupIndex, SelectedGroup and OutsideRangeOpt, read together with
 * TableVisibility, decide CheckEnabled. The device, connection and identity properties are stored
 * as given and affect nothing else here.
 */
using System.Collections.Generic;
using System.ComponentModel;
using SeldeVo;
using static SeldeVo.ActivityMgr;
using Norberio.Physical;
using System.Windows.Media;
using System.Windows;

namespace Wpf_SelvaVio.Wdf_Loader_Tool
{
    /// <summary>
    /// Represents a device item in the loading UI.
    /// </summary>
    public class LoadIntermDeviceItem : INotifyPropertyChanged
    {
        private bool _Selected;
        /// <summary>
        /// The SelectedGroup and OutsideRangeOpt setters overwrite this, so a value set directly
        /// through CheckEnabled lasts only until one of them is set.
        /// </summary>
        private bool _CheckEnabled;
        private string _TextConnection;
        private ConnectionData _ConnectionData;
        private string _IDDevice;
        private WDevice _Device;
        private string _DeviceName;
        private string _Serial;
        private string _Version;
        private List<string> _Action;
        /// <summary>
        /// Replacing the list does not change SelectedGroup or GroupIndex; the new list only takes
        /// effect at the next GroupIndex set.
        /// </summary>
        private List<string> _GroupList;
        private string _SelectedGroup;
        private int _RunPercentage;
        private bool? _RunSuccess;
        private Activity _ActActivity;
        private Window _ActOwner;
        /// <summary>
        /// -1 means no group is chosen; GroupList may not be filled yet.
        /// </summary>
        private int _GroupIndex = -1;
        /// <summary>
        /// A new item starts collapsed and stays hidden until ItemVisibility is set.
        /// </summary>
        private Visibility _ItemVisibility = Visibility.Collapsed;
        private Brush _ItemBrush = Brushes.Transparent;
        /// <summary>
        /// Both flags start true, and nothing in this class changes them.
        /// </summary>
        private bool _isLocked = true;
        private bool _isHidden = true;
        private string _RunInfo = "Status:";
        private string _RunProgrContent = "";
        /// <summary>
        /// Black matches the colour RunSuccess sets for null, so a new item looks the same as one
        /// reset to null.
        /// </summary>
        private Brush _RunStatusForeground = Brushes.Black;
        /// <summary>
        /// Both stay empty until ActActivity is set to one of the three job types with an info row.
        /// </summary>
        private string _ActInfo = "";
        private string _ActDataInfo = "";
        private Visibility _ActInfoVisibility = Visibility.Collapsed;
        /// <summary>
        /// While this stays collapsed, a selected group alone is enough for CheckEnabled.
        /// </summary>
        private Visibility _TableVisibility = Visibility.Collapsed;
        /// <summary>
        /// Starts at -1 so that, while the table is shown, CheckEnabled stays false until a
        /// positive option is set.
        /// </summary>
        private int _OutsideRangeOpt = -1;
        private bool _ActBrowseEnable = true;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Each setter passes its own property name as a string literal, so renaming a property
        /// means changing that string too; otherwise bindings stop updating.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            // Null until a binding or other listener subscribes.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public bool Selected
        {
            get { return _Selected; }
            // Like every setter here, this raises PropertyChanged even when the new value equals
            // the old one.
            set { _Selected = value; OnPropertyChanged("Selected"); }
        }

        public bool CheckEnabled
        {
            get { return _CheckEnabled; }
            set { _CheckEnabled = value; OnPropertyChanged("CheckEnabled"); }
        }
        
        public int RunPercentage
        {
            get { return _RunPercentage; }
            set 
            { 
                _RunPercentage = value;
                // Zero or below shows no text at all; 37 shows "37%".
                if (_RunPercentage > 0)
                {
                    // {0:0} prints the integer with no decimals, and no upper limit is applied, so
                    // 150 shows "150%". RunProgrContent is notified before RunPercentage.
                    RunProgrContent = string.Format("{0:0}%", _RunPercentage);
                }
                else
                {
                    RunProgrContent = "";
                }
                OnPropertyChanged("RunPercentage"); 
            }
        }
        public int OutsideRangeOpt
        {
            get {return _OutsideRangeOpt;}
            set 
            {   
                _OutsideRangeOpt = value;
                // Same CheckEnabled rule as in SelectedGroup; change both together. With the table
                // collapsed a selected group is enough; with the table shown, OutsideRangeOpt must
                // also be above zero.
                CheckEnabled = false;
                // Example with group "A" selected: table collapsed gives true; table shown with
                // OutsideRangeOpt 0 gives false; table shown with OutsideRangeOpt 2 gives true.
                if(TableVisibility == Visibility.Collapsed)
                {
                    CheckEnabled = _SelectedGroup != null;
                }
                else if (_OutsideRangeOpt > 0)
                {
                    CheckEnabled = _SelectedGroup != null;
                }
                OnPropertyChanged("OutsideRangeOpt"); 
            }
        }
        public bool? RunSuccess
        {
            get { return _RunSuccess; }
            set 
            { 
                _RunSuccess = value;
                // Null is the not-yet-run state and resets the colour to black; true shows green,
                // false shows red.
                if (_RunSuccess.HasValue)
                {
                    if (_RunSuccess.Value)
                    {
                        // Setting the brush through its property raises RunStatusForeground before
                        // RunSuccess.
                        RunStatusForeground = Brushes.Green;
                    }
                    else
                    {
                        RunStatusForeground = Brushes.Red;
                    }
                }
                else
                {
                    RunStatusForeground = Brushes.Black;
                }
                OnPropertyChanged("RunSuccess"); 
            }
        }
        public string RunInfo
        {
            get { return _RunInfo; }
            set { _RunInfo = value; OnPropertyChanged("RunInfo"); }
        }
        public string RunProgrContent
        {
            get { return _RunProgrContent; }
            set { _RunProgrContent = value; OnPropertyChanged("RunProgrContent"); }
        }
        public Brush RunStatusForeground
        {
            get { return _RunStatusForeground; }
            set { _RunStatusForeground = value; OnPropertyChanged("RunStatusForeground"); }
        }
        public Activity ActActivity
        {
            get { return _ActActivity; }
            set 
            { 
                _ActActivity = value;
                // Each job type sets the label and the starting text of its extra data field.
                switch (value)
                {
                    case Activity.FwUpgrade:
                        ActInfo = "FW:";
                        ActInfoVisibility = Visibility.Visible;
                        // Clears any data left from an earlier activity, so the field starts empty
                        // for a new firmware choice.
                        ActDataInfo = "";
                        break;
                    case Activity.ChMemRd:
                        ActInfo = "Destination file:";
                        ActInfoVisibility = Visibility.Visible;
                        // Placeholder until a destination file is chosen.
                        ActDataInfo = "Select a file...";
                        break;
                    case Activity.ChMemWr:
                        ActInfo = "Group:";
                        ActInfoVisibility = Visibility.Visible;
                        // The group text is not taken from SelectedGroup; it starts empty, and
                        // whatever sets ActDataInfo fills it.
                        ActDataInfo = "";
                        break;
                    default:
                        // Only hides the row; ActInfo and ActDataInfo keep the text of the
                        // previous activity.
                        ActInfoVisibility = Visibility.Collapsed;
                        break;
                }
                // ActInfo, ActDataInfo and ActInfoVisibility notifications have all fired by the
                // time this one goes out.
                OnPropertyChanged("ActActivity"); 
            }
        }
        public Window ActOwner
        {
            get { return _ActOwner; }
            // The window is only stored and announced; nothing in this class reads it.
            set { _ActOwner = value; OnPropertyChanged("ActOwner"); }
        }
        public string ActInfo
        {
            get { return _ActInfo; }
            set { _ActInfo = value; OnPropertyChanged("ActInfo"); }
        }
        public string ActDataInfo
        {
            get { return _ActDataInfo; }
            set { _ActDataInfo = value; OnPropertyChanged("ActDataInfo"); }
        }

        public Visibility ActInfoVisibility
        {
            get { return _ActInfoVisibility; }
            set { _ActInfoVisibility = value; OnPropertyChanged("ActInfoVisibility"); }
        }

        public Visibility TableVisibility
        {
            get { return _TableVisibility; }
            set 
            { 
                // This setter does not recompute CheckEnabled, so set TableVisibility before
                // SelectedGroup or OutsideRangeOpt.
                _TableVisibility = value;
                OnPropertyChanged("TableVisibility"); 
            }
        }
        public bool ActBrowseEnable
        {
            get { return _ActBrowseEnable; }
            set { _ActBrowseEnable = value; OnPropertyChanged("ActBrowseEnable"); }
        }
        
        /// <summary>
        /// DeviceName, Serial and Version are separate properties; setting Device does not fill or
        /// refresh them.
        /// </summary>
        public WDevice Device
        {
            get { return _Device; }
            set { _Device = value; OnPropertyChanged("Device"); }
        }
        public string DeviceName
        {
            get { return _DeviceName; }
            set { _DeviceName = value; OnPropertyChanged("DeviceName"); }
        }
        public string Serial
        {
            get { return _Serial; }
            set { _Serial = value; OnPropertyChanged("Serial"); }
        }
        public string Version
        {
            get { return _Version; }
            set { _Version = value; OnPropertyChanged("Version"); }
        }
        public Visibility ItemVisibility
        {
            get { return _ItemVisibility; }
            set { _ItemVisibility = value; OnPropertyChanged("ItemVisibility"); }
        }
        public Brush ItemBrush
        {
            get { return _ItemBrush; }
            set { _ItemBrush = value; OnPropertyChanged("ItemBrush"); }
        }
        public List<string> Action
        {
            get { return _Action; }
            // The list reference is stored as given, so changes made to its contents later raise
            // no notification.
            set { _Action = value; OnPropertyChanged("Action"); }
        }
        public string SelectedGroup
        {
            get { return _SelectedGroup; }
            set 
            { 
                // Setting SelectedGroup directly does not update GroupIndex, so the two can
                // disagree until GroupIndex is set again.
                _SelectedGroup = value;
                // Cleared first so every path below ends with a defined value; a null group always
                // leaves the check box disabled.
                CheckEnabled = false;
                // Example with the table collapsed: "G1" gives true and null gives false. With the
                // table shown, both also need OutsideRangeOpt above zero.
                if(TableVisibility == Visibility.Collapsed)
                {
                    CheckEnabled = _SelectedGroup != null;
                }
                else if(OutsideRangeOpt > 0)
                {
                    CheckEnabled = _SelectedGroup != null;
                }
                OnPropertyChanged("SelectedGroup"); 
            }
        }
        public bool IsLocked
        {
            get { return _isLocked; }
            set { _isLocked = value; OnPropertyChanged("IsLocked"); }
        }
        public bool IsHidden
        {
            get { return _isHidden; }
            set { _isHidden = value; OnPropertyChanged("IsHidden"); }
        }

        public List<string> GroupList
        {
            get { return _GroupList; }
            // Assigning a new list does not reset _GroupIndex, so an index that was valid for the
            // old list can remain stored.
            set { _GroupList = value; OnPropertyChanged("GroupList"); }
        }
        public int GroupIndex
        {
            get { return _GroupIndex; }
            set 
            { 
                // Example: with GroupList ["A","B"], index 1 selects "B". Index 2 or -1 is stored,
                // and SelectedGroup keeps its earlier value.
                _GroupIndex = value;
                // An index outside GroupList, or no list at all, is stored but leaves
                // SelectedGroup as it was; this also covers the -1 default.
                if(_GroupIndex >= 0 && _GroupList != null && _GroupIndex < _GroupList.Count)
                {
                    // Goes through the SelectedGroup setter so CheckEnabled is recomputed.
                    SelectedGroup = _GroupList[value]; 
                }  
                // SelectedGroup and CheckEnabled have already notified when a valid index was
                // given, so listeners see them before GroupIndex.
                OnPropertyChanged("GroupIndex"); 
            }
        }
        public string TextConnection
        {
            get { return _TextConnection; }
            // Free text stored as given; it is not built from ConnectionData.
            set { _TextConnection = value; OnPropertyChanged("TextConnection"); }
        }
        public ConnectionData ConnectionData
        {
            get { return _ConnectionData; }
            // Replacing the object raises a notification; changes inside the existing object do
            // not.
            set { _ConnectionData = value; OnPropertyChanged("ConnectionData"); }
        }
        public string IDDevice
        {
            get { return _IDDevice; }
            // Kept apart from Device and Serial; no property here derives it or checks it against
            // them.
            set { _IDDevice = value; OnPropertyChanged("IDDevice"); }
        }
    }
}
