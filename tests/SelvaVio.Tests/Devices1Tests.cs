using System;
using System.Net;
using Wpf_SelvaVio;
using Xunit;

namespace SelvaVio.Tests
{
    public class Devices1Tests
    {
        [Fact]
        public void IpWrittenByTheLbc61PageReadsBackAsTheSameAddress()
        {
            // LBC61 ParamInfo writes BitConverter.ToUInt32(ip.GetAddressBytes()) and shows IpFromUint32 of the value read back.
            uint value = BitConverter.ToUInt32(IPAddress.Parse("192.168.10.201").GetAddressBytes(), 0);
            Assert.Equal("192.168.10.201", DataConverter.IpFromUint32(value).ToString());
        }

        [Fact]
        public void MacWithoutSeparatorsIsShownAsColonPairs()
        {
            Assert.Equal("00:11:AA:BB:CC:DD", DataConverter.MacFromStringNoSeparators("0011AABBCCDD"));
        }
    }
}
