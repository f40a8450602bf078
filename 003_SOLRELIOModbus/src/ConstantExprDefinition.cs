/*
 * An expression operand whose value is a fixed string, read from the constantValue configuration
 * field.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// A constant operand.
    /// </summary>
    public class ConstantExprDefinition : ExpressionDefinition
    {
        [ConfigXMLField("constantValue")]
        public string ConstantValue { get; set; }
    }
}
