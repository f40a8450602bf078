namespace SOLRELIO.Modbus
{
    /// <summary>
    /// The state of a channel master's request loop.
    /// </summary>
    public enum ModbusMasterRequestState
    {
        None,
        Ready,
        Send,
        Receive,
        Retry,
        Completed
    }
}
