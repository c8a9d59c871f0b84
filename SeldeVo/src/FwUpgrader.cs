/*
 * Runs a firmware update of a Processor as a message-driven state machine. FwUpgrade loads a Hex
 * or SRec file. It then either erases the matching memories one sector at a time before writing,
 * or, with WriteNoErase, sends the total size and starts writing at once. Each step sends a single
 * command through the processor's AppMsgSender and waits. A derived RxMsg must pass replies to
 * HandleRxErase, HandleRxWrite or HandleRxRead, which move to the next step or retry the current
 * one. _status, _pktIdx and the retry counters are shared by these handlers, so an instance runs
 * one update at a time. Progress goes out through Processor.OnActivity, and completion through
 * Done.
 */
using System;
using System.Collections.Generic;
using Norberio.Common.File;
using static SeldeVo.FwUpgrade.Pkg;
using Norberio.Protocol;
using Norberio.Common;
using System.Linq;
using Log.Core;
using Serilog.Events;
using Microsoft.Extensions.Logging;

namespace SeldeVo
{
    public class FwUpgrader : IFwUpdater
    {
        private const string ERASING_DEVICE = "Erasing device...";
        private const string PROGRAMMING_DEVICE = "Programming device...";
        /// <summary>
        /// Default device receive-buffer size; WriteRecord splits any record that exceeds it.
        /// </summary>
        private const int DEFAULT_RX_BUFF_SIZE = 64;

        public enum Status
        {
            Idle = 0,
            Erasing = 1,
            Writing = 2,
            Reading = 3,
            Executing = 4
        }

        public event ActivityDoneEventHandler Done;

        private Status _status;
        private Processor _processor;
        private FileType _wrMemFileType;
        /// <summary>
        /// Upper address bits taken from the last Hex extended linear address record; added to each
        /// data record offset.
        /// </summary>
        private int _wrMemAdH;
        private bool _verify;
        protected UpgradeRecord _lastRecord;
        private UpgradeFile _upgFile;
        /// <summary>
        /// Index of the current record during writing, and the count of acknowledged sectors during
        /// erasing; both uses also feed progress.
        /// </summary>
        private int _pktIdx;
        /// <summary>
        /// Total number of sectors to erase, counted ahead of time so that erase progress has a
        /// denominator.
        /// </summary>
        private int _erasingBlocks;
        private int _recordsCount;
        private int _percentage;
        private int _wrAddress;
        /// <summary>
        /// Attempt counter used only by ResendLastWrCommand; WriteRecord resets it to 1.
        /// </summary>
        private int _wrAttempt;
        private int _updateFwSize;
        private List<Tuple<uint, int>> _eraseRanges;
        private int _eraseMemorySize;
        /// <summary>
        /// Limit on the number of times one sector erase is sent, replaced on each erasing
        /// FwUpgrade.
        /// </summary>
        private int _maxEraseErrors = 3;
        private int _erasedSize;
        private int _eraseMemoryIndex;
        private int _eraseAd;
        /// <summary>
        /// Number of times the current erase or write command has been sent; each new command
        /// resets it to 1.
        /// </summary>
        private int _sendCommandCount;
        /// <summary>
        /// Address and padded data of the last write, kept so that a failed reply can resend
        /// exactly the same bytes.
        /// </summary>
        private int _wrAd;
        private byte[] _wrData;

        /// <summary>
        /// A null device throws. MaxPacketLen 0 is passed unchanged to the file loader, and boot is
        /// required unless a caller turns it off.
        /// </summary>
        public FwUpgrader(Processor device, Func<Version, int> maxErrorsOnUpdateGetter = null)
        {
            if (device == null)
                throw new Exception("Null device passed to FwUpgrader constructor");

            _status = Status.Idle;
            _processor = device;
            MaxErrorsOnUpdateGetter = maxErrorsOnUpdateGetter;
            RxBufferSize = DEFAULT_RX_BUFF_SIZE;
            MaxPacketLen = 0;
            WritePacketPaddingSize = 0;
            IsBootRequired = true;
        }

