/*
 * Upgrades older devices over a text protocol. The upgrade file is read as lines, and the device
 * is then asked to enter its bootloader, then to erase flash, and then each non-empty line is sent
 * as text. _upgStatus drives the sequence as a state machine, and only ACK replies in RxMsg
 * advance it, each one triggering the next send; any other reply ends the upgrade with an error.
 * FwUpgrade must run first because it fills the records and step count the later states rely on.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using Norberio.Common;
using Norberio.Protocol;

namespace SeldeVo
{
    using Log = Norberio.Common.Log;

    using FwUpgrade;

    public class OldMrkFwUpgrader : FwUpgraderOld
    {
        private const string UPG_REQ_STR = "upgradefirmware";
        private const string FLASH_ERASE_STR = "eraseflash";

        private UpgStatus _upgStatus;
        private StringCollection _records;

        private int _stepNum;
        private int _respTimeout;

        public OldMrkFwUpgrader(Processor processor)
            : base(processor)
        {
            _upgStatus = UpgStatus.Idle;
            _records = new StringCollection();
        }

        /// <summary>
        /// Any failure here, including an empty record list, is logged and rethrown wrapped in a
        /// generic loading error.
        /// </summary>
        public override void FwUpgrade(string fileName, Pkg.FileType fileType, bool check)
        {
            try
            {
                _records.Clear();
                string text;
                using (StreamReader reader = new StreamReader(fileName))
                {
                    text = reader.ReadToEnd();
                }

                // Lines are split on '\n' only, so a file ending in a newline yields a final empty
                // record; the Data state skips empty records.
                var lines = text.Split('\n');
                _records.AddRange(lines);
                if (_records.Count > 0)
                {
                    _stepNum = 2 + _records.Count; // 2 extra steps for entering bootloader and erasing with some delay from device
                    StartFwUpgrade();
                }
                else
                {
                    throw (new Exception("Upgrade file doesn't contain records data."));
                }
            }
            catch (Exception e)
            {
                Log.TraceException(e, "");
                throw (new Exception("Error occurred loading upgrade file.", e));
            }
        }

        protected override void StartFwUpgrade()
        {
            // Resetting the packet index makes data sending start from the first record.
            _status = Status.Erasing;
            _pktIdx = 0;
            _percentage = 0;
            ((MRKOldCmdSender)_processor.AppMsgSender).SendCmd_ExecBootloader(UPG_REQ_STR);
            _upgStatus = UpgStatus.UpgReq;
            OnActivity(1, _stepNum, "Starting fw upgrade...");
        }

        #region IMsgReceiver
        public override void RxMsg(Msg msg)
        {
            MRKOldMsg m = msg as MRKOldMsg;
            if (m.Status == MRKOldMsg.MsgStatus.ACK)
            {
                switch (_upgStatus)
                {
                    default:
                        break;
                    case UpgStatus.Data:
                        // Empty records are skipped before the next line is sent; once all records
                        // have been used, the upgrade finishes successfully.
                        while (_pktIdx < _records.Count && _records[_pktIdx] == "")
                        {
                            if (_pktIdx >= _records.Count)
                                break;
                            _pktIdx++;
                        }
                        if (_pktIdx < _records.Count)
                        {
                            ((MRKOldCmdSender)_processor.AppMsgSender).SendText(_records[_pktIdx++]);
                        }
                        else
                        {
                            // End of file
                            OnActivity(1, 1, "Programming device completed.");
                            OnDone(ActivityResultCode.Success);
                        }
                        break;
                    case UpgStatus.UpgReq:
                        IDeviceConnection conn = _processor.Parent as IDeviceConnection;
                        if (conn != null)
                        {
                            // The erase step answers with a delay, so the connection timeout is
                            // raised to 5000 for that one reply and the old value is saved for the
                            // FlashErase branch to restore.
                            _respTimeout = conn.CommunicationTimeout;
                            conn.CommunicationTimeout = 5000;
                        }
                        ((MRKOldCmdSender)_processor.AppMsgSender).SendCmd_ExecBootloader(FLASH_ERASE_STR);
                        _upgStatus = UpgStatus.FlashErase;
                        OnActivity(2, _stepNum, "Erasing flash...");
                        break;
                    case UpgStatus.FlashErase:
                        conn = _processor.Parent as IDeviceConnection;
                        if (conn != null)
                        {
                            conn.CommunicationTimeout = _respTimeout;
                        }
                        ((MRKOldCmdSender)_processor.AppMsgSender).SendText(_records[_pktIdx++]);
                        _status = Status.Writing;
                        _upgStatus = UpgStatus.Data;
                        // With 100 records, the first data send leaves _pktIdx at 1 and reports
                        // step 3 of 102.
                        OnActivity(2 + _pktIdx, _stepNum, "Writing flash...");
                        break;
                }
            }
            else
            {
                // A non-ACK reply in any state ends the upgrade with an error.
                OnDone(ActivityResultCode.Error);
            }

            return;
        }
        #endregion

        /// <summary>
        /// Idle until StartFwUpgrade; each ACK then moves UpgReq to FlashErase to Data, and Data
        /// holds until the records run out.
        /// </summary>
        private enum UpgStatus
        {
            Idle = 0,
            UpgReq,
            FlashErase,
            Data
        }
    }
}
