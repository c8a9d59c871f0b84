/*
 * Builds the choices for a group export dialog: forty labels, GR00 to GR39, and an ExportGroupData
 * whose GroupIndex starts at 0 for the four listed regions and at 39 for any other region.
 */
using System.Collections.Generic;

namespace Wpf_SelvaVio.Intermodulation.ViewModels
{
    public class ExportGroupWindowViewModel : ViewModelBase
    {
        public ExportGroupData Data { get; private set; } = new ExportGroupData();

        public List<string> GroupIndexes { get; private set; } = new List<string>();

        public ExportGroupWindowViewModel(Region region)
        {
            for (int i = 0; i < 40; i++)
            {
                // D2 pads the number to two digits, so i = 5 gives "GR05".
                GroupIndexes.Add(string.Format("GR{0:D2}", i));
            }

            Data.GroupIndex = region switch
            {
                Region.America => 0,
                Region.Japan => 0,
                Region.Korea => 0,
                Region.Australia => 0,
                _ => 39,
            };
        }
    }
}
