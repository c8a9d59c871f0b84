/*
 * Shows the laser board temperature of one optical channel and keeps it current. A full refresh
 * through UpdateParameters and each TEMP device-data notification both lead to UpdateTemperature.
 * That method reads _opticalChannel.Temperature and formats it with DeviceSetting.UpdateTemp.
 */
using System.Windows;
using System.Windows.Controls;

using Wpf_SelvaVio.Plugin;
using SeldeVo;
using SeldeVo.MFLC;
using Norberio.Protocol;
using static Norberio.Protocol.Msg;
using Microsoft.Win32;
using static Norberio.Protocol.NETv2Msg;
using LogViewer.Core;

namespace Wpf_SelvaVio.MFLC.Settings
{
    /// <summary>
    /// Interaction logic for DiagnoChTemp.xaml
    /// </summary>
    public partial class DiagnoChTemp : MFLCDeviceSettings
    {
        #region Constructor

        public DiagnoChTemp() : base()
        {
            InitializeComponent();

            // Manual Grid with no Apply
            _gridMain = gridMain;
        }
        #endregion

        #region Parameters

        protected override void UpdateParameters()
        {
            UpdateTemperature();
        }

        /// <summary>
        /// Only TEMP replies trigger a redraw; other commands leave the field as it is.
        /// </summary>
        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
            if ((Cmd)e.Command == Cmd.TEMP)
                UpdateTemperature();
        }

        private void UpdateTemperature()
        {
            // With no channel bound yet there is nothing to read, so the field keeps its current
            // text.
            if (this._opticalChannel == null)
                return;

            int temp = this._opticalChannel.Temperature;

            if (temp != -128)
                DeviceSetting.UpdateTemp(txtLaserBoard, temp);
            else
                txtLaserBoard.Text = "-";
        }
        #endregion
    }
}
