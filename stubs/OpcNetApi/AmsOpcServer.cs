// Stand-in for the AMS OPC server AMS.OPCServer.1 (a Windows COM server that can't be had here):
// a simulated server in this process, reached through OpcCom.Factory for
// opcda://<this machine>/AMS.OPCServer.1. It holds simulated devices, each known by its OPC moniker:
//   <moniker>/Param/<VarName>/Value   a variable of a HART device,
//   <moniker>/BLOCK/<VarName>/Value   a variable of a Fieldbus device (VarName starts with the block),
//   <moniker>/Param/HART_Frame        the raw HART command item of a HART device.
// Variable values live here: a write changes them, a read returns them. A write of HART_Frame hands
// the request bytes to the device's HartResponder and a later read returns what it answered.
// The server starts with the devices of the file AMSOPCServerDevices.xml beside this assembly, when
// it is there (see LoadDevices); other devices are added in code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using HartDeviceSimulator;
using Opc;
using Opc.Da;

namespace AMS.OPCServer
{
    /// <summary>
    /// Result codes the AMS server returns, as signed 32-bit HRESULTs.
    /// </summary>
    public static class AmsResultCodes
    {
        /// <summary>The device did not answer (other hosts are talking to it, or it is gone).</summary>
        public static readonly int CommError = unchecked((int)0x8004F003);
        /// <summary>The device is busy.</summary>
        public static readonly int DeviceBusy = unchecked((int)0x8004F004);
        /// <summary>The session's user may not write.</summary>
        public static readonly int AccessDenied = unchecked((int)0x80070005);
    }

    /// <summary>
    /// The simulated AMS OPC server. There is one per process: <see cref="Instance"/>.
    /// </summary>
    public class OpcServerSimulator
    {
        public const string ProgId = "AMS.OPCServer.1";
        public const string HartFrameItem = "HART_Frame";

        public const string DeviceFileName = "AMSOPCServerDevices.xml";

        private static readonly OpcServerSimulator _Instance = LoadDevices(new OpcServerSimulator(), Path.Combine(
            Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath), DeviceFileName));
        public static OpcServerSimulator Instance { get { return _Instance; } }

        internal readonly object Lock = new object();
        private readonly List<SimulatedDevice> _Devices = new List<SimulatedDevice>();

        /// <summary>
        /// Adds a HART device: its variables are under moniker/Param/, its raw command item is
        /// moniker/Param/HART_Frame. The tag is shown in the browse tree under networkName/Device.
        /// </summary>
        public SimulatedDevice AddHartDevice(string moniker, string tag, string networkName)
        {
            return Add(new SimulatedDevice(this, moniker, tag, networkName, "Param", true));
        }

        /// <summary>
        /// Adds a Fieldbus device: its variables are under moniker/BLOCK/, named block/parameter.
        /// </summary>
        public SimulatedDevice AddFieldbusDevice(string moniker, string tag, string networkName)
        {
            return Add(new SimulatedDevice(this, moniker, tag, networkName, "BLOCK", false));
        }

