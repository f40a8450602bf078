namespace SOLRELIO.Modbus
{
    /// <summary>
    /// The outcome of one step of a channel's reply parser.
    /// </summary>
    public enum FrameProcessStatus
    {
        None,
        More,
        NotEnoughData,
        Error,
        Completed
    }
}
