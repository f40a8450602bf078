namespace MVSnapOnDB
{
    /// <summary>
    /// Where a report's test information came from, as stored in MVReport.SourceType: 0 a run the
    /// device made on its own (synced from its log, no test information), 2 a configured test (the
    /// scheduler's task, MeterVerificationSourceTypes.MV_TASK), whose customer fields prefill the next test.
    /// </summary>
    public enum ConfigSourceType
    {
        Default = 0,
        Device = 2
    }
}
