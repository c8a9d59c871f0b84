/*
 * Checks that Settings saved to a directory are read back by a new Settings on the same directory,
 * including the per-interface address map. It also checks that Global.GetSelectedNetworkInterface
 * picks the interface whose description is in that map, and otherwise falls back to the first
 * running non-loopback interface with an address.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using Wpf_SelvaVio.Classes;
using Xunit;

namespace SelvaVio.Tests
{
    public class WpfSelvaVioTests
    {
        [Fact]
        public void SettingsSavedAreReadBackAtStart()
        {
            string dir = Path.Combine(Path.GetTempPath(), "SelvaVioSettingsTest");
            // A folder left from an earlier run is removed, so loading starts only from what this
            // test saves.
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            try
            {
                var settings = new Settings(dir);
                settings.MainFormSize = new System.Drawing.Size(1280, 720);
                settings.MainFormMaximized = true;
                settings.MainFormLocation = new System.Drawing.Point(10, 20);
                // The eth1 entry has an empty address, which tests how an empty value is stored
                // and read back.
                settings.NetsIFDescr = new Dictionary<string, string> { { "eth0", "127.0.0.1" }, { "eth1", "" } };
                settings.Save();

                var loaded = new Settings(dir);
                Assert.Equal(new System.Drawing.Size(1280, 720), loaded.MainFormSize);
                Assert.True(loaded.MainFormMaximized);
                Assert.Equal(new System.Drawing.Point(10, 20), loaded.MainFormLocation);
                Assert.Equal("127.0.0.1", loaded.NetsIFDescr["eth0"]);
                Assert.Equal("0.0.0.0", loaded.NetsIFDescr["eth1"]);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void DiscoveryInterface_IsTheOneTheSettingsName_ElseTheFirstRunningIPv4NonLoopback()
        {
            NetworkInterface[] netIfs = NetworkInterface.GetAllNetworkInterfaces();
            // First throws if the machine has no loopback interface, so the test needs one.
            NetworkInterface loopback = netIfs.First(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback);
            // The map is keyed by interface Description, and Name is compared only to identify the
            // chosen interface.
            var named = new Dictionary<string, string> { { loopback.Description, "127.0.0.1" } };
            Assert.Equal(loopback.Name, Global.GetSelectedNetworkInterface(named)?.Name);

            // expected may be null on a machine with no such interface. The ?.Name comparisons
            // then require the method to return null too.
            NetworkInterface expected = netIfs.FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up
                && n.NetworkInterfaceType != NetworkInterfaceType.Loopback && Global.GetIPAddressFromNetIf(n).Count > 0);
            Assert.Equal(expected?.Name, Global.GetSelectedNetworkInterface(new Dictionary<string, string>())?.Name);
            // A description that matches no adapter falls back the same way as an empty map.
            Assert.Equal(expected?.Name, Global.GetSelectedNetworkInterface(new Dictionary<string, string> { { "no such adapter", "0.0.0.0" } })?.Name);
        }
    }
}
