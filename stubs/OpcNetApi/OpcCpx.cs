// Stand-in for the OPC DA client API (OpcNetApi), namespace Opc.Cpx: only the members the SOLRELIO
// code calls.
namespace Opc.Cpx
{
    /// <summary>
    /// Holds the server complex types are read from; the simulated server has none, so it is only kept.
    /// </summary>
    public static class ComplexTypeCache
    {
        public static Opc.Da.Server Server { get; set; }
    }
}
