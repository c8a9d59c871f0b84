/*
 * Bindable model holding a name and a battery percentage. Both setters are internal and pass the
 * property name to ModelBase.Set, so outside code can read the values but not assign them.
 */
using Brarolio.Core.Data;
namespace SeldeVo.LBC61
{
    public class MTP61Data:ModelBase
    {
        private string _name;
        public string Name
        {
            get
            {
                return this._name;
            }
            internal set
            {
                Set(ref this._name, value, "Name");
            }
        }
        private int _batteryPercentage;
        public int BatteryPercentage
        {
            get
            {
                return this._batteryPercentage;
            }
            internal set
            {
                Set(ref this._batteryPercentage, value, "BatteryPercentage");
            }
        }
    }
}
