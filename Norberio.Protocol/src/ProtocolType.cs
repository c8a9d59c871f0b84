/*
 * Lists the protocol variants, each pinned to a fixed number from 0 to 4.
 */
namespace Norberio.Protocol
{
    public enum ProtocolType
    {
        NETv1 = 0,
        NETv2 = 1,
        NETv21 = 2,
        PwrLine = 3,
        MrkOld = 4
    }
}
