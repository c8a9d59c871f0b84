/*
 * Numeric parameter that reads a boolean from one payload byte and mirrors it into NumericValue as
 * 1 or 0, so numeric consumers see the same state.
 */
using Brarolio.Core.Data;
using Brarolio.Core.Diagnostic;

namespace Brarolio.Core.DataList
{
    public class BoolParameter : NumericParameter
    {
        public bool BooleanValue
        {
            get
            {
                return _booleanValue;
            }

            protected set
            {
                Set(ref _booleanValue, value);
                // Keeps the numeric view in step with the boolean: true stores 1 and false stores
                // 0.
                NumericValue = value ? 1 : 0;
            }
        }

        private bool _booleanValue;

        public BoolParameter() 
            :base(string.Empty, 0, 1, 1, 1, 10)
        {
            // SetFromPayload reads the byte only while DataType stays Bool.
            DataType = DataType.Bool;
        }
      
        public override void SetFromPayload(byte[] data, int index)
        {
            if (DataType == DataType.Bool)
            {
                DebugAssert.Assert(data.Length - index >= 1, "Data list version: invalid response buffer length for bool type.");
                // Any nonzero byte counts as true, so 0x01 and 0xFF both give true.
                BooleanValue = data[index] != 0;
            }
        }
    }
}
