using SOLRELIO.Common;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// The definition of an "Add" expression; its operands are its children.
    /// </summary>
    public class AddExprDefinition : ExpressionDefinition
    {
    }
}
