namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Builds the write request frame for item values of one slave.
    /// </summary>
    public interface IModbusWriteRequestFrameBuilder
    {
        ModbusFrame BuildFrame(int address, ModbusItemValue item);

        ModbusFrame BuildFrame(int address, ModbusItemValueCollection itemCollection);
    }
}
