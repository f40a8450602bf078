using System;
using System.Runtime.InteropServices;

namespace MeterVerification
{
    /// <summary>
    /// The COM interface through which AMS launches the application (AMSComLaunch implements it and
    /// the class factory hands it out). Dual, so the launcher can call it early or late bound.
    /// </summary>
    [ComVisible(true), Guid(AMSComLaunch.InterfaceId), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IAMSComLaunch
    {
        void launchSnapOn(string operation, string amsdata);
    }
}
