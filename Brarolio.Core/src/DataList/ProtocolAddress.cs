/*
 * Packs and unpacks a 32-bit parameter address with a fixed layout: 4 domain bits, 12 parameter-ID
 * bits and 16 index bits. CreateAddress instead takes the field widths as arguments.
 */
using Brarolio.Core.Diagnostic;
using System;

namespace Brarolio.Core.DataList
{
  internal class ProtocolAddress
  {
    const int DOMAIN_BIT_POS = 28;
    const int DOMAIN_BIT_NUM = 4;

    const int PARAMETER_BIT_POS = 16;
    const int PARAMETER_BIT_NUM = 12;

    const int INDEX_BIT_POS = 0;
    const int INDEX_BIT_NUM = 16;

    //-----------------------------------------------------------------------

    private uint _ad;

    public uint Address => _ad;

    public int Domain { get; private set; }

    public int ID { get; private set; }

    public int Index { get; private set; }

    //-----------------------------------------------------------------------

    internal ProtocolAddress(uint value)
    {
      // For example, 0x12345678 gives Domain 1, ID 0x234 and Index 0x5678.
      _ad = value;
      Domain = GetField(value, DOMAIN_BIT_POS, DOMAIN_BIT_NUM);
      ID = GetField(value, PARAMETER_BIT_POS, PARAMETER_BIT_NUM);
      Index = GetField(value, INDEX_BIT_POS, INDEX_BIT_NUM);
    }

    internal ProtocolAddress(int domain, int id, int index)
    {
      _ad = 0;
      // Inputs are not masked, so index must fit in 16 bits and id in 12 bits for the fields to
      // stay apart.
      _ad |= (uint)index;
      _ad |= (uint)id << PARAMETER_BIT_POS;
      _ad |= (uint)domain << DOMAIN_BIT_POS;
      Domain = domain;
      ID = id;
      Index = index;
    }

    private int GetField(uint value, int bitPos, int bitNum)
    {
      // The mask is 2^bitNum - 1, so 4 bits give 15. Masking after the signed shift also clears
      // the sign bits that appear when bit 31 is set.
      int fieldMask = (int)(Math.Pow(2, bitNum)) - 1;
      return ((((int)value) >> bitPos) & fieldMask);
    }

    public static uint CreateAddress(int domainIdBits, int paramIdBits, int indexBits, int domain, int id, int index)
    {
      uint addr = 0;

      // Sanity check a valid address to pass
      DebugAssert.Assert((int)(domainIdBits + paramIdBits + indexBits) == 32);

      // With widths 4/12/16, domain 1, id 2 and index 3 give 0x10020003.
      addr |= ((uint)index);
      addr |= ((uint)(id << indexBits));
      addr |= ((uint)(domain <<( indexBits + paramIdBits)));

      return addr;
    }
  }
}
