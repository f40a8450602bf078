using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Util;
using System;
using System.Linq;

namespace SOLRELIO.HART
{
  /// <summary>
  /// HART Command for writing from matrix curves via the CMMatrixCurveIndex and CMMatrixDataIndex
  /// </summary>
  public class MultiDataIndexWriteHartCommand : HartCommand
  {
     /// <summary>
    /// Initializes a new instance of the <see cref="MultiDataIndexWriteHartCommand" /> class.
    /// </summary>
    /// <param name="dataSource">The data source.</param>
    /// <param name="tag">The tag.</param>
    /// <param name="config">The config.</param>
    /// <param name="channel">The channel.</param>
    public MultiDataIndexWriteHartCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
      : base(dataSource, tag, config, channel)
    {
    }

    /// <summary>
    /// Writes the specified context.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="itemToWrite">The item to write.</param>
    /// <param name="result">The result.</param>
    /// <param name="diagnosticInfo">The diagnostic info.</param>
    /// <returns></returns>
    public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
    {
      Guard.ArgumentNotNull(context, "context");
      Guard.ArgumentNotNull(itemToWrite, "itemToWrite");

      StatusCode status = StatusCode.Good;
      // If the name is not in the reply definition, nothing is sent and Good is returned.
      result = new ItemResult(new ItemIdentifier(itemToWrite.Name), (int)StatusCode.Good);
      diagnosticInfo = new DiagnosticInfo((int)StatusCode.Good);

      var tag = _Tag.Reply.Find(itemToWrite.Name);

      if (tag != null)
      {
        // The entry is selected by CMMatrixCurveIndex and CMMatrixDataIndex before the value is written to the
        // tag.Group item; a failed selection stops the write. Each call overwrites result and
        // diagnosticInfo, so only the last write's remain.
        status = _HartDataSource.Write(context, new ItemValue("CMMatrixCurveIndex", tag.Index), out result, out diagnosticInfo);
        if (status.Code == StatusCode.Good.Code)
          status = _HartDataSource.Write(context, new ItemValue("CMMatrixDataIndex", tag.Value), out result, out diagnosticInfo);
        if (status.Code == StatusCode.Good.Code)
          status = _HartDataSource.Write(context, new ItemValue(tag.Group, itemToWrite.Value), out result, out diagnosticInfo);
      }

      return status;
    }

    /// <summary>
    /// Writes the specified context.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="itemsToWrite">The items to write.</param>
    /// <param name="resultCollection">The results.</param>
    /// <param name="diagnosticInfo">The diagnostic info.</param>
    /// <returns></returns>
    public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfo)
    {
      Guard.ArgumentNotNull(context, "context");
      Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");

      StatusCode status = StatusCode.Good;
      resultCollection = new ItemResultCollection();
      var result = new ItemResult();
      var diagInfo = new DiagnosticInfo();
      diagnosticInfo = new DiagnosticInfoCollection();

      // Items are written one by one, and a failure does not stop the loop. The status is the
      // last item's.
      foreach (ItemValue item in itemsToWrite)
      {
        status = Write(context, item, out result, out diagInfo);
        resultCollection.Add(result);
        diagnosticInfo.Add(diagInfo);
      }

      return status;
    }
  }
}
