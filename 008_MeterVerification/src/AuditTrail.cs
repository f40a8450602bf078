/*
 * Records an audit event by filling one late-bound COM event object with fields and handing it to
 * a second late-bound broker object, which sends it. WriteEventLog takes the group, category and
 * reason from the caller, and the user name and tag from the shared static Identity, which a
 * caller sets beforehand. Each field is set and checked in turn, and a failed field is logged
 * while the next one is still set. The broker's result code is turned into a log message, and
 * every exception raised inside the method is logged instead of reaching the caller.
 */
using System;
using System.Runtime.InteropServices;


using SOLRELIO;
using SOLRELIO.Common;
using SOLRELIO.DortaTro;

using Velledex.AMS.Public.AmsAtTlb.Interop;
using Microsoft.VisualBasic;

namespace MeterVerification
{
    public static class AuditTrail
    {
        /// <summary>
        /// Shared by every caller of WriteEventLog, and DeviceInfoPage.Enter assigns it before its
        /// first write. Writes made while it is null send empty user name and tag fields, and a
        /// later assignment changes those fields for every write that follows.
        /// </summary>
        public static AMSDeviceIdentity Identity;
        /// <summary>
        /// Named result codes for the broker's LogEvent call: 5000 is success and 5001 to 5016 are
        /// failures. WriteEventLog compares against local short constants with the same values
        /// rather than these members.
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
            E_EWBP_INVALID_ALERT_TYPE = 5016,

        }

        /// <summary>
        /// Two codes, success and not implemented, that reuse 5000 and 5001 from the codes above
        /// under other names.
        /// </summary>
        private enum AmsAtTlb_0133_0002 : short
        {
            S_EWI_METHOD_EXECUTION_SUCCESS = 5000,
            E_EWI_METHOD_NOT_IMPLEMENTED = 5001
        }

