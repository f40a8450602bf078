/*
 * Tests the results-database context against a file that is rebuilt before every test. The
 * constructor recreates the database and opens a writing context. The Add helper stores one report
 * and one AbortCode item per call. Each test then reads back through a separate Reader, so what it
 * checks is what reached the file, not what the writer still holds in memory. The collection
 * attribute runs these tests one at a time with any others in the same collection, since they all
 * share one file.
 */
using System;
using System.Linq;
using Xunit;

namespace MVSnapOnDB.Tests
{
    /// <summary>
    /// The results database API on a database file made from the shipped schema. Each test
    /// stores through one context and reads back through a second, so what is read comes from the
    /// file.
    /// </summary>
    [Collection("ResultsDatabase")]
    public class MeterVerificationContextTests : IDisposable
    {
        /// <summary>
        /// All stores go through this context; xUnit builds a new instance for each test and calls
        /// Dispose after it, so each test gets its own writer.
        /// </summary>
        private readonly MeterVerificationContext _Writer;

        public MeterVerificationContextTests()
        {
            // Create runs before the context is made, so every test starts from a file holding
            // only the schema.
            ResultsDatabase.Create();
            _Writer = new MeterVerificationContext();
        }

        public void Dispose()
        {
            _Writer.Dispose();
        }

        /// <summary>
        /// Stores a report with sensor S-17 and tag FT-101, plus one AbortCode data item. It saves
        /// at once, so the row is in the file before any Reader opens. sourceType defaults to 1 and
        /// abortCode to "0".
        /// </summary>
        private MVReport Add(string cpHartID, int? runNumber, DateTime time, int? sourceType = 1, string abortCode = "0")
        {
            var report = new MVReport
            {
                ID = Guid.NewGuid().ToString(),
                CPHartUniqueID = cpHartID,
                SensorSerialNumber = "S-17",
                RunNumber = runNumber,
                DateTime = time,
                SourceType = sourceType,
                Result = true,
                IsOffline = false,
                AMSTag = "FT-101"
            };
            _Writer.AddReport(report);
            // The data item is tied to its report only through ReportID.
            _Writer.AddMVData(new MVData { ReportID = report.ID, Name = "AbortCode", Value = abortCode });
            _Writer.Save();
            return report;
        }

        [Fact]
        public void StoresAReportWithItsTestInfoDeviceInfoAndDataAndFindsItByTimestampAndTag()
        {
            // The time carries milliseconds (123), and a lookup one second later must find
            // nothing, so the match is on the stored time rather than a rounded one.
            var time = new DateTime(2024, 3, 1, 10, 42, 5, 123);
            var report = new MVReport { ID = Guid.NewGuid().ToString(), DateTime = time, AMSTag = "FT-101", CPHartUniqueID = "CP-1", SensorSerialNumber = "S-17", RunNumber = 4, SourceType = 1, Result = false, IsOffline = true };
            _Writer.AddReport(report);
            // AddReport also makes the added report the context's current Report.
            Assert.Same(report, _Writer.Report);
            _Writer.AddTestInfo(new MVTestInfo { ReportID = report.ID, TestName = "Quarterly", Company = "ACME", MVDeviceOutput = 2 });
            _Writer.AddDeviceInfo(new MVDeviceInfo { ReportID = report.ID, Tag = "FT-101", TransmitterRevision = 7, SensorModel = "CMF100" });
            _Writer.AddMVData(new MVData { ReportID = report.ID, Name = "MVState", Value = "False" });
            _Writer.Save();

            using (var reader = new Reader())
            {
                MVReport read = reader.Context.GetReport(time, "FT-101");
                Assert.Equal(new object[] { report.ID, "CP-1", "S-17", 4, 1, false, true }, new object[] { read.ID, read.CPHartUniqueID, read.SensorSerialNumber, read.RunNumber, read.SourceType, read.Result, read.IsOffline });
                // GetReport sets the reader context's Report to the report it returns.
                Assert.Same(read, reader.Context.Report);
                MVTestInfo testInfo = reader.Context.GetTestInfo(read);
                Assert.Equal(new object[] { "Quarterly", "ACME", 2 }, new object[] { testInfo.TestName, testInfo.Company, testInfo.MVDeviceOutput });
                MVDeviceInfo deviceInfo = reader.Context.GetDeviceInfo(read);
                Assert.Equal(new object[] { "FT-101", 7, "CMF100" }, new object[] { deviceInfo.Tag, deviceInfo.TransmitterRevision, deviceInfo.SensorModel });
                Assert.Equal("False", reader.Context.GetMVData(read).Value);
                // Both the timestamp and the tag must match; changing either gives null.
                Assert.Null(reader.Context.GetReport(time.AddSeconds(1), "FT-101"));
                Assert.Null(reader.Context.GetReport(time, "FT-102"));
            }
        }

