/*
 * Holds factory and user descriptions of a device's optical connectors, plus which user entries
 * are selected. Each reply passed to SetFromPayload starts with a sub-command and a connector
 * index. The sub-command picks the factory array, the user array or the selection flags, and the
 * index picks the slot, which is then recorded in LastIndexRead. The slot count is fixed at
 * construction.
 */
using System;
using Norberio.Common;
using Norberio.Common.Exceptions;

namespace SeldeVo
{
    public class OpticalConnDescr : DeviceData, ISetFromPayload
    {
        private const int PAYLOAD_SIZE_READ_FACTORY = 18;
        private const int PAYLOAD_SIZE_USER = 18;
        private const int PAYLOAD_SIZE_SEL = 3;

        public class OpticalConnector : DeviceData, ISetFromPayload
        {
            public const int NAME_SIZE = 14;
            public const int ATT_PAYLOAD_SIZE = 2;

            public Name Name { get; private set; }
            public float Attenuation { get; private set; } 

            /// <summary>
            /// The name field is a fixed 14-byte Name object that is reused across updates.
            /// </summary>
            public OpticalConnector(WDevice.Endianness endianness) 
                : base(endianness)
            {
                Name = new Name(NAME_SIZE);
            }

           
            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                {
                    throw new MsgPayloadSizeException("OpticalConnector: null payload data.");
                }

                Name.SetFromPayload(data, index);

                // Mind the gentle endianness, please !?
                if (WDevice.NeedArrayReverse(_endianness))
                {
                    Array.Reverse(data, index + NAME_SIZE, 2);
                }
                // Attenuation is a signed 16-bit count of tenths stored after the name, so a raw
                // 25 reads as 2.5 and -10 as -1.0. The reversal above alters the caller's array in
                // place.
                Attenuation = BitConverter.ToInt16(data, index + NAME_SIZE) * 0.1f;
            }
        }

        public readonly int _connectorsNum;

        public OpticalConnector[] Factory;
        public OpticalConnector[] User;
        public bool[] UserSelected;
        public int LastIndexRead { get; private set; }

        public OpticalConnDescr(WDevice.Endianness endianness, int connectorsNum) :
            base(endianness)
        {
            _connectorsNum = connectorsNum;

            Factory = new OpticalConnector[_connectorsNum];
            User = new OpticalConnector[_connectorsNum];

            // Every slot gets its own connector objects up front, so any valid index can be
            // decoded into without a null check.
            for (int i = 0; i < _connectorsNum; i++)
            {
                Factory[i] = new OpticalConnector(endianness);
                User[i] = new OpticalConnector(endianness);
            }

            UserSelected = new bool[_connectorsNum];
        }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("OpticalConnDescr: null payload data.");
            }

            switch (data[index])
            {
                case (int)WDevice.OpticalConnDescrSubCommand.FACTORY:
                    // Factory and user replies must be exactly 18 bytes from index: sub-command,
                    // connector index, 14-byte name and 2-byte attenuation.
                    if (data.Length - index != PAYLOAD_SIZE_READ_FACTORY)
                    {
                        throw new MsgPayloadSizeException("OpticalConnDescr: invalid payload data length.");
                    }

                    LastIndexRead = ReadConnectorIndex(data, index);
                    // Connector data starts after the sub-command and index bytes.
                    Factory[LastIndexRead].SetFromPayload(data, index + 2);
                    break;

                case (int)WDevice.OpticalConnDescrSubCommand.USER:
                    if (data.Length - index != PAYLOAD_SIZE_USER)
                    {
                        throw new MsgPayloadSizeException("OpticalConnDescr: invalid payload data length.");
                    }

                    LastIndexRead = ReadConnectorIndex(data, index);
                    User[LastIndexRead].SetFromPayload(data, index + 2);
                    break;

                case (int)WDevice.OpticalConnDescrSubCommand.SET_SELECTION:
                    // A selection reply is exactly 3 bytes; a nonzero third byte marks that user
                    // connector as selected.
                    if (data.Length - index != PAYLOAD_SIZE_SEL)
                    {
                        throw new MsgPayloadSizeException("OpticalConnDescr: invalid payload data length.");
                    }

                    LastIndexRead = ReadConnectorIndex(data, index);
                    UserSelected[LastIndexRead] = data[index + 2] != 0;
                    break;

                // Unknown sub-commands are ignored and leave LastIndexRead unchanged.
                default:
                    break;
            }
        }

        private int ReadConnectorIndex(byte[] data, int index)
        {
            int connectorIndex = data[index + 1];
            // The index comes from one unsigned byte, so only the upper bound needs checking. The
            // check throws before any slot is touched.
            if (connectorIndex >= _connectorsNum)
            {
                throw new MsgPayloadSizeException("OpticalConnDescr: invalid connector index.");
            }

            return connectorIndex;
        }

        public int ConnectorsNum => _connectorsNum;
    }
}
