/*
 * Maps a bit-state data item to one of several named states. Each state of the item's
 * BitStateCommandDefinition holds a logical expression as its first child, and the value read is
 * the Value of the first state whose expression evaluates true. GetReadCommandParameters fills the
 * inherited _ReadCommandParameters collection by parsing those same first-child expressions, and
 * Read evaluates them per item through RunExpression. Read appends one result and one diagnostic
 * per requested item, in request order.
 */
using System;
using System.Linq;

using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Configuration;


namespace SOLRELIO.Modbus
{
    public class BitStateItemReadCommand : LogicalExpressionReadCommand
    {
        public BitStateItemReadCommand(IModbusDataSource dataSource): base(dataSource)
        {
            
        }

        public override ModbusItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            // The collection is inherited and reused across calls, so it is emptied first. The
            // method returns that same shared collection.
            _ReadCommandParameters.Clear();

            foreach (Item item in itemsToRead)
            {
                try
                {
                    BitStateCommandDefinition modbusStateCommandDefinition =
                        _DataSource.ModbusConfiguration.GetDataItemDefinition(item.Name) as BitStateCommandDefinition;

                    // An item whose definition is not a BitStateCommandDefinition, or has no
                    // states, adds nothing. It is only logged, and the loop goes on to the next
                    // item.
                    if (modbusStateCommandDefinition != null && modbusStateCommandDefinition.Children.Count > 0)
                    {
                        foreach (IConfigurationElement modbusChildDefn in modbusStateCommandDefinition.Children)
                        {
                            StateItemDefinition modbusStateItemDefninition = (StateItemDefinition)modbusChildDefn;

                            // Only the first child of each state is parsed. It is cast with as, so
                            // a child of another type is passed on as null.
                            ParseExprnAndAddModbusItem(modbusStateItemDefninition.Children.ElementAt(0) as ExpressionDefinition);
                        }
                    }
                    else
                    {
                        Log.Error(String.Format("BitStateItemReadCommand::GetModbusItemCollection: ModbusStateCommandDefinition is not defined for {0}", item.Name));
                    }
                }
                catch (ConfigurationException ex)
                {
                    // A configuration failure for one item is logged and skipped, and the items
                    // already parsed stay in the collection.
                    Log.Error("Problem Reading Command Parameters", ex);
                }
            }

            return _ReadCommandParameters;
        }


        public override StatusCode Read(OperationContext context, SOLRELIO.Data.ItemCollection itemsToRead,
            out SOLRELIO.Data.ItemValueResultCollection values, out SOLRELIO.Common.DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // The returned status is Good unless some item's diagnostic is not Good.
            StatusCode statusCode = StatusCode.Good;
            values = new ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection(itemsToRead.Count);

            foreach (Item item in itemsToRead)
            {
                ItemValueResult value = null;
                // Starts Bad and takes the expression result's status only when a state matches,
                // so an item whose expressions all evaluate false is reported Bad.
                var diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };

                try
                {
                    BitStateCommandDefinition modbusStateCommandDefinition =
                        _DataSource.ModbusConfiguration.GetDataItemDefinition(item.Name) as BitStateCommandDefinition;

                    if (modbusStateCommandDefinition != null)
                    {
                        foreach (IConfigurationElement modbusChildDefn in modbusStateCommandDefinition.Children)
                        {
                            StateItemDefinition modbusStateItemDefninition = (StateItemDefinition)modbusChildDefn;
                            if (modbusStateItemDefninition.Children.Count > 0)
                            {
                                value = RunExpression(modbusStateItemDefninition.Children.ElementAt(0) as ExpressionDefinition);
                                // States are tried in configuration order and the first true one
                                // wins. For states Off (false) then On (true), the value becomes
                                // On's Value and later states are not evaluated. When none
                                // matches, value keeps the last expression's result.
                                if (value.Value != null && Convert.ToBoolean(value.Value) == true)
                                {
                                    value.Value = modbusStateItemDefninition.Value;
                                    diagnosticInfo.StatusCode = value.StatusCode;
                                    break;
                                }
                            }
                        }
                        value.Name = item.Name;
                    }
                    else
                    {
                        Log.Error(String.Format("BitStateItemReadCommand::Read: ModbusStateDataItemDefinition is not defined for {0}", item.Name));
                    }
                }

                catch (ConfigurationException modbusException)
                {
                    Log.Error("Failed to Configure BitStateItemReadCommand", modbusException);
                    if (value != null)
                        value.StatusCode = modbusException.StatusCode;
                    // The exception's DiagnosticInfo replaces the Bad default. If it is null, the
                    // finally block still counts the item as Bad.
                    diagnosticInfo = modbusException.DiagnosticInfo;
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to Read BitStateItemReadCommand", ex);
                }
                finally
                {
                   // Runs for every item, even after an exception, so values and diagnostics stay
                   // aligned with itemsToRead. A null value is still added.
                   diagnosticInfoCollection.Add(diagnosticInfo);
                   values.Add(value);
                   if (diagnosticInfo == null || !StatusCode.IsGood(diagnosticInfo.StatusCode))
                       statusCode = StatusCode.Bad;

                }
            }
            return statusCode;

        }

    }
}
