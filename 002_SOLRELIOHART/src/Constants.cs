using System;
using System.Collections.Generic;
using SOLRELIO.HART;
using System.Net;
using System.Net.Sockets;
using SOLRELIO.Common;
using Ninject;
using Ninject.Parameters;

namespace SOLRELIO.HART
{
    #region const
    #region Enumerations

    /// <summary>
    /// Device Status Code definitions
    /// </summary>
    class DeviceStatusCode
    {
        /// <summary>
        /// //Device unusable (no way to reconfigure)
        /// </summary>
        public static readonly byte DEVICE_MALFUNCTION = 0x80;

        /// <summary>
        /// Device configuration changed
        /// </summary>
        public static readonly byte CONFIG_CHANGED = 0x40;

        /// <summary>
        /// Cold start
        /// </summary>
        public static readonly byte COLD_START = 0x20;

        /// <summary>
        /// More information available,use command 48
        /// </summary>
        public static readonly byte MORE_STATUS = 0x10;

        /// <summary>
        /// PVAnalogChannelFixed Output fixed
        /// </summary>
        public static readonly byte PV_AO_FIXED = 0x08;

        /// <summary>
        /// PVAnalogChannel Output saturated
        /// </summary>
        public static readonly byte PV_AO_SATURATED = 0x04;

        /// <summary>
        /// Non PrimaryVariable out of limits
        /// </summary>
        public static readonly byte NPV_OOL = 0x02;
        /// <summary>
        /// PrimaryVariable out of limits	
        /// </summary>
        public static readonly byte PV_OOL = 0x01;
    }
    #endregion
    /// <summary>
    /// HartDevice class to retrieve hart value
    /// </summary>
    public class HartDeviceIdentity : DeviceIdentity
    {
        /// <summary>
        /// Constructor of HARTDeviceIdentity 
        /// </summary>
        /// <param name="dictionary"></param>
        public HartDeviceIdentity(IDictionary<string, string> dictionary)
            : base(dictionary)
        {
            // Initialize must run after the base constructor has loaded the dictionary, since it
            // checks which keys are present.
            this.Initialize();
            // DeviceType is set after Initialize and overrides any value the dictionary supplied.
            base.DeviceType = "PhysicalDevice";
        }

        /// <summary> Hart DeviceID </summary>
        public Int32 HartDeviceID
        {
            // Convert.ToInt32 throws FormatException on a non-numeric stored value. A missing key
            // depends on what the indexer returns.
            get { return Convert.ToInt32(this["HartDeviceID"]); }
            set { this["HartDeviceID"] = value.ToString(); }
        }

        /// <summary>
        /// Initializes the identity.
        /// </summary>
        private void Initialize()
        {
            // A missing ADDRESS key becomes -1 so the locator always has an address segment.
            if (!this.ContainsKey("ADDRESS"))
            {
                base.Address = -1;
            }

            try
            {
                base.DeviceID = "device://" + Dns.GetHostName() + "/" + base.ConnectionType + "/" + base.Port + "/" + base.Address;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Cathch exception", ex);
            }

            // A missing type code or revision also becomes -1, which marks it as not reported.
            if (!this.ContainsKey("DEVICE_TYPE_CODE"))
            {
                base.DeviceTypeCode = -1;
            }

            if (!this.ContainsKey("VERSION"))
            {
                base.SoftwareRevision = -1;
            }
        }
    }
    #endregion 
}
