/*
 * Reports failure flags by reading one KDVFailureStatus value from the data source. For each
 * requested name, it tests the bit whose position is the Value of the matching Reply tag. Each
 * flag copies that single read's status, and the read status is returned.
 */
using System;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Common;

namespace SOLRELIO.HART
{
    class KDVFailurebitsReadHartCommand : HartCommand
    {
        #region Constructor
        public KDVFailurebitsReadHartCommand()
        {

        }

        public KDVFailurebitsReadHartCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel) : base(dataSource, tag, config, channel)
        {

        }
        #endregion

        #region Public Method
        public override SOLRELIO.Common.StatusCode Read(SOLRELIO.Common.OperationContext context, SOLRELIO.Data.ItemCollection itemsToRead, out SOLRELIO.Data.ItemValueResultCollection values, out SOLRELIO.Common.DiagnosticInfoCollection diagnosticInfoCollection)
        {
            Util.Guard.ArgumentNotNull(context, "context");
            Util.Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");
            var result = Common.StatusCode.Good;
            values = new ItemValueResultCollection();
            // Returned as null; the single diagnostic from the data source is not passed on.
            diagnosticInfoCollection = null;
            var itemValue = new ItemValueResult();
            var diagnosticInfoCol = new DiagnosticInfo();
            result = _HartDataSource.Read(context, new Item("KDVFailureStatus"),out itemValue, out diagnosticInfoCol);
            // When the read fails or yields null, values stays empty while the read status is
            // still returned.
            if (StatusCode.IsGood(result) && itemValue.Value != null)
            {
                foreach (var item in itemsToRead)
                {
                    var tag = _Tag.Reply.Find(item.Name);
                    var fails = new ItemValueResult();
                    fails.Name = item.Name;
                    // Convert.ToInt16 throws for values outside the Int16 range. Example: status
                    // 0x12 with tag Value 4 tests mask 0x10, which is set, so true; tag Value 0
                    // gives false.
                    fails.Value = GetBitValue(Convert.ToInt16(itemValue.Value), Convert.ToInt16(tag.Value));
                    fails.StatusCode = itemValue.StatusCode;
                    values.Add(fails);
                }
            }                                   
            return result;
        }
        #endregion

        #region Private Method
        /// <summary>
        /// True when the bit at position BitValue is set in DecimalValue; the AND equals the
        /// one-bit mask only if that bit is 1.
        /// </summary>
        private bool GetBitValue(int DecimalValue, int BitValue)
        {
            BitValue = 1 << BitValue;
            return (DecimalValue & BitValue) == BitValue;
        }
        #endregion
    }
}
