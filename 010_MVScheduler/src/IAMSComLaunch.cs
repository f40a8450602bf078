using System.Runtime.InteropServices;

namespace MVScheduler
{
    /// <summary>
    /// The COM interface of AMSComLaunch (AMSComLaunch.InterfaceId). Dual, so the MV application can
    /// call it late-bound through IDispatch.
    /// </summary>
    [ComVisible(true)]
    [Guid("71621911-AEC7-42B5-957A-95585E7ACE8D")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IAMSComLaunch
    {
        void AddTasktoSchedule(string AMSDataUserName, string AMSData);

        void launchSnapOn(string operation, string amsdata);
    }
}
