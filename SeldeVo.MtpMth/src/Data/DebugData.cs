/*
 * Decodes a debug reply from the device into settings values held on one object. SetFromPayload
 * reads a leading sub-command byte, then updates only the single property that byte selects. Every
 * other property keeps the value from an earlier call, so a full picture builds up over several
 * replies. The frequency range is handed to its own Range parser, and byte order comes from the
 * endianness passed to the base class.
 */
using System;

using Norberio.Common.Exceptions;
using Norberio.Protocol;

namespace SeldeVo.MtpMth.Data
{
    public class DebugData : DeviceData, ISetFromPayload
    {   
        /// <summary>
        /// The calibration table is read only when at least this many bytes follow the sub-command
        /// byte.
        /// </summary>
        public const int SUB_CARRIER_MOD_CAL_TAB_SIZE = 6;

        public byte[] SubCarrierModulationCalibTable { get; private set; }
        public BatteryTxMode BatteryTxMode { get; private set; }
        public byte ModulationIndex { get; private set; }
        public byte SubCarrierModulationPotentiometer { get; private set; }

        public Range FreqCalibrationRange { get; private set; }
        public bool IsDeviceCalibratedNarrowBand { get; private set; }

        public DebugData(WDevice.Endianness endianness) : base(endianness)
        {   
            // The table is allocated once and then overwritten in place, so it holds zeros until a
            // table reply arrives.
            SubCarrierModulationCalibTable = new byte[SUB_CARRIER_MOD_CAL_TAB_SIZE];
            FreqCalibrationRange = new Range(_endianness);
        }

        public void SetFromPayload(byte[] data, int index)      // All devices except Redline use THIS parser!
        {
            if (data == null)
                throw new MsgPayloadSizeException("DebugData: null payload data.");

            if (data.Length - index < 1)
                throw new MsgPayloadSizeException("DebugData Size: invalid payload data length.");

            // The index is a local copy, so advancing it past the sub-command byte does not move
            // the caller's index.
            NETv1Msg.SubCmd subCmd = (NETv1Msg.SubCmd)ExtractUInt8(data, ref index);

            // A sub-command with no matching case leaves every property unchanged and raises no
            // error.
            switch (subCmd)
            {
                case NETv1Msg.SubCmd.DEBUG_RF_CAL_LIMIT_RD:
                    // The Range parser starts at the byte after the sub-command, not at the
                    // caller's original index.
                    FreqCalibrationRange.SetFromPayload(data, index);
                    break;

                case NETv1Msg.SubCmd.DEBUG_MOD_INDEX_RD:
                    ModulationIndex = ExtractUInt8(data, ref index);
                    break;

                case NETv1Msg.SubCmd.DEBUG_SUB_CARRIER_MOD_POT_RD:
                    SubCarrierModulationPotentiometer = ExtractUInt8(data, ref index);
                    break;

                case NETv1Msg.SubCmd.DEBUG_SUB_CARRIER_MOD_CAL_TAB_RD:
                    // With fewer bytes left, for example 4 after the sub-command, the old table
                    // contents stay as they were and no exception is raised.
                    if (data.Length - index >= SUB_CARRIER_MOD_CAL_TAB_SIZE)
                    {
                        for (int i = 0; i < SUB_CARRIER_MOD_CAL_TAB_SIZE; i++)
                        {
                            SubCarrierModulationCalibTable[i] = ExtractUInt8(data, ref index);
                        }
                    }
                    break;

                case NETv1Msg.SubCmd.DEBUG_TX_SUB_CARRIER_MODE_RD:
                    BatteryTxMode = (BatteryTxMode)ExtractUInt8(data, ref index);
                    break;

                case NETv1Msg.SubCmd.DEBUG_NB_WB_CAL_RD:                                // Debug menu << Narrow Band   
                    IsDeviceCalibratedNarrowBand = ExtractBool(data, ref index);
                    break;
            }
        }
    }
}
