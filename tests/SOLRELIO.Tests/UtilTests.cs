/*
 * Round-trips a plain public class and UploadDataItem through the XML serializers, then checks
 * HiPerfTimer: a new timer counts as expired, Start arms it for the given interval, and Stop
 * expires it at once.
 */
using System.Threading;
using SOLRELIO.Client;
using SOLRELIO.Util;
using Xunit;

namespace SOLRELIO.Tests
{
    public class UtilTests
    {
        /// <summary>
        /// Public, with public get/set properties, as the XML serializer needs in order to build
        /// and fill it.
        /// </summary>
        public class Reading
        {
            public string Name { get; set; }
            public float Value { get; set; }
        }

        [Fact]
        public void SerializerRoundTripsAType()
        {
            string xml = Serializer<Reading>.SerializeObject(new Reading { Name = "Density", Value = 997.5f });
            Reading back = Serializer<Reading>.DeserializeObject(xml);
            Assert.Equal("Density", back.Name);
            Assert.Equal(997.5f, back.Value);
        }

        [Fact]
        public void UploadDataItemRoundTripsThroughItsSerializer()
        {
            string xml = new UploadDataItem { name = "Density" }.Serialize();
            UploadDataItem back;
            Assert.True(UploadDataItem.Deserialize(xml, out back));
            Assert.Equal("Density", back.name);
            // The name must survive both UploadDataItem's own Serialize/Deserialize and the
            // generic Serializer.
            Assert.Equal("Density", Serializer<UploadDataItem>.DeserializeObject(Serializer<UploadDataItem>.SerializeObject(back)).name);
        }

        [Fact]
        public void HiPerfTimerExpiresAfterItsInterval()
        {
            HiPerfTimer timer = new HiPerfTimer();
            Assert.True(timer.IsExpired);
            timer.Start(200);
            Assert.False(timer.IsExpired);
            // The 300 ms sleep outlasts the interval of 200 given to Start by a margin, so the
            // check does not hinge on how precise the sleep is.
            Thread.Sleep(300);
            Assert.True(timer.IsExpired);
            timer.Start(10000);
            timer.Stop();
            Assert.True(timer.IsExpired);
        }
    }
}
