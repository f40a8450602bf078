/*
 * Derives one state value for the first requested item from prioritized state definitions in the
 * "HartExpressionSection" configuration section. Read uses the item name to find an expression
 * definition, then goes through its state children by ascending Priority. For each state it reads
 * that state's child items through the data source. It returns the state's Value as soon as any
 * read value converts to true. If the section, the definition or a true value is missing, the
 * result stays Bad with no value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SOLRELIO;
using SOLRELIO.Util;
using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.Data;
using SOLRELIO.Configuration;

namespace SOLRELIO.HART
{
    public class DeviceStatusReadCommand : HartCommand
    {
        #region Variables

        #endregion
        #region Properties
            private SOLRELIO.Network.IDataSource _DataSource = null;
        #endregion
        #region Members
            /// <summary>
            /// Read calls GetSection on this field, and only the four-argument constructor sets it.
            /// </summary>
            private HartConfiguration _Config = null;
        #endregion

        #region Constructors
            public DeviceStatusReadCommand()
            {
            }

            public DeviceStatusReadCommand(IDataSource dataSource, HartCommandDefinition tag,
                                                        HartConfiguration config, IChannel channel)
                : base(dataSource, tag, config, channel)
            {
                _DataSource = dataSource;
                _Config = config;
            }
        #endregion

        #region Inherited methods
            public override StatusCode Read(OperationContext context,
                                            SOLRELIO.Data.ItemCollection itemsToRead,
                                            out ItemValueResultCollection values,
                                            out DiagnosticInfoCollection diagnosticInfo
                                           )
            {
                Guard.ArgumentNotNull(context, "context");
                Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

                StatusCode code = StatusCode.Good;

                // Only the first requested item is evaluated. Any other items are ignored and get
                // no result.
                string key = itemsToRead.FirstOrDefault().Name;

                values = new ItemValueResultCollection();
                ItemValueResult value = new ItemValueResult(key);
                // The result starts as Bad and changes only when a state matches.
                value.StatusCode = StatusCode.Bad;
                values.Add(value);

                // Each data source read at the loop below replaces this collection, so the caller
                // gets the diagnostics of the last read.
                diagnosticInfo = new DiagnosticInfoCollection();

                SOLRELIO.Data.ItemCollection _Items = new SOLRELIO.Data.ItemCollection();
                Section section = _Config.GetSection("HartExpressionSection");

                if (section != null)
                {
                    HartExprCommandDefinition cmdDef = section.GetElement(key) as HartExprCommandDefinition;
                    if (cmdDef != null)
                    {
                        IEnumerable<HartStateDefinition> children = cmdDef.GetChildren().Cast<HartStateDefinition>();
                        // Lower Priority values are checked first and the first match wins. For
                        // example, if states with priority 1 and 2 both read true, the value of
                        // the priority-1 state is returned.
                        foreach (HartStateDefinition hd in children.OrderBy(p => p.Priority))
                        {
                            // The same item collection is reused for each state, so it must be
                            // emptied before that state's items are added.
                            _Items.Clear();
                            foreach (IConfigurationElement child in hd.GetChildren())
                            {
                                // Each child of a state is cast to ItemDefinition, so any other
                                // element type throws InvalidCastException.
                                SOLRELIO.Common.ItemDefinition itemDef = (SOLRELIO.Common.ItemDefinition)child;

                                Item item = new Item(itemDef.Name);
                                _Items.Add(item);
                            }

                            ItemValueResultCollection changedValues = new ItemValueResultCollection();
                            code = _HartDataSource.Read(new SOLRELIO.Common.OperationContext(), _Items, out changedValues, out diagnosticInfo);
                            foreach (ItemValueResult eachValue in changedValues)
                            {

                                // Convert.ToBoolean turns null into false, nonzero numbers into
                                // true and "True"/"False" strings into their values. A string such
                                // as "1" throws FormatException.
                                bool state = Convert.ToBoolean(eachValue.Value);
                                if (state)
                                {
                                    value.Value = hd.Value;
                                    // The result takes the status of this state's read.
                                    value.StatusCode = code;
                                    return code;
                                }
                            }
                        }
                    }
                }
                // Without a match this is the status of the last state read, or Good if nothing
                // was read.
                return code;
            }

        #endregion
    }
}