        /// <summary>
        /// Adds the devices of the file, if it is there:
        ///   &lt;Device Moniker=".." Tag=".." Network=".." Protocol="HART|Fieldbus" Manufacturer=".."
        ///           DeviceType=".." DeviceRevision=".."&gt;
        ///     &lt;Variable Name=".." Type="Int32|Single|String|Boolean|.." Value=".."/&gt;
        /// A HART device also names its HART configuration (HartConfiguration, relative to the file)
        /// and its identity (ManufacturerId, DeviceTypeCode, DeviceId): a simulated HART device
        /// (stubs/HartDeviceSimulator) holds its variables and answers its HART_Frame item.
        /// </summary>
        private static OpcServerSimulator LoadDevices(OpcServerSimulator server, string path)
        {
            if (!File.Exists(path))
                return server;
            foreach (XElement element in XDocument.Load(path).Root.Elements("Device"))
            {
                bool isHart = (string)element.Attribute("Protocol") == "HART";
                string moniker = (string)element.Attribute("Moniker"), tag = (string)element.Attribute("Tag"), network = (string)element.Attribute("Network");
                SimulatedDevice device = isHart ? server.AddHartDevice(moniker, tag, network) : server.AddFieldbusDevice(moniker, tag, network);
                device.Manufacturer = (string)element.Attribute("Manufacturer");
                device.DeviceTypeName = (string)element.Attribute("DeviceType");
                device.DeviceRevision = (int)element.Attribute("DeviceRevision");
                SimulatedHartDevice hart = null;
                if (isHart)
                {
                    hart = new SimulatedHartDevice(Path.Combine(Path.GetDirectoryName(path), (string)element.Attribute("HartConfiguration")), 0,
                        (byte)(int)element.Attribute("ManufacturerId"), (byte)(int)element.Attribute("DeviceTypeCode"), (int)element.Attribute("DeviceId"));
                    device.HartResponder = hart.AnswerCommand;
                }
                foreach (XElement variable in element.Elements("Variable"))
                {
                    object value = Convert.ChangeType((string)variable.Attribute("Value"),
                        Type.GetType("System." + ((string)variable.Attribute("Type") ?? "String")), CultureInfo.InvariantCulture);
                    if (hart != null)
                        hart.Set((string)variable.Attribute("Name"), value);
                    else
                        device.SetValue((string)variable.Attribute("Name"), value);
                }
            }
            return server;
        }

        /// <summary>
        /// The devices the server holds, in the order they were added.
        /// </summary>
        public IList<SimulatedDevice> Devices
        {
            get { lock (Lock) return _Devices.ToArray(); }
        }

        public SimulatedDevice GetDevice(string moniker)
        {
            lock (Lock)
            {
                return _Devices.FirstOrDefault(d => d.Moniker == moniker);
            }
        }

        private SimulatedDevice Add(SimulatedDevice device)
        {
            lock (Lock)
            {
                if (_Devices.Any(d => d.Moniker == device.Moniker))
                    throw new ArgumentException("A device with this moniker exists already: " + device.Moniker);
                _Devices.Add(device);
            }
            return device;
        }

        /// <summary>
        /// The item a full item name names, or null.
        /// </summary>
        internal SimulatedItem Find(string itemName)
        {
            if (itemName == null)
                return null;
            lock (Lock)
            {
                foreach (SimulatedDevice device in _Devices)
                {
                    SimulatedItem item = device.FindItem(itemName);
                    if (item != null)
                        return item;
                }
            }
            return null;
        }

        internal object Read(SimulatedItem item, out Quality quality, out ResultID resultID)
        {
            lock (Lock)
            {
                if (item.ErrorCode != 0)
                {
                    quality = Quality.Bad;
                    resultID = new ResultID(item.ErrorCode);
                    return null;
                }
                if (item.IsHartFrame)
                {
                    quality = Quality.Good;
                    resultID = ResultID.S_OK;
                    return item.LastAnswer == null ? null : (byte[])item.LastAnswer.Clone();
                }
                object value;
                if (!item.TryGetValue(out value))
                {
                    quality = Quality.Bad;
                    resultID = ResultID.Da.E_RANGE;
                    return null;
                }
                quality = Quality.Good;
                resultID = ResultID.S_OK;
                return value;
            }
        }

        internal ResultID Write(SimulatedItem item, object value)
        {
            lock (Lock)
            {
                if (item.ErrorCode != 0)
                    return new ResultID(item.ErrorCode);
                if (item.IsHartFrame)
                {
                    byte[] request = value as byte[];
                    if (request == null)
                        return ResultID.Da.E_BADTYPE;
                    Func<byte[], byte[]> responder = item.Device.HartResponder;
                    item.LastAnswer = responder == null ? null : responder((byte[])request.Clone());
                    return item.LastAnswer == null ? new ResultID(AmsResultCodes.CommError) : ResultID.S_OK;
                }
                object current;
                bool indexValid = item.TryGetValue(out current);
                if (item.IndexVarName != null && !indexValid)
                    return ResultID.Da.E_RANGE;
                object converted;
                if (!TryConvert(value, current, out converted))
                    return ResultID.Da.E_BADTYPE;
                item.SetValue(converted);
                return ResultID.S_OK;
            }
        }

