/*
 * Shows the main board temperature from the _proc object and refreshes it on a full parameter
 * update and whenever a TEMP reply arrives. Unlike the channel temperature panel, it assigns no
 * _gridMain and reads _proc instead of an optical channel.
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
    /// Interaction logic for DiagnoCommonTemp.xaml
    /// </summary>
    public partial class DiagnoCommonTemp : MFLCDeviceSettings
    {
        #region Constructor

        public DiagnoCommonTemp() : base()
        {
            InitializeComponent();
        }
        #endregion

        #region Parameters

        protected override void UpdateParameters()
        {
            UpdateTemperature();
        }

        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
            if ((Cmd)e.Command == Cmd.TEMP)
                UpdateTemperature();
        }

        private void UpdateTemperature()
        {
            // A reading of -128 is shown as a dash; any other value is formatted by
            // DeviceSetting.UpdateTemp.
            if (this._proc.MainTemp != -128)
                DeviceSetting.UpdateTemp(txtMainBoard,this._proc.MainTemp);
            else
                txtMainBoard.Text = "-";
        }
        #endregion
    }
}
