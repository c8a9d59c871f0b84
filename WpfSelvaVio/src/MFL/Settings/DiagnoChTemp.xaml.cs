/*
 * Shows the laser board temperature of this page's optical channel, refreshing it on a full
 * parameter update and whenever a TEMP reply arrives.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Norberio.Protocol;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MFL.Settings
{
    /// <summary>
    /// Interaction logic for DiagnoChTemp.xaml
    /// </summary>
    public partial class DiagnoChTemp : MFLDeviceSettings
    {
        public DiagnoChTemp()
        {
            InitializeComponent();
		    _gridMain = gridMain;
        }
        
        protected override void UpdateParameters()
        {
            UpdateTemperature();
        }
        
        protected override void _OnDeviceDataChanged(Norberio.Protocol.Msg.DataChangedEventArgs e)
        {
			// Other commands are ignored, so the field changes only on temperature data.
			if (e.Command == (byte)NETv2Msg.Cmd.TEMP)
                UpdateTemperature();
        }
        
        private void UpdateTemperature()
		{
			int temp = _opticalChannel.Temperature;	//Invalid value if no module
			// SByte.MinValue (-128) is the value that means no reading, and it is shown as "-"
			// instead of a temperature.
			if (temp != SByte.MinValue)
				UpdateTemp( txtLaserBoard, temp);
			else
				txtLaserBoard.Text = "-";
		}

    }
}
