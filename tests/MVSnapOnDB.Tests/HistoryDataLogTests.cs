/*
 * Drives MVHistoryDataLog against a simulated Fieldbus transmitter built by StartDevice and a
 * freshly created results database. The first test seeds one stored report and walks the device's
 * run log from index 0 until it reaches a run already stored or an empty slot. It then checks what
 * each new report holds once it has been added. The second test reads the live process values and
 * five per-index data sets into a report. Data turns a report's stored rows into a name-to-value
 * dictionary for the assertions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AMS.OPCServer;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.DortaTro;
using Xunit;

namespace MVSnapOnDB.Tests
{
    /// <summary>
    /// A transmitter's stored run log and live values read through SnapOnDevice, on a Fieldbus
    /// device of the simulated AMS OPC server, into the results database.
    /// </summary>
    [Collection("ResultsDatabase")]
    public class HistoryDataLogTests
    {
        /// <summary>
        /// A 2700 Fieldbus transmitter (offline MV when its attached core is below 3.5) whose run log holds the
        /// given entries, newest first; each entry is run number, status word, start time (seconds
        /// of the power-on counter), LPO and RPO normalized data.
        /// </summary>
        internal static SyncTestApplication StartDevice(string id, float coreRevision, out SimulatedDevice simulated, params object[][] log)
        {
            // The simulated device path and tag use the same id as the identity built below, so
            // the channel opened by SyncTestApplication finds this device.
            simulated = OpcServerSimulator.Instance.AddFieldbusDevice("/DeviceId/" + id, "FT-" + id, "FFNetwork" + id);
            simulated.SetValue("TB/DEVICE_TYPE", 8192);
            simulated.SetValue("TB/SW_REV", 7);
            simulated.SetValue("TB/SENSOR_SN", 1234567);
            simulated.SetValue("TB/FEATURE_KEY", 0);
            simulated.SetValue("TB/CORE_SW_REV", coreRevision);
            simulated.SetValue("TB/GSV_ENABLE", false);
            foreach (string var in new[] { "TB/MASS_FLOW", "TB/DENSITY", "TB/TEMPERATURE", "TB/FLOCAL1", "TB/FLOCAL2" })
                simulated.SetValue(var, 1f);
            foreach (string var in new[] { "AI/PV_CODE", "TB/MATRIX_UNIT", "TB/TEACH_MODE", "TB/TOT_SOURCE", "TB/TOT_UNIT", "TB/MASS_TOT_UNIT", "DB/VISC_METHOD", "DB/KIN_VISC_UNIT", "DB/DYN_VISC_UNIT" })
                simulated.SetValue(var, 0);
            simulated.SetValue("TB/TEACH_MODE_NAME", "");
            // The power-on counter stands at 10000 seconds, so a log start time of 9000 lies 1000
            // seconds back. The date check in the first test relies on this offset.
            simulated.SetValue("TB/POWER_ON_TIME", 10000u);
            simulated.SetValue("TB/FCFV_INDEX", 0);
            string[] vars = { "TB/FCFV_RUN", "TB/FCFV_STATUS", "TB/FCFV_TIME", "TB/FCFV_LPO", "TB/FCFV_RPO" };
            // All twenty log slots are filled whether or not entries are given. Slots past the
            // supplied entries hold zeros typed like real entries, int for run, status and time
            // and float for LPO and RPO, so a walk that reaches them reads run number 0.
            for (int index = 0; index < 20; index++)
                for (int v = 0; v < vars.Length; v++)
                    simulated.SetIndexedValue(vars[v], "TB/FCFV_INDEX", index, index < log.Length ? log[index][v] : (v < 3 ? (object)0 : 0f));
            // The identity repeats values set on the simulated device (type code 8192, revision 7,
            // sensor serial 1234567). It adds the block path and the CP- device ID that the tests
            // later look reports up by.
            return SyncTestApplication.Start(new AMSDeviceIdentity
            {
                AMSDeviceID = "/DeviceId/" + id + "/BLOCK/",
                AMSTag = "FT-" + id,
                PlantServer = "localhost",
                DeviceType = AppConstants.FF_PROTOCOL,
                VendorCode = 31,
                DeviceTypeCode = 8192,
                SoftwareRevision = 7,
                DeviceID = "CP-" + id,
                SensorSerialNumber = "1234567"
            });
        }

        /// <summary>
        /// ToDictionary throws if a report holds two data rows with the same name.
        /// </summary>
        private static Dictionary<string, string> Data(MeterVerificationContext context, MVReport report)
        {
            return context.GetMVDataListForReport(report.ID).ToDictionary(d => d.Name, d => d.Value);
        }

        [Fact]
        public void NewRunsOfTheDeviceLogBecomeReportsWithTheirDataWhenKept()
        {
            // Each test recreates the database before seeding it, so rows left by earlier tests do
            // not affect the run numbers or latest-report lookups.
            ResultsDatabase.Create();
            SimulatedDevice simulated;
            SyncTestApplication application = StartDevice("501", 3.0f, out simulated,
                new object[] { 12, 0, 9000, 1.25f, -0.5f },
                new object[] { 11, 0xA3, 8000, 2f, 2f },
                new object[] { 10, 0, 7000, 0.5f, 0.5f });
            var context = new MeterVerificationContext();
            // This stored report matches the oldest log entry below, run 10 with start time 7000,
            // and becomes the point where the walk stops.
            var stored = new MVReport { ID = Guid.NewGuid().ToString(), CPHartUniqueID = "CP-501", SensorSerialNumber = "1234567", RunNumber = 10, SourceType = 0 };
            context.AddReport(stored);
            context.AddMVData(new MVData { ReportID = stored.ID, Name = "FCFVDatalog_TimeInitiated", Value = "7000" });
            context.Save();

            var log = new MVHistoryDataLog(context, application.SnapOnDevice, false);
            // Ten is the run number of the report seeded above, the only one stored for this
            // device.
            Assert.Equal(10, log.OnlineMaxRunNumber);
            // As the MV app walks the log: newest entry first, up to the first one already stored.
            var runs = new List<MVReport>();
            for (int i = 0; i < 20; i++)
            {
                Assert.True(StatusCode.IsGood(log.SetDataLogIndex(i)));
                MVReport run = log.SyncData();
                // The walk stops at the first run already stored (index 2, run 10) or at an empty
                // slot with run 0. Only runs 12 and 11 are collected.
                if (log.IsReportExists || log.RunNumber == 0)
                    break;
                runs.Add(run);
            }
            Assert.Equal(new int?[] { 12, 11 }, runs.Select(r => r.RunNumber));
            // SetDataLogIndex writes the device's log index, so the value left behind is the index
            // of the last slot read.
            Assert.Equal(2, simulated.GetValue("TB/FCFV_INDEX"));
            // The run with status word 0 gives a true result, and the run with status 0xA3 gives
            // false.
            Assert.Equal(new bool?[] { true, false }, runs.Select(r => r.Result));

            // Only the newest run is kept: nothing of the other is stored.
            context.AddReport(runs[0]);
            // A separate Reader sees the newest run right after AddReport, with no Save in
            // between, while the run that was not added still has no data rows.
            using (var read = new Reader())
            {
                MeterVerificationContext reader = read.Context;
                MVReport newest = reader.GetLatestReport("CP-501", "1234567");
                Assert.Equal(runs[0].ID, newest.ID);
                Assert.Equal(0, newest.SourceType);
                // The start time 9000 lies 1000 seconds before the counter's 10000, so the report
                // time is expected about 1000 seconds before now, with 60 seconds allowed either
                // way.
                Assert.InRange(newest.DateTime.Value, DateTime.Now.AddSeconds(-1060), DateTime.Now.AddSeconds(-940));
                Assert.Equal(new Dictionary<string, string>
                {
                    { "FCFVDatalog_Status", "0" }, { "AbortStatus", "0" }, { "AbortCode", "0" }, { "FCFVDatalog_TimeInitiated", "9000" },
                    { "FCFVDatalog_LPONormalizedData", "1.25" }, { "FCFVDatalog_RPONormalizedData", "-0.5" }
                }, Data(reader, newest));
                Assert.Empty(reader.GetMVDataListForReport(runs[1].ID));
            }

            context.AddReport(runs[1]);
            using (var read = new Reader())
            {
                Dictionary<string, string> data = Data(read.Context, runs[1]);
                // The status word 0xA3 is stored as decimal 163, and the expected abort status and
                // abort code for it are 2 and 3.
                Assert.Equal(new[] { "163", "2", "3" }, new[] { data["FCFVDatalog_Status"], data["AbortStatus"], data["AbortCode"] });
            }
            context.Dispose();
        }

        [Fact]
        public void LiveValuesAndTheStiffnessDataSetsAreRead()
        {
            ResultsDatabase.Create();
            SimulatedDevice simulated;
            SyncTestApplication application = StartDevice("502", 3.0f, out simulated);
            simulated.SetValue("TB/MASS_FLOW", 12.5f);
            simulated.SetValue("TB/DENSITY", 0.9982f);
            simulated.SetValue("TB/TEMPERATURE", 21.5f);
            // Five sets of four indices give the 20 values checked below. Each value is 1 + i/10 +
            // s/100, so StiffnessLPO_0 is 1 and MassRPO_3 (s = 4, i = 3) is 1.34.
            string[] sets = { "StiffnessLPO", "StiffnessRPO", "Damping", "MassLPO", "MassRPO" };
            for (int i = 0; i < 4; i++)
                for (int s = 0; s < sets.Length; s++)
                    simulated.SetValue("TB/" + sets[s].ToUpperInvariant() + "_" + i, 1f + i / 10f + s / 100f);
            var context = new MeterVerificationContext();
            var report = new MVReport { ID = Guid.NewGuid().ToString(), CPHartUniqueID = "CP-502", SensorSerialNumber = "1234567", RunNumber = 1, SourceType = 1 };
            context.AddReport(report);
            var log = new MVHistoryDataLog(context, application.SnapOnDevice, false);

            ItemValueResultCollection live = log.SyncLiveData();
            // The live values come back as mass flow, density and temperature, in that order.
            Assert.Equal(new object[] { 12.5f, 0.9982f, 21.5f }, live.Select(v => v.Value));

            log.SyncLiveFFMVDataSetData(report);
            context.Save();
            using (var read = new Reader())
            {
                Dictionary<string, string> data = Data(read.Context, report);
                Assert.Equal(20, data.Count);
                Assert.Equal("1", data["StiffnessLPO_0"]);
                Assert.Equal("1.34", data["MassRPO_3"]);
            }
            context.Dispose();
        }
    }
}
