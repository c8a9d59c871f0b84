/*
 * Extends Board with what every device slot needs: a dictionary of parameters keyed by
 * ParameterId, a list of diagnostic parameters, event handling and a detection state. HandleRxMsg
 * first lets Board handle identity and alarm replies, then handles System_Event messages. A
 * parameter-modified event triggers Browse(false), which sends one read request per parameter
 * through the processor's application message sender. SetParameters must run before Browse or
 * ReadDiagnostic have anything to read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norberio.Common;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Common.Exceptions;
using Norberio.Common.Data;
using SeldeVo.MATF.Data;
using SeldeVo.Alarms;
using static SeldeVo.WDevice;

namespace SeldeVo.MATF;

using Log = Norberio.Common.Log;

/// <summary>
/// Define all the common point the KMF specific devices
/// </summary>
public abstract class Slot : Board
{
    /// <summary>
    /// Filled by subclasses in SetParameters and read only by ReadDiagnostic.
    /// </summary>
    protected List<IParameter> _diagnosticParameters = new List<IParameter>();

    #region Properties
    public SlotType SlotType { get; private set; }
    public string NumericLabel { get; private set; }
    public Dictionary<ParameterId, IParameter> Parameters { get; private set; } = new Dictionary<ParameterId, IParameter>();
    public Events Events { get; private set; }
    #endregion
    #region Construction
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="parentProcessor"></param>
    /// <param name="ad"></param>
    /// <param name="endianness"></param>
    /// <param name="label"></param>
    protected Slot(Proc parentProcessor, byte ad, Endianness endianness, SlotType slotType, string label, string numericLabel, Data.SlotDetectionState detectionState) : base(parentProcessor, ad, endianness, label)
    {
        ParentProcessor = parentProcessor;
        SlotType = slotType;
        Events = new Events();
        NumericLabel = numericLabel;
        // Detection state comes from the caller; it gates identity reads, parameter reads and the
        // identity attributes in the saved configuration.
        SlotDetectionState = detectionState;
    }
    #endregion
    #region Behavior

    public override bool HandleRxMsg(Msg msg)
    {
        bool rc = true;
        NETv21Msg rxMsg = msg as NETv21Msg;
        if (rxMsg.Header.Source == Address)
        {
            try
            {
                // Commands Board recognises are handled there (including raising OnDataChanged),
                // so this switch only sees the commands Board returned false for.
                if (!base.HandleRxMsg(msg))
                {
                    switch (rxMsg.Header.Group)
                    {
                        case (byte)NETv21Msg.Group.System:
                            switch (rxMsg.Header.Command)
                            {
                                case (byte)NETv21Msg.Command.System_Event:
                                    // A parameter change event code means the slot's state may have changed,
                                    // so its parameters are read again.
                                    if (rxMsg.PayloadSize >= 1)
                                    {
                                        Events.SetFromPayload(rxMsg.Payload, 0);
                                        if (Events.Codes.Contains(Events.Code.PAR_MODIFIED))
                                        {
                                            // Re-reads every parameter but not the identity data
                                            // or the alarm states.
                                            Browse(false);
                                        }
                                    }
                                    break;
                                default:
                                    rc = false;
                                    break;
                            }
                            break;
                        default:
                            rc = false;
                            break;
                    }

                    // OnDataChanged is raised here only for the event command; commands Board
                    // handled have already raised their own.
                    if (rc)
                    {
                        OnDataChanged((NETv21Msg.Group)rxMsg.Header.Group, (NETv21Msg.Command)rxMsg.Header.Command);
                    }
                }
            }
            catch (MsgPayloadSizeException ex)
            {
                Log.TraceException(ex, WDevice.GetCommercialName(ParentProcessor.Parent.DeviceModel));
                OnErrorResponse(rxMsg, NETv21Msg.ParseError.WRONG_PAYLOAD_SIZE, ex);
            }
            catch (Exception ex)
            {
                Log.TraceException(ex, WDevice.GetCommercialName(ParentProcessor.Parent.DeviceModel));
                OnErrorResponse(rxMsg, NETv21Msg.ParseError.RAISED_EX, ex);
            }
        }
        else
        {
            rc = false;
        }
        return rc;
    }

    internal virtual void SetParameters(IEnumerable<KeyValuePair<ParameterId, IParameter>> parameters)
    {
        // Clearing first means each call replaces the whole set rather than merging it with the
        // previous one.
        Parameters.Clear();
        foreach (var parameter in parameters)
        {
            AddParameter(parameter.Key, parameter.Value);
        }
    }

    private void AddParameter(ParameterId id, IParameter parameter)
    {
        // When the same ID appears more than once, the first entry is kept and later ones are
        // ignored.
        if (!Parameters.ContainsKey(id))
        {
            Parameters.Add(id, parameter);
        }
    }
    /// <summary>
    /// With readAll, a detected slot also re-reads its identity, and alarm states are requested
    /// whatever the detection state. base.Browse() calls Board's version directly, so InputSlot's
    /// override, which calls back into Browse(false), is not entered again.
    /// </summary>
    internal void Browse(bool readAll = false)
    {
        if (readAll)
        {
            if (SlotDetectionState == Data.SlotDetectionState.Detected)
            {
                base.Browse();
            }
            this.ReadAlarmsState();
        }

        if (SlotDetectionState == Data.SlotDetectionState.Detected)
        {
            foreach (var parameter in Parameters.Values)
            {
                // Null entries are skipped, and nothing is sent unless the slot is detected.
                if (parameter != null)
                {
                    ((IParameterCommandSender)ParentProcessor.AppMsgSender).SendCmd_ReadParameter(parameter);
                }
            }
        }
    }

    /// <summary>
    /// Unlike Browse, this does not check the detection state or skip null entries.
    /// </summary>
    internal void ReadDiagnostic()
    {
        foreach (var parameter in _diagnosticParameters)
        {
            ((IParameterCommandSender)ParentProcessor.AppMsgSender).SendCmd_ReadParameter(parameter);
        }
    }
    /// <summary>
    /// Does nothing when no sender is attached; the sender must be a NetV2CmdSender at run time, or
    /// the cast throws InvalidCastException.
    /// </summary>
    internal void SendCmd_ReadEvents()
    {
        if (_sender == null)
        {
            return;
        }
        ((NetV2CmdSender)_sender).SendCmd_ReadEvents();
    }
    #endregion
}
