/*
 * Extends the base device processor with sales options, presets, an RF power table and locked or
 * hidden menu settings. Replies enter through HandleRxMsg, which tries the local decoder, then the
 * base class, and then reports either an error or a data-changed event. Many ACK replies start
 * follow-up reads: a preset count asks for the name and data of every preset in the list, a power
 * table size asks for every entry, and write acknowledgements re-read what was written. The lock
 * reply also caches channel memory group bytes that the short SendCmd_WriteLock overload sends
 * back.
 */
using System;
using Norberio.Protocol;
using Norberio.Common;
using Norberio.Common.Exceptions;
using SeldeVo.MtpMth.Data;


namespace SeldeVo.MtpMth
{
    using Log = Norberio.Common.Log;

    public class AdvProc : Proc, IAdvanceProc
	{

        /// <summary>
        /// Filled only by a LOCK_RD reply; until one arrives both arrays hold five zero bytes, and
        /// those are what the two-argument SendCmd_WriteLock sends.
        /// </summary>
        private byte[] _chMemGroupLocked;
        private byte[] _chMemGroupHidden;

        

        #region .:: Public Properties ::.

        public SalesOptions SalesOptions { get; private set; }
        public PowerTable PowerTable { get; private set; }
        public MenuSettings MenuLocked { get; private set; }
        public MenuSettings MenuHidden { get; private set; }

        public Preset Presets { get; private set; }
        
        #endregion



        public AdvProc(WDevice device, WDevice.Device model)
            : base(device, model)
        {
            SalesOptions = new SalesOptions(_endianness);
            PowerTable = new PowerTable(_endianness);
            MenuLocked = new MenuSettings(_endianness);
            MenuHidden = new MenuSettings(_endianness);
            Presets = new Preset(_endianness);
            // Replaces the inherited high-pass filter table with seven entries starting at 0.
            HP_FILTER_TAB = new int[] { 0, 60, 80, 120, 170, 250, 400 };
            _chMemGroupLocked = new byte[5];
            _chMemGroupHidden = new byte[5];
        }



        #region .:: IProc ::.
        
        
        /// <summary>
        /// The local decoder runs first, so its commands take precedence over the base class.
        /// UNHANDLED_CMD is reported only when neither side claims the message. Exceptions are
        /// logged and turned into error responses instead of propagating to the caller.
        /// </summary>
        public override bool HandleRxMsg(Msg msg)
        {
            bool isHandled = false;
            
            bool raiseEvt_Changed = true;

            NETv1Msg nmsg = msg as NETv1Msg;
            try
            {
                raiseEvt_Changed = true;
                
                // DecodeRxMsg sets the flag to true on every path, so every handled message raises
                // a data-changed event.
                isHandled = DecodeRxMsg(nmsg, out raiseEvt_Changed);

                if (!isHandled)
                    isHandled = base.HandleRxMsg(nmsg);

                if (!isHandled)
                    base.OnErrorResponse(nmsg, Msg.ParseError.UNHANDLED_CMD, null);
                else if (raiseEvt_Changed)
                    base.OnDataChanged((byte)nmsg.Header.Command, (byte)nmsg.SubCommand);
            }
            catch (MsgPayloadSizeException ex)
            {
                Log.TraceException(ex, WDevice.GetCommercialName(_device.DeviceModel));
                base.OnErrorResponse(nmsg, Msg.ParseError.WRONG_PAYLOAD_SIZE, ex);
            }
            catch (Exception ex)
            {
                Log.TraceException(ex, WDevice.GetCommercialName(_device.DeviceModel));
                base.OnErrorResponse(nmsg, Msg.ParseError.RAISED_EX, ex);
            }

            return isHandled;
        }

