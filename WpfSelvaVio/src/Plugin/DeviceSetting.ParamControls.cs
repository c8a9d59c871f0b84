using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

namespace Wpf_SelvaVio.Plugin
{
    public partial class DeviceSetting
    {
        /// <summary>
        /// Controls of a page that each show the data-list parameter in their Tag: the page fills
        /// the list, follows its parameters with FollowParameters and shows, marks and applies them
        /// with UpdateParamControls, EvidenceParamControls and ApplyParamControls.
        /// </summary>
        protected List<Control> _paramControls = new List<Control>();

        /// <summary>
        /// Subscribes to the parameters' changes (unsubscribes when follow is false): a change
        /// refreshes the control that shows that parameter.
        /// </summary>
        protected void FollowParameters(IEnumerable<INotifyPropertyChanged> parameters, bool follow)
        {
            foreach (var param in parameters)
            {
                if (follow)
                    param.PropertyChanged += ParamControl_ValueChanged;
                else
                    param.PropertyChanged -= ParamControl_ValueChanged;
            }
        }

        private void ParamControl_ValueChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => ParamControl_ValueChanged(sender, e));
                return;
            }
            // Only the control that shows the changed parameter is refreshed.
            foreach (var control in _paramControls.Where(c => c.Tag == sender))
                SetValue(control);
            OnFollowedParameterChanged(sender);
        }

        /// <summary>
        /// Called on the UI thread after a followed parameter changed and its control was refreshed.
        /// </summary>
        protected virtual void OnFollowedParameterChanged(object parameter) { }

        protected void UpdateParamControls()
        {
            foreach (var control in _paramControls)
                SetValue(control);
        }

        protected void EvidenceParamControls()
        {
            foreach (var control in _paramControls)
                CheckChanged(control);
        }

        /// <summary>
        /// Writes the controls whose value differs from the device's; true when something was sent.
        /// </summary>
        protected bool ApplyParamControls()
        {
            bool applied = false;
            foreach (var control in _paramControls)
                applied |= UpdateParameter(control);
            return applied;
        }
    }
}
