/*
 * Decodes an event payload into a list of event codes, one code for each byte from the given index
 * to the end of the array, replacing any codes from an earlier call.
 */
using System.Collections.Generic;
using Norberio.Common.Exceptions;

namespace SeldeVo
{
    public class Events : ISetFromPayload
    {
        public enum Code
        {
            UNKWNOWN = 0,
            PAR_MODIFIED = 1,
            FREQ_MODIFIED = 2,
            PWR_ON = 3,
            MODE_MODIFIED = 4,
            GAIN_RANGE_MODIFIED = 5,
            SYNC_PAR_MODIFIED = 6,
            PRS_MODIFIED = 7,
            TEMP_CHANGED = 8,
            VOLT_CHANGED = 9,
            CURRENT_CHANGED = 10,
            TUNED_FREQ_CHANGED = 11,
        };

        public List<Code> Codes { get; private set; }

        public Events()
        {
            Codes = new List<Code>();
        }

        public void SetFromPayload(byte[] data, int index)
        {
            // Clearing before the null check means a null payload leaves Codes empty instead of
            // throwing, unlike Errors.SetFromPayload.
            Codes.Clear();

            if (data == null)
            {
                return;
            }

            // Bytes 03 01 from index 0 give PWR_ON then PAR_MODIFIED; byte values with no named
            // member are still cast and kept, and an index at or past the end adds nothing.
            int nLines = data.Length - index;
            for (int i = 0; i < nLines; ++i)
            {
                Codes.Add((Code)((int)data[index + i]));
            }
        }
    }
}
