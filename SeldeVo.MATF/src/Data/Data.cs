/*
 * Builds a device parameter table in two layers. A static dictionary holds one descriptor per
 * ParameterId: name, group, access mode, numeric id and the remaining constructor values. The
 * instance dictionary Parameters holds one parameter object per id. Each object is built from the
 * descriptor stored under its own key. Static field initializers run before any instance is
 * created, so the descriptor table is always complete when Parameters is filled. An id added to
 * Parameters must first be added to the descriptor table, or constructing Data fails with a
 * missing-key exception.
 */
using System;
using System.Collections.Generic;
using Common = Norberio.Common;

#pragma warning disable CS8618 // Non-nullable field must contain a value upon exit.

namespace SeldeVo.MATF.Data
{
    #region Data class

    /// <summary>
    /// Data has no constructor body or methods of its own. All state lives in the two dictionaries.
    /// Every new Data gets its own Parameters objects, but they all point at the same shared static
    /// descriptors.
    /// </summary>
    public class Data
    {
        /// <summary>
        /// Each entry pairs a parameter class with a descriptor of the matching kind. For example,
        /// DPY_OFF_TIMEOUT uses UInt8Parameter with a NumericParameterDescriptor&lt;byte&gt;,
        /// DPY_LOCK_MODE uses EnumParameter&lt;DL_DpyLockMode&gt; with an
        /// EnumParameterDescriptor&lt;DL_DpyLockMode&gt;, and DIAGNOSTICS_TEMP_DCDC uses
        /// FloatParameter with a NumericParameterDescriptor&lt;float&gt;. The collection
        /// initializer calls Add for each pair, so a repeated ParameterId throws when the object is
        /// constructed. The field is internal and not readonly, so code elsewhere in the assembly
        /// can replace or change the table.
        /// </summary>
        internal Dictionary<ParameterId, Common.Data.IParameter> Parameters = new()
        {
            {
                ParameterId.DPY__GROUP_FIRST,
                new Common.Data.EnumParameter<DL_DpyBl>(
                    _parameterDescriptors[ParameterId.DPY__GROUP_FIRST])
            },
            {
                ParameterId.DPY_OFF_TIMEOUT,
                new Common.Data.UInt8Parameter(
                    _parameterDescriptors[ParameterId.DPY_OFF_TIMEOUT])
            },
            {
                ParameterId.DPY_SCREENSAVER,
                new Common.Data.BoolParameter(
                    _parameterDescriptors[ParameterId.DPY_SCREENSAVER])
            },
            {
                ParameterId.DPY_TOUCHSCREEN_DISABLE,
                new Common.Data.BoolParameter(
                    _parameterDescriptors[ParameterId.DPY_TOUCHSCREEN_DISABLE])
            },
            {
                ParameterId.DPY_LOCK_MODE,
                new Common.Data.EnumParameter<DL_DpyLockMode>(
                    _parameterDescriptors[ParameterId.DPY_LOCK_MODE])
            },
            {
                ParameterId.LED__GROUP_FIRST,
                new Common.Data.UInt8Parameter(
                    _parameterDescriptors[ParameterId.LED__GROUP_FIRST])
            },
            {
                ParameterId.BT__GROUP_FIRST,
                new Common.Data.BoolParameter(
                    _parameterDescriptors[ParameterId.BT__GROUP_FIRST])
            },
            {
                ParameterId.BT_MODE,
                new Common.Data.EnumParameter<DL_BtMode>(
                    _parameterDescriptors[ParameterId.BT_MODE])
            },
            {
                ParameterId.BT_PASSCODE_ENABLE,
                new Common.Data.BoolParameter(
                    _parameterDescriptors[ParameterId.BT_PASSCODE_ENABLE])
            },
            {
                ParameterId.BT_PASSCODE_VALUE,
                new Common.Data.UInt32Parameter(
                    _parameterDescriptors[ParameterId.BT_PASSCODE_VALUE])
            },
            {
                ParameterId.CONFIG__GROUP_FIRST,
                new Common.Data.StringParameter(
                    _parameterDescriptors[ParameterId.CONFIG__GROUP_FIRST])
            },
            {
                ParameterId.CONFIG_NAME_4TO2_1ST,
                new Common.Data.StringParameter(
                    _parameterDescriptors[ParameterId.CONFIG_NAME_4TO2_1ST])
            },
            {
                ParameterId.CONFIG_NAME_4TO2_2ND,
                new Common.Data.StringParameter(
                    _parameterDescriptors[ParameterId.CONFIG_NAME_4TO2_2ND])
            },
            {
                ParameterId.CONFIG_CONFIG,
                new Common.Data.EnumParameter<DL_Config>(
                    _parameterDescriptors[ParameterId.CONFIG_CONFIG])
            },
            {
                ParameterId.CONFIG_CONFIG_STR,
                new Common.Data.StringParameter(
                    _parameterDescriptors[ParameterId.CONFIG_CONFIG_STR])
            },
            {
                ParameterId.MB__GROUP_FIRST,
                new Common.Data.StringParameter(
                    _parameterDescriptors[ParameterId.MB__GROUP_FIRST])
            },
            {
                ParameterId.MB_HW_REV_BOARD,
                new Common.Data.UInt8Parameter(
                    _parameterDescriptors[ParameterId.MB_HW_REV_BOARD])
            },
            {
                ParameterId.MB_OPTION,
                new Common.Data.StringParameter(
                    _parameterDescriptors[ParameterId.MB_OPTION])
            },
            {
                ParameterId.MB_OPTION_1,
                new Common.Data.StringParameter(
                    _parameterDescriptors[ParameterId.MB_OPTION_1])
            },
            {
                ParameterId.MB_OPTION_2,
                new Common.Data.StringParameter(
                    _parameterDescriptors[ParameterId.MB_OPTION_2])
            },
            {
                ParameterId.MB_OPTION_3,
                new Common.Data.StringParameter(
                    _parameterDescriptors[ParameterId.MB_OPTION_3])
            },
            {
                ParameterId.MB_OPTION_4,
                new Common.Data.StringParameter(
                    _parameterDescriptors[ParameterId.MB_OPTION_4])
            },
            {
                ParameterId.MB_OPTION_5,
                new Common.Data.StringParameter(
                    _parameterDescriptors[ParameterId.MB_OPTION_5])
            },
            {
                ParameterId.MB_OPTION_6,
                new Common.Data.StringParameter(
                    _parameterDescriptors[ParameterId.MB_OPTION_6])
            },
            {
                ParameterId.MB_OPTION_7,
                new Common.Data.StringParameter(
                    _parameterDescriptors[ParameterId.MB_OPTION_7])
            },
            {
                ParameterId.MB_OPTION_8,
                new Common.Data.StringParameter(
                    _parameterDescriptors[ParameterId.MB_OPTION_8])
            },
            {
                ParameterId.MB_OPTION_9,
                new Common.Data.StringParameter(
                    _parameterDescriptors[ParameterId.MB_OPTION_9])
            },
            {
                ParameterId.IB1XX_0__GROUP_FIRST,
                new Common.Data.StringParameter(
                    _parameterDescriptors[ParameterId.IB1XX_0__GROUP_FIRST])
            },
            {
                ParameterId.IB1XX_0_ON,
                new Common.Data.BoolParameter(
                    _parameterDescriptors[ParameterId.IB1XX_0_ON])
            },
            {
                ParameterId.IB1XX_0_RF,
                new Common.Data.EnumParameter<DL_RfSide>(
                    _parameterDescriptors[ParameterId.IB1XX_0_RF])
            },
            {
                ParameterId.IB1XX_0_DC,
                new Common.Data.EnumParameter<DL_DcType>(
                    _parameterDescriptors[ParameterId.IB1XX_0_DC])
            },
            {
                ParameterId.IB1XX_0_GAIN_A,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_0_GAIN_A])
            },
            {
                ParameterId.IB1XX_0_GAIN_B,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_0_GAIN_B])
            },
            {
                ParameterId.IB1XX_0_VOLTAGE_A,
                new Common.Data.UInt16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_0_VOLTAGE_A])
            },
            {
                ParameterId.IB1XX_0_CURRENT_A,
                new Common.Data.UInt16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_0_CURRENT_A])
            },
            {
                ParameterId.IB1XX_0_VOLTAGE_B,
                new Common.Data.UInt16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_0_VOLTAGE_B])
            },
            {
                ParameterId.IB1XX_0_CURRENT_B,
                new Common.Data.UInt16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_0_CURRENT_B])
            },
            {
                ParameterId.IB1XX_0_TEMPERATURE,
                new Common.Data.Int16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_0_TEMPERATURE])
            },
            {
                ParameterId.IB1XX_1__GROUP_FIRST,
                new Common.Data.StringParameter(
                    _parameterDescriptors[ParameterId.IB1XX_1__GROUP_FIRST])
            },
            {
                ParameterId.IB1XX_1_ON,
                new Common.Data.BoolParameter(
                    _parameterDescriptors[ParameterId.IB1XX_1_ON])
            },
            {
                ParameterId.IB1XX_1_RF,
                new Common.Data.EnumParameter<DL_RfSide>(
                    _parameterDescriptors[ParameterId.IB1XX_1_RF])
            },
            {
                ParameterId.IB1XX_1_DC,
                new Common.Data.EnumParameter<DL_DcType>(
                    _parameterDescriptors[ParameterId.IB1XX_1_DC])
            },
            {
                ParameterId.IB1XX_1_GAIN_A,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_1_GAIN_A])
            },
            {
                ParameterId.IB1XX_1_GAIN_B,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_1_GAIN_B])
            },
            {
                ParameterId.IB1XX_1_VOLTAGE_A,
                new Common.Data.UInt16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_1_VOLTAGE_A])
            },
            {
                ParameterId.IB1XX_1_CURRENT_A,
                new Common.Data.UInt16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_1_CURRENT_A])
            },
            {
                ParameterId.IB1XX_1_VOLTAGE_B,
                new Common.Data.UInt16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_1_VOLTAGE_B])
            },
            {
                ParameterId.IB1XX_1_CURRENT_B,
                new Common.Data.UInt16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_1_CURRENT_B])
            },
            {
                ParameterId.IB1XX_1_TEMPERATURE,
                new Common.Data.Int16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_1_TEMPERATURE])
            },
            {
                ParameterId.IB1XX_2__GROUP_FIRST,
                new Common.Data.StringParameter(
                    _parameterDescriptors[ParameterId.IB1XX_2__GROUP_FIRST])
            },
            {
                ParameterId.IB1XX_2_ON,
                new Common.Data.BoolParameter(
                    _parameterDescriptors[ParameterId.IB1XX_2_ON])
            },
            {
                ParameterId.IB1XX_2_RF,
                new Common.Data.EnumParameter<DL_RfSide>(
                    _parameterDescriptors[ParameterId.IB1XX_2_RF])
            },
            {
                ParameterId.IB1XX_2_DC,
                new Common.Data.EnumParameter<DL_DcType>(
                    _parameterDescriptors[ParameterId.IB1XX_2_DC])
            },
            {
                ParameterId.IB1XX_2_GAIN_A,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_2_GAIN_A])
            },
            {
                ParameterId.IB1XX_2_GAIN_B,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_2_GAIN_B])
            },
            {
                ParameterId.IB1XX_2_VOLTAGE_A,
                new Common.Data.UInt16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_2_VOLTAGE_A])
            },
            {
                ParameterId.IB1XX_2_CURRENT_A,
                new Common.Data.UInt16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_2_CURRENT_A])
            },
            {
                ParameterId.IB1XX_2_VOLTAGE_B,
                new Common.Data.UInt16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_2_VOLTAGE_B])
            },
            {
                ParameterId.IB1XX_2_CURRENT_B,
                new Common.Data.UInt16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_2_CURRENT_B])
            },
            {
                ParameterId.IB1XX_2_TEMPERATURE,
                new Common.Data.Int16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_2_TEMPERATURE])
            },
            {
                ParameterId.IB1XX_3__GROUP_FIRST,
                new Common.Data.StringParameter(
                    _parameterDescriptors[ParameterId.IB1XX_3__GROUP_FIRST])
            },
            {
                ParameterId.IB1XX_3_ON,
                new Common.Data.BoolParameter(
                    _parameterDescriptors[ParameterId.IB1XX_3_ON])
            },
            {
                ParameterId.IB1XX_3_RF,
                new Common.Data.EnumParameter<DL_RfSide>(
                    _parameterDescriptors[ParameterId.IB1XX_3_RF])
            },
            {
                ParameterId.IB1XX_3_DC,
                new Common.Data.EnumParameter<DL_DcType>(
                    _parameterDescriptors[ParameterId.IB1XX_3_DC])
            },
            {
                ParameterId.IB1XX_3_GAIN_A,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_3_GAIN_A])
            },
            {
                ParameterId.IB1XX_3_GAIN_B,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_3_GAIN_B])
            },
            {
                ParameterId.IB1XX_3_VOLTAGE_A,
                new Common.Data.UInt16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_3_VOLTAGE_A])
            },
            {
                ParameterId.IB1XX_3_CURRENT_A,
                new Common.Data.UInt16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_3_CURRENT_A])
            },
            {
                ParameterId.IB1XX_3_VOLTAGE_B,
                new Common.Data.UInt16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_3_VOLTAGE_B])
            },
            {
                ParameterId.IB1XX_3_CURRENT_B,
                new Common.Data.UInt16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_3_CURRENT_B])
            },
            {
                ParameterId.IB1XX_3_TEMPERATURE,
                new Common.Data.Int16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_3_TEMPERATURE])
            },
            {
                ParameterId.IB1XX_4__GROUP_FIRST,
                new Common.Data.StringParameter(
                    _parameterDescriptors[ParameterId.IB1XX_4__GROUP_FIRST])
            },
            {
                ParameterId.IB1XX_4_ON,
                new Common.Data.BoolParameter(
                    _parameterDescriptors[ParameterId.IB1XX_4_ON])
            },
            {
                ParameterId.IB1XX_4_RF,
                new Common.Data.EnumParameter<DL_RfSide>(
                    _parameterDescriptors[ParameterId.IB1XX_4_RF])
            },
            {
                ParameterId.IB1XX_4_DC,
                new Common.Data.EnumParameter<DL_DcType>(
                    _parameterDescriptors[ParameterId.IB1XX_4_DC])
            },
            {
                ParameterId.IB1XX_4_GAIN_A,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_4_GAIN_A])
            },
            {
                ParameterId.IB1XX_4_GAIN_B,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_4_GAIN_B])
            },
            {
                ParameterId.IB1XX_4_VOLTAGE_A,
                new Common.Data.UInt16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_4_VOLTAGE_A])
            },
            {
                ParameterId.IB1XX_4_CURRENT_A,
                new Common.Data.UInt16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_4_CURRENT_A])
            },
            {
                ParameterId.IB1XX_4_VOLTAGE_B,
                new Common.Data.UInt16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_4_VOLTAGE_B])
            },
            {
                ParameterId.IB1XX_4_CURRENT_B,
                new Common.Data.UInt16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_4_CURRENT_B])
            },
            {
                ParameterId.IB1XX_4_TEMPERATURE,
                new Common.Data.Int16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_4_TEMPERATURE])
            },
            {
                ParameterId.IB1XX_5__GROUP_FIRST,
                new Common.Data.StringParameter(
                    _parameterDescriptors[ParameterId.IB1XX_5__GROUP_FIRST])
            },
            {
                ParameterId.IB1XX_5_ON,
                new Common.Data.BoolParameter(
                    _parameterDescriptors[ParameterId.IB1XX_5_ON])
            },
            {
                ParameterId.IB1XX_5_RF,
                new Common.Data.EnumParameter<DL_RfSide>(
                    _parameterDescriptors[ParameterId.IB1XX_5_RF])
            },
            {
                ParameterId.IB1XX_5_DC,
                new Common.Data.EnumParameter<DL_DcType>(
                    _parameterDescriptors[ParameterId.IB1XX_5_DC])
            },
            {
                ParameterId.IB1XX_5_GAIN_A,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_5_GAIN_A])
            },
            {
                ParameterId.IB1XX_5_GAIN_B,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_5_GAIN_B])
            },
            {
                ParameterId.IB1XX_5_VOLTAGE_A,
                new Common.Data.UInt16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_5_VOLTAGE_A])
            },
            {
                ParameterId.IB1XX_5_CURRENT_A,
                new Common.Data.UInt16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_5_CURRENT_A])
            },
            {
                ParameterId.IB1XX_5_VOLTAGE_B,
                new Common.Data.UInt16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_5_VOLTAGE_B])
            },
            {
                ParameterId.IB1XX_5_CURRENT_B,
                new Common.Data.UInt16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_5_CURRENT_B])
            },
            {
                ParameterId.IB1XX_5_TEMPERATURE,
                new Common.Data.Int16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_5_TEMPERATURE])
            },
            {
                ParameterId.IB1XX_6__GROUP_FIRST,
                new Common.Data.StringParameter(
                    _parameterDescriptors[ParameterId.IB1XX_6__GROUP_FIRST])
            },
            {
                ParameterId.IB1XX_6_ON,
                new Common.Data.BoolParameter(
                    _parameterDescriptors[ParameterId.IB1XX_6_ON])
            },
            {
                ParameterId.IB1XX_6_RF,
                new Common.Data.EnumParameter<DL_RfSide>(
                    _parameterDescriptors[ParameterId.IB1XX_6_RF])
            },
            {
                ParameterId.IB1XX_6_DC,
                new Common.Data.EnumParameter<DL_DcType>(
                    _parameterDescriptors[ParameterId.IB1XX_6_DC])
            },
            {
                ParameterId.IB1XX_6_GAIN_A,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_6_GAIN_A])
            },
            {
                ParameterId.IB1XX_6_GAIN_B,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_6_GAIN_B])
            },
            {
                ParameterId.IB1XX_6_VOLTAGE_A,
                new Common.Data.UInt16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_6_VOLTAGE_A])
            },
            {
                ParameterId.IB1XX_6_CURRENT_A,
                new Common.Data.UInt16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_6_CURRENT_A])
            },
            {
                ParameterId.IB1XX_6_VOLTAGE_B,
                new Common.Data.UInt16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_6_VOLTAGE_B])
            },
            {
                ParameterId.IB1XX_6_CURRENT_B,
                new Common.Data.UInt16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_6_CURRENT_B])
            },
            {
                ParameterId.IB1XX_6_TEMPERATURE,
                new Common.Data.Int16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_6_TEMPERATURE])
            },
            {
                ParameterId.IB1XX_7__GROUP_FIRST,
                new Common.Data.StringParameter(
                    _parameterDescriptors[ParameterId.IB1XX_7__GROUP_FIRST])
            },
            {
                ParameterId.IB1XX_7_ON,
                new Common.Data.BoolParameter(
                    _parameterDescriptors[ParameterId.IB1XX_7_ON])
            },
            {
                ParameterId.IB1XX_7_RF,
                new Common.Data.EnumParameter<DL_RfSide>(
                    _parameterDescriptors[ParameterId.IB1XX_7_RF])
            },
            {
                ParameterId.IB1XX_7_DC,
                new Common.Data.EnumParameter<DL_DcType>(
                    _parameterDescriptors[ParameterId.IB1XX_7_DC])
            },
            {
                ParameterId.IB1XX_7_GAIN_A,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_7_GAIN_A])
            },
            {
                ParameterId.IB1XX_7_GAIN_B,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_7_GAIN_B])
            },
            {
                ParameterId.IB1XX_7_VOLTAGE_A,
                new Common.Data.UInt16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_7_VOLTAGE_A])
            },
            {
                ParameterId.IB1XX_7_CURRENT_A,
                new Common.Data.UInt16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_7_CURRENT_A])
            },
            {
                ParameterId.IB1XX_7_VOLTAGE_B,
                new Common.Data.UInt16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_7_VOLTAGE_B])
            },
            {
                ParameterId.IB1XX_7_CURRENT_B,
                new Common.Data.UInt16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_7_CURRENT_B])
            },
            {
                ParameterId.IB1XX_7_TEMPERATURE,
                new Common.Data.Int16Parameter(
                    _parameterDescriptors[ParameterId.IB1XX_7_TEMPERATURE])
            },
            {
                ParameterId.IB2XX_0__GROUP_FIRST,
                new Common.Data.StringParameter(
                    _parameterDescriptors[ParameterId.IB2XX_0__GROUP_FIRST])
            },
            {
                ParameterId.IB2XX_0_ON,
                new Common.Data.BoolParameter(
                    _parameterDescriptors[ParameterId.IB2XX_0_ON])
            },
            {
                ParameterId.IB2XX_0_RF,
                new Common.Data.EnumParameter<DL_RfSide>(
                    _parameterDescriptors[ParameterId.IB2XX_0_RF])
            },
            {
                ParameterId.IB2XX_0_GAIN_A,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.IB2XX_0_GAIN_A])
            },
            {
                ParameterId.IB2XX_0_GAIN_B,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.IB2XX_0_GAIN_B])
            },
            {
                ParameterId.IB2XX_0_TEMPERATURE,
                new Common.Data.Int16Parameter(
                    _parameterDescriptors[ParameterId.IB2XX_0_TEMPERATURE])
            },
            {
                ParameterId.IB2XX_1__GROUP_FIRST,
                new Common.Data.StringParameter(
                    _parameterDescriptors[ParameterId.IB2XX_1__GROUP_FIRST])
            },
            {
                ParameterId.IB2XX_1_ON,
                new Common.Data.BoolParameter(
                    _parameterDescriptors[ParameterId.IB2XX_1_ON])
            },
            {
                ParameterId.IB2XX_1_RF,
                new Common.Data.EnumParameter<DL_RfSide>(
                    _parameterDescriptors[ParameterId.IB2XX_1_RF])
            },
            {
                ParameterId.IB2XX_1_GAIN_A,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.IB2XX_1_GAIN_A])
            },
            {
                ParameterId.IB2XX_1_GAIN_B,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.IB2XX_1_GAIN_B])
            },
            {
                ParameterId.IB2XX_1_TEMPERATURE,
                new Common.Data.Int16Parameter(
                    _parameterDescriptors[ParameterId.IB2XX_1_TEMPERATURE])
            },
            {
                ParameterId.IB2XX_2__GROUP_FIRST,
                new Common.Data.StringParameter(
                    _parameterDescriptors[ParameterId.IB2XX_2__GROUP_FIRST])
            },
            {
                ParameterId.IB2XX_2_ON,
                new Common.Data.BoolParameter(
                    _parameterDescriptors[ParameterId.IB2XX_2_ON])
            },
            {
                ParameterId.IB2XX_2_RF,
                new Common.Data.EnumParameter<DL_RfSide>(
                    _parameterDescriptors[ParameterId.IB2XX_2_RF])
            },
            {
                ParameterId.IB2XX_2_GAIN_A,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.IB2XX_2_GAIN_A])
            },
            {
                ParameterId.IB2XX_2_GAIN_B,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.IB2XX_2_GAIN_B])
            },
            {
                ParameterId.IB2XX_2_TEMPERATURE,
                new Common.Data.Int16Parameter(
                    _parameterDescriptors[ParameterId.IB2XX_2_TEMPERATURE])
            },
            {
                ParameterId.IB2XX_3__GROUP_FIRST,
                new Common.Data.StringParameter(
                    _parameterDescriptors[ParameterId.IB2XX_3__GROUP_FIRST])
            },
            {
                ParameterId.IB2XX_3_ON,
                new Common.Data.BoolParameter(
                    _parameterDescriptors[ParameterId.IB2XX_3_ON])
            },
            {
                ParameterId.IB2XX_3_RF,
                new Common.Data.EnumParameter<DL_RfSide>(
                    _parameterDescriptors[ParameterId.IB2XX_3_RF])
            },
            {
                ParameterId.IB2XX_3_GAIN_A,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.IB2XX_3_GAIN_A])
            },
            {
                ParameterId.IB2XX_3_GAIN_B,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.IB2XX_3_GAIN_B])
            },
            {
                ParameterId.IB2XX_3_TEMPERATURE,
                new Common.Data.Int16Parameter(
                    _parameterDescriptors[ParameterId.IB2XX_3_TEMPERATURE])
            },
            {
                ParameterId.IB2XX_4__GROUP_FIRST,
                new Common.Data.StringParameter(
                    _parameterDescriptors[ParameterId.IB2XX_4__GROUP_FIRST])
            },
            {
                ParameterId.IB2XX_4_ON,
                new Common.Data.BoolParameter(
                    _parameterDescriptors[ParameterId.IB2XX_4_ON])
            },
            {
                ParameterId.IB2XX_4_RF,
                new Common.Data.EnumParameter<DL_RfSide>(
                    _parameterDescriptors[ParameterId.IB2XX_4_RF])
            },
            {
                ParameterId.IB2XX_4_GAIN_A,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.IB2XX_4_GAIN_A])
            },
            {
                ParameterId.IB2XX_4_GAIN_B,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.IB2XX_4_GAIN_B])
            },
            {
                ParameterId.IB2XX_4_TEMPERATURE,
                new Common.Data.Int16Parameter(
                    _parameterDescriptors[ParameterId.IB2XX_4_TEMPERATURE])
            },
            {
                ParameterId.IB2XX_5__GROUP_FIRST,
                new Common.Data.StringParameter(
                    _parameterDescriptors[ParameterId.IB2XX_5__GROUP_FIRST])
            },
            {
                ParameterId.IB2XX_5_ON,
                new Common.Data.BoolParameter(
                    _parameterDescriptors[ParameterId.IB2XX_5_ON])
            },
            {
                ParameterId.IB2XX_5_RF,
                new Common.Data.EnumParameter<DL_RfSide>(
                    _parameterDescriptors[ParameterId.IB2XX_5_RF])
            },
            {
                ParameterId.IB2XX_5_GAIN_A,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.IB2XX_5_GAIN_A])
            },
            {
                ParameterId.IB2XX_5_GAIN_B,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.IB2XX_5_GAIN_B])
            },
            {
                ParameterId.IB2XX_5_TEMPERATURE,
                new Common.Data.Int16Parameter(
                    _parameterDescriptors[ParameterId.IB2XX_5_TEMPERATURE])
            },
            {
                ParameterId.IB2XX_6__GROUP_FIRST,
                new Common.Data.StringParameter(
                    _parameterDescriptors[ParameterId.IB2XX_6__GROUP_FIRST])
            },
            {
                ParameterId.IB2XX_6_ON,
                new Common.Data.BoolParameter(
                    _parameterDescriptors[ParameterId.IB2XX_6_ON])
            },
            {
                ParameterId.IB2XX_6_RF,
                new Common.Data.EnumParameter<DL_RfSide>(
                    _parameterDescriptors[ParameterId.IB2XX_6_RF])
            },
            {
                ParameterId.IB2XX_6_GAIN_A,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.IB2XX_6_GAIN_A])
            },
            {
                ParameterId.IB2XX_6_GAIN_B,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.IB2XX_6_GAIN_B])
            },
            {
                ParameterId.IB2XX_6_TEMPERATURE,
                new Common.Data.Int16Parameter(
                    _parameterDescriptors[ParameterId.IB2XX_6_TEMPERATURE])
            },
            {
                ParameterId.IB2XX_7__GROUP_FIRST,
                new Common.Data.StringParameter(
                    _parameterDescriptors[ParameterId.IB2XX_7__GROUP_FIRST])
            },
            {
                ParameterId.IB2XX_7_ON,
                new Common.Data.BoolParameter(
                    _parameterDescriptors[ParameterId.IB2XX_7_ON])
            },
            {
                ParameterId.IB2XX_7_RF,
                new Common.Data.EnumParameter<DL_RfSide>(
                    _parameterDescriptors[ParameterId.IB2XX_7_RF])
            },
            {
                ParameterId.IB2XX_7_GAIN_A,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.IB2XX_7_GAIN_A])
            },
            {
                ParameterId.IB2XX_7_GAIN_B,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.IB2XX_7_GAIN_B])
            },
            {
                ParameterId.IB2XX_7_TEMPERATURE,
                new Common.Data.Int16Parameter(
                    _parameterDescriptors[ParameterId.IB2XX_7_TEMPERATURE])
            },
            {
                ParameterId.OB4XX_0__GROUP_FIRST,
                new Common.Data.Int16Parameter(
                    _parameterDescriptors[ParameterId.OB4XX_0__GROUP_FIRST])
            },
            {
                ParameterId.OB4XX_1__GROUP_FIRST,
                new Common.Data.Int16Parameter(
                    _parameterDescriptors[ParameterId.OB4XX_1__GROUP_FIRST])
            },
            {
                ParameterId.OB7XX_0__GROUP_FIRST,
                new Common.Data.BoolParameter(
                    _parameterDescriptors[ParameterId.OB7XX_0__GROUP_FIRST])
            },
            {
                ParameterId.OB7XX_0_LINK_ENABLE_1,
                new Common.Data.BoolParameter(
                    _parameterDescriptors[ParameterId.OB7XX_0_LINK_ENABLE_1])
            },
            {
                ParameterId.OB7XX_0_LINK_PWR,
                new Common.Data.BoolParameter(
                    _parameterDescriptors[ParameterId.OB7XX_0_LINK_PWR])
            },
            {
                ParameterId.OB7XX_0_LINK_PWR_1,
                new Common.Data.BoolParameter(
                    _parameterDescriptors[ParameterId.OB7XX_0_LINK_PWR_1])
            },
            {
                ParameterId.OB7XX_0_LASER_I_DET_1_4,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.OB7XX_0_LASER_I_DET_1_4])
            },
            {
                ParameterId.OB7XX_0_LASER_I_DET_5_8,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.OB7XX_0_LASER_I_DET_5_8])
            },
            {
                ParameterId.OB7XX_0_TEMPERATURE,
                new Common.Data.Int16Parameter(
                    _parameterDescriptors[ParameterId.OB7XX_0_TEMPERATURE])
            },
            {
                ParameterId.OB7XX_1__GROUP_FIRST,
                new Common.Data.BoolParameter(
                    _parameterDescriptors[ParameterId.OB7XX_1__GROUP_FIRST])
            },
            {
                ParameterId.OB7XX_1_LINK_ENABLE_1,
                new Common.Data.BoolParameter(
                    _parameterDescriptors[ParameterId.OB7XX_1_LINK_ENABLE_1])
            },
            {
                ParameterId.OB7XX_1_LINK_PWR,
                new Common.Data.BoolParameter(
                    _parameterDescriptors[ParameterId.OB7XX_1_LINK_PWR])
            },
            {
                ParameterId.OB7XX_1_LINK_PWR_1,
                new Common.Data.BoolParameter(
                    _parameterDescriptors[ParameterId.OB7XX_1_LINK_PWR_1])
            },
            {
                ParameterId.OB7XX_1_LASER_I_DET_1_4,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.OB7XX_1_LASER_I_DET_1_4])
            },
            {
                ParameterId.OB7XX_1_LASER_I_DET_5_8,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.OB7XX_1_LASER_I_DET_5_8])
            },
            {
                ParameterId.OB7XX_1_TEMPERATURE,
                new Common.Data.Int16Parameter(
                    _parameterDescriptors[ParameterId.OB7XX_1_TEMPERATURE])
            },
            {
                ParameterId.MAT3XX__GROUP_FIRST,
                new Common.Data.UInt8Parameter(
                    _parameterDescriptors[ParameterId.MAT3XX__GROUP_FIRST])
            },
            {
                ParameterId.MAT3XX_SN,
                new Common.Data.StringParameter(
                    _parameterDescriptors[ParameterId.MAT3XX_SN])
            },
            {
                ParameterId.A2B__GROUP_FIRST,
                new Common.Data.UInt8Parameter(
                    _parameterDescriptors[ParameterId.A2B__GROUP_FIRST])
            },
            {
                ParameterId.A2B_SN,
                new Common.Data.StringParameter(
                    _parameterDescriptors[ParameterId.A2B_SN])
            },
            {
                ParameterId.SA_IN__GROUP_FIRST,
                new Common.Data.EnumParameter<DL_5xxSaInSel>(
                    _parameterDescriptors[ParameterId.SA_IN__GROUP_FIRST])
            },
            {
                ParameterId.VIN_ALARM__GROUP_FIRST,
                new Common.Data.BoolParameter(
                    _parameterDescriptors[ParameterId.VIN_ALARM__GROUP_FIRST])
            },
            {
                ParameterId.VIN_ALARM_TH,
                new Common.Data.UInt16Parameter(
                    _parameterDescriptors[ParameterId.VIN_ALARM_TH])
            },
            {
                ParameterId.DIAGNOSTICS__GROUP_FIRST,
                new Common.Data.Int16Parameter(
                    _parameterDescriptors[ParameterId.DIAGNOSTICS__GROUP_FIRST])
            },
            {
                ParameterId.DIAGNOSTICS_5V,
                new Common.Data.Int16Parameter(
                    _parameterDescriptors[ParameterId.DIAGNOSTICS_5V])
            },
            {
                ParameterId.DIAGNOSTICS_3V3,
                new Common.Data.Int16Parameter(
                    _parameterDescriptors[ParameterId.DIAGNOSTICS_3V3])
            },
            {
                ParameterId.DIAGNOSTICS_1V8,
                new Common.Data.Int16Parameter(
                    _parameterDescriptors[ParameterId.DIAGNOSTICS_1V8])
            },
            {
                ParameterId.DIAGNOSTICS_12V_MEAS,
                new Common.Data.Int16Parameter(
                    _parameterDescriptors[ParameterId.DIAGNOSTICS_12V_MEAS])
            },
            {
                ParameterId.DIAGNOSTICS_12V_XLR,
                new Common.Data.Int16Parameter(
                    _parameterDescriptors[ParameterId.DIAGNOSTICS_12V_XLR])
            },
            {
                ParameterId.DIAGNOSTICS_TEMP_CB,
                new Common.Data.Int16Parameter(
                    _parameterDescriptors[ParameterId.DIAGNOSTICS_TEMP_CB])
            },
            {
                ParameterId.DIAGNOSTICS_TEMP_DCDC,
                new Common.Data.FloatParameter(
                    _parameterDescriptors[ParameterId.DIAGNOSTICS_TEMP_DCDC])
            },
            {
                ParameterId.DIAGNOSTICS_FAN_DCDC,
                new Common.Data.UInt8Parameter(
                    _parameterDescriptors[ParameterId.DIAGNOSTICS_FAN_DCDC])
            },
            {
                ParameterId.DIAGNOSTICS_FAN_RF,
                new Common.Data.UInt8Parameter(
                    _parameterDescriptors[ParameterId.DIAGNOSTICS_FAN_RF])
            },
            {
                ParameterId.DIAGNOSTICS_TEMP_PANEL,
                new Common.Data.Int8Parameter(
                    _parameterDescriptors[ParameterId.DIAGNOSTICS_TEMP_PANEL])
            },
            {
                ParameterId.E2_CMD__GROUP_FIRST,
                new Common.Data.UInt8Parameter(
                    _parameterDescriptors[ParameterId.E2_CMD__GROUP_FIRST])
            },
            {
                ParameterId.E2_CMD_USER_SAVE_ALL,
                new Common.Data.UInt8Parameter(
                    _parameterDescriptors[ParameterId.E2_CMD_USER_SAVE_ALL])
            },
        };

        /// <summary>
        /// Every descriptor gets its own key cast to uint as its numeric id, so renumbering
        /// ParameterId changes the ids carried by the descriptors. Entries keyed __GROUP_FIRST
        /// carry the first parameter of a group under its own name: DPY__GROUP_FIRST is
        /// "BACKLIGHT_MODE", and DIAGNOSTICS__GROUP_FIRST is "12V". Names alone repeat across
        /// groups, as "NAME", "ON" and "TEMPERATURE" do for each board. Only the name together with
        /// the group string tells them apart. Access is R for read-only values such as voltages and
        /// temperatures, RW for settings, and W for the E2_CMD entries. A duplicate key here throws
        /// during static initialization, which makes the Data type unusable.
        /// </summary>
        static Dictionary<ParameterId, Common.Data.ParameterDescriptor> _parameterDescriptors = new()
        {
            {
                ParameterId.DPY__GROUP_FIRST,
                new Common.Data.EnumParameterDescriptor<DL_DpyBl>(
                    "BACKLIGHT_MODE", 
                    "DPY", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.DPY__GROUP_FIRST, 
                    DL_DpyBl.Auto, 
                    Common.Data.DataType.Int8, 
                    "", 
                    "Display backlight user levels", 
                    "")
            },
            {
                ParameterId.DPY_OFF_TIMEOUT,
                new Common.Data.NumericParameterDescriptor<byte>(
                    "OFF_TIMEOUT", 
                    Common.Data.DataType.UInt8, 
                    "DPY", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.DPY_OFF_TIMEOUT, 
                    120, 
                    10, 
                    120, 
                    10, 
                    1m, 
                    "sec",
                    "",
                    "")
            },
            {
                ParameterId.DPY_SCREENSAVER,
                new Common.Data.BooleanParameterDescriptor(
                    "SCREENSAVER", 
                    "DPY", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.DPY_SCREENSAVER, 
                    false, 
                    "", 
                    "0 = disabled, 1 = enabled", 
                    "")
            },
            {
                ParameterId.DPY_TOUCHSCREEN_DISABLE,
                new Common.Data.BooleanParameterDescriptor(
                    "TOUCHSCREEN_DISABLE", 
                    "DPY", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.DPY_TOUCHSCREEN_DISABLE, 
                    false, 
                    "", 
                    "0 = not disabled, 1 = disabled", 
                    "")
            },
            {
                ParameterId.DPY_LOCK_MODE,
                new Common.Data.EnumParameterDescriptor<DL_DpyLockMode>(
                    "LOCK_MODE", 
                    "DPY", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.DPY_LOCK_MODE, 
                    DL_DpyLockMode.Mode0, 
                    Common.Data.DataType.Int8, 
                    "", 
                    "", 
                    "")
            },
            {
                ParameterId.LED__GROUP_FIRST,
                new Common.Data.NumericParameterDescriptor<byte>(
                    "BRIGHTNESS", 
                    Common.Data.DataType.UInt8, 
                    "LED", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.LED__GROUP_FIRST, 
                    3, 
                    0, 
                    5, 
                    1, 
                    1m, 
                    "", 
                    "", 
                    "")
            },
            {
                ParameterId.BT__GROUP_FIRST,
                new Common.Data.BooleanParameterDescriptor(
                    "ENABLE", 
                    "BT", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.BT__GROUP_FIRST, 
                    true, 
                    "", 
                    "", 
                    "")
            },
            {
                ParameterId.BT_MODE,
                new Common.Data.EnumParameterDescriptor<DL_BtMode>(
                    "MODE", 
                    "BT", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.BT_MODE, 
                    DL_BtMode.Belmevel, 
                    Common.Data.DataType.Int8, 
                    "", 
                    "", 
                    "")
            },
            {
                ParameterId.BT_PASSCODE_ENABLE,
                new Common.Data.BooleanParameterDescriptor(
                    "PASSCODE_ENABLE", 
                    "BT", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.BT_PASSCODE_ENABLE, 
                    false, 
                    "", 
                    "", 
                    "")
            },
            {
                ParameterId.BT_PASSCODE_VALUE,
                new Common.Data.NumericParameterDescriptor<uint>(
                    "PASSCODE_VALUE", 
                    Common.Data.DataType.UInt32, 
                    "BT", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.BT_PASSCODE_VALUE, 
                    0, 
                    0, 
                    4294967295, 
                    1, 
                    1m, 
                    "", 
                    "", 
                    "")
            },
            {
                ParameterId.CONFIG__GROUP_FIRST,
                new Common.Data.StringParameterDescriptor(
                    "NAME_8TO4", 
                    "CONFIG", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.CONFIG__GROUP_FIRST, 
                    "", 
                    12, 
                    false, 
                    "", 
                    "8to4 configuration name", 
                    "")
            },
            {
                ParameterId.CONFIG_NAME_4TO2_1ST,
                new Common.Data.StringParameterDescriptor(
                    "NAME_4TO2_1ST", 
                    "CONFIG", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.CONFIG_NAME_4TO2_1ST, 
                    "", 
                    12, 
                    false,
                    "", 
                    "4to2 1st configuration name", 
                    "")
            },
            {
                ParameterId.CONFIG_NAME_4TO2_2ND,
                new Common.Data.StringParameterDescriptor(
                    "NAME_4TO2_2ND", 
                    "CONFIG", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.CONFIG_NAME_4TO2_2ND, 
                    "", 
                    12, 
                    false, 
                    "", 
                    "4to2 2nd configuration name", 
                    "")
            },
            {
                ParameterId.CONFIG_CONFIG,
                new Common.Data.EnumParameterDescriptor<DL_Config>(
                    "CONFIG", 
                    "CONFIG", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.CONFIG_CONFIG, 
                    DL_Config._8to4, 
                    Common.Data.DataType.Int8, 
                    "", 
                    "", 
                    "")
            },
            {
                ParameterId.CONFIG_CONFIG_STR,
                new Common.Data.StringParameterDescriptor(
                    "CONFIG_STR", 
                    "CONFIG", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.CONFIG_CONFIG_STR, 
                    "", 
                    12, 
                    false, 
                    "", 
                    "Configuration string", 
                    "")
            },
            {
                ParameterId.MB__GROUP_FIRST,
                new Common.Data.StringParameterDescriptor(
                    "OL_BOARD", 
                    "MB", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.MB__GROUP_FIRST, 
                    "", 
                    24, 
                    false, 
                    "", 
                    "", 
                    "")
            },
            {
                ParameterId.MB_HW_REV_BOARD,
                new Common.Data.NumericParameterDescriptor<byte>(
                    "HW_REV_BOARD", 
                    Common.Data.DataType.UInt8, 
                    "MB", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.MB_HW_REV_BOARD, 
                    0, 
                    0, 
                    255, 
                    1, 
                    1m, 
                    "", 
                    "HW revision of the Main Board", 
                    "")
            },
            {
                ParameterId.MB_OPTION,
                new Common.Data.StringParameterDescriptor(
                    "OPTION[0]", 
                    "MB", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.MB_OPTION, 
                    "", 
                    3, 
                    true, 
                    "", 
                    "", 
                    "")
            },
            {
                ParameterId.MB_OPTION_1,
                new Common.Data.StringParameterDescriptor(
                    "OPTION[1]", 
                    "MB", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.MB_OPTION_1, 
                    "", 
                    3, 
                    true, 
                    "", 
                    "", 
                    "")
            },
            {
                ParameterId.MB_OPTION_2,
                new Common.Data.StringParameterDescriptor(
                    "OPTION[2]", 
                    "MB", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.MB_OPTION_2, 
                    "", 
                    3, 
                    true, 
                    "", 
                    "", 
                    "")
            },
            {
                ParameterId.MB_OPTION_3,
                new Common.Data.StringParameterDescriptor(
                    "OPTION[3]", 
                    "MB", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.MB_OPTION_3, 
                    "", 
                    3, 
                    true, 
                    "", 
                    "", 
                    "")
            },
            {
                ParameterId.MB_OPTION_4,
                new Common.Data.StringParameterDescriptor(
                    "OPTION[4]", 
                    "MB", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.MB_OPTION_4, 
                    "", 
                    3, 
                    true, 
                    "", 
                    "", 
                    "")
            },
            {
                ParameterId.MB_OPTION_5,
                new Common.Data.StringParameterDescriptor(
                    "OPTION[5]", 
                    "MB", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.MB_OPTION_5, 
                    "", 
                    3, 
                    true, 
                    "", 
                    "", 
                    "")
            },
            {
                ParameterId.MB_OPTION_6,
                new Common.Data.StringParameterDescriptor(
                    "OPTION[6]", 
                    "MB", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.MB_OPTION_6, 
                    "", 
                    3, 
                    true, 
                    "", 
                    "", 
                    "")
            },
            {
                ParameterId.MB_OPTION_7,
                new Common.Data.StringParameterDescriptor(
                    "OPTION[7]", 
                    "MB", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.MB_OPTION_7, 
                    "", 
                    3, 
                    true, 
                    "", 
                    "", 
                    "")
            },
            {
                ParameterId.MB_OPTION_8,
                new Common.Data.StringParameterDescriptor(
                    "OPTION[8]", 
                    "MB", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.MB_OPTION_8, 
                    "", 
                    3, 
                    true, 
                    "", 
                    "", 
                    "")
            },
            {
                ParameterId.MB_OPTION_9,
                new Common.Data.StringParameterDescriptor(
                    "OPTION[9]", 
                    "MB", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.MB_OPTION_9, 
                    "", 
                    3, 
                    true, 
                    "", 
                    "", 
                    "")
            },
            {
                ParameterId.IB1XX_0__GROUP_FIRST,
                new Common.Data.StringParameterDescriptor(
                    "NAME", 
                    "IB1XX_0", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_0__GROUP_FIRST, 
                    "", 
                    12, 
                    false, 
                    "", 
                    "IB name", 
                    "")
            },
            {
                ParameterId.IB1XX_0_ON,
                new Common.Data.BooleanParameterDescriptor(
                    "ON", 
                    "IB1XX_0", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_0_ON, 
                    false, 
                    "", 
                    "Board enable", 
                    "")
            },
            {
                ParameterId.IB1XX_0_RF,
                new Common.Data.EnumParameterDescriptor<DL_RfSide>(
                    "RF", 
                    "IB1XX_0", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_0_RF, 
                    DL_RfSide.Ab, 
                    Common.Data.DataType.Int8, 
                    "", 
                    "Enable sides: A, B, AB", 
                    "")
            },
            {
                ParameterId.IB1XX_0_DC,
                new Common.Data.EnumParameterDescriptor<DL_DcType>(
                    "DC", 
                    "IB1XX_0", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_0_DC, 
                    DL_DcType.None, 
                    Common.Data.DataType.Int8, 
                    "", 
                    "- = none, A/B = Boost, H = High current", 
                    "")
            },
            {
                ParameterId.IB1XX_0_GAIN_A,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "GAIN_A", 
                    Common.Data.DataType.Int8, 
                    "IB1XX_0", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_0_GAIN_A, 
                    0, 
                    -25, 
                    3, 
                    0.5, 
                    0.5m, 
                    "dB", 
                    "User gain for side A (0.5 dB resolution)", 
                    "")
            },
            {
                ParameterId.IB1XX_0_GAIN_B,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "GAIN_B", 
                    Common.Data.DataType.Int8, 
                    "IB1XX_0", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_0_GAIN_B, 
                    0, 
                    -25, 
                    3, 
                    0.5, 
                    0.5m, 
                    "dB", 
                    "User gain for side B (0.5 dB resolution)", 
                    "")
            },
            {
                ParameterId.IB1XX_0_VOLTAGE_A,
                new Common.Data.NumericParameterDescriptor<ushort>(
                    "VOLTAGE_A", 
                    Common.Data.DataType.UInt16, 
                    "IB1XX_0", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB1XX_0_VOLTAGE_A, 
                    0, 
                    0, 
                    2500, 
                    1, 
                    1m, 
                    "mV", 
                    "RF_A voltage", 
                    "")
            },
            {
                ParameterId.IB1XX_0_CURRENT_A,
                new Common.Data.NumericParameterDescriptor<ushort>(
                    "CURRENT_A", 
                    Common.Data.DataType.UInt16, 
                    "IB1XX_0", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB1XX_0_CURRENT_A, 
                    0, 
                    0, 
                    400, 
                    1, 
                    1m, 
                    "mA", 
                    "RF_A current", 
                    "")
            },
            {
                ParameterId.IB1XX_0_VOLTAGE_B,
                new Common.Data.NumericParameterDescriptor<ushort>(
                    "VOLTAGE_B", 
                    Common.Data.DataType.UInt16, 
                    "IB1XX_0", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB1XX_0_VOLTAGE_B, 
                    0, 
                    0, 
                    2500, 
                    1, 
                    1m, 
                    "mV", 
                    "RF_B voltage", 
                    "")
            },
            {
                ParameterId.IB1XX_0_CURRENT_B,
                new Common.Data.NumericParameterDescriptor<ushort>(
                    "CURRENT_B", 
                    Common.Data.DataType.UInt16, 
                    "IB1XX_0", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB1XX_0_CURRENT_B, 
                    0, 
                    0, 
                    400, 
                    1, 
                    1m, 
                    "mA", 
                    "RF_B current", 
                    "")
            },
            {
                ParameterId.IB1XX_0_TEMPERATURE,
                new Common.Data.NumericParameterDescriptor<short>(
                    "TEMPERATURE", 
                    Common.Data.DataType.Int16, 
                    "IB1XX_0", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB1XX_0_TEMPERATURE, 
                    0, 
                    -32768, 
                    32767, 
                    1, 
                    1m, 
                    "CELSIUS", 
                    "Device junction temperature", 
                    "")
            },
            {
                ParameterId.IB1XX_1__GROUP_FIRST,
                new Common.Data.StringParameterDescriptor(
                    "NAME", 
                    "IB1XX_1", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_1__GROUP_FIRST, 
                    "", 
                    12, 
                    false, 
                    "", 
                    "IB name", 
                    "")
            },
            {
                ParameterId.IB1XX_1_ON,
                new Common.Data.BooleanParameterDescriptor(
                    "ON", 
                    "IB1XX_1", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_1_ON, 
                    false, 
                    "", 
                    "Board enable", 
                    "")
            },
            {
                ParameterId.IB1XX_1_RF,
                new Common.Data.EnumParameterDescriptor<DL_RfSide>(
                    "RF", 
                    "IB1XX_1", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_1_RF, 
                    DL_RfSide.Ab, 
                    Common.Data.DataType.Int8, 
                    "", 
                    "Enable sides: A, B, AB", 
                    "")
            },
            {
                ParameterId.IB1XX_1_DC,
                new Common.Data.EnumParameterDescriptor<DL_DcType>(
                    "DC", 
                    "IB1XX_1", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_1_DC, 
                    DL_DcType.None, 
                    Common.Data.DataType.Int8, 
                    "", 
                    "- = none, A/B = Boost, H = High current", 
                    "")
            },
            {
                ParameterId.IB1XX_1_GAIN_A,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "GAIN_A", 
                    Common.Data.DataType.Int8, 
                    "IB1XX_1", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_1_GAIN_A, 
                    0, 
                    -25, 
                    3, 
                    0.5, 
                    0.5m,
                    "dB", 
                    "User gain for side A (0.5 dB resolution)",
                    "")
            },
            {
                ParameterId.IB1XX_1_GAIN_B,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "GAIN_B", 
                    Common.Data.DataType.Int8, 
                    "IB1XX_1", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_1_GAIN_B, 
                    0, 
                    -25, 
                    3, 
                    0.5, 
                    0.5m, 
                    "dB", 
                    "User gain for side B (0.5 dB resolution)", 
                    "")
            },
            {
                ParameterId.IB1XX_1_VOLTAGE_A,
                new Common.Data.NumericParameterDescriptor<ushort>(
                    "VOLTAGE_A", 
                    Common.Data.DataType.UInt16, 
                    "IB1XX_1", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB1XX_1_VOLTAGE_A, 
                    0, 
                    0, 
                    2500, 
                    1, 
                    1m, 
                    "mV", 
                    "RF_A voltage", 
                    "")
            },
            {
                ParameterId.IB1XX_1_CURRENT_A,
                new Common.Data.NumericParameterDescriptor<ushort>(
                    "CURRENT_A", 
                    Common.Data.DataType.UInt16, 
                    "IB1XX_1", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB1XX_1_CURRENT_A, 
                    0, 
                    0, 
                    400, 
                    1, 
                    1m, 
                    "mA", 
                    "RF_A current", 
                    "")
            },
            {
                ParameterId.IB1XX_1_VOLTAGE_B,
                new Common.Data.NumericParameterDescriptor<ushort>(
                    "VOLTAGE_B", 
                    Common.Data.DataType.UInt16, 
                    "IB1XX_1", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB1XX_1_VOLTAGE_B, 
                    0, 
                    0, 
                    2500, 
                    1, 
                    1m, 
                    "mV", 
                    "RF_B voltage", 
                    "")
            },
            {
                ParameterId.IB1XX_1_CURRENT_B,
                new Common.Data.NumericParameterDescriptor<ushort>(
                    "CURRENT_B", 
                    Common.Data.DataType.UInt16, 
                    "IB1XX_1", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB1XX_1_CURRENT_B, 
                    0, 
                    0, 
                    400, 
                    1, 
                    1m, 
                    "mA", 
                    "RF_B current", 
                    "")
            },
            {
                ParameterId.IB1XX_1_TEMPERATURE,
                new Common.Data.NumericParameterDescriptor<short>(
                    "TEMPERATURE", 
                    Common.Data.DataType.Int16, 
                    "IB1XX_1", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB1XX_1_TEMPERATURE, 
                    0, 
                    -32768, 
                    32767, 
                    1, 
                    1m, 
                    "CELSIUS", 
                    "Device junction temperature", 
                    "")
            },
            {
                ParameterId.IB1XX_2__GROUP_FIRST,
                new Common.Data.StringParameterDescriptor(
                    "NAME", 
                    "IB1XX_2", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_2__GROUP_FIRST, 
                    "", 
                    12, 
                    false, 
                    "", 
                    "IB name", 
                    "")
            },
            {
                ParameterId.IB1XX_2_ON,
                new Common.Data.BooleanParameterDescriptor(
                    "ON", 
                    "IB1XX_2", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_2_ON, 
                    false, 
                    "", 
                    "Board enable", 
                    "")
            },
            {
                ParameterId.IB1XX_2_RF,
                new Common.Data.EnumParameterDescriptor<DL_RfSide>(
                    "RF", 
                    "IB1XX_2", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_2_RF, 
                    DL_RfSide.Ab, 
                    Common.Data.DataType.Int8, 
                    "", 
                    "Enable sides: A, B, AB", 
                    "")
            },
            {
                ParameterId.IB1XX_2_DC,
                new Common.Data.EnumParameterDescriptor<DL_DcType>(
                    "DC", 
                    "IB1XX_2", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_2_DC, 
                    DL_DcType.None, 
                    Common.Data.DataType.Int8, 
                    "", 
                    "- = none, A/B = Boost, H = High current", 
                    "")
            },
            {
                ParameterId.IB1XX_2_GAIN_A,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "GAIN_A", 
                    Common.Data.DataType.Int8, 
                    "IB1XX_2", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_2_GAIN_A, 
                    0, 
                    -25, 
                    3, 
                    0.5, 
                    0.5m,
                    "dB", 
                    "User gain for side A (0.5 dB resolution)",
                    "")
            },
            {
                ParameterId.IB1XX_2_GAIN_B,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "GAIN_B", 
                    Common.Data.DataType.Int8, 
                    "IB1XX_2", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_2_GAIN_B, 
                    0, 
                    -25, 
                    3, 
                    0.5, 
                    0.5m, 
                    "dB", 
                    "User gain for side B (0.5 dB resolution)", 
                    "")
            },
            {
                ParameterId.IB1XX_2_VOLTAGE_A,
                new Common.Data.NumericParameterDescriptor<ushort>(
                    "VOLTAGE_A", 
                    Common.Data.DataType.UInt16, 
                    "IB1XX_2", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB1XX_2_VOLTAGE_A, 
                    0, 
                    0, 
                    2500, 
                    1, 
                    1m, 
                    "mV", 
                    "RF_A voltage", 
                    "")
            },
            {
                ParameterId.IB1XX_2_CURRENT_A,
                new Common.Data.NumericParameterDescriptor<ushort>(
                    "CURRENT_A", 
                    Common.Data.DataType.UInt16, 
                    "IB1XX_2", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB1XX_2_CURRENT_A, 
                    0, 
                    0, 
                    400, 
                    1, 
                    1m, 
                    "mA", 
                    "RF_A current", 
                    "")
            },
            {
                ParameterId.IB1XX_2_VOLTAGE_B,
                new Common.Data.NumericParameterDescriptor<ushort>(
                    "VOLTAGE_B", 
                    Common.Data.DataType.UInt16, 
                    "IB1XX_2", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB1XX_2_VOLTAGE_B, 
                    0, 
                    0, 
                    2500, 
                    1, 
                    1m, 
                    "mV", 
                    "RF_B voltage", 
                    "")
            },
            {
                ParameterId.IB1XX_2_CURRENT_B,
                new Common.Data.NumericParameterDescriptor<ushort>(
                    "CURRENT_B", 
                    Common.Data.DataType.UInt16, 
                    "IB1XX_2", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB1XX_2_CURRENT_B, 
                    0, 
                    0, 
                    400, 
                    1, 
                    1m, 
                    "mA", 
                    "RF_B current", 
                    "")
            },
            {
                ParameterId.IB1XX_2_TEMPERATURE,
                new Common.Data.NumericParameterDescriptor<short>(
                    "TEMPERATURE", 
                    Common.Data.DataType.Int16, 
                    "IB1XX_2", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB1XX_2_TEMPERATURE, 
                    0, 
                    -32768, 
                    32767, 
                    1, 
                    1m, 
                    "CELSIUS", 
                    "Device junction temperature", 
                    "")
            },
            {
                ParameterId.IB1XX_3__GROUP_FIRST,
                new Common.Data.StringParameterDescriptor(
                    "NAME", 
                    "IB1XX_3", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_3__GROUP_FIRST, 
                    "", 
                    12, 
                    false, 
                    "", 
                    "IB name", 
                    "")
            },
            {
                ParameterId.IB1XX_3_ON,
                new Common.Data.BooleanParameterDescriptor(
                    "ON", 
                    "IB1XX_3", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_3_ON, 
                    false, 
                    "", 
                    "Board enable", 
                    "")
            },
            {
                ParameterId.IB1XX_3_RF,
                new Common.Data.EnumParameterDescriptor<DL_RfSide>(
                    "RF", 
                    "IB1XX_3", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_3_RF, 
                    DL_RfSide.Ab, 
                    Common.Data.DataType.Int8, 
                    "", 
                    "Enable sides: A, B, AB", 
                    "")
            },
            {
                ParameterId.IB1XX_3_DC,
                new Common.Data.EnumParameterDescriptor<DL_DcType>(
                    "DC", 
                    "IB1XX_3", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_3_DC, 
                    DL_DcType.None, 
                    Common.Data.DataType.Int8, 
                    "", 
                    "- = none, A/B = Boost, H = High current", 
                    "")
            },
            {
                ParameterId.IB1XX_3_GAIN_A,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "GAIN_A", 
                    Common.Data.DataType.Int8, 
                    "IB1XX_3", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_3_GAIN_A, 
                    0, 
                    -25, 
                    3, 
                    0.5, 
                    0.5m, 
                    "dB", 
                    "User gain for side A (0.5 dB resolution)", 
                    "")
            },
            {
                ParameterId.IB1XX_3_GAIN_B,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "GAIN_B", 
                    Common.Data.DataType.Int8, 
                    "IB1XX_3", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_3_GAIN_B, 
                    0, 
                    -25, 
                    3, 
                    0.5, 
                    0.5m, 
                    "dB", 
                    "User gain for side B (0.5 dB resolution)", 
                    "")
            },
            {
                ParameterId.IB1XX_3_VOLTAGE_A,
                new Common.Data.NumericParameterDescriptor<ushort>(
                    "VOLTAGE_A", 
                    Common.Data.DataType.UInt16, 
                    "IB1XX_3", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB1XX_3_VOLTAGE_A, 
                    0, 
                    0, 
                    2500, 
                    1, 
                    1m, 
                    "mV", 
                    "RF_A voltage", 
                    "")
            },
            {
                ParameterId.IB1XX_3_CURRENT_A,
                new Common.Data.NumericParameterDescriptor<ushort>(
                    "CURRENT_A", 
                    Common.Data.DataType.UInt16, 
                    "IB1XX_3", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB1XX_3_CURRENT_A, 
                    0, 
                    0, 
                    400, 
                    1, 
                    1m, 
                    "mA", 
                    "RF_A current", 
                    "")
            },
            {
                ParameterId.IB1XX_3_VOLTAGE_B,
                new Common.Data.NumericParameterDescriptor<ushort>(
                    "VOLTAGE_B", 
                    Common.Data.DataType.UInt16, 
                    "IB1XX_3", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB1XX_3_VOLTAGE_B, 
                    0, 
                    0, 
                    2500, 
                    1, 
                    1m, 
                    "mV", 
                    "RF_B voltage", 
                    "")
            },
            {
                ParameterId.IB1XX_3_CURRENT_B,
                new Common.Data.NumericParameterDescriptor<ushort>(
                    "CURRENT_B", 
                    Common.Data.DataType.UInt16, 
                    "IB1XX_3", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB1XX_3_CURRENT_B, 
                    0, 
                    0, 
                    400, 
                    1, 
                    1m, 
                    "mA", 
                    "RF_B current", 
                    "")
            },
            {
                ParameterId.IB1XX_3_TEMPERATURE,
                new Common.Data.NumericParameterDescriptor<short>(
                    "TEMPERATURE", 
                    Common.Data.DataType.Int16, 
                    "IB1XX_3", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB1XX_3_TEMPERATURE, 
                    0, 
                    -32768, 
                    32767, 
                    1, 
                    1m, 
                    "CELSIUS", 
                    "Device junction temperature", 
                    "")
            },
            {
                ParameterId.IB1XX_4__GROUP_FIRST,
                new Common.Data.StringParameterDescriptor(
                    "NAME", 
                    "IB1XX_4", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_4__GROUP_FIRST, 
                    "", 
                    12, 
                    false, 
                    "", 
                    "IB name", 
                    "")
            },
            {
                ParameterId.IB1XX_4_ON,
                new Common.Data.BooleanParameterDescriptor(
                    "ON", 
                    "IB1XX_4", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_4_ON, 
                    false, 
                    "", 
                    "Board enable", 
                    "")
            },
            {
                ParameterId.IB1XX_4_RF,
                new Common.Data.EnumParameterDescriptor<DL_RfSide>(
                    "RF", 
                    "IB1XX_4", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_4_RF, 
                    DL_RfSide.Ab, 
                    Common.Data.DataType.Int8, 
                    "", 
                    "Enable sides: A, B, AB", 
                    "")
            },
            {
                ParameterId.IB1XX_4_DC,
                new Common.Data.EnumParameterDescriptor<DL_DcType>(
                    "DC", 
                    "IB1XX_4", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_4_DC, 
                    DL_DcType.None, 
                    Common.Data.DataType.Int8, 
                    "", 
                    "- = none, A/B = Boost, H = High current", 
                    "")
            },
            {
                ParameterId.IB1XX_4_GAIN_A,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "GAIN_A", 
                    Common.Data.DataType.Int8, 
                    "IB1XX_4", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_4_GAIN_A, 
                    0, 
                    -25, 
                    3, 
                    0.5, 
                    0.5m, 
                    "dB", 
                    "User gain for side A (0.5 dB resolution)", 
                    "")
            },
            {
                ParameterId.IB1XX_4_GAIN_B,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "GAIN_B", 
                    Common.Data.DataType.Int8, 
                    "IB1XX_4", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_4_GAIN_B, 
                    0, 
                    -25, 
                    3, 
                    0.5, 
                    0.5m, 
                    "dB", 
                    "User gain for side B (0.5 dB resolution)", 
                    "")
            },
            {
                ParameterId.IB1XX_4_VOLTAGE_A,
                new Common.Data.NumericParameterDescriptor<ushort>(
                    "VOLTAGE_A",
                    Common.Data.DataType.UInt16,
                    "IB1XX_4",
                    Common.Data.Access.R,
                    (uint)ParameterId.IB1XX_4_VOLTAGE_A,
                    0,
                    0,
                    2500,
                    1,
                    1m, 
                    "mV",
                    "RF_A voltage",
                    "")
            },
            {
                ParameterId.IB1XX_4_CURRENT_A,
                new Common.Data.NumericParameterDescriptor<ushort>(
                    "CURRENT_A", 
                    Common.Data.DataType.UInt16, 
                    "IB1XX_4", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB1XX_4_CURRENT_A, 
                    0, 
                    0, 
                    400, 
                    1, 
                    1m, 
                    "mA", 
                    "RF_A current", 
                    "")
            },
            {
                ParameterId.IB1XX_4_VOLTAGE_B,
                new Common.Data.NumericParameterDescriptor<ushort>(
                    "VOLTAGE_B", 
                    Common.Data.DataType.UInt16, 
                    "IB1XX_4", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB1XX_4_VOLTAGE_B, 
                    0, 
                    0, 
                    2500, 
                    1, 
                    1m,
                    "mV",
                    "RF_B voltage",
                    "")
            },
            {
                ParameterId.IB1XX_4_CURRENT_B,
                new Common.Data.NumericParameterDescriptor<ushort>(
                    "CURRENT_B", 
                    Common.Data.DataType.UInt16, 
                    "IB1XX_4", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB1XX_4_CURRENT_B, 
                    0, 
                    0, 
                    400, 
                    1, 
                    1m, 
                    "mA", 
                    "RF_B current", 
                    "")
            },
            {
                ParameterId.IB1XX_4_TEMPERATURE,
                new Common.Data.NumericParameterDescriptor<short>(
                    "TEMPERATURE", 
                    Common.Data.DataType.Int16, 
                    "IB1XX_4", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB1XX_4_TEMPERATURE, 
                    0, 
                    -32768, 
                    32767, 
                    1, 
                    1m, 
                    "CELSIUS", 
                    "Device junction temperature", 
                    "")
            },
            {
                ParameterId.IB1XX_5__GROUP_FIRST,
                new Common.Data.StringParameterDescriptor(
                    "NAME", 
                    "IB1XX_5", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_5__GROUP_FIRST, 
                    "", 
                    12, 
                    false, 
                    "", 
                    "IB name", 
                    "")
            },
            {
                ParameterId.IB1XX_5_ON,
                new Common.Data.BooleanParameterDescriptor(
                    "ON", 
                    "IB1XX_5", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_5_ON, 
                    false, 
                    "", 
                    "Board enable", 
                    "")
            },
            {
                ParameterId.IB1XX_5_RF,
                new Common.Data.EnumParameterDescriptor<DL_RfSide>(
                    "RF", 
                    "IB1XX_5", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_5_RF, 
                    DL_RfSide.Ab, 
                    Common.Data.DataType.Int8, 
                    "", 
                    "Enable sides: A, B, AB", 
                    "")
            },
            {
                ParameterId.IB1XX_5_DC,
                new Common.Data.EnumParameterDescriptor<DL_DcType>(
                    "DC", 
                    "IB1XX_5", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_5_DC, 
                    DL_DcType.None, 
                    Common.Data.DataType.Int8, 
                    "", 
                    "- = none, A/B = Boost, H = High current", 
                    "")
            },
            {
                ParameterId.IB1XX_5_GAIN_A,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "GAIN_A", 
                    Common.Data.DataType.Int8, 
                    "IB1XX_5", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_5_GAIN_A, 
                    0, 
                    -25, 
                    3, 
                    0.5, 
                    0.5m, 
                    "dB", 
                    "User gain for side A (0.5 dB resolution)", 
                    "")
            },
            {
                ParameterId.IB1XX_5_GAIN_B,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "GAIN_B", 
                    Common.Data.DataType.Int8, "IB1XX_5", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_5_GAIN_B, 
                    0, 
                    -25, 
                    3,
                    0.5,
                    0.5m, 
                    "dB", 
                    "User gain for side B (0.5 dB resolution)", 
                    "")
            },
            {
                ParameterId.IB1XX_5_VOLTAGE_A,
                new Common.Data.NumericParameterDescriptor<ushort>(
                    "VOLTAGE_A",
                    Common.Data.DataType.UInt16,
                    "IB1XX_5",
                    Common.Data.Access.R,
                    (uint)ParameterId.IB1XX_5_VOLTAGE_A,
                    0,
                    0,
                    2500,
                    1,
                    1m, 
                    "mV",
                    "RF_A voltage",
                    "")
            },
            {
                ParameterId.IB1XX_5_CURRENT_A,
                new Common.Data.NumericParameterDescriptor<ushort>(
                    "CURRENT_A", 
                    Common.Data.DataType.UInt16, 
                    "IB1XX_5", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB1XX_5_CURRENT_A, 
                    0, 
                    0, 
                    400, 
                    1, 
                    1m, 
                    "mA", 
                    "RF_A current", 
                    "")
            },
            {
                ParameterId.IB1XX_5_VOLTAGE_B,
                new Common.Data.NumericParameterDescriptor<ushort>(
                    "VOLTAGE_B", 
                    Common.Data.DataType.UInt16, 
                    "IB1XX_5", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB1XX_5_VOLTAGE_B, 
                    0, 
                    0, 
                    2500, 
                    1, 
                    1m,
                    "mV",
                    "RF_B voltage",
                    "")
            },
            {
                ParameterId.IB1XX_5_CURRENT_B,
                new Common.Data.NumericParameterDescriptor<ushort>(
                    "CURRENT_B", 
                    Common.Data.DataType.UInt16, 
                    "IB1XX_5", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB1XX_5_CURRENT_B, 
                    0, 
                    0, 
                    400, 
                    1, 
                    1m, 
                    "mA", 
                    "RF_B current", 
                    "")
            },
            {
                ParameterId.IB1XX_5_TEMPERATURE,
                new Common.Data.NumericParameterDescriptor<short>(
                    "TEMPERATURE", 
                    Common.Data.DataType.Int16, 
                    "IB1XX_5", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB1XX_5_TEMPERATURE, 
                    0, 
                    -32768, 
                    32767, 
                    1, 
                    1m, 
                    "CELSIUS", 
                    "Device junction temperature", 
                    "")
            },
            {
                ParameterId.IB1XX_6__GROUP_FIRST,
                new Common.Data.StringParameterDescriptor(
                    "NAME", 
                    "IB1XX_6", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_6__GROUP_FIRST, 
                    "", 
                    12, 
                    false, 
                    "", 
                    "IB name", 
                    "")
            },
            {
                ParameterId.IB1XX_6_ON,
                new Common.Data.BooleanParameterDescriptor(
                    "ON", 
                    "IB1XX_6", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_6_ON, 
                    false, 
                    "", 
                    "Board enable", 
                    "")
            },
            {
                ParameterId.IB1XX_6_RF,
                new Common.Data.EnumParameterDescriptor<DL_RfSide>(
                    "RF", 
                    "IB1XX_6", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_6_RF, 
                    DL_RfSide.Ab, 
                    Common.Data.DataType.Int8, 
                    "", 
                    "Enable sides: A, B, AB", 
                    "")
            },
            {
                ParameterId.IB1XX_6_DC,
                new Common.Data.EnumParameterDescriptor<DL_DcType>(
                    "DC", 
                    "IB1XX_6", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_6_DC, 
                    DL_DcType.None, 
                    Common.Data.DataType.Int8, 
                    "", 
                    "- = none, A/B = Boost, H = High current", 
                    "")
            },
            {
                ParameterId.IB1XX_6_GAIN_A,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "GAIN_A", Common.Data.DataType.Int8, 
                    "IB1XX_6", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_6_GAIN_A, 
                    0, 
                    -25, 
                    3, 
                    0.5, 
                    0.5m, 
                    "dB", 
                    "User gain for side A (0.5 dB resolution)", 
                    "")
            },
            {
                ParameterId.IB1XX_6_GAIN_B,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "GAIN_B", 
                    Common.Data.DataType.Int8, 
                    "IB1XX_6", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_6_GAIN_B, 
                    0, 
                    -25, 
                    3, 
                    0.5, 
                    0.5m, 
                    "dB", 
                    "User gain for side B (0.5 dB resolution)", 
                    "")
            },
            {
                ParameterId.IB1XX_6_VOLTAGE_A,
                new Common.Data.NumericParameterDescriptor<ushort>(
                    "VOLTAGE_A", 
                    Common.Data.DataType.UInt16, 
                    "IB1XX_6", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB1XX_6_VOLTAGE_A, 
                    0, 
                    0, 
                    2500, 
                    1, 
                    1m, 
                    "mV", 
                    "RF_A voltage", 
                    "")
            },
            {
                ParameterId.IB1XX_6_CURRENT_A,
                new Common.Data.NumericParameterDescriptor<ushort>(
                    "CURRENT_A", 
                    Common.Data.DataType.UInt16, 
                    "IB1XX_6", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB1XX_6_CURRENT_A, 
                    0, 
                    0, 
                    400, 
                    1, 
                    1m, 
                    "mA", 
                    "RF_A current", 
                    "")
            },
            {
                ParameterId.IB1XX_6_VOLTAGE_B,
                new Common.Data.NumericParameterDescriptor<ushort>(
                    "VOLTAGE_B",
                    Common.Data.DataType.UInt16,
                    "IB1XX_6", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB1XX_6_VOLTAGE_B,
                    0,
                    0,
                    2500, 
                    1,
                    1m,
                    "mV",
                    "RF_B voltage",
                    "")
            },
            {
                ParameterId.IB1XX_6_CURRENT_B,
                new Common.Data.NumericParameterDescriptor<ushort>(
                    "CURRENT_B", 
                    Common.Data.DataType.UInt16, 
                    "IB1XX_6", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB1XX_6_CURRENT_B, 
                    0, 
                    0, 
                    400, 
                    1, 
                    1m, 
                    "mA", 
                    "RF_B current", 
                    "")
            },
            {
                ParameterId.IB1XX_6_TEMPERATURE,
                new Common.Data.NumericParameterDescriptor<short>(
                    "TEMPERATURE",
                    Common.Data.DataType.Int16, 
                    "IB1XX_6", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB1XX_6_TEMPERATURE,
                    0,
                    -32768, 
                    32767, 
                    1, 
                    1m, 
                    "CELSIUS", 
                    "Device junction temperature", 
                    "")
            },
            {
                ParameterId.IB1XX_7__GROUP_FIRST,
                new Common.Data.StringParameterDescriptor(
                    "NAME", 
                    "IB1XX_7", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_7__GROUP_FIRST, 
                    "", 
                    12, 
                    false, 
                    "", 
                    "IB name", 
                    "")
            },
            {
                ParameterId.IB1XX_7_ON,
                new Common.Data.BooleanParameterDescriptor(
                    "ON", 
                    "IB1XX_7", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_7_ON, 
                    false, 
                    "", 
                    "Board enable", 
                    "")
            },
            {
                ParameterId.IB1XX_7_RF,
                new Common.Data.EnumParameterDescriptor<DL_RfSide>(
                    "RF", 
                    "IB1XX_7", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_7_RF, 
                    DL_RfSide.Ab, 
                    Common.Data.DataType.Int8, 
                    "", 
                    "Enable sides: A, B, AB", 
                    "")
            },
            {
                ParameterId.IB1XX_7_DC,
                new Common.Data.EnumParameterDescriptor<DL_DcType>(
                    "DC", 
                    "IB1XX_7", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_7_DC, 
                    DL_DcType.None, 
                    Common.Data.DataType.Int8, 
                    "", 
                    "- = none, A/B = Boost, H = High current", 
                    "")
            },
            {
                ParameterId.IB1XX_7_GAIN_A,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "GAIN_A", 
                    Common.Data.DataType.Int8, 
                    "IB1XX_7", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_7_GAIN_A, 
                    0, 
                    -25, 
                    3, 
                    0.5, 
                    0.5m, 
                    "dB", 
                    "User gain for side A (0.5 dB resolution)", 
                    "")
            },
            {
                ParameterId.IB1XX_7_GAIN_B,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "GAIN_B", 
                    Common.Data.DataType.Int8, 
                    "IB1XX_7", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB1XX_7_GAIN_B, 
                    0, 
                    -25, 
                    3, 
                    0.5, 
                    0.5m, 
                    "dB", 
                    "User gain for side B (0.5 dB resolution)", 
                    "")
            },
            {
                ParameterId.IB1XX_7_VOLTAGE_A,
                new Common.Data.NumericParameterDescriptor<ushort>(
                    "VOLTAGE_A", 
                    Common.Data.DataType.UInt16, 
                    "IB1XX_7", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB1XX_7_VOLTAGE_A, 
                    0, 
                    0, 
                    2500, 
                    1, 
                    1m, 
                    "mV", 
                    "RF_A voltage", 
                    "")
            },
            {
                ParameterId.IB1XX_7_CURRENT_A,
                new Common.Data.NumericParameterDescriptor<ushort>(
                    "CURRENT_A",
                    Common.Data.DataType.UInt16, 
                    "IB1XX_7", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB1XX_7_CURRENT_A, 
                    0, 
                    0, 
                    400, 
                    1, 
                    1m, 
                    "mA", 
                    "RF_A current", 
                    "")
            },
            {
                ParameterId.IB1XX_7_VOLTAGE_B,
                new Common.Data.NumericParameterDescriptor<ushort>(
                    "VOLTAGE_B",
                    Common.Data.DataType.UInt16,
                    "IB1XX_7",
                    Common.Data.Access.R,
                    (uint)ParameterId.IB1XX_7_VOLTAGE_B, 
                    0, 
                    0, 
                    2500,
                    1,
                    1m, 
                    "mV", 
                    "RF_B voltage", 
                    "")
            },
            {
                ParameterId.IB1XX_7_CURRENT_B,
                new Common.Data.NumericParameterDescriptor<ushort>(
                    "CURRENT_B", 
                    Common.Data.DataType.UInt16, 
                    "IB1XX_7", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB1XX_7_CURRENT_B, 
                    0, 
                    0, 
                    400, 
                    1, 
                    1m, 
                    "mA", 
                    "RF_B current", 
                    "")
            },
            {
                ParameterId.IB1XX_7_TEMPERATURE,
                new Common.Data.NumericParameterDescriptor<short>(
                    "TEMPERATURE", 
                    Common.Data.DataType.Int16, 
                    "IB1XX_7", 
                    Common.Data.Access.R,
                    (uint)ParameterId.IB1XX_7_TEMPERATURE, 
                    0, 
                    -32768, 
                    32767, 
                    1, 
                    1m,
                    "CELSIUS",
                    "Device junction temperature",
                    "")
            },
            {
                ParameterId.IB2XX_0__GROUP_FIRST,
                new Common.Data.StringParameterDescriptor(
                    "NAME", 
                    "IB2XX_0", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB2XX_0__GROUP_FIRST, 
                    "", 
                    12, 
                    false, 
                    "", 
                    "IB name", 
                    "")
            },
            {
                ParameterId.IB2XX_0_ON,
                new Common.Data.BooleanParameterDescriptor(
                    "ON", 
                    "IB2XX_0", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB2XX_0_ON, 
                    false, 
                    "", 
                    "Board enable", 
                    "")
            },
            {
                ParameterId.IB2XX_0_RF,
                new Common.Data.EnumParameterDescriptor<DL_RfSide>(
                    "RF", 
                    "IB2XX_0", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB2XX_0_RF, 
                    DL_RfSide.Ab, 
                    Common.Data.DataType.Int8, 
                    "", 
                    "Enable sides: A, B, AB", 
                    "")
            },
            {
                ParameterId.IB2XX_0_GAIN_A,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "GAIN_A", 
                    Common.Data.DataType.Int8, 
                    "IB2XX_0", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB2XX_0_GAIN_A, 
                    0, 
                    -25, 
                    3, 
                    0.5, 
                    0.5m, 
                    "dB", 
                    "User gain for side A (0.5 dB resolution)", 
                    "")
            },
            {
                ParameterId.IB2XX_0_GAIN_B,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "GAIN_B", 
                    Common.Data.DataType.Int8, 
                    "IB2XX_0", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB2XX_0_GAIN_B, 
                    0, 
                    -25, 
                    3, 
                    0.5, 
                    0.5m, 
                    "dB", 
                    "User gain for side B (0.5 dB resolution)", 
                    "")
            },
            {
                ParameterId.IB2XX_0_TEMPERATURE,
                new Common.Data.NumericParameterDescriptor<short>(
                    "TEMPERATURE", 
                    Common.Data.DataType.Int16, 
                    "IB2XX_0", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB2XX_0_TEMPERATURE, 
                    0, 
                    -32768, 
                    32767, 
                    1, 
                    1m, 
                    "CELSIUS", 
                    "Device junction temperature", 
                    "")
            },
            {
                ParameterId.IB2XX_1__GROUP_FIRST,
                new Common.Data.StringParameterDescriptor(
                    "NAME", 
                    "IB2XX_1", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB2XX_1__GROUP_FIRST, 
                    "", 
                    12, 
                    false, 
                    "", 
                    "IB name", 
                    "")
            },
            {
                ParameterId.IB2XX_1_ON,
                new Common.Data.BooleanParameterDescriptor(
                    "ON", 
                    "IB2XX_1", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB2XX_1_ON, 
                    false, 
                    "", 
                    "Board enable", 
                    "")
            },
            {
                ParameterId.IB2XX_1_RF,
                new Common.Data.EnumParameterDescriptor<DL_RfSide>(
                    "RF", 
                    "IB2XX_1", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB2XX_1_RF, 
                    DL_RfSide.Ab, 
                    Common.Data.DataType.Int8, 
                    "", 
                    "Enable sides: A, B, AB", 
                    "")
            },
            {
                ParameterId.IB2XX_1_GAIN_A,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "GAIN_A", 
                    Common.Data.DataType.Int8, 
                    "IB2XX_1", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB2XX_1_GAIN_A, 
                    0, 
                    -25, 
                    3, 
                    0.5, 
                    0.5m, 
                    "dB", 
                    "User gain for side A (0.5 dB resolution)", 
                    "")
            },
            {
                ParameterId.IB2XX_1_GAIN_B,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "GAIN_B", 
                    Common.Data.DataType.Int8, 
                    "IB2XX_1", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB2XX_1_GAIN_B, 
                    0, 
                    -25, 
                    3, 
                    0.5, 
                    0.5m, 
                    "dB", 
                    "User gain for side B (0.5 dB resolution)", 
                    "")
            },
            {
                ParameterId.IB2XX_1_TEMPERATURE,
                new Common.Data.NumericParameterDescriptor<short>(
                    "TEMPERATURE", 
                    Common.Data.DataType.Int16, 
                    "IB2XX_1", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB2XX_1_TEMPERATURE, 
                    0, 
                    -32768, 
                    32767, 
                    1, 
                    1m, 
                    "CELSIUS", 
                    "Device junction temperature", 
                    "")
            },
            {
                ParameterId.IB2XX_2__GROUP_FIRST,
                new Common.Data.StringParameterDescriptor(
                    "NAME", 
                    "IB2XX_2", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB2XX_2__GROUP_FIRST, 
                    "", 
                    12, 
                    false, 
                    "", 
                    "IB name", 
                    "")
            },
            {
                ParameterId.IB2XX_2_ON,
                new Common.Data.BooleanParameterDescriptor(
                    "ON", 
                    "IB2XX_2", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB2XX_2_ON, 
                    false, 
                    "", 
                    "Board enable", 
                    "")
            },
            {
                ParameterId.IB2XX_2_RF,
                new Common.Data.EnumParameterDescriptor<DL_RfSide>(
                    "RF", 
                    "IB2XX_2", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB2XX_2_RF, 
                    DL_RfSide.Ab, 
                    Common.Data.DataType.Int8, 
                    "", 
                    "Enable sides: A, B, AB", 
                    "")
            },
            {
                ParameterId.IB2XX_2_GAIN_A,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "GAIN_A", 
                    Common.Data.DataType.Int8, 
                    "IB2XX_2", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB2XX_2_GAIN_A, 
                    0, 
                    -25, 
                    3, 
                    0.5, 
                    0.5m, 
                    "dB", 
                    "User gain for side A (0.5 dB resolution)", 
                    "")
            },
            {
                ParameterId.IB2XX_2_GAIN_B,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "GAIN_B", 
                    Common.Data.DataType.Int8, 
                    "IB2XX_2", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB2XX_2_GAIN_B, 
                    0, 
                    -25, 
                    3, 
                    0.5,
                    0.5m, 
                    "dB", 
                    "User gain for side B (0.5 dB resolution)", 
                    "")
            },
            {
                ParameterId.IB2XX_2_TEMPERATURE,
                new Common.Data.NumericParameterDescriptor<short>(
                    "TEMPERATURE", 
                    Common.Data.DataType.Int16,
                    "IB2XX_2", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB2XX_2_TEMPERATURE, 
                    0, 
                    -32768, 
                    32767, 
                    1, 
                    1m, 
                    "CELSIUS", 
                    "Device junction temperature", 
                    "")
            },
            {
                ParameterId.IB2XX_3__GROUP_FIRST,
                new Common.Data.StringParameterDescriptor(
                    "NAME", 
                    "IB2XX_3", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB2XX_3__GROUP_FIRST, 
                    "", 
                    12, 
                    false,
                    "", 
                    "IB name", 
                    "")
            },
            {
                ParameterId.IB2XX_3_ON,
                new Common.Data.BooleanParameterDescriptor(
                    "ON", 
                    "IB2XX_3", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB2XX_3_ON,
                    false, 
                    "", 
                    "Board enable", 
                    "")
            },
            {
                ParameterId.IB2XX_3_RF,
                new Common.Data.EnumParameterDescriptor<DL_RfSide>(
                    "RF", 
                    "IB2XX_3", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB2XX_3_RF, 
                    DL_RfSide.Ab, 
                    Common.Data.DataType.Int8, 
                    "", 
                    "Enable sides: A, B, AB", 
                    "")
            },
            {
                ParameterId.IB2XX_3_GAIN_A,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "GAIN_A", 
                    Common.Data.DataType.Int8, 
                    "IB2XX_3", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB2XX_3_GAIN_A, 
                    0, 
                    -25,
                    3, 
                    0.5,
                    0.5m,
                    "dB", 
                    "User gain for side A (0.5 dB resolution)", 
                    "")
            },
            {
                ParameterId.IB2XX_3_GAIN_B,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "GAIN_B", 
                    Common.Data.DataType.Int8, 
                    "IB2XX_3", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB2XX_3_GAIN_B, 
                    0, 
                    -25,
                    3, 
                    0.5, 
                    0.5m, 
                    "dB", 
                    "User gain for side B (0.5 dB resolution)", 
                    "")
            },
            {
                ParameterId.IB2XX_3_TEMPERATURE,
                new Common.Data.NumericParameterDescriptor<short>(
                    "TEMPERATURE",
                    Common.Data.DataType.Int16,
                    "IB2XX_3",
                    Common.Data.Access.R,
                    (uint)ParameterId.IB2XX_3_TEMPERATURE,
                    0,
                    -32768,
                    32767,
                    1,
                    1m,
                    "CELSIUS",
                    "Device junction temperature",
                    "")
            },
            {
                ParameterId.IB2XX_4__GROUP_FIRST,
                new Common.Data.StringParameterDescriptor(
                    "NAME", 
                    "IB2XX_4", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB2XX_4__GROUP_FIRST, 
                    "", 
                    12, 
                    false, 
                    "", 
                    "IB name", 
                    "")
            },
            {
                ParameterId.IB2XX_4_ON,
                new Common.Data.BooleanParameterDescriptor(
                    "ON", 
                    "IB2XX_4", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB2XX_4_ON, 
                    false, 
                    "", 
                    "Board enable", 
                    "")
            },
            {
                ParameterId.IB2XX_4_RF,
                new Common.Data.EnumParameterDescriptor<DL_RfSide>(
                    "RF", 
                    "IB2XX_4", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB2XX_4_RF, 
                    DL_RfSide.Ab, 
                    Common.Data.DataType.Int8, 
                    "", 
                    "Enable sides: A, B, AB", 
                    "")
            },
            {
                ParameterId.IB2XX_4_GAIN_A,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "GAIN_A", Common.Data.DataType.Int8, 
                    "IB2XX_4", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB2XX_4_GAIN_A, 
                    0, 
                    -25,
                    3, 
                    0.5,
                    0.5m, 
                    "dB", 
                    "User gain for side A (0.5 dB resolution)", 
                    "")
            },
            {
                ParameterId.IB2XX_4_GAIN_B,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "GAIN_B", 
                    Common.Data.DataType.Int8, 
                    "IB2XX_4", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB2XX_4_GAIN_B, 
                    0, 
                    -25, 
                    3, 
                    0.5, 
                    0.5m, 
                    "dB", 
                    "User gain for side B (0.5 dB resolution)", 
                    "")
            },
            {
                ParameterId.IB2XX_4_TEMPERATURE,
                new Common.Data.NumericParameterDescriptor<short>(
                    "TEMPERATURE",
                    Common.Data.DataType.Int16, 
                    "IB2XX_4", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB2XX_4_TEMPERATURE, 
                    0, 
                    -32768, 
                    32767, 
                    1, 
                    1m, 
                    "CELSIUS", 
                    "Device junction temperature", 
                    "")
            },
            {
                ParameterId.IB2XX_5__GROUP_FIRST,
                new Common.Data.StringParameterDescriptor(
                    "NAME", 
                    "IB2XX_5", 
                    Common.Data.Access.RW,
                    (uint)ParameterId.IB2XX_5__GROUP_FIRST, 
                    "", 
                    12, 
                    false, 
                    "", 
                    "IB name", 
                    "")
            },
            {
                ParameterId.IB2XX_5_ON,
                new Common.Data.BooleanParameterDescriptor(
                    "ON", 
                    "IB2XX_5", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB2XX_5_ON, 
                    false, 
                    "", 
                    "Board enable", 
                    "")
            },
            {
                ParameterId.IB2XX_5_RF,
                new Common.Data.EnumParameterDescriptor<DL_RfSide>(
                    "RF", 
                    "IB2XX_5", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB2XX_5_RF, 
                    DL_RfSide.Ab,
                    Common.Data.DataType.Int8, 
                    "", 
                    "Enable sides: A, B, AB", 
                    "")
            },
            {
                ParameterId.IB2XX_5_GAIN_A,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "GAIN_A", 
                    Common.Data.DataType.Int8, 
                    "IB2XX_5", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB2XX_5_GAIN_A, 
                    0, 
                    -25, 
                    3, 
                    0.5, 
                    0.5m, 
                    "dB", 
                    "User gain for side A (0.5 dB resolution)", 
                    "")
            },
            {
                ParameterId.IB2XX_5_GAIN_B,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "GAIN_B",
                    Common.Data.DataType.Int8,
                    "IB2XX_5",
                    Common.Data.Access.RW,
                    (uint)ParameterId.IB2XX_5_GAIN_B,
                    0,
                    -25,
                    3,
                    0.5,
                    0.5m,
                    "dB", 
                    "User gain for side B (0.5 dB resolution)", 
                    "")
            },
            {
                ParameterId.IB2XX_5_TEMPERATURE,
                new Common.Data.NumericParameterDescriptor<short>(
                    "TEMPERATURE", 
                    Common.Data.DataType.Int16, 
                    "IB2XX_5",
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB2XX_5_TEMPERATURE, 
                    0, 
                    -32768, 
                    32767, 
                    1, 
                    1m, 
                    "CELSIUS", 
                    "Device junction temperature", 
                    "")
            },
            {
                ParameterId.IB2XX_6__GROUP_FIRST,
                new Common.Data.StringParameterDescriptor(
                    "NAME",
                    "IB2XX_6",
                    Common.Data.Access.RW,
                    (uint)ParameterId.IB2XX_6__GROUP_FIRST,
                    "",
                    12,
                    false, 
                    "", 
                    "IB name", 
                    "")
            },
            {
                ParameterId.IB2XX_6_ON,
                new Common.Data.BooleanParameterDescriptor(
                    "ON",
                    "IB2XX_6",
                    Common.Data.Access.RW,
                    (uint)ParameterId.IB2XX_6_ON, 
                    false, 
                    "", 
                    "Board enable", 
                    "")
            },
            {
                ParameterId.IB2XX_6_RF,
                new Common.Data.EnumParameterDescriptor<DL_RfSide>(
                    "RF", 
                    "IB2XX_6", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB2XX_6_RF, 
                    DL_RfSide.Ab, 
                    Common.Data.DataType.Int8, 
                    "", 
                    "Enable sides: A, B, AB", 
                    "")
            },
            {
                ParameterId.IB2XX_6_GAIN_A,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "GAIN_A", 
                    Common.Data.DataType.Int8, 
                    "IB2XX_6", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB2XX_6_GAIN_A, 
                    0, 
                    -25, 
                    3, 
                    0.5, 
                    0.5m, 
                    "dB", 
                    "User gain for side A (0.5 dB resolution)", 
                    "")
            },
            {
                ParameterId.IB2XX_6_GAIN_B,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "GAIN_B", 
                    Common.Data.DataType.Int8, 
                    "IB2XX_6", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB2XX_6_GAIN_B, 
                    0, 
                    -25, 
                    3, 
                    0.5, 
                    0.5m, 
                    "dB", 
                    "User gain for side B (0.5 dB resolution)", 
                    "")
            },
            {
                ParameterId.IB2XX_6_TEMPERATURE,
                new Common.Data.NumericParameterDescriptor<short>(
                    "TEMPERATURE", 
                    Common.Data.DataType.Int16, 
                    "IB2XX_6",
                    Common.Data.Access.R, 
                    (uint)ParameterId.IB2XX_6_TEMPERATURE,
                    0,
                    -32768, 
                    32767, 
                    1, 
                    1m, 
                    "CELSIUS",
                    "Device junction temperature",
                    "")
            },
            {
                ParameterId.IB2XX_7__GROUP_FIRST,
                new Common.Data.StringParameterDescriptor(
                    "NAME", 
                    "IB2XX_7", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB2XX_7__GROUP_FIRST, 
                    "", 
                    12, 
                    false, 
                    "", 
                    "IB name", 
                    "")
            },
            {
                ParameterId.IB2XX_7_ON,
                new Common.Data.BooleanParameterDescriptor(
                    "ON", 
                    "IB2XX_7", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB2XX_7_ON, 
                    false, 
                    "", 
                    "Board enable", 
                    "")
            },
            {
                ParameterId.IB2XX_7_RF,
                new Common.Data.EnumParameterDescriptor<DL_RfSide>(
                    "RF", 
                    "IB2XX_7", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB2XX_7_RF, 
                    DL_RfSide.Ab, 
                    Common.Data.DataType.Int8, 
                    "", 
                    "Enable sides: A, B, AB", 
                    "")
            },
            {
                ParameterId.IB2XX_7_GAIN_A,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "GAIN_A", 
                    Common.Data.DataType.Int8, 
                    "IB2XX_7", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB2XX_7_GAIN_A, 
                    0, 
                    -25, 
                    3, 
                    0.5, 
                    0.5m, 
                    "dB", 
                    "User gain for side A (0.5 dB resolution)", 
                    "")
            },
            {
                ParameterId.IB2XX_7_GAIN_B,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "GAIN_B", 
                    Common.Data.DataType.Int8, 
                    "IB2XX_7", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.IB2XX_7_GAIN_B, 
                    0, 
                    -25,
                    3, 
                    0.5, 
                    0.5m, 
                    "dB", 
                    "User gain for side B (0.5 dB resolution)", 
                    "")
            },
            {
                ParameterId.IB2XX_7_TEMPERATURE,
                new Common.Data.NumericParameterDescriptor<short>(
                    "TEMPERATURE",
                    Common.Data.DataType.Int16,
                    "IB2XX_7",
                    Common.Data.Access.R,
                    (uint)ParameterId.IB2XX_7_TEMPERATURE,
                    0,
                    -32768,
                    32767,
                    1, 
                    1m,
                    "CELSIUS",
                    "Device junction temperature", 
                    "")
            },
            {
                ParameterId.OB4XX_0__GROUP_FIRST,
                new Common.Data.NumericParameterDescriptor<short>(
                    "TEMPERATURE", 
                    Common.Data.DataType.Int16, 
                    "OB4XX_0", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.OB4XX_0__GROUP_FIRST, 
                    0, 
                    -32768, 
                    32767, 
                    1, 
                    1m, 
                    "CELSIUS", 
                    "Device junction temperature", 
                    "")
            },
            {
                ParameterId.OB4XX_1__GROUP_FIRST,
                new Common.Data.NumericParameterDescriptor<short>(
                    "TEMPERATURE", 
                    Common.Data.DataType.Int16, 
                    "OB4XX_1", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.OB4XX_1__GROUP_FIRST, 
                    0, 
                    -32768, 
                    32767, 
                    1, 
                    1m, 
                    "CELSIUS", 
                    "Device junction temperature", 
                    "")
            },
            {
                ParameterId.OB7XX_0__GROUP_FIRST,
                new Common.Data.BooleanParameterDescriptor(
                    "LINK_ENABLE[0]", 
                    "OB7XX_0", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.OB7XX_0__GROUP_FIRST, 
                    false, 
                    "", 
                    "Optical link enable: [0] = side A / [1] = side B", 
                    "")
            },
            {
                ParameterId.OB7XX_0_LINK_ENABLE_1,
                new Common.Data.BooleanParameterDescriptor(
                    "LINK_ENABLE[1]", 
                    "OB7XX_0", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.OB7XX_0_LINK_ENABLE_1, 
                    false, 
                    "", 
                    "Optical link enable: [0] = side A / [1] = side B", 
                    "")
            },
            {
                ParameterId.OB7XX_0_LINK_PWR,
                new Common.Data.BooleanParameterDescriptor(
                    "LINK_PWR[0]",
                    "OB7XX_0",
                    Common.Data.Access.RW,
                    (uint)ParameterId.OB7XX_0_LINK_PWR,
                    false,
                    "",
                    "Optical link power level: [0] = side A / [1] = side B. Value: 0 = low optical power (~ 4 mW), 1 = high optical power (~ 6 mW)", 
                    "")
            },
            {
                ParameterId.OB7XX_0_LINK_PWR_1,
                new Common.Data.BooleanParameterDescriptor(
                    "LINK_PWR[1]",
                    "OB7XX_0",
                    Common.Data.Access.RW,
                    (uint)ParameterId.OB7XX_0_LINK_PWR_1,
                    false,
                    "",
                    "Optical link power level: [0] = side A / [1] = side B. Value: 0 = low optical power (~ 4 mW), 1 = high optical power (~ 6 mW)", 
                    "")
            },
            {
                ParameterId.OB7XX_0_LASER_I_DET_1_4,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "LASER_I_DET_1_4", 
                    Common.Data.DataType.Int8, 
                    "OB7XX_0", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.OB7XX_0_LASER_I_DET_1_4, 
                    0, 
                    0, 
                    100, 
                    1, 
                    1m, 
                    "mA", 
                    "", 
                    "")
            },
            {
                ParameterId.OB7XX_0_LASER_I_DET_5_8,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "LASER_I_DET_5_8", 
                    Common.Data.DataType.Int8, 
                    "OB7XX_0", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.OB7XX_0_LASER_I_DET_5_8, 
                    0, 
                    0, 
                    100, 
                    1, 
                    1m, 
                    "mA", 
                    "", 
                    "")
            },
            {
                ParameterId.OB7XX_0_TEMPERATURE,
                new Common.Data.NumericParameterDescriptor<short>(
                    "TEMPERATURE", 
                    Common.Data.DataType.Int16, 
                    "OB7XX_0", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.OB7XX_0_TEMPERATURE, 
                    0, 
                    -32768, 
                    32767, 
                    1, 
                    1m, 
                    "CELSIUS", 
                    "Device junction temperature", 
                    "")
            },
            {
                ParameterId.OB7XX_1__GROUP_FIRST,
                new Common.Data.BooleanParameterDescriptor(
                    "LINK_ENABLE[0]", 
                    "OB7XX_1", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.OB7XX_1__GROUP_FIRST, 
                    false, 
                    "", 
                    "Optical link enable: [0] = side A / [1] = side B", 
                    "")
            },
            {
                ParameterId.OB7XX_1_LINK_ENABLE_1,
                new Common.Data.BooleanParameterDescriptor(
                    "LINK_ENABLE[1]", 
                    "OB7XX_1", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.OB7XX_1_LINK_ENABLE_1, 
                    false, 
                    "", 
                    "Optical link enable: [0] = side A / [1] = side B",
                    "")
            },
            {
                ParameterId.OB7XX_1_LINK_PWR,
                new Common.Data.BooleanParameterDescriptor(
                    "LINK_PWR[0]",
                    "OB7XX_1",
                    Common.Data.Access.RW,
                    (uint)ParameterId.OB7XX_1_LINK_PWR,
                    false,
                    "",
                    "Optical link power level: [0] = side A / [1] = side B. Value: 0 = low optical power (~ 4 mW), 1 = high optical power (~ 6 mW)",
                    "")
            },
            {
                ParameterId.OB7XX_1_LINK_PWR_1,
                new Common.Data.BooleanParameterDescriptor(
                    "LINK_PWR[1]",
                    "OB7XX_1",
                    Common.Data.Access.RW,
                    (uint)ParameterId.OB7XX_1_LINK_PWR_1,
                    false,
                    "",
                    "Optical link power level: [0] = side A / [1] = side B. Value: 0 = low optical power (~ 4 mW), 1 = high optical power (~ 6 mW)",
                    "")
            },
            {
                ParameterId.OB7XX_1_LASER_I_DET_1_4,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "LASER_I_DET_1_4", 
                    Common.Data.DataType.Int8, 
                    "OB7XX_1", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.OB7XX_1_LASER_I_DET_1_4, 
                    0, 
                    0, 
                    100, 
                    1, 
                    1m, 
                    "mA", 
                    "", 
                    "")
            },
            {
                ParameterId.OB7XX_1_LASER_I_DET_5_8,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "LASER_I_DET_5_8", 
                    Common.Data.DataType.Int8, "OB7XX_1", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.OB7XX_1_LASER_I_DET_5_8, 
                    0, 
                    0, 
                    100, 
                    1, 
                    1m, 
                    "mA", 
                    "", 
                    "")
            },
            {
                ParameterId.OB7XX_1_TEMPERATURE,
                new Common.Data.NumericParameterDescriptor<short>(
                    "TEMPERATURE", 
                    Common.Data.DataType.Int16,
                    "OB7XX_1",
                    Common.Data.Access.R,
                    (uint)ParameterId.OB7XX_1_TEMPERATURE,
                    0,
                    -32768,
                    32767,
                    1,
                    1m,
                    "CELSIUS",
                    "Device junction temperature",
                    "")
            },
            {
                ParameterId.MAT3XX__GROUP_FIRST,
                new Common.Data.NumericParameterDescriptor<byte>(
                    "HW_REV", 
                    Common.Data.DataType.UInt8,
                    "MAT3XX", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.MAT3XX__GROUP_FIRST, 
                    0, 
                    0,
                    255, 
                    1, 
                    1m, 
                    "", 
                    "Related to 3XX board", 
                    "")
            },
            {
                ParameterId.MAT3XX_SN,
                new Common.Data.StringParameterDescriptor(
                    "SN",
                    "MAT3XX",
                    Common.Data.Access.R,
                    (uint)ParameterId.MAT3XX_SN,
                    "",
                    24, 
                    false, 
                    "", 
                    "Related to 3XX board", 
                    "")
            },
            {
                ParameterId.A2B__GROUP_FIRST,
                new Common.Data.NumericParameterDescriptor<byte>(
                    "HW_REV", 
                    Common.Data.DataType.UInt8, 
                    "A2B", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.A2B__GROUP_FIRST, 
                    0, 
                    0, 
                    255, 
                    1, 
                    1m, 
                    "", 
                    "Related to A2B plug", 
                    "")
            },
            {
                ParameterId.A2B_SN, new Common.Data.StringParameterDescriptor(
                    "SN", 
                    "A2B", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.A2B_SN, 
                    "", 
                    24, 
                    false, 
                    "", 
                    "Related to A2B plug", 
                    "")
            },
            {
                ParameterId.SA_IN__GROUP_FIRST,
                new Common.Data.EnumParameterDescriptor<DL_5xxSaInSel>(
                    "SEL", 
                    "SA_IN", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.SA_IN__GROUP_FIRST, 
                    DL_5xxSaInSel.In6, 
                    Common.Data.DataType.UInt8, 
                    "", 
                    "SA input signal selection", 
                    "")
            },
            {
                ParameterId.VIN_ALARM__GROUP_FIRST,
                new Common.Data.BooleanParameterDescriptor(
                    "ENABLE", 
                    "VIN_ALARM", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.VIN_ALARM__GROUP_FIRST, 
                    false, 
                    "", 
                    "Enable alarm generation", 
                    "")
            },
            {
                ParameterId.VIN_ALARM_TH,
                new Common.Data.NumericParameterDescriptor<ushort>(
                    "TH", 
                    Common.Data.DataType.UInt16, 
                    "VIN_ALARM", 
                    Common.Data.Access.RW, 
                    (uint)ParameterId.VIN_ALARM_TH, 
                    10000, 
                    10000, 
                    28000, 
                    100, 
                    1m, 
                    "mV", 
                    "If VIN falls under TH alarm is raised (provided ENABLE is true)", 
                    "")
            },
            {
                ParameterId.DIAGNOSTICS__GROUP_FIRST,
                new Common.Data.NumericParameterDescriptor<short>(
                    "12V", 
                    Common.Data.DataType.Int16, 
                    "DIAGNOSTICS", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.DIAGNOSTICS__GROUP_FIRST, 
                    0, 
                    0, 
                    15000, 
                    1, 
                    1m,
                    "mV", 
                    "", 
                    "")
            },
            {
                ParameterId.DIAGNOSTICS_5V,
                new Common.Data.NumericParameterDescriptor<short>(
                    "5V",
                    Common.Data.DataType.Int16,
                    "DIAGNOSTICS",
                    Common.Data.Access.R,
                    (uint)ParameterId.DIAGNOSTICS_5V,
                    0,
                    0,
                    15000,
                    1,
                    1m,
                    "mV",
                    "",
                    "")
            },
            {
                ParameterId.DIAGNOSTICS_3V3,
                new Common.Data.NumericParameterDescriptor<short>(
                    "3V3", 
                    Common.Data.DataType.Int16, 
                    "DIAGNOSTICS", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.DIAGNOSTICS_3V3,
                    0,
                    0,
                    15000,
                    1,
                    1m,
                    "mV", 
                    "", 
                    "")
            },
            {
                ParameterId.DIAGNOSTICS_1V8,
                new Common.Data.NumericParameterDescriptor<short>(
                    "1V8", 
                    Common.Data.DataType.Int16,
                    "DIAGNOSTICS", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.DIAGNOSTICS_1V8, 
                    0,
                    0, 
                    15000, 
                    1, 
                    1m,
                    "mV", 
                    "", 
                    "")
            },
            {
                ParameterId.DIAGNOSTICS_12V_MEAS,
                new Common.Data.NumericParameterDescriptor<short>(
                    "12V_MEAS", 
                    Common.Data.DataType.Int16, 
                    "DIAGNOSTICS", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.DIAGNOSTICS_12V_MEAS, 
                    0, 
                    -32768, 
                    32767, 
                    1, 
                    1m, 
                    "mV", 
                    "", 
                    "")
            },
            {
                ParameterId.DIAGNOSTICS_12V_XLR,
                new Common.Data.NumericParameterDescriptor<short>(
                    "12V_XLR",
                    Common.Data.DataType.Int16,
                    "DIAGNOSTICS",
                    Common.Data.Access.R,
                    (uint)ParameterId.DIAGNOSTICS_12V_XLR,
                    0,
                    -32768,
                    32767,
                    1,
                    1m,
                    "mV",
                    "",
                    "")
            },
            {
                ParameterId.DIAGNOSTICS_TEMP_CB,
                new Common.Data.NumericParameterDescriptor<short>(
                    "TEMP_CB", 
                    Common.Data.DataType.Int16, 
                    "DIAGNOSTICS", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.DIAGNOSTICS_TEMP_CB, 
                    0, 
                    -50, 
                    100, 
                    1, 
                    1m, 
                    "CELSIUS", 
                    "5XX:G0 internal temperature", 
                    "")
            },
            {
                ParameterId.DIAGNOSTICS_TEMP_DCDC,
                new Common.Data.NumericParameterDescriptor<float>(
                    "TEMP_DCDC", 
                    Common.Data.DataType.Float32, 
                    "DIAGNOSTICS",
                    Common.Data.Access.R,
                    (uint)ParameterId.DIAGNOSTICS_TEMP_DCDC,
                    0,
                    -128,
                    128,
                    0.1,
                    1m,
                    "CELSIUS", 
                    "6XX:TMP100 temperature",
                    "")
            },
            {
                ParameterId.DIAGNOSTICS_FAN_DCDC,
                new Common.Data.NumericParameterDescriptor<byte>(
                    "FAN_DCDC", 
                    Common.Data.DataType.UInt8, 
                    "DIAGNOSTICS", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.DIAGNOSTICS_FAN_DCDC, 
                    0, 
                    0, 
                    99, 
                    1, 
                    1m, 
                    "PERCENT", 
                    "FAN PWM (%)", 
                    "")
            },
            {
                ParameterId.DIAGNOSTICS_FAN_RF,
                new Common.Data.NumericParameterDescriptor<byte>(
                    "FAN_RF", 
                    Common.Data.DataType.UInt8,
                    "DIAGNOSTICS", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.DIAGNOSTICS_FAN_RF, 
                    0, 
                    0,
                    99, 
                    1, 
                    1m, 
                    "PERCENT", 
                    "FAN PWM (%)", 
                    "")
            },
            {
                ParameterId.DIAGNOSTICS_TEMP_PANEL,
                new Common.Data.NumericParameterDescriptor<sbyte>(
                    "TEMP_PANEL", 
                    Common.Data.DataType.Int8, 
                    "DIAGNOSTICS", 
                    Common.Data.Access.R, 
                    (uint)ParameterId.DIAGNOSTICS_TEMP_PANEL, 
                    0, 
                    -50,
                    100, 
                    1, 
                    1m,
                    "CELSIUS",
                    "Panel:H7 internal tempeature",
                    "")
            },
            {
                ParameterId.E2_CMD__GROUP_FIRST,
                new Common.Data.NumericParameterDescriptor<byte>(
                    "USER_DEFAULTS",
                    Common.Data.DataType.UInt8,
                    "E2_CMD",
                    Common.Data.Access.W,
                    (uint)ParameterId.E2_CMD__GROUP_FIRST, 
                    0, 
                    0,
                    1, 
                    1, 
                    1m, 
                    "", 
                    "", 
                    "")
            },
            {
                ParameterId.E2_CMD_USER_SAVE_ALL,
                new Common.Data.NumericParameterDescriptor<byte>(
                    "USER_SAVE_ALL",
                    Common.Data.DataType.UInt8,
                    "E2_CMD",
                    Common.Data.Access.W,
                    (uint)ParameterId.E2_CMD_USER_SAVE_ALL, 
                    0, 
                    0,
                    1, 
                    1, 
                    1m, 
                    "", 
                    "", 
                    "")
            },
        };
    }

    #endregion Data class
}
