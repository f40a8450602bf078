/*
 * Builds an AddTask XML document from the device identity (AMS tag, user name, device type) and
 * six test-detail data items, then passes it to the scheduler's COM object. That object is created
 * late-bound by ProgID, and AddTasktoSchedule is called by reflection. Execute returns true
 * whether or not the call succeeds, because every exception is caught.
 */
using System;
using System.Threading;
using SOLRELIO.Common;
using SOLRELIO.DortaTro;
using SOLRELIO.UI;
using MVSnapOnDB;
using SOLRELIO.Data;
using Microsoft.VisualBasic;



namespace MeterVerification
{
    public class AddthisTestToSchedulerOperation : OperationBase, IOperation
    {
        public string ZeroChangeDetails;
        IWidgetController _Controller;
        /// <summary>
        /// Placeholders {0} to {8} are filled in element order by Execute: tag, user name,
        /// protocol, test name, note, owner, company, contact, telephone.
        /// </summary>
        string AddTaskXMLData = @"<?xml version=""1.0""?><AddTask><AmsTag>{0}</AmsTag><AmsUsername>{1}</AmsUsername><Protocol>{2}</Protocol><TestName>{3}</TestName><TestNote>{4}</TestNote><Owner>{5}</Owner><CompanyName>{6}</CompanyName><ContactName>{7}</ContactName><Telephone>{8}</Telephone></AddTask>";
       
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="controller"></param>
        public AddthisTestToSchedulerOperation(IWidgetController controller)
            : base(controller)
        {
            _Controller = controller;
        }

        public bool Execute()
        {
            try
            {
                // The "as" cast yields null for an identity of another type, and the next line
                // then throws into the catch, so no task is sent.
                AMSDeviceIdentity deviceID = _Controller.Device.Identity as AMSDeviceIdentity;
                string tagName = deviceID.AMSTag;
                string AMSUserName = deviceID.AMSUserName;
                string protocol = deviceID.DeviceType;

                DataItem dataitem;

                // GetItem returns null when the widget has no such item; the value then stays
                // empty and its XML element is written empty. The same holds for the five lookups
                // below.
                dataitem = _Controller.GetItem("TestName");
                string testName = string.Empty;
                if (dataitem != null)
                {
                    testName = Convert.ToString(dataitem.Value);
                }

                dataitem = _Controller.GetItem("NoteText");
                string noteText = string.Empty;
                if (dataitem != null)
                {
                    noteText = Convert.ToString(dataitem.Value);
                }

                dataitem = _Controller.GetItem("InstrumentOwner");
                string ownerName = string.Empty;
                if (dataitem != null)
                {
                    ownerName = Convert.ToString(dataitem.Value);
                }

                dataitem = _Controller.GetItem("CompanyName");
                string compName = string.Empty;
                if (dataitem != null)
                {
                    compName = Convert.ToString(dataitem.Value);
                }

                dataitem = _Controller.GetItem("ContactName");
                string contName = string.Empty;
                if (dataitem != null)
                {
                    contName = Convert.ToString(dataitem.Value);
                }

                dataitem = _Controller.GetItem("Telephone");
                string Telephone = string.Empty;
                if (dataitem != null)
                {
                    Telephone = Convert.ToString(dataitem.Value);
                }

                // The scheduler's COM object, created by its ProgID; one that is not registered
                // throws into the catch below.
                object storageObject = Interaction.CreateObject("MVScheduler.AMSComLaunch");
                Type typeOfStorageClass = storageObject.GetType();

                object[] args = new object[2];

                // Passed by position: the user name first, then the formatted XML.
                args[0] = AMSUserName;
                args[1] = string.Format(AddTaskXMLData, tagName, AMSUserName, protocol, testName, noteText, ownerName, compName, contName, Telephone);
                Thread.Sleep(2000);
                // Late binding means a missing or renamed method fails only at runtime, and that
                // exception lands in the catch below; IgnoreReturn discards any result.
                typeOfStorageClass.InvokeMember("AddTasktoSchedule", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.IgnoreReturn, null, storageObject, args);
                // Drops every runtime-callable-wrapper reference to the scheduler object; this is
                // reached only when the invoke did not throw.
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(storageObject);
            }
            catch (Exception)
            {
            }
            return true;
        }
    }
}
