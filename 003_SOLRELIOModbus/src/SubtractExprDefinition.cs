using SOLRELIO.Common;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// The definition of a "Subtract" expression; its operands are its children.
    /// </summary>
    public class SubtractExprDefinition : ExpressionDefinition
    {
    }
}
