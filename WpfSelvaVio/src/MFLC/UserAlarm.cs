/*
 * Holds the settings of one alarm as properties with fixed defaults; each setter stores its value
 * first and then raises PropertyChanged with the property's name, so a bound view reads the new
 * value when it refreshes. Setters accept any value as given and notify even when the value is
 * unchanged, and no property depends on another.
 */
using System.Windows.Media;

// This user class is intended as Binding Source for UserAlarm window list

namespace Wpf_SelvaVio.MFLC
{
    public class UserAlarm : System.ComponentModel.INotifyPropertyChanged
    {
        private bool _allowEdit = true;
        /// <summary>
        /// Copies the event into a local before testing and invoking it, so a handler list changed
        /// on another thread between the check and the call cannot leave a null to invoke.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler) handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #region AllowEdit 
        public bool AllowEdit
        {
            get { return _allowEdit; }
            // Names are passed as string literals, so renaming a property without changing its
            // string leaves bindings to it without updates.
            set { _allowEdit = value; OnPropertyChanged("AllowEdit"); }
        }
        #endregion

        #region ItemPosition 
        private int _whereiam = 1;
        public int Whereiam
        {
            get { return _whereiam; }
            set { _whereiam = value; OnPropertyChanged("Whereiam"); }
        }
        #endregion

        #region ItemForeground

        /// <summary>
        /// Brushes.Black is a shared frozen brush, so it cannot be modified in place; assign a new
        /// brush to change the colour.
        /// </summary>
        private Brush _itemForeground = Brushes.Black;
        public Brush ItemForeground
        {
            get
            {
                return _itemForeground;
            }
            set
            {
                _itemForeground = value;
                OnPropertyChanged("ItemForeground");
            }
        }
        #endregion

        #region IsAlrEnabled

        /// <summary>
        /// Starts false, so a new alarm is disabled until IsAlrEnabled is set.
        /// </summary>
        private bool _isEnabled = false;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsAlrEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; OnPropertyChanged("IsAlrEnabled"); }
        }
        #endregion

        #region EpsilonHysteresis 

        private double _epsilonHysteresis = 0;
        /// <summary>
        /// Hysteresis Value
        /// </summary>
        public double EpsilonHysteresis
        {
            get { return _epsilonHysteresis; }
            set { _epsilonHysteresis = value; OnPropertyChanged("EpsilonHysteresis"); }
        }
        #endregion

        #region TypeAlarm 

        private int _typeAlarm = 0;
        public int TypeAlarm
        {
            get { return _typeAlarm; }
            set { _typeAlarm = value; OnPropertyChanged("TypeAlarm"); }
        }
        #endregion

        #region ThrVoltage
        /// <summary>
        /// Default 11 lies between the ThrMin default of 10 and the ThrMax default of 28, but
        /// nothing here keeps it in that range when any of the three changes.
        /// </summary>
        private double _thrVoltage = 11;
        public double ThrVoltage
        {
            get { return _thrVoltage; }
            set { _thrVoltage = value; OnPropertyChanged("ThrVoltage"); }
        }
        #endregion

        #region ThrMin
        private double _thrMin = 10;
        public double ThrMin
        {
            get { return _thrMin; }
            set { _thrMin = value; OnPropertyChanged("ThrMin"); }
        }
        #endregion

        #region ThrMax
        private double _thrMax = 28;
        public double ThrMax
        {
            get { return _thrMax; }
            set { _thrMax = value; OnPropertyChanged("ThrMax"); }
        }
        #endregion

        #region ThrStep
        private double _thrStep = 0.1;
        public double ThrStep
        {
            get { return _thrStep; }
            set { _thrStep = value; OnPropertyChanged("ThrStep"); }
        }
        #endregion

        #region TxtAlarm
        /// <summary>
        /// Text properties start as empty strings rather than null, though a setter still accepts
        /// null.
        /// </summary>
        private string _txtAlarm = "";
        public string TxtAlarm
        {
            get { return _txtAlarm; }
            set { _txtAlarm = value; OnPropertyChanged("TxtAlarm"); }
        }
        #endregion

        #region AlarmTitle
        private string _alarmTitle = "";
        public string AlarmTitle
        {
            get { return _alarmTitle; }
            set { _alarmTitle = value; OnPropertyChanged("AlarmTitle"); }
        }
        #endregion

        #region TagID
        private string _tagID = "";
        public string TagID
        {
            get { return _tagID; }
            set { _tagID = value; OnPropertyChanged("TagID"); }
        }
        #endregion


        /// <summary>
        /// Starting with an empty delegate keeps PropertyChanged non-null even with no subscribers,
        /// so raising it before any view binds just does nothing.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = delegate { };

    }
}
