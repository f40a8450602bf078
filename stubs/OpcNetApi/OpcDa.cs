// Stand-in for the OPC DA client API (OpcNetApi), namespace Opc.Da: only the members the SOLRELIO
// code calls. Server and Subscription hand every call to the simulated AMS OPC server
// (AmsOpcServer.cs) that the factory reaches for the server's URL.
using System;
using System.Collections.Generic;

namespace Opc.Da
{
    /// <summary>
    /// A connection to one OPC DA server, made by the factory from the URL on Connect.
    /// </summary>
    public class Server
    {
        private readonly IFactory _Factory;
        private readonly URL _Url;
        private AMS.OPCServer.OpcServerSimulator _Server;

        public Server(IFactory factory, URL url)
        {
            _Factory = factory;
            _Url = url;
        }

        public bool IsConnected { get { return _Server != null; } }

        /// <summary>
        /// Throws when the factory cannot reach a server for the URL.
        /// </summary>
        public void Connect(ConnectData connectData)
        {
            if (_Server != null)
                throw new InvalidOperationException("The server is already connected.");
            _Server = _Factory.CreateInstance(_Url, connectData);
        }

        public void Disconnect()
        {
            ConnectedServer();
            _Server = null;
        }

        public Subscription CreateSubscription(SubscriptionState state)
        {
            return new Subscription(ConnectedServer(), state);
        }

        public void CancelSubscription(Subscription subscription)
        {
            ConnectedServer();
            subscription.Cancel();
        }

        /// <summary>
        /// Returns the children of the branch the identifier names (the root for an empty name);
        /// every element comes in one call, so the position is always null.
        /// </summary>
        public BrowseElement[] Browse(ItemIdentifier itemID, BrowseFilters filters, out BrowsePosition position)
        {
            position = null;
            return ConnectedServer().Browse(itemID == null ? null : itemID.ItemName);
        }

        private AMS.OPCServer.OpcServerSimulator ConnectedServer()
        {
            if (_Server == null)
                throw new InvalidOperationException("The server is not connected.");
            return _Server;
        }
    }

    /// <summary>
    /// Properties of a group.
    /// </summary>
    public class SubscriptionState
    {
        public string Name { get; set; }
        public bool Active { get; set; }
        public int UpdateRate { get; set; }
    }

    /// <summary>
    /// A group of items on the server. Items are found again by the server handle AddItems gave
    /// them; the item name sent with a read or write is not looked at, as with the COM server.
    /// Calls run under the simulated server's lock.
    /// </summary>
    public class Subscription : IDisposable
    {
        private readonly AMS.OPCServer.OpcServerSimulator _Server;
        private readonly Dictionary<int, KeyValuePair<object, AMS.OPCServer.SimulatedItem>> _Items =
            new Dictionary<int, KeyValuePair<object, AMS.OPCServer.SimulatedItem>>();
        private int _NextHandle = 1;
        private bool _Cancelled;

        internal Subscription(AMS.OPCServer.OpcServerSimulator server, SubscriptionState state)
        {
            _Server = server;
            State = state;
        }

        public SubscriptionState State { get; private set; }

        public ItemResult[] AddItems(Item[] items)
        {
            lock (_Server.Lock)
            {
                CheckActive();
                ItemResult[] results = new ItemResult[items.Length];
                for (int i = 0; i < items.Length; i++)
                {
                    ItemResult result = new ItemResult();
                    result.ItemName = items[i].ItemName;
                    result.ClientHandle = items[i].ClientHandle;
                    AMS.OPCServer.SimulatedItem simItem = _Server.Find(items[i].ItemName);
                    if (simItem == null)
                    {
                        result.ResultID = ResultID.Da.E_UNKNOWN_ITEM_NAME;
                    }
                    else
                    {
                        int handle = _NextHandle++;
                        _Items[handle] = new KeyValuePair<object, AMS.OPCServer.SimulatedItem>(items[i].ClientHandle, simItem);
                        result.ServerHandle = handle;
                        result.ResultID = ResultID.S_OK;
                    }
                    results[i] = result;
                }
                return results;
            }
        }

