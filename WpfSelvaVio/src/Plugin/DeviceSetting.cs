using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using SeldeVo;
using static Norberio.Protocol.Msg;

namespace Wpf_SelvaVio.Plugin
{
    /// <summary>
    /// Base of a page of the device settings window, created once per channel (ChIndex). The page
    /// shows the unit's values (UpdateParameters, through SetValue), marks the inputs the user
    /// changed (EvidenceChanges, through CheckChanged) and writes them on Apply.
    /// </summary>
    public partial class DeviceSetting : UserControl
    {
        /// <summary>
        /// Background of an input whose value differs from the unit's.
        /// </summary>
        private static readonly Brush ChangedBrush = Brushes.LightYellow;

        protected WDevice _device;
        /// <summary>
        /// Layout grid of the page, set by the page.
        /// </summary>
        protected Grid _gridMain;
        /// <summary>
        /// Number of columns of _gridMain the page marks as hideable, set by the page.
        /// </summary>
        protected int _columnsToHide;
        private bool _controlsInitialized;

        public event System.EventHandler ApplyRequired;
        public event System.EventHandler<ChMemViewData> ChMemShowRequired;
        public event ActivityEventHandler Activity;
        public event System.EventHandler TreeViewUpdateRequired;
        public event System.EventHandler WindowRedrawRequired;
        public event System.EventHandler TreeViewEnableRequired;

        public DeviceSetting()
        {
            Loaded += OnDeviceSetting_Loaded;
        }

        #region Properties

        public DeviceSettingsDescr Owner { get; set; }

        public int ChIndex { get; set; }

        public virtual object InitParameter { get; set; }

        public object LoadParameter { get; set; }

        /// <summary>
        /// The page takes its processor and channel from the unit as soon as it is given.
        /// </summary>
        public WDevice Device
        {
            get { return _device; }
            set
            {
                _device = value;
                if (_device != null)
                    InitDevice();
            }
        }

        /// <summary>
        /// False for a page that has nothing to show for this unit; the window leaves it out.
        /// </summary>
        public new bool IsVisible { get; set; } = true;

        #endregion

        #region Public methods

        public void MakeVisible(bool visible)
        {
            Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        public virtual void AttachEvents()
        {
        }

        public virtual void DetachEvents()
        {
        }

        /// <summary>
        /// Writes the changed inputs to the unit; true when the unit must save its parameters.
        /// </summary>
        public virtual bool Apply()
        {
            return false;
        }

        /// <summary>
        /// Drops the user's changes: the inputs show the unit's values again.
        /// </summary>
        public void Revert()
        {
            if (_controlsInitialized)
                UpdateParameters();
        }

        public void CheckChangeEvidence()
        {
            if (_controlsInitialized && Visibility == Visibility.Visible)
                EvidenceChanges();
        }

        #endregion

        #region Overridables

        protected virtual void InitDevice()
        {
        }

        protected virtual void IntilizeControls()
        {
        }

        protected virtual void UpdateParameters()
        {
        }

        protected virtual void EvidenceChanges()
        {
        }

        /// <summary>
        /// A value of the unit changed: by default the page shows the unit's values again.
        /// </summary>
        protected virtual void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
            UpdateParameters();
        }

        #endregion

        #region Handlers for the pages

