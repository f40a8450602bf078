/*
 * Builds the lists that describe an enumerated state command from its configuration children.
 * UpdateCompositeItemDefinitions first gathers the StateItemDefinition children into
 * EnumStateItems. It then fills BitItemDefinitions from the bit children of those states, keeping
 * only the first bit item found for each register. Both lists stay null until that method runs.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Util;
using System.Collections.Generic;
using System.Linq;

namespace SOLRELIO.Modbus
{
    public class EnumStateCommandDefinition : CompositeIntegerCommandDefinition
    {
       
        #region Configuration Definition Properties

       /// <summary>
       /// Holds the state children found by the last UpdateCompositeItemDefinitions call; each call
       /// replaces the list with a new one.
       /// </summary>
       private List<StateItemDefinition> _EnumStateItems;

       [ConfigXMLField("defaultState")]
       public string DefaultState { get; set; }


       public List<StateItemDefinition> EnumStateItems
       {
           get
           {
               return _EnumStateItems;
           }
       }

       #endregion //Configuration Definition Properties

       /// <summary>
       /// Default Constructor
       /// </summary>
       public EnumStateCommandDefinition()
       {
           ReadCommand = "EnumStateItemReadCommand";
           this.DefaultState = string.Empty;
       }

       /// <summary>
       /// Creates the Composite Item Definitions
       /// </summary>
       public override void UpdateCompositeItemDefinitions()
       {
           _EnumStateItems = new List<StateItemDefinition>();
           // The states keep their configuration order, and that order decides which bit item wins
           // when two share a register.
           this.GetChildren().ToList().ForEach(CP =>
               {
                   if (CP is StateItemDefinition)
                   {
                       _EnumStateItems.Add(CP as StateItemDefinition);
                   }
               });
           this.BitItemDefinitions = new List<BitItemDefinition>();
           _EnumStateItems.ForEach(EI =>
               {
                   if(EI.Children != null)
                   {
                       // The foreach casts every child of a state to BitItemDefinition, so states
                       // must hold only bit items.
                       foreach (BitItemDefinition BI in EI.GetChildren())
                       {
                           // Suppose two states each have a bit item on register 40: only the
                           // first state's item is added.
                           var ExistingBI = BitItemDefinitions.Where(CP=>CP.Register == BI.Register).FirstOrDefault();
                           if (ExistingBI == null)
                           {
                               BitItemDefinitions.Add(BI);
                           }
                       }
                   }
               });
       }

    }
}
