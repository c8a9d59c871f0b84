/*
 * Device contracts: expose an alarm manager, reset alarms on a target, look up names, and write
 * configuration into XML.
 */
using System.Xml.Linq;

namespace SeldeVo.Alarms
{
    public interface IDeviceNewAlarmManager
    {
        DeviceAlarmManager AlarmManager { get; }
        void ResetAlarmOnTarget(byte ad, byte type, byte code, byte index);
        string GetNameFromNetAd(byte ad);
    }

    public interface IDeviceSaveConfig
    {
        void NodeSaveConfig(XElement root);
    }
}
