/*
 * Gives the order of reply fields that a channel's parser steps through: one call covers the frame
 * start for a transmission mode, and another covers the fields after the function code. The
 * pattern constants lie above 0xFF, so they never clash with a function code or an exception code.
 * Each call builds a new array and a new enumerator, so two callers never share a position.
 */
using System;
using System.Collections.Generic;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// The fields of a reply frame in the order a channel parses them: the start of a frame by
    /// transmission mode (the pattern constants, all above any function code), and what follows
    /// the function code by function code.
    /// </summary>
    public static class ModbusFrameStateMap
    {
        public const int GenericRtuStartPattern = 0x100;
        public const int GenericAsciiStartPattern = 0x101;
        public const int GenericAsciiEndPattern = 0x102;
        public const int GenericTcpPattern = 0x103;

        /// <summary>
        /// Callers advance with MoveNext, and the enumerator ends after the last field; an unknown
        /// code throws here, at once, because GetStates returns arrays rather than yielding.
        /// </summary>
        public static IEnumerator<ModbusFrameState> GetEnumerator(int patternOrFunctionCode)
        {
            return GetStates(patternOrFunctionCode).GetEnumerator();
        }

        private static IEnumerable<ModbusFrameState> GetStates(int patternOrFunctionCode)
        {
            switch (patternOrFunctionCode)
            {
                case GenericRtuStartPattern:
                    return new[] { ModbusFrameState.SlaveAddress, ModbusFrameState.FunctionCode };
                case GenericAsciiStartPattern:
                    return new[] { ModbusFrameState.Delimiter, ModbusFrameState.SlaveAddress, ModbusFrameState.FunctionCode };
                case GenericAsciiEndPattern:
                    return new[] { ModbusFrameState.CRLF };
                case GenericTcpPattern:
                    return new[] { ModbusFrameState.Identifier, ModbusFrameState.Protocol, ModbusFrameState.MessageLength,
                        ModbusFrameState.SlaveAddress, ModbusFrameState.FunctionCode };
                case ModbusFunctionCode.ReadCoils:
                case ModbusFunctionCode.ReadDiscreteInputs:
                case ModbusFunctionCode.ReadHoldingRegisters:
                case ModbusFunctionCode.ReadInputRegisters:
                    return new[] { ModbusFrameState.ByteCount, ModbusFrameState.Data, ModbusFrameState.CheckByte };
                case ModbusFunctionCode.WriteSingleCoil:
                case ModbusFunctionCode.WriteSingleRegister:
                    return new[] { ModbusFrameState.Address, ModbusFrameState.Data, ModbusFrameState.CheckByte };
                // A multiple write reply echoes the address and quantity, so it has no Data field.
                case ModbusFunctionCode.WriteMultipleCoils:
                case ModbusFunctionCode.WriteMultipleRegisters:
                    return new[] { ModbusFrameState.Address, ModbusFrameState.RegisterCount, ModbusFrameState.CheckByte };
            }
            // A code with the high bit set marks an exception reply; for example, 0x83 answers a
            // failed 0x03 request and is read as Exception, then Data, then CheckByte.
            if (patternOrFunctionCode >= 0x80 && patternOrFunctionCode <= 0xFF)
            {
                return new[] { ModbusFrameState.Exception, ModbusFrameState.Data, ModbusFrameState.CheckByte };
            }
            // Any other value, including a function code not listed above, has no pattern.
            throw new NotImplementedException("No frame pattern for " + patternOrFunctionCode);
        }
    }
}
