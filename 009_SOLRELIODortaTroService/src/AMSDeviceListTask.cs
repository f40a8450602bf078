/*
 * Exports the device list from a COM component into an AMSDeviceList.xml file in the application
 * directory. Start only spawns a thread that runs Run. Run resolves the ProgID to a CLSID, creates
 * the COM objects, sends an XML request to GetDeviceList, parses the returned object's text as XML
 * and saves it. Failures while creating the objects or while parsing and saving are logged and end
 * the run, and nothing is reported back to the caller.
 */
using System;
using System.Xml;
using System.Threading;
using System.Xml.XPath;
using System.Data.SqlClient;

using SOLRELIO.DortaTro.WPFCore;
using SOLRELIO.DortaTro.WPFCore.COMWrapper;
using SOLRELIO;

namespace SOLRELIO.DortaTro.Service
{
    internal class AMSDeviceListTask : SnapOnTask
    {
        Thread _TaskThread;

        public AMSDeviceListTask()
        {
        }

        /// <summary>
        /// Returns true as soon as the worker thread is started, before the export has run, so the
        /// result says nothing about whether the file was written.
        /// </summary>
        public override bool Start()
        {
            _TaskThread = new Thread(new ThreadStart(this.Run));
            _TaskThread.Start();
            return true;
        }

        public override bool Stop()
        {
            return true;
        }

        public override bool Pause()
        {
            return true;
        }

        public override bool Resume()
        {
            return true;
        }

        public void Run()
        {
            const string AMSGenericExports = "AMSGenericExports.DeviceParams";
            Guid paramsClsid;
            Int32 hr = COMNative.CLSIDFromProgID(AMSGenericExports, out paramsClsid);
            // A nonzero HRESULT means the ProgID is not registered; the failure is logged on the
            // worker thread and no file is written.
            amsgenericexports.DeviceParams ck;
            try
            {
                if (hr != 0)
                    throw new ApplicationException("CLSIDFromProgID failed w/err 0x" + hr.ToString("X"));
                System.Type amsClassFactory = System.Type.GetTypeFromCLSID(new Guid("29719664-DEA3-4C9E-B69B-BBA5E05B6927"));
                System.Object ckFactory = System.Activator.CreateInstance(amsClassFactory);
                // Activation failures and a failed cast to DeviceParams both land in the catch
                // below, which logs them and leaves Run before any request is sent.
                ck = (amsgenericexports.DeviceParams)System.Activator.CreateInstance(System.Type.GetTypeFromCLSID(paramsClsid));
            }
            catch (Exception ex)
            {
                Log.Error("Error while creating AMS DeviceParams object " + ex);
                return;
            }
            object aliasListObject = null;
            object deviceListObject = null;
            // The request XML goes to GetDeviceList unchanged, together with a null alias list.
            string sBuffer = "<AMSExportParams Version=\"1\" ClientId=\"GALRAVIO1\" AllBlocks=\"true\"></AMSExportParams>";
            // When ck is not a DeviceParams, deviceListObject stays null and the
            // ToString call below throws into the catch, so only an error is logged.
            if (ck is amsgenericexports.DeviceParams)
            {
                deviceListObject = (ck as amsgenericexports.DeviceParams).GetDeviceList(aliasListObject, sBuffer);
            }

            // Save the AMSDeviceList.xml file
            try
            {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                // The returned object's string form must be a complete XML document, or LoadXml
                // throws and no file is written; a valid result overwrites any earlier
                // AMSDeviceList.xml.
                doc.LoadXml(deviceListObject.ToString());
                doc.Save(SnapOnApplication.GetAbsoultePath("\\AMSDeviceList.xml"));
            }
            catch (Exception ex)
            {
                Log.Error("Error while saving AMSDeviceList.xml file " + ex);
            }
        }
    }
}
