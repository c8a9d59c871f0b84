using System.Windows.Media;

namespace Wpf_SelvaVio.Intermodulation.ViewModels
{
    /// <summary>
    /// A frequency offered to the channels of a device controller; Number is its 1-based position.
    /// </summary>
    public class AssignTuneChannel
    {
        public int Number { get; private set; }
        public int FreqHz { get; set; }
        public Brush BackgroundColor { get; set; }
        public string Name { get; set; }

        public AssignTuneChannel(int number)
        {
            Number = number;
        }

        public override string ToString()
        {
            return $"{Number}: {DataConverter.FreqHzToMHz(FreqHz, 3)} MHz";
        }
    }
}
