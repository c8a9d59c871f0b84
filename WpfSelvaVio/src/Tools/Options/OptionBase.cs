/*
 * Base control for option pages. It holds the UserSettings object that derived pages read and
 * write, and it provides helpers that fill a ComboBox with numeric items and then select or read
 * those items by number. Each item stores its number in Tag, so SetValue and GetValue work with
 * the tag rather than the displayed text.
 */
using System;
using System.Windows.Controls;

namespace Wpf_SelvaVio.Tools.Options
{
    public class OptionBase : UserControl
    {
        /// <summary>
        /// Callers outside can set it, but only derived pages can read it.
        /// </summary>
        public UserSettings UserSettings { protected get; set; }
        
        #region Common utilities
        
        /// <summary>
        /// Example: values {1.5, 3} with text " s" produce items showing "1.5 s" and "3 s". A null
        /// array leaves the box unchanged.
        /// </summary>
        protected void InitControl(ComboBox cmb, double[] values, string text = "")
        {
            if (values != null)
                foreach (double item in values)
                    cmb.Items.Add(new ComboBoxItem() { Content = item + text, Tag = item });
        }

        protected void SetValue(ComboBox cmb, double value)
        {
            try
            {
                // Selects the first item whose tag equals value exactly. If nothing matches, the
                // current selection stays as it is.
                foreach (ComboBoxItem item in cmb.Items)
                {
                    if (Convert.ToDouble(item.Tag) == value)
                    {
                        item.IsSelected = true;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.ToString());
            }
        }
        protected double GetValue(ComboBox cmb)
        {
            try
            {
                if (cmb.SelectedItem != null)
                    return Convert.ToDouble(((ComboBoxItem)cmb.SelectedItem).Tag);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.ToString());
            }
            // Returns 0 both when nothing is selected and when the tag cannot be converted.
            return 0;
        }

        #endregion
    }
}
