/*
 * Checks the value behavior of StatusCode, the typed keys of DeviceIdentity and the parsing
 * helpers of NamedProperties, using in-memory values only.
 */
using System.Collections.Generic;
using SOLRELIO.Common;
using Xunit;

namespace SOLRELIO.Tests
{
    public class CommonTests
    {
        [Fact]
        public void StatusCodeGoodAndBadAreFreshInstances()
        {
            // Good must return a new instance on each access, so setting this copy to 5101 leaves
            // a later Good at code 0.
            StatusCode good = StatusCode.Good;
            good.Code = 5101;
            Assert.Equal(0, StatusCode.Good.Code);
            Assert.Equal(5100, (int)StatusCode.Bad);
            StatusCode fromInt = 5101;
            Assert.Equal(5101, fromInt.Code);
            // Null comparison and IsGood must handle a null status without throwing; null counts
            // as not good.
            StatusCode none = null;
            Assert.True(none == null);
            Assert.False(StatusCode.IsGood(none));
        }

        [Fact]
        public void StatusCodeIsErrorFollowsClassification()
        {
            Assert.False(StatusCode.IsError(StatusCode.Good));
            Assert.True(StatusCode.IsError(StatusCode.Bad));
            // Code 16 with no classification is an error, while code 8 marked Warning is not. A
            // null status is neither good nor an error.
            Assert.True(StatusCode.IsError(new StatusCode(16)));
            Assert.False(StatusCode.IsError(new StatusCode(8) { Classification = "Warning" }));
            Assert.True(StatusCode.IsError(new StatusCode(new ErrorDefinition { Code = 7, Classification = "Error", Message = "res_in_write_protect_mode" })));
            Assert.False(StatusCode.IsError(null));
        }

        [Fact]
        public void DeviceIdentityKeepsTypedPropertiesUnderTheirKeys()
        {
            DeviceIdentity identity = new DeviceIdentity(new Dictionary<string, string> { { "CONNECTION_TYPE", "dpi.SnapOn.Hart" } });
            identity.Address = 5;
            // 0x29 is stored as the decimal string "41". SoftwareRevision maps to the VERSION key
            // and VendorCode to VENDOR.
            identity.DeviceTypeCode = 0x29;
            identity.SoftwareRevision = 6;
            identity.VendorCode = 38;
            Assert.Equal("5", identity["ADDRESS"]);
            Assert.Equal("41", identity["DEVICE_TYPE_CODE"]);
            Assert.Equal("6", identity["VERSION"]);
            Assert.Equal("38", identity["VENDOR"]);
            Assert.Equal("dpi.SnapOn.Hart", identity.ConnectionType);
            // Writing the string key updates the typed property, so both views share one store.
            identity["ADDRESS"] = "7";
            Assert.Equal(7, identity.Address);
            Assert.Equal(string.Empty, identity.GetFailSafeString("PORT"));
        }

        [Fact]
        public void NamedPropertiesSplitAndAddressSets()
        {
            // Entries split on ';' and surrounding spaces are trimmed. "broken" has no '=' and is
            // dropped, leaving two entries, which ToString rejoins with ';' and no spaces.
            NamedProperties properties = NamedProperties.Split("DataType=Float; ModbusAddress=247;broken");
            Assert.Equal(2, properties.Count);
            Assert.Equal("247", properties["ModbusAddress"]);
            Assert.Equal("DataType=Float;ModbusAddress=247", NamedProperties.ToString(properties));
            // Ranges are inclusive, so "0-2" expands to 0, 1, 2, and then 5 is appended.
            Assert.Equal(new List<int> { 0, 1, 2, 5 }, NamedProperties.ToList("0-2,5"));
        }
    }
}
