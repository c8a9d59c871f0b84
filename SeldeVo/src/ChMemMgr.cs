/*
 * Drives a read or a write of a device's channel memory through an IChMemProcessor: regular groups
 * of channels with flags and frequencies, optional sync and free tuning groups, and optional
 * per-channel name/expander entries. A read or write call first counts in _txCmd how many replies
 * it expects, then sends all commands at once and returns. RxMsg later receives device replies and
 * routes them by protocol type to parsers that fill the ChMem object; each counted reply
 * increments _rxCmd. When the two counters are equal, the manager returns to Idle and raises
 * AllChMemRead or AllChMemWritten. Every progress report restarts a timeout timer, and if it
 * elapses while not Idle, Failed is raised. Only one operation runs at a time; starting another
 * while busy returns false.
 */
using System;
using System.Timers;
using System.Collections.Generic;
using Norberio.Common;
using Norberio.Protocol;

namespace SeldeVo
{
    /// <summary>
    /// State fields are protected and RxMsg is virtual, so a derived manager can handle further
    /// messages using the same counters and status.
    /// </summary>
    public class ChMemMgr
    {
        // Common constants / messages
        protected const string WRITING_MSG = "Writing channels memory...";
        protected const string READING_MSG = "Reading channels memory...";

        // Members
        protected IChMemProcessor _processor;
        protected Status _status;
        /// <summary>
        /// Replies received so far in the current operation; completion is detected only when this
        /// equals _txCmd.
        /// </summary>
        protected int _rxCmd;
        /// <summary>
        /// Replies expected for the current operation, counted before anything is sent, so each
        /// counted command must produce exactly one counted reply or completion never fires and the
        /// timeout raises Failed.
        /// </summary>
        protected int _txCmd;
        /// <summary>
        /// Number of regular groups and channels per group; incoming group and channel indices are
        /// accepted only below these bounds.
        /// </summary>
        protected int _grCount;
        protected int _chCount;
        int _nGrReadCount;  // Only used for reading
        int _nChReadCount;  // Only used for reading
        /// <summary>
        /// Base unit passed to ChMem when frequencies are decoded from reply payloads.
        /// </summary>
        protected int _freqBaseUnitHz;
        protected WDevice.Endianness _endianness;
        /// <summary>
        /// Last percentage forwarded to the processor; OnActivity forwards a value only when it
        /// differs from this one.
        /// </summary>
        protected int _percentage;
        /// <summary>
        /// Must be set through ValidationData before WriteChMem, which throws if it is null.
        /// </summary>
        ChMem.ValidationData _validationData;
        /// <summary>
        /// When set, each completed read saves ChMem to this path in WDF format.
        /// </summary>
        protected string _rdFile;

        /// <summary>
        /// Armed by OnActivity with an interval chosen from the progress position; its Elapsed
        /// handler turns an unfinished operation into a failure.
        /// </summary>
        Timer _tmrTimeout;

        public ChMem ChMem { get; private set; }
        public bool IsChNameExpSupported { get; set; }
        public bool IsChCompanderSupported { get; set; }
        public bool GrHeaderRdWrSupported { get; set; } = true;
        /// <summary>
        /// SingleCh sends one read command per channel; MultipleCh sends one block read per
        /// ChannelsReadOnSingleCommand channels.
        /// </summary>
        public ChMemReadMode ChMemReadMode { get; set; } = ChMemReadMode.SingleCh;
        /// <summary>
        /// Step of the MultipleCh loops; it must be positive, because zero would never advance
        /// them. With 12 channels and a step of 5, commands start at channels 0, 5 and 10, so three
        /// commands are sent and counted.
        /// </summary>
        public int ChannelsReadOnSingleCommand { get; set; } = 1;
        /// <summary>
        /// When true, WriteChMem copies each sent group header and channel into this manager's own
        /// ChMem, so it reflects what was written.
        /// </summary>
        public bool RequiredStoreSentData { get; set; } = false;
        /// <summary>
        /// Passed to ChMem on every CreateChMem; the constructor sets it to 0 before the first
        /// call.
        /// </summary>
        protected int _firstNGroupsLocked;

        /// <summary>
        /// Group numbers of the sync and free tuning groups, and the number of tuning channels read
        /// from each of them.
        /// </summary>
        int _syncGroup;
        int _freeGroup;
        int _tuningChannelsCount;

        public event ActivityDoneEventHandler AllChMemRead;
        public event ActivityDoneEventHandler AllChMemWritten;
        public event EventHandler Failed;

        // Methods
        public ChMemMgr(IChMemProcessor processor, int grCount, int chCount, int freqBaseUnitHz, WDevice.Endianness endianness, int syncGroup)
            : this(processor, grCount, chCount, freqBaseUnitHz, endianness, false, syncGroup, 101, 1)
        {
        }