        private bool DecodeRxMsg(NETv1Msg msg, out bool raiseEvt)
        {
            bool handled = false;

            raiseEvt = true;

            handled = true;

            // For a non-ACK status, handled stays true, so the base class is not consulted and
            // HandleRxMsg still raises the change event after the error response.
            if (msg.Status == NETv1Msg.MsgStatus.ACK)
            {
                switch (msg.Header.Command)
                {
                    case NETv1Msg.Cmd.SALES_OPT:
                        SalesOptions.SetFromPayload(msg.Payload, 0);
                        break;

                    #region .:: PRESETS ::.

                    // Two reads go out per preset. Each PRESET_NAME_RD or PRESET_DATA_RD reply
                    // takes one index from its queue to find the preset it belongs to.
                    case NETv1Msg.Cmd.PRESET_NUM:
                        Presets.SetNumLoadedFromPayload(msg.Payload, 0);
                        // For each preset make data exchange
                        for (int i = 0; i < Presets.Data.Count; i++)
                        {
                            SendCmd_ReadPresetName(i);
                            SendCmd_ReadPresetData(i);
                        }
                        break;

                    case NETv1Msg.Cmd.PRESET_NAME_RD:
                        if (_presetReadNameQueue.Count > 0)
                        {
                            // The index is taken from the queue even when it is out of range and
                            // the reply is then dropped, so later replies still pair with the
                            // right entries.
                            int index = _presetReadNameQueue.Get();
                            if (index < Presets.Data.Count)
                                Presets.Data[index].SetNameFromPayload(msg.Payload, 0);
                        }
                        break;
                    case NETv1Msg.Cmd.PRESET_NAME_WR:
                        if (_presetWriteNameQueue.Count > 0)
                        {
                            // Update preset name
                            SendCmd_ReadPresetName(_presetWriteNameQueue.Get());
                        }
                        break;

                    case NETv1Msg.Cmd.PRESET_DATA_RD:
                        {
                            int index = _presetReadDataQueue.Get();
                            if (index < Presets.Data.Count)
                                Presets.Data[index].SetDataFromPayload(msg.Payload, 0);
                        }
                        break;

                    case NETv1Msg.Cmd.PRESET_DATA_WR:
                        if (_presetWriteDataQueue.Count > 0)
                        {
                            // Update preset data
                            SendCmd_ReadPresetData(_presetWriteDataQueue.Get());
                        }
                        break;

                    #endregion


                    // Loading a preset can change any device value. This calls the base inquiry,
                    // not the override, so presets are re-read here while sales options and the
                    // power table are not.
                    case NETv1Msg.Cmd.PRESET_LOAD_WR:
                        base.FullInquire();
                        SendCmd_ReadPresetNum();
                        break;



                    // A read is sent for each table entry, and while browsing, the echo is queued
                    // after those reads.
                    case NETv1Msg.Cmd.RF_POWER_TAB_SIZE:
                        PowerTable.SetSizeFromPayload(msg.Payload, 0);
                        // For each table size, send read commands
                        for (int i = 0; i < PowerTable.Size; i++)
                        {
                            SendCmd_ReadRfPowerTable(i);
                        }
                        if (_browseData.Browsing)
                            base.SendCmd_Echo(new byte[] { 85 });
                        break;
                    case NETv1Msg.Cmd.RF_POWER_TAB:
                        PowerTable.SetFromPayload(msg.Payload, 0);
                        // This fills in MaxPower only while the profile table is empty and the
                        // last entry has arrived. With Size 4, the fourth RF_POWER_TAB reply sets
                        // it to the level of Items[3].
                        if ((PowerProfileTable.Size == 0) && (PowerTable.Items.Count == PowerTable.Size))
                            PowerProfileTable.MaxPower = PowerTable.Items[PowerTable.Items.Count - 1].Level;
                        break;


                    #region .:: FULL MENU DATA ::.

                    case NETv1Msg.Cmd.LOCK_RD:
                        
                        MenuLocked.SetFromPayload(msg.Payload, 0);

                        // Payload layout: bytes 2 to 6 are locked groups and bytes 7 to 11 are
                        // hidden groups. A payload shorter than 12 bytes makes Array.Copy throw,
                        // and HandleRxMsg reports that as RAISED_EX.
                        Array.Copy(msg.Payload, 2, _chMemGroupLocked, 0, _chMemGroupLocked.Length);
                        Array.Copy(msg.Payload, 2 + _chMemGroupLocked.Length, _chMemGroupHidden, 0, _chMemGroupHidden.Length);

                        break;
                    // The acknowledgement carries no data, so the lock state is re-read to refresh
                    // MenuLocked and the cached groups.
                    case NETv1Msg.Cmd.LOCK_WR:
                        SendCmd_ReadLock();
                        break;
                    case NETv1Msg.Cmd.HIDDEN_RD:
                        MenuHidden.SetFromPayload(msg.Payload, 0);
                        break;

                    // Same re-read pattern as LOCK_WR, refreshing MenuHidden.
                    case NETv1Msg.Cmd.HIDDEN_WR:
                        SendCmd_ReadHidden();
                        break;

                    #endregion

                    #region .:: UNKNOWN PACKET ::.

                    default:
                        handled = false;
                        break;

                    #endregion
                }
            }
            else
            {
                base.OnErrorResponse(msg, Msg.ParseError.NONE, null);
            }

            return handled;
        }



        /// <summary>
        /// Runs the base inquiry first, then requests the preset count, sales options and power
        /// table size, whose replies trigger further reads.
        /// </summary>
        protected override void FullInquire()
        {
            base.FullInquire();

            SendCmd_ReadPresetNum();
            ReadAllSalesOptions();
            SendCmd_ReadRfPowerTableSize();
        }

        #endregion

        public void ReadAllSalesOptions()
        {
            // Requests sales option indices 0 through 6.
            for (int i = 0; i < 7; i++)
            {
                SendCmd_ReadSalesOptions(i);
            }
        }
        public void SendCmd_WriteLock(int baseLock, int extendedLock, byte[] lockedGroups, byte[] hiddenGroups)
        {
            ((NetV1CmdSender)_sender).SendCmd_WriteLock(baseLock, extendedLock, lockedGroups, hiddenGroups);
        }
        /// <summary>
        /// Sends the group bytes from the most recent LOCK_RD reply, so reading the lock first
        /// keeps the groups unchanged.
        /// </summary>
        public void SendCmd_WriteLock(int baseLock, int extendedLock)
        {
            SendCmd_WriteLock(baseLock, extendedLock, _chMemGroupLocked, _chMemGroupHidden);
        }


        /// <summary>
        /// Depends on a SALES_OPT reply having filled option 0, and is true when that string starts
        /// with "JP".
        /// </summary>
        public override bool IsJapanModel { get { return SalesOptions.Options[0].StartsWith("JP"); } }
        public override bool IsCompanderEditable { get { return true; } }
        
    }
}
