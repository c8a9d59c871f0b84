/*
 * Lists the editable network settings as distinct bits that can be combined.
 */
using Norberio.Common;


namespace Norberio.Tibbo
{
    public enum EditableParmeters 
    {
        NONE=0,
        SubnetMask=1,
        Dhcp=2,
        Gateway=4
    }
    
}
