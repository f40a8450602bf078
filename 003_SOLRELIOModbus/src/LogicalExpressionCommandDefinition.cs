/*
 * Command definition that sends reads of an item to the logical-expression read command and serves
 * as the base for the arithmetic variant.
 */
namespace SOLRELIO.Modbus
{
    public class LogicalExpressionCommandDefinition : ModbusCommandDefinition
    {
        public LogicalExpressionCommandDefinition() : base()
        {
            ReadCommand = "LogicalExpressionReadCommand";
        }
    }
}
