/*
 * Holds the data source and two tables that map an item's location type to a Modbus function code
 * for frame builders. Reads cover coils, holding registers, input bits and input registers. Writes
 * cover only coils and holding registers, so a write lookup for any other type throws
 * KeyNotFoundException.
 */
using System.Collections.Generic;

namespace SOLRELIO.Modbus {
    public class FrameBuilderBase {
        protected IModbusDataSource _DataSource;
        protected Dictionary<LocationType, byte> LocationReadFunctionCodeMap = new Dictionary<LocationType, byte>();
        protected Dictionary<LocationType, byte> LocationWriteFunctionCodeMap = new Dictionary<LocationType, byte>();

        public FrameBuilderBase(IModbusDataSource dataSource) {
            _DataSource = dataSource;

            LocationReadFunctionCodeMap[LocationType.Coil] = ModbusFunctionCode.ReadCoils;
            LocationReadFunctionCodeMap[LocationType.HoldingRegister] = ModbusFunctionCode.ReadHoldingRegisters;
            // Input bits are read with Read Discrete Inputs (0x02).
            LocationReadFunctionCodeMap[LocationType.InputBit] = ModbusFunctionCode.ReadDiscreteInputs;
            LocationReadFunctionCodeMap[LocationType.InputRegister] = ModbusFunctionCode.ReadInputRegisters;

            // These are single-write codes; the write builder swaps in multiple-write codes when
            // the quantity exceeds one.
            LocationWriteFunctionCodeMap[LocationType.Coil] = ModbusFunctionCode.WriteSingleCoil;
            LocationWriteFunctionCodeMap[LocationType.HoldingRegister] = ModbusFunctionCode.WriteSingleRegister;
        }
    }
}
