using SOLRELIO.Common;
using SOLRELIO.Configuration;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// An expression over part of a register item: the register's name, the byte or bit index and
    /// the byte length taken from it, and (Type) the device-to-host converter for those bytes.
    /// </summary>
    public class ComparisionExpressionDefinition : ExpressionDefinition
    {
        [ConfigXMLField("register")]
        public string Register { get; set; }

        [ConfigXMLField("index")]
        public int Index { get; set; }

        [ConfigXMLField("length")]
        public int Length { get; set; }
    }
}
