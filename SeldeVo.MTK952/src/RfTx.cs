using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Norberio.Protocol;
using Norberio.Physical;
using Norberio.Common.Exceptions;
using Norberio.EmberPlusServer;
using SeldeVo.MTK952.Mode;
using SeldeVo.MTK952.Preset;
using Param = SeldeVo.MTK952.Mode.Param;

namespace SeldeVo.MTK952
{
    /// <summary>
    /// Class to represent a single RF Tx personality on MTK952 device.
    /// </summary>
    public class RfTx: Channel, ITunableChannel,INamedChannel
    {
        #region Enum types

        /// <summary>
        /// Class to represent RF Tx status.
        /// </summary>
        public class TxStatus : DeviceData, ISetFromPayload
        {
            /// <summary>
            /// Msg payload size for RF Tx status.
            /// </summary>
            internal const int PAYLOAD_SIZE = 23;

            /// <summary>
            /// True if there are events pending to be read.
            /// </summary>
            public bool EventsPending { get; private set; }

            /// <summary>
            /// True if there are errors pending to be read.
            /// </summary>
            public bool ErrorsPending { get; private set; }

            /// <summary>
            /// True if PLL is locked.
            /// </summary>
            public bool PllLocked { get; private set; }

            /// <summary>
            /// True if operation mode is busy.
            /// </summary>
            public bool IsBusy { get; private set; }

            /// <summary>
            /// True if Tx is on.
            /// </summary>
            public bool TxOn { get; private set; }

            /// <summary>
            /// True if RF is on.
            /// </summary>
            public bool RfOn { get; private set; }

            /// <summary>
            /// True if audio source is analog.
            /// </summary>
            public bool AudioFromAnalogIn { get; private set; }

            /// <summary>
            /// Output protection state.
            /// </summary>
            public OutProtState OutProtection { get; private set; }

            /// <summary>
            /// Slave frequency measure state.
            /// </summary>
            public SalveFreqMeasState SalveFreqMeas { get; private set; }

            /// <summary>
            /// True if mode has been modified but not stored.
            /// </summary>
            public bool IsModeModified { get; private set; }

            /// <summary>
            /// True if preset has been modifed but not stored.
            /// </summary>
            public bool IsPrsModified { get; private set; }

            /// <summary>
            /// Led Mono ON/OFF.
            /// </summary>
            public bool LedMonoOn { get; private set; }

            /// <summary>
            /// Led Stereo ON/OFF.
            /// </summary>
            public bool LedStereoOn { get; private set; }

            /// <summary>
            /// Led Analog ON/OFF.
            /// </summary>
            public bool LedAnOn { get; private set; }

            /// <summary>
            /// Led Digital ON/OFF.
            /// </summary>
            public bool LedDigOn { get; private set; }

            /// <summary>
            /// Led Alarm Red ON/OFF.
            /// </summary>
            public bool LedAlarmRedOn { get; private set; }

            /// <summary>
            /// Led Alarm Yellow ON/OFF.
            /// </summary>
            public bool LedAlarmYellowOn { get; private set; }

            /// <summary>
            /// Led Moniotr ON/OFF.
            /// </summary>
            public bool LedMonitorOn { get; private set; }

            /// <summary>
            /// AF Left bar data.
            /// </summary>
            public VMeterBar AFLeft { get; private set; }

            /// <summary>
            /// AF right bar data.
            /// </summary>
            public VMeterBar AFRight { get; private set; }

            /// <summary>
            /// Deviation meter data.
            /// </summary>
            public VMeterBar Dev { get; private set; }

            /// <summary>
            /// RF output power [W+exp]. 12345 -> 1.2345W
            /// </summary>
            public int TxPower { get; private set; }

            /// <summary>
            /// Reflected power measured [W+exp]. 12345 -> 1.2345W
            /// </summary>
            public int RflPower { get; private set; }

            /// <summary>
            /// Power on antenna connector [W+exp]. 12345 -> 1.2345W
            /// </summary>
            public int AntennaPower { get; private set; }

            /// <summary>
            /// SWR value on antenna connector.
            /// </summary>
            public double SWR { get; private set; }

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="endianness">Current processor little/big endian.</param>
            public TxStatus(WDevice.Endianness endianness) : base(endianness)
            {
                AFLeft = new VMeterBar();
                AFRight = new VMeterBar();
                Dev = new VMeterBar();
                PllLocked = true;
            }

            #region ISetFromPayload Members

            /// <summary>
            /// Set RF Tx status parameter from payload.
            /// </summary>
            /// <param name="data">Payload data.</param>
            /// <param name="index">Index for first payload data.</param>
            public void SetFromPayload(byte[] data, int index)
            {
                // Status payload layout: byte 0 holds pending, PLL, audio-source and power flags
                // plus output protection; byte 1 holds busy, slave measurement and modified flags;
                // byte 2 holds the LED flags; bytes 3..22 hold ten 16-bit values.
                if (data == null)
                {
                    throw new MsgPayloadSizeException("Status: null payload data.");
                }

                // This check counts from index, so a longer buffer is accepted and only 23 bytes
                // from index are read.
                if ((data.Length - index) < PAYLOAD_SIZE)
                {
                    throw new MsgPayloadSizeException("Status: invalid payload data length.");
                }

                byte status = data[index];

                EventsPending = ((status & 0x01) == 0x01);
                ErrorsPending = ((status & 0x02) == 0x02);
                // PLL locked starts true in the constructor, so until the first status arrives the
                // channel is not shown as unlocked.
                PllLocked = ((status & 0x04) == 0x04);
                AudioFromAnalogIn = ((status & 0x08) == 0x08);
                TxOn = ((status & 0x10) == 0x10);
                RfOn = ((status & 0x20) == 0x20);
                // Bits 6-7 give 0..3, but OutProtState defines only 0..2; a raw 3 becomes an
                // undefined enum value and does not throw.
                OutProtection = (OutProtState)((status & 0xC0) >> 6);

                status = data[index + 1];

                IsBusy = ((status & 0x01) == 0x01);
                // Bits 1-3 give 0..7, so this never yields Unknown (-1); 6 and 7 become undefined
                // enum values.
                SalveFreqMeas = (SalveFreqMeasState)((status & 0x0E) >> 1);
                IsModeModified = ((status & 0x10) != 0);
                IsPrsModified = ((status & 0x20) != 0);

                status = data[index + 2];

                LedMonoOn = ((status & 0x01) == 0x01);
                LedStereoOn = ((status & 0x02) == 0x02);
                LedAnOn = ((status & 0x04) == 0x04);
                LedDigOn = ((status & 0x08) == 0x08);
                LedAlarmRedOn = ((status & 0x10) == 0x10);
                LedAlarmYellowOn = ((status & 0x20) == 0x20);
                LedMonitorOn = ((status & 0x40) == 0x40);

                // Array.Reverse swaps the bytes inside the caller's buffer, so the payload changes
                // after this call. Parsing the same buffer twice would swap the bytes back and
                // read wrong values.
                if (WDevice.NeedArrayReverse(_endianness))
                {
                    Array.Reverse(data, index + 3, 2);
                    Array.Reverse(data, index + 5, 2);
                    Array.Reverse(data, index + 7, 2);
                    Array.Reverse(data, index + 9, 2);
                    Array.Reverse(data, index + 11, 2);
                    Array.Reverse(data, index + 13, 2);
                    Array.Reverse(data, index + 15, 2);
                    Array.Reverse(data, index + 17, 2);
                    Array.Reverse(data, index + 19, 2);
                    Array.Reverse(data, index + 21, 2);
                }

                AFLeft.Level = BitConverter.ToUInt16(data, index + 3);
                AFLeft.Peak = BitConverter.ToUInt16(data, index + 5);
                AFRight.Level = BitConverter.ToUInt16(data, index + 7);
                AFRight.Peak = BitConverter.ToUInt16(data, index + 9);
                Dev.Level = BitConverter.ToUInt16(data, index + 11);
                Dev.Peak = BitConverter.ToUInt16(data, index + 13);
                // Power words are read unsigned, so the range is 0..65535. By the property note,
                // 12345 means 1.2345 W.
                TxPower = BitConverter.ToUInt16(data, index + 15);
                RflPower = BitConverter.ToUInt16(data, index + 17);
                AntennaPower = BitConverter.ToUInt16(data, index + 19);
                // The SWR word is in hundredths, for example 150 gives 1.50.
                SWR = (double)BitConverter.ToUInt16(data, index + 21) / 100;
            }
            #endregion


            /// <summary>
            /// Enum type for output protection state parameter.
            /// </summary>
            public enum OutProtState
            {
                /// <summary>
                /// No output protection applied.
                /// </summary>
                None = 0,

                /// <summary>
                /// Antenna mismatch output protection applied.
                /// </summary>
                AntennaMismatch = 1,

                /// <summary>
                /// Power reducing output protection applied.
                /// </summary>
                PwrReduced = 2
            };

            /// <summary>
            /// Enum type for slave frequency measure state parameter.
            /// </summary>
            public enum SalveFreqMeasState
            {
                /// <summary>
                /// Mode unknow (Master)
                /// </summary>
                Unknown = -1,

                /// <summary>
                /// No signal or signal power too low
                /// </summary>
                NO_SIG = 0,

                /// <summary>
                /// Reading error
                /// </summary>
                ERROR_RD = 1,

                /// <summary>
                /// Low signal level
                /// </summary>
                LOW_SIG = 2,

                /// <summary>
                /// High signal level
                /// </summary>
                HIGH_SIG = 3,

                /// <summary>
                /// Not stable frequency
                /// </summary>
                NOT_STABLE_FREQ = 4,

                /// <summary>
                /// Valid frequency
                /// </summary>
                VALID_FREQ = 5
            }
        };

        /// <summary>
        /// Class to represent RF measurements on RfTunePers.
        /// </summary>
        public class RfMeas : DeviceData, ISetFromPayload
        {
            /// <summary>
            /// Msg payload size for RF measurements.
            /// </summary>
            internal const int PAYLOAD_SIZE = 8;

            /// <summary>
            /// Transmitted power [mw].
            /// </summary>
            public int Transmitted { get; private set; }

            /// <summary>
            /// Reflected power [mw].
            /// </summary>
            public int Reflected { get; private set; }

            /// <summary>
            /// Power on antenna connector [mW].
            /// </summary>
            public int Antenna { get; private set; }

            /// <summary>
            /// Antenna attenuation [dB].
            /// </summary>
            public double AntennaAttenuation { get; private set; }

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="endianness">Current processor little/big endian.</param>
            public RfMeas(WDevice.Endianness endianness) : base(endianness)
            {
            }

            #region ISetFromPayload Members

            /// <summary>
            /// Set RF measure parameter from payload.
            /// </summary>
            /// <param name="data">Payload data.</param>
            /// <param name="index">Index for first payload data.</param>
            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                {
                    throw new MsgPayloadSizeException("RfMeas: null payload data.");
                }

                // Here the whole buffer length must equal 8, not the length counted from index, so
                // a nonzero index with an 8-byte buffer would read past the end.
                if (data.Length != PAYLOAD_SIZE)
                {
                    throw new MsgPayloadSizeException("RfMeas: invalid payload data length.");
                }

                // This reverses bytes in place, the same as in TxStatus.
                if (WDevice.NeedArrayReverse(_endianness))
                {
                    Array.Reverse(data, index, 2);
                    Array.Reverse(data, index + 2, 2);
                    Array.Reverse(data, index + 4, 2);
                    Array.Reverse(data, index + 6, 2);
                }
                
                Transmitted = BitConverter.ToUInt16(data, index);
                Reflected = BitConverter.ToUInt16(data, index + 2);
                // The wire order is transmitted, reflected, attenuation, antenna. Attenuation
                // comes before the antenna power.
                AntennaAttenuation = (double)BitConverter.ToUInt16(data, index + 4);
                Antenna = BitConverter.ToUInt16(data, index + 6);

                //Antenna attenuation de-normalization.
                AntennaAttenuation = (double)AntennaAttenuation / 2;
            }
            #endregion
        };

