/*
 * Turns the raw "Lock_UnlockDeviceStatus" value from the data source into a small lock-state code,
 * returned under "Lock_UnlockDevice". Read ignores which items were requested. It reads the status
 * item, parses it as an integer and maps its bits to 0, 1, 2 or 3. If the read is not Good, or the
 * status value is absent or null, values comes back empty.
 */
using System;
using System.Linq;

using SOLRELIO;
using SOLRELIO.Util;
using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.Data;

namespace SOLRELIO.HART
{
    public class SimpleReadLockDeviceStatusCommand : HartCommand
    {
        #region Member

        #endregion

        #region Constructors
            public SimpleReadLockDeviceStatusCommand()
            {
            }

            public SimpleReadLockDeviceStatusCommand(IDataSource dataSource, HartCommandDefinition tag,
                                                     HartConfiguration config, IChannel channel)
                : base(dataSource, tag, config, channel)
            {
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

                values = new ItemValueResultCollection();

                ItemValueResultCollection itemValueCollection = new ItemValueResultCollection();

                diagnosticInfo = new DiagnosticInfoCollection();

                SOLRELIO.Data.ItemCollection itemCollection = new SOLRELIO.Data.ItemCollection();
                itemCollection.Add(new SOLRELIO.Data.Item("Lock_UnlockDeviceStatus"));
                // The read uses a new context rather than the caller's. The diagnostics returned
                // are the data source's.
                code = _HartDataSource.Read(new SOLRELIO.Common.OperationContext(), itemCollection, out itemValueCollection, out diagnosticInfo);
                if (StatusCode.IsGood(code))
                {
                    ItemValueResult value = new ItemValueResult(new ItemIdentifier("Lock_UnlockDevice"));
                    if (itemValueCollection.Contains("Lock_UnlockDeviceStatus") && itemValueCollection["Lock_UnlockDeviceStatus"].Value != null)
                    {
                        int stat = 0;
                        // If parsing fails, stat stays 0, which maps to 0.
                        int.TryParse(itemValueCollection["Lock_UnlockDeviceStatus"].Value.ToString(), out stat);
                        // Bit 0 clear gives 0. For example, stat 2 gives 0.
                        if ((stat & 1) == 0)
                        {
                            value.Value = 0;
                        }
                        else
                        {
                            // Mask 11 contains mask 3, so this test must come first. Stat 11
                            // (binary 1011) gives 3, stat 7 (0111) gives 2, and stat 9 (1001)
                            // gives 1.
                            if ((stat & 11) == 11)
                            {
                                value.Value = 3;
                            }
                            else if ((stat & 3) == 3)
                            {
                                value.Value = 2;
                            }
                            else
                            {
                                value.Value = 1;
                            }

                        }
                        value.StatusCode = code;
                        values.Add(value);
                    }
                }
                // A Good read with no usable status value still returns Good, but with no result
                // item.
                return code;
            }

        #endregion
    }
}
