/*
 * A bit-state definition, default state included, that reads through the variable-read-state
 * command instead.
 */
using SOLRELIO.Configuration;

namespace SOLRELIO.Modbus
{
    public class VariableReadStateCommandDefinition : BitStateCommandDefinition
    {
        public VariableReadStateCommandDefinition() : base()
        {
            ReadCommand = "VariableReadStateCommand";
        }
    }
}
