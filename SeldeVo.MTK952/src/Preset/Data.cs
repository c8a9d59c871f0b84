using Norberio.Common.Exceptions;
using SeldeVo.MTK952.Mode;
using static SeldeVo.WDevice;

namespace SeldeVo.MTK952.Preset
{
    /// <summary>
    /// TX data of preset.
    /// </summary>
    public class Data : DeviceData
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public Name Name
        {
            get; private set;
        }

        /// <summary>
        /// Gets the display.
        /// </summary>
        /// <value>The display.</value>
        public Display Display
        {
            get; private set;
        }

        /// <summary>
        /// Gets the pwr on startup.
        /// </summary>
        /// <value>The pwr on startup.</value>
        public RfTx.PwrOnStartup PwrOnStartup
        {
            get; private set;
        }

        /// <summary>
        /// Gets the index of the group.
        /// </summary>
        /// <value>The index of the gr.</value>
        public int GrIndex
        {
            get; private set;
        }

        /// <summary>
        /// Gets the index of the channel.
        /// </summary>
        /// <value>The index of the channel.</value>
        public int ChIndex
        {
            get; private set;
        }

        /// <summary>
        /// Gets the RF power.
        /// </summary>
        /// <value>The RF power.</value>
        public RfPower RfPower
        {
            get; private set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is ext ant meas enabled.
        /// </summary>
        /// <value><c>true</c> if this instance is ext ant meas enabled; otherwise, <c>false</c>.</value>
        public bool ExtAntMeasEnabled
        {
            get; private set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is master mode.
        /// </summary>
        /// <value><c>true</c> if this instance is master mode; otherwise, <c>false</c>.</value>
        public bool MasterMode
        {
            get; private set;
        }

        /// <summary>
        /// Gets the equalizer.
        /// </summary>
        /// <value>The equalizer.</value>
        public RfTx.Equalizer Equalizer
        {
            get; private set;
        }

        /// <summary>
        /// Gets the audio.
        /// </summary>
        /// <value>The audio.</value>
        public RfTx.AudioSettings Audio
        {
            get; private set;
        }

        /// <summary>
        /// Gets the audio source.
        /// </summary>
        /// <value>The audio source.</value>
        public RfTx.AudioSource AudioSrc
        {
            get; private set;
        }

        /// <summary>
        /// Gets the mono audio configuration.
        /// </summary>
        /// <value>The mono.</value>
        public RfTx.MonoConfig Mono
        {
            get; private set;
        }
        
        /// <summary>
        /// Gets the receiver code.
        /// </summary>
        /// <value>The receiver code.</value>
        public ReceiverCode ReceiverCode
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SeldeVo.MTK952.Preset.Data"/> class.
        /// </summary>
        /// <param name="endianness">Endianness.</param>
        /// <param name="modes">Modes.</param>
        public Data(Endianness endianness, Modes modes)
            : base(endianness)
        {
            // The 12 is passed to Name. It differs from the 16 that Header uses for preset names.
            Name = new Name(12);

            PwrOnStartup = new RfTx.PwrOnStartup();

            Display = new Display(_endianness);
            RfPower = new RfPower(_endianness);
            Equalizer = new RfTx.Equalizer();
            Audio = new RfTx.AudioSettings(_endianness);
            AudioSrc = new RfTx.AudioSource();
            Mono = new RfTx.MonoConfig();

            // Defaults are applied at construction, so a fresh Data already matches what a preset
            // gets after becoming invalid.
            Reset();
        }

        /// <summary>
        /// Resets the data to the default values.
        /// </summary>
        internal void Reset()
        {
            // These are the values restored whenever a valid TxPreset turns invalid.
            Name.Value = "TRANSMITTER";
            Display.Contrast = 10;
            Display.Timeout = 45;
            PwrOnStartup.Value = RfTx.PwrOnStartup.Mode.Off;
            GrIndex = 0;
            ChIndex = 0;
            RfPower.SetValue(10);
            ExtAntMeasEnabled = false;
            MasterMode = false;
            Equalizer.Reset();
            Audio.Reset();
            AudioSrc.Reset();
            Mono.Reset();
            ReceiverCode = ReceiverCode.MPR50_IEM_ST;
        }

        /// <summary>
        /// Sets data from incoming payload message.
        /// </summary>
        /// <param name="data">A byte array containing the command data.</param>
        /// <param name="index">The beginning location of the payload.</param>
        public void SetFromPayload(byte[] data, int index)
        {
            // The first byte is the parameter code and the value follows. Unknown codes fall
            // through and change nothing.
            Param param = (Param)data[index];

            index++;
            switch (param)
            {
                case Param.ConfigFirst:
                    Name.SetFromPayload(data, index);
                    break;

                case Param.DpyBr:
                    // The raw byte is stored without a range check.
                    Display.Contrast = (int)data[index];
                    break;

                case Param.DpyTimeout:
                    Display.Timeout = (int)data[index];
                    break;

                case Param.PwrOnStartup:
                    PwrOnStartup.SetFromPayload(data, index);
                    break;

                case Param.RfFirst:
                    // Group and channel indices are raw bytes, so they range from 0 to 255.
                    GrIndex = data[index];
                    break;

                case Param.Ch:
                    ChIndex = data[index];
                    break;

                case Param.Pwr:
                    RfPower.SetFromPayload(data, index);
                    break;

                case Param.ExtAttEn:
                    // Any non-zero byte counts as enabled.
                    ExtAntMeasEnabled = (data[index] != 0);
                    break;

                case Param.TxMode:
                    MasterMode = (data[index] != 0);
                    break;

                case Param.AudioFirst:
                    // A non-zero byte puts the equalizer into bypass.
                    Equalizer.IsBypass = (data[index] != 0);
                    break;

                case Param.EqLpGain:
                    // Gain bytes are signed, so 0xFE is -2. Frequency and Q bytes are unsigned.
                    Equalizer.LowPass.SetGain((sbyte)data[index]);
                    break;

                case Param.EqLpFreq:
                    Equalizer.LowPass.SetFreq(data[index]);
                    break;

                case Param.EqMidGain:
                    Equalizer.BandPass.SetGain((sbyte)data[index]);
                    break;

                case Param.EqMidFreq:
                    Equalizer.BandPass.SetFreq(data[index]);
                    break;

                case Param.EqMidQ:
                    Equalizer.BandPass.SetQ(data[index]);
                    break;

                case Param.EqHpGain:
                    Equalizer.HighPass.SetGain((sbyte)data[index]);
                    break;

                case Param.EqHpFreq:
                    Equalizer.HighPass.SetFreq(data[index]);
                    break;

                case Param.AudioInAnalogGainL:
                    // The channel type selects the slot in the analog and digital arrays.
                    Audio.Analog[(int)RfTx.AudioSettings.Ch.Left].SetFromPayload(data, index);
                    break;

                case Param.AudioInAnalogGainR:
                    Audio.Analog[(int)RfTx.AudioSettings.Ch.Right].SetFromPayload(data, index);
                    break;

                case Param.AudioInDigitalGainL:
                    Audio.Digital[(int)RfTx.AudioSettings.Ch.Left].SetFromPayload(data, index);
                    break;

                case Param.AudioInDigitalGainR:
                    Audio.Digital[(int)RfTx.AudioSettings.Ch.Right].SetFromPayload(data, index);
                    break;

                case Param.AudioModGain:
                    Audio.ModulationGain.SetFromPayload(data, index);
                    break;

                case Param.AudioModSource:
                    // The byte is cast to the enum without validation.
                    Mono.Value = (RfTx.MonoConfig.Config)data[index];
                    break;

                case Param.AudioInSel:
                    AudioSrc.Value = (RfTx.AudioSource.Source)data[index];
                    break;
                case Param.AudioLRLinked:
                    Audio.Linked = (data[index] != 0);
                    break;
                case Param.Receiver:
                    ReceiverCode = (ReceiverCode)data[index];
                    break;
            }
        }
    }
}
