using SOLRELIO.Common;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// The definition of a "greater than or equal to" comparison; its operands are its children.
    /// </summary>
    public class GreaterThanorEqualtoExprDefinition : ExpressionDefinition
    {
    }
}
