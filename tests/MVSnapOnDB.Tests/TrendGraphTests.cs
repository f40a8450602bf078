/*
 * Exercises MVGraphSetting and MVTestResult, which fill a Pego chart from MVReport rows and save a
 * chart image. Each test instance recreates the results database, writes a small variable
 * configuration into the application folder and loads it into _Fda. It also deletes any earlier
 * chart file, so the final file-size check passes only if the code under test wrote a new one. Add
 * saves each report together with its device info and name/value data before any drawing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AMS.OPCServer;
using Gigasoft.ProEssentials;
using SOLRELIO.Configuration;
using SOLRELIO.DortaTro;
using SOLRELIO.Localization;
using Xunit;

namespace MVSnapOnDB.Tests
{
    /// <summary>
    /// The stiffness trend graph (Windows Forms: run under Xvfb) drawn from stored runs and saved
    /// as MVReportChart.png in the application folder.
    /// </summary>
    [Collection("ResultsDatabase")]
    public class TrendGraphTests : IDisposable
    {
        /// <summary>
        /// Declares only the variables these graphs read, each with its data type: three stiffness
        /// indices per side, the normalized LPO and RPO data and the abort code.
        /// </summary>
        private const string Fda = @"<configuration>
  <configSections>
    <section name='variableSection' type='SOLRELIO.Configuration.ElementSection, SOLRELIO'/>
  </configSections>
  <variableSection class='SOLRELIO.Common.VariableDefinition, SOLRELIO'>
    <variable name='StiffnessLPO_0' dataType='Float'/>
    <variable name='StiffnessLPO_2' dataType='Float'/>
    <variable name='StiffnessLPO_3' dataType='Float'/>
    <variable name='StiffnessRPO_0' dataType='Float'/>
    <variable name='StiffnessRPO_2' dataType='Float'/>
    <variable name='StiffnessRPO_3' dataType='Float'/>
    <variable name='FCFVDatalog_LPONormalizedData' dataType='Float'/>
    <variable name='FCFVDatalog_RPONormalizedData' dataType='Float'/>
    <variable name='AbortCode' dataType='UInt16'/>
  </variableSection>
</configuration>";

        private readonly MeterVerificationContext _Context;
        private readonly FDADeviceConfiguration _Fda = new FDADeviceConfiguration();
        /// <summary>
        /// File.Delete in the constructor does nothing if this file does not yet exist.
        /// </summary>
        private readonly string _Chart = Path.Combine(SnapOnApplication.Path, "MVReportChart.png");

        public TrendGraphTests()
        {
            ResultsDatabase.Create();
            _Context = new MeterVerificationContext();
            string fda = Path.Combine(SnapOnApplication.Path, "TrendGraphTests.xml");
            File.WriteAllText(fda, Fda);
            _Fda.Load(fda);
            File.Delete(_Chart);
        }

        public void Dispose()
        {
            _Context.Dispose();
        }

        /// <summary>
        /// The report date falls on the day of the month equal to run, so run must be from 1 to 31.
        /// Data is read as name, value pairs, so an odd count throws at data[i + 1].
        /// </summary>
        private MVReport Add(int run, int sourceType, params string[] data)
        {
            var report = new MVReport { ID = Guid.NewGuid().ToString(), CPHartUniqueID = "CP-1", SensorSerialNumber = "S-17", RunNumber = run, SourceType = sourceType, DateTime = new DateTime(2024, 1, run), Result = true };
            _Context.AddReport(report);
            _Context.AddDeviceInfo(new MVDeviceInfo { ReportID = report.ID, TransmitterModel = "5700", TransmitterSerialNumber = "T-1", SensorModel = "CMF100" });
            for (int i = 0; i < data.Length; i += 2)
                _Context.AddMVData(new MVData { ReportID = report.ID, Name = data[i], Value = data[i + 1] });
            _Context.Save();
            return report;
        }

        [Fact]
        public void OfflineGraphShowsTheStiffnessDriftOfEachRunAndIsSaved()
        {
            // The runs are passed with run 2 first, yet the point labels come out as 1 then 2, so
            // the graph places run 1 first.
            var runs = new List<MVReport>
            {
                Add(2, 1, "StiffnessLPO_0", "1.02", "StiffnessLPO_2", "0.99", "StiffnessLPO_3", "1.01", "StiffnessRPO_0", "0.97", "StiffnessRPO_2", "1", "StiffnessRPO_3", "1"),
                Add(1, 1, "StiffnessLPO_0", "1", "StiffnessLPO_2", "1", "StiffnessLPO_3", "1", "StiffnessRPO_0", "1", "StiffnessRPO_2", "1", "StiffnessRPO_3", "1"),
            };
            var pego = new Pego { Width = 674, Height = 483 };

            new MVGraphSetting(pego, new Resources(), _Fda, _Context).OfflineDevice(runs);

            Assert.Equal(2, pego.PeData.Subsets);
            Assert.Equal(new[] { "1", "2" }, new[] { pego.PeString.PointLabels[0], pego.PeString.PointLabels[1] });
            // The expected values match the change in percent of index 0 from run 1: run 1 gives
            // 0, LPO 1.02 against 1 gives 2, and RPO 0.97 against 1 gives -3.
            Assert.Equal(0f, pego.PeData.Y[0, 0], 3);
            Assert.Equal(2f, pego.PeData.Y[0, 1], 3);
            Assert.Equal(-3f, pego.PeData.Y[1, 1], 3);
            // Resources wraps each key in brackets, so this shows the title is taken from the
            // MVGraphTitle resource key.
            Assert.Equal("[MVGraphTitle]", pego.PeString.MainTitle);
            Assert.True(new FileInfo(_Chart).Length > 0);
        }

        [Fact]
        public void OnlineGraphSeparatesDeviceAndSnapOnRunsAndLeavesAbortedRunsEmpty()
        {
            var runs = new List<MVReport>
            {
                Add(1, (int)MVSourceType.OnDemand, "AbortCode", "0", "FCFVDatalog_LPONormalizedData", "1.5", "FCFVDatalog_RPONormalizedData", "-0.5"),
                Add(2, (int)MVSourceType.AMS, "AbortCode", "0", "FCFVDatalog_LPONormalizedData", "6", "FCFVDatalog_RPONormalizedData", "0.25"),
                Add(3, (int)MVSourceType.AMS, "AbortCode", "4", "FCFVDatalog_LPONormalizedData", "2", "FCFVDatalog_RPONormalizedData", "2"),
            };
            var pego = new Pego { Width = 674, Height = 600 };

            new MVGraphSetting(pego, new Resources(), _Fda, _Context).OnlineSupport(runs);

            // Four subsets hold device LPO and RPO followed by the other source's LPO and RPO.
            // 10000 fills each slot a run does not plot: run 1 (OnDemand) fills subsets 0 and 1,
            // run 2 (AMS) fills subsets 2 and 3, and run 3, with abort code 4, fills none.
            Assert.Equal(4, pego.PeData.Subsets);
            Assert.Equal(new[] { 1.5f, -0.5f, 10000f, 10000f }, Point(pego, 0));
            Assert.Equal(new[] { 10000f, 10000f, 6f, 0.25f }, Point(pego, 1));
            Assert.Equal(new[] { 10000f, 10000f, 10000f, 10000f }, Point(pego, 2));
            // The expected 7 sits one above the largest plotted value, 6; the aborted run's values
            // of 2 are not plotted.
            Assert.Equal(7d, pego.PeGrid.Configure.ManualMaxY, 3);
            Assert.True(new FileInfo(_Chart).Length > 0);
        }

        [Fact]
        public void TestResultDrawsTheRunsSyncedFromAnOnlineDevice()
        {
            SimulatedDevice simulated;
            SyncTestApplication application = HistoryDataLogTests.StartDevice("503", 4.0f, out simulated,
                new object[] { 3, 0, 9000, 1.25f, -0.5f },
                new object[] { 2, 0x80, 8000, 3f, 3.5f },
                new object[] { 1, 0, 7000, -2f, 0.75f });
            // A core revision of 4.0 is expected to turn on the online feature, which the
            // StartDevice summary ties to cores of 3.5 and above.
            Assert.True(application.SnapOnDevice.IsFeatureEnabled("IsOnlineMV"));
            var log = new MVHistoryDataLog(_Context, application.SnapOnDevice, false);
            // Indices run from 2 down to 0, so the oldest entry (run 1) is stored first. Each
            // SyncData follows its own SetDataLogIndex call.
            for (int i = 2; i >= 0; i--)
            {
                log.SetDataLogIndex(i);
                MVReport run = log.SyncData();
                _Context.AddReport(run);
                _Context.AddDeviceInfo(new MVDeviceInfo { ReportID = run.ID, TransmitterModel = "2700" });
                _Context.Save();
            }
            var pego = new Pego();

            new MVTestResult(pego, application.SnapOnDevice, null, "CP-503", "1234567", _Context).Load();

            // Pego is created without a size, so 674 by 600 is the size MVTestResult sets.
            Assert.Equal(new[] { 674, 600 }, new[] { pego.Width, pego.Height });
            Assert.Equal(4, pego.PeData.Subsets);
            // All three runs come from the device log, so each fills only subsets 0 and 1, in run
            // order 1, 2, 3. Run 2's status 0x80 does not empty its point.
            Assert.Equal(new[] { -2f, 0.75f, 10000f, 10000f }, Point(pego, 0));
            Assert.Equal(new[] { 3f, 3.5f, 10000f, 10000f }, Point(pego, 1));
            Assert.Equal(new[] { 1.25f, -0.5f, 10000f, 10000f }, Point(pego, 2));
            Assert.True(new FileInfo(_Chart).Length > 0);
        }

        /// <summary>
        /// Returns one point's value in each of the four subsets, so the chart must hold at least
        /// four.
        /// </summary>
        private static float[] Point(Pego pego, int point)
        {
            return new[] { pego.PeData.Y[0, point], pego.PeData.Y[1, point], pego.PeData.Y[2, point], pego.PeData.Y[3, point] };
        }

        /// <summary>
        /// GetString returns the key wrapped in brackets, so assertions can see which resource key
        /// a label came from. Load reports that nothing was loaded.
        /// </summary>
        private sealed class Resources : IResourceProvider
        {
            public SOLRELIO.Core.IDPIPackage Package { get; set; }

            public string GetString(string key)
            {
                return "[" + key + "]";
            }

            public bool Load(string path)
            {
                return false;
            }
        }
    }
}
