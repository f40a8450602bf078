/*
 * Copies each row of the Access table tblTestInfo_SI into a SQLite database, but only while that
 * database's MVDeviceInfo table is still empty. Initialize opens the SQLite file given to the
 * constructor and derives the Access file path from it. It fills a fixed map from Access column
 * names to new names, then reads the Access rows one by one inside a single SQLite transaction.
 * Each row gets a fresh GUID as its report ID. Every mapped column becomes a name/value row in
 * MVData, and chosen columns also fill one row each in MVTestInfo, MVDeviceInfo and MVReport.
 * Unmapped columns are only logged, through a static writer that Initialize opens before the first
 * message.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SQLite;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Linq;


namespace SQLiteSamples
{
    /// <summary>
    /// Class name :SnapONDBtoDPIDB
    /// This Class will performan all the database migration activities.
    /// </summary>
    internal class SnapONDBtoDPIDB
    {
        #region Public Variables and Collections
        /// <summary>
        /// Path of the SQLite database. Initialize also derives the Access file path from it by
        /// text replacement.
        /// </summary>
        private string m_SnapOndbPath = string.Empty;

        /// <summary>
        /// Snap on database table column name and new database table column name are not same  and no pattern.
        /// So we have to manually add that mapping. During the migration we are going to check the derived data from MS access which key exists in dictionary or not.
        /// </summary>
        private Dictionary<string, string> DicItemListName = new Dictionary<string, string>();
        /// <summary>
        /// Mapped name to the DataMigration built for the current Access column. Entries are
        /// overwritten rather than added, so each mapped name holds only the latest value read.
        /// </summary>
        Dictionary<string, DataMigration> DicDataMigrate = new Dictionary<string, DataMigration>();
        /// <summary>
        /// Receives DicDataMigrate once per migrated Access row. Because the same dictionary object
        /// is added each time, every entry refers to that one dictionary.
        /// </summary>
        private List<Dictionary<string, DataMigration>> _lstDataMigration = new List<Dictionary<string, DataMigration>>();
        #endregion

        #region Constructor

        /// <summary>
        /// Default Constructor. Snapon database string has to be mandatorily assigned.
        /// </summary>
        /// <param name="snapOnDbPath"></param>
        public SnapONDBtoDPIDB(string snapOnDbPath)
        {
            // The path is not checked here. Initialize does nothing at all, not even logging, when
            // no file exists at this path.
            m_SnapOndbPath = snapOnDbPath;
        }
        #endregion

        /// <summary>
        /// Initialize database migration activity.
        /// </summary>
        public void Initialize()
        {
           // The Access file path is derived from the SQLite path by swapping the trailing
           // Database\MVSnapOnDB.db (or Database/MVSnapOnDB.db) for FlowCalFactor.mdb, so the Access
           // file is expected one folder above the SQLite file. If the path does not contain that
           // text, the string is unchanged and Jet is pointed at the SQLite file itself.
           string mvFilterPath = m_SnapOndbPath.Replace(@"Database\MVSnapOnDB.db", "FlowCalFactor.mdb").Replace("Database/MVSnapOnDB.db", "FlowCalFactor.mdb");
            
            // Only the SQLite file is checked. A missing Access file surfaces later, when the
            // OleDb connection is opened.
            if (File.Exists(m_SnapOndbPath))
            {
                 // The log is opened in append mode under a relative name, so it lands in the
                 // process's current directory. logMessage needs this writer, so no message can be
                 // logged before this line.
                 m_LogFile = new StreamWriter("SnapOnDBMigration.log", true);
                 logMessage("Application Start execution");

                 SQLiteConnection MVconn;
                 SQLiteCommand MVcmd;

                 // Version=3 selects the SQLite 3 file format; the path is inserted unescaped into
                 // the connection string.
                 MVconn = new SQLiteConnection(string.Format("Data Source={0};Version=3;", m_SnapOndbPath));
                 MVconn.Open();
                 logMessage("Snap new db is opened");

                //Counts the records in the new database
                string selectAll = "SELECT COUNT (*) FROM MVDeviceInfo";
                SQLiteCommand cmdRead = new SQLiteCommand(selectAll, MVconn);
                // SQLite returns COUNT as a 64-bit integer, which is why the scalar is unboxed as
                // long.
                long retVal = (long)cmdRead.ExecuteScalar();

                //Check the number of records in MVDeviceInfo table
                if (retVal > 0)
                {
                    // Each migrated Access row adds one MVDeviceInfo row, so after a run that
                    // migrated at least one row, later runs stop here. If the Access table had no
                    // rows, MVDeviceInfo stays empty and the next run tries again.
                    return;
                }

                #region Dictionary objects  for every column names in MVDataTable
                // Dictionary.Add throws on a duplicate key, so the map can be filled only once per
                // instance. Keys are compared case-sensitively, so Access column names must match
                // these keys exactly.
                DicItemListName.Add("dtsTestDate", "DateTime");
                DicItemListName.Add("idRunNumber", "MVRunNumber");
                DicItemListName.Add("idMVCalType", "MVCalType");
                DicItemListName.Add("txtFlowCal", "FlowCalFactor_Str10");
                DicItemListName.Add("dfpMassFactor", "MassRateFactor");
                DicItemListName.Add("dfpDensityFactor", "DensityFactor");
                DicItemListName.Add("dfpVolFactor", "VolumeRateFactor");
                DicItemListName.Add("dfpDensityDamping", "DensityInternalDamping");
                DicItemListName.Add("idFCFStatus", "FCFVDatalog_Status");
                DicItemListName.Add("idSource", "SourceType");
                DicItemListName.Add("txtTransRev", "TransmitterRevision");
                DicItemListName.Add("txtCPHartDeviceID", "HartDevID_700");
                DicItemListName.Add("txtTransTag", "FieldbusTag_Str32");
                DicItemListName.Add("txtTransModel", "TransmitterModel");
                DicItemListName.Add("txtTransSerial", "FinalAssemblyNumber");
                DicItemListName.Add("txtSensorSerial", "SensorSerialNumber");
                DicItemListName.Add("txtSensorModel", "SensorType_Str16");
                DicItemListName.Add("dfpDensityTempCoef", "DensityTemperatureCoefficient");
                DicItemListName.Add("dfpK1", "DensityCalConstant1");
                DicItemListName.Add("dfpK2", "DensityCalConstant2");
                DicItemListName.Add("dfpD1", "Density1");
                DicItemListName.Add("dfpD2", "Density2");
                DicItemListName.Add("dfpFD", "DensityFDCalibration");
                DicItemListName.Add("dfpDensityForFDCal", "DensityValueForFDCal");
                DicItemListName.Add("dfpCurrentZero", "FlowSignalOffsetAtZeroFlow");
                DicItemListName.Add("dfpFactoryZero", "FactoryFlowSignalOffsetAtZeroFlow");
                DicItemListName.Add("txtInstrOwner", "InstrumentOwner");
                DicItemListName.Add("txtCompany", "CompanyName");
                DicItemListName.Add("txtContact", "TestedBy");
                DicItemListName.Add("txtPhone", "Telephone");
                DicItemListName.Add("txtTestName", "TestName");
                DicItemListName.Add("txtOpProcFluid", "ProcessFluid");
                DicItemListName.Add("txtTestNote", "TestNote");
                DicItemListName.Add("txtTestFluid", "TestFluid");
                DicItemListName.Add("dfpUncertaintyLimit", "StiffnessLimitSetpoint");
                DicItemListName.Add("idMassFlowUnits", "StdOrSpclMassFlowRateUnitCode");
                DicItemListName.Add("dfpMassFlow", "MassFlowRate");
                DicItemListName.Add("dfpMassFlowCutoff", "MassFlowCutoffForDigitalOutputs");
                DicItemListName.Add("idVolFlowUnits", "StdOrSpclVolumeFlowRateUnitCode");
                DicItemListName.Add("dfpVolFlow", "VolumeFlowRate");
                DicItemListName.Add("idDensityUnits", "DensityUnitCode");
                DicItemListName.Add("dfpDensity", "Density");
                DicItemListName.Add("idTempUnits", "TemperatureUnitCode");
                DicItemListName.Add("dfpTemp", "Temperature");
                DicItemListName.Add("dfpTempDamping", "TemperatureInternalDamping");
                DicItemListName.Add("idStaticPressUnits", "PressureUnitCode");
                DicItemListName.Add("dfpStaticPress", "External_PressureInput");
                DicItemListName.Add("dfpPressCompFlowFactor", "PressureCorrectionFactorForFlow");
                DicItemListName.Add("dfpPressCompDensityFactor", "PressureCorrectionFactorForDensity");
                DicItemListName.Add("dfpPressFlowCal", "FlowCalibrationPressure");
                DicItemListName.Add("bPressureCompEnabled", "EnableCoriolisPressureComp");
                DicItemListName.Add("bConfigChanged", "ConfigChanged");
                DicItemListName.Add("bZeroChanged", "ZeroChanged");
                DicItemListName.Add("bMVState", "MVState");
                DicItemListName.Add("idStiffnessOutOfLimitsLPO", "StiffnessOutOfLimitsLPO");
                DicItemListName.Add("idStiffnessOutOfLimitsRPO", "StiffnessOutOfLimitsRPO");
                DicItemListName.Add("dfpStiffnessLPO_0", "StiffnessLPO_0");
                DicItemListName.Add("dfpStiffnessRPO_0", "StiffnessRPO_0");
                DicItemListName.Add("dfpDamping_0", "Damping_0");
                DicItemListName.Add("dfpMassLPO_0", "MassLPO_0");
                DicItemListName.Add("dfpMassRPO_0", "MassRPO_0");
                DicItemListName.Add("dfpResFreqEst_0", "ResonantFreqEstimate_0");
                DicItemListName.Add("dfpDriveCurrent_0", "DriveCurrent_0");
                DicItemListName.Add("dfpDeltaT_0", "Delta_T_0");
                DicItemListName.Add("dfpTemp_0", "Temperature_dfp_0");
                DicItemListName.Add("dfpDensity_0", "Density_dfp_0");
                DicItemListName.Add("dfpDriveFreq_0", "DriveFrequency_0");
                DicItemListName.Add("dfpLPOFilter_0", "LPOFilter_0");
                DicItemListName.Add("dfpRPOFilter_0", "RPOFilter_0");
                DicItemListName.Add("dfpAmpCalDriveToneReal_0", "AmpCal_DriveTone_Real_0");
                DicItemListName.Add("dfpAmpCalDriveToneImag_0", "AmpCal_DriveTone_Imag_0");
                DicItemListName.Add("dfpAmpCalTestTone1Real_0", "AmpCal_TestTone1_Real_0");
                DicItemListName.Add("dfpAmpCalTestTone1Imag_0", "AmpCal_TestTone1_Imag_0");
                DicItemListName.Add("dfpAmpCalTestTone2Real_0", "AmpCal_TestTone2_Real_0");
                DicItemListName.Add("dfpAmpCalTestTone2Imag_0", "AmpCal_TestTone2_Imag_0");
                DicItemListName.Add("dfpAmpCalTestTone3Real_0", "AmpCal_TestTone3_Real_0");
                DicItemListName.Add("dfpAmpCalTestTone3Imag_0", "AmpCal_TestTone3_Imag_0");
                DicItemListName.Add("dfpAmpCalTestTone4Real_0", "AmpCal_TestTone4_Real_0");
                DicItemListName.Add("dfpAmpCalTestTone4Imag_0", "AmpCal_TestTone4_Imag_0");
                DicItemListName.Add("dfpStiffnessLPO_1", "StiffnessLPO_1");
                DicItemListName.Add("dfpStiffnessRPO_1", "StiffnessRPO_1");
                DicItemListName.Add("dfpDamping_1", "Damping_1");
                DicItemListName.Add("dfpMassLPO_1", "MassLPO_1");
                DicItemListName.Add("dfpMassRPO_1", "MassRPO_1");
                DicItemListName.Add("dfpResFreqEst_1", "ResonantFreqEstimate_1");
                DicItemListName.Add("dfpStiffnessLPO_2", "StiffnessLPO_2");
                DicItemListName.Add("dfpStiffnessRPO_2", "StiffnessRPO_2");
                DicItemListName.Add("dfpDamping_2", "Damping_2");
                DicItemListName.Add("dfpMassLPO_2", "MassLPO_2");
                DicItemListName.Add("dfpMassRPO_2", "MassRPO_2");
                DicItemListName.Add("dfpResFreqEst_2", "ResonantFreqEstimate_2");
                DicItemListName.Add("dfpDriveCurrent_2", "Drive_Current_2");
                DicItemListName.Add("dfpDeltaT_2", "Delta_T_2");
                DicItemListName.Add("dfpTemp_2", "Temperature_dfp_2");
                DicItemListName.Add("dfpDensity_2", "Density_dfp_2");
                DicItemListName.Add("dfpDriveFreq_2", "DriveFrequency_2");
                DicItemListName.Add("dfpLPOFilter_2", "LPOFilter_2");
                DicItemListName.Add("dfpRPOFilter_2", "RPOFilter_2");
                DicItemListName.Add("dfpAmpCalDriveToneReal_2", "AmpCal_DriveTone_Real_2");
                DicItemListName.Add("dfpAmpCalDriveToneImag_2", "AmpCal_DriveTone_Imag_2");
                DicItemListName.Add("dfpAmpCalTestTone1Real_2", "AmpCal_TestTone1_Real_2");
                DicItemListName.Add("dfpAmpCalTestTone1Imag_2", "AmpCal_TestTone1_Imag_2");
                DicItemListName.Add("dfpAmpCalTestTone2Real_2", "AmpCal_TestTone2_Real_2");
                DicItemListName.Add("dfpAmpCalTestTone2Imag_2", "AmpCal_TestTone2_Imag_2");
                DicItemListName.Add("dfpAmpCalTestTone3Real_2", "AmpCal_TestTone3_Real_2");
                DicItemListName.Add("dfpAmpCalTestTone3Imag_2", "AmpCal_TestTone3_Imag_2");
                DicItemListName.Add("dfpAmpCalTestTone4Real_2", "AmpCal_TestTone4_Real_2");
                DicItemListName.Add("dfpAmpCalTestTone4Imag_2", "AmpCal_TestTone4_Imag_2");
                DicItemListName.Add("dfpStiffnessLPO_3", "StiffnessLPO_3");
                DicItemListName.Add("dfpStiffnessRPO_3", "StiffnessRPO_3");
                DicItemListName.Add("dfpDamping_3", "Damping_3");
                DicItemListName.Add("dfpMassLPO_3", "MassLPO_3");
                DicItemListName.Add("dfpMassRPO_3", "MassRPO_3");
                DicItemListName.Add("dfpResFreqEst_3", "ResonantFreqEstimate_3");
                DicItemListName.Add("dfpDriveCurrent_3", "Drive_Current_3");
                DicItemListName.Add("dfpDeltaT_3", "Delta_T_3");
                DicItemListName.Add("dfpTemp_3", "Temperature_dfp_3");
                DicItemListName.Add("dfpDensity_3", "Density_dfp_3");
                DicItemListName.Add("dfpDriveFreq_3", "DriveFrequency_3");
                DicItemListName.Add("dfpLPOFilter_3", "LPOFilter_3");
                DicItemListName.Add("dfpRPOFilter_3", "RPOFilter_3");
                DicItemListName.Add("dfpAmpCalDriveToneReal_3", "AmpCal_DriveTone_Real_3");
                DicItemListName.Add("dfpAmpCalDriveToneImag_3", "AmpCal_DriveTone_Imag_3");
                DicItemListName.Add("dfpAmpCalTestTone1Real_3", "AmpCal_TestTone1_Real_3");
                DicItemListName.Add("dfpAmpCalTestTone1Imag_3", "AmpCal_TestTone1_Imag_3");
                DicItemListName.Add("dfpAmpCalTestTone2Real_3", "AmpCal_TestTone2_Real_3");
                DicItemListName.Add("dfpAmpCalTestTone2Imag_3", "AmpCal_TestTone2_Imag_3");
                DicItemListName.Add("dfpAmpCalTestTone3Real_3", "AmpCal_TestTone3_Real_3");
                DicItemListName.Add("dfpAmpCalTestTone3Imag_3", "AmpCal_TestTone3_Imag_3");
                DicItemListName.Add("dfpAmpCalTestTone4Real_3", "AmpCal_TestTone4_Real_3");
                DicItemListName.Add("dfpAmpCalTestTone4Imag_3", "AmpCal_TestTone4_Imag_3");
                DicItemListName.Add("dfpStiffnessLPO_4", "StiffnessLPO_4");
                DicItemListName.Add("dfpStiffnessRPO_4", "StiffnessRPO_4");
                DicItemListName.Add("dfpDamping_4", "Damping_4");
                DicItemListName.Add("dfpMassLPO_4", "MassLPO_4");
                DicItemListName.Add("dfpMassRPO_4", "MassRPO_4");
                DicItemListName.Add("dfpResFreqEst_4", "ResonantFreqEstimate_4");
                DicItemListName.Add("dfpStiffnessLPO_5", "StiffnessLPO_5");
                DicItemListName.Add("dfpStiffnessRPO_5", "StiffnessRPO_5");
                DicItemListName.Add("dfpDamping_5", "Damping_5");
                DicItemListName.Add("dfpMassLPO_5", "MassLPO_5");
                DicItemListName.Add("dfpMassRPO_5", "MassRPO_5");
                DicItemListName.Add("dfpResFreqEst_5", "ResonantFreqEstimate_5");
                DicItemListName.Add("dfpFRFCoeffT1LPOReal", "FRFCoeff_T1_LPO_Real");
                DicItemListName.Add("dfpFRFCoeffT1LPOImag", "FRFCoeff_T1_LPO_Imag");
                DicItemListName.Add("dfpFRFCoeffT2LPOReal", "FRFCoeff_T2_LPO_Real");
                DicItemListName.Add("dfpFRFCoeffT2LPOImag", "FRFCoeff_T2_LPO_Imag");
                DicItemListName.Add("dfpFRFCoeffT3LPOReal", "FRFCoeff_T3_LPO_Real");
                DicItemListName.Add("dfpFRFCoeffT3LPOImag", "FRFCoeff_T3_LPO_Imag");
                DicItemListName.Add("dfpFRFCoeffT4LPOReal", "FRFCoeff_T4_LPO_Real");
                DicItemListName.Add("dfpFRFCoeffT4LPOImag", "FRFCoeff_T4_LPO_Imag");
                DicItemListName.Add("dfpFRFCoeffDrLPOReal", "FRFCoeff_Dr_LPO_Real");
                DicItemListName.Add("dfpFRFCoeffDrLPOImag", "FRFCoeff_Dr_LPO_Imag");
                DicItemListName.Add("dfpFRFCoeffT1RPOReal", "FRFCoeff_T1_RPO_Real");
                DicItemListName.Add("dfpFRFCoeffT1RPOImag", "FRFCoeff_T1_RPO_Imag");
                DicItemListName.Add("dfpFRFCoeffT2RPOReal", "FRFCoeff_T2_RPO_Real");
                DicItemListName.Add("dfpFRFCoeffT2RPOImag", "FRFCoeff_T2_RPO_Imag");
                DicItemListName.Add("dfpFRFCoeffT3RPOReal", "FRFCoeff_T3_RPO_Real");
                DicItemListName.Add("dfpFRFCoeffT3RPOImag", "FRFCoeff_T3_RPO_Imag");
                DicItemListName.Add("dfpFRFCoeffT4RPOReal", "FRFCoeff_T4_RPO_Real");
                DicItemListName.Add("dfpFRFCoeffT4RPOImag", "FRFCoeff_T4_RPO_Imag");
                DicItemListName.Add("dfpFRFCoeffDrRPOReal", "FRFCoeff_Dr_RPO_Real");
                DicItemListName.Add("dfpFRFCoeffDrRPOImag", "FRFCoeff_Dr_RPO_Imag");
                DicItemListName.Add("dfpTestToneFreq1", "TestToneFreq_1");
                DicItemListName.Add("dfpTestToneFreq2", "TestToneFreq_2");
                DicItemListName.Add("dfpTestToneFreq3", "TestToneFreq_3");
                DicItemListName.Add("dfpTestToneFreq4", "TestToneFreq_4");
                DicItemListName.Add("dfpCarrierFreq", "CarrierFrequency");
                DicItemListName.Add("dfpPoleReal", "Pole_Real");
                DicItemListName.Add("dfpPoleImag", "Pole_Imag");
                DicItemListName.Add("dfpResidueLPOReal", "Residue_LPO_Real");
                DicItemListName.Add("dfpResidueLPOImag", "Residue_LPO_Imag");
                DicItemListName.Add("dfpResidueRPOReal", "Residue_RPO_Real");
                DicItemListName.Add("dfpResidueRPOImag", "Residue_RPO_Imag");
                DicItemListName.Add("dfpFRFToneLevel", "FrfToneLevel");
                DicItemListName.Add("dfpToneRampTime", "ToneRampTime");
                DicItemListName.Add("dfpBLCoef", "BLCoef");
                DicItemListName.Add("dfpFRFDriveTarget", "FRFDriveTarget");
                DicItemListName.Add("dfpFRFDrivePCoef", "FRFDrivePCoefficient");
                DicItemListName.Add("dfpRPONormalizedData", "FCFVDatalog_RPONormalizedData");
                DicItemListName.Add("dfpLPONormalizedData", "FCFVDatalog_LPONormalizedData");
                DicItemListName.Add("idTimeInitiated", "FCFVDatalog_TimeInitiated");
                DicItemListName.Add("idAbortCode", "AbortCode");
                DicItemListName.Add("idAbortStatus", "AbortStatus");
                DicItemListName.Add("dfpToneSpaceMultiplier", "FCFVToneSpacingMultiplier");
                DicItemListName.Add("dfpFreqDriftLimit", "FCFVFrequencyDriftLimit");
                DicItemListName.Add("dfpMaxSensorCurrent", "FCFVMaxSensorCurrent");
                DicItemListName.Add("dfpKFQ2LinearDensity", "FCFVKFQ2LinearCorrectionStiffness");
                DicItemListName.Add("dfpFTG", "TSeriesFTG");
                DicItemListName.Add("dfpFFQ", "TSeriesFFQ");
                DicItemListName.Add("dfpDTG", "TSeriesDTG");
                DicItemListName.Add("dfpDFQ1", "TSeriesDFQ1");
                DicItemListName.Add("dfpDFQ2", "TSeriesDFQ2");
                DicItemListName.Add("txtAmsTag", "AMSTag");
                DicItemListName.Add("txtProtocol", "Protocol");
                DicItemListName.Add("idDeviceOutput", "MVDeviceOutput");
                DicItemListName.Add("txtManufacturer", "Manufacturer");
                DicItemListName.Add("txtTaskGroupName", "TaskGroupName");
                #endregion

                #region MVDataTable*******************************

                //for parttition the data based on new dataabse. FIrst  we are going to load all the column names of each table in related list and then we will iterate each name and based on the name we will perform the queries.
                List<string> lstMVTestInfo = new List<string>()
                { 
                    "InstrumentOwner",
                    "CompanyName",
                    "TestedBy",
                    "Telephone",
                    "TestName",
                    "TestNote",
                    "MVDeviceOutput"
                };

                // IsOffline has no entry in the name map: every legacy Access run is an offline run.
                List<string> lstMVReport = new List<string>
                { 
                    "DateTime",
                    "AMSTag",
                    "TaskGroupName",
                    "HartDevID_700",
                    "SensorSerialNumber",
                    "MVRunNumber",
                    "MVState",
                    "SourceType",
                    "IsOffline"
                };

                // The three lists are disjoint, so a mapped name feeds at most one of the three
                // table inserts; every mapped name also goes to MVData. Each entry prefixed with
                // "@R" must equal a parameter name added in the row loop, or the indexer lookup
                // below fails.
                List<string> lstMVDeviceInfo = new List<string>
                { 
                    "TransmitterRevision",
                    "FieldbusTag_Str32",
                    "TransmitterModel",
                    "FinalAssemblyNumber",
                    "SensorType_Str16" ,
                    "Manufacturer",
                    "Protocol"
                };

                // Jet 4.0 has no 64-bit provider, so the connection opens only in a 32-bit
                // process.
                OleDbConnectionStringBuilder constringBuilder = new OleDbConnectionStringBuilder();
                constringBuilder.Provider = "Microsoft.Jet.OLEDB.4.0";
                // mvFilterPath is the path derived at the top of Initialize, with
                // Database\MVSnapOnDB.db replaced by FlowCalFactor.mdb.
                constringBuilder.DataSource = mvFilterPath;
                cmdRead.ExecuteReader();

                //we are going to add this data in all three dbs.
                SQLiteCommand MVData_cmd = MVconn.CreateCommand();
                // A SQLite transaction covers the whole connection, so all inserts below, from
                // every command on MVconn, run inside it. An exception thrown before Commit leaves
                // every insert uncommitted.
                SQLiteTransaction transaction = MVconn.BeginTransaction();

                // Every mapped Access column becomes one row here: the report GUID, the mapped
                // name and the raw or converted value.
                MVData_cmd.CommandText = "INSERT INTO MVData (ReportID,Name,Value) VALUES(@RID,@RName, @RValue)";

                SQLiteCommand MVTestInfo_Cmd = MVconn.CreateCommand();
                // Parameter names follow the mapped names, not the column names. For example, the
                // Company column gets @RCompanyName and the Note column gets @RTestNote.
                MVTestInfo_Cmd.CommandText = "INSERT INTO MVTestInfo(ReportID,InstrumentOwner,Company,TestedBy,Telephone,TestName,Note,MVDeviceOutput) VALUES (@RReportID,@RInstrumentOwner,@RCompanyName,@RTestedBy,@RTelephone,@RTestName,@RTestNote,@RMVDeviceOutput)";

                SQLiteCommand MVDeviceInfoCmd = MVconn.CreateCommand();
                // @RID carries the report GUID into ReportID. Tag, TransmitterSerialNumber and
                // SensorModel receive the values mapped as FieldbusTag_Str32, FinalAssemblyNumber
                // and SensorType_Str16.
                MVDeviceInfoCmd.CommandText = "INSERT INTO MVDeviceInfo(TransmitterRevision,ReportID,Tag,TransmitterModel,TransmitterSerialNumber,SensorModel, Manufacturer, Protocol) VALUES(@RTransmitterRevision,@RID,@RFieldbusTag_Str32,@RTransmitterModel,@RFinalAssemblyNumber,@RSensorType_Str16,@RManufacturer,@RProtocol)";

                SQLiteCommand MVReportMVDeviceInfoCmd = MVconn.CreateCommand();
                // ID takes the same GUID that the other tables store as ReportID. Result gets
                // MVState as 1 or 0, CPHartUniqueID gets HartDevID_700, and RunNumber gets
                // MVRunNumber.
                MVReportMVDeviceInfoCmd.CommandText = "INSERT INTO MVReport(ID, Result,DateTime,CPHartUniqueID,SensorSerialNumber,RunNumber,SourceType,IsOffline,AMSTag,TaskGroupName) VALUES(@RID,@RMVState,@RDateTime,@RHartDevID_700,@RSensorSerialNumber,@RMVRunNumber,@RSourceType,@RIsOffline,@RAMSTag,@RTaskGroupName)";

                OleDbConnection MSConn = new OleDbConnection(constringBuilder.ConnectionString);
                // The query selects all columns, so every Access column reaches the per-column
                // loop, whether or not it is mapped.
                OleDbCommand MSCmd = new OleDbCommand("Select * From tblTestInfo_SI", MSConn);
                MSConn.Open();

                logMessage("MSAcess database opened");

                // Each Access row read here becomes one report, identified by its own GUID.
                OleDbDataReader MSReader = MSCmd.ExecuteReader();
                logMessage("Started reading MS acess db data");
                //finally apply data migration. 


                while (MSReader.Read())
                {

                    if (MSReader.HasRows)
                    {
                       

                        //GUID is used for refererring a report. The same GUID is referred in all three DPi Report tables with ReportID column.
                        var guidvalue = Guid.NewGuid().ToString();
                        logMessage("Generated GUID");

                        //the first three databases don't need all the data from MS access database. these are filtered needed fields and perform an insert opertion
                        MVTestInfo_Cmd.Parameters.Clear();
                        // The commands are reused across rows. Clearing and re-adding the
                        // parameters resets every value, so a column missing from one row never
                        // carries over the previous row's value.
                        MVDeviceInfoCmd.Parameters.Clear();
                        MVReportMVDeviceInfoCmd.Parameters.Clear();
                        // Empty strings are the defaults. Any table column whose mapped Access
                        // column is absent is stored as an empty string, not NULL.
                        MVTestInfo_Cmd.Parameters.AddWithValue("@RReportID", "");
                        MVTestInfo_Cmd.Parameters.AddWithValue("@RInstrumentOwner", "");
                        MVTestInfo_Cmd.Parameters.AddWithValue("@RCompanyName", "");
                        // SQLite binds these parameters by name, so the order they are added in
                        // need not match the column order in the INSERT text.
                        MVTestInfo_Cmd.Parameters.AddWithValue("@RTelephone", "");
                        MVTestInfo_Cmd.Parameters.AddWithValue("@RTestedBy", "");
                        MVTestInfo_Cmd.Parameters.AddWithValue("@RTestName", "");
                        MVTestInfo_Cmd.Parameters.AddWithValue("@RTestNote", "");
                        MVTestInfo_Cmd.Parameters.AddWithValue("@RMVDeviceOutput", "");

                        MVDeviceInfoCmd.Parameters.AddWithValue("@RTransmitterRevision", "");
                        MVDeviceInfoCmd.Parameters.AddWithValue("@RID", "");
                        MVDeviceInfoCmd.Parameters.AddWithValue("@RFieldbusTag_Str32", "");
                        MVDeviceInfoCmd.Parameters.AddWithValue("@RTransmitterModel", "");
                        MVDeviceInfoCmd.Parameters.AddWithValue("@RFinalAssemblyNumber", "");
                        MVDeviceInfoCmd.Parameters.AddWithValue("@RSensorType_Str16", "");
                        MVDeviceInfoCmd.Parameters.AddWithValue("@RManufacturer", "");
                        MVDeviceInfoCmd.Parameters.AddWithValue("@RProtocol", "");

                        MVReportMVDeviceInfoCmd.Parameters.AddWithValue("@RID", "");
                        MVReportMVDeviceInfoCmd.Parameters.AddWithValue("@RMVState", "");
                        MVReportMVDeviceInfoCmd.Parameters.AddWithValue("@RDateTime", "");
                        MVReportMVDeviceInfoCmd.Parameters.AddWithValue("@RHartDevID_700", "");
                        MVReportMVDeviceInfoCmd.Parameters.AddWithValue("@RSensorSerialNumber", "");
                        MVReportMVDeviceInfoCmd.Parameters.AddWithValue("@RMVRunNumber", "");
                        MVReportMVDeviceInfoCmd.Parameters.AddWithValue("@RSourceType", "");
                        // Unlike the other defaults this is the integer 1, and no mapped name
                        // overwrites it.
                        MVReportMVDeviceInfoCmd.Parameters.AddWithValue("@RIsOffline", 1);
                        MVReportMVDeviceInfoCmd.Parameters.AddWithValue("@RAMSTag", "");
                        MVReportMVDeviceInfoCmd.Parameters.AddWithValue("@RTaskGroupName", "");

                       
                        //ReportID shared by the three tables is set.
                        MVTestInfo_Cmd.Parameters["@RReportID"].Value = guidvalue;
                        // Both commands name their GUID parameter @RID, while MVTestInfo uses
                        // @RReportID. Each must be set on its own command.
                        MVDeviceInfoCmd.Parameters["@RID"].Value = guidvalue;
                        MVReportMVDeviceInfoCmd.Parameters["@RID"].Value = guidvalue;


                        // Columns are visited in the reader's order. Each value is routed to a
                        // table parameter first and then inserted into MVData, so any conversion
                        // made during routing is what MVData stores.
                        for (int i = 0; i < MSReader.FieldCount; i++)
                        {
                            var key = MSReader.GetName(i);
                            var value = MSReader.GetValue(i);
                            // Built for every column, but kept in DicDataMigrate only when the
                            // column is mapped.
                            DataMigration migrationCheck = new DataMigration(key, value);
                            // Returns null for an unmapped column. For example, txtCompany yields
                            // CompanyName, which is in lstMVTestInfo, so it sets @RCompanyName and
                            // also adds an MVData row named CompanyName.
                            var DPIKey = GetDPIName(key);

                            //we need to check all the keys from MS access database and generate data in all the new databases.

                            if (DPIKey != null)
                            {
                                #region  Data insertion that is derived from Column names from MS access database to three new databases

                                // Names that appear in no list, such as DensityCalConstant1 from
                                // dfpK1, skip all three checks and reach only MVData.
                                if (lstMVTestInfo.Contains(DPIKey))
                                {
                                    // The parameter exists because each lstMVTestInfo entry,
                                    // prefixed with "@R", was added above.
                                    MVTestInfo_Cmd.Parameters["@R" + DPIKey].Value = value; //MVTestInfo means MVReport|Instrumentowner|Company|TestNote
                                }
                                if (lstMVDeviceInfo.Contains(DPIKey))
                                {
                                    MVDeviceInfoCmd.Parameters["@R" + DPIKey].Value = value;
                                }

                                if (lstMVReport.Contains(DPIKey))
                                {
                                    //the result information need to be converted as 1 or 0 and datetime value need to be converted as yyyy-MM-dd format.
                                    if (DPIKey == "MVState")
                                    {
                                        // Convert.ToBoolean throws on DBNull, so a null result
                                        // column stops the migration. Access booleans become 1 or
                                        // 0 in the Result column, and True or False in MVData.
                                        MVReportMVDeviceInfoCmd.Parameters["@R" + DPIKey].Value = Convert.ToBoolean(value) ? 1 : 0;
                                        value = Convert.ToBoolean(value).ToString();
                                    }
                                    else if (DPIKey == "DateTime")
                                    {
                                        //convert datetime format and determine correct formatting.
                                        string _dts = Convert.ToDateTime(value).ToString("yyyy-MM-dd HH:mm:ss");
                                        // Only MVReport gets the formatted string; value is not
                                        // reassigned, so MVData receives the raw Access value. A
                                        // DBNull here makes Convert.ToDateTime throw, which stops
                                        // the migration.
                                        MVReportMVDeviceInfoCmd.Parameters["@R" + DPIKey].Value = _dts;
                                    }
                                    else
                                    {
                                        // An Access NULL arrives as DBNull and is stored as SQL
                                        // NULL.
                                        MVReportMVDeviceInfoCmd.Parameters["@R" + DPIKey].Value = value;
                                    }
                                }
                                // The key is the mapped name, so a later row replaces the entry
                                // from the previous one.
                                DicDataMigrate[DPIKey] = migrationCheck;

                                // These parameters are cleared and added again for each mapped
                                // column, so only one entry of each name exists.
                                MVData_cmd.Parameters.Clear();
                                MVData_cmd.Parameters.AddWithValue("@RID", "");
                                MVData_cmd.Parameters.AddWithValue("@RName", "");
                                MVData_cmd.Parameters.AddWithValue("@RValue", "");

                                // The same GUID as the three table rows ties every MVData row to
                                // its report.
                                MVData_cmd.Parameters["@RID"].Value = guidvalue;
                                MVData_cmd.Parameters["@RName"].Value = DPIKey;
                                MVData_cmd.Parameters["@RValue"].Value = value;
                                // Runs once per mapped column, immediately. The three table
                                // inserts wait until every column of the row has been read.
                                MVData_cmd.ExecuteNonQuery();
                                #endregion
                            }
                            else
                            {
                                // An unmapped column is logged by its Access name and is written
                                // to no table.
                                logMessage(string.Format("Item Missed to add to New Database {0}", key));
                            }
                        }

                        //once data filtering is complete from MS access database, we need to add data to new databases.
                        MVTestInfo_Cmd.ExecuteNonQuery();
                        logMessage("Added Data to MVTestInfo table");

                        MVDeviceInfoCmd.ExecuteNonQuery();
                        logMessage("Added Data to MVDeviceInfo table");

                        MVReportMVDeviceInfoCmd.ExecuteNonQuery();
                        logMessage("Added Data to MVReportInfo table");

                        // The same dictionary object is added on every row, so the list grows by
                        // one reference per Access row.
                        _lstDataMigration.Add(DicDataMigrate);
                    }
                }

                // All MVData, MVTestInfo, MVDeviceInfo and MVReport rows become visible together
                // here. None become visible if an exception occurs first.
                transaction.Commit();
                //the below two lines clear the connection pool.
                MVconn.Close();
                // The Access connection, its reader and the log writer are not closed here.
                MVconn.Dispose();
         #endregion

            
            }
        }

        /// <summary>
        /// Looks up the new name for an Access column name and returns null when the column has no
        /// entry in DicItemListName. Matching is exact and case-sensitive.
        /// </summary>
        private string GetDPIName(string name)
        {

            string val = string.Empty;
            if (DicItemListName.ContainsKey(name))
            {
                // TryGetValue cannot fail after the ContainsKey check, so val always receives the
                // mapped name here.
                DicItemListName.TryGetValue(name, out val);
                return val;
            }
            return null;
        }

        #region Logger
        /// <summary>
        /// Prefixes each message with a timestamp in M/d/yy H:mm:ss style and flushes right away,
        /// so every line up to a crash is already on disk. m_LogFile must have been opened by
        /// Initialize first.
        /// </summary>
        private static void logMessage(string message)
        {
            string logText = String.Format("{0:MM/dd/yy H:mm:ss} {1}", DateTime.Now, message);
            m_LogFile.WriteLine(logText);
            m_LogFile.Flush();
        }
        /// <summary>
        /// Static, so it is shared by every instance; it is set only in Initialize.
        /// </summary>
        static StreamWriter m_LogFile;

        #endregion

        #region SQLite Query Execution

        /// <summary>
        /// Function used to execute EXECUTE NONE QUERY
        /// </summary>
        /// <param name="sqlQuery"></param>
        /// <param name="connection"></param>
        /// <returns></returns>
        private int ExecuteNoneQuery(string sqlQuery, SQLiteConnection connection)
        {
            // Returns the affected row count, or 0 when the command throws after the exception is
            // logged. A result of 0 therefore does not by itself tell failure from a statement
            // that changed no rows.
            int retVal = 0;
            try
            {
                var cmd = new SQLiteCommand(sqlQuery, connection);
                retVal = cmd.ExecuteNonQuery();

                cmd.Dispose();
            }
            catch (Exception e)
            {
                // The message keeps the query text and the exception message; this needs the log
                // writer to be open.
                logMessage(string.Format("Exception at FN ExecuteNoneQuery:\r\n\tQuery string : {0}\r\n\t{1} ", sqlQuery, e.Message));
            }
            return retVal;
        }
        #endregion
    }
}
