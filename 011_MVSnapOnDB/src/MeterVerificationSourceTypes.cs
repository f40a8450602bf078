namespace MVSnapOnDB
{
    /// <summary>
    /// MVReport.SourceType of runs the scheduler service makes; 2 is the number
    /// MeterVerificationContext.GetCustomerInfoReport looks for.
    /// </summary>
    public enum MeterVerificationSourceTypes
    {
        MV_TASK = 2
    }
}
