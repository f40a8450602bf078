/*
 * Writes one audit event through two COM objects created by ProgID. The first is an event iterator
 * that is filled item by item. The second is a broker proxy whose LogEvent receives that filled
 * event. Each call returns a short status where 5000 means success. A failing item is logged and
 * the next item is still set. A failing broker call is logged with a message chosen by its code.
 * Any exception, such as a ProgID that cannot be created or a cast that fails, is caught and
 * logged instead of being thrown, and the caller gets no result either way.
 */
#region Using Directives

using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Resources;
using Emerson.AMS.Public.AmsAtTlb.Interop;
using Microsoft.VisualBasic;


#endregion

namespace MVScheduler
{
    public static class AuditTrail
    {
        public static SOLRELIO.DortaTro.AMSDeviceIdentity Identity;

        /// <summary>
        /// group and cateogory are ProgIDs, stored as EventGroupProgID and EventCategoryProgID.
        /// auditReason and amsusername become EventReason and AmsUserName. Their values are not
        /// checked here; only the COM object's return codes show a rejection.
        /// </summary>
        public static void WriteEventLog(string group, string cateogory, string auditReason, string amsusername)
        {
            try
            {
                // 5000 equals S_EWBP_METHOD_EXECUTION_SUCCESS in the enum below, and every status
                // is compared against it.
                short AMSErrorCode = 5000;
                short returnCode = AMSErrorCode;
                string logMessage = "";

                // Interaction.CreateObject, the Visual Basic late-bound creation call, resolves
                // these ProgIDs through the registry.
                const string ProgID_EventWriteIter = "AmsAtInter.EvtWriteIter";
                const string ProgID_EventWriteBrokerProxy = "AmsAtInter.EvtWriteBrokerProxy";

                string m_ErrorMessage = string.Empty;

                // The object is created from its ProgID; a ProgID that is not registered throws
                // before any item is set.
                object comObject = Interaction.CreateObject(ProgID_EventWriteIter);
                IIterByName eventIter;
                IData eventData;

                // The cast goes through COM QueryInterface. An object without IIterByName throws
                // InvalidCastException, which the catch at the end logs.
                eventIter = (IIterByName)comObject;
                // This is the same COM object seen through IData. The broker receives this
                // interface, so the items set through eventIter are the event it logs.
                eventData = (IData)eventIter;

                // Each item is checked on its own. A code other than 5000 is only logged and the
                // method goes on, so the broker can still receive a partly filled event.
                returnCode = eventIter.SetItemByName("EventCategoryProgID", cateogory);
                if (returnCode != AMSErrorCode)
                {
                    logMessage = string.Format("AuditTrail EventCat failed with error code = {0}", returnCode);
                    SOLRELIO.Log.Error(logMessage);
                }

                returnCode = eventIter.SetItemByName("AmsUserName", amsusername);
                if (returnCode != AMSErrorCode)
                {
                    logMessage = string.Format("AuditTrail EventCat failed with error code = {0}", returnCode);
                    SOLRELIO.Log.Error(logMessage);
                }

                // The source application is fixed text, the same for every event written.
                returnCode = eventIter.SetItemByName("EventSourceApplication", "Meter Verification Scheduler");
                if (returnCode != AMSErrorCode)
                {
                    logMessage = string.Format("AuditTrail EventCat failed with error code = {0}", returnCode);
                    SOLRELIO.Log.Error(logMessage);
                }

                returnCode = eventIter.SetItemByName("EventReason", auditReason);
                if (returnCode != AMSErrorCode)
                {
                    logMessage = string.Format("AuditTrail EventCat failed with error code = {0}", returnCode);
                    SOLRELIO.Log.Error(logMessage);
                }

                returnCode = eventIter.SetItemByName("EventGroupProgID", group);
                if (returnCode != AMSErrorCode)
                {
                    logMessage = string.Format("AuditTrail EventCat failed with error code = {0}", returnCode);
                    SOLRELIO.Log.Error(logMessage);
                }

                returnCode = eventIter.SetItemByName("950E42B3-FC4F-11d4-A746-006008AF8F0C", m_ErrorMessage);
                if (returnCode != AMSErrorCode)
                {
                    logMessage = string.Format("AuditTrail EventCat failed with error code = {0}", returnCode);
                    SOLRELIO.Log.Error(logMessage);
                }


                // Now work on the broker
                //
                comObject = null;
                // The broker is created only after all items are set. If this creation fails, the
                // filled event is never sent.
                comObject = Interaction.CreateObject(ProgID_EventWriteBrokerProxy);
                IEventWriteBrokerProxy eventWriteBrokerProxy;



                eventWriteBrokerProxy = (IEventWriteBrokerProxy)comObject;

                
                AMSErrorCode = 5000;
                short brokerReturnCode = AMSErrorCode;
                // LogEvent receives the IData view of the iterator filled above. Its return value
                // is used only for logging.
                brokerReturnCode = eventWriteBrokerProxy.LogEvent(eventData);
                if (brokerReturnCode != AMSErrorCode)
                {
                    // Codes 5001 to 5016 each get a fixed message, and any other code falls to the
                    // default with the raw number. For example, 5011 logs "Audit Trail ERROR:
                    // Device not found", while 6000 logs "Audit Trail write Failed with Error code
                    // = 6000".
                    switch (brokerReturnCode)
                    {
                        case (short)AmsAtTlb_0133_0001.E_EWBP_AMS_SERVER_ACCESS_FAILURE:
                            SOLRELIO.Log.Error("AMS ERROR: AMS server access Failure");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_SENDING_EVENT_TO_AMS_SERVER_FAILURE:
                            SOLRELIO.Log.Error("AMS ERROR: Sending event to AMS server Failure");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_AMS_FILE_SERVER_NOT_FOUND:
                            SOLRELIO.Log.Error("AMS ERROR: AMS File Server Not found");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_DLL_INITIALIZATION__FAILURE:
                            SOLRELIO.Log.Error("AMS ERROR: DLL Initiatialization failure");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_AMS_DCI_OPERATION_FAILURE:
                            SOLRELIO.Log.Error("AMS ERROR: AMS DCI Operation Failure");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_UNSUPPORTED_EVENT_CATEGORY:
                            SOLRELIO.Log.Error("SNAPON ERROR: Unsupported event cateory");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_UNSUPPORTED_EVENT_GROUP:
                            SOLRELIO.Log.Error("SNAPON ERROR: Unsupported event group");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_REQUIRED_EVENT_DETAILED_DATA_NOT_ENTERED:
                            SOLRELIO.Log.Error("SNAPON ERROR: Reqd Event detail data not entered");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_WRONG_EVENT_DETAILED_DATA:
                            SOLRELIO.Log.Error("SNAPON ERROR: Wrong Event detail data");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_UNSUPPORTED_EVENT_CATEGORY_TYPE:
                            SOLRELIO.Log.Error("SNAPON ERROR: Wrong Event detail data");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_DEVICE_NOT_FOUND:
                            SOLRELIO.Log.Error("Audit Trail ERROR: Device not found");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_DATABASE_ACCESS_FAILURE:
                            SOLRELIO.Log.Error("Audit Trail ERROR: Database Access Failed");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_INVALID_DATA_ENTERED:
                            SOLRELIO.Log.Error("Audit Trail ERROR: Invalid data entered");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_SCHEMA_VALIDATION_FAILURE:
                            SOLRELIO.Log.Error("Audit Trail ERROR: Schema Validation Failure");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_INVALID_ALERT_ID:
                            SOLRELIO.Log.Error("Audit Trail ERROR: Invalid Alert ID");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_INVALID_ALERT_TYPE:
                            SOLRELIO.Log.Error("Audit Trail ERROR: Invalid Alert Type");
                            break;
                        default:
                            logMessage = string.Format(" Audit Trail write Failed with Error code = {0}", brokerReturnCode);
                            SOLRELIO.Log.Error(logMessage);
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                // ex.ToString includes the exception type, message and stack trace, so the full
                // detail goes to the log while the caller sees nothing.
                SOLRELIO.Log.Error("AuditTrail write failed: " + ex.ToString());
            }
        }
        /// <summary>
        /// Broker return codes that the switch above compares after a cast to short.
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
        private enum AmsAtTlb_0133_0002 : short
        {

            S_EWI_METHOD_EXECUTION_SUCCESS = 5000,
            E_EWI_METHOD_NOT_IMPLEMENTED = 5001
        }

    }
}