        /// <summary>
        /// A written value takes the type of the value the item holds, as the server's variant
        /// conversion does.
        /// </summary>
        private static bool TryConvert(object value, object current, out object converted)
        {
            converted = value;
            if (value == null || current == null || current.GetType() == value.GetType())
                return true;
            if (!(current is IConvertible) || !(value is IConvertible))
                return false;
            try
            {
                converted = Convert.ChangeType(value, current.GetType(), CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException)
            {
                return false;
            }
        }

        /// <summary>
        /// The children of a branch. The root holds the networks; each network holds a branch
        /// "Device" whose children are the device tags ('/' in a tag doubled); below a tag lie the
        /// device's own branches and items.
        /// </summary>
        internal BrowseElement[] Browse(string itemName)
        {
            lock (Lock)
            {
                if (string.IsNullOrEmpty(itemName))
                {
                    return _Devices.Select(d => d.NetworkName).Distinct()
                        .Select(n => Branch(n, n)).ToArray();
                }
                List<SimulatedDevice> network = _Devices.Where(d => d.NetworkName == itemName).ToList();
                if (network.Count > 0)
                    return new[] { Branch("Device", itemName + "/Device") };
                network = _Devices.Where(d => d.NetworkName + "/Device" == itemName).ToList();
                if (network.Count > 0)
                    return network.Select(d => Branch(d.Tag.Replace("/", "//"), d.Moniker)).ToArray();
                foreach (SimulatedDevice device in _Devices)
                {
                    BrowseElement[] children = device.Browse(itemName);
                    if (children != null)
                        return children;
                }
                return new BrowseElement[0];
            }
        }

        internal static BrowseElement Branch(string name, string itemName)
        {
            return new BrowseElement { Name = name, ItemName = itemName, HasChildren = true };
        }
    }

    /// <summary>
    /// A simulated HART or Fieldbus device behind the AMS server. Variable names are given without
    /// the moniker and the Param/ or BLOCK/ branch and without /Value, e.g. "PV" or "TB/DENSITY".
    /// </summary>
    public class SimulatedDevice
    {
        private readonly OpcServerSimulator _Server;
        private readonly Dictionary<string, SimulatedItem> _Items = new Dictionary<string, SimulatedItem>();

        internal SimulatedDevice(OpcServerSimulator server, string moniker, string tag, string networkName, string branch, bool isHart)
        {
            _Server = server;
            Moniker = moniker.TrimEnd('/');
            Tag = tag;
            NetworkName = networkName;
            Branch = branch;
            IsHart = isHart;
            if (isHart)
                _Items[OpcServerSimulator.HartFrameItem] = new SimulatedItem(this, OpcServerSimulator.HartFrameItem,
                    Moniker + "/" + branch + "/" + OpcServerSimulator.HartFrameItem) { IsHartFrame = true };
        }

        public string Moniker { get; private set; }
        public string Tag { get; private set; }
        public string NetworkName { get; private set; }
        /// <summary>"Param" for HART, "BLOCK" for Fieldbus.</summary>
        public string Branch { get; private set; }
        public bool IsHart { get; private set; }

        /// <summary>
        /// What the AMS server keeps of the device beside its tag (its device export lists them):
        /// the manufacturer, the device type name and the device revision.
        /// </summary>
        public string Manufacturer { get; set; }
        public string DeviceTypeName { get; set; }
        public int DeviceRevision { get; set; }

        /// <summary>
        /// The HART device: given each request written to HART_Frame, as the client writes it
        /// ([command, data length, data...]), it returns the reply the next read of HART_Frame gives
        /// back ([command, byte count, response code, device status, data...]); null means the
        /// device did not answer, and the write fails with AmsResultCodes.CommError.
        /// </summary>
        public Func<byte[], byte[]> HartResponder { get; set; }

        /// <summary>
        /// Sets a variable, adding it when the device has none of that name.
        /// </summary>
        public void SetValue(string varName, object value)
        {
            lock (_Server.Lock)
            {
                SimulatedItem item;
                if (!_Items.TryGetValue(varName, out item))
                    _Items[varName] = item = new SimulatedItem(this, varName, ValueItemName(varName));
                item.SetValue(value);
            }
        }