        public ChMemMgr(IChMemProcessor processor, int grCount, int chCount, int freqBaseUnitHz, WDevice.Endianness endianness, bool chNameExpSupported, 
            int syncGroup, int freeGroup = 101, int tuningChannels = 1)
        {
            // Every send goes through the processor, so a null one is rejected at construction.
            if (processor == null)
            {
                throw new Exception("Null processor passed to ChMemWrRd constructor");
            }
            _processor = processor;
            _status = Status.Idle;
            _grCount = grCount;
            _chCount = chCount;
            _freqBaseUnitHz = freqBaseUnitHz;
            _endianness = endianness;
            IsChNameExpSupported = chNameExpSupported;
            // Compander support starts equal to name/expander support; both setters are public and
            // can diverge later.
            IsChCompanderSupported = IsChNameExpSupported;
            _firstNGroupsLocked = 0;

            _syncGroup = syncGroup;
            _freeGroup = freeGroup;
            _tuningChannelsCount = tuningChannels;

            // The 2000 ms interval set here is replaced by OnActivity before the timer is first
            // started.
            _tmrTimeout = new Timer();
            _tmrTimeout.Interval = 2000;
            _tmrTimeout.Elapsed += OnTimerTimeout_Tick;

            // Must run last, because the ChMem constructor uses the group counts and the sync,
            // free and tuning values assigned above.
            CreateChMem();
        }

        /// <summary>
        /// Sends the groups and channels of chMem whose IsRead flag is set, plus its name/expander
        /// entries when wrAll is true. The return value only says whether the write started; the
        /// outcome arrives through AllChMemWritten or Failed.
        /// </summary>
        public bool WriteChMem(ChMem chMem, bool wrAll)
        {
            // A read or write is already running.
            if (_status != Status.Idle)
            {
                return false;
            }

            if (chMem == null)
            {
                throw new NullReferenceException("ChMem data can not be null.");
            }

            // Validation happens before the status changes, so a rejected chMem leaves the manager
            // Idle.
            if (_validationData == null)
            {
                throw new NullReferenceException("Null ValidationData for ChMem data verification.");
            }

            // Exception must be thrown inside Validate if error ...
            chMem.Validate(_validationData.MinFreqHz, _validationData.MaxFreqHz, _validationData.PllSteHz, false, false);

            // OnActivity(0, 1) computes 0 * 100 / 1 = 0, equal to the reset _percentage, so
            // nothing is forwarded; the call mainly arms the 50-second first-reply timeout.
            _percentage = 0;
            OnActivity(0, 1, WRITING_MSG);

            // Set before any command is sent, so replies arriving during the sending loops are
            // counted as write acknowledgements.
            _status = Status.Writing;
            _txCmd = 0;
            _rxCmd = 0;

            // The 40-group and 60-channel limits are checked only when ChMem already exists.
            if (ChMem == null)
            {
                CreateChMem();
            }
            else
            {
                if (_grCount > 40)
                {
                    throw new Exception("Channel memory contains more groups than supported.");
                }
                else if (_chCount > 60)
                {
                    throw new Exception("Channel memory contains more channels than supported.");
                }
            }

            // Compute number of messages
            for (int i = 0; i < _grCount; i++)
            {
                // This counting pass must match the sending pass below condition for condition:
                // one header per flagged group when headers are supported, and one command per
                // flagged channel.
                if (GrHeaderRdWrSupported && chMem.Groups[i].IsRead) _txCmd++;
                for (int j = 0; j < _chCount; j++)
                {
                    if (chMem.Groups[i].Channels[j].IsRead) _txCmd++;
                }
            }

            // Name/expander entries count only when wrAll is true; null dictionary values are
            // skipped here and in the sending loop alike.
            if (IsChNameExpSupported && wrAll && chMem.ChNameExpMem != null)
            {
                // The number of channel names only for new messages format
                foreach (ChMem.ChNameExp item in chMem.ChNameExpMem.Values)
                {
                    if (item != null)
                    {
                        _txCmd++;
                    }
                }
            }

            double freqHz, freqMHz;

            // Same conditions as the counting pass above, now sending the commands.
            for (int i = 0; i < _grCount; i++)
            {
                if (GrHeaderRdWrSupported && chMem.Groups[i].IsRead)
                {
                    _processor.SendCmd_WriteGrHeader(i, chMem.Groups[i].IsLocked, chMem.Groups[i].IsHidden, chMem.Groups[i].Name, chMem.Groups[i].Descr);
                    // Copies go into this manager's ChMem property, not into the chMem argument.
                    if (RequiredStoreSentData)
                    {
                        ChMem.Groups[i].Name = chMem.Groups[i].Name;
                        ChMem.Groups[i].IsHidden = chMem.Groups[i].IsHidden;
                        ChMem.Groups[i].IsLocked = chMem.Groups[i].IsLocked;
                    }
                }

                for (int j = 0; j < _chCount; j++)
                {
                    if (chMem.Groups[i].Channels[j].IsRead)
                    {
                        freqHz = chMem.Groups[i].Channels[j].Freq;
                        // Hz converted to MHz and rounded to 6 decimals, which is whole Hz:
                        // 863125000 Hz becomes 863.125.
                        freqMHz = Math.Round(freqHz / 1000000.0, 6);
                        _processor.SendCmd_WriteCh(i, j, chMem.Groups[i].Channels[j].Flags, freqMHz);
                        if (RequiredStoreSentData)
                        {
                            ChMem.Groups[i].Channels[j].IsHidden = chMem.Groups[i].Channels[j].IsHidden;
                            ChMem.Groups[i].Channels[j].IsLocked = chMem.Groups[i].Channels[j].IsLocked;
                            ChMem.Groups[i].Channels[j].Freq = chMem.Groups[i].Channels[j].Freq;
                        }
                    }
                }
            }

            // Name/expander entries are sent after all groups and channels.
            if (IsChNameExpSupported && wrAll && chMem.ChNameExpMem != null)
            {
                foreach (ChMem.ChNameExp item in chMem.ChNameExpMem.Values)
                {
                    if (item != null)
                    {
                        _processor.SendCmd_WriteChNameExp((int)item.Channel, item.Name, item.Expander);
                    }
                }
            }

            // Returns as soon as everything has been sent; replies are counted later through
            // RxMsg.
            return true;
        }

