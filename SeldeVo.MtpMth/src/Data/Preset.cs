/*
 * Holds the preset list and the count of loaded presets, and sizes the list from a payload.
 */
using System.Collections.Generic;

using Norberio.Common.Exceptions;

namespace SeldeVo.MtpMth.Data
{
    public class Preset : DeviceData
    {
        public List<PresetData> Data;
        public int Loaded { get; private set; }       

        public Preset(WDevice.Endianness endianness) : base(endianness)
        {            
            Data = new List<PresetData>();
        }

        public void SetNumLoadedFromPayload(byte[] data, int index)       // This method must be called first!!!
        {
            if (data == null)
                throw new MsgPayloadSizeException("Preset Num: null payload data.");

            if (data.Length - index < 2)
                throw new MsgPayloadSizeException("Preset Num: invalid payload data length.");

            int presetNum = ExtractUInt8(data, ref index);            
            Loaded = ExtractUInt8(data, ref index);

            // The list is rebuilt only when it is empty or its count differs from the payload. For
            // example, 4 existing entries against a count of 4 are kept, while a count of 6 clears
            // them and creates 6 new ones.
            if ((Data.Count == 0) || (Data.Count != presetNum))
            {
                Data.Clear();
                for (int i = 0; i < presetNum; i++)
                {
                    Data.Add(new PresetData(_endianness, 19, i));
                }
            }

        }
    }
}
