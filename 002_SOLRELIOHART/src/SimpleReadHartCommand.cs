/*
 * Runs one HART read command and turns its reply into item values. The constructor fills the
 * response parameter collection up front. Read executes the command once for the whole batch, then
 * answers each requested item from the reply. It first looks for a reply parameter with the item's
 * name. Failing that, it uses the command's extended-reply tags, which map an item name to the
 * reply parameter named by the tag's Group.
 */
using SOLRELIO.Network;
using SOLRELIO.Common;
using SOLRELIO.Data;

namespace SOLRELIO.HART
{
    public class SimpleReadHartCommand : HartCommand
    {
        public SimpleReadHartCommand(IDataSource dataSource, 
                                     HartCommandDefinition tag, 
                                     HartConfiguration config,
                                     IChannel channel) 
            : base(dataSource, tag, config, channel) {
                // The response collection has to exist before Read, because Read only looks
                // parameters up in it and never creates it.
                _Response.Parameters = GetReadParameterCollection();
        }

        public override StatusCode Read(OperationContext context,
                                        ItemCollection itemsToRead,
                                        out ItemValueResultCollection values,
                                        out DiagnosticInfoCollection diagnosticInfo) {
            SOLRELIO.Util.Guard.ArgumentNotNull(context, "context");
            SOLRELIO.Util.Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");
            StatusCode result = StatusCode.Good;
            values = new ItemValueResultCollection();
            diagnosticInfo = null;

            // One execution serves all items, so every value returned carries this same status,
            // good or not. Values are still built when the command fails.
            result = ExecuteCommand();
            foreach (Item item in itemsToRead) {
                HartParameter parameter = _Response.Parameters.Find(item.Name);
                if (parameter != null) {
                    ItemValueResult valueResult = new ItemValueResult();
                    ((ItemIdentifier)valueResult).Name = parameter.Name;
                    ((ItemValue)valueResult).Value = parameter.Value;
                    valueResult.StatusCode = result;
                    values.Add(valueResult);
                } else {
                    // Example: if item "X" is not a reply parameter but ExtendedReply holds a tag
                    // X with Group "G", the value of reply parameter G is returned under the name
                    // X.
                    HartParameterTag extendedTag = _Tag.ExtendedReply.Find(item.Name);
                    if (extendedTag != null) {
                        HartParameter groupParameter = _Response.Parameters.Find(extendedTag.Group);
                        if (groupParameter != null) {
                            ItemValueResult valueResult = new ItemValueResult();
                            ((ItemIdentifier)valueResult).Name = item.Name;
                            ((ItemValue)valueResult).Value = groupParameter.Value;
                            valueResult.StatusCode = result;
                            values.Add(valueResult);
                        }
                    }
                }
            }

            // Items matched neither way are left out, so values can hold fewer entries than
            // itemsToRead. Callers must match results by name, not by position.
            return result;
        }
    }
}
