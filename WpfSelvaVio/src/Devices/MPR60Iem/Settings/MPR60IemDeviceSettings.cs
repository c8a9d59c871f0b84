/*
 * Shared base for the MPR60Iem settings pages. InitDevice caches the unit's Proc and its Receiver,
 * and AttachEvents and DetachEvents then subscribe and unsubscribe one pair of data and error
 * handlers on both objects. Static helpers turn booleans into collapsed visibilities and pick the
 * foreground brush that marks a changed value from the application resources.
 */
namespace Wpf_SelvaVio.Devices.MPR60Iem.Settings {
    using Norberio.Common;
    using SeldeVo.MPR60Iem;
    using static Norberio.Protocol.Msg;
    using Wpf_SelvaVio.Plugin;

    public abstract class MPR60IemDeviceSettings : DeviceSetting {
        protected Proc _proc;
        protected Receiver _receiver;

        /// <summary>
        /// Foreground of an input whose value differs from the unit's (the view models' brushes).
        /// </summary>
        protected static System.Windows.Media.Brush _colorParamChanged => IsChangedBrush(true);

        protected static System.Windows.Visibility BoolToCollapsedVisibility(bool visible) {
            return visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        protected static System.Windows.Visibility BoolToInverseCollapsedVisibility(bool collapsed) {
            // True collapses the element and false shows it.
            return BoolToCollapsedVisibility(!collapsed);
        }

        protected static System.Windows.Media.Brush IsChangedBrush(bool isChanged) {
            // Looks up a resource key in the application resources; WPF's FindResource throws if
            // the key is not found.
            return (System.Windows.Media.Brush)System.Windows.Application.Current.FindResource(isChanged ? "ForegroundParamValueChanged" : "ForegroundParamBrush");
        }

        protected override void InitDevice() {
            _proc = (_device.MainProcessor as Proc);
            // The assert requires the processor to be a Proc; the receiver is read from it.
            ExceptionHandler.Assert(_proc != null);
            _receiver = _proc.Receiver;
        }
        public override void AttachEvents() {
            if (_device != null) {
                // The same handlers serve both the processor and the receiver, so handlers get
                // events from both sources.
                this._proc.DataChanged += new DataChangedEventHandler(OnDeviceDataChanged);
                this._proc.ErrorResponse += new ErrorEventHandler(OnDeviceErrorResponse);

                this._receiver.DataChanged += new DataChangedEventHandler(OnDeviceDataChanged);
                this._receiver.ErrorResponse += new ErrorEventHandler(OnDeviceErrorResponse);
            }
        }

        public override void DetachEvents() {
            if (_device != null) {
                // A running background reader is stopped before the handlers are removed.
                if ((_proc as SeldeVo.IBackgroundReader) is not null)
                    if ((_proc as SeldeVo.IBackgroundReader).IsRunning) (_proc as SeldeVo.IBackgroundReader).BackgroundReaderStop();
                this._proc.DataChanged -= new DataChangedEventHandler(OnDeviceDataChanged);
                this._proc.ErrorResponse -= new ErrorEventHandler(OnDeviceErrorResponse);

                this._receiver.DataChanged -= new DataChangedEventHandler(OnDeviceDataChanged);
                this._receiver.ErrorResponse -= new ErrorEventHandler(OnDeviceErrorResponse);
            }
        }
    }
}
