/*
 * Builds and runs a HART write command whose request values can be pinned by configuration. The
 * single-item Write wraps its item in a collection and hands it to the batch Write. The batch
 * Write copies each item's value, or the fixed value configured for that item in the command's
 * extended request, into the request parameters. It then rebuilds the response parameters from the
 * reply definition and runs the command once for the whole batch.
 */
using SOLRELIO.Network;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Util;
using SOLRELIO.Data;

namespace SOLRELIO.HART
{
    public class FixedValueWriteHartCommand : HartCommand
    {
        public FixedValueWriteHartCommand()
        {
        }

        public FixedValueWriteHartCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config,IChannel channel)
            : base(dataSource, tag, config, channel)
        {
        }

        /// <summary>
        /// Returns the first result and first diagnostic from the batch overload, which never adds
        /// diagnostics, so diagnosticInfo stays null here.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            
            Guard.ArgumentNotNull(context, "context");
            Guard.ArgumentNotNull(itemToWrite, "itemToWrite");

            StatusCode status = StatusCode.Good;
            result = null;
            diagnosticInfo = null;
            ItemValueCollection itemsToWrite = new ItemValueCollection();
            ItemResultCollection resultCollection = new ItemResultCollection();
            DiagnosticInfoCollection diagnosticInfos = new DiagnosticInfoCollection();

            itemsToWrite.Add(itemToWrite);

            status = Write(context, itemsToWrite, out resultCollection, out diagnosticInfos);

            if (resultCollection != null && resultCollection.Count > 0)
                result = resultCollection[0];
            if (diagnosticInfos != null && diagnosticInfos.Count > 0)
                diagnosticInfo = diagnosticInfos[0];

            return status;
            
        }

        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfo)
        {            
            
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");
            
            StatusCode status = StatusCode.Good;
            resultCollection = new ItemResultCollection();
            diagnosticInfo = new DiagnosticInfoCollection();

            // The request parameters are replaced on every call, before any item is matched
            // against them.
            _Request.Parameters = GetWriteParameterCollection();
            
            foreach (ItemValue itemValue in itemsToWrite)
            {
                ItemResult result = new ItemResult(new ItemIdentifier(itemValue.Name));
                resultCollection.Add(result);

                // An item named in the extended request has the caller's value replaced by the
                // configured one. When no request parameter carries the item's name, the tag's
                // Group names the parameter to fill instead; for example, item X with extended tag
                // {Name X, Group G, Value 5} and no parameter X sets parameter G to 5.
                HartParameterTag fixedParameterTag = _Tag.ExtendedRequest.Find(compareItem => compareItem.Name == itemValue.Name);
                HartParameter param = _Request.Parameters.Find(itemValue.Name);
                if (param == null && fixedParameterTag != null)
                    param = _Request.Parameters.Find(fixedParameterTag.Group);

                // Items that match no parameter are left out of the request, but their ItemResult
                // is still returned.
                if (param != null)
                {
                    param.Value = fixedParameterTag == null ? itemValue.Value : fixedParameterTag.Value;
                }
            }

            // The response parameters are cleared and rebuilt, one per Reply tag with its name,
            // length and data type, so none from a previous call remain.
            _Response.Parameters.Clear();

            foreach (HartParameterTag tag in _Tag.Reply)
            {
                HartParameter param = new HartParameter(tag.Name, tag.Length, tag.DataType);

                _Response.Parameters.Add(param);
            }

            status = ExecuteCommand();

            return status;
        }
    }
}
