/*
 * Read-only views of menu lock flags and of channel-memory group masks, each of which also accepts
 * a payload.
 */
using Norberio.Common.Exceptions;

namespace SeldeVo.MtpMth.Data
{
    internal interface ILockSettings : ISetFromPayload
    {
        bool IsTuningMenuLocked { get; }
        bool IsAudioMenuLocked { get; }
        bool IsRFPowerMenuLocked { get; }
        bool IsBatteryMenuLocked { get; }
        bool IsMicMenuLocked { get; }
        bool IsLedMenuLocked { get; }
        
        /// <summary>
        /// These are raw byte masks whose layout is left to the implementing class.
        /// </summary>
        byte[] ChMemGroupLocked { get; }
        byte[] ChMemGroupHidden { get; }      
    }

    /// <summary>
    /// Adds further per-menu lock flags on top of the base set.
    /// </summary>
    internal interface ILockSettingsExt : ILockSettings, ISetFromPayload
    {
        bool IsPresetMenuLocked { get; }
        bool IsLPFMenuLocked { get; }
        bool IsAudioNrMenuLocked { get; }
        bool IsAudioHPFMenuLocked { get; }
        bool IsAudioLimiterMenuLocked { get; }
        bool IsMicPhaseMenuLocked { get; }
        bool IsMicPttMenuLocked { get; }
        bool IsLedLightMenuLocked { get; }
        bool IsInfoSalesMenuLocked { get; }       
        bool IsAudioHPFSLopeMenuLocked { get; }
    }
}
