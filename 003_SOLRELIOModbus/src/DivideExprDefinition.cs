using SOLRELIO.Common;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// The definition of a "Divide" expression; its operands are its children.
    /// </summary>
    public class DivideExprDefinition : ExpressionDefinition
    {
    }
}