        [Fact]
        public void LatestReportIsTheNewestOfTheDeviceAndSensor()
        {
            // Newest is decided by DateTime, not run number: run 2 (May) beats run 3 (April).
            // CP-2's June report is newer but belongs to another device.
            var newest = Add("CP-1", 2, new DateTime(2024, 5, 1));
            Add("CP-1", 3, new DateTime(2024, 4, 1));
            Add("CP-2", 9, new DateTime(2024, 6, 1));

            using (var reader = new Reader())
                Assert.Equal(newest.ID, reader.Context.GetLatestReport("CP-1", "S-17").ID);
        }

        [Fact]
        public void ReportsOfARunNumberAreAllUpToIt()
        {
            Add("CP-1", 1, new DateTime(2024, 1, 1));
            Add("CP-2", 2, new DateTime(2024, 1, 2));
            Add("CP-1", 3, new DateTime(2024, 1, 3));
            // A report with no run number is stored to check that it is left out.
            Add("CP-1", null, new DateTime(2024, 1, 4));

            // The query returns runs at or below 2 across devices: runs 1 (CP-1) and 2 (CP-2). Run
            // 3 and the null run are excluded.
            using (var reader = new Reader())
                Assert.Equal(new int?[] { 1, 2 }, reader.Context.GetReportsFromRunNumber(2).Select(r => r.RunNumber).OrderBy(n => n).ToArray());
        }

        [Fact]
        public void DataOfAReportAreItsOwnItems()
        {
            // The two reports get different abort codes, so the by-name query below must return
            // both "0" and "3".
            var first = Add("CP-1", 1, new DateTime(2024, 1, 1), abortCode: "0");
            var second = Add("CP-1", 2, new DateTime(2024, 1, 2), abortCode: "3");
            _Writer.AddMVData(new MVData { ReportID = second.ID, Name = "StiffnessLPO_0", Value = "0.25" });
            _Writer.Save();

            using (var reader = new Reader())
            {
                Assert.Equal(new[] { "AbortCode=3", "StiffnessLPO_0=0.25" }, reader.Context.GetMVDataListForReport(second.ID).Select(d => d.Name + "=" + d.Value).OrderBy(s => s).ToArray());
                Assert.Equal("0", reader.Context.GetMVData(first, "AbortCode").Value);
                // Asking for a name the report does not have returns null rather than throwing.
                Assert.Null(reader.Context.GetMVData(first, "StiffnessLPO_0"));
                Assert.Equal(new[] { "0", "3" }, reader.Context.GetMVDataListForName("AbortCode").Select(d => d.Value).OrderBy(s => s).ToArray());
            }
        }

        [Fact]
        public void OnlineMaxRunNumberIsTheHighestRunOfTheDeviceAndSensor()
        {
            // With no reports for the device and sensor, the result is 0.
            using (var reader = new Reader())
                Assert.Equal(0, reader.Context.GetOnlineMaxRunNumber("CP-1", "S-17"));
            Add("CP-1", 1, new DateTime(2024, 1, 1));
            Add("CP-1", 3, new DateTime(2024, 1, 2));
            Add("CP-1", 2, new DateTime(2024, 1, 3));
            // CP-2's run 8 is ignored, so the answer for CP-1 is 3, not 8. Insertion order (3
            // before 2) does not matter.
            Add("CP-2", 8, new DateTime(2024, 1, 4));

            using (var reader = new Reader())
                Assert.Equal(3, reader.Context.GetOnlineMaxRunNumber("CP-1", "S-17"));
        }