        /// <summary>
        /// Sets the value an indexed variable has while its index variable holds index; the read and
        /// write of the variable go to the value of the index the device holds at that moment.
        /// </summary>
        public void SetIndexedValue(string varName, string indexVarName, int index, object value)
        {
            lock (_Server.Lock)
            {
                SimulatedItem item;
                if (!_Items.TryGetValue(varName, out item))
                    _Items[varName] = item = new SimulatedItem(this, varName, ValueItemName(varName)) { IndexVarName = indexVarName };
                item.IndexedValues[index] = value;
            }
        }

        /// <summary>
        /// The value a read of the variable gives now (for an indexed one, at the current index).
        /// </summary>
        public object GetValue(string varName)
        {
            lock (_Server.Lock)
            {
                object value;
                GetItem(varName).TryGetValue(out value);
                return value;
            }
        }

        /// <summary>
        /// Makes every read and write of the item (a variable or HART_Frame) fail with the result
        /// code, until ClearError.
        /// </summary>
        public void SetError(string varName, int resultCode)
        {
            lock (_Server.Lock)
            {
                GetItem(varName).ErrorCode = resultCode;
            }
        }

        public void ClearError(string varName)
        {
            SetError(varName, 0);
        }

        private SimulatedItem GetItem(string varName)
        {
            SimulatedItem item;
            if (!_Items.TryGetValue(varName, out item))
                throw new KeyNotFoundException("The device " + Moniker + " has no item " + varName);
            return item;
        }

        private string ValueItemName(string varName)
        {
            return Moniker + "/" + Branch + "/" + varName + "/Value";
        }

        internal object GetRawValue(string varName)
        {
            SimulatedItem item;
            object value = null;
            if (_Items.TryGetValue(varName, out item))
                item.TryGetValue(out value);
            return value;
        }

        internal SimulatedItem FindItem(string itemName)
        {
            return _Items.Values.FirstOrDefault(i => i.ItemName == itemName);
        }

        /// <summary>
        /// Children of a branch below this device's moniker, or null when the name is not one.
        /// </summary>
        internal BrowseElement[] Browse(string itemName)
        {
            if (itemName != Moniker && !itemName.StartsWith(Moniker + "/", StringComparison.Ordinal))
                return null;
            string prefix = itemName + "/";
            List<BrowseElement> children = new List<BrowseElement>();
            foreach (SimulatedItem item in _Items.Values)
            {
                if (!item.ItemName.StartsWith(prefix, StringComparison.Ordinal))
                    continue;
                string rest = item.ItemName.Substring(prefix.Length);
                int slash = rest.IndexOf('/');
                string name = slash < 0 ? rest : rest.Substring(0, slash);
                if (children.Any(c => c.Name == name))
                    continue;
                children.Add(slash < 0
                    ? new BrowseElement { Name = name, ItemName = item.ItemName, IsItem = true }
                    : OpcServerSimulator.Branch(name, prefix + name));
            }
            return children.ToArray();
        }
    }

    /// <summary>
    /// One item of a simulated device: a variable (plain or indexed) or the HART_Frame item.
    /// </summary>
    internal class SimulatedItem
    {
        public SimulatedItem(SimulatedDevice device, string varName, string itemName)
        {
            Device = device;
            VarName = varName;
            ItemName = itemName;
        }

        public SimulatedDevice Device { get; private set; }
        public string VarName { get; private set; }
        public string ItemName { get; private set; }
        public bool IsHartFrame { get; set; }
        public byte[] LastAnswer { get; set; }
        public int ErrorCode { get; set; }
        public string IndexVarName { get; set; }
        public Dictionary<int, object> IndexedValues = new Dictionary<int, object>();
        private object _Value;

        /// <summary>
        /// False when the item is indexed and its index variable holds an index it has no value for.
        /// </summary>
        public bool TryGetValue(out object value)
        {
            if (IndexVarName == null)
            {
                value = _Value;
                return true;
            }
            value = null;
            object index = Device.GetRawValue(IndexVarName);
            return index != null && IndexedValues.TryGetValue(Convert.ToInt32(index, CultureInfo.InvariantCulture), out value);
        }

        public void SetValue(object value)
        {
            if (IndexVarName == null)
                _Value = value;
            else
                IndexedValues[Convert.ToInt32(Device.GetRawValue(IndexVarName), CultureInfo.InvariantCulture)] = value;
        }
    }
}
