using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using COMLINELAUNCHERLib;
using System.Windows.Threading;
using SOLRELIO.DortaTro;
using System.Reflection;
using Unity;
using MVScheduler.ViewModels;

namespace MVScheduler
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [Guid("F7516622-1B4F-4207-A915-7876F6A039EE")]
    public class AMSComLaunch : ReferenceCountedObject, IAMSComLaunch, SnapOnLaunchInterface, ISnapOnLaunchInterface
    {
        #region DllRegister
        // Unique Ids for this coclass and its interface; useful for 
        // generating instances of this coclass and querrying for its interface.

        internal const string ClassId = @"F7516622-1B4F-4207-A915-7876F6A039EE";
        internal const string InterfaceId = @"71621911-AEC7-42B5-957A-95585E7ACE8D";

        [ComRegisterFunction]
        /// <summary>
        /// This function is called when regasm.exe is run passing it this assembly. 
        /// 
        /// To get this assemblies strongly named type information into the registry
        ///    regasm mydotnetassembly.dll
        ///    
        /// To register an unsigned exe as a com local server this function will be called 
        /// with t equal to the exe's type after calling 
        ///    MyCOMLocalServer.exe /RegServer
        ///    
        /// Use Register to add com registry keys to the registry.
        /// </summary>
        /// <param name="t">Type registering</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void Register(Type t)
        {
            try
            {
                COMHelper.RegasmRegisterLocalServer(t);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
                // The message is written first so the failure shows up in the console output of
                // regasm or /RegServer.
                throw e;
            }
        }
        #endregion

        #region DllUnregister
        /// <summary>
        /// This function is called when regasm is run to unregister COM registry keys and 
        /// the server is registered as an unsigned exe with this same assembly type value after 
        /// running com local server with /UnregServer
        /// </summary>
        /// <param name="t">Type unregistering</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [ComUnregisterFunction]
        public static void Unregister(Type t)
        {
            try
            {
                COMHelper.RegasmUnregisterLocalServer(t);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
                throw e;
            }
        }
        #endregion

        /// <summary>
        /// Initialize Scheduler table from MV or VE
        /// </summary>
        /// <param name="AMSDataUserName"></param>
        /// <param name="AMSData"></param>
        public void AddTasktoSchedule(string AMSDataUserName, string AMSData)
        {
            // These values are static, so the scheduler reads whichever call set them last.
            LaunchAddTask = true;
            AMSUserName = AMSDataUserName;
            AmsData = AMSData;
            launchSnapOn();
        }


        /// <summary>
        /// Add Tasks through MV
        /// </summary>
        /// <param name="operation"></param>
        /// <param name="amsdata"></param>
        public void launchSnapOn(string operation, string amsdata)
        {
            // The operation argument is not read; only the user name taken from the XML is stored
            // before launching.
            AMSUserName = GetAmsDataFromXml(amsdata, "AMSUSERNAME");
            launchSnapOn();
        }

        /// <summary>
        /// Returns the text between the first start tag and the first end tag of the element, or
        /// null if either is missing or out of order. For "&lt;A&gt;x&lt;/A&gt;" with element "A"
        /// this gives "x".
        /// </summary>
        public string GetAmsDataFromXml(string xmlData, string element)
        {
            string sDataXML = xmlData;

            string sValue = null;
            string sStartTagElement = "<" + element + ">";
            string sEndTagElement = "</" + element + ">";
            int IStart = sDataXML.IndexOf(sStartTagElement);
            int IEnd = sDataXML.IndexOf(sEndTagElement);
            // A value spanning nested or repeated tags is not handled; only the first occurrence
            // of each tag is used.
            if (IStart >= 0 && IEnd >= 0 && IEnd > IStart)
            {
                IStart = IStart + sStartTagElement.Length;
                sValue = sDataXML.Substring(IStart, IEnd - IStart);
            }

            return sValue;
        }


        /// <summary>
        /// Add Tasks through VE
        /// </summary>
        /// <param name="AMSTag"></param>
        /// <param name="data"></param>
        private void AddTask(string AMSTag, string data)
        {
        }

        /// <summary>
        /// Activate Schedular
        /// </summary>
        public static void launchSnapOn()
        {
            try
            {
                // Only the first process continues; a later launch hands off through
                // SingleInstanceCallback and then exits with code 1.
                if (!ApplicationInstanceManager.CreateSingleInstance(Assembly.GetExecutingAssembly().GetName().Name, SingleInstanceCallback))
                {
                    try
                    {
                        Environment.Exit(1);
                    }
                    catch (Exception ex1)
                    {
                       
                    }
                    return;
                }

                try
                {
                    BootStrapper = new Bootstrapper();
                    // The bootstrapper runs on the WPF dispatcher thread, queued asynchronously so
                    // this COM call returns before the window opens.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() => { BootStrapper.Run(Convert.ToBoolean(true)); }));
                }
                catch (Exception e)
                {
                    
                }

            }
            catch (Exception E)
            {
               
            }
        }

        static void SingleInstanceCallback(object sender, InstanceCallbackEventArgs args)
        {
            if (args == null) return;
            try
            {
                // Brings the already open scheduler window forward instead of creating another; it
                // does nothing until the bootstrapper and its container exist.
                Action<bool> WakeUpEventActions = new Action<bool>((x) =>
                {
                    if (BootStrapper != null && BootStrapper.Container != null)
                    {
                        try
                        {
                            MainWindow mainview = BootStrapper.Container.Resolve<MainWindow>("SchedulerMainWindow");
                            if (mainview != null)
                            {
                                mainview.Activate();
                            }
                        }
                        catch (Exception ex)
                        {
                           
                        }
                    }
                });
                // Marshals onto the UI thread, because the window may only be activated from the
                // thread that owns it.
                System.Windows.Application.Current.Dispatcher.Invoke(WakeUpEventActions, true);
            }
            catch (Exception ex)
            {
            }
            return;
        }

        public static Dispatcher dispatcher = null;
        public static bool IsSchedulerLaunchedfromMV = false;
        private static Bootstrapper BootStrapper = null;

        public static bool LaunchAddTask = false;
        public static string AMSUserName = string.Empty;
        public static string AmsData = string.Empty;
    }
}
