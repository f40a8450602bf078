namespace MVSnapOnDB
{
    /// <summary>
    /// A row of the previous-reports list: a run and the test info entered for it.
    /// </summary>
    public class ReportDataSets
    {
        public MVReport Report { get; set; }

        public MVTestInfo TestInfo { get; set; }
    }
}
