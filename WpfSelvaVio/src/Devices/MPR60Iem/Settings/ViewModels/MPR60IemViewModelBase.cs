/*
 * Base for the MPR60Iem settings view models: Initialize binds the Proc that derived classes read
 * their parameters from and store edits back to.
 */
using Wpf_SelvaVio.ViewModels;
using SeldeVo.MPR60Iem;
using SeldeVo.MPR60Iem.Data;

namespace Wpf_SelvaVio.Devices.MPR60Iem.Settings.ViewModels
{
    public abstract class MPR60IemViewModelBase : DeviceSettingsViewModelBase
    {
        public Proc Processor
        {
            get;
            protected set;
        }

        internal virtual void Initialize(Proc processor)
        {
            Processor = processor;
        }

        /// <summary>
        /// True only for the Iem and IemLl operation modes, and false for every other value.
        /// </summary>
        protected bool IsIem(DL_OpMode mode)
        {
            if (mode == DL_OpMode.Iem || mode == DL_OpMode.IemLl)
            {
                return true;
            }

            return false;
        }
    }
}
