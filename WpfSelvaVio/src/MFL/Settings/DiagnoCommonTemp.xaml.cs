/*
 * Shows the main board temperature of the processor, refreshing it on a full update and on each
 * TEMP data-changed event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Norberio.Protocol;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MFL.Settings
{
    /// <summary>
    /// Interaction logic for DiagnoCommonTemp.xaml
    /// </summary>
    public partial class DiagnoCommonTemp : MFLDeviceSettings
    {
        public DiagnoCommonTemp()
        {
            InitializeComponent();
        }
        
        protected override void UpdateParameters()
        {
            UpdateTemperature();
        }
        
        protected override void _OnDeviceDataChanged(Norberio.Protocol.Msg.DataChangedEventArgs e)
        {
			// Only TEMP replies refresh the field.
			if (e.Command == (byte)NETv2Msg.Cmd.TEMP)
                UpdateTemperature();
        }
        
        private void UpdateTemperature()
		{
			// A MainTemp equal to SByte.MinValue (-128) means no reading and is displayed as "-".
			if (_proc.MainTemp != SByte.MinValue)
				UpdateTemp(txtMainBoard, _proc.MainTemp);
			else
				txtMainBoard.Text = "-";
		}

    }
}
