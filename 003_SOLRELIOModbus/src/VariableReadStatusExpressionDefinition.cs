using SOLRELIO.Configuration;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Compares the read status of a register item with Status.
    /// </summary>
    public class VariableReadStatusExpressionDefinition : ComparisionExpressionDefinition
    {
        [ConfigXMLField("status")]
        public string Status { get; set; }
    }
}
