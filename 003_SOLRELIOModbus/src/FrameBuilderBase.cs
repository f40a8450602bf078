using System.Collections.Generic;

namespace SOLRELIO.Modbus {
    /// <summary>
    /// Shared base for frame builders, mapping location types to their Modbus read and single-write
    /// function codes.
    /// </summary>
    public class FrameBuilderBase {
        protected IModbusDataSource _DataSource;
        protected Dictionary<LocationType, byte> LocationReadFunctionCodeMap = new Dictionary<LocationType, byte>();
        protected Dictionary<LocationType, byte> LocationWriteFunctionCodeMap = new Dictionary<LocationType, byte>();

        public FrameBuilderBase(IModbusDataSource dataSource) {
            _DataSource = dataSource;

            LocationReadFunctionCodeMap[LocationType.Coil] = 0x01;
            LocationReadFunctionCodeMap[LocationType.HoldingRegister] = 0x03;
            // Input bits are read with Read Discrete Inputs (0x02).
            LocationReadFunctionCodeMap[LocationType.InputBit] = 0x02;
            LocationReadFunctionCodeMap[LocationType.InputRegister] = 0x04;

            // Only coils and holding registers have write codes; other location types make the
            // write builder's dictionary lookup fail.
            LocationWriteFunctionCodeMap[LocationType.Coil] = 0x05;
            LocationWriteFunctionCodeMap[LocationType.HoldingRegister] = 0x06;
        }
    }
}
