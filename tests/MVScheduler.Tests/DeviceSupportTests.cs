/*
 * Runs Global.IsDeviceSupported and Global.IsOnlineDevice over a table of device type code and
 * revision pairs.
 */
using Xunit;

namespace MVScheduler.Tests
{
    /// <summary>
    /// Which AMS devices the scheduler offers and which run meter verification online.
    /// </summary>
    public class DeviceSupportTests
    {
        /// <summary>
        /// Several supported codes appear twice, once at a revision that is not online and once at
        /// the next revision, which is (36 gives false at 5 and true at 6). Code 7972 is checked
        /// only at revision 0, and code 40 is neither supported nor online.
        /// </summary>
        [Theory]
        [InlineData(36, 5, true, false)]
        [InlineData(36, 6, true, true)]
        [InlineData(52, 3, true, false)]
        [InlineData(52, 4, true, true)]
        [InlineData(65, 7, true, false)]
        [InlineData(65, 8, true, true)]
        [InlineData(7972, 0, true, true)]
        [InlineData(8192, 5, true, false)]
        [InlineData(8192, 6, true, true)]
        [InlineData(40, 9, false, false)]
        public void SupportAndOnlineRevisionByDeviceType(int deviceTypeCode, int revision, bool supported, bool online)
        {
            Assert.Equal(supported, Global.IsDeviceSupported(deviceTypeCode));
            Assert.Equal(online, Global.IsOnlineDevice(deviceTypeCode, revision));
        }
    }
}
