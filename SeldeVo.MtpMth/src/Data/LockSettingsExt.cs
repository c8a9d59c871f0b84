namespace SeldeVo.MtpMth.Data
{
    using System;
    using Norberio.Common.Exceptions;

    /// <summary>
    /// Menu Lock parameters extension
    /// </summary>
    public class LockSettingsExt : DeviceData, ILockSettingsExt, ILockSettings, ISetFromPayload
    {
        /// <summary>
        /// Payload size of LockSettingsExt class instance payload (in bytes)
        /// </summary>
        internal const int PAYLOAD_SIZE = 12;

        /// <summary>
        /// Flag that determines whether tuning menu is locked or not
        /// </summary>
        public bool IsTuningMenuLocked
        {
            get;
            private set;
        }

        /// <summary>
        /// Flag that determines whether audio menu is locked or not
        /// </summary>
        public bool IsAudioMenuLocked
        {
            get;
            private set;
        }

        /// <summary>
        /// Flag that determines whether RF Power menu is locked or not
        /// </summary>
        public bool IsRFPowerMenuLocked
        {
            get;
            private set;
        }

        /// <summary>
        /// Flag that determines whether battery menu is locked or not
        /// </summary>
        public bool IsBatteryMenuLocked
        {
            get;
            private set;
        }

        /// <summary>
        /// Flag that determines whether microphone menu is locked or not
        /// </summary>
        public bool IsMicMenuLocked
        {
            get;
            private set;
        }

        /// <summary>
        /// Flag that determines whether LED type menu is locked or not
        /// </summary>
        public bool IsLedMenuLocked
        {
            get;
            private set;
        }

        /// <summary>
        /// Flag that determines whether Preset menu is locked or not
        /// </summary>
        public bool IsPresetMenuLocked
        {
            get;
            private set;
        }

        /// <summary>
        /// Flag that determines whether LPF menu is locked or not
        /// </summary>
        public bool IsLPFMenuLocked
        {
            get;
            private set;
        }

        /// <summary>
        /// Flag that determines whether audio NR is locked or not
        /// </summary>
        public bool IsAudioNrMenuLocked
        {
            get;
            private set;
        }

        /// <summary>
        /// Flag that determines whether audio HPF is locked or not
        /// </summary>
        public bool IsAudioHPFMenuLocked
        {
            get;
            private set;
        }

        /// <summary>
        /// Flag that determines whether audio limiter is locked or not
        /// </summary>
        public bool IsAudioLimiterMenuLocked
        {
            get;
            private set;
        }

        /// <summary>
        /// Flag that determines whether microphone phase is locked or not
        /// </summary>
        public bool IsMicPhaseMenuLocked
        {
            get;
            private set;
        }

        /// <summary>
        /// Flag that determines whether microphone PTT is locked or not
        /// </summary>
        public bool IsMicPttMenuLocked
        {
            get;
            private set;
        }

        /// <summary>
        /// Flag that determines whether LED light is locked or not
        /// </summary>
        public bool IsLedLightMenuLocked
        {
            get;
            private set;
        }

        /// <summary>
        /// Flag that determines whether Info sales is locked or not
        /// </summary>
        public bool IsInfoSalesMenuLocked
        {
            get;
            private set;
        }

        /// <summary>
        /// Flag that determines whether audio HPF slope is locked or not
        /// </summary>
        public bool IsAudioHPFSLopeMenuLocked
        {
            get;
            private set;
        }

        /// <summary>
        /// Groups G1 to G5 member channels locked  flags.
        /// (G1: {Ch. 0 ... Ch. 7},
        ///  G2: {Ch. 8 ... Ch. 15}, 
        ///  G3: {Ch. 16 ... Ch. 23}, 
        ///  G4: {Ch. 24 ... Ch. 31}, 
        ///  G5: {Ch. 999})
        /// </summary>
        public byte[] ChMemGroupLocked
        {
            get;
            private set;
        }

        /// <summary>
        /// Groups G1 to G5 member channels hidden flags.
        /// (G1: {Ch. 0 ... Ch. 7},
        ///  G2: {Ch. 8 ... Ch. 15}, 
        ///  G3: {Ch. 16 ... Ch. 23}, 
        ///  G4: {Ch. 24 ... Ch. 31}, 
        ///  G5: {Ch. 999})
        /// </summary>
        public byte[] ChMemGroupHidden
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LockSettingsExt" /> class.
        /// </summary>
        /// <param name="endianness">Endianness of the instance.</param>
        public LockSettingsExt(WDevice.Endianness endianness)
            : base(endianness)
        {
            // Both group arrays are sized here to one byte per group, G1 to G5. SetFromPayload
            // copies exactly this many bytes and relies on this length to stay inside the size
            // check.
            ChMemGroupLocked = new byte[5];
            ChMemGroupHidden = new byte[5];
        }

        /// <summary>
        /// Sets instance attributes from payload byte array.
        /// </summary>
        /// <param name="data">Payload.</param>
        /// <param name="index">Current index in a payload buffer.</param>
        public void SetFromPayload(byte[] data, int index)
        {
            // A null payload raises the same size exception as a short one, so callers handle only
            // one exception type.
            if (data == null)
            {
                throw new MsgPayloadSizeException("LockSettings: null payload data.");
            }

            // PAYLOAD_SIZE of 12 is the two flag bytes plus five locked-group bytes plus five
            // hidden-group bytes. The check counts from index, so a larger buffer that holds this
            // block at an offset is accepted. Anything shorter is rejected before any property is
            // changed.
            if ((data.Length - index) < (PAYLOAD_SIZE))
            {
                throw new MsgPayloadSizeException("LockSettings: invalid payload data length.");
            }

            // byte 1
            byte b = ExtractUInt8(data, ref index);
            // Bit 0 of the first byte is the tuning menu, and each menu up to bit 7 takes the next
            // bit. For example, 0x05 locks the tuning and RF power menus and leaves every other
            // menu in this byte unlocked.
            IsTuningMenuLocked = ((b & 0x01) != 0x00);
            IsAudioMenuLocked = ((b & 0x02) != 0x00);
            IsRFPowerMenuLocked = ((b & 0x04) != 0x00);
            IsBatteryMenuLocked = ((b & 0x08) != 0x00);
            IsMicMenuLocked = ((b & 0x10) != 0x00);
            IsLedMenuLocked = ((b & 0x20) != 0x00);
            IsPresetMenuLocked = ((b & 0x40) != 0x00);
            IsLPFMenuLocked = ((b & 0x80) != 0x00);

            // byte 2
            b = ExtractUInt8(data, ref index);
            // The second byte follows the same low-to-high bit order, from audio NR at bit 0 to
            // audio HPF slope at bit 7.
            IsAudioNrMenuLocked = ((b & 0x01) != 0x00);
            IsAudioHPFMenuLocked = ((b & 0x02) != 0x00);
            IsAudioLimiterMenuLocked = ((b & 0x04) != 0x00);
            IsMicPhaseMenuLocked = ((b & 0x08) != 0x00);
            IsMicPttMenuLocked = ((b & 0x10) != 0x00);
            IsLedLightMenuLocked = ((b & 0x20) != 0x00);
            IsInfoSalesMenuLocked = ((b & 0x40) != 0x00);
            IsAudioHPFSLopeMenuLocked = ((b & 0x80) != 0x00);

            // The five locked-group bytes come straight after the two flag bytes, in the order G1
            // to G5. They are copied into the array made in the constructor, so ChMemGroupLocked
            // keeps its length of five and keeps the same reference across calls.
            Array.Copy(data, index, ChMemGroupLocked, 0, ChMemGroupLocked.Length);
            // Moves past the locked groups so that the hidden groups are read from the next five
            // bytes.
            index += ChMemGroupLocked.Length;

            // Hidden-group bytes follow the locked ones. index is not moved past them, and because
            // it is passed by value the caller never sees how far reading went.
            Array.Copy(data, index, ChMemGroupHidden, 0, ChMemGroupHidden.Length);
        }
    }
}
