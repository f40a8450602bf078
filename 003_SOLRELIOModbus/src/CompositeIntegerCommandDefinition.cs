/*
 * Describes a composite integer built from bit-field children, plus a subclass that registers
 * different read and write commands. The read command calls UpdateCompositeItemDefinitions to
 * collect those children before combining them.
 */
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Configuration;
using SOLRELIO.Common;

namespace SOLRELIO.Modbus
{
    public class CompositeIntegerCommandDefinition : ModbusCommandDefinition
    {

        private List<BitItemDefinition> _CompositeItemDefinitions;
        public List<BitItemDefinition> BitItemDefinitions
        {
            get { return _CompositeItemDefinitions; }
            set { _CompositeItemDefinitions = value; }
        }

        [ConfigXMLField("maskValue")]
        public int MaskValue{get;set;}

        public CompositeIntegerCommandDefinition()
        {
            ReadCommand = "CompositeIntegerReadCommand";
            WriteCommand = "CompositeIntegerWriteCommand";
        }

       
        /// <summary>
        /// Rebuilds the list from scratch on each call and keeps only BitItemDefinition children,
        /// in GetChildren order. That order sets the bit order of the composite value.
        /// </summary>
        public virtual void UpdateCompositeItemDefinitions()
        {
            _CompositeItemDefinitions = new List<BitItemDefinition>();
            GetChildren().ToList().ForEach(CP => { if (CP is BitItemDefinition) _CompositeItemDefinitions.Add(CP as BitItemDefinition); });
        }

    }

    /// <summary>
    /// Differs only in the command names it registers.
    /// </summary>
    public class BitCompositeIntegerCommandDefinition : CompositeIntegerCommandDefinition
    {
        public BitCompositeIntegerCommandDefinition()
        {
            ReadCommand = "BitCompositeIntegerReadCommand"; 
            WriteCommand = "BitCompositeIntegerWriteCommand";
        }
    }
}
