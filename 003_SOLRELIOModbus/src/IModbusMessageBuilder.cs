namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Builds the request bytes of a frame.
    /// </summary>
    public interface IModbusMessageBuilder
    {
        byte[] BuildMessage(ModbusFrame frame);
    }
}
