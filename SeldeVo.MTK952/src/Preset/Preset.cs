using Norberio.Common.Exceptions;
using static SeldeVo.WDevice;

namespace SeldeVo.MTK952.Preset
{
    /// <summary>
    /// Preaset event handler.
    /// </summary>
    public delegate void ValidReadEventHandler(object sender, ValidReadEventArgs e);

    /// <summary>
    /// Preset read event handler.
    /// </summary>
    public delegate void PresetReadEventHandler(object sender, PresetReadEventArgs e);

    /// <summary>
    /// Preset class.
    /// </summary>
    public abstract class Preset : DeviceData
    {
        /// <summary>
        /// Valid Preset Read Occurs when preset valid command is received.
        /// </summary>
        public event ValidReadEventHandler ValidRead;

        /// <summary>
        /// Preset Read Occurs when preset command is received.
        /// </summary>
        public event PresetReadEventHandler PresetRead;

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        public Type Type
        {
            // The type and index identify this preset in PresetMgr and in its event arguments.
            get; internal set;
        }

        /// <summary>
        /// Gets the index.
        /// </summary>
        /// <value>The index.</value>
        public int Index
        {
            get; internal set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is valid.
        /// </summary>
        /// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
        public bool IsValid
        {
            // This is set only by SetPresetValidFromPayload and is false until the first validity
            // message.
            get; internal set;
        }

        /// <summary>
        /// Gets the header.
        /// </summary>
        /// <value>The header.</value>
        public Header Header { get; private set; }

        public Preset(Type type, int index, Endianness endianness)
            : base(endianness)
        {
            Type = type;
            Index = index;
            Header = new Header(_endianness);
        }

        private void OnValidRead()
        {
            // The delegate is read twice, so a handler removed between the check and the call can
            // still be invoked.
            if (ValidRead != null)
            {
                ValidRead(this, new ValidReadEventArgs(Type, Index));
            }
        }

        /// <summary>
        /// Public so subclasses can raise it. TxPreset raises it once the last mode record, the
        /// compander, has been parsed.
        /// </summary>
        public void OnPresetRead()
        {
            if (PresetRead != null)
            {
                PresetRead(this, new PresetReadEventArgs(Type, Index));
            }
        }
        /// <summary>
        /// Sets the preset valid from payload.
        /// </summary>
        /// <param name="data">A byte array containing the command data.</param>
        /// <param name="index">The beginning location of the payload.</param>
        public virtual void SetPresetValidFromPayload(byte[] data, int index)
        {
            // Only the value 1 means valid; any other byte means invalid. ValidRead fires even
            // when the state did not change.
            IsValid = (data[index] == 1);

            OnValidRead();
        }
    }
}
