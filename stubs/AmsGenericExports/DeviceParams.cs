// Stand-in for the AMS device export COM library (amsgenericexports, ProgID AMSGenericExports.DeviceParams):
// only what the scheduler service calls. GetDeviceList answers the AMS export request with the devices of
// the AMS server in the export XML the service reads (SchedulerService.GetAvailableDeviceList):
//   <AMSExport Version=".." ClientId="..">
//     <Device AMSTag=".." AMSId=".." PlantServer=".." Manufacturer=".." DevType=".." DevRev=".." Protocol="..">
//       <SN HartDeviceId=".."/>   (FFDeviceId=".." for a Fieldbus device)
//     </Device>
//   </AMSExport>
// The devices come from the source registered in DeviceParamsClass.DeviceSource: by default the
// devices of the simulated AMS OPC server of this process (stubs/OpcNetApi), each known there by its
// moniker /DeviceId/<AMS id>; with none registered the export lists no device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AMS.OPCServer;
using System.Runtime.InteropServices;
using System.Xml;

namespace amsgenericexports
{
    [ComImport, Guid("6E0C3F5A-4D0B-4C46-9F0E-2B8F3B7D1A01")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface _DeviceParams
    {
        object GetDeviceList(ref object pStruct, string xmlParams);
    }

    [ComImport, Guid("6E0C3F5A-4D0B-4C46-9F0E-2B8F3B7D1A01")]
    [CoClass(typeof(DeviceParamsClass))]
    public interface DeviceParams : _DeviceParams
    {
    }

    /// <summary>One device of the AMS server as the export lists it.</summary>
    public class ExportedDevice
    {
        public string AMSTag { get; set; }
        public string AMSId { get; set; }
        public string PlantServer { get; set; }
        public string Manufacturer { get; set; }
        public string DevType { get; set; }
        public string DevRev { get; set; }
        /// <summary>"HART" or "FF".</summary>
        public string Protocol { get; set; }
        public string HartDeviceId { get; set; }
        public string FFDeviceId { get; set; }
    }

    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("29719664-DEA3-4C9E-B69B-BBA5E05B6927")]
    [ProgId("AMSGenericExports.DeviceParams")]
    public class DeviceParamsClass : DeviceParams
    {
        /// <summary>The devices the AMS server holds, asked for at each export.</summary>
        public static Func<IEnumerable<ExportedDevice>> DeviceSource { get; set; } = SimulatedServerDevices;

        private static IEnumerable<ExportedDevice> SimulatedServerDevices()
        {
            return OpcServerSimulator.Instance.Devices.Select(d => new ExportedDevice
            {
                AMSTag = d.Tag,
                AMSId = d.Moniker.Substring(d.Moniker.LastIndexOf('/') + 1),
                PlantServer = Environment.MachineName,
                Manufacturer = d.Manufacturer,
                DevType = d.DeviceTypeName,
                DevRev = d.DeviceRevision.ToString(),
                Protocol = d.IsHart ? "HART" : "FF"
            });
        }

        /// <summary>
        /// Answers an export request (&lt;AMSExportParams Version=".." ClientId=".." .../&gt;) with the
        /// export XML of every device of the AMS server, as a string.
        /// </summary>
        public object GetDeviceList(ref object pStruct, string xmlParams)
        {
            var request = new XmlDocument();
            request.LoadXml(xmlParams);
            XmlElement parameters = request.DocumentElement;

            var text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true }))
            {
                writer.WriteStartElement("AMSExport");
                writer.WriteAttributeString("Version", parameters.GetAttribute("Version"));
                writer.WriteAttributeString("ClientId", parameters.GetAttribute("ClientId"));
                Func<IEnumerable<ExportedDevice>> source = DeviceSource;
                if (source != null)
                {
                    foreach (ExportedDevice device in source())
                    {
                        writer.WriteStartElement("Device");
                        Attribute(writer, "AMSTag", device.AMSTag);
                        Attribute(writer, "AMSId", device.AMSId);
                        Attribute(writer, "PlantServer", device.PlantServer);
                        Attribute(writer, "Manufacturer", device.Manufacturer);
                        Attribute(writer, "DevType", device.DevType);
                        Attribute(writer, "DevRev", device.DevRev);
                        Attribute(writer, "Protocol", device.Protocol);
                        writer.WriteStartElement("SN");
                        Attribute(writer, "HartDeviceId", device.HartDeviceId);
                        Attribute(writer, "FFDeviceId", device.FFDeviceId);
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();
            }
            return text.ToString();
        }

        private static void Attribute(XmlWriter writer, string name, string value)
        {
            if (value != null)
                writer.WriteAttributeString(name, value);
        }
    }
}
