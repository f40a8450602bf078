using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Util;
using System;
using System.Linq;

namespace SOLRELIO.HART
{
  /// <summary>
  /// HART Command for reading from matrix curves via the CMMatrixCurveIndex and CMMatrixDataIndex
  /// </summary>
  public class MultiDataIndexReadHartCommand : HartCommand
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="MultiDataIndexReadHartCommand"/> class.
    /// </summary>
    /// <param name="dataSource">The data source.</param>
    /// <param name="tag">The tag.</param>
    /// <param name="config">The config.</param>
    /// <param name="channel">The channel.</param>
    public MultiDataIndexReadHartCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
      : base(dataSource, tag, config, channel)
    {
    }

    /// <summary>
    /// Reads the specified context.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="itemsToRead">The items to read.</param>
    /// <param name="values">The values.</param>
    /// <param name="diagnosticInfo">The diagnostic info.</param>
    /// <returns></returns>
    public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
    {
      Guard.ArgumentNotNull(context, "context");
      Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

      var status = StatusCode.Good;
      values = new ItemValueResultCollection();
      diagnosticInfo = null;

      try
      {
        foreach (Item item in itemsToRead)
        {
          // Names not in the reply definition get no result at all.
          var tag = _Tag.Reply.Find(item.Name);

          if (tag != null)
          {
            ItemResult result = null;
            var diagnostics = new DiagnosticInfo();
            
            // Curve index (tag.Index) then data index (tag.Value) select the entry before the
            // tag.Group item is read. A failed write is reported as the item's status.
            status = _HartDataSource.Write(context, new ItemValue("CMMatrixCurveIndex", tag.Index), out result, out diagnostics);
            if (status.Code == StatusCode.Good.Code)
              status = _HartDataSource.Write(context, new ItemValue("CMMatrixDataIndex", tag.Value), out result, out diagnostics);
            if (status.Code != StatusCode.Good.Code)
            {
              ItemValueResult failedResult = new ItemValueResult(new ItemIdentifier(item.Name));
              failedResult.StatusCode = status.Code;
              values.Add(failedResult);
              continue;
            }

            ItemValueResult response = null;
            status = _HartDataSource.Read(context, new Item( tag.Group ), out response, out diagnostics);
            ItemValueResult valueResult = new ItemValueResult(new ItemIdentifier(item.Name));
            // A null response throws into the catch, and the remaining items are skipped.
            valueResult.Value = response.Value;
            valueResult.StatusCode = status.Code;
            values.Add(valueResult);
          }
        }
      }
      catch (Exception ex)
      {
        Log.Error("Exception while reading data", ex);
      }

      // Returns the status of the last read only.
      return status;
    }
  }
}
