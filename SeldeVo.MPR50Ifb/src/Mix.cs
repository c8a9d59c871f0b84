/*
 * Decodes the mix from one byte at index, read as unsigned. A null array, or no byte at index,
 * throws; bytes after it are ignored.
 */
using Norberio.Common.Exceptions;

namespace SeldeVo.MPR50Ifb;

/// <summary>
/// Mix of the two receiver signals, 0 to 100, one byte.
/// </summary>
public class Mix : ISetFromPayload
{
    private const int PAYLOAD_SIZE = 1;

    public readonly int MIN = 0;
    public readonly int MAX = 100;

    public int Value { get; private set; }

    public void SetFromPayload(byte[] data, int index)
    {
        if (data == null)
        {
            throw new MsgPayloadSizeException("Mix: null payload data.");
        }
        if ((data.Length - index) < PAYLOAD_SIZE)
        {
            throw new MsgPayloadSizeException("Mix: invalid payload data length.");
        }

        // MIN and MAX are not applied here, so 0xC8 is stored as 200.
        Value = data[index];
    }
}
