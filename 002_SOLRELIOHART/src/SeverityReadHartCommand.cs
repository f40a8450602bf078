/*
 * Reads alarm severity values with a HART command whose request is a single byte holding the alarm
 * index code kept on the data source. The constructor builds the reply parameter collection once,
 * and every read reuses it. Each requested item is answered from the reply parameter of the same
 * name.
 */
using System;
using SOLRELIO;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.HART
{
    public class SeverityReadHartCommand : HartCommand
    {
        #region Constructors and Destructors

        public SeverityReadHartCommand() { }

        public SeverityReadHartCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {
            _Response.Parameters = GetReadParameterCollection();
        }

        #endregion

        #region Implementation of IDataRequest

        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

            _Request.Parameters = new HartParameterCollection();
            // The value is the AlarmIndexCode currently held by the data source, sent as a
            // one-byte parameter.
            HartParameter hp = new HartParameter(_Request.Parameters.ToString(),1,"Byte");
            hp.Value = _HartDataSource.AlarmIndexCode;
            _Request.Parameters.Add(hp);
            
            values = new ItemValueResultCollection();
            diagnosticInfo = null;
            StatusCode retVal = ExecuteCommand();
            // Items with no reply parameter of the same name are left out of values. Every
            // returned item carries the command status.
            foreach (Item dataItem in itemsToRead)
            {
                HartParameter respParam = _Response.Parameters.Find(dataItem.Name);

                if (respParam != null)
                {
                    ItemValueResult itemVal  = new ItemValueResult();
                    itemVal.Name = respParam.Name;
                    itemVal.Value = respParam.Value;
                    itemVal.StatusCode = retVal;
                    values.Add(itemVal);
                }
            }
             
            return retVal;
        }

        #endregion
    }
}
