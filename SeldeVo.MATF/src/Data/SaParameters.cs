/*
 * Registers the spectrum analyser parameters in a dictionary keyed by their 32-bit addresses, the
 * same constants that are passed to each descriptor. The address constants are compile-time
 * consts, so the initializer can use them even though they are declared below it.
 */
using System.Collections.Generic;
using Norberio.Common.Data;

namespace SeldeVo.MATF.Data
{
    internal static class SaParameters
    {
        internal static Dictionary<uint, IParameter> Parameters = new Dictionary<uint, IParameter>()
        {
            // SA parameters
            { SA_MODE_AD, new EnumParameter<SaMode>(new EnumParameterDescriptor<SaMode>("MODE", "SA", Access.RW, SA_MODE_AD, SaMode.Normal, DataType.UInt8, "", "", "")) },
            { SA_MEASURE_TIME, new UInt16Parameter(new NumericParameterDescriptor<ushort>("MEASURE_TIME", DataType.Int16, "SA", Access.RW, SA_MEASURE_TIME, 100, 10, 1000, 1, 1, "us", "ADC measure time", "")) }
        };

        internal const uint SA_MODE_AD = 0xE1930000;
        internal const uint SA_MEASURE_TIME = 0xE1960000;
    }
}
