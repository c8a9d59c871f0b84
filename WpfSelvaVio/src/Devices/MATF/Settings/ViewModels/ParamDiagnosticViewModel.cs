/*
 * Exposes eleven read-only readouts of supply voltages, temperatures and fan values, each wrapped
 * in a ReadOnlyStringParameterViewModel typed to its value. RevertChanges passes the revert on to
 * every readout. Apply changes nothing and reports false.
 */
using Norberio.Common.Data;
using SeldeVo.MATF;
using SeldeVo.MATF.Data;
using Wpf_SelvaVio.Plugin;
using Wpf_SelvaVio.ViewModels;

namespace Wpf_SelvaVio.Devices.MATF.Settings.ViewModels
{
    public class ParamDiagnosticViewModel : MATFViewModelBase
    {
        /// <summary>
        /// The generic argument sets each readout's value type: short for the voltages and the CB
        /// temperature, sbyte for the panel temperature, float for the DC-DC temperature and byte
        /// for both fans.
        /// </summary>
        public ReadOnlyStringParameterViewModel<short> Voltage_12V  { get; private set; }
        public ReadOnlyStringParameterViewModel<short> Voltage_5V   { get; private set; }
        public ReadOnlyStringParameterViewModel<short> Voltage_3V3  { get; private set; }
        public ReadOnlyStringParameterViewModel<short> Voltage_1V8  { get; private set; }
        public ReadOnlyStringParameterViewModel<short> Voltage_12V_Meas { get; private set; }
        public ReadOnlyStringParameterViewModel<short> Voltage_12V_XLR  { get; private set; }
        public ReadOnlyStringParameterViewModel<sbyte> Temperature_Panel { get; private set; }
        public ReadOnlyStringParameterViewModel<short> Temperature_CB    { get; private set; }
        public ReadOnlyStringParameterViewModel<float> Temperature_DCDC  { get; private set; }
        public ReadOnlyStringParameterViewModel<byte>  Fan_DcDc          { get; private set; }
        public ReadOnlyStringParameterViewModel<byte>  Fan_Rf            { get; private set; }

        
        /// <summary>
        /// Reverts the readouts one at a time in declaration order; a null readout would throw
        /// NullReferenceException and skip the rest.
        /// </summary>
        public void RevertChanges()
        {
            Voltage_12V.RevertChanges();
            Voltage_5V.RevertChanges();
            Voltage_3V3.RevertChanges();
            Voltage_1V8.RevertChanges();
            Voltage_12V_Meas.RevertChanges();
            Voltage_12V_XLR.RevertChanges();
            Temperature_Panel.RevertChanges();
            Temperature_CB.RevertChanges();
            Temperature_DCDC.RevertChanges();
            Fan_DcDc.RevertChanges();
            Fan_Rf.RevertChanges();
        }
        
        /// <summary>
        /// Always returns false without touching any readout.
        /// </summary>
        public bool Apply()
        {
            return false;
        }
    }
}
