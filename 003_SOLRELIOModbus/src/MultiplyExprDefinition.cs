using SOLRELIO.Common;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// The definition of a "Multiply" expression; its operands are its children.
    /// </summary>
    public class MultiplyExprDefinition : ExpressionDefinition
    {
    }
}
