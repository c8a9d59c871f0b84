/*
 * Parameter holding a fixed-size block of raw bytes that is copied out of a response payload.
 */
using System;

namespace Brarolio.Core.DataList
{
    public class BinaryParameter : Parameter 
    {
        public int Size
        {
            get;
            private set;
        }

        public byte[] RawData
        {
            get;
            private set;
        }

        public BinaryParameter(int size)
        {
            // The buffer is allocated once at the declared size and reused on every
            // SetFromPayload.
            Size = _payloadDataSize = size;
            Unit = string.Empty;
            DataType = DataType.Binary;
            RawData = new byte[Size]; 
        }

        public override void SetFromPayload(byte[] data, int index)
        {
            // Copies only when the bytes left after index exactly equal Size; with Size 4, a
            // 10-byte buffer copies at index 6 and is ignored at index 5.
            if (data.Length - index == Size)
            {
                Array.Copy(data, index, RawData, 0, Size);
                OnPropertyChanged("SetFromPayload");
            }
        }
    }
}
