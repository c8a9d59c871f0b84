using System.Windows;
using System.Windows.Controls;
using Norberio.RemoteControl;

namespace Wpf_SelvaVio.Plugin.Remote
{
    /// <summary>
    /// Button of a live tile telling how a remote manager may reach the unit (its tooltip). While
    /// ForceHidden it stays collapsed, whatever visibility it is given.
    /// </summary>
    public class RemoteLinkButton : Button
    {
        private bool _forceHidden;
        private IRemotableDevice _remotableDevice;

        static RemoteLinkButton()
        {
            VisibilityProperty.OverrideMetadata(typeof(RemoteLinkButton), new FrameworkPropertyMetadata(Visibility.Visible, null,
                (d, value) => ((RemoteLinkButton)d)._forceHidden ? Visibility.Collapsed : value));
        }

        public bool ForceHidden
        {
            get { return _forceHidden; }
            set
            {
                _forceHidden = value;
                CoerceValue(VisibilityProperty);
            }
        }

        public IRemotableDevice RemotableDevice
        {
            get { return _remotableDevice; }
            set
            {
                _remotableDevice = value;
                ToolTip = value == null ? null : string.Format("Master: {0}, slave: {1}", value.MasterControlMode, value.SlaveControlMode);
            }
        }
    }
}
