using System.IO;
using AMS.OPCServer;
using HartDeviceSimulator;
using SOLRELIO.DortaTro;

namespace DortaTro.Tests
{
    /// <summary>
    /// Devices on the simulated AMS OPC server, one moniker per test so tests don't share state.
    /// The simulated devices carry no licensed feature key.
    /// </summary>
    internal static class SimulatedDevices
    {
        /// <summary>
        /// A 1700 HART transmitter (type 41, revision 6) behind the AMS server: the raw frames of
        /// its HART_Frame item go to the simulated HART device, which answers by the command
        /// layouts of the HART configuration.
        /// </summary>
        public static SimulatedHartDevice AddHart(string id, out AMSDeviceIdentity identity)
        {
            SimulatedHartDevice hart = new SimulatedHartDevice(SnapOnApplication.GetAbsoultePath("Devices\\SnapOnHart.xml"), 0, 31, 41, int.Parse(id));
            SimulatedDevice device = OpcServerSimulator.Instance.AddHartDevice("/DeviceId/" + id, "PT-" + id, "HARTNetwork" + id);
            device.HartResponder = hart.AnswerCommand;
            identity = new AMSDeviceIdentity
            {
                AMSDeviceID = "/DeviceId/" + id + "/Param/",
                AMSTag = "PT-" + id,
                PlantServer = "localhost",
                DeviceType = AppConstants.HART_PROTOCOL,
                VendorCode = 31,
                DeviceTypeCode = 41,
                SoftwareRevision = 6
            };
            return hart;
        }

        /// <summary>
        /// A 2700 Fieldbus transmitter (type 8192, revision 7) with the variables of Devices/SnapOnDD.xml.
        /// </summary>
        public static SimulatedDevice AddFieldbus(string id, out AMSDeviceIdentity identity)
        {
            SimulatedDevice device = OpcServerSimulator.Instance.AddFieldbusDevice("/DeviceId/" + id, "FT-" + id, "FFNetwork" + id);
            device.SetValue("TB/DEVICE_TYPE", 8192);
            device.SetValue("TB/SW_REV", 7);
            device.SetValue("TB/SENSOR_SN", 1234567);
            device.SetValue("TB/FEATURE_KEY", 0);
            device.SetValue("TB/CORE_SW_REV", 4.0f);
            device.SetValue("TB/GSV_ENABLE", false);
            device.SetValue("TB/MASS_FLOW", 12.5f);
            device.SetValue("TB/DENSITY", 0.9982f);
            device.SetValue("TB/TEMPERATURE", 21.5f);
            device.SetValue("TB/FLOCAL1", 1.2345f);
            device.SetValue("TB/FLOCAL2", 4.44f);
            device.SetValue("AI/PV_CODE", 0);
            device.SetValue("TB/MATRIX_UNIT", 163);
            device.SetValue("TB/TEACH_MODE", 1);
            device.SetValue("TB/TEACH_MODE_NAME", "Custom");
            device.SetValue("TB/TOT_SOURCE", 0);
            device.SetValue("TB/TOT_UNIT", 60);
            device.SetValue("TB/MASS_TOT_UNIT", 61);
            device.SetValue("DB/VISC_METHOD", 1);
            device.SetValue("DB/KIN_VISC_UNIT", 55);
            device.SetValue("DB/DYN_VISC_UNIT", 54);
            device.SetValue("TB/CAL_INDEX", 0);
            device.SetIndexedValue("TB/CAL_VALUE", "TB/CAL_INDEX", 0, 0f);
            device.SetIndexedValue("TB/CAL_VALUE", "TB/CAL_INDEX", 1, 11.5f);
            device.SetIndexedValue("TB/CAL_VALUE", "TB/CAL_INDEX", 2, 22.5f);
            identity = new AMSDeviceIdentity
            {
                AMSDeviceID = "/DeviceId/" + id + "/BLOCK/",
                AMSTag = "FT-" + id,
                PlantServer = "localhost",
                DeviceType = AppConstants.FF_PROTOCOL,
                VendorCode = 31,
                DeviceTypeCode = 8192,
                SoftwareRevision = 7
            };
            return device;
        }
    }
}
