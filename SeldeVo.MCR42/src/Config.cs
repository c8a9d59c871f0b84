/*
 * Decodes a ten-byte module configuration record, starting at a given offset in a payload, into
 * read-only properties. The record holds three counts, a Base value, a nested four-byte TopFeed
 * record and two feature bytes that are unpacked into flags and a DisplayType. Nothing is assigned
 * until the null and length checks pass.
 */
using Norberio;
using Norberio.Common.Exceptions;

namespace SeldeVo.MCR42
{
    /// <summary>
    /// Module Config.
    /// </summary>
    public class Config : ISetFromPayload
    {
        /// <summary>
        /// Byte layout is RxNum, ChMemGroups, ChMemChannels, Base, four TopFeed bytes, then two
        /// feature bytes.
        /// </summary>
        internal const int PAYLOAD_SIZE = 1 + 1 + 1 + 1 + 4 + 1 + 1;
        public int RxNum { get; private set; }
        public int ChMemGroups { get; private set; }
        public int ChMemChannels { get; private set; }
        public Base Base { get; private set; }
        public TopFeed TopFeed { get; private set; }
        public bool IsOutLinePresent { get; private set; }
        public bool IsOutHpPresent { get; private set; }
        public bool IsOutComRx1Present { get; private set; }
        public bool IsOutComRx2Present { get; private set; }
        public DisplayType DisplayType { get; private set; }
        public bool IsAlimExt { get; private set; }

        public Config()
        {
            TopFeed = new TopFeed();
        }

        public void SetFromPayload(byte[] data, int index)
        {
            //Check payload data length
            if (data == null)
            {
                throw new MsgPayloadSizeException("Config: null payload data.");
            }

            // Only a minimum is enforced, so any bytes after the ten are ignored. For example,
            // index 2 in a 12-byte array passes.
            if ((data.Length - index) < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("Config: invalid payload data length.");
            }

            //Set fields
            RxNum = data[index];
            ChMemGroups = data[index + 1];
            ChMemChannels = data[index + 2];
            Base = (Base)data[index + 3];
            TopFeed.SetFromPayload(data, index + 4);

            // Offset 8 follows the TopFeed bytes at offsets 4 to 7. Only bits 0, 1, 4 and 5 are
            // read here.
            byte feature0 = data[index + 4 + 4];
            IsOutLinePresent = ((feature0 & (1 << 0)) != 0);
            IsOutHpPresent = ((feature0 & (1 << 1)) != 0);
            IsOutComRx1Present = ((feature0 & (1 << 4)) != 0);
            IsOutComRx2Present = ((feature0 & (1 << 5)) != 0);

            byte feature1 = data[index + 4 + 4 + 1];
            // The low nibble gives DisplayType and bit 4 gives IsAlimExt. For example, 0x13 gives
            // type 3 with IsAlimExt true.
            DisplayType = (DisplayType)(feature1 & 0x0F);
            IsAlimExt = ((feature1 & (1 << 4)) != 0);
        }
    }
}
