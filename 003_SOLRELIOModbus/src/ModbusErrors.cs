/*
 * Named integer error codes for Modbus-layer failures, held as static readonly fields, which are
 * read at run time instead of being compiled into callers as constants would be.
 */
namespace SOLRELIO.Modbus
{
    public class ModbusErrors
    {
        /// <summary>
        /// The codes are not one sequence: two sit at 1010 and 1011, and the rest run from 1 to 17
        /// with 2 and 12 unused.
        /// </summary>
        public static readonly int DeviceNotFound                  = 1010;
        public static readonly int ModbusTimeOut                   = 1;
        public static readonly int InvalidRtuRequest               = 3;
        public static readonly int InvalidAsciiRequest             = 4;
        public static readonly int InvalidFunctionCode             = 5;
        public static readonly int FrameParserNotFound             = 6;
        public static readonly int QueryBuilderNotFound            = 7;
        public static readonly int DeviceToHostConverterNotFound   = 8;
        public static readonly int HostToDeviceConverterNotFound   = 9;
        public static readonly int DataSourceNotFound              = 10;
        public static readonly int DeviceConfigurationNotFound     = 11;
        public static readonly int BadTimeout                      = 1011;
        public static readonly int NoDataReceived                  = 13;
        public static readonly int DeviceFinderNotFound            = 14;
        public static readonly int ReadHandlerNotDefined           = 15;
        public static readonly int WriteHandlerNotDefined          = 16;
        public static readonly int BadInsufficientData             = 17;                
    }
}
