/*
 * Handles channel-read replies for one radio model. Each WCH_RD message with a 7-byte payload is
 * decoded into a frequency and stored in the group and channel slot recorded for the outstanding
 * read. Reply counts are compared with sent commands, and when they match, the read or write is
 * reported complete.
 */
using System;
using SeldeVo;
using Norberio.Protocol;
using static SeldeVo.WDevice;
using Norberio.Transport;

namespace SeldeVo.MRK920
{
    public class ChMemMgr: SeldeVo.ChMemMgr
    {
        private FreqData _freq;

        /// <summary>
        /// Must hold the group and channel of the pending read before its reply arrives, since the
        /// reply payload carries only the frequency.
        /// </summary>
        internal Rx.RdChData LastRdChData { private get; set; }

        public ChMemMgr(IChMemProcessor processor, int grCount, int chCount, int freqBaseUnitHz, Endianness endianness)
            : base(processor, grCount, chCount, freqBaseUnitHz, endianness, false, 100, 101, 1)
        {
            _freq = new FreqData();
            GrHeaderRdWrSupported = false;
            // By default, groups 0 to 15 are locked.
            _firstNGroupsLocked = 16;
        }

        public override bool RxMsg(Msg msg)
        {
            bool ret = false;
            MRKOldMsg mg = msg as MRKOldMsg;

            if ((mg != null) && (mg.Header.Command == MRKOldMsg.Cmd.WCH_RD) && 
                (mg.PayloadSize == 7))
            {
                int gr = LastRdChData.Gr;
                int ch = LastRdChData.Ch;
                byte power;

                // Groups 16 and above get power 3 and lower groups get power 1, so group 15 gives
                // 1 and group 16 gives 3.
                if (gr >= 16)
                    power = 3;
                else
                    power = 1;

                _freq.SetFromPayload(mg.Payload, 0);
                // A reply for an out-of-range slot is dropped uncounted, and RxMsg returns false.
                if ((gr >= 0) && (gr < _grCount) && (ch >= 0) && (ch < _chCount))
                {
                    // MHz is converted to whole Hz by truncation, so 500.125 becomes 500125000.
                    ChMem.Groups[gr].Channels[ch] = new ChMem.Channel(gr, power, (int)(_freq.FreqMHz * 1e6), 1);

                    if (_status == Status.Reading)
                    {
                        ret = true;
                        _rxCmd += 1;
                        OnActivity(_rxCmd, _txCmd, "Reading channels memory...");

                        // Completion fires only once every sent command has had a reply.
                        if (_rxCmd == _txCmd)
                        {
                            if (!String.IsNullOrEmpty(_rdFile))
                                ChMem.SaveToWDF(_rdFile);

                            _processor.OnActivity(100, "Channels memory read.");
                            OnAllChMemRead(ActivityResultCode.Success, "");
                        }
                    }
                    else if (_status == Status.Writing)
                    {
                        ret = true;
                        _rxCmd += 1;
                        OnActivity(_rxCmd, _txCmd, "Writing channels memory...");

                        if (_rxCmd == _txCmd)
                        {
                            _processor.OnActivity(100, "Channels memory written.");
                            OnAllChMemWritten(ActivityResultCode.Success, "");
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Get/Set the number of the ch (i.e.the WHG) that is locked down and not modified by autoscan. 
        /// </summary>
        public int FirstNGroupsLocked
        {
            get
            {
                return _firstNGroupsLocked;
            }
            set { _firstNGroupsLocked = value; }
        }
    }
}
