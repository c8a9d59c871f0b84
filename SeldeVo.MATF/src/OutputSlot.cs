/*
 * Represents one output slot: a Slot of type Output, labelled by its ID's enum name and a
 * one-based number, with its board type and ID kept for callers.
 */
using Norberio.Common;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Common.Exceptions;
using Norberio.Common.Data;
using SeldeVo.MATF.Data;
using static SeldeVo.WDevice;

namespace SeldeVo.MATF;

public class OutputSlot : Slot
{
    #region Properties
    public OutputBoardType OutputBoardType { get; private set; }
    public OutputSlotId OutputSlotId { get; private set; }
    #endregion

    #region Construction
    public OutputSlot(Proc parentProcessor, byte ad, Endianness endianness, OutputBoardType boardType, OutputSlotId id, SlotDetectionState detectionState)
        : base(parentProcessor, ad, endianness, SlotType.Output, $"{id}", $"{(int)id + 1}", detectionState)
    {
        OutputBoardType = boardType;
        OutputSlotId = id;
        // Written as the Board attribute by NodeSaveConfig.
        BoardName = "Output Slot";
    }
    #endregion
}
