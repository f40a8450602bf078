using SOLRELIO.DortaTro;

namespace MVScheduler
{
    /// <summary>
    /// The output behaviour during meter verification, as the MV application stores it in
    /// MVTestInfo.MVDeviceOutput and in the task's MVOutputType (AppConstants.MVOutputState).
    /// </summary>
    public enum OutputState
    {
        HoldLastMeasurement = (int)AppConstants.MVOutputState.OutputsHeldatLMV,
        HoldFault = (int)AppConstants.MVOutputState.OutputsatFault,
        ContinueMeasurement = (int)AppConstants.MVOutputState.ContinueMeasuring
    }
}
