/*
 * Declares an element definition type that adds nothing to ElementDefinition.
 */
using SOLRELIO.Configuration;
namespace SOLRELIO.Modbus
{
    public class ExpressionDefinition : ElementDefinition
    {
        public ExpressionDefinition()
            :base()
        {
        }        
    }
}
