/*
 * Reads alarm-log items by grouping the requested names by the group index stored in each matching
 * ExtendedReply tag's Value, then running one command per index. For each group, the request is
 * rebuilt with a single parameter taken from the first Request tag and carrying that index. After
 * ExecuteCommand, each tag's value is taken from the response parameter named by the tag's Group.
 * Bool tags are reduced to one bit of the low 16 bits, and the bit at ACKNOWLEDGE_INDEX is
 * reported inverted. Every group reuses the shared _Request and _Response, so the groups run
 * strictly one after another.
 */
using System;
using System.Collections.Generic;

namespace SOLRELIO.HART
{
    public class AlarmLogHartCommand : HartCommand
    {
        #region -- Private & Protected Member --
        /// <summary>
        /// Bit position whose flag is reported inverted: a clear bit reads as true.
        /// </summary>
        private int ACKNOWLEDGE_INDEX = 1;
        private HartParameterCollection _extendedReplyParameter;
        private HartParameterCollection _extendedRequestParameter;
        #endregion

        #region -- Public Member --
        public AlarmLogHartCommand()
        {
            
        }

        public AlarmLogHartCommand(Network.IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, Network.IChannel channel) : base(dataSource, tag, config, channel)
        {
            // Read looks up response parameters by group name, so the response set must exist
            // before any read.
            _Response.Parameters = GetReadParameterCollection();
            _extendedReplyParameter = new HartParameterCollection();
            _extendedRequestParameter = new HartParameterCollection();

            foreach (HartParameterTag p in _Tag.ExtendedReply)
            {
                var aq = new HartParameter(p.Name, p.Length, p.DataType);
                _extendedReplyParameter.Add(aq);
            }

            // Unlike the reply side, each request parameter keeps the Value configured on its tag.
            foreach (HartParameterTag p in _Tag.ExtendedRequest)
            {
                var aq = new HartParameter(p.Name, p.Length, p.DataType) {Value = p.Value};
                _extendedRequestParameter.Add(aq);
            }
        }

        public override SOLRELIO.Common.StatusCode Read(SOLRELIO.Common.OperationContext context, SOLRELIO.Data.ItemCollection itemsToRead, out SOLRELIO.Data.ItemValueResultCollection values, out SOLRELIO.Common.DiagnosticInfoCollection diagnosticInfo)
        {
            Util.Guard.ArgumentNotNull(context, "OperationContext");
            Util.Guard.CollectionNotNullOrEmpty(itemsToRead, "ItemCollection");

            // If no requested name matches an ExtendedReply tag, no command runs and Bad is
            // returned.
            var result = Common.StatusCode.Bad;
            values = new Data.ItemValueResultCollection();
            diagnosticInfo = new Common.DiagnosticInfoCollection();

            var requestsPerGroup = new Dictionary<int, HartParameterTagCollection>();

            foreach (Data.Item i in itemsToRead)
            {
                // Every requested name gets a result slot and a blank diagnostic entry, even with
                // no matching tag; such names are left without a value.
                values.Add(new Data.ItemValueResult(new Data.ItemIdentifier(i.Name)));
                diagnosticInfo.Add(new Common.DiagnosticInfo());

                var tag = _Tag.ExtendedReply.Find(i.Name);
                if (tag != null)
                {
                    // Tags with the same Value share one command, e.g. two tags with Value 3 are
                    // read by a single exchange sending 3.
                    var index = Convert.ToInt32(tag.Value);
                    if (!requestsPerGroup.ContainsKey(index))
                    {
                        requestsPerGroup[index] = new HartParameterTagCollection();
                    }
                    requestsPerGroup[index].Add(tag);
                }
            }

            foreach (KeyValuePair<int, HartParameterTagCollection> pair in requestsPerGroup)
            {
                // Only the first Request tag is used, and its value is replaced by the group
                // index.
                var requestTag = _Tag.Request[0];
                _Request.Parameters = new HartParameterCollection();
                _Request.Parameters.Add(new HartParameter(requestTag.Name, requestTag.Length, requestTag.DataType, pair.Key));

                // result is overwritten on each pass, so the returned status is that of the last
                // group executed; items in a failed group keep no value.
                result = ExecuteCommand();
                if (Common.StatusCode.IsGood(result))
                {
                    foreach (HartParameterTag tag in pair.Value)
                    {
                        var p = _Response.Parameters.Find(tag.Group);
                        var value = (int)Convert.ToInt64(p.Value);
                        if (tag.DataType == "Bool")
                        {
                            // Example: response 0x0005 and Index 2 give 0x0004, which is nonzero,
                            // so the flag is true; Index 1 (acknowledge) gives 0, which is also
                            // reported as true.
                            value &= 65535;
                            value &= (1 << tag.Index);
                            if (tag.Index == ACKNOWLEDGE_INDEX)
                            {
                                values[tag.Name].Value = ((value == 0) ? true : false);
                            }
                            else
                            {
                                values[tag.Name].Value = ((value == 0) ? false : true);
                            }
                        }
                        else
                        {
                            // Non-Bool tags receive the whole response value, unmasked.
                            values[tag.Name].Value = value;
                        }
                    }
                } 
            }
            return result;
        }
        #endregion
    }
}
