using System;

namespace Wpf_SelvaVio.Frequency_Tool
{
    /// <summary>
    /// Row of the scan window's device list: the row model of UpgradeDeviceItem plus the row's
    /// solo and hide toggles and whether its scan is started.
    /// </summary>
    public class ScanDeviceItem : UpgradeDeviceItem
    {
        public event EventHandler SoloPressed;
        public event EventHandler RevertSoloPressed;
        public event EventHandler HidePressed;

        bool _IsSolo;
        /// <summary>
        /// Switching solo on raises SoloPressed, switching it off RevertSoloPressed.
        /// </summary>
        public bool IsSolo
        {
            get { return _IsSolo; }
            set
            {
                _IsSolo = value;
                OnPropertyChanged("IsSolo");
                if (value)
                    SoloPressed?.Invoke(this, EventArgs.Empty);
                else
                    RevertSoloPressed?.Invoke(this, EventArgs.Empty);
            }
        }

        bool _IsHidden;
        /// <summary>
        /// Setting it raises HidePressed; ShowAll makes the row visible again.
        /// </summary>
        public bool IsHidden
        {
            get { return _IsHidden; }
            set
            {
                _IsHidden = value;
                OnPropertyChanged("IsHidden");
                if (value)
                    HidePressed?.Invoke(this, EventArgs.Empty);
            }
        }

        bool _IsStarted;
        public bool IsStarted
        {
            get { return _IsStarted; }
            private set
            {
                _IsStarted = value;
                OnPropertyChanged("IsStarted");
            }
        }

        /// <summary>
        /// Turns the solo toggle off without raising RevertSoloPressed, and clears the hide toggle.
        /// </summary>
        public void ResetSoloButton()
        {
            _IsSolo = false;
            _IsHidden = false;
            OnPropertyChanged("IsSolo");
            OnPropertyChanged("IsHidden");
        }

        public void Started(bool started)
        {
            IsStarted = started;
        }
    }
}
