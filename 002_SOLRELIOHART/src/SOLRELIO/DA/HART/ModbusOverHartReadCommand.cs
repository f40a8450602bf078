/*
 * HART command whose reads answer only the configured item named "ModbusDataItemName", taking its
 * value from configuration rather than from the device. The single-item Write wraps its argument
 * in a one-element collection, calls the collection overload, and unpacks the first result and the
 * first diagnostic.
 */
using System;
using System.Linq;

using SOLRELIO;
using SOLRELIO.Common;
using SOLRELIO.HART;
using SOLRELIO.Util;
using SOLRELIO.Network;
using SOLRELIO.Data;

namespace SOLRELIO.DA.HART
{
  public class ModbusOverHartReadCommand : HartCommand
  {
    public ModbusOverHartReadCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
      : base(dataSource, tag, config, channel)
    {
      // The cast gives null when the data source is not a HartDataSource.
      _HartDataSource = dataSource as HartDataSource;
    }

    public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
    {
      Guard.ArgumentNotNull(context, "context");
      Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

      StatusCode c = new StatusCode(0);

      values = new ItemValueResultCollection();
      diagnosticInfo = new DiagnosticInfoCollection();

      // Any other requested name gets no entry, so values can be shorter than itemsToRead, or
      // empty.
      if (itemsToRead.Contains("ModbusDataItemName"))
      {
        VariableDefinition var = _Configuration.GetDataItemDefinition("ModbusDataItemName");
        ItemValueResult ivr = new ItemValueResult(new ItemIdentifier("ModbusDataItemName"));
        ivr.Value = var.Value;
        // One empty diagnostic is added per value so the two collections line up by position.
        diagnosticInfo.Add(new DiagnosticInfo());
        values.Add(ivr);
      }

      return c;
    }

    public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
    {
      Guard.ArgumentNotNull(context, "context");
      Guard.ArgumentNotNull(itemToWrite, "itemToWrite");

      StatusCode rc = StatusCode.Good;

      result = null;
      diagnosticInfo = null;
      ItemValueCollection iv = new ItemValueCollection();
      ItemResultCollection ir = new ItemResultCollection();
      DiagnosticInfoCollection di = new DiagnosticInfoCollection();

      iv.Add(itemToWrite);
      rc = Write(context, iv, out ir, out di);
      // Result and diagnosticInfo stay null when the collection overload returns no entries.
      if (ir != null && ir.Count > 0)
      {
        result = ir[0];
      }

      if (di != null && di.Count > 0)
      {
        diagnosticInfo = di[0];
      }

      return rc;
    }

    public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfo)
    {
      Guard.ArgumentNotNull(context, "context");
      // Throws on a null context or a null or empty item collection, before any output is
      // assigned.
      Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");

      StatusCode rc = StatusCode.Good;

      resultCollection = new ItemResultCollection();
      diagnosticInfo = new DiagnosticInfoCollection();

      return rc;
    }

  }
}