        /// <summary>
        /// Class to represent audio source parameter on RfTunePers.
        /// </summary>
        public class AudioSource : ISetFromPayload
        {
            /// <summary>
            /// Msg payload size for audio source parameter.
            /// </summary>
            internal const int PAYLOAD_SIZE = 1;
            
            /// <summary>
            /// Audio source.
            /// </summary>
            public enum Source
            {
                /// <summary>
                /// Source from analog.
                /// </summary>
                Analog,
                
                /// <summary>
                /// Source from digital.
                /// </summary>
                Digital,
                
                /// <summary>
                /// Source from auto.
                /// </summary>
                Auto,
                
                /// <summary>
                /// Source from internal.
                /// </summary>
                Internal
            };

            /// <summary>
            /// Audio source value.
            /// </summary>
            public Source Value { get; internal set; }

            /// <summary>
            /// Constructor.
            /// </summary>
            public AudioSource()
            {
                Reset();
            }
            
            /// <summary>
            /// Reset to default values.
            /// </summary>
            internal void Reset()
            {
                Value = Source.Auto;
            }

            #region ISetFromPayload Members

            /// <summary>
            /// Set audio source parameter from payload.
            /// </summary>
            /// <param name="data">Payload data.</param>
            /// <param name="index">Index for first payload data.</param>
            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                {
                    throw new MsgPayloadSizeException("AudioSource: null payload data.");
                }

                // The buffer must be exactly one byte long, so a caller can only pass index 0.
                if (data.Length != PAYLOAD_SIZE)
                {
                    throw new MsgPayloadSizeException("AudioSource: invalid payload data length.");
                }