        /// <summary>
        /// Starts an update and returns after sending the first command; the remaining steps run
        /// from the reply handlers.
        /// </summary>
        public void FwUpgrade(string fileName, FileType fileType, bool check, Version updatingFwVersion = null, int fwIndex = 0, bool updateBootloader = false)
        {
            try
            {
                if(_upgFile != null)
                {
                    _upgFile = null;
                }
                switch (fileType)
                {
                    case FileType.Hex:
                        _upgFile = new Hex();
                        break;
                    case FileType.SRec:
                        _upgFile = new SRec();
                        break;
                    default:
                        throw new Exception("Invalid upgrade file format");
                }
                // Records are loaded using the current MaxPacketLen, so set that property before
                // calling.
                _upgFile.Load(fileName, MaxPacketLen);
                _recordsCount = _upgFile.Records.Count;
                _wrMemFileType = fileType;
                _verify = check;
                UpdatingFwIndex = fwIndex;

                // The no-erase path sends the summed data size (for example 16+16+8 = 40 bytes for
                // three records) and a bootloader flag, then writes at once.
                if (WriteNoErase)
                {
                    _updateFwSize = CalculateUpdateSize(_upgFile);
                    ((IFwUpgrader)_processor.AppMsgSender).SendCmd_UpdateSize(_updateFwSize, (byte)(updateBootloader ? 1 : 0));
                    _status = Status.Writing;
                    _pktIdx = 0;
                    _wrMemAdH = 0;
                    _percentage = 0;
                    LoadAndWriteNextRecord();
                }
                else
                {
                    // A per-version limit is used only when both the getter and a version are
                    // supplied; otherwise the erase limit falls back to 3.
                    if (MaxErrorsOnUpdateGetter != null && updatingFwVersion != null)
                    {
                        _maxEraseErrors = MaxErrorsOnUpdateGetter(updatingFwVersion);
                    }
                    else
                    {
                        _maxEraseErrors = 3;
                    }

                    _status = Status.Erasing;
                    _pktIdx = 0;
                    _percentage = 0;
                    StartEraseDevice();
                }
            }
            catch (Exception e)
            {
                // Any failure in the try block, including errors from the first command sent, is
                // logged and rethrown wrapped, with the cause as InnerException.
                Norberio.Common.Log.TraceException(e);
                throw new Exception("Error occurred loading upgrade file.", e);
            }
        }

        private static int CalculateUpdateSize(UpgradeFile upgradeFile)
        {
            if (upgradeFile != null)
            {
                // Sums DataLen across all records, including non-data records; a null file gives
                // 0.
                return upgradeFile.Records.Sum(x => x.DataLen);
            }

            return 0;
        }

        private static List<Tuple<uint, int>> CalculateEraseRanges(UpgradeFile upgradeFile)
        {
            List<Tuple<uint, int>> r = null;

            if (upgradeFile != null)
            {
                r = new List<Tuple<uint, int>>();

                uint ad = 0;
                int size = 0;

                foreach (UpgradeRecord record in upgradeFile.Records)
                {
                    if (record.LoadOffset != ad + size)
                    {
                        r.Add(new Tuple<uint, int>(ad, size));
                        size = 0;
                        ad = record.LoadOffset;
                    }

                    size += record.DataLen;
                }

                if (size > 0)
                {
                    r.Add(new Tuple<uint, int>(ad, size));
                }
            }

            return r;
        }

        public void Execute(int operation)
        {
            // Progress 0 of 100 is reported only if the last reported percentage was not 0.
            OnActivity(0, 100, "Starting operation executing...");
            // Executing keeps Running true until OnDone resets the status.
            _status = Status.Executing;
            ((IFwUpgrader)_processor.AppMsgSender).SendCmd_BootloaderExecute(operation);
        }

