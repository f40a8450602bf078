// Stand-in for the OPC DA client API (OpcNetApi), namespace Opc: only the members the SOLRELIO
// code calls. The server it reaches is the simulated AMS OPC server in AmsOpcServer.cs.
using System;
using System.Net;

namespace Opc
{
    /// <summary>
    /// A server address such as opcda://localhost/AMS.OPCServer.1: scheme, host and path (the ProgID).
    /// </summary>
    public class URL
    {
        public string Scheme { get; set; }
        public string HostName { get; set; }
        public string Path { get; set; }

        public URL(string url)
        {
            string rest = url;
            int schemeEnd = rest.IndexOf("://", StringComparison.Ordinal);
            if (schemeEnd >= 0)
            {
                Scheme = rest.Substring(0, schemeEnd);
                rest = rest.Substring(schemeEnd + 3);
            }
            int hostEnd = rest.IndexOf('/');
            HostName = hostEnd >= 0 ? rest.Substring(0, hostEnd) : rest;
            Path = hostEnd >= 0 ? rest.Substring(hostEnd + 1) : string.Empty;
        }

        public override string ToString()
        {
            return Scheme + "://" + HostName + "/" + Path;
        }
    }

    /// <summary>
    /// Credentials and proxy for a connection.
    /// </summary>
    public class ConnectData
    {
        public NetworkCredential Credentials { get; set; }
        public WebProxy Proxy { get; set; }

        public ConnectData(NetworkCredential credentials, WebProxy proxy)
        {
            Credentials = credentials;
            Proxy = proxy;
        }
    }

    /// <summary>
    /// Creates the server object a URL names (the COM activation of the real API).
    /// </summary>
    public interface IFactory
    {
        AMS.OPCServer.OpcServerSimulator CreateInstance(URL url, ConnectData connectData);
    }

    /// <summary>
    /// Result of an operation: an HRESULT as a signed 32-bit code; S_OK is 0.
    /// </summary>
    public struct ResultID
    {
        public static readonly ResultID S_OK = new ResultID("S_OK", 0);

        /// <summary>
        /// Result codes of the data access specification.
        /// </summary>
        public class Da
        {
            public static readonly ResultID E_INVALIDHANDLE = new ResultID("E_INVALIDHANDLE", unchecked((int)0xC0040001));
            public static readonly ResultID E_BADTYPE = new ResultID("E_BADTYPE", unchecked((int)0xC0040004));
            public static readonly ResultID E_UNKNOWN_ITEM_NAME = new ResultID("E_UNKNOWN_ITEM_NAME", unchecked((int)0xC0040007));
            public static readonly ResultID E_RANGE = new ResultID("E_RANGE", unchecked((int)0xC004000B));
        }

        private readonly string _Name;
        private readonly int _Code;

        public ResultID(string name, int code)
        {
            _Name = name;
            _Code = code;
        }

        public ResultID(int code) : this(null, code)
        {
        }

        public string Name { get { return _Name; } }
        public int Code { get { return _Code; } }

        public static bool operator ==(ResultID a, ResultID b) { return a._Code == b._Code; }
        public static bool operator !=(ResultID a, ResultID b) { return a._Code != b._Code; }
        public override bool Equals(object obj) { return obj is ResultID && ((ResultID)obj)._Code == _Code; }
        public override int GetHashCode() { return _Code; }

        public override string ToString()
        {
            return _Name ?? ("0x" + _Code.ToString("X8"));
        }
    }

    /// <summary>
    /// Names an item of the server and carries the handles the client and the server know it by.
    /// </summary>
    public class ItemIdentifier
    {
        public string ItemName { get; set; }
        public object ClientHandle { get; set; }
        public object ServerHandle { get; set; }

        public ItemIdentifier()
        {
        }

        public ItemIdentifier(string itemName)
        {
            ItemName = itemName;
        }
    }

    /// <summary>
    /// The result of an operation on one item.
    /// </summary>
    public class IdentifiedResult : ItemIdentifier
    {
        public ResultID ResultID { get; set; }
    }
}

namespace Opc.Dx
{
    // The SOLRELIO files import this namespace and use nothing from it.
    internal static class Namespace
    {
    }
}
