namespace SOLRELIO.Modbus
{
    /// <summary>
    /// The Modbus table an item lives in.
    /// </summary>
    public enum LocationType
    {
        Coil,
        InputBit,
        HoldingRegister,
        InputRegister
    }
}
