using System;
using System.Text;

/// <summary>
/// Modbus Protocol Related Constants.
/// </summary>
namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Modbus transmission mode
    /// </summary>
    public class ModbusTransmissionMode
    {
        /// <summary>
        /// Default transmission mode.
        /// </summary>
        public static readonly int Rtu = 0;

        /// <summary>
        /// Optional for serial line
        /// </summary>
        public static readonly int Ascii = 1;
    }

    /// <summary>
    /// different Function code.
    /// </summary>
    public class ModbusFunctionCode
    {
        /// <summary>
        /// Function codes placed in request frames; the values are fixed by the Modbus protocol.
        /// </summary>
        public const Byte ReadCoils = 1;
        public const Byte ReadDiscreteInputs = 2;
        public const Byte ReadHoldingRegisters = 3;
        public const Byte ReadInputRegisters = 4;
        public const Byte WriteSingleCoil = 5;
        public const Byte WriteSingleRegister = 6;
        public const Byte ReadExceptionStatus = 7;
        public const Byte Diagnostics = 8;
        public const Byte WriteMultipleCoils = 15;
        public const Byte WriteMultipleRegisters = 16;
        public const Byte ReadWriteMultipleRegister = 23;

        /// <summary>
        /// 255 is not a protocol function code; it is used here as a local error marker.
        /// </summary>
        public const Byte Error = 255;
    }

    /// <summary>
    /// Modbus Exception Codes
    /// </summary>
    public class ModbusExceptions
    {
        /// <summary>
        /// Exception codes a device returns in an error response; the numbers follow the protocol.
        /// </summary>
        public static readonly byte FunctionCodeNotSupported = 1;
        public static readonly byte QuantityOfInputOutsideRange = 2;
        public static readonly byte StartAddressOrQualityInputNotOK = 3;
        public static readonly byte ReadDiscreateInputNotOK = 4;
    }
}
