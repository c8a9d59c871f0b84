/*
 * Shows one marker's values for editing and, on OK, hands the checked results back without
 * changing the marker. The Loaded handler fills the boxes from Marker, converting Hz to the units
 * of each box through DataConverter. BtnOk_Click converts them back to Hz and fills the read-only
 * properties, which the caller reads once ShowDialog returns true.
 */
using System.Windows;
using System.Windows.Media;

namespace Wpf_SelvaVio.Frequency_Tool
{
    /// <summary>
    /// Edits one marker: the fields start from Marker, and OK gives the edited values back through
    /// MarkerName, Frequency (Hz), Bandwidth (Hz), ShowAlias, ShowFreq and SelectedColor; the
    /// marker itself is left to the caller.
    /// </summary>
    public partial class MarkerEditWnd : Window
    {
        public Marker Marker { get; set; }
        public string MarkerName { get; private set; }
        public int Frequency { get; private set; }
        public int Bandwidth { get; private set; }
        public bool ShowAlias { get; private set; }
        public bool ShowFreq { get; private set; }
        public Color SelectedColor { get; private set; }

        public MarkerEditWnd()
        {
            InitializeComponent();
            // Filling runs on Loaded, not in the constructor, because the caller sets Marker after
            // construction.
            Loaded += MarkerEditWnd_Loaded;
        }

        private void MarkerEditWnd_Loaded(object sender, RoutedEventArgs e)
        {
            // With no Marker, the boxes keep their defaults, as for a new marker.
            if (Marker != null)
            {
                txtName.Text = Marker.Name;
                numFrequency.Value = (decimal)DataConverter.FreqHzToMHz(Marker.Frequency, 6);
                numBandwidth.Value = (decimal)DataConverter.FreqHzToKHz(Marker.Bandwidth, 3);
                clrMarker.SelectedColor = Marker.Color;
                chkShowAlias.IsChecked = Marker.ShowName;
                chkShowFreq.IsChecked = Marker.ShowFrequency;
            }
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // Only the frequency is required. An empty bandwidth box becomes 0, which means no
            // band is drawn.
            if (!numFrequency.Value.HasValue)
            {
                MessageBox.Show(this, "Enter the marker frequency", "SelvaVio", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            MarkerName = txtName.Text;
            Frequency = DataConverter.FreqMHzToHz((double)numFrequency.Value.Value);
            Bandwidth = DataConverter.FreqKHzToHz((double)(numBandwidth.Value ?? 0));
            // IsChecked is nullable, so an unset box counts as false.
            ShowAlias = chkShowAlias.IsChecked == true;
            ShowFreq = chkShowFreq.IsChecked == true;
            SelectedColor = clrMarker.SelectedColor;
            // This closes the dialog with a true result. After the warning the window stays open
            // and no property is set.
            DialogResult = true;
        }
    }
}
