/*
 * Power states ordered by value: NotInitialized 0, OK 3, PowerOverload 5.
 */
namespace SeldeVo.MATF.Data
{
    public enum OpticalPowerState
    {
        NotInitialized = 0,
        PowerLost,
        PowerLow,
        OK,
        PowerHigh,
        PowerOverload,
    }
}
