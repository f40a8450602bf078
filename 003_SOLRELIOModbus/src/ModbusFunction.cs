namespace SOLRELIO.Modbus
{
    /// <summary>
    /// The write function codes by the names the message builder uses (the table is ModbusFunctionCode's).
    /// </summary>
    public class ModbusFunction
    {
        public const byte WriteSingleCoil = ModbusFunctionCode.WriteSingleCoil;
        public const byte WriteSingleRegister = ModbusFunctionCode.WriteSingleRegister;
        public const byte WriteMultipleCoil = ModbusFunctionCode.WriteMultipleCoils;
        public const byte WriteMultipleRegister = ModbusFunctionCode.WriteMultipleRegisters;
    }
}
