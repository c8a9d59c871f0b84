/*
 * Exposes the advanced settings objects and the commands that write lock and hidden masks.
 */
using SeldeVo.MtpMth.Data;

namespace SeldeVo.MtpMth
{
    public interface IAdvanceProc
    {
        SalesOptions SalesOptions { get; }        
        PowerTable PowerTable { get; }
        MenuSettings MenuLocked { get; }
        MenuSettings MenuHidden { get; }       
        Preset Presets { get; }

        void SendCmd_WriteLock(int baseLock, int extendedLock, byte[] lockedGroups, byte[] hiddenGroups);
        void SendCmd_WriteLock(int baseLock, int extendedLock);
    }
}