                // A byte above 3 is cast without any check and becomes an undefined Source.
                Value = (Source)data[index];
            }
            #endregion
        };

        /// <summary>
        /// Class to represent monophonic config on RfTunePers.
        /// </summary>
        public class MonoConfig : ISetFromPayload   
        {
            /// <summary>
            /// Msg payload size for mono config parameter.
            /// </summary>
            internal const int PAYLOAD_SIZE = 1;

            /// <summary>
            /// Mono configuration.
            /// </summary>
            public enum Config
            {
                /// <summary>
                /// Both channels mono.
                /// </summary>
                Mono,
                /// <summary>
                /// Left channel mono.
                /// </summary>
                MonoL,
                /// <summary>
                /// Right channel mono.
                /// </summary>
                MonoR
            }

            /// <summary>
            /// Config value.
            /// </summary>
            public Config Value { get; internal set; }

            /// <summary>
            /// Constructor.
            /// </summary>
            public MonoConfig()
            {
                Reset();
            }

            /// <summary>
            /// Reset values.
            /// </summary>
            internal void Reset()
            {
                Value = Config.Mono;
            }

            #region ISetFromPayload Members

            /// <summary>
            /// Set mono config parameter from payload.
            /// </summary>
            /// <param name="data">Payload data.</param>
            /// <param name="index">Index for first payload data.</param>
            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                {
                    throw new MsgPayloadSizeException("MonoConfig: null payload data.");
                }

                if (data.Length != PAYLOAD_SIZE)
                {
                    throw new MsgPayloadSizeException("MonoConfig: invalid payload data length.");
                }
                // A byte above 2 becomes an undefined Config value.
                Value = (Config)data[index];
            }
            #endregion
        };

        /// <summary>
        /// Class to represent Audio settings params on RfTunePers.
        /// </summary>
        public class AudioSettings : DeviceData
        {
            /// <summary>
            /// Audio channels.
            /// </summary>
            public enum Ch
            {
                /// <summary>
                /// Left.
                /// </summary>
                Left = 0,

                /// <summary>
                /// Right.
                /// </summary>
                Right = 1,

                /// <summary>
                /// Base. Number.
                /// </summary>
                NUM = 2
            }

            /// <summary>
            /// Modulation gain.
            /// </summary>
            public Gain ModulationGain { get; internal set; }

            /// <summary>
            /// Analog gain.
            /// </summary>
            public Gain[] Analog { get; internal set; }

            /// <summary>
            /// Digital gain.
            /// </summary>
            public Gain[] Digital { get; internal set; }

            /// <summary>
            /// Left/Right channels linked.
            /// </summary>
            public bool Linked { get; internal set; }

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="endianness">Current processor little/big endian.</param>
            public AudioSettings(WDevice.Endianness endianness) : base(endianness)
            {
                ModulationGain = new Gain(endianness);

                Analog = new Gain[(int)Ch.NUM];
                Digital = new Gain[(int)Ch.NUM];

                for (int i = 0; i < (int)Ch.NUM; i++)
                {
                    Analog[i] = new Gain(endianness);
                    Digital[i] = new Gain(endianness);
                }

                // All gains start at 0 and unlinked until the device reports real values.
                Reset();
            }

            /// <summary>
            /// Reset values.
            /// </summary>
            internal void Reset()
            {
                ModulationGain.SetGain(0);

                foreach (var gain in Analog)
                {
                    gain.SetGain(0);
                }

                foreach (var gain in Digital)
                {
                    gain.SetGain(0);
                }

                Linked = false;
            }
        }

        #region EQ

        /// <summary>
        /// Class to represent equalizer parameters on RfTunePers.
        /// </summary>
        public class Equalizer : ISetFromPayload
        {
            /// <summary>
            /// Msg payload size for equalizer band param.
            /// </summary>
            private const int PAYLOAD_SIZE_BAND = 4;

            /// <summary>
            /// Msg payload size for equalizer bypass param.
            /// </summary>
            private const int PAYLOAD_SIZE_BY_PASS = 2;


            #region EqCell classes

            /// <summary>
            /// Shelving EQ cell class.
            /// </summary>
            public class EqShelvingCell
            {
                /// <summary>
                /// Min allowed gain [dB].
                /// </summary>
                public const int MIN_GAIN = -12;

                /// <summary>
                /// Max allowed gain [dB].
                /// </summary>
                public const int MAX_GAIN = 12;

                /// <summary>
                /// Frequencies tab [Hz].
                /// </summary>
                public Int32[] Frequencies;
           
                /// <summary>
                /// Gain value.
                /// </summary>
                public int Gain { get; private set; }

                /// <summary>
                /// Frequency value [Hz]
                /// </summary>
                public Int32 Freq { get; private set; }

                /// <summary>
                /// Frequency tab index value.
                /// </summary>
                public int FreqIndex { get; private set; }
                
                /// <summary>
                /// Constructor.
                /// </summary>
                /// <param name="freq">Frequencies tab [Hz]</param>
                /// <param name="defaultIndex">Default index.</param>
                internal EqShelvingCell(int[] freq,int defaultIndex)
                {
                    Frequencies = freq;
                    // The gain always resets to 0 dB, which lies inside the allowed range of
                    // -12..12.
                    Reset(0, defaultIndex);
                }

                /// <summary>
                /// Reset settings.
                /// </summary>
                /// <param name="gain">Gain value.</param>
                /// <param name="freqIndex">Frequency index.</param>
                internal void Reset(int gain,int freqIndex)
                {
                    SetGain(gain);
                    SetFreq(freqIndex);
                }

                /// <summary>
                /// Set new gain value.
                /// </summary>
                /// <param name="value">Gain value.</param>
                internal void SetGain(int value)
                {
                    // Values outside -12..12 dB throw and leave the previous gain unchanged.
                    if ((value >= MIN_GAIN) && (value <= MAX_GAIN))
                    {
                        Gain = value;
                    }
                    else
                    {
                        throw new InvalidParamException("Invalid gain value.");
                    }
                }

                /// <summary>
                /// Set new frequency value.
                /// </summary>
                /// <param name="index">Frequency index.</param>
                internal void SetFreq(int index)
                {
                    // Only the upper bound is checked. A negative index would make the array
                    // access throw IndexOutOfRangeException instead of InvalidParamException.
                    if (index < Frequencies.Length)
                    {
                        FreqIndex = index;
                        Freq = Frequencies[index];
                    }
                    else
                    {
                        throw new InvalidParamException("Invalid frequency tab index.");
                    }
                }
            }

            /// <summary>
            /// Band pass EQ cell class.
            /// </summary>
            public class EqBandPassCell: EqShelvingCell
            {
                /// <summary>
                /// Tab Q values.
                /// </summary>
                public double[] Qs;

                /// <summary>
                /// Q value.
                /// </summary>
                public double Q { get; private set; }

                /// <summary>
                /// Q tab index.
                /// </summary>
                public int QIndex { get; private set; }

                /// <summary>
                /// Constructor.
                /// </summary>
                /// <param name="freq">Frequency tab [Hz].</param>
                /// <param name="qs">Q tab [dec].</param>
                /// <param name="defaultFreqIndex">Default freq index.</param>
                /// <param name="defaultQIndex">Default Q index.</param>
                internal EqBandPassCell(int[] freq, double[] qs, int defaultFreqIndex, int defaultQIndex) : base(freq, defaultFreqIndex)
                {
                    // The base constructor has already stored freq and reset gain and frequency.
                    // Setting Frequencies again here changes nothing.
                    Frequencies = freq;
                    Qs = qs;

                    // The Reset overload that takes three arguments also sets Q, so the Q table
                    // must be assigned first.
                    Reset(0, defaultFreqIndex, defaultQIndex);
                }

                /// <summary>
                /// Reset EQ band pass values. 
                /// </summary>
                /// <param name="gain">Gain value [dB].</param>
                /// <param name="freqIndex">Frequency index.</param>
                /// <param name="qIndex">Q index.</param>
                internal void Reset(int gain, int freqIndex, int qIndex)
                {
                    // This calls the two-argument base Reset, which leaves Q as it is.
                    Reset(gain, freqIndex);
                    
                    SetQ(qIndex);
                }

                /// <summary>
                /// Set new Q value.
                /// </summary>
                /// <param name="index">Q index.</param>
                internal void SetQ(int index)
                {
                    if (index < Qs.Length)
                    {
                        QIndex = index;
                        Q = Qs[index];
                    }
                    else
                    {
                        throw new InvalidParamException("Invalid Q tab index.");
                    }
                }
            }

            #endregion

            #region Enum types

            /// <summary>
            /// Enum type fo eq bands.
            /// </summary>
            public enum Band
            {
                /// <summary>
                /// Low band.
                /// </summary>
                Low = 0,

                /// <summary>
                /// Medium band.
                /// </summary>
                Medium = 1,

                /// <summary>
                /// High band.
                /// </summary>
                High = 2
            }
            
            /// <summary>
            /// Enum type for eq params.
            /// </summary>
            public enum Param
            {
                /// <summary>
                /// Gain param.
                /// </summary>
                Gain = 0,

                /// <summary>
                /// Frequency param.
                /// </summary>
                Freq = 1,

                /// <summary>
                /// Q factor param.
                /// </summary>
                Q = 2
            }

            #endregion

            #region Attributes and properties

            /// <summary>
            /// Equalizer by pass.
            /// </summary>
            public bool IsBypass { get; internal set; }

            /// <summary>
            /// Low pass shelving cell.
            /// </summary>
            public EqShelvingCell LowPass { get; internal set; }

            /// <summary>
            /// Medium band pass cell.
            /// </summary>
            public EqBandPassCell BandPass { get; internal set; }

            /// <summary>
            /// High pass ahelving cell.
            /// </summary>
            public EqShelvingCell HighPass { get; internal set; }

            #endregion


            /// <summary>
            /// Constructor.
            /// </summary>
            internal Equalizer()
            {
                // Defaults are 160 Hz low shelf, 1500 Hz at Q 1 band-pass, and 5000 Hz high shelf.
                LowPass = new EqShelvingCell(new int[] { 40, 80, 160 },2);
                BandPass = new EqBandPassCell(new int[] { 1500, 2200, 2800 }, new double[] { 0.7, 1, 2 },0,1);
                HighPass = new EqShelvingCell(new int[] { 5000, 7000, 10000 },0);
            }

            /// <summary>
            /// Reset settings.
            /// </summary>
            internal void Reset()
            {
                // After a reset the equalizer is bypassed.
                IsBypass=true;

                LowPass.Reset(0,2);
                // This is the two-argument Reset, so the band-pass Q keeps its current value.
                BandPass.Reset(0,0);
                HighPass.Reset(0,0);
            }

            #region ISetFromPayload Members

            /// <summary>
            /// Set EQ parameter from payload.
            /// </summary>
            /// <param name="data">Payload data.</param>
            /// <param name="index">Index for first payload data.</param>
            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                {
                    throw new MsgPayloadSizeException("Equalizer: null payload data.");
                }

                // Byte 0 selects the record: 0 is a band/param/value record of 4 bytes, 1 is a
                // bypass record of 2 bytes. Any other value is ignored without an error.
                switch (data[index])
                {
                    case 0: //EQ Band param.

                        if ((data.Length - index) < PAYLOAD_SIZE_BAND)
                        {
                            throw new MsgPayloadSizeException("Equalizer: invalid payload data length.");
                        }
                        index++;

                        // The layout after the selector byte is: band, param, value.
                        Band band = (Band)data[index];
                        Param param = (Param)data[index + 1];

                        switch (band)
                        {
                            case Band.Low:
                                switch (param)
                                {
                                    case Param.Gain:
                                        // Gain is a signed byte, so 0xF4 reads as -12 dB.
                                        LowPass.SetGain((sbyte)data[index + 2]);
                                        break;

                                    case Param.Freq:
                                        // The frequency is sent as an index into the band's table,
                                        // not in Hz.
                                        LowPass.SetFreq(data[index + 2]);
                                        // For the shelving bands, a Q record or an unknown band or
                                        // param is ignored without an error.
                                        break;
                                }
                                break;

                            case Band.Medium:
                                switch (param)
                                {
                                    case Param.Gain:
                                        BandPass.SetGain((sbyte)data[index + 2]);
                                        break;

                                    case Param.Freq:
                                        BandPass.SetFreq(data[index + 2]);
                                        break;

                                    case Param.Q:
                                        BandPass.SetQ(data[index + 2]);
                                        break;
                                }
                                break;

                            case Band.High:
                                switch (param)
                                {
                                    case Param.Gain:
                                        HighPass.SetGain((sbyte)data[index + 2]);
                                        break;

                                    case Param.Freq:
                                        HighPass.SetFreq(data[index + 2]);
                                        break;
                                }
                                break;
                        }
                        break;
                    
                    case 0x01: //EQ Bypass
                        if ((data.Length - index) < PAYLOAD_SIZE_BY_PASS)
                        {
                            throw new MsgPayloadSizeException("Equalizer: invalid payload data length.");
                        }
                        index++;
                        // Any nonzero byte means the equalizer is bypassed.
                        IsBypass = (data[index] != 0);
                        break;
                }
            }
            #endregion
        };
        #endregion
			
        /// <summary>
        /// Class to represent power on startup param on RfTunePers.
        /// </summary>
        public class PwrOnStartup : ISetFromPayload
        {
            /// <summary>
            /// Msg payload size for power on startup param.
            /// </summary>
            internal const int PAYLOAD_SIZE = 1;

            #region Enum types
            /// <summary>
            /// Power off startup mode.
            /// </summary>
            public enum Mode
            {
                /// <summary>
                /// Off.
                /// </summary>
                Off,
                /// <summary>
                /// On.
                /// </summary>
                On,
                /// <summary>
                /// On with delay.
                /// </summary>
                OnDelay
            }
            #endregion

            #region Properties and attributes
            /// <summary>
            /// Power on startup value.
            /// </summary>
            public Mode Value { get; internal set; }
            #endregion

            /// <summary>
            /// Constructor.
            /// </summary>
            public PwrOnStartup()
            {
            }

            #region ISetFromPayload Members

            /// <summary>
            /// Set power on startup parameter from payload.
            /// </summary>
            /// <param name="data">Payload data.</param>
            /// <param name="index">Index for first payload data.</param>
            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                {
                    throw new MsgPayloadSizeException("PwrOnStartup: null payload data.");
                }

                if ((data.Length - index) < PAYLOAD_SIZE)
                {
                    throw new MsgPayloadSizeException("PwrOnStartup: invalid payload data length.");
                }
                // The byte is cast without a range check. Values above 2 become undefined modes.
                Value = (Mode)data[index];
            }
            #endregion
        };     

        /// <summary>
        /// Class to represent operation mode on RfTunePers.
        /// </summary>
        public class OpMode : DeviceData, ISetFromPayload
        {
            #region Properties and attributes

            /// <summary>
            /// Mono-mode parameter.
            /// </summary>
            public ParamMono Mono { get; private set; }

            /// <summary>
            /// High-Pass filter parameter.
            /// </summary>
            public ParamHPF HPF { get; private set; }

            /// <summary>
            /// Low-Pass filter parameter.
            /// </summary>
            public ParamLPF LPF { get; private set; }

            /// <summary>
            /// Preemphasis param.
            /// </summary>
            public ParamPreemphasis Preemphasis { get; private set; }

            /// <summary>
            /// FM-Peak deviation param.
            /// </summary>
            public ParamPeakDev PeakDev { get; private set; }

            /// <summary>
            /// Tone squelch param.
            /// </summary>
            public ParamTsq Tsq { get; private set; }

            /// <summary>
            /// Tone squelch deviation param.
            /// </summary>
            public ParamTsqDev TsqDev { get; private set; }

            /// <summary>
            /// Compander parameter.
            /// </summary>
            public ParamCompander Compander { get; private set; }

            /// <summary>
            /// Operations modes modified flag.
            /// </summary>
            public Dictionary<Param.Index, Boolean> Modified;
            #endregion

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="endianness">Current processor little/big endian.</param>
            public OpMode(WDevice.Endianness endianness) : base(endianness)
            {
                Mono = new ParamMono(_endianness,false);
                HPF = new ParamHPF(_endianness, false);
                LPF = new ParamLPF(_endianness, false);
                Preemphasis = new ParamPreemphasis(_endianness, false);
                PeakDev = new ParamPeakDev(_endianness, false);
                Tsq = new ParamTsq(_endianness, false, ParamTsq.RangeSel.Off);
                TsqDev = new ParamTsqDev(_endianness, false);
                // The compander starts with no value table. SetMode fills it in from the selected
                // mode.
                Compander = new ParamCompander(_endianness, NR.D_DSP_NONE, null);

                // MONO has no entry, so it is added the first time a MONO payload arrives.
                Modified = new Dictionary<Param.Index, bool>();

                Modified.Add(Param.Index.HP_FILTER, false);
                Modified.Add(Param.Index.LP_FILTER, false);
                Modified.Add(Param.Index.PRE_EMPHASIS, false);
                Modified.Add(Param.Index.PEAK_DEV, false);
                Modified.Add(Param.Index.TSQ, false);
                Modified.Add(Param.Index.TSQ_DEV, false);
                Modified.Add(Param.Index.COMPANDER, false);
            }

            /// <summary>
            /// Set operation modes.
            /// </summary>
            /// <param name="code">Mode code id.</param>
            /// <param name="modes">Modes object reference.</param>
            internal void SetMode(Mode.Mode.CodeId code, Modes modes)
            {
                // This throws KeyNotFoundException if modes does not define code, and it needs
                // Modes to be assigned before the first mode-select message.
                Mode.Mode mode = modes.Data[code];

                Mono.IsEditable = mode.Params[Param.Index.MONO].IsEditable;

                HPF.IsEditable = mode.Params[Param.Index.HP_FILTER].IsEditable;
                // Only LPF and the compander take a value table, and only PEAK_DEV, TSQ and
                // TSQ_DEV take ranges. The other parameters only change whether they can be
                // edited.
                LPF.ValuesTable = mode.Params[Param.Index.LP_FILTER].ValuesTable;
                LPF.IsEditable = mode.Params[Param.Index.LP_FILTER].IsEditable;
                Preemphasis.IsEditable = mode.Params[Param.Index.PRE_EMPHASIS].IsEditable;
                PeakDev.Ranges = mode.Params[Param.Index.PEAK_DEV].Ranges;
                PeakDev.IsEditable = mode.Params[Param.Index.PEAK_DEV].IsEditable;
                Tsq.Ranges = mode.Params[Param.Index.TSQ].Ranges;
                Tsq.IsEditable = mode.Params[Param.Index.TSQ].IsEditable;
                TsqDev.Ranges = mode.Params[Param.Index.TSQ_DEV].Ranges;
                TsqDev.IsEditable = mode.Params[Param.Index.TSQ_DEV].IsEditable;
                Compander.IsEditable = mode.Params[Param.Index.COMPANDER].IsEditable;
                Compander.ValuesTable = mode.Params[Param.Index.COMPANDER].ValuesTable;
                Compander.Default = mode.Params[Param.Index.COMPANDER].Default;
            }

            #region ISetFromPayload Members

            /// <summary>
            /// Set mode parameter from payload.
            /// </summary>
            /// <param name="data">Payload data.</param>
            /// <param name="index">Index for first payload data.</param>
            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                {
                    throw new MsgPayloadSizeException("OpMode: null payload data.");
                }
                if ((data.Length - index) < 2)
                {
                    throw new MsgPayloadSizeException("OpMode: invalid payload size.");
                }
                // The payload layout is: param index, editable flag (1 means true), then the value
                // that the sub-parameter parses from the current index.
                Param.Index param = (Param.Index)data[index++];
                bool editable = data[index++] == 1;

                switch (param)
                {
                    case Param.Index.MONO:
                        Mono.SetFromPayload(data, index);
                        break;
                    case Param.Index.HP_FILTER:
                        HPF.SetFromPayload(data, index);
                        break;
                    case Param.Index.LP_FILTER:
                        LPF.SetFromPayload(data, index);
                        break;
                    case Param.Index.PRE_EMPHASIS:
                        Preemphasis.SetFromPayload(data, index);
                        break;
                    case Param.Index.PEAK_DEV:
                        PeakDev.SetFromPayload(data, index);
                        break;
                    case Param.Index.TSQ:
                        Tsq.SetFromPayload(data, index);
                        break;
                    case Param.Index.TSQ_DEV:
                        TsqDev.SetFromPayload(data, index);
                        break;
                    case Param.Index.COMPANDER:
                        Compander.SetFromPayload(data, index);
                        break;
                    default:
                        throw new MsgPayloadDataException("Invalid OpMode param.");
                }

                // Despite its name, Modified stores the editable flag from byte 1 of the payload.
                Modified[param] = editable;
            }
            #endregion
        };
        #endregion

        #region Constant, attributes and properties

        /// <summary>
        /// Max number of chars for emitter name param.
        /// </summary>
        public const int TX_NAME_LEN = 12;

        /// <summary>
        /// Blink handler for this tx.
        /// </summary>
        internal Blinker Blinker;

        /// <summary>
        /// Rx sync parameters.
        /// </summary>
        public RxSync.RxSyncParameters RxSyncParameters;

        /// <summary>
        /// Rf Tx index.
        /// </summary>
        public Int32 Index { get; private set; }

        /// <summary>
        /// MTK952 device this channels belongs to.
        /// </summary>
        public MTK952 ParentDevice { get; private set; }

        /// <summary>
        /// Name parameter.
        /// </summary>
        public Name Name { get; protected set; }

        /// <summary>
        /// Status parameter.
        /// </summary>
        public TxStatus Status { get; private set; }

        /// <summary>
        /// RF measures data
        /// </summary>
        public RfMeas RfMeasData { get; private set; }

        /// <summary>
        /// ComGDM channel param selection
        /// </summary>
        public TunedChannel TunedChannel { get; private set; }

        /// <summary>
        /// Frequency param.
        /// </summary>
        public TunedFreq TunedFreq { get; private set; }

        /// <summary>
        /// Display timeout and contrast.
        /// </summary>
        public Display Display { get; private set; }

        /// <summary>
        /// RF power param.
        /// </summary>
        public RfPower RfTxPwr { get; private set; } //Using RfTx... to avoid conflict with Channel.DataController.RfPower

        /// <summary>
        /// Audio source param.
        /// </summary>
        public AudioSource AudioSrc { get; private set; }

        /// <summary>
        /// Mono configuration param.
        /// </summary>
        public MonoConfig Mono { get; private set; }

        /// <summary>
        /// This stays true until the device reports master/slave mode, so edits are allowed before
        /// that reply arrives.
        /// </summary>
        private bool _isMasterMode = true;              //Default at Msg CommMgr level is always master.
        /// <summary>
        /// True if selected transmitter is master. False if slave.
        /// </summary>
        public bool IsMasterMode
        {
            get { return _isMasterMode; }
            private set { _isMasterMode = value; }
        }

        /// <summary>
        /// True if external attenuation measure is enabled.
        /// </summary>
        public bool IsExtAntMeasEnabled { get; private set; }

        /// <summary>
        /// Audio settings param.
        /// </summary>
        public AudioSettings Audio { get; private set; }

        /// <summary>
        ///Errors param.
        /// </summary>
        public Errors Errors { get; private set; }

        /// <summary>
        ///Generated events param.
        /// </summary>
        public Events Events { get; private set; }

        /// <summary>
        ///EQ param.
        /// </summary>
        public Equalizer Eq { get; private set; }

        /// <summary>
        /// Selected mode code.
        /// </summary>
        public Mode.Mode.CodeId SelectedMode { get; private set; }

        /// <summary>
        /// Power on startup param.
        /// </summary>
        public PwrOnStartup PwrOn { get; private set; }

        /// <summary>
        /// Loaded preset.
        /// </summary>
        public LoadedPreset LoadedPreset { get; private set; }

        /// <summary>
        /// Oper mode params
        /// </summary>
        public OpMode OpModeData { get; private set; }

        /// <summary>
        /// Product modes reference.
        /// </summary>
        internal Modes Modes { private get; set; }

        /// <summary>
        /// Reference for selected mode receiver code.
        /// </summary>
        public ReceiverCode SelectedReceiverCode { get; private set; }
        #endregion

        /// <summary>
        /// RF Tx constructor.
        /// </summary>
        /// <param name="index">Rf Tx index value.</param>
        /// <param name="device">Parent device.</param>
        /// <param name="ad">Address for rf tune.</param>
        public RfTx(int index, MTK952 device, byte ad) : base(ad, WDevice.Endianness.Big)
        {
            Index = index;
            ParentDevice = device;

            Status = new TxStatus(_endianness);
            RfMeasData = new RfMeas(_endianness);
            AudioSrc = new AudioSource();
            Mono = new MonoConfig();
            Audio = new AudioSettings(_endianness);
            Errors = new Errors();
            Events = new Events();
            Eq = new Equalizer();
            PwrOn = new PwrOnStartup();

            Name = new Name(TX_NAME_LEN);
            TunedChannel = new TunedChannel(_endianness);
            TunedFreq = new TunedFreq(_endianness);
            Display = new Display(_endianness);
            RfTxPwr = new RfPower(_endianness);
            LoadedPreset = new LoadedPreset();
            OpModeData = new OpMode(_endianness);
            RxSyncParameters = new RxSync.RxSyncParameters();

            // A one-second timer re-reads the tuning after a tuning write, so the reported group,
            // channel and frequency are refreshed once the device has applied the change.
            _tmrReloadTune = new Timer { Interval = 1000 };
            _tmrReloadTune.Elapsed += OnTmrReloadTune_Elapsed;

            // The parent device also acts as the Ember+ endpoint for the values published here.
            this._emberPlusDevice = device;
        }

        #region Channel class overrides

        /// <summary>
        /// Handle rx msg.
        /// </summary>
        /// <param name="msg">Rx msg.</param>
        /// <returns>True if param has been handled.</returns>
        public override Boolean HandleRxMsg(Msg msg)
        {
            Boolean handled = false;

            // If msg is not a NetMsg, this reads through null and throws NullReferenceException.
            NetMsg netMsg = msg as NetMsg;

            // Only messages from this channel's address are processed. Other messages return
            // false, so another channel can take them.
            if (netMsg.Source == Address)
            {
                if (netMsg.ResponseCode == NetMsg.RespCode.OK)
                {
                    NETv2Msg appMsg = netMsg as NETv2Msg;

                    if (appMsg != null)
                    {
                        // NETv2 is tried first, then NETv2.1. If neither handler recognises the
                        // message, the base Channel class gets it.
                        handled = HandleRxMsg(appMsg);
                    }

                    else
                    {
                        NETv21Msg newFw = netMsg as NETv21Msg;

                        if (newFw != null)
                        {
                            handled = HandleRxMsg(newFw);
                        }
                    }

                    if (!handled)
                    {
                        handled = base.HandleRxMsg(netMsg);
                    }
                }
                else
                {
                    // Responses that are not OK are reported as errors and counted as not handled.
                    OnErrorResponse(netMsg, NetMsg.ParseError.NONE, null);
                }
            }
            return handled;
        }

        /// <summary>
        /// Handle rx NETv2 msgs.
        /// </summary>
        /// <param name="appMsg">Rx NETv2 msg.</param>
        /// <returns>True if param has been handled.</returns>
        public Boolean HandleRxMsg(NETv2Msg appMsg)
        {
            bool handled = true;

            NETv2Msg.Cmd command = appMsg.Command;

            switch (command)
            {
                case NETv2Msg.Cmd.STATUS:                                    //0x0D
                    // Passing false here means no status event is raised inside SetStatus. The
                    // OnDataChanged at the end of this method reports the message once.
                    SetStatus(appMsg.Payload, 0, false);
                    break;
                  
                case NETv2Msg.Cmd.NAME:                                     //0x20
                    Name.SetFromPayload(appMsg.Payload, 0);
                    OnTunedChannelParameterChanged();
                    // The Ember+ "name" parameter is pushed after every name reply, for this
                    // channel's Index.
                    _emberPlusDevice.UpdateParameter(Index, "name", Name.Value);
                    break;

                case NETv2Msg.Cmd.TUNECHANNEL:                                //0x22
                    TunedChannel.SetFromPayload(appMsg.Payload, 0);
                    OnTunedChannelParameterChanged();
                    ((FSProc)this.ParentDevice.MainProcessor).UpdateGroupChannelLocked(TunedChannel.Group, TunedChannel.Channel);
                    break;

                case NETv2Msg.Cmd.TUNEFREQUENCY:                              //0x23
                    TunedFreq.SetFromPayload(appMsg.Payload, 0);
                    OnTunedChannelParameterChanged();
                    _emberPlusDevice.UpdateParameter(Index, "freq_hz", (long)TunedFreq.FreqHz);
                    break;

                case NETv2Msg.Cmd.DISPLAY:                                  //0x27
                    Display.SetFromPayload(appMsg.Payload, 0);
                    break;

                case NETv2Msg.Cmd.READ_PWR:         //0x3F
                    RfMeasData.SetFromPayload(appMsg.Payload, 0);
                    break;

                case NETv2Msg.Cmd.RF_PWR:                                  //0x3E
                    RfTxPwr.SetFromPayload(appMsg.Payload, 0);
                    // Ember+ shows 0 power while RF is off, whatever power level is configured.
                    _emberPlusDevice.UpdateParameter(Index, "tx_power", RfTxPwr.IsPowered.Value ? (long)RfTxPwr.Value : 0);
                    break;

                case NETv2Msg.Cmd.AUDIO_SRC:                                 //0x42
                    AudioSrc.SetFromPayload(appMsg.Payload, 0);
                    break;

                case NETv2Msg.Cmd.MONO_CONFIG:                                //0x4E
                    Mono.SetFromPayload(appMsg.Payload, 0);
                    break;

                case NETv2Msg.Cmd.MASTER_SLAVE:                              //0x52
                    // The payload must be exactly one byte; nonzero means master.
                    if (appMsg.PayloadSize != 1)
                    {
                        throw new MsgPayloadSizeException("MasterSlave: invalid payload data length.");
                    }
                    IsMasterMode = (appMsg.Payload[0] != 0);
                    break;

                case NETv2Msg.Cmd.EXT_ATT_MEAS:                          //0x53
                    // The length is not checked, so an empty payload throws
                    // IndexOutOfRangeException.
                    IsExtAntMeasEnabled = (appMsg.Payload[0] != 0);
                    break;

                case NETv2Msg.Cmd.INPUT_LEVEL:
                    switch (appMsg.SubCommand)
                    {
                        case NETv2Msg.SubCmd.INPUT_LEVEL_MOD_GAIN:                      //Subcmd = 0x00
                            // Byte 0 of the payload is the sub-command, so gain data starts at 1.
                            Audio.ModulationGain.SetFromPayload(appMsg.Payload, 1);
                            break;

                        case NETv2Msg.SubCmd.INPUT_LEVEL_DSP_ANALOG:                        //Subcmd = 0x01
                            {
                                // Byte 1 is the audio channel, where 0 is left and 1 is right.
                                // Values of 2 and above throw.
                                int channel = appMsg.Payload[1];
                                if (channel < (int)AudioSettings.Ch.NUM)
                                {
                                    Audio.Analog[channel].SetFromPayload(appMsg.Payload, 2);
                                }
                                else
                                {
                                    throw new MsgPayloadDataException("Gain: invalid channel index.");
                                }
                            }
                            break;

                        case NETv2Msg.SubCmd.INPUT_LEVEL_DSP_DIGITAL:                       //Subcmd = 0x02
                            {
                                int channel = appMsg.Payload[1];
                                if (channel < (int)AudioSettings.Ch.NUM)
                                {
                                    Audio.Digital[channel].SetFromPayload(appMsg.Payload, 2); //6 frac
                                }
                                else
                                {
                                    throw new MsgPayloadDataException("Gain: invalid channel index.");
                                }
                            }
                            break;

                        case NETv2Msg.SubCmd.INPUT_LEVEL_LINKED:                            //Subcmd = 0x03
                            if (appMsg.PayloadSize != 2)
                            {
                                throw new MsgPayloadSizeException("Input Linked: invalid payload data length.");
                            }
                            Audio.Linked = (appMsg.Payload[1] != 0);
                            break;

                        default:
                            handled = false;
                            break;
                    }
                    break;

                case NETv2Msg.Cmd.EQ:
                    switch (appMsg.SubCommand)
                    {
                        case NETv2Msg.SubCmd.EQ_BAND:
                        case NETv2Msg.SubCmd.EQ_BYPASS:
                            // The equalizer parser reads its own selector from byte 0, which is
                            // the same value as the sub-command.
                            Eq.SetFromPayload(appMsg.Payload, 0);
                            break;

                        default:
                            handled = false;
                            break;
                    }
                    break;

                case NETv2Msg.Cmd.MODE:
                    switch (appMsg.SubCommand)
                    {
                        case NETv2Msg.SubCmd.MODE_SELECT: //subcmd = 0x00  
                            if (appMsg.PayloadSize != 2)
                            {
                                throw new MsgPayloadSizeException("Mode sub sel: invalid payload data length.");
                            }
                            SelectedMode = (Mode.Mode.CodeId)appMsg.Payload[1];
                            // The mode must be stored first, because SetMode reads the parameter
                            // limits for it from Modes.
                            OpModeData.SetMode(SelectedMode, Modes);
                            break;

                        case NETv2Msg.SubCmd.MODE_CTRL:    // subcmd 0x03;  Mode param write
                            OpModeData.SetFromPayload(appMsg.Payload, 1);
                            break;

                        case NETv2Msg.SubCmd.MODE_RX_SELECT:    // subcmd 0x05;  receiver code read
                            SelectedReceiverCode = (ReceiverCode)appMsg.Payload[1];
                            // Changing the receiver code can change the mode choices, so the
                            // selected mode is read again.
                            SendCmd_ReadModeSelect();
                            break;

                        default:
                            handled = false;
                            break;
                    }
                    break;

                case NETv2Msg.Cmd.PWR_ON_STARTUP:         //0x5E
                    PwrOn.SetFromPayload(appMsg.Payload, 0);
                    break;

                case NETv2Msg.Cmd.PRESET: //0x39
                    if (appMsg.SubCommand == NETv2Msg.SubCmd.PRESET_LOAD)
                    {
                        LoadedPreset.SetFromPayload(appMsg.Payload, 1);
                    }
                    else
                    {
                        handled = false;
                    }
                    break;

                case NETv2Msg.Cmd.BLINK:       //0x12
                    if (appMsg.SubCommand == NETv2Msg.SubCmd.BLINK_ACTIVATE)
                    {
                        // Blinker is null until SetFwVer creates it, so a blink reply received
                        // before that throws NullReferenceException.
                        Blinker.SetFromPayload(appMsg.Payload, 0);
                    }
                    else
                    {
                        handled = false;
                    }
                    break;

                case NETv2Msg.Cmd.SYNC: //0x64 -- Sync param received
                    switch (appMsg.SubCommand)
                    {
                        case NETv2Msg.SubCmd.SYNC_SAVE:
                            // Read replies only acknowledge the request. Values arrive in Write
                            // replies, where byte 1 is the parameter index.
                            break;
                        case NETv2Msg.SubCmd.SYNC_PARAM:
                            int idx = appMsg.Payload[1];
                            // Indexes out of range are ignored without an error.
                            if (idx < RxSyncParameters.Count)
                            {
                                RxSyncParameters[idx].SetFromPayload(appMsg.Payload, 2);
                            }
                            break;
                        default:
                            handled = false;
                            break;
                    }
                    break;

                case NETv2Msg.Cmd.SAVE_PARAM:         //subcmd = 0x00 ACK OK. subcmd = 0x01 ACK NO
                // These are save acknowledgements. They are counted as handled but change no
                // state.
                case NETv2Msg.Cmd.MESSAGE:         //subcmd = 0x00 ACK OK. subcmd = 0x01 ACK NO
                    break;

                default:
                    handled = false;
                    break;
            }

            if (!handled)
            {
                handled = base.HandleRxMsg(appMsg);
            }

            // The data-changed event fires only for messages that were handled, including those
            // the base class handled.
            if (handled)
            {
                OnDataChanged((Byte)appMsg.Command, (Byte)appMsg.SubCommand);
            }

            return handled;
        }

        /// <summary>
        /// Handle rx NETv2.1 msgs.
        /// </summary>
        /// <param name="msg">Rx NETv2.1 msg.</param>
        /// <returns>True if param has been handled.</returns>
        public Boolean HandleRxMsg(NETv21Msg msg)
        {
            bool handled = true;

            // A NETv2.1 message carries a group and a command in its header. The sub-command is in
            // byte 0 of the payload, not in the header.
            switch ((NETv21Msg.Group)(Byte)msg.Header.Group)
            {
                case NETv21Msg.Group.System:
                    switch (msg.Header.Command)
                    {
                        case 0x0A: //Status Vs21
                            SetStatus(msg.Payload, 0, false);
                            break;
                        default: handled = false;
                            break;
                    }
                    break;
                case NETv21Msg.Group.Control:
                    switch ((NETv21Msg.Command)(Byte)msg.Header.Command)
                    {
                        case NETv21Msg.Command.Control_Blink:
                            Blinker.SetFromPayload(msg.Payload, 0);
                            break;
                        case NETv21Msg.Command.Control_TunedCh:
                            TunedChannel.SetFromPayload(msg.Payload, 0);
                            OnTunedChannelParameterChanged();
                            ((FSProc)this.ParentDevice.MainProcessor).UpdateGroupChannelLocked(TunedChannel.Group, TunedChannel.Channel);
                            break;
                        default: handled = false;
                            break;
                    }
                    break;

                case NETv21Msg.Group.Netv2:
                    // In this group, the command codes are the same as the NETv2 commands, so the
                    // NETv2 enum is reused.
                    switch ((NETv2Msg.Cmd)msg.Header.Command)
                    {
                        case NETv2Msg.Cmd.NAME: //0x20
                            Name.SetFromPayload(msg.Payload, 0);
                            OnTunedChannelParameterChanged();
                            _emberPlusDevice.UpdateParameter(Index, "name", Name.Value);
                            break;

                        case NETv2Msg.Cmd.TUNECHANNEL: //0x22
                            TunedChannel.SetFromPayload(msg.Payload, 0);
                            OnTunedChannelParameterChanged();
                            // Unlike in the NETv2 handler, this does not update the processor's
                            // locked group and channel.
                            break;

                        case NETv2Msg.Cmd.TUNEFREQUENCY: //0x23
                            TunedFreq.SetFromPayload(msg.Payload, 0);
                            OnTunedChannelParameterChanged();
                            _emberPlusDevice.UpdateParameter(Index, "freq_hz", (long)TunedFreq.FreqHz);
                            break;

                        case NETv2Msg.Cmd.DISPLAY://0x27
                            Display.SetFromPayload(msg.Payload, 0);
                            break;

                        case NETv2Msg.Cmd.READ_PWR: //0x3F
                            RfMeasData.SetFromPayload(msg.Payload, 0);
                            break;

                        case NETv2Msg.Cmd.RF_PWR: //0x3E
                            RfTxPwr.SetFromPayload(msg.Payload, 0);
                            _emberPlusDevice.UpdateParameter(Index, "tx_power", RfTxPwr.IsPowered.Value ? (long)RfTxPwr.Value : 0);
                            break;

                        case NETv2Msg.Cmd.AUDIO_SRC://0x42:
                            AudioSrc.SetFromPayload(msg.Payload, 0);
                            break;

                        case NETv2Msg.Cmd.MONO_CONFIG: //0x4E
                            Mono.SetFromPayload(msg.Payload, 0);
                            break;

                        case NETv2Msg.Cmd.MASTER_SLAVE: //0x52
                            if (msg.PayloadSize != 1)
                            {
                                throw new MsgPayloadSizeException("MasterSlave: invalid payload data length.");
                            }
                            IsMasterMode = (msg.Payload[0] != 0);
                            break;

                        case NETv2Msg.Cmd.EXT_ATT_MEAS: //0x53
                            IsExtAntMeasEnabled = (msg.Payload[0] != 0);
                            break;

                        case NETv2Msg.Cmd.INPUT_LEVEL: //0x43
                            switch ((NETv2Msg.SubCmd)msg.Payload[0])
                            {
                                case NETv2Msg.SubCmd.INPUT_LEVEL_MOD_GAIN: //0x00 Mod gain
                                    Audio.ModulationGain.SetFromPayload(msg.Payload, 1);
                                    break;
                                case NETv2Msg.SubCmd.INPUT_LEVEL_DSP_ANALOG: //0x01 RD AN gain left / right
                                    {
                                        int channel = msg.Payload[1];
                                        if (channel < (int)AudioSettings.Ch.NUM)
                                        {
                                            Audio.Analog[channel].SetFromPayload(msg.Payload, 2);
                                        }
                                        else
                                        {
                                            throw new MsgPayloadDataException("Gain: invalid channel index.");
                                        }
                                    }
                                    break;
                                case NETv2Msg.SubCmd.INPUT_LEVEL_DSP_DIGITAL: //0x02 RD DG gain left / right
                                    {
                                        int channel = msg.Payload[1];
                                        if (channel < (int)AudioSettings.Ch.NUM)
                                        {
                                            Audio.Digital[channel].SetFromPayload(msg.Payload, 2); //6 frac
                                        }
                                        else
                                        {
                                            throw new MsgPayloadDataException("Gain: invalid channel index.");
                                        }
                                    }
                                    break;
                                case NETv2Msg.SubCmd.INPUT_LEVEL_LINKED: //0x03 RD Input Linked
                                    if (msg.PayloadSize != 2)
                                    {
                                        throw new MsgPayloadSizeException("Input Linked: invalid payload data length.");
                                    }
                                    Audio.Linked = (msg.Payload[1] != 0);
                                    break;

                                default:
                                    handled = false;
                                    break;
                            }
                            break;

                        case NETv2Msg.Cmd.EQ: //0x47
                            switch ((NETv2Msg.SubCmd)msg.Payload[0])
                            {
                                //0x00 Eq param, 0x01 EQ ByPass
                                case NETv2Msg.SubCmd.EQ_BAND:
                                case NETv2Msg.SubCmd.EQ_BYPASS:
                                    Eq.SetFromPayload(msg.Payload, 0);
                                    break;
                                default:
                                    handled = false;
                                    break;
                            }
                            break;

                        case NETv2Msg.Cmd.MODE: //0x40
                            switch ((NETv2Msg.SubCmd)msg.Payload[0])
                            {
                                //Mode selection  
                                case NETv2Msg.SubCmd.MODE_SELECT: //subcmd = 0x00
                                    if (msg.PayloadSize == 2)
                                    {
                                        SelectedMode = (Mode.Mode.CodeId)msg.Payload[1];
                                        OpModeData.SetMode(SelectedMode, Modes);
                                    }
                                    else
                                    {
                                        throw new MsgPayloadSizeException("Mode sub sel: invalid payload data length.");
                                    }
                                    break;

                                //Mode param res
                                case NETv2Msg.SubCmd.MODE_CTRL:    // subcmd 0x03;  Mode param write
                                    OpModeData.SetFromPayload(msg.Payload, 1);
                                    break;

                                case NETv2Msg.SubCmd.MODE_RX_SELECT:    // subcmd 0x05;  receiver code read
                                    SelectedReceiverCode = (ReceiverCode)msg.Payload[1];
                                    SendCmd_ReadModeSelect();
                                    break;

                                default:
                                    handled = false;
                                    break;
                            }
                            break;

                        case NETv2Msg.Cmd.PWR_ON_STARTUP: //0x5E
                            PwrOn.SetFromPayload(msg.Payload, 0);
                            break;

                        case NETv2Msg.Cmd.PRESET: //0x39: Loaded preset
                            // 0x01 corresponds to SubCmd.Read in the NETv2 handler.
                            if (msg.Payload[0] == 0x01)
                            {
                                LoadedPreset.SetFromPayload(msg.Payload, 1);
                            }
                            else
                            {
                                handled = false;
                            }
                            break;

                        case NETv2Msg.Cmd.BLINK: //0x12
                            switch ((NETv2Msg.SubCmd)msg.Payload[0])
                            {
                                case NETv2Msg.SubCmd.BLINK_ACTIVATE:
                                    Blinker.SetFromPayload(msg.Payload, 0);
                                    break;

                                default:
                                    handled = false;
                                    break;
                            }
                            break;

                        case NETv2Msg.Cmd.SYNC: //0x64 
                            switch ((NETv2Msg.SubCmd)msg.Payload[0])
                            {
                                case NETv2Msg.SubCmd.SYNC_SAVE: //0x01
                                    break;
                                case NETv2Msg.SubCmd.SYNC_PARAM: //0x00
                                    int idx = msg.Payload[1];
                                    if (idx < RxSyncParameters.Count)
                                    {
                                        RxSyncParameters[idx].SetFromPayload(msg.Payload, 2);
                                    }
                                    break;
                                default:
                                    handled = false;
                                    break;
                            }
                            break;

                        case NETv2Msg.Cmd.SAVE_PARAM://0x59 subcmd = 0x00 ACK OK. subcmd = 0x01 ACK NO
                        case NETv2Msg.Cmd.MESSAGE://0x2B subcmd = 0x00 ACK OK. subcmd = 0x01 ACK NO
                            break;

                        default: handled = false;
                            break;
                    }
                    break;
                default:
                    handled = false;
                    break;
            }

            if (!handled)
            {
                handled = base.HandleRxMsg(msg);
            }

            if (handled)
            {
                // When the payload is empty, 255 is passed as the sub-command.
                OnDataChanged((NETv21Msg.Group)(Byte)msg.Header.Group, (NETv21Msg.Command)(Byte)msg.Header.Command, msg.PayloadSize > 0 ? msg.Payload[0] : (byte)255);
            }

            return handled;

        }

        #endregion

        #region Set from payload data

        /// <summary>
        /// Set rf tx status from payload data.
        /// </summary>
        /// <param name="data">Payload data.</param>
        /// <param name="index">Index for data inside payload.</param>
        /// <param name="raiseEvt">True to raise on data changed event.</param>
        internal void SetStatus(Byte[] data, Int32 index, bool raiseEvt = true)
        {
            Status.SetFromPayload(data, index);

            if (raiseEvt)
            {
                OnDataChanged((Byte)NETv2Msg.Cmd.STATUS, (byte)NETv2Msg.SubCmd.UNDEF);
            }

            // Events are read before errors. Errors are read only when no events are pending, so
            // pending errors wait for a later status.
            if (Status.EventsPending)
            {
                SendCmd_ReadEvents();
            }
            else if (Status.ErrorsPending)
            {
                SendCmd_ReadErrors();
            }
        }

        /// <summary>
        /// Set rf tx errors from payload data.
        /// </summary>
        /// <param name="data">Payload data.</param>
        /// <param name="index">Index for data inside payload.</param>
        internal void SetErrors(Byte[] data, Int32 index)
        {
            Errors.SetFromPayload(data, index);
            OnDataChanged((Byte)NETv2Msg.Cmd.ERRORS, (byte)NETv2Msg.SubCmd.UNDEF);
        }

        /// <summary>
        /// Set rf tx events from payload data.
        /// </summary>
        /// <param name="data">Payload data.</param>
        /// <param name="index">Index for data inside payload.</param>
        internal void SetEvents(Byte[] data, Int32 index)
        {
            Events.SetFromPayload(data, index);
            OnDataChanged((Byte)NETv2Msg.Cmd.EVENTS, (byte)NETv2Msg.SubCmd.UNDEF);

            // A STARTUP event re-reads the whole channel, because its settings may have been
            // reset.
            if (Events.Codes.Contains(Events.Code.PWR_ON))
            {
                Browse();
            }

            if (Events.Codes.Contains(Events.Code.MODE_MODIFIED))
            {
                ReadAllOpModeParams();
            }

            // Both tuning events re-read channel and frequency, since each determines the other. A
            // channel change also re-reads RF power.
            if (Events.Codes.Contains(Events.Code.FREQ_MODIFIED))
            {
                SendCmd_ReadTuneFreq();
                SendCmd_ReadTuneCh();
            }

            if (Events.Codes.Contains(Events.Code.TUNED_FREQ_CHANGED))
            {
                SendCmd_ReadTuneCh();
                SendCmd_ReadTuneFreq();
                SendCmd_ReadRfPwr();
            }

            if (Events.Codes.Contains(Events.Code.SYNC_PAR_MODIFIED))
            {
                RxSyncParBrowse();
            }
        }

        /// <summary>
        /// Handle rf tx firmware version.
        /// </summary>
        /// <param name="ver">Firmware version</param>
        internal void SetFwVer(Version ver)
        {

            // Blinker is created only once, for the first firmware version that is reported. Later
            // versions do not update AppVersion.
            if (this.Blinker == null)
            {
                switch (ParentDevice.DeviceModel)
                {
                    case WDevice.Device.mtk932:
                    case WDevice.Device.mtk932_Mini:
                        // The version passed here differs per model. Other models get no Blinker,
                        // so blinking does nothing on them.
                        this.Blinker = new Blinker(ParentDevice.MainProcessor, Version.CreateFromString("3.8-rc3", false));
                        break;
                    case WDevice.Device.mtk952:
                        this.Blinker = new Blinker(ParentDevice.MainProcessor, Version.CreateFromString("0.1-rc1", false));
                        break;

                    default:
                        return;
                }

                // Sender may be null here if it has not been assigned yet. The Sender setter
                // passes later assignments on to the Blinker.
                this.Blinker.Sender = _sender;                  //Assuring that NetSender is handled.
                this.Blinker.PropertyChanged += ((FSProc)ParentDevice.MainProcessor).OnTx_PropertyChanged;
                this.Blinker.AppVersion = ver;
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// Send cmd to read tx errors.
        /// </summary>
        public void SendCmd_ReadErrors()
        {
            ((NetV2CmdSender)this._sender).SendCmd_ReadErrors(Address);
        }

        /// <summary>
        /// Send cmd to read tx events.
        /// </summary>
        public void SendCmd_ReadEvents()
        {
            ((NetV2CmdSender)this._sender).SendCmd_ReadEvents(Address);
        }

        /// <summary>
        /// Check tx param edit allowed.
        /// </summary>
        private void CheckParamEditAllowed()
        {
            // Edits are blocked only on slave transmitters, and only on hardware that supports
            // slave mode.
            if (((FSProc)ParentDevice.MainProcessor).IsSlaveModeSupported)
            {
                if (!IsMasterMode)
                {
                    throw new InvalidParamException("Parameter edit not allowed in slave TX mode.");
                }
            }
        }

        /// <summary>
        /// Send cmd to read tx status.
        /// </summary>
        public void SendCmd_ReadStatus()
        {
            ((NetV2CmdSender)this._sender).SendCmd_ReadStatus(CommMgr.TxPriorityLevel.Low);
        }

        /// <summary>
        /// Send cmd to read tx name.
        /// </summary>
        public void SendCmd_ReadName()
        {
            ((NetV2CmdSender)this._sender).SendCmd_ReadName();
        }

        /// <summary>
        /// Send cmd to write tx name.
        /// </summary>
        /// <param name="name">Name to set.</param>
        public void SendCmd_WriteName(String name)
        {
            ((NetV2CmdSender)this._sender).SendCmd_WriteName(name, Name.Size);
        }

        /// <summary>
        /// Send cmd to read tuned channel.
        /// </summary>
        public void SendCmd_ReadTuneCh()
        {
            ((NetV2CmdSender)this._sender).SendCmd_ReadTuneCh();
        }
        
        /// <summary>
        /// Send cmd to set tuned channel.
        /// </summary>
        /// <param name="gr">Group value.</param>
        /// <param name="ch">Channel value.</param>
        public void SendCmd_WriteTuneCh(Int32 gr, Int32 ch)
        {
            CheckParamEditAllowed();
            ((NetV2CmdSender)this._sender).SendCmd_WriteTuneCh(gr, ch);
            // Calling Stop then Start restarts the countdown, so several quick writes lead to one
            // re-read one second after the last write.
            _tmrReloadTune.Stop();
            _tmrReloadTune.Start();
        }

        /// <summary>
        /// Send cmd to read tuned frequency.
        /// </summary>
        public void SendCmd_ReadTuneFreq()
        {
            ((NetV2CmdSender)this._sender).SendCmd_ReadTuneFreq();
        }
        
        /// <summary>
        /// Send cmd to set tuned frequency.
        /// </summary>
        /// <param name="freq"></param>
        public void SendCmd_WriteTuneFreq(Double freq)
        {
            CheckParamEditAllowed();
            ((NetV2CmdSender)this._sender).SendCmd_WriteTuneFreq(freq);
            _tmrReloadTune.Stop();
            _tmrReloadTune.Start();
        }

        /// <summary>
        /// Send cmd to read tx display.
        /// </summary>
        public void SendCmd_ReadDisplay()
        {
            ((NetV2CmdSender)this._sender).SendCmd_ReadDisplay();
        }

        /// <summary>
        /// Send cmd to write tx display.
        /// </summary>
        /// <param name="timeout">Timeout value.</param>
        /// <param name="contrast">Contrast value.</param>
        public void SendCmd_WriteDisplay(Byte timeout, Byte contrast)
        {
            ((NetV2CmdSender)this._sender).SendCmd_WriteDisplay(timeout, contrast);
        }

        /// <summary>
        /// Send cmd to write tx display message.
        /// </summary>
        /// <param name="text">Text to display</param>
        public void SendCmd_WriteMessage(string text)
        {
            ((NetV2CmdSender)this._sender).SendCmd_WriteMessage(text);
        }

        /// <summary>
        /// Send cmd to read rf power.
        /// </summary>
        public void SendCmd_ReadRfPwr()
        {
            ((NetV2CmdSender)this._sender).SendCmd_ReadRfPwr();
        }

        /// <summary>
        /// Send cmd to write rf power.
        /// </summary>
        /// <param name="pwr">Power value.</param>
        /// <param name="on">True if on.</param>
        public void SendCmd_WriteRfPwr(Int32 pwr, Boolean on)
        {
            ((NetV2CmdSender)this._sender).SendCmd_WriteRfPwr(pwr, on);
        }

        /// <summary>
        /// Send cmd to read rf power.
        /// </summary>
        public void SendCmd_ReadRfPwrMeasured()
        {
            ((NetV2CmdSender)this._sender).SendCmd_ReadRfPwrMeasured();
        }

        /// <summary>
        /// Send cmd to read audio source.
        /// </summary>
        public void SendCmd_ReadAudioSource()
        {
            ((NetV2CmdSender)this._sender).SendCmd_ReadAudioSource();
        }

        /// <summary>
        /// Send cmd to write audio source.
        /// </summary>
        public void SendCmd_WriteAudioSource(AudioSource.Source value)
        {
            CheckParamEditAllowed();
            ((NetV2CmdSender)this._sender).SendCmd_WriteAudioSource((Byte)value);
        }

        /// <summary>
        /// Send cmd to read mono configuration.
        /// </summary>
        public void SendCmd_ReadMonoConfig()
        {
            ((NetV2CmdSender)this._sender).SendCmd_ReadMonoConfig();
        }

        /// <summary>
        /// Send cmd to write mono configuration.
        /// </summary>
        public void SendCmd_WriteMonoConfig(MonoConfig.Config value)
        {
            CheckParamEditAllowed();
            // If the selected mode is not mono, the write is dropped without an error.
            if (IsSelectedModeMono)
            {
                ((NetV2CmdSender)this._sender).SendCmd_WriteMonoConfig((Byte)value);
            }
        }

        /// <summary>
        /// Send cmd to read master slave configuration.
        /// </summary>
        public void SendCmd_ReadMasterSlave()
        {
            if (((FSProc)ParentDevice.MainProcessor).IsSlaveModeSupported)
            {
                ((NetV2CmdSender)this._sender).SendCmd_ReadMasterSlave();
            }
        }

        /// <summary>
        /// Send cmd to write master slave configuration.
        /// </summary>
        public void SendCmd_WriteMasterSlave(Boolean master)
        {
            // Master/slave can only be changed while both TX and RF are off.
            if (Status.TxOn || Status.RfOn)
            {
                throw new InvalidParamException("Master/Slave selection not allowed if TX is on.");
            }

            if (((FSProc)ParentDevice.MainProcessor).IsSlaveModeSupported)
            {
                ((NetV2CmdSender)this._sender).SendCmd_WriteMasterSlave(master);
            }
            else
            {
                throw new InvalidParamException("Master/Slave board not present on device.");
            }
        }

        /// <summary>
        /// Send cmd to read external antenna attenuation measurement enable state.
        /// </summary>
        public void SendCmd_ReadExtAntAttMeasEnable()
        {
            ((NetV2CmdSender)this._sender).SendCmd_ReadExtAntAttMeasEnable();
        }

        /// <summary>
        /// Send cmd to write external antenna attenuation measurement enable state.
        /// </summary>
        public void SendCmd_WriteExtAntAttMeasEnable(Boolean enable)
        {
            if (((FSProc)ParentDevice.MainProcessor).IsExternalAttenutationSupported)
            {
                ((NetV2CmdSender)this._sender).SendCmd_WriteExtAntAttMeasEnable(enable);
            }
            else
            {
                throw new InvalidParamException("Extern antenna attenuation measure not supported.");
            }
        }

        /// <summary>
        /// Send cmd to read audio input modulation gain.
        /// </summary>
        public void SendCmd_ReadInputLevelModGain()
        {
            ((NetV2CmdSender)this._sender).SendCmd_ReadInputLevelModGain();
        }
        
        /// <summary>
        /// Send cmd to write audio input modulation gain.
        /// </summary>
        /// <param name="value">Gain value [dB].</param>
        public void SendCmd_WriteInputLevelModGain(Double value)
        {
            CheckParamEditAllowed();

            // Range limits come from the gain object that was last reported, which holds defaults
            // until the device replies.
            if ((value < this.Audio.ModulationGain.Min) || (value > this.Audio.ModulationGain.Max))
            {
                throw new InvalidParamException(String.Format("Value out of ammitted range [{0} : {1}] dB", this.Audio.ModulationGain.Min, this.Audio.ModulationGain.Max));
            }
            ((NetV2CmdSender)this._sender).SendCmd_WriteInputLevelModGain(Gain.ConvertToCommunication(value));
        }

        /// <summary>
        /// Send cmd to read audio input analog gain.
        /// </summary>
        /// <param name="ch">Audio channel.</param>
        public void SendCmd_ReadInputGainAnalog(AudioSettings.Ch ch)
        {
            ((NetV2CmdSender)this._sender).SendCmd_ReadInputGainAnalog((Byte)ch);
        }
        
        /// <summary>
        /// Send cmd to write audio input analog gain.
        /// </summary>
        /// <param name="ch">Audio channel.</param>
        /// <param name="value">Gain value [dB].</param>
        public void SendCmd_WriteInputGainAnalog(AudioSettings.Ch ch, double value)
        {
            // CheckParamEditAllowed runs only for a valid channel. An invalid channel throws
            // "Invalid channel." even on a slave transmitter.
            if (ch < AudioSettings.Ch.NUM)
            {
                CheckParamEditAllowed();
                if ((value < this.Audio.Analog[(int)ch].Min) || (value > this.Audio.Analog[(int)ch].Max))
                {
                    throw new InvalidParamException(String.Format("Left value out of ammitted range [{0} : {1}] {2}", this.Audio.Analog[(int)ch].Min, this.Audio.Analog[(int)ch].Max, this.Audio.Analog[(int)ch].Unit));
                }

                ((NetV2CmdSender)this._sender).SendCmd_WriteInputGainAnalog((Byte)ch, Gain.ConvertToCommunication(value));
            }
            else
            {
                throw new InvalidParamException("Invalid channel.");
            }
        }

        /// <summary>
        /// Send cmd to read audio input digital gain.
        /// </summary>
        /// <param name="ch">Audio channel.</param>
        public void SendCmd_ReadInputGainDigital(AudioSettings.Ch ch)
        {
            ((NetV2CmdSender)this._sender).SendCmd_ReadInputGainDigital((Byte)ch);//=0) Left=1 Right
        }

        /// <summary>
        /// Send cmd to write audio input digital gain.
        /// </summary>
        /// <param name="ch">Audio channel.</param>
        /// <param name="value">Gain value [dB].</param>
        public void SendCmd_WriteInputGainDigital(AudioSettings.Ch ch, double value)
        {
            if (ch < AudioSettings.Ch.NUM)
            {
                CheckParamEditAllowed();
                if ((value < this.Audio.Digital[(int)ch].Min) || (value > this.Audio.Digital[(int)ch].Max))
                {
                    throw new InvalidParamException(String.Format("Left value out of ammitted range [{0} : {1}] {2}", this.Audio.Digital[(int)ch].Min, this.Audio.Digital[(int)ch].Max, this.Audio.Digital[(int)ch].Unit));
                }

                ((NetV2CmdSender)this._sender).SendCmd_WriteInputGainDigital((Byte)ch, Gain.ConvertToCommunication(value));
            }
            else
            {
                throw new InvalidParamException("Invalid channel.");
            }
        }

        /// <summary>
        /// Send cmd to read audio input Left/Right linked.
        /// </summary>
        public void SendCmd_ReadInputLinked()
        {
            ((NetV2CmdSender)this._sender).SendCmd_ReadInputLinked();
        }
        
        /// <summary>
        /// Send cmd to write audio input Left/Right linked.
        /// </summary>
        public void SendCmd_WriteInputLinked(Boolean linked)
        {
            ((NetV2CmdSender)this._sender).SendCmd_WriteInputLinked(linked);
        }

        /// <summary>
        /// Send cmd to read EQ values.
        /// </summary>
        /// <param name="band">EQ band.</param>
        /// <param name="param">EQ param.</param>
        public void SendCmd_ReadEq(Equalizer.Band band, Equalizer.Param param)
        {
            ((NetV2CmdSender)this._sender).SendCmd_ReadEq((Byte)band, (Byte)param);
        }

        /// <summary>
        /// Send cmd to write EQ values.
        /// </summary>
        /// <param name="band">EQ band.</param>
        /// <param name="param">EQ param.</param>
        /// <param name="value">EQ value.</param>
        public void SendCmd_WriteEq(Equalizer.Band band, Equalizer.Param param, int value)
        {
            CheckParamEditAllowed();
            ((NetV2CmdSender)this._sender).SendCmd_WriteEq((Byte)band, (Byte)param, value);
        }

        /// <summary>
        /// Send cmd to read EQ bypass.
        /// </summary>
        public void SendCmd_ReadEqBypass()
        {
            ((NetV2CmdSender)this._sender).SendCmd_ReadEqBypass();
        }

        /// <summary>
        /// Send cmd to write EQ bypass.
        /// </summary>
        /// <param name="enabled">True if enable bypass.</param>
        public void SendCmd_WriteEqBypass(Boolean enabled)
        {
            CheckParamEditAllowed();
            ((NetV2CmdSender)this._sender).SendCmd_WriteEqBypass(enabled);
        }

        /// <summary>
        /// Send cmd to read mode select.
        /// </summary>
        public void SendCmd_ReadModeSelect()
        {
            ((NetV2CmdSender)this._sender).SendCmd_ReadModeSelect();
        }

        /// <summary>
        ///  Send commands to read all operation mode parameters.
        /// </summary>
        private void ReadAllOpModeParams()
        {
            SendCmd_ReadModeCtrl(Param.Index.MONO);
            SendCmd_ReadModeCtrl(Param.Index.HP_FILTER);
            SendCmd_ReadModeCtrl(Param.Index.LP_FILTER);
            SendCmd_ReadModeCtrl(Param.Index.PRE_EMPHASIS);
            SendCmd_ReadModeCtrl(Param.Index.PEAK_DEV);
            SendCmd_ReadModeCtrl(Param.Index.TSQ);
            SendCmd_ReadModeCtrl(Param.Index.TSQ_DEV);
            SendCmd_ReadModeCtrl(Param.Index.COMPANDER);
        }

        /// <summary>
        /// Send cmd to read mode ctrl.
        /// </summary>
        /// <param name="param">Mode param.</param>
        public void SendCmd_ReadModeCtrl(Param.Index param)
        {
            ((NetV2CmdSender)this._sender).SendCmd_ReadModeCtrl((byte)param);
        }

        /// <summary>
        /// Check mode write.
        /// </summary>
        /// <param name="param">Mode param.</param>
        private void CheckModeWrite(Param.Index param)
        {
            // This checks only that the selected mode is enabled; param is not used here.
            if(!Modes.IsEnabled(SelectedMode))
            {
                throw new InvalidParamException("Parameter not editable on selected mode.");
            }
        }

        /// <summary>
        /// Send cmd to write mode HP frequency.
        /// </summary>
        /// <param name="freq">Selected table freq.</param>
        public void SendCmd_ModeCtrlHpFilter(Int32 freq)
        {
            CheckModeWrite(Param.Index.HP_FILTER);
            // A negative result from CheckTabValue means freq is not in the mode's table.
            if (Modes.Data[SelectedMode].Params[Param.Index.HP_FILTER].CheckTabValue(freq) >= 0)
            {
                ((NetV2CmdSender)this._sender).SendCmd_WriteModeCtrl((byte)Param.Index.HP_FILTER, (UInt16)freq);
            }
            else
            {
                throw new Exception("Invalid high pass frequency.");
            }
        }

        /// <summary>
        /// Send cmd to write mode LP frequency.
        /// </summary>
        /// <param name="freq">Selected table freq.</param>
        public void SendCmd_ModeCtrlLpFilter(Int32 freq)
        {
            CheckModeWrite(Param.Index.LP_FILTER);
            if (Modes.Data[SelectedMode].Params[Param.Index.LP_FILTER].CheckTabValue(freq) >= 0)
            {
                ((NetV2CmdSender)this._sender).SendCmd_WriteModeCtrl((byte)Param.Index.LP_FILTER, (UInt16)freq);
            }
            else
            {
                throw new Exception("Invalid low pass frequency.");
            }
        }

        /// <summary>
        /// Send cmd to write mode preemphasis.
        /// </summary>
        /// <param name="value">Value to set.</param>
        public void SendCmd_ModeCtrlPreemphasis(Int32 value)
        {
            CheckModeWrite(Param.Index.PRE_EMPHASIS);
            if (Modes.Data[SelectedMode].Params[Param.Index.PRE_EMPHASIS].CheckRangeValue(value))
            {
                ((NetV2CmdSender)this._sender).SendCmd_WriteModeCtrl((byte)Param.Index.PRE_EMPHASIS, (UInt16)value);
            }
            else
            {
                throw new Exception("Invalid preemphasis value.");
            }
        }

        /// <summary>
        /// Send cmd to write mode peak dev.
        /// </summary>
        /// <param name="freq">Freq selecetd range value.</param>
        public void SendCmd_ModeCtrlPeakDev(Int32 freq)
        {
            CheckModeWrite(Param.Index.PEAK_DEV);
            if (Modes.Data[SelectedMode].Params[Param.Index.PEAK_DEV].CheckRangeValue(freq))
            {
                ((NetV2CmdSender)this._sender).SendCmd_WriteModeCtrl((byte)Param.Index.PEAK_DEV, (UInt32)freq);
            }
            else
            {
                throw new Exception("Invalid peak dev frequency.");
            }
        }

        /// <summary>
        /// Send cmd to set TSQ freq.
        /// </summary>
        /// <param name="freq">Frequency [Hz].</param>
        public void SendCmd_ModeCtrlTsqFreq(Double freq)
        {
            CheckModeWrite(Param.Index.TSQ);
            if (Modes.Data[SelectedMode].Params[Param.Index.TSQ].CheckRangeValue(freq))
            {
                ((NetV2CmdSender)this._sender).SendCmd_WriteModeCtrl((byte)Param.Index.TSQ, (UInt32)(freq * 10));
            }
            else
            {
                throw new Exception("Invalid tone squelch frequency.");
            }
        }

        /// <summary>
        /// Send cmd to write TSQ Dev.
        /// </summary>
        /// <param name="freq">Freq value selected from table.</param>
        public void SendCmd_ModeCtrlTsqDev(Int32 freq)
        {
            CheckModeWrite(Param.Index.TSQ_DEV);
            if (Modes.Data[SelectedMode].Params[Param.Index.TSQ_DEV].CheckRangeValue(freq))
            {
                ((NetV2CmdSender)this._sender).SendCmd_WriteModeCtrl((byte)Param.Index.TSQ_DEV, (UInt16)freq);
            }
            else
            {
                throw new Exception("Invalid tone squelch deviation frequency.");
            }
        }

        /// <summary>
        /// Send cmd to write mode compander.
        /// </summary>
        /// <param name="compander">Compander selection.</param>
        public void SendCmd_ModeCtrlCompander(NR compander)
        {
            CheckModeWrite(Param.Index.COMPANDER);
            // Only noise-reduction types that the processor reports as enabled may be written.
            if (((FSProc)ParentDevice.MainProcessor).EnabledNR.NoiseReduction.Contains(compander))
            {
                ((NetV2CmdSender)this._sender).SendCmd_WriteModeCtrl((byte)Param.Index.COMPANDER, (byte)compander);
            }
            else
            {
                throw new Exception("Selected compander not enabled on device.");
            }
        }

        /// <summary>
        /// Send cmd to read Mode receiver select.
        /// </summary>
        public void SendCmd_ReadModeReceiverSelect()
        {
            if (((FSProc)ParentDevice.MainProcessor).NewMenuSettingsSupported)
            {
                ((NetV2CmdSender)this._sender).SendCmd_ReadModeReceiverSelect();
            }
        }

        /// <summary>
        /// Send cmd to write Mode receiver select.
        /// </summary>
        public void SendCmd_WriteModeReceiverSelect( Int32 code)
        {
            if (((FSProc)ParentDevice.MainProcessor).NewMenuSettingsSupported)
            {
                ((NetV2CmdSender)this._sender).SendCmd_WriteModeReceiverSelect(code);
            }
        }

        /// <summary>
        /// Send cmd to save tx param.
        /// </summary>
        public void SendCmd_SaveParam()
        {
            ((NetV2CmdSender)this._sender).SendCmd_SaveParam();
        }

        /// <summary>
        /// Send cmd to read power on startup.
        /// </summary>
        public void SendCmd_ReadPwrOnStartup()
        {
            ((NetV2CmdSender)this._sender).SendCmd_ReadPwrOnStartup();
        }

        /// <summary>
        /// Send cmd to write power on startup.
        /// </summary>
        /// <param name="mode">Pwr on mode.</param>
        public void SendCmd_WritePwrOnStartup(PwrOnStartup.Mode mode)
        {
            ((NetV2CmdSender)this._sender).SendCmd_WritePwrOnStartup((Byte)mode);
        }

        /// <summary>
        /// Send cmd to read loaded preset.
        /// </summary>
        public void SendCmd_ReadLoadedPreset()
        {
            ((NetV2CmdSender)this._sender).SendCmd_ReadLoadedPreset();
        }

        /// <summary>
        /// Send cmd to load preset.
        /// </summary>
        /// <param name="type">Preset type.</param>
        /// <param name="index">Preset index.</param>
        public void SendCmd_LoadPreset(Preset.Type type, Int32 index)
        {
            ((NetV2CmdSender)this._sender).SendCmd_LoadPreset((Byte)type, index);
        }

        /// <summary>
        /// Send cmd to clear preset.
        /// </summary>
        public void SendCmd_ClearPreset()
        {
            ((NetV2CmdSender)this._sender).SendCmd_LoadPreset((Byte)Preset.Type.None, 0);
        }

        /// <summary>
        /// Send cmd to read sync param.
        /// </summary>
        /// <param name="param">Sync param index.</param>
        public void SendCmd_ReadSyncParam(RxSync.Index param)
        {
            if (param < RxSync.Index.COUNT)
            {
                ((NetV2CmdSender)this._sender).SendCmd_ReadSyncParam((byte)param);
            }
            else
            {
                throw new InvalidParamException("Invalid rx sync param index.");
            }
        }

        /// <summary>
        /// Send cmd to write sync param.
        /// </summary>
        /// <param name="param">Sync param index.</param>
        /// <param name="value">Sync param value.</param>
        /// <param name="noChange">True to not change value on device.</param>
        public void SendCmd_WriteSyncParam(RxSync.Index param, SByte value, Boolean noChange)
        {
            if (param < RxSync.Index.COUNT)
            {
                ((NetV2CmdSender)this._sender).SendCmd_WriteSyncParam((byte)param, RxSync.Param.FormatTx(value, noChange, this.RxSyncParameters[(int)param].Min));
            }
            else
            {
                throw new InvalidParamException("Invalid rx sync param index.");
            }
        }

        /// <summary>
        /// Send cmd to save sync param.
        /// </summary>
        public void SendCmd_SaveSyncParam()
        {
            ((NetV2CmdSender)this._sender).SendCmd_SaveSyncParam();
        }
        #endregion

        /// <summary>
        /// Browse tx.
        /// </summary>
        internal void Browse()
        {
            // Status is read first, so any pending events or errors trigger their reads early in
            // the browse.
            SendCmd_ReadStatus();
            SendCmd_ReadLoadedPreset();
            SendCmd_ReadName();
            SendCmd_ReadTuneCh();
            SendCmd_ReadTuneFreq();
           
            // Nothing is sent on hardware without slave support.
            SendCmd_ReadMasterSlave();

            //Operation Mode
            SendCmd_ReadModeSelect();

            ReadAllOpModeParams();
            
            SendCmd_ReadDisplay();
             
            SendCmd_ReadRfPwr();
            SendCmd_ReadRfPwrMeasured();
            
            SendCmd_ReadAudioSource();
            SendCmd_ReadMonoConfig();
            SendCmd_ReadExtAntAttMeasEnable();
            
            SendCmd_ReadInputLevelModGain();

            // This loops over left and right only. NUM is the end marker.
            for (AudioSettings.Ch ch = AudioSettings.Ch.Left; ch < AudioSettings.Ch.NUM; ch++)
            {
                SendCmd_ReadInputGainAnalog(ch);
                SendCmd_ReadInputGainDigital(ch);
            }

            SendCmd_ReadInputLinked();

            ReadEqualizer();

            RxSyncParBrowse();

            SendCmd_ReadPwrOnStartup();

            SendCmd_ReadModeReceiverSelect();
        }

        /// <summary>
        /// Browse on menu mode changed.
        /// </summary>
        internal void BrowseOnMenuModeChanged()
        {
            SendCmd_ReadInputLinked();
            SendCmd_ReadInputLevelModGain();
        }

        /// <summary>
        /// Read equalizer values.
        /// </summary>
        public void ReadEqualizer()
        {
            SendCmd_ReadEqBypass();

            SendCmd_ReadEq(Equalizer.Band.Low, Equalizer.Param.Gain);
            SendCmd_ReadEq(Equalizer.Band.Low, Equalizer.Param.Freq);

            SendCmd_ReadEq(Equalizer.Band.Medium, Equalizer.Param.Gain);
            SendCmd_ReadEq(Equalizer.Band.Medium, Equalizer.Param.Freq);
            SendCmd_ReadEq(Equalizer.Band.Medium, Equalizer.Param.Q);

            SendCmd_ReadEq(Equalizer.Band.High, Equalizer.Param.Gain);
            SendCmd_ReadEq(Equalizer.Band.High, Equalizer.Param.Freq);
        }

        /// <summary>
        /// Read rx sync parameters.
        /// </summary>
        private void RxSyncParBrowse()
        {
            foreach (RxSync.Param p in RxSyncParameters)
            {
                SendCmd_ReadSyncParam(p.Index);
            }
        }

        /// <summary>
        /// Blink tx channel.
        /// </summary>
        /// <param name="on">True to turn on.</param>
        internal void Blink(Boolean on)
        {
            if (this.Blinker != null)
            {
                Blinker.Blink(on);
            }
        }

        /// <summary>
        /// Get blink.
        /// </summary>
        internal void GetBlink()
        {
            if (this.Blinker != null)
            {
                Blinker.GetBlink();
            }
        }

        /// <summary>
        /// True if blink feature is supported by the target device.
        /// </summary>
        internal Boolean IsBlinkSupportedByTarget
        {
            get { return this.Blinker != null && this.Blinker.IsBlinkSupportedByTarget; }
        }

        /// <summary>
        /// True if the tx is being blinked.
        /// </summary>
        internal Boolean IsBlinking
        {
            get { return this.Blinker != null && this.Blinker.IsBlinking; }
        }

        /// <summary>
        /// Transmitter package to be used to connect with the target.
        /// </summary>
        public override AppMsgSender Sender
        {
            set
            {
                this._sender = value;

                if (Blinker != null)
                {
                    this.Blinker.Sender = value;
                }
            }
        }

        /// <summary>
        /// Get the maximum power settable according to the selected device family
        /// and legacy mode.
        /// </summary>
        public Int32 MaxSettablePower
        {
            get
            {
                return ((FSProc)ParentDevice.MainProcessor).GetMaxPowerOnFreq(TunedFreq.FreqHz);
            }
        }

        private void OnTunedChannelParameterChanged()
        {
            if(TunedChannelParameterChanged != null)
            {
                TunedChannelParameterChanged.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler TunedChannelParameterChanged;

        /// <summary>
        /// Class to represent Vu-meter level and peaks.
        /// </summary>
        public class VMeterBar
        {
            /// <summary>
            /// The last-read peak holds the highest peak seen since LastReadPeak was last read, for
            /// a meter display that holds peaks.
            /// </summary>
            private ushort _lastreadpeak = 0;
            private ushort _peak = 0;
            private bool _pkread = false;

            /// <summary>
            /// VMeter level.
            /// </summary>
            public UInt16 Level { get; internal set; }

            /// <summary>
            /// VMeter peak.
            /// </summary>
            public UInt16 Peak
            {
                get
                {
                    return _peak;
                }

                internal set
                {
                    _peak = value;

                    // After a read, the next peak starts a new maximum from 0.
                    if (_pkread)
                    {
                        _lastreadpeak = 0;
                        _pkread = false;
                    }
                    if (_peak > _lastreadpeak)
                    {
                        _lastreadpeak = _peak;
                    }
                }
            }

            public UInt16 LastReadPeak
            {
                get
                {
                    UInt16 res = _lastreadpeak;
                    // Reading this property has a side effect: it ends the current peak-hold
                    // window.
                    this._pkread = true;
                    return res;
                }
            }
        };

        /// <summary>
        /// Check if parameter is locked based on current preset or operation mode state.
        /// </summary>
        /// <param name="param">Parameter to check.</param>
        /// <returns>True if parameter is locked.</returns>
        public Boolean IsParamLocked(LoadLockParam param)
        {
            Boolean locked = false;
            FSProc proc = (FSProc)ParentDevice.MainProcessor;

            switch (LoadedPreset.Type)
            {
                case Preset.Type.Default:
                    // For a loaded preset, the preset's own lock flags decide. This throws if the
                    // index is out of range.
                    locked = proc.PresetMgr.DefaultPrs[LoadedPreset.Index].Header.LoadLockFlags.IsParamLocked(param);
                    break;

                case Preset.Type.User:
                    locked = proc.PresetMgr.UserPrs[LoadedPreset.Index].Header.LoadLockFlags.IsParamLocked(param);
                    break;

                case Preset.Type.None:
                case Preset.Type.Mode:
                    // Without a preset, the locks follow the selected mode's edit flags.
                    // Parameters that are not listed are never locked.
                    switch (param)
                    {
                        case LoadLockParam.ModeCompander:
                            locked = !proc.Modes.Data[SelectedMode].Params[Param.Index.COMPANDER].IsEditable;
                            break;
                        case LoadLockParam.ModeFmPeakDev:
                            locked = !proc.Modes.Data[SelectedMode].Params[Param.Index.PEAK_DEV].IsEditable;
                            break;
                        case LoadLockParam.ModeHPF:
                            locked = !proc.Modes.Data[SelectedMode].Params[Param.Index.HP_FILTER].IsEditable;
                            break;
                        case LoadLockParam.ModeLPF:
                            locked = !proc.Modes.Data[SelectedMode].Params[Param.Index.LP_FILTER].IsEditable;
                            break;
                        case LoadLockParam.ModePre:
                            locked = !proc.Modes.Data[SelectedMode].Params[Param.Index.PRE_EMPHASIS].IsEditable;
                            break;
                        case LoadLockParam.ModeTsq:
                            locked = !proc.Modes.Data[SelectedMode].Params[Param.Index.TSQ].IsEditable;
                            break;
                        case LoadLockParam.ModeTsqDev:
                            locked = !proc.Modes.Data[SelectedMode].Params[Param.Index.TSQ_DEV].IsEditable;
                            break;
                    }
                    break;
            }
            return locked;
        }

        private Timer _tmrReloadTune;
        private void OnTmrReloadTune_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer fires once per write, because it is stopped before the reads are sent.
            _tmrReloadTune.Stop();
            SendCmd_ReadTuneCh();
            SendCmd_ReadTuneFreq();
        }

        /// <summary>
        /// True if selected mode is mono and mono configuration can be set.
        /// </summary>
        public Boolean IsSelectedModeMono
        {
            // This throws KeyNotFoundException if the selected mode is not defined, and
            // InvalidCastException if the MONO value is not a boolean.
            get { return (Boolean)((FSProc)ParentDevice.MainProcessor).Modes.Data[SelectedMode].Params[Param.Index.MONO].Value; }
        }

        protected IEmberPlusDevice _emberPlusDevice;

        public void UpdateAudioDevData(Int32 rms, Int32 peak)
        {
            _emberPlusDevice.UpdateParameter(Index, "vu_audio", (long)rms);
            _emberPlusDevice.UpdateParameter(Index, "vu_audio_peak", (long)peak);
        }
    }
}
