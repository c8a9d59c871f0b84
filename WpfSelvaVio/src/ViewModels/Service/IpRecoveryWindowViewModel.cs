/*
 * View model for a window that assigns a new IPv4 address to a device found by its MAC address,
 * using broadcast commands. The MAC and IP text are validated after 500 ms without changes, and
 * the results drive both the IDataErrorInfo indexer and whether the command can run. The command
 * steps OpState through Idle, Connected, Login, SetIp, Reboot and Success, with fixed delays and
 * an Error check between steps. The device manager's error event and any exception set OpState to
 * Error and store the message. A subscription on OpState turns each state into status text and a
 * brush.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Linq;
using System.Text;
using System.Windows.Media;
using System.Threading.Tasks;
using Norberio.Tibbo;
using Norberio.Physical.Net;
using System.Net;
using System.Reactive;
using System.Reactive.Linq;
using System.ComponentModel;
using System.Text.RegularExpressions;
using SeldeVo;

namespace Wpf_SelvaVio.ViewModels.Service
{
    public class IpRecoveryWindowViewModel : ViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// Accepts exactly six two-digit hex pairs joined by hyphens, e.g. "00-1A-2B-3C-4D-5E";
        /// colon separators or single-digit pairs fail.
        /// </summary>
        const string MAC_REGEX_RULE = @"^([0-9A-Fa-f]{2}-){5}[0-9A-Fa-f]{2}$";

        /// <summary>
        /// Written by the error handler and the catch block before OpState becomes Error, so the
        /// Error case of the status subscription can show it.
        /// </summary>
        private string _tibboErrorResponse;
        public ReactiveCommand<Unit, Unit> ConfirmIpAssignCommand { get; private set; }

        /// <summary>
        /// Object-level validation is never reported; errors come only per property through the
        /// indexer.
        /// </summary>
        public string Error => null;

        [Reactive]
        public string MacAddress { get; set; }

        [Reactive]
        public string IpAddress { get; set; }

        [Reactive]
        public bool IsMacAddressValid { get; private set; }

        [Reactive]
        public bool IsIpAddressValid { get; private set; }
        
        [Reactive]
        public RecoveryAssignIpState OpState { get; private set; }

        [Reactive]
        public string RunningInfo { get; private set; }

        [Reactive]
        public SolidColorBrush InfoForegroundBrush { get; private set; }

        /// <summary>
        /// Holds the last message from UpdateIpAddressIsValid; the indexer calls that method first
        /// and then returns this value.
        /// </summary>
        private string _ipError = "";

        public IpRecoveryWindowViewModel()
        {
            // Because of the throttle, IsMacAddressValid and the command's can-execute only catch
            // up 500 ms after the user stops typing.
            this.WhenAnyValue(x => x.MacAddress)
                    .DistinctUntilChanged()
                    .Throttle(TimeSpan.FromMilliseconds(500))
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(x =>
                    {
                        IsMacAddressValid = UpdateMacAddressIsValid(x);
                    });
            this.WhenAnyValue(x => x.IpAddress)
                  .DistinctUntilChanged()
                  .Throttle(TimeSpan.FromMilliseconds(500))
                  .ObserveOn(RxApp.MainThreadScheduler)
                  .Subscribe(x =>
                  {
                      IsIpAddressValid = UpdateIpAddressIsValid(x);
                  });
            this.WhenAnyValue(x => x.OpState)
                  .ObserveOn(RxApp.MainThreadScheduler)
                  .Subscribe(x =>
                  {
                      StringBuilder sb = new StringBuilder();
                      // Starts from the application's default foreground brush, and only Success
                      // and Error replace it. Idle and Connected have no case, so they clear the
                      // text.
                      SolidColorBrush brush = (SolidColorBrush)System.Windows.Application.Current.Resources["ForegroundControlBrush"];
                      switch (x)
                      {
                          case RecoveryAssignIpState.Login:
                              sb.Append("Logged to device.");
                              break;
                          case RecoveryAssignIpState.SetIp:
                              sb.Append("Assigned new IP to device.");
                              break;
                          case RecoveryAssignIpState.Reboot:
                              sb.Append("ETH interface is rebooting. Please wait...");
                              break;
                          case RecoveryAssignIpState.Success:
                              sb.AppendLine("IP assign operation completed.");
                              sb.Append("Please run new discover devices to check the outcome of the operation.");
                              brush = System.Windows.Media.Brushes.LightGreen;
                              break;
                          case RecoveryAssignIpState.Error:
                              sb.AppendLine("Error occurred on IP assign procedure:");
                              // Reads the message stored just before OpState was set to Error.
                              sb.Append(_tibboErrorResponse);
                              brush = System.Windows.Media.Brushes.Red;
                              break;
                          default:
                              break;
                      }
                      RunningInfo = sb.ToString();
                      InfoForegroundBrush = brush;
                  });
            ConfirmIpAssignCommand = ReactiveCommand.CreateFromTask(
                async () =>
                {
                    TibboMgr tibboMgr = new TibboMgr();
                    tibboMgr.ErrorResp += OnTibboMgrError;
                    // Resetting to Idle clears the old status. Without it, a leftover Error would
                    // stop the sequence at the first check.
                    OpState = RecoveryAssignIpState.Idle;
                    try
                    {
                        // Turns hex pairs into dotted decimal for the device manager, e.g.
                        // "00-1A-FF-01-02-03" becomes "0.26.255.1.2.3". If there are not six
                        // parts, nothing is sent and the state stays Idle.
                        string[] splittedMac = MacAddress.Split('-');
                        if (splittedMac.Length == 6)
                        {
                            StringBuilder sb = new StringBuilder();
                            for (int i = 0; i < 6; i++)
                            {
                                sb.Append(Convert.ToInt32(splittedMac[i], 16).ToString());
                                if (i < 5)
                                {
                                    sb.Append(".");
                                }
                            }
                            string mac = sb.ToString();

                            // Targets the limited broadcast address from the local interface IP
                            // held by DevicesManager, so the device is reached by MAC even if its
                            // current IP is unusable.
                            tibboMgr.Connect(IPAddress.Broadcast, IPAddress.Parse(DevicesManager.Instance.LocalIp), mac);
                            OpState = RecoveryAssignIpState.Connected;

                            // Each delay gives the device time to reply. An error reply raised
                            // through ErrorResp during the wait sets OpState to Error, and the
                            // check then ends the sequence, while the finally block still runs.
                            await Task.Delay(200);
                            if (OpState == RecoveryAssignIpState.Error) return;
                            tibboMgr.SendCmd_BroadcastLogin("");
                            OpState = RecoveryAssignIpState.Login;

                            await Task.Delay(200);
                            if (OpState == RecoveryAssignIpState.Error) return;
                            tibboMgr.SendCmd_WriteIpBroadcast(IPAddress.Parse(IpAddress));
                            OpState = RecoveryAssignIpState.SetIp;

                            await Task.Delay(500);
                            if (OpState == RecoveryAssignIpState.Error) return;
                            tibboMgr.SendCmd_BroadcastReboot();
                            OpState = RecoveryAssignIpState.Reboot;

                            // The longest wait covers the reboot of the device's Ethernet
                            // interface before Success is reported.
                            await Task.Delay(4000);
                            if (OpState == RecoveryAssignIpState.Error) return;
                            OpState = RecoveryAssignIpState.Success;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Parse failures, such as an unparsable LocalIp or IpAddress, are shown in
                        // the status text with the exception message.
                        _tibboErrorResponse = ex.Message;
                        OpState = RecoveryAssignIpState.Error;
                    }
                    finally
                    {
                        // Runs on every exit, including the early returns, so the handler is
                        // detached and the connection closed.
                        tibboMgr.ErrorResp -= OnTibboMgrError;
                        ((NetDevFinder)tibboMgr).Disconnect();
                        tibboMgr = new TibboMgr();
                    }
                },
                this.WhenAnyValue(x => x.IsMacAddressValid, x => x.IsIpAddressValid, x => x.OpState, (a, b, c) =>
                {
                    // Requires both inputs to be valid and OpState to be none of Connected, SetIp
                    // or Reboot.
                    if ((a && b) && c != RecoveryAssignIpState.Connected &&
                    c != RecoveryAssignIpState.SetIp &&
                    c != RecoveryAssignIpState.Reboot)
                    {
                        return true;
                    }
                    return false;
                }));
        }

        private void OnTibboMgrDataChanged(object sender, TibboMgr.DataChangedEventArgs e)
        {
            System.Diagnostics.Trace.WriteLine($"{e.Cmd}, {e.SettingsID}");
        }

        /// <summary>
        /// Builds a message from the sent and received data, e.g. "TX: …. RX: ….", before setting
        /// Error so the status text shows it.
        /// </summary>
        private void OnTibboMgrError(object sender, TibboMgr.ErrorRespEventArgs e)
        {
            _tibboErrorResponse = $"TX: {e.TxMSg}. RX: {e.RxMg}.";
            OpState = RecoveryAssignIpState.Error;
        }

        /// <summary>
        /// Called by WPF for each bound property. It validates the current text right away instead
        /// of using the throttled flags.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (columnName == nameof(this.MacAddress) &&
                    !UpdateMacAddressIsValid(MacAddress))
                {
                    return "Invalid MAC address format";
                }
                if (columnName == nameof(this.IpAddress) &&
                    !UpdateIpAddressIsValid(IpAddress))
                {
                    return _ipError;
                }
                return null;
            }
        }

        private bool UpdateMacAddressIsValid(string value)
        {
            // A null value is treated as empty, which fails the pattern.
            return Regex.IsMatch(value ?? "", MAC_REGEX_RULE);
        }
        private bool UpdateIpAddressIsValid(string value)
        {
            try
            {
                // Four parts are required before parsing because IPAddress.Parse also accepts
                // short forms, e.g. "10.1" parses as 10.0.0.1. A null value throws here and ends
                // as an invalid format.
                int parts = value.Split('.').Length;

                if (parts == 4)
                {
                    var ip = IPAddress.Parse(value);

                    var ipBytes = ip.GetAddressBytes();

                    if (ipBytes != null && ipBytes.Length == 4)
                    {
                        if (ipBytes[0] == 0)
                        {
                            _ipError = "IP address can't be 0.X.X.X";
                            return false;
                        }
                        if (ip.ToString() == IPAddress.Any.ToString())
                        {
                            _ipError = "IP address can't be 0.0.0.0";
                            return false;
                        }
                        // Rejects the limited broadcast address, which the command already uses as
                        // its destination.
                        if (ip.ToString() == IPAddress.Broadcast.ToString())
                        {
                            _ipError = "IP address can't be 255.255.255.255";
                            return false;
                        }
                        // The address passes only if it is IPv4, and this clears the previous
                        // message.
                        if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            _ipError = "";
                            return true;
                        }
                    }
                }
            }
            catch
            { }

            // Reached on a wrong part count, a parse exception or a non-IPv4 result.
            _ipError = "Invalid IPv4 address format";
            return false;
        }
    }
}
