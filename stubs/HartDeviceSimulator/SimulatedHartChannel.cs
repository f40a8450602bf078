// Stand-in for the HART modem and serial line (none can be had here): a HART channel whose line
// (named by the PORT connection property) holds simulated devices. Each query's frame is offered
// to the devices on the line; the reply frame completes the query with the device's response code
// as its status. When no device answers, the query completes at once as Bad with no data, as a
// serial channel does when its reply time runs out.
using System;
using System.Collections.Generic;
using SOLRELIO.Common;
using SOLRELIO.HART;
using SOLRELIO.Network;

namespace HartDeviceSimulator
{
    public class SimulatedHartChannel : HARTChannelBase
    {
        private static readonly Dictionary<string, List<SimulatedHartDevice>> _Lines = new Dictionary<string, List<SimulatedHartDevice>>();

        /// <summary>
        /// Puts a device on the line of the port.
        /// </summary>
        public static void Attach(string port, SimulatedHartDevice device)
        {
            lock (_Lines)
            {
                if (!_Lines.ContainsKey(port))
                    _Lines[port] = new List<SimulatedHartDevice>();
                _Lines[port].Add(device);
            }
        }

        public SimulatedHartChannel()
        {
        }

        public SimulatedHartChannel(NamedProperties connectionProperties)
            : base(connectionProperties)
        {
        }

        public override IAsyncResult ExecuteQuery(IChannelQuery query)
        {
            AsyncQueryResult result = new AsyncQueryResult();
            query.AsyncResult = result;
            List<SimulatedHartDevice> devices;
            lock (_Lines)
            {
                devices = _Lines.ContainsKey(ConnectionProperties["PORT"]) ? new List<SimulatedHartDevice>(_Lines[ConnectionProperties["PORT"]]) : new List<SimulatedHartDevice>();
            }
            byte[] reply = null;
            foreach (SimulatedHartDevice device in devices)
            {
                reply = device.Answer((byte[])query.Data);
                if (reply != null)
                    break;
            }
            if (reply == null)
            {
                result.Response.StatusCode = StatusCode.Bad;
            }
            else
            {
                HartFrame frame = new HartFrame();
                frame.Unpack(reply);
                result.Response.Data = reply;
                result.Response.StatusCode = new StatusCode(frame.Data[0]);
            }
            result.IsCompleted = true;
            return result;
        }
    }
}
