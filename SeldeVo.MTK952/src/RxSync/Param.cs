using System;
using System.IO.Ports;
using System.Collections.Specialized;
using Norberio.Common.Exceptions;

namespace SeldeVo.MTK952.RxSync
{
    /// <summary>
    /// RX Sync parametrs class
    /// </summary>
    public class Param : ISetFromPayload
    {
        /// <summary>
        /// Wire size of one parameter record: value/flag byte, then min, max and step bytes.
        /// </summary>
        const int PAYLOAD_SIZE = 4;

        /// <summary>
        /// Gets this parameter Index.
        /// </summary>
        /// <value>This parameter Index.</value>
        public Index Index
        {
            get; private set;
        }

        /// <summary>
        /// Gets this parameter MTK952.Type.
        /// </summary>
        /// <value>This parameter MTK952.Type.</value>
        public Type Type
        {
            get; private set;
        }

        /// <summary>
        /// Gets this parameter name.
        /// </summary>
        /// <value>This parameter name.</value>
        public string Name
        {
            get; private set;
        }

        /// <summary>
        /// Gets this parameter unit.
        /// </summary>
        /// <value>This parameter unit.</value>
        public string Unit
        {
            get; private set;
        }

        /// <summary>
        /// Gets/sets this parameter value.
        /// Should be editable.
        /// </summary>
        /// <value> This parameter value.</value>
        public sbyte Value
        {
            get; set;
        }

        /// <summary>
        /// Gets/Sets a value indicating whether this parameter should not be changed when lock or reset preset command.
        /// </summary>
        /// <value><c>true</c> if no change; otherwise, <c>false</c>.</value>
        public bool NoChange
        {
            get; private set;
        }
        /// <summary>
        /// Gets this parameter min value.
        /// </summary>
        /// <value>This parameter min value.</value>
        public sbyte Min
        {
            get; internal set;
        }
        /// <summary>
        /// Gets this parameter max value.
        /// </summary>
        /// <value>This parameter max value.</value>
        public sbyte Max
        {
            get; internal set;
        }
        /// <summary>
        /// Gets this parameter step.
        /// </summary>
        /// <value>This parameter step.</value>
        public sbyte Step
        {
            get; internal set;
        }
 
        /// <summary>
        /// Gets the available values if parameter type is Type.Enum.
        /// </summary>
        /// <value>The available values.</value>
        public StringCollection Values
        {
            get; private set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SeldeVo.MTK952.RxSync.Param"/> class.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="name">Name.</param>
        /// <param name="type">MTK952.Type.</param>
        /// <param name="unit">Unit.</param>
        /// <param name="values">Available values.</param>
        public Param(Index index, string name, Type type, string unit, StringCollection values)
        {
            Index = index;
            Type = type;
            Name = name;
            Unit = unit;
            Values = values;
        }

        /// <summary>
        /// Sets parameter from incoming payload message.
        /// </summary>
        /// <param name="data">A byte array containing the command data.</param>
        /// <param name="index">The beginning location of the payload.</param>
        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException(
                    "RxSyncParam: null payload data.");
            }

            if (data.Length - index < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException(
                    "RxSyncParam: invalid payload data length.");
            }

            byte byteValue;

            // Bit 7 carries the no-change flag, so only the low seven bits are the value.
            byteValue = (byte)(data[index] & 0x7F);
            Value = (sbyte)byteValue;
            if(Value >= 64)
            {
                Value -= -128; //sign signed byte value
            }

            // The same first byte supplies both the value and the no-change flag.
            NoChange = ((data[index] & 0x80) != 0);
            // Min, max and step are read as signed bytes, so 0xFF becomes -1.
            Min      = (sbyte)data[index + 1];
            Max      = (sbyte)data[index + 2];
            Step     = (sbyte)data[index + 3];
        }

        /// <summary>
        /// Builds the single value/flag byte sent to the device. When noChange is set, the value is
        /// replaced by min before encoding.
        /// </summary>
        internal static byte FormatTx(sbyte value, bool noChange, sbyte min)
        {
            byte txByte = 0;

            if (noChange == true)
            {
                value = min;
            }

            // Only the low seven bits are kept, so bit 7 is free for the no-change flag. For
            // example, -2 (0xFE) becomes 0x7E.
            txByte = (byte)value;
            txByte = (byte)(txByte & 0x7F);

            if (noChange == true)
            {
                // Setting bit 7 marks the parameter as no-change. For example, min -18 (0xEE)
                // encodes as 0x6E | 0x80 = 0xEE.
                txByte = (byte)(txByte | 0x80);
            }

            return txByte;
        }
    }
    
}
