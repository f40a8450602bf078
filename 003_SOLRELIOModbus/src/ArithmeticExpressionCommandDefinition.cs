/*
 * Command definition that keeps the logical-expression setup but reads through the
 * arithmetic-expression read command.
 */
namespace SOLRELIO.Modbus
{
    public class ArithmeticExpressionCommandDefinition : LogicalExpressionCommandDefinition
    {
        public ArithmeticExpressionCommandDefinition() : base()
        {
            ReadCommand = "ArithmeticExpressionReadCommand";
        }
    }
}
