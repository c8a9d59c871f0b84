using System.Collections.Generic;

namespace Wpf_SelvaVio.Intermodulation.Models
{
    /// <summary>
    /// The result of one frequency calculation: its device profile and the solutions found,
    /// grouped by GroupIndex in groups of SolutionsGroupSize.
    /// </summary>
    public class SolutionsCalculation
    {
        public DeviceConstraint Profile { get; set; }
        public List<FrequencySolution> Solutions { get; set; }
        public int SolutionsGroupSize { get; set; }
    }
}
