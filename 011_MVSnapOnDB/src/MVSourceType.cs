namespace MVSnapOnDB
{
    /// <summary>
    /// Who started a run, as stored in MVReport.SourceType. The report views read the numbers
    /// directly: 0 is a run the device made on its own (synced from its log, not a report), 1 a
    /// run started from AMS (SnapOn).
    /// </summary>
    public enum MVSourceType
    {
        OnDemand = 0,
        AMS = 1
    }
}
