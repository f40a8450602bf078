/*
 * Reads enum-style state items over Modbus. For the read request it gathers the registers behind
 * every state's bit items. After the read it maps the raw composite value to the value of the
 * matching state. GetReadCommandParameters clears and refills the inherited _ReadCommandParameters
 * list, so each call starts over and returns that same shared collection. Read relies on the base
 * class for the raw value and adds one result and one diagnostic per requested item.
 */
using System;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
namespace SOLRELIO.Modbus
{
    public class EnumStateItemReadCommand : CompositeIntegerReadCommand
    {
        public EnumStateItemReadCommand(IModbusDataSource dataSource)
            : base(dataSource)
        {
        }


        public override ModbusItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {                        
            _ReadCommandParameters.Clear();
            foreach (Item item in itemsToRead)
            {
                try
                {
                    ModbusCommandDefinition itemDefinition = _DataSource.ModbusConfiguration.GetDataItemDefinition(item.Name);
                    // Items without a definition are skipped. A ConfigurationException from the
                    // lookup is logged and the loop moves on to the next item.
                    if (itemDefinition == null)
                    {
                        Log.Debug(string.Format("EnumStateItemReadCommand::GetReadParameters. ModbusCommandDefinition is not found for {0} ", item.Name));
                        continue;
                    }

                    
                    // The foreach casts each child to StateItemDefinition, so every child of an
                    // enum definition must be one.
                    foreach (StateItemDefinition p in itemDefinition.GetChildren())
                        AddModbusItem(p, _ReadCommandParameters); 
                }
                catch (ConfigurationException ex)
                {
                    Log.Error("Problem in Read Command Parameters:", ex);
                }                
            }            

            return _ReadCommandParameters;
        }

        /// <summary>
        /// The returned code is always Good; per-item outcomes live only in each item's result and
        /// diagnostic.
        /// </summary>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out  DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode statusCode = StatusCode.Good;
            diagnosticInfoCollection = new DiagnosticInfoCollection();

            values = new ItemValueResultCollection();
            foreach (Item itemToRead in itemsToRead)
            {
                ItemValueResult itemResult = null;
                DiagnosticInfo diagnosticInfo = new DiagnosticInfo() { StatusCode = (int)StatusCode.Bad };                
                try
                {
                    ModbusCommandDefinition _dataDefinition = _DataSource.ModbusConfiguration.GetDataItemDefinition(itemToRead.Name);
                    EnumStateCommandDefinition itemDefinition = _dataDefinition as EnumStateCommandDefinition;

                    itemResult = base.GetItemValueResult(itemDefinition);

                    StateItemDefinition stateItemDef = null;
                    if (itemResult.Value != null)
                        stateItemDef = itemDefinition.EnumStateItems.Where(E => E.EnumValue.ToString() == itemResult.Value.ToString()).FirstOrDefault();

                    // With no match, or with a null raw value, Value becomes null while the item's
                    // status keeps the code from the base result.
                    if (itemDefinition.EnumStateItems != null && stateItemDef != null)
                        itemResult.Value = stateItemDef.Value;
                    else
                    {
                        Log.Error(string.Format("EnumStateItemReadCommand::Read: No Enum Items found in {0} for the value {1}", itemDefinition.Name, itemResult.Value));
                        itemResult.Value = null;
                    }

                    diagnosticInfo.StatusCode = itemResult.StatusCode;
                }
                catch (ConfigurationException ex)
                { 
                    Log.Error("Error while Configuring", ex);
                    if (itemResult == null)
                        itemResult = new ItemValueResult() { Name = itemToRead.Name };
                    itemResult.StatusCode = ex.StatusCode;
                    diagnosticInfo = ex.DiagnosticInfo;
                }
                finally
                {
                    // The finally adds to both collections for every item, which keeps them
                    // aligned with itemsToRead by position. This happens even when itemResult is
                    // still null because of an exception other than ConfigurationException.
                    diagnosticInfoCollection.Add(diagnosticInfo);
                    values.Add(itemResult);                    
                }
            }
            return statusCode;
        }

        
        /// <summary>
        /// Looks up each bit item's register name as a data item definition and adds it only once,
        /// comparing by Tag. An exception thrown by the lookup leaves this method and is caught per
        /// item in GetReadCommandParameters.
        /// </summary>
        private void AddModbusItem(StateItemDefinition stateItem, ModbusItemCollection modbusCollection)
        {
            foreach (BitItemDefinition item in stateItem.GetChildren())
            {                
                ModbusItem modbusItem = null;                
                ModbusCommandDefinition itemDefinition = _DataSource.ModbusConfiguration.GetDataItemDefinition(item.Register);               
                if (itemDefinition != null)
                    modbusItem = new ModbusItem(itemDefinition);
                else                
                    Log.Debug(string.Format("EnumStateItemReadCommand::AddModbusItem. ModbusCommandDefinition is not found for {0} ", item.Register));
                
                if (modbusItem != null && modbusCollection.Find(p => p.Tag == modbusItem.Tag) == null)
                    modbusCollection.Add(modbusItem);
                
            }
        }
    }
}
