namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Builds the read request frame for items of one slave.
    /// </summary>
    public interface IModbusReadRequestFrameBuilder
    {
        ModbusFrame BuildFrame(int address, ModbusItem item);

        ModbusFrame BuildFrame(int address, ModbusItemCollection itemCollection);
    }
}
