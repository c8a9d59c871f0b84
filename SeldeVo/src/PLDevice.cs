/*
 * Adds channel, diversity, bus ID and index properties to WDevice, plus a Type enum of All and
 * three xFA kinds.
 */
using System;
namespace SeldeVo
{
    public class PLDevice : WDevice
    {
        public enum Type
        {
            All,
            BFA,
            LFA,
            ADFA,
            // names other units give the same three xFA types
            HA = BFA,
            IA = LFA,
            LA = ADFA,
            PD2x24_Vega_SlotCAM = BFA,
            PD_Vega_SlotCAM = LFA,
            PD2x24_Pairing = ADFA
        };

        public int Channel { get; set; }
        public int Diversity { get; set; }
        public UInt32 BusID { get; set; }
        public int Index { get; set; }

        public PLDevice()
        {
        }
    }
}
