/*
 * Serves HART items from the data source's index cache instead of the device. Reads look each item
 * up by name in the cache; writes store the value in the cache and, when HartDataSource has a
 * public property of the same name, also set that property by reflection, so a write can change
 * the data source's own settings. Every item gets a zero diagnostic and each call returns Good.
 */
namespace SOLRELIO.DortaTro
{
    public class IndexCacheHartCommand : HART.HartCommand
    {
        public IndexCacheHartCommand()
              : base() { }

        public IndexCacheHartCommand(Network.IDataSource dataSource, SOLRELIO.HART.HartCommandDefinition tag,
                     SOLRELIO.HART.HartConfiguration config, Network.IChannel channel)
            : base(dataSource, tag, config, channel) { }

        /// <summary>
        /// Answers each item from the data source's index cache, never from the device.
        /// </summary>
        public override Common.StatusCode Read(Common.OperationContext context, Data.ItemCollection itemsToRead, out Data.ItemValueResultCollection values, out Common.DiagnosticInfoCollection diagnosticInfo)
        {
            // Arguments are checked before the outputs are created, so a failed check produces no
            // partial results.
            SOLRELIO.Util.Guard.ArgumentNotNull(context, "context");
            SOLRELIO.Util.Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

            values = new Data.ItemValueResultCollection();
            diagnosticInfo = new Common.DiagnosticInfoCollection();
            foreach (Data.Item item in itemsToRead)
            {
                Data.ItemValueResult value = new Data.ItemValueResult(item, Common.StatusCode.Good);
                // The status is already Good before this lookup, whatever the cache returns for
                // the name.
                value.Value = _HartDataSource.GetIndexItemValue(item.Name);
                values.Add(value);
                diagnosticInfo.Add(new Common.DiagnosticInfo(0));
            }
            return Common.StatusCode.Good;
        }

        public override Common.StatusCode Write(Common.OperationContext context, Data.ItemValueCollection itemsToWrite, out SOLRELIO.Data.ItemResultCollection results, out SOLRELIO.Common.DiagnosticInfoCollection diagnosticInfo)
        {
            SOLRELIO.Util.Guard.ArgumentNotNull(context, "context");
            SOLRELIO.Util.Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");

            Common.StatusCode status = Common.StatusCode.Good;
            results = new Data.ItemResultCollection();
            diagnosticInfo = new Common.DiagnosticInfoCollection();

            foreach (Data.ItemValue value in itemsToWrite)
            {
                _HartDataSource.SetIndexItemValue(value.Name, value.Value);
                // GetProperty on the HartDataSource type finds only public properties visible on
                // that type, so one declared only in a derived class is not set; for item "X" with
                // value 5, the cache gets X = 5 and, if property X exists, it is set to 5 too,
                // throwing if 5 does not fit its type.
                var dsProperty = typeof(HART.HartDataSource).GetProperty(value.Name);
                if(dsProperty != null)
                {
                    dsProperty.SetValue(_HartDataSource, value.Value, null);
                }
                results.Add(new Data.ItemResult(new Data.Item(value.Name), 0));
                diagnosticInfo.Add(new Common.DiagnosticInfo(0));
            }

            return status;
        }

        public override Common.StatusCode Write(Common.OperationContext context, Data.ItemValue itemToWrite, out Data.ItemResult result, out Common.DiagnosticInfo diagnosticInfo)
        {
            Common.StatusCode status = Common.StatusCode.Good;
            // Unlike the collection overload this one checks no arguments, and the cache is
            // updated before the reflected property, so a failing property set still leaves the
            // cache changed.
            _HartDataSource.SetIndexItemValue(itemToWrite.Name, itemToWrite.Value);
            result = new Data.ItemResult(new Data.Item(itemToWrite.Name), 0);
            diagnosticInfo = new Common.DiagnosticInfo(0);

            var dsProperty = typeof(HART.HartDataSource).GetProperty(itemToWrite.Name);
            if (dsProperty != null)
            {
                dsProperty.SetValue(_HartDataSource, itemToWrite.Value, null);
            }
            return status;
        }
    }
}