        /// <summary>
        /// Counts the sectors in each memory marked for erase that belongs to UpdatingFwIndex. For
        /// example, size 0x5000 with 0x2000 sectors gives 0x2000, 0x2000, 0x1000: three blocks.
        /// </summary>
        private void EraseDeviceMemories(bool sendCommands = true)
        {
            _erasingBlocks = 0;
            _pktIdx = 0;

            bool first = true;
            for (int i = 0; i < _processor.Memories.Count; i++)
            {
                if (_processor.Memories[i].EraseForUpgrade && _processor.Memories[i].FwAssociation == UpdatingFwIndex)
                {
                    int mSize = _processor.Memories[i].Size;
                    int mBase = _processor.Memories[i].BaseAd;
                    while (mSize > 0)
                    {
                        int erasSize = Math.Min(_processor.Memories[i].ErasSectorSize, mSize);
                        if (sendCommands)
                        {
                            EraseMemory(mBase, erasSize);
                            if (first)
                            {
                                EraseMemory(mBase, erasSize);
                                first = false;
                            }
                        }
                        mBase += erasSize;
                        mSize -= erasSize;
                        _erasingBlocks++;
                    }
                }
            }
        }

        private void StartEraseDevice()
        {
            // Called only to count _erasingBlocks for progress; no commands are sent here.
            EraseDeviceMemories(false);
            _eraseMemoryIndex = 0;
            for (int i = 0; i < _processor.Memories.Count; i++)
            {
                if (_processor.Memories[i].EraseForUpgrade && _processor.Memories[i].FwAssociation == UpdatingFwIndex)
                {
                    _eraseAd = _processor.Memories[i].BaseAd;
                    _eraseMemoryIndex = i;
                    _eraseMemorySize = _processor.Memories[i].Size;
                    // The first erase covers one sector or the whole memory, whichever is smaller.
                    _erasedSize = Math.Min(_processor.Memories[i].ErasSectorSize, _eraseMemorySize);
                    EraseMemory(_eraseAd, _erasedSize);
                    _sendCommandCount = 1;
                    return;
                }
            }

            // When no memory matches, erasing is skipped and writing starts at once.
            _pktIdx = 0;
            _wrMemAdH = 0;
            LoadAndWriteNextRecord();
        }