        /// <summary>
        /// Returns nothing, so success or failure shows only in the log.
        /// </summary>
        public static void WriteEventLog(string group, string cateogory, string auditReason)
        {
            try
            {
                // 5000 is the success code for both the field setters and LogEvent, and every
                // result below is compared against it.
                short EWBP_METHOD_EXECUTION_SUCCESS = 5000;

                short retval = EWBP_METHOD_EXECUTION_SUCCESS;
                var logMessage = "";

                string UserName = string.Empty;
                string tag = string.Empty;

                // When Identity is null, the user name and tag stay empty strings and the event is
                // still written without them.
                if (Identity != null)
                {
                    UserName = Identity.AMSUserName;
                    tag = Identity.AMSTag;
                }

                object comObject;
                // The object is created from its ProgID so the component is bound late. A ProgID
                // that is not registered throws, which ends the method through the catch below.
                comObject = Interaction.CreateObject("AmsAtInter.EvtWriteIter");

                // The same COM object is cast to two interfaces, so the fields set through
                // eventIter are what eventData carries to LogEvent; both variables must refer to
                // this one object.
                IIterByName eventIter = (IIterByName)comObject;

                var eventData = (IData)eventIter;

                //Set the category ID
                retval = eventIter.SetItemByName("EventCategoryProgID", cateogory);

                // A failed setter is only logged: the method goes on to the next field and still
                // sends the event, so an event can reach the broker with some fields missing.
                if (retval != EWBP_METHOD_EXECUTION_SUCCESS)
                {
                    logMessage = string.Format("AuditTrail EventCat failed with error code = {0}", retval);
                    Log.Error(logMessage);
                }

                retval = eventIter.SetItemByName("AmsUserName", UserName);
                if (retval != EWBP_METHOD_EXECUTION_SUCCESS)
                {
                    logMessage = string.Format("AuditTrail EventCat failed with error code = {0}", retval);
                    Log.Error(logMessage);
                }
                retval = eventIter.SetItemByName("EventSourceApplication", "Meter Verification");
                if (retval != EWBP_METHOD_EXECUTION_SUCCESS)
                {
                    logMessage = string.Format("AuditTrail EventCat failed with error code = {0}", retval);
                    Log.Error(logMessage);
                }
                retval = eventIter.SetItemByName("EventReason", auditReason);
                if (retval != EWBP_METHOD_EXECUTION_SUCCESS)
                {
                    logMessage = string.Format("AuditTrail EventCat failed with error code = {0}", retval);
                    Log.Error(logMessage);
                }

                retval = eventIter.SetItemByName("EventGroupProgID", group);
                if (retval != EWBP_METHOD_EXECUTION_SUCCESS)
                {
                    logMessage = string.Format("AuditTrail EventCat failed with error code = {0}", retval);
                    Log.Error(logMessage);
                }

                // The tag is stored under an item whose name is this fixed identifier string
                // rather than a readable name, and it is empty when Identity was null.
                retval = eventIter.SetItemByName("950E42B3-FC4F-11d4-A746-006008AF8F0C", tag);
                if (retval != EWBP_METHOD_EXECUTION_SUCCESS)
                {
                    logMessage = string.Format("AuditTrail EventCat failed with error code = {0}", retval);
                    Log.Error(logMessage);
                }

                // The broker proxy is created the same way. A failure here means the event is
                // never sent, even though all its fields were set.
                comObject = null;
                comObject = Interaction.CreateObject("AmsAtInter.EvtWriteBrokerProxy");

                // If the proxy does not support this interface, the cast throws
                // InvalidCastException, which the catch below logs.
                IEventWriteBrokerProxy eventWriter = (IEventWriteBrokerProxy)comObject;

                const short EWBP_AMS_SERVER_ACCESS_FAILURE = 5001;
                const short EWBP_SENDING_EVENT_TO_AMS_SERVER_FAILURE = 5002;
                const short EWBP_AMS_FILE_SERVER_NOT_FOUND = 5003;
                const short EWBP_UNSUPPORTED_EVENT_CATEGORY = 5004;
                const short EWBP_UNSUPPORTED_EVENT_GROUP = 5005;
                const short EWBP_REQUIRED_EVENT_DETAILED_DATA_NOT_ENTERED = 5006;
                const short EWBP_DLL_INITIALIZATION__FAILURE = 5007;
                const short EWBP_AMS_DCI_OPERATION_FAILURE = 5008;
                const short EWBP_WRONG_EVENT_DETAILED_DATA = 5009;
                const short EWBP_UNSUPPORTED_EVENT_CATEGORY_TYPE = 5010;
                const short EWBP_DEVICE_NOT_FOUND = 5011;
                const short EWBP_DATABASE_ACCESS_FAILURE = 5012;
                const short EWBP_INVALID_DATA_ENTERED = 5013;
                const short EWBP_SCHEMA_VALIDATION_FAILURE = 5014;
                const short EWBP_INVALID_ALERT_ID = 5015;
                const short EWBP_INVALID_ALERT_TYPE = 5016;

                // LogEvent receives the whole filled data object and returns a short result code;
                // the event is sent only here.
                retval = eventWriter.LogEvent(eventData);

                // Success skips the switch, so 5000 never reaches it, and every other value
                // produces exactly one Log.Error line.
                if (retval != EWBP_METHOD_EXECUTION_SUCCESS)
                {
                    // Each known code maps to a fixed message: a return of 5003 logs the
                    // file-server-not-found line, and 5010 uses the same message text as 5009.
                    switch (retval)
                    {
                        case EWBP_AMS_SERVER_ACCESS_FAILURE:
                            Log.Error("AMS ERROR: AMS server access Failure");
                            break;
                        case EWBP_SENDING_EVENT_TO_AMS_SERVER_FAILURE:
                            Log.Error("AMS ERROR: Sending event to AMS server Failure");
                            break;
                        case EWBP_AMS_FILE_SERVER_NOT_FOUND:
                            Log.Error("AMS ERROR: AMS File Server Not found");
                            break;
                        case EWBP_DLL_INITIALIZATION__FAILURE:
                            Log.Error("AMS ERROR: DLL Initiatialization failure");
                            break;
                        case EWBP_AMS_DCI_OPERATION_FAILURE:
                            Log.Error("AMS ERROR: AMS DCI Operation Failure");
                            break;
                        case EWBP_UNSUPPORTED_EVENT_CATEGORY:
                            Log.Error("SNAPON ERROR: Unsupported event cateory");
                            break;
                        case EWBP_UNSUPPORTED_EVENT_GROUP:
                            Log.Error("SNAPON ERROR: Unsupported event group");
                            break;
                        case EWBP_REQUIRED_EVENT_DETAILED_DATA_NOT_ENTERED:
                            Log.Error("SNAPON ERROR: Reqd Event detail data not entered");
                            break;
                        case EWBP_WRONG_EVENT_DETAILED_DATA:
                            Log.Error("SNAPON ERROR: Wrong Event detail data");
                            break;
                        case EWBP_UNSUPPORTED_EVENT_CATEGORY_TYPE:
                            Log.Error("SNAPON ERROR: Wrong Event detail data");
                            break;
                        case EWBP_DEVICE_NOT_FOUND:
                            Log.Error("Audit Trail ERROR: Device not found");
                            break;
                        case EWBP_DATABASE_ACCESS_FAILURE:
                            Log.Error("Audit Trail ERROR: Database Access Failed");
                            break;
                        case EWBP_INVALID_DATA_ENTERED:
                            Log.Error("Audit Trail ERROR: Invalid data entered");
                            break;
                        case EWBP_SCHEMA_VALIDATION_FAILURE:
                            Log.Error("Audit Trail ERROR: Schema Validation Failure");
                            break;
                        case EWBP_INVALID_ALERT_ID:
                            Log.Error("Audit Trail ERROR: Invalid Alert ID");
                            break;
                        case EWBP_INVALID_ALERT_TYPE:
                            Log.Error("Audit Trail ERROR: Invalid Alert Type");
                            break;
                        // Codes outside 5001 to 5016 land here with their number in the message,
                        // so a return of 42 logs that value.
                        default:
                            logMessage = string.Format(" Audit Trail write Failed with Error code = {0}", retval);
                            Log.Error(logMessage);
                            break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Catches failures from creating either COM object, from the casts and from any
                // COM call; the caller never sees them, only the full exception text in the log.
                Log.Error("AuditTrail write failed: " + ex.ToString());
            }
        }
    }
}
