using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SeldeVo;

namespace Wpf_SelvaVio.Tools
{
    /// <summary>
    /// Lets the user choose the device models a tool searches for. OK gives the chosen models in
    /// SelectedDevices.
    /// </summary>
    public partial class DeviceSearchWnd : Window
    {
        /// <summary>
        /// The models offered.
        /// </summary>
        public List<WDevice.Device> AllowedDevices { get; set; }
        /// <summary>
        /// When set, only the allowed models also found here are offered.
        /// </summary>
        public List<WDevice.Device> FilteredDevices { get; set; }
        /// <summary>
        /// Set before showing: the models checked at start (all offered ones when null).
        /// </summary>
        public List<WDevice.Device> SelectedDevices { get; set; }

        public DeviceSearchWnd()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            IEnumerable<WDevice.Device> models = AllowedDevices ?? new List<WDevice.Device>();
            if (FilteredDevices != null)
                models = models.Where(x => FilteredDevices.Contains(x));

            foreach (WDevice.Device model in models.Distinct())
            {
                ListBoxItem item = new ListBoxItem { Content = WDevice.GetCommercialName(model), Tag = model };
                lstDevices.Items.Add(item);
                item.IsSelected = SelectedDevices == null || SelectedDevices.Contains(model);
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            SelectedDevices = lstDevices.Items.Cast<ListBoxItem>().Where(x => x.IsSelected).Select(x => (WDevice.Device)x.Tag).ToList();
            DialogResult = true;
        }
    }
}
