using SOLRELIO.Common;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// An operand read from part of a register item.
    /// </summary>
    public class OperandExpressionDefinition : ComparisionExpressionDefinition
    {
    }
}
