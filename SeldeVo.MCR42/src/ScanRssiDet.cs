/*
 * Reads one byte as a Detector setting (Single, Min, Max or Mean). Bytes past index are ignored,
 * and a byte outside 0 to 3 is stored as an unnamed Detector value because the cast does not check
 * its range.
 */
using System;
using Norberio.Common.Exceptions;

namespace SeldeVo.MCR42
{
    public class ScanRssiDet : ISetFromPayload
    {
        private const int PAYLOAD_SIZE = 1;
        public enum Detector
        {
            Single = 0,
            Min = 1,
            Max = 2,
            Mean = 3
        };
        public Detector Value { get; private set; }

        #region ISetFromPayload
        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null) throw new MsgPayloadSizeException("RssiDetector: null payload data.");
            if ((data.Length - index) < PAYLOAD_SIZE) throw new MsgPayloadSizeException("RssiDetector: invalid payload data length.");
            Value = (Detector)data[index];
        }
        #endregion
    }
}
