namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Turns reply bytes into a frame.
    /// </summary>
    public interface IModbusMessageParser
    {
        ModbusFrame Parse(byte[] data);
    }
}
