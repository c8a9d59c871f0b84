/*
 * Edits the transmitter name for this panel's channel. The text box length is capped by the name
 * field's size. The box is kept in step with the device on full refreshes and on NAME commands.
 * Apply writes the new name to the transmitter only when it is non-empty and different from the
 * current one.
 */
using System;
using System.Windows.Controls;

using SeldeVo;
using SeldeVo.MPA221;
using Norberio.Protocol;
using static Norberio.Protocol.Msg;

using MCommon = Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MPA221.Settings
{
    /// <summary>
    /// Interaction logic for ParamName.xaml
    /// </summary>

    public partial class ParamName : MPA221DeviceSettings
    {
        #region ctor & dtor

        public ParamName()
        {
            InitializeComponent();
            this._gridMain = this.gridMain;
        }

        #endregion ctor & dtor

        #region -=[ MPA221DeviceSettings ]=-

        protected override void IntilizeControls()
        {
            // MaxLength comes from Name.Size, so the box cannot take more characters than that
            // field reports; _transmitter must already be set by InitDevice.
            this.txtName.MaxLength = this._transmitter.Name.Size;
        }

        protected override void UpdateParameters()
        {
            UpdateName();
        }

        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
            if ((NETv2Msg.Cmd)e.Command == NETv2Msg.Cmd.NAME)
                UpdateName();
        }

        protected override void EvidenceChanges()
        {
            MCommon.DeviceSetting.CheckChanged(this.txtName, this._transmitter.Name.Value);
        }

        #endregion -=[ MPA221DeviceSettings ]=-

        #region -=[ Update ]=-

        private void UpdateName()
        {
            MCommon.DeviceSetting.SetValue(this.txtName, this._transmitter.Name.Value);
        }

        #endregion -=[ Update ]=-

        #region -=[ Apply ]=-

        public override bool Apply()
        {
            bool _applyOk = false;

            // An empty box or an unchanged name skips the write, and Apply returns false.
            if (!string.IsNullOrEmpty(this.txtName.Text) && this.txtName.Text != this._transmitter.Name.Value)
            {
                try
                {
                    this._transmitter.SendCmd_WriteName(this.txtName.Text);
                    _applyOk = true;
                }
                catch (Exception e)
                {
                    // A failed write is logged and passed to ExceptionHandler, and Apply returns
                    // false.
                    Log.WriteStringToLog(e);
                    ExceptionHandler.Handle(e);
                } // try...catch
            } // if

            return _applyOk;
        }

        #endregion -=[ Apply ]=-
    }
}
