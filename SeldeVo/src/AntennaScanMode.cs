using Norberio.Common.Exceptions;

namespace SeldeVo
{
    /// <summary>
    /// Discovery mode of the antenna (power line) devices scan, read from a single byte.
    /// </summary>
    public class AntennaScanMode : ISetFromPayload
    {
        private const int PAYLOAD_SIZE = 1;

        /// <summary>
        /// TestSearchSignals searches with the antenna boosters enabled.
        /// </summary>
        public enum Mode
        {
            SearchSignals = 0,
            TestSearchSignals = 1,
        }

        /// <summary>
        /// The modes as combo box items.
        /// </summary>
        public static ParamEnumViewItems Items { get; private set; }

        public Mode Value { get; private set; }

        static AntennaScanMode()
        {
            Items = new ParamEnumViewItems();
            Items.Add(new ParamEnumViewItem { Text = "Search signals", Value = (int)Mode.SearchSignals });
            Items.Add(new ParamEnumViewItem { Text = "Test search signals", Value = (int)Mode.TestSearchSignals });
        }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("AntennaScanMode: null payload data.");
            }
            if ((data.Length - index) < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("AntennaScanMode: invalid payload data length.");
            }

            Value = (Mode)data[index];
        }
    }
}
