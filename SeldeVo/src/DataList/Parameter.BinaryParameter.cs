using System;
using Norberio.Protocol;

namespace SeldeVo.DataList
{
    /// <summary>
    /// Raw bytes that the device class decodes itself through SetFromPayloadEvent.
    /// </summary>
    /// <seealso cref="Parameter" />
    public class BinaryParameter : Parameter
    {
        public event EventHandler<SetFromPayloadEventEventArgs> SetFromPayloadEvent;

        public BinaryParameter(int size)
        {
            ProtcolDataSize = size;
        }

        public override void SetFromPayload(byte[] data, int index)
        {
            SetFromPayloadEvent?.Invoke(this, new SetFromPayloadEventEventArgs(data, index));
            OnPropertyChanged(nameof(SetFromPayload));
        }
    }
}