        /// <summary>
        /// Loads channel memory from a file chosen by its extension and writes it as
        /// WriteChMem(ChMem, bool) does.
        /// </summary>
        public bool WriteChMem(string file, bool wrAll)
        {
            ChMem chMem = null;

            // The text after the last dot is compared case-sensitively with "wdf" and "xwdf". A
            // name with no dot, or whose only dot is at index 0, loads nothing and leads to the
            // exception below.
            if (file.LastIndexOf('.') > 0)
            {
                if (file.Substring(file.LastIndexOf('.') + 1) == "wdf")
                {
                    chMem = ChMem.ReadFromWDF(file, _grCount, _chCount);
                }
                if (file.Substring(file.LastIndexOf('.') + 1) == "xwdf")
                {
                    chMem = ChMem.ReadFromXWDF(file, _grCount, _chCount);
                }
            }
            
            if (chMem != null)
            {
                return WriteChMem(chMem, wrAll);
            }
            else
            {
                throw new Exception("Read null channel memory from file." );
            }
        }

        /// <summary>
        /// Sends each entry and counts it in _txCmd. The status is left Idle, so replies update
        /// ChNameExpMem without counting toward progress or completion.
        /// </summary>
        public bool WriteChChNamesExp(Dictionary<int, ChMem.ChNameExp> chNamesExp)
        {
            if (_status != Status.Idle)
            {
                return false;
            }

            if (IsChNameExpSupported)
            {
                if (chNamesExp != null)
                {
                    foreach (ChMem.ChNameExp item in chNamesExp.Values)
                    {
                        _processor.SendCmd_WriteChNameExp(item.Channel, item.Name, item.Expander);
                        _txCmd++;
                    }
                    return true;
                }
                else
                {
                    throw new Exception("Null channels / exp memory.");
                }
            }
            else
            {
                throw new Exception("Not supported by this device.");
            }
        }

        /// <summary>
        /// Starts a full read into a freshly created ChMem. The path is kept, so this read and any
        /// later read that completes saves to it, because nothing else in the class changes
        /// _rdFile.
        /// </summary>
        public bool ReadChMem(string file, bool rdAll)
        {
            if (ChMem != null)
                ChMem = null;
            CreateChMem();
            _rdFile = file;
            return _ReadChMem(0, -1, 0, -1, rdAll);
        }

        /// <summary>
        /// Reads a sub-range of groups and channels into the existing ChMem; -1 for a count means
        /// all.
        /// </summary>
        public bool ReadChMem(int firstGr, int nGroups, int firstCh, int nChannels, bool rdAll)
        {
            return _ReadChMem(firstGr, nGroups, firstCh, nChannels, rdAll);
        }

        public bool ReadChMem(bool rdAll)
        {
            return _ReadChMem(0, -1, 0, -1, rdAll);
        }

