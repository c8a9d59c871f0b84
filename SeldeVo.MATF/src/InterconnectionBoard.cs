/*
 * Represents the interconnection board, a Board with the fixed label "CB" and no parameter list.
 * Its Browse reads identity and alarm states only when readAll is true, and does nothing
 * otherwise.
 */
using Norberio.Common;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Common.Exceptions;
using Norberio.Common.Data;
using SeldeVo.MATF.Data;
using static SeldeVo.WDevice;

namespace SeldeVo.MATF;

public class InterconnectionBoard : Board
{
    #region Construction
    public InterconnectionBoard(Proc processor, byte ad, Endianness endianness) : base (processor, ad, endianness, "CB")
    {
        // Sets again the value that the Board constructor already stored.
        ParentProcessor = processor;
        BoardName = "Interconnection";
    }
    #endregion

    internal void Browse(bool readAll = false)
    {
        if (readAll)
        {
            base.Browse();
            this.ReadAlarmsState();
        }
    }
}
