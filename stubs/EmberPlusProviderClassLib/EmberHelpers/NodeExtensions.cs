// Stand-in written for the WpfSelvaVio project for the EmberPlusProviderClassLib library (see EmberPlusProvider.cs).
using EmberPlusProviderClassLib.Model;
using EmberPlusProviderClassLib.Model.Parameters;

namespace EmberPlusProviderClassLib.EmberHelpers
{
    /// <summary>
    /// Adds parameters under a node. The provider is where a value change would go out to consumers on the
    /// wire, which this stand-in leaves out, so it is not used here.
    /// </summary>
    public static class NodeExtensions
    {
        public static BooleanParameter AddBooleanParameter(this Node node, int number, string identifier, EmberPlusProvider provider, bool isWritable, bool value, string description)
        {
            return new BooleanParameter(number, node, identifier, isWritable, value) { Description = description };
        }

        public static StringParameter AddStringParameter(this Node node, int number, string identifier, EmberPlusProvider provider, bool isWritable, string value, string description)
        {
            return new StringParameter(number, node, identifier, isWritable, value) { Description = description };
        }

        public static IntegerParameter AddIntegerParameter(this Node node, int number, string identifier, EmberPlusProvider provider, bool isWritable, long value, long minVal, long maxVal, string description)
        {
            return new IntegerParameter(number, node, identifier, isWritable, value, minVal, maxVal) { Description = description };
        }

        public static RealParameter AddRealParameter(this Node node, int number, string identifier, EmberPlusProvider provider, bool isWritable, double value, double minVal, double maxVal, string description)
        {
            return new RealParameter(number, node, identifier, isWritable, value, minVal, maxVal) { Description = description };
        }
    }
}
