using SOLRELIO.Configuration;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// A bit of a register item (Index), compared with PreCondition ("true"/"false") when that is
    /// given.
    /// </summary>
    public class BitEqualExpressionDefinition : ComparisionExpressionDefinition
    {
        [ConfigXMLField("preCondition")]
        public string PreCondition { get; set; }
    }
}