        /// <summary>
        /// Called after each acknowledged erase. For example, a 0x10000 memory with 0x4000 sectors
        /// is erased at base, +0x4000, +0x8000 and +0xC000. After the fourth acknowledgement the
        /// remaining size is 0, and the loop moves to the next matching memory. Returns false once
        /// no matching memory has any size left.
        /// </summary>
        private bool EraseNext()
        {
            for (int i = _eraseMemoryIndex; i < _processor.Memories.Count; i++)
            {
                if (_processor.Memories[i].EraseForUpgrade && _processor.Memories[i].FwAssociation == UpdatingFwIndex)
                {
                    // A newly reached memory starts at its own base and full size, while the
                    // current memory moves forward by the sector just erased.
                    if (i != _eraseMemoryIndex)
                    {
                        _eraseMemorySize = _processor.Memories[i].Size;
                        _eraseAd = _processor.Memories[i].BaseAd;
                    }
                    else
                    {
                        _eraseMemorySize -= _erasedSize;
                        _eraseAd += _erasedSize;
                    }
                    if (_eraseMemorySize > 0)
                    {
                        _erasedSize = Math.Min(_processor.Memories[i].ErasSectorSize, _eraseMemorySize);
                        EraseMemory(_eraseAd, _erasedSize);
                        _sendCommandCount = 1;
                        _eraseMemoryIndex = i;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Derived classes compare the read-back reply with _lastRecord; returning false ends the
        /// update with WrVerifyFailed.
        /// </summary>
        protected virtual bool CheckWriteLastRecord(Msg msg)
        {
            throw new NotImplementedException("This method must be overridden in derived class.");
        }

        /// <summary>
        /// Hex addresses combine the extended upper bits with the 16-bit offset. For example, upper
        /// 0x08000000 plus offset 0x1234 reads back from 0x08001234. SRec offsets are already full
        /// addresses.
        /// </summary>
        private void VerifyLastRecord()
        {
            int ad;
            switch (_wrMemFileType)
            {
                case FileType.Hex:
                    ad = _wrMemAdH + (UInt16)_lastRecord.LoadOffset;
                    break;
                case FileType.SRec:
                    ad = (int)_lastRecord.LoadOffset;
                    break;
                default:
                    // For other file types no read is sent and the status stays Writing.
                    return;
            }

            ((IFwUpgrader)_processor.AppMsgSender).SendCmd_ReadMemory(ad, _lastRecord.DataLen);
            _status = Status.Reading;
        }

        /// <summary>
        /// Replies that arrive outside the erasing state are ignored.
        /// </summary>
        protected void HandleRxErase(bool ok = true)
        {
            if (_status == Status.Erasing)
            {
                if (ok)
                {
                    _pktIdx++;
                    // Progress is the number of acknowledged sectors out of the pre-counted total.
                    OnActivity(_pktIdx, _erasingBlocks, FwUpgrader.ERASING_DEVICE);
                    if (EraseNext())
                        return;

                    /* All memories erased, then start FW transfer */
                    _pktIdx = 0;
                    _wrMemAdH = 0;
                    LoadAndWriteNextRecord();
                }
                else
                {
                    // The same sector is resent. With a limit of 3, the third failed reply pushes
                    // the count to 4 and ends the update with an error, so three sends in total.
                    if (++_sendCommandCount > _maxEraseErrors)
                    {
                        OnDone(ActivityResultCode.Error, "Error occurred erasing memories...");
                    }
                    else
                    {
                        EraseMemory(_eraseAd, _erasedSize);
                    }
                }
            }
        }

        /// <summary>
        /// Replies that arrive outside the writing state are ignored.
        /// </summary>
        protected void HandleRxWrite(bool ok = true)
        {
            if (_status == Status.Writing)
            {
                if (ok)
                {
                    // With verify on, each record is read back before the next one is written;
                    // HandleRxRead then moves on.
                    if (_verify)
                    {
                        VerifyLastRecord();
                        return;
                    }
                    else
                    {
                        _pktIdx++;
                        if (!LoadAndWriteNextRecord())
                        {
                            // Reaching an end record or the end of the list finishes the update as
                            // a success.
                            OnActivity(1, 1, "Device programming completed");
                            OnDone(ActivityResultCode.Success);
                        }
                        else
                        {
                            OnActivity(_pktIdx, _recordsCount, UpdatingFwIndex == 0 ? PROGRAMMING_DEVICE : string.Format("Programming FW #{0}...", UpdatingFwIndex + 1));
                        }
                    }
                }
                else
                {
                    // The limit here is fixed at three sends per record; _maxEraseErrors is not
                    // used.
                    if (++_sendCommandCount > 3)
                    {
                        OnDone(ActivityResultCode.Error, "Error occurred writing memories...");
                    }
                    else
                    {
                        // Resends the padded data that was stored in WriteData, to the same
                        // address.
                        WriteMemory(_wrAd, _wrData);
                    }
                }
            }
        }

        protected void HandleRxRead(Msg msg)
        {
            if (_status == Status.Reading)
            {
                bool r = true;
                if (_verify)
                {
                    // With verify off, every read reply counts as a match.
                    r = CheckWriteLastRecord(msg);
                }
                if (r)
                {
                    _pktIdx++;
                    if (!LoadAndWriteNextRecord())
                    {
                        OnActivity(1, 1, "Device programming completed");
                        OnDone(ActivityResultCode.Success);
                    }
                    else
                    {
                        OnActivity(_pktIdx, _recordsCount, UpdatingFwIndex == 0 ? PROGRAMMING_DEVICE : string.Format("Programming FW #{0}...", UpdatingFwIndex + 1));
                    }
                }
                else
                {
                    OnActivity(1, 1, "Device programming verify failed");
                    OnDone(ActivityResultCode.WrVerifyFailed, "Device programming verify failed");
                }
            }
        }

        protected void HandleExecute(Msg msg)
        {
        }

        public virtual void RxMsg(Msg msg)
        {
            throw new NotImplementedException("This method must be overridden in derived class.");
        }

        /// <summary>
        /// Resends the last record's unpadded data (WriteData pads it again). It works only while
        /// writing, and allows at most three attempts in total, because WriteRecord starts the
        /// counter at 1.
        /// </summary>
        public bool ResendLastWrCommand()
        {
            if (_status == Status.Writing && ++_wrAttempt <= 3)
            {
                WriteData(_wrAddress, _lastRecord.Data);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Skips records until one is written, and returns true when a write was sent. Returns
        /// false when the index is past the list or an end record is reached. Non-data records are
        /// skipped. Data outside the device's range is skipped without being written.
        /// </summary>
        private bool LoadAndWriteNextRecord()
        {
            bool r = true;
            bool trying = true;
            if (_pktIdx >= _upgFile.Records.Count)
                return false;
            switch (_wrMemFileType)
            {
                case FileType.Hex:
                    while (trying)
                    {
                        if (_pktIdx < _upgFile.Records.Count)
                        {
                            Hex.Record hexRecord = _upgFile.Records[_pktIdx] as Hex.Record;
                            switch (hexRecord.RecordType)
                            {
                                case Hex.Record.Type.Data:
                                    int wrAd = _wrMemAdH + (int)hexRecord.LoadOffset;
                                    if (!WriteRecord(wrAd, hexRecord))
                                    {
                                        _pktIdx++;
                                    }
                                    else
                                    {
                                        trying = false;
                                    }
                                    break;
                                case Hex.Record.Type.ExtLinearAd:
                                    // Upper address bits come from the first two data bytes,
                                    // big-endian, shifted up 16. For example, bytes 0x08, 0x00
                                    // give 0x0800 << 16 = 0x08000000.
                                    _wrMemAdH = (hexRecord.Data[0] << 8) + hexRecord.Data[1];
                                    _wrMemAdH <<= 16;
                                    _pktIdx++;
                                    break;
                                // The end record also stops the loop, so any records after it are
                                // never written.
                                case Hex.Record.Type.EndOfFile:
                                    trying = false;
                                    r = false;
                                    break;
                                default:
                                    _pktIdx++;
                                    break;
                            }
                        }
                        else
                        {
                            trying = false;
                        }
                    }
                    break;
                case FileType.SRec:
                    while (trying)
                    {
                        if (_pktIdx < _upgFile.Records.Count)
                        {
                            var srecFile = _upgFile.Records[_pktIdx] as SRec.Record;
                            switch (srecFile.RecordType)
                            {
                                case SRec.Record.Type.S1:
                                case SRec.Record.Type.S2:
                                case SRec.Record.Type.S3:
                                    int wrAd = (int)srecFile.LoadOffset;
                                    if (!WriteRecord(wrAd, srecFile))
                                    {
                                        _pktIdx++;
                                    }
                                    else
                                    {
                                        trying = false;
                                    }
                                    break;
                                // S7, S8 and S9 are the SRec termination records and end writing.
                                case SRec.Record.Type.S9:
                                case SRec.Record.Type.S8:
                                case SRec.Record.Type.S7:
                                    trying = false;
                                    r = false;
                                    break;
                                case SRec.Record.Type.S0:
                                default:
                                    _pktIdx++;
                                    break;
                            }
                        }
                        else
                        {
                            trying = false;
                        }
                    }
                    break;
            }
            return r;
        }

        /// <summary>
        /// Returns false when the processor reports that the address range falls outside the
        /// device, so the caller can skip this record.
        /// </summary>
        private bool WriteRecord(int ad, UpgradeRecord record)
        {
            if (_processor.IsInRange(ad, record.DataLen, true))
            {
                if (_processor.ExcedsDeviceRxBuffer(record.Data, _processor.Sender.TransportProtocol, _processor.Sender.AppProtocol, RxBufferSize) > 0)
                {
                    // An oversized record is split at half of RxBufferSize (32 bytes by default),
                    // and the piece returned is queued as the next record.
                    BreakLongRecord(record, _pktIdx, RxBufferSize / 2);
                }
                _lastRecord = record;
                _wrAddress = ad;
                _wrAttempt = 1;
                WriteData(ad, _lastRecord.Data);
                _status = Status.Writing;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The split-off piece is inserted right after idx, so the write loop reaches it next.
        /// _recordsCount grows so that progress stays correct. Nothing is inserted when Split
        /// returns null or idx is past the list.
        /// </summary>
        internal UpgradeRecord BreakLongRecord(UpgradeRecord record, int idx, int maxSize)
        {
            UpgradeRecord next = record.Split(maxSize);
            if (next != null && _upgFile != null)
            {
                if (_upgFile.Records.Count > idx)
                {
                    _upgFile.Records.Insert(idx + 1, next);
                    _recordsCount++;
                }
            }
            return next;
        }

        private void OnDone(ActivityResultCode result)
        {
            OnDone(result, "");
        }

        protected void OnDone(ActivityResultCode result, string msg)
        {
            // The status is set to Idle before Done is raised, so handlers already see Running as
            // false. The event sender is the processor, not this upgrader.
            _status = Status.Idle;
		    if (Done != null)
            {
                Done(_processor, new ActivityDoneEventArgs(result, msg));
            }
        }

        protected void OnActivity(int index, int max, string text)
        {
            // max must be non-zero, or integer division throws. For example, 3 of 8 gives 37. A
            // value is forwarded only when it differs from the last reported percentage, which
            // avoids repeated updates.
            int ac = ((index * 100) / max);
            if (ac != _percentage)
            {
                _percentage = ac;
                _processor.OnActivity(_percentage, text);
            }
        }

        public bool Running { get { return _status != Status.Idle; } }

        public Status RunningOperation { get { return _status; } }

        private void EraseMemory(int ad, int size)
        {
            LogWrapper.LogMessage(LogEventLevel.Information, LogDomains.ID.FwUpdate, LogEvents.FwUpdate.ERASE, "Erasing memory at address 0x{ad:X8} with size 0x{size:X}", ad, size);
            ((IFwUpgrader)_processor.AppMsgSender).SendCmd_EraseMemory(ad, size);
        }

        private void WriteMemory(int ad, byte[] data)
        {
            LogWrapper.LogMessage(LogEventLevel.Information, LogDomains.ID.FwUpdate, LogEvents.FwUpdate.WRITE, "Writing memory at address 0x{ad:X8} with size 0x{size:X}", ad, data.Length);
            ((IFwUpgrader)_processor.AppMsgSender).SendCmd_WriteMemory(ad, data);
        }

        /// <summary>
        /// Pads data up to a multiple of WritePacketPaddingSize using 0xFF. For example, with a
        /// size of 16, 20 bytes become 32, and bytes 20 to 31 are 0xFF. Array.Resize makes a new
        /// array, so the record's own Data stays unpadded.
        /// </summary>
        private void WriteData(int ad, byte[] data)
        {
            if (WritePacketPaddingSize != 0)
            {
                if (data.Length % WritePacketPaddingSize != 0)
                {
                    int oldlen = data.Length;
                    int dataLen = oldlen + (WritePacketPaddingSize - (data.Length % WritePacketPaddingSize));
                    Array.Resize(ref data, dataLen);
                    for(int i = oldlen; i < dataLen; i++)
                    {
                        data[i] = 0xFF;
                    }
                }
            }
            WriteMemory(ad, data);
            // Stored after sending so that a failed reply resends the same bytes; the retry
            // counter restarts for each new write.
            _wrAd = ad; _wrData = data;
            _sendCommandCount = 1;
        }

        /// <summary>
        /// Indicates the length of the EP rx buffer.
        /// </summary>
        public int RxBufferSize { get; set; }

        /// <summary>
        /// Indicates the max IP length (IPv4 header not included).
        /// </summary>
        public int MaxPacketLen { get; set; }

        /// <summary>
        /// Indicates the size defined by a packet (padded since is required by the encryption process).
        /// </summary>
        public int WritePacketPaddingSize { get; set; }

        /// <summary>
        /// Indicates whether to try to reboot the device or not.
        /// </summary>
        public bool IsBootRequired { get; set; }

        /// <summary>
        /// Index of the memory segment associated with the FW being updated.
        /// 0 = Base FW
        /// 1 = 2nd FW
        /// ...and so on
        /// </summary>
        public int UpdatingFwIndex { get; private set; }

        /// <summary>
        /// Maps the firmware version being installed to its erase retry limit; it is fixed at
        /// construction.
        /// </summary>
        public Func<Version, int> MaxErrorsOnUpdateGetter { get; }

        /// <summary>
        /// Just update firmware without erasing any flash memory
        /// </summary>
        public bool WriteNoErase { get; set;}

        public bool IsFwUpdateProcessActive { get; set; }
    }
}
