/*
 * Frames byte messages for the link and unframes them again. Encode wraps a message between WP_BOF
 * and WP_EOF and escapes each special byte as WP_ESC followed by the byte XORed with WP_XOR.
 * Decode is a resumable state machine: the receive buffer, its index, the escape flag and the
 * IDLE/RX state live in fields, so a frame split over several calls is still completed. Each
 * finished frame is handed to NETv2Msg or NETv21Msg according to the protocol type.
 */
using Norberio.Common;

namespace Norberio.Protocol
{
    public class NETv2Pkt : Msg
    {
        /// <summary>
        /// Only 192, 193 and 125 are escaped. Each is sent as WP_ESC and then the value XOR 32, so
        /// 0xC0 becomes 0x7D 0xE0.
        /// </summary>
        public const byte WP_BOF = 192;
        public const byte WP_EOF = 193;
        public const byte WP_ESC = 125;
        public const byte WP_XOR = 32;

        int _size;          //!< Message size

        /// <summary>
        /// A positive size gives a receive buffer of exactly that size and bypasses the setter.
        /// Otherwise the setter allocates 64 bytes for NETv2 or MAX_SIZE for NETv21. Data always
        /// gets twice the receive buffer length.
        /// </summary>
        public NETv2Pkt(ProtocolType protocol, int size = -1)
        {
            if (size > 0)
            {
                _rxData = new byte[size];
            }
            else
            {
                ProtocolType = protocol;
            }
            _protocolType = protocol;

            Data = new byte[2 * _rxData.Length];

            _rxIdx = 0;
            _decStatus = DecodeStatus.IDLE;
        }

        public static NETv2Pkt Encode(byte[] data, ProtocolType protocol)
        {
            // In the worst case every byte is escaped, so a frame needs 2 * length + 2 bytes. For
            // one byte or more, Data here is four times the input length and holds that.
            NETv2Pkt pkt = new NETv2Pkt(protocol, data.Length * 2);

            pkt.Data[0] = WP_BOF;
            int size = 1;

            for (int i = 0; i < data.Length; ++i)
            {
                byte current = data[i];
                if ((current == WP_ESC) || ((current >= WP_BOF) && (current <= WP_EOF)))
                {
                    pkt.Data[size++] = WP_ESC;
                    current ^= WP_XOR;
                    pkt.Data[size++] = current;
                }
                else
                {
                    pkt.Data[size++] = current;
                }
            }
            pkt.Data[size++] = WP_EOF;

            // Size reports this count, not the length of Data. For input 01 C1 7D the frame is C0
            // 01 7D E1 7D 5D C1, and Size is 7.
            pkt._size = size;
            return pkt;
        }

        public static NETv2Pkt Encode(NetMsg msg, ProtocolType protocol)
        {
            return Encode(msg.Data, protocol);
        }

        enum DecodeStatus
        {
            IDLE,
            RX
        };

        /// <summary>
        /// Scans data from start up to size and returns the first valid message, or null if the
        /// bytes run out first. start is left just past the last byte read, so the caller calls
        /// again from there to get further messages. Frames that CreateFromStream rejects are
        /// dropped, and scanning goes on.
        /// </summary>
        public NetMsg Decode(byte[] data, int size, ref int start)
        {
            byte current;
            bool next = true;
            int n;
            NetMsg netMsg = null;

            for (n = start; n < size; ++n)
            {
                // Checked after n has advanced, so when a message is returned, start points just
                // past its WP_EOF.
                if (!next) break;

                current = data[n];

                switch (_decStatus)
                {
                    case DecodeStatus.IDLE:
                        if (current == WP_BOF)
                        {
                            _rxIdx = 0;
                            _bByteStuffing = false;
                            _decStatus = DecodeStatus.RX;
                        }
                        break;
                    case DecodeStatus.RX:
                        switch (current)
                        {
                            // A new WP_BOF inside a frame discards the partial frame and starts a
                            // new one.
                            case WP_BOF:
                                _rxIdx = 0;
                                _bByteStuffing = false;
                                break;
                            case WP_EOF:
                                switch (_protocolType)
                                {
                                    case ProtocolType.NETv2:
                                        netMsg = NETv2Msg.CreateFromStream(_rxData, _rxIdx);
                                        break;
                                    case ProtocolType.NETv21:
                                        netMsg = NETv21Msg.CreateFromStream(_rxData, _rxIdx);
                                        break;
                                }

                                _decStatus = DecodeStatus.IDLE;
                                if (netMsg != null) next = false;
                                break;
                            default:
                                if (ByteStuffed(ref current))
                                {
                                    if (_rxIdx < _rxData.Length)
                                    {
                                        _rxData[_rxIdx++] = current;
                                    }
                                    else
                                    {
                                        // A frame longer than the receive buffer is abandoned, and
                                        // its remaining bytes are ignored until the next WP_BOF.
                                        _decStatus = DecodeStatus.IDLE;
                                    }
                                }
                                break;
                        }
                        break;
                }
            }
            start = n;

            return netMsg;
        }

        /// <summary>
        /// Returns the estimated frame size minus rxBufferSize, so a positive result is how many
        /// bytes too large the frame is. For 10 data bytes containing one 0xC0, the estimate is 13
        /// + 10 + 1 = 24, and with a 20-byte buffer the result is 4.
        /// </summary>
        public static int ExcedsDeviceRxBuffer(byte[] data, int rxBufferSize, int noDataSize)
        {
            int n = 0;

            n = 7; // size of the message without the data field

            n += 6; // size of the data field without stuffing

            for (int i = 0; i < data.Length; ++i)
            {
                byte current = data[i];
                if ((current == WP_ESC) || ((current >= WP_BOF) && (current <= WP_EOF)))
                {
                    n++;
                }
                n++;
            }

            return n - rxBufferSize;
        }

        /// <summary>
        /// Returns false for WP_ESC, which is consumed and only sets the flag. The next byte is
        /// XORed with WP_XOR and returned as data, so 7D E0 yields C0.
        /// </summary>
        private bool ByteStuffed(ref byte data)
        {
            bool ret = true;
            if (!_bByteStuffing)
            {
                if (data == WP_ESC)
                {
                    _bByteStuffing = true;
                    ret = false;
                }
            }
            else
            {
                data = (byte)(data ^ WP_XOR);
                _bByteStuffing = false;
                ret = true;
            }

            return ret;
        }

        public override int Size { get { return _size; } }

        bool _bByteStuffing;
        byte[] _rxData;
        int _rxIdx;

        DecodeStatus _decStatus;

        ProtocolType _protocolType;
        public ProtocolType ProtocolType
        {
            get
            {
                return _protocolType;
            }
            set
            {
                // The buffer is reallocated only on an actual change or when none exists yet, and
                // no received bytes are kept.
                if (_protocolType != value || _rxData == null)
                {
                    // An unsupported protocol only triggers the debug assertion. _protocolType
                    // still changes and the buffer stays as it was.
                    switch (value)
                    {
                        case ProtocolType.NETv2:
                            if (_rxData != null)
                            {
                                _rxData = null;
                            }
                            _rxData = new byte[64];
                            break;
                        case ProtocolType.NETv21:
                            if (_rxData != null)
                            {
                                _rxData = null;
                            }
                            _rxData = new byte[NETv21Msg.MAX_SIZE];
                            break;
                        default:
                            DebugAssert.Assert(false, string.Format("Protocol {0} not supported by transport layer.", value));
                            break;
                    }
                    _protocolType = value;
                }
            }
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }
}
