using System;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElriTec.Tests
{
    /// <summary>
    /// Tests of the driver through the stand-in SDK: each starts the service and stops it at the end.
    /// </summary>
    public class ElriTecTests : IDisposable
    {
        private const string IP = "127.0.0.2";
        private ElriTec driver = new ElriTec();

        public ElriTecTests()
        {
            Assert.True(driver.startService());
        }

        public void Dispose()
        {
            driver.stopService();
        }

        private static int Now()
        {
            return (int)(DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        [Fact]
        public void ConnectedDeviceIsKeptWithItsClockSetAndDroppedWhenItDisconnects()
        {
            BSSDK.Device device = BSSDK.ConnectDevice(IP, 1001, BSSDK.BS_DEVICE_TYPE_BIOENTRY_PLUS, "1.5");

            Assert.True(driver.checkConnect(IP));
            Assert.InRange(device.Clock, Now() - 5, Now());

            device.Disconnect();
            Assert.False(driver.checkConnect(IP));
        }
    }
}
