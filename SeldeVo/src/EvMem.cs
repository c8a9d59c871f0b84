/*
 * Keeps a fixed-size table of alarm records read from the device's event memory and fills one slot
 * per report. The owner constructs EvMem with a record count, which preallocates one AlarmRecord
 * per slot for alarm memory. The owner then passes each reply to SetFromPayload. The reply's
 * record index picks the slot, that slot's AlarmRecord decodes its header and value, and
 * LastReadIndex tells the caller which slot changed.
 */
using System;
using System.Collections.Generic;
using Norberio.Common;
using Norberio.Common.Exceptions;

namespace SeldeVo
{
    public class EvMem : DeviceData, ISetFromPayload
    {
        public List<Record> Records { get; private set; }

        public int MaxCount { get; private set; }

        public Type MemType { get; private set; } 

        public int LastReadIndex { get; private set; }

        public EvMem(WDevice.Endianness endianness, Type type, int recNum) : 
            base(endianness)
        {
            this.MaxCount = recNum;
            this.MemType = type;


            // Records is allocated only for alarm memory; for any other type it stays null.
            if (type == Type.Alarm)
            {
                this.Records = new List<Record>(MaxCount);
                Reset(Type.Alarm);
            }     
        }

        private void Reset(Type type)
        {
            if (type == Type.Alarm)
            {
                // Appends MaxCount empty records, so indexes 0 to MaxCount-1 are valid slots from
                // the start.
                for(int i = 0; i < MaxCount; i++)
                {
                    Records.Add(new AlarmRecord(_endianness));
                }
            }
        }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("EvMem: null payload data.");
            }

            if (data.Length - index < 2) // at least index and type of report: alarm/event/error
            {
                throw new MsgPayloadSizeException("EvMem: no sub command in payload data.");
            }

            byte subCommand = data[index];

            
            
            // Reply layout is sub-command, memory type, record index, then the 14-byte record, 17
            // bytes in all. Replies with other sub-commands or types are ignored without error.
            switch (subCommand)
            {
                case (byte)WDevice.EvMemGetAlarmSubCmd.REPORT_ALARM:
                    if (data[index + 1] == (byte)Type.Alarm)
                    {
                        // The whole reply from index must be exactly AlarmRecord.PAYLOAD_SIZE
                        // bytes long.
                        if (data.Length - index != AlarmRecord.PAYLOAD_SIZE)
                        {
                            throw new MsgPayloadSizeException("EvMem: invalid payload data length for alarm record.");
                        }
                        var ind = data[index + 2];
                        if (ind < this.MaxCount)
                        {
                            ((AlarmRecord)Records[ind]).SetFromPayload(data, index + 3);
                            // Set only after the slot has decoded, so an out-of-range index or a
                            // decode exception leaves the previous value in place.
                            LastReadIndex = ind;
                        }
                        else
                        {
                            throw new Exception("EvMem: invalid record index.");
                        }
                        
                    }
                    break;
            }
        }

        // parent
        public abstract class Record : DeviceData
        {
            public Record(WDevice.Endianness endianness) : base(endianness)
            {

            }
        }

        public class AlarmRecord : Record
        {
            /// <summary>
            /// Counts the 3-byte reply prefix, the record's 4 header bytes, 6 date-time bytes and
            /// the 4-byte float value.
            /// </summary>
            public const int PAYLOAD_SIZE = 17;

            public Hdr Header { get; private set; }
            public ValueType Value { get; internal set; }

            public AlarmRecord(WDevice.Endianness endianness) : base(endianness)
            {
                Header = new Hdr();
            }

            public void SetFromPayload(byte[] data, int index)
            {
                Header.SetFromPayload(data, index);

                // Mind the gentle endianness, please !?
                if (WDevice.NeedArrayReverse(_endianness))
                {
                    // The float value sits 10 bytes past the record start, after the header and
                    // its date-time. It is reversed in place when the byte order requires it.
                    Array.Reverse(data, index + 10, 4);
                }

                // Value holds the float boxed as a ValueType.
                Value = BitConverter.ToSingle(data, index + 10);
            }

            public string Description
            {                
                get
                {
                    // The description is looked up from the alarm code each time the property is
                    // read.
                    return Errors.GetErrorDescr(this.Header.Code, null);
                }                
            }

            public class Hdr
            {
                public Flag Flags { get; private set; }
                public Byte Size { get; private set; }
                public Errors.Code Code { get; private set; }
                public Byte Channel { get; private set; }
                public DeviceDateTime dt { get; private set; }

                internal Hdr()
                {
                    Flags = new Flag();
                    dt = new DeviceDateTime();
                }

                public void SetFromPayload(byte[] data, int index)
                {
                    Size = data[index];
                    // Flag bits are 0x01 valid, 0x02 cancelled, 0x04 activation and 0x08 manual; a
                    // flags byte of 0x05 sets Valid and Activation.
                    Flags.Valid = ( (data[index + 1] & 0x01) == 0x01 );
                    Flags.Cancelled = ( (data[index + 1] & 0x02) == 0x02 );
                    Flags.Activation = ( (data[index + 1] & 0x04) == 0x04 );
                    Flags.Manual = ( (data[index + 1] & 0x08) == 0x08 );
                    Code = (Errors.Code)data[index + 2];
                    Channel = data[index + 3];
                    // The date-time occupies the six bytes after channel and is length-checked by
                    // DeviceDateTime against the buffer end.
                    dt.SetFromPayload(data, index + 4);
                }

                public class Flag
                {
                    public bool Valid { get; internal set; }
                    public bool Cancelled { get; internal set; }
                    public bool Activation { get; internal set; }
                    public bool Manual { get; internal set; }
                }
            }
        }

        public enum Type : int
        {
            Alarm = 0x00,
            Event = 0x01,
        }
    }
}
