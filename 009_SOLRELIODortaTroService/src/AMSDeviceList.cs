using System;
using System.Configuration.Install;
using System.Linq;
using System.ServiceProcess;
using SOLRELIO.DortaTro.WPFCore;
using amsgenericexports;
using Microsoft.VisualBasic;

namespace SOLRELIO.DortaTro.Service
{
    static class AMSDeviceList
    {
        #region Public Methods

        /// <summary>
        /// Get Devicelist from AMS
        /// </summary>
        public static bool GetDeviceListFromAMS()
        {
            bool retValue = true;

            // The COM class is created from its ProgID at run time. A ProgID that is not
            // registered throws before any file is written.
            object tmTest1 = Interaction.CreateObject("AMSGenericExports.DeviceParams");

            object pStruct = null;
            
            object pvDVars = null;
            string tTestInp = "<AMSExportParams Version=\"1\" ClientId=\"GALRAVIO1\" AllBlocks=\"true\"></AMSExportParams>";
            // If the object is not a DeviceParams, pvDVars stays null. The ToString call then
            // throws inside the try, and the method returns false.
            if (tmTest1 is amsgenericexports.DeviceParams)
                pvDVars = ((_DeviceParams)((DeviceParams)tmTest1)).GetDeviceList(ref pStruct, tTestInp);
            try
            {
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.LoadXml(pvDVars.ToString());
                // The exported device list overwrites AMSDeviceList.xml.
                xmlDoc.Save(SnapOnApplication.GetAbsoultePath("\\AMSDeviceList.xml"));
            }
            catch (Exception ex)
            {
                Log.Error("Error while saving AMSDeviceList.xml file " + ex);
                retValue = false;
            }
            return retValue;

        }
        #endregion
    }
}
