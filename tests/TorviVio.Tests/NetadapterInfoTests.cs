/*
 * Checks that an adapter's MAC address prints as two uppercase hex digits per byte,
 * dash-separated, keeping leading zeros like 02.
 */
using System.Net.NetworkInformation;
using Xunit;

namespace TorviVio.Tests
{
    public class NetadapterInfoTests
    {
        [Fact]
        public void MacTakesTwoDigitsAByte()
        {
            NetadapterInfo info = new NetadapterInfo("eth0");
            info.setMacAddress(PhysicalAddress.Parse("02-FC-00-00-00-01"));
            Assert.Equal("02-FC-00-00-00-01", info.MacAddress);
        }
    }
}
