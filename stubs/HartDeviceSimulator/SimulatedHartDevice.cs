// Stand-in for a HART field device (none can be had here). The device knows the layout of each
// command from the commandSection of the HART configuration XML that 002 loads (Request and Reply
// parameters: name, length, dataType, in the order 002 packs them) and answers from its own
// variables: a request's parameters are stored, a reply's parameters are taken from the store, so a
// read returns what was written. Parameters named in Selectors (an index code, a register address)
// select which stored values the rest of that command's parameters are; command 0's identity comes
// from the device's own identity. A frame to another address gets no answer; a frame with a wrong
// check byte gets the parity error; a request too short for its layout gets "too few data bytes";
// a request that would change a write-protected variable gets "write protected" and changes nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace HartDeviceSimulator
{
    public class SimulatedHartDevice
    {
        public const byte TooFewDataBytes = 0x05;
        public const byte WriteProtected = 0x07;
        public const byte CommandNotImplemented = 0x40;
        public const byte LongitudinalParityError = 0x88;

        private class Parameter
        {
            public string Name;
            public int Length;
            public string DataType;
        }

        private class Command
        {
            public List<Parameter> Request = new List<Parameter>();
            public List<Parameter> Reply = new List<Parameter>();
        }

        private readonly Dictionary<int, Command> _Commands = new Dictionary<int, Command>();
        private readonly Dictionary<string, Parameter> _Layouts = new Dictionary<string, Parameter>();
        private readonly Dictionary<string, byte[]> _Variables = new Dictionary<string, byte[]>();
        private readonly object _Lock = new object();

        /// <summary>
        /// Reads the command layouts from the HART configuration XML and takes the identity.
        /// </summary>
        public SimulatedHartDevice(string configurationPath, byte pollingAddress, byte manufacturerId, byte deviceTypeCode, int deviceId)
        {
            XElement commandSection = XDocument.Load(configurationPath).Root.Element("commandSection");
            foreach (XElement command in commandSection.Elements())
            {
                int number;
                if (!int.TryParse((string)command.Attribute("number"), out number) || number < 0 || _Commands.ContainsKey(number))
                {
                    continue;
                }
                Command layout = new Command();
                foreach (XElement part in command.Elements())
                {
                    string partName = (string)part.Attribute("name");
                    if (partName == "Request")
                        layout.Request = ReadParameters(part);
                    else if (partName == "Reply")
                        layout.Reply = ReadParameters(part);
                }
                _Commands[number] = layout;
            }

            PollingAddress = pollingAddress;
            ManufacturerId = manufacturerId;
            DeviceId = deviceId;
            Selectors = new HashSet<string> { "IndexCodeToRead", "AlarmIndexCode", "ModbusStartingAddress", "CMMatrixCurveIndex", "CMMatrixDataIndex", "DeviceVariableCode" };
            WriteProtectedVariables = new HashSet<string>();
            Set("ExpansionCode", 254);
            Set("ManufacturerIDCode", manufacturerId);
            Set("DeviceTypeCode", deviceTypeCode);
            Set("DeviceID", deviceId);
            Set("Date", new DateTime(2000, 1, 1));
        }

        public byte PollingAddress { get; set; }

        public byte ManufacturerId { get; private set; }

        public int DeviceId { get; private set; }

        /// <summary>
        /// The device status byte sent with every answer (bit 7: device malfunction).
        /// </summary>
        public byte DeviceStatus { get; set; }

        /// <summary>
        /// Request parameters whose values select the stored values of the command's other parameters.
        /// </summary>
        public HashSet<string> Selectors { get; private set; }

        /// <summary>
        /// Variables a request may not change: such a request is answered with WriteProtected.
        /// </summary>
        public HashSet<string> WriteProtectedVariables { get; private set; }

        /// <summary>
        /// How many frames addressed to this device were answered.
        /// </summary>
        public int AnswerCount { get; private set; }

        /// <summary>
        /// Sets a variable, encoded as the configuration's layout of that name says.
        /// </summary>
        public void Set(string name, object value)
        {
            Parameter layout;
            if (_Layouts.TryGetValue(name, out layout))
            {
                lock (_Lock)
                {
                    _Variables[name] = Encode(layout, value);
                }
            }
        }

        /// <summary>
        /// Answers a master's request frame with the reply frame, or null when the frame is not
        /// for this device (or not a master's request).
        /// </summary>
        public byte[] Answer(byte[] requestFrame)
        {
            int offset = 0;
            while (offset < requestFrame.Length && requestFrame[offset] == 0xFF)
                offset++;
            if (requestFrame.Length < offset + 5)
                return null;
            int start = offset;
            byte delimiter = requestFrame[offset++];
            if (delimiter != 0x02 && delimiter != 0x82)
                return null;
            int addressLength = delimiter == 0x82 ? 5 : 1;
            if (requestFrame.Length < offset + addressLength + 3)
                return null;
            byte[] address = new byte[addressLength];
            Array.Copy(requestFrame, offset, address, 0, addressLength);
            offset += addressLength;
            if (!IsMyAddress(address))
                return null;
            byte command = requestFrame[offset++];
            int count = requestFrame[offset++];
            if (requestFrame.Length < offset + count + 1)
                return null;
            byte[] data = new byte[count];
            Array.Copy(requestFrame, offset, data, 0, count);
            offset += count;

            byte responseCode;
            byte deviceStatus = DeviceStatus;
            byte[] replyData;
            if (CheckByte(requestFrame, start, offset - start) != requestFrame[offset])
            {
                responseCode = LongitudinalParityError;
                replyData = new byte[0];
            }
            else
            {
                replyData = Respond(command, data, out responseCode, out deviceStatus);
            }

            byte[] reply = new byte[5 + 1 + addressLength + 2 + 2 + replyData.Length + 1];
            int position = 0;
            for (; position < 5; position++)
                reply[position] = 0xFF;
            reply[position++] = (byte)(delimiter == 0x82 ? 0x86 : 0x06);
            Array.Copy(address, 0, reply, position, addressLength);
            position += addressLength;
            reply[position++] = command;
            reply[position++] = (byte)(replyData.Length + 2);
            reply[position++] = responseCode;
            reply[position++] = deviceStatus;
            Array.Copy(replyData, 0, reply, position, replyData.Length);
            position += replyData.Length;
            reply[position] = CheckByte(reply, 5, position - 5);
            return reply;
        }

        /// <summary>
        /// The pass-through form of an OPC server: [command, byte count, data...] in,
        /// [command, byte count, response code, device status, data...] out.
        /// </summary>
        public byte[] AnswerCommand(byte[] commandAndData)
        {
            byte[] data = new byte[Math.Min(commandAndData[1], commandAndData.Length - 2)];
            Array.Copy(commandAndData, 2, data, 0, data.Length);
            byte responseCode, deviceStatus;
            byte[] replyData = Respond(commandAndData[0], data, out responseCode, out deviceStatus);
            byte[] reply = new byte[4 + replyData.Length];
            reply[0] = commandAndData[0];
            reply[1] = (byte)(replyData.Length + 2);
            reply[2] = responseCode;
            reply[3] = deviceStatus;
            Array.Copy(replyData, 0, reply, 4, replyData.Length);
            return reply;
        }

        /// <summary>
        /// Carries out one command on the request data; gives the reply data (without the two
        /// status bytes), the response code and the device status.
        /// </summary>
        public byte[] Respond(byte command, byte[] data, out byte responseCode, out byte deviceStatus)
        {
            deviceStatus = DeviceStatus;
            Command layout;
            if (!_Commands.TryGetValue(command, out layout))
            {
                responseCode = CommandNotImplemented;
                return new byte[0];
            }
            if (data.Length < layout.Request.Sum(p => p.Length))
            {
                responseCode = TooFewDataBytes;
                return new byte[0];
            }

            lock (_Lock)
            {
                AnswerCount++;
                Dictionary<string, byte[]> request = new Dictionary<string, byte[]>();
                int offset = 0;
                foreach (Parameter parameter in layout.Request)
                {
                    byte[] value = new byte[parameter.Length];
                    Array.Copy(data, offset, value, 0, parameter.Length);
                    offset += parameter.Length;
                    request[parameter.Name] = value;
                }
                string selection = string.Concat(layout.Request.Where(p => Selectors.Contains(p.Name))
                    .Select(p => "[" + BitConverter.ToString(request[p.Name]) + "]"));

                List<string> changes = layout.Request.Where(p => !Selectors.Contains(p.Name)).Select(p => p.Name).ToList();
                if (changes.Any(name => WriteProtectedVariables.Contains(name)
                    && !request[name].SequenceEqual(Get(name + selection, request[name].Length))))
                {
                    responseCode = WriteProtected;
                    return new byte[0];
                }
                foreach (string name in changes)
                {
                    _Variables[name + selection] = request[name];
                }

                List<byte> reply = new List<byte>();
                foreach (Parameter parameter in layout.Reply)
                {
                    byte[] value;
                    if (!request.TryGetValue(parameter.Name, out value) || !Selectors.Contains(parameter.Name))
                        value = Get(parameter.Name + selection, parameter.Length);
                    byte[] sized = new byte[parameter.Length];
                    Array.Copy(value, sized, Math.Min(value.Length, sized.Length));
                    reply.AddRange(sized);
                }
                responseCode = 0;
                return reply.ToArray();
            }
        }

        private byte[] Get(string key, int length)
        {
            byte[] value;
            if (_Variables.TryGetValue(key, out value))
                return value;
            string plain = key.Split('[')[0];
            return _Variables.TryGetValue(plain, out value) ? value : new byte[length];
        }

        private bool IsMyAddress(byte[] address)
        {
            if (address.Length == 1)
                return (address[0] & 0x3F) == PollingAddress;
            return (address[0] & 0x3F) == (ManufacturerId & 0x3F)
                && address[1] == (byte)(DeviceId >> 24) && address[2] == (byte)(DeviceId >> 16)
                && address[3] == (byte)(DeviceId >> 8) && address[4] == (byte)DeviceId;
        }

        private List<Parameter> ReadParameters(XElement part)
        {
            List<Parameter> direct = new List<Parameter>();
            List<Parameter> grouped = new List<Parameter>();
            foreach (XElement element in part.Elements())
            {
                if ((string)element.Attribute("typeOf") == "ParameterGroup")
                {
                    grouped.AddRange(ReadParameters(element));
                    continue;
                }
                Parameter parameter = new Parameter
                {
                    Name = (string)element.Attribute("name"),
                    Length = (int?)element.Attribute("length") ?? 0,
                    DataType = (string)element.Attribute("dataType")
                };
                direct.Add(parameter);
                if (parameter.Length > 0 && !_Layouts.ContainsKey(parameter.Name))
                    _Layouts[parameter.Name] = parameter;
            }
            grouped.AddRange(direct);
            return grouped;
        }

        private static byte[] Encode(Parameter layout, object value)
        {
            byte[] bytes;
            switch (layout.DataType)
            {
                case "Float":
                    bytes = BitConverter.GetBytes(Convert.ToSingle(value));
                    Array.Reverse(bytes);
                    break;
                case "String":
                    bytes = Encoding.ASCII.GetBytes(Convert.ToString(value));
                    break;
                case "Bool":
                    bytes = new byte[] { (byte)(Convert.ToBoolean(value) ? 1 : 0) };
                    break;
                case "Date":
                    DateTime date = Convert.ToDateTime(value);
                    bytes = new byte[] { (byte)date.Day, (byte)date.Month, (byte)(date.Year - 1900) };
                    break;
                default:
                    long number = Convert.ToInt64(value);
                    bytes = new byte[layout.Length];
                    for (int i = 0; i < bytes.Length; i++)
                        bytes[bytes.Length - 1 - i] = (byte)(number >> (8 * i));
                    return bytes;
            }
            byte[] sized = new byte[layout.Length];
            Array.Copy(bytes, sized, Math.Min(bytes.Length, sized.Length));
            return sized;
        }

        private static byte CheckByte(byte[] buffer, int start, int count)
        {
            byte check = 0;
            for (int i = start; i < start + count; i++)
                check ^= buffer[i];
            return check;
        }
    }
}
