namespace SOLRELIO.Modbus
{
    /// <summary>
    /// The field of a reply frame a channel's parser expects next.
    /// </summary>
    public enum ModbusFrameState
    {
        None,
        Identifier,
        Protocol,
        MessageLength,
        Delimiter,
        SlaveAddress,
        FunctionCode,
        Address,
        RegisterCount,
        Exception,
        DataCount,
        ByteCount,
        Data,
        CheckByte,
        CRLF,
        Ready,
        Error
    }
}
