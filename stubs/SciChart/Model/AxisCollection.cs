// Stand-in for SciChart (Abt.Controls.SciChart.Model), written for this project: the collection a
// surface keeps its X or Y axes in.
using System.Collections.ObjectModel;
using System.Linq;
using Abt.Controls.SciChart.Visuals.Axes;

namespace Abt.Controls.SciChart.Model
{
    public class AxisCollection : ObservableCollection<IAxis>
    {
        /// <summary>
        /// The axis with the given Id, or the first axis when none has it.
        /// </summary>
        public IAxis GetAxisById(string id)
        {
            return this.FirstOrDefault(a => a.Id == id) ?? this.FirstOrDefault();
        }
    }
}
