namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Status codes the Modbus channels answer with.
    /// </summary>
    public enum ModbusStatusCode
    {
        /// <summary>The channel could not read or write its link.</summary>
        PortInUse = 5101,
        /// <summary>No valid reply after all retries.</summary>
        Timeout = 5106,
        /// <summary>The reply was too short.</summary>
        InvalidLength = 5109
    }
}