        /// <summary>
        /// Shared read: checks the range, counts the expected replies, then sends every read
        /// command. Completion and failure are reported later, not through the return value.
        /// </summary>
        bool _ReadChMem(int firstGr, int nGroups, int firstCh, int nChannels, bool rdAll)
        {
            Norberio.Common.Log.Trace("Start reading ChMem from target.");

            // Busy with another operation.
            if (_status != Status.Idle)
            {
                return false;
            }
            _status = Status.Reading;
            int nGr;
            // -1 means every group or channel from the first index onward, up to the configured
            // count.
            if (nGroups == -1) nGr = _grCount;
            else nGr = nGroups;
            int nCh;
            if (nChannels == -1) nCh = _chCount;
            else nCh = nChannels;
            // The range must fit: with 20 groups, firstGr 18 and nGroups 3 give 21 > 20, so the
            // status is restored to Idle and the call throws.
            if (firstGr + nGr > _grCount)
            {
                _status = Status.Idle;
                throw new Exception("Invalid number of groups to read.");
            }
            if (firstCh + nCh > _chCount)
            {
                _status = Status.Idle;
                throw new Exception("Invalid number of channels to read.");
            }

            try
            {
                if (ChMem == null)
                {
                    CreateChMem();
                }
                _txCmd = 0;
                _rxCmd = 0;
                _nGrReadCount = nGr;
                _nChReadCount = nCh;

                for (int i = 0; i < nGr; i++)
                {
                    // Only the requested channel range of each group is cleared, so stale data
                    // there cannot pass for a new reply.
                    ChMem.Groups[firstGr + i].Clear(firstCh, nCh);
                    if (GrHeaderRdWrSupported)
                        _txCmd++;
                    // Per group: one header reply when supported, plus either one reply per
                    // channel or one per block. For 2 groups of 6 channels with headers, SingleCh
                    // expects 2 × (1 + 6) = 14 replies; MultipleCh with a step of 4 expects 2 × (1
                    // + 2) = 6.
                    switch (ChMemReadMode)
                    {
                        case ChMemReadMode.SingleCh:
                            for (int j = 0; j < nCh; j++)
                            {
                                _txCmd++;
                            }
                            break;
                        case ChMemReadMode.MultipleCh:
                            for (int j = 0; j < nCh; j += ChannelsReadOnSingleCommand)
                            {
                                _txCmd++;
                            }
                            break;
                    }
                }

                // With rdAll, one name/expander reply per requested channel is added.
                if (IsChNameExpSupported && rdAll)
                {
                    for (int i = 0; i < nCh; i++)
                    {
                        _txCmd++;
                    }
                }

                // Each tuning group that ChMem holds adds _tuningChannelsCount single-channel
                // replies.
                if (rdAll && ChMem.HasSyncGroup)
                {
                    for (int i = 0; i < _tuningChannelsCount; i++) // Read tuning channels
                    {
                        _txCmd++;
                    }
                }

                if (rdAll && ChMem.HasFreeGroup)
                {
                    for (int i = 0; i < _tuningChannelsCount; i++) // Read tuning channels
                    {
                        _txCmd++;
                    }
                }

                // Send rd msgs
                for (int i = 0; i < nGr; i++)
                {
                    // The sends below follow the counting above step for step.
                    if (GrHeaderRdWrSupported)
                        _processor.SendCmd_ReadGrHeader(firstGr + i);
                    switch (ChMemReadMode)
                    {
                        case ChMemReadMode.SingleCh:
                            for (int j = 0; j < nCh; j++)
                            {
                                _processor.SendCmd_ReadCh(firstGr + i, firstCh + j);
                            }
                            break;
                        case ChMemReadMode.MultipleCh:
                            for (int j = 0; j < nCh; j += ChannelsReadOnSingleCommand)
                            {
                                // Each block read names only its first channel; the device's reply
                                // covers the rest and is counted once by SetNChv1.
                                _processor.SendCmd_ReadNCh(firstGr + i, firstCh + j);
                            }
                            break;
                    }
                }


                if (IsChNameExpSupported && rdAll)
                {
                    for (int i = 0; i < nCh; i++)
                    {
                        _processor.SendCmd_ReadChNameExp(i);
                    }
                }

                if (rdAll && ChMem.HasSyncGroup)
                {
                    for (int i = 0; i < _tuningChannelsCount; i++) // Read tuning channels
                    {
                        _processor.SendCmd_ReadCh(_syncGroup, i);
                    }

                    // Only the sync group is flagged as read here.
                    ChMem.SyncGroup.IsRead = true;
                }

                if (rdAll && ChMem.HasFreeGroup)
                {
                    for (int i = 0; i < _tuningChannelsCount; i++) // Read tuning channels
                    {
                        _processor.SendCmd_ReadCh(_freeGroup, i);
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception while counting or sending, the status goes back to Idle, so
                // Running is false and the timeout started below raises no Failed event.
                Norberio.Common.Log.TraceException(ex);
                _status = Status.Idle;
            }

            // Index 0 arms the 50-second first-reply timeout; if nothing was counted, the
            // processor gets -1 and the interval becomes 20 ms.
            OnActivity(0, _txCmd, READING_MSG);

            return true;
        }

        /// <summary>
        /// Reads every channel's name/expander entry.
        /// </summary>
        public bool ReadChNamesExp()
        {
            return ReadChNamesExp(0, -1);
        }

        /// <summary>
        /// Sends one name/expander read per channel and counts each. Replies go through SetChName
        /// or the CH_MEM2 case, which raise AllChMemRead when the counts are equal.
        /// </summary>
        public bool ReadChNamesExp(int firstCh, int nChannels)
        {
            if (IsChNameExpSupported)
            {
                if (_status != Status.Idle)
                {
                    return false;
                }
                _status = Status.Reading;
                int nCh;
                if (nChannels == -1) nCh = _chCount;
                else nCh = nChannels;
                if (ChMem == null)
                {
                    CreateChMem();
                }
                _txCmd = 0;
                _rxCmd = 0;
                _nChReadCount = nCh;

                for (int i = firstCh; i < nCh; i++)
                {
                    _processor.SendCmd_ReadChNameExp(i);
                    _txCmd++;
                }

                OnActivity(0, _txCmd, READING_MSG);
                return true;
            }
            else
            {
                throw new Exception("Not supported by this device.");
            }
        }

        /// <summary>
        /// Builds an empty ChMem sized from the constructor values and carries name/expander
        /// support into it.
        /// </summary>
        void CreateChMem()
        {
            ChMem = new ChMem(_grCount, _chCount, _firstNGroupsLocked, _syncGroup, _freeGroup, _tuningChannelsCount);
            ChMem.IsChNameExpMemSupported = IsChNameExpSupported;
        }

        /// <summary>
        /// Entry point for device replies. The concrete message type selects the parser, checked in
        /// the order NETv2Msg, NETv21Msg, NETv1Msg; any other message returns false.
        /// </summary>
        public virtual bool RxMsg(Msg msg)
        {
            if (msg is NETv2Msg)
            {
                return RxNETv2Msg(msg as NETv2Msg);
            }
            else if (msg is NETv21Msg)
            {
                return RxNETv21Msg(msg as NETv21Msg);
            }
            else if (msg is NETv1Msg)
            {
                return RxNETv1Msg(msg as NETv1Msg);
            }

            return false;
        }

        // iem3k bm
        bool RxNETv2Msg(NETv2Msg msg)
        {
            bool msgHandled = false;

            // Channel and group replies are parsed by the same SetCh and SetGr used for NETv21Msg.
            switch (msg.Command)
            {
                case NETv2Msg.Cmd.MEMCHANNEL:
                    msgHandled = SetCh(msg.Payload);
                    break;
                case NETv2Msg.Cmd.MEMGROUP:
                    msgHandled = SetGr(msg.Payload);
                    break;
                case NETv2Msg.Cmd.CH_MEM2:
                    // Only a name/expander reply with the default subcommand and an 11-byte
                    // payload is parsed; the channel number is in payload byte 1.
                    if (msg.SubCommand == default(NETv2Msg.SubCmd) && msg.PayloadSize == 11)
                    {
                        byte channelNum = msg.Payload[1];
                        if (channelNum < _chCount)
                        {
                            // An existing entry is updated in place; otherwise a new one is added
                            // under the channel number.
                            if (ChMem.ChNameExpMem.ContainsKey(channelNum) && ChMem.ChNameExpMem[channelNum] != null)
                            {
                                ChMem.ChNameExpMem[channelNum].SetFromPayload(msg.Payload, 1, 8);
                            }
                            else
                            {
                                ChMem.ChNameExpMem.Add(channelNum, ChMem.ChNameExp.CreateFromPayload(msg.Payload, 1, 8));
                            }

                            // Progress is counted only while an operation runs; while Idle the
                            // entry is stored without touching the counters.
                            if (_status != Status.Idle)
                            {
                                _rxCmd++;
                                string text;

                                if (_rxCmd == _txCmd)
                                {
                                    text = "Channels memory ";
                                    if (_status == Status.Reading)
                                    {
                                        text = "Channels memory read.";
                                    }
                                    else
                                    {
                                        text = "Channels memory written.";
                                    }
                                    _processor.OnActivity(100, text);
                                    OnActivity(_rxCmd, _txCmd, text);

                                    if (_status == Status.Reading)
                                    {
                                        OnAllChMemRead(ActivityResultCode.Success, "");
                                    }
                                    else
                                    {
                                        OnAllChMemWritten(ActivityResultCode.Success, "");
                                    }
                                }
                                else
                                {
                                    if (_status == Status.Reading)
                                    {
                                        text = READING_MSG;
                                    }
                                    else
                                    {
                                        text = WRITING_MSG;
                                    }
                                    OnActivity(_rxCmd, _txCmd, text);
                                }
                            }
                        }
                    }
                    break;
            }

            return msgHandled;
        }

        // iem2k, amx, lr, sr, ata, ... 
        bool RxNETv21Msg(NETv21Msg msg)
        {
            bool msgHandled = false;

            // Messages of any group other than 65 are returned unhandled before the command is
            // inspected.
            if (msg.Header.Group != 65)
            {
                return false;
            }

            switch ((NETv21Msg.Command)msg.Header.Command)
            {
                case NETv21Msg.Command.ChannelMemmory_Ch:
                    msgHandled = SetCh(msg.Payload);
                    break;
                case NETv21Msg.Command.ChannelMemmory_Gr:
                    msgHandled = SetGr(msg.Payload);
                    break;
                case NETv21Msg.Command.ChannelMemmory_Gr_Full:
                    msgHandled = SetFullGr(msg.Payload);
                    break;
                case NETv21Msg.Command.ChannelMemory_Ch_Name:
                    msgHandled = SetChName(msg.Payload);
                    break;
            }

            return msgHandled;
        }

        // iem2
        bool RxNETv1Msg(NETv1Msg msg)
        {
            bool msgHandled = false;

            // The _RD replies carry data to parse. The _WR replies are write acknowledgements that
            // only advance progress.
            switch (msg.Header.Command)
            {
                // AMX Tx
                case NETv1Msg.Cmd.CH_MEM_GR_NAME_EXT_RD:
                    msgHandled = SetGrv1(msg.Payload);
                    break;
                case NETv1Msg.Cmd.CH_MEM_CH_FREQ_EXT_RD:
                    msgHandled = SetChv1(msg.Payload);
                    break;
                case NETv1Msg.Cmd.CH_MEM_CH_FREQ_6_RD:
                    msgHandled = SetNChv1(msg.Payload);
                    break;
                case NETv1Msg.Cmd.CH_MEM_GR_NAME_EXT_WR:
                    // A group-header acknowledgement always reports handled, even when Idle,
                    // unlike the channel acknowledgement below.
                    OnSetGr();
                    msgHandled = true;
                    break;
                case NETv1Msg.Cmd.CH_MEM_CH_FREQ_EXT_WR:
                    msgHandled = OnSetCh();
                    break;
            }

            return msgHandled;
        }

        bool SetCh(byte[] data)
        {
            bool handled = false;

            // 6-byte payload: group, channel index and flags, followed by the frequency decoded
            // from offset 3.
            if (data.Length == 6)
            {
                int group = data[0];
                int index = data[1];
                byte flags = data[2];

                // Regular groups are checked first, then the sync group, then the free group. A
                // tuning-group number below _grCount is therefore treated as a regular group.
                if (group < _grCount && index < _chCount)
                {
                    int freq = ChMem.GetFreqFromMsgPayload(data, 3, _freqBaseUnitHz, _endianness);
                    ChMem.Groups[group].Channels[index].SetPayload(flags, freq);
                    handled = OnSetCh();
                }
                else if (group == _syncGroup && ChMem.HasSyncGroup) // Tuning group
                {
                    if (index < ChMem.SyncGroup.Channels.Count)
                    {
                        int freq = ChMem.GetFreqFromMsgPayload(data, 3, _freqBaseUnitHz, _endianness);
                        ChMem.SyncGroup.Channels[index].SetPayload(flags, freq);
                        handled = OnSetCh();
                    }
                }
                else if (group == _freeGroup && ChMem.HasFreeGroup) // Tuning group
                {
                    if (index < ChMem.FreeGroup.Channels.Count)
                    {
                        int freq = ChMem.GetFreqFromMsgPayload(data, 3, _freqBaseUnitHz, _endianness);
                        ChMem.FreeGroup.Channels[index].SetPayload(flags, freq);
                        handled = OnSetCh();
                    }
                }
            }

            return handled;
        }

        bool SetChv1(byte[] data)  // Netv1 Tx: amx, ...
        {
            bool handled = false;

            // 7-byte payload: unlike SetCh, the channel index comes first and the group second.
            if (data.Length == 7)
            {
                int group = data[1];
                int index = data[0];
                byte flags = data[2];

                if (group < _grCount && index < _chCount)
                {
                    int freq = ChMem.GetFreqFromNetv1MsgPayload(data, 3, _freqBaseUnitHz, _endianness);
                    // The channel object is replaced rather than updated, so references to the
                    // previous object keep the old values.
                    ChMem.Groups[group].Channels[index] = new ChMem.Channel(index, flags, freq, 3);
                    handled = OnSetCh();
                }
            }

            return handled;
        }

        bool SetNChv1(byte[] data)  // Netv1 Tx: amx, ...
        {
            if (data == null || data.Length < 2)
            {
                return false;
            }

            byte group = data[0];
            byte nextIndex = data[1];
            int offset = 2;

            // After the 2-byte header (group, first channel), each 5-byte record is a flags byte
            // followed by the frequency. A 17-byte payload has records at offsets 2, 7 and 12;
            // offset 17 exceeds 12, so the loop stops and a trailing partial record is ignored.
            while (offset <= data.Length - 5)
            {
                // Records outside the group or channel bounds are skipped, but the channel index
                // still advances.
                if (group < _grCount && nextIndex < _chCount)
                {
                    int freq = ChMem.GetFreqFromNetv1MsgPayload(data, offset + 1, _freqBaseUnitHz, _endianness);
                    ChMem.Groups[group].Channels[nextIndex] = new ChMem.Channel(nextIndex, data[offset], freq, 3);
                }

                offset += 5;
                ++nextIndex;
            }

            // A whole block counts as one reply, matching the one command counted per block in
            // MultipleCh mode.
            return OnSetCh();
        }

        bool SetGr(byte[] data, bool checkCompletion = true)
        {
            bool handled = false;

            // Together the two conditions accept any payload of at least 10 bytes; byte 0 is the
            // group index.
            if (data.Length >= 10 && data.Length <= 42
                || data.Length >= 42)
            {
                int index = data[0];
                // Regular groups first, then the sync group, then the free group, matched by their
                // Index.
                if (index < _grCount)
                {
                    ChMem.Groups[index].SetHeaderFromPayload(data);
                    handled = true;
                    // SetFullGr passes false so a full-group message is counted once, by itself,
                    // rather than once here as well.
                    if (checkCompletion)
                    {
                        OnSetGr();
                    }
                }
                else if (index == ChMem.SyncGroup.Index)
                {
                    ChMem.SyncGroup.SetHeaderFromPayload(data);
                    handled = true;
                    if (checkCompletion)
                    {
                        OnSetGr();
                    }
                }
                else if (index == ChMem.FreeGroup.Index)
                {
                    ChMem.FreeGroup.SetHeaderFromPayload(data);
                    handled = true;
                    if (checkCompletion)
                    {
                        OnSetGr();
                    }
                }
                else
                {
                    DebugAssert.Assert(false);
                }
            }
            else
            {
                DebugAssert.Assert(false);
            }

            return handled;
        }

        bool SetGrv1(byte[] data, bool checkCompletion = true)
        {
            bool handled = false;

            // Only regular groups are accepted; a short payload asserts instead.
            if (data.Length >= 10)
            {
                int index = data[0];
                if (index < _grCount)
                {
                    ChMem.Groups[index].SetHeaderFromNetv1Payload(data);
                    handled = true;
                    if (checkCompletion)
                    {
                        OnSetGr();
                    }
                }
            }
            else
            {
                DebugAssert.Assert(false);
            }

            return handled;
        }

        // AMX Tx
        bool SetFullGr(byte[] data)
        {
            bool handled = false;

            // A 42-byte header followed by a 4-byte record (flags, then frequency) per channel.
            // With 16 channels per group the payload must be 42 + 16 × 4 = 106 bytes.
            if (data.Length == 42 + ChMem.ChannelsNum * 4)
            {
                // The header is stored without counting progress; the whole message is counted
                // below.
                if (SetGr(data, false))
                {
                    int groupNum = data[0];
                    int offset = 42;
                    if (groupNum < _grCount)
                    {
                        // Bounded by both ChannelsNum and the group's real channel count, so a
                        // shorter group list is not overrun.
                        for (int ch = 0; ch < ChMem.ChannelsNum && ch < ChMem.Groups[groupNum].Channels.Count; ch++)
                        {
                            byte flags = data[offset];
                            int freq = ChMem.GetFreqFromMsgPayload(data, offset + 1, _freqBaseUnitHz, _endianness);
                            ChMem.Groups[groupNum].Channels[ch].SetPayload(flags, freq);
                            offset += 4;
                        }
                    }

                    handled = true;

                    // Counted in every state; the completion checks below run only while reading
                    // or writing.
                    _rxCmd++;

                    if (_status == Status.Reading)
                    {
                        OnActivity(_rxCmd, _txCmd, READING_MSG);
                        if (_rxCmd == _txCmd)
                        {
                            // As in OnSetCh, a completed read also saves to the stored path.
                            if(!string.IsNullOrEmpty(_rdFile))
                            {
                                ChMem.SaveToWDF(_rdFile);
                            }
                            _processor.OnActivity(100, "Channels memory read.");

                            OnAllChMemRead(ActivityResultCode.Success, "");
                        }
                    }
                    else if (_status == Status.Writing)
                    {
                        OnActivity(_rxCmd, _txCmd, WRITING_MSG);
                        if (_rxCmd == _txCmd)
                        {
                            _processor.OnActivity(100, "Channels memory written.");
                            OnAllChMemWritten(ActivityResultCode.Success, "");
                        }
                    }
                }
            }
            else
            {
                DebugAssert.Assert(false, "Invalid Full Group response payload length.");
            }

            return handled;
        }

        bool SetChName(byte[] data)
        {
            bool handled = false;

            // 14-byte payload whose byte 0 is the channel number; the entry is parsed from offset
            // 0 over 12 bytes.
            if (data.Length == 14)
            {
                int count = data[0];
                if (count < _chCount)
                {
                    if (ChMem.ChNameExpMem.ContainsKey(count) && ChMem.ChNameExpMem[count] != null)
                    {
                        ChMem.ChNameExpMem[count].SetFromPayload(data, 0, 12);
                    }
                    else
                    {
                        ChMem.ChNameExpMem.Add(count, ChMem.ChNameExp.CreateFromPayload(data, 0, 12));
                    }

                    // Same counting and completion steps as the CH_MEM2 case in RxNETv2Msg.
                    if (_status != Status.Idle)
                    {
                        _rxCmd++;
                        string text;

                        if (_rxCmd == _txCmd)
                        {
                            text = "Channels memory ";
                            if (_status == Status.Reading)
                            {
                                text = "Channels memory read.";
                            }
                            else
                            {
                                text = "Channels memory written.";
                            }
                            _processor.OnActivity(100, text);
                            OnActivity(_rxCmd, _txCmd, text);

                            if (_status == Status.Reading)
                            {
                                OnAllChMemRead(ActivityResultCode.Success, "");
                            }
                            else
                            {
                                OnAllChMemWritten(ActivityResultCode.Success, "");
                            }
                        }
                        else
                        {
                            if (_status == Status.Reading)
                            {
                                text = READING_MSG;
                            }
                            else
                            {
                                text = WRITING_MSG;
                            }
                            OnActivity(_rxCmd, _txCmd, text);
                        }
                    }
                }
            }

            return handled;
        }

        void OnTimerTimeout_Tick(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread unless a
            // SynchronizingObject is set. Stopping first makes each arming fire at most once.
            _tmrTimeout.Stop();

            // A completion stops the timer and sets Idle first, so a late tick after success does
            // not fail the operation.
            if (Running)
            {
                OnFailed();
            }
        }

        bool OnSetCh()
        {
            bool handled = false;

            // Counts one channel reply and detects completion. While Idle it returns false, so
            // channel data that arrives unsolicited is still stored by the caller but reported as
            // unhandled.
            switch (_status)
            {
                case Status.Writing:
                    handled = true;
                    _rxCmd++;
                    OnActivity(_rxCmd, _txCmd, WRITING_MSG);
                    if (_rxCmd == _txCmd)
                    {
                        _processor.OnActivity(100, "Channels memory written.");
                        OnAllChMemWritten(ActivityResultCode.Success, "");
                    }
                    break;
                case Status.Reading:
                    handled = true;
                    _rxCmd++;
                    OnActivity(_rxCmd, _txCmd, READING_MSG);
                    if (_rxCmd == _txCmd)
                    {
                        if (!string.IsNullOrEmpty(_rdFile))
                        {
                            ChMem.SaveToWDF(_rdFile);
                        }
                        _processor.OnActivity(100, "Channels memory read.");

                        OnAllChMemRead(ActivityResultCode.Success, "");
                    }
                    break;
            }

            return handled;
        }

        /// <summary>
        /// Completion raises AllChMemRead during a read, saving the file as OnSetCh does, and
        /// AllChMemWritten during a write.
        /// </summary>
        void OnSetGr()
        {
            if (_status != Status.Idle)
            {
                _rxCmd++;
                string text;
                if (_status == Status.Reading)
                {
                    text = READING_MSG;
                }
                else
                {
                    text = WRITING_MSG;
                }
                OnActivity(_rxCmd, _txCmd, text);

                if (_rxCmd == _txCmd)
                {
                    if (_status == Status.Reading)
                    {
                        if (!string.IsNullOrEmpty(_rdFile))
                        {
                            ChMem.SaveToWDF(_rdFile);
                        }
                        _processor.OnActivity(100, "Channels memory read.");

                        OnAllChMemRead(ActivityResultCode.Success, "");
                    }
                    else
                    {
                        _processor.OnActivity(100, "Channels memory written.");

                        OnAllChMemWritten(ActivityResultCode.Success, "");
                    }
                }
            }
        }

        protected void OnAllChMemRead(ActivityResultCode result, string msg)
        {
            // The timer is stopped and the status set to Idle before handlers run, so a handler
            // can start the next read or write at once.
            _tmrTimeout.Stop();
            _status = Status.Idle;

            if (AllChMemRead != null)
            {
                // The processor, not this manager, is passed as the sender.
                AllChMemRead(_processor, new ActivityDoneEventArgs(result, msg));
            }
        }

        protected void OnAllChMemWritten(ActivityResultCode result, string msg)
        {
            _tmrTimeout.Stop();
            _status = Status.Idle;

            if (AllChMemWritten != null)
            {
                AllChMemWritten(_processor, new ActivityDoneEventArgs(result, msg));
            }
        }

        protected void OnFailed()
        {
            _status = Status.Idle;
            // Failed is raised only if the operation expected at least one reply.
            if (_txCmd > 0 && Failed != null)
            {
                Failed(_processor, EventArgs.Empty);
            }
        }
        protected void OnActivity(int index, int max, string text)
        {
            // Integer percentage of replies received: 3 of 8 gives 300 / 8 = 37. It is forwarded
            // only when it changes; with max 0 the processor receives -1.
            if (max > 0)
            {
                int percentage = index * 100 / max;
                if (percentage != _percentage)
                {
                    _percentage = percentage;
                    _processor.OnActivity(_percentage, text);
                }
            }
            else
            {
                _processor.OnActivity(-1, text);
            }

            _tmrTimeout.Stop();
            // Timeouts in milliseconds: 20 ms when nothing is expected, 50 s while waiting for the
            // first reply (index 0), 10 s between later replies.
            if (max == 0)
            {
                _tmrTimeout.Interval = 20;
            }
            else if (index == 0)
            {
                _tmrTimeout.Interval = 50000;
            }
            else
            {
                _tmrTimeout.Interval = 10000;
            }
            _tmrTimeout.Start();
        }

        public bool Running
        {
            // True while a read or write is in progress, including the window between sending and
            // the last reply.
            get { return _status != Status.Idle; }
        }

        public ChMem.ValidationData ValidationData
        {
            get { return _validationData; }
            set { _validationData = value; }
        }

        /// <summary>
        /// Idle permits a new operation; Writing and Reading select the progress text and which
        /// completion event is raised.
        /// </summary>
        protected enum Status
        {
            Idle,
            Writing,
            Reading,
        }
    }
}
