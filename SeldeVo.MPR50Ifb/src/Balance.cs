/*
 * Decodes the balance from one byte at index, read as signed: 0xF7 gives -9 and 0x09 gives 9. A
 * null array, or no byte at index, throws.
 */
using Norberio.Common.Exceptions;

namespace SeldeVo.MPR50Ifb;

/// <summary>
/// Left/right balance, -9 to 9, one signed byte.
/// </summary>
public class Balance : ISetFromPayload
{
    private const int PAYLOAD_SIZE = 1;

    public readonly int MIN = -9;
    public readonly int MAX = 9;

    public int Value { get; private set; }

    public void SetFromPayload(byte[] data, int index)
    {
        if (data == null)
        {
            throw new MsgPayloadSizeException("Balance: null payload data.");
        }
        if ((data.Length - index) < PAYLOAD_SIZE)
        {
            throw new MsgPayloadSizeException("Balance: invalid payload data length.");
        }

        // MIN and MAX are not applied here, so any signed byte from -128 to 127 is stored.
        Value = (sbyte)data[index];
    }
}
