using System;

namespace SOLRELIO.DortaTro
{
    /// <summary>
    /// Keys and codes shared by the add-ons; string keys must match what callers put in input
    /// parameters.
    /// </summary>
    public class AppConstants
    {
        public const string HART_PROTOCOL = "hart";
        public const string FF_PROTOCOL = "ff";

        // Enhanced Core Processor CP (CPType)
        public enum CPType
        {
            /// <summary>
            /// Values match the GalravioTransmitter codes TYPE_700_CORE (40) and TYPE_800_ECP (50).
            /// </summary>
            CoreProcessor = 40,
            EnhancedCoreProcessor = 50
        }

        /// <summary>Location of application localization files.</summary>
        /// <remarks>Has {0} token for language ID.</remarks>
        public const string LOCALIZATION_FILE_PATH = @"AppData\Languages\{0}\Application.lang";

        /// <summary>The key for an AMS Tag to use for an input Parameter.</summary>
        public const string AMSTAG = "AMSTag";

        /// <summary>The key for an dictionary for a pv</summary>
        public const string DEVICE_ID = "DeviceID";

		 /// <summary>The key for an AMS ID to use for an input Parameter.</summary>
        public const string AMS_ID = "AMSId";

        /// <summary>The key for an Protocol to use for an input Parameter.</summary>
        public const string PROTOCOL = "Protocol";

        /// <summary>The key for an User Name to use for an input Parameter.</summary>
        public const string AMSUSERNAME = "AMSUserName";

        /// <summary>The key for an user SENSOR_SERIAL_NUMBER</summary>
        public const string SENSOR_SERIAL_NUMBER = "SensorSerialNumber";

        public const string LONG_TAG = "LongTag";
        public const string TRANSMITTER_SERIAL_NUMBER = "TransmitterSerialNumber";
        public const string SENSOR_MODEL = "SensorModel";

        /// <summary>The key for an AMS Device ID to use for an input Parameter.</summary>
        public const string AMSDEVICE_ID = "AMSDeviceID";

        public const string PLANT_SERVER_NAME = "PlantServerName";

        /// <summary>Task Definition file name.</summary>
        public const string TASKDEFINITION_FILE = "TaskDefinitions.xml";
        public const string GLOBALSETTINGSDEFINITION_FILE = "GlobalSettingsDef.xml";

        /// <summary>
        /// Mode bits: out of service is 0x80 (128), automatic is 0x08 (8).
        /// </summary>
        public enum FFTargetMode
        {
            OUT_OF_SERVICE_MODE = 0x80,
            AUTOMATIC_MODE = 0x08
        }
       
        public enum FrequencyType
        {
            Daily,
            Weekly,
            Monthly,
            MonthlyTwice,
            Once,
            Hourly
        }

        // Task Type
        public enum TaskType
        {
            Device,
            Group,
            MeterVerification
        }

        // Device feature key codes
        public enum MVFeatureKeyCode
        {
            /// <summary>
            /// Single-bit masks: HART 1&lt;&lt;11 = 2048, FF 1&lt;&lt;4 = 16, FF ITK 1&lt;&lt;12 =
            /// 4096.
            /// </summary>
            HART_FK_METER_VERIFY = 0x1 << 11,
            FF_FK_METER_VERIFY = 0x1 << 4,
            FF_ITK_FK_METER_VERIFY = 0x1 << 12
        }

        /// <summary>
        /// Values are not in declaration order: LastMeasureValue 0, LastFaultValue 1,
        /// ContinueMeasure 2.
        /// </summary>
        public enum MeterVerifcationOutputType
        {
            ContinueMeasure = 2,
            LastMeasureValue = 0,
            LastFaultValue = 1
        }
        /// <summary>
        /// CPM Output variable for Meter Verification Configuration
        /// </summary>
        public enum MVOutputState
        {
            OutputsHeldatLMV,
            OutputsatFault,
            ContinueMeasuring,
            // The names the MV app (Hold, Fault, Normal, HeldAtLMV, FixedCurrent: continue
            // measuring) and the scheduler service (NormalOutput, FreezeOutput, FreezeOutputAndDA)
            // use for the same stored values.
            Hold = OutputsHeldatLMV,
            HeldAtLMV = OutputsHeldatLMV,
            Fault = OutputsatFault,
            Normal = ContinueMeasuring,
            FixedCurrent = ContinueMeasuring,
            NormalOutput = OutputsHeldatLMV,
            FreezeOutput = OutputsatFault,
            FreezeOutputAndDA = ContinueMeasuring
        }

        /// <summary>
        /// EnableFCFVerification: 1 verifies with the PV only, 6 with the PV and the sensors.
        /// </summary>
        public enum OutputSensors
        {
            PVOnly = 1,
            PVAndSensors = 6
        }

