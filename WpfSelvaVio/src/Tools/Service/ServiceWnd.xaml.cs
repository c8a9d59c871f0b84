/*
 * Lists the connected devices that can run service tests and lets the user start a test on the
 * chosen one. Window_Loaded fills the device list. Changing SelectedDevice runs a static callback
 * that refills Tests and picks the first one. The StartService routed command can run only when a
 * supported test is selected. When it runs, it picks a dialog by device type: a warning followed
 * by transmitter calibration for MRK980, or a profile selection window for MTP60 and MTP61 behind
 * an optional password check.
 */
using DynamicData;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SeldeVo;
using SeldeVo.MRK980;
using SeldeVo.MTP60;
using SeldeVo.MTP61;
using Wpf_SelvaVio.Devices.MTP60.Service;
using Wpf_SelvaVio.Devices.MTP61.Service;
using Wpf_SelvaVio.Helper;
using Wpf_SelvaVio.MRK980.Service;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Tools.Service
{
    /// <summary>
    /// Interaction logic for ServiceWnd.xaml
    /// </summary>
    public partial class ServiceWnd : Window
    {
        /// <summary>
        /// The property-changed callback keeps Tests in step with the selected device.
        /// </summary>
        public static readonly DependencyProperty SelectedDeviceProperty = DependencyProperty.Register("SelectedDevice", typeof(ServiceDevice), typeof(ServiceWnd), new PropertyMetadata(OnSelectedDeviceChangedCallBack));
        public static readonly DependencyProperty SelectedTestProperty = DependencyProperty.Register("SelectedTest", typeof(ServiceTest), typeof(ServiceWnd));

        /// <summary>
        /// Backs the device list view, and CreateDevicesList refills it in place.
        /// </summary>
        private readonly ObservableCollection<ServiceDevice> _devices;

        public ServiceDevice SelectedDevice
        {
            get { return (ServiceDevice)GetValue(SelectedDeviceProperty); }
            set { SetValue(SelectedDeviceProperty, value); }
        }

        public ServiceTest SelectedTest
        {
            get { return (ServiceTest)GetValue(SelectedTestProperty); }
            set { SetValue(SelectedTestProperty, value); }
        }

        public ObservableCollection<ServiceTest> Tests { get; private set; } = new ObservableCollection<ServiceTest>();


        /// <summary>
        /// Runs on every change of SelectedDevice, including a change to null.
        /// </summary>
        private static void OnSelectedDeviceChangedCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ServiceWnd serviceWindow = d as ServiceWnd;
            if (serviceWindow != null)
            {
                // Tests are cleared first, so a null device, or one that is not an IServiceDevice,
                // leaves the test list empty.
                serviceWindow.Tests.Clear();

                ServiceDevice serviceDevice = e.NewValue as ServiceDevice;
                if (serviceDevice != null)
                {
                    IServiceDevice device = serviceDevice.Device as IServiceDevice;
                    if (device != null)
                    {
                        // Copies all of the device's tests, including any marked unsupported, and
                        // StartService_Enabled later filters those out.
                        serviceWindow.Tests.AddRange(device.AvailableTests);

                        // The first test becomes the default choice, so the start command can be
                        // enabled right away if that test is supported.
                        serviceWindow.SelectedTest = serviceWindow.Tests[0];
                    }
                }
            }
        }

        public ServiceWnd()
        {
            InitializeComponent();

            _devices = new ObservableCollection<ServiceDevice>();
            // The list is bound once to the collection, so later Clear and Add calls update the
            // view without rebinding.
            lvwDevices.ItemsSource = _devices;

            //Define Start Service Command
            CommandBinding cb = new CommandBinding(StartService, StartService_Executed, StartService_Enabled);
            // Connects the StartService routed command to its execute and can-execute handlers for
            // this window.
            CommandBindings.Add(cb);

            // No test is selected until a device is chosen, so the start command starts out
            // disabled.
            SelectedTest = null;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The window's own properties, such as Tests and SelectedTest, become the source for
            // its XAML bindings once it has loaded.
            DataContext = this;
            CreateDevicesList();
        }

        private void CreateDevicesList()
        {
            // A device is listed only if it implements IServiceDevice, the target supports
            // service, and at least one of its tests is supported.
            List<WDevice> connectedDevices = PluginMgr.GetConnectedDevices();
            _devices.Clear();
            foreach (WDevice device in connectedDevices)
            {
                IServiceDevice serDevice = device as IServiceDevice;
                if (serDevice != null)
                {
                    if (serDevice.IsServiceSupportedByTargetDevice)
                    {
                        if (serDevice.AvailableTests.Where(x => x.IsSupported).Count<ServiceTest>() > 0)
                        {
                            _devices.Add(new ServiceDevice(device));
                        }
                    }
                }
            }

            // Choosing the first entry gives the user a starting device, and the tests group stays
            // hidden when no device qualifies.
            if (lvwDevices.Items.Count > 0)
            {
                lvwDevices.SelectedIndex = 0;
                grpTests.Visibility = Visibility.Visible;
            }
            else
            {
                grpTests.Visibility = Visibility.Hidden;
            }
        }

        private void LvwDevices_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Passes the wheel movement on to the enclosing ScrollViewer. For example, a Delta of
            // 120 lowers the vertical offset by 120, which scrolls the outer view up.
            ScrollViewer scv = UI.TryFindParent<ScrollViewer>(lvwDevices);
            if (scv != null)
            {
                scv.ScrollToVerticalOffset(scv.VerticalOffset - e.Delta);
            }
            // The event is marked handled even when no parent ScrollViewer is found, so the list
            // never scrolls itself.
            e.Handled = true;
        }

        private void StartService_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (SelectedDevice != null)
            {
                WDevice device = SelectedDevice.Device;
                if (device != null)
                {
                    Window wnd = null;
                    // MRK980 devices ignore the selected test. The user must first confirm the
                    // warning dialog before the transmitter calibration window opens.
                    if (device is SeldeVo.MRK980.MRK980)
                    {
                        StartWarningWnd dlg = new StartWarningWnd()
                        {
                            Owner = this,
                            ShowInTaskbar = false,
                            WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        };

                        if (dlg.ShowDialog().Value)
                        {
                            wnd = new TransmitterCalibrationWnd()
                            {
                                Owner = this,
                                ShowInTaskbar = false,
                                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                Device = device as SeldeVo.MRK980.MRK980
                            };
                        }
                    }
                    else
                    {
                        SeldeVo.MTP60.MTP60 mtp60 = device as SeldeVo.MTP60.MTP60;
                        if (mtp60 != null)
                        {
                            // For MTP60 and MTP61, only the test with ID 0 opens a window, and it
                            // does so only after the password check passes. Any other ID leaves
                            // wnd null.
                            if (SelectedTest?.ID == 0)
                            {
                                if (CheckForTestAccess(SelectedTest))
                                {
                                    wnd = new Wpf_SelvaVio.Devices.MTP60.Service.SelectProfileWindow(mtp60)
                                    {
                                        Owner = this,
                                        ShowInTaskbar = false,
                                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                    };
                                }
                            }
                        }
                        else
                        {
                            SeldeVo.MTP61.MTP61 mtp61 = device as SeldeVo.MTP61.MTP61;
                            if (mtp61 != null)
                            {
                                if (SelectedTest?.ID == 0)
                                {
                                    if (CheckForTestAccess(SelectedTest))
                                    {
                                        wnd = new Wpf_SelvaVio.Devices.MTP61.Service.SelectProfileWindow(mtp61)
                                        {
                                            Owner = this,
                                            ShowInTaskbar = false,
                                            WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                        };
                                    }
                                }
                            }
                        }
                    }

                    // If no branch created a window, because the user declined or was refused or
                    // the device is of another type, the command does nothing further.
                    if (wnd != null)
                    {
                        wnd.ShowDialog();
                    }
                }
            }
        }

        private bool CheckForTestAccess(ServiceTest test)
        {
            bool checkIsOk = false;

            // A test with a null or empty password is allowed without a prompt.
            if (!string.IsNullOrEmpty(test.Password))
            {
                var pswWnd = new ServicePasswordWindow()
                {
                    Owner = this,
                    ShowInTaskbar = false,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                // Cancelling the password dialog returns false without showing any message.
                if ((pswWnd.ShowDialog()).Value)
                {
                    // string.Equals compares ordinally, so the password check is case-sensitive.
                    if (string.Equals(pswWnd.Password, SelectedTest.Password))
                    {
                        checkIsOk = true;
                    }
                    else
                    {
                        MyMessageBox.Show($"Password not valid.", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                }
            }
            else
            {
                checkIsOk = true;
            }
            return checkIsOk;
        }

        private void StartService_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // This is re-evaluated as the command system queries it, so the start control tracks
            // the current device and test.
            e.CanExecute = (SelectedDevice != null) && (SelectedTest != null) && SelectedTest.IsSupported;
        }

        //Define Command
        public static RoutedCommand StartService = new RoutedCommand();

    }
}
