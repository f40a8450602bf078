/*
 * Packs each Parameter data type into bytes and checks them against a fixed table, then unpacks
 * those bytes into a fresh Parameter with the same DataType and Length and checks the typed value
 * that comes back. A second test pins the exceptions for a type name with no handler and for an
 * empty buffer.
 */
using System;
using SOLRELIO.Core;
using Xunit;

namespace SOLRELIO.Tests
{
    public class ParameterTests
    {
        /// <summary>
        /// Name and DataType both get the type string, so the loop can rebuild a matching response
        /// from a request's DataType and Length alone.
        /// </summary>
        private static Parameter Field(string dataType, int length, object value)
        {
            return new Parameter { Name = dataType, DataType = dataType, Length = length, Value = value };
        }

        [Fact]
        public void CommandRequestsPackBigEndianAndUnpackBack()
        {
            Command command = new Command { Name = "Write" };
            command.Requests.Add(Field("Bool", 1, true));
            command.Requests.Add(Field("Byte", 1, 0xA5));
            command.Requests.Add(Field("Float", 4, 1.5f));
            command.Requests.Add(Field("Int16", 2, 0x1234));
            command.Requests.Add(Field("Int24", 3, 0x123456));
            command.Requests.Add(Field("Int32", 4, 0x12345678));
            command.Requests.Add(Field("Packed", 6, "ABCD1234"));
            command.Requests.Add(Field("String", 8, "TAG"));
            command.Requests.Add(Field("Date", 3, new DateTime(2024, 5, 17)));

            // Row i is what request i must pack to, so the Int16, Int24 and Int32 rows show the
            // high byte first.
            byte[][] expected =
            {
                new byte[] { 0x01 },
                new byte[] { 0xA5 },
                new byte[] { 0x3F, 0xC0, 0x00, 0x00 },
                new byte[] { 0x12, 0x34 },
                new byte[] { 0x12, 0x34, 0x56 },
                new byte[] { 0x12, 0x34, 0x56, 0x78 },
                // A=1 B=2 C=3 D=4 '1'=0x31 '2'=0x32 '3'=0x33 '4'=0x34, six bits each
                new byte[] { 0x04, 0x20, 0xC4, 0xC7, 0x2C, 0xF4 },
                new byte[] { (byte)'T', (byte)'A', (byte)'G', 0, 0, 0, 0, 0 },
                new byte[] { 17, 5, 124 },
            };
            // Values come back in fixed types, not the type given to Field: 0xA5 returns as a
            // byte, 0x1234 as a short and the 24- and 32-bit values as uint, and Assert.Equal on
            // boxed objects fails when only the type differs.
            object[] unpacked = { true, (byte)0xA5, 1.5f, (short)0x1234, 0x123456u, 0x12345678u, "ABCD1234", "TAG", new DateTime(2024, 5, 17) };

            for (int i = 0; i < command.Requests.Count; i++)
            {
                IParameter request = command.Requests[i];
                byte[] packed = request.Pack();
                Assert.Equal(expected[i], packed);

                Parameter response = Field(request.DataType, request.Length, null);
                command.Responses.Add(response);
                response.Unpack(packed);
                Assert.Equal(unpacked[i], response.Value);
            }
        }

        [Fact]
        public void UnknownDataTypeAndEmptyBufferThrow()
        {
            Assert.Throws<NotImplementedException>(() => Field("Double", 8, 1.0).Pack());
            Assert.Throws<ArgumentException>(() => Field("Byte", 1, null).Unpack(new byte[0]));
        }
    }
}
