/*
 * Parses the unit's configuration reply into a read-only object holding a receiver number and the
 * group and channel counts of the channel memory. The private constructor leaves the static
 * factory as the only way to build one.
 */
namespace SeldeVo.MPR30Iem 
{
    public class Config
    {
        internal const int PAYLOAD_SIZE = 4;

        int _rxNum;
        public byte _chMemGroups;
        public byte _chMemChannels;

        private Config()
        {

        }

        internal static Config CreteFormPalyload(byte[] payload)
        {
            Config cfg = new Config();

            // Reads only bytes 0 to 2; the caller checks the length against PAYLOAD_SIZE (4)
            // before calling.
            cfg._rxNum = payload[0];
            cfg._chMemGroups = payload[1];
            cfg._chMemChannels = payload[2];

            return cfg;
        }

        public int RxNum
        {
            get { return _rxNum; }
        }

        public byte ChMemGroups
        {
            get { return _chMemGroups; }
        }

        public byte ChMemChannels
        {
            get { return _chMemChannels; }
        }
    }
}
