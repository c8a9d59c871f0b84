/*
 * Edits the name of one optical channel held in `_opticalChannel`. The text box length is limited
 * to the channel's name size, and the panel shows the one-based channel number with its alias. The
 * name is reloaded when the device reports command 32. `Apply` writes a name only when the text is
 * non-empty and differs from the stored name.
 */
using System;
using System.Windows.Controls;
using Wpf_SelvaVio.Plugin;
using Wpf_SelvaVio.UC;
using SeldeVo.MFLC;

namespace Wpf_SelvaVio.MFLC.Settings
{
    /// <summary>
    /// Interaction logic for ParamName.xaml
    /// </summary>
    public partial class ParamName : MFLCDeviceSettings
    {
		#region Constructors
		//-------------------------------------------------------------------------------------------------
		public ParamName()
        {
            InitializeComponent();

            // The main grid is handed to the base class through `_gridMain`.
            _gridMain = gridMain;
        }
        #endregion

        #region Methods
        //-------------------------------------------------------------------------------------------------
        protected override void IntilizeControls()
        {
            // Without a channel, the length limit and the label keep their defaults.
            if (_opticalChannel == null)
                return;

            txtName.MaxLength = _opticalChannel.Name.Size;
            // `ChIndex` is zero-based, so index 0 with alias "A" displays "1 A".
            lblChInfo.Text = string.Format("{0} {1}", ChIndex + 1, _opticalChannel.AliasName);
        }
        //-------------------------------------------------------------------------------------------------
        protected override void UpdateParameters()
        {
            UpdateName();
            UpdateChannelEnable();
        }
        //-------------------------------------------------------------------------------------------------
        public override void AttachEvents()
        {
            // Both overrides only forward to the base, so this panel adds no subscriptions of its
            // own.
            base.AttachEvents();            
        }
        //-------------------------------------------------------------------------------------------------
        public override void DetachEvents()
        {
            base.DetachEvents();
        }
        //-------------------------------------------------------------------------------------------------
        protected override void _OnDeviceDataChanged(Norberio.Protocol.Msg.DataChangedEventArgs e)
        {
            // Only command 32 reloads the name, whatever its sub-command; every other command is
            // ignored.
            if (e.Command == 32)
                UpdateName();
        }
        //-------------------------------------------------------------------------------------------------
        protected override void EvidenceChanges()
        {
            // The text box is compared with the channel's stored name.
            Plugin.DeviceSetting.CheckChanged(txtName, _opticalChannel.Name.Value);
        }
        //-------------------------------------------------------------------------------------------------
        private void UpdateName()
        {
            if (_opticalChannel == null)
                return;

            Plugin.DeviceSetting.SetValue(txtName, _opticalChannel.Name.Value);
        }
        //-------------------------------------------------------------------------------------------------
        public override bool Apply()
        {
            bool result = false;

            // Empty text or an unchanged name returns false without a write, so this panel can
            // never clear a name.
            if ((String.IsNullOrEmpty(txtName.Text)) || (txtName.Text == _opticalChannel.Name.Value))
                return result;

            try
            {
                // write the name
                _opticalChannel.SendCmd_WriteName(txtName.Text);

                result = true;
            }
            catch (Exception e)
            {
                Log.WriteStringToLog(e);
                // The exception is logged and then passed to `ExceptionHandler`, and `result`
                // stays false.
                ExceptionHandler.Handle(e, true);
            }
            
            return result;
        }
        #endregion
    }
}
