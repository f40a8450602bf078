/*
 * Holds AMS device identity values as entries in the base DeviceIdentity's keyed store. Each
 * string property reads by key through the base's fail-safe string getter and writes by key.
 * FeatureKey is stored as text under "FEATURE_KEY" and read back as an integer. PlantServer uses
 * the key "PlantServerName", so keys do not always match property names.
 */
using System;
using SOLRELIO.Common;

namespace SOLRELIO.DortaTro
{
    public class AMSDeviceIdentity : DeviceIdentity
    {
        public AMSDeviceIdentity(): base()
        {

        }

        public string AMSTag
        {
            get { return GetFailSafeString("AMSTag"); }
            set { this["AMSTag"] = value; }
        }
        public string AMSDeviceID
        {
            get { return GetFailSafeString("AMSDeviceID"); }
            set { this["AMSDeviceID"] = value; }
        }

        public string AMSUserName
        {
            get { return GetFailSafeString("AMSUserName"); }
            set { this["AMSUserName"] = value; }
        }
        public string SensorSerialNumber
        {
            get { return GetFailSafeString("SensorSerialNumber"); }
            set { this["SensorSerialNumber"] = value; }
        }
        public string LongTag
        {
            get { return GetFailSafeString("LongTag"); }
            set { this["LongTag"] = value; }
        }

        public string TransmitterSerialNumber
        {
            get { return GetFailSafeString("TransmitterSerialNumber"); }
            set { this["TransmitterSerialNumber"] = value; }
        }

        public string SensorModel
        {
            get { return GetFailSafeString("SensorModel"); }
            set { this["SensorModel"] = value; }
        }

        /// <summary>
        /// Written with Convert.ToString and read back through the base's integer getter; for
        /// example, 42 is stored as "42".
        /// </summary>
        public int FeatureKey
        {
            get { return GetValueAsInteger("FEATURE_KEY"); }
            set { this["FEATURE_KEY"] = Convert.ToString(value); }

        }

        public string PlantServer
        {
            get { return GetFailSafeString("PlantServerName"); }
            set { this["PlantServerName"] = value; }
        }
     }
}
