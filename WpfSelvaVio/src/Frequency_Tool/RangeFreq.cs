namespace Wpf_SelvaVio.Frequency_Tool
{
    /// <summary>
    /// Диапазон работы частот
    /// </summary>
    public class RangeFreq
    {
        /// <summary>
        /// Минимальная частота в диапазоне
        /// </summary>
        public double StartFreq { get { return _StartFreq; } set { _StartFreq = value; } }

        /// <summary>
        /// Максимальная частота в диапазоне
        /// </summary>
        public double StopFreq { get { return _StopFreq; } set { _StopFreq = value; } }

        /// <summary>
        /// Интергап
        /// </summary>
        public double IntergapFreq { get { return _IntergapFreq; } set { _IntergapFreq = value; } }

        /// <summary>
        /// Выбрана ли данная группа на данный момент
        /// </summary>
        public bool Selected { get { return _Selected; } set { _Selected = value; } }

        /// <summary>
        /// Название диапазона
        /// </summary>
        public string Name { get { return _sName; } }

        /// <summary>
        /// Every field is overwritten by the only constructor, so these initial values are never
        /// seen.
        /// </summary>
        private double _StartFreq = 0;
        private double _StopFreq = 0;
        private double _IntergapFreq = 0;
        private string _sName = "";
        private bool _Selected = false;

        /// <summary>
        /// Name has no setter, so it is fixed here; the frequencies and Selected stay editable.
        /// Values are stored as given, and Selected defaults to false.
        /// </summary>
        public RangeFreq(string Name, double StartFreq, double StopFreq, double IntergapFreq = 0, bool selected = false)
        {
            _sName = Name;
            _StartFreq = StartFreq;
            _StopFreq = StopFreq;
            _IntergapFreq = IntergapFreq;
            _Selected = selected;
        }

        public RangeFreq(RangeFreq other) : this(other.Name, other.StartFreq, other.StopFreq, other.IntergapFreq, other.Selected)
        {
        }

        public override string ToString()
        {
            return $"{StartFreq} - {StopFreq}";
        }
    }
}
