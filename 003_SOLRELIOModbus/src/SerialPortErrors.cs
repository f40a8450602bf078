/*
 * Numeric error codes for serial port failures; ControlIOFailed shares the value 4 with
 * ModbusErrors.InvalidAsciiRequest.
 */
namespace SOLRELIO.Modbus
{
    public class SerialPortErrors
    {
        public static readonly int BadWriteFailed = 1000;
        public static readonly int BadReadFailed = 1001;
        public static readonly int SerialPortNotOpen = 1002;
        public static readonly int ControlIOFailed = 4;
    }
}
