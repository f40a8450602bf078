// Stand-in for the OPC DA client API (OpcNetApi.Com), namespace OpcCom: only the members the
// SOLRELIO code calls. Where the real factory activates the server's COM object by ProgID on the
// URL's host, this one reaches the simulated AMS OPC server in this process (no network traffic).
using System;
using System.Net;

namespace OpcCom
{
    public class Factory : Opc.IFactory
    {
        public Factory()
        {
        }

        /// <summary>
        /// Throws unless the scheme is opcda, the host is this machine and the ProgID is
        /// AMS.OPCServer.1.
        /// </summary>
        public AMS.OPCServer.OpcServerSimulator CreateInstance(Opc.URL url, Opc.ConnectData connectData)
        {
            if (!string.Equals(url.Scheme, "opcda", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Unsupported URL scheme: " + url.Scheme);
            if (!IsThisMachine(url.HostName))
                throw new InvalidOperationException("No OPC server can be reached on host '" + url.HostName + "'; the simulated AMS OPC server runs on this machine only.");
            if (!string.Equals(url.Path, AMS.OPCServer.OpcServerSimulator.ProgId, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("Class not registered: " + url.Path);
            return AMS.OPCServer.OpcServerSimulator.Instance;
        }

        private static bool IsThisMachine(string host)
        {
            if (string.IsNullOrEmpty(host))
                return true;
            int port = host.LastIndexOf(':');
            if (port > 0 && host.IndexOf(':') == port)
                host = host.Substring(0, port);
            return host == "." || host == "127.0.0.1" || host == "::1"
                || string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase)
                || string.Equals(host, Environment.MachineName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(host, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
