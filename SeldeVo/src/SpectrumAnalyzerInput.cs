/*
 * Name and CanBeSelected send every write through the inherited Set helper along with the
 * property's name, while Code is read-only from outside.
 */
using Norberio.Common.Data;
using Brarolio.Core.Data;

namespace SeldeVo
{
    /// <summary>
    /// A selectable input; Code is fixed at construction and selection is allowed by default.
    /// </summary>
    public class SpectrumAnalyzerInput: ModelBase
    {
        private string _name;
        private bool _canBeSelected;

        public SpectrumAnalyzerInput(int code) 
        {
            Code = code;
            _canBeSelected = true;
        }

        public string Name
        {
            get { return _name; }
            set
            {
                // nameof keeps the string passed to Set matching the property if it is renamed.
                Set(ref _name, value, nameof(Name));
            }
        }

        /// <summary>
        /// Only the constructor assigns Code, so it cannot change afterwards.
        /// </summary>
        public int Code { get; private set; }

        public bool CanBeSelected
        {
            get
            {
                return _canBeSelected;
            }
            set
            {
                Set(ref _canBeSelected, value, nameof(CanBeSelected));
            }
        }
    }
}