        [Fact]
        public void DuplicateReportsOfARunAtTheSameMinuteAreRemovedButOne()
        {
            // 10:42:01 and 10:42:40 share a minute and a run, so the second is removed. 10:43:00
            // falls in another minute and run 6 is another run, so both stay.
            var kept = Add("CP-1", 5, new DateTime(2024, 2, 1, 10, 42, 1));
            Add("CP-1", 5, new DateTime(2024, 2, 1, 10, 42, 40));
            var otherMinute = Add("CP-1", 5, new DateTime(2024, 2, 1, 10, 43, 0));
            var otherRun = Add("CP-1", 6, new DateTime(2024, 2, 1, 10, 42, 1));

            // The report passed in is the one that survives among its duplicates.
            _Writer.DuplicateMVReportDeleteonExist(kept);

            using (var reader = new Reader())
                Assert.Equal(new[] { kept.ID, otherMinute.ID, otherRun.ID }.OrderBy(s => s), reader.Context.GetAllMVReports().Select(r => r.ID).OrderBy(s => s));
        }

        [Fact]
        public void AReportOfTheRunAtTheSameMinuteOfAnotherDayIsKept()
        {
            var kept = Add("CP-1", 5, new DateTime(2024, 2, 1, 10, 42, 1));
            // Same run and same clock minute, but the next day. It is kept, so the minute
            // comparison includes the date.
            var nextDay = Add("CP-1", 5, new DateTime(2024, 2, 2, 10, 42, 1));

            _Writer.DuplicateMVReportDeleteonExist(kept);

            using (var reader = new Reader())
                Assert.Equal(new[] { kept.ID, nextDay.ID }.OrderBy(s => s), reader.Context.GetAllMVReports().Select(r => r.ID).OrderBy(s => s));
        }

        [Fact]
        public void ASaveTheDatabaseRefusesIsReported()
        {
            MVReport stored = Add("CP-1", 4, new DateTime(2024, 3, 1, 10, 42, 0));
            using (var reader = new Reader())
            {
                // A new report reusing a stored ID is added through the second context. The test
                // accepts any exception type from the refused Save.
                reader.Context.AddReport(new MVReport { ID = stored.ID, AMSTag = "FT-101" });
                Assert.ThrowsAny<Exception>(() => reader.Context.Save());
            }
        }

        [Fact]
        public void SchedulerHistoryIsStoredOnSave()
        {
            // With no history rows, the query returns null rather than an empty list.
            using (var reader = new Reader())
                Assert.Null(reader.Context.GetAllMVSchedulerHistory());
            var runTime = new DateTime(2024, 7, 1, 6, 0, 0);
            _Writer.AddMVSchedulerTaskStatusInfo(new MVSchedulerHistory { AMSTag = "FT-101", TaskRunTime = runTime, TaskID = "task-1", TaskStatusCode = 3, TaskGroupName = "Plant A" });
            // History added but not yet saved is not visible to another context.
            using (var reader = new Reader())
                Assert.Null(reader.Context.GetAllMVSchedulerHistory());
            _Writer.Save();

            using (var reader = new Reader())
            {
                MVSchedulerHistory history = reader.Context.GetAllMVSchedulerHistory().Single();
                Assert.Equal(new object[] { "FT-101", runTime, "task-1", 3, "Plant A" }, new object[] { history.AMSTag, history.TaskRunTime, history.TaskID, history.TaskStatusCode, history.TaskGroupName });
            }
        }

        [Fact]
        public void CustomerInfoComesFromTheHighestTaskRunAndIsNullWithoutOne()
        {
            // A source type 1 report does not count as a task run, so no customer-info report is
            // found yet.
            Add("CP-1", 7, new DateTime(2024, 1, 1), sourceType: 1);
            using (var reader = new Reader())
                Assert.Null(reader.Context.GetCustomerInfoReport("CP-1", "S-17"));
            Add("CP-1", 2, new DateTime(2024, 1, 2), sourceType: (int)MeterVerificationSourceTypes.MV_TASK);
            // Among the MV_TASK reports, the highest run (4) is chosen, even though a source type
            // 1 report carries a higher run (7).
            var highest = Add("CP-1", 4, new DateTime(2024, 1, 3), sourceType: (int)MeterVerificationSourceTypes.MV_TASK);

            using (var reader = new Reader())
                Assert.Equal(highest.ID, reader.Context.GetCustomerInfoReport("CP-1", "S-17").ID);
        }
    }
}
