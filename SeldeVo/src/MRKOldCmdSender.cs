/*
 * Builds and sends the legacy MRKOld command set to one device. Each command method turns its
 * arguments into ASCII bytes, wraps them with the stored device byte _ad and a MRKOldMsg.Cmd code
 * through MRKOldMsg.Create, and passes the message to the inherited Send. Read commands carry no
 * payload. Write commands carry fixed-width text fields such as zero-padded two-digit numbers,
 * '0'/'1' flags and frequencies written as seven digits. SendText is the one method that skips
 * Create and so sends its bytes without _ad. No state other than _ad is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;

namespace SeldeVo
{
    /// <summary>
    /// Old-style commands sending class.
    /// </summary>
    public class MRKOldCmdSender : AppMsgSender
    {
        /// <summary>
        /// Device byte given to every MRKOldMsg.Create call below; it is set once in the
        /// constructor and never changed.
        /// </summary>
        private byte _ad;

        /// <summary>
        /// Endianness is only forwarded to the base sender; the command payloads built here are
        /// ASCII text, so byte order does not affect them.
        /// </summary>
        public MRKOldCmdSender(Sender sender, byte ad, WDevice.Endianness endianness)
            : base(sender, endianness)
        {
            _ad = ad;
        }

        public void SendText(string text)
        {
            // Each char is narrowed to its low byte, so only characters up to code 255 keep their
            // value; an empty string gives an empty payload and a null one throws on Length.
            byte[] buffer = new byte[text.Length];
            for (int i = 0; i < buffer.Length; i++)
            {
                buffer[i] = (byte)(text[i]);
            }

            // Built with the MRKOldMsg constructor rather than Create, so neither _ad nor a
            // command code is added to the raw bytes.
            Send(new MRKOldMsg(buffer));
        }

        public override void SendCmd_Open(string psw)
        {
            // A null or empty password leaves buffer null, so OPEN is sent with whatever Create
            // does for a missing payload.
            byte[] buffer = null;
            if (!String.IsNullOrEmpty(psw))
            {
                buffer = new byte[psw.Length];
                for (int i = 0; i < buffer.Length; i++)
                {
                    buffer[i] = (byte)(psw[i]);
                }
            }

            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.OPEN, buffer));
        }

        public override void SendCmd_Close()
        {
            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.CLOSE));
        }

        public override void SendCmd_ReadID()
        {
            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.ID_RD));
        }

        public void SendCmd_ExecBootloader(string text)
        {
            byte[] buffer = new byte[text.Length];
            for (int i = 0; i < buffer.Length; i++)
            {
                buffer[i] = (byte)(text[i]);
            }

            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.BOOT_WR, buffer));
        }

        // Lettura configurazioni uscite digitali
        public void SendCmd_ReadAdvOutConfig()
        {
            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.AOC_RD));
        }

        // Scrittura configurazioni uscite digitali
        public void SendCmd_WriteAdvOutConfig(int tsq, bool comTsqOff, bool comTsqOn,
           int linetsqAdv, int comTsqAdv, int gpiTsqAdv)
        {
            // Six one-character fields, each written as '0' plus the value; only values 0–9 give a
            // digit character, for example tsq = 3 gives '3'.
            byte[] data = new byte[6];
            data[0] = (byte)(48 + tsq);
            data[1] = (byte)(48 + (comTsqOff ? 1 : 0));
            data[2] = (byte)(48 + (comTsqOn ? 1 : 0));
            data[3] = (byte)(48 + linetsqAdv);
            data[4] = (byte)(48 + comTsqAdv);
            data[5] = (byte)(48 + gpiTsqAdv);

            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.AOC_WR, data));
        }

        public void SendCmd_ReadCh()
        {
            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.CH_RD));
        }

        public void SendCmd_WriteCh(bool userGr, int gr, int ch)
        {
            // The five-byte address is a group kind, 'U' or 'G', then two digits of group and two
            // digits of channel; userGr = true, gr = 5, ch = 12 gives "U0512".
            byte[] buffer = new byte[5];
            buffer[0] = (byte)(userGr ? 'U' : 'G');
            // D2 pads to at least two digits, and only the first two characters are copied, so a
            // value above 99 such as 123 sends "12".
            var str = String.Format("{0:D2}", gr);
            buffer[1] = (byte)str[0];
            buffer[2] = (byte)str[1];
            str = String.Format("{0:D2}", ch);
            buffer[3] = (byte)str[0];
            buffer[4] = (byte)str[1];

            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.CH_WR, buffer));
        }

        public void SendCmd_ReadDisp()
        {
            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.DISP_RD));
        }

        public void SendCmd_WriteDisp(int mode)
        {
            byte[] buffer = new byte[1];
            // Only the first character of the decimal text is sent, so mode 7 sends '7' and mode
            // 12 sends '1'.
            buffer[0] = (byte)mode.ToString()[0];
            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.DISP_WR, buffer));
        }

        public void SendCmd_ReadError()
        {
            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.ERROR_RD));
        }

        public void SendCmd_ReadTunedFreq()
        {
            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.FREQ_RD));
        }

        public void SendCmd_WriteTunedFreq(int freqHz)
        {
            byte[] buffer = new byte[7];
            // Converts Hz to MHz rounded to kHz resolution, for example 433925600 Hz becomes
            // 433.926.
            var freqMHz = Math.Round(freqHz / 1e6, 3);
            // The custom format pads to four integer digits and three decimals, giving "0433.926".
            var str = String.Format("{0:0000.000}", freqMHz);
            // The decimal separator depends on the current culture, so it is normalised to ',' and
            // then the first ',' is removed; "0433.926" becomes "0433926", the frequency in kHz as
            // seven digits.
            str = str.Replace(".", ",");
            str = str.Remove(str.IndexOf(","), 1);
            // The loop writes one byte per character, so frequencies must stay below 10000 MHz for
            // the string to fit the seven-byte buffer.
            for (int i = 0; i < str.Length; i++)
            {
                buffer[i] = (byte)str[i];
            }

            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.FREQ_WR, buffer));
        }

        public void SendCmd_WriteTunedTmpFreq(int freqHz)
        {
            // Uses the same seven-digit kHz encoding as SendCmd_WriteTunedFreq, but sends it with
            // the FRQTMP_WR command.
            byte[] buffer = new byte[7];
            var freqMHz = Math.Round(freqHz / 1e6, 3);
            var str = String.Format("{0:0000.000}", freqMHz);
            str = str.Replace(".", ",");
            str = str.Remove(str.IndexOf(","), 1);
            for (int i = 0; i < str.Length; i++)
            {
                buffer[i] = (byte)str[i];
            }

            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.FRQTMP_WR, buffer));
        }

        public void SendCmd_WriteLocal()
        {
            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.LOCAL_WR));
        }

        public void SendCmd_ReadName()
        {
            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.NAME_RD));
        }

        public void SendCmd_WriteName(string name, bool saveE2)
        {
            // Eight name bytes followed by one flag byte.
            byte[] buffer = new byte[9];

            // Longer names are cut to eight characters, and shorter ones are padded with spaces;
            // "AB" with saveE2 false becomes "AB      0".
            var n = Math.Min(8, name.Length);
            for (int i = 0; i < n; i++)
            {
                buffer[i] = (byte)(name[i]);
            }

            for (int i = n; i < 8; i++)
            {
                buffer[i] = (byte)' ';
            }

            buffer[8] = (byte)(saveE2 ? '1' : '0');

            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.NAME_WR, buffer));
        }

        public void SendCmd_ReadNCh()
        {
            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.NCH_RD));
        }

        public void SendCmd_ReadNrSys()
        {
            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.NRSYS_RD));
        }

        public void SendCmd_WriteNrSys(int nr)
        {
            byte[] buffer = new byte[1];
            // Single digit character '0' plus nr, so nr must be 0–9 to give a digit.
            buffer[0] = (byte)(48 + nr);
            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.NRSYS_WR, buffer));
        }

        public void SendCmd_ReadPeakHold()
        {
            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.PKHOLD_RD));
        }

        public void SendCmd_WritePeakHold(bool enabled)
        {
            byte[] buffer = new byte[1];
            buffer[0] = (byte)(enabled ? '1' : '0');
            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.PKHOLD_WR, buffer));
        }

        public void SendCmd_ReadRange()
        {
            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.RANGE_RD));
        }

        public void SendCmd_ReadRead()
        {
            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.READ_RD));
        }

        public void SendCmd_WriteRemote()
        {
            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.REMOTE_WR));
        }

        public void SendCmd_ReadRfMax()
        {
            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.RFMAX_RD));
        }

        public void SendCmd_WriteRfdMax(bool enabled)
        {
            byte[] buffer = new byte[1];
            buffer[0] = (byte)(enabled ? '1' : '0');
            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.RFMAX_WR, buffer));
        }

        public void SendCmd_ReadRfMin()
        {
            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.RFMIN_RD));
        }

        public void SendCmd_WriteRfMin(bool enabled)
        {
            byte[] buffer = new byte[1];
            buffer[0] = (byte)(enabled ? '1' : '0');
            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.RFMIN_WR, buffer));
        }

        public void SendCmd_ReadSquelch()
        {
            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.SQUELCH_RD));
        }

        public void SendCmd_WriteSquelch(int squelch, bool saveE2)
        {
            byte[] buffer = new byte[3];
            // Two squelch digits from D2 followed by the '1'/'0' save flag; squelch 7 with saveE2
            // true gives "071".
            var str = String.Format("{0:D2}", squelch);
            buffer[0] = (byte)str[0];
            buffer[1] = (byte)str[1];
            buffer[2] = (byte)(saveE2 ? '1' : '0');
            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.SQUELCH_WR, buffer));
        }

        public void SendCmd_ReadStatus()
        {
            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.STATUS_RD));
        }

        public void SendCmd_ReadStep()
        {
            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.STEP_RD));
        }

        public void SendCmd_ReadTemp()
        {
            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.TEMP_RD));
        }

        public void SendCmd_ReadTone()
        {
            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.TONE_RD));
        }

        public void SendCmd_WriteTone(int tone)
        {
            byte[] buffer = new byte[1];
            // Same '0' plus value encoding as NrSys, so tone must be 0–9 to give a digit.
            buffer[0] = (byte)(48 + tone);
            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.TONE_WR, buffer));
        }

        public void SendCmd_ReadMemCh(bool userGr, int gr, int ch)
        {
            // Uses the same five-byte group and channel address as SendCmd_WriteCh.
            byte[] buffer = new byte[5];
            buffer[0] = (byte)(userGr ? 'U' : 'G');
            var str = String.Format("{0:D2}", gr);
            buffer[1] = (byte)str[0];
            buffer[2] = (byte)str[1];
            str = String.Format("{0:D2}", ch);
            buffer[3] = (byte)str[0];
            buffer[4] = (byte)str[1];

            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.WCH_RD, buffer));
        }

        public void SendCmd_WriteMemCh(bool userGr, int gr, int ch, double freqMHz)
        {
            // The same five-byte address followed by seven kHz digits.
            byte[] buffer = new byte[12];
            buffer[0] = (byte)(userGr ? 'U' : 'G');
            var str = String.Format("{0:D2}", gr);
            buffer[1] = (byte)str[0];
            buffer[2] = (byte)str[1];
            str = String.Format("{0:D2}", ch);
            buffer[3] = (byte)str[0];
            buffer[4] = (byte)str[1];
            // MHz is scaled to kHz and then cast to int, which drops any fraction; 433.9256 MHz
            // gives 433925.6 and then 433925.
            var freqKhz = (int)Math.Round(freqMHz * 1e3, 3);
            // D7 pads to seven digits ("0433925"); a value of 10,000,000 kHz or more gives eight
            // digits, which the twelve-byte buffer cannot hold.
            str = String.Format("{0:D7}", freqKhz);
            for (int i = 0; i < str.Length; i++)
            {
                buffer[5 + i] = (byte)str[i];
            }

            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.WCH_WR, buffer));
        }

        public void SendCmd_ReadAbias()
        {
            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.ABIAS_RD));
        }

        public void SendCmd_WriteAbias(bool rfAOn, bool rfBOn)
        {
            byte[] buffer = new byte[2];
            buffer[0] = (byte)(rfAOn ? '1' : '0');
            buffer[1] = (byte)(rfBOn ? '1' : '0');
            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.ABIAS_WR, buffer));
        }

        public void SendCmd_ReadConfig()
        {
            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.CONFIG_RD));
        }

        public void SendCmd_WritePassword(string oldPsw, string newPsw)
        {
            // Two fixed 16-byte slots: old password in bytes 0–15 and new password in 16–31.
            // Longer passwords are cut to 16 characters, and unused bytes stay zero because a new
            // array is zero-filled.
            byte[] buffer = new byte[32];
            var n = Math.Min(oldPsw.Length, 16);
            for (int i = 0; i < n; i++)
            {
                buffer[i] = (byte)oldPsw[i];
            }

            n = Math.Min(newPsw.Length, 16);
            for (int i = 0; i < n; i++)
            {
                buffer[16 + i] = (byte)newPsw[i];
            }

            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.PASSW_WR, buffer));
        }

        public void SendCmd_ReadPss()
        {
            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.PSS_RD));
        }

        public void SendCmd_ReadRfBand()
        {
            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.RFBAND_RD));
        }

        public void SendCmd_WriteRfBand(byte config)
        {
            byte[] buffer = new byte[2];
            // A byte formats to up to three digits, so only configs 0–99 are sent in full; 123
            // sends "12".
            var str = String.Format("{0:D2}", config);
            buffer[0] = (byte)str[0];
            buffer[1] = (byte)str[1];
            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.RFBAND_WR, buffer));
        }

        public void SendCmd_WriteRun(bool[] run)
        {
            // A null array sends nothing at all.
            if (run is null) return;
            byte[] data = new byte[run.Length];
            for (int i = 0; i < data.Length; i++)
            {
                // One '1'/'0' character per entry, in array order; {true, false, true} gives
                // "101".
                data[i] = (byte)(run[i] ? '1' : '0');
            }

            // The only command here that uses the two-argument Send, with CommMgr's high transmit
            // priority.
            Send(MRKOldMsg.Create(_ad, MRKOldMsg.Cmd.RUN_RD, data), CommMgr.TxPriorityLevel.High);
        }
    }
}
