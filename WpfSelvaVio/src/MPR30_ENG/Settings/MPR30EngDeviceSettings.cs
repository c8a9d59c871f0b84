/*
 * Base for MPR30Eng settings pages. It caches the main processor and its receiver, and wires both
 * objects' data and error events to the page's handlers.
 */
using SeldeVo;
using static Norberio.Protocol.Msg;
using Wpf_SelvaVio.Plugin;
using SeldeVo.MPR30Eng;


namespace Wpf_SelvaVio.MPR30_ENG.Settings
{
    public abstract class MPR30EngDeviceSettings : DeviceSetting
    {
        #region Init variables

        protected TIProc _proc;
        protected Rx _receiver;

        #endregion

        #region Constructor

        protected MPR30EngDeviceSettings() : base() { }

        #endregion

        #region Helper Functions
        protected override void InitDevice()
        {
            // Asserts that the main processor is a TIProc before taking its receiver. The event
            // methods below dereference both cached fields.
            _proc = _device.MainProcessor as TIProc;
            ExceptionHandler.Assert(_proc != null, "");
            _receiver = _proc.Receiver;
        }
        public override void AttachEvents()
        {

            // Processor and receiver feed the same two handlers, so a page sees changes from
            // either source. The device null check guards the subscription, but InitDevice must
            // have run first.
            if (_device != null)
            {
                _proc.DataChanged += OnDeviceDataChanged;
                _proc.ErrorResponse += OnDeviceErrorResponse;

                _receiver.DataChanged += OnDeviceDataChanged;
                _receiver.ErrorResponse += OnDeviceErrorResponse;
            }
        }

        public override void DetachEvents()
        {
            if (_device != null)
            {
                _proc.DataChanged -= OnDeviceDataChanged;
                _proc.ErrorResponse -= OnDeviceErrorResponse;


                _receiver.DataChanged -= OnDeviceDataChanged;
                _receiver.ErrorResponse -= OnDeviceErrorResponse;
            }
        }
        #endregion
    }
}
