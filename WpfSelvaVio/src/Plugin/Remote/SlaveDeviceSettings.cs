/*
 * Shows, as one line of text, what the master manager lets this manager do with a unit reached
 * through it, and keeps that text current. InitDevice takes the device's remote-control members
 * and UpdateParameters turns their SlaveControlMode into the text. While the device's events are
 * attached, each SlaveControlMode change redraws it.
 */
using System.Windows;
using System.Windows.Controls;
using Norberio.RemoteControl;

namespace Wpf_SelvaVio.Plugin.Remote
{
    /// <summary>
    /// "SLAVE REMOTE CONTROL" page of the settings window, for a unit this manager reaches through
    /// a remote (master) manager: what the master allows this manager to do with it.
    /// </summary>
    public class SlaveDeviceSettings : DeviceSetting
    {
        private readonly TextBlock txtSlaveControlMode;
        private IRemotableDevice _remotableDevice;

        public SlaveDeviceSettings()
        {
            txtSlaveControlMode = new TextBlock() { Margin = new Thickness(4) };
            _gridMain = new Grid();
            _gridMain.Children.Add(txtSlaveControlMode);
            Content = _gridMain;
        }

        protected override void InitDevice()
        {
            _remotableDevice = _device as IRemotableDevice;
        }

        protected override void UpdateParameters()
        {
            // Any mode other than the three named, including a unit with no master, falls to the
            // "not controlled" text.
            switch (_remotableDevice.SlaveControlMode)
            {
                case SlaveControlMode.Monitoring:
                    txtSlaveControlMode.Text = "The master manager allows monitoring only.";
                    break;
                case SlaveControlMode.Control:
                    txtSlaveControlMode.Text = "The master manager allows full access.";
                    break;
                case SlaveControlMode.CustomControl:
                    txtSlaveControlMode.Text = "The master manager allows limited access.";
                    break;
                default:
                    txtSlaveControlMode.Text = "The device is not controlled through a master manager.";
                    break;
            }
        }

        public override void AttachEvents()
        {
            // Without a device there is nothing to follow; DetachEvents must remove this same
            // handler.
            if (_device != null)
                _device.PropertyChanged += OnDevice_PropertyChanged;
        }

        public override void DetachEvents()
        {
            if (_device != null)
                _device.PropertyChanged -= OnDevice_PropertyChanged;
        }

        private void OnDevice_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a SlaveControlMode change alters the text; other device properties are ignored.
            if (e.PropertyName != "SlaveControlMode")
                return;
            // The device may raise the event off the UI thread, so the handler re-posts itself to
            // the page's dispatcher and sets the text only there.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new System.Action(() => OnDevice_PropertyChanged(sender, e)));
                return;
            }
            UpdateParameters();
        }
    }
}
