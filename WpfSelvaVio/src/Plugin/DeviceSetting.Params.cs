using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SeldeVo;

namespace Wpf_SelvaVio.Plugin
{
    /// <summary>
    /// Input helpers of the settings pages: an input is bound to a data list parameter (any form:
    /// Brarolio or SeldeVo data list) by holding it in its Tag, shows its value, and Apply writes
    /// a changed input back through the unit's processor.
    /// </summary>
    public partial class DeviceSetting
    {
        /// <summary>
        /// Foreground of an input whose value is the unit's.
        /// </summary>
        public static Brush _colorParamNotChanged = SystemColors.ControlTextBrush;

        /// <summary>
        /// Binds a check box to a parameter (or shows a plain bool) and shows its value.
        /// </summary>
        public static void InitializeCheckBox(Control control, object parameterOrValue)
        {
            if (!(parameterOrValue is bool))
                control.Tag = parameterOrValue;
            SetValue(control, parameterOrValue);
        }

        /// <summary>
        /// Binds a combo box to a parameter and, when it has no items yet, fills it with the
        /// parameter's enum values (items of a Brarolio enum parameter, or of the SeldeVo enum
        /// definition named by the parameter's EnumId in enums). A plain list instead of a
        /// parameter becomes the items.
        /// </summary>
        public static void InitializeComboBox(ComboBox cmb, object parameter, object enums = null)
        {
            IEnumerable items = parameter as IEnumerable;
            if (items != null && !(parameter is string))
            {
                cmb.Items.Clear();
                foreach (object item in items)
                    cmb.Items.Add(new ComboBoxItem { Content = item, Tag = item });
                return;
            }

            cmb.Tag = parameter;
            if (cmb.Items.Count == 0)
            {
                var enumParameter = parameter as Brarolio.Core.DataList.EnumParameter;
                var intParameter = parameter as SeldeVo.DataList.IntParameter;
                var definitions = enums as SeldeVo.DataList.Enums;
                if (enumParameter != null && enumParameter.Enum != null)
                {
                    foreach (var value in enumParameter.Enum.Values)
                        cmb.Items.Add(new ComboBoxItem { Content = value.Value.Display, Tag = value.Key });
                }
                else if (intParameter != null && definitions != null && definitions.ContainsKey(intParameter.EnumId))
                {
                    foreach (var value in definitions[intParameter.EnumId].Values)
                        cmb.Items.Add(new ComboBoxItem { Content = value.Value, Tag = value.Key });
                }
            }
            SetValue(cmb, parameter);
        }

        /// <summary>
        /// Gives an empty combo box the two items OFF (false) and ON (true).
        /// </summary>
        public static void InitializeOnOffComboBox(ComboBox cmb)
        {
            if (cmb.Items.Count == 0)
            {
                cmb.Items.Add(new ComboBoxItem { Content = "OFF", Tag = false });
                cmb.Items.Add(new ComboBoxItem { Content = "ON", Tag = true });
            }
        }

        /// <summary>
        /// Binds a numeric input to a parameter and shows its value.
        /// </summary>
        public static void InitializeNumericUpDown(Control upd, object parameter)
        {
            upd.Tag = parameter;
            SetValue(upd, parameter);
        }

        /// <summary>
        /// Binds a read-only label to a parameter and shows its value.
        /// </summary>
        public static void InitializeLabel(Control lbl, object parameter)
        {
            lbl.Tag = parameter;
            SetValue(lbl, parameter);
        }

        /// <summary>
        /// Binds a caption (Label or TextBlock) to a parameter: with showName it shows the
        /// parameter's display name (its Name when it has none), else its value.
        /// </summary>
        public static void InitializeLabel(FrameworkElement lbl, object parameter, bool showName)
        {
            var prm = parameter as SeldeVo.DataList.Parameter;
            object text = showName && prm != null ? (string.IsNullOrEmpty(prm.DisplayName) ? prm.Name : prm.DisplayName) : parameter;
            lbl.Tag = parameter;
            if (lbl is TextBlock)
                SetValue((TextBlock)lbl, text);
            else if (lbl is Control)
                SetValue((Control)lbl, text);
        }

        /// <summary>
        /// Binds a text box to a parameter and shows its value.
        /// </summary>
        protected void InitializeTextBox(TextBox txt, object parameter)
        {
            txt.Tag = parameter;
            SetValue(txt, parameter);
        }

        /// <summary>
        /// Shows a temperature in degrees Celsius.
        /// </summary>
        public static void UpdateTemp(Control control, double temperature)
        {
            SetValue(control, Formatter.Temperature(temperature));
        }

        public static void UpdateTemp(TextBlock text, double temperature)
        {
            text.Text = Formatter.Temperature(temperature);
        }

        /// <summary>
        /// Shows a value (a parameter shows its Value) in a text block.
        /// </summary>
        public static void SetValue(TextBlock text, object value)
        {
            text.Text = Convert.ToString(GetParameterValue(value));
        }

        /// <summary>
        /// The input's value converted to the type of value; false (value kept) when the input
        /// holds none or it does not convert.
        /// </summary>
        public static bool TryGetValue<T>(Control control, ref T value)
        {
            object input = GetControlValue(control);
            if (input == null)
                return false;
            try
            {
                Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                if (type.IsEnum)
                    value = (T)Enum.ToObject(type, Convert.ToInt64(input));
                else
                    value = (T)Convert.ChangeType(input, type);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the input's value to its parameter (the one given, else the one in its Tag)
        /// through the unit's processor when it differs from the unit's value; true when written.
        /// </summary>
        protected bool UpdateParameter(Control control, object parameter = null)
        {
            parameter = parameter ?? control.Tag;
            var processor = _device?.MainProcessor as IDataListSupported;
            if (parameter == null || processor == null || !CheckChanged(control, parameter))
                return false;

            object value = GetControlValue(control);
            bool isNumber = !(value is string) && value is IConvertible;
            var brarolio = parameter as Brarolio.Core.DataList.Parameter;
            var seldeVo = parameter as SeldeVo.DataList.Parameter;
            if (brarolio != null)
            {
                if (isNumber)
                    processor.SendCmd_DataListWriteData(brarolio, Convert.ToDouble(value));
                else
                    processor.SendCmd_DataListWriteData(brarolio, Convert.ToString(value));
            }
            else if (seldeVo != null)
            {
                if (isNumber)
                    processor.SendCmd_DataListWriteData(seldeVo, Convert.ToDouble(value));
                else
                    processor.SendCmd_DataListWriteData(seldeVo, Convert.ToString(value));
            }
            else
                return false;
            return true;
        }
    }
}
