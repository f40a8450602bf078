/*
 * Sends one audit-trail event per call to an event broker through COM objects created by ProgID.
 * The constructor keeps the device identity and creates an event iterator and a broker proxy. The
 * iterator is held twice: as IIterByName for setting named fields, and as IData for handing the
 * same object to the broker. WriteEventLog sets six fields, logs any field that did not return the
 * success code and carries on, then calls LogEvent and turns its result code into a log message.
 * Exceptions inside WriteEventLog are caught and logged, not passed to the caller.
 */
using System;
using System.Xml.XPath;
using System.Data.SqlClient;

using Emerson.AMS.Public.AmsAtTlb.Interop;

using SOLRELIO.DortaTro.WPFCore;
using SOLRELIO.DortaTro.WPFCore.COMWrapper;
using SOLRELIO.Util;
using MVSnapOnDB;
using Microsoft.VisualBasic;

namespace SOLRELIO.DortaTro.Service
{
    public class AuditTrail : IDisposable
    {
        /// <summary>
        /// Result codes returned by SetItemByName and LogEvent: 5000 is success, and 5001 to 5016
        /// are failures, each of which has its own case in WriteEventLog.
        /// </summary>
        public enum AmsAtTlb_0133_0001 : short
        {
            S_EWBP_METHOD_EXECUTION_SUCCESS = 5000,
            E_EWBP_AMS_SERVER_ACCESS_FAILURE = 5001,
            E_EWBP_SENDING_EVENT_TO_AMS_SERVER_FAILURE = 5002,
            E_EWBP_AMS_FILE_SERVER_NOT_FOUND = 5003,
            E_EWBP_UNSUPPORTED_EVENT_CATEGORY = 5004,
            E_EWBP_UNSUPPORTED_EVENT_GROUP = 5005,
            E_EWBP_REQUIRED_EVENT_DETAILED_DATA_NOT_ENTERED = 5006,
            E_EWBP_DLL_INITIALIZATION__FAILURE = 5007,
            E_EWBP_AMS_DCI_OPERATION_FAILURE = 5008,
            E_EWBP_WRONG_EVENT_DETAILED_DATA = 5009,
            E_EWBP_UNSUPPORTED_EVENT_CATEGORY_TYPE = 5010,
            E_EWBP_DEVICE_NOT_FOUND = 5011,
            E_EWBP_DATABASE_ACCESS_FAILURE = 5012,
            E_EWBP_INVALID_DATA_ENTERED = 5013,
            E_EWBP_SCHEMA_VALIDATION_FAILURE = 5014,
            E_EWBP_INVALID_ALERT_ID = 5015,
            E_EWBP_INVALID_ALERT_TYPE = 5016        
        }

        enum AmsAtTlb_0133_0002 : short
        {
            S_EWI_METHOD_EXECUTION_SUCCESS = 5000,
            E_EWI_METHOD_NOT_IMPLEMENTED = 5001,
        }

        /// <summary>
        /// May be null; WriteEventLog then writes an empty user name and an empty point tag.
        /// </summary>
        private AMSDeviceIdentity _Identity;
        private IIterByName _IIterByNameForEvtWriteIter;
        /// <summary>
        /// Same COM object as the iterator above, seen through IData, so the fields set by name are
        /// exactly what LogEvent receives.
        /// </summary>
        private IData _IDataForEvtWriteIter;
        private IEventWriteBrokerProxy _IEventWriteBrokerProxy;
        
        public AuditTrail(AMSDeviceIdentity identity)
        {
            _Identity = identity;
            // The bool result is ignored. If creation fails, the fields stay null, and each later
            // WriteEventLog call fails on its first SetItemByName and only logs the exception
            // message.
            InitializeObjects();
        }

        private bool InitializeObjects()
        {
            try
            {
                _IIterByNameForEvtWriteIter = (IIterByName)Interaction.CreateObject("AmsAtInter.EvtWriteIter");
                // The cast to IData queries the same COM object for a second interface; if the
                // object lacks it, the InvalidCastException makes this method return false.
                _IDataForEvtWriteIter = (IData)this._IIterByNameForEvtWriteIter;

                _IEventWriteBrokerProxy = (IEventWriteBrokerProxy)Interaction.CreateObject("AmsAtInter.EvtWriteBrokerProxy");
            }
            catch (Exception)
            {
                return false;
            }


            return true;
        }

