/*
 * Tests that devices publish Ember+ parameters through the shared EmberPlusServer.Instance and
 * exchange values with it in both directions. TestDevice builds a small tree when it is attached,
 * forwards device-side updates to the provider, and records consumer writes in a blocking queue
 * that the tests wait on. Two tests drive a real MTK952 on a StandIn unit and go through the
 * settings' ApplyTo instead of StartServer. The server is one shared instance, so every test stops
 * it in a finally block. Otherwise a running provider or an attached device would carry over into
 * the next test.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using EmberPlusProviderClassLib;
using EmberPlusProviderClassLib.EmberHelpers;
using EmberPlusProviderClassLib.Model;
using EmberPlusProviderClassLib.Model.Parameters;
using Norberio.EmberPlusServer;
using Norberio.Physical;
using SeldeVo;
using SeldeVo.MTK952;
using Xunit;
using Node = EmberPlusProviderClassLib.Model.Node;

namespace SelvaVio.Tests
{
    public class EmberPlusServerTests
    {
        /// <summary>
        /// Passes fixed base arguments so that TestDevice can give itself a main processor. No unit
        /// lies behind it.
        /// </summary>
        class TestProcessor : Processor
        {
            public TestProcessor(WDevice device)
                : base(device, ConnectionData.ApplicationProtocol.NETv21, new byte[] { 1 }, new List<DeviceMemory>(), WDevice.Endianness.Little, WDevice.Device.MFL)
            {
            }
        }

        /// <summary>
        /// Publishes one channel node with a writable "gain" and a streamed "level", as the device
        /// classes do, and records what a consumer writes.
        /// </summary>
        class TestDevice : WDevice, IEmberPlusDevice
        {
            /// <summary>
            /// Set during attach. The tests use it to look elements up by path and to send consumer
            /// writes.
            /// </summary>
            public EmberPlusProvider Provider;
            /// <summary>
            /// Each entry is (channel, name, value) as UpdateOnDevice receives it. Blocking, so a
            /// test can wait with a timeout for a write to arrive.
            /// </summary>
            public readonly BlockingCollection<Tuple<int, string, object>> Written = new BlockingCollection<Tuple<int, string, object>>();

            public TestDevice()
            {
                _mainProc = new TestProcessor(this);
            }

            public event EventHandler EmberPlusDetachRequired;
            public bool AttchRequired { get; set; }
            public IEmberPlusDeviceProvider EmberPlusDeviceProvider => EmberPlusServer.Instance;
            public void AttachToProvider() => EmberPlusDeviceProvider.AttachDevice(this);
            public void DetachFromProvider() => EmberPlusDeviceProvider.DetachDevice(this);
            public void RequestDetach() => EmberPlusDetachRequired?.Invoke(this, EventArgs.Empty);

            /// <summary>
            /// Builds root, then channel 0, then its parameters, all under the provider's root. The
            /// returned Children map (channel to name to element) is what UpdateParameter(channel,
            /// name, …) is resolved against. The keys "gain" and "level" must therefore match the
            /// names the test passes.
            /// </summary>
            public DeviceSubscriptionData ExecuteAttachToProvider(EmberPlusProvider provider, int id, Func<string, int, string, int, string> funcCreateIdentifier)
            {
                Provider = provider;
                // With id 0, and names formed as the GainPath and LevelPath constants show, the
                // root becomes "Dev_000_root".
                var root = new Node(id, provider.ProviderRoot, funcCreateIdentifier("Dev", id, "root", -1));
                var ch = new Node(0, root, funcCreateIdentifier("Dev", id, "Ch", 0));
                // Parameter number 1, not writable, value 0, range 0 to 100.
                var level = ch.AddIntegerParameter(1, funcCreateIdentifier("Dev", id, "level", 0), provider, false, 0, 0, 100, "Level");
                // Marks level as streamed. The first test shows that such a parameter takes device
                // updates only while IsSubscribed is true.
                level.StreamIdentifier = 1;
                return new DeviceSubscriptionData
                {
                    Root = root,
                    Children = new Dictionary<int, Dictionary<string, Element>>
                    {
                        { 0, new Dictionary<string, Element>
                            {
                                { "gain", ch.AddIntegerParameter(0, funcCreateIdentifier("Dev", id, "gain", 0), provider, true, 5, 0, 10, "Gain") },
                                { "level", level },
                            }
                        }
                    }
                };
            }

            /// <summary>
            /// Device-to-tree direction: goes through the server, which finds the element from this
            /// device's subscription data.
            /// </summary>
            public void UpdateParameter<T>(int channel, string name, T value) => EmberPlusDeviceProvider.UpdateParameter(this, channel, name, value);

            /// <summary>
            /// Tree-to-device direction: the provider calls this with the value already converted
            /// to the parameter's type.
            /// </summary>
            public void UpdateOnDevice<T>(int channel, string name, T value) => Written.Add(Tuple.Create(channel, name, (object)value));
        }

        /// <summary>
        /// These paths assume the first device attached to a freshly started server gets id 0.
        /// </summary>
        const string GainPath = "Dev_000_root/Dev_000_Ch_000/Dev_000_gain_000";
        const string LevelPath = "Dev_000_root/Dev_000_Ch_000/Dev_000_level_000";

        /// <summary>
        /// Starts the server before attaching. Attaching while it is stopped does not attach, as
        /// the MTK952 test that starts the provider later shows.
        /// </summary>
        static TestDevice StartAndAttach()
        {
            EmberPlusServer.Instance.StartServer();
            var device = new TestDevice();
            device.AttachToProvider();
            return device;
        }

        [Fact]
        public void AttachedDeviceShowsParametersAndItsUpdatesReachTheTree()
        {
            try
            {
                var device = StartAndAttach();
                var gain = Assert.IsType<IntegerParameter>(device.Provider.GetElement(GainPath));
                Assert.Equal(5L, gain.Value);

                // A long is passed because the parameter holds long values. The int in the next
                // step is passed to show the mismatch.
                device.UpdateParameter(0, "gain", 7L);
                Assert.Equal(7L, gain.Value);

                // A value of another type than the parameter's is ignored.
                device.UpdateParameter(0, "gain", 8);
                Assert.Equal(7L, gain.Value);

                // A streamed parameter follows the device only while a consumer subscribes.
                var level = (IntegerParameter)device.Provider.GetElement(LevelPath);
                device.UpdateParameter(0, "level", 40L);
                // The value stays at the initial 0 because nothing has subscribed yet.
                Assert.Equal(0L, level.Value);
                level.IsSubscribed = true;
                device.UpdateParameter(0, "level", 40L);
                Assert.Equal(40L, level.Value);
            }
            finally
            {
                EmberPlusServer.Instance.StopServer();
            }
        }

        [Fact]
        public void ConsumerWriteReachesDeviceInParameterType()
        {
            try
            {
                var device = StartAndAttach();

                // The consumer sends text. The expected tuple below shows it arriving as the long
                // 9L for channel 0, name "gain".
                device.Provider.WriteFromConsumer(GainPath, "9");

                // Waits up to 5000 ms, so the test also passes if the write reaches the device
                // later than the call returns.
                Assert.True(device.Written.TryTake(out var written, 5000));
                Assert.Equal(Tuple.Create(0, "gain", (object)9L), written);
            }
            finally
            {
                EmberPlusServer.Instance.StopServer();
            }
        }

        /// <summary>
        /// The provider the user settings enable serves an MTK952 on the device stand-in, attached as
        /// its "Ember+ monitoring" page applies it: a transmitter's name read from the unit is in the
        /// tree, and a consumer's write of it reaches the unit. Disabled, the provider stops.
        /// </summary>
        [Fact]
        public void ProviderEnabledInTheSettings_ServesAnMtk952_WhoseNameAConsumerWrites()
        {
            // ApplyTo with IsProviderEnabled true starts the server. Set to false later, it stops
            // the server and detaches the device.
            var settings = new Wpf_SelvaVio.EmberPlusData { IsProviderEnabled = true };
            using (var standIn = new DeviceStandIn.StandIn("MTK952_PLUS", 0, null))
            {
                var device = (SeldeVo.MTK952.MTK952)DeviceStandInTests.Discover(standIn);
                DeviceStandInTests.ConnectMtk952(device);
                try
                {
                    settings.ApplyTo(EmberPlusServer.Instance, new[] { device });
                    device.AttachToProvider();
                    // The provider is private to EmberPlusServer and is read by reflection from
                    // the field "_provider". Renaming that field breaks this test.
                    var provider = (EmberPlusProvider)typeof(EmberPlusServer).GetField("_provider", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(EmberPlusServer.Instance);
                    // The device gets id 001 here, and its names start with the model string, so
                    // the path follows whatever DeviceModel.ToString() returns.
                    string dn = device.DeviceModel.ToString(), path = $"{dn}_001_root/{dn}_001_TX_1_001/{dn}_001_tx_name_001";
                    var name = Assert.IsType<StringParameter>(provider.GetElement(path));
                    Assert.Equal("TX2", name.Value);

                    provider.WriteFromConsumer(path, "STAGE");
                    // Polls because the write has to travel to the unit and back before the
                    // transmitter's Name changes.
                    DeviceStandInTests.WaitFor(() => device.GetTransmitter(FSProc.TX.TX1).Name.Value == "STAGE");

                    settings.IsProviderEnabled = false;
                    settings.ApplyTo(EmberPlusServer.Instance, new[] { device });
                    Assert.False(EmberPlusServer.Instance.IsRunning);
                    Assert.False(EmberPlusServer.Instance.IsDeviceAttached(device));
                }
                finally
                {
                    EmberPlusServer.Instance.StopServer();
                    device.Disconnect();
                }
            }
        }

        /// <summary>
        /// A unit of the program whose EMBER+ page was applied while the provider was off is
        /// attached once the settings start the provider (the main window hands it its units).
        /// </summary>
        [Fact]
        public void Mtk952AppliedWhileTheProviderWasOff_IsServedOnceTheSettingsStartIt()
        {
            using (var standIn = new DeviceStandIn.StandIn("MTK952_PLUS", 0, null))
            {
                var device = (SeldeVo.MTK952.MTK952)DeviceStandInTests.Discover(standIn);
                DeviceStandInTests.ConnectMtk952(device);
                try
                {
                    // The server is not running yet, so this attach does nothing, as the next
                    // assertion checks.
                    device.AttachToProvider();
                    Assert.False(EmberPlusServer.Instance.IsDeviceAttached(device));

                    // ApplyTo is handed the device list, and attaches those devices once it starts
                    // the provider.
                    new Wpf_SelvaVio.EmberPlusData { IsProviderEnabled = true }.ApplyTo(EmberPlusServer.Instance, new[] { device });

                    Assert.True(EmberPlusServer.Instance.IsDeviceAttached(device));
                }
                finally
                {
                    EmberPlusServer.Instance.StopServer();
                    device.Disconnect();
                }
            }
        }

        [Fact]
        public void DeviceAskingDetachLeavesTheTree()
        {
            try
            {
                var device = StartAndAttach();
                Assert.True(EmberPlusServer.Instance.IsDeviceAttached(device));

                // Raises EmberPlusDetachRequired. The server handles it by detaching the device,
                // which also removes its elements from the tree.
                device.RequestDetach();

                Assert.False(EmberPlusServer.Instance.IsDeviceAttached(device));
                Assert.Null(device.Provider.GetElement(GainPath));
            }
            finally
            {
                EmberPlusServer.Instance.StopServer();
            }
        }
    }
}
