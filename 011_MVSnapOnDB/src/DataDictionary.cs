namespace MVSnapOnDB
{
    /// <summary>
    /// One row of a report data set: a label and its value, the fields DataKey and DataValue of
    /// the data sets in MVReport.rdlc.
    /// </summary>
    public class DataDictionary
    {
        public string DataKey { get; set; }

        public string DataValue { get; set; }
    }
}