        public ItemValueResult[] Read(Item[] items)
        {
            lock (_Server.Lock)
            {
                CheckActive();
                ItemValueResult[] results = new ItemValueResult[items.Length];
                for (int i = 0; i < items.Length; i++)
                {
                    ItemValueResult result = new ItemValueResult();
                    result.ServerHandle = items[i].ServerHandle;
                    KeyValuePair<object, AMS.OPCServer.SimulatedItem> entry;
                    if (!TryGetItem(items[i].ServerHandle, out entry))
                    {
                        result.ItemName = items[i].ItemName;
                        result.ClientHandle = items[i].ClientHandle;
                        result.Quality = Quality.Bad;
                        result.ResultID = ResultID.Da.E_INVALIDHANDLE;
                    }
                    else
                    {
                        result.ItemName = entry.Value.ItemName;
                        result.ClientHandle = entry.Key;
                        Quality quality;
                        ResultID resultID;
                        result.Value = _Server.Read(entry.Value, out quality, out resultID);
                        result.Quality = quality;
                        result.ResultID = resultID;
                    }
                    result.Timestamp = DateTime.Now;
                    results[i] = result;
                }
                return results;
            }
        }

        public IdentifiedResult[] Write(ItemValue[] items)
        {
            lock (_Server.Lock)
            {
                CheckActive();
                IdentifiedResult[] results = new IdentifiedResult[items.Length];
                for (int i = 0; i < items.Length; i++)
                {
                    IdentifiedResult result = new IdentifiedResult();
                    result.ServerHandle = items[i].ServerHandle;
                    KeyValuePair<object, AMS.OPCServer.SimulatedItem> entry;
                    if (!TryGetItem(items[i].ServerHandle, out entry))
                    {
                        result.ItemName = items[i].ItemName;
                        result.ClientHandle = items[i].ClientHandle;
                        result.ResultID = ResultID.Da.E_INVALIDHANDLE;
                    }
                    else
                    {
                        result.ItemName = entry.Value.ItemName;
                        result.ClientHandle = entry.Key;
                        result.ResultID = _Server.Write(entry.Value, items[i].Value);
                    }
                    results[i] = result;
                }
                return results;
            }
        }

        public void Dispose()
        {
            Cancel();
        }

        internal void Cancel()
        {
            lock (_Server.Lock)
            {
                _Items.Clear();
                _Cancelled = true;
            }
        }

        private bool TryGetItem(object serverHandle, out KeyValuePair<object, AMS.OPCServer.SimulatedItem> entry)
        {
            entry = default(KeyValuePair<object, AMS.OPCServer.SimulatedItem>);
            return serverHandle is int && _Items.TryGetValue((int)serverHandle, out entry);
        }

        private void CheckActive()
        {
            if (_Cancelled)
                throw new ObjectDisposedException(State == null ? "Subscription" : State.Name);
        }
    }

    public class Item : ItemIdentifier
    {
        public Item()
        {
        }
    }

    public class ItemResult : Item
    {
        public ResultID ResultID { get; set; }
    }

    public class ItemValue : ItemIdentifier
    {
        public object Value { get; set; }
        public Quality Quality { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class ItemValueResult : ItemValue
    {
        public ResultID ResultID { get; set; }
    }

    /// <summary>
    /// The quality bits of an OPC value.
    /// </summary>
    public enum qualityBits
    {
        bad = 0x00,
        badCommFailure = 0x18,
        uncertain = 0x40,
        good = 0xC0
    }

    /// <summary>
    /// Quality of a value read.
    /// </summary>
    public struct Quality
    {
        public static readonly Quality Good = new Quality(qualityBits.good);
        public static readonly Quality Bad = new Quality(qualityBits.bad);

        private readonly qualityBits _QualityBits;

        public Quality(qualityBits quality)
        {
            _QualityBits = quality;
        }

        public static bool operator ==(Quality a, Quality b) { return a._QualityBits == b._QualityBits; }
        public static bool operator !=(Quality a, Quality b) { return a._QualityBits != b._QualityBits; }
        public override bool Equals(object obj) { return obj is Quality && ((Quality)obj)._QualityBits == _QualityBits; }
        public override int GetHashCode() { return (int)_QualityBits; }
        public override string ToString() { return _QualityBits.ToString(); }
    }

    /// <summary>
    /// Browse filters; the simulated server returns every child, so none is applied.
    /// </summary>
    public class BrowseFilters
    {
    }

    /// <summary>
    /// Where a browse that returned part of its elements goes on.
    /// </summary>
    public class BrowsePosition
    {
        public BrowsePosition(ItemIdentifier itemID, BrowseFilters filters)
        {
        }
    }

    /// <summary>
    /// One child of a browsed branch: its display name and the item name to browse or read it by.
    /// </summary>
    public class BrowseElement
    {
        public string Name { get; set; }
        public string ItemName { get; set; }
        public bool IsItem { get; set; }
        public bool HasChildren { get; set; }
    }
}
