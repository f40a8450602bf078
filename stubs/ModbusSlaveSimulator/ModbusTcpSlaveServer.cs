// Stand-in for a Modbus slave device: the Modbus TCP side of the simulated slave used by tests and
// tries of the Modbus master (003). Listens on 127.0.0.1 at an ephemeral port; each request is an
// MBAP header (transaction id, protocol id 0, length, unit id) followed by the PDU, and each answer
// echoes the transaction id and unit id with the PDU the slave computed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ModbusSlaveSimulator
{
    /// <summary>
    /// Accepts loopback connections on a background thread and serves each one on its own thread,
    /// reading one MBAP-framed request at a time, passing its PDU to the shared slave and writing
    /// the answer back; a bad header or a closed stream ends that connection, and requests for
    /// another unit id get no answer. Dispose stops the listener and closes every tracked
    /// connection.
    /// </summary>
    internal class ModbusTcpSlaveServer : IDisposable
    {
        private readonly SimulatedModbusSlave _Slave;
        private readonly TcpListener _Listener;
        private readonly Thread _AcceptThread;
        private readonly List<TcpClient> _Clients = new List<TcpClient>();
        private volatile bool _Stopping;

        public ModbusTcpSlaveServer(SimulatedModbusSlave slave)
        {
            _Slave = slave;
            _Listener = new TcpListener(IPAddress.Loopback, 0);
            _Listener.Start();
            Port = ((IPEndPoint)_Listener.LocalEndpoint).Port;
            _AcceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "Modbus TCP slave " + Port };
            _AcceptThread.Start();
        }

        public int Port { get; private set; }

        private void AcceptLoop()
        {
            while (!_Stopping)
            {
                TcpClient client;
                try
                {
                    client = _Listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    // The listener was stopped.
                    return;
                }
                lock (_Clients) { _Clients.Add(client); }
                new Thread(() => Serve(client)) { IsBackground = true, Name = "Modbus TCP slave connection" }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                var header = new byte[7];
                while (!_Stopping)
                {
                    if (!ReadExactly(stream, header, 7))
                        break;
                    int protocolId = (header[2] << 8) | header[3];
                    int length = (header[4] << 8) | header[5];
                    if (protocolId != 0 || length < 2 || length > 254)
                        break;
                    var pdu = new byte[length - 1];
                    if (!ReadExactly(stream, pdu, pdu.Length))
                        break;

                    byte unitId = header[6];
                    if (!_Slave.IsAddressedTo(unitId, true))
                        continue;
                    byte[] responsePdu = _Slave.ProcessPdu(pdu);

                    var response = new byte[7 + responsePdu.Length];
                    response[0] = header[0];
                    response[1] = header[1];
                    response[4] = (byte)((responsePdu.Length + 1) >> 8);
                    response[5] = (byte)((responsePdu.Length + 1) & 0xFF);
                    response[6] = unitId;
                    Array.Copy(responsePdu, 0, response, 7, responsePdu.Length);
                    stream.Write(response, 0, response.Length);
                }
            }
            catch (Exception)
            {
                // The master closed the connection or the server is stopping.
            }
            finally
            {
                lock (_Clients) { _Clients.Remove(client); }
                client.Close();
            }
        }

        private static bool ReadExactly(Stream stream, byte[] buffer, int count)
        {
            int offset = 0;
            while (offset < count)
            {
                int read = stream.Read(buffer, offset, count - offset);
                if (read <= 0)
                    return false;
                offset += read;
            }
            return true;
        }

        public void Dispose()
        {
            _Stopping = true;
            _Listener.Stop();
            lock (_Clients)
            {
                foreach (var client in _Clients)
                {
                    client.Close();
                }
                _Clients.Clear();
            }
            _AcceptThread.Join(1000);
        }
    }
}
