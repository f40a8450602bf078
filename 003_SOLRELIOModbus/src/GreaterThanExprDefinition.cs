using SOLRELIO.Common;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// The definition of a "greater than" comparison; its operands are its children.
    /// </summary>
    public class GreaterThanExprDefinition : ExpressionDefinition
    {
    }
}
