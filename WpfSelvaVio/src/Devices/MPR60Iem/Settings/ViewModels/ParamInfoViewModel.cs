/*
 * Holds the unit's identity and battery details for display: string properties for serial number,
 * versions, range and options, plus wrappers for battery parameters. Apply calls no Store and
 * always returns false, so nothing here is written to the unit, while RevertChanges reverts only
 * the four battery wrappers.
 */
using System.Collections.Generic;
using System.Reactive.Disposables;
using ReactiveUI.Fody.Helpers;
using Wpf_SelvaVio.ViewModels;
using SeldeVo;
using SeldeVo.MPR60Iem;
using SeldeVo.MPR60Iem.Data;

namespace Wpf_SelvaVio.Devices.MPR60Iem.Settings.ViewModels
{
    public class ParamInfoViewModel : MPR60IemViewModelBase
    {
        public List<string> Ranges
        {
            get;
        } = new List<string>();

        public List<string> Options
        {
            get;
        } = new List<string>();

        public string SerialNumber
        {
            get;

            private set;
        }

        public string PllStep
        {
            get;

            private set;
        }

        public string RangeLabel
        {
            get;

            private set;
        }

        public string FwVersion
        {
            get;

            private set;
        }

        public string BootloaderVersion
        {
            get;

            private set;
        }

        public string HwRevision
        {
            get;

            private set;
        }

        public string MainOption
        {
            get;

            private set;
        }

        public EnumParameterViewModel<DL_BatteryType> BatteryType
        {
            get;

            private set;
        }

        public NumericParameterViewModel<uint> BatteryVoltage
        {
            get;

            private set;
        }

        public NumericParameterViewModel<byte> BatteryLevel
        {
            get;

            private set;
        }

        public NumericParameterViewModel<sbyte> BatteryTemp
        {
            get;

            private set;
        }

        /// <summary>
        /// Written only by HandleBatteryType.
        /// </summary>
        [Reactive]

        public bool IsBatteryInserted
        {
            get;

            private set;
        }

        public void RevertChanges()
        {
            BatteryType.RevertChanges();
            BatteryVoltage.RevertChanges();
            BatteryLevel.RevertChanges();
            BatteryTemp.RevertChanges();
        }

        public bool Apply()
        {
            return false;
        }

        /// <summary>
        /// True only when the type's underlying value is above 1: a value of 0 or 1 gives false,
        /// and 2 gives true.
        /// </summary>
        private void HandleBatteryType(DL_BatteryType x)
        {
            IsBatteryInserted = (int)x > 1;
        }
    }
}
