// Stand-in for the AMS SnapOn launcher type library (COMLINELAUNCHERLib): the launch interface that the
// AMS host calls on a SnapOn application (008's and 010's AMSComLaunch implement it). Its real interface
// ids are not known here, so these are plain interfaces.
namespace COMLINELAUNCHERLib
{
    public interface ISnapOnLaunchInterface
    {
        void launchSnapOn(string operation, string amsdata);
    }

    /// <summary>The coclass interface of the launcher.</summary>
    public interface SnapOnLaunchInterface : ISnapOnLaunchInterface
    {
    }
}
