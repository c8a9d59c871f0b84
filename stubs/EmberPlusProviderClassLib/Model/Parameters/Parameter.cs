// Stand-in written for the WpfSelvaVio project for the EmberPlusProviderClassLib library (see EmberPlusProvider.cs).

namespace EmberPlusProviderClassLib.Model.Parameters
{
    /// <summary>
    /// A parameter holding a value of type T, set by the provider.
    /// </summary>
    public abstract class Parameter<T> : ParameterBase
    {
        #region Properties
        public T Value { get; private set; }
        #endregion

        #region Constructor
        protected Parameter(int number, Node parent, string identifier, bool isWritable, T value)
            : base(number, parent, identifier, isWritable)
        {
            Value = value;
        }
        #endregion

        #region Methods
        /// <summary>
        /// This stub only stores the value and sends it nowhere, because it has no wire side; the
        /// library's provider also reports the new value to connected consumers.
        /// </summary>
        public void SetValue(T value)
        {
            Value = value;
        }
        #endregion
    }

    public class BooleanParameter : Parameter<bool>
    {
        public BooleanParameter(int number, Node parent, string identifier, bool isWritable, bool value)
            : base(number, parent, identifier, isWritable, value)
        {
        }
    }

    public class StringParameter : Parameter<string>
    {
        public StringParameter(int number, Node parent, string identifier, bool isWritable, string value)
            : base(number, parent, identifier, isWritable, value)
        {
        }
    }

    public class IntegerParameter : Parameter<long>
    {
        public long Minimum { get; }
        public long Maximum { get; }

        public IntegerParameter(int number, Node parent, string identifier, bool isWritable, long value, long minimum, long maximum)
            : base(number, parent, identifier, isWritable, value)
        {
            Minimum = minimum;
            Maximum = maximum;
        }
    }

    public class RealParameter : Parameter<double>
    {
        public double Minimum { get; }
        public double Maximum { get; }

        public RealParameter(int number, Node parent, string identifier, bool isWritable, double value, double minimum, double maximum)
            : base(number, parent, identifier, isWritable, value)
        {
            Minimum = minimum;
            Maximum = maximum;
        }
    }
}
