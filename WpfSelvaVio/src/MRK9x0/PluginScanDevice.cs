/*
 * Exposes the MRK950 and MRK960 series scan devices to the host as a scan plugin. The constructor
 * gives the base class the two supported models, and GetScanControl builds the ScanControl that
 * drives the device. Most other methods receive that control back as a plain UserControl, check by
 * its runtime type name that it is a ScanControl, cast it and forward the call. The caller must
 * therefore get a control from GetScanControl first and pass that same instance to later calls.
 * For a null or different control, the methods do nothing and return a neutral value: false, 0,
 * -1, null or an empty string.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SeldeVo;
using SeldeVo.MRK9x0;
using Wpf_SelvaVio.MRK9x0.ScanControl;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MRK9x0
{
    class PluginScanDevice : PluginScanBase
    {
        /// <summary>
        /// The base class receives the two supported models as a list, and GetScanControl checks
        /// for the same two.
        /// </summary>
        public PluginScanDevice() : base(new List<WDevice.Device>() { MRK9x0Models.MRK950_Serie, MRK9x0Models.MRK960_Serie }) { }

        public UserControl GetScanControl(WDevice Device, int minFreqHz, int maxFreqHz, Window WndParent)
        {
            // A null Device is not rejected here. Only a non-null device whose model is neither
            // series returns null; a null Device still reaches the ScanControl constructor.
            if ((Device != null) &&
                (Device.DeviceModel != MRK9x0Models.MRK950_Serie) &&
                (Device.DeviceModel != MRK9x0Models.MRK960_Serie))
                return null;

            // The Hz limits and the parent window are passed to the new control unchanged.
            return new ScanControl.ScanControl(Device, minFreqHz, maxFreqHz, WndParent);
        }

        public void Enable(UserControl Ctrl, bool Enable)
        {
            if (Ctrl == null)
                return;

            // The check compares only the exact runtime type name, so a subclass of ScanControl
            // with another name does not match and the call is ignored.
            string tname = Ctrl.GetType().Name;
            if (tname == "ScanControl")
                ((ScanControl.ScanControl)Ctrl).Enable(Enable);
        }

        /// <summary>
        /// True means only that Start was forwarded to a ScanControl, not that a scan began. False
        /// means Ctrl was null or another control.
        /// </summary>
        public bool StartScanAction(UserControl Ctrl)
        {
            if (Ctrl == null)
                return false;

            string tname = Ctrl.GetType().Name;
            if (tname == "ScanControl")
            {
                ((ScanControl.ScanControl)Ctrl).Start();
                return true;
            }

            return false;
        }

        public bool StopScanAction(UserControl Ctrl)
        {
            if (Ctrl == null)
                return false;

            string tname = Ctrl.GetType().Name;
            if (tname == "ScanControl")
            {
                ((ScanControl.ScanControl)Ctrl).Stop();
                return true;
            }

            return false;
        }

        /// <summary>
        /// The Stop flag goes straight to StopAfterEveryScan; the return value reports only that
        /// the control matched.
        /// </summary>
        public bool StopAfterScanAction(UserControl Ctrl, bool Stop)
        {
            if (Ctrl == null)
                return false;

            string tname = Ctrl.GetType().Name;
            if (tname == "ScanControl")
            {
                ((ScanControl.ScanControl)Ctrl).StopAfterEveryScan(Stop);
                return true;
            }

            return false;
        }

        /// <summary>
        /// IsRunning and IsScanRunning read two separate properties of the control. Both give false
        /// when there is no ScanControl.
        /// </summary>
        public bool IsRunning(UserControl Ctrl)
        {
            if ((Ctrl != null) && (Ctrl.GetType().Name == "ScanControl"))
                return ((ScanControl.ScanControl)Ctrl).IsRunning;
            return false;
        }

        public bool IsScanRunning(UserControl Ctrl)
        {
            if ((Ctrl != null) && (Ctrl.GetType().Name == "ScanControl"))
                return ((ScanControl.ScanControl)Ctrl).IsScanRunning;
            return false;
        }

        /// <summary>
        /// Opens the device connection through StartActivity, always passing false. StopConnection
        /// mirrors this with StopActivity(false).
        /// </summary>
        public bool StartConnection(UserControl Ctrl)
        {
            if (Ctrl == null)
                return false;

            string tname = Ctrl.GetType().Name;
            if (tname == "ScanControl")
            {
                ((ScanControl.ScanControl)Ctrl).StartActivity(false);
                return true;
            }

            return false;
        }

        public bool StopConnection(UserControl Ctrl)
        {
            if (Ctrl == null)
                return false;

            string tname = Ctrl.GetType().Name;
            if (tname == "ScanControl")
            {
                ((ScanControl.ScanControl)Ctrl).StopActivity(false);
                return true;
            }

            return false;
        }

        public bool SelectAll(UserControl Ctrl, bool Select)
        {
            if (Ctrl != null)
            {
                string tname = Ctrl.GetType().Name;
                if (tname == "ScanControl")
                {
                    ((ScanControl.ScanControl)Ctrl).SelectAll(Select);
                    return true;
                }
            }

            return false;
        }

        public bool IsScanEnabled(UserControl Ctrl)
        {
            if (Ctrl != null)
            {
                string tname = Ctrl.GetType().Name;
                if (tname == "ScanControl")
                {
                    return ((ScanControl.ScanControl)Ctrl).IsScanEnabled();
                }
            }

            return false;
        }

        /// <summary>
        /// Counts fall back to 0 when Ctrl is not a ScanControl, here and in GetNum.
        /// </summary>
        public int GetNumSelected(UserControl Ctrl)
        {
            if (Ctrl != null)
            {
                string tname = Ctrl.GetType().Name;
                if (tname == "ScanControl")
                {
                    return ((ScanControl.ScanControl)Ctrl).GetNumSelected();
                }
            }

            return 0;
        }

        public int GetNum(UserControl Ctrl)
        {
            if (Ctrl != null)
            {
                string tname = Ctrl.GetType().Name;
                if (tname == "ScanControl")
                {
                    return ((ScanControl.ScanControl)Ctrl).GetNum();
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns true whenever the range is forwarded, whatever the control does with Start, Stop
        /// and index.
        /// </summary>
        public bool SetRangeScan(UserControl Ctrl, double Start, double Stop, int index, bool checkedonly)
        {
            if (Ctrl != null)
            {
                string tname = Ctrl.GetType().Name;
                if (tname == "ScanControl")
                {
                    ((ScanControl.ScanControl)Ctrl).SetRangeScan(Start, Stop, index, checkedonly);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// -1 is the fallback for a missing control here and in the other frequency getters,
        /// GetMaxFreq through GetSelStepFreq.
        /// </summary>
        public int GetMinFreq(UserControl Ctrl, int index)
        {
            if (Ctrl != null)
            {
                string tname = Ctrl.GetType().Name;
                if (tname == "ScanControl")
                {
                    return ((ScanControl.ScanControl)Ctrl).GetMinFreq(index);
                }
            }

            return -1;
        }

        public int GetMaxFreq(UserControl Ctrl, int index)
        {
            if (Ctrl != null)
            {
                string tname = Ctrl.GetType().Name;
                if (tname == "ScanControl")
                {
                    return ((ScanControl.ScanControl)Ctrl).GetMaxFreq(index);
                }
            }

            return -1;
        }

        public int GetSelMinFreq(UserControl Ctrl, int index)
        {
            if (Ctrl != null)
            {
                string tname = Ctrl.GetType().Name;
                if (tname == "ScanControl")
                {
                    return ((ScanControl.ScanControl)Ctrl).GetSelMinFreq(index);
                }
            }

            return -1;
        }

        public int GetSelMaxFreq(UserControl Ctrl, int index)
        {
            if (Ctrl != null)
            {
                string tname = Ctrl.GetType().Name;
                if (tname == "ScanControl")
                {
                    return ((ScanControl.ScanControl)Ctrl).GetSelMaxFreq(index);
                }
            }

            return -1;
        }

        public int GetSelStepFreq(UserControl Ctrl, int index)
        {
            if (Ctrl != null)
            {
                string tname = Ctrl.GetType().Name;
                if (tname == "ScanControl")
                {
                    return ((ScanControl.ScanControl)Ctrl).GetSelStepFreq(index);
                }
            }

            return -1;
        }
        /// <summary>
        /// Unlike SetRangeScan, this returns the control's own result, so false can also come from
        /// the ScanControl itself.
        /// </summary>
        public bool SetSelStepFreq(UserControl Ctrl, int index, int stepHz)
        {
            if (Ctrl != null)
            {
                string tname = Ctrl.GetType().Name;
                if (tname == "ScanControl")
                {
                    return ((ScanControl.ScanControl)Ctrl).SetSelStepFreq(index, stepHz);
                }
            }

            return false;
        }
        /// <summary>
        /// Gives null rather than an empty list when there is no ScanControl, so callers must check
        /// for null.
        /// </summary>
        public List<List<int>> GetSteps(UserControl Ctrl)
        {
            if (Ctrl != null)
            {
                string tname = Ctrl.GetType().Name;
                if (tname == "ScanControl")
                {
                    return ((ScanControl.ScanControl)Ctrl).GetSteps();
                }
            }

            return null;
        }

        /// <summary>
        /// Ignores both arguments and always returns null; it does not consult the control.
        /// </summary>
        public object RefreshData(UserControl Ctrl, int index)
        {
            return null;
        }

        public object GetData(UserControl Ctrl, int index, int Type)
        {
            if (Ctrl != null)
            {
                string tname = Ctrl.GetType().Name;
                if (tname == "ScanControl")
                {
                    // The int Type is cast to the control's TypeDataSeries enum. The cast accepts
                    // any int, including one with no named member.
                    return ((ScanControl.ScanControl)Ctrl).GetData(index, (ScanControl.ScanControl.TypeDataSeries)Type);
                }
            }

            return null;
        }

        public void ClearData(UserControl Ctrl, int index)
        {
            if (Ctrl != null)
            {
                string tname = Ctrl.GetType().Name;
                if (tname == "ScanControl")
                {
                    ((ScanControl.ScanControl)Ctrl).ClearData(index);
                }
            }
        }

        /// <summary>
        /// GetDataMin and GetDataMax return whatever object the control gives, or null without a
        /// ScanControl.
        /// </summary>
        public object GetDataMin(UserControl Ctrl, int index)
        {
            if (Ctrl != null)
            {
                string tname = Ctrl.GetType().Name;
                if (tname == "ScanControl")
                {
                    return ((ScanControl.ScanControl)Ctrl).GetDataMin(index);
                }
            }

            return null;
        }

        public object GetDataMax(UserControl Ctrl, int index)
        {
            if (Ctrl != null )
            {
                string tname = Ctrl.GetType().Name;
                if(tname=="ScanControl")
                {
                    return ((ScanControl.ScanControl)Ctrl).GetDataMax(index);
                }
            }

            return null;
        }

        public string GetDataTitle(UserControl Ctrl, int index)
        {
            if (Ctrl != null)
            {
                string tname = Ctrl.GetType().Name;
                if (tname == "ScanControl")
                {
                    return ((ScanControl.ScanControl)Ctrl).GetDataTitle(index);
                }
            }

            // An empty title, not null, is the fallback.
            return "";
        }

        /// <summary>
        /// Selects the series by name and takes the frequency in MHz, whereas GetScanControl takes
        /// Hz.
        /// </summary>
        public bool SetFrequency(UserControl Ctrl, string SerieName, double FreqMhz)
        {
            if (Ctrl != null)
            {
                string tname = Ctrl.GetType().Name;
                if (tname == "ScanControl")
                {
                    return ((ScanControl.ScanControl)Ctrl).SetFrequency(SerieName, FreqMhz);
                }
            }

            return false;
        }

        public bool SetSelected(UserControl Ctrl, int index, bool selected)
        {
            if (Ctrl != null)
            {
                string tname = Ctrl.GetType().Name;
                if (tname == "ScanControl")
                {
                    return ((ScanControl.ScanControl)Ctrl).SetSelected(index, selected);
                }
            }

            return false;
        }

        public bool IsSelected(UserControl Ctrl, int index)
        {
            if (Ctrl != null)
            {
                string tname = Ctrl.GetType().Name;
                if (tname == "ScanControl")
                {
                    return ((ScanControl.ScanControl)Ctrl).IsSelected(index);
                }
            }

            return false;
        }

        public bool IsClicked(UserControl Ctrl, int index)
        {
            if (Ctrl != null)
            {
                string tname = Ctrl.GetType().Name;
                if (tname == "ScanControl")
                {
                    return ((ScanControl.ScanControl)Ctrl).IsClicked(index);
                }
            }

            return false;
        }
    };
}