        protected void OnDeviceDataChanged(object sender, DataChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => OnDeviceDataChanged(sender, e)));
                return;
            }
            if (_controlsInitialized)
                _OnDeviceDataChanged(e);
        }

        protected void OnDeviceErrorResponse(object sender, ErrorMsgEventArgs e)
        {
            Norberio.Common.Log.Trace(string.Format("{0}: error response {1} to a settings command", GetType().Name, e.Code));
        }

        protected void OnProcessorActivity(object sender, ActivityEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => OnProcessorActivity(sender, e)));
                return;
            }
            OnActivity(e);
        }

        protected void OnActivity(ActivityEventArgs e)
        {
            Activity?.Invoke(this, e);
        }

        protected void OnApplyRequired()
        {
            ApplyRequired?.Invoke(this, EventArgs.Empty);
        }

        protected void OnChMemShowRequired(ChMemViewData data)
        {
            ChMemShowRequired?.Invoke(this, data);
        }

        protected void OnTreeViewUpdateRequired()
        {
            TreeViewUpdateRequired?.Invoke(this, EventArgs.Empty);
        }

        protected void OnWindowRedrawRequired()
        {
            WindowRedrawRequired?.Invoke(this, EventArgs.Empty);
        }

        protected void OnTreeViewEnableRequired()
        {
            TreeViewEnableRequired?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Value helpers

        /// <summary>
        /// Shows a unit's value in an input. value may be a parameter (its Value is shown); a combo
        /// box selects the item whose Tag equals the value, else the value as index (false/true =
        /// 0/1).
        /// </summary>
        public static void SetValue(Control control, object value)
        {
            value = GetParameterValue(value);
            if (control is ComboBox)
            {
                ComboBox cmb = (ComboBox)control;
                foreach (object item in cmb.Items)
                {
                    FrameworkElement element = item as FrameworkElement;
                    if (element != null && element.Tag != null && AreEqual(element.Tag, value))
                    {
                        cmb.SelectedItem = item;
                        return;
                    }
                }
                if (value is IConvertible && !(value is string))
                    cmb.SelectedIndex = Convert.ToInt32(value);
            }
            else if (control is ToggleButton)
                ((ToggleButton)control).IsChecked = value is bool ? (bool)value : Convert.ToBoolean(value);
            else if (control is TextBox)
                ((TextBox)control).Text = value != null ? value.ToString() : "";
            else if (control is ContentControl)
                ((ContentControl)control).Content = value;
            else
            {
                PropertyInfo pi = control.GetType().GetProperty("Value");
                if (pi != null && pi.CanWrite && value != null)
                {
                    Type type = Nullable.GetUnderlyingType(pi.PropertyType) ?? pi.PropertyType;
                    pi.SetValue(control, type == typeof(object) ? value : Convert.ChangeType(value, type));
                }
            }
        }

        /// <summary>
        /// Shows the value of the parameter held in the input's Tag.
        /// </summary>
        public static void SetValue(Control control)
        {
            SetValue(control, control.Tag);
        }

        /// <summary>
        /// Marks the input when its value differs from the unit's value (a parameter or a value);
        /// true when it differs.
        /// </summary>
        public static bool CheckChanged(Control control, object deviceValue)
        {
            bool changed = !AreEqual(GetControlValue(control), GetParameterValue(deviceValue));
            if (changed)
                control.Background = ChangedBrush;
            else
                control.ClearValue(Control.BackgroundProperty);
            return changed;
        }

        /// <summary>
        /// Compares the input with the parameter held in its Tag.
        /// </summary>
        public static bool CheckChanged(Control control)
        {
            return CheckChanged(control, control.Tag);
        }

        private static object GetControlValue(Control control)
        {
            if (control is ComboBox)
            {
                ComboBox cmb = (ComboBox)control;
                FrameworkElement element = cmb.SelectedItem as FrameworkElement;
                if (element != null && element.Tag != null)
                    return element.Tag;
                return cmb.SelectedIndex;
            }
            if (control is ToggleButton)
                return ((ToggleButton)control).IsChecked == true;
            if (control is TextBox)
                return ((TextBox)control).Text;
            if (control is ContentControl)
                return ((ContentControl)control).Content;
            PropertyInfo pi = control.GetType().GetProperty("Value");
            return pi != null ? pi.GetValue(control) : null;
        }

        /// <summary>
        /// The value of a data list parameter (any object with a Value property that is not a plain
        /// value), else the object itself.
        /// </summary>
        private static object GetParameterValue(object value)
        {
            if (value == null || value is IConvertible)
                return value;
            // Brarolio bool and string parameters keep their value in BooleanValue and TextValue.
            if (value is Brarolio.Core.DataList.BoolParameter boolParameter)
                return boolParameter.BooleanValue;
            if (value is Brarolio.Core.DataList.StringParameter stringParameter)
                return stringParameter.TextValue;
            PropertyInfo pi = value.GetType().GetProperty("Value");
            return pi != null ? pi.GetValue(value) : value;
        }

        /// <summary>
        /// Numbers, enums and bools compare by number (true = 1), anything else by text.
        /// </summary>
        private static bool AreEqual(object a, object b)
        {
            if (a == null || b == null)
                return a == b;
            if (a is IConvertible && b is IConvertible && !(a is string) && !(b is string))
                return Convert.ToDouble(a) == Convert.ToDouble(b);
            return a.ToString() == b.ToString();
        }

        #endregion

        private void OnDeviceSetting_Loaded(object sender, RoutedEventArgs e)
        {
            if (_controlsInitialized || _device == null)
                return;
            try
            {
                IntilizeControls();
                _controlsInitialized = true;
                UpdateParameters();
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, GetType().Name + " Loaded");
            }
        }
    }
}