        /// <summary>
        /// group and cateogory are stored as the event's group and category ProgIDs, and
        /// auditReason becomes the event reason.
        /// </summary>
        public void WriteEventLog(string group, string cateogory, string auditReason)
        {
            try
            {

                // Each SetItemByName result is compared against this success value of 5000.
                Int16 resultForAuditTrail = (Int16)AmsAtTlb_0133_0001.S_EWBP_METHOD_EXECUTION_SUCCESS;
                Int16 tempResult = resultForAuditTrail;
                string logMessage = "";

                string amsUserName = string.Empty;
                string pointTag = string.Empty;
                if (_Identity != null)
                {
                    amsUserName = _Identity.AMSUserName;
                    pointTag = _Identity.AMSTag;
                }
                // A failing field is logged and the method goes on, so LogEvent still runs with
                // whichever fields were accepted.
                tempResult = this._IIterByNameForEvtWriteIter.SetItemByName("EventCategoryProgID", cateogory);
                if (tempResult != resultForAuditTrail)
                {
                    logMessage = string.Format("AuditTrail EventCat failed with error code = {0}", tempResult);
                    SOLRELIO.Log.Error(logMessage); 
                    
                }
                tempResult = this._IIterByNameForEvtWriteIter.SetItemByName("AmsUserName", amsUserName);
                if (tempResult != resultForAuditTrail)
                {
                    logMessage = string.Format("AuditTrail EventCat failed with error code = {0}", tempResult);
                    SOLRELIO.Log.Error(logMessage); 
                    
                }
                // The source application name is fixed for every event written by this class.
                tempResult = this._IIterByNameForEvtWriteIter.SetItemByName("EventSourceApplication", "Meter Verification Scheduler");
                if (tempResult != resultForAuditTrail)
                {
                    logMessage = string.Format("AuditTrail EventCat failed with error code = {0}", tempResult);
                    SOLRELIO.Log.Error(logMessage); 
                    
                }
                tempResult = this._IIterByNameForEvtWriteIter.SetItemByName("EventReason", auditReason);
                if (tempResult != resultForAuditTrail)
                {
                    logMessage = string.Format("AuditTrail EventCat failed with error code = {0}", tempResult);
                    SOLRELIO.Log.Error(logMessage); 
                    
                }
                tempResult = this._IIterByNameForEvtWriteIter.SetItemByName("EventGroupProgID", group);
                if (tempResult != resultForAuditTrail)
                {
                    logMessage = string.Format("AuditTrail EventCat failed with error code = {0}", tempResult);
                    SOLRELIO.Log.Error(logMessage); 
                    
                }
                // The point tag is stored under a key written as a GUID string rather than a plain
                // name.
                tempResult = this._IIterByNameForEvtWriteIter.SetItemByName("950E42B3-FC4F-11d4-A746-006008AF8F0C", pointTag);
                if (tempResult != resultForAuditTrail)
                {
                    logMessage = string.Format("AuditTrail EventCat failed with error code = {0}", tempResult);
                    SOLRELIO.Log.Error(logMessage); 
                    
                }

                // Write Event Log
                Int16 res = (Int16)AmsAtTlb_0133_0001.S_EWBP_METHOD_EXECUTION_SUCCESS;
                // LogEvent gets the IData view of the iterator, so it sends the six values set
                // above.
                res = _IEventWriteBrokerProxy.LogEvent(this._IDataForEvtWriteIter);

                if (res != (Int16)AmsAtTlb_0133_0001.S_EWBP_METHOD_EXECUTION_SUCCESS)
                {
                    // Any short can be cast to the enum; a code with no case here, such as 5020,
                    // goes to default and is logged as its number.
                    switch (((AmsAtTlb_0133_0001)res))
                    {
                        case AmsAtTlb_0133_0001.E_EWBP_AMS_SERVER_ACCESS_FAILURE:
                            SOLRELIO.Log.Error("AMS ERROR: AMS server access Failure");
                            break;

                        case AmsAtTlb_0133_0001.E_EWBP_SENDING_EVENT_TO_AMS_SERVER_FAILURE:
                            SOLRELIO.Log.Error("AMS ERROR: Sending event to AMS server Failure");
                            break;

                        case AmsAtTlb_0133_0001.E_EWBP_AMS_FILE_SERVER_NOT_FOUND:
                            SOLRELIO.Log.Error("AMS ERROR: AMS File Server Not found");
                            break;

                        case AmsAtTlb_0133_0001.E_EWBP_DLL_INITIALIZATION__FAILURE:
                            SOLRELIO.Log.Error("AMS ERROR: DLL Initiatialization failure");
                            break;

                        case AmsAtTlb_0133_0001.E_EWBP_AMS_DCI_OPERATION_FAILURE:
                            SOLRELIO.Log.Error("AMS ERROR: AMS DCI Operation Failure");
                            break;

                        case AmsAtTlb_0133_0001.E_EWBP_UNSUPPORTED_EVENT_CATEGORY:
                            SOLRELIO.Log.Error("SNAPON ERROR: Unsupported event cateory");
                            break;

                        case AmsAtTlb_0133_0001.E_EWBP_UNSUPPORTED_EVENT_GROUP:
                            SOLRELIO.Log.Error("SNAPON ERROR: Unsupported event group");
                            break;

                        case AmsAtTlb_0133_0001.E_EWBP_REQUIRED_EVENT_DETAILED_DATA_NOT_ENTERED:
                            SOLRELIO.Log.Error("SNAPON ERROR: Reqd Event detail data not entered");
                            break;

                        case AmsAtTlb_0133_0001.E_EWBP_WRONG_EVENT_DETAILED_DATA:
                            SOLRELIO.Log.Error("SNAPON ERROR: Wrong Event detail data");
                            break;

                        case AmsAtTlb_0133_0001.E_EWBP_UNSUPPORTED_EVENT_CATEGORY_TYPE:
                            SOLRELIO.Log.Error("SNAPON ERROR: Wrong Event detail data");
                            break;

                        case AmsAtTlb_0133_0001.E_EWBP_DEVICE_NOT_FOUND:
                            SOLRELIO.Log.Error("Audit Trail ERROR: Device not found");
                            break;

                        case AmsAtTlb_0133_0001.E_EWBP_DATABASE_ACCESS_FAILURE:
                            SOLRELIO.Log.Error("Audit Trail ERROR: Database Access Failed");
                            break;

                        case AmsAtTlb_0133_0001.E_EWBP_INVALID_DATA_ENTERED:
                            SOLRELIO.Log.Error("Audit Trail ERROR: Invalid data entered");
                            break;

                        case AmsAtTlb_0133_0001.E_EWBP_SCHEMA_VALIDATION_FAILURE:
                            SOLRELIO.Log.Error("Audit Trail ERROR: Schema Validation Failure");
                            break;
                        case AmsAtTlb_0133_0001.E_EWBP_INVALID_ALERT_ID:
                            SOLRELIO.Log.Error("Audit Trail ERROR: Invalid Alert ID");
                            break;

                        case AmsAtTlb_0133_0001.E_EWBP_INVALID_ALERT_TYPE:
                            SOLRELIO.Log.Error("Audit Trail ERROR: Invalid Alert Type");
                            break;

                        default:
                            logMessage = string.Format(" Audit Trail write Failed with Error code = {0}", res);
                            SOLRELIO.Log.Error(logMessage); 
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not its stack trace. This also covers
                // calls made after Dispose, when the COM fields are null.
                SOLRELIO.Log.Error("Exception occured during Audit Trail - " + ex.Message); 
                
            }
             

        }

        public void Dispose()
        {
            // SuppressFinalize tells the runtime this object needs no finalization after an
            // explicit Dispose.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool IsDisposable)
        {
            // Only the references are dropped; the COM objects are not released explicitly, so
            // their release is left to the runtime's wrappers.
            if (IsDisposable)
            {
                    _IIterByNameForEvtWriteIter = null;
                    _IDataForEvtWriteIter = null;
                    _IEventWriteBrokerProxy = null;
            }
        }
    }
}
