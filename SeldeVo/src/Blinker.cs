/*
 * Tracks and drives a device's identify-by-blink feature for one Processor. Blink and GetBlink
 * send set or read commands through the assigned sender and pick the command form by the sender's
 * runtime type. SetFromPayload decodes the device's reply into IsBlinking. Both commands run only
 * when IsBlinkSupportedByTarget is true, which needs AppVersion set to at least the minimum
 * version given to the constructor.
 */
using System;
using System.ComponentModel;
using Norberio.Common;

namespace SeldeVo
{
    public class Blinker : DeviceData, IRecognizable, ISetFromPayload, INotifyPropertyChanged
    {
        /// <summary>
        /// Blink period sent with every NetV21 set-blink command, both for on and for off.
        /// </summary>
        private const int BLINK_PERIOD = 300;
        private Processor _ownerProcessor;
        private bool _isBlinkSupportedByTarget;
        private bool _isBlinking;
        private Version _minVer;
        private AppMsgSender _sender;
        private PropertyChangedEventHandler _propertyChanged;

        public Blinker(Processor processor, Version minVer) : base(processor.Endianness)
        {
            _ownerProcessor = processor;
            _minVer = minVer;
        }

        /// <summary>
        /// If the sender is neither NetV21 nor NetV2, or none is assigned, the payload is ignored
        /// and IsBlinking keeps its value.
        /// </summary>
        public void SetFromPayload(byte[] data, int index)
        {
            if (_sender is NetV21CmdSender)
            {
                // The NetV21 reply is read from the start of data: the first 16-bit value is
                // skipped, and any non-zero second value means blinking.
                int idx = 0;
                ExtractUInt16(data, ref idx);
                UInt16 blNet = ExtractUInt16(data, ref idx);
                IsBlinking = (blNet > 0);
            }
            else if (_sender is NetV2CmdSender)
            {
                // The NetV2 state is applied only when the byte at index is 1; the next byte then
                // gives the state, with 0 meaning off.
                if (data[index] == 1)
                {
                    IsBlinking = (data[index + 1] == 0) ? false : true;
                }
            }
        }

        public void Blink(bool on)
        {
            if (IsBlinkSupportedByTarget == false)
            {
                Norberio.Common.Log.AddToLog("Device identification by blink not supported by target.\n" +
                    "Please upgrade device FW.");
            }
            else
            {
                if (_sender is NetV21CmdSender)
                {
                    // On sends 0xFFFF as the second argument and off sends 0.
                    if (on)
                    {
                        (_sender as NetV21CmdSender).SendCmd_SetBlink(BLINK_PERIOD, 0xFFFF);
                    }
                    else
                    {
                        (_sender as NetV21CmdSender).SendCmd_SetBlink(BLINK_PERIOD, 0);
                    }
                }
                else if (_sender is NetV2CmdSender)
                {
                    (_sender as NetV2CmdSender).SendCmd_WriteBlinkActivate(on);
                }
            }
        }

        /// <summary>
        /// Only sends the request; the answer arrives later through SetFromPayload.
        /// </summary>
        public void GetBlink()
        {
            if (IsBlinkSupportedByTarget == false)
            {
                Norberio.Common.Log.AddToLog("Device identification by blink not supported by target.\n" +
                    "Please upgrade device FW.");
            }
            else
            {
                if (_sender is NetV21CmdSender)
                {
                    (_sender as NetV21CmdSender).SendCmd_GetBlink();
                }
                else if (_sender is NetV2CmdSender)
                {
                    (_sender as NetV2CmdSender).SendCmd_ReadBlinkActivate();
                }
            }
        }

        public bool IsBlinkSupportedByTarget
        {
            get
            {
                return _isBlinkSupportedByTarget;
            }
        }

        public bool IsBlinking
        {
            get
            {
                return _isBlinking;
            }
            private set
            {
                // Notifies only on a real change, and through the owner processor rather than this
                // object's own PropertyChanged event.
                if (_isBlinking != value)
                {
                    _isBlinking = value;
                    _ownerProcessor.FirePropertyChanged(nameof(IsBlinking));
                }
            }
        }

        public AppMsgSender Sender
        {
            set
            {
                _sender = value;
            }
        }

        public Version AppVersion
        {
            set
            {
                // Checked again on every assignment, so setting a lower version later turns
                // support off again.
                _isBlinkSupportedByTarget = value >= _minVer;
            }
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                _propertyChanged += value;
            }
            remove
            {
                _propertyChanged -= value;
            }
        }

        public void OnPropertyChanged(string propertyName)
        {
            if (_propertyChanged != null)
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
