/*
 * Models the input slots of a MATF device: a common InputSlot class and two variants, RF
 * (InputSlot100) and optical (InputSlot200). After Slot.SetParameters fills the parameter
 * dictionary, each class binds its typed properties by building a ParameterId name from the board
 * type's data-list group, the slot number and a suffix. Some of those parameters are added to the
 * diagnostic list that Slot.ReadDiagnostic polls. SaveSettings writes a detected slot's model,
 * label, ID and chosen parameters to XML, and the _SaveSettings hook lets the RF variant add its
 * boost setting.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Norberio.Common;
using Norberio.Common.Data;
using Norberio.Common.Exceptions;
using SeldeVo.MATF.Data;
using Norberio.Physical;
using Norberio.Protocol;
using static SeldeVo.WDevice;

namespace SeldeVo.MATF;

public class InputSlot : Slot
{
    private InputLedColor _ledColor;

    #region Properties
    public InputBoardType InputBoardType { get; private set; }
    public InputSlotId InputSlotId { get; private set; }
    public InputSlotType InputSlotType { get; private set; }
    public StringParameter Name { get; private set; }
    public BoolParameter IsOn { get; private set; }
    public EnumParameter<DL_RfSide> RfSelection { get; private set; }
    public Int8Parameter GainA { get; private set; }
    public Int8Parameter GainB { get; private set; }
    public Int16Parameter Temperature { get; private set; }
    public InputLedColor LedColor
    {
        get
        {
            return _ledColor;
        }
        internal set
        {
            // Set is called only on a real change, so assigning the same colour again does
            // nothing.
            if (_ledColor != value)
            {
                Set(ref _ledColor, value);
            }
        }
    }
    #endregion

    #region Construction
    public InputSlot(Proc parentProcessor, byte ad, Endianness endianness, InputBoardType boardType, InputSlotId id, InputSlotType inputSlotType, SlotDetectionState detectionState)
        : base(parentProcessor, ad, endianness, SlotType.Input, $"{id}", $"{(int)id + 1}", detectionState)
    {
        InputBoardType = boardType;
        InputSlotId = id;
        InputSlotType = inputSlotType;
        BoardName = "Input Slot";
    }

    /// <summary>
    /// Builds a name of the form "{group}_{slot number}_{suffix}". If that name is not a
    /// ParameterId, is not in Parameters, or is not of type T, the setter is not called and the
    /// property keeps its previous value.
    /// </summary>
    protected void AssignParameter<T>(string suffix, Action<T> setter) where T : class, IParameter
    {
        if (Enum.TryParse<ParameterId>($"{Proc.GetDataListInputSlotGroupName(InputBoardType)}_{(int)InputSlotId}_{suffix}", out var parameterId))
        {
            if (Parameters.TryGetValue(parameterId, out var parameter))
            {
                if (parameter is T parameterT)
                {
                    setter(parameterT);
                }
            }
        }
    }

    internal override void SetParameters(IEnumerable<KeyValuePair<ParameterId, IParameter>> parameters)
    {
        // Must run first, because AssignParameter looks names up in the dictionary that the base
        // call fills.
        base.SetParameters(parameters);

        AssignParameter<StringParameter>("NAME", p => Name = p);
        AssignParameter<BoolParameter>("ON", p => IsOn = p);
        AssignParameter<EnumParameter<DL_RfSide>>("RF", p => RfSelection = p);
        AssignParameter<Int8Parameter>("GAIN_A", p => GainA = p);
        AssignParameter<Int8Parameter>("GAIN_B", p => GainB = p);
        AssignParameter<Int16Parameter>("TEMPERATURE", p => Temperature = p);

        // Temperature is read again on every Slot.ReadDiagnostic call, unlike the settings read by
        // Browse.
        _diagnosticParameters.Add(Temperature);
    }
    #endregion
    #region Behavior
    /// <summary>
    /// Replaces Board's identity browse: a detected slot re-reads only its parameters, through
    /// Slot.Browse(false), and an undetected slot sends nothing.
    /// </summary>
    internal override void Browse()
    {
        if (SlotDetectionState == Data.SlotDetectionState.Detected)
        {
            Browse(false);
        }
    }

    /// <summary>
    /// An undetected slot adds nothing to root.
    /// </summary>
    internal void SaveSettings(XElement root)
    {
        if (SlotDetectionState == Data.SlotDetectionState.Detected)
        {
            // The element name is written as it stands; anything that reads these settings must
            // use the same spelling.
            XElement inputSlot = new XElement("InpputSlot");
            inputSlot.Add(new XAttribute("Model", ID.Model));
            inputSlot.Add(new XAttribute("Name", Label));
            inputSlot.Add(new XAttribute("ID", InputSlotId));

            XElement parameterList = new XElement("DataList");
            Name.SaveToSettings(parameterList);
            IsOn.SaveToSettings(parameterList);
            RfSelection.SaveToSettings(parameterList);
            GainA.SaveToSettings(parameterList);
            GainB.SaveToSettings(parameterList);

            // Subclass parameters go inside the same DataList, after the common ones.
            _SaveSettings(parameterList);

            inputSlot.Add(parameterList);

            root.Add(inputSlot);
        }
    }

    protected virtual void _SaveSettings(XElement root) { }
    #endregion
}

/// <summary>
/// The RF input variant: besides the common parameters it binds a DC boost selection and two sets
/// of voltage and current readings.
/// </summary>
public class InputSlot100 : InputSlot
{
    #region Properties
    public EnumParameter<DL_DcType> BoostSelection { get; private set; }
    public UInt16Parameter VoltageA { get; private set; }
    public UInt16Parameter VoltageB { get; private set; }
    public UInt16Parameter CurrentA { get; private set; }
    public UInt16Parameter CurrentB { get; private set; }
    #endregion

    #region Construction
    public InputSlot100(Proc parentProcessor, byte ad, Endianness endianness, InputBoardType boardType, InputSlotId id, SlotDetectionState detectionState)
    : base(parentProcessor, ad, endianness, boardType, id, InputSlotType.Rf, detectionState)
    {
    }

    internal override void SetParameters(IEnumerable<KeyValuePair<ParameterId, IParameter>> parameters)
    {
        base.SetParameters(parameters);

        // The DC selection uses the same DL_DcType values that BoosterManager compares against
        // HMinus.
        AssignParameter<EnumParameter<DL_DcType>>("DC", p => BoostSelection = p);
        AssignParameter<UInt16Parameter>("VOLTAGE_A", p => VoltageA = p);
        AssignParameter<UInt16Parameter>("VOLTAGE_B", p => VoltageB = p);
        AssignParameter<UInt16Parameter>("CURRENT_A", p => CurrentA = p);
        AssignParameter<UInt16Parameter>("CURRENT_B", p => CurrentB = p);

        // These four readings are polled by ReadDiagnostic, along with the Temperature added by
        // the base class.
        _diagnosticParameters.Add(VoltageA);
        _diagnosticParameters.Add(VoltageB);
        _diagnosticParameters.Add(CurrentA);
        _diagnosticParameters.Add(CurrentB);
    }
    #endregion
    #region Behavior
    protected override void _SaveSettings(XElement root)
    {
        // Only the boost selection is saved; the voltages and currents are measurements, not
        // settings.
        BoostSelection.SaveToSettings(root);
    }
    #endregion
}

/// <summary>
/// The optical input variant: it adds no parameters beyond the common ones and reports a fixed type
/// text through IDeviceVirtualChildNode.
/// </summary>
public class InputSlot200 : InputSlot, IDeviceVirtualChildNode
{
    #region Construction
    public InputSlot200(Proc parentProcessor, byte ad, Endianness endianness, InputBoardType boardType, InputSlotId id, SlotDetectionState detectionState)
        : base(parentProcessor, ad, endianness, boardType, id, InputSlotType.Optical, detectionState)
    { }

    internal override void SetParameters(IEnumerable<KeyValuePair<ParameterId, IParameter>> parameters)
    {
        base.SetParameters(parameters);
    }
    #endregion

    public string Type => "Optical input";
}
