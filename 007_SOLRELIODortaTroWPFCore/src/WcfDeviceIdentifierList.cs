/*
 * Converts device identity lists between this service-facing list and Common.DeviceIdentifierList.
 * Each direction builds a new list and adds every Common.DeviceIdentity in enumeration order.
 */
#region Using Directives

using System.Collections.Generic;
using System.Runtime.Serialization;
using Common = SOLRELIO.Common;
#endregion

namespace SOLRELIO.DortaTro.WPFCore
{
    [CollectionDataContract()]
    public class WcfDeviceIdentifierList : List<SOLRELIO.Common.DeviceIdentity>
    {

        public Common.DeviceIdentifierList CloneToDeviceIdentifierList()
        {
            Common.DeviceIdentifierList deviceIdentifierList = new Common.DeviceIdentifierList();
            foreach (Common.DeviceIdentity deviceId in this)
            {
                deviceIdentifierList.Add(deviceId);
            }
            return deviceIdentifierList;
        }

        /// <summary>
        /// Reads only its argument, so any instance, even an empty one, can act as the receiver. A
        /// null argument throws when the foreach starts.
        /// </summary>
        public WcfDeviceIdentifierList CloneToWcfDeviceIdentifierList(Common.DeviceIdentifierList deviceIdentifierList)
        {
            WcfDeviceIdentifierList value = new WcfDeviceIdentifierList();
            foreach (Common.DeviceIdentity deviceId in deviceIdentifierList)
            {
                value.Add(deviceId); 
            }
            return value;
        }


    }
}