        /// <summary>
        /// OutputStateDuringFCFV: outputs held at the last value (0) or at fault (1).
        /// </summary>
        public enum OutputStatus
        {
            Normal = 0,
            Freeze = 1
        }

        /// <summary>
        /// Task result codes; the values are those of TaskResultCodes, which turns them into text.
        /// </summary>
        public enum MVStatusCodes
        {
            MVPassed = 1,
            MVFailed = 2,
            MVAbortedByUser = 3,
            MVAbortedByDevice = 4,
            DeviceFailedToConnect = 6,
            DeviceNotConnected = 6,
            MVNotEnbled = 7,
            UnSupportedCore = 8,
            MVFailedToStart = 9,
            DeviceNotMatch = 10,
            TaskTimeExpired = 11,
            SchedulerNotEnabled = 12,
            CommFailure = 13
        }

        /// <summary>
        /// Device type code of the core a non-8XX transmitter must have attached.
        /// </summary>
        public enum Core
        {
            Device700 = GalravioTransmitter.TYPE_700_CORE
        }

        public enum COREDEVICETYPE
        {
            CORE_700 = GalravioTransmitter.TYPE_700_CORE,
            CORE_RXi = GalravioTransmitter.TYPE_5700_Analog
        }

        /// <summary>
        /// The interval a one-time trigger holds.
        /// </summary>
        public enum MVTriggerIntervals
        {
            Occurence_Once_Status_Disabled = -1
        }

        /// <summary>
        /// FCFVDatalog abort code 1: aborted by the user; other non-zero codes: by the device.
        /// </summary>
        public enum AbortCode
        {
            User_Abort = 1
        }

        /// <summary>
        /// MVCalType data item: 1 for flow calibration factors.
        /// </summary>
        public enum MVCalTypeAtDeviceLevel
        {
            FLOW_CAL_FACTORS = 1
        }

    }

    /// <summary>
    /// Transmitter type codes; some share a value (TYPE_MVD_9739 and TYPE_FORK are both 22,
    /// TYPE_CDM and TYPE_Mercury both 23), so a switch over these cannot list both.
    /// </summary>
    public class GalravioTransmitter
    {
        public const int TYPE_2700_CONFIGIO = 36; /* 2700 HART CONFIG CARD */
        public const int TYPE_1500 = 37; /* 1500 Analog */
        public const int TYPE_2700_ISOUTPUT = 38;
        public const int TYPE_1700_ISOUTPUT = 39;
        public const int TYPE_1700_ANALOG = 41;
        public const int TYPE_2700_ANALOG = 42;
        public const int TYPE_2700_FIELDBUS = 8192;
        public const int TYPE_2700_PROFIBUS = 44;
        public const int TYPE_2750_CONFIGIO = 45;
        public const int TYPE_700_CORE = 40;
        public const int TYPE_800_ECP = 50;
        public const int TYPE_1400_ANALOG = 51;
        public const int TYPE_2400_ANALOG = 52;
        public const int TYPE_2400_FIELDBUS = 53;
        public const int TYPE_2400_DEVICENET = 54;
        public const int TYPE_2400_PROFIBUS = 55;
        public const int TYPE_FMT = 57;
        public const int TYPE_2200S = 58;
        public const int TYPE_FMT_PROFIBUS = 59;
        public const int TYPE_800M_ECP = 80;
        public const int TYPE_IFT_9701_03 = 30;
        public const int TYPE_RFT_9712 = 7;
        public const int TYPE_RFT_9739 = 21;
        public const int TYPE_RFT_9709 = 33;
        public const int TYPE_ALTUS_NOC = 60;
        public const int TYPE_SERIES3000 = 65;
        public const int TYPE_ALL = 999;
        public const int TYPE_MVD = 998;
        public const int TYPE_MVD_9739 = 22;
        public const int TYPE_2500 = 361;
        public const int TYPE_2700AQIMING = 421;
        public const int TYPE_ORION = 61;
        public const int TYPE_FORK = 22;
        public const int TYPE_CDM = 23;
        public const int TYPE_FDM = 0;
        /* HART7 device Mapping */
        public const int TYPE_5700_Analog = 8006;
        public const int TYPE_HART7_2500_2700C = 7972;
        public const int TYPE_HART7_2700_Analog =7978;
        public const int TYPE_HART7_1700I_Analog = 7975;
        public const int TYPE_HART7_1700_Analog = 7977;
        public const int TYPE_HART7_1500_Analog = 7973;
        public const int TYPE_HART7_2700I_Analog = 7974;
        public const int TYPE_Mercury = 23;
        
    }
}
